/*
 * Extends the version-10 MobileDBSchema store with one more text column,
 * SQLiteRecordDeleteStatement, in the SQLite table. The table upgrade, column list, placeholder
 * list and field index all place the new column last, after the 45 version-10 columns. Reading a
 * row lets the base fill the older fields before this class reads column 45. Writing a row follows
 * the same order: the version-10 values are built first, then the new value is appended, and the
 * whole list goes to the transaction's Execute.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    /// <summary>
    /// Every method here casts its model to MobileDBSchemaModelV11, so callers must pass that type
    /// or a subclass of it.
    /// </summary>
    internal class MobileDBSchemaStoreV11 : MobileDBSchemaStoreV10
    {
        //*************
        //SQLite Section
        //*************

        public const string cstrSQLITEALTERTABLE_MOBILEVERSIONELEVEN = @"ALTER TABLE MobileDBSchema ADD SQLiteRecordDeleteStatement STRING COLLATE NOCASE NOT NULL DEFAULT ('');" +
                @" UPDATE MobileDBSchema SET SQLiteRecordDeleteStatement = '';";

        /// <summary>
        /// Each value is a zero-based position in the select column list. Counting from Application
        /// at 0, SQLiteRecordDeleteStatement is the 46th column, so it sits at index 45.
        /// </summary>
        protected enum FieldListIndexV11
        {
            /// <summary>
            /// If a column is added to or removed from the list before this one, this number must
            /// change with it, or the reader will read the wrong column.
            /// </summary>
            SQLiteRecordDeleteStatement = 45
        }

        //Send in csv string fields to remainder of select statement as a funciton of subclass
        protected const string cstrSQLITESELECTRECORDCOLUMNSV11 = @" Application, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,
            IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, 
            IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, 
            FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, 
            LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, 
            SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, 
            InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList "
            + @", SQLiteRecordDeleteStatement ";

        /// <summary>
        /// Reads every column in table order, which is the order the reader indexes in
        /// InitializeSqlMobileDBSchemaModel rely on.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV11 = @"SELECT " + cstrSQLITESELECTRECORDCOLUMNSV11 + @" FROM MobileDBSchema";

        /// <summary>
        /// Placeholders follow the column list one for one, so each name lines up with the column
        /// at the same position.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV11 = @" @Application, @DependencyOrder, @Entity, @ExportFENREBEXTransferName, @IDFieldDataType,
            @IDFieldName, @ImportFENREBEXTransferName, @IsEditableTable, @IsLookupTable, @IsMetadataTable, 
            @IsDifferentialSyncComplete, @DifferentialSyncFromDate, @DifferentialSyncUpToDate, @IsFullSyncComplete, @LastFullSyncID, @LastFullSyncDate, @FullSyncFromDate, 
            @FullSyncUpToDate, @LastSyncID, @LastSyncDate, @IsInitialSyncComplete, @InitialSyncFromDate, @InitialSyncUpToDate, @IsInitialExtendedSyncComplete, 
            @LastInitialExtendedSyncID, @LastInitialExtendedSyncDate, @InitialExtendedSyncFromDate, @InitialExtendedSyncUpToDate, @ModifyDate, @Name, 
            @SQLStatement, @SQLTableName, @Type, @SQLMobileDBSchemaTableName, @MenuEntryId, @MenuEntrySQLiteRecordCountQuery, @InitialSyncParentIDsList, @FullSyncParentIDsList, @DifferentialSyncParentIDsList, @InitialExtendedSyncParentIDsList, @DefaultFormName, 
            @IsChildFullSyncComplete, @LastChildFullSyncID, @LastChildFullSyncDate, @ChildFullSyncParentIDsList "
            + @", @SQLiteRecordDeleteStatement ";

        /// <summary>
        /// INSERT OR REPLACE overwrites an existing row when a uniqueness constraint matches,
        /// instead of failing.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV11 = @"INSERT OR REPLACE INTO MobileDBSchema (" + cstrSQLITESELECTRECORDCOLUMNSV11 + ") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV11 + ");";

        /// <summary>
        /// Uses the version-11 table name, select statement and insert statement. Subclasses can
        /// pass their own through the other constructor.
        /// </summary>
        public MobileDBSchemaStoreV11() : base("MobileDBSchema", cstrSQLITESELECTRECORDV11, cstrSQLITEINSERTORREPLACERECORDV11) { }

        /// <summary>
        /// allows a subclass to have either the same or different tablename from the parent as well
        /// as the "all columns select statement" and "insert statment"
        /// </summary>
        /// <param name="pstrSqliteTableName"></param>
        /// <param name="pstrSqliteSelectRecord"></param>
        /// <param name="pstrSqliteInsertOrReplaceRecord"></param>
        public MobileDBSchemaStoreV11(string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base(pstrSqliteTableName,
            pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord)
        { }


        #region Public Virtual Methods

        /// <summary>
        /// Relies on index integer positions in a select * field list for fields not already null and also
        /// forces consistency in how NULL values in SQLite are converted for C# variables
        /// </summary>        
        public override void InitializeSqlMobileDBSchemaModel(MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            // Stays null until a field is chosen, so a failure before that point reports an empty
            // field name.
            FieldListIndexV11? enmFieldListIndexV11 = null;
            // The cast and the base call are outside the try. A wrong model type or a failure in
            // an older field therefore reaches the caller without this wrapper.
            MobileDBSchemaModelV11 sqlMobileDBSchemaModelV11 = (MobileDBSchemaModelV11)psqlMobileDBSchemaModelV10;

            base.InitializeSqlMobileDBSchemaModel(psqlMobileDBSchemaModelV10, psqlSqliteDataReader);

            try
            {

                // The field index is set before the read, so a failed read names
                // SQLiteRecordDeleteStatement in the message.
                enmFieldListIndexV11 = FieldListIndexV11.SQLiteRecordDeleteStatement;
                sqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement = psqlSqliteDataReader.GetString((int)enmFieldListIndexV11);
            }
            catch (Exception ex)
            {
                // The null-conditional operators keep a null model from throwing while the message
                // is being built. The original exception is kept as the inner exception.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlMobileDBSchemaModelV10?.UserFriendyMobileDBSchemaName,
                    psqlMobileDBSchemaModelV10?.mstrName, (enmFieldListIndexV11 != null) ? enmFieldListIndexV11.ToString() : string.Empty, ex),
                    ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Assumes that a MobileDBSchemaModel object has been assigned or initialized already.
        /// Will attempt limited validation, but caller does have responsibility to make sure
        /// data is valid for insertion into Sqlite
        /// </summary>        
        public override int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            // Throws InvalidCastException when the model is not a version-11 model.
            return InsertOrReplaceV11(psqlFPSqliteTransactionV10, (MobileDBSchemaModelV11)psqlMobileDBSchemaModelV10);
        }

        #endregion Public Virtual Methods


        #region Private Methods

        /// <summary>
        /// This is protected so a later version can call it and then append its own fields, in the
        /// same way this method extends the version-10 list.
        /// </summary>
        protected void IntializeInsertOrReplaceParametersListV11(MobileDBSchemaModelV11 psqlMobileDBSchemaModelV11, List<object> lstInsertOrReplaceParameters)
        {
            // The version-10 values must come first. The new value is appended last to match its
            // place as the final column and placeholder.
            IntializeInsertOrReplaceParametersListV10(psqlMobileDBSchemaModelV11, lstInsertOrReplaceParameters);

            //Fields added in Data Structure Version 11
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement);
        }

        private int InsertOrReplaceV11(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV11 psqlMobileDBSchemaModelV11)
        {
            List<Object> lstInsertOrReplaceParameters = new List<object>();

            IntializeInsertOrReplaceParametersListV11(psqlMobileDBSchemaModelV11, lstInsertOrReplaceParameters);

            // Uses whichever insert statement was given to the constructor and returns Execute's
            // result unchanged.
            return (psqlFPSqliteTransactionV10.Execute(this.SQLInsertOrReplaceRecord, lstInsertOrReplaceParameters));
        }

        #endregion Private Methods
    }
}
