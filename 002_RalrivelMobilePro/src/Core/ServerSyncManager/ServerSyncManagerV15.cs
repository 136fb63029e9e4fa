/*
 * Downloads transactional history only when the application setting MobilePro.HistoryRecordCount
 * exists and its integer value is above zero; otherwise the method does nothing. An Initial sync
 * first runs PerformInitialHistorySync and then the regular history sync, and every other sync
 * type runs only the regular one. Both calls share the caller's cancellation token.
 */
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.FormTab;
using Ralrivel.MobilePro.Data.System.MenuEntry;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.TableDef;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Services.TransactionalHistorySVC;
using Ralrivel.MobilePro.Services.TransactionalTablesSVC;
using Ralrivel.MobilePro.Utilities;
using System.Threading;

namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    internal class ServerSyncManagerV15 : ServerSyncManagerV12
    {
        protected override void SyncAllTransactionHistoryDataFromServer(CancellationToken psysCancellationToken, SERVERSYNCTYPE penmSERVERSYNCTYPE)
        {
            // The null check comes first, so a missing setting skips the integer read.
            if (MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.HistoryRecordCount", null) != null && MobileProApp.Instance.FetchApplicationSettingValueInt("MobilePro.HistoryRecordCount") > 0)
            {
                TransactionalHistorySVCV15 fptTransactionalHistorySVCV15 = MobileProVersionFactory.CreateVersionedObject<TransactionalHistorySVCV15>();

                if (penmSERVERSYNCTYPE == SERVERSYNCTYPE.Initial)
                {
                    fptTransactionalHistorySVCV15.PerformInitialHistorySync(psysCancellationToken);
                }

                fptTransactionalHistorySVCV15.SyncAllTransactionalHistoryDataFromServer(psysCancellationToken);
            }
        }
    }
}
