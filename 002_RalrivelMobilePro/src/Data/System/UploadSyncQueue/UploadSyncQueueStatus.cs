/*
 * States of an upload queue entry, from Pending to several error kinds.
 */
namespace Ralrivel.MobilePro.Data.System.UploadSyncQueue
{
    public enum UploadSyncQueueStatus
    {
        Pending, Error, Success, DeferredError, NonRetryableError
    }
}
