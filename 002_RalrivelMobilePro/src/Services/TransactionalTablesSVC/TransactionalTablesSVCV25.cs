using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Services.MobileDBSchemaSVC;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SyncLog;
using Microsoft.Data.Sqlite;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Services.TransactionalTablesSVC
{
    /// <summary>
    /// Implements Transactional Table Service Methods
    /// </summary>
    internal class TransactionalTablesSVCV25 : TransactionalTablesSVCV21
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TransactionalTablesSVCV25()
        {

        }

        /// <summary>
        /// Performs an on demand sync of the specified table.
        /// </summary>
        /// <param name="psysCancellationToken">CancellationToken to service task cancellation requests</param>
        /// <param name="psqlMobileDBSchemaModelV10">MobileDBSchemaModelV10 to perform on demand sync of</param>
        /// <param name="pstrPrimaryKey">Primary key of individual record to retrieve. Should be null if all records should be synced</param>
        public override void SyncOnDemandRecords(CancellationToken psysCancellationToken, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, string pstrPrimaryKey = null)
        {
            MobileDBSchemaModelV25 sqlMobileDBSchemaModelV25 = psqlMobileDBSchemaModelV10 as MobileDBSchemaModelV25;
            SyncLogV10 sqlSyncLogV10;
            MobileDBSchemaColumnStoreV10 sqlMobileDBSchemaColumnStoreV10;
            MobileDBSchemaStoreV10 sqlMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
            List<MobileDBSchemaColumnModelV10> lstMobileDBSchemaColumnModelV10 = null;
            MobileDBSchemaSVCV10 sqlMobileDBSchemaSVCV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaSVCV10>();
            FENREBEXCoreXmlDocument xmlDownloadXmlDocument;
            FENREBEXRecordXmlNode xmlFENREBEXRecordXmlNode;
            FENREBEXCoreXmlDocument xmlFENREBEXResponseXmlDocument;
            bool blnMoreKeysExist = false;
            // The cast only succeeds when the caller passes a MobileDBSchemaModelV25, and every
            // later member access depends on it. Any other model version leaves this null, and the
            // method then throws inside the try block.
            DateTime dtmUTCLastExportedModifyDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1; // don't store these values unless sync is successful
            string strLastExportedPrimaryKey = SqliteSchemaUtilV10.GetDefaultColumnValue(sqlMobileDBSchemaModelV25.menmIDFieldDataType);
            DateTime dtmUTCLastExportedModifyDate_1;
            string strLastExportedPrimaryKey_1;
            string strPrimaryKeys = "";
            DateTime? dtmNewUTCLastOnDemandSyncDate = null;
            string strNewLastOnDemandSyncID = null;
            int intPageOffset = 0;   // controls offset of pages when requesting lots of parent record ids

            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            try
            {
                sqlSyncLogV10 = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                sqlSyncLogV10.Initialize(SyncDirection.Export,
                    SERVERSYNCTYPE.OnDemand,
                    "Trans",
                    "Transaction",
                    sqlMobileDBSchemaModelV25.mstrName,
                    sqlMobileDBSchemaModelV25.mstrExportFENREBEXTransferName);

                sqlMobileDBSchemaColumnStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>();

                // Create the FENREBEX Export request document
                xmlDownloadXmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND); // Data going from server to local db

                xmlFENREBEXRecordXmlNode = xmlDownloadXmlDocument.AppendRecordXmlNode();
                xmlFENREBEXRecordXmlNode.SetValue("MobileProMobileDBSchemaName", sqlMobileDBSchemaModelV25.mstrName);
                xmlFENREBEXRecordXmlNode.SetValue("MobileProPrimaryKeyFieldName", sqlMobileDBSchemaModelV25.mstrIDFieldName);
                xmlFENREBEXRecordXmlNode.SetValue("SQLTableName", sqlMobileDBSchemaModelV25.mstrSQLTableName);
                // Records flagged for deletion are not requested in on demand downloads.
                xmlFENREBEXRecordXmlNode.SetValue("IncludeRecordsToBeDeleted", false);
                xmlFENREBEXRecordXmlNode.SetValue("EmployeeCode", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode);

                // Only perform the check if we are requesting summary data (PrimaryKeys parameter was not specified)
                if (pstrPrimaryKey != null)
                {
                    // If we're requesting only data for a specific primary key
                    blnMoreKeysExist = false;
                }
                else
                {
                    // If we are requesting a summarized set of data... use on demand sync fields in mobile db schema table
                    dtmUTCLastExportedModifyDate = sqlMobileDBSchemaModelV25.mdatLastOnDemandSyncDate;
                    // On demand syncs of a whole table resume from the position saved by the last
                    // successful run.
                    strLastExportedPrimaryKey = sqlMobileDBSchemaModelV25.mstrLastOnDemandSyncID;
                }

                // We are going to be receiving the response in chunks... determine page offsets and loop until we have retrieved all records
                dtmUTCLastExportedModifyDate_1 = dtmUTCLastExportedModifyDate;
                strLastExportedPrimaryKey_1 = strLastExportedPrimaryKey;

                do
                {
                    // Restore the starting position for every key page. Without this, the position
                    // reached on the previous key page would skip child records of the new
                    // parents.
                    dtmUTCLastExportedModifyDate = dtmUTCLastExportedModifyDate_1;
                    strLastExportedPrimaryKey = strLastExportedPrimaryKey_1;

                    sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                    // If there is a primary key specified, chances are this will be the only record to sync
                    if (pstrPrimaryKey != null)
                    {
                        // A single key is sent without paging. blnMoreKeysExist stays false, so
                        // the outer loop runs exactly once.
                        xmlFENREBEXRecordXmlNode.SetValue("PrimaryKeys", pstrPrimaryKey);
                    }
                    else
                    {
                        // If we are here, then we are syncing the entire table...

                        // Determine page of parent records to sync all child records for

                        xmlFENREBEXRecordXmlNode.SetValue("PrimaryKeys", GetPageOfOnDemandPrimaryKeys(sqlMobileProSqliteConnectionV10, sqlMobileDBSchemaModelV25, intPageOffset, ref strPrimaryKeys, ref blnMoreKeysExist));
                        // The dates list is sent alongside the key list, and the server relies on
                        // the two lists matching element by element.
                        xmlFENREBEXRecordXmlNode.SetValue("OnDemandSyncDates", strPrimaryKeys);
                    }
                    // The connection is released before the network transfer, so no database
                    // connection is held while waiting on the server.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    // Always reset last export values for each request of child records
                    xmlFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", dtmUTCLastExportedModifyDate.ToUniversalTime());
                    // The starting position is reset for each key page, because the inner loop
                    // overwrote it with the previous page's end.
                    xmlFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strLastExportedPrimaryKey);

                    // Initiate the export of records
                    do
                    {
                        // Log page request
                        sqlSyncLogV10.LogPageRequest(xmlDownloadXmlDocument);

                        // Request data from server
                        xmlFENREBEXResponseXmlDocument = new FENREBEXCoreXmlDocument(FPDSTWS.ExecuteFENREBEXTransfer(sqlMobileDBSchemaModelV25.mstrExportFENREBEXTransferName, xmlDownloadXmlDocument, 100000));

                        // Log page received
                        sqlSyncLogV10.PageRequestCompleted(xmlDownloadXmlDocument, xmlFENREBEXResponseXmlDocument);

                        // Start local database transaction for page
                        sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                        // Pages with no records still go through the position and commit steps
                        // below, so the final page is always recorded.
                        if (xmlFENREBEXResponseXmlDocument.RecordXmlNodeCount() > 0) // If there is data to process.... we should have had it returned in FENREBEX package
                        {
                            if (lstMobileDBSchemaColumnModelV10 == null)
                            {
                                lstMobileDBSchemaColumnModelV10 = sqlMobileDBSchemaColumnStoreV10.FetchByMobileDBSchemaName(sqlMobileProSqliteTransactionV10, sqlMobileDBSchemaModelV25.mstrName);
                            }

                            // Process the XML in from the FENREBEX response package
                            sqlSyncLogV10.RecordCount = sqlMobileDBSchemaSVCV10.UpdateInsertDeletePulledExportFENREBEXTransferData(psysCancellationToken, ref sqlMobileProSqliteTransactionV10, sqlMobileDBSchemaModelV25, lstMobileDBSchemaColumnModelV10, xmlFENREBEXResponseXmlDocument, out dtmUTCLastExportedModifyDate, out strLastExportedPrimaryKey, false, true, sqlSyncLogV10, true);
                            
                            // Update last export fields as server and client may/may not have performed deletes
                            xmlFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", dtmUTCLastExportedModifyDate.ToUniversalTime());
                            xmlFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strLastExportedPrimaryKey);
                        }

                        // Save location of export for next cycle
                        if (dtmNewUTCLastOnDemandSyncDate == null || dtmNewUTCLastOnDemandSyncDate <= dtmUTCLastExportedModifyDate)
                        {
                            dtmNewUTCLastOnDemandSyncDate = dtmUTCLastExportedModifyDate;
                            strNewLastOnDemandSyncID = strLastExportedPrimaryKey;
                        }

                        // Log page processed
                        sqlSyncLogV10.LogExportPageProcessed(xmlFENREBEXResponseXmlDocument, sqlMobileProSqliteTransactionV10, xmlFENREBEXResponseXmlDocument.IsLastPageToProcess && !blnMoreKeysExist);

                        // Should we commit these changes now?
                        // only if there are no other pages remaining to load!
                        if (xmlFENREBEXResponseXmlDocument.IsLastPageToProcess && !blnMoreKeysExist && pstrPrimaryKey == null)
                        {
                            sqlMobileDBSchemaModelV25.mstrLastOnDemandSyncID = strNewLastOnDemandSyncID;
                            sqlMobileDBSchemaModelV25.mdatLastOnDemandSyncDate = dtmNewUTCLastOnDemandSyncDate.Value;
                            sqlMobileDBSchemaStoreV10.InsertOrReplace(sqlMobileProSqliteTransactionV10, sqlMobileDBSchemaModelV25);
                        }

                        // Commit the transaction incrementally for each page of data processed
                        sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                    } while (!xmlFENREBEXResponseXmlDocument.IsLastPageToProcess &&
                             !psysCancellationToken.IsCancellationRequested);

                    // Increment on demand sync page offset
                    intPageOffset += 1;
                } while (blnMoreKeysExist && !psysCancellationToken.IsCancellationRequested);

                // Notify other classes of on demand sync update
                if (!psysCancellationToken.IsCancellationRequested)
                {
                    // Listeners are notified only after an uncancelled run. They receive the total
                    // count even when it is zero.
                    MessagingCenter.Send<ServerSyncManagerV10, ServerSyncEvent>(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(), "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCEVENT",
                        new ServerSyncEvent(SERVERSYNCTYPE.OnDemand, SERVERSYNCDIRECTION.DOWNLOAD, sqlSyncLogV10.TotalRecordCount, sqlMobileDBSchemaModelV25.mstrEntity));

                    if (sqlSyncLogV10.TotalRecordCount > 0)
                    {
                        // A data update event is raised only for a full-table sync. Single-record
                        // fetches stay silent.
                        if (pstrPrimaryKey == null) // Only notify if we performed a download of the entire set of on demand records
                        {
                            MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE",
                                    new SqliteStoreSqliteDBDataUpdateEvent(sqlMobileDBSchemaModelV25.mstrEntity));
                        }
                    }
                }
            }
            catch (Exception ex) // Intentional fall through
            {
                // Rollback the transaction
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);

                // Close connection as well
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                // Only throw the exception if an exception was received due to an error (not due to user cancelling request)
                // Otherwise, just continue out gracefully... with a results message appended...
                if (!psysCancellationToken.IsCancellationRequested)
                {
                    // A cancelled run is swallowed, so callers see a normal return, and any
                    // partially committed pages remain.
                    throw new MobileProException("Error performing " + System.Enum.GetName(typeof(TransactionalSyncType), TransactionalSyncType.OnDemand) + " download data sync for MobileDBSchema table '" + sqlMobileDBSchemaModelV25.mstrName + "' from the Ralrivel server using FENREBEX Transfer '" + sqlMobileDBSchemaModelV25.mstrExportFENREBEXTransferName + "'", ex, StatusMessageType.ServerSync);
                }
            }
            finally // Finally... close the transaction... if it is not already closed
            {
                // This runs on every exit, including after the catch block has already released
                // these objects.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Gets a page of primary key records based upon any records that need to be synced on demand, 
        /// that are not local or are past the data expiration date.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">Mobile Pro sqlite connection to work under</param>
        /// <param name="psqlMobileDBSchemaModelV10">Mobile DB schema table to retrieve on demand fields information from</param>
        /// <param name="pintPageOffset">page offset to retrieve</param>
        /// <param name="pblnMoreKeysExist">Set to true if more keys exist past the ones being requested on a page. Unlike normal
        /// sync logic the records do not need to have the modify date set a second time to ensure we wrap up on the last page.
        /// </param>
        private string GetPageOfOnDemandPrimaryKeys(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, int pintPageOffset, ref string pstrUTCOnDemandSyncDates, ref bool pblnMoreKeysExist)
        {
            StringBuilder sbIDValues = new StringBuilder();
            StringBuilder sbUTCOnDemandSyncDates = new StringBuilder();
            string strIDValues;
            int intRecordCount = 0;

            // Keys are ordered by ID so that OFFSET pages through a stable list. For example, if
            // the page size constant is 1000, offset 2 reads rows 2001 to 3000. Only rows whose on
            // demand sync date is later than 1900-01-01 are selected, so rows carrying that
            // minimum date are never requested.
            using (SqliteDataReader sqlReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(string.Format("SELECT {0}, {1} FROM {2} WHERE {3} > @MinDate ORDER BY {4} LIMIT 1000 OFFSET {5};",
                                                                                            psqlMobileDBSchemaModelV10.mstrIDFieldName,
                                                                                            "MOBILEPROONDEMANDSYNCDATETIME",
                                                                                            psqlMobileDBSchemaModelV10.mstrName,
                                                                                            "MOBILEPROONDEMANDSYNCDATETIME",
                                                                                            psqlMobileDBSchemaModelV10.mstrIDFieldName,
                                                                                            pintPageOffset * cintTransactionalDataParentRecordIDPageSize), FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1))
            {
                while (sqlReader.Read())
                {
                    sbIDValues.Append(Convert.ToString(sqlReader.GetValue(0)));
                    sbIDValues.Append(',');
                    // Sync dates are appended in the same order as the IDs, so the two comma lists
                    // line up position by position.
                    sbUTCOnDemandSyncDates.Append(Convert.ToString(sqlReader.GetValue(1)));
                    sbUTCOnDemandSyncDates.Append(',');
                    intRecordCount += 1;
                }
            }

            // Trailing commas are removed. An empty table yields an empty key string and an empty
            // dates string.
            strIDValues = sbIDValues.ToString().TrimEnd(',');
            pstrUTCOnDemandSyncDates = sbUTCOnDemandSyncDates.ToString().TrimEnd(',');
            // A full page is taken to mean more keys may follow. When the row count is an exact
            // multiple of the page size, one further request returns an empty key list and ends
            // the loop.
            pblnMoreKeysExist = intRecordCount >= cintTransactionalDataParentRecordIDPageSize;

            return strIDValues;
        }

        /// <summary>
        /// Downloads data from the server for all records in the on demand tables that need to be synced on demand, 
        /// that are not local or are past the data expiration date. Calls down to the corresponding version specific service
        /// implementation of this method.
        /// </summary>
        /// <param name="psysCancellationToken">CancellationToken to service task cancellation requests</param>
        public override void SyncAllOnDemandDataFromServer(CancellationToken psysCancellationToken)
        {
            // Really should be just one of these per thread... only data source!!!
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            MobileDBSchemaStoreV10 sqlMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();

            try
            {
                // Get a list of MobileDBSchemaModels that are setup for on demand sync
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                List<MobileDBSchemaModelV10> lstMobileDBSchemaModelV10 = sqlMobileDBSchemaStoreV10.FetchOnDemandMobileDBSchemaModels(sqlMobileProSqliteConnectionV10);

                // Close this... otherwise code below may deadlock
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                // Perform database operations now
                foreach (MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 in lstMobileDBSchemaModelV10)
                {
                    // Cancellation is checked between tables. A table already in progress handles
                    // cancellation itself.
                    if (psysCancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    SyncOnDemandRecords(psysCancellationToken, sqlMobileDBSchemaModelV10);
                }
            }
            catch (Exception ex) // Intentional fall through
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                ErrorLogger.LogError(ErrorSeverity.Error, "Error performing download sync of all on demand data from Server", ex, StatusMessageType.ServerSync);
                // A MobileProException is rethrown as it is, so its table-specific message is not
                // wrapped a second time.
                if (ex is MobileProException)
                {
                    throw;
                }
                throw new MobileProException("Error performing download sync of all on demand data from Server", ex, StatusMessageType.ServerSync);
            }
            finally // Finally... close the transaction... if it is not already closed
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Performs an on demand sync of the specified record.
        /// </summary>
        /// <param name="pstrMobileDBSchemaName">Name of Mobile DB Schema model to retrieve</param>
        /// <param name="pobjIDValue">ID Value of record to evaluate</param>
        /// <returns>DynamicTableRecordV10</returns>
        public override DynamicTableRecordV10 SyncOnDemandRecordFromServer(string pstrMobileDBSchemaName, object pobjIDValue)
        {
            // Really should be just one of these per thread... only data source!!!
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            try
            {
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaName, sqlMobileProSqliteConnectionV10);
                List<MobileDBSchemaColumnModelV10> sqlMobileDBSchemaColumnModelV10s = MobileProApp.Instance.GetMobileDBSchemaColumnModelV10List(pstrMobileDBSchemaName, sqlMobileProSqliteConnectionV10);
                // The schema and columns are read first, and the connection is closed before the
                // server call.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                // Create the FENREBEX Export request document
                var xmlDownloadXmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND); // Data going from server to local db

                FENREBEXRecordXmlNode xmlFENREBEXRecordXmlNode = xmlDownloadXmlDocument.AppendRecordXmlNode();
                // The minimum date and the default key ask the server for the record regardless of
                // any earlier sync position.
                xmlFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", FENREBEXRecordXmlNode.MIN_UTCSQLDATETIME_1900_1_1);
                xmlFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", SqliteSchemaUtilV10.GetDefaultColumnValue(sqlMobileDBSchemaModelV10.menmIDFieldDataType));
                xmlFENREBEXRecordXmlNode.SetValue("PrimaryKeys", pobjIDValue);
                xmlFENREBEXRecordXmlNode.SetValue("SQLTableName", sqlMobileDBSchemaModelV10.mstrSQLTableName);
                xmlFENREBEXRecordXmlNode.SetValue("EmployeeCode", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode);
                
                FENREBEXCoreXmlDocument xmlFENREBEXResponseXmlDocument = FPDSTWS.ExecuteFENREBEXTransfer(sqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName, xmlDownloadXmlDocument, 100000);

                // Check for response error condition
                if (!string.IsNullOrWhiteSpace(xmlFENREBEXResponseXmlDocument.ResponseErrorMessage()))
                {
                    throw new MobileProException(xmlFENREBEXResponseXmlDocument.ResponseErrorMessage(), StatusMessageType.Generic);
                }
                else if (xmlFENREBEXResponseXmlDocument.RecordXmlNodeCount() > 0 &&
                         xmlFENREBEXResponseXmlDocument.RecordXmlNodeCount() == 1)
                {
                    // Return result
                    return LoadFENREBEXRecordXmlNodeIntoDynamicTableRecord(xmlFENREBEXResponseXmlDocument.GetRecordXmlNode(0), sqlMobileDBSchemaColumnModelV10s);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex) // Intentional fall through
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                throw new MobileProException("Error occurred while syncing Record '" + pstrMobileDBSchemaName + "' - '" + Convert.ToString(pobjIDValue) + "'", ex, StatusMessageType.Generic);
            }
            finally // Finally... close the transaction... if it is not already closed
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Load specified FENREBEXRecordXmlNode into a DynamicTableRecordV10 object
        /// </summary>
        /// <param name="pxmlFENREBEXRecordXmlNode">FENREBEXRecordXmlNode to process</param>
        /// <param name="plstMobileDBSchemaColumnModelV10s">List of MobileDBSchemaColumnModelV10 values to load</param>
        /// <returns>DynamicTableRecordV10</returns>
        private DynamicTableRecordV10 LoadFENREBEXRecordXmlNodeIntoDynamicTableRecord(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode, List<MobileDBSchemaColumnModelV10> plstMobileDBSchemaColumnModelV10s)
        {
            DynamicTableRecordV10 sqlDynamicTableRecordV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableRecordV10>();
            DynamicTableFieldV10 sqlDynamicTableFieldV10;
            string strFENREBEXFieldName = null;

            try
            {
                foreach (MobileDBSchemaColumnModelV10 sqlMobileDBSchemaColumnModelV10 in plstMobileDBSchemaColumnModelV10s)
                {
                    strFENREBEXFieldName = sqlMobileDBSchemaColumnModelV10.mstrColumnName;

                    // Columns missing from the XML are left out of the record entirely. Columns
                    // present with a null value are added with a null field.
                    if (pxmlFENREBEXRecordXmlNode.ValueExists(sqlMobileDBSchemaColumnModelV10.mstrColumnName))
                    {
                        // Create store field object
                        sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();

                        sqlDynamicTableFieldV10.msqlMobileDBSchemaColumnModelV10 = sqlMobileDBSchemaColumnModelV10;

                        // Set the data object with the base type of sqlite for proper storage
                        switch (sqlMobileDBSchemaColumnModelV10.menmDataType)
                        {
                            case SqlServerFieldDataType.INT:
                            case SqlServerFieldDataType.SMALLINT:
                            case SqlServerFieldDataType.TINYINT:
                                sqlDynamicTableFieldV10.ValueInt = pxmlFENREBEXRecordXmlNode.ValueIsNull(strFENREBEXFieldName) ? (int?)null : pxmlFENREBEXRecordXmlNode.GetValueInteger(strFENREBEXFieldName, null);
                                break;
                            case SqlServerFieldDataType.BIT:
                                // Booleans are stored as integers 1 or 0, matching how SQLite
                                // holds them.
                                sqlDynamicTableFieldV10.ValueInt = pxmlFENREBEXRecordXmlNode.ValueIsNull(strFENREBEXFieldName) ? (int?)null : (pxmlFENREBEXRecordXmlNode.GetValueBoolean(strFENREBEXFieldName, null) == true ? 1 : 0);
                                break;
                            case SqlServerFieldDataType.NUMERIC:
                            case SqlServerFieldDataType.DECIMAL:
                            case SqlServerFieldDataType.MONEY:
                                sqlDynamicTableFieldV10.ValueDouble = pxmlFENREBEXRecordXmlNode.ValueIsNull(strFENREBEXFieldName) ? (double?)null : pxmlFENREBEXRecordXmlNode.GetValueDouble(strFENREBEXFieldName, null);
                                break;
                            case SqlServerFieldDataType.DATETIME:
                            case SqlServerFieldDataType.SMALLDATETIME:
                            case SqlServerFieldDataType.DATE:
                                sqlDynamicTableFieldV10.ValueDateTime = pxmlFENREBEXRecordXmlNode.ValueIsNull(strFENREBEXFieldName) ? (DateTime?)null : pxmlFENREBEXRecordXmlNode.GetValueDateTime(strFENREBEXFieldName, null);
                                break;
                            case SqlServerFieldDataType.UNIQUEIDENTIFIER:
                            case SqlServerFieldDataType.VARCHAR:
                            case SqlServerFieldDataType.NVARCHAR:
                            case SqlServerFieldDataType.TEXT:
                            case SqlServerFieldDataType.IMAGE:
                                sqlDynamicTableFieldV10.ValueString = pxmlFENREBEXRecordXmlNode.ValueIsNull(strFENREBEXFieldName) ? null : pxmlFENREBEXRecordXmlNode.GetValue(strFENREBEXFieldName, null);
                                break;
                        }

                        // Store the store field object in the record model
                        sqlDynamicTableRecordV10.Add(sqlMobileDBSchemaColumnModelV10.mstrColumnName, sqlDynamicTableFieldV10);
                    }
                }
            }
            catch (Exception ex) // Intentional fall through
            {
                // The failing column name is included when the error occurred inside the loop.
                throw new MobileProException("Error occurred while loading Dynamic Table Record from XML" + (strFENREBEXFieldName == null ? "" : " for field '" + strFENREBEXFieldName + "'"), "XML Record: " + pxmlFENREBEXRecordXmlNode.XmlNode.InnerText, ex, StatusMessageType.Generic);
            }
            return sqlDynamicTableRecordV10;
        }

        /// <summary>
        /// Override increment FENREBEX sequence to verify proper sequencing
        /// </summary>
        /// <param name="psqlMobileProSqliteTransactionV10">MobileProSqliteTransactionV10 to work under</param>
        /// <param name="pxmlRequestFENREBEXCoreXmlDocument">FENREBEX Outbound XML Document for verification</param>
        /// <param name="pxmlResponseFENREBEXCoreXmlDocument">FENREBEX Inbound XML Document for verification</param>
        protected override void IncrementFENREBEXSequence(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FENREBEXCoreXmlDocument pxmlRequestFENREBEXCoreXmlDocument, FENREBEXCoreXmlDocument pxmlResponseFENREBEXCoreXmlDocument)
        {
            MProUserProfileStoreV17 sqlMProUserProfileStoreV17 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV17>();

            // Transfers that don't support sequence validation leave the stored sequence
            // unchanged.
            if (TransferSupportsFENREBEXSequenceValidation(pxmlRequestFENREBEXCoreXmlDocument.TransferName))
            {
                if (pxmlResponseFENREBEXCoreXmlDocument != null &&
                    pxmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 0 &&
                    pxmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(0).ValueExists("FENREBEXMobileProServerSequenceNumber"))
                {
                    // We have a validated FENREBEX server package
                    // Increment the sequence number by 1
                    sqlMProUserProfileStoreV17.UpdateFENREBEXSequenceNumber(psqlMobileProSqliteTransactionV10,
                        pxmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(0).GetValueInteger("FENREBEXMobileProServerSequenceNumber", null) + 1);
                }
                else
                {
                    // Just increment this by one...
                    sqlMProUserProfileStoreV17.IncrementFENREBEXSequenceNumber(psqlMobileProSqliteTransactionV10);
                }
            }
        }
    }
}
