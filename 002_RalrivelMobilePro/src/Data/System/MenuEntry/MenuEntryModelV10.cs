    /*
     * Carries one menu entry's values, with defaults set at construction: empty strings,
     * Guid.Empty, a record count of -1 and the default image name from MenuEntryStoreV10.
     * MenuEntryStoreV10.FetchMenuEntriesByMenuGroup fills it from a MenuEntry row.
     */
    using System;

    namespace Ralrivel.MobilePro.Data.System.MenuEntry
    {
        public class MenuEntryModelV10
        {
            #region Class Generated Properties
            public Guid ID { get; set; } = Guid.Empty;
            public string Description { get; set; } = string.Empty;
            public string DisplayName { get; set; } = string.Empty;
            /// <summary>
            /// The -1 matches the starting value that GetMenuEntryRecordCount returns when no count
            /// query runs.
            /// </summary>
            public long RecordCount { get; set; } = -1;
            public string Image { get; set; } = MenuEntryStoreV10.mstrDEFAULTMENUENTRYIMAGE;
            public string MenuGroup { get; set; } = string.Empty;
            public string Target { get; set; } = string.Empty;
            public string Entity { get; set; } = string.Empty;

            public int DisplayOrder { get; set; }
            public bool Visible { get; set; }
            public MenuEntryType Type { get; set; }
            #endregion

            #region Non-Class Generated Properties
            /// <summary>
            /// Computed from Type on every read, so it has no setter and follows any change to
            /// Type.
            /// </summary>
            public bool IsSubMenu { get { return this.Type == MenuEntryType.submenu; } }
            #endregion
        }
    }
