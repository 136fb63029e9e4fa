/*
 * Removes the local rows that each transactional table's own SQLite delete statement selects, but
 * keeps any row still waiting to upload. ExecuteMobileDBSchemaDeleteStatementsV11 reads the table
 * list and passes each table that has a statement to ExecuteSQLiteRecordDeleteStatement. That
 * method keeps only the condition after WHERE and fills its tokens through
 * ReplaceDeleteStatementParameters and ProcessDeleteStatementToken. It then deletes matches in
 * batches of 50, in transactions committed after 400 ms or on a pause. Every table that lost rows
 * then gets a warning log, a sync-summary count and an update message.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Constants;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.MenuEntry;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Services.TransactionalHistorySVC;
using Ralrivel.MobilePro.Services.TransactionalTablesSVC;
using Ralrivel.MobilePro.Services.UserAuthenticationSVC;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using MobileProSqliteConnection = Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using MobileProSqliteTransactionV10 = Ralrivel.MobilePro.Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10;

namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    internal class ServerSyncManagerV11 : ServerSyncManagerV10
    {
        /// <summary>
        /// Opening and closing delimiters of a token in a delete condition; the text between them
        /// is passed to ProcessDeleteStatementToken.
        /// </summary>
        private const string cstrDeleteStatementTokenStartPlaceholder = "<[[";
        private const string cstrDeleteStatementTokenEndPlaceholder = "]]>";
        /// <summary>
        /// Case-insensitive prefix of a token whose remaining text is an application setting name,
        /// e.g. &lt;[[APPSETTING-Region]]&gt; looks up the setting Region.
        /// </summary>
        private const string cstrAppSettingStartTokenPlaceholder = "APPSETTING-";

        /// <summary>
        /// Rows fetched per pass; a pass returning fewer than this ends the loop for that table.
        /// </summary>
        private const int cintNumberOfRecordsToDeletePerTransaction = 50;

        /// <summary>
        /// Runs every table's delete statement in list order and only afterwards logs and
        /// broadcasts the results. Any failure, including a duplicate table name in the dictionary,
        /// surfaces as one Exception with the detailed one inside.
        /// </summary>
        protected override void ExecuteMobileDBSchemaDeleteStatementsV11(CancellationToken psysCancellationToken)
        {
            // Maps a table name to (summary text, deleted count); the text becomes the warning
            // message and the count goes to the sync summary.
            Dictionary<string, Tuple<string, int>> dicDeletedRecordsSummarysForException = new Dictionary<string, Tuple<string, int>>();

            MobileProSqliteConnection.MobileProSqliteConnectionV10 sqlMobileProSqliteConnection = null;

            try
            {
                MobileDBSchemaStoreV11 fptMobileDBSchemaStoreV11 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV11>();

                //not using transaction  --- causing "database is locked error" -- see BE TR4324
                sqlMobileProSqliteConnection = MobileProApp.Instance.OpenSqliteConnection();

                // The list is read before any deletion and the connection is released at once;
                // each table's deletions then run in their own transaction.
                List<MobileDBSchemaModelV10> fptMobileDBSchemaModelV11List = fptMobileDBSchemaStoreV11.FetchAllTransactionalTables(sqlMobileProSqliteConnection);

                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
                foreach (MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 in fptMobileDBSchemaModelV11List)
                {
                    // Models that are not MobileDBSchemaModelV11 cast to null and are skipped, as
                    // are those with a blank statement.
                    MobileDBSchemaModelV11 fptMobileDBSchemaModelV11 = sqlMobileDBSchemaModelV10 as MobileDBSchemaModelV11;

                    if (fptMobileDBSchemaModelV11 != null && !string.IsNullOrWhiteSpace(fptMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement))
                    {
                        //record the deleted records of the specific MobileDBSchema through the sqlite delete statements
                        dicDeletedRecordsSummarysForException.Add(fptMobileDBSchemaModelV11.mstrName, ExecuteSQLiteRecordDeleteStatement(fptMobileDBSchemaModelV11));
                    }

                    // Cancellation is checked only between tables, so a table already in progress
                    // finishes, and results collected so far are still logged below.
                    if (psysCancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                }

                //log the client side sqllite deleted records to the sync summary log
                foreach (KeyValuePair<string, Tuple<string, int>> kvpDeletionItem in dicDeletedRecordsSummarysForException)
                {
                    // Tables where nothing was deleted produce no log entry and no message.
                    if (kvpDeletionItem.Value.Item2 > 0)
                    {
                        ErrorLogger.LogError(ErrorSeverity.Warning, kvpDeletionItem.Value.Item1, StatusMessageType.ServerSync, null);

                        MobileProApp.Instance.mfptSyncSummaryLogV10.LogDeletedRecords(kvpDeletionItem.Key, kvpDeletionItem.Value.Item2);

                        //send a message to the app page, global or local anyone who is subscribed to have changes.
                        // app/ page will handle this as needed
                        MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, SQLITESTORE_MESSAGE.SQLITESTORE_SQLITEDBDATAUPDATE // what type of event happened
                          , new SqliteStoreSqliteDBDataUpdateEvent(
                              MobileDBSchemaStoreV10.GetEntityFromMobileDBSchemaName(kvpDeletionItem.Key) // the entity that was changed
                              )
                           );

                    }
                }

            }
            catch (Exception e)
            {
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);

                // The caller sees this generic message; the original error stays available as
                // InnerException.
                throw new Exception("Failed to delete records from the local device.", e);
            }
            finally
            {
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
            }
        }

        /// <summary>
        /// Deletes the rows that one table's statement selects and returns the summary text and the
        /// deleted count. Rows still in the upload queue are counted as fetched but not deleted.
        /// </summary>
        private Tuple<string, int> ExecuteSQLiteRecordDeleteStatement(MobileDBSchemaModelV11 psqlMobileDBSchemaModelV11)
        {
            DynamicTableStoreV10 fptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            UploadSyncQueueStoreV10 fptUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
            List<DynamicTableRecordV10> lstDynamicRecords;
            string strReplacedSQLiteDeleteStatement;
            StringBuilder objDeletedRecordIDsBuilder = new StringBuilder();
            // Deleted counts only rows actually removed, fetched counts every row returned, and
            // fetched minus deleted is the number of queued rows skipped so far, which is used as
            // the next OFFSET.
            int intNumRecordsDeleted = 0;
            int intNumRecordsFetched = 0;
            bool blnComplete = false;

            // Measures time since the current transaction began; it is checked after each batch.
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            //Define this as variable just to make sure a MobileDBSchemaStore v10 class is in the builder
            MobileDBSchemaStoreV10 fptMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();

            try
            {
                // The transaction is opened before the condition is prepared, so token lookups for
                // application settings read through it.
                sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                // WHERE is found by a case-insensitive search for 'where ' with a trailing space,
                // so it must be followed by a space. The exception raised here is caught below and
                // wrapped again with the table name.
                if (!string.IsNullOrWhiteSpace(psqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement) &&
                    psqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement.IndexOf("where ", StringComparison.OrdinalIgnoreCase) == -1)
                {
                    throw new MobileProException("Could not execute Mobile DB Schema SQLite delete statement. Missing WHERE clause. Please contact support."
                      , psqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement
                      , StatusMessageType.Generic
                      , MobileProExceptionDisplayType.DEFAULT);
                }
                // Only the text after the first 'where ' is kept, so the DELETE FROM part is
                // ignored and rows are read from the table named by mstrName. For example, 'DELETE
                // FROM Job WHERE Done = 1;' becomes 'Done = 1;', and its trailing ';' is trimmed
                // before LIMIT and OFFSET are added.
                strReplacedSQLiteDeleteStatement = ReplaceDeleteStatementParameters
                    ( sqlMobileProSqliteTransactionV10
                    , psqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement
                        .Substring(
                            psqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement.IndexOf("where ", StringComparison.OrdinalIgnoreCase) +
                            "where ".Length)
                    );

                stopwatch.Start();
                // Example with 120 matches, 3 of them queued in the first batch: pass 1 uses
                // OFFSET 0, fetches 50 and deletes 47. Pass 2 uses OFFSET 3, fetches 50 and
                // deletes 50. Pass 3 uses OFFSET 3, fetches 20, deletes 20 and ends because 20 is
                // under 50, for a total of 117.
                do
                {
                    // Each pass fetches the next 50 matches. Rows deleted earlier no longer match,
                    // so the offset only steps past rows skipped in earlier passes.
                    lstDynamicRecords = fptDynamicTableStoreV10.FetchMultiple(
                        sqlMobileProSqliteTransactionV10
                        , psqlMobileDBSchemaModelV11.mstrName
                        , null
                        , strReplacedSQLiteDeleteStatement.TrimEnd(";".ToCharArray())
                            + string.Format(" LIMIT {0} OFFSET {1};", cintNumberOfRecordsToDeletePerTransaction, intNumRecordsFetched - intNumRecordsDeleted)
                        , null
                        , null); //returns a list of Dynamic Table Objects
                    intNumRecordsFetched += lstDynamicRecords.Count;
                    // Rows still waiting in the upload queue are left in place. They keep matching,
                    // so later passes step past them with the offset.
                    foreach (DynamicTableRecordV10 fptDynamicTableRecordV10 in lstDynamicRecords)
                    {
                        //skip records still waiting in the upload queue
                        if (fptUploadSyncQueueStoreV10.FetchByMobileDBSchemaNameAndRecord(sqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV11.mstrName, Convert.ToString(fptDynamicTableRecordV10[psqlMobileDBSchemaModelV11.mstrIDFieldName].Value)).Count == 0)
                        {
                            //check if it is an Attachment type and remove the files
                            if (psqlMobileDBSchemaModelV11.mstrName.Equals("Attachment", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(fptDynamicTableRecordV10["MobileProFilePath"].ValueString))
                            {
                                // For rows of the table named Attachment (compared
                                // case-insensitively), the file at MobileProFilePath is resolved
                                // through GetAttachmentAbsoluteFilePath and removed before the
                                // row. The file is not restored if the transaction later rolls
                                // back.
                                AttachmentUtilities.DeleteAttachmentFile(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(fptDynamicTableRecordV10["MobileProFilePath"].ValueString));
                            }

                            //Record the deleted record instance to the 'DeletedRecordLog' only if the record is the primary data record
                            //Check if the Mobile DB schema to be deleted is a primary data record as well as correct version the call the store insert function
                            InsertDeletedRecordLogIfRecordExists(sqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV11, fptDynamicTableRecordV10[psqlMobileDBSchemaModelV11.mstrIDFieldName].Value);

                            //set each record to deleted
                            fptDynamicTableRecordV10.mblnIsDeleted = true;

                            //this is the backing table
                            //delete the specific record, has logic for deletion since if it is deleted multiple times, the file delete above will have an error
                            fptDynamicTableStoreV10.InsertUpdateDelete(
                                sqlMobileProSqliteTransactionV10
                                , psqlMobileDBSchemaModelV11.mstrName
                                , fptDynamicTableRecordV10
                                , true
                                , null
                                , false);

                            // IDs are joined by commas, and before the 16th, 31st and every later
                            // fifteenth ID a line break follows the comma, which gives 15 IDs per
                            // line.
                            if (objDeletedRecordIDsBuilder.Length > 0)
                                objDeletedRecordIDsBuilder.Append(',');
                            if ((intNumRecordsDeleted != 0 && intNumRecordsDeleted % 15 == 0)) //formatting to make newlines in list
                                objDeletedRecordIDsBuilder.AppendLine();
                            objDeletedRecordIDsBuilder.Append(Convert.ToString(fptDynamicTableRecordV10[psqlMobileDBSchemaModelV11.mstrIDFieldName].Value));

                            intNumRecordsDeleted++;
                        }
                    }
                    // After each batch, once more than 400 ms have passed or a pause is requested,
                    // the deletions so far are committed and a new transaction begins. Rows
                    // committed here stay deleted even if a later batch fails.
                    if (stopwatch.ElapsedMilliseconds > 400 || MobileProApp.Instance.ServerSyncPauseRequested)
                    {
                        //deleting small groups of data
                        sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                        // The committed transaction is disposed before
                        // SleepIfServerSyncPauseRequested, so this method holds none of its own
                        // during a pause.
                        MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);

                        MobileProApp.Instance.SleepIfServerSyncPauseRequested();
                        sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                        stopwatch.Restart();
                    }
                    // keep looping until less than 50, at 50 it could have more to fetch
                    if (lstDynamicRecords.Count < cintNumberOfRecordsToDeletePerTransaction)
                        blnComplete = true;
                } while (!blnComplete);
                // Commits the last partial chunk; the finally block then disposes the transaction.
                sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
            }
            catch (Exception e)
            {
                // Only work since the last commit is rolled back; the error names the table and
                // quotes the full original statement.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                throw new MobileProException("Failed to delete " + psqlMobileDBSchemaModelV11.mstrName + " records."
                  , "Error occurred while processing delete statement '" + psqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement + "'"
                  , e
                  , StatusMessageType.Sqlite
                  , MobileProExceptionDisplayType.DISPLAY);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
            }
            // The summary uses the singular 'record' only for a count of exactly 1, so a count of
            // 0 reads '0 records'.
            return new Tuple<string, int>(intNumRecordsDeleted + " record" + (intNumRecordsDeleted != 1 ? "s" : "") + " deleted for '" + psqlMobileDBSchemaModelV11.mstrName + "' by SQLite delete statements.\n IDs of Deleted records: \n" + objDeletedRecordIDsBuilder.ToString(), intNumRecordsDeleted);
        }

        /// <summary>
        /// Copies the condition, replacing each &lt;[[token]]&gt; with the value from
        /// ProcessDeleteStatementToken and appending the literal text between tokens. It alternates
        /// between seeking an opening delimiter and its closing one. For example, Area =
        /// '&lt;[[APPSETTING-Region]]&gt;' becomes Area = ' followed by the Region setting value
        /// and a closing quote.
        /// </summary>
        public string ReplaceDeleteStatementParameters(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrSQLiteDeleteStatement)
        {
            int intTokenStartIndex;
            int intTokenEndIndex;
            int intTokenSearchStart = 0;
            StringBuilder objNewSQLiteDeleteStatementBuilder = new StringBuilder();
            bool blnSearchingForClosingToken = false;

            try
            {
                //if no Tokens defined, then skip format overhead
                if (!pstrSQLiteDeleteStatement.Contains(cstrDeleteStatementTokenStartPlaceholder))
                {
                    objNewSQLiteDeleteStatementBuilder.Append(pstrSQLiteDeleteStatement);
                }
                else
                {
                    do
                    {
                        // Both delimiters are searched from the same position on every pass, and
                        // the loop ends on the first pass that finds neither.
                        intTokenStartIndex = pstrSQLiteDeleteStatement.IndexOf(cstrDeleteStatementTokenStartPlaceholder, intTokenSearchStart);
                        intTokenEndIndex = pstrSQLiteDeleteStatement.IndexOf(cstrDeleteStatementTokenEndPlaceholder, intTokenSearchStart);

                        //if we have found a start token and now we are searching for the closing token
                        ///<example>space and , <[[APPSETTING-PreProcessVendors]]> ---look for apps setting record----- <[[USERCODE]]> ---look for usercode </example>
                        if (blnSearchingForClosingToken)
                        {
                            // While a token is open, a second '<[[' before the next ']]>' is
                            // rejected. For example, '<[[A <[[B]]>' finds '<[[' at 5 before ']]>'
                            // at 9.
                            if (intTokenStartIndex > -1 && intTokenStartIndex < intTokenEndIndex)
                                throw new Exception("Invalid token, cannot have two '" + cstrDeleteStatementTokenStartPlaceholder + "' tokens before a closing token.");

                            // get token from within the brackets [[APPSETTING-Query]] ENCOSED APEEND TOKEN to the statement builder
                            objNewSQLiteDeleteStatementBuilder.Append(ProcessDeleteStatementToken(psqlMobileProSqliteTransactionV10, pstrSQLiteDeleteStatement.Substring(intTokenSearchStart, intTokenEndIndex - intTokenSearchStart)));

                            blnSearchingForClosingToken = false;
                            // The scan resumes after ']]>', so the token and both delimiters are
                            // left out of the output.
                            intTokenSearchStart = intTokenEndIndex + cstrDeleteStatementTokenEndPlaceholder.Length;

                        }
                        else if (intTokenStartIndex > -1 || intTokenEndIndex > -1)
                        {
                            // Outside a token, a closing delimiter with no opening one before it
                            // is rejected. For example, 'a ]]> b <[[X]]>' fails because ']]>' at 2
                            // comes before '<[[' at 8.
                            if (intTokenStartIndex == -1 || intTokenEndIndex == -1 || intTokenEndIndex < intTokenStartIndex)
                                throw new Exception("Invalid token missing '" + cstrDeleteStatementTokenStartPlaceholder + "' or '" + cstrDeleteStatementTokenEndPlaceholder + "'.");

                            // Literal text up to the opening delimiter is copied, and the search
                            // continues just after '<[['.
                            objNewSQLiteDeleteStatementBuilder.Append(pstrSQLiteDeleteStatement.Substring(intTokenSearchStart, intTokenStartIndex - intTokenSearchStart));

                            intTokenSearchStart = intTokenStartIndex + cstrDeleteStatementTokenStartPlaceholder.Length;

                            blnSearchingForClosingToken = true;
                        }
                        else
                        {
                            // No delimiters remain, so the tail is copied and the loop condition
                            // ends the scan.
                            objNewSQLiteDeleteStatementBuilder.Append(pstrSQLiteDeleteStatement.Substring(intTokenSearchStart));
                        }
                    } while (intTokenStartIndex > -1 || intTokenEndIndex > -1);
                }
            }
            catch (Exception e)
            {
                // The inner message is repeated in the outer text, so callers that log only
                // Message still see the cause.
                throw new Exception("Failed to replace SQLite delete parameters. " + e.Message, e);
            }

            return objNewSQLiteDeleteStatementBuilder.ToString();
        }

        /// <summary>
        /// Resolves a token's inner text. An APPSETTING- prefix (any case) fetches the named
        /// application setting, '[userprofile.filtervalue]' (any case) gives the current user
        /// profile's employee code, and any other token yields an empty string. The user token is
        /// written '&lt;[[[UserProfile.FilterValue]]]&gt;': the first ']]&gt;' the scanner finds
        /// starts at the second ']', so the token keeps both brackets.
        /// </summary>
        public string ProcessDeleteStatementToken(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrToken)
        {
            string strTokenValue = "";
            if (pstrToken.StartsWith(cstrAppSettingStartTokenPlaceholder, StringComparison.OrdinalIgnoreCase))
            {
                //BE 27318, the app setting can have a special character '-'
                strTokenValue = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>().FetchApplicationSettingValue(psqlMobileProSqliteTransactionV10, pstrToken.Substring(cstrAppSettingStartTokenPlaceholder.Length), null);
            }
            //replace user code BE 25404's
            else if (pstrToken.ToLower() == "[userprofile.filtervalue]")
            {
                // Single quotes are doubled so that a code such as AB'C stays inside a quoted SQL
                // literal as AB''C.
                strTokenValue = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode.Replace("'", "''");
            }
            return strTokenValue;
        }

        /// <summary>
        /// Hook called once per row just before that row is deleted, inside the same transaction.
        /// It does nothing here and is overridden in ServerSyncManagerV23.
        /// </summary>
        public virtual void InsertDeletedRecordLogIfRecordExists(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, object objIDOfRecordToDelete)
        {

        }


    }
}
