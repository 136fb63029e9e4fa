using System;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Utilities;

using static Ralrivel.MobilePro.SQLiteExtensionMethods;

namespace Ralrivel.MobilePro.Data.System.TableDef
{
    /// <summary>
    /// Extends the V10 table store by adding the TransferName column (the server transfer that
    /// serves an online table) as the last item of both the select and the insert-or-replace statements.
    /// </summary>
    public class TableDefStoreV20 : TableDefStoreV10
    {
        #region Constants
        protected const string cstrSQLITESELECTRECORDCOLUMNSV20 = cstrSQLITESELECTRECORDCOLUMNSV10 + ", TransferName ";

        private const string cstrSQLITESELECTRECORDV20 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV20 + " FROM " + cstrTABLENAME;

        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV20 = cstrSQLITEINSERTORREPLACERECORDPARAMSV10 + ", @TransferName ";

        private const string cstrSQLITEINSERTORREPLACERECORDV20 = "INSERT OR REPLACE INTO " + cstrTABLENAME + " ( " +
             cstrSQLITESELECTRECORDCOLUMNSV20 + " ) VALUES ( " + cstrSQLITEINSERTORREPLACERECORDPARAMSV20 + " );";

        /// <summary>
        /// Ordinal position of the field in the SQLite select record SQL string.
        /// </summary>
        protected enum FieldListIndexV20
        {
            TransferName = 46
        }
        #endregion

        #region Constructor
        public TableDefStoreV20() : base(cstrTABLENAME, cstrSQLITESELECTRECORDV20, cstrSQLITEINSERTORREPLACERECORDV20)
        {
        }

        public TableDefStoreV20(string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base(pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord)
        {
        }
        #endregion

        #region Methods
        protected override void InitializeSqlTableDefModel(TableDefModelV10 psqlTableDefModelV10, SqliteDataReader sqlSqliteDataReader)
        {
            base.InitializeSqlTableDefModel(psqlTableDefModelV10, sqlSqliteDataReader);

            if (psqlTableDefModelV10 is TableDefModelV20)
            {
                InitializeSqlTableDefModel((TableDefModelV20)psqlTableDefModelV10, sqlSqliteDataReader);
            }
        }

        /// <summary>
        /// Reads the transfer name column into the table model.
        /// </summary>
        protected virtual void InitializeSqlTableDefModel(TableDefModelV20 psqlTableDefModelV20, SqliteDataReader psqlSqliteDataReader)
        {
            try
            {
                psqlTableDefModelV20.mstrTransferName = psqlSqliteDataReader.CheckIfNull((int)FieldListIndexV20.TransferName) == false ? psqlSqliteDataReader.GetString((int)FieldListIndexV20.TransferName) : string.Empty;
            }
            catch (Exception psqlEX)
            {
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlTableDefModelV20?.mstrTableName, psqlTableDefModelV20?.mguidID.ToString(), FieldListIndexV20.TransferName.ToString(), psqlEX), psqlEX, StatusMessageType.Generic);
            }
        }
        #endregion
    }
}
