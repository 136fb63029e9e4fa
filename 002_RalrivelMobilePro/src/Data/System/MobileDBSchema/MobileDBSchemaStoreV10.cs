/*
 * Reads and writes the MobileDBSchema SQLite table, which holds one row per synced table or view:
 * its entity, ID column, transfer names, and progress flags and date ranges for several kinds of
 * sync. Reads map columns into a MobileDBSchemaModelV10 by position, using the FieldListIndexV10
 * enum. Writes flatten a model into an ordered value list for a single INSERT OR REPLACE. The
 * column list, the parameter list, the enum, InitializeSqlMobileDBSchemaModel and
 * IntializeInsertOrReplaceParametersListV10 must all keep the same 45-entry order. The other
 * methods answer sync questions, page through the ID values of data tables, upgrade the table's
 * columns and drop leftover views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Xamarin.Essentials;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Services.TransactionalTablesSVC;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    /// <summary>
    /// This class is used in conjunction with QUERY PARAMETERS (rather than direct TEXT QUERIES) to improve debugging capabilities, 
    /// security, and reliability of the Fetch and Create Records functions.
    /// </summary>
    internal class MobileDBSchemaStoreV10 : StaticSqliteStoreV10
    {
        #region CLASS CONSTANTS
        /// <summary>
        /// Name of the table these statements target; also passed to the base store and to the
        /// emptiness checks below.
        /// </summary>
        public const string cstrTABLENAME = "MobileDBSchema";
        /// <summary>
        /// Shared by the SELECT and the INSERT, so a column's position here is both its reader
        /// index (see FieldListIndexV10) and its slot in the insert's value list.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV10 = " Application, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,\r\n            IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, \r\n            IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, \r\n            FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, \r\n            LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, \r\n            SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, \r\n            InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList ";
        /// <summary>
        /// Callers such as Fetch append a WHERE clause to this text, so it ends with the table name
        /// and no trailing clause.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV10 = "SELECT" + cstrSQLITESELECTRECORDCOLUMNSV10 + " FROM " + cstrTABLENAME;
        /// <summary>
        /// One parameter per column in exactly the column order above;
        /// IntializeInsertOrReplaceParametersListV10 adds its values in this same order.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV10 = " @Application, @DependencyOrder, @Entity, @ExportFENREBEXTransferName, @IDFieldDataType,\r\n            @IDFieldName, @ImportFENREBEXTransferName, @IsEditableTable, @IsLookupTable, @IsMetadataTable, \r\n            @IsDifferentialSyncComplete, @DifferentialSyncFromDate, @DifferentialSyncUpToDate, @IsFullSyncComplete, @LastFullSyncID, @LastFullSyncDate, @FullSyncFromDate, \r\n            @FullSyncUpToDate, @LastSyncID, @LastSyncDate, @IsInitialSyncComplete, @InitialSyncFromDate, @InitialSyncUpToDate, @IsInitialExtendedSyncComplete, \r\n            @LastInitialExtendedSyncID, @LastInitialExtendedSyncDate, @InitialExtendedSyncFromDate, @InitialExtendedSyncUpToDate, @ModifyDate, @Name, \r\n            @SQLStatement, @SQLTableName, @Type, @SQLMobileDBSchemaTableName, @MenuEntryId, @MenuEntrySQLiteRecordCountQuery, @InitialSyncParentIDsList, @FullSyncParentIDsList, @DifferentialSyncParentIDsList, @InitialExtendedSyncParentIDsList, @DefaultFormName, \r\n            @IsChildFullSyncComplete, @LastChildFullSyncID, @LastChildFullSyncDate, @ChildFullSyncParentIDsList ";
        /// <summary>
        /// Name is the primary key, so writing a model whose Name already exists (compared
        /// case-insensitively) replaces that whole row instead of adding a second one.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV10 = "INSERT OR REPLACE INTO MobileDBSchema (" + cstrSQLITESELECTRECORDCOLUMNSV10 + ") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV10 + ");";
        /// <summary>
        /// Declared static rather than const because it concatenates the result of a method call,
        /// which a const cannot hold. Every sync-complete flag defaults to 1 except
        /// IsInitialSyncComplete, which defaults to 0, and every date column defaults to the
        /// DATETIME default text from SqliteSchemaUtilV10. WITHOUT ROWID makes Name the table's
        /// storage key.
        /// </summary>
        public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE = @"CREATE TABLE MobileDBSchema (
                Name                            STRING PRIMARY KEY COLLATE NOCASE DEFAULT ('')," +
                @"
                Application                     STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                DependencyOrder                 INTEGER NOT NULL DEFAULT (0),  
                Entity                          STRING COLLATE NOCASE NOT NULL DEFAULT (''),  
                ExportFENREBEXTransferName         STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                IDFieldDataType                 STRING COLLATE NOCASE NOT NULL DEFAULT (''),                 
                IDFieldName                     STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                ImportFENREBEXTransferName         STRING COLLATE NOCASE NOT NULL DEFAULT (''),  
                IsEditableTable                 INTEGER NOT NULL DEFAULT (0),   
                IsLookupTable                   INTEGER NOT NULL DEFAULT (0),  
                IsMetadataTable                 INTEGER NOT NULL DEFAULT (0),   
                IsDifferentialSyncComplete      INTEGER NOT NULL DEFAULT (1),
                DifferentialSyncFromDate        STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'), 
                DifferentialSyncUpToDate        STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'), 
                IsFullSyncComplete              INTEGER NOT NULL DEFAULT (1),
                LastFullSyncID                  STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                LastFullSyncDate                STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'), 
                FullSyncFromDate                STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'), 
                FullSyncUpToDate                STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'), 
                LastSyncID                      STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                LastSyncDate                    STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'), 
                IsInitialSyncComplete           INTEGER NOT NULL DEFAULT (0),
                InitialSyncFromDate STRING      COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                InitialSyncUpToDate STRING      COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                IsInitialExtendedSyncComplete   INTEGER NOT NULL DEFAULT (1),
                LastInitialExtendedSyncID       STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                LastInitialExtendedSyncDate     STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                InitialExtendedSyncFromDate     STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                InitialExtendedSyncUpToDate     STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                ModifyDate                      STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                SQLStatement                    STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                SQLTableName                    STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                Type                            STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                SQLMobileDBSchemaTableName      STRING COLLATE NOCASE NOT NULL DEFAULT (''), 
                MenuEntryId                     STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                MenuEntrySQLiteRecordCountQuery STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                InitialSyncParentIDsList        STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                FullSyncParentIDsList           STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                DifferentialSyncParentIDsList   STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                InitialExtendedSyncParentIDsList STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                DefaultFormName                 STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                IsChildFullSyncComplete         INTEGER NOT NULL DEFAULT (1),
                LastChildFullSyncID             STRING COLLATE NOCASE NOT NULL DEFAULT (''),
                LastChildFullSyncDate           STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                ChildFullSyncParentIDsList  STRING COLLATE NOCASE NOT NULL DEFAULT ('')
            ) WITHOUT ROWID;";
        #endregion

        /// <summary>
        /// Ordinal of each column in the SELECT list: Application is 0, Name is 29 and
        /// ChildFullSyncParentIDsList is 44. Adding a column means adding it at the same position
        /// here, in both statement lists, and in the read and write methods.
        /// </summary>
        protected enum FieldListIndexV10 : int
        { 
            Application = 0, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,
            IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, 
            IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, 
            FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, 
            LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, 
            SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, 
            InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList

        };

#region Constructors
        /// <summary>
        /// Hands the base store this table's name and the SELECT and INSERT OR REPLACE text built
        /// above.
        /// </summary>
        public MobileDBSchemaStoreV10()
            : base(cstrTABLENAME, cstrSQLITESELECTRECORDV10, cstrSQLITEINSERTORREPLACERECORDV10)
        {

        }
        
        /// <summary>
        /// Lets a derived store supply its own table name and statements while reusing this class's
        /// mapping code.
        /// </summary>
        public MobileDBSchemaStoreV10(string pstrTableName, string pstrSQLSelectRecord, string pstrSQLInsertOrReplaceRecord)
            : base(pstrTableName, pstrSQLSelectRecord, pstrSQLInsertOrReplaceRecord)
        {
        }

#endregion       
        /// <summary>
        /// Returns null when no row has the given name; the match is case-insensitive because Name
        /// is declared COLLATE NOCASE.
        /// </summary>
        public MobileDBSchemaModelV10 Fetch(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrName)
        {
            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = null;

            // The name is passed as a query parameter rather than pasted into the SQL text.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + @" WHERE Name=@Name", pstrName))
            {
                // Name is the primary key, so at most one row can match and only the first Read is
                // needed.
                if (sqlSqliteDataReader.Read())
                {
                    // The model is created through the version factory rather than with new.
                    sqlMobileDBSchemaModelV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV10>();
                    InitializeSqlMobileDBSchemaModel(sqlMobileDBSchemaModelV10, sqlSqliteDataReader);
                }        
            }

            return sqlMobileDBSchemaModelV10;
        }

        /// <summary>
        /// Fills an existing model from the reader's current row; the reader must already be
        /// positioned on a row produced by the SELECT column list above.
        /// </summary>
        public virtual void InitializeSqlMobileDBSchemaModel(MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            // Records which column is being read, so a failure can name it; it stays null only if
            // the failure comes before the first mapped column.
            FieldListIndexV10? enmFieldListIndex = null;
            try
            {
                string strName = psqlSqliteDataReader.GetString(0);
                
                // Each read is preceded by setting enmFieldListIndex, which both picks the column
                // ordinal and leaves the last attempted column in place for the catch block.
                enmFieldListIndex = FieldListIndexV10.Application;
                psqlMobileDBSchemaModelV10.mstrApplication = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.DependencyOrder;
                // DependencyOrder is read as a 32-bit integer; FetchAllTransactionalTables sorts
                // on this column.
                psqlMobileDBSchemaModelV10.mlngDependencyOrder = psqlSqliteDataReader.GetInt32((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.Entity;
                psqlMobileDBSchemaModelV10.mstrEntity = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.ExportFENREBEXTransferName;
                psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IDFieldDataType;
                // The stored text must be a member name or number of SqlServerFieldDataType; any
                // other text makes Enum.Parse throw, which the catch turns into a
                // MobileProException naming IDFieldDataType.
                psqlMobileDBSchemaModelV10.menmIDFieldDataType = (SqlServerFieldDataType)Enum.Parse(typeof(SqlServerFieldDataType), psqlSqliteDataReader.GetString((int)enmFieldListIndex));
                enmFieldListIndex = FieldListIndexV10.IDFieldName;
                psqlMobileDBSchemaModelV10.mstrIDFieldName = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.ImportFENREBEXTransferName;
                psqlMobileDBSchemaModelV10.mstrImportFENREBEXTransferName = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IsEditableTable;
                // INTEGER columns holding 0 or 1 are read back as booleans; the write side adds
                // bool values in the same slots.
                psqlMobileDBSchemaModelV10.mblnIsEditableTable = psqlSqliteDataReader.GetBoolean((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IsLookupTable;
                psqlMobileDBSchemaModelV10.mblnIsLookupTable = psqlSqliteDataReader.GetBoolean((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IsMetadataTable;
                psqlMobileDBSchemaModelV10.mblnIsMetadataTable = psqlSqliteDataReader.GetBoolean((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IsDifferentialSyncComplete;
                psqlMobileDBSchemaModelV10.mblnIsDifferentialSyncComplete = psqlSqliteDataReader.GetBoolean((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.DifferentialSyncFromDate;
                // Date columns are stored as text and parsed back into DateTime here; text that
                // cannot be parsed fails on this column.
                psqlMobileDBSchemaModelV10.mdatDifferentialSyncFromDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.DifferentialSyncUpToDate;
                psqlMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IsFullSyncComplete;
                psqlMobileDBSchemaModelV10.mblnIsFullSyncComplete = psqlSqliteDataReader.GetBoolean((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.LastFullSyncID;
                psqlMobileDBSchemaModelV10.mstrLastFullSyncID = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.LastFullSyncDate;
                psqlMobileDBSchemaModelV10.mdatLastFullSyncDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.FullSyncFromDate;
                psqlMobileDBSchemaModelV10.mdatFullSyncFromDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.FullSyncUpToDate;
                psqlMobileDBSchemaModelV10.mdatFullSyncUpToDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.LastSyncID;
                psqlMobileDBSchemaModelV10.mstrLastSyncID = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.LastSyncDate;
                psqlMobileDBSchemaModelV10.mdatLastSyncDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IsInitialSyncComplete;
                psqlMobileDBSchemaModelV10.mblnIsInitialSyncComplete = psqlSqliteDataReader.GetBoolean((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.InitialSyncFromDate;
                psqlMobileDBSchemaModelV10.mdatInitialSyncFromDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.InitialSyncUpToDate;
                psqlMobileDBSchemaModelV10.mdatInitialSyncUpToDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IsInitialExtendedSyncComplete;
                psqlMobileDBSchemaModelV10.mblnIsInitialExtendedSyncComplete = psqlSqliteDataReader.GetBoolean((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.LastInitialExtendedSyncID;
                psqlMobileDBSchemaModelV10.mstrLastInitialExtendedSyncID = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.LastInitialExtendedSyncDate;
                psqlMobileDBSchemaModelV10.mdatLastInitialExtendedSyncDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.InitialExtendedSyncFromDate;
                psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncFromDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.InitialExtendedSyncUpToDate;
                psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncUpToDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.ModifyDate;
                psqlMobileDBSchemaModelV10.mdatModifyDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                // mstrName is filled only at ordinal 29, so an error on an earlier column reports
                // whatever name the model held before this call.
                enmFieldListIndex = FieldListIndexV10.Name;
                psqlMobileDBSchemaModelV10.mstrName = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.SQLStatement;
                psqlMobileDBSchemaModelV10.mstrSQLStatement = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.SQLTableName;
                psqlMobileDBSchemaModelV10.mstrSQLTableName = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.Type;
                // Type must parse into MobileDBSchemaType; InsertOrReplace writes it with
                // ToString, so values written by this class read back the same way.
                psqlMobileDBSchemaModelV10.menmType = (MobileDBSchemaType)Enum.Parse(typeof(MobileDBSchemaType), psqlSqliteDataReader.GetString((int)enmFieldListIndex));
                enmFieldListIndex = FieldListIndexV10.SQLMobileDBSchemaTableName;
                psqlMobileDBSchemaModelV10.mstrSQLMobileDBSchemaTableName = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.MenuEntryId;
                psqlMobileDBSchemaModelV10.mstrMenuEntryId = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.MenuEntrySQLiteRecordCountQuery;
                psqlMobileDBSchemaModelV10.mstrMenuEntrySQLiteRecordCountQuery = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.InitialSyncParentIDsList;
                psqlMobileDBSchemaModelV10.mstrInitialSyncParentIDsList = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.FullSyncParentIDsList;
                psqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.DifferentialSyncParentIDsList;
                psqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.InitialExtendedSyncParentIDsList;
                psqlMobileDBSchemaModelV10.mstrInitialExtendedSyncParentIDsList = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.DefaultFormName;
                psqlMobileDBSchemaModelV10.mstrDefaultFormName = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.IsChildFullSyncComplete;
                psqlMobileDBSchemaModelV10.mblnIsChildFullSyncComplete = psqlSqliteDataReader.GetBoolean((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.LastChildFullSyncID;
                psqlMobileDBSchemaModelV10.mstrLastChildFullSyncID = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.LastChildFullSyncDate;
                psqlMobileDBSchemaModelV10.mdatLastChildFullSyncDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndexV10.ChildFullSyncParentIDsList;
                psqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
            }
            catch (Exception ex)
            {
                // Wraps any read or parse error with the schema's friendly name, its Name and the
                // failing column. A null index prints as an empty string, because ToString on an
                // empty nullable returns "".
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlMobileDBSchemaModelV10?.UserFriendyMobileDBSchemaName, psqlMobileDBSchemaModelV10?.mstrName, enmFieldListIndex.ToString(), ex), ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }
        /// <summary>
        /// Appends one value per column, in the order of the INSERT parameter list; a value out of
        /// place would land in the wrong column without any error.
        /// </summary>
        protected void IntializeInsertOrReplaceParametersListV10(MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, List<object> lstInsertOrReplaceParameters)
        {
            // The list is appended to, not cleared, so callers pass a new empty list, as
            // InsertOrReplace does.
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrApplication);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mlngDependencyOrder);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrEntity);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrExportFENREBEXTransferName);
            // Stored as the enum member name so that Enum.Parse in
            // InitializeSqlMobileDBSchemaModel can read it back.
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.menmIDFieldDataType.ToString());
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrIDFieldName);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrImportFENREBEXTransferName);
            // bool values for the INTEGER flag columns, read back with GetBoolean.
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mblnIsEditableTable);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mblnIsLookupTable);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mblnIsMetadataTable);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mblnIsDifferentialSyncComplete);
            // DateTime values for the text date columns, read back with GetDateTime.
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatDifferentialSyncFromDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatDifferentialSyncUpToDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mblnIsFullSyncComplete);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrLastFullSyncID);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatLastFullSyncDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatFullSyncFromDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatFullSyncUpToDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrLastSyncID);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatLastSyncDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mblnIsInitialSyncComplete);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatInitialSyncFromDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatInitialSyncUpToDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mblnIsInitialExtendedSyncComplete);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrLastInitialExtendedSyncID);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatLastInitialExtendedSyncDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncFromDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatInitialExtendedSyncUpToDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatModifyDate);
            // Name sits at ordinal 29 and is the primary key that decides whether INSERT OR
            // REPLACE overwrites an existing row.
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrName);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrSQLStatement);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrSQLTableName);
            // Type is also stored by name; DropInvalidSQLiteViews compares this text with 'VIEW'
            // and 'TABLE'.
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.menmType.ToString());
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrSQLMobileDBSchemaTableName);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrMenuEntryId);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrMenuEntrySQLiteRecordCountQuery);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrInitialSyncParentIDsList);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrInitialExtendedSyncParentIDsList);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrDefaultFormName);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mblnIsChildFullSyncComplete);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrLastChildFullSyncID);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mdatLastChildFullSyncDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList);
        }

        /// <summary>
        /// Returns a comma-separated list of the entities directly linked to the given entity
        /// through MobileDBSchemaHierarchy, both its children and its parents; an entity with no
        /// links gives "".
        /// </summary>
        public string GetParentChildDependencyList(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrEntity)
        {
            string strDependencyList = "";

            // The first SELECT walks parent to child and the second walks child to parent; UNION
            // merges them and drops duplicates. The entity is passed twice because the query names
            // it twice, as @EntityA and @EntityB. With no ORDER BY, the order of entities in the
            // result is not fixed.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteTransactionV10.ExecuteDataReader(
                @"select mc.Entity from MobileDBSchema m
join MobileDBSchemaHierarchy mhc on m.Name = mhc.ParentMobileDBSchemaName
join MobileDBSchema mc on mc.Name = mhc.ChildMobileDBSchemaName
where m.entity = @EntityA
union
select mp.Entity from MobileDBSchema m
join MobileDBSchemaHierarchy mhp on m.Name = mhp.ChildMobileDBSchemaName
join MobileDBSchema mp on mp.Name = mhp.ParentMobileDBSchemaName
where m.Entity = @EntityB", pstrEntity, pstrEntity))
            {
                while (sqlSqliteDataReader.Read())
                {
                    // Adds the separator only between entries. For example, children OrderLine and
                    // Payment give "OrderLine,Payment", with no leading or trailing comma.
                    if (strDependencyList.Length > 0)
                    {
                        strDependencyList += @",";
                    }

                    strDependencyList += sqlSqliteDataReader.GetString(0);
                }
            }

            return strDependencyList;
        }

        /// <summary>
        /// Builds the ordered value list from the model and runs the INSERT OR REPLACE inside the
        /// caller's transaction, returning whatever the transaction's Execute returns.
        /// </summary>
        public virtual int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            List<object> lstInsertOrReplaceParameters = new List<object>();
            IntializeInsertOrReplaceParametersListV10(psqlMobileDBSchemaModelV10, lstInsertOrReplaceParameters);
            return psqlFPSqliteTransactionV10.Execute(SQLInsertOrReplaceRecord, lstInsertOrReplaceParameters);
        }

        /// <summary>
        /// Returns the newest ModifyDate in the table, or the 1900-01-01 minimum when the table has
        /// no rows.
        /// </summary>
        public DateTime FetchLastMobileDBSchemaSyncDate(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            DateTime datMobileDBSchemaModifyDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            // The MAX query runs only on a table that has rows, since MAX over zero rows yields
            // NULL instead of a date.
            if (!sqlSqliteSchemaUtilV10.TableIsEmpty(psqlMobileProSqliteConnectionV10, cstrTABLENAME))
            {
                datMobileDBSchemaModifyDate = psqlMobileProSqliteConnectionV10.ExecuteScalar<DateTime>(@"SELECT MAX(ModifyDate) FROM MobileDBSchema");
            }

            return datMobileDBSchemaModifyDate;
        }
        /// <summary>
        /// Returns the earliest LastSyncDate among metadata rows that have an export transfer name,
        /// or the 1900-01-01 minimum when the table is empty.
        /// </summary>
        public DateTime FetchLastMetaDataSyncDate(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            DateTime datMobileDBSchemaModifyDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            if (!sqlSqliteSchemaUtilV10.TableIsEmpty(psqlMobileProSqliteConnectionV10, cstrTABLENAME))
            {
                // The emptiness check above covers the whole table, while this MIN covers only
                // metadata rows with a non-empty ExportFENREBEXTransferName.
                datMobileDBSchemaModifyDate = psqlMobileProSqliteConnectionV10.ExecuteScalar<DateTime>(@"SELECT MIN(LastSyncDate) FROM MobileDBSchema WHERE IsMetadataTable=1 AND ExportFENREBEXTransferName <> ''");
            }

            return datMobileDBSchemaModifyDate;
        }

        /// <summary>
        /// Returns every metadata row that has an export transfer name, each mapped through
        /// InitializeSqlMobileDBSchemaModel; an empty list when none match.
        /// </summary>
        public List<MobileDBSchemaModelV10> FetchAllMetadataTables(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            List<MobileDBSchemaModelV10> sqlMobileDBSchemaList = new List<MobileDBSchemaModelV10>();

            // Rows with an empty ExportFENREBEXTransferName are left out of this and every other sync
            // listing in this class.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + @" WHERE IsMetadataTable=1 AND ExportFENREBEXTransferName <> ''"))
            {
                while (sqlSqliteDataReader.Read())
                {
                    // A new model per row, so the list never holds two references to the same
                    // object.
                    MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV10>();
                    InitializeSqlMobileDBSchemaModel(sqlMobileDBSchemaModelV10, sqlSqliteDataReader);
                    sqlMobileDBSchemaList.Add(sqlMobileDBSchemaModelV10);
                }
            }

            return sqlMobileDBSchemaList;
        }

        /// <summary>
        /// Same as FetchAllMetadataTables, but selects the rows flagged as lookup tables.
        /// </summary>
        public virtual List<MobileDBSchemaModelV10> FetchAllLookupTables(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            List<MobileDBSchemaModelV10> sqlMobileDBSchemaList = new List<MobileDBSchemaModelV10>();

            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + @" WHERE IsLookupTable=1 AND ExportFENREBEXTransferName <> ''"))
            {
                while (sqlSqliteDataReader.Read())
                {
                    MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV10>();
                    InitializeSqlMobileDBSchemaModel(sqlMobileDBSchemaModelV10, sqlSqliteDataReader);
                    sqlMobileDBSchemaList.Add(sqlMobileDBSchemaModelV10);
                }
            }

            return sqlMobileDBSchemaList;
        }

        /// <summary>
        /// Transactional rows are those that are neither lookup nor metadata and have an export
        /// transfer name.
        /// </summary>
        public virtual List<MobileDBSchemaModelV10> FetchAllTransactionalTables(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            List<MobileDBSchemaModelV10> sqlMobileDBSchemaList = new List<MobileDBSchemaModelV10>();

            // Sorted by DependencyOrder ascending, so a row with a lower order comes before one
            // with a higher order; rows with equal orders have no fixed order among themselves.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + @" WHERE IsLookupTable = 0 AND IsMetadataTable = 0 AND ExportFENREBEXTransferName <> '' ORDER BY DependencyOrder ASC"))
            {
                while (sqlSqliteDataReader.Read())
                {
                    MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV10>();
                    InitializeSqlMobileDBSchemaModel(sqlMobileDBSchemaModelV10, sqlSqliteDataReader);
                    sqlMobileDBSchemaList.Add(sqlMobileDBSchemaModelV10);
                }
            }

            return sqlMobileDBSchemaList;
        }

        /// <summary>
        /// Returns one page of the table's ID values as a comma-separated string. pstrTableName
        /// must match a Name in MobileDBSchema; otherwise Fetch returns null and the field reads
        /// below throw NullReferenceException.
        /// </summary>
        public virtual string FetchListOfPrimaryKeyIDs(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName, TransactionalSyncType penmTransactionalSyncType, int pintPageSize, int pintOffset, bool pblnIncludeParentIDValues = false)
        {
            StringBuilder sbList = new StringBuilder();

            // The schema row supplies the ID column name and the per-sync-type lists of parent
            // IDs.
            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = Fetch(psqlMobileProSqliteConnectionV10, pstrTableName);

            string strParentIDsFilter = "";
            // Starts at 1 so InsertLineBreak is told the 1-based count of the ID about to be
            // appended.
            int intIDsInserted = 1;
          
            // When parent ID values are wanted, no filter is built and every ID in the page range
            // is returned.
            if (!pblnIncludeParentIDValues)
            {
                // Only one list applies, chosen by sync type; a sync type not tested here, or an
                // empty list, leaves the filter empty.
                if (penmTransactionalSyncType == TransactionalSyncType.InitialExtended && !string.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrInitialExtendedSyncParentIDsList))
                {
                    // The stored list goes into the IN clause as written, with newlines removed,
                    // so it must already be a valid SQL value list. For example, text made of 'A',
                    // a newline and 'B' becomes WHERE NOT ID IN ('A','B').
                    strParentIDsFilter = " WHERE NOT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " IN (" + sqlMobileDBSchemaModelV10.mstrInitialExtendedSyncParentIDsList.Replace("\n", "") + ")";
                }
                else if (penmTransactionalSyncType == TransactionalSyncType.Full && !string.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList))
                {
                    strParentIDsFilter = " WHERE NOT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " IN (" + sqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList.Replace("\n", "") + ")";
                }
                else if (penmTransactionalSyncType == TransactionalSyncType.Differential && !string.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList))
                {
                    strParentIDsFilter = " WHERE NOT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " IN (" + sqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList.Replace("\n", "") + ")";
                }
                else if (penmTransactionalSyncType == TransactionalSyncType.ChildFull && !string.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList))
                {
                    strParentIDsFilter = " WHERE NOT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " IN (" + sqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList.Replace("\n", "") + ")";
                }
            }

            // Ordering by the ID column gives the same sequence on every call, so LIMIT and OFFSET
            // page through it consistently; page size 100 with offset 200 returns the 201st to
            // 300th IDs.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(@"SELECT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + @" FROM " + pstrTableName + strParentIDsFilter + @" ORDER BY " + sqlMobileDBSchemaModelV10.mstrIDFieldName + @" LIMIT " + pintPageSize + @" OFFSET " + pintOffset))
            {
                while (sqlSqliteDataReader.Read())
                {
                    // The comma is appended before InsertLineBreak, so any break a derived class
                    // adds falls after the comma and before the next ID.
                    if (sbList.Length > 0)
                    {
                        sbList.Append(",");
                    }

                    InsertLineBreak(sbList, intIDsInserted++);
                    // Commas inside an ID are replaced with "<[[COMMA]]>" so the result can be
                    // split on ',' without breaking IDs; IDs "A,B" and "C" give "A<[[COMMA]]>B,C".
                    sbList.Append(sqlSqliteDataReader.GetString(0).Replace(",", "<[[COMMA]]>"));
                }
            }

            return sbList.ToString();
        }

        /// <summary>
        /// Overrides default CR behavior
        /// </summary>
        /// <param name="psbListOfPKIDsStringBuilder"></param>
        /// <param name="pintIDCount"></param>
        protected virtual void InsertLineBreak(StringBuilder psbListOfPKIDsStringBuilder, int pintIDCount)
        {
        }

        /// <summary>
        /// Same paging as FetchListOfPrimaryKeyIDs, but with no parent ID filter and no
        /// InsertLineBreak calls; pstrTableName must also match a Name in MobileDBSchema.
        /// </summary>
        public string FetchPageOfParentRecordIDs(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName, int pintRecordCount, int pintOffset)
        {
            StringBuilder sbList = new StringBuilder();

            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = Fetch(psqlMobileProSqliteConnectionV10, pstrTableName);

            // LIMIT takes pintRecordCount and OFFSET takes pintOffset, in ID order.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(@"SELECT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + @" FROM " + pstrTableName + @" ORDER BY " + sqlMobileDBSchemaModelV10.mstrIDFieldName + @" LIMIT " + pintRecordCount + @" OFFSET " + pintOffset))
            {
                while (sqlSqliteDataReader.Read())
                {
                    if (sbList.Length > 0)
                    {
                        sbList.Append(",");
                    }

                    // Commas inside an ID are escaped with the same token as in
                    // FetchListOfPrimaryKeyIDs, so both outputs can be split the same way.
                    sbList.Append(sqlSqliteDataReader.GetString(0).Replace(",", "<[[COMMA]]>"));
                }
            }

            return sbList.ToString();
        }

        /// <summary>
        /// True when at least one transactional row, meaning not lookup, not metadata and with an
        /// export transfer name, still has IsInitialExtendedSyncComplete at 0.
        /// </summary>
        public virtual bool FetchInitialExtendedSyncRequired(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<long>(@"SELECT COUNT(*) FROM MobileDBSchema WHERE IsInitialExtendedSyncComplete = 0 AND IsLookupTable = 0 AND IsMetadataTable = 0 AND ExportFENREBEXTransferName <> ''") > 0;
        }

        /// <summary>
        /// Returns false when the MobileDBSchema table does not exist yet.
        /// </summary>
        public virtual bool IsInitialTransactionalTableSyncComplete(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            bool blnIsInitialTransactionalTableSyncComplete = false;

            // Checks sqlite_master first, so a database where the table has not been created
            // returns false instead of failing on the COUNT below.
            if (psqlFPSqliteConnectionV10.ExecuteScalar<long>(@"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'MobileDBSchema';") > 0)
            {
                // True only when no transactional row is left with IsInitialSyncComplete = 0; a
                // table with no transactional rows at all therefore counts as complete.
                blnIsInitialTransactionalTableSyncComplete = psqlFPSqliteConnectionV10.ExecuteScalar<long>(@"SELECT COUNT(*) FROM MobileDBSchema WHERE IsInitialSyncComplete = 0 AND IsLookupTable = 0 AND IsMetadataTable = 0 AND ExportFENREBEXTransferName <> '' ") == 0;
            }

            return blnIsInitialTransactionalTableSyncComplete;
        }

        /// <summary>
        /// An uninitialized database short-circuits to a count of 0, so sqlite_master is queried
        /// only once IsDatabaseInitialized returns true.
        /// </summary>
        public bool MobileDBSchemaTableExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return (psqlMobileProSqliteConnectionV10.IsDatabaseInitialized() ? psqlMobileProSqliteConnectionV10.ExecuteScalar<long>(@"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'MobileDBSchema'") : 0) == 1;
        }

        /// <summary>
        /// Same check as MobileDBSchemaTableExists, applied to the ApplicationSetting table.
        /// </summary>
        public bool ApplicationSettingTableExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return (psqlMobileProSqliteConnectionV10.IsDatabaseInitialized() ? psqlMobileProSqliteConnectionV10.ExecuteScalar<long>(@"SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'ApplicationSetting'") : 0) == 1;
        }

        /// <summary>
        /// Adds the three child-full-sync columns to an existing table and sets every existing row
        /// to the same values the create script uses as defaults.
        /// </summary>
        public void UpgradeMproMobileDBSchemaStoreToV1_17_0(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // Several statements are passed in one call. ALTER TABLE ADD fails if the column
            // already exists, so this can run only once per database. The added columns land at
            // the end, matching their place in the create script, and reads name their columns
            // explicitly anyway.
            psqlMobileProSqliteTransactionV10.Execute(@"ALTER TABLE MobileDBSchema ADD IsChildFullSyncComplete INTEGER NOT NULL DEFAULT (1); UPDATE MobileDBSchema SET IsChildFullSyncComplete = 1; ALTER TABLE MobileDBSchema ADD LastChildFullSyncID STRING COLLATE NOCASE NOT NULL DEFAULT (''); UPDATE MobileDBSchema SET LastChildFullSyncID = ''; ALTER TABLE MobileDBSchema ADD LastChildFullSyncDate STRING COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'); UPDATE MobileDBSchema SET LastChildFullSyncDate = '" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"';");
        }

        /// <summary>
        /// Adds ChildFullSyncParentIDsList and blanks it on every existing row; like the previous
        /// upgrade, a second run fails because the column already exists.
        /// </summary>
        public void UpgradeMproMobileDBSchemaStoreToV1_18_2(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            psqlMobileProSqliteTransactionV10.Execute(@" ALTER TABLE MobileDBSchema ADD ChildFullSyncParentIDsList STRING COLLATE NOCASE NOT NULL DEFAULT (''); UPDATE MobileDBSchema SET ChildFullSyncParentIDsList = '';");
        }

        /// <summary>
        /// This function drops the SQLite Views that reference the old ".Net Framework Style" database schema.
        /// </summary>
        /// <param name="psqlMobileProSqliteTransactionV10"></param>
        public virtual void DropInvalidSQLiteViews(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // Provides DropView for the loop below.
            SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            List<string> lstViewNames = new List<string>();

            // Picks VIEW rows whose entity has no TABLE row, except the row named v_ExpenseItems.
            // Type is declared COLLATE NOCASE, so these literals match regardless of letter case.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteTransactionV10.ExecuteDataReader(@"SELECT Name FROM MobileDBSchema m where m.Type = 'VIEW' and not exists
(select 1 from MobileDBSchema m1 where m1.Type = 'TABLE' and m1.Entity = m.Entity)
and m.Name <> 'v_ExpenseItems';"))
            {
                // All names are collected and the reader closed before anything is dropped or
                // deleted, so no reader over MobileDBSchema is open while its rows are removed.
                while (sqlSqliteDataReader.Read())
                {
                    // Convert.ToString turns a NULL name into an empty string rather than
                    // throwing.
                    lstViewNames.Add(Convert.ToString(sqlSqliteDataReader[0]));
                }
            }

            foreach(string pstrViewName in lstViewNames)
            {
                // Drops the view first, then removes its schema row by name, so MobileDBSchema no
                // longer lists a view that is gone.
                sqlSqliteSchemaUtilV10.DropView(psqlMobileProSqliteTransactionV10, pstrViewName);
                psqlMobileProSqliteTransactionV10.Execute("DELETE FROM MobileDBSchema WHERE Name = @Name", pstrViewName);
            }
        }

        /// <summary>
        /// Convenience overload that opens its own connection from the app instance and always
        /// disposes it, even when the lookup throws.
        /// </summary>
        public static string GetEntityFromMobileDBSchemaName(string pstrMobileDBSchemaName)
        {
            string strEntityName = "";

            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
            try
            {
                // Delegates to the connection-taking overload below.
                strEntityName = GetEntityFromMobileDBSchemaName(sqlMobileProSqliteConnectionV10, pstrMobileDBSchemaName);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }

            return strEntityName;
        }

        /// <summary>
        /// A static method has no instance, so it asks the version factory for a store object and
        /// calls its instance lookup.
        /// </summary>
        public static string GetEntityFromMobileDBSchemaName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName)
        {
           return MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>().FetchEntityFromMobileDBSchemaName(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaName);
        }

        public string FetchEntityFromMobileDBSchemaName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName)
        {
            // Name is the primary key with NOCASE, so at most one Entity can match,
            // case-insensitively.
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<string>(@"SELECT Entity FROM MobileDBSchema WHERE Name = @Name", pstrMobileDBSchemaName);
        }
        /// <summary>
        /// Entity is not a key, so several rows can share it (a TABLE row and a VIEW row, for
        /// example); this query does not fix which of their Names is returned.
        /// </summary>
        public string GetMobileDBSchemaNameFromEntity(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrEntity)
        {
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<string>(@"SELECT Name FROM MobileDBSchema WHERE Entity = @Entity", pstrEntity);
        }

        /// <summary>
        /// Overridden by the inheriting MobilePro app.
        /// </summary>
        /// <returns></returns>
        public virtual List<MobileDBSchemaModelV10> FetchOnDemandMobileDBSchemaModels(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // The base version returns a new empty list, never null, so callers can enumerate the
            // result directly.
            return new List<MobileDBSchemaModelV10>();
        }
    }
}
