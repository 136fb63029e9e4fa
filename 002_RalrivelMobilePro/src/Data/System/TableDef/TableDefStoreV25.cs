/*
 * Reads and writes table definitions with one more column, GroupByDefaultSortField, beyond the V20
 * layout. The parameterless constructor passes the composed select and insert-or-replace SQL to
 * the V20 base. When a row is read, the V20 fields are filled first. This class then adds the
 * flag, but only for TableDefModelV25 models.
 */
using System;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Data.System.TableDef
{
    /// <summary>
    /// Extends the V20 table store by adding the GroupByDefaultSortField column as the last item of
    /// both the select and the insert-or-replace statements.
    /// </summary>
    public class TableDefStoreV25 : TableDefStoreV20
    {
        #region Constants
        /// <summary>
        /// The column is appended after TransferName, so every earlier ordinal still points at the
        /// same column.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV25 = cstrSQLITESELECTRECORDCOLUMNSV20 + ", GroupByDefaultSortField ";

        private const string cstrSQLITESELECTRECORDV25 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV25 + " FROM " + cstrTABLENAME;

        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV25 = cstrSQLITEINSERTORREPLACERECORDPARAMSV20 + ", @GroupByDefaultSortField ";

        /// <summary>
        /// The insert reuses the select column list, so the parameter list must name its parameters
        /// in the same order.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV25 = "INSERT OR REPLACE INTO " + cstrTABLENAME + " ( " +
             cstrSQLITESELECTRECORDCOLUMNSV25 + " ) VALUES ( " + cstrSQLITEINSERTORREPLACERECORDPARAMSV25 + " );";

        /// <summary>
        /// Ordinal position of the field in the SQLite select record SQL string.
        /// </summary>
        protected enum FieldListIndexV25
        {
            /// <summary>
            /// This must equal the column's position in the select list: TransferName is 46, so the
            /// appended column is 47.
            /// </summary>
            GroupByDefaultSortField = 47
        }
        #endregion

        #region Constructor
        public TableDefStoreV25() : base(cstrTABLENAME, cstrSQLITESELECTRECORDV25, cstrSQLITEINSERTORREPLACERECORDV25)
        {
        }
        #endregion

        #region Methods
        protected override void InitializeSqlTableDefModel(TableDefModelV20 psqlTableDefModelV20, SqliteDataReader psqlSqliteDataReader)
        {
            base.InitializeSqlTableDefModel(psqlTableDefModelV20, psqlSqliteDataReader);

            // Models of other types skip this read and keep their default flag.
            if (psqlTableDefModelV20 is TableDefModelV25 sqlTableDefModelV25)
            {
                try
                {
                    // Only a stored 1 counts as true.
                    sqlTableDefModelV25.mblnGroupByDefaultSortField = psqlSqliteDataReader.GetInt32((int)FieldListIndexV25.GroupByDefaultSortField) == 1;
                }
                catch (Exception psqlEX)
                {
                    // A failed read is rethrown with the table name, ID and field name, so the bad
                    // row can be found.
                    throw new MobileProException(FormatFetchDataExceptionMessage(sqlTableDefModelV25.mstrTableName, sqlTableDefModelV25.mguidID.ToString(), FieldListIndexV25.GroupByDefaultSortField.ToString(), psqlEX), psqlEX, StatusMessageType.Generic);
                }
            }
        }
        #endregion
    }
}
