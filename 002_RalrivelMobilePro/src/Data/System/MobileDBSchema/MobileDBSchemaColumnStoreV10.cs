/*
 * Maps MobileDBSchemaColumn table rows, each describing one column of a mobile schema entry, to
 * and from MobileDBSchemaColumnModelV10 objects. The SQL strings are handed to the
 * StaticSqliteStoreV10 base class and read back through SQLSelectRecord and
 * SQLInsertOrReplaceRecord. The fetch methods run a query, build one model per row through the
 * version factory, and fill it with InitializeSqlMobileDBSchemaColumnModel, which reads columns by
 * ordinal. That ordinal reading depends on the select list, the CREATE TABLE column order and
 * FieldListIndexV10 all keeping the same order. InsertOrReplace writes one model, and Delete
 * removes every column row of one schema.
 */
#pragma warning disable 1591

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    using global::System;
    using global::System.Collections.Generic;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
    using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
    using Ralrivel.MobilePro.Utilities;
    using Microsoft.Data.Sqlite;

    /// <summary>
    ///     Database store for the <see cref="MobileDBSchemaColumnModelV10">MobileDBSchemaColumnModelV10</see> object.
    ///     Use this object to save and fetch database records.
    /// </summary>
    internal class MobileDBSchemaColumnStoreV10 : StaticSqliteStoreV10
    {
        #region Sql Initialization Strings
        /// <summary>
        /// Because the table is WITHOUT ROWID, MobileDBSchemaNameColumnName is its only key, and a
        /// second insert with the same key replaces the first row. The NOCASE columns make equality
        /// tests in WHERE clauses, including the lookups below, ignore ASCII case.
        /// </summary>
        public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE =
            @"CREATE TABLE MobileDBSchemaColumn (
                MobileDBSchemaNameColumnName    STRING  COLLATE NOCASE PRIMARY KEY DEFAULT (''), 
                ColumnName                      STRING  COLLATE NOCASE NOT NULL DEFAULT (''), 
                MobileDBSchemaName              STRING  COLLATE NOCASE NOT NULL DEFAULT (''),  
                DataType                        STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                IsIDField                       INTEGER NOT NULL DEFAULT (0),
                ReferencedColumn                STRING  COLLATE NOCASE NOT NULL DEFAULT ('')
            ) WITHOUT ROWID;";
        #endregion Sql Initialization Strings

        #region Constructors
        /// <summary>
        ///     Default constructor initializes most base class variables as well as Sql inset strings.
        /// </summary>
        public MobileDBSchemaColumnStoreV10() :
            base(cstrTABLENAME, cstrSQLITESELECTRECORDV10, cstrSQLITEINSERTORREPLACERECORDV10)
        {
        }

        /// <summary>
        ///     This constructor is used prmarily for testing and for derived classes.
        ///     It allows you to set construction variables.
        /// </summary>
        ///
        /// <param name="pstrTableName">pstrTableName is the name of the database table associated with this store.</param>
        /// <param name="pstrSQLSelectRecord">psqlSelectRecord is the Sql string used to fetch data</param>
        /// <param name="pstrSQLInsertOrReplaceRecord">pstrSQLInsertOrReplaceRecord is the Sql string to update or insert record data.</param>
        public MobileDBSchemaColumnStoreV10(string pstrTableName, string pstrSQLSelectRecord, string pstrSQLInsertOrReplaceRecord) : base(pstrTableName, pstrSQLSelectRecord, pstrSQLInsertOrReplaceRecord)
        {
        }

        #region Sql Strings
        /// <summary>
        /// The filter is left off, so callers such as FetchByMobileDBSchemaName append their own
        /// WHERE clause to this text.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV10 =
            @"SELECT " + cstrSQLITESELECTRECORDCOLUMNSV10 +
            @" FROM " + cstrTABLENAME +
            @"";

        /// <summary>
        /// The order of this list sets the reader ordinals, so any change here must be matched in
        /// FieldListIndexV10.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV10 =
            @" MobileDBSchemaNameColumnName, " +
            @"ColumnName, " +
            @"MobileDBSchemaName, " +
            @"DataType, " +
            @"IsIDField, " +
            @"ReferencedColumn ";

        /// <summary>
        /// Placeholders appear in the same order that IntializeInsertOrReplaceParametersListV10
        /// adds its values.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV10 =
            @" @MobileDBSchemaNameColumnName, " +
            @"@ColumnName, " +
            @"@MobileDBSchemaName, " +
            @"@DataType, " +
            @"@IsIDField, " +
            @"@ReferencedColumn " +
            @"";

        /// <summary>
        /// Any row that already has the same MobileDBSchemaNameColumnName is removed and written
        /// again, so the same call covers both insert and update.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV10 =
            @"INSERT OR REPLACE INTO " + cstrTABLENAME +
            @" ( " + cstrSQLITEINSERTORREPLACERECORDPARAMSV10 +
            @" ) VALUES" +
            @" ( " + cstrSQLITEINSERTORREPLACERECORDPARAMSV10 +
            @" ); " +
            @"";
        #endregion Sql Strings
        #endregion Constructors

        #region Fetch Methods
        /// <summary>
        ///     InitializeSqlMobileDBSchemaColumnModel is a mehod to initialize the static store.
        /// </summary>
        public virtual void InitializeSqlMobileDBSchemaColumnModel(MobileDBSchemaColumnModelV10 psqlMobileDBSchemaColumnModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            // Holds the field being read so that a failure can name it in the exception message.
            // It stays null only if the failure comes before the first field.
            FieldListIndexV10? iFieldIndex = null;
            try
            {
                // Ordinal 0, the key column, is not read into the model here.
                iFieldIndex = FieldListIndexV10.MobileDBSchemaName;
                psqlMobileDBSchemaColumnModelV10.mstrMobileDBSchemaName = psqlSqliteDataReader.GetString((int)iFieldIndex);

                iFieldIndex = FieldListIndexV10.ColumnName;
                psqlMobileDBSchemaColumnModelV10.mstrColumnName = psqlSqliteDataReader.GetString((int)iFieldIndex);

                iFieldIndex = FieldListIndexV10.DataType;
                // DataType is stored as the enum member's name, which InsertOrReplace writes with
                // ToString. Enum.Parse throws on a name that is not an enum member, and the catch
                // below wraps that error.
                psqlMobileDBSchemaColumnModelV10.menmDataType = (SqlServerFieldDataType)Enum.Parse(typeof(SqlServerFieldDataType), psqlSqliteDataReader.GetString((int)iFieldIndex));

                iFieldIndex = FieldListIndexV10.IsIDField;
                // IsIDField is stored as an INTEGER with a default of 0 and read back as a
                // boolean.
                psqlMobileDBSchemaColumnModelV10.mblnIsIDField = psqlSqliteDataReader.GetBoolean((int)iFieldIndex);

                iFieldIndex = FieldListIndexV10.ReferencedColumn;
                psqlMobileDBSchemaColumnModelV10.mstrReferencedColumn = psqlSqliteDataReader.GetString((int)iFieldIndex);
            }
            catch (Exception exception)
            {
                // For example, a bad DataType text produces a message that carries the schema
                // name, the column name and "DataType", with the original exception kept as the
                // inner one.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlMobileDBSchemaColumnModelV10?.mstrMobileDBSchemaName, psqlMobileDBSchemaColumnModelV10?.mstrColumnName, iFieldIndex.HasValue ? iFieldIndex.Value.ToString() : null, exception), exception, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }
        #endregion Fetch Methods

        #region Update Methods
        /// <summary>
        ///     InsertOrReplace is a method to insert or update the <see cref="MobileDBSchemaColumnModelV10">MobileDBSchemaColumnModelV10</see> object records in the database.
        /// </summary>
        ///
        /// <param name="psqlFPSqliteTransactionV10">pmpdFPSqliteTransactionV10 is the transaction object to be used to execute this SQL action against the database.</param>
        /// <param name="psqlMobileDBSchemaColumnModelV10">psqlMobileDBSchemaColumnModelV10 is the object to be saved to the database.</param>
        /// <returns>The number of rows affected.</returns>
        public virtual int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaColumnModelV10 psqlMobileDBSchemaColumnModelV10)
        {
            // A new list is built for each call, so no parameter values carry over between saves.
            List<Object> lstInsertOrReplaceParameters = new List<object>();
            IntializeInsertOrReplaceParametersListV10(psqlMobileDBSchemaColumnModelV10, lstInsertOrReplaceParameters);
            // The write runs inside the caller's transaction, which decides whether the write
            // commits. The returned count comes from Execute.
            return psqlFPSqliteTransactionV10.Execute(SQLInsertOrReplaceRecord, lstInsertOrReplaceParameters);
        }

        protected void IntializeInsertOrReplaceParametersListV10(MobileDBSchemaColumnModelV10 psqlMobileDBSchemaColumnModelV10, List<Object> lstInsertOrReplaceParameters)
        {
            // The key is taken from the model's MobileDBSchemaNameColumnName member, while the
            // other values come from its fields.
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaColumnModelV10.MobileDBSchemaNameColumnName);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaColumnModelV10.mstrColumnName);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaColumnModelV10.mstrMobileDBSchemaName);
            // The enum is written by name so that Enum.Parse in the fetch can turn it back into
            // the same member.
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaColumnModelV10.menmDataType.ToString());
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaColumnModelV10.mblnIsIDField);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaColumnModelV10.mstrReferencedColumn);
        }
        #endregion Update Methods

        public List<MobileDBSchemaColumnModelV10> FetchByMobileDBSchemaName(MobileProSqliteConnectionV10 psqlsqlMobileProSqliteConnectionV10, string pstrMobileDBDataName)
        {
            List<MobileDBSchemaColumnModelV10> lstMobileProDataRelationshipModelV10 = new List<MobileDBSchemaColumnModelV10>();
            MobileDBSchemaColumnModelV10 sqlMobileDBSchemaColumnModelV10;

            // When no rows match, the reader yields nothing and the method returns an empty list.
            // Because the column is NOCASE, the name match ignores case.
            using (SqliteDataReader sqlSqliteDataReader = psqlsqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE MobileDBSchemaName = @MobileDBSchemaName", new object[] { pstrMobileDBDataName }))
            {
                while (sqlSqliteDataReader.Read())
                {
                    // Each row gets a new model object, so the returned entries never share an
                    // instance.
                    sqlMobileDBSchemaColumnModelV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnModelV10>();
                    InitializeSqlMobileDBSchemaColumnModel(sqlMobileDBSchemaColumnModelV10, sqlSqliteDataReader);
                    lstMobileProDataRelationshipModelV10.Add(sqlMobileDBSchemaColumnModelV10);
                }
            }
            return lstMobileProDataRelationshipModelV10;
        }

        /// <summary>
        ///     FetchReferencesToColumn is a method to fetch details about other columns that reference the parent column passed in.
        /// </summary>
        public virtual List<MobileDBSchemaColumnModelV10> FetchReferencesToColumn(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrParentMobileDBSchemaName, string pstrParentMobileSBSchemaColumnName)
        {
            List<MobileDBSchemaColumnModelV10> lstMobileProMobileDBSchemaColumnModelV10 = new List<MobileDBSchemaColumnModelV10>();
            // Builds the dotted form held in ReferencedColumn. For example, schema "Orders" and
            // column "CustomerId" give "Orders.CustomerId".
            string strParentFullName = pstrParentMobileDBSchemaName + "." + pstrParentMobileSBSchemaColumnName;
            MobileDBSchemaColumnModelV10 sqlMobileDBSchemaColumnModelV10;

            // "mc.*" returns the columns in CREATE TABLE order, which matches the ordinals that
            // InitializeSqlMobileDBSchemaColumnModel reads. The join keeps only columns that
            // belong to MobileDBSchema entries whose TYPE is 'TABLE'.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(
                @"SELECT mc.* 
FROM MobileDBSchemaColumn mc 
JOIN MobileDBSchema m on m.Name = mc.MobileDBSchemaName 
WHERE mc.ReferencedColumn = @ReferencedColumn and m.TYPE = 'TABLE'",
                new object[] { strParentFullName }))
            {
                while (sqlSqliteDataReader.Read())
                {
                    sqlMobileDBSchemaColumnModelV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnModelV10>();
                    InitializeSqlMobileDBSchemaColumnModel(sqlMobileDBSchemaColumnModelV10, sqlSqliteDataReader);
                    lstMobileProMobileDBSchemaColumnModelV10.Add(sqlMobileDBSchemaColumnModelV10);
                }
            }
            return lstMobileProMobileDBSchemaColumnModelV10;
        }

        #region Delete Methods
        /// <summary>
        ///     Delete is a method to delete the <see cref="MobileDBSchemaColumnModelV10">MobileDBSchemaColumnModelV10</see> object record in the database.
        /// </summary>
        ///
        /// <param name="pstrMobileDBSchemaName">pstrMobileDBSchemaName is the name of the Mobile DB Schema whose columns are deleted.</param>
        public void Delete(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, string pstrMobileDBSchemaName)
        {
            // Checking for the table first means the call does nothing, with no error, when the
            // table has not been created yet.
            if (MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().TableExists(psqlFPSqliteTransactionV10, cstrTABLENAME))
            {
                psqlFPSqliteTransactionV10.Execute("Delete from " +
                cstrTABLENAME +
                " where MobileDBSchemaName = @MobileDBSchemaName",
                new object[] { pstrMobileDBSchemaName });
            }
        }

        #endregion Delete Methods

        /// <summary>
        /// Ordinals for the reader, matching the select list and the table's column order, 0
        /// through 5.
        /// </summary>
        protected enum FieldListIndexV10
        {
            /// <summary>
            /// Only this member sets an explicit value, and the members after it count up by one
            /// each.
            /// </summary>
            MobileDBSchemaNameColumnName = 0,
            ColumnName,
            MobileDBSchemaName,
            DataType,
            IsIDField,
            ReferencedColumn
        };

        /// <summary>
        /// This constant is also folded into the const SQL strings above, so renaming the table
        /// changes every statement in this class.
        /// </summary>
        public const string cstrTABLENAME = "MobileDBSchemaColumn";
    }
}
