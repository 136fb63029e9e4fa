/*
 * Downloads every lookup table from the server page by page, rotating through the tables one
 * request at a time until each has returned its last page or the token is cancelled. The list of
 * lookup tables is read once on a short-lived connection. Each request is a one-record document
 * holding the table's stored sync bookmark, which is its last modify date and last primary key.
 * Each returned page is imported in its own SQLite transaction by
 * MobileDBSchemaSVCV10.UpdateInsertDeletePulledExportFENREBEXTransferData, and the updated
 * bookmark is saved in that same transaction, so imported rows and bookmark commit or roll back
 * together. When a table finishes, sync-status and data-update messages are sent through
 * MessagingCenter.
 */
using System;
using Ralrivel.MobilePro.Core;
using System.Collections.Generic;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Services.MobileDBSchemaSVC;
using System.Threading;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities.SyncLog;
using Ralrivel.MobilePro.Data;

namespace Ralrivel.MobilePro.Services.LookupTablesSVC
{
    /// <summary>
    /// Logic for updating Lookup tables (NoLinking).
    /// Lookup tables have correctionsonly SVCRecords elements in the XMLDocuments.  Lookup tables
    /// are never tied to any server entity and thus do not rely on SVCTimeStamp elements in the 
    /// XMLDocuments those SVCTimeStamps are only used with GetLatest and Incident servers merges.
    /// </summary>
    internal class LookupTablesSVCSVCV10
    {
        public LookupTablesSVCSVCV10() : base()
        {
        }

        /// <summary>
        /// Obtains all the Lookup tables from the server.  Since the lookup tables a not tied to 
        /// a server entity, they simply rely on the MobileProMobileDBSchemaName, the SQLTableName, 
        /// a the MobileProPrimaryKeyFieldName, the LastExportedModifyDate, the LastExportedPrimaryKey
        /// and IncludeRecordsToBeDeleted FENREBEX Element values to tell their server which records to fetch.
        /// </summary>
        public void SyncAllLookupDataFromServer(CancellationToken psysCancellationToken)
        {
            // Does the per-page insert, update and delete against the local table; it is created
            // once and reused for every table and page.
            MobileDBSchemaSVCV10 psqlSqlite_MobileDBSchemaSvcV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaSVCV10>();
            // Supplies the list of lookup tables and later saves each table's updated bookmark.
            var psqlMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<Data.System.MobileDBSchema.MobileDBSchemaStoreV10>();
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;
            MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null;
            List<Data.System.MobileDBSchema.MobileDBSchemaModelV10> colLookupMobileDBSchemaModelV10s = null;
            FENREBEXCoreXmlDocument pxmlFENREBEXLookupCoreXmlDocument;
            FENREBEXRecordXmlNode pxmlFENREBEXLookupRecordXmlNode;
            FENREBEXCoreXmlDocument pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument;
            // Set just before each request so the error dialog names the table in progress; it
            // stays empty if the failure happens before the first table is reached.
            string strLookupTableBeingSynced = string.Empty;
            // Position, in the shrinking table list, of the table whose next page is requested;
            // see the rotation at the end of the loop.
            int intLookupIndex = 0;
            Data.System.MobileDBSchema.MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10;
            // Column models per table name, loaded on the first page that has records and reused
            // for that table's later pages within this call only.
            Dictionary<string, List<MobileDBSchemaColumnModelV10>> dctColumnModelsCache = new Dictionary<string, List<MobileDBSchemaColumnModelV10>>();
            List<MobileDBSchemaColumnModelV10> colPkColumnModelV10s;
            MobileDBSchemaColumnStoreV10 psqlMobileDBSchemaColumnStoreV10;
            // One sync log per table name, kept across that table's pages, so page logging,
            // RecordCount and the final TotalRecordCount all go through the same log.
            Dictionary<string, SyncLogV10> dctSyncLogV10s = new Dictionary<string, SyncLogV10>();
            SyncLogV10 psqlSyncLogV10;
            string strHistoryLastSyncID;
            DateTime datHistoryLastSyncDate;
            // Taken once before any request, so every table that finishes during this run stores
            // the same start time as its new last sync date.
            DateTime datLastSyncDate = DateTime.UtcNow;

            try
            {
                ErrorLogger.LogTraceEnterMethod();

                // The connection is used only to read the table list and is disposed before any
                // network call; page imports open their own transactions.
                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                colLookupMobileDBSchemaModelV10s = psqlMobileDBSchemaStoreV10.FetchAllLookupTables(psqlMobileProSqliteConnectionV10);
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);

                psqlMobileDBSchemaColumnStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>();
                // One outbound request document with a single record node is built once; the
                // node's values are overwritten for each request, so it always describes only the
                // current table.
                pxmlFENREBEXLookupCoreXmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
                pxmlFENREBEXLookupRecordXmlNode = pxmlFENREBEXLookupCoreXmlDocument.AppendRecordXmlNode();
                // Runs until every table has been removed on its last page, or until cancellation;
                // a list that is empty at the start means no request is made.
                while (colLookupMobileDBSchemaModelV10s.Count > 0 && !psysCancellationToken.IsCancellationRequested)
                {
                    psqlMobileDBSchemaModelV10 = colLookupMobileDBSchemaModelV10s[intLookupIndex];

                    // The first page of a table creates and initializes its log for a Lookup
                    // export; later pages fetch that same log.
                    if (!dctSyncLogV10s.ContainsKey(psqlMobileDBSchemaModelV10.mstrName))
                    {
                        psqlSyncLogV10 = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                        psqlSyncLogV10.Initialize(SyncDirection.Export,
                                                  SERVERSYNCTYPE.Lookup,
                                                  "Lookup",
                                                  "Lookup",
                                                  psqlMobileDBSchemaModelV10.mstrName,
                                                  psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName,
                                                  null);
                        dctSyncLogV10s.Add(psqlMobileDBSchemaModelV10.mstrName, psqlSyncLogV10);
                    }
                    else
                    {
                        psqlSyncLogV10 = dctSyncLogV10s[psqlMobileDBSchemaModelV10.mstrName];
                    }

                    // The schema name, SQL table name, key field name and stored bookmark (last
                    // modify date converted to UTC, and last key) tell the server where to resume
                    // for this table.
                    pxmlFENREBEXLookupRecordXmlNode.SetValue("MobileProMobileDBSchemaName", psqlMobileDBSchemaModelV10.mstrName);
                    pxmlFENREBEXLookupRecordXmlNode.SetValue("SQLTableName", psqlMobileDBSchemaModelV10.mstrSQLTableName);
                    pxmlFENREBEXLookupRecordXmlNode.SetValue("MobileProPrimaryKeyFieldName", psqlMobileDBSchemaModelV10.mstrIDFieldName);
                    pxmlFENREBEXLookupRecordXmlNode.SetValue("LastExportedModifyDate", psqlMobileDBSchemaModelV10.mdatLastSyncDate.ToUniversalTime());
                    pxmlFENREBEXLookupRecordXmlNode.SetValue("LastExportedPrimaryKey", psqlMobileDBSchemaModelV10.mstrLastSyncID);
                    // Deleted records are asked for only once the table's initial sync has
                    // completed at least once.
                    pxmlFENREBEXLookupRecordXmlNode.SetValue("IncludeRecordsToBeDeleted", psqlMobileDBSchemaModelV10.mblnIsInitialSyncComplete);
                    // The employee code is taken from the current user's profile on the app
                    // instance.
                    pxmlFENREBEXLookupRecordXmlNode.SetValue("EmployeeCode", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode);
                    strLookupTableBeingSynced = psqlMobileDBSchemaModelV10.mstrName;


                    // The request is logged before the transfer and again with the response after
                    // it returns, so a transfer that throws leaves only the request entry.
                    psqlSyncLogV10.LogPageRequest(pxmlFENREBEXLookupCoreXmlDocument, null);
                    // Sends the request through the table's own export transfer name and wraps the
                    // returned document for reading.
                    pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(Utilities.FPDSTWS.ExecuteFENREBEXTransfer(psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName,
                                                                                       pxmlFENREBEXLookupCoreXmlDocument,
                                                                                       100000));
                    psqlSyncLogV10.PageRequestCompleted(pxmlFENREBEXLookupCoreXmlDocument, pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument);

                    // A page with no records opens no transaction and leaves the stored bookmark
                    // untouched, even when it is the last page.
                    if (pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 0)
                    {
                        // One transaction covers this page's imported rows and the bookmark
                        // update.
                        psqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                        if (!dctColumnModelsCache.ContainsKey(psqlMobileDBSchemaModelV10.mstrName))
                        {
                            dctColumnModelsCache.Add(psqlMobileDBSchemaModelV10.mstrName,
                                                psqlMobileDBSchemaColumnStoreV10.FetchByMobileDBSchemaName(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrName));
                        }
                        colPkColumnModelV10s = dctColumnModelsCache[psqlMobileDBSchemaModelV10.mstrName];

                        // Imports the page and returns its record count, also handing back through
                        // out parameters the date and key that become the next resume point; the
                        // transaction is passed by ref, so the variable may be replaced by the
                        // callee and is re-read afterwards.
                        psqlSyncLogV10.RecordCount = psqlSqlite_MobileDBSchemaSvcV10.UpdateInsertDeletePulledExportFENREBEXTransferData(psysCancellationToken,
                                                                                                                                    ref psqlMobileProSqliteTransactionV10,
                                                                                                                                    psqlMobileDBSchemaModelV10,
                                                                                                                                    colPkColumnModelV10s,
                                                                                                                                    pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument,
                                                                                                                                    out datHistoryLastSyncDate,
                                                                                                                                    out strHistoryLastSyncID,
                                                                                                                                    false,
                                                                                                                                    true,
                                                                                                                                    psqlSyncLogV10);
                        // The bookmark is saved only when the run was not cancelled and the
                        // transaction is still active on this thread; otherwise the page is rolled
                        // back and the old bookmark stays, so a later request starts from it
                        // again.
                        if (!psysCancellationToken.IsCancellationRequested && psqlMobileProSqliteTransactionV10.IsTransactionActiveAndOnCurrentThread)
                        {
                            // On the last page the date becomes the run's start time; on other
                            // pages it takes the date returned by the import. Example: a table
                            // needing three pages stores the returned dates after pages one and
                            // two, and the start time after page three.
                            psqlMobileDBSchemaModelV10.mdatLastSyncDate = pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument.IsLastPageToProcess ? datLastSyncDate : datHistoryLastSyncDate;
                            psqlMobileDBSchemaModelV10.mstrLastSyncID = strHistoryLastSyncID;
                            // Once true it stays true; it becomes true when the first last page is
                            // processed.
                            psqlMobileDBSchemaModelV10.mblnIsInitialSyncComplete = psqlMobileDBSchemaModelV10.mblnIsInitialSyncComplete ||
                                                                                   pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument.IsLastPageToProcess;
                            // Saving the model and committing in the same transaction keeps data
                            // and bookmark in step.
                            psqlMobileDBSchemaStoreV10.InsertOrReplace(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10);
                            psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                        }
                        else
                        {
                            psqlMobileProSqliteTransactionV10.RollbackAndDisposeTransaction();
                        }


                    }
                    // Called after every page, whether a transaction was opened, committed or
                    // rolled back, so nothing from this page stays open before the next request.
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
                    // When cancellation is seen, the page is not logged and the index is not
                    // moved; the loop condition then ends the run.
                    if (!psysCancellationToken.IsCancellationRequested)
                    {
                        psqlSyncLogV10.LogExportPageProcessed(pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument, null, true);
                        // Only a last page finishes a table; any other page keeps the table in the
                        // rotation for another request.
                        if (pxmlFENREBEXLookupPageFENREBEXCoreXmlDocument.IsLastPageToProcess)
                        {
                            // Removing the entry shifts the next table into this index, so the
                            // index is not advanced here.
                            colLookupMobileDBSchemaModelV10s.RemoveAt(intLookupIndex);
                            // Reports the finished table's total record count and entity as a
                            // Lookup download.
                            MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                                                 "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCEVENT",
                                                 new ServerSyncEvent(SERVERSYNCTYPE.Lookup,
                                                                     SERVERSYNCDIRECTION.DOWNLOAD,
                                                                     psqlSyncLogV10.TotalRecordCount,
                                                                     psqlMobileDBSchemaModelV10.mstrEntity));

                            // Trigger screen to refresh data (if any change was pulled down)
                            if (psqlSyncLogV10.TotalRecordCount > 0)
                            {
                                // Sent only when the table's log counted at least one record.
                                MessagingCenter.Send((object)this,
                                                     "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE",
                                                     new SqliteStoreSqliteDBDataUpdateEvent(psqlMobileDBSchemaModelV10.mstrEntity));
                            }
                        }
                        else
                        {
                            // Moves on so each table gets a page in turn. Example: with tables A,
                            // B and C at index 0, a page of A that is not last moves the index to
                            // 1.
                            intLookupIndex++;
                        }
                        // Wraps to the first table after the end. Example: C finishing at index 2
                        // is removed, leaving a count of 2, so the index resets to 0; an emptied
                        // list also resets it to 0.
                        if (intLookupIndex >= colLookupMobileDBSchemaModelV10s.Count)
                        {
                            intLookupIndex = 0;
                        }
                    }

                }
            }
            catch (Exception objException)
            {
                // Any exception ends the whole sync, so tables not yet finished are not fetched in
                // this run; the connection and transaction are released and an error dialog names
                // the table in progress.
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                                                                 "Error downloading metadata for MobileDBSchema table '" + strLookupTableBeingSynced + "' from the Ralrivel server",
                                                                 objException,
                                                                 StatusMessageType.ServerSync);
            }
            finally
            {
                // Runs on normal exit and after the catch block, releasing the connection and any
                // transaction still held and logging the method's exit trace.
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
                ErrorLogger.LogTraceExitMethod();
            }
        }
    }
}
