/*
 * Marks advanced note text as a new note, an existing note, or NONE.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.AdvancedNotesFormFieldView
{
    public enum ADVANCEDNOTETEXTTYPE
    {
        NEW_NOTE,
        EXISTING_NOTE,
        NONE
    }
}
