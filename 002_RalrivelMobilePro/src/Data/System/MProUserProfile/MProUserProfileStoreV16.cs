/*
 * Extends the V15 user-profile store with a LastCalendarSyncDate column on the single
 * MProUserProfile row kept at ID 1. The constructor hands the base class the V16 select text and
 * insert column list, so base code that reads or writes the row carries the new column. Reading
 * runs the base populate method first and then fills the date from reader ordinal 10. Writing
 * builds the parameter list in V15 order and appends the date last, matching the column list. The
 * calendar helpers read, stamp or reset the date in the table and copy each write into the app's
 * in-memory profile model.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Data.System.MProUserProfile
{
    public class MProUserProfileStoreV16 : MProUserProfileStoreV15
    {
        //MProUserProfileStore Table Name and Column Definition=============================================================
        public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONSIXTEEN = "\r\n                "
          + "CREATE TABLE MProUserProfile (\r\n"
            + "                    ID                             INTEGER       PRIMARY KEY DEFAULT (1),\r\n"
            + "                    UserID                         VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''),\r\n"
            + "                    Password                       VARCHAR (300) NOT NULL,\r\n"
            + "                    EmployeeCode                   VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), \r\n"
            + "                    SessionInfoToken               TEXT          COLLATE NOCASE NOT NULL DEFAULT (''),\r\n"
            + "                    LastUserAuthenticationDate     STRING        COLLATE NOCASE DEFAULT ('"
              + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)
            + "'),\r\n"
            + "                    KBAccess                       VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), \r\n"
            + "                    UserType                       VARCHAR(30)   COLLATE NOCASE NOT NULL DEFAULT (''),\r\n"
            + "                    FPMobileGPSTracking            VARCHAR(30)   COLLATE NOCASE NOT NULL DEFAULT (''),\r\n"
            + "                    MobileGPSTrackingEnabled       INTEGER       NOT NULL DEFAULT (0),\r\n"
            + "                    LastCalendarSyncDate           STRING        COLLATE NOCASE DEFAULT ('"
              + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)
            + "')\r\n"
            + "                ) WITHOUT ROWID;\r\n"
            + "            ";

        /// <summary>
        /// Upgrade script for an existing table. The ALTER TABLE adds the column with the schema
        /// default, and the UPDATE that follows it in the same text writes that default value into
        /// every existing row. Both use the same GetDefaultColumnValue text as the create script,
        /// so upgraded and newly created tables start from the same value.
        /// </summary>
        public static string cstrUpgradeRalrivelServerConfigStoreToV1_16_1 = "ALTER TABLE MProUserProfile ADD COLUMN LastCalendarSyncDate STRING COLLATE NOCASE DEFAULT ('"
              + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)
     + "');"
    + "\r\n             "
    + "UPDATE MProUserProfile set LastCalendarSyncDate = '"
              + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)
              + "'"
;
        //MProUserProfileStore Table Name and Column Definition=============================================================

        protected enum FieldListIndex
        {
            /// <summary>
            /// These are ordinals into the reader row. Each number must equal the column's position
            /// in cstrSQLITESELECTRECORDCOLUMNSV16, because the readers below fetch by position,
            /// not by name.
            /// </summary>
            ID = 0,//INTEGER PRIMARY KEY
            UserID = 1,
            Password = 2,
            EmployeeCode = 3,
            SessionInfoToken = 4,
            LastUserAuthenticationDate = 5,
            KBAccess = 6,
            UserType = 7,
            FPMobileGPSTracking = 8,
            MobileGPSTrackingEnabled = 9,
            /// <summary>
            /// LastCalendarSyncDate is the eleventh name in the select list, so its ordinal is 10.
            /// Inserting a column ahead of it in the select would shift this value.
            /// </summary>
            LastCalendarSyncDate = 10
        }

        //MProUserProfileStore Select Queries
        //1) To select all fields within the MProUserProfile table==========================================================
        protected const string cstrSQLITESELECTRECORDCOLUMNSV16 = " ID, UserID, Password, EmployeeCode, SessionInfoToken, LastUserAuthenticationDate, KBAccess, UserType " +
                                                                  ", FPMobileGPSTracking, MobileGPSTrackingEnabled, LastCalendarSyncDate";

        /// <summary>
        /// This is the full-row select with no WHERE clause, and the default constructor passes it
        /// to the base class.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV16 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV16 +
                                                  " FROM MProUserProfile";
        //=======It is the responsibility of the calling method to append the appropriate WHERE clause====
        //1) To select all fields within the MMProUserProfile table==========================================================

        protected static readonly List<string> mlstSQLITEINSERTORUPDATECOLUMNSV16 = new List<string>(mlstSQLITEINSERTORUPDATECOLUMNSV15)
        {
            "LastCalendarSyncDate"
        };

        /// <summary>
        /// The column list is the V15 list copied with LastCalendarSyncDate appended. Its name
        /// order matches the order in which InitializeInsertOrUpdateParametersListV16 adds values.
        /// </summary>
        public MProUserProfileStoreV16() : base("MProUserProfile", cstrSQLITESELECTRECORDV16, mlstSQLITEINSERTORUPDATECOLUMNSV16)
        {
        }

        /// <summary>
        /// A derived store, as V17 does, can pass its own select text and longer column list here
        /// while keeping the V16 readers and writers.
        /// </summary>
        public MProUserProfileStoreV16(string pstrTableName, string pstrSQLSelectRecord, List<string> plstInsertOrUpdateColumns) : base(pstrTableName, pstrSQLSelectRecord, plstInsertOrUpdateColumns)
        {
            //Nothing to do
        }

        //MProUserProfileModelV10
        //Populate MProUserProfileModelV10 from Sqlite DataReader=====================================================================
        protected override void InitializeSqlMProUserProfileModel(MProUserProfileModelV10 psqlMProUserProfileModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            //Populate all MProUserProfileModelV15 values
            base.InitializeSqlMProUserProfileModel(psqlMProUserProfileModelV10, psqlSqliteDataReader);

            //Populate MProUserProfileModelV16
            if (psqlMProUserProfileModelV10 is MProUserProfileModelV16 psqlMProUserProfileModelV16)
            {
                // Only a MProUserProfileModelV16 or a derived model has the field to fill. An
                // older model type keeps just the values the base filled.
                InitializeSqlFormModel(psqlMProUserProfileModelV16, psqlSqliteDataReader);
            }
        }//InitializeSqlMProUserProfileModel

        /// <summary>
        /// Because this method is private, the V17 method of the same name does not replace it, and
        /// each level fills only its own fields.
        /// </summary>
        private void InitializeSqlFormModel(MProUserProfileModelV16 psqlMProUserProfileModelV16, SqliteDataReader psqlSqliteDataReader)
        {
            try
            {
                // The date is read from the STRING column at ordinal 10. A value GetDateTime can't
                // convert throws here and is rewrapped below.
                psqlMProUserProfileModelV16.mdatLastCalendarSyncDate = psqlSqliteDataReader.GetDateTime((int)FieldListIndex.LastCalendarSyncDate);
            }
            catch (Exception pExCaughtException)
            {
                // The message carries the user ID when the model is set and the field name
                // LastCalendarSyncDate. The original exception stays as the inner exception.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlMProUserProfileModelV16?.mstrUserID, null, FieldListIndex.LastCalendarSyncDate.ToString(), pExCaughtException), pExCaughtException, StatusMessageType.Generic);
            }
        }//InitializeSqlFormModel
        //Populate MProUserProfileModelV10 from Sqlite DataReader=====================================================================

        //InsertOrUpdate MProUserProfileModelV10 ==================================================================
        public override int InsertOrUpdate(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MProUserProfileModelV10 psqlMProUserProfileModelV10)
        {
            List<object> lstInsertOrUpdateParameters = new List<object>();
            // The cast throws for a model that is not a MProUserProfileModelV16, so this override
            // writes only V16 or later models.
            InitializeInsertOrUpdateParametersListV16((MProUserProfileModelV16)psqlMProUserProfileModelV10, lstInsertOrUpdateParameters);
            // This hands the ordered values to the base overload, which pairs them with the column
            // list given in the constructor, so the two must agree in order and count.
            return InsertOrUpdate(psqlFPSqliteTransactionV10, lstInsertOrUpdateParameters);
        }//InsertOrUpdate

        protected void InitializeInsertOrUpdateParametersListV16(MProUserProfileModelV16 psqlMProUserProfileModelV16, List<object> plstInsertOrUpdateParameters)
        {
            // V15 values go first so their positions match the V15 names at the front of the
            // column list, and the date follows as the last V16 value.
            InitializeInsertOrUpdateParametersListV15(psqlMProUserProfileModelV16, plstInsertOrUpdateParameters);
            plstInsertOrUpdateParameters.Add(psqlMProUserProfileModelV16.mdatLastCalendarSyncDate);
        }//InitializeInsertOrUpdateParametersListV16
        //InsertOrUpdate MProUserProfileModelV10 ==================================================================

        //Last calendar sync date
        public DateTime GetLastCalendarSyncDate(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            // This reads the one profile row at ID 1. SQLite table names are not case sensitive,
            // so MPROUserProfile names the same MProUserProfile table.
            return psqlFPSqliteConnectionV10.ExecuteScalar<DateTime>(
              "SELECT LastCalendarSyncDate FROM MPROUserProfile WHERE ID=1"
            );
        }//GetLastCalendarSyncDate

        //Last calendar sync date
        public void SetLastCalendarSyncDateToCurrentDateTime(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // One local-time value is taken once and used for both the row and the in-memory
            // model, so the two hold the same instant and readers of MobileProApp.Instance need
            // not reload the row.
            DateTime datSetDateTime = DateTime.Now;
            psqlMobileProSqliteTransactionV10.Execute(
              "Update MPROUserProfile SET LastCalendarSyncDate = @LastCalendarSyncDate WHERE ID=1"
              , datSetDateTime
              );

            //Update in memory
            MobileProApp.Instance.MProUserProfileModelV16.mdatLastCalendarSyncDate = datSetDateTime;

        }//SetLastCalendarSyncDateToCurrentDateTime

        /// <summary>
        /// This undoes the stamp. The row gets the schema default text, while the in-memory model
        /// gets FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1 rather than a value read back from
        /// the row.
        /// </summary>
        public void ResetLastCalendarSyncDateTime(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // The same default text the create script uses is written, returning the column to the
            // value a new row gets.
            psqlMobileProSqliteTransactionV10.Execute(
              "Update MPROUserProfile SET LastCalendarSyncDate = @LastCalendarSyncDate WHERE ID=1"
              , SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)
              );

            //Update in memory
            MobileProApp.Instance.MProUserProfileModelV16.mdatLastCalendarSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

        }//ResetLastCalendarSyncDateTime

    }//MProUserProfileStoreV16
}//namespace
