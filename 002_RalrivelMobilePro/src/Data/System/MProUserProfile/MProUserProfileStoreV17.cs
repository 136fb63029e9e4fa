/*
 * Extends the V16 store with four columns: ProfileCreateDate,
 * MinAppVersionDeadlineLastReminderDate, FENREBEXSequenceNumber and
 * UserProfileMobileDeviceRecordID. They sit at ordinals 11 to 14, after the V16 columns, so the
 * V16 reader, which uses its own FieldListIndex, still finds its columns in the V17 select.
 * Reading and writing chain up through V16 first and then handle the new fields. The sequence
 * number is loaded from the row but changed only through its own methods. Every helper addresses
 * the single row at ID 1, and each setter except UpdateExistingMProUserProfileDate also copies its
 * value into MobileProApp.Instance's V17 profile model.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Data.System.MProUserProfile
{
    /// <summary>
    /// V17 adds ProfileCreateDate, MinAppVersionDeadlineLastReminderDate, FENREBEXSequenceNumber and
    /// UserProfileMobileDeviceRecordID on top of the V16 columns.
    /// </summary>
    public class MProUserProfileStoreV17 : MProUserProfileStoreV16
    {
        private const string cstrSQLITESELECTRECORD = "SELECT ID, UserID, Password, EmployeeCode, SessionInfoToken, LastUserAuthenticationDate, KBAccess, UserType, \r\n                "
            + "FPMobileGPSTracking, MobileGPSTrackingEnabled, LastCalendarSyncDate, ProfileCreateDate, MinAppVersionDeadlineLastReminderDate, FENREBEXSequenceNumber,\r\n                "
            + "UserProfileMobileDeviceRecordID\r\n                "
            + "FROM MProUserProfile";

        private const string cstrSQLITEINSERTORREPLACERECORD = "\r\n                "
               + "INSERT OR REPLACE INTO MProUserProfile (ID, UserID, Password, EmployeeCode, SessionInfoToken, LastUserAuthenticationDate, KBAccess, UserType, \r\n                    "
               + "FPMobileGPSTracking, MobileGPSTrackingEnabled, LastCalendarSyncDate,\r\n                    "
               + "ProfileCreateDate, MinAppVersionDeadlineLastReminderDate,\r\n                    "
               + "UserProfileMobileDeviceRecordID) \r\n                "
               + "VALUES (@ID, @UserID, @Password, @EmployeeCode, @SessionInfoToken, @LastUserAuthenticationDate, @KBAccess, @UserType, \r\n                    "
               + "@FPMobileGPSTracking, @MobileGPSTrackingEnabled, @LastCalendarSyncDate,\r\n                    "
               + "@ProfileCreateDate, @MinAppVersionDeadlineLastReminderDate,\r\n                    "
               + "@UserProfileMobileDeviceRecordID);\r\n            ";


        //MProUserProfileStore Table Name and Column Definition=============================================================
        public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONSEVENTEEN = "\r\n                "
            + "CREATE TABLE MProUserProfile (\r\n                    "
            + "ID                             INTEGER       PRIMARY KEY DEFAULT (1),\r\n                    "
            + "UserID                         VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''),\r\n                    "
            + "Password                       VARCHAR (300) NOT NULL,\r\n                    "
            + "EmployeeCode                   VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), \r\n                    "
            + "SessionInfoToken               TEXT          COLLATE NOCASE NOT NULL DEFAULT (''),\r\n                    "
            + "LastUserAuthenticationDate     STRING        COLLATE NOCASE DEFAULT ('"
            + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + "'),\r\n                    "
            + "KBAccess                       VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), \r\n                    "
            + "UserType                       VARCHAR(30)   COLLATE NOCASE NOT NULL DEFAULT (''),\r\n                    "
            + "FPMobileGPSTracking            VARCHAR(30)   COLLATE NOCASE NOT NULL DEFAULT (''),\r\n                    "
            + "MobileGPSTrackingEnabled       INTEGER       NOT NULL DEFAULT (0),\r\n                    "
            + "LastCalendarSyncDate           STRING        COLLATE NOCASE DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + "'),\r\n                    "
            + "ProfileCreateDate              STRING        COLLATE NOCASE DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + "'),\r\n                    "
            + "MinAppVersionDeadlineLastReminderDate STRING        COLLATE NOCASE DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + "'),\r\n                    "
            + "FENREBEXSequenceNumber            INTEGER       NOT NULL DEFAULT (0),\r\n                    "
            + "UserProfileMobileDeviceRecordID VARCHAR (40)  COLLATE NOCASE NOT NULL DEFAULT ('')\r\n                "
            + ") WITHOUT ROWID;\r\n            ";

        //MProUserProfileStore Table Name and Column Definition=============================================================

        protected enum FieldListIndex
        {
            /// <summary>
            /// This enum hides the V16 one for code in this class. Ordinals 0 to 10 repeat the V16
            /// values, so the V16 reader still finds LastCalendarSyncDate at position 10 of the V17
            /// select.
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
            LastCalendarSyncDate = 10,
            ProfileCreateDate = 11,
            MinAppVersionDeadlineLastReminderDate = 12,
            FENREBEXSequenceNumber = 13,
            /// <summary>
            /// Each value equals the column's position in cstrSQLITESELECTRECORDCOLUMNSV17. For
            /// example, UserProfileMobileDeviceRecordID is the fifteenth name, so its ordinal is
            /// 14.
            /// </summary>
            UserProfileMobileDeviceRecordID = 14
        }

        //MProUserProfileStore Select Queries
        //1) To select all fields within the MProUserProfile table==========================================================
        protected const string cstrSQLITESELECTRECORDCOLUMNSV17 = " ID, UserID, Password, EmployeeCode, SessionInfoToken, LastUserAuthenticationDate, KBAccess, UserType " +
                                                                  ", FPMobileGPSTracking, MobileGPSTrackingEnabled, LastCalendarSyncDate, ProfileCreateDate, MinAppVersionDeadlineLastReminderDate, FENREBEXSequenceNumber" +
                                                                  ", UserProfileMobileDeviceRecordID";

        /// <summary>
        /// The default constructor passes this select down the chain. It has no WHERE clause.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV17 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV17 +
                                                  " FROM MProUserProfile";
        //=======It is the responsibility of the calling method to append the appropriate WHERE clause====
        //1) To select all fields within the MMProUserProfile table==========================================================

        protected static readonly List<string> mlstSQLITEINSERTORUPDATECOLUMNSV17 = new List<string>(mlstSQLITEINSERTORUPDATECOLUMNSV16)
        {
            "ProfileCreateDate",
            "MinAppVersionDeadlineLastReminderDate",
            "UserProfileMobileDeviceRecordID"
        };

        /// <summary>
        /// The column list is the V16 list plus three names. FENREBEXSequenceNumber is not in it, so
        /// InsertOrUpdate never writes that column. Only the sequence methods below change it.
        /// </summary>
        public MProUserProfileStoreV17() : base("MProUserProfile", cstrSQLITESELECTRECORDV17, mlstSQLITEINSERTORUPDATECOLUMNSV17)
        {
        }

        /// <summary>
        /// A derived store can supply its own select text and column list here and still inherit
        /// the V17 readers and writers.
        /// </summary>
        public MProUserProfileStoreV17(string pstrTableName, string pstrSQLSelectRecord, List<string> plstInsertOrUpdateColumns) : base(pstrTableName, pstrSQLSelectRecord, plstInsertOrUpdateColumns)
        {
            //Nothing to do
        }

        /// <summary>
        /// The V16 chain runs first, and then the device record ID is copied from the server
        /// result.
        /// </summary>
        public override void PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(MProUserProfileModelV10 pfptMProUserProfileModelV10, RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerLoginResult)
        {
            base.PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(pfptMProUserProfileModelV10, pfptRalrivelServerLoginResult);

            // Both the model and the server result must be V17 types. If either is older, the
            // device record ID keeps whatever value it already had.
            if (pfptMProUserProfileModelV10 is MProUserProfileModelV17 pfptMProUserProfileModelV17
                && pfptRalrivelServerLoginResult is RalrivelServerAuthenticateUserResultV17 pfptRalrivelServerAccountActivatedResultV17
                )
            {
                pfptMProUserProfileModelV17.mstrUserProfileMobileDeviceRecordID = pfptRalrivelServerAccountActivatedResultV17.UserProfileMobileDeviceRecordID;
            }
        }

        //MProUserProfileModelV17
        //Populate MProUserProfileModelV10 from Sqlite DataReader=====================================================================
        protected override void InitializeSqlMProUserProfileModel(MProUserProfileModelV10 psqlMProUserProfileModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            //Populate all MProUserProfileModelV16 values
            base.InitializeSqlMProUserProfileModel(psqlMProUserProfileModelV10, psqlSqliteDataReader);

            //Populate MProUserProfileModelV17
            if (psqlMProUserProfileModelV10 is MProUserProfileModelV17 psqlMProUserProfileModelV17)
            {
                // This runs after the V16 fill, so columns 0 to 10 are already set before ordinals
                // 11 to 14 are read.
                InitializeSqlFormModel(psqlMProUserProfileModelV17, psqlSqliteDataReader);
            }
        }//InitializeSqlMProUserProfileModel

        private void InitializeSqlFormModel(MProUserProfileModelV17 psqlMProUserProfileModelV17, SqliteDataReader psqlSqliteDataReader)
        {
            // This records which column is being read. Each read below stores its enum value here
            // just before the call, so when a read throws, the catch still knows the failing
            // column. For example, if GetInt32 at ordinal 13 fails, the message names
            // FENREBEXSequenceNumber.
            FieldListIndex? intFieldListIndex = null;
            try
            {
                // Both dates come from STRING columns (ordinals 11 and 12) through GetDateTime, as
                // the V16 date does.
                psqlMProUserProfileModelV17.mdatProfileCreateDate = psqlSqliteDataReader.GetDateTime((int)(intFieldListIndex = FieldListIndex.ProfileCreateDate));
                psqlMProUserProfileModelV17.mdatMinAppVersionDeadlineLastReminderDate = psqlSqliteDataReader.GetDateTime((int)(intFieldListIndex = FieldListIndex.MinAppVersionDeadlineLastReminderDate));
                // The sequence number is loaded into the model even though InsertOrUpdate never
                // writes it back.
                psqlMProUserProfileModelV17.mintFENREBEXSequenceNumber = psqlSqliteDataReader.GetInt32((int)(intFieldListIndex = FieldListIndex.FENREBEXSequenceNumber));
                // The create script declares this column NOT NULL with an empty-string default, so
                // a row built from that script reads back an empty string here.
                psqlMProUserProfileModelV17.mstrUserProfileMobileDeviceRecordID = psqlSqliteDataReader.GetString((int)(intFieldListIndex = FieldListIndex.UserProfileMobileDeviceRecordID));
            }
            catch (Exception pExCaughtException)
            {
                // ToString on the nullable enum gives the member name, such as ProfileCreateDate.
                // The original exception stays as the inner exception.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlMProUserProfileModelV17?.mstrUserID, null, intFieldListIndex.HasValue ? intFieldListIndex.ToString() : null, pExCaughtException), pExCaughtException, StatusMessageType.Generic);
            }
        }//InitializeSqlFormModel
        //Populate MProUserProfileModelV17 from Sqlite DataReader=====================================================================

        //InsertOrUpdate MProUserProfileModelV17 ==================================================================
        public override int InsertOrUpdate(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MProUserProfileModelV10 psqlMProUserProfileModelV10)
        {
            List<object> lstInsertOrUpdateParameters = new List<object>();
            // The cast throws for a V16 or older model, so this override accepts only V17 models.
            InitializeInsertOrUpdateParametersListV17((MProUserProfileModelV17)psqlMProUserProfileModelV10, lstInsertOrUpdateParameters);
            // The parameter list and the constructor's column list both end with the same three
            // V17 names in the same order, so each value meets its column.
            return InsertOrUpdate(psqlFPSqliteTransactionV10, lstInsertOrUpdateParameters);
        }//InsertOrUpdate

        /// <summary>
        /// The V16 chain runs first, adding the V15 values and then LastCalendarSyncDate. The three
        /// V17 values follow in column-list order. The method is protected so a derived store can
        /// extend the same list.
        /// </summary>
        protected void InitializeInsertOrUpdateParametersListV17(MProUserProfileModelV17 psqlMProUserProfileModelV17, List<object> plstInsertOrUpdateParameters)
        {
            InitializeInsertOrUpdateParametersListV16(psqlMProUserProfileModelV17, plstInsertOrUpdateParameters);
            plstInsertOrUpdateParameters.Add(psqlMProUserProfileModelV17.mdatProfileCreateDate);
            plstInsertOrUpdateParameters.Add(psqlMProUserProfileModelV17.mdatMinAppVersionDeadlineLastReminderDate);
            plstInsertOrUpdateParameters.Add(psqlMProUserProfileModelV17.mstrUserProfileMobileDeviceRecordID);
        }//InitializeInsertOrUpdateParametersListV17
        //InitializeInsertOrUpdateParametersListV17 MProUserProfileModelV17 ==================================================================

        //FENREBEXSequenceNumber
        public int GetFENREBEXSequenceNumber(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // Unlike the date getters, this reads through a transaction, as the sequence setters
            // below do.
            return psqlMobileProSqliteTransactionV10.ExecuteScalar<int>(
             "SELECT FENREBEXSequenceNumber FROM MPROUserProfile WHERE ID=1"
           );
        }//GetFENREBEXSequenceNumber

        /// <summary>
        /// The read and write happen inside one transaction. The current value is fetched, advanced
        /// and stored, and the in-memory model gets the stored value.
        /// </summary>
        public void IncrementFENREBEXSequenceNumber(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // For example, a stored 41 becomes 42. At int.MaxValue the next value is 0 instead of
            // going past the top of the int range.
            int intLastFENREBEXSequenceNumber = psqlMobileProSqliteTransactionV10.ExecuteScalar<int>(
         "SELECT FENREBEXSequenceNumber FROM MPROUserProfile WHERE ID=1"
       );

            //integer fields cannot be null to it has to be 0 if not set and incremented to 1 if not set
            int intNewFENREBEXSequenceNumber = intLastFENREBEXSequenceNumber >= int.MaxValue
                ? 0
                : ++intLastFENREBEXSequenceNumber;

            // The new number is written to the single profile row before the in-memory copy is
            // changed.
            psqlMobileProSqliteTransactionV10.Execute(
                "Update MPROUserProfile SET FENREBEXSequenceNumber = @intFENREBEXSequenceNumber WHERE ID=1"
                , intNewFENREBEXSequenceNumber
                );

            //Update in memory
            MobileProApp.Instance.MProUserProfileModelV17.mintFENREBEXSequenceNumber = intNewFENREBEXSequenceNumber;
        }//IncrementFENREBEXSequenceNumber

        /// <summary>
        /// This sets the number directly to the caller's value, with no range or ordering check,
        /// and then copies it into memory.
        /// </summary>
        public void UpdateFENREBEXSequenceNumber(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, int pintSequenceNumber)
        {
            psqlMobileProSqliteTransactionV10.Execute(
              "Update MPROUserProfile SET FENREBEXSequenceNumber = @intFENREBEXSequenceNumber WHERE ID=1"
              , pintSequenceNumber
              );

            //Update in memory
            MobileProApp.Instance.MProUserProfileModelV17.mintFENREBEXSequenceNumber = pintSequenceNumber;
        }

        //Profile create date
        public DateTime GetProfileCreateDate(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            // The profile row's creation date is read through a connection, not a transaction.
            return psqlFPSqliteConnectionV10.ExecuteScalar<DateTime>(
              "SELECT ProfileCreateDate FROM MPROUserProfile WHERE ID=1"
            );
        }//GetProfileCreateDate

        //MinAppVersionDeadlineLastReminderDate
        public override DateTime GetMinAppVersionDeadlineLastReminderDate(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            // This override reads the V17 column from the ID 1 row.
            return psqlFPSqliteConnectionV10.ExecuteScalar<DateTime>(
              "SELECT MinAppVersionDeadlineLastReminderDate FROM MPROUserProfile WHERE ID=1"
            );
        }//GetMinAppVersionDeadlineLastReminderDate

        public override void SetMinAppVersionDeadlineLastReminderDateToCurrentDateTime(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // DateTime.Now is taken once as local time and used for both the row and the in-memory
            // model.
            DateTime datSetDateTime = DateTime.Now;
            psqlMobileProSqliteTransactionV10.Execute(
              "UPDATE MPROUserProfile SET MinAppVersionDeadlineLastReminderDate = @MinAppVersionDeadlineLastReminderDate WHERE ID=1"
              , datSetDateTime
              );

            //Update in memory
            MobileProApp.Instance.MProUserProfileModelV17.mdatMinAppVersionDeadlineLastReminderDate = datSetDateTime;
        }//SetMinAppVersionDeadlineLastReminderDateToCurrentDateTime

        /// <summary>
        /// This sets ProfileCreateDate on the row from the active client profile's folder. The
        /// in-memory model is not changed.
        /// </summary>
        public void UpdateExistingMProUserProfileDate(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            //Update to existing client profile creation time
            DateTime datProfileCreateDate = DateTime.UtcNow; //should be set already but as default
            // Without an active client profile, the current UTC time taken above is written
            // instead.
            if (MobileProApp.Instance.HasActiveClientProfile())
            {
                // The global:: prefix is needed because this namespace contains a System segment,
                // so a bare System.IO would resolve to Ralrivel.MobilePro.Data.System.IO. The root
                // folder's creation time is read in UTC.
                datProfileCreateDate = global::System.IO.Directory.GetCreationTimeUtc(MobileProApp.Instance.mfptClientProfileHelperAPI.GetActiveClientProfileRootPath());
            }

            // This value is UTC, whereas the reminder and calendar setters write local
            // DateTime.Now values.
            psqlMobileProSqliteTransactionV10.Execute(
              "UPDATE MPROUserProfile SET ProfileCreateDate = @ProfileCreateDate WHERE ID=1"
              , datProfileCreateDate
              );
        }//UpdateExistingMProUserProfileDate

    }//MProUserProfileStoreV17
}//namespace
