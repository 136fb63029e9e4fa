/*
 * Extends the initial history sync so that company equipment flags are also marked Synced. The
 * override first runs the base sync, which pages the data, flags incidents and sends the update
 * message. Only then does it open its own transaction for the equipment flags, so if the base call
 * throws, the equipment update never runs.
 */
namespace Ralrivel.MobilePro.Services.TransactionalHistorySVC
{
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.Application.TransactionalHistory;
    using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using System;
    using System.Threading;

    internal class TransactionalHistorySVCV23 : TransactionalHistorySVCV15
    {
        public override void PerformInitialHistorySync(CancellationToken psysCancellationToken, string pstrCommaSeparatedAddressIDList, string pstrCommaSeparatedLineIDList, string pstrCommaSeparatedIncidentNumberList)
        {
            MobileProSqliteTransactionV10 sqlMProSqliteTransactionV10 = null;

            // Called outside the try, so a base failure propagates with the base message and is
            // not wrapped a second time here.
            base.PerformInitialHistorySync(psysCancellationToken, pstrCommaSeparatedAddressIDList, pstrCommaSeparatedLineIDList, pstrCommaSeparatedIncidentNumberList);

            try
            {
                sqlMProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                MobileProVersionFactory.CreateVersionedObject<TransactionalHistoryStoreV23>().UpdateCompanyEquipmentIsHistorySyncCompletedFlag(sqlMProSqliteTransactionV10, pstrCommaSeparatedAddressIDList,
                    pstrCommaSeparatedLineIDList, TransactionalHistoryStoreV15.HISTORYSYNCSTATUS.Synced);
                sqlMProSqliteTransactionV10.CommitSqliteTransaction();
            }
            catch (Exception exc)
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);
                throw new Exception("Failed to sync history work order data.", exc);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);
            }
        }
    }
}
