/*
 * Direction of a server sync, either UPLOAD or DOWNLOAD.
 */
namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    public enum SERVERSYNCDIRECTION
    {
        UPLOAD, DOWNLOAD
    }
}
