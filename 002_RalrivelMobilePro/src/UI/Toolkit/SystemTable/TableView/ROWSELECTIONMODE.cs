/*
 * Whether a table view lets one row or several rows be selected.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    public enum ROWSELECTIONMODE
    {
        SINGLE,
        MULTI
    }
}
