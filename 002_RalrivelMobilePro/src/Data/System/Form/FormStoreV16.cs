/*
 * Adds a further read step to the form store's row initialization: after every V10 and V13 step
 * has run, BaseTable is read again from the current row. This runs for any FormModelV10, not only
 * FormModelV13, and it uses the V10 column index. The SQL and table come unchanged from
 * FormStoreV13.
 */
using System;
using System.Text;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Data.System.Form
{
    public class FormStoreV16 : FormStoreV13
    {
        #region Constructor

        /// <summary>
        /// The implicit base call runs FormStoreV13's constructor, which supplies the table name
        /// and the SQL.
        /// </summary>
        public FormStoreV16()
        {
            
        }

        #endregion




        #region Methods
        protected override void InitializeSqlFormModel(FormModelV10 psqlFormModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            // The base runs first, so the value read here replaces whatever BaseTable the earlier
            // steps assigned.
            base.InitializeSqlFormModel(psqlFormModelV10, psqlSqliteDataReader);

            InitializeSqlFormModelV16(psqlFormModelV10, psqlSqliteDataReader);
        }


        /// <summary>
        /// Reads the BaseTable column into the form model.
        /// </summary>
        /// <param name="psqlFormModelV10"></param>
        /// <param name="psqlSqliteDataReader"></param>
        private void InitializeSqlFormModelV16(FormModelV10 psqlFormModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            try
            {
                psqlFormModelV10.mstrBaseTable = psqlSqliteDataReader.GetString((int)FieldListIndexV10.BaseTable);

            }
            catch (Exception psqlEX)
            {
                // A failure is reported with the BaseTable column name, the form name and the form
                // ID, and the original exception is kept as the inner one.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlFormModelV10 != null ? psqlFormModelV10.mstrFormName : null,
                    psqlFormModelV10 != null ? psqlFormModelV10.mguidID.ToString() : null,
                    FieldListIndexV10.BaseTable.ToString(), psqlEX), psqlEX, StatusMessageType.Generic);
            }
        }

        #endregion
    }
}
