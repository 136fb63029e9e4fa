/*
 * Extends the store for the MobileDBSchema table with one more column,
 * RecordDescriptionTextSqlStatement, which it reads from query rows, writes on insert-or-replace
 * and adds to older databases through an ALTER TABLE script. Reading and writing each call the V21
 * base step first and then handle the new column, so the shared column list, the parameter list
 * and the ordinal 52 must stay in the same order. FetchRecordDescription builds a readable label
 * for one record. It tries the configured SQL, then a generated query, then the deleted-record
 * log, and last the schema name plus the ID.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    /// <summary>
    /// Each V23 member adds only the new column and leaves every earlier column to
    /// MobileDBSchemaStoreV21.
    /// </summary>
    internal class MobileDBSchemaStoreV23 : MobileDBSchemaStoreV21
    {
        /// <summary>
        /// Shared by both the SELECT and the INSERT text, so a read row and a written row use the
        /// same column order. RecordDescriptionTextSqlStatement is the 53rd name, which is
        /// zero-based ordinal 52 in a reader.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV23 = @" Application, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,
            IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, 
            IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, 
            FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, 
            LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, 
            SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, 
            InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList , SQLiteRecordDeleteStatement , ExportHistoryFENREBEXTransferName, HistoryLastSyncDate, HistoryLastSyncID , IsReferenced, IsRequired, IsActive , RecordDescriptionTextSqlStatement ";

        /// <summary>
        /// Passes the table name and the V23 statements to the general constructor, which hands
        /// them to the base store.
        /// </summary>
        public MobileDBSchemaStoreV23() : this("MobileDBSchema",
            cstrSQLITESELECTRECORDV23,
            cstrSQLITEINSERTORREPLACERECORDV23)
        { }

        public MobileDBSchemaStoreV23(String pstrSqliteTableName, String pstrSqliteSelectRecord, String pstrSqliteInsertOrReplaceRecord) :
            base(pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord) { }

        private const string cstrSQLITESELECTRECORDV23 = @"SELECT " + 
            cstrSQLITESELECTRECORDCOLUMNSV23 + 
            " FROM MobileDBSchema";
        /// <summary>
        /// On a clash with a unique constraint, SQLite's INSERT OR REPLACE deletes the existing row
        /// and inserts this one, so saving a known schema entry overwrites it.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV23 = @"INSERT OR REPLACE INTO MobileDBSchema ( " +
            cstrSQLITESELECTRECORDCOLUMNSV23 +
            ") VALUES (" +
            cstrSQLITEINSERTORREPLACERECORDPARAMSV23 +
            ");";
        /// <summary>
        /// Keep this in step with the column list above; the values list that
        /// IntializeInsertOrReplaceParametersListV23 builds adds the new value last, matching its
        /// place here.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV23 = @" @Application, @DependencyOrder, @Entity, @ExportFENREBEXTransferName, @IDFieldDataType,
            @IDFieldName, @ImportFENREBEXTransferName, @IsEditableTable, @IsLookupTable, @IsMetadataTable, 
            @IsDifferentialSyncComplete, @DifferentialSyncFromDate, @DifferentialSyncUpToDate, @IsFullSyncComplete, @LastFullSyncID, @LastFullSyncDate, @FullSyncFromDate, 
            @FullSyncUpToDate, @LastSyncID, @LastSyncDate, @IsInitialSyncComplete, @InitialSyncFromDate, @InitialSyncUpToDate, @IsInitialExtendedSyncComplete, 
            @LastInitialExtendedSyncID, @LastInitialExtendedSyncDate, @InitialExtendedSyncFromDate, @InitialExtendedSyncUpToDate, @ModifyDate, @Name, 
            @SQLStatement, @SQLTableName, @Type, @SQLMobileDBSchemaTableName, @MenuEntryId, @MenuEntrySQLiteRecordCountQuery, @InitialSyncParentIDsList, @FullSyncParentIDsList, @DifferentialSyncParentIDsList, @InitialExtendedSyncParentIDsList, @DefaultFormName, 
            @IsChildFullSyncComplete, @LastChildFullSyncID, @LastChildFullSyncDate, @ChildFullSyncParentIDsList , @SQLiteRecordDeleteStatement , @ExportHistoryFENREBEXTransferName, @HistoryLastSyncDate, @HistoryLastSyncID , @IsReferenced, @IsRequired, @IsActive , @RecordDescriptionTextSqlStatement ";
        /// <summary>
        /// Only the new ordinal is declared here; the earlier column ordinals are read by the base
        /// implementation.
        /// </summary>
        protected enum FieldListIndexV23
        {
            RecordDescriptionTextSqlStatement = 52
        }
        /// <summary>
        /// Upgrade script: the NOT NULL DEFAULT gives existing rows an empty string, and the UPDATE
        /// sets every row to '' again.
        /// </summary>
        public static string cstrSQLITEALTERTABLE_MOBILEVERSIONTWENTYTHREE = @"ALTER TABLE MobileDBSchema ADD RecordDescriptionTextSqlStatement STRING COLLATE NOCASE NOT NULL DEFAULT ('');
UPDATE MobileDBSchema set RecordDescriptionTextSqlStatement = '';";

        /// <summary>
        /// The model is cast to MobileDBSchemaModelV23 before the try block, so a model of the
        /// wrong type fails with a plain cast exception and not a MobileProException.
        /// </summary>
        public override void InitializeSqlMobileDBSchemaModel(MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            // Stays null until a column read starts, so the error message can name the field that
            // failed or leave it empty.
            FieldListIndexV23? lobjEnumFieldIndex = null;
            MobileDBSchemaModelV23 lobjSqlMobileDBSchemaModelV23 = (MobileDBSchemaModelV23)psqlMobileDBSchemaModelV10;
            base.InitializeSqlMobileDBSchemaModel(psqlMobileDBSchemaModelV10, psqlSqliteDataReader);
            try
            {
                // The assignment inside the cast records the field name before GetString runs, so
                // the catch block knows which column was being read.
                lobjSqlMobileDBSchemaModelV23.mstrRecordDescriptionTextSqlStatement = psqlSqliteDataReader.GetString((int)(lobjEnumFieldIndex = FieldListIndexV23.RecordDescriptionTextSqlStatement));
            }
            catch (Exception lobjException)
            {
                // Wraps any read failure with the schema's display name, the record name and the
                // failing field, and keeps the original exception as the inner one.
                throw new MobileProException(FormatFetchDataExceptionMessage(lobjSqlMobileDBSchemaModelV23?.UserFriendyMobileDBSchemaName,
                    lobjSqlMobileDBSchemaModelV23?.mstrName,
                    lobjEnumFieldIndex == null ? String.Empty : lobjEnumFieldIndex.ToString(),
                    lobjException), lobjException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }
        public override int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            return InsertOrReplaceV23(psqlFPSqliteTransactionV10, (MobileDBSchemaModelV23)psqlMobileDBSchemaModelV10);
        }
        /// <summary>
        /// The base fills all earlier values in column order; the new value must go last to line up
        /// with its parameter.
        /// </summary>
        protected void IntializeInsertOrReplaceParametersListV23(MobileDBSchemaModelV23 psqlMobileDBSchemaModelV23, List<object> lstInsertOrReplaceParameters)
        {
            IntializeInsertOrReplaceParametersListV21(psqlMobileDBSchemaModelV23, lstInsertOrReplaceParameters);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV23.mstrRecordDescriptionTextSqlStatement);
        }
        private int InsertOrReplaceV23(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV23 psqlMobileDBSchemaModelV23)
        {
            List<object> lstInsertOrReplaceParameters = new List<object>();
            IntializeInsertOrReplaceParametersListV23(psqlMobileDBSchemaModelV23, lstInsertOrReplaceParameters);
            // Runs the INSERT OR REPLACE statement inside the caller's transaction and returns
            // what Execute returns.
            return psqlFPSqliteTransactionV10.Execute(SQLInsertOrReplaceRecord, lstInsertOrReplaceParameters);
        }
        /// <summary>
        /// Uses the schema's own description SQL when it is not blank. Otherwise it builds a query
        /// whose result looks like the schema name followed by the quoted ID. The ID is passed as
        /// the single query argument.
        /// </summary>
        public string FetchRecordDescriptionText(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10,
            string pstrMobileDBSchemaTableName,
            object pobjIDOfRecord)
        {
            MobileDBSchemaModelV23 psqlMobileDBSchemaModelV23 = (MobileDBSchemaModelV23)MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);
            // Fallback example: display name Customer, ID field CustID, table Customers gives
            // Select 'Customer' || ' ''' || cast(CustID as text) || '''' from Customers where
            // CustID = @Customers, which returns Customer '42' for ID 42. The parameter is named
            // after the table, not the ID field.
            string lstrSqliteQueryStatement = !String.IsNullOrWhiteSpace(psqlMobileDBSchemaModelV23.mstrRecordDescriptionTextSqlStatement) ? psqlMobileDBSchemaModelV23.mstrRecordDescriptionTextSqlStatement :
                "Select '" + psqlMobileDBSchemaModelV23.UserFriendyMobileDBSchemaName + "' || ' ''' || cast(" + psqlMobileDBSchemaModelV23.mstrIDFieldName + " as text) || '''' from " + pstrMobileDBSchemaTableName + " where " + psqlMobileDBSchemaModelV23.mstrIDFieldName + " = @" + pstrMobileDBSchemaTableName;
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<String>(lstrSqliteQueryStatement,
                pobjIDOfRecord
                );
        }
        /// <summary>
        /// Always returns some label. The out flags tell the caller whether the live row was found
        /// and, if not, whether a deleted-record log entry was used.
        /// </summary>
        public string FetchRecordDescription(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10,
            string pstrMobileDBSchemaTableName,
            object pobjIDOfRecord,
            out bool pblnDeletedRecordLogEntryExists,
            out bool pblnRecordExistsInDB)
        {
            string lstrRecordDescription = String.Empty;
            // The caller owns a connection it passes in; a null argument means this method opens
            // its own connection and must close it.
            MobileProSqliteConnectionV10 lsqlMobileProSqliteConnection = (psqlMobileProSqliteConnectionV10 == null) ?
                MobileProApp.Instance.OpenSqliteConnection() : psqlMobileProSqliteConnectionV10;   //if connection sent in use it, else open up a new one.
            MobileDBSchemaStoreV23 lobjMobileDBSchemaStoreV23 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV23>();
            DeletedRecordLogStoreV23 lobjDeletedRecordLogStoreV23 = MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogStoreV23>();
            DeletedRecordLogModelV23 lobjDeletedRecordLogModelV23;
            MobileDBSchemaModelV23 lobjMobileDBSchemaModelV23 = (MobileDBSchemaModelV23)MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, lsqlMobileProSqliteConnection);
            // Both out flags are set before the try block, so they have values on every path.
            pblnDeletedRecordLogEntryExists = false;
            pblnRecordExistsInDB = false;
            try
            {
                lstrRecordDescription = lobjMobileDBSchemaStoreV23.FetchRecordDescriptionText(lsqlMobileProSqliteConnection, pstrMobileDBSchemaTableName, pobjIDOfRecord);
                // A null or empty description is taken to mean the row is no longer in the table.
                pblnRecordExistsInDB = !String.IsNullOrEmpty(lstrRecordDescription);
                if (!pblnRecordExistsInDB) //if the record doesn't existing anymore for what ever reason we want to use what we have on the delete log to identify it in other messages
                {
                    lobjDeletedRecordLogModelV23 = lobjDeletedRecordLogStoreV23.Fetch(lsqlMobileProSqliteConnection, pstrMobileDBSchemaTableName, pobjIDOfRecord); //after delete, we only have the ID to identify it.
                    pblnDeletedRecordLogEntryExists = lobjDeletedRecordLogModelV23 != null;
                    // Without a log entry it builds the same shape as the fallback query, for
                    // example Customer '42', from the schema name and the ID.
                    lstrRecordDescription = pblnDeletedRecordLogEntryExists ?
                        lobjDeletedRecordLogModelV23.mstrRecordDescription : lobjMobileDBSchemaModelV23.UserFriendyMobileDBSchemaName + " '" + pobjIDOfRecord.ToString() + "'";
                }
            }
            finally
            {
                // Disposes only a connection opened by this method; a caller's connection stays
                // open for later use.
                if (psqlMobileProSqliteConnectionV10 == null)   //if passed in, need to use same connection for error messages then up higher
                { MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnection); }
            }

            return lstrRecordDescription;
        }
    }
}
