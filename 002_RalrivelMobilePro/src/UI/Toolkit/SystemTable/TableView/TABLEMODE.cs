/*
 * Roles a table view can play: standard, inside a table or lookup form field, or custom.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    public enum TABLEMODE
    {
        STANDARD,
        TABLEFORMFIELD,
        LOOKUPFORMFIELD,
        CUSTOM
    }
}
