/*
 * Where table data comes from, online or offline, with UNDEFINED as the zero default.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    public enum TABLEDATARETRIEVALMODE
    {
        UNDEFINED,
        ONLINE,
        OFFLINE
    }
}
