/*
 * Carries one sync progress report: the sync type, its direction, a record count and a table name.
 * The constructor sets all four, and they stay public mutable fields afterward.
 */
namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    public class ServerSyncEvent
    {

        public SERVERSYNCTYPE menmSERVERSYNCTYPE;
        public SERVERSYNCDIRECTION menmSERVERSYNCDIRECTION;
        public int mintRecordCount;
        public string mstrTableName;

        public ServerSyncEvent(SERVERSYNCTYPE penmSERVERSYNCTYPE, SERVERSYNCDIRECTION penmSERVERSYNCDIRECTION, int pintRecordCount, string pstrTableName)
        {
            menmSERVERSYNCTYPE = penmSERVERSYNCTYPE;
            menmSERVERSYNCDIRECTION = penmSERVERSYNCDIRECTION;
            mintRecordCount = pintRecordCount;
            mstrTableName = pstrTableName;
        }
    }



}
