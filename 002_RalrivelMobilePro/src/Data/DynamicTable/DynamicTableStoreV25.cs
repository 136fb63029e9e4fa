/*
 * Adds a MOBILEPROONDEMANDSYNCDATETIME column to each table that MobileDBSchema lists with type
 * TABLE, as an upgrade step over the given transaction. Table names are collected into a list
 * first and the reader is closed before any table is altered. Each table is then checked and
 * altered on its own, and existing rows are filled with a fixed minimum date.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using System;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Data.DynamicTable
{
    public class DynamicTableStoreV25 : DynamicTableStoreV23
    {
        public DynamicTableStoreV25() : base()
        {
        }

        public static void UpgradeDynamicTablesToV25(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            /*
             * BEGIN CODE BLOCK:  WHEN MOBILEPRODBVERSION IS LESS THAN 25, ALTER ALL OF THE TABLES IN THE DYNAMIC TABLE TO CONTAIN THE MOBILEPROONDEMANDSYNCDATETIME FIELD!
             */
            List<String> carrstrTableNamesToAlterAndAddMobileProOnDemandSyncDateTime = new List<string>();

            // GET THE LIST OF TABLE NAMES TO ADD THE MOBILEPROONDEMANDSYNCDATETIME COLUMN
            using (var psqlMobileDBSchemaResultsdt = psqlMobileProSqliteTransactionV10.ExecuteDataReader(@"SELECT Name FROM MobileDBSchema WHERE TYPE = 'TABLE'"))
            {
                // All names are read before any ALTER runs, so the reader has been disposed by the
                // time the schema changes.
                while (psqlMobileDBSchemaResultsdt.Read())
                {
                    carrstrTableNamesToAlterAndAddMobileProOnDemandSyncDateTime.Add(psqlMobileDBSchemaResultsdt.GetString(0));
                }
            }

            SqliteSchemaUtilV10 psqlSqliteSchemaUtilV10 = new SqliteSchemaUtilV10();

            foreach (String strTableNameToAlterAndAddMobileProOnDemandSyncDateTime in carrstrTableNamesToAlterAndAddMobileProOnDemandSyncDateTime)
            {
                // A listed table that doesn't exist in the database is skipped, and so is one that
                // already has the column (checked under the base constant's name), which lets the
                // upgrade run again without a duplicate ALTER failing.
                if (
                        psqlSqliteSchemaUtilV10.TableExists(psqlMobileProSqliteTransactionV10, strTableNameToAlterAndAddMobileProOnDemandSyncDateTime) &&
                        !psqlSqliteSchemaUtilV10.ColumnExists(psqlMobileProSqliteTransactionV10, strTableNameToAlterAndAddMobileProOnDemandSyncDateTime, cstrTableFieldName_MobileProOnDemandSyncDateTime)
                    )
                {
                    // The column is added with the DATETIME default from SqliteSchemaUtilV10, then
                    // the UPDATE overwrites every existing row with the minimum SQL date constant
                    // bound to @MinDate; rows inserted later get the column default unless given a
                    // value. The table name is joined into the text, not bound as a parameter.
                    psqlMobileProSqliteTransactionV10.Execute(
                                                                "ALTER TABLE " + strTableNameToAlterAndAddMobileProOnDemandSyncDateTime + 
                                                                    " ADD MOBILEPROONDEMANDSYNCDATETIME STRING COLLATE NOCASE NOT NULL DEFAULT ('" + 
                                                                    SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) +
                                                                "'); UPDATE " + strTableNameToAlterAndAddMobileProOnDemandSyncDateTime + 
                                                                    " set MOBILEPROONDEMANDSYNCDATETIME = @MinDate;",
                                                                FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1
                                                            );
                }
            }
            /*
             * END CODE BLOCK:  WHEN MOBILEPRODBVERSION IS LESS THAN 25, ALTER ALL OF THE TABLES IN THE DYNAMIC TABLE TO CONTAIN THE MOBILEPROONDEMANDSYNCDATETIME FIELD!
             */
        }
    }
}
