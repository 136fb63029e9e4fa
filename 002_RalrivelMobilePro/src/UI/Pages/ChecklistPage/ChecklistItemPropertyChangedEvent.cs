namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    /// <summary>
    /// Struct that includes relevant properties for ChecklistItem property change events.
    /// </summary>
    public struct ChecklistItemPropertyChangedEvent
    {
        public object NewValue;
        public object OldValue;
        /// <summary>
        /// Tells the handler whether the old and new values belong to the item's value or to its
        /// notes.
        /// </summary>
        public EditableChecklistFieldType FieldType;
    }
}
