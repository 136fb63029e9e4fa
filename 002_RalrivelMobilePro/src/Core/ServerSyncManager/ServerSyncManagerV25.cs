/*
 * Replaces the V15 history sync without calling base, and does nothing unless
 * MobilePro.HistoryRecordCount is above zero. Pending history syncs may be flagged first. For
 * every sync type except Initial, those pending syncs run before the full history download, so an
 * Initial sync downloads no history here.
 */
using Ralrivel.MobilePro.Services.TransactionalHistorySVC;
using System;
using System.Threading;

namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    internal class ServerSyncManagerV25 : ServerSyncManagerV23
    {
        protected override void SyncAllTransactionHistoryDataFromServer(CancellationToken psysCancellationToken, SERVERSYNCTYPE penmSERVERSYNCTYPE)
        {
            // The service is created even when the settings below skip all work.
            TransactionalHistorySVCV25 fptTransactionalHistorySVCV25 = MobileProVersionFactory.CreateVersionedObject<TransactionalHistorySVCV25>();

            if (MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.HistoryRecordCount", null) != null && MobileProApp.Instance.FetchApplicationSettingValueInt("MobilePro.HistoryRecordCount") > 0)
            {
                //flag pending history syncs when automatic history sync is switched on
                if (MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.AutomaticHistorySync", null) != null
                    && MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.AutomaticHistorySync", null).Equals("Yes", StringComparison.CurrentCultureIgnoreCase))
                {
                    fptTransactionalHistorySVCV25.FindAndSetPendingHistorySync();
                }

                if (penmSERVERSYNCTYPE != SERVERSYNCTYPE.Initial)
                {
                    fptTransactionalHistorySVCV25.PerformPendingHistorySync(psysCancellationToken);
                    fptTransactionalHistorySVCV25.SyncAllTransactionalHistoryDataFromServer(psysCancellationToken);
                }
            }
        }
    }
}
