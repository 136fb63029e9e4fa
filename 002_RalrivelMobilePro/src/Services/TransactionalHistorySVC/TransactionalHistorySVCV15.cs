/*
 * Pulls historical records from the server into the local SQLite database in pages. The initial
 * history sync sends the device's address, line and incident lists to a fixed transfer. It writes
 * each returned page in its own transaction, moves a date-and-key cursor forward between pages,
 * then flags the synced addresses and lines and broadcasts an Incident data update. The general
 * history sync walks every transactional history table, pages through parent record ID lists in
 * blocks of 1000, requests server pages for each block, and saves the advanced last-sync date and
 * ID on the table's schema model. Parent ID blocks are cached in a dictionary shared across
 * tables, so each block is read from SQLite once per run.
 */
namespace Ralrivel.MobilePro.Services.TransactionalHistorySVC
{
    using Ralrivel.DataTransferService;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data;
    using Ralrivel.MobilePro.Data.Application.TransactionalHistory;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using Ralrivel.MobilePro.Data.System.MobileDBSchema;
    using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
    using Ralrivel.MobilePro.Services.MobileDBSchemaSVC;
    using Ralrivel.MobilePro.Services.TransactionalTablesSVC;
    using Ralrivel.MobilePro.Utilities;
    using Ralrivel.MobilePro.Utilities.SyncLog;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Xamarin.Forms;

    /// <summary>
    /// Base of a versioned chain: derived classes in this document override the four-argument
    /// PerformInitialHistorySync. Because that overload is virtual, callers that reach it through
    /// this class still run the derived version.
    /// </summary>
    public class TransactionalHistorySVCV15
    {
        /// <summary>
        /// Name of the Inbound FTDS Transfer defined on the Ralrivel Server. 
        /// </summary>
        public const string cstrInitialHistorySyncTransferName = "RalrivelMobileProReadRalrivelApp-InitialIncidentHistory-InExport";

        /// <summary>
        /// Reads the customer address IDs, company equipment IDs and incident numbers as
        /// comma-separated strings, then runs the paged sync with them. The connection is disposed
        /// before the network work, so it is not held open during transfers. The finally block
        /// disposes it again, which covers a failure during any of the three fetches. The
        /// four-argument overload is virtual, so on a derived instance this call runs the override.
        /// </summary>
        public void PerformInitialHistorySync(CancellationToken psysCancellationToken)
        {
            string strCommaSeparatedAddressIDList;
            string strCommaSeparatedLineIDList;
            string strCommaSeparatedIncidentNumberList;

            MobileProSqliteConnectionV10 sqlMProSqliteConnectionV10 = null;

            try
            {
                TransactionalHistoryStoreV15 sqlTransactionalHistoryStoreV15 = MobileProVersionFactory.CreateVersionedObject<TransactionalHistoryStoreV15>();
                sqlMProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                strCommaSeparatedAddressIDList = sqlTransactionalHistoryStoreV15.FetchCustomerAddressIDs(sqlMProSqliteConnectionV10);
                strCommaSeparatedLineIDList = sqlTransactionalHistoryStoreV15.FetchCompanyEquipmentIDList(sqlMProSqliteConnectionV10);
                strCommaSeparatedIncidentNumberList = sqlTransactionalHistoryStoreV15.FetchIncidentNumberList(sqlMProSqliteConnectionV10);

                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);

                PerformInitialHistorySync(psysCancellationToken, strCommaSeparatedAddressIDList, strCommaSeparatedLineIDList, strCommaSeparatedIncidentNumberList);

            }
            catch (Exception exc)
            {
                // Any failure, including one from the paged sync, is rethrown under this message
                // with the original as the inner exception.
                throw new Exception("Failed to perform Initial History Sync.", exc);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Pages through the fixed initial-history transfer for the Incident schema. The request
        /// record carries the three lists, a last-exported create date and primary key cursor, the
        /// page size from the MobilePro.HistoryRecordCount setting and the Incident SQL table name.
        /// Each non-empty response page is applied in its own transaction and committed before the
        /// cursor moves forward. A failure therefore rolls back only the page in progress, and
        /// earlier pages stay written.
        /// </summary>
        public virtual void PerformInitialHistorySync(CancellationToken psysCancellationToken, string pstrCommaSeparatedAddressIDList, 
                                                        string pstrCommaSeparatedLineIDList, string pstrCommaSeparatedIncidentNumberList)
        {
            FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument;
            FENREBEXCoreXmlDocument xmlResponseFENREBEXCoreXmlDocument;
            FENREBEXRecordXmlNode xmlRequestFENREBEXRecordXmlNode;

            // The cursor starts at the minimum SQL date with key "0", so on the first page any
            // record date later than that moves the cursor.
            DateTime datLastExportedCreateDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            DateTime datLastExportedDateWithISOFormat;
            string strLastExportedPrimaryKey = "0";

            MobileProSqliteTransactionV10 sqlMProSqliteTransactionV10 = null;
            List<MobileDBSchemaColumnModelV10> sqlMProMobileDBSchemaColumnModelV10List = null;

            try
            {
                //for the IncidentSVC
                MobileDBSchemaModelV15 sqlMProMobileDBSchemaModelV15 = (MobileDBSchemaModelV15)MobileProApp.Instance.GetMobileDBSchemaModelV10("Incident");
                MobileDBSchemaSVCV15 svcMProMobileDBSchemaSVCV15 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaSVCV15>();

                SyncLogV10 syncLogV10 = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                // The log is initialized with the schema's export history transfer name, while the
                // requests below go to cstrInitialHistorySyncTransferName.
                syncLogV10.Initialize(SyncDirection.Export, Core.ServerSyncManager.SERVERSYNCTYPE.InitialHistory, "Init Hist", "Initial History", sqlMProMobileDBSchemaModelV15.mstrName,
                    sqlMProMobileDBSchemaModelV15.mstrExportHistoryFENREBEXTransferName);

                xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
                // One record node holds every request parameter. The loop rewrites its cursor
                // fields in place, so the same request document is resent for every page.
                xmlRequestFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.AppendRecordXmlNode();
                xmlRequestFENREBEXRecordXmlNode.SetValue("AddressIDList", pstrCommaSeparatedAddressIDList);
                xmlRequestFENREBEXRecordXmlNode.SetValue("LineIDList", pstrCommaSeparatedLineIDList);
                xmlRequestFENREBEXRecordXmlNode.SetValue("IncidentNumberList", pstrCommaSeparatedIncidentNumberList);
                xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedCreateDate", datLastExportedCreateDate);
                xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strLastExportedPrimaryKey);
                xmlRequestFENREBEXRecordXmlNode.SetValue("HistoryRecordCount", MobileProApp.Instance.FetchApplicationSettingValueInt("MobilePro.HistoryRecordCount"));
                xmlRequestFENREBEXRecordXmlNode.SetValue("SQLTableName", sqlMProMobileDBSchemaModelV15.mstrSQLTableName);

                // Repeats until the response marks itself as the last page. An empty page skips
                // processing and leaves the cursor unchanged. The loop does not check the
                // cancellation token itself; the token is only passed on to the page processor.
                do
                {

                    syncLogV10.LogPageRequest(xmlRequestFENREBEXCoreXmlDocument);
                    xmlResponseFENREBEXCoreXmlDocument = FPDSTWS.ExecuteFENREBEXTransfer(cstrInitialHistorySyncTransferName, xmlRequestFENREBEXCoreXmlDocument, 100000);
                    syncLogV10.PageRequestCompleted(xmlRequestFENREBEXCoreXmlDocument, xmlResponseFENREBEXCoreXmlDocument);
                    
                    if (xmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 0)
                    {
                        sqlMProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                        // Column metadata is read once, on the first non-empty page, through that
                        // page's transaction, and is reused for every later page.
                        if(sqlMProMobileDBSchemaColumnModelV10List is null)
                        {
                            sqlMProMobileDBSchemaColumnModelV10List = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>().FetchByMobileDBSchemaName(sqlMProSqliteTransactionV10, sqlMProMobileDBSchemaModelV15.mstrName);
                        }


                        // Writes the page's records locally and reports the count to the log. Its
                        // key output lands in strLastExportedPrimaryKey, which
                        // GetLastExportedDateAndID then compares against the page's IDs; its date
                        // output is not used for the cursor.
                        syncLogV10.RecordCount = svcMProMobileDBSchemaSVCV15.UpdateInsertDeletePulledExportFENREBEXTransferData(psysCancellationToken, ref sqlMProSqliteTransactionV10, sqlMProMobileDBSchemaModelV15, sqlMProMobileDBSchemaColumnModelV10List, xmlResponseFENREBEXCoreXmlDocument,
                                                                                            out datLastExportedDateWithISOFormat, out strLastExportedPrimaryKey, true, true, syncLogV10, false);

                        syncLogV10.LogExportPageProcessed(xmlResponseFENREBEXCoreXmlDocument, sqlMProSqliteTransactionV10, true);
                        sqlMProSqliteTransactionV10.CommitSqliteTransaction();
                        // Releases the committed transaction so the next page opens a new one. The
                        // variable stays set, and the catch and finally pass it to the same helper
                        // again.
                        MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);

                        // The cursor is recomputed from the response records and then written back
                        // into the request node for the next page.
                        GetLastExportedDateAndID(xmlResponseFENREBEXCoreXmlDocument, ref datLastExportedCreateDate, ref strLastExportedPrimaryKey);
                        xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedCreateDate", datLastExportedCreateDate);
                        xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strLastExportedPrimaryKey);

                    }

                } while (!xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess);


                // After the last page, addresses and lines from the input lists are flagged Synced
                // in a separate transaction. The incident number list is not passed to this
                // update.
                sqlMProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                MobileProVersionFactory.CreateVersionedObject<TransactionalHistoryStoreV15>().UpdateIncidentIsHistorySyncCompletedFlag(sqlMProSqliteTransactionV10, pstrCommaSeparatedAddressIDList, 
                    pstrCommaSeparatedLineIDList, TransactionalHistoryStoreV15.HISTORYSYNCSTATUS.Synced);
                sqlMProSqliteTransactionV10.CommitSqliteTransaction();
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);

                // Tells MessagingCenter subscribers to this message name that Incident data
                // changed. It is sent only after the flag update has committed.
                MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent("Incident"));
                
            }
            catch (Exception exc)
            {
                // Rolls back whichever transaction the variable last held before rethrowing under
                // the sync-failure message.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);
                throw new Exception("Failed to sync history work order data.", exc);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// Moves the cursor to the latest record in the response. A later date replaces both date
        /// and key, while an equal date replaces only the key, and only when the record's ID is a
        /// larger integer. MobileProRecordDate is used when present and non-empty, CreateDate
        /// otherwise, and a record with neither is ignored. Example: starting from (D0, "0") with
        /// records (D1, 5), (D1, 3), (D1, 9) and D1 later than D0, the first record sets both
        /// values, the second fails 3 &gt; 5, and the third wins 9 &gt; 5, ending at (D1, "9").
        /// </summary>
        private void GetLastExportedDateAndID(FENREBEXCoreXmlDocument pxmlResponseFENREBEXCoreXmlDocument, ref DateTime pdatLastExportedCreateDate,
           ref string pstrLastExportedPrimaryKey)
        {
            FENREBEXRecordXmlNode fpdrCurrent;

            for (int i = 0; i < pxmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount(); i++)
            {
                fpdrCurrent = pxmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(i);

                if (fpdrCurrent.ValueExists("MobileProRecordDate") && !fpdrCurrent.ValueIsEmpty("MobileProRecordDate"))
                {
                    if (fpdrCurrent.GetValueDateTime("MobileProRecordDate") > pdatLastExportedCreateDate)
                    {
                        pdatLastExportedCreateDate = fpdrCurrent.GetValueDateTime("MobileProRecordDate");
                        pstrLastExportedPrimaryKey = fpdrCurrent.GetValue("MobileProRecordID");
                    }
                    else if (fpdrCurrent.GetValueDateTime("MobileProRecordDate").Equals(pdatLastExportedCreateDate))
                    {
                        // The stored key is parsed with Convert.ToInt32, so a non-numeric key
                        // string throws FormatException here. This includes the key that came from
                        // the page processor's output.
                        if (fpdrCurrent.GetValueInteger("MobileProRecordID") > Convert.ToInt32(pstrLastExportedPrimaryKey))
                        {
                            pstrLastExportedPrimaryKey = fpdrCurrent.GetValue("MobileProRecordID");
                        }
                    }
                }
                else if (fpdrCurrent.ValueExists("CreateDate") && !fpdrCurrent.ValueIsEmpty("CreateDate"))
                {
                    if (fpdrCurrent.GetValueDateTime("CreateDate") > pdatLastExportedCreateDate)
                    {
                        pdatLastExportedCreateDate = fpdrCurrent.GetValueDateTime("CreateDate");
                        pstrLastExportedPrimaryKey = fpdrCurrent.GetValue("MobileProRecordID");
                    }
                    else if (fpdrCurrent.GetValueDateTime("CreateDate").Equals(pdatLastExportedCreateDate))
                    {
                        if (fpdrCurrent.GetValueInteger("MobileProRecordID") > Convert.ToInt32(pstrLastExportedPrimaryKey))
                        {
                            pstrLastExportedPrimaryKey = fpdrCurrent.GetValue("MobileProRecordID");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Syncs history for every transactional history table, in the order the store returns
        /// them. The table list and the parent-table relations are loaded over one connection that
        /// is closed before any transfer. One dictionary of parent ID blocks is shared by all
        /// tables, so a block read for one table is reused for the next. Cancellation is checked
        /// only after each table returns, so the table in progress runs its own cancel handling
        /// first.
        /// </summary>
        public void SyncAllTransactionalHistoryDataFromServer(CancellationToken psysCancellationToken)
        {
            MobileProSqliteConnectionV10 sqlMProSqliteConnectionV10 = null;
            Dictionary<string, string> dicParentPrimaryKeyLists = new Dictionary<string, string>();

            try
            {
                TransactionalTablesSVCV10 svcMProTransactionalTablesSVC = MobileProVersionFactory.CreateVersionedObject<TransactionalTablesSVCV10>();

                MobileDBSchemaStoreV15 sqlMProMobileDBSchemaStoreV15 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV15>();
                sqlMProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                List<MobileDBSchemaModelV15> sqlMProMobileDBSchemaModelV15List = sqlMProMobileDBSchemaStoreV15.FetchAllTransactionalHistoryTables(sqlMProSqliteConnectionV10);
                svcMProTransactionalTablesSVC.InitializeParentTransactionalTablesList(sqlMProSqliteConnectionV10);
                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);

                foreach (MobileDBSchemaModelV15 sqlMProMobileDBSchemaModelV10 in sqlMProMobileDBSchemaModelV15List)
                {
                    // Each table receives the parent table list the tables service holds for its
                    // schema name.
                    SyncTransactionalHistoryDataFromServer(psysCancellationToken, sqlMProMobileDBSchemaModelV10, dicParentPrimaryKeyLists, svcMProTransactionalTablesSVC.GetParentTransactionalTablesList(sqlMProMobileDBSchemaModelV10.mstrName));

                    if (psysCancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                }

            }
            catch (Exception exc)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);
                throw new Exception("Error performing sync of all Transactional History Data from Server. ", exc);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);
            }

        }

        /// <summary>
        /// Syncs one history table in two nested loops. The outer loop walks parent record ID
        /// blocks of 1000 at offsets 0, 1000, 2000 and so on, sending each parent table's block in
        /// a field named after that table plus "List". The inner loop follows server paging for
        /// that block until a response is the last page. If no cancellation was requested, the
        /// schema model is then saved with its advanced history last sync date and ID.
        /// </summary>
        public void SyncTransactionalHistoryDataFromServer(CancellationToken psysCancellationToken, MobileDBSchemaModelV15 psqlMobileDBSchemaModelV15, Dictionary<string, string> pdicParentPrimaryKeyLists, string[] parrParentTransactionalTablesList)
        {
            MobileProSqliteTransactionV10 sqlMProMobileProSqliteTransactionV10 = null;
            MobileProSqliteConnectionV10 sqlMProMobileProSqliteConnectionV10 = null;
            FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument;
            FENREBEXCoreXmlDocument xmlResponseFENREBEXCoreXmlDocument;
            FENREBEXRecordXmlNode xmlRequestFENREBEXRecordXmlNode;

            // Captured once at the start. Every parent block restarts its request cursor from
            // these stored values, not from the cursor reached in the previous block.
            DateTime datMaxHistoryLastSyncDate = psqlMobileDBSchemaModelV15.mdatHistoryLastSyncDate;
            string strMaxHistoryLastSyncID = psqlMobileDBSchemaModelV15.mstrHistoryLastSyncID;

            MobileDBSchemaSVCV15 svcMobileDBSchemaSVCV15 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaSVCV15>();
            MobileDBSchemaStoreV15 sqlMProMobileDBSchemaStoreV15 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV15>();
            List<MobileDBSchemaColumnModelV10> sqlMProMobileDBSchemaColumnModelV10List = null;

            string strParentList;
            string strDictionaryKey;

            // Size of each parent ID block, and also part of every cache key.
            int intPageSize = 1000;
            int intPageOffset = 0;
            DateTime datTransferDateOut = datMaxHistoryLastSyncDate;
            string strTransferKeyOut = strMaxHistoryLastSyncID;

            try
            {
                bool blnIsLastPage;
                bool blnIsListNotEmpty;

                SyncLogV10 syncLogV10 = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                syncLogV10.Initialize(SyncDirection.Export, Core.ServerSyncManager.SERVERSYNCTYPE.History, "History", "History", psqlMobileDBSchemaModelV15.mstrName, psqlMobileDBSchemaModelV15.mstrExportFENREBEXTransferName);


                xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
                xmlRequestFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.AppendRecordXmlNode();
                
                xmlRequestFENREBEXRecordXmlNode.SetValue("MobileProMobileDBSchemaName", psqlMobileDBSchemaModelV15.mstrName);
                xmlRequestFENREBEXRecordXmlNode.SetValue("MobileProPrimaryKeyFieldName", psqlMobileDBSchemaModelV15.mstrIDFieldName);

                xmlRequestFENREBEXRecordXmlNode.SetValue("SQLTableName", psqlMobileDBSchemaModelV15.mstrSQLTableName);
                xmlRequestFENREBEXRecordXmlNode.SetValue("EmployeeCode", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode);

                // Schema-specific fields are added once and stay on the request node for every
                // page.
                AddTransferSpecificInboundFields(psqlMobileDBSchemaModelV15.mstrName, xmlRequestFENREBEXRecordXmlNode);

                do
                {
                    // Each block starts out assumed to be the last one, with every list empty. Any
                    // parent list that reaches the block size or holds IDs changes these flags
                    // below.
                    blnIsLastPage = true;
                    blnIsListNotEmpty = false;
                    datTransferDateOut = datMaxHistoryLastSyncDate;
                    strTransferKeyOut = strMaxHistoryLastSyncID;

                    xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", datTransferDateOut.ToUniversalTime());
                    xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strTransferKeyOut);
                    // The cache key joins schema name, page size and offset; for example,
                    // "Incident" at offset 1000 gives "Incident10001000". This table's own block
                    // is fetched and cached here but is not put on the request; only the parent
                    // tables' blocks below are sent.
                    strDictionaryKey = psqlMobileDBSchemaModelV15.mstrName + intPageSize.ToString() + intPageOffset.ToString();
                    if (!pdicParentPrimaryKeyLists.ContainsKey(strDictionaryKey))
                    {
                        sqlMProMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        strParentList = GetParentRecordIDList(sqlMProMobileProSqliteConnectionV10, psqlMobileDBSchemaModelV15, intPageSize, intPageOffset);
                        MobileProSqliteConnectionV10.Dispose(sqlMProMobileProSqliteConnectionV10);
                        pdicParentPrimaryKeyLists.Add(strDictionaryKey, strParentList);
                    }

                    if (parrParentTransactionalTablesList != null)
                    {
                        // Starts at index 1, so the first entry of the parent table list is never
                        // sent. The table's own name is skipped wherever it appears.
                        for (int i = 1; i < parrParentTransactionalTablesList.Length; i++)
                        {
                            if (!parrParentTransactionalTablesList[i].Equals(psqlMobileDBSchemaModelV15.mstrName, StringComparison.OrdinalIgnoreCase))
                            {
                                strDictionaryKey = parrParentTransactionalTablesList[i] + intPageSize.ToString() + intPageOffset.ToString();

                                if (pdicParentPrimaryKeyLists.ContainsKey(strDictionaryKey))
                                {
                                    strParentList = pdicParentPrimaryKeyLists[strDictionaryKey];
                                }
                                else
                                {
                                    sqlMProMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                                    strParentList = GetParentRecordIDList(sqlMProMobileProSqliteConnectionV10, MobileProApp.Instance.GetMobileDBSchemaModelV10(parrParentTransactionalTablesList[i], sqlMProMobileProSqliteConnectionV10), intPageSize, intPageOffset);
                                    MobileProSqliteConnectionV10.Dispose(sqlMProMobileProSqliteConnectionV10);
                                    pdicParentPrimaryKeyLists.Add(strDictionaryKey, strParentList);
                                }
                                
                                xmlRequestFENREBEXRecordXmlNode.SetValue(parrParentTransactionalTablesList[i] + "List", strParentList);

                                if (!string.IsNullOrWhiteSpace(strParentList))
                                {
                                    blnIsListNotEmpty = true;
                                }

                                // A block with 1000 or more comma-separated entries keeps the
                                // outer loop going to the next offset. Splitting an empty string
                                // yields one piece, so an empty list counts as 1 here.
                                if (strParentList.Split(',').Length >= intPageSize)
                                {
                                    blnIsLastPage = false;
                                }
                            }
                        }
                    }

                    // The first block is always requested, even when there are no parent IDs.
                    // Later blocks are requested only if at least one parent list is non-empty.
                    if ((intPageOffset == 0) || (blnIsListNotEmpty))
                    {
                        do
                        {
                            syncLogV10.LogPageRequest(xmlRequestFENREBEXCoreXmlDocument);
                            // The transfer name comes from the schema model, so each table uses
                            // its own export history transfer.
                            xmlResponseFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(FPDSTWS.ExecuteFENREBEXTransfer(psqlMobileDBSchemaModelV15.mstrExportHistoryFENREBEXTransferName,
                                                                                        xmlRequestFENREBEXCoreXmlDocument, 100000));
                            syncLogV10.PageRequestCompleted(xmlRequestFENREBEXCoreXmlDocument, xmlResponseFENREBEXCoreXmlDocument);
                            // A transaction is begun for every response, even an empty one, and
                            // released at the end of each inner iteration.
                            sqlMProMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                            if (xmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 0)
                            {
                            

                                if (sqlMProMobileDBSchemaColumnModelV10List is null)
                                {
                                    sqlMProMobileDBSchemaColumnModelV10List = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>().FetchByMobileDBSchemaName(sqlMProMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV15.mstrName);

                                }

                                syncLogV10.RecordCount = svcMobileDBSchemaSVCV15.UpdateInsertDeletePulledExportFENREBEXTransferData(psysCancellationToken, ref sqlMProMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV15, sqlMProMobileDBSchemaColumnModelV10List, xmlResponseFENREBEXCoreXmlDocument, 
                                    out datTransferDateOut, out strTransferKeyOut, true, true, syncLogV10, false);
                                // The request cursor follows the processor's last date and key so
                                // that the next server page continues after them.
                                xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", datTransferDateOut);
                                xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strTransferKeyOut);

                                // The model only moves forward: its stored date and ID change only
                                // when this page's date is later than the stored date.
                                if (datTransferDateOut > psqlMobileDBSchemaModelV15.mdatHistoryLastSyncDate)
                                {
                                    psqlMobileDBSchemaModelV15.mstrHistoryLastSyncID = strTransferKeyOut;
                                    psqlMobileDBSchemaModelV15.mdatHistoryLastSyncDate = datTransferDateOut;
                                }

                                // blnIsLastPage here describes the parent ID block, not the server
                                // page.
                                syncLogV10.LogExportPageProcessed(xmlResponseFENREBEXCoreXmlDocument, sqlMProMobileProSqliteTransactionV10, blnIsLastPage);
                                sqlMProMobileProSqliteTransactionV10.CommitSqliteTransaction();
                            }

                            MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProMobileProSqliteTransactionV10);
                        } while (!xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess && !psysCancellationToken.IsCancellationRequested);
                    }

                    intPageOffset += intPageSize;

                } while (!blnIsLastPage && !psysCancellationToken.IsCancellationRequested);


                // The advanced cursor is written to the database only when no cancellation was
                // requested. A cancelled run leaves the stored row unchanged, although the
                // in-memory model has already been updated.
                if (!psysCancellationToken.IsCancellationRequested)
                {
                    sqlMProMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                    sqlMProMobileDBSchemaStoreV15.InsertOrReplace(sqlMProMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV15);
                    sqlMProMobileProSqliteTransactionV10.CommitSqliteTransaction();
                    MobileProSqliteConnectionV10.Dispose(sqlMProMobileProSqliteTransactionV10);
                }

            }
            catch (Exception exc)
            {
                // Releases the open transaction, and any parent-list connection left open by a
                // failed fetch, before wrapping the error with the table name.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProMobileProSqliteTransactionV10);
                MobileProSqliteConnectionV10.Dispose(sqlMProMobileProSqliteConnectionV10);

                throw new Exception("Failed to download historical data for " + psqlMobileDBSchemaModelV15.mstrName + " records.", exc);

            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMProMobileProSqliteTransactionV10);
                MobileProSqliteConnectionV10.Dispose(sqlMProMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Returns one block of a schema's parent record IDs as a single string, which the caller
        /// splits on commas to count entries.
        /// </summary>
        private string GetParentRecordIDList(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, int pintPageSize, int pintPageOffset)
        {
            return MobileProVersionFactory.CreateVersionedObject<TransactionalHistoryStoreV15>().FetchPageOfHistoryParentRecordIDs(psqlMobileProSqliteConnectionV10, psqlMobileDBSchemaModelV10, pintPageSize, pintPageOffset);
        }


        /// <summary>
        /// Adds request fields that only some schemas need, matched through ToLower. "incident"
        /// gets the address, line and incident number lists read from SQLite, "attachment" gets the
        /// user's KBAccess value, and any other schema gets nothing. A connection is opened only in
        /// the incident case, and the finally block disposes it on every path.
        /// </summary>
        private void AddTransferSpecificInboundFields(string pstrMobileDBSchemaName, FENREBEXRecordXmlNode pxmlRequestFENREBEXRecordXmlNode)
        {
            TransactionalHistoryStoreV15 sqlTransactionalHistoryStoreV15;
            MobileProSqliteConnectionV10 sqlMProSqliteConnectionV10 = null;

            try
            {

                switch (pstrMobileDBSchemaName.ToLower())
                {
                    case "incident":

                        sqlMProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        sqlTransactionalHistoryStoreV15 = MobileProVersionFactory.CreateVersionedObject<TransactionalHistoryStoreV15>();

                        pxmlRequestFENREBEXRecordXmlNode.SetValue("AddressIDList", sqlTransactionalHistoryStoreV15.FetchCustomerAddressIDs(sqlMProSqliteConnectionV10));
                        pxmlRequestFENREBEXRecordXmlNode.SetValue("LineIDList", sqlTransactionalHistoryStoreV15.FetchCompanyEquipmentIDList(sqlMProSqliteConnectionV10));
                        pxmlRequestFENREBEXRecordXmlNode.SetValue("IncidentNumberList", sqlTransactionalHistoryStoreV15.FetchIncidentNumberList(sqlMProSqliteConnectionV10));

                        MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);
                        break;
                    case "attachment":
                        pxmlRequestFENREBEXRecordXmlNode.SetValue("KBAccess", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrKBAccess);
                        break;
                }

            }
            catch (Exception exc)
            {
                throw new Exception("Failed to add transfer specific inbound fields for " + pstrMobileDBSchemaName + " historical sync.", exc);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMProSqliteConnectionV10);
            }
        }

    }
}
