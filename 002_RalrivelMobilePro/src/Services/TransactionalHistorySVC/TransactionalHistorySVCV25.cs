/*
 * Adds a pending stage to the history sync status of addresses and company equipment.
 * FindAndSetPendingHistorySync reads the IDs still NotSynced and marks them PendingSync.
 * PerformPendingHistorySync reads the PendingSync IDs and runs the initial history sync on them.
 * Through the virtual override, that sync marks both incidents and equipment Synced. The perform
 * step picks up only IDs whose status is already PendingSync.
 */
namespace Ralrivel.MobilePro.Services.TransactionalHistorySVC
{
    using Ralrivel.DataTransferService;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.Application.TransactionalHistory;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using System;
    using System.Threading;

    internal class TransactionalHistorySVCV25 : TransactionalHistorySVCV23
    {
        /// <summary>
        /// Marks the given addresses and lines PendingSync on both the incident and the company
        /// equipment flags in one transaction, so both updates commit together or not at all. If
        /// both lists are null or empty, nothing is opened; a single empty list is still passed
        /// through to the store.
        /// </summary>
        public void SetPendingHistorySync(string pstrAddressIDList, string pstrLineIDList)
        {
            MobileProSqliteTransactionV10 sqlMProSqliteTransactionV10 = null;

            try
            {
                if (!string.IsNullOrEmpty(pstrAddressIDList) || !string.IsNullOrEmpty(pstrLineIDList))
                {
                    sqlMProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                    TransactionalHistoryStoreV25 sqlTransactionalHistoryStoreV25 = MobileProVersionFactory.CreateVersionedObject<TransactionalHistoryStoreV25>();                    
                    sqlTransactionalHistoryStoreV25.UpdateIncidentIsHistorySyncCompletedFlag(sqlMProSqliteTransactionV10, pstrAddressIDList,
                                                                            pstrLineIDList, TransactionalHistoryStoreV15.HISTORYSYNCSTATUS.PendingSync);
                    sqlTransactionalHistoryStoreV25.UpdateCompanyEquipmentIsHistorySyncCompletedFlag(sqlMProSqliteTransactionV10, pstrAddressIDList,
                                                                            pstrLineIDList, TransactionalHistoryStoreV15.HISTORYSYNCSTATUS.PendingSync);
                    sqlMProSqliteTransactionV10.CommitSqliteTransaction();
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);
                }                
            }
            catch (Exception exc)
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);
                throw new Exception("Failed to set PendingHistorySync.", exc);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// Moves every NotSynced address and line to PendingSync. The read connection is closed
        /// before the write, which opens its own transaction.
        /// </summary>
        public void FindAndSetPendingHistorySync()
        {
            string strAddressIDList;
            string strLineIDList;

            MobileProSqliteConnectionV10 sqlMProSqliteConnectionV10 = null;

            try
            {
                TransactionalHistoryStoreV25 sqlTransactionalHistoryStoreV25 = MobileProVersionFactory.CreateVersionedObject<TransactionalHistoryStoreV25>();
                sqlMProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                strAddressIDList = sqlTransactionalHistoryStoreV25.FetchCustomerAddressIDsWithStatus(sqlMProSqliteConnectionV10, TransactionalHistoryStoreV15.HISTORYSYNCSTATUS.NotSynced);
                strLineIDList = sqlTransactionalHistoryStoreV25.FetchCompanyEquipmentIDListWithStatus(sqlMProSqliteConnectionV10, TransactionalHistoryStoreV15.HISTORYSYNCSTATUS.NotSynced);

                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);

                SetPendingHistorySync(strAddressIDList, strLineIDList);

            }
            catch (Exception exc)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);
                throw new Exception("Failed to find and set PendingHistorySync.", exc);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Runs the history sync only for IDs that are already PendingSync. The incident number
        /// list is fetched without a status filter. If both ID lists are empty, no transfer
        /// happens. The call dispatches to the virtual override, so this class runs the version
        /// that flags both incidents and equipment Synced.
        /// </summary>
        public void PerformPendingHistorySync(CancellationToken psysCancellationToken)
        {
            string strPendingAddressIDList;
            string strPendingLineIDList;
            string strCommaSeparatedIncidentNumberList;

            MobileProSqliteConnectionV10 sqlMProSqliteConnectionV10 = null;

            try
            {
                TransactionalHistoryStoreV25 sqlTransactionalHistoryStoreV25 = MobileProVersionFactory.CreateVersionedObject<TransactionalHistoryStoreV25>();
                sqlMProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                strPendingAddressIDList = sqlTransactionalHistoryStoreV25.FetchCustomerAddressIDsWithStatus(sqlMProSqliteConnectionV10, TransactionalHistoryStoreV15.HISTORYSYNCSTATUS.PendingSync);
                strPendingLineIDList = sqlTransactionalHistoryStoreV25.FetchCompanyEquipmentIDListWithStatus(sqlMProSqliteConnectionV10, TransactionalHistoryStoreV15.HISTORYSYNCSTATUS.PendingSync);
                strCommaSeparatedIncidentNumberList = sqlTransactionalHistoryStoreV25.FetchIncidentNumberList(sqlMProSqliteConnectionV10);

                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);

                if (!string.IsNullOrEmpty(strPendingAddressIDList) || !string.IsNullOrEmpty(strPendingLineIDList))
                {

                    PerformInitialHistorySync(psysCancellationToken, strPendingAddressIDList, strPendingLineIDList, strCommaSeparatedIncidentNumberList);                    
                }
            }
            catch (Exception exc)
            {
                // Failures from fetching or from the sync are wrapped under this message, and the
                // finally block disposes the connection on every path.
                throw new Exception("Failed to perform Initial History Sync.", exc);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);
            }
        }
    }
}
