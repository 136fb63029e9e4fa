/*
 * Reads and writes rows of the MobileDBSchema SQLite table, adding three history-sync columns on
 * top of the version-12 store: ExportHistoryFENREBEXTransferName, HistoryLastSyncDate and
 * HistoryLastSyncID. The full column list feeds both the SELECT and the INSERT OR REPLACE text,
 * which the default constructor hands to the base store. Reading a row lets the base fill the
 * earlier fields and then reads ordinals 46 to 48. Writing builds the earlier parameter values
 * first and appends the three new ones, so column order, parameter order and the ordinal enum must
 * stay aligned. Two fetch methods list the tables that carry history exports and page through the
 * primary keys of non-history rows.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Services.TransactionalTablesSVC;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    /// <summary>
    /// Store for the version-15 schema row; every model passed to its overrides must be a
    /// MobileDBSchemaModelV15, or the casts throw.
    /// </summary>
    class MobileDBSchemaStoreV15 : MobileDBSchemaStoreV12
    {
        #region Public Constants
        /// <summary>
        /// Zero-based, Application is column 0 and SQLiteRecordDeleteStatement is column 45, so the
        /// three new columns land at 46, 47 and 48, which are the values FieldListIndexV15 reads by
        /// ordinal.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV15 = " Application, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,\r\n" +
            "            IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, \r\n" +
            "            IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, \r\n" +
            "            FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, \r\n" +
            "            LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, \r\n" +
            "            SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, \r\n" +
            "            InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList " +
            ", SQLiteRecordDeleteStatement " + ", ExportHistoryFENREBEXTransferName, HistoryLastSyncDate, HistoryLastSyncID ";
        private const string cstrSQLITESELECTRECORDV15 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV15 + " FROM MobileDBSchema";
        #endregion Public Constants

        #region Protected Constants
        /// <summary>
        /// The parameter names follow the column list one for one, and
        /// IntializeInsertOrReplaceParametersListV15 appends its values in this same order.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV15 = " @Application, @DependencyOrder, @Entity, @ExportFENREBEXTransferName, @IDFieldDataType,\r\n" +
            "            @IDFieldName, @ImportFENREBEXTransferName, @IsEditableTable, @IsLookupTable, @IsMetadataTable, \r\n" +
            "            @IsDifferentialSyncComplete, @DifferentialSyncFromDate, @DifferentialSyncUpToDate, @IsFullSyncComplete, @LastFullSyncID, @LastFullSyncDate, @FullSyncFromDate, \r\n" +
            "            @FullSyncUpToDate, @LastSyncID, @LastSyncDate, @IsInitialSyncComplete, @InitialSyncFromDate, @InitialSyncUpToDate, @IsInitialExtendedSyncComplete, \r\n" +
            "            @LastInitialExtendedSyncID, @LastInitialExtendedSyncDate, @InitialExtendedSyncFromDate, @InitialExtendedSyncUpToDate, @ModifyDate, @Name, \r\n" +
            "            @SQLStatement, @SQLTableName, @Type, @SQLMobileDBSchemaTableName, @MenuEntryId, @MenuEntrySQLiteRecordCountQuery, @InitialSyncParentIDsList, @FullSyncParentIDsList, @DifferentialSyncParentIDsList, @InitialExtendedSyncParentIDsList, @DefaultFormName, \r\n" +
            "            @IsChildFullSyncComplete, @LastChildFullSyncID, @LastChildFullSyncDate, @ChildFullSyncParentIDsList " +
            ", @SQLiteRecordDeleteStatement " + ", @ExportHistoryFENREBEXTransferName, @HistoryLastSyncDate, @HistoryLastSyncID ";
        /// <summary>
        /// INSERT OR REPLACE makes SQLite delete any row that conflicts on a unique or primary key
        /// before inserting, so saving a model rewrites the whole row.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV15 = @"INSERT OR REPLACE INTO MobileDBSchema (" + cstrSQLITESELECTRECORDCOLUMNSV15 + ") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV15 + ");";

        /// <summary>
        /// Migration script for the version-15 columns: each column is added as NOT NULL with a
        /// default, and the following UPDATE writes the same value into rows that already exist.
        /// The empty-string default on ExportHistoryFENREBEXTransferName is what keeps un-migrated
        /// tables out of FetchAllTransactionalHistoryTables. The date default is computed once,
        /// when this static field is initialised.
        /// </summary>
        public static string cstrSQLITEALTERTABLE_MOBILEVERSIONFIFTEEN =
            "ALTER TABLE MobileDBSchema ADD ExportHistoryFENREBEXTransferName STRING COLLATE NOCASE NOT NULL DEFAULT ('');\r\n" +
            "UPDATE MobileDBSchema set ExportHistoryFENREBEXTransferName = '';\r\n" +
            "ALTER TABLE MobileDBSchema ADD HistoryLastSyncDate STRING COLLATE NOCASE NOT NULL DEFAULT ('" +
            SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + "');\r\n" +
            "UPDATE MobileDBSchema set HistoryLastSyncDate = '" +
            SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + "';\r\n" +
            "ALTER TABLE MobileDBSchema ADD HistoryLastSyncID STRING COLLATE NOCASE NOT NULL DEFAULT ('');\r\n" +
            "UPDATE MobileDBSchema set HistoryLastSyncID ='';";
        #endregion Protected Constants

        #region Protected Enumerations
        /// <summary>
        /// Reader ordinals for the columns added in this version; they must match the positions in
        /// cstrSQLITESELECTRECORDCOLUMNSV15.
        /// </summary>
        protected enum FieldListIndexV15
        {
            ExportHistoryFENREBEXTransferName = 46, HistoryLastSyncDate = 47, HistoryLastSyncID = 48
        }

        #endregion Protected Enumerations

        #region Constructors
        /// <summary>
        /// Uses this version's SELECT and INSERT OR REPLACE texts against the MobileDBSchema table.
        /// </summary>
        public MobileDBSchemaStoreV15()
            : base ("MobileDBSchema", cstrSQLITESELECTRECORDV15, cstrSQLITEINSERTORREPLACERECORDV15)
        {
        }
        /// <summary>
        /// Lets a derived store pass its own table name and longer SQL texts while reusing this
        /// class's reading and writing logic.
        /// </summary>
        public MobileDBSchemaStoreV15(string pstrSqliteTableName, string pstrSqliteSelectRecord,
                string pstrSqliteInsertOrReplaceRecord)
        :   base (pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord)
        {
        }
        #endregion Constructors

        #region Public Methods

        #region Initialization
        /// <summary>
        /// The cast runs before the try, so a model of the wrong type fails with an
        /// InvalidCastException and not with a MobileProException. The base call fills the earlier
        /// columns from the same reader row first.
        /// </summary>
        public override void InitializeSqlMobileDBSchemaModel(MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, Microsoft.Data.Sqlite.SqliteDataReader psqlSqliteDataReader)
        {
            // Holds the ordinal being read, so the error message can name the column that failed;
            // it stays null only if nothing in the try was reached.
            FieldListIndexV15? enmCurrentFieldIndex = default(FieldListIndexV15?);
            MobileDBSchemaModelV15 sqlMobileDBSchemaModelV15 = (MobileDBSchemaModelV15)psqlMobileDBSchemaModelV10;
            base.InitializeSqlMobileDBSchemaModel(psqlMobileDBSchemaModelV10, psqlSqliteDataReader);

            try
            {
                // Each read assigns enmCurrentFieldIndex inside the ordinal expression before the
                // reader call. A failure therefore reports that column; for example, a bad date
                // reports HistoryLastSyncDate.
                sqlMobileDBSchemaModelV15.mstrExportHistoryFENREBEXTransferName = psqlSqliteDataReader.GetString((int)(enmCurrentFieldIndex = FieldListIndexV15.ExportHistoryFENREBEXTransferName));
                // The column is declared STRING, so GetDateTime parses the stored text; an
                // unparsable value ends in the catch below.
                sqlMobileDBSchemaModelV15.mdatHistoryLastSyncDate = psqlSqliteDataReader.GetDateTime((int)(enmCurrentFieldIndex = FieldListIndexV15.HistoryLastSyncDate));
                sqlMobileDBSchemaModelV15.mstrHistoryLastSyncID = psqlSqliteDataReader.GetString((int)(enmCurrentFieldIndex = FieldListIndexV15.HistoryLastSyncID));
            }
            catch (Exception ex)
            {
                // Wraps any read error with the schema name, the row name and the failing column's
                // enum name, or an empty string if no column was recorded, and keeps the original
                // exception as the inner one.
                throw new MobileProException(FormatFetchDataExceptionMessage(sqlMobileDBSchemaModelV15?.UserFriendyMobileDBSchemaName, sqlMobileDBSchemaModelV15?.mstrName,
                    enmCurrentFieldIndex.HasValue ? enmCurrentFieldIndex.ToString() : string.Empty, ex),
                    ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }
        #endregion Initialization

        #region Insert
        /// <summary>
        /// Sends every insert through the version-15 parameter list so that all 49 columns are
        /// bound.
        /// </summary>
        public override int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            return this.InsertOrReplaceV15(psqlFPSqliteTransactionV10, (MobileDBSchemaModelV15)psqlMobileDBSchemaModelV10);
        }
        /// <summary>
        /// Order matters: the earlier values come first, then the three new fields in the same
        /// order as the end of the column list.
        /// </summary>
        protected void IntializeInsertOrReplaceParametersListV15(MobileDBSchemaModelV15 psqlMobileDBSchemaModelV15, List<object> lstInsertOrReplaceParameters)
        {
            IntializeInsertOrReplaceParametersListV11(psqlMobileDBSchemaModelV15, lstInsertOrReplaceParameters);

            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV15.mstrExportHistoryFENREBEXTransferName);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV15.mdatHistoryLastSyncDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV15.mstrHistoryLastSyncID);
        }
        private int InsertOrReplaceV15(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10,
            MobileDBSchemaModelV15 psqlMobileDBSchemaModelV15)
        {
            // A fresh list is used for each call, so parameter values never leak from one row into
            // the next.
            List<object> lstInsertOrReplaceParameters = new List<object>();

            this.IntializeInsertOrReplaceParametersListV15(psqlMobileDBSchemaModelV15, lstInsertOrReplaceParameters);
            // Returns whatever Execute reports for the statement, running inside the caller's
            // transaction.
            return psqlFPSqliteTransactionV10.Execute(SQLInsertOrReplaceRecord, lstInsertOrReplaceParameters);
        }
        #endregion Insert

        #region Fetch
        /// <summary>
        /// Returns the schema rows of tables that are neither lookup nor metadata tables and have a
        /// history export transfer name. They come in ascending DependencyOrder, and the list is
        /// empty when none match.
        /// </summary>
        public List<MobileDBSchemaModelV15> FetchAllTransactionalHistoryTables(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            MobileDBSchemaModelV15 sqlMobileDBSchemaModelV15 = null;
            List<MobileDBSchemaModelV15> lstSqlMobileDBSchemaModelV15 = new List<MobileDBSchemaModelV15>();

            using (Microsoft.Data.Sqlite.SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE IsLookupTable = 0 AND IsMetadataTable = 0 AND ExportHistoryFENREBEXTransferName <> '' ORDER BY DependencyOrder ASC"))
            {
                while (sqlSqliteDataReader.Read())
                {
                    // Each row gets its own versioned model instance from the factory, so the list
                    // never holds the same object twice.
                    sqlMobileDBSchemaModelV15 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV15>();
                    // Calls the virtual InitializeSqlMobileDBSchemaModel, so a derived store's
                    // override fills any further columns it adds.
                    this.InitializeSqlMobileDBSchemaModel(sqlMobileDBSchemaModelV15, sqlSqliteDataReader);
                    lstSqlMobileDBSchemaModelV15.Add(sqlMobileDBSchemaModelV15);
                }
            }
            return lstSqlMobileDBSchemaModelV15;
        }
        /// <summary>
        /// Returns one page of the table's primary-key values as a comma-separated string, taking
        /// only rows with MOBILEPROISHISTORY = 0. Unless pblnIncludeParentIDValues is true, it also
        /// drops the keys stored in the parent ID list of the given sync type. Only the first
        /// matching branch adds a filter, and a sync type with no branch, or with an empty list,
        /// adds none.
        /// </summary>
        public override string FetchListOfPrimaryKeyIDs(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10,
            string pstrTableName, TransactionalSyncType penmTransactionalSyncType, int pintPageSize, int pintOffset, bool pblnIncludeParentIDValues = false)
        {
            StringBuilder sbListOfPkIds = new StringBuilder();
            // The table's own schema row supplies the ID column name and the stored parent ID
            // lists.
            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = this.Fetch(psqlMobileProSqliteConnectionV10, pstrTableName);
            string strSelectStatement;
            int intLineBreakCount = 1;

            strSelectStatement = " WHERE MOBILEPROISHISTORY = 0 ";
            if (!pblnIncludeParentIDValues)
            {
                // The stored list is pasted into the SQL as written, after its line feeds are
                // removed, so it must already be valid SQL text for an IN clause.
                if (penmTransactionalSyncType == TransactionalSyncType.InitialExtended && !string.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrInitialExtendedSyncParentIDsList)) strSelectStatement += " AND NOT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " IN (" + sqlMobileDBSchemaModelV10.mstrInitialExtendedSyncParentIDsList.Replace("\n", "") + ")";
                else if (penmTransactionalSyncType == TransactionalSyncType.Full && !string.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList)) strSelectStatement += " AND NOT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " IN (" + sqlMobileDBSchemaModelV10.mstrFullSyncParentIDsList.Replace("\n", "") + ")";
                else if (penmTransactionalSyncType == TransactionalSyncType.Differential && !string.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList)) strSelectStatement += " AND NOT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " IN (" + sqlMobileDBSchemaModelV10.mstrDifferentialSyncParentIDsList.Replace("\n", "") + ")";
                else if (penmTransactionalSyncType == TransactionalSyncType.ChildFull && !string.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList)) strSelectStatement += " AND NOT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " IN (" + sqlMobileDBSchemaModelV10.mstrChildFullSyncParentIDsList.Replace("\n", "") + ")";
            }
            // Ordering by the ID column makes LIMIT/OFFSET paging stable. For example, a page size
            // of 500 with offset 1000 returns keys 1001 to 1500 in ID order.
            using (Microsoft.Data.Sqlite.SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader("SELECT " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " FROM " + pstrTableName + strSelectStatement + " ORDER BY " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " LIMIT " + pintPageSize.ToString() + " OFFSET " + pintOffset.ToString()))
            {
                while (sqlSqliteDataReader.Read())
                {
                    // The separating comma goes in before InsertLineBreak runs, and the counter
                    // starts at 1 and grows by one for each key read.
                    if (sbListOfPkIds.Length > 0) sbListOfPkIds.Append(",");
                    this.InsertLineBreak(sbListOfPkIds, intLineBreakCount++);
                    // Commas inside a key are replaced with the <[[COMMA]]> marker so they cannot
                    // split the list. For example, the keys A and B,C give "A,B<[[COMMA]]>C", plus
                    // any line breaks InsertLineBreak adds.
                    sbListOfPkIds.Append(sqlSqliteDataReader.GetString(0).Replace(",", "<[[COMMA]]>"));
                }
            }
            // If the page has no rows, the result is an empty string.
            return sbListOfPkIds.ToString();
        }
        #endregion Fetch

        #endregion Public Methods
    }
}
