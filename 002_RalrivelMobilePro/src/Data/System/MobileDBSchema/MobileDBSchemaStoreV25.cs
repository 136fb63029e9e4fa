/*
 * Extends the version 23 store for the MobileDBSchema table with three more columns:
 * LastOnDemandSyncDate, LastOnDemandSyncID and EntityAlias. The base reader fills the earlier
 * columns of a row, then this class reads the three new ones by ordinal. Writes build one ordered
 * value list, starting with the base values and then the three new ones, and run it through an
 * INSERT OR REPLACE statement. FetchOnDemandMobileDBSchemaModels loads the eligible schema rows
 * and keeps only those whose data table holds rows stamped as fetched on demand. A static script
 * adds the three columns to an existing database.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    internal class MobileDBSchemaStoreV25 : MobileDBSchemaStoreV23
    {
        #region Sql

        /// <summary>
        /// Readers use ordinals into this list, so its order, not the table's physical column
        /// order, fixes FieldListIndexV25: LastOnDemandSyncDate is the 54th name and therefore
        /// ordinal 53. It is protected so a later version can append further names.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV25 = @" Application, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,
            IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, 
            IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, 
            FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, 
            LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, 
            SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, 
            InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList , SQLiteRecordDeleteStatement , ExportHistoryFENREBEXTransferName, HistoryLastSyncDate, HistoryLastSyncID , IsReferenced, IsRequired, IsActive , RecordDescriptionTextSqlStatement , LastOnDemandSyncDate, LastOnDemandSyncID, EntityAlias ";

        /// <summary>
        /// Private, so a later version passes its own SELECT through the three-argument
        /// constructor.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV25 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV25 + " FROM " + "MobileDBSchema";

        /// <summary>
        /// Must name the same columns in the same order as the select list, because the one column
        /// list serves both statements.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV25 = @" @Application, @DependencyOrder, @Entity, @ExportFENREBEXTransferName, @IDFieldDataType,
            @IDFieldName, @ImportFENREBEXTransferName, @IsEditableTable, @IsLookupTable, @IsMetadataTable, 
            @IsDifferentialSyncComplete, @DifferentialSyncFromDate, @DifferentialSyncUpToDate, @IsFullSyncComplete, @LastFullSyncID, @LastFullSyncDate, @FullSyncFromDate, 
            @FullSyncUpToDate, @LastSyncID, @LastSyncDate, @IsInitialSyncComplete, @InitialSyncFromDate, @InitialSyncUpToDate, @IsInitialExtendedSyncComplete, 
            @LastInitialExtendedSyncID, @LastInitialExtendedSyncDate, @InitialExtendedSyncFromDate, @InitialExtendedSyncUpToDate, @ModifyDate, @Name, 
            @SQLStatement, @SQLTableName, @Type, @SQLMobileDBSchemaTableName, @MenuEntryId, @MenuEntrySQLiteRecordCountQuery, @InitialSyncParentIDsList, @FullSyncParentIDsList, @DifferentialSyncParentIDsList, @InitialExtendedSyncParentIDsList, @DefaultFormName, 
            @IsChildFullSyncComplete, @LastChildFullSyncID, @LastChildFullSyncDate, @ChildFullSyncParentIDsList , @SQLiteRecordDeleteStatement , @ExportHistoryFENREBEXTransferName, @HistoryLastSyncDate, @HistoryLastSyncID , @IsReferenced, @IsRequired, @IsActive , @RecordDescriptionTextSqlStatement , @LastOnDemandSyncDate, @LastOnDemandSyncID, @EntityAlias ";

        /// <summary>
        /// In SQLite, INSERT OR REPLACE removes an existing row that clashes on a unique or primary
        /// key and inserts the new one.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV25 = "INSERT OR REPLACE INTO " + "MobileDBSchema" + " ( " + cstrSQLITESELECTRECORDCOLUMNSV25
            + " ) VALUES ( " + cstrSQLITEINSERTORREPLACERECORDPARAMSV25 + " );";

        #endregion Sql

        #region Constructors

        /// <summary>
        /// Wires this version's table name and statements into the base, which exposes them as
        /// SQLSelectRecord and SQLInsertOrReplaceRecord.
        /// </summary>
        public MobileDBSchemaStoreV25() : base("MobileDBSchema", cstrSQLITESELECTRECORDV25, cstrSQLITEINSERTORREPLACERECORDV25)
        {
        }

        /// <summary>
        /// Lets a derived version supply statements with more columns while reusing this class's
        /// read and write steps.
        /// </summary>
        public MobileDBSchemaStoreV25(string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base(pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord)
        {
        }

        #endregion Constructors

        #region Methods

        public override void InitializeSqlMobileDBSchemaModel(MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            // Updated before each read so the catch can name the column that failed. For example,
            // a failure on ordinal 54 reports LastOnDemandSyncID.
            FieldListIndexV25? eFieldListIndexV25 = null;
            // The cast sits outside the try, so a model that is not V25 or derived from it throws
            // InvalidCastException unwrapped.
            MobileDBSchemaModelV25 tMobileDBSchemaModelV25 = (MobileDBSchemaModelV25)psqlMobileDBSchemaModelV10;
            // Fills ordinals 0 to 52 first. Exceptions from the base are not wrapped by this
            // method's catch.
            base.InitializeSqlMobileDBSchemaModel(tMobileDBSchemaModelV25, psqlSqliteDataReader);

            try
            {
                eFieldListIndexV25 = FieldListIndexV25.LastOnDemandSyncDate;
                tMobileDBSchemaModelV25.mdatLastOnDemandSyncDate = psqlSqliteDataReader.GetDateTime((int)eFieldListIndexV25);
                eFieldListIndexV25 = FieldListIndexV25.LastOnDemandSyncID;
                tMobileDBSchemaModelV25.mstrLastOnDemandSyncID = psqlSqliteDataReader.GetString((int)eFieldListIndexV25);
                eFieldListIndexV25 = FieldListIndexV25.EntityAlias;
                tMobileDBSchemaModelV25.mstrEntityAlias = psqlSqliteDataReader.GetString((int)eFieldListIndexV25);
            }
            catch (Exception tException)
            {
                // Wraps the failure with the schema's display name, its internal name and the
                // failing column, keeping the original as the inner exception.
                throw new MobileProException(FormatFetchDataExceptionMessage(tMobileDBSchemaModelV25?.UserFriendyMobileDBSchemaName, tMobileDBSchemaModelV25?.mstrName, eFieldListIndexV25.HasValue ? eFieldListIndexV25.ToString() : string.Empty, tException), tException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        public override int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            // Casts before delegating, so callers must pass a V25 or derived model.
            return InsertOrReplaceV25(psqlFPSqliteTransactionV10, (MobileDBSchemaModelV25)psqlMobileDBSchemaModelV10);
        }

        protected void IntializeInsertOrReplaceParametersListV25(MobileDBSchemaModelV25 psqlMobileDBSchemaModelV25, List<object> lstInsertOrReplaceParameters)
        {
            // The base values must come first and these three must follow in select-list order. A
            // later version would add its own values after them in the same way.
            IntializeInsertOrReplaceParametersListV23(psqlMobileDBSchemaModelV25, lstInsertOrReplaceParameters);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV25.mdatLastOnDemandSyncDate);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV25.mstrLastOnDemandSyncID);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV25.mstrEntityAlias);
        }

        private int InsertOrReplaceV25(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV25 psqlMobileDBSchemaModelV25)
        {
            List<object> lstInsertOrReplaceParameters = new List<object>();
            IntializeInsertOrReplaceParametersListV25(psqlMobileDBSchemaModelV25, lstInsertOrReplaceParameters);

            // The list supplies values for the parameter list in the order of its placeholders.
            return psqlFPSqliteTransactionV10.Execute(SQLInsertOrReplaceRecord, lstInsertOrReplaceParameters);
        }

        /// <summary>
        /// Runs in two passes: it first reads all matching schema rows and closes the reader, then
        /// probes each data table.
        /// </summary>
        public override List<MobileDBSchemaModelV10> FetchOnDemandMobileDBSchemaModels(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            List<MobileDBSchemaModelV10> lstMobileDBSchemaModels = new List<MobileDBSchemaModelV10> { };
            List<MobileDBSchemaModelV10> lstWithOnDemandRecordsMobileDBSchemaModels = new List<MobileDBSchemaModelV10>();
            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10;
            // Created once through the version factory and reused for every table and column check
            // below.
            SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();

            // Keeps active TABLE entries that have an export transfer name and are referenced or
            // required.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE ExportFENREBEXTransferName <> '' and (IsReferenced = 1 or IsRequired = 1) AND IsActive = 1 AND TYPE = 'TABLE'"))
            {
                while (sqlSqliteDataReader.Read())
                {
                    // Created through the version factory and filled by the virtual initializer,
                    // so a more derived store and model type read their own extra columns.
                    sqlMobileDBSchemaModelV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV10>();
                    InitializeSqlMobileDBSchemaModel(sqlMobileDBSchemaModelV10, sqlSqliteDataReader);
                    lstMobileDBSchemaModels.Add(sqlMobileDBSchemaModelV10);
                }
            }

            // The data table is the one named by mstrName.
            foreach (MobileDBSchemaModelV10 tMobileDBSchemaModelV10 in lstMobileDBSchemaModels)
            {
                // The && chain short-circuits, so the count query runs only after the table and
                // its MOBILEPROONDEMANDSYNCDATETIME column are confirmed. A row counts only when
                // its stamp is later than FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1, so rows
                // holding that minimum are not treated as fetched on demand.
                if (sqlSqliteSchemaUtilV10.TableExists(psqlMobileProSqliteConnectionV10, tMobileDBSchemaModelV10.mstrName) && sqlSqliteSchemaUtilV10.ColumnExists(psqlMobileProSqliteConnectionV10, tMobileDBSchemaModelV10.mstrName, "MOBILEPROONDEMANDSYNCDATETIME") && psqlMobileProSqliteConnectionV10.ExecuteScalar<int>($"SELECT Count(*) FROM {tMobileDBSchemaModelV10.mstrName} WHERE MOBILEPROONDEMANDSYNCDATETIME > @MinDate;", FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1) > 0)
                {
                    // Only schemas with at least one on-demand row are returned. If none qualify,
                    // the list is empty rather than null.
                    lstWithOnDemandRecordsMobileDBSchemaModels.Add(tMobileDBSchemaModelV10);
                }
            }

            return lstWithOnDemandRecordsMobileDBSchemaModels;
        }

        #endregion Methods

        #region Enums

        /// <summary>
        /// Values continue the base numbering as positions in cstrSQLITESELECTRECORDCOLUMNSV25, not
        /// table column positions.
        /// </summary>
        protected enum FieldListIndexV25
        {
            LastOnDemandSyncDate = 53,
            LastOnDemandSyncID = 54,
            EntityAlias = 55
        }

        #endregion Enums

        /// <summary>
        /// Upgrade script for version twenty-five. Each ADD gives a NOT NULL column with a default,
        /// the DATETIME default from SqliteSchemaUtilV10 or an empty string, and is followed by an
        /// UPDATE that writes the same value into every existing row. That leaves no row without a
        /// readable value for GetDateTime or GetString in the initializer above.
        /// </summary>
        public static string cstrSQLITEALTERTABLE_MOBILEVERSIONTWENTYFIVE = $@"ALTER TABLE MobileDBSchema ADD LastOnDemandSyncDate STRING COLLATE NOCASE NOT NULL DEFAULT ('{SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)}');
UPDATE MobileDBSchema set LastOnDemandSyncDate = '{SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)}';
ALTER TABLE MobileDBSchema ADD LastOnDemandSyncID STRING COLLATE NOCASE NOT NULL DEFAULT ('');
UPDATE MobileDBSchema set LastOnDemandSyncID ='';
ALTER TABLE MobileDBSchema ADD EntityAlias STRING COLLATE NOCASE NOT NULL DEFAULT('');
UPDATE MobileDBSchema set EntityAlias = ''";
    }
}
