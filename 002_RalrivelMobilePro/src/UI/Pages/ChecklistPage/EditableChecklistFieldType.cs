/*
 * Tells which checklist item field, Value or Notes, a change event concerns.
 */
namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public enum EditableChecklistFieldType
    {
        Value,
        Notes
    }
}
