/*
 * Keeps a SQLite queue of pending upload changes, one row per change to a record, and lets callers
 * read, reorder, trim and undo it. Rows are read in ascending RowID order, so RowID is the upload
 * order. Callers walk the queue by passing back the last RowID they handled. The finders pick rows
 * by Status text and the IsWorkflowTransition flag. Every row read becomes a model through one
 * loader that reads columns by fixed position. Writes and deletes mostly take a transaction, while
 * reads and counts take a connection. Two upgrade methods reshape the table for older databases
 * and must run in version order.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Services.MobileDBSchemaSVC;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Data.System.UploadSyncQueue
{
    /// <summary>
    /// Store for the UploadSyncQueue table; the base class receives the table name and the shared
    /// select and insert statements through the constructor.
    /// </summary>
    public class UploadSyncQueueStoreV10 : StaticSqliteStoreV10
    {
        /// <summary>
        /// Table name handed to the base; the SQL text below spells the name out instead of using
        /// this constant, so renaming the table means editing both.
        /// </summary>
        public const string cstrTABLENAME = "UploadSyncQueue";

        /// <summary>
        /// Column order here must match UploadSyncQueueFieldIndex, because LoadModelFromDataReader
        /// reads by position, not by name.
        /// </summary>
        private const string cstrSQLITESELECTRECORD = "SELECT " +
                    "RowID, " +
                    "RecordID, " +
                    "MobileDBSchemaName, " +
                    "CreateDate, " +
                    "FENREBEXRequestXmlDocument, " +
                    "IsWorkflowTransition, " +
                    "IsNewRecord, " +
                    "IsDeletedRecord, " +
                    "Status, " +
                    "ErrorMessage, " +
                    "IsRepeatedErrorMessage " +
                    "FROM UploadSyncQueue ";

        /// <summary>
        /// RowID is left out of the column list, so SQLite assigns a new AUTOINCREMENT RowID on
        /// each insert and the model's mintRowID is ignored.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORD = "INSERT OR REPLACE INTO UploadSyncQueue (RecordID, MobileDBSchemaName, CreateDate, FENREBEXRequestXmlDocument, IsWorkflowTransition, IsNewRecord, IsDeletedRecord, Status, ErrorMessage, IsRepeatedErrorMessage) \r\n" +
                "                VALUES (@RecordID, @MobileDBSchemaName, @CreateDate, @FENREBEXRequestXmlDocument, @IsWorkflowTransition, @IsNewRecord, @IsDeletedRecord, @Status, @ErrorMessage, @IsRepeatedErrorMessage);";

        /// <summary>
        /// This is a static field and not a const because the CreateDate default comes from a
        /// method call, which a C# const cannot hold. The column order it creates is the order that
        /// SELECT * queries and the field-index enum rely on.
        /// </summary>
        public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE = "CREATE TABLE UploadSyncQueue (" + "\r\n" +
                "                RowID                           INTEGER       PRIMARY KEY AUTOINCREMENT," + "\r\n" +
                "                RecordID                        STRING        COLLATE NOCASE NOT NULL DEFAULT ('')," + "\r\n" +
                "                MobileDBSchemaName              STRING        COLLATE NOCASE NOT NULL DEFAULT ('')," + "\r\n" +
                "                CreateDate                      STRING        COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + "')," + "\r\n" +
                "                FENREBEXRequestXmlDocument         TEXT          COLLATE NOCASE NOT NULL DEFAULT ('')," + "\r\n" +
                "                IsWorkflowTransition            INTEGER       DEFAULT (0)," + "\r\n" +
                "                IsNewRecord                     INTEGER       DEFAULT (0)," + "\r\n" +
                "                IsDeletedRecord                 INTEGER       DEFAULT (0)," + "\r\n" +
                "                Status                          STRING        DEFAULT ('')," + "\r\n" +
                "                ErrorMessage                    STRING        DEFAULT ('')," + "\r\n" +
                "                IsRepeatedErrorMessage          INTEGER       DEFAULT (0)" + "\r\n" +
            "            ); ";

        /// <summary>
        /// Passes the table name, select prefix and insert statement to the base store.
        /// </summary>
        public UploadSyncQueueStoreV10() :
            base(cstrTABLENAME,
                cstrSQLITESELECTRECORD,
                cstrSQLITEINSERTORREPLACERECORD
            )
        {
        }

        /// <summary>
        /// Loads one queue row by RowID, or returns null when no row has that id.
        /// </summary>
        public UploadSyncQueueModelV10 Fetch(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, int pintRowID)
        {
            UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 = null;
            // The WHERE clause is appended to the shared select prefix, so the columns come back
            // in the order LoadModelFromDataReader expects.
            using (var sqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE RowID=@RowID", pintRowID))
            {
                if (sqlSqliteDataReader.Read())
                {
                    sqlUploadSyncQueueModelV10 = LoadModelFromDataReader(sqlSqliteDataReader);
                }
            }
            return sqlUploadSyncQueueModelV10;
        }

        /// <summary>
        /// Returns the first row whose RowID is greater than pintLastRowID, optionally filtered by
        /// status. Callers step through the queue by passing each returned RowID back in. The
        /// default of -1 starts from the first row, because AUTOINCREMENT RowIDs are positive.
        /// </summary>
        public UploadSyncQueueModelV10 FetchNextRecordToSync(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, int pintLastRowID = -1, UploadSyncQueueStatus? penumUploadSyncQueueStatus = null)
        {
            UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 = null;
            string strSQL;
            // Asking for Error also returns DeferredError rows that are not workflow transitions.
            // Deferred workflow rows are therefore skipped on an error pass.
            if (penumUploadSyncQueueStatus == UploadSyncQueueStatus.Error)
            {
                strSQL = "SELECT RowID FROM UploadSyncQueue WHERE (Status = @Status or " +
                    "(Status = 'DeferredError' and IsWorkflowTransition = 0)) AND RowID > @RowID " + "ORDER BY RowID ASC LIMIT 1";
            }
            else
                strSQL = (penumUploadSyncQueueStatus.HasValue) ? "SELECT RowID FROM UploadSyncQueue WHERE Status = @Status AND RowID > @RowID " + "ORDER BY RowID ASC LIMIT 1" :
                "SELECT RowID FROM UploadSyncQueue WHERE RowID > @RowID " + "ORDER BY RowID ASC LIMIT 1";
            // The parameter array matches the chosen SQL. Status text comes before RowID when a
            // status is given, and RowID stands alone otherwise. For example, Error with last id 7
            // binds "Error" and 7 and finds the lowest qualifying RowID above 7.
            var aobjCommandParameterValues = (penumUploadSyncQueueStatus.HasValue) ? new object[] { penumUploadSyncQueueStatus.ToString(), pintLastRowID } : new object[] { pintLastRowID };
            using (var sqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(strSQL, aobjCommandParameterValues))
            {
                if (sqlSqliteDataReader.Read())
                {
                    // SQLite returns INTEGER as long; the value is narrowed to int for Fetch,
                    // which makes a second query to load the full row.
                    long lngRowID = (long)sqlSqliteDataReader["RowID"];
                    sqlUploadSyncQueueModelV10 = Fetch(psqlFPSqliteConnectionV10, (int)lngRowID);
                }
            }
            return sqlUploadSyncQueueModelV10;
        }

        /// <summary>
        /// Same cursor walk as FetchNextRecordToSync, but matching only DeferredError or
        /// NonRetryableError rows, whether or not they are workflow transitions.
        /// </summary>
        public UploadSyncQueueModelV10 FetchNextDeferredErrorRecord(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, int pintLastRowID = -1)
        {
            UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 = null;
            // The status names are placed into the SQL through the enum's ToString, so they match
            // the text that Insert and Update store.
            string strSQL = $"SELECT RowID FROM UploadSyncQueue WHERE (Status = '{UploadSyncQueueStatus.DeferredError}' or Status = '{UploadSyncQueueStatus.NonRetryableError}') " +
                "AND RowID > @RowID " + "ORDER BY RowID ASC LIMIT 1";
            using (var sqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(strSQL, pintLastRowID))
            {
                if (sqlSqliteDataReader.Read())
                {
                    long lngRowID = (long)sqlSqliteDataReader["RowID"];
                    sqlUploadSyncQueueModelV10 = Fetch(psqlFPSqliteConnectionV10, (int)lngRowID);
                }
            }
            return sqlUploadSyncQueueModelV10;
        }

        /// <summary>
        /// Returns every row selected by the shared prefix plus whatever clause the caller passes.
        /// The clause is appended as raw SQL text, and an empty string returns the whole table.
        /// </summary>
        public List<UploadSyncQueueModelV10> FetchAll(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string strPaginationQueryString)
        {
            var alstUploadSyncQueueModelV10 = new List<UploadSyncQueueModelV10>();
            // An empty parameter array is passed because the appended clause binds no values.
            using (var sqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " " + strPaginationQueryString, Array.Empty<object>()))
            {
                while (sqlSqliteDataReader.Read())
                {
                    alstUploadSyncQueueModelV10.Add(LoadModelFromDataReader(sqlSqliteDataReader));
                }
            }
            return alstUploadSyncQueueModelV10;
        }

        /// <summary>
        /// Returns all queued rows for one schema except DeferredError ones. It uses SELECT *,
        /// which depends on the table's column order matching the field-index enum.
        /// </summary>
        public List<UploadSyncQueueModelV10> FetchByMobileDBSchemaName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName)
        {
            var alstUploadSyncQueueModelV10 = new List<UploadSyncQueueModelV10>();
            using (var sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader("SELECT * FROM UploadSyncQueue " +
                "WHERE MobileDBSchemaName = @MobileDBSchemaName and Status <> 'DeferredError'", pstrMobileDBSchemaName))
            {
                while (sqlSqliteDataReader.Read())
                {
                    alstUploadSyncQueueModelV10.Add(LoadModelFromDataReader(sqlSqliteDataReader));
                }
            }
            return alstUploadSyncQueueModelV10;
        }

        /// <summary>
        /// Same as FetchByMobileDBSchemaName but narrowed to one record. DeferredError rows are
        /// left out here as well.
        /// </summary>
        public List<UploadSyncQueueModelV10> FetchByMobileDBSchemaNameAndRecord(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName, string pstrRecordID)
        {
            var alstUploadSyncQueueModelV10 = new List<UploadSyncQueueModelV10>();
            using (var sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader("SELECT * FROM UploadSyncQueue " +
                "WHERE MobileDBSchemaName = @MobileDBSchemaName AND RecordID = @RecordID and Status <> 'DeferredError'", pstrMobileDBSchemaName, pstrRecordID))
            {
                while (sqlSqliteDataReader.Read())
                {
                    alstUploadSyncQueueModelV10.Add(LoadModelFromDataReader(sqlSqliteDataReader));
                }
            }
            return alstUploadSyncQueueModelV10;
        }

        /// <summary>
        /// Column ordinals shared by every query whose rows go through LoadModelFromDataReader. The
        /// explicit select list and the table's own column order both put IsRepeatedErrorMessage
        /// last, at 10.
        /// </summary>
        private enum UploadSyncQueueFieldIndex
        {
            RowID = 0,
            RecordID = 1,
            MobileDBSchemaName = 2,
            CreateDate = 3,
            FENREBEXRequestXmlDocument = 4,
            IsWorkflowTransition = 5,
            IsNewRecord = 6,
            IsDeletedRecord = 7,
            Status = 8,
            ErrorMessage = 9,
            IsRepeatedErrorMessage = 10
        }

        /// <summary>
        /// Builds a model from the reader's current row by reading each column at its fixed
        /// ordinal.
        /// </summary>
        private UploadSyncQueueModelV10 LoadModelFromDataReader(Microsoft.Data.Sqlite.SqliteDataReader psqlSqliteDataReader)
        {
            UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 = null;
            // Records which column is being read, so a failure can report the column where it
            // stopped.
            UploadSyncQueueFieldIndex? penmFieldIndex = null;
            try
            {
                sqlUploadSyncQueueModelV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueModelV10>();
                // Each assignment stores the field index before the read. If a read throws,
                // penmFieldIndex still names that column.
                sqlUploadSyncQueueModelV10.mintRowID = psqlSqliteDataReader.GetInt32((int)(penmFieldIndex = UploadSyncQueueFieldIndex.RowID));
                sqlUploadSyncQueueModelV10.mstrRecordID = psqlSqliteDataReader.GetString((int)(penmFieldIndex = UploadSyncQueueFieldIndex.RecordID));
                sqlUploadSyncQueueModelV10.mstrMobileDBSchemaName = psqlSqliteDataReader.GetString((int)(penmFieldIndex = UploadSyncQueueFieldIndex.MobileDBSchemaName));
                sqlUploadSyncQueueModelV10.mdatCreateDate = psqlSqliteDataReader.GetDateTime((int)(penmFieldIndex = UploadSyncQueueFieldIndex.CreateDate));
                sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = psqlSqliteDataReader.GetString((int)(penmFieldIndex = UploadSyncQueueFieldIndex.FENREBEXRequestXmlDocument));
                // Only the integer 1 counts as true; 0, 2 or any other value reads as false.
                sqlUploadSyncQueueModelV10.mblnIsWorkflowTransition = psqlSqliteDataReader.GetInt32((int)(penmFieldIndex = UploadSyncQueueFieldIndex.IsWorkflowTransition)) == 1;
                sqlUploadSyncQueueModelV10.mblnIsNewRecord = psqlSqliteDataReader.GetInt32((int)(penmFieldIndex = UploadSyncQueueFieldIndex.IsNewRecord)) == 1;
                sqlUploadSyncQueueModelV10.mblnIsDeletedRecord = psqlSqliteDataReader.GetInt32((int)(penmFieldIndex = UploadSyncQueueFieldIndex.IsDeletedRecord)) == 1;
                // Enum.Parse is case-sensitive here, and an empty Status throws. An empty Status
                // is the column default, so a row inserted without a status cannot be loaded.
                sqlUploadSyncQueueModelV10.menumStatus = (UploadSyncQueueStatus)Enum.Parse(typeof(UploadSyncQueueStatus), psqlSqliteDataReader.GetString((int)(penmFieldIndex = UploadSyncQueueFieldIndex.Status)));
                sqlUploadSyncQueueModelV10.mstrErrorMessage = psqlSqliteDataReader.GetString((int)(penmFieldIndex = UploadSyncQueueFieldIndex.ErrorMessage));
                // This flag is read with GetBoolean, unlike the other flags, which are compared
                // with 1.
                sqlUploadSyncQueueModelV10.mblnIsRepeatedErrorMessage = psqlSqliteDataReader.GetBoolean((int)(penmFieldIndex = UploadSyncQueueFieldIndex.IsRepeatedErrorMessage));
            }
            catch (Exception exc)
            {
                // The schema name and record id are included only if they were read before the
                // failure, so an early failure passes nulls. The original exception is kept as the
                // inner exception.
                throw new MobileProException(FormatFetchDataExceptionMessage(sqlUploadSyncQueueModelV10?.mstrMobileDBSchemaName,
                    sqlUploadSyncQueueModelV10?.mstrRecordID, penmFieldIndex?.ToString(), exc), exc, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            return sqlUploadSyncQueueModelV10;
        }

        /// <summary>
        /// Removes one queue row; the result is the number of rows deleted, 0 when the id is
        /// absent.
        /// </summary>
        public int Delete(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, int pintRowID)
        {
            return psqlFPSqliteTransactionV10.Execute("DELETE FROM UploadSyncQueue WHERE RowID = @RowID", pintRowID);
        }

        /// <summary>
        /// Deletes queued rows for one record. By default it deletes every row for that record.
        /// With pblnDeleteOnlyUpToMostRecentWorkflowSync it keeps rows up to and including the
        /// latest workflow row that is neither Error nor DeferredError. With
        /// pblnExcludeDeleteRecords it keeps rows that record a deletion.
        /// </summary>
        public int DeleteUpboundSyncEventsForRecord(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10,
            string pstrMobileDBSchemaName, string pstrRecordID, bool pblnDeleteOnlyUpToMostRecentWorkflowSync = false,
            bool pblnExcludeDeleteRecords = false)
        {
            // -1 is below every RowID, so "RowID > -1" matches all rows for the record when no
            // cutoff applies.
            long lngMostRecentWorkflowSyncRowID = -1;
            if (pblnDeleteOnlyUpToMostRecentWorkflowSync)
                lngMostRecentWorkflowSyncRowID = FetchLatestWorkflowSyncForRecord(psqlFPSqliteTransactionV10, pstrRecordID, pstrMobileDBSchemaName);
            return psqlFPSqliteTransactionV10.Execute("delete from UploadSyncQueue where MobileDBSchemaName = @MobileDBSchemaName AND RecordID = @RecordID AND RowID > @RowID" + (pblnExcludeDeleteRecords ? " and IsDeletedRecord = 0" : ""), pstrMobileDBSchemaName, pstrRecordID, lngMostRecentWorkflowSyncRowID);
        }

        /// <summary>
        /// Returns the RowID of the newest workflow-transition row for the record whose status is
        /// not Error or DeferredError, or -1 when there is none.
        /// </summary>
        public long FetchLatestWorkflowSyncForRecord(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrRecordID, string pstrMobileDBSchemaName)
        {
            long lngUploadSyncQueueRowID = -1;
            using (var sqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader("SELECT RowID " +
                    "FROM UploadSyncQueue WHERE IsWorkflowTransition=1 AND RecordID = @RecordID " +
                    "AND MobileDBSchemaName = @MobileDBSchemaName and Status <> 'Error' and Status <> 'DeferredError' " +
                    "ORDER BY RowID DESC LIMIT 1",
                    pstrRecordID, pstrMobileDBSchemaName))
            {
                if (sqlSqliteDataReader.Read())
                {
                    lngUploadSyncQueueRowID = (long)sqlSqliteDataReader["RowID"];
                }
            }

            return lngUploadSyncQueueRowID;
        }

        /// <summary>
        /// Counts all rows in the queue regardless of status.
        /// </summary>
        public long FetchTotalNumberOfRows(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            var lngTotalRows = psqlFPSqliteConnectionV10.ExecuteScalar<long>("SELECT COUNT(*) FROM UploadSyncQueue");
            return lngTotalRows;
        }

        public bool IsEmpty(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            return FetchTotalNumberOfRows(psqlFPSqliteConnectionV10) == 0;
        }

        /// <summary>
        /// Builds a user message about queued changes that will be lost, with an optional prefix.
        /// </summary>
        public string PendingSyncRecordsDeletedMessage(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrPrePendErrorMessage = "")
        {
            long lngTotalRows = FetchTotalNumberOfRows(psqlFPSqliteConnectionV10);
            string strMessage = string.Empty;
            if (lngTotalRows > 0)
            {
                // The wording switches to plural above one row. For example, 3 rows yields a
                // message starting "3 offline changes", and 1 row a message starting "1 offline
                // change".
                strMessage = lngTotalRows + ((lngTotalRows > 1) ? " offline changes " : " offline change ") + " pending upload sync will be abandoned.";
            }

            // A newline goes between prefix and count message only when both are non-empty. With
            // no rows and no prefix the result is an empty string.
            strMessage = pstrPrePendErrorMessage + (!string.IsNullOrEmpty(pstrPrePendErrorMessage) && !string.IsNullOrEmpty(strMessage) ? "\n" : string.Empty) + strMessage;

            return strMessage;
        }

        /// <summary>
        /// Adds the model as a new queue row and returns the affected row count. Status is stored
        /// as the enum name, which LoadModelFromDataReader parses back.
        /// </summary>
        public int Insert(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            int rowsAffected = -1;
            try
            {
                // The values follow the placeholder order of the insert statement, from RecordID
                // through IsRepeatedErrorMessage.
                rowsAffected = psqlFPSqliteTransactionV10.Execute(SQLInsertOrReplaceRecord,
                    psqlUploadSyncQueueModelV10.mstrRecordID,
                    psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName,
                    psqlUploadSyncQueueModelV10.mdatCreateDate,
                    psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument,
                    psqlUploadSyncQueueModelV10.mblnIsWorkflowTransition,
                    psqlUploadSyncQueueModelV10.mblnIsNewRecord,
                    psqlUploadSyncQueueModelV10.mblnIsDeletedRecord,
                    psqlUploadSyncQueueModelV10.menumStatus.ToString(),
                    psqlUploadSyncQueueModelV10.mstrErrorMessage,
                    psqlUploadSyncQueueModelV10.mblnIsRepeatedErrorMessage
                );
            }
            catch (Exception exc)
            {
                // Any failure from the statement is rethrown as a MobileProException of type
                // Sqlite, with the cause as the inner exception.
                throw new MobileProException("Error inserting UploadSyncQueueStoreV10 record",
                    exc, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }

            return rowsAffected;
        }

        /// <summary>
        /// Overwrites every column of the row whose RowID equals the model's mintRowID. The result
        /// is 0 if that row no longer exists.
        /// </summary>
        public int Update(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            int rowsAffected = -1;
            try
            {
                // Values are passed in placeholder order, with RowID last to match the trailing
                // WHERE clause.
                rowsAffected = psqlMobileProSqliteTransactionV10.Execute("UPDATE UploadSyncQueue set " +
                    "RecordID = @RecordID, " +
                    "MobileDBSchemaName = @MobileDBSchemaName, " +
                    "CreateDate = @CreateDate, " +
                    "FENREBEXRequestXmlDocument = @FENREBEXRequestXmlDocument, " +
                    "IsWorkflowTransition = @IsWorkflowTransition, " +
                    "IsNewRecord = @IsNewRecord, " +
                    "IsDeletedRecord = @IsDeletedRecord, " +
                    "Status = @Status, " +
                    "ErrorMessage = @ErrorMessage, " +
                    "IsRepeatedErrorMessage = @IsRepeatedErrorMessage " +
                    "where RowID = @RowID",
                    psqlUploadSyncQueueModelV10.mstrRecordID,
                    psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName,
                    psqlUploadSyncQueueModelV10.mdatCreateDate,
                    psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument,
                    psqlUploadSyncQueueModelV10.mblnIsWorkflowTransition,
                    psqlUploadSyncQueueModelV10.mblnIsNewRecord,
                    psqlUploadSyncQueueModelV10.mblnIsDeletedRecord,
                    psqlUploadSyncQueueModelV10.menumStatus.ToString(),
                    psqlUploadSyncQueueModelV10.mstrErrorMessage,
                    psqlUploadSyncQueueModelV10.mblnIsRepeatedErrorMessage,
                    psqlUploadSyncQueueModelV10.mintRowID
                );
            }
            catch (Exception exc)
            {
                throw new MobileProException("Error updating UploadSyncQueueStoreV10 record",
                    exc, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
            return rowsAffected;
        }

        /// <summary>
        /// Shortens a server error to one line of its root cause. A null input throws, because
        /// Replace is called on it directly.
        /// </summary>
        public string ExtractRootServerSyncErrorMessage(string pstrServerSyncErrorMessage)
        {
            // For example, "Trigger fail. The transaction ended in the trigger. The batch has been
            // aborted Details: Bad value\nat x" first loses the trigger sentence.
            string errorMessage = pstrServerSyncErrorMessage.Replace("The transaction ended in the trigger. The batch has been aborted", string.Empty);
            int indexOfDetails = errorMessage.LastIndexOf("Details:");
            if (indexOfDetails != -1)
            {
                // The text after the last "Details:" is kept, " Bad value\nat x" in the example,
                // and the leading space is not trimmed.
                errorMessage = errorMessage.Substring(indexOfDetails + "Details:".Length);
            }
            // The text is cut at the first newline, giving " Bad value"; text without "Details:"
            // or a newline is returned after only the first step.
            errorMessage = errorMessage.Contains("\n") ? errorMessage.Substring(0, errorMessage.IndexOf("\n")) : errorMessage;

            return errorMessage;
        }

        /// <summary>
        /// True when another row for the same schema and record, with a different RowID, has status
        /// Error or DeferredError.
        /// </summary>
        public bool PreviousErroredSyncQueueRecordExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<long>("SELECT COUNT(*) FROM UploadSyncQueue " +
                "WHERE MobileDBSchemaName = @MobileDBSchemaName and RecordID = @RecordID and (Status = 'Error' or Status = 'DeferredError') and RowID <> @RowID",
                psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlUploadSyncQueueModelV10.mstrRecordID, psqlUploadSyncQueueModelV10.mintRowID) > 0;
        }

        //delete all workflow records if any after rowid of most recent deferred error record
        public int DeleteSubsequentWorkflowSyncQueueRecords(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10,
            string pstrMobileDBSchemaName, string pstrRecordID, int pintRowID)
        {
            //delete those sync queue errors that where deferred, that were not due to the workflow error.
            return psqlMobileProSqliteConnectionV10.Execute("delete from UploadSyncQueue where MobileDBSchemaName = @MobileDBSchemaName and RecordID = @RecordID and IsWorkflowTransition = 1 and RowID > @RowID and Status <> 'DeferredError'",
                pstrMobileDBSchemaName, pstrRecordID, pintRowID);
        }

        /// <summary>
        /// Per-record check: true when any non-workflow row for the record is in Error or
        /// DeferredError.
        /// </summary>
        public bool NonWorkflowSyncQueueErrorRecordExists(MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName, string pstrRecordID)
        {
            return sqlMobileProSqliteConnectionV10.ExecuteScalar<long>("select count(*) from UploadSyncQueue " +
                "where MobileDBSchemaName = @MobileDBSchemaName and RecordID = @RecordID and IsWorkflowTransition = 0 and (Status = 'Error' or Status = 'DeferredError')",
                pstrMobileDBSchemaName, pstrRecordID) > 0;
        }

        /// <summary>
        /// Schema-wide form of the check above, covering every record in the schema.
        /// </summary>
        public bool NonWorkflowSyncQueueErrorRecordsExist(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName)
        {
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<long>("SELECT COUNT(*) FROM UploadSyncQueue " +
                "WHERE MobileDBSchemaName = @MobileDBSchemaName AND IsWorkflowTransition = 0 AND (Status = 'Error' OR Status = 'DeferredError')",
                pstrMobileDBSchemaName) > 0;
        }

        /// <summary>
        /// Undoes a queued local change: it removes the queued rows for the record, then restores
        /// the record's data. The steps run inside the caller's transaction.
        /// </summary>
        public void RevertChanges(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            // The schema model and helper objects are created before the ChecklistItem check, so
            // the schema lookup runs even for checklist items.
            var sqlUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
            global::System.Threading.CancellationToken ctToken = default;
            var sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlMobileProSqliteTransactionV10);
            var sqlMobileDBSchemaSVCV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaSVCV10>();

            // Checklist items bypass queue deletion and record restoration entirely; only the
            // checklist revert runs.
            if (psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("ChecklistItem", StringComparison.OrdinalIgnoreCase))
            {
                sqlDynamicTableStoreV10.RevertChecklistItems(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mstrRecordID);
                return;
            }

            // Passing !mblnIsDeletedRecord keeps delete rows when the change being reverted is an
            // edit. When the change is a delete, every row for the record is removed.
            sqlUploadSyncQueueStoreV10.DeleteUpboundSyncEventsForRecord(psqlMobileProSqliteTransactionV10,
                psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlUploadSyncQueueModelV10.mstrRecordID, false, !psqlUploadSyncQueueModelV10.mblnIsDeletedRecord); //this will delete new and updated records only

            //if the transaction was a delete we must be restore the record from the file originally downloaded from Mobile DB.
            //Must not delete the record since the record was deleted locally either thru the check new process or thru the 
            //attachment removal (Delete Attachment) process.
            if (psqlUploadSyncQueueModelV10.mblnIsDeletedRecord)
            {
                // The queued XML document is fed back through the schema service's pulled-data
                // import, which writes the record back from that document.
                sqlMobileDBSchemaSVCV10.InsertReplaceDeletePulledExportFENREBEXTransferDataStdFENREBEXXmlFormat(ctToken, ref psqlMobileProSqliteTransactionV10,
                    sqlMobileDBSchemaModelV10, MobileProApp.Instance.GetMobileDBSchemaColumnModelV10List(psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlMobileProSqliteTransactionV10),
                    new FENREBEXCoreXmlDocument(psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument),
                    out _, out _, false, false, null, false);
                if (psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("Attachment", StringComparison.OrdinalIgnoreCase))
                {
                    // The text record id is converted to the CLR type of the schema's ID field
                    // before lookup, so numeric ids match numeric keys.
                    var recordId = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().ConvertTextToCSharpType(psqlUploadSyncQueueModelV10.mstrRecordID, sqlMobileDBSchemaModelV10.menmIDFieldDataType);
                    sqlDynamicTableStoreV10.RevertRecordToOriginalValues(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, recordId);
                }

                //Note: else in the case of inspection attachments and dig sketch attachments, the records did not exist before, so no need to restore stuff.
            }
            else
            {
                // Same id conversion for non-delete changes, followed by restoring the record's
                // original values.
                var recordId = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().ConvertTextToCSharpType(psqlUploadSyncQueueModelV10.mstrRecordID, sqlMobileDBSchemaModelV10.menmIDFieldDataType);
                sqlDynamicTableStoreV10.RevertRecordToOriginalValues(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, recordId);
            }
        }

        //sorted by row id first synced to last this routine recreates the uploadsyncqueue records that need to transferred in the correct order
        public void UpgradeMProUploadSyncQueueToV1_16_13(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // Rebuilds the table so new RowIDs are handed out in the old RowID order, closing gaps
            // while keeping upload order. Any failure aborts with a message that a profile reset
            // is required.
            try
            {
                // The rebuilt table has no IsRepeatedErrorMessage column, so this step must run
                // before UpgradeMProUploadSyncQueueToV1_16_23; running it afterward would drop
                // that column.
                psqlMobileProSqliteTransactionV10.Execute("CREATE TABLE NewUploadSyncQueue (" + "\r\n" +
                    "                RowID                           INTEGER       PRIMARY KEY AUTOINCREMENT," + "\r\n" +
                    "                RecordID                        STRING        COLLATE NOCASE NOT NULL DEFAULT ('')," + "\r\n" +
                    "                MobileDBSchemaName              STRING        COLLATE NOCASE NOT NULL DEFAULT ('')," + "\r\n" +
                    "                CreateDate                      STRING        COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + "')," + "\r\n" +
                    "                FENREBEXRequestXmlDocument         TEXT          COLLATE NOCASE NOT NULL DEFAULT ('')," + "\r\n" +
                    "                IsWorkflowTransition            INTEGER       DEFAULT (0)," + "\r\n" +
                    "                IsNewRecord                     INTEGER       DEFAULT (0)," + "\r\n" +
                    "                IsDeletedRecord                 INTEGER       DEFAULT (0)," + "\r\n" +
                    "                Status                          STRING        DEFAULT ('')," + "\r\n" +
                    "                ErrorMessage                    STRING        DEFAULT ('')" + "\r\n" +
                "            );" + @"
            
INSERT INTO NewUploadSyncQueue (RecordID, MobileDBSchemaName, CreateDate, FENREBEXRequestXmlDocument, IsWorkflowTransition, IsNewRecord, IsDeletedRecord, Status, ErrorMessage)
SELECT RecordID, MobileDBSchemaName, CreateDate, FENREBEXRequestXmlDocument, IsWorkflowTransition, IsNewRecord, IsDeletedRecord, Status, ErrorMessage
FROM UploadSyncQueue ORDER BY RowID ASC;

DROP TABLE UploadSyncQueue;
ALTER TABLE NewUploadSyncQueue RENAME TO UploadSyncQueue;");
            }
            catch (Exception exc)
            {
                // The underlying exception is kept as the inner exception; the caller decides how
                // to roll back or reset.
                throw new Exception("Failed to upgrade existing database to version 1.16.13. A profile reset is required.", exc);
            }
        }

        /// <summary>
        /// Adds the IsRepeatedErrorMessage column at the end of the table, where the field-index
        /// enum expects it, and sets it to 0 on every row.
        /// </summary>
        public void UpgradeMProUploadSyncQueueToV1_16_23(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            psqlMobileProSqliteTransactionV10.Execute("ALTER TABLE UploadSyncQueue ADD COLUMN IsRepeatedErrorMessage INTEGER DEFAULT(0); UPDATE UploadSyncQueue SET IsRepeatedErrorMessage = 0;");
        }

        /// <summary>
        /// Returns queued rows for records in pstrTableName whose referenced column equals the
        /// given value, limited to rows queued before pintRowID. pstrTableName serves both as the
        /// joined table and as the MobileDBSchemaName filter.
        /// </summary>
        public List<UploadSyncQueueModelV10> FetchAssociatedUploadSyncQueueRecords(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName, string pstrReferencedColumnName, string pstrIDFieldName, object pobjReferencedColumnValue, int pintRowID)
        {
            var alstSyncQueueRecords = new List<UploadSyncQueueModelV10>();

            // Table and column names are joined into the SQL text because SQLite cannot bind
            // identifiers. Only the value, row id and schema name are bound, in that order. The
            // u.* columns feed the positional loader, so their order must match the field-index
            // enum.
            using var dr = psqlMobileProSqliteConnectionV10.ExecuteDataReader(
                "select u.* from uploadsyncqueue U " +
                "join " + pstrTableName + " t " +
                "on u.RecordID = t." + pstrIDFieldName + " " +
                "where t." + pstrReferencedColumnName + " = @Value and U.RowID < @RowID and u.MobileDBSchemaName = @TableName",
                pobjReferencedColumnValue, pintRowID, pstrTableName);

            // Rows are loaded in whatever order SQLite returns them; the query has no ORDER BY.
            while (dr.Read())
            {
                alstSyncQueueRecords.Add(LoadModelFromDataReader(dr));
            }
            return alstSyncQueueRecords;
        }
    }
}
