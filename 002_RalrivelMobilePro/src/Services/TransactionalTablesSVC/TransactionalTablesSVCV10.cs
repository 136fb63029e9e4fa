/*
 * Moves transactional records between the local SQLite database and the server in both directions
 * through named FENREBEX transfers. Upload works through the upload sync queue one row at a time.
 * Hooks may adjust each row's stored request XML before it is sent, and the per-record response
 * then decides whether the local row is marked clean, whether its temporary integer key is swapped
 * for the server key, or whether the queue row is kept with an error. Download walks every
 * transactional table through Initial, Differential, Full, ChildFull and InitialExtended passes;
 * each pass keeps its own date window and last-modified cursor on the table's schema row and
 * splits parent record IDs into chunks so child tables are fetched per parent.
 * InitializeParentTransactionalTablesList must run before any download or parent lookup, and
 * several protected virtual hooks are empty here and can be overridden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.Attachment;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaHierarchy;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Data.System.WorkflowProcess;
using Ralrivel.MobilePro.Services.MobileDBSchemaSVC;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SyncLog;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Services.TransactionalTablesSVC
{
    class TransactionalTablesSVCV10
    {
        /// <summary>
        /// Dependency rows loaded by InitializeParentTransactionalTablesList. Element 0 of each row
        /// is a child table name, and elements 1 onward are the tables it depends on. The field
        /// stays null until that method runs, so every lookup below needs it called first.
        /// </summary>
        public string[][] marrTransactionTableParentDependenciesList;
        /// <summary>
        /// Application-setting store that AddTransferSpecificInboundFields reads for the project
        /// sync level setting name and its default value.
        /// </summary>
        private MProApplicationSettingStoreV10 msqlApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
        /// <summary>
        /// Chunk size for parent ID lists in download requests. A list that reaches this many IDs
        /// makes SyncTransactionalDataFromServer request another chunk at the next offset, and the
        /// same value is the page size used when fetching cached parent key lists.
        /// </summary>
        public const int cintTransactionalDataParentRecordIDPageSize = 1000;

        /// <summary>
        /// Request field read from the first record of a queued request to find its workflow
        /// process, before the default form and base table fallbacks are tried.
        /// </summary>
        public const string cstrFENREBEXWorkflowProcessCodeFieldName = "FENREBEXWorkflowProcessCode";
        /// <summary>
        /// Request field that carries the earlier server error text back to the server when a
        /// single-record queue row is sent again.
        /// </summary>
        public const string cstrFENREBEXPreviousSyncAttemptErrorMessage = "FENREBEXPreviousSyncAttemptErrorMessage";

        public TransactionalTablesSVCV10()
        {

        }

        /// <summary>
        /// Replaces any earlier list with the rows from the schema hierarchy store. Call it before
        /// the parent lookups and before either download method, because all of them read the field
        /// directly.
        /// </summary>
        public void InitializeParentTransactionalTablesList(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            MobileDBSchemaHierarchyStoreV10 qMobileDBSchemaRelationStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaHierarchyStoreV10>();

            this.marrTransactionTableParentDependenciesList = qMobileDBSchemaRelationStoreV10.FetchTransactionTableParentDependenciesList(psqlMobileProSqliteConnectionV10);
        }

        /// <summary>
        /// Returns the dependency row whose element 0 matches the table name, ignoring case, or
        /// null when no row matches. The scan does not stop at a match, so when two rows share a
        /// name the later row is returned. The returned array still holds the table itself at index
        /// 0, so callers read parents from index 1.
        /// </summary>
        public string[] GetParentTransactionalTablesList(string pstrTableName)
        {
            string[] arrParentTablesList = null;

            foreach (string[] parrParentDependenciesList in this.marrTransactionTableParentDependenciesList)
            {
                if (parrParentDependenciesList[0].Equals(pstrTableName, StringComparison.OrdinalIgnoreCase))
                {
                    arrParentTablesList = parrParentDependenciesList;
                }
            }

            return arrParentTablesList;
        }

        /// <summary>
        /// True when the table appears as a parent, at element 1 or later, in any dependency row.
        /// The scan starts at row 0, so every row is checked.
        /// </summary>
        public bool IsParentTransactionalTable(string pstrTableName)
        {
            bool blnIsParentTable = false;

            for (int intIndex = 0; intIndex < this.marrTransactionTableParentDependenciesList.Length; intIndex++)
            {
                // The blnIsParentTable != true test stops the inner scan at the first match.
                // Because the test is checked again for every later row, a later non-matching
                // element cannot overwrite the true result.
                for (int intChildIndex = 1; intChildIndex < this.marrTransactionTableParentDependenciesList[intIndex].Length && blnIsParentTable != true; intChildIndex++)
                {
                    blnIsParentTable = this.marrTransactionTableParentDependenciesList[intIndex][intChildIndex].Equals(pstrTableName, StringComparison.OrdinalIgnoreCase);
                }
            }

            return blnIsParentTable;
        }

        /// <summary>
        /// Sends Pending queue rows first, then sends rows in Error status again. Each pass runs
        /// until the queue returns no row of that status or cancellation is requested.
        /// </summary>
        public void SyncAllTransactionalDataToServer(System.Threading.CancellationToken psysCancellationToken)
        {
            this.SyncTransactionalDataToServer(psysCancellationToken, UploadSyncQueueStatus.Pending);
            this.SyncTransactionalDataToServer(psysCancellationToken, UploadSyncQueueStatus.Error);
        }

        /// <summary>
        /// Processes upload queue rows of one status, one at a time. Each step opens its own
        /// short-lived connection or transaction, so no database handle is held during the network
        /// call. After sending the stored request, a second transaction applies the per-record
        /// result to the local rows. That transaction then deletes the queue row, or saves the
        /// error text and the remaining request back onto it. A lost connection rethrows and ends
        /// the whole pass; any other send failure is recorded against the row, and the loop moves
        /// on.
        /// </summary>
        private void SyncTransactionalDataToServer(System.Threading.CancellationToken psysCancellationToken, UploadSyncQueueStatus penumUploadSyncQueueStatus)
        {
            UploadSyncQueueStoreV10 qUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
            MobileProSqliteConnectionV10 qMobileProSqliteConnectionV10 = null;
            UploadSyncQueueModelV10 qUploadSyncQueueModelV10;
            FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument;
            FENREBEXCoreXmlDocument xmlResponseFENREBEXCoreXmlDocument = null;
            FENREBEXRecordXmlNode xmlResponseFENREBEXRecordXmlNode = null;
            MobileDBSchemaModelV10 qMobileDBSchemaModelV10;
            MobileProSqliteTransactionV10 qMobileProSqliteTransactionV10 = null;
            SqliteSchemaUtilV10 qSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            DynamicTableStoreV10 qDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            DynamicTableRecordV10 qDynamicTableRecordV10 = null;
            Exception syncException = null;

            ServerSyncRecordPrimaryKeySwappedEvent sqlServerSyncRecordPrimaryKeySwappedEvent = null;
            string strSyncPrimaryKeyMappingKey;
            // Cursor passed to FetchNextRecordToSync. It starts at -1 and is set to the row ID of
            // every row taken, including rows that are skipped, and that value is passed back on
            // the next fetch.
            int intSyncedPKCounter = -1;
            // Set true only by ProcessSyncedNewIntegerPrimaryKeyRecords when a temporary key was
            // replaced. After commit it decides whether the key mapping is recorded and which
            // message is sent. It is reset at the start of each queue row.
            bool blnCommitSqliteTransaction;
            string strSyncErrorTextLog = String.Empty;
            string strEventErrors = String.Empty;
            bool blnSyncErrorOccured;

            // One sync log per schema, created the first time a schema appears in this pass and
            // reused for every later row of that schema, so totals can be written once per schema
            // after the loop.
            Dictionary<string, SyncLogV10> sqlSyncLogs = new Dictionary<string, SyncLogV10>();
            SyncLogV10 sqlSyncLog;

            string strMobileDBSchemaEntity = null, strRecordDescription = null;

            try
            {
                // Each iteration handles one queue row. A continue jumps straight to the while
                // test, so skipped rows still go through the finally that releases the connection.
                do
                {
                    // Per-row state is cleared here because these variables live outside the loop.
                    // Without the reset, a response or exception left from the previous row would
                    // be applied to this one.
                    strSyncErrorTextLog = "";
                    blnCommitSqliteTransaction = false;
                    syncException = null;
                    xmlResponseFENREBEXCoreXmlDocument = null;
                    xmlResponseFENREBEXRecordXmlNode = null;
                    try
                    {
                        qMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                        qUploadSyncQueueModelV10 = qUploadSyncQueueStoreV10.FetchNextRecordToSync(qMobileProSqliteConnectionV10, intSyncedPKCounter, penumUploadSyncQueueStatus);

                        // Rows with an associated errored row are not sent. The else branch below
                        // only moves the cursor past them, so they stay in the queue with their
                        // current status.
                        if (qUploadSyncQueueModelV10 != null && !this.AssociatedErroredUploadSyncQueueRecordExists(qMobileProSqliteConnectionV10, qUploadSyncQueueModelV10))
                        {
                            // When the store reports an earlier errored queue row for this one,
                            // the row is left queued and untouched. The cursor is advanced before
                            // the continue, so the next fetch moves on to another row.
                            bool blnPreviousErroredSyncQueueRecordExists = qUploadSyncQueueStoreV10.PreviousErroredSyncQueueRecordExists(qMobileProSqliteConnectionV10, qUploadSyncQueueModelV10);

                            intSyncedPKCounter = qUploadSyncQueueModelV10.mintRowID;

                            if (blnPreviousErroredSyncQueueRecordExists)
                            {
                                continue;
                            }

                            // The schema model supplies the ID field name and type, the import
                            // transfer name and the default form name that later steps use.
                            qMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(qUploadSyncQueueModelV10.mstrMobileDBSchemaName, qMobileProSqliteConnectionV10);

                            // The request is parsed from the model's stored XML string. It is
                            // parsed again after each step that can rewrite that string, because
                            // those steps change the model and not this object.
                            xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(qUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);

                            // The log is created and initialized on this row's connection the
                            // first time a schema appears; later rows of the same schema add to
                            // the existing log.
                            if (!sqlSyncLogs.ContainsKey(qUploadSyncQueueModelV10.mstrMobileDBSchemaName))
                            {
                                sqlSyncLog = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                                sqlSyncLog.Initialize(SyncDirection.Import, Core.ServerSyncManager.SERVERSYNCTYPE.Full, "Trans", "Transaction", qUploadSyncQueueModelV10.mstrMobileDBSchemaName, qMobileDBSchemaModelV10.mstrImportFENREBEXTransferName, qMobileProSqliteConnectionV10);
                                sqlSyncLogs.Add(qMobileDBSchemaModelV10.mstrName, sqlSyncLog);
                            }
                            else
                            {
                                sqlSyncLog = sqlSyncLogs[qMobileDBSchemaModelV10.mstrName];
                            }
                            // The connection is released here, and each later step opens its own.
                            // As a result, no connection or transaction is open when the transfer
                            // is executed.
                            MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);

                            try
                            {
                                // Attachments are checked against their parent first. An invalid
                                // parent raises a MobileProException that the catch below handles
                                // like any send failure, so the file is not sent and the error is
                                // recorded on the queue row.
                                if (qUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("Attachment", StringComparison.OrdinalIgnoreCase))
                                {
                                    qMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                                    if (!this.IsAttachmentParentValid(qMobileProSqliteConnectionV10, qUploadSyncQueueModelV10, out strMobileDBSchemaEntity))
                                    {
                                        strRecordDescription = ErrorLogger.GetRecordDescription(qUploadSyncQueueModelV10.mstrMobileDBSchemaName, qUploadSyncQueueModelV10.mstrRecordID, qMobileProSqliteConnectionV10);
                                        MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);
                                        throw new MobileProException("Failed to sync attachment " + strRecordDescription + " due to invalid parent record " + strMobileDBSchemaEntity + @".",
                                            StatusMessageType.ServerSync, MobileProExceptionDisplayType.DEFAULT);
                                    }
                                    MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);
                                }
                                else if (qUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("ChecklistItem", StringComparison.OrdinalIgnoreCase))
                                {
                                    // For checklist items, records that point at attachments with
                                    // a temporary DocumentIndex of -1 or lower are split into
                                    // their own queue rows and removed from this row's XML. This
                                    // happens in one committed transaction, before the
                                    // version-date hook runs and the request is parsed again.
                                    qMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                                    this.SeparateTemporaryIDAttachmentRecordsForChecklist(qMobileProSqliteTransactionV10, qUploadSyncQueueModelV10);

                                    qMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProSqliteTransactionV10);

                                    qMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                                    this.AddIncidentTaskChecklistVersionDateTimeField(qMobileProSqliteConnectionV10, qUploadSyncQueueModelV10);
                                    MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);

                                    xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(qUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);
                                }

                                qMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                                this.AddFENREBEXCreateOrUpdateFlag(qMobileProSqliteConnectionV10, qUploadSyncQueueModelV10, qMobileDBSchemaModelV10);
                                MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);

                                xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(qUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);

                                // Only a single-record row carries the earlier server error back.
                                // The server-error prefix is removed and leading and trailing
                                // newlines are trimmed, so a stored message of the prefix plus
                                // "\nDuplicate key\n" sends just "Duplicate key".
                                if (xmlRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount() == 1 && qUploadSyncQueueModelV10.mstrErrorMessage.StartsWith("Error returned from the Ralrivel Web Server. "))
                                {
                                    xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(0).SetValue(cstrFENREBEXPreviousSyncAttemptErrorMessage, qUploadSyncQueueModelV10.mstrErrorMessage.Replace(@"Error returned from the Ralrivel Web Server. ", String.Empty).TrimStart('\n').TrimEnd('\n'));
                                }

                                // The attribute hook runs in its own committed transaction, after
                                // every rewrite of the request and before the request is logged
                                // and sent.
                                qMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                                SetXmlRequestFENREBEXCoreXmlDocumentAttributes(qMobileProSqliteTransactionV10, xmlRequestFENREBEXCoreXmlDocument);
                                qMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProSqliteTransactionV10);

                                // The request is logged after every hook has run, so the log holds
                                // the exact document that is sent.
                                sqlSyncLog.LogPageRequest(xmlRequestFENREBEXCoreXmlDocument, null);

                                // RecordCount counts the records actually sent, after the
                                // checklist split and any hook changes.
                                sqlSyncLog.RecordCount = xmlRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount();

                                // Executes the schema's import transfer with the request and a
                                // fixed numeric argument, then wraps the XmlDocument result for
                                // per-record access. If this step throws,
                                // xmlResponseFENREBEXCoreXmlDocument keeps the null it was reset
                                // to at the top of the iteration.
                                xmlResponseFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument((XmlDocument)FPDSTWS.ExecuteFENREBEXTransfer(qMobileDBSchemaModelV10.mstrImportFENREBEXTransferName, xmlRequestFENREBEXCoreXmlDocument, 100000));
                                sqlSyncLog.PageRequestCompleted(xmlRequestFENREBEXCoreXmlDocument, xmlResponseFENREBEXCoreXmlDocument);
                                sqlSyncLog.LogPageResponse(xmlResponseFENREBEXCoreXmlDocument, null, true);
                            }
                            catch (Exception e)
                            {
                                // Whatever the failed step left open is rolled back and released
                                // before the handler decides how to report the failure.
                                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProSqliteTransactionV10);
                                MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);
                                // A lost connection is logged and rethrown, which ends the whole
                                // pass. The queue row keeps its status because the result block
                                // below is never reached for it.
                                if (ErrorLogger.IsConnectionError(e))
                                {
                                    ErrorLogger.LogError(ErrorSeverity.Error, "Lost network connection during an upload sync for " + qUploadSyncQueueModelV10.mstrMobileDBSchemaName +
                                        " " + qUploadSyncQueueModelV10.mstrRecordID + ".", e, StatusMessageType.Generic);
                                    throw;
                                }

                                // For attachments, a web exception is replaced by a message about
                                // the size limit that points back to the original exception.
                                if (qUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("Attachment", StringComparison.OrdinalIgnoreCase) && ErrorLogger.IsWebException(e))
                                {
                                    // The setting is divided by 1024 twice using integer division,
                                    // so 10485760 shows as 10 MB and 15000000 shows as 14 MB. A
                                    // value of 0, which is also the default, produces the message
                                    // without a size.
                                    int intMaxAttachmentSize = Int32.Parse(MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.MaxAttachmentSize", "0"));
                                    string strExceptionMessage = intMaxAttachmentSize > 0 ? "Attachment failed to upload. Ensure file size does not exceed the maxmimum allowed limit of " + (intMaxAttachmentSize / 1024 / 1024).ToString() + " MB." : "Attachment failed to upload. Ensure file size does not exceed the maxmimum allowed limit. Please contact support.";

                                    syncException = new Exception(strExceptionMessage, e);
                                }
                                else
                                {
                                    // Other failures are kept so that the result block below still
                                    // runs and writes the message onto the queue row and the local
                                    // record.
                                    syncException = e;
                                }
                            }
                            finally
                            {
                                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProSqliteTransactionV10);
                            }

                            // The result block runs whether or not the send failed. When there is
                            // no response, the inner loop still runs once, using the queued record
                            // ID.
                            try
                            {
                                qMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                                // The sequence hook runs in its own committed transaction before
                                // results are applied. Its response argument is null when the send
                                // failed.
                                this.IncrementFENREBEXSequence(qMobileProSqliteTransactionV10, xmlRequestFENREBEXCoreXmlDocument, xmlResponseFENREBEXCoreXmlDocument);

                                qMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProSqliteTransactionV10);

                                // Position of the response record handled in the current inner
                                // iteration.
                                int intResponseRecordIndex = 0;

                                qMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                                // The starting error text is the exception message, or else the
                                // document-level error from the response. It is cleared at the end
                                // of every inner iteration, so later records start empty and only
                                // fill it in their own error branch.
                                strEventErrors = syncException != null ? syncException.Message : xmlResponseFENREBEXCoreXmlDocument.ResponseErrorMessage();

                                // One iteration per response record, or exactly one iteration when
                                // there is no response. Each iteration finds the local record,
                                // marks it synced or errored, and adds any error to
                                // strSyncErrorTextLog.
                                do
                                {
                                    if (xmlResponseFENREBEXCoreXmlDocument != null)
                                    {
                                        xmlResponseFENREBEXRecordXmlNode = xmlResponseFENREBEXCoreXmlDocument.GetRecordXmlNode(intResponseRecordIndex);
                                    }

                                    // The queued record ID is used when the record is new with an
                                    // INT key, because the local row is still stored under that
                                    // key until the swap below. It is also used when there is no
                                    // response record or the response lacks the ID field;
                                    // otherwise the server's ID value is used. Either way, the
                                    // text is converted to the schema's ID field type.
                                    Object objIDFieldValue = qSqliteSchemaUtilV10.ConvertTextToCSharpType(((qUploadSyncQueueModelV10.mblnIsNewRecord && qMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.INT) || xmlResponseFENREBEXRecordXmlNode == null || !xmlResponseFENREBEXRecordXmlNode.ValueExists(qMobileDBSchemaModelV10.mstrIDFieldName)) ? qUploadSyncQueueModelV10.mstrRecordID : xmlResponseFENREBEXRecordXmlNode.GetValue(qMobileDBSchemaModelV10.mstrIDFieldName), qMobileDBSchemaModelV10.menmIDFieldDataType);

                                    //status will be not set if web server doesn't use FENREBEX Transfer
                                    if (xmlResponseFENREBEXRecordXmlNode != null && xmlResponseFENREBEXRecordXmlNode.ValueExists("Status") && !xmlResponseFENREBEXRecordXmlNode.ValueIsNull("Status") && !xmlResponseFENREBEXRecordXmlNode.ValueIsEmpty("Status"))
                                    {
                                        // A record counts as failed only when its Status is Error,
                                        // ignoring case. Any other non-empty Status counts as
                                        // success.
                                        blnSyncErrorOccured = xmlResponseFENREBEXRecordXmlNode.GetValue("Status").Equals("Error", StringComparison.OrdinalIgnoreCase);
                                    }
                                    else
                                    {
                                        // Without a usable Status, the outcome is decided by
                                        // whether the send raised an exception.
                                        blnSyncErrorOccured = syncException != null;
                                    }

                                    // The record is read inside the result transaction. If it no
                                    // longer exists locally, only the attachment, note and
                                    // checklist follow-up steps below apply.
                                    qDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(qMobileProSqliteTransactionV10, qUploadSyncQueueModelV10.mstrMobileDBSchemaName, objIDFieldValue);
                                    if (qDynamicTableRecordV10 != null)
                                    {
                                        if (blnSyncErrorOccured)
                                        {
                                            // A failed workflow transition restores the status
                                            // field from its original value. Both branches also
                                            // ask the queue store to delete later workflow queue
                                            // rows for the same record.
                                            if (qUploadSyncQueueModelV10.mblnIsWorkflowTransition)
                                            {
                                                this.ProcessErroredWorkflowActionUploadSync(qMobileProSqliteTransactionV10, qUploadSyncQueueModelV10, qMobileDBSchemaModelV10, qDynamicTableRecordV10);
                                            }
                                            else
                                            {
                                                this.ProcessErroredNonWorkflowActionUploadSync(qMobileProSqliteTransactionV10, qUploadSyncQueueModelV10, qMobileDBSchemaModelV10, qDynamicTableRecordV10);
                                            }

                                            // The local row keeps its values and is marked as
                                            // errored; the text stored with it is built below.
                                            qDynamicTableRecordV10["MOBILEPROSYNCERROROCCURRED"].ValueInt = 1;

                                            // Checklist items with a per-record error, or with no
                                            // response record at all, get a description naming the
                                            // item, task and page in front of the raw error. When
                                            // there is no response record, the exception message
                                            // serves as the raw error.
                                            if (qUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("ChecklistItem", StringComparison.OrdinalIgnoreCase) && (xmlResponseFENREBEXRecordXmlNode == null || !String.IsNullOrWhiteSpace(xmlResponseFENREBEXRecordXmlNode.ResponseErrorMessage())))
                                            {
                                                strEventErrors = this.BuildChecklistItemErrorMessage(qMobileProSqliteTransactionV10, System.Convert.ToString(objIDFieldValue)) +
                                                    "\n\n" + (xmlResponseFENREBEXRecordXmlNode != null ? xmlResponseFENREBEXRecordXmlNode.ResponseErrorMessage() : syncException.Message);

                                                qDynamicTableRecordV10["MOBILEPROSYNCERRORTEXT"].ValueString = strEventErrors;
                                            }
                                            else
                                            {
                                                // For other schemas the stored text is the exception
                                                // message, or the per-record error from the
                                                // response.
                                                strEventErrors = syncException != null ? syncException.Message : xmlResponseFENREBEXRecordXmlNode.ResponseErrorMessage();

                                                qDynamicTableRecordV10["MOBILEPROSYNCERRORTEXT"].ValueString = strEventErrors;
                                            }
                                        }
                                        else
                                        {
                                            // On success the sync flags are cleared. Each data
                                            // column is then re-initialized with its current value
                                            // passed as both arguments, which makes the uploaded
                                            // values the record's new baseline; the flag columns
                                            // skipped in the loop were set just above.
                                            qDynamicTableRecordV10["MOBILEPROISPENDINGSYNC"].ValueInt = 0;
                                            qDynamicTableRecordV10["MOBILEPROISNEW"].ValueInt = 0;
                                            qDynamicTableRecordV10["MOBILEPROSYNCERROROCCURRED"].ValueInt = 0;
                                            qDynamicTableRecordV10["MOBILEPROSYNCERRORTEXT"].ValueString = String.Empty;

                                            foreach (string strColumnName in qDynamicTableRecordV10.Keys)
                                            {
                                                if (strColumnName != "MOBILEPROISNEW" && strColumnName != "MOBILEPROISPENDINGSYNC" && strColumnName != "MOBILEPROISUNREAD" && strColumnName != "MOBILEPROSYNCERROROCCURRED" && strColumnName != "MOBILEPROSYNCERRORTEXT")
                                                {
                                                    qDynamicTableRecordV10[strColumnName].Initialize(qDynamicTableRecordV10[strColumnName].Value, qDynamicTableRecordV10[strColumnName].Value);
                                                }
                                            }

                                            // For a new record with an INT key, a temporary key of
                                            // -1 or lower is replaced with the server's key here.
                                            // All local references are rewritten inside this same
                                            // transaction.
                                            if (qUploadSyncQueueModelV10.mblnIsNewRecord && qMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.INT)
                                            {
                                                this.ProcessSyncedNewIntegerPrimaryKeyRecords(qMobileProSqliteTransactionV10, xmlResponseFENREBEXRecordXmlNode, qDynamicTableRecordV10, qMobileDBSchemaModelV10, qUploadSyncQueueModelV10,
                                                    ref sqlServerSyncRecordPrimaryKeySwappedEvent, ref blnCommitSqliteTransaction);
                                            }

                                            // In a multi-record request, the record that just
                                            // succeeded is removed from the request. If another
                                            // record in the same row fails, the XML saved back to
                                            // the queue row then sends only what is still
                                            // unsynced. The match compares the request's ID text
                                            // with the text of the resolved ID.
                                            if (xmlRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 1)
                                            {
                                                for (int intIndex = 0; intIndex < xmlRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount(); intIndex++)
                                                {
                                                    if (xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(intIndex).GetValue(qMobileDBSchemaModelV10.mstrIDFieldName).Equals(objIDFieldValue.ToString()))
                                                    {
                                                        xmlRequestFENREBEXCoreXmlDocument.DeleteRecordXmlNode(intIndex);
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // The record is saved on both outcomes, so the error
                                        // flags, or the cleared flags and any new key, reach the
                                        // database in this transaction.
                                        qDynamicTableStoreV10.InsertUpdateDelete(qMobileProSqliteTransactionV10, qUploadSyncQueueModelV10.mstrMobileDBSchemaName, qDynamicTableRecordV10, true, null, true);
                                    }

                                    // Temporary local copies of attachment files are removed after
                                    // every attempt, whether it succeeded or failed. For a deleted
                                    // attachment the path is read from the first record of the
                                    // queued request rather than from the local row.
                                    if (qUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("Attachment", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (qUploadSyncQueueModelV10.mblnIsDeletedRecord)
                                        {
                                            xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(qUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);

                                            if (xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(0).ValueExists("MobileProFilePath") && !xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(0).ValueIsNull("MobileProFilePath"))
                                            {
                                                this.ProcessSyncedAttachmentRecord(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(0).GetValue("MobileProFilePath")));
                                            }
                                        }
                                        else if (qDynamicTableRecordV10 != null && qDynamicTableRecordV10.ContainsKey("MobileProFilePath"))
                                        {
                                            this.ProcessSyncedAttachmentRecord(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(qDynamicTableRecordV10["MobileProFilePath"].ValueString));
                                        }
                                    }

                                    // A note detail that synced is deleted from the local table.
                                    // It is fetched by the queued ID when it was not resolved
                                    // above.
                                    if (!blnSyncErrorOccured && qUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("NoteDetail", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (qDynamicTableRecordV10 == null)
                                        {
                                            qDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(qMobileProSqliteTransactionV10, "NoteDetail", qUploadSyncQueueModelV10.mstrRecordID);
                                        }
                                        qDynamicTableRecordV10.mblnIsDeleted = true;
                                        qDynamicTableStoreV10.InsertUpdateDelete(qMobileProSqliteTransactionV10, "NoteDetail", qDynamicTableRecordV10, true, null, false);
                                    }

                                    // After a checklist item syncs, the server's checklist version
                                    // date is copied to its incident task. A missing response
                                    // record is only logged as a warning.
                                    if (!blnSyncErrorOccured && qUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("ChecklistItem", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (xmlResponseFENREBEXRecordXmlNode == null)
                                        {
                                            ErrorLogger.LogError(ErrorSeverity.Warning, "Response node was empty when updating successfully synced checklist items.", xmlResponseFENREBEXCoreXmlDocument != null ? xmlResponseFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString() : "Empty document.", StatusMessageType.ServerSync, qMobileProSqliteTransactionV10);
                                        }
                                        else
                                        {
                                            this.UpdateIncidentTaskChecklistVersionDate(qMobileProSqliteTransactionV10, xmlResponseFENREBEXRecordXmlNode);
                                        }
                                    }

                                    // Errors from all records are joined with newlines, so a
                                    // three-record request with two failures stores both messages,
                                    // one per line.
                                    if (!String.IsNullOrEmpty(strEventErrors))
                                    {
                                        if (!string.IsNullOrEmpty(strSyncErrorTextLog))
                                        {
                                            strSyncErrorTextLog += "\n";
                                        }
                                        strSyncErrorTextLog += strEventErrors;
                                    }
                                    strEventErrors = String.Empty;

                                    intResponseRecordIndex++;
                                }
                                while (xmlResponseFENREBEXCoreXmlDocument != null && intResponseRecordIndex < xmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount());


                                // Any collected error keeps the queue row. DeferredError rows keep
                                // their status; other rows become Error or NonRetryableError, and
                                // IsRetryableError may rewrite the text first.
                                // mblnIsRepeatedErrorMessage records whether the text equals the
                                // message saved on the previous attempt.
                                if (!String.IsNullOrEmpty(strSyncErrorTextLog))
                                {
                                    if (qUploadSyncQueueModelV10.menumStatus != UploadSyncQueueStatus.DeferredError)
                                    {
                                        qUploadSyncQueueModelV10.menumStatus = this.IsRetryableError(qUploadSyncQueueModelV10, ref strSyncErrorTextLog) ? UploadSyncQueueStatus.Error : UploadSyncQueueStatus.NonRetryableError;
                                        if (strSyncErrorTextLog.Equals(qUploadSyncQueueModelV10.mstrErrorMessage))
                                        {
                                            qUploadSyncQueueModelV10.mblnIsRepeatedErrorMessage = true;
                                        }
                                        else
                                        {
                                            qUploadSyncQueueModelV10.mblnIsRepeatedErrorMessage = false;
                                        }
                                    }

                                    qUploadSyncQueueModelV10.mstrErrorMessage = strSyncErrorTextLog;
                                    // The request saved back is the reduced one, holding only
                                    // records that did not succeed, plus any previous-error field
                                    // set before the send.
                                    qUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = xmlRequestFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString();
                                    qUploadSyncQueueStoreV10.Update(qMobileProSqliteTransactionV10, qUploadSyncQueueModelV10);
                                }
                                else
                                {
                                    // With no error text the row is finished and is removed from
                                    // the queue.
                                    qUploadSyncQueueStoreV10.Delete(qMobileProSqliteTransactionV10, qUploadSyncQueueModelV10.mintRowID);
                                }

                                // The old-to-new key mapping is recorded only after a swap, under
                                // the shared schema sync lock. The key joins the table, ID column
                                // and old value, so table IncidentTask, column ID and old value -3
                                // give IncidentTaskID-3. An existing entry for the same key is
                                // left unchanged.
                                if (blnCommitSqliteTransaction && sqlServerSyncRecordPrimaryKeySwappedEvent != null)
                                {
                                    lock (MobileProApp.Instance.mobjMobileDBSchemaSyncLock)
                                    {
                                        for (int intIndex = 0; intIndex < sqlServerSyncRecordPrimaryKeySwappedEvent.SQLTableNames.Count; intIndex++)
                                        {
                                            strSyncPrimaryKeyMappingKey = sqlServerSyncRecordPrimaryKeySwappedEvent.SQLTableNames[intIndex] + sqlServerSyncRecordPrimaryKeySwappedEvent.mlstIDFieldColumnNames[intIndex] + sqlServerSyncRecordPrimaryKeySwappedEvent.mlstOldIDValues[intIndex];
                                            if (!MobileProApp.Instance.mdicPrimaryKeySwappedMapping.ContainsKey(strSyncPrimaryKeyMappingKey))
                                            {
                                                MobileProApp.Instance.mdicPrimaryKeySwappedMapping.Add(strSyncPrimaryKeyMappingKey,
                                                    sqlServerSyncRecordPrimaryKeySwappedEvent.mlstNewIDValues[intIndex]);
                                            }
                                        }
                                    }
                                }

                                // The record results, queue-row changes and key rewrites commit
                                // together. If an earlier step in this block throws, none of these
                                // database changes are kept.
                                qMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                // Without a key swap, listeners get a data-update message for the
                                // entity and record ID. With a swap they get the swap event
                                // instead, which is then cleared so that a later row does not send
                                // it again.
                                if (!blnCommitSqliteTransaction)
                                {
                                    MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent(MobileDBSchemaStoreV10.GetEntityFromMobileDBSchemaName(qUploadSyncQueueModelV10.mstrMobileDBSchemaName), qUploadSyncQueueModelV10.mstrRecordID));
                                }

                                if (sqlServerSyncRecordPrimaryKeySwappedEvent != null && !psysCancellationToken.IsCancellationRequested)
                                {
                                    MessagingCenter.Send<object, ServerSyncRecordPrimaryKeySwappedEvent>(this, "SQLITESTORE_MESSAGE_SQLILTEPRIMARYKEYSWAPPED", sqlServerSyncRecordPrimaryKeySwappedEvent);
                                    sqlServerSyncRecordPrimaryKeySwappedEvent = null;
                                }
                            }
                            finally
                            {
                                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProSqliteTransactionV10);
                                MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);
                            }

                            // Import info is logged for each row after its transactions close, and
                            // continue then fetches the next queue row.
                            sqlSyncLog.LogImportSyncInfo(xmlResponseFENREBEXCoreXmlDocument);

                            continue;
                        }
                        else if (qUploadSyncQueueModelV10 != null)
                        {
                            // A row skipped because of an associated errored row only moves the
                            // cursor forward.
                            intSyncedPKCounter = qUploadSyncQueueModelV10.mintRowID;
                        }
                    }
                    finally
                    {
                        MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);
                    }
                }
                while (qUploadSyncQueueModelV10 != null && !psysCancellationToken.IsCancellationRequested);

                // Totals are written once per schema log, and only when the pass was not
                // cancelled.
                if (!psysCancellationToken.IsCancellationRequested && sqlSyncLogs.Count > 0)
                {
                    foreach (SyncLogV10 sqlSync in sqlSyncLogs.Values)
                    {
                        sqlSync.LogImportSyncTotalsInfo();
                    }
                }
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Hook that runs on its own connection before every send; it is empty here. Any change it
        /// makes to the model's stored XML takes effect because the request is parsed again right
        /// after it.
        /// </summary>
        virtual protected void AddFENREBEXCreateOrUpdateFlag(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10) { }

        /// <summary>
        /// Copies the ChecklistVersionDate returned for a synced checklist item onto its
        /// IncidentTask row. Nothing happens unless the response holds a non-empty, non-null value
        /// and the IncidentTask table and column exist locally; a missing checklist item or task
        /// also ends without a change. Any failure is rewrapped as a MobileProException, which ends
        /// the caller's result block before its commit.
        /// </summary>
        private void UpdateIncidentTaskChecklistVersionDate(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FENREBEXRecordXmlNode pxmlChecklistItemResponseFENREBEXXmlRecordNode)
        {
            SqliteSchemaUtilV10 qSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            DynamicTableStoreV10 qDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

            try
            {
                if (pxmlChecklistItemResponseFENREBEXXmlRecordNode != null && pxmlChecklistItemResponseFENREBEXXmlRecordNode.ValueExists("ChecklistVersionDate") &&
                    !pxmlChecklistItemResponseFENREBEXXmlRecordNode.ValueIsEmpty("ChecklistVersionDate") && !pxmlChecklistItemResponseFENREBEXXmlRecordNode.ValueIsNull("ChecklistVersionDate") &&
                    qSqliteSchemaUtilV10.TableExists(psqlMobileProSqliteTransactionV10, "IncidentTask") && qSqliteSchemaUtilV10.ColumnExists(psqlMobileProSqliteTransactionV10, "IncidentTask", "ChecklistVersionDate"))
                {
                    DynamicTableRecordV10 qDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, "ChecklistItem", pxmlChecklistItemResponseFENREBEXXmlRecordNode.GetValue("ID"));

                    if (qDynamicTableRecordV10 != null)
                    {
                        DynamicTableRecordV10 qIncidentTaskDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, "IncidentTask", qDynamicTableRecordV10["IncidentTaskID"].ValueString);
                        if (qIncidentTaskDynamicTableRecordV10 != null)
                        {
                            // The same server date is passed as both arguments, as with the
                            // columns of a record that synced.
                            qIncidentTaskDynamicTableRecordV10["ChecklistVersionDate"].Initialize(pxmlChecklistItemResponseFENREBEXXmlRecordNode.GetValueDateTime("ChecklistVersionDate", null), pxmlChecklistItemResponseFENREBEXXmlRecordNode.GetValueDateTime("ChecklistVersionDate", null));
                            qDynamicTableStoreV10.InsertUpdateDelete(psqlMobileProSqliteTransactionV10, "IncidentTask", qIncidentTaskDynamicTableRecordV10, true, null, true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new MobileProException("Failed to update Checklist Version date when uploading checklist items.", e,
                    StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Hook that runs in its own committed transaction after the request is final and before it
        /// is logged and sent; it is empty here.
        /// </summary>
        virtual protected void SetXmlRequestFENREBEXCoreXmlDocumentAttributes(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FENREBEXCoreXmlDocument pxmlRequestFENREBEXCoreXmlDocument) { }

        /// <summary>
        /// Hook that runs in its own committed transaction after every send attempt, before results
        /// are applied. Its response argument is null when the send failed. It is empty here.
        /// </summary>
        virtual protected void IncrementFENREBEXSequence(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FENREBEXCoreXmlDocument pxmlRequestFENREBEXCoreXmlDocument, FENREBEXCoreXmlDocument pxmlResponseFENREBEXCoreXmlDocument) { }

        /// <summary>
        /// Decides whether a queue row must wait because a related row has errored; a true result
        /// makes the upload loop skip the row without changing it. By default only the
        /// checklist-attachment case applies.
        /// </summary>
        virtual protected bool AssociatedErroredUploadSyncQueueRecordExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            return this.IsChecklistItemReferencingNewErroredAttachment(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10);
        }

        /// <summary>
        /// Returns true for a ChecklistItem row when one of its records has a temporary
        /// DocumentIndex of -1 or lower and an errored non-workflow Attachment queue row exists for
        /// that index. The store check for any errored attachment rows runs first, so the request
        /// XML is parsed only when it is needed. The first match ends the scan.
        /// </summary>
        protected bool IsChecklistItemReferencingNewErroredAttachment(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            bool blnChecklistItemReferencingNewErroredAttachment = false;
            UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

            if (psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("ChecklistItem", StringComparison.OrdinalIgnoreCase) && sqlUploadSyncQueueStoreV10.NonWorkflowSyncQueueErrorRecordsExist(psqlMobileProSqliteConnectionV10, "Attachment"))
            {
                FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);

                for (int intIndex = 0; intIndex < xmlRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount(); intIndex++)
                {
                    FENREBEXRecordXmlNode xmlFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(intIndex);

                    if (xmlFENREBEXRecordXmlNode.ValueExists("DocumentIndex") && !xmlFENREBEXRecordXmlNode.ValueIsEmpty("DocumentIndex") && !xmlFENREBEXRecordXmlNode.ValueIsNull("DocumentIndex"))
                    {
                        if (xmlFENREBEXRecordXmlNode.GetValueInteger("DocumentIndex") <= -1 && sqlUploadSyncQueueStoreV10.NonWorkflowSyncQueueErrorRecordExists(psqlMobileProSqliteConnectionV10, "Attachment", xmlFENREBEXRecordXmlNode.GetValue("DocumentIndex")))
                        {
                            blnChecklistItemReferencingNewErroredAttachment = true;
                            break;
                        }
                    }
                }
            }

            return blnChecklistItemReferencingNewErroredAttachment;
        }

        /// <summary>
        /// Classifies an error text for the queue row, and may replace or extend the text through
        /// the ref parameter; the caller then stores that text. Schema-specific cases are tried
        /// first. The workflow and non-workflow messages are checked only when those cases leave
        /// the error retryable.
        /// </summary>
        private bool IsRetryableError(UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, ref string pstrErrorMessage)
        {
            bool blnRetryableError = true;

            // ToLower makes the schema match ignore case, so ChecklistItem and checklistitem take
            // the same branch.
            switch (psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName.ToLower())
            {
                case "checklistitem":
                    // Example: a checklist item error that contains the altered, re-assigned or
                    // deleted sentence, matched ignoring case, gets " Offline changes will be
                    // discarded." appended and is not retried.
                    if (pstrErrorMessage.IndexOf("Failed to save changes because the checklist has been altered, re-assigned, or deleted.", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        pstrErrorMessage = pstrErrorMessage + " Offline changes will be discarded.";
                        blnRetryableError = false;
                    }
                    break;
                //Unable to add Advanced Note to a record that was not found on the web server.
                case "notedetail":
                    // A note detail error containing code=515 is replaced entirely by the message
                    // below and is not retried. The search for the marker is case-sensitive.
                    if (pstrErrorMessage.IndexOf("code=515") > 0)
                    {
                        pstrErrorMessage = "Could not find record to add Advanced Note to. Offline changes will be discarded.";
                        blnRetryableError = false;
                    }
                    break;
            }

            if (blnRetryableError)
            {
                // A workflow transition whose data was saved but whose email failed is not
                // retried. A non-workflow update whose target record was not found is not retried
                // either.
                if (psqlUploadSyncQueueModelV10.mblnIsWorkflowTransition)
                {
                    if (pstrErrorMessage.IndexOf("Data was saved succesfully, but an error occurred while sending FENREBEX Email.", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        blnRetryableError = false;
                    }
                }
                else
                {
                    if (pstrErrorMessage.IndexOf("Update action failed to find record to update.", StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        blnRetryableError = false;
                    }
                }
            }

            return blnRetryableError;
        }

        /// <summary>
        /// Hook that runs on its own connection for checklist item rows after the attachment split;
        /// it is empty here. The request is parsed again afterwards, so changes to the stored XML
        /// take effect.
        /// </summary>
        virtual protected void AddIncidentTaskChecklistVersionDateTimeField(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10) { }

        /// <summary>
        /// Builds a multi-line timing text for a table's upload: the record count and table name,
        /// then the total and transfer-only durations as minutes, seconds and milliseconds. Only
        /// the minutes component of each TimeSpan is shown, so 75250 ms prints 01:15.250 and
        /// 3700000 ms prints 01:40.000.
        /// </summary>
        private string FormatUploadRecordsProcessedErrorLogMessage(string strTableName, int pintUploadRecordCount, long plngUploadByTableDurationsInMilliseconds, long plngUploadAndProcessByTableDurationsInMilliseconds)
        {
            TimeSpan tsUploadByTableDurationsInMilliseconds = new TimeSpan(0, 0, 0, 0, (int)plngUploadByTableDurationsInMilliseconds);
            TimeSpan tsUploadAndProcessByTableDurationsInMilliseconds = new TimeSpan(0, 0, 0, 0, (int)plngUploadAndProcessByTableDurationsInMilliseconds);

            return "" + pintUploadRecordCount + " " + strTableName + " FENREBEX Import Sync records\n"
                    + "TOTAL Sync" + "\n" + string.Format("Total Elapsed: M:S.ms {0:00}:{1:00}.{2:000}", tsUploadAndProcessByTableDurationsInMilliseconds.Minutes, tsUploadAndProcessByTableDurationsInMilliseconds.Seconds, tsUploadAndProcessByTableDurationsInMilliseconds.Milliseconds)
                    + "\n" + string.Format("FENREBEX Only: M:S.ms {0:00}:{1:00}.{2:000}", tsUploadByTableDurationsInMilliseconds.Minutes, tsUploadByTableDurationsInMilliseconds.Seconds, tsUploadByTableDurationsInMilliseconds.Milliseconds);
        }

        /// <summary>
        /// Deletes the OV copy of an attachment file and the OV copy of its thumbnail. Each is
        /// located by AttachmentUtilities as a file that matches the path whatever its extension,
        /// and a file that does not exist is skipped.
        /// </summary>
        private void ProcessSyncedAttachmentRecord(string pstrFilePath)
        {
            string strTempFilePath = AttachmentUtilities.GetMatchingFileExcludingExtension(AttachmentUtilities.GetOVFilePath(pstrFilePath));

            if (strTempFilePath != null && System.IO.File.Exists(strTempFilePath))
            {
                System.IO.File.Delete(strTempFilePath);
            }
            strTempFilePath = AttachmentUtilities.GetMatchingFileExcludingExtension(AttachmentUtilities.GetOVFilePath(AttachmentUtilities.GetThumbnailPath(pstrFilePath)));
            if (strTempFilePath != null && System.IO.File.Exists(strTempFilePath))
            {
                System.IO.File.Delete(strTempFilePath);
            }
        }

        /// <summary>
        /// Moves each checklist item record whose DocumentIndex is -1 or lower out of the queue
        /// row's request. Each moved record goes into a new NonRetryableError ChecklistItem queue
        /// row with a descriptive message, and the reduced XML is written back onto the model that
        /// the caller sends. Everything runs in the caller's transaction, so the inserts and
        /// deletes commit together.
        /// </summary>
        private void SeparateTemporaryIDAttachmentRecordsForChecklist(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            string strErrorMessage;
            FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);
            FENREBEXCoreXmlDocument xmlRequestNonChecklistItemFENREBEXCoreXmlDocument;
            FENREBEXRecordXmlNode xmlAttachmentFENREBEXRecordXmlNode;
            DynamicTableStoreV10 qDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            DynamicTableRecordV10 qChecklistItemDynamicTableRecordV10, qChecklistPageDynamicTableRecordV10, qIncidentTaskDynamicTableRecordV10;
            ChecklistItemStoreV10 sqlChecklistItemStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();
            UploadSyncQueueStoreV10 qUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
            UploadSyncQueueModelV10 qModifiedUploadSyncQueueModelV10;

            // Positions of moved records. They are removed after the scan, so the indexes stay
            // valid while the loop is still reading.
            List<int> arrGarbageUploadQueueRecordIndexes = new List<int>();

            try
            {
                for (int intAttachmentIndex = 0; intAttachmentIndex < xmlRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount(); intAttachmentIndex++)
                {
                    xmlAttachmentFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(intAttachmentIndex);

                    // A record without a usable DocumentIndex, or with a value of 0 or above,
                    // stays in the original request.
                    if (xmlAttachmentFENREBEXRecordXmlNode.ValueExists("DocumentIndex") && !xmlAttachmentFENREBEXRecordXmlNode.ValueIsEmpty("DocumentIndex") && !xmlAttachmentFENREBEXRecordXmlNode.ValueIsNull("DocumentIndex"))
                    {
                        if (xmlAttachmentFENREBEXRecordXmlNode.GetValueInteger("DocumentIndex") <= -1)
                        {
                            // Each moved record gets its own request document, so every new queue
                            // row holds exactly one record.
                            xmlRequestNonChecklistItemFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(default(TransferDirection));

                            xmlRequestNonChecklistItemFENREBEXCoreXmlDocument.AppendRecordXmlNode().MergeRecordValues(xmlAttachmentFENREBEXRecordXmlNode);

                            arrGarbageUploadQueueRecordIndexes.Add(intAttachmentIndex);

                            qChecklistItemDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, "ChecklistItem", xmlAttachmentFENREBEXRecordXmlNode.GetValue("ID"));
                            // When the checklist item, its page or its task no longer exists
                            // locally, the whole original queue row is deleted in this transaction
                            // and the generic deleted-checklist message is used. Otherwise the
                            // message names the step, task description, work order, task and page,
                            // and ends with the temporary DocumentIndex.
                            if (qChecklistItemDynamicTableRecordV10 == null)
                            {
                                strErrorMessage = "Failed to sync Checklist item. The checklist was deleted from your device.";

                                qUploadSyncQueueStoreV10.Delete(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mintRowID);
                            }
                            else
                            {
                                qChecklistPageDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, "ChecklistPage", qChecklistItemDynamicTableRecordV10["ChecklistPageID"].ValueString);
                                qIncidentTaskDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, "IncidentTask", qChecklistItemDynamicTableRecordV10["IncidentTaskID"].ValueString);

                                if (qChecklistPageDynamicTableRecordV10 == null)
                                {
                                    strErrorMessage = "Failed to sync Checklist item. The checklist was deleted from your device.";

                                    qUploadSyncQueueStoreV10.Delete(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mintRowID);
                                }
                                else if (qIncidentTaskDynamicTableRecordV10 == null)
                                {
                                    strErrorMessage = "Failed to sync Checklist item. The checklist was deleted from your device.";

                                    qUploadSyncQueueStoreV10.Delete(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mintRowID);
                                }
                                else
                                {
                                    strErrorMessage = "Failed to sync ChecklistItem " + sqlChecklistItemStoreV10.BuildStepNumberFromSortSequence(qChecklistItemDynamicTableRecordV10["SortSequence"].ValueString) + " - "
                                        + qChecklistItemDynamicTableRecordV10["TaskDescription"].ValueString + " "
                                        + string.Format("for W/O {0} Task {1} ", qIncidentTaskDynamicTableRecordV10["IncidentNumber"].ValueInt, qIncidentTaskDynamicTableRecordV10["TaskNumber"].ValueInt)
                                        + string.Format("on Page {0} - {1}", qChecklistPageDynamicTableRecordV10["PageNumber"].ValueInt, qChecklistPageDynamicTableRecordV10["Name"].ValueString) + @" Clear or redo this item to sync." + "\n" + string.Format("Could not upload checklist item with temporary DocumentIndex {0}", qChecklistItemDynamicTableRecordV10["DocumentIndex"].ValueInt);
                                }
                            }

                            // The new row reuses the original row's record ID and is created as a
                            // non-workflow NonRetryableError. Neither upload pass requests that
                            // status, so the row is not sent.
                            qModifiedUploadSyncQueueModelV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueModelV10>();
                            qModifiedUploadSyncQueueModelV10.menumStatus = UploadSyncQueueStatus.NonRetryableError;
                            qModifiedUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = xmlRequestNonChecklistItemFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString();
                            qModifiedUploadSyncQueueModelV10.mstrMobileDBSchemaName = "ChecklistItem";
                            qModifiedUploadSyncQueueModelV10.mstrRecordID = psqlUploadSyncQueueModelV10.mstrRecordID;
                            qModifiedUploadSyncQueueModelV10.mstrErrorMessage = strErrorMessage;
                            qModifiedUploadSyncQueueModelV10.mdatCreateDate = DateTime.Now;
                            qModifiedUploadSyncQueueModelV10.mblnIsNewRecord = false;
                            qModifiedUploadSyncQueueModelV10.mblnIsDeletedRecord = false;
                            qModifiedUploadSyncQueueModelV10.mblnIsWorkflowTransition = false;
                            qModifiedUploadSyncQueueModelV10.mblnIsRepeatedErrorMessage = false;
                            // The insert is part of the caller's transaction, which commits before
                            // the send.
                            qUploadSyncQueueStoreV10.Insert(psqlMobileProSqliteTransactionV10, qModifiedUploadSyncQueueModelV10);
                        }
                    }
                }

                // Removal runs from the highest position down. For positions 0 and 2 of a
                // three-record request, 2 is deleted before 0, and only the original record 1
                // remains.
                arrGarbageUploadQueueRecordIndexes.Reverse();
                foreach (int intIndex in arrGarbageUploadQueueRecordIndexes)
                {
                    xmlRequestFENREBEXCoreXmlDocument.DeleteRecordXmlNode(intIndex);
                }

                // The model now carries the reduced XML, and the caller parses it again before
                // sending.
                psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = xmlRequestFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString();
            }
            catch (Exception e)
            {
                // Any failure, including one from the store calls, is rewrapped. The caller's
                // catch then records it as this queue row's send error.
                throw new Exception("Failed when checking for invalid attachments on Checklist items.", e);
            }
        }

        /// <summary>
        /// Builds the user-facing error for a failed checklist item from its local row, page and
        /// incident task. The wording is the same as in the attachment split, without the
        /// DocumentIndex line. A missing item, page or task gives the generic deleted-checklist
        /// message.
        /// </summary>
        private string BuildChecklistItemErrorMessage(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstritemID)
        {
            string strErrorMessage;
            DynamicTableStoreV10 qDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            ChecklistItemStoreV10 sqlChecklistItemStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();
            DynamicTableRecordV10 qChecklistItemDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "ChecklistItem", pstritemID);

            if (qChecklistItemDynamicTableRecordV10 == null)
            {
                strErrorMessage = "Failed to sync Checklist item. The checklist was deleted from your device.";
            }
            else
            {
                DynamicTableRecordV10 qChecklistPageDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "ChecklistPage", qChecklistItemDynamicTableRecordV10["ChecklistPageID"].ValueString);
                DynamicTableRecordV10 qIncidentTaskDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "IncidentTask", qChecklistItemDynamicTableRecordV10["IncidentTaskID"].ValueString);

                if (qChecklistPageDynamicTableRecordV10 == null)
                {
                    strErrorMessage = "Failed to sync Checklist item. The checklist was deleted from your device.";
                }
                else if (qIncidentTaskDynamicTableRecordV10 == null)
                {
                    strErrorMessage = "Failed to sync Checklist item. The checklist was deleted from your device.";
                }
                else
                {
                    strErrorMessage = "Failed to sync ChecklistItem " + sqlChecklistItemStoreV10.BuildStepNumberFromSortSequence(qChecklistItemDynamicTableRecordV10["SortSequence"].ValueString) + " - "
                        + qChecklistItemDynamicTableRecordV10["TaskDescription"].ValueString + " "
                        + string.Format("for W/O {0} Task {1} ", qIncidentTaskDynamicTableRecordV10["IncidentNumber"].ValueInt, qIncidentTaskDynamicTableRecordV10["TaskNumber"].ValueInt)
                        + string.Format("on Page {0} - {1}", qChecklistPageDynamicTableRecordV10["PageNumber"].ValueInt, qChecklistPageDynamicTableRecordV10["Name"].ValueString) + @" Clear or redo this item to sync.";
                }
            }

            return strErrorMessage;
        }

        /// <summary>
        /// For a failed non-workflow upload, the workflow status field is set back to its original
        /// value when it currently holds a different non-null value. The queue store is then asked
        /// to delete later workflow queue rows for the same schema and record ID, given this row
        /// ID. The work runs in the caller's result transaction, and failures are rewrapped as
        /// MobileProException.
        /// </summary>
        private void ProcessErroredNonWorkflowActionUploadSync(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, DynamicTableRecordV10 pdicSyncedDynamicTableRecord)
        {
            try
            {
                WorkflowProcessModelV10 sqlWorkflowProcessModelV10 = GetWorkflowProcessModelForUpboundSyncQueueRecord(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10,
                    psqlMobileDBSchemaModelV10);

                if (sqlWorkflowProcessModelV10 != null && pdicSyncedDynamicTableRecord[sqlWorkflowProcessModelV10.mstrStatusField].Value != null &&
                    !pdicSyncedDynamicTableRecord[sqlWorkflowProcessModelV10.mstrStatusField].ValueString.Equals(pdicSyncedDynamicTableRecord[sqlWorkflowProcessModelV10.mstrStatusField].OriginalValueString))
                {
                    pdicSyncedDynamicTableRecord[sqlWorkflowProcessModelV10.mstrStatusField].ValueString = pdicSyncedDynamicTableRecord[sqlWorkflowProcessModelV10.mstrStatusField].OriginalValueString;
                }

                MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>().DeleteSubsequentWorkflowSyncQueueRecords(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlUploadSyncQueueModelV10.mstrRecordID, psqlUploadSyncQueueModelV10.mintRowID);
            }
            catch (Exception e)
            {
                throw new MobileProException("Error while clearing pending workflow sync events.", e, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// For a failed workflow transition, the status field is restored from its original value
        /// when the record has that column. Later workflow queue rows for the same record are then
        /// deleted. Failures are rewrapped with the inner message included in the text.
        /// </summary>
        private void ProcessErroredWorkflowActionUploadSync(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, DynamicTableRecordV10 pdicDynamicTableFieldV1s)
        {
            WorkflowProcessModelV10 sqlWorkflowProcessModelV10 = null;

            try
            {
                sqlWorkflowProcessModelV10 = GetWorkflowProcessModelForUpboundSyncQueueRecord(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10, psqlMobileDBSchemaModelV10);

                if (sqlWorkflowProcessModelV10 != null && pdicDynamicTableFieldV1s.ContainsKey(sqlWorkflowProcessModelV10.mstrStatusField))
                {
                    pdicDynamicTableFieldV1s[sqlWorkflowProcessModelV10.mstrStatusField].Value = pdicDynamicTableFieldV1s[sqlWorkflowProcessModelV10.mstrStatusField].OriginalValue;
                }

                MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>().DeleteSubsequentWorkflowSyncQueueRecords(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlUploadSyncQueueModelV10.mstrRecordID, psqlUploadSyncQueueModelV10.mintRowID);
            }
            catch (Exception e)
            {
                throw new Exception("SyncTransactionalDataToServer: Failed to undo pending workflow events. " + e.Message, e);
            }
        }

        /// <summary>
        /// Finds the workflow process for a queued record in three steps, each tried only when the
        /// one before found nothing. First comes the process code in the first request record's
        /// workflow field, then the workflow of the schema's default form when one is named, then
        /// the process whose base table is the schema. Returns null when all three fail.
        /// </summary>
        private WorkflowProcessModelV10 GetWorkflowProcessModelForUpboundSyncQueueRecord(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            WorkflowProcessStoreV10 qWorkflowProcessStoreV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowProcessStoreV10>();
            String strWorkflowProcessCode = null;
            WorkflowProcessModelV10 sqlWorkflowProcessModelV10 = null;
            FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);
            FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(0);

            if (pxmlFENREBEXRecordXmlNode.ValueExists(cstrFENREBEXWorkflowProcessCodeFieldName))
            {
                strWorkflowProcessCode = pxmlFENREBEXRecordXmlNode.GetValue(cstrFENREBEXWorkflowProcessCodeFieldName);
                sqlWorkflowProcessModelV10 = qWorkflowProcessStoreV10.Fetch(psqlMobileProSqliteTransactionV10, strWorkflowProcessCode);
            }

            if (sqlWorkflowProcessModelV10 == null && !String.IsNullOrWhiteSpace(psqlMobileDBSchemaModelV10.mstrDefaultFormName))
            {
                strWorkflowProcessCode = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>().FetchWorkflowProcessCode(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrDefaultFormName);

                sqlWorkflowProcessModelV10 = qWorkflowProcessStoreV10.Fetch(psqlMobileProSqliteTransactionV10, strWorkflowProcessCode);
            }

            if (sqlWorkflowProcessModelV10 == null)
            {
                sqlWorkflowProcessModelV10 = qWorkflowProcessStoreV10.FetchByBaseTable(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName);
            }

            return sqlWorkflowProcessModelV10;
        }

        /// <summary>
        /// Returns true when the attachment may be sent. An attachment no longer found locally
        /// passes, and so does one linked to a ChecklistItem. Otherwise the parent record found
        /// through LinkType and LinkValue must have MOBILEPROISNEW equal to 0, which the upload
        /// loop sets when a record syncs, and the parent's description is returned for the error
        /// text. A null LinkValue throws instead of returning false.
        /// </summary>
        private bool IsAttachmentParentValid(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, out string pstrParentRecordDescription)
        {
            AttachmentStoreV10 sqlAttachmentStoreV10 = MobileProVersionFactory.CreateVersionedObject<AttachmentStoreV10>();
            DynamicTableRecordV10 qAttachmentDynamicTableRecordV10, qWorkOrderDynamicTableRecordV10;
            DynamicTableStoreV10 qDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            bool blnIsParentValid = false;
            String strParentMobileDBSchemaName;
            MobileDBSchemaStoreV10 qMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();

            pstrParentRecordDescription = string.Empty;
            // The queued record ID is converted as INT before the attachment lookup.
            qAttachmentDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, sqlSqliteSchemaUtilV10.ConvertTextToCSharpType(psqlUploadSyncQueueModelV10.mstrRecordID, SqlServerFieldDataType.INT));

            if (qAttachmentDynamicTableRecordV10 != null)
            {
                if (qAttachmentDynamicTableRecordV10["LinkValue"].Value == null)
                {
                    throw new Exception("Missing Link Value for Attachment " + psqlUploadSyncQueueModelV10.mstrRecordID + ". Attachments must be linked to a record before uploading.");
                }
                strParentMobileDBSchemaName = sqlAttachmentStoreV10.ConvertLinkTypeToMobileDBSchemaName(psqlMobileProSqliteConnectionV10, qAttachmentDynamicTableRecordV10["LinkType"].ValueString);
                blnIsParentValid = strParentMobileDBSchemaName.Equals("ChecklistItem", StringComparison.CurrentCultureIgnoreCase);
                if (!blnIsParentValid)
                {
                    MobileDBSchemaModelV10 qMobileDBSchemaModelV10 = qMobileDBSchemaStoreV10.Fetch(psqlMobileProSqliteConnectionV10, strParentMobileDBSchemaName);
                    // The LinkValue text is converted to the parent schema's ID type before the
                    // parent lookup.
                    qWorkOrderDynamicTableRecordV10 = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, strParentMobileDBSchemaName, sqlSqliteSchemaUtilV10.ConvertTextToCSharpType(qAttachmentDynamicTableRecordV10["LinkValue"].ValueString, qMobileDBSchemaModelV10.menmIDFieldDataType));
                    blnIsParentValid = qWorkOrderDynamicTableRecordV10["MOBILEPROISNEW"].ValueInt == 0;
                    pstrParentRecordDescription = ErrorLogger.GetRecordDescription(strParentMobileDBSchemaName, qWorkOrderDynamicTableRecordV10[qMobileDBSchemaModelV10.mstrIDFieldName].Value, psqlMobileProSqliteConnectionV10);
                }
            }
            else
            {
                blnIsParentValid = true;
            }
            return blnIsParentValid;
        }

        /// <summary>
        /// Replaces a temporary key of -1 or lower with the key returned by the server. Example: a
        /// local key of -4 and a response ID of 1023 rewrite the row and its references to 1023 and
        /// set the record's ID field to 1023. They also append (schema, ID field, -4, 1023) to the
        /// shared swap event, which is created on first use, and set the swapped flag. Keys of 0 or
        /// above are left unchanged.
        /// </summary>
        private void ProcessSyncedNewIntegerPrimaryKeyRecords(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode, DynamicTableRecordV10 pdicRecordDynamicTableFieldV10s,
            MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, ref ServerSyncRecordPrimaryKeySwappedEvent pfptServerSyncRecordPrimaryKeySwappedEvent, ref bool pblnPrimaryKeyWasSwapped)
        {
            // The old key is captured before anything changes, so the error text and the swap
            // event can both name it.
            Object objOldPrimaryKeyValue = pdicRecordDynamicTableFieldV10s[psqlMobileDBSchemaModelV10.mstrIDFieldName].Value, objNewPrimaryKeyValue;
            string strErrorMessage;

            try
            {
                if (pdicRecordDynamicTableFieldV10s[psqlMobileDBSchemaModelV10.mstrIDFieldName].ValueInt <= -1)
                {
                    if (pxmlFENREBEXRecordXmlNode != null && pxmlFENREBEXRecordXmlNode.ValueExists(psqlMobileDBSchemaModelV10.mstrIDFieldName))
                    {
                        if (pfptServerSyncRecordPrimaryKeySwappedEvent == null)
                        {
                            pfptServerSyncRecordPrimaryKeySwappedEvent = new ServerSyncRecordPrimaryKeySwappedEvent();
                        }

                        // The server value is read as an integer, which matches the INT key type
                        // the caller checks before calling.
                        objNewPrimaryKeyValue = pxmlFENREBEXRecordXmlNode.GetValueInteger(psqlMobileDBSchemaModelV10.mstrIDFieldName);

                        this.UpdateSQLitePrimaryKey(psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlMobileDBSchemaModelV10.mstrIDFieldName, objOldPrimaryKeyValue, objNewPrimaryKeyValue, psqlMobileProSqliteTransactionV10);

                        pdicRecordDynamicTableFieldV10s[psqlMobileDBSchemaModelV10.mstrIDFieldName].Value = objNewPrimaryKeyValue;

                        pfptServerSyncRecordPrimaryKeySwappedEvent.AppendIDChangedRecord(psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlMobileDBSchemaModelV10.mstrIDFieldName, objOldPrimaryKeyValue, objNewPrimaryKeyValue);

                        pblnPrimaryKeyWasSwapped = true;
                    }
                    else
                    {
                        // A new record without a server ID raises an error here. The catch below
                        // adds the record description and the response XML.
                        throw new MobileProException("Failed to sync new '" + psqlMobileDBSchemaModelV10.mstrName + "' record. Server did not respond with a new '" + psqlMobileDBSchemaModelV10.mstrIDFieldName + "'", StatusMessageType.Generic);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including the one raised above, is rewrapped. The new error
                // describes the record by its old key and carries the response record's inner XML
                // when there is one.
                string strRecordDescription = ErrorLogger.GetRecordDescription(psqlMobileDBSchemaModelV10.mstrName, objOldPrimaryKeyValue, psqlMobileProSqliteTransactionV10);

                strErrorMessage = "Error while updating temporary client " + psqlMobileDBSchemaModelV10.mstrIDFieldName +
                    " with the updated " + psqlMobileDBSchemaModelV10.mstrIDFieldName + " from the server for " + strRecordDescription;

                throw new MobileProException(strErrorMessage, pxmlFENREBEXRecordXmlNode != null ? pxmlFENREBEXRecordXmlNode.XmlNode.InnerXml : String.Empty, e, StatusMessageType.Generic);
            }
        }


        /**************************************** Sync From Server ********************************************/

        public void SyncAllTransactionalDataFromServer(System.Threading.CancellationToken psysCancellationToken, bool pblnInitialExtendedSync = false)
        {
            // Runs the download passes for every transactional table in turn, checking for
            // cancellation between tables. Two dates are read once for the whole run: the earliest
            // modified date to keep, from the keep-history setting, and the sync-ahead date. Each
            // table's schema row is read again before use, because earlier passes write their
            // progress to it. The key-list dictionary is shared by all tables and passes of this
            // run.
            MobileDBSchemaStoreV10 qMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
            MobileProSqliteConnectionV10 qMobileProSqliteConnectionV10 = null;
            List<MobileDBSchemaModelV10> qMobileDBSchemaModelV10s;
            int intSyncTableIndex = 0;
            MobileDBSchemaModelV10 qMobileDBSchemaModelV10;
            DateTime datMinTransactionGetModifiedDate, datMinTransactionGetInitialSyncDate;
            MProApplicationSettingStoreV10 qMProApplicationSettingStoreV10;
            DateTime datInitialSyncFromDate;
            // Cache of parent key lists, with keys that ignore case;
            // SyncTransactionalDataFromServer fills and reads it.
            Dictionary<string, string> dicPrimaryKeyIDsList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                qMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                qMobileDBSchemaModelV10s = qMobileDBSchemaStoreV10.FetchAllTransactionalTables(qMobileProSqliteConnectionV10);

                qMProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                datMinTransactionGetModifiedDate = qMProApplicationSettingStoreV10.FetchKeepHistoryInDaysSetting(qMobileProSqliteConnectionV10, 10000);

                datMinTransactionGetInitialSyncDate = qMProApplicationSettingStoreV10.FetchSyncAheadInDaysSetting(qMobileProSqliteConnectionV10);
                // The connection is released before the per-table loop, and each step below opens
                // its own.
                MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);

                for (; intSyncTableIndex < qMobileDBSchemaModelV10s.Count && !psysCancellationToken.IsCancellationRequested; intSyncTableIndex++)
                {
                    qMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                    qMobileDBSchemaModelV10 = qMobileDBSchemaStoreV10.Fetch(qMobileProSqliteConnectionV10, qMobileDBSchemaModelV10s[intSyncTableIndex].mstrName);

                    MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);

                    // Normal runs do Initial, Differential, Full and ChildFull work; an extended
                    // run only continues the InitialExtended backfill.
                    if (!pblnInitialExtendedSync)
                    {
                        /**************************************** Initial/Diff/Full ********************************************/

                        if (!qMobileDBSchemaModelV10.mblnIsInitialSyncComplete)
                        {
                            // A table with no sync cursor yet, meaning an empty value or the ID
                            // type's default, gets all its windows set up before its first Initial
                            // pass. A table that has a cursor continues the Initial pass where it
                            // stopped.
                            if (String.IsNullOrEmpty(qMobileDBSchemaModelV10.mstrLastSyncID) || qMobileDBSchemaModelV10.mstrLastSyncID == SqliteSchemaUtilV10.GetDefaultColumnValue(qMobileDBSchemaModelV10.menmIDFieldDataType))
                            {
                                qMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                                // The keep-history setting is read again with a different argument
                                // to get the start of the initial window.
                                datInitialSyncFromDate = qMProApplicationSettingStoreV10.FetchKeepHistoryInDaysSetting(qMobileProSqliteConnectionV10, 7);

                                MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);

                                qMobileDBSchemaModelV10.mstrLastSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(qMobileDBSchemaModelV10.menmIDFieldDataType);
                                qMobileDBSchemaModelV10.mdatLastSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

                                // Initial always runs up to the sync-ahead date.
                                qMobileDBSchemaModelV10.mdatInitialSyncUpToDate = datMinTransactionGetInitialSyncDate;

                                //initial sync
                                if (datInitialSyncFromDate > datMinTransactionGetModifiedDate)
                                {
                                    // When the initial start is later than the earliest kept date,
                                    // Initial covers only that recent part, and InitialExtended is
                                    // set up to backfill from the earliest kept date up to the
                                    // initial start. Otherwise Initial covers everything and the
                                    // backfill is marked complete. Example: days -30 and -7 give
                                    // Initial from day -7 and InitialExtended from day -30 to day
                                    // -7.
                                    qMobileDBSchemaModelV10.mdatInitialSyncFromDate = datInitialSyncFromDate;

                                    //initial extended sync
                                    qMobileDBSchemaModelV10.mdatLastInitialExtendedSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                    qMobileDBSchemaModelV10.mstrLastInitialExtendedSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(qMobileDBSchemaModelV10.menmIDFieldDataType);
                                    qMobileDBSchemaModelV10.mdatInitialExtendedSyncFromDate = datMinTransactionGetModifiedDate;
                                    qMobileDBSchemaModelV10.mdatInitialExtendedSyncUpToDate = datInitialSyncFromDate;

                                    qMobileDBSchemaModelV10.mblnIsInitialExtendedSyncComplete = false;
                                }
                                else
                                {
                                    qMobileDBSchemaModelV10.mdatInitialSyncFromDate = datMinTransactionGetModifiedDate;
                                    qMobileDBSchemaModelV10.mblnIsInitialExtendedSyncComplete = true;
                                }

                                //differential
                                qMobileDBSchemaModelV10.mdatDifferentialSyncFromDate = datMinTransactionGetModifiedDate;
                                // The differential window runs from the earliest kept date to the
                                // sync-ahead date. The full window and cursor start at the minimum
                                // date and are widened later when the differential window moves.
                                qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate = datMinTransactionGetInitialSyncDate;

                                //full
                                qMobileDBSchemaModelV10.mdatFullSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                qMobileDBSchemaModelV10.mdatFullSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                qMobileDBSchemaModelV10.mdatLastFullSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                qMobileDBSchemaModelV10.mstrLastFullSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(qMobileDBSchemaModelV10.menmIDFieldDataType);
                            }

                            // Initial continues on later runs until the server reports its last
                            // page, which sets mblnIsInitialSyncComplete; after that the table
                            // takes the differential branch.
                            SyncTransactionalDataFromServer(psysCancellationToken, qMobileDBSchemaModelV10, TransactionalSyncType.Initial, dicPrimaryKeyIDsList);

                            /**************************************** Differential ********************************************/
                        }
                        else if (qMobileDBSchemaModelV10.mblnIsInitialSyncComplete && !psysCancellationToken.IsCancellationRequested)
                        {
                            // Any incomplete Differential, Full and ChildFull passes are
                            // continued, in that order.
                            if (!qMobileDBSchemaModelV10.mblnIsDifferentialSyncComplete)
                            {
                                SyncTransactionalDataFromServer(psysCancellationToken, qMobileDBSchemaModelV10, TransactionalSyncType.Differential, dicPrimaryKeyIDsList);
                            }

                            /**************************************** Full ********************************************/
                            if (!qMobileDBSchemaModelV10.mblnIsFullSyncComplete)
                            {
                                SyncTransactionalDataFromServer(psysCancellationToken, qMobileDBSchemaModelV10, TransactionalSyncType.Full, dicPrimaryKeyIDsList);
                            }

                            if (!qMobileDBSchemaModelV10.mblnIsChildFullSyncComplete)
                            {
                                SyncTransactionalDataFromServer(psysCancellationToken, qMobileDBSchemaModelV10, TransactionalSyncType.ChildFull, dicPrimaryKeyIDsList);
                            }

                            // Once Differential and Full are both complete, the windows are moved
                            // forward to the current keep-history and sync-ahead dates, and
                            // another Differential pass runs.
                            if (qMobileDBSchemaModelV10.mblnIsDifferentialSyncComplete && qMobileDBSchemaModelV10.mblnIsFullSyncComplete && !psysCancellationToken.IsCancellationRequested)
                            {
                                // If the full window reached further, the differential window is
                                // extended to match it.
                                if (qMobileDBSchemaModelV10.mdatFullSyncUpToDate > qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate)
                                {
                                    qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate = qMobileDBSchemaModelV10.mdatFullSyncUpToDate;
                                }

                                // Example with day numbers: differential window 0 to 31, earliest
                                // kept day now 10, sync-ahead day 45. Since 0 <= 10 <= 31, the
                                // window becomes 10 to 31 (the smaller of 45 and 31) and
                                // Differential is marked incomplete. Then 45 > 31 triggers the
                                // next block, which reopens Full for 31 to 45 from a reset cursor.
                                if (qMobileDBSchemaModelV10.mdatDifferentialSyncFromDate <= datMinTransactionGetModifiedDate && datMinTransactionGetModifiedDate <= qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate)
                                {
                                    qMobileDBSchemaModelV10.mdatDifferentialSyncFromDate = datMinTransactionGetModifiedDate;
                                    qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate = datMinTransactionGetInitialSyncDate > qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate ? qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate : datMinTransactionGetInitialSyncDate;

                                    qMobileDBSchemaModelV10.mblnIsDifferentialSyncComplete = false;
                                }

                                //if differential sync range is changed then the full sync needs to continue, resetting the lastfullsyncid date to min
                                if (datMinTransactionGetModifiedDate < qMobileDBSchemaModelV10.mdatDifferentialSyncFromDate || datMinTransactionGetInitialSyncDate > qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate)
                                {
                                    qMobileDBSchemaModelV10.mblnIsFullSyncComplete = false;
                                    qMobileDBSchemaModelV10.mdatFullSyncFromDate = qMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate;
                                    qMobileDBSchemaModelV10.mdatFullSyncUpToDate = datMinTransactionGetInitialSyncDate;
                                    qMobileDBSchemaModelV10.mdatLastFullSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                    qMobileDBSchemaModelV10.mstrLastFullSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(qMobileDBSchemaModelV10.menmIDFieldDataType);
                                }

                                // This Differential pass always runs after the windows move,
                                // continuing from the stored cursor.
                                SyncTransactionalDataFromServer(psysCancellationToken, qMobileDBSchemaModelV10, TransactionalSyncType.Differential, dicPrimaryKeyIDsList);

                                if (!qMobileDBSchemaModelV10.mblnIsFullSyncComplete)
                                {
                                    // Full runs again only when moving the windows reopened it.
                                    SyncTransactionalDataFromServer(psysCancellationToken, qMobileDBSchemaModelV10, TransactionalSyncType.Full, dicPrimaryKeyIDsList);
                                }
                            }
                        }
                    }
                    else
                    {
                        /**************************************** InitialExtended ********************************************/

                        if (!qMobileDBSchemaModelV10.mblnIsInitialExtendedSyncComplete)
                        {
                            // Only tables whose backfill was set up and is still incomplete take
                            // part; a table set up without a gap was already marked complete.
                            SyncTransactionalDataFromServer(psysCancellationToken, qMobileDBSchemaModelV10, TransactionalSyncType.InitialExtended, dicPrimaryKeyIDsList);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged once here. A MobileProException passes through unchanged and
                // anything else is wrapped, so callers of this method always receive a
                // MobileProException.
                MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);

                ErrorLogger.LogError(ErrorSeverity.Error, "Error performing download sync of all transactional data from Server", e, StatusMessageType.ServerSync);

                if (e is MobileProException)
                {
                    throw;
                }

                throw new MobileProException("Error performing download sync of all transactional data from Server", e, StatusMessageType.ServerSync);
            }
        }

        /// <summary>
        /// Downloads one table for one sync type. The type picks a cursor, made of the last
        /// modified date and primary key, and a date window from the schema row. The server returns
        /// pages until IsLastPageToProcess, and requests for child tables are also split into
        /// parent key chunks. After each page the records, the new cursor and the completion flag
        /// commit together, so an interrupted pass continues from the last committed page.
        /// </summary>
        public void SyncTransactionalDataFromServer(System.Threading.CancellationToken psysCancellationToken, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, TransactionalSyncType penmTransactionalSyncType, Dictionary<string, string> plstPrimaryKeyIDsList)
        {
            MobileProSqliteTransactionV10 qMobileProTransactionV10 = null;
            MobileProSqliteConnectionV10 qMobileProSqliteConnectionV10 = null;
            MobileDBSchemaSVCV10 qMobileDBSchemaSVCV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaSVCV10>();
            MobileDBSchemaStoreV10 qMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
            FENREBEXCoreXmlDocument xmlResponseFENREBEXCoreXmlDocument, xmlRequestFENREBEXCoreXmlDocument;
            FENREBEXRecordXmlNode xmlRequestFENREBEXRecordXmlNode;
            DateTime datLastExportedModifyDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1, datSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1,
                datSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            // Only Differential asks the server to include records to be deleted.
            bool blnIncludeRecordsToBeDeleted = false;
            string strLastExportedPrimaryKey = SqliteSchemaUtilV10.GetDefaultColumnValue(psqlMobileDBSchemaModelV10.menmIDFieldDataType);
            Core.ServerSyncManager.SERVERSYNCTYPE enumServerSyncType = Core.ServerSyncManager.SERVERSYNCTYPE.Initial;
            DateTime? datMaxLastModifyTime = null;
            string strMaxLastModifyID = null;

            // Each type has its own cursor and window on the schema row, except that Initial and
            // Differential share mstrLastSyncID and mdatLastSyncDate. A type not listed keeps the
            // minimum dates and the default key.
            switch (penmTransactionalSyncType)
            {
                case TransactionalSyncType.Initial:
                    datLastExportedModifyDate = psqlMobileDBSchemaModelV10.mdatLastSyncDate;
                    strLastExportedPrimaryKey = psqlMobileDBSchemaModelV10.mstrLastSyncID;
                    datSyncFromDate = psqlMobileDBSchemaModelV10.mdatInitialSyncFromDate;
                    datSyncUpToDate = psqlMobileDBSchemaModelV10.mdatInitialSyncUpToDate;
                    enumServerSyncType = Core.ServerSyncManager.SERVERSYNCTYPE.Initial;
                    break;
                case TransactionalSyncType.Differential:
                    datLastExportedModifyDate = psqlMobileDBSchemaModelV10.mdatLastSyncDate;
                    strLastExportedPrimaryKey = psqlMobileDBSchemaModelV10.mstrLastSyncID;
                    datSyncFromDate = psqlMobileDBSchemaModelV10.mdatDifferentialSyncFromDate;
                    datSyncUpToDate = psqlMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate;
                    blnIncludeRecordsToBeDeleted = true;
                    enumServerSyncType = Core.ServerSyncManager.SERVERSYNCTYPE.Differential;
                    break;
                case TransactionalSyncType.Full:
                    datLastExportedModifyDate = psqlMobileDBSchemaModelV10.mdatLastFullSyncDate;
                    strLastExportedPrimaryKey = psqlMobileDBSchemaModelV10.mstrLastFullSyncID;
                    datSyncFromDate = psqlMobileDBSchemaModelV10.mdatFullSyncFromDate;
                    datSyncUpToDate = psqlMobileDBSchemaModelV10.mdatFullSyncUpToDate;
                    enumServerSyncType = Core.ServerSyncManager.SERVERSYNCTYPE.Full;
                    break;
                case TransactionalSyncType.InitialExtended:
                    datLastExportedModifyDate = psqlMobileDBSchemaModelV10.mdatLastInitialExtendedSyncDate;
                    strLastExportedPrimaryKey = psqlMobileDBSchemaModelV10.mstrLastInitialExtendedSyncID;
                    datSyncFromDate = psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncFromDate;
                    datSyncUpToDate = psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncUpToDate;
                    enumServerSyncType = Core.ServerSyncManager.SERVERSYNCTYPE.InitialExtended;
                    break;
                case TransactionalSyncType.ChildFull:
                    datLastExportedModifyDate = psqlMobileDBSchemaModelV10.mdatLastChildFullSyncDate;
                    strLastExportedPrimaryKey = psqlMobileDBSchemaModelV10.mstrLastChildFullSyncID;
                    // ChildFull sends the maximum date for both ends of its window.
                    datSyncFromDate = FENREBEXRecordXmlNode.MAX_UTCSQLDATETIME_9999_12_31;
                    datSyncUpToDate = FENREBEXRecordXmlNode.MAX_UTCSQLDATETIME_9999_12_31;
                    enumServerSyncType = Core.ServerSyncManager.SERVERSYNCTYPE.ChildFull;
                    break;
                default:
                    break;
            }

            try
            {

                string[] arrParentTablesList;
                List<MobileDBSchemaColumnModelV10> qMobileDBSchemaColumnModelV10s = null;
                SyncLogV10 sqlSyncLog = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();

                // A new log is created for each call, initialized without a connection, and
                // records this table's export pages.
                sqlSyncLog.Initialize(SyncDirection.Export, enumServerSyncType, "Trans", "Transaction", psqlMobileDBSchemaModelV10.mstrName, psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName, null);

                MobileDBSchemaColumnStoreV10 qMobileDBSchemaColumnStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>();

                // A single request record carries every parameter; later steps only change its
                // cursor and parent-list fields between calls.
                xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(default(TransferDirection));

                xmlRequestFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.AppendRecordXmlNode();
                xmlRequestFENREBEXRecordXmlNode.SetValue("MobileProMobileDBSchemaName", psqlMobileDBSchemaModelV10.mstrName);
                xmlRequestFENREBEXRecordXmlNode.SetValue("MobileProPrimaryKeyFieldName", psqlMobileDBSchemaModelV10.mstrIDFieldName);
                // Dates are sent in universal time when the request is built and at each chunk
                // restart. After a page, the cursor returned by the apply step is written as
                // returned.
                xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", datLastExportedModifyDate.ToUniversalTime());
                xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strLastExportedPrimaryKey);

                xmlRequestFENREBEXRecordXmlNode.SetValue("SQLTableName", psqlMobileDBSchemaModelV10.mstrSQLTableName);
                xmlRequestFENREBEXRecordXmlNode.SetValue("IncludeRecordsToBeDeleted", blnIncludeRecordsToBeDeleted);
                xmlRequestFENREBEXRecordXmlNode.SetValue("EmployeeCode", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode);

                xmlRequestFENREBEXRecordXmlNode.SetValue("SyncFromDate", datSyncFromDate.ToUniversalTime());
                xmlRequestFENREBEXRecordXmlNode.SetValue("SyncUpToDate", datSyncUpToDate.ToUniversalTime());

                // Adds entity-specific fields, such as the project sync level.
                this.AddTransferSpecificInboundFields(xmlRequestFENREBEXRecordXmlNode, psqlMobileDBSchemaModelV10.mstrEntity);

                // Parent tables of this table, or null when it has none. Parent keys go into
                // request fields named after the parent table with List appended.
                arrParentTablesList = this.GetParentTransactionalTablesList(psqlMobileDBSchemaModelV10.mstrName);

                // When other tables depend on this one, its current key list for this sync type is
                // computed and saved on the schema row in its own committed transaction before
                // downloading. Child downloads of type InitialExtended and ChildFull read that
                // stored list.
                if (this.IsParentTransactionalTable(psqlMobileDBSchemaModelV10.mstrName))
                {
                    try
                    {
                        qMobileProTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                        SetMobileDBSchemaParentIDListProperty(qMobileProTransactionV10, psqlMobileDBSchemaModelV10, penmTransactionalSyncType, true);

                        qMobileDBSchemaStoreV10.InsertOrReplace(qMobileProTransactionV10, psqlMobileDBSchemaModelV10);

                        qMobileProTransactionV10.CommitSqliteTransaction();
                    }
                    finally
                    {
                        MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProTransactionV10);
                    }
                }

                // The starting cursor is kept so that each parent key chunk restarts server paging
                // from the same point.
                DateTime datStartLastExportedModifyDate = datLastExportedModifyDate;
                string strStartLastExportedPrimaryKey = strLastExportedPrimaryKey;
                
                // Offset into the parent key lists, advanced by the chunk size after each chunk.
                int intOffsetIDListRecords = 0;
                bool blnReset;
                int intCountOChildTableQueryResultSets;

                do
                {
                    // blnReset stays true unless some parent list fills a whole chunk; when it
                    // stays true, the chunk loop ends after this pass. The count records whether
                    // any parent list held keys.
                    blnReset = true;
                    intCountOChildTableQueryResultSets = 0;

                    datLastExportedModifyDate = datStartLastExportedModifyDate;
                    strLastExportedPrimaryKey = strStartLastExportedPrimaryKey;
                    xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", datLastExportedModifyDate.ToUniversalTime());
                    xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strLastExportedPrimaryKey);

                    // Full passes send no parent lists. For each parent table, the key list for
                    // this type and offset is fetched once per run and cached. For example, parent
                    // IncidentTask, type Differential and offset 1000 give the key
                    // IncidentTaskDifferential1000.
                    if (arrParentTablesList != null && penmTransactionalSyncType != TransactionalSyncType.Full)
                    {
                        qMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        for (int intRelationIndex = 1; intRelationIndex < arrParentTablesList.Length; intRelationIndex++)
                        {
                            string strPrimaryKeyIDsListKey = arrParentTablesList[intRelationIndex] + penmTransactionalSyncType.ToString() + intOffsetIDListRecords.ToString();
                            if (!plstPrimaryKeyIDsList.ContainsKey(strPrimaryKeyIDsListKey))
                            {
                                plstPrimaryKeyIDsList[strPrimaryKeyIDsListKey] = qMobileDBSchemaStoreV10.FetchListOfPrimaryKeyIDs(qMobileProSqliteConnectionV10, arrParentTablesList[intRelationIndex], penmTransactionalSyncType, cintTransactionalDataParentRecordIDPageSize, intOffsetIDListRecords, true);
                            }

                            // The parent's schema row is read for the stored lists that
                            // InitialExtended and ChildFull use.
                            MobileDBSchemaModelV10 qMobileDBSchemaModelV10 = qMobileDBSchemaStoreV10.Fetch(qMobileProSqliteConnectionV10, arrParentTablesList[intRelationIndex]);
                            // InitialExtended and ChildFull take keys from lists stored on the
                            // parent's schema row instead of the cached list.
                            if (penmTransactionalSyncType == TransactionalSyncType.InitialExtended || penmTransactionalSyncType == TransactionalSyncType.ChildFull)
                            {
                                SetUpboundXmlParentIDsKeyList(xmlRequestFENREBEXRecordXmlNode, qMobileDBSchemaModelV10, penmTransactionalSyncType, arrParentTablesList[intRelationIndex], cintTransactionalDataParentRecordIDPageSize, intOffsetIDListRecords);
                            }
                            else
                            {
                                // Other types send the cached list for this offset directly.
                                xmlRequestFENREBEXRecordXmlNode.SetValue(arrParentTablesList[intRelationIndex] + "List", plstPrimaryKeyIDsList[strPrimaryKeyIDsListKey]);
                            }

                            // A list with 1000 or more entries means more keys may follow, so
                            // another chunk is requested. An empty list splits into one element,
                            // so it never triggers another chunk.
                            if (xmlRequestFENREBEXRecordXmlNode.GetValue(arrParentTablesList[intRelationIndex] + "List", "").Split(',').Length >= cintTransactionalDataParentRecordIDPageSize)
                            {
                                blnReset = false;
                            }
                            if (!String.IsNullOrWhiteSpace(xmlRequestFENREBEXRecordXmlNode.GetValue(arrParentTablesList[intRelationIndex] + "List")))
                            {
                                intCountOChildTableQueryResultSets = 1;
                            }
                        }
                        MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);
                    }

                    // The first chunk is always sent, even for a child with no parent keys. Later
                    // chunks are sent only when some parent list holds keys.
                    if (intOffsetIDListRecords == 0 || intCountOChildTableQueryResultSets > 0)
                    {
                        // Server paging: each response is applied in its own transaction, and the
                        // loop continues until the server marks the last page or cancellation is
                        // requested.
                        do
                        {
                            sqlSyncLog.LogPageRequest(xmlRequestFENREBEXCoreXmlDocument, null);
                            // Same transfer call as the upload, using the schema's export transfer
                            // name.
                            xmlResponseFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument((XmlDocument)FPDSTWS.ExecuteFENREBEXTransfer(psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName, xmlRequestFENREBEXCoreXmlDocument, 100000));
                            sqlSyncLog.PageRequestCompleted(xmlRequestFENREBEXCoreXmlDocument, xmlResponseFENREBEXCoreXmlDocument);

                            try
                            {
                                qMobileProTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                                // A page with no records still updates progress and can mark the
                                // pass complete.
                                if (xmlResponseFENREBEXCoreXmlDocument.RecordXmlNodeCount() > 0)
                                {
                                    // Column definitions are loaded once per call, on the first
                                    // page that has records.
                                    if (qMobileDBSchemaColumnModelV10s == null)
                                    {
                                        qMobileDBSchemaColumnModelV10s = qMobileDBSchemaColumnStoreV10.FetchByMobileDBSchemaName(qMobileProTransactionV10, psqlMobileDBSchemaModelV10.mstrName);
                                    }

                                    // Applies the page to the local table. It returns the record
                                    // count, and returns the new cursor values through the out
                                    // parameters; those values become the next request's cursor.
                                    sqlSyncLog.RecordCount = qMobileDBSchemaSVCV10.UpdateInsertDeletePulledExportFENREBEXTransferData(psysCancellationToken, ref qMobileProTransactionV10, psqlMobileDBSchemaModelV10, qMobileDBSchemaColumnModelV10s, xmlResponseFENREBEXCoreXmlDocument, out datLastExportedModifyDate, out strLastExportedPrimaryKey, false, true, sqlSyncLog, false);

                                    xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedModifyDate", datLastExportedModifyDate);
                                    xmlRequestFENREBEXRecordXmlNode.SetValue("LastExportedPrimaryKey", strLastExportedPrimaryKey);
                                }

                                // The highest cursor seen across pages and chunks is kept, so a
                                // later chunk that restarts from an earlier point cannot move the
                                // stored cursor backwards. Example: chunk one ends at time T5 with
                                // key 88 and chunk two ends at T3 with key 12, so the stored
                                // cursor stays T5, 88. On equal times the newer key wins.
                                if (datMaxLastModifyTime == null || datMaxLastModifyTime <= datLastExportedModifyDate)
                                {
                                    datMaxLastModifyTime = datLastExportedModifyDate;
                                    strMaxLastModifyID = strLastExportedPrimaryKey;
                                }

                                // The schema row is written from this maximum, while the next
                                // request keeps the cursor of the page just applied.
                                datLastExportedModifyDate = datMaxLastModifyTime.Value;
                                strLastExportedPrimaryKey = strMaxLastModifyID;

                                // On cancellation the page's transaction is not committed, and the
                                // progress below is not saved.
                                if (!psysCancellationToken.IsCancellationRequested)
                                {
                                    switch (penmTransactionalSyncType)
                                    {
                                        case TransactionalSyncType.Initial:
                                            psqlMobileDBSchemaModelV10.mstrLastSyncID = strLastExportedPrimaryKey;
                                            psqlMobileDBSchemaModelV10.mdatLastSyncDate = datLastExportedModifyDate;
                                            // Completion follows the server's last-page flag, so a
                                            // pass counts as finished only after its final page
                                            // commits.
                                            psqlMobileDBSchemaModelV10.mblnIsInitialSyncComplete = xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess;
                                            break;
                                        case TransactionalSyncType.Differential:
                                            psqlMobileDBSchemaModelV10.mstrLastSyncID = strLastExportedPrimaryKey;
                                            psqlMobileDBSchemaModelV10.mdatLastSyncDate = datLastExportedModifyDate;
                                            psqlMobileDBSchemaModelV10.mblnIsDifferentialSyncComplete = xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess;

                                            // After the last Differential page of a parent table,
                                            // the table's key list is computed again and saved.
                                            // Child tables are flagged for a ChildFull pass when
                                            // the list is non-empty once quotes are removed. A
                                            // text-key table with no keys stores '', which becomes
                                            // empty after the quotes are removed, so nothing is
                                            // flagged.
                                            if (xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess && this.IsParentTransactionalTable(psqlMobileDBSchemaModelV10.mstrName))
                                            {
                                                SetMobileDBSchemaParentIDListProperty(qMobileProTransactionV10, psqlMobileDBSchemaModelV10, penmTransactionalSyncType, false);

                                                if (!String.IsNullOrEmpty(psqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList.Replace("'", "")))
                                                {
                                                    FlagChildMobileDBSchemaRecordsForChildFullSync(qMobileProTransactionV10, psqlMobileDBSchemaModelV10);
                                                }
                                            }
                                            break;
                                        case TransactionalSyncType.Full:
                                            psqlMobileDBSchemaModelV10.mstrLastFullSyncID = strLastExportedPrimaryKey;
                                            psqlMobileDBSchemaModelV10.mdatLastFullSyncDate = datLastExportedModifyDate;
                                            psqlMobileDBSchemaModelV10.mblnIsFullSyncComplete = xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess;
                                            // Full and ChildFull follow the same last-page rule as
                                            // Differential, each checking its own stored list.
                                            if (xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess && this.IsParentTransactionalTable(psqlMobileDBSchemaModelV10.mstrName))
                                            {
                                                SetMobileDBSchemaParentIDListProperty(qMobileProTransactionV10, psqlMobileDBSchemaModelV10, penmTransactionalSyncType, false);

                                                if (!String.IsNullOrEmpty(psqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList.Replace("'", "")))
                                                {
                                                    FlagChildMobileDBSchemaRecordsForChildFullSync(qMobileProTransactionV10, psqlMobileDBSchemaModelV10);
                                                }
                                            }
                                            break;
                                        case TransactionalSyncType.InitialExtended:
                                            // On its final page InitialExtended stores the
                                            // server's timestamp, converted to local time, instead
                                            // of the last record's time. If that is later than the
                                            // main cursor's date, the shared Initial and
                                            // Differential cursor moves forward to it.
                                            psqlMobileDBSchemaModelV10.mdatLastInitialExtendedSyncDate = xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess ? xmlResponseFENREBEXCoreXmlDocument.UTCTimeStamp.Value.ToLocalTime() : datLastExportedModifyDate;
                                            psqlMobileDBSchemaModelV10.mstrLastInitialExtendedSyncID = strLastExportedPrimaryKey;
                                            psqlMobileDBSchemaModelV10.mblnIsInitialExtendedSyncComplete = xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess;

                                            if (xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess && psqlMobileDBSchemaModelV10.mdatLastInitialExtendedSyncDate > psqlMobileDBSchemaModelV10.mdatLastSyncDate)
                                            {
                                                psqlMobileDBSchemaModelV10.mdatLastSyncDate = psqlMobileDBSchemaModelV10.mdatLastInitialExtendedSyncDate;
                                                psqlMobileDBSchemaModelV10.mstrLastSyncID = strLastExportedPrimaryKey;
                                            }

                                            // InitialExtended computes the parent's stored list
                                            // again, but does not flag child tables.
                                            if (xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess && this.IsParentTransactionalTable(psqlMobileDBSchemaModelV10.mstrName))
                                            {
                                                SetMobileDBSchemaParentIDListProperty(qMobileProTransactionV10, psqlMobileDBSchemaModelV10, penmTransactionalSyncType, false);
                                            }
                                            break;
                                        case TransactionalSyncType.ChildFull:
                                            // ChildFull stores its cursor and completion flag the
                                            // same way. Completing it for a parent table can flag
                                            // that table's own children in turn.
                                            psqlMobileDBSchemaModelV10.mdatLastChildFullSyncDate = datLastExportedModifyDate;
                                            psqlMobileDBSchemaModelV10.mstrLastChildFullSyncID = strLastExportedPrimaryKey;
                                            psqlMobileDBSchemaModelV10.mblnIsChildFullSyncComplete = xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess;
                                            if (xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess && this.IsParentTransactionalTable(psqlMobileDBSchemaModelV10.mstrName))
                                            {
                                                SetMobileDBSchemaParentIDListProperty(qMobileProTransactionV10, psqlMobileDBSchemaModelV10, penmTransactionalSyncType, false);

                                                if (!String.IsNullOrEmpty(psqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList.Replace("'", "")))
                                                {
                                                    FlagChildMobileDBSchemaRecordsForChildFullSync(qMobileProTransactionV10, psqlMobileDBSchemaModelV10);
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }

                                    // The schema row with the new cursor and flags is saved in the
                                    // same transaction as the page's records.
                                    qMobileDBSchemaStoreV10.InsertOrReplace(qMobileProTransactionV10, psqlMobileDBSchemaModelV10);

                                    // The log's final flag is set only on the last server page of
                                    // the last chunk.
                                    sqlSyncLog.LogExportPageProcessed(xmlResponseFENREBEXCoreXmlDocument, qMobileProTransactionV10, xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess && blnReset);

                                    qMobileProTransactionV10.CommitSqliteTransaction();

                                    // Listeners are told about the finished pass on the last page
                                    // of each chunk. A data-update message follows only when the
                                    // log counted records.
                                    if (xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess && !psysCancellationToken.IsCancellationRequested)
                                    {
                                        MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<Core.ServerSyncManager.ServerSyncManagerV10>(), "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCEVENT", new Core.ServerSyncManager.ServerSyncEvent(enumServerSyncType, Core.ServerSyncManager.SERVERSYNCDIRECTION.DOWNLOAD, sqlSyncLog.TotalRecordCount, psqlMobileDBSchemaModelV10.mstrEntity));

                                        if (sqlSyncLog.TotalRecordCount > 0)
                                        {
                                            MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent(psqlMobileDBSchemaModelV10.mstrEntity));
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProTransactionV10);
                            }
                        }
                        while (xmlResponseFENREBEXCoreXmlDocument.IsLastPageToProcess == false && !psysCancellationToken.IsCancellationRequested);
                    }
                    // Moves to the next chunk offset; the loop repeats only when some parent list
                    // filled the chunk.
                    intOffsetIDListRecords = intOffsetIDListRecords + cintTransactionalDataParentRecordIDPageSize;
                }
                while (!blnReset);
            }
            catch (Exception e)
            {
                // Failures that occur after cancellation are dropped. Any other failure is wrapped
                // with the sync type, table and transfer name.
                if (!psysCancellationToken.IsCancellationRequested)
                {
                    throw new MobileProException("Error performing " + Enum.GetName(typeof(TransactionalSyncType), penmTransactionalSyncType) + " download data sync for MobileDBSchema table '" + psqlMobileDBSchemaModelV10.mstrName + "' from the Ralrivel server using FENREBEX Transfer '" + psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName + "'",
                        e, StatusMessageType.ServerSync);
                }
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(qMobileProTransactionV10);
                MobileProSqliteConnectionV10.Dispose(qMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Marks every table that lists this one as a parent for a new ChildFull pass, by resetting
        /// that table's completion flag, date and key cursor. Each dependency row is handled at
        /// most once, and a child with no schema row is skipped.
        /// </summary>
        private void FlagChildMobileDBSchemaRecordsForChildFullSync(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            MobileDBSchemaModelV10 qMobileDBSchemaModelV10;
            MobileDBSchemaStoreV10 qMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();

            // Elements from 1 onward are the dependency entries; element 0 names the child whose
            // progress is reset.
            foreach (string[] parrParentDependenciesList in this.marrTransactionTableParentDependenciesList)
            {
                for (int intIndex = 1; intIndex < parrParentDependenciesList.Length; intIndex++)
                {
                    if (parrParentDependenciesList[intIndex].Equals(psqlMobileDBSchemaModelV10.mstrName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        qMobileDBSchemaModelV10 = qMobileDBSchemaStoreV10.Fetch(psqlMobileProSqliteTransactionV10, parrParentDependenciesList[0]);

                        if (qMobileDBSchemaModelV10 == null)
                        {
                            // Stops checking this row, and the outer loop moves on to the next
                            // row.
                            break;
                        }

                        qMobileDBSchemaModelV10.mblnIsChildFullSyncComplete = false;
                        qMobileDBSchemaModelV10.mdatLastChildFullSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                        qMobileDBSchemaModelV10.mstrLastChildFullSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(qMobileDBSchemaModelV10.menmIDFieldDataType);

                        qMobileDBSchemaStoreV10.InsertOrReplace(psqlMobileProSqliteTransactionV10, qMobileDBSchemaModelV10);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Computes this table's key list for a sync type and stores it on the matching schema
        /// field; Initial has no such field and is ignored. Text-like keys are quoted, and commas
        /// inside values are restored from the marker, so X&lt;[[COMMA]]&gt;Y,Z becomes 'X,Y','Z'.
        /// An embedded quote is doubled, so B'C becomes 'B''C', and an empty list becomes ''.
        /// </summary>
        private void SetMobileDBSchemaParentIDListProperty(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, TransactionalSyncType penmTransactionalSyncType, bool pblnIncludeParentIDList)
        {
            MobileDBSchemaStoreV10 qMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
            // Passes -1 and 0 as page size and offset, together with the caller's include flag:
            // true before a download starts, false when a pass finishes.
            string strParentIDs = qMobileDBSchemaStoreV10.FetchListOfPrimaryKeyIDs(psqlMobileProSqliteConnectionV10, psqlMobileDBSchemaModelV10.mstrName, penmTransactionalSyncType, -1, 0, pblnIncludeParentIDList);

            if (psqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.TEXT || psqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.UNIQUEIDENTIFIER || psqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.VARCHAR || psqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.NVARCHAR)
            {
                strParentIDs = "'" + (strParentIDs.Replace("'", "''")).Replace(",", "','").Replace("<[[COMMA]]>", ",") + "'";
            }

            switch (penmTransactionalSyncType)
            {
                case TransactionalSyncType.InitialExtended:
                    psqlMobileDBSchemaModelV10.mstrInitialExtendedSyncParentIDsList = strParentIDs;
                    break;
                case TransactionalSyncType.Differential:
                    psqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList = strParentIDs;
                    break;
                case TransactionalSyncType.Full:
                    psqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList = strParentIDs;
                    break;
                case TransactionalSyncType.ChildFull:
                    psqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList = strParentIDs;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills a parent table's List field for InitialExtended and ChildFull from lists stored on
        /// the parent's schema row, with quotes removed. ChildFull joins the Full, Differential and
        /// ChildFull lists. The field is cleared first, so an offset beyond the last key leaves it
        /// empty and ends chunking.
        /// </summary>
        private void SetUpboundXmlParentIDsKeyList(FENREBEXRecordXmlNode xmlRequestFENREBEXRecordXmlNode, MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10, TransactionalSyncType penmTransactionalSyncType, string pstrParentTableName, int pintPageSize, int pintOffset)
        {
            StringBuilder strbXmlParentIDsList = new StringBuilder();

            if (penmTransactionalSyncType == TransactionalSyncType.ChildFull)
            {
                strbXmlParentIDsList.Append(sqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList.Replace("'", ""));
                // A comma is added only when text is already present and the next list is
                // non-empty. A next list of '' therefore adds a comma but no keys, and the TrimEnd
                // below removes it.
                if (strbXmlParentIDsList.Length > 0 && !String.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList))
                {
                    strbXmlParentIDsList.Append(',');
                }

                strbXmlParentIDsList.Append(sqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList.Replace("'", ""));
                if (strbXmlParentIDsList.Length > 0 && !String.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList))
                {
                    strbXmlParentIDsList.Append(',');
                }

                strbXmlParentIDsList.Append(sqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList.Replace("'", ""));
            }
            else if (penmTransactionalSyncType == TransactionalSyncType.InitialExtended)
            {
                strbXmlParentIDsList.Append(sqlMobileDBSchemaModelV10.mstrInitialExtendedSyncParentIDsList.Replace("'", ""));
            }

            xmlRequestFENREBEXRecordXmlNode.SetValue(pstrParentTableName + "List", "");
            if (strbXmlParentIDsList.Length > 0)
            {
                // Trailing commas are trimmed before splitting, so no empty key is added at the
                // end.
                string[] arrSpecificParentKeys = strbXmlParentIDsList.ToString().TrimEnd(',').Split(',');

                if (arrSpecificParentKeys.Length > pintOffset)
                {
                    StringBuilder strbXmlListFormattedParentIdsList = new StringBuilder();

                    // Keys are taken from the offset onward until the index passes the offset plus
                    // the page size.
                    for (int intIndex = pintOffset; intIndex < arrSpecificParentKeys.Length && intIndex - pintOffset <= pintPageSize; intIndex++)
                    {
                        strbXmlListFormattedParentIdsList.Append(arrSpecificParentKeys[intIndex]);
                        strbXmlListFormattedParentIdsList.Append(",");
                    }
                    // The chosen keys are joined with commas, and the trailing comma from the loop
                    // is trimmed.
                    xmlRequestFENREBEXRecordXmlNode.SetValue(pstrParentTableName + "List", strbXmlListFormattedParentIdsList.ToString().TrimEnd(','));
                }
            }
        }

        /// <summary>
        /// Adds request fields for specific entities, matched by lowercased entity name. Project
        /// and project task send the project sync level setting, which defaults to the my-projects
        /// value, and attachments send the user's KBAccess value. Other entities get nothing extra.
        /// </summary>
        private void AddTransferSpecificInboundFields(FENREBEXRecordXmlNode pxmlRequestFENREBEXRecordXmlNode, string pstrEntity)
        {
            switch (pstrEntity.ToLower())
            {
                case "project":
                    pxmlRequestFENREBEXRecordXmlNode.SetValue("ProjectSyncLevel", MobileProApp.Instance.FetchApplicationSettingValue(msqlApplicationSettingStoreV10.cstrProjectSyncLevelApplicationSetting, msqlApplicationSettingStoreV10.cstrProjectSyncLevelMyProjectsValue));
                    break;
                case "attachments":
                    pxmlRequestFENREBEXRecordXmlNode.SetValue("KBAccess", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrKBAccess);
                    break;
                case "project task":
                    pxmlRequestFENREBEXRecordXmlNode.SetValue("ProjectSyncLevel", MobileProApp.Instance.FetchApplicationSettingValue(msqlApplicationSettingStoreV10.cstrProjectSyncLevelApplicationSetting, msqlApplicationSettingStoreV10.cstrProjectSyncLevelMyProjectsValue));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves a local row from a temporary key to the server key inside the caller's
        /// transaction. The row is deleted and saved again under the new key, and foreign keys in
        /// referencing tables are rewritten. Queued request XML for those tables and for Attachment
        /// rows is updated so that later uploads send the new key. Any failure is rewrapped with
        /// the schema name and the new key.
        /// </summary>
        private void UpdateSQLitePrimaryKey(string pstrMobileDBSchemaName, string pstrIDFieldName, Object pobjOldIDFieldValue, Object pobjNewIDFieldValue, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            try
            {
                DynamicTableStoreV10 qDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                // The row is fetched by the old key before deletion, so its other column values
                // can be saved again.
                DynamicTableRecordV10 qRecordDynamicTableFieldV10s = qDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName, pobjOldIDFieldValue);

                qDynamicTableStoreV10.DeleteRecord(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName, pobjOldIDFieldValue);

                qRecordDynamicTableFieldV10s[pstrIDFieldName].Value = pobjNewIDFieldValue;

                foreach (DynamicTableFieldV10 qDynamicTableFieldV10 in qRecordDynamicTableFieldV10s.Values)
                {
                    qDynamicTableFieldV10.mblnSyncToRalrivel = false;
                }

                // The record is written twice, first with MOBILEPROISNEW set to 1 and then with it
                // cleared to 0. Each field's sync flag was cleared before both saves.
                qRecordDynamicTableFieldV10s["MOBILEPROISNEW"].ValueInt = 1;
                qDynamicTableStoreV10.InsertUpdateDelete(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName, qRecordDynamicTableFieldV10s, false, null, false);

                qRecordDynamicTableFieldV10s["MOBILEPROISNEW"].ValueInt = 0;
                qDynamicTableStoreV10.InsertUpdateDelete(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName, qRecordDynamicTableFieldV10s, false, null, false);

                // Columns in other schemas that reference this ID column. Each one has its values
                // changed from the old key to the new key, and every queued request for that
                // schema has matching record fields rewritten. Matching compares text, so an old
                // key of -4 matches the field text -4.
                List<MobileDBSchemaColumnModelV10> lstMobileDBSchemaColumnModelV10s = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>().FetchReferencesToColumn(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName, pstrIDFieldName);

                UploadSyncQueueStoreV10 qUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
                foreach (MobileDBSchemaColumnModelV10 qMobileDBSchemaColumnModelV10 in lstMobileDBSchemaColumnModelV10s)
                {
                    qDynamicTableStoreV10.UpdateForeignKeyValue(psqlMobileProSqliteTransactionV10, qMobileDBSchemaColumnModelV10.mstrMobileDBSchemaName, qMobileDBSchemaColumnModelV10.mstrColumnName, pobjOldIDFieldValue, pobjNewIDFieldValue);

                    foreach (UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 in qUploadSyncQueueStoreV10.FetchByMobileDBSchemaName(psqlMobileProSqliteTransactionV10, qMobileDBSchemaColumnModelV10.mstrMobileDBSchemaName))
                    {
                        // Queue rows with no stored XML are skipped. A row whose XML cannot be
                        // parsed raises an error that carries the XML text.
                        if (!String.IsNullOrWhiteSpace(sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument))
                        {
                            FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument;
                            FENREBEXRecordXmlNode xmlRequestFENREBEXRecordXmlNode;

                            try
                            {
                                xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);
                            }
                            catch (Exception e)
                            {
                                throw new MobileProException(e.Message, "FENREBEX XML that failed to load:\n" + sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument, e, StatusMessageType.Generic);
                            }

                            for (int intIndex = 0; intIndex < xmlRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount(); intIndex++)
                            {
                                xmlRequestFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(intIndex);

                                if (xmlRequestFENREBEXRecordXmlNode.ValueExists(qMobileDBSchemaColumnModelV10.mstrColumnName) && !xmlRequestFENREBEXRecordXmlNode.ValueIsNull(qMobileDBSchemaColumnModelV10.mstrColumnName) && xmlRequestFENREBEXRecordXmlNode.GetValue(qMobileDBSchemaColumnModelV10.mstrColumnName).Equals(pobjOldIDFieldValue.ToString()))
                                {
                                    xmlRequestFENREBEXRecordXmlNode.SetValue(qMobileDBSchemaColumnModelV10.mstrColumnName, pobjNewIDFieldValue);
                                }
                            }

                            // Every parsed row is written back, whether or not any of its fields
                            // changed.
                            sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = xmlRequestFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString();

                            qUploadSyncQueueStoreV10.Update(psqlMobileProSqliteTransactionV10, sqlUploadSyncQueueModelV10);
                        }
                    }
                }

                // For any table other than Attachment, attachments linked to the old key are
                // relinked. Queued attachment requests are rewritten only where a record's
                // LinkType matches this schema and its LinkValue equals the old key text, and only
                // rows that changed are saved.
                if (!pstrMobileDBSchemaName.Equals("Attachment", StringComparison.CurrentCultureIgnoreCase))
                {
                    AttachmentStoreV10 qAttachmentStoreV10 = MobileProVersionFactory.CreateVersionedObject<AttachmentStoreV10>();
                    qAttachmentStoreV10.UpdateLinkValue(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName, pobjOldIDFieldValue.ToString(), pobjNewIDFieldValue.ToString());

                    foreach (UploadSyncQueueModelV10 qUploadSyncQueueModelV10 in qUploadSyncQueueStoreV10.FetchByMobileDBSchemaName(psqlMobileProSqliteTransactionV10, "Attachment"))
                    {
                        bool blnUpdated = false;
                        FENREBEXCoreXmlDocument xmlRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(qUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);
                        for (int intIndex = 0; intIndex < xmlRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount(); intIndex++)
                        {
                            FENREBEXRecordXmlNode xmlRequestFENREBEXRecordXmlNode = xmlRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(intIndex);

                            if (xmlRequestFENREBEXRecordXmlNode.ValueExists("LinkType") && xmlRequestFENREBEXRecordXmlNode.ValueExists("LinkValue") && !xmlRequestFENREBEXRecordXmlNode.ValueIsEmpty("LinkType") && !xmlRequestFENREBEXRecordXmlNode.ValueIsEmpty("LinkValue") && !xmlRequestFENREBEXRecordXmlNode.ValueIsNull("LinkType") && !xmlRequestFENREBEXRecordXmlNode.ValueIsNull("LinkValue") && xmlRequestFENREBEXRecordXmlNode.GetValue("LinkType").Equals(qAttachmentStoreV10.ConvertMobileDBSchemaNameToLinkType(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName)) && xmlRequestFENREBEXRecordXmlNode.GetValue("LinkValue").Equals(pobjOldIDFieldValue.ToString()))
                            {
                                xmlRequestFENREBEXRecordXmlNode.SetValue("LinkValue", pobjNewIDFieldValue);
                                blnUpdated = true;
                            }
                        }

                        if (blnUpdated == true)
                        {
                            qUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = xmlRequestFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString();
                            qUploadSyncQueueStoreV10.Update(psqlMobileProSqliteTransactionV10, qUploadSyncQueueModelV10);
                        }
                    }
                }

                // Note detail document keys are updated by a hook that is empty here.
                this.UpdateNoteDetailDocumentKey(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName, pobjOldIDFieldValue, pobjNewIDFieldValue);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to update references to new primary key for record '" + pstrMobileDBSchemaName + "'.'" + pobjNewIDFieldValue.ToString() + "'", e);
            }
        }

        virtual protected void UpdateNoteDetailDocumentKey(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrMobileDBSchemaName, Object pobjOldIDFieldValue, Object pobjNewIDFieldValue) { }

        /// <summary>
        /// The result depends only on the queue row's workflow transition flag; a null message is
        /// accepted.
        /// </summary>
        private bool IsServerWorkflowError(UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, string pstrErrorMessage)
        {
            bool blnIsServerWorkflowError = false;
            string strErrorMessage = "";

            if (pstrErrorMessage != null)
            {
                strErrorMessage = pstrErrorMessage.ToLower();
            }

            if (psqlUploadSyncQueueModelV10.mblnIsWorkflowTransition)
            {
                blnIsServerWorkflowError = true;
            }
            return blnIsServerWorkflowError;
        }

        /// <summary>
        /// The on-demand sync entry points are empty here.
        /// </summary>
        public virtual void SyncOnDemandRecords(System.Threading.CancellationToken psysCancellationToken, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, string pstrPrimaryKey = null) { }

        public virtual void SyncAllOnDemandDataFromServer(System.Threading.CancellationToken psysCancellationToken) { }

        /// <summary>
        /// Returns null here; no record is fetched.
        /// </summary>
        public virtual DynamicTableRecordV10 SyncOnDemandRecordFromServer(string pstrMobileDBSchemaName, Object pobjIDValue)
        {
            return null;
        }
    }
}
