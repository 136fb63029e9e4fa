/*
 * Keeps a local SQLite database in step with table, view and metadata definitions held on a
 * server, and pulls the row data for those tables. SyncMobileDBSchemaFromServer asks for changed
 * schema records, rebuilds each local table and then each view, and stores each schema with its
 * columns. SyncAllMetaDataFromServer pages through the rows of every metadata table and hands each
 * reply to UpdateInsertDeletePulledExportFENREBEXTransferData. That method picks between
 * server-built SQL lines and per-column record XML. Every method works inside a
 * MobileProSqliteTransactionV10 passed in by the caller, and the row loaders can commit that
 * transaction and hand back a new one through a ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaColumnInExportXmlNode;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Utilities.SyncLog;

namespace Ralrivel.MobilePro.Services.MobileDBSchemaSVC
{
    /// <summary>
    /// Holds no instance state, only constants, so every method gets its transaction and inputs as
    /// parameters. The protected virtual members (IsRecordEnabled, DisableMobileDBSchemaRecords and
    /// the two delete helpers) are where a derived class changes filtering, disabling and deletion.
    /// </summary>
    class MobileDBSchemaSVCV10
    {
        #region Constants and Static Variables

        /// <summary>
        /// Time budget in milliseconds for one SQLite transaction when a row loader runs in
        /// multi-transaction mode. After each statement or record the loader checks its stopwatch.
        /// Once more than 400 have passed, the work so far is committed and a new transaction is
        /// begun. A run of statements taking 1.3 seconds in all is therefore split by about three
        /// intermediate commits.
        /// </summary>
        public const int cintMillisecondsPerTransactionForBackgroundDownloads = 400;

        /// <summary>
        /// Name of the boolean value that marks a standard-format record as a deletion. When it
        /// reads true, the loader deletes the local row instead of writing it. A record without the
        /// value is read with the default false and is written.
        /// </summary>
        public const string cstrFENREBEXRecordIsDeleted = "MobileProRecordIsDeleted";

        /// <summary>
        /// Optional value name. When the first record of a page has it, every record on that page
        /// is keyed by this name instead of by the schema's own ID field name.
        /// </summary>
        public const string cstrMobileProRecordID = "MobileProRecordID";
        /// <summary>
        /// Optional value name read from the last record of a page to set the next page's
        /// modify-date cursor. When the record lacks it, the loader reads a value named ModifyDate
        /// instead.
        /// </summary>
        public const string cstrMobileProRecordModifyDate = "MobileProRecordModifyDate";

        #endregion

        #region Constructors


        /// <summary>
        /// Needs no setup, because every method takes all its state as arguments.
        /// </summary>
        public MobileDBSchemaSVCV10()
        {
        }

        #endregion


        #region Web Service Calls

        /// <summary>
        /// Sends one request for schema records changed since pdatLastExportedModifyDate and
        /// returns the server's reply without applying it. The request is a single record holding
        /// the date and an empty LastExportedName. No further pages are asked for, so the one reply
        /// is all the caller gets. Each step is recorded in a SyncLogV10 under the
        /// SchemaAndMetadata sync type.
        /// </summary>
        public FENREBEXCoreXmlDocument SyncAllModifiedMobileDBSchemasFromServer(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, DateTime pdatLastExportedModifyDate)
        {
            FENREBEXCoreXmlDocument xmlResponseFENREBEXCoreXmlDocument;
            try
            {
                // Initialized first, because every logging call below goes through this same log
                // object.
                SyncLogV10 fptSyncLog = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                fptSyncLog.Initialize(SyncDirection.Export, SERVERSYNCTYPE.SchemaAndMetadata, "MobileDBSchema", "MobileDBSchema", "MobileDBSchema", "RalrivelMobileProReadMobileDBSchema-InExport", psqlMobileProSqliteTransactionV10);

                // OUTBOUND marks this document as the request being sent. The reply is wrapped in
                // a separate document below.
                FENREBEXCoreXmlDocument fenrebexCoreXmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
                FENREBEXRecordXmlNode fenrebexRecordXmlNode = fenrebexCoreXmlDocument.AppendRecordXmlNode();
                fenrebexRecordXmlNode.SetValue("LastExportedModifyDate", pdatLastExportedModifyDate);
                fenrebexRecordXmlNode.SetValue("LastExportedName", string.Empty);

                //log the request
                fptSyncLog.LogPageRequest(fenrebexCoreXmlDocument, psqlMobileProSqliteTransactionV10);

                // Uses the same transfer name as the log entry above. The raw reply is cast to
                // XmlDocument before it is wrapped, so a reply of another type fails the cast and
                // ends up in the catch below.
                xmlResponseFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument((XmlDocument)FPDSTWS.ExecuteFENREBEXTransfer("RalrivelMobileProReadMobileDBSchema-InExport", fenrebexCoreXmlDocument, 100000));
                // The log's RecordCount is set to the number of record nodes in the reply before
                // the completion entries are written.
                fptSyncLog.RecordCount = xmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount();

                //log the response
                fptSyncLog.PageRequestCompleted(fenrebexCoreXmlDocument, xmlResponseFENREBEXCoreXmlDocument);
                // The reply is only logged here. Nothing from it is written to SQLite in this
                // method, because the caller applies it.
                fptSyncLog.LogExportPageProcessed(xmlResponseFENREBEXCoreXmlDocument, psqlMobileProSqliteTransactionV10, true);
            }
            catch (Exception ex)
            {
                // Any failure, including a logging or cast failure, is rethrown as a plain
                // Exception with the original as the inner exception.
                throw new Exception("Unable to export MobileProDBSchema records from the Ralrivel Web server\n", ex);
            }

            return xmlResponseFENREBEXCoreXmlDocument;
        }


        /// <summary>
        /// Brings local tables and views up to date with the schema records changed on the server
        /// since the stored sync date. Tables are handled in a first pass and views in a second.
        /// Each pass handles only records whose Type matches and that IsRecordEnabled accepts, and
        /// records of any other type are ignored. A schema record with no columns stops the whole
        /// sync with an exception, leaving the tables rebuilt so far in the caller's transaction.
        /// DisableMobileDBSchemaRecords runs last with the whole reply.
        /// </summary>
        public void SyncMobileDBSchemaFromServer(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {

            //
            //Fetch
            // the Mobile DB Schema records that have been modified on the server since last sync date
            //
            DateTime pdatLastExportedModifyDate = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>().FetchLastMobileDBSchemaSyncDate(psqlMobileProSqliteTransactionV10);
            // The reply holds every changed schema record in one document and is walked twice
            // below, once per pass.
            FENREBEXCoreXmlDocument xmlResponseFENREBEXCoreXmlDocument = this.SyncAllModifiedMobileDBSchemasFromServer(psqlMobileProSqliteTransactionV10, pdatLastExportedModifyDate);

            //
            //For
            // Each Mobile DB Schema
            //
            FMTReadMobileDBSchemaInExportXmlNodeV10 fptFMTReadMobileDBSchemaInExportXmlNodeV10 = MobileProVersionFactory.CreateVersionedObject<FMTReadMobileDBSchemaInExportXmlNodeV10>();
            //First handle tables
            for (int intXmlNodeCounter = 0; intXmlNodeCounter < xmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount(); intXmlNodeCounter++)
            {
                // One reader object is reused for every record. Initialize points it at the next
                // record node, so every property read after it belongs to that record until the
                // next Initialize call.
                fptFMTReadMobileDBSchemaInExportXmlNodeV10.Initialize(xmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(intXmlNodeCounter));

                // Views are skipped here and handled in the second pass. IsRecordEnabled returns
                // true in this class, so every table record passes unless a derived class
                // overrides it.
                if (fptFMTReadMobileDBSchemaInExportXmlNodeV10.Type == MobileDBSchemaType.TABLE && IsRecordEnabled(fptFMTReadMobileDBSchemaInExportXmlNodeV10))
                {
                    // A table with no columns cannot be built, so the sync stops here with an
                    // exception naming the table. Tables rebuilt earlier in this loop stay in the
                    // caller's transaction, and the caller commits or rolls them back.
                    if (fptFMTReadMobileDBSchemaInExportXmlNodeV10.GetColumns().Count == 0)
                    {
                        // Table errors use the Generic message type and DEFAULT display, while the
                        // matching view error below uses ServerSync and DISPLAY.
                        throw new MobileProException(
                            "\r\nPlease contact your system admin to perform an Update Dependencies on the Mobile DB Schema Table.\r\n\r\n" +
                            "Error occurred while creating table '" + fptFMTReadMobileDBSchemaInExportXmlNodeV10.Name + "'. No columns were synced from the server.",
                            StatusMessageType.Generic,
                            MobileProExceptionDisplayType.DEFAULT);
                    }

                    //Add MobilePro fields to local Sqlite Table
                    if (!fptFMTReadMobileDBSchemaInExportXmlNodeV10.IsLookupTable && !fptFMTReadMobileDBSchemaInExportXmlNodeV10.IsMetadataTable)
                    {
                        //Editable tables do not have local MobilePro support fields
                        fptFMTReadMobileDBSchemaInExportXmlNodeV10.AddMobileProTableFields(fptFMTReadMobileDBSchemaInExportXmlNodeV10.IsEditableTable);
                    }
                    else if (fptFMTReadMobileDBSchemaInExportXmlNodeV10.IsMetadataTable)
                    {
                        // A metadata table never reaches the branch above, because that branch
                        // excludes metadata tables, so it only gets these metadata support fields.
                        fptFMTReadMobileDBSchemaInExportXmlNodeV10.AddMobileProMetadataTableFields();
                    }
                    else if (fptFMTReadMobileDBSchemaInExportXmlNodeV10.IsLookupTable)
                    {
                        // Only reached for a lookup table that is not also a metadata table. A
                        // record flagged as both takes the metadata branch.
                        fptFMTReadMobileDBSchemaInExportXmlNodeV10.AddMobileProLookupTableFields();
                    }

                    //If local Database already has this table, then drop it first, in case table structure has changed
                    CreateSqliteTable(psqlMobileProSqliteTransactionV10, fptFMTReadMobileDBSchemaInExportXmlNodeV10);

                    // Runs after CreateSqliteTable, so the schema and column rows are stored only
                    // once the table was built. If the create fails, it throws before anything for
                    // this record is saved.
                    UpdateOrInsertMobileDBSchemaModelsV10(psqlMobileProSqliteTransactionV10, fptFMTReadMobileDBSchemaInExportXmlNodeV10);
                }
            }

            //Now handle Views
            //
            //Note: Views have to be handled after tables, because views may link tables, and create tables handling
            //       cleans out the sqlite statements column of the mobile db metadata table. 
            for (int intXmlNodeCounter = 0; intXmlNodeCounter < xmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount(); intXmlNodeCounter++)
            {
                // The reply is walked again from index 0 with the same reinitialization, so views
                // are created only after every table in the reply has been rebuilt.
                fptFMTReadMobileDBSchemaInExportXmlNodeV10.Initialize(xmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(intXmlNodeCounter));
                // Only VIEW records are handled here. TABLE records were done in the first pass,
                // and other types are ignored in both passes.
                if (fptFMTReadMobileDBSchemaInExportXmlNodeV10.Type == MobileDBSchemaType.VIEW && IsRecordEnabled(fptFMTReadMobileDBSchemaInExportXmlNodeV10))
                {
                    // Views are checked for columns too, because their column rows are stored in
                    // the schema column store just like a table's.
                    if (fptFMTReadMobileDBSchemaInExportXmlNodeV10.GetColumns().Count == 0)
                    {
                        throw new MobileProException(
                            "\r\nPlease contact your system admin to perform an Update Dependencies on the Mobile DB Schema Table.\r\n\r\n" +
                            "Error occurred while creating view '" + fptFMTReadMobileDBSchemaInExportXmlNodeV10.Name + "'. No columns were synced from the server.",
                            StatusMessageType.ServerSync,
                            MobileProExceptionDisplayType.DISPLAY);
                    }

                    //Add MobilePro fields to local Sqlite Table
                    if (!fptFMTReadMobileDBSchemaInExportXmlNodeV10.IsLookupTable && !fptFMTReadMobileDBSchemaInExportXmlNodeV10.IsMetadataTable)
                    {
                        //Editable tables do not have local MobilePro support fields
                        fptFMTReadMobileDBSchemaInExportXmlNodeV10.AddMobileProTableFields(fptFMTReadMobileDBSchemaInExportXmlNodeV10.IsEditableTable);
                    }

                    //If local Database already has this table, then drop it first, in case table structure has changed
                    CreateSqliteView(psqlMobileProSqliteTransactionV10, fptFMTReadMobileDBSchemaInExportXmlNodeV10);

                    // Saves the view's schema and column rows only after the view statement has
                    // run. CreateSqliteView throws first if the server SQL fails, so nothing is
                    // stored for that view.
                    UpdateOrInsertMobileDBSchemaModelsV10(psqlMobileProSqliteTransactionV10, fptFMTReadMobileDBSchemaInExportXmlNodeV10);
                }
            }

            // Called once with the whole reply after both passes. The base version does nothing,
            // so schema records are only disabled where a derived class overrides it.
            DisableMobileDBSchemaRecords(psqlMobileProSqliteTransactionV10, xmlResponseFENREBEXCoreXmlDocument);
        }

        /// <summary>
        /// Hook that receives the full schema reply after all tables and views are rebuilt. It is
        /// empty in this class.
        /// </summary>
        protected virtual void DisableMobileDBSchemaRecords(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FENREBEXCoreXmlDocument pxmlMobileDBSchemaFENREBEXXmlDocument)
        {

        }

        /// <summary>
        /// Filter hook used by both passes and by the column save in
        /// UpdateOrInsertMobileDBSchemaModelsV10. Returning false skips table or view creation and
        /// column storage for that record. Always true here.
        /// </summary>
        protected virtual bool IsRecordEnabled(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10)
        {
            return true;
        }


        /// <summary>
        /// Called to update or insert a MobileDBSchemaModel into the Sqlite database
        /// </summary>
        public virtual void UpdateOrInsertMobileDBSchemaModelsV10(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10)
        {
            // Writes one schema record and replaces its column rows. The existing row is fetched
            // by Name, so the same row is updated rather than duplicated.
            // LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel overwrites all the sync dates
            // and completion flags it sets, so an existing row loses its old sync progress.
            MobileDBSchemaStoreV10 odsMobileDBSchema = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
            MobileDBSchemaModelV10 odcMobileDBSchemaModelV10;
            MobileDBSchemaColumnStoreV10 odsMobileDBSchemaColumn = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>();

            try
            {
                //Retrieve Existing Mobile DB Schema, if exists, otherwise create it to update it with info from the FPDTRecord
                odcMobileDBSchemaModelV10 = odsMobileDBSchema.Fetch(psqlMobileProSqliteTransactionV10, pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name);

                // Fetch gives null when no row has that name. A new model is then created and
                // filled the same way, so inserts and updates share one path.
                odcMobileDBSchemaModelV10 = odcMobileDBSchemaModelV10 ?? MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV10>();
                //
                //Load fields
                //
                LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, odcMobileDBSchemaModelV10);

                //
                //Save Mobile DB Schema
                //
                odsMobileDBSchema.InsertOrReplace(psqlMobileProSqliteTransactionV10, odcMobileDBSchemaModelV10);

                //
                //Save columns
                //
                if (pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Type == MobileDBSchemaType.TABLE ||
                    pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Type == MobileDBSchemaType.VIEW)
                {
                    // Checked again here because this method is public and can be called without
                    // going through the passes that already filtered on it.
                    if (this.IsRecordEnabled(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10))
                    {
                        List<FMTReadMobileDBSchemaColumnInExportXmlNodeV10> fstlFMTReadMobileDBSchemaColumnInExportXmlNodeV10 = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.GetColumns();

                        // All stored column rows for this schema name are deleted before the new
                        // ones are inserted, so a column removed on the server does not stay in
                        // the local column list.
                        odsMobileDBSchemaColumn.Delete(psqlMobileProSqliteTransactionV10, pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name);

                        foreach (FMTReadMobileDBSchemaColumnInExportXmlNodeV10 fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10 in fstlFMTReadMobileDBSchemaColumnInExportXmlNodeV10)
                        {
                            // A new column model for each column node, since each one is handed to
                            // InsertOrReplace as its own row.
                            MobileDBSchemaColumnModelV10 odcMobileDBSchemaColumnModelV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnModelV10>();
                            this.LoadMobileDBSchemaColumnExportNodeIntoMobileDBSchemaColumnModel(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10, odcMobileDBSchemaColumnModelV10);

                            odsMobileDBSchemaColumn.InsertOrReplace(psqlMobileProSqliteTransactionV10, odcMobileDBSchemaColumnModelV10);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Include the name of the mobile db schema and Stack in the error
                throw new MobileProException("Error syncronizing MobileDBSchema table '" + pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name + "' from the Ralrivel server",
                                        ex,
                                        StatusMessageType.ServerSync,
                                        MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Copies one column node into a column model and tags it with the parent schema's Name.
        /// That name is how the row is found again, for example by FetchByMobileDBSchemaName in
        /// SyncAllMetaDataFromServer.
        /// </summary>
        public virtual void LoadMobileDBSchemaColumnExportNodeIntoMobileDBSchemaColumnModel(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                                            FMTReadMobileDBSchemaColumnInExportXmlNodeV10 fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10,
                                                                                            MobileDBSchemaColumnModelV10 psqlMobileDBSchemaColumnModelV10)
        {
            psqlMobileDBSchemaColumnModelV10.mstrMobileDBSchemaName = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name;
            psqlMobileDBSchemaColumnModelV10.mstrColumnName = fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10.ColumnName;
            psqlMobileDBSchemaColumnModelV10.menmDataType = fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10.DataType;
            psqlMobileDBSchemaColumnModelV10.mblnIsIDField = fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10.IsIDField;
            psqlMobileDBSchemaColumnModelV10.mstrReferencedColumn = fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10.ReferencedColumn;
        }

        /// <summary>
        /// Fills a schema model from a schema node. Descriptive fields are copied from the node.
        /// Every sync window date is reset to MIN_SQLDATETIME_1900_1_1, the initial and
        /// initial-extended completion flags are cleared, and LastSyncID is reset to the default
        /// for the ID type. A schema record the server sends again therefore starts its data sync
        /// state over, whatever the local row held before.
        /// </summary>
        public virtual void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            psqlMobileDBSchemaModelV10.mstrApplication = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Application;
            psqlMobileDBSchemaModelV10.mlngDependencyOrder = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.DependencyOrder;
            psqlMobileDBSchemaModelV10.mstrEntity = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Entity;
            psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.ExportFENREBEXTransferName;
            psqlMobileDBSchemaModelV10.menmIDFieldDataType = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IDFieldDataType;
            psqlMobileDBSchemaModelV10.mstrIDFieldName = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IDFieldName;
            psqlMobileDBSchemaModelV10.mstrImportFENREBEXTransferName = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.ImportFENREBEXTransferName;
            psqlMobileDBSchemaModelV10.mblnIsEditableTable = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IsEditableTable;
            psqlMobileDBSchemaModelV10.mblnIsLookupTable = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IsLookupTable;
            psqlMobileDBSchemaModelV10.mblnIsMetadataTable = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IsMetadataTable;
            // All sync cursor dates start at the minimum SQL date. The next metadata request,
            // built from mdatLastSyncDate, then asks for records changed since that minimum.
            psqlMobileDBSchemaModelV10.mdatLastSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatInitialSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatInitialSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatDifferentialSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatFullSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatFullSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            // The last-synced ID starts at the default column value for the ID type. The metadata
            // request sends that same value as LastExportedPrimaryKey on its first page.
            psqlMobileDBSchemaModelV10.mstrLastSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IDFieldDataType);
            psqlMobileDBSchemaModelV10.mdatModifyDate = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.ModifyDate;
            psqlMobileDBSchemaModelV10.mstrName = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name;
            psqlMobileDBSchemaModelV10.mstrSQLStatement = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.SQLStatement;
            psqlMobileDBSchemaModelV10.mstrSQLTableName = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.SQLTableName;
            psqlMobileDBSchemaModelV10.menmType = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Type;
            psqlMobileDBSchemaModelV10.mstrSQLMobileDBSchemaTableName = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.SQLMobileDBSchemaTableName;
            psqlMobileDBSchemaModelV10.mstrMenuEntryId = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.MenuEntryId;
            psqlMobileDBSchemaModelV10.mstrMenuEntrySQLiteRecordCountQuery = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.MenuEntrySQLiteRecordCountQuery;
            // Cleared so that SyncAllMetaDataFromServer sends IncludeRecordsToBeDeleted as false
            // on the next pull. It sets the flag back to true only after that pull ends.
            psqlMobileDBSchemaModelV10.mblnIsInitialSyncComplete = false;

            psqlMobileDBSchemaModelV10.mblnIsInitialExtendedSyncComplete = false;
            psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

            psqlMobileDBSchemaModelV10.mblnIsFullSyncComplete = true;   //We don't support the Full or Differential Synch Mobile DB schema options yet, so skip them by defaulting them to true.
            psqlMobileDBSchemaModelV10.mblnIsDifferentialSyncComplete = true;    
        }

        /// <summary>
        /// Creates a Mobile DB table
        /// </summary>
        public void CreateSqliteTable(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10)
        {
            // Rebuilds a table from scratch. The table is dropped, then a CREATE TABLE statement
            // is assembled from the reader's ID field and columns and run in the caller's
            // transaction. Dropping removes every row stored locally for the table, so those rows
            // are gone until they are pulled again.
            SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();

            List<FMTReadMobileDBSchemaColumnInExportXmlNodeV10> fstlFMTReadMobileDBSchemaColumnInExportXmlNodeV10;
            StringBuilder strSQL = new StringBuilder();

            try
            {
                //Clear out table
                sqlSqliteSchemaUtilV10.DropTable(psqlMobileProSqliteTransactionV10, pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name);

                strSQL.Clear();
                // Table and column names are placed into the statement as text rather than as
                // parameters, because SQLite does not accept parameters in place of identifiers.
                strSQL.Append("CREATE TABLE " + pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name + " (");

                // The ID column is written first and on its own, as the primary key with
                // case-insensitive comparison and a default from DefaultColumnValue for its type.
                // For an ID field named JobID, this part holds JobID, the type text, COLLATE
                // NOCASE PRIMARY KEY DEFAULT, then the default value in quotes and parentheses, a
                // comma and a line break.
                strSQL.Append(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IDFieldName);
                strSQL.Append(" " + pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IDFieldDataType);
                strSQL.Append(" COLLATE NOCASE PRIMARY KEY DEFAULT ('");
                strSQL.Append(sqlSqliteSchemaUtilV10.DefaultColumnValue(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IDFieldDataType));
                strSQL.AppendLine("'),");

                // Columns are read from the reader that the caller prepared before this call.
                fstlFMTReadMobileDBSchemaColumnInExportXmlNodeV10 = pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.GetColumns();
                for (int intCount = 0; intCount < fstlFMTReadMobileDBSchemaColumnInExportXmlNodeV10.Count; intCount++)
                {
                    // The third argument passed below is true only for editable tables, and only
                    // for columns whose names do not start with MobilePro in any letter case. The
                    // last argument tells the helper whether this index is the final one in the
                    // list.
                    FMTReadMobileDBSchemaColumnInExportXmlNodeV10 psqlMobileDBSchemaColumnModelV10 = fstlFMTReadMobileDBSchemaColumnInExportXmlNodeV10[intCount];

                    // The ID field is skipped because it already heads the statement. Listing it
                    // again would declare the same column twice.
                    if (psqlMobileDBSchemaColumnModelV10.IsIDField == false)
                    {
                        //Skip Adding the ID Field because it is already included in the above table creation statement
                        sqlSqliteSchemaUtilV10.GenerateSqlStmtToAddColumnToTable(psqlMobileDBSchemaColumnModelV10.ColumnName,
                                                                                psqlMobileDBSchemaColumnModelV10.DataType,
                                                                                pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.IsEditableTable && !psqlMobileDBSchemaColumnModelV10.ColumnName.StartsWith("MobilePro", StringComparison.OrdinalIgnoreCase),
                                                                                //Editable local tables do not have any local support columns
                                                                                strSQL, intCount == (fstlFMTReadMobileDBSchemaColumnInExportXmlNodeV10.Count - 1));
                    }
                }

                // WITHOUT ROWID has SQLite store rows keyed directly on the declared primary key.
                // SQLite allows that only when a primary key is declared, as the ID column above
                // is.
                strSQL.AppendLine(") WITHOUT ROWID;");

                // An empty parameter array is passed, since every value, including the ID default,
                // is already in the statement text.
                psqlMobileProSqliteTransactionV10.Execute(strSQL.ToString(), new object[] { });
            }
            catch (Exception ex)
            {
                //Include the name of the mobile db schema and Stack in the error
                throw new MobileProException("Error syncronizing MobileDBSchema table '" + pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name + "' from the Ralrivel server",
                                        ex,
                                        StatusMessageType.ServerSync,
                                        MobileProExceptionDisplayType.DEFAULT);
            }
        }



        /// <summary>
        /// Creates a Mobile DB view
        /// </summary>
        public void CreateSqliteView(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10)
        {
            // Replaces a view by dropping it and running the server's SQLStatement unchanged. That
            // statement has to create the view itself, and any tables it reads must already exist,
            // which the table-first pass order provides.
            SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();

            try
            {
                //Clear out table
                sqlSqliteSchemaUtilV10.DropView(psqlMobileProSqliteTransactionV10, pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name);

                // No parameters are bound, so the server statement has to be complete text.
                psqlMobileProSqliteTransactionV10.Execute(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.SQLStatement, new object[] { });
            }
            catch (Exception ex)
            {
                //Include the name of the mobile db schema and Stack in the error
                throw new MobileProException("Error syncronizing MobileDBSchema view '" + pxmlFMTReadMobileDBSchemaInExportXmlNodeV10.Name + "' from the Ralrivel server",
                                        ex,
                                        StatusMessageType.ServerSync,
                                        MobileProExceptionDisplayType.DEFAULT);
            }
        }


        /// <summary>
        /// Syncs the entire metadata tables from the service
        /// </summary>
        public void SyncAllMetaDataFromServer(CancellationToken psysCancellationToken, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // Pulls the rows of every metadata table page by page. For each table it sends a
            // request keyed on the stored last sync date and applies each page that has records
            // and no error. It moves the date and key cursors forward from each applied page and
            // stops after the last page or on cancellation. It then stores the table's new sync
            // date and marks its initial sync complete. All tables share the caller's transaction,
            // and any failure is rethrown naming the table being handled.
            MobileDBSchemaStoreV10 odsMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
            List<MobileDBSchemaModelV10> fstlMobileDBSchemaModelV10 = odsMobileDBSchemaStoreV10.FetchAllMetadataTables(psqlMobileProSqliteTransactionV10);

            // Starts null and is set from the UTCTimeStamp of the very first reply in this call.
            // It is declared outside the table loop and only set while null, so every metadata
            // table handled in one call gets that same timestamp as its new last sync date.
            DateTime? pdatLastExportedModifiedDate = null;
            FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument;
            FENREBEXRecordXmlNode xmlRequestFENREBEXRecordXmlNode;

            FENREBEXCoreXmlDocument xmlResponseFENREBEXCoreXmlDocument;
            // Holds the name of the table currently being pulled, so the catch block can name it.
            // It stays empty if the failure comes before the first table starts.
            string strLastExportedName = string.Empty;
            string strLastExportedPrimaryKey = string.Empty;

            try
            {
                DateTime datPageLastExportedModifiedDate;
                //
                //Fetch 
                //     the list of tables that are metadata tables
                //
                MobileDBSchemaColumnStoreV10 odsMobileDBSchemaColumn = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>();
                // Column rows for the current table. They are loaded lazily on the first page that
                // has records and reset to null for each table, so a table whose pages are all
                // empty never reads its columns.
                List<MobileDBSchemaColumnModelV10> fstlMobileDBSchemaColumnModelV10 = null;
                SyncLogV10 fptSyncLog;

                foreach (MobileDBSchemaModelV10 odcMobileDBSchemaModelV10 in fstlMobileDBSchemaModelV10)
                {
                    // Cancellation is checked per table. Once it is requested, the remaining
                    // tables get no request and their stored sync state is left as it was.
                    if (psysCancellationToken.IsCancellationRequested == false)
                    {
                        //log the request
                        fptSyncLog = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                        // A fresh log for each table, named after the table and its export
                        // transfer, records every page request for that table.
                        fptSyncLog.Initialize(SyncDirection.Export, SERVERSYNCTYPE.SchemaAndMetadata, "Metadata", "Metadata", odcMobileDBSchemaModelV10.mstrName, odcMobileDBSchemaModelV10.mstrExportFENREBEXTransferName, psqlMobileProSqliteTransactionV10);
                        fstlMobileDBSchemaColumnModelV10 = null;

                        xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
                        xmlRequestFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.AppendRecordXmlNode();
                        // Status is shown once per table, before its first request; later pages of
                        // the same table show nothing new.
                        ErrorLogger.ShowStatus("Retrieving " + odcMobileDBSchemaModelV10.mstrName + " configuration from Ralrivel server", 
                                                ErrorSeverity.Info, 
                                                StatusMessageType.ServerSync);

                        // The request record carries the table's name, its SQL table name and its
                        // key field name, plus the two paging cursors set below.
                        xmlRequestFENREBEXRecordXmlNode.SetValue("MobileDBSchemaName", odcMobileDBSchemaModelV10.mstrName);
                        xmlRequestFENREBEXRecordXmlNode.SetValue("SQLTableName", odcMobileDBSchemaModelV10.mstrSQLTableName);
                        xmlRequestFENREBEXRecordXmlNode.SetValue("PrimaryKeyFieldName", odcMobileDBSchemaModelV10.mstrIDFieldName);
                        // The first page uses the stored last sync date and the default key value
                        // for the ID type. Both cursors are overwritten after each applied page.
                        xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", odcMobileDBSchemaModelV10.mdatLastSyncDate);
                        xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", SqliteSchemaUtilV10.GetDefaultColumnValue(odcMobileDBSchemaModelV10.menmIDFieldDataType));
                        // Deleted records are asked for only once this table's initial sync is
                        // complete. LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel clears
                        // that flag whenever the schema record is synced again.
                        xmlRequestFENREBEXRecordXmlNode.SetValue("IncludeRecordsToBeDeleted", odcMobileDBSchemaModelV10.mblnIsInitialSyncComplete);

                        strLastExportedName = odcMobileDBSchemaModelV10.mstrName;

                        //Exporting loop
                        do
                        {
                            // Each page request is logged before it is sent, and its completion is
                            // logged after the reply arrives, whatever the reply holds.
                            fptSyncLog.LogPageRequest(xmlRequestFENREBEXCoreXmlDocument, psqlMobileProSqliteTransactionV10);

                            // The transfer name comes from the table's stored
                            // ExportFENREBEXTransferName, so each metadata table is read through
                            // its own transfer.
                            xmlResponseFENREBEXCoreXmlDocument = FPDSTWS.ExecuteFENREBEXTransfer(odcMobileDBSchemaModelV10.mstrExportFENREBEXTransferName, xmlRequestFENREBEXCoreXmlDocument, 100000);

                            if (pdatLastExportedModifiedDate == null)
                            {
                                // Only the first reply's timestamp is kept, so a long paged pull
                                // records the server time from its first page, not its last.
                                pdatLastExportedModifiedDate = xmlResponseFENREBEXCoreXmlDocument.UTCTimeStamp;
                            }

                            fptSyncLog.PageRequestCompleted(xmlRequestFENREBEXCoreXmlDocument, xmlResponseFENREBEXCoreXmlDocument);
                            // A reply with an error is neither applied nor used to move the
                            // cursors. The loop then sends the same request again unless the reply
                            // is flagged as the last page or cancellation is requested.
                            if (xmlResponseFENREBEXCoreXmlDocument.HasResponseError() == false)
                            {
                                // An empty page leaves the cursors unchanged.
                                if (xmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 0)
                                {
                                    if (fstlMobileDBSchemaColumnModelV10 == null)
                                    {
                                        // Fetched once per table from the schema column store.
                                        // These rows set the column list and order of the insert
                                        // statement.
                                        fstlMobileDBSchemaColumnModelV10 = odsMobileDBSchemaColumn.FetchByMobileDBSchemaName(psqlMobileProSqliteTransactionV10, odcMobileDBSchemaModelV10.mstrName);
                                    }

                                    // The ref argument is this method's own transaction parameter,
                                    // so a replaced transaction would be used for the rest of this
                                    // method. Here the multi-transaction flag keeps its default of
                                    // false, so the loader never commits or replaces it. The
                                    // returned count becomes the log's RecordCount for the page.
                                    fptSyncLog.RecordCount = UpdateInsertDeletePulledExportFENREBEXTransferData(psysCancellationToken, 
                                                                                                            ref psqlMobileProSqliteTransactionV10, 
                                                                                                            odcMobileDBSchemaModelV10, 
                                                                                                            fstlMobileDBSchemaColumnModelV10, 
                                                                                                            xmlResponseFENREBEXCoreXmlDocument, 
                                                                                                            out datPageLastExportedModifiedDate,
                                                                                                            out strLastExportedPrimaryKey);

                                    //Update Last Modified Timestamp for next page requests
                                    xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", datPageLastExportedModifiedDate);
                                    // The page's final modify date and key become the cursors sent
                                    // with the next request, so the next page is asked for from
                                    // the last record applied.
                                    xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strLastExportedPrimaryKey);
                                }

                                // Logged as processed only for replies without an error.
                                fptSyncLog.LogExportPageProcessed(xmlResponseFENREBEXCoreXmlDocument, psqlMobileProSqliteTransactionV10, true);
                            }
                        }
                        while (xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess == false && psysCancellationToken.IsCancellationRequested == false);

                        // Runs after paging stops, whether the last page arrived or cancellation
                        // was requested. The loop body always runs at least once, so the date has
                        // been set by this point and the cast does not fail.
                        odcMobileDBSchemaModelV10.mdatLastSyncDate = (DateTime)pdatLastExportedModifiedDate;
                        // The key cursor is reset to the default value, so the next call pages
                        // again from the stored date with no key position.
                        odcMobileDBSchemaModelV10.mstrLastSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(odcMobileDBSchemaModelV10.menmIDFieldDataType);
                        // From the next call on, requests for this table include records to be
                        // deleted.
                        odcMobileDBSchemaModelV10.mblnIsInitialSyncComplete = true;
                        // Saved in the same transaction as the pulled rows.
                        odsMobileDBSchemaStoreV10.InsertOrReplace(psqlMobileProSqliteTransactionV10, odcMobileDBSchemaModelV10);
                    }
                }
            }
            catch (Exception ex)
            {
                //Include the name of the mobile db schema and Stack in the error
                throw new MobileProException("Error downloading metadata for MobileDBSchema table '" + strLastExportedName + "' from the Ralrivel server",
                                        ex,
                                        StatusMessageType.ServerSync,
                                        MobileProExceptionDisplayType.DEFAULT);
            }
        }




        #region Pregenerated sql to Insert/Replace and Delete Sqlite records from existing record sets

        /// <summary>
        /// Decides the reply format from the first record only: a StaticSQliteSqliteStatement value
        /// there means the whole reply is pregenerated SQL. An empty reply returns false and goes
        /// to the standard loader.
        /// </summary>
        public bool IsMobileProSqliteInsUpStmtsXml(FENREBEXCoreXmlDocument pxmlResponseFENREBEXCoreXmlDocument)
        {
            return (pxmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 0 &&
                                pxmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(0).ValueExists("StaticSQliteSqliteStatement"));
        }

        /// <returns>The number of records inserted or replaced into the database</returns>
        public int UpdateInsertDeletePulledExportFENREBEXTransferData(CancellationToken psysCancellationToken, ref MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10,
                                                        MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, List<MobileDBSchemaColumnModelV10> plstMobileDBSchemaColumnModelV10,
                                                        FENREBEXCoreXmlDocument pxmlResponseFENREBEXCoreXmlDocument, 
                                                        out DateTime pdatLastExportedModifiedDate,
                                                        out string pstrLastExportedPrimaryKey,
                                                        bool pblnIsHistoryData = false, bool pblnMultiTransactionForTimeoutsOrSyncPause = false, SyncLogV10 pfptSyncLogV10 = null,
                                                        bool pblnIsOnDemandData = false)
        {
            // Routes a reply to one of the two loaders and returns that loader's count. The
            // pregenerated path ignores the column list and the history and on-demand flags, so
            // those only affect standard-format replies.
            int intNumRecords;
            if (IsMobileProSqliteInsUpStmtsXml(pxmlResponseFENREBEXCoreXmlDocument))
            {
                intNumRecords = UpdateInsertDeletePulledExportFENREBEXTransferDataPregeneratedSql(psysCancellationToken, 
                                                                                            ref psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10, pxmlResponseFENREBEXCoreXmlDocument, 
                                                                                            out pdatLastExportedModifiedDate,
                                                                                            out pstrLastExportedPrimaryKey,
                                                                                            pblnMultiTransactionForTimeoutsOrSyncPause, pfptSyncLogV10);
            }
            else
            {
                intNumRecords = InsertReplaceDeletePulledExportFENREBEXTransferDataStdFENREBEXXmlFormat(psysCancellationToken,
                                                                                            ref psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10, plstMobileDBSchemaColumnModelV10, pxmlResponseFENREBEXCoreXmlDocument,
                                                                                            out pdatLastExportedModifiedDate,
                                                                                            out pstrLastExportedPrimaryKey,
                                                                                            pblnIsHistoryData, pblnMultiTransactionForTimeoutsOrSyncPause, pfptSyncLogV10, pblnIsOnDemandData);
            }
            return intNumRecords;
        }

        /// <summary>
        /// Inserts or replaces the response data with pregenerated sql statements provided by the server
        /// Replaces the string "<<CRLF>>" and "<<LF>>" with the appropriate linefeed character
        /// Deletes records marked for deletion
        /// </summary>
        /// <param name="pblnMultiTransactionForTimeoutOrSyncPause">Should the update automatically commit after x seconds and start a new transaction?</param>
        /// <returns>The number of statements executed against the database</returns>
        private int UpdateInsertDeletePulledExportFENREBEXTransferDataPregeneratedSql(CancellationToken psysCancellationToken, ref MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, FENREBEXCoreXmlDocument pxmlResponseFENREBEXCoreXmlDocument,
                                                    out DateTime pdatLastExportedModifiedDate, 
                                                    out string pstrLastExportedPrimaryKey, 
                                                    bool pblnMultiTransactionForTimeoutOrSyncPause = false, SyncLogV10 pfptSyncLogV10 = null)
        {
            // Applies a reply made of one record holding SQL text. SqliteStatements and
            // DeleteSqliteStatements are newline-separated lists. Each insert line is appended to
            // the shared StaticSQliteSqliteStatement prefix and executed. Each delete line is then
            // executed on its own through DeletePregeneratedSQLRecordFromSqliteDB. The count
            // returned is the number of lines executed, inserts and deletes together.
            string[] strSQLGenerationStrings;
            string[] strDeleteSQLGenerationStrings;
            int intCounter;
            // Holds the statement being run so the catch block can quote it. It stays empty if the
            // failure comes before the first statement.
            string strSQL = string.Empty;
            string strStaticSQliteSqliteStatement;
            FENREBEXRecordXmlNode xmlResponseFENREBEXRecordXmlNode;
            int intNumRecords = 0;
            Stopwatch myStopWatch = new Stopwatch();

            // These defaults are returned when the reply does not hold exactly one record: an
            // empty key, DateTime.MinValue and a count of 0.
            pstrLastExportedPrimaryKey = string.Empty;
            pdatLastExportedModifiedDate = DateTime.MinValue;

            try
            {
                // The stopwatch runs only in multi-transaction mode. Otherwise the commit check
                // below is never reached.
                if (pblnMultiTransactionForTimeoutOrSyncPause)
                {
                    //Start the stopwatch to track how long the current transaction has run for
                    myStopWatch.Start();
                }

                //
                //Confirm
                // we are dealing with a read only table
                //
                if (psqlMobileDBSchemaModelV10.mblnIsEditableTable == true)
                {
                    // This path writes rows directly and has no step that keeps locally edited
                    // values, so editable tables are refused here and must arrive in the standard
                    // format.
                    throw new Exception("Editable table '" + psqlMobileDBSchemaModelV10.mstrSQLTableName + "' cannot be updated with MobileProSqliteInsUpStmtsXml formatted data.");
                }

                // Only a reply with exactly one record is processed. A reply with no records, or
                // with two or more, falls through with nothing executed.
                if (pxmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount() == 1)
                {
                    //Get The Response Data Item which is a big data item with pregenerated sql in it
                    xmlResponseFENREBEXRecordXmlNode = pxmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(0);

                    // The cursors for the next page come from this record's own values, not from
                    // the rows in the SQL.
                    pstrLastExportedPrimaryKey = xmlResponseFENREBEXRecordXmlNode.GetValue("LastExportedPrimaryKey", null);
                    pdatLastExportedModifiedDate = xmlResponseFENREBEXRecordXmlNode.GetValueDateTime("LastExportedModifyDate", null);
                    strStaticSQliteSqliteStatement = xmlResponseFENREBEXRecordXmlNode.GetValue("StaticSQliteSqliteStatement", null);
                    // Splitting on newline gives one statement per element. Text of a, newline, b,
                    // newline splits into three elements: a, b and an empty one, which the loop
                    // skips. So two statements run.
                    strSQLGenerationStrings = xmlResponseFENREBEXRecordXmlNode.GetValue("SqliteStatements", null).Split('\n');
                    strDeleteSQLGenerationStrings = xmlResponseFENREBEXRecordXmlNode.GetValue("DeleteSqliteStatements", null).Split('\n');

                    //
                    //Loop
                    // and execute each statement
                    //
                    for (intCounter = 0; intCounter < strSQLGenerationStrings.Length && psysCancellationToken.IsCancellationRequested == false; intCounter++)
                    {
                        if (String.IsNullOrEmpty(strSQLGenerationStrings[intCounter]) == false)
                        {
                            //Restore Carriage Return and Line Feed which cannot come through the FENREBEX
                            strSQL = strStaticSQliteSqliteStatement + strSQLGenerationStrings[intCounter].Replace("<<CRLF>>", "\n").Replace("<<LF>>", "\r");
                            // The text run is the static prefix followed by the line, with the two
                            // placeholder markers replaced as shown. With prefix P and line V the
                            // statement is PV, and the prefix itself is never altered.
                            psqlMobileProSqliteTransactionV10.Execute(strSQL, new object[] { });

                            // Counts lines executed, not rows changed.
                            intNumRecords++;

                            if (pblnMultiTransactionForTimeoutOrSyncPause == true)
                            {
                                // The commit check runs after each statement. When more than
                                // cintMillisecondsPerTransactionForBackgroundDownloads have passed
                                // since the last restart, or a pause is requested, the work so far
                                // is committed. With the 400 limit and statements of 150 ms each,
                                // the check first passes after the third statement, at about 450
                                // ms.
                                if (myStopWatch.ElapsedMilliseconds > cintMillisecondsPerTransactionForBackgroundDownloads || (pblnMultiTransactionForTimeoutOrSyncPause == true && MobileProApp.Instance.ServerSyncPauseRequested == true))
                                {
                                    //Commit what we've processed so far to avoid transaction timeouts in SQLite and start a new transaction
                                    psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                    if (pfptSyncLogV10 != null)
                                    {
                                        // The sync log is told its stopwatch is paused for the
                                        // length of the wait and is resumed after it.
                                        pfptSyncLogV10.SetStopWatchIsPaused(true);
                                    }

                                    // Called between the commit and the new transaction, so no
                                    // transaction is open during the wait.
                                    MobileProApp.Instance.SleepIfServerSyncPauseRequested();

                                    if (pfptSyncLogV10 != null)
                                    {
                                        pfptSyncLogV10.SetStopWatchIsPaused(false);
                                    }

                                    // Restarting from zero gives the next transaction its own full
                                    // time budget.
                                    myStopWatch.Restart();

                                    //We need to start a new transactions so that we don't lose records we've pulled if a user initiated sync gets through
                                    psqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                                }
                            }
                        }
                    }

                    //
                    //Loop
                    // and execute each delete statement
                    //
                    for (intCounter = 0; intCounter < strDeleteSQLGenerationStrings.Length && psysCancellationToken.IsCancellationRequested == false; intCounter++)
                    {
                        if (String.IsNullOrEmpty(strDeleteSQLGenerationStrings[intCounter]) == false)
                        {
                            //Restore Carriage Return and Line Feed which cannot come through the FENREBEX
                            strSQL = strDeleteSQLGenerationStrings[intCounter].Replace("<<CRLF>>", "\n").Replace("<<LF>>", "\r");
                            // Delete lines get no static prefix and go through the virtual delete
                            // hook. The hook's result is not used here, so every non-empty line is
                            // counted whether or not it removed a row.
                            DeletePregeneratedSQLRecordFromSqliteDB(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10, strSQL);

                            intNumRecords++;

                            if (pblnMultiTransactionForTimeoutOrSyncPause == true)
                            {
                                // Same commit, pause and restart sequence as the insert loop, so a
                                // long delete list is also split across transactions.
                                if (myStopWatch.ElapsedMilliseconds > cintMillisecondsPerTransactionForBackgroundDownloads || (pblnMultiTransactionForTimeoutOrSyncPause == true && MobileProApp.Instance.ServerSyncPauseRequested == true))
                                {
                                    //Commit what we've processed so far to avoid transaction timeouts in SQLite and start a new transaction
                                    psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                    if (pfptSyncLogV10 != null)
                                    {
                                        pfptSyncLogV10.SetStopWatchIsPaused(true);
                                    }

                                    MobileProApp.Instance.SleepIfServerSyncPauseRequested();

                                    if (pfptSyncLogV10 != null)
                                    {
                                        pfptSyncLogV10.SetStopWatchIsPaused(false);
                                    }

                                    myStopWatch.Restart();

                                    //We need to start a new transactions so that we don't lose records we've pulled if a user initiated sync gets through
                                    psqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                                }
                            }
                        }
                    }

                    // Checked once, after both loops. On cancellation the open transaction is
                    // rolled back and disposed, dropping the statements run since the last commit,
                    // while earlier commits stay. The caller's reference then still points at this
                    // disposed transaction.
                    if (psysCancellationToken.IsCancellationRequested == true)
                    {
                        psqlMobileProSqliteTransactionV10.RollbackAndDisposeTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown with the table name and the last statement text attempted.
                throw new MobileProException("Unable to insert or update the FPTDS-Sqlite based record into table '" + psqlMobileDBSchemaModelV10.mstrName + "' into the Sqlite database.",
                                        "FENREBEX Sqlite statement '" + strSQL + "'",
                                        ex,
                                        StatusMessageType.Generic,
                                        MobileProExceptionDisplayType.DEFAULT);
            }

            return intNumRecords;
        }

        /// <summary>
        /// Runs one pregenerated delete statement and returns true only when Execute reports 1.
        /// Derived classes can override it to delete differently.
        /// </summary>
        protected virtual bool DeletePregeneratedSQLRecordFromSqliteDB(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, string pstrSQLStatement)
        {
            return psqlMobileProSqliteTransactionV10.Execute(pstrSQLStatement, new object[] { }) == 1;
        }

        #endregion

        #region Standard FENREBEX format Insert or Replace and Delete of Sqlite records from existing record sets

        /// <summary>
        /// Inserts or replaces the Xml response data 
        /// </summary>
        /// <returns>The number of records inserted or replaced into the database</returns>
        public int InsertReplaceDeletePulledExportFENREBEXTransferDataStdFENREBEXXmlFormat(CancellationToken psysCancellationToken, ref MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10,
            List<MobileDBSchemaColumnModelV10> plstMobileDBSchemaColumnModelV10, FENREBEXCoreXmlDocument pxmlResponseFENREBEXCoreXmlDocument, 
            out DateTime pdatLastExportedModifiedDate,
            out string pstrLastExportedPrimaryKey,
            bool pblnIsHistory = false, bool pblnMultiTransactionForTimeoutOrSyncPause = false, SyncLogV10 pfptSyncLogV10 = null, bool pblnIsOnDemand = false)
        {
            // Applies a page of standard records. It first builds one INSERT OR REPLACE statement
            // from the stored column list. Then, for each record, it either deletes the local row,
            // when MobileProRecordIsDeleted is true, or binds one value per column and runs the
            // statement. Editable tables add an _OV companion value for each ordinary column and
            // keep locally changed values for records pending sync. The count covers both written
            // and deleted records, and the out cursors come from the last record handled.
            FENREBEXRecordXmlNode xmlResponseFENREBEXRecordXmlNode = null;
            int intLoopCounter;
            // Reused for each record and cleared before it is filled, so values never carry over
            // from one record to the next.
            List<object> fstlSqliteParameterValues = new List<object>();
            string strSQL;
            StringBuilder strTableColumns = new StringBuilder();
            StringBuilder strTableColumnParamNames = new StringBuilder();
            int intCounter;
            MobileDBSchemaColumnModelV10 fptMobileDBSchemaColumnModelV10 = null;
            int intNumRecords = 0;
            object objIDOfRecordDeleted;
            // Positions of the support columns in the column list, found in the first loop. A
            // value of -1 means the table has no such column, and since no loop index is -1, the
            // matching value branch is then never taken.
            int intIDFieldColumnIndex = -1;
            int intIsUnreadColumnIndex = -1;
            int intIsNewColumnIndex = -1;
            int intIsPendingSyncColumnIndex = -1;
            int intErrorOccurredColumnIndex = -1;
            int intErrorTextColumnIndex = -1;

            int intIsHistoryColumnIndex = -1;
            int intIsHistorySyncCompleteColumnIndex = -1;
            
            int intOnDemandSyncDateTimeIndex = -1;

            DynamicTableStoreV10 ousDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            bool blnIsMobileProColumn;
            DynamicTableRecordV10 fptDynamicTableRecordV10 = null;

            SqliteSchemaUtilV10 svrWSRSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();

            Stopwatch myStopWatch = new Stopwatch();
            // Comma-separated IDs of rows actually deleted, used in the warning logged after the
            // loop.
            StringBuilder strDeletedIDBuilder = new StringBuilder();
            int intNumRecordsDeleted = 0;

            string strRecordErrorMessage  = string.Empty;

            pstrLastExportedPrimaryKey = string.Empty;
            // Defaults kept for an empty page: an empty key and the minimum SQL date.
            pdatLastExportedModifiedDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

            try
            {
                // An empty page changes nothing and returns 0.
                if (pxmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 0)
                {
                    // The first record is read here only to choose the ID column name below.
                    xmlResponseFENREBEXRecordXmlNode = pxmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(0);

                    //
                    //Loop
                    // through the Mobile column data to generate the strings we need to execute SQL
                    //
                    for (intCounter = 0; intCounter < plstMobileDBSchemaColumnModelV10.Count; intCounter++)
                    {
                        // The column and parameter lists are built once per page from the stored
                        // columns, in their stored order. The per-record loop below adds values in
                        // that same order.
                        if (psysCancellationToken.IsCancellationRequested == false)
                        {
                            fptMobileDBSchemaColumnModelV10 = plstMobileDBSchemaColumnModelV10[intCounter];

                            // Support columns are recognised by a MobilePro prefix in any letter
                            // case.
                            blnIsMobileProColumn = fptMobileDBSchemaColumnModelV10.mstrColumnName.StartsWith("MobilePro", StringComparison.InvariantCultureIgnoreCase);

                            // Each index is set during the iteration for its own column, so the
                            // _OV check further down already sees the current column's index when
                            // comparing.
                            if (fptMobileDBSchemaColumnModelV10.mblnIsIDField == true)
                            {
                                intIDFieldColumnIndex = intCounter;
                            }
                            else if ("MOBILEPROISUNREAD".Equals(fptMobileDBSchemaColumnModelV10.mstrColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                intIsUnreadColumnIndex = intCounter;
                            }
                            else if ("MOBILEPROISNEW".Equals(fptMobileDBSchemaColumnModelV10.mstrColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                intIsNewColumnIndex = intCounter;
                            }
                            else if ("MOBILEPROISPENDINGSYNC".Equals(fptMobileDBSchemaColumnModelV10.mstrColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                intIsPendingSyncColumnIndex = intCounter;
                            }
                            else if ("MOBILEPROSYNCERROROCCURRED".Equals(fptMobileDBSchemaColumnModelV10.mstrColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                intErrorOccurredColumnIndex = intCounter;
                            }
                            else if ("MOBILEPROSYNCERRORTEXT".Equals(fptMobileDBSchemaColumnModelV10.mstrColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                intErrorTextColumnIndex = intCounter;
                            }
                            else if ("MOBILEPROISHISTORY".Equals(fptMobileDBSchemaColumnModelV10.mstrColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                intIsHistoryColumnIndex = intCounter;
                            }
                            else if ("MOBILEPROISHISTORYSYNCCOMPLETE".Equals(fptMobileDBSchemaColumnModelV10.mstrColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                intIsHistorySyncCompleteColumnIndex = intCounter;
                            }
                            else if ("MOBILEPROONDEMANDSYNCDATETIME".Equals(fptMobileDBSchemaColumnModelV10.mstrColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                intOnDemandSyncDateTimeIndex = intCounter;
                            }

                            // A separator goes before every name except the first, in both lists.
                            if (strTableColumns.Length > 0)
                            {
                                strTableColumns.Append(", ");
                                strTableColumnParamNames.Append(", ");
                            }
                            strTableColumns.Append(fptMobileDBSchemaColumnModelV10.mstrColumnName);
                            strTableColumnParamNames.Append("@");
                            strTableColumnParamNames.Append(fptMobileDBSchemaColumnModelV10.mstrColumnName);

                            //Beware! Editable tables do not have MobilePro support columns, so make sure you don't reference any of the MobilePro support columns while processing editable tables
                            if (psqlMobileDBSchemaModelV10.mblnIsEditableTable == true &&
                                intCounter != intIDFieldColumnIndex &&
                                intCounter != intIsUnreadColumnIndex &&
                                intCounter != intIsNewColumnIndex &&
                                intCounter != intIsPendingSyncColumnIndex &&
                                intCounter != intErrorOccurredColumnIndex &&
                                intCounter != intErrorTextColumnIndex &&
                                intCounter != intIsHistoryColumnIndex &&
                                blnIsMobileProColumn == false)  //We have some mobile pro data columns on our transfer to allow us to pass notes, but this shouldn't apply to MobilePro columns.  i.e. MobileProPageTitle, MobileProPhotoDescription
                            {
                                // For an editable table, each ordinary column gets a companion
                                // column with an _OV suffix, placed right after it. For columns
                                // JobID (the ID), Notes and MobileProIsNew, the lists become
                                // JobID, Notes, Notes_OV, MobileProIsNew and @JobID, @Notes,
                                // @Notes_OV, @MobileProIsNew.
                                strTableColumns.Append(", ");
                                strTableColumns.Append(fptMobileDBSchemaColumnModelV10.mstrColumnName);
                                strTableColumns.Append("_OV");

                                strTableColumnParamNames.Append(", ");
                                strTableColumnParamNames.Append("@");
                                strTableColumnParamNames.Append(fptMobileDBSchemaColumnModelV10.mstrColumnName);
                                strTableColumnParamNames.Append("_OV");
                            }
                        }
                    }

                    //Insert or Replace statement
                    strSQL = "INSERT OR REPLACE INTO " + psqlMobileDBSchemaModelV10.mstrName + "(" + strTableColumns.ToString() + ") VALUES(" + strTableColumnParamNames.ToString() + ");";

                    // Chosen once per page from the first record. If that record has a
                    // MobileProRecordID value, every record on the page is keyed by that name;
                    // otherwise it is keyed by the schema's ID field name. The same name is used
                    // for pending-sync checks, local fetches, deletes and the returned key cursor.
                    string strIDColumnName = (xmlResponseFENREBEXRecordXmlNode.ValueExists(cstrMobileProRecordID) == true ? cstrMobileProRecordID : psqlMobileDBSchemaModelV10.mstrIDFieldName);

                    for (intLoopCounter = 0; intLoopCounter < pxmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount(); intLoopCounter++)
                    {
                        // Cancellation is checked per record. A cancelled page stops writing, but
                        // the deletions so far are still logged and the cursors are still set.
                        if (psysCancellationToken.IsCancellationRequested == false)
                        {
                            // Start has no effect while the stopwatch is already running, so
                            // calling it for each record starts it only once. Elapsed time counts
                            // from the first record or from the last restart.
                            if (pblnMultiTransactionForTimeoutOrSyncPause == true)
                            {
                                //Start the stopwatch to track how long the current transaction has run for
                                myStopWatch.Start();
                            }

                            // Cleared for each record, so a local row fetched for one record is
                            // never applied to the next.
                            fptDynamicTableRecordV10 = null;

                            xmlResponseFENREBEXRecordXmlNode = pxmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(intLoopCounter);

                            // For editable tables, the local row is loaded only when it is pending
                            // sync. A row loaded here makes the value loop keep its dirty column
                            // values instead of the server's.
                            if (psqlMobileDBSchemaModelV10.mblnIsEditableTable == true)
                            {
                                switch (psqlMobileDBSchemaModelV10.menmIDFieldDataType)
                                {
                                    case SqlServerFieldDataType.INT:
                                    case SqlServerFieldDataType.SMALLINT:
                                    case SqlServerFieldDataType.TINYINT:
                                        {
                                            // Only a record pending sync is fetched here, and only
                                            // for editable tables. A non-null record tells the
                                            // column loop to keep dirty local values. Integer keys
                                            // are read as integers, and all
                                            // other key types are read as text.
                                            if (ousDynamicTableStoreV10.IsPendingSync(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10, xmlResponseFENREBEXRecordXmlNode.GetValueInteger(strIDColumnName, null)) == true)
                                            {
                                                fptDynamicTableRecordV10 = ousDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrName, xmlResponseFENREBEXRecordXmlNode.GetValueInteger(strIDColumnName, null));
                                            }
                                        }
                                        break;

                                    default:
                                        {
                                            if (ousDynamicTableStoreV10.IsPendingSync(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10, xmlResponseFENREBEXRecordXmlNode.GetValue(strIDColumnName, null)) == true)
                                            {
                                                fptDynamicTableRecordV10 = ousDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrName, xmlResponseFENREBEXRecordXmlNode.GetValue(strIDColumnName, null));
                                            }
                                        }
                                        break;
                                }
                            }

                            fstlSqliteParameterValues.Clear();

                            // Attachment rows are adjusted before being written, matched by exact
                            // case-sensitive name. When the local row already has a Document
                            // value, the server record takes the local file path and is marked
                            // downloaded. Otherwise, when a local file path exists, the file at
                            // the path returned by GetOVFilePath decides. If that file exists, the
                            // local path is copied in. If it does not, the local file and its
                            // thumbnail are deleted and no local path is copied.
                            if (psqlMobileDBSchemaModelV10.mstrName == "Attachment")
                            {
                                DynamicTableRecordV10 odcAttachment = ousDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrName, xmlResponseFENREBEXRecordXmlNode.GetValue(strIDColumnName, null));
                                if (odcAttachment != null && !string.IsNullOrWhiteSpace(odcAttachment["Document"].ValueString))
                                {
                                    xmlResponseFENREBEXRecordXmlNode.SetValue("MobileProFilePath", odcAttachment["MobileProFilePath"].ValueString);
                                    xmlResponseFENREBEXRecordXmlNode.SetValue("MobileProIsDownloaded", true);
                                }
                                else if (odcAttachment != null && !string.IsNullOrWhiteSpace(odcAttachment["MobileProFilePath"].ValueString))
                                {
                                    // Stored paths are made absolute through the client profile
                                    // helper before any file check.
                                    string overlay = AttachmentUtilities.GetOVFilePath(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(odcAttachment["MobileProFilePath"].ValueString));

                                    if (!File.Exists(overlay))
                                    {
                                        overlay = MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(odcAttachment["MobileProFilePath"].ValueString);

                                        if (File.Exists(overlay))
                                        {
                                            // Each delete is skipped when its file is absent.
                                            File.Delete(overlay);
                                        }

                                        overlay = AttachmentUtilities.GetThumbnailPath(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(odcAttachment["MobileProFilePath"].ValueString));

                                        if (File.Exists(overlay))
                                        {
                                            File.Delete(overlay);
                                        }
                                    }
                                    else
                                    {
                                        xmlResponseFENREBEXRecordXmlNode.SetValue("MobileProFilePath", odcAttachment["MobileProFilePath"].ValueString);
                                    }
                                }
                            }

                            // A record marked MobileProRecordIsDeleted takes the delete branch
                            // below. Any other record, including one without that value, is
                            // written.
                            if (!xmlResponseFENREBEXRecordXmlNode.GetValueBoolean(cstrFENREBEXRecordIsDeleted, false))
                            {
                                //
                                //Loop
                                // through the Mobile column data to load the parameters we need to execute SQL
                                //
                                for (intCounter = 0; intCounter < plstMobileDBSchemaColumnModelV10.Count; intCounter++)
                                {
                                    if (psysCancellationToken.IsCancellationRequested == false)
                                    {
                                        fptMobileDBSchemaColumnModelV10 = plstMobileDBSchemaColumnModelV10[intCounter];

                                        blnIsMobileProColumn = fptMobileDBSchemaColumnModelV10.mstrColumnName.StartsWith("MobilePro", StringComparison.InvariantCultureIgnoreCase);

                                        // Support columns get fixed values on every server write,
                                        // whatever the server sent. IsUnread is set to true;
                                        // IsNew, IsPendingSync and SyncErrorOccurred are set to
                                        // false; and SyncErrorText is set to empty.
                                        if (intCounter == intIsUnreadColumnIndex)
                                        {
                                            //The record is new
                                            fstlSqliteParameterValues.Add(true);
                                        }
                                        else if (intCounter == intIsNewColumnIndex)
                                        {
                                            fstlSqliteParameterValues.Add(false);
                                        }
                                        else if (intCounter == intIsPendingSyncColumnIndex)
                                        {
                                            fstlSqliteParameterValues.Add(false);
                                        }
                                        else if (intCounter == intErrorOccurredColumnIndex)
                                        {
                                            fstlSqliteParameterValues.Add(false);
                                        }
                                        else if (intCounter == intErrorTextColumnIndex)
                                        {
                                            fstlSqliteParameterValues.Add(string.Empty);
                                        }
                                        else if (intCounter == intIsHistoryColumnIndex)
                                        {
                                            // The history, history-sync-complete and on-demand
                                            // columns need the current local row. It is fetched
                                            // here once if the editable-table step did not load
                                            // it, and later columns of this record reuse it,
                                            // including the dirty-value check below.
                                            if (fptDynamicTableRecordV10 == null)
                                            {
                                                fptDynamicTableRecordV10 = ousDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrName, xmlResponseFENREBEXRecordXmlNode.GetValue(strIDColumnName, null));
                                            }

                                            // IsHistory is true only during a history pull, and
                                            // then only when the row is not yet stored or is
                                            // already marked as history. For example, a history
                                            // pull of a row stored with MOBILEPROISHISTORY 0
                                            // writes false.
                                            fstlSqliteParameterValues.Add(pblnIsHistory && 
                                                (fptDynamicTableRecordV10 == null || fptDynamicTableRecordV10["MOBILEPROISHISTORY"].ValueInt == 1));
                                        }
                                        else if (intCounter == intIsHistorySyncCompleteColumnIndex)
                                        {
                                            if (fptDynamicTableRecordV10 == null)
                                            {
                                                fptDynamicTableRecordV10 = ousDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrName, xmlResponseFENREBEXRecordXmlNode.GetValue(strIDColumnName, null));
                                            }

                                            // Taken from the local row, or 0 for a row not yet
                                            // stored, so a server write never changes this flag.
                                            fstlSqliteParameterValues.Add((fptDynamicTableRecordV10 == null ? 0 : fptDynamicTableRecordV10["MOBILEPROISHISTORYSYNCCOMPLETE"].ValueInt));
                                        }
                                        else if (intCounter == intOnDemandSyncDateTimeIndex)
                                        {
                                            if (fptDynamicTableRecordV10 == null)
                                            {
                                                fptDynamicTableRecordV10 = ousDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrName, xmlResponseFENREBEXRecordXmlNode.GetValue(strIDColumnName, null));
                                            }

                                            if (pblnIsOnDemand == false)
                                            {
                                                //We don't need to set a ondemand sync date because this is automatically triggered
                                                fstlSqliteParameterValues.Add(FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1);
                                            }
                                            else if (fptDynamicTableRecordV10 == null)
                                            {
                                                //We need to set an ondemand sync date so we can ensure this record is automatically requested on the next block of record syncs
                                                //This later will be reset if the server returns new data
                                                fstlSqliteParameterValues.Add(SysUtilsV10.DateTimeNowHoursMinutesSecondsMilliseconds);
                                            }
                                            else
                                            {
                                                //Retain last sync date, we don't want to break our escape clause to automatically stop resyncing this timestamp
                                                fstlSqliteParameterValues.Add(fptDynamicTableRecordV10["MOBILEPROONDEMANDSYNCDATETIME"].Value);
                                            }
                                        }
                                        else if (fptDynamicTableRecordV10 != null && fptDynamicTableRecordV10[fptMobileDBSchemaColumnModelV10.mstrColumnName].IsDirty())    //Overwrite local value with UserUpdated value
                                        {
                                            // A locally changed value is written in place of the
                                            // server's, with DBNull for a value cleared locally.
                                            // On an editable table its _OV companion gets the
                                            // server value converted to the column type, or DBNull
                                            // when the server sent null.
                                            if (fptDynamicTableRecordV10[fptMobileDBSchemaColumnModelV10.mstrColumnName].IsValueNull())
                                            {
                                                fstlSqliteParameterValues.Add(DBNull.Value);
                                            }
                                            else
                                            {
                                                fstlSqliteParameterValues.Add(fptDynamicTableRecordV10[fptMobileDBSchemaColumnModelV10.mstrColumnName].Value);
                                            }

                                            //Beware! Editable tables do not have MobilePro support columns, so make sure you don't reference any of the MobilePro support columns while processing editable tables
                                            if (psqlMobileDBSchemaModelV10.mblnIsEditableTable == true &&
                                                intCounter != intIDFieldColumnIndex &&
                                                blnIsMobileProColumn == false)  //We have some mobile pro data columns on our transfer to allow us to pass notes, but this shouldn't apply to MobilePro columns.  i.e. MobileProPageTitle, MobileProPhotoDescription
                                            {
                                                if (xmlResponseFENREBEXRecordXmlNode.ValueIsNull(fptMobileDBSchemaColumnModelV10.mstrColumnName) == false)
                                                {
                                                    fstlSqliteParameterValues.Add(svrWSRSqliteSchemaUtilV10.ConvertTextToCSharpType(xmlResponseFENREBEXRecordXmlNode.GetValue(fptMobileDBSchemaColumnModelV10.mstrColumnName, null), fptMobileDBSchemaColumnModelV10.menmDataType));
                                                }
                                                else
                                                {
                                                    fstlSqliteParameterValues.Add(DBNull.Value);
                                                }
                                            }
                                        }
                                        else if (xmlResponseFENREBEXRecordXmlNode.ValueExists(fptMobileDBSchemaColumnModelV10.mstrColumnName))
                                        {
                                            // A null server value is added as a named
                                            // SqliteParameter holding DBNull rather than as a bare
                                            // value, for both the column and its _OV companion.
                                            if (xmlResponseFENREBEXRecordXmlNode.ValueIsNull(fptMobileDBSchemaColumnModelV10.mstrColumnName))
                                            {
                                                fstlSqliteParameterValues.Add(new SqliteParameter("@" + fptMobileDBSchemaColumnModelV10.mstrColumnName, DBNull.Value));

                                                //Beware! Editable tables do not have MobilePro support columns, so make sure you don't reference any of the MobilePro support columns while processing editable tables
                                                if (psqlMobileDBSchemaModelV10.mblnIsEditableTable == true &&
                                                    intCounter != intIDFieldColumnIndex &&
                                                    blnIsMobileProColumn == false)  //We have some mobile pro data columns on our transfer to allow us to pass notes, but this shouldn't apply to MobilePro columns.  i.e. MobileProPageTitle, MobileProPhotoDescription
                                                {
                                                    fstlSqliteParameterValues.Add(new SqliteParameter("@" + fptMobileDBSchemaColumnModelV10.mstrColumnName + "_OV", DBNull.Value));
                                                }
                                            }
                                            else
                                            {
                                                // The server text is converted to the C# type for
                                                // the column's data type before it is bound.
                                                fstlSqliteParameterValues.Add(svrWSRSqliteSchemaUtilV10.ConvertTextToCSharpType(xmlResponseFENREBEXRecordXmlNode.GetValue(fptMobileDBSchemaColumnModelV10.mstrColumnName, null), fptMobileDBSchemaColumnModelV10.menmDataType));

                                                //Beware! Editable tables do not have MobilePro support columns, so make sure you don't reference any of the MobilePro support columns while processing editable tables
                                                if (psqlMobileDBSchemaModelV10.mblnIsEditableTable == true &&
                                                    intCounter != intIDFieldColumnIndex &&
                                                    blnIsMobileProColumn == false)  //We have some mobile pro data columns on our transfer to allow us to pass notes, but this shouldn't apply to MobilePro columns.  i.e. MobileProPageTitle, MobileProPhotoDescription
                                                {
                                                    // The _OV companion gets the same converted value as
                                                    // its column, so after a plain server write the two
                                                    // match.
                                                    fstlSqliteParameterValues.Add(fstlSqliteParameterValues[fstlSqliteParameterValues.Count - 1]);
                                                }
                                            }
                                        }
                                        else if (fptMobileDBSchemaColumnModelV10.mstrColumnName.EndsWith("_System", StringComparison.OrdinalIgnoreCase) == true &&
                                                    fptMobileDBSchemaColumnModelV10.menmDataType == SqlServerFieldDataType.DATETIME)
                                        {
                                            //
                                            //Local Support columns should not throw a fit when they don't exist as they may exist only for local processing
                                            //i.i.                  LastOpenedDate_System
                                            //
                                            fstlSqliteParameterValues.Add(SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME));

                                            //Beware! Editable tables do not have MobilePro support columns, so make sure you don't reference any of the MobilePro support columns while processing editable tables
                                            if (psqlMobileDBSchemaModelV10.mblnIsEditableTable == true &&
                                                intCounter != intIDFieldColumnIndex &&
                                                blnIsMobileProColumn == false)  //We have some mobile pro data columns on our transfer to allow us to pass notes, but this shouldn't apply to MobilePro columns.  i.e. MobileProPageTitle, MobileProPhotoDescription
                                            {
                                                // A column missing from the server record is
                                                // tolerated only when its name ends in _System, in
                                                // any letter case, and its type is DATETIME. It and
                                                // its companion then get the DATETIME default. Any
                                                // other missing column stops the page with an
                                                // exception naming the column and the schema.
                                                fstlSqliteParameterValues.Add(SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME));
                                            }
                                        }
                                        else
                                        {
                                            //We are missing a field, so this is a big problem
                                            throw new MobileProException("Missing mandatory field '" + fptMobileDBSchemaColumnModelV10.mstrColumnName + "' when syncing '" + fptMobileDBSchemaColumnModelV10.mstrMobileDBSchemaName + "' data from the server.",
                                                                    StatusMessageType.Generic,
                                                                    MobileProExceptionDisplayType.DEFAULT);
                                        }
                                    }
                                }

                                // One execution per record, with the values in column order. With
                                // the example columns above, a record binds four values: JobID,
                                // Notes, Notes_OV and MobileProIsNew.
                                psqlMobileProSqliteTransactionV10.Execute(strSQL, fstlSqliteParameterValues);
                            }
                            else
                            {
                                //Delete the SQLite Record
                                objIDOfRecordDeleted = svrWSRSqliteSchemaUtilV10.ConvertTextToCSharpType(xmlResponseFENREBEXRecordXmlNode.GetValue(strIDColumnName, null), psqlMobileDBSchemaModelV10.menmIDFieldDataType);
                                // The key is converted to the schema's ID type before the delete.
                                // Only a delete that reports one row adds the ID to the warning
                                // list. A deletion record for a row not stored locally is still
                                // counted in the return value but is not logged.
                                if (DeleteStdFENREBEXXmlFormatRecordFromSqliteDB(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10, objIDOfRecordDeleted))
                                {
                                    if (strDeletedIDBuilder.Length > 0)
                                    {
                                        strDeletedIDBuilder.Append(",");
                                    }
                                    strDeletedIDBuilder.Append(objIDOfRecordDeleted);
                                    intNumRecordsDeleted++;
                                }

                                //CALENDAR INTEGRATION
                                if (psqlMobileDBSchemaModelV10.mstrName == "TimeSheetDetail" && MobileProApp.Instance.CalendarIntegrationManagerV10.mblnCalendarIntegrationActive)
                                {
                                    // Runs for every TimeSheetDetail deletion record while
                                    // calendar integration is active, whether or not a local row
                                    // was deleted. It gets the converted key as text.
                                    MobileProApp.Instance.CalendarIntegrationManagerV10.DeleteCalendarEvent(objIDOfRecordDeleted.ToString(), psqlMobileProSqliteTransactionV10);
                                }
                            }

                            // Counts every record handled, whether written or deleted.
                            intNumRecords++;

                            if (pblnMultiTransactionForTimeoutOrSyncPause == true)
                            {
                                // Same commit, pause and restart sequence as the pregenerated
                                // loader, checked after each record. The replacement transaction
                                // reaches the caller through the ref parameter.
                                if (myStopWatch.ElapsedMilliseconds > cintMillisecondsPerTransactionForBackgroundDownloads || (pblnMultiTransactionForTimeoutOrSyncPause == true && MobileProApp.Instance.ServerSyncPauseRequested == true))
                                {
                                    //Commit what we've processed so far to avoid transaction timeouts in SQLite and start a new transaction
                                    psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                    if (pfptSyncLogV10 != null)
                                    {
                                        pfptSyncLogV10.SetStopWatchIsPaused(true);
                                    }

                                    MobileProApp.Instance.SleepIfServerSyncPauseRequested();

                                    if (pfptSyncLogV10 != null)
                                    {
                                        pfptSyncLogV10.SetStopWatchIsPaused(false);
                                    }

                                    myStopWatch.Restart();

                                    //We need to start a new transactions so that we don't lose records we've pulled if a user initiated sync gets through
                                    psqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                                }
                            }
                        }
                    }

                    // Deletions are summed up once per page, as a warning listing the deleted IDs
                    // and as a count in the sync summary log. For IDs 12, 15 and 20 the message
                    // reads 3 records deleted, followed by the list 12,15,20.
                    if (intNumRecordsDeleted > 0)
                    {
                        ErrorLogger.LogError(ErrorSeverity.Warning,
                                              intNumRecordsDeleted.ToString() + " record" + (intNumRecordsDeleted > 1 ? "s" : "") + " deleted for '" + psqlMobileDBSchemaModelV10.mstrName + "' by the transfer '" + psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName + "'.\nIDs of deleted records: \n" + strDeletedIDBuilder.ToString(),
                                              StatusMessageType.ServerSync,
                                              psqlMobileProSqliteTransactionV10);

                        MobileProApp.Instance.mfptSyncSummaryLogV10.LogDeletedRecords(psqlMobileDBSchemaModelV10.mstrName, intNumRecordsDeleted);
                    }

                    // The cursors come from the last record node fetched in the loop, which after
                    // a full run is the page's final record. Its key is returned as text, read
                    // under the page's ID column name.
                    pstrLastExportedPrimaryKey = xmlResponseFENREBEXRecordXmlNode.GetValue(strIDColumnName, null);
                    // MobileProRecordModifyDate takes precedence over ModifyDate when the record
                    // has it.
                    pdatLastExportedModifiedDate = (xmlResponseFENREBEXRecordXmlNode.ValueExists(cstrMobileProRecordModifyDate) ? xmlResponseFENREBEXRecordXmlNode.GetValueDateTime(cstrMobileProRecordModifyDate, null) : xmlResponseFENREBEXRecordXmlNode.GetValueDateTime("ModifyDate", null));
                }
            }
            catch (Exception ex)
            {
                // Column and record details are added only when a column had been reached. The
                // column shown is the last one either loop touched, and the ID is read under the
                // schema's ID field name.
                if (fptMobileDBSchemaColumnModelV10 != null &&
                    xmlResponseFENREBEXRecordXmlNode != null)
                {
                    strRecordErrorMessage = "\n" +
                                            "Column: " + fptMobileDBSchemaColumnModelV10.mstrColumnName + "\n" +
                                            "DataType: " + fptMobileDBSchemaColumnModelV10.menmDataType.ToString() + "\n" +
                                            "Value: " + (xmlResponseFENREBEXRecordXmlNode.ValueExists(fptMobileDBSchemaColumnModelV10.mstrColumnName) ? (xmlResponseFENREBEXRecordXmlNode.ValueIsNull(fptMobileDBSchemaColumnModelV10.mstrColumnName) ? "Value is NULL" : "'" + xmlResponseFENREBEXRecordXmlNode.GetValue(fptMobileDBSchemaColumnModelV10.mstrColumnName, null) + "'") : "Value is missing from FENREBEX Record XML") + "\n" +
                                            "ID: " + (xmlResponseFENREBEXRecordXmlNode.ValueExists(psqlMobileDBSchemaModelV10.mstrIDFieldName) ? (xmlResponseFENREBEXRecordXmlNode.ValueIsNull(psqlMobileDBSchemaModelV10.mstrIDFieldName) ? "Value is NULL" : "'" + xmlResponseFENREBEXRecordXmlNode.GetValue(psqlMobileDBSchemaModelV10.mstrIDFieldName, null) + "'") : "Value is missing from FENREBEX Record XML");
                }

                // Rethrown as a plain Exception carrying the table name and those details, with
                // the original as the inner exception.
                throw new Exception("\nUnable to Update Or Insert MobileDBSchema metadata record '" + psqlMobileDBSchemaModelV10.mstrName + "' into Sqlite database." +
                    strRecordErrorMessage +
                    "\n", ex);
            }

            return intNumRecords;
        }

        protected virtual bool DeleteStdFENREBEXXmlFormatRecordFromSqliteDB(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, object objIDOfRecordToDelete)
        {
            return psqlMobileProSqliteTransactionV10.Execute("Delete from " + psqlMobileDBSchemaModelV10.mstrName + " where " + psqlMobileDBSchemaModelV10.mstrIDFieldName + " = @ID", new object[] { objIDOfRecordToDelete }) == 1;
        }

        #endregion

        #endregion
    }
}
