/*
 * Provides label strings for context menu actions and a small item type that pairs an action label
 * with an optional entity name. ContextMenuItems only holds constants, while ContextMenuItem
 * stores its two values once through its constructors.
 */
namespace Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage
{
    #region Class : ContextMenuItems
    public class ContextMenuItems
    {
        #region ME Constants

        //special context menu items
        public const string CANCEL = "Cancel";
        public const string AVAILABLEACTION = "Available Actions";
        public const string SEARCH = "Search";


        public const string CLOSEFORM = "Close Form";
        public const string CLOSECHECKLIST = "Close Checklist";
        public const string SAVECHANGES = "Save Changes";
        public const string CANCELCHANGES = "Cancel Changes";
        public const string DELETERECORD = "Delete";
        public const string SHARE = "Share";
        public const string EMAILDOCUMENT = "Email Document";
        public const string REVERTCHANGES = "Revert Offline Changes";
        public const string NEW = "New";
        #endregion
    }
    #endregion

    #region Class : ContextMenuItems
    public class ContextMenuItem
    {

        #region ME Properties

        /// <summary>
        /// Only the constructors can assign this, because the setter is private.
        /// </summary>
        public string ActionName { get; private set; }

        public string EntityName { get; private set; }

        #endregion

        #region ME Initializes
        /// <summary>
        /// EntityName stays null when this constructor is used.
        /// </summary>
        public ContextMenuItem(string pstrActionName)
        {
            this.ActionName = pstrActionName;
        }

        /// <summary>
        /// Chains to the one-argument constructor, so ActionName is assigned before EntityName.
        /// </summary>
        public ContextMenuItem(string pstrActionName, string pstrEntityName)
            : this(pstrActionName)
        {
            this.EntityName = pstrEntityName;
        }
        #endregion

    }
    #endregion
}
