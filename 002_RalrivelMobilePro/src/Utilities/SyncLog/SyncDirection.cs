/*
 * Direction of a sync, Import or Export; Import is the zero default.
 */
namespace Ralrivel.MobilePro.Utilities.SyncLog
{
    public enum SyncDirection
    {
        Import,
        Export
    }
}
