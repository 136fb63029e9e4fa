/*
 * Kinds of menu entry; undefined is 0 and the rest count up from 1.
 */
namespace Ralrivel.MobilePro.Data.System.MenuEntry
{
    public enum MenuEntryType
    {
        undefined = 0, form, table, submenu, webpage, map
    }
}
