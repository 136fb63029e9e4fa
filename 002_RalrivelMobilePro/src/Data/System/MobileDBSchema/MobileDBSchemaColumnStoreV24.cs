/*
 * Reads and writes the ReferencedTable column of MobileDBSchemaColumn on top of the V10 column
 * store. The constructor hands the table name and the V24 select and insert-or-replace SQL to the
 * base class. Writes cast the model to the V24 type and build the parameter list: the V10 values
 * come first, then ReferencedTable. Reads let the base class fill the V10 fields, then take
 * ReferencedTable from reader index 6. FetchReferencesToColumn reuses that read path to list the
 * columns of TABLE-type schemas that point at a given parent column.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    internal class MobileDBSchemaColumnStoreV24 : MobileDBSchemaColumnStoreV10
    {
        /// <summary>
        /// Adds the column with an empty-string default, then the UPDATE sets every existing row's
        /// ReferencedTable to the empty string as well.
        /// </summary>
        public new const string cstrSQLITEALTERTABLE_MOBILEVERSIONTWENTYFOUR =
            "ALTER TABLE MobileDBSchemaColumn ADD ReferencedTable STRING COLLATE NOCASE NOT NULL DEFAULT ('')"
            + "; UPDATE MobileDBSchemaColumn SET ReferencedTable = '';";
        /// <summary>
        /// Shared by the SELECT and the INSERT column lists. ReferencedTable is the seventh entry,
        /// which is why FieldListIndexV24.ReferencedTable is 6 (zero-based).
        /// </summary>
        protected new const string cstrSQLITESELECTRECORDCOLUMNSV24 =
            " MobileDBSchemaNameColumnName, ColumnName, MobileDBSchemaName, DataType, IsIDField, ReferencedColumn "
            + ", ReferencedTable ";
        private const string cstrSQLITESELECTRECORDV24 =
            "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV24 +
            $" FROM {cstrTABLENAME}";
        /// <summary>
        /// Placeholders follow the same order as the column list, so the seventh value added to the
        /// parameter list lines up with ReferencedTable.
        /// </summary>
        protected new const string cstrSQLITEINSERTORREPLACERECORDPARAMSV24 =
            " @MobileDBSchemaNameColumnName, @ColumnName, @MobileDBSchemaName, @DataType, @IsIDField, @ReferencedColumn "
            + ", @ReferencedTable ";
        private const string cstrSQLITEINSERTORREPLACERECORDV24 =
            $"INSERT OR REPLACE INTO {cstrTABLENAME} (" + cstrSQLITESELECTRECORDCOLUMNSV24 +
            $") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV24 + ");";

        public MobileDBSchemaColumnStoreV24()
            : base(
                cstrTABLENAME,
                cstrSQLITESELECTRECORDV24,
                cstrSQLITEINSERTORREPLACERECORDV24
                )
        { }

        #region CRUDMethods

        public override int InsertOrReplace(
            MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10,
            MobileDBSchemaColumnModelV10 psqlMobileDBSchemaColumnModelV10)
        {
            // The cast throws InvalidCastException if the model passed in is not a
            // MobileDBSchemaColumnModelV24 or a subclass of it.
            return InsertOrReplaceV24(psqlFPSqliteTransactionV10, (MobileDBSchemaColumnModelV24)psqlMobileDBSchemaColumnModelV10);
        }

        private int InsertOrReplaceV24(
            MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10,
            MobileDBSchemaColumnModelV24 psqlMobileDBSchemaColumnModelV24)
        {
            List<Object> lstInsertOrReplaceParameters = new List<Object>();
            // Fills the values in column order; Execute receives that ordered list alongside the
            // V24 insert-or-replace SQL.
            IntializeInsertOrReplaceParametersListV24(psqlMobileDBSchemaColumnModelV24, lstInsertOrReplaceParameters);
            return psqlFPSqliteTransactionV10.Execute(
                SQLInsertOrReplaceRecord,
                lstInsertOrReplaceParameters);
        }

        protected void IntializeInsertOrReplaceParametersListV24(
            MobileDBSchemaColumnModelV24 psqlMobileDBSchemaColumnModelV24,
            List<Object> lstInsertOrReplaceParameters)
        {
            // The V10 values must be added first so that ReferencedTable, appended next, sits in
            // the seventh position.
            IntializeInsertOrReplaceParametersListV10(psqlMobileDBSchemaColumnModelV24, lstInsertOrReplaceParameters);
            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaColumnModelV24.mstrReferencedTable);

        }

        #endregion CRUDMethods

        public override void InitializeSqlMobileDBSchemaColumnModel(
            MobileDBSchemaColumnModelV10 psqlMobileDBSchemaColumnModelV10,
            SqliteDataReader psqlSqliteDataReader)
        {
            FieldListIndexV24? enmMobileDBSchemaFieldIndexV24 = null;

            // The cast happens outside the try block, so a model of the wrong type surfaces as a
            // plain InvalidCastException rather than a MobileProException.
            MobileDBSchemaColumnModelV24 psqlMobileDBSchemaColumnModelV24 = (MobileDBSchemaColumnModelV24)psqlMobileDBSchemaColumnModelV10;

            base.InitializeSqlMobileDBSchemaColumnModel(psqlMobileDBSchemaColumnModelV10, psqlSqliteDataReader);

            try
            {
                // The index is set before the read so that, if GetString fails, the catch block
                // can name the field that could not be fetched.
                enmMobileDBSchemaFieldIndexV24 = FieldListIndexV24.ReferencedTable;
                psqlMobileDBSchemaColumnModelV24.mstrReferencedTable = psqlSqliteDataReader.GetString((int)enmMobileDBSchemaFieldIndexV24);
            }
            catch (Exception psqlException)
            {
                // Wraps the failure with the schema name, column name and field name. The
                // null-conditionals keep message building from throwing when the model is null.
                throw new MobileProException(
                    FormatFetchDataExceptionMessage(
                        psqlMobileDBSchemaColumnModelV10?.mstrMobileDBSchemaName,
                        psqlMobileDBSchemaColumnModelV10?.mstrColumnName,
                        enmMobileDBSchemaFieldIndexV24.HasValue ? enmMobileDBSchemaFieldIndexV24.ToString() : null,
                        psqlException)
                    , psqlException, StatusMessageType.Generic,
                    MobileProExceptionDisplayType.DEFAULT);
            }




        }
        /// <summary>
        /// Returns the columns whose ReferencedColumn and ReferencedTable match the given parent
        /// column and schema, limited to schemas whose TYPE is 'TABLE'. The arguments are passed
        /// column name first and schema name second, the same order in which the placeholders
        /// appear.
        /// </summary>
        public override List<MobileDBSchemaColumnModelV10> FetchReferencesToColumn(
            Ralrivel.MobilePro.Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10,
            string pstrParentMobileDBSchemaName,
            string pstrParentMobileSBSchemaColumnName)
        {
            List<MobileDBSchemaColumnModelV10> lstReferencesToColumn = new List<MobileDBSchemaColumnModelV10>();
            MobileDBSchemaColumnModelV10 psqlRecord;

            using (SqliteDataReader psqlSqliteDataReader =
                psqlMobileProSqliteConnectionV10.ExecuteDataReader(
                $@"SELECT mc.* 
FROM MobileDBSchemaColumn mc 
JOIN MobileDBSchema m on m.Name = mc.MobileDBSchemaName 
WHERE mc.ReferencedColumn = @ReferencedColumn and mc.ReferencedTable = @ReferencedTable and m.TYPE = 'TABLE'",
                pstrParentMobileSBSchemaColumnName,
                pstrParentMobileDBSchemaName))
            {
                while (psqlSqliteDataReader.Read())
                {
                    // The factory must produce a V24-compatible model, because
                    // InitializeSqlMobileDBSchemaColumnModel casts it to
                    // MobileDBSchemaColumnModelV24.
                    psqlRecord =
                        Ralrivel.MobilePro.Core.MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnModelV10>();
                    InitializeSqlMobileDBSchemaColumnModel(psqlRecord, psqlSqliteDataReader);
                    lstReferencesToColumn.Add(psqlRecord);
                }
            }

            // Returns an empty list when no row matches.
            return lstReferencesToColumn;
        }

        /// <summary>
        /// Zero-based reader ordinals for the fields that V24 adds after the V10 fields.
        /// </summary>
        protected enum FieldListIndexV24
        {
            ReferencedTable = 6
        };
    }
}
