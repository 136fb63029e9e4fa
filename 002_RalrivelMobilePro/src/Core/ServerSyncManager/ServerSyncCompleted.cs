/*
 * Carries the outcome of a finished server sync: its type, whether it was cancelled, and a
 * background flag that the constructor leaves false for callers to set.
 */
namespace Ralrivel.MobilePro.Core.ServerSyncManager
{


    public class ServerSyncCompleted
    {
        public SERVERSYNCTYPE menmSERVERSYNCTYPE;
        public bool mblnCancelled;
        public bool mblnIsBackgroundSync;

        public ServerSyncCompleted(SERVERSYNCTYPE penmSERVERSYNCTYPE, bool pblnCancelled)
        {
            menmSERVERSYNCTYPE = penmSERVERSYNCTYPE;
            mblnCancelled = pblnCancelled;
        }
     }
}
