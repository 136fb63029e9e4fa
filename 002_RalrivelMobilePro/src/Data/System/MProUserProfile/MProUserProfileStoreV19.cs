/*
 * Stores and loads the single user-profile row at version 19, adding a RalrivelVersion column to
 * the V17 layout. The constructors pass the V19 select statement and insert column list to the V17
 * base. On read, the base fills the older fields, then InitializeSqlFormModel reads the later
 * columns by ordinal. On write, parameters are built in V17 order with RalrivelVersion appended,
 * so they line up by position with the column list. Three things must stay in step: the select
 * column order with FieldListIndex, and the insert column list with the parameter list.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;

namespace  Ralrivel.MobilePro.Data.System.MProUserProfile
{
	/// <summary>
	/// Adds RalrivelVersion handling on top of the V17 store and relies on the V17 base for every
	/// earlier column.
	/// </summary>
	public class MProUserProfileStoreV19 : MProUserProfileStoreV17
	{
        #region Construction

        /// <summary>
        /// Column order here fixes the reader ordinals in FieldListIndex; RalrivelVersion is the
        /// sixteenth column, ordinal 15. Inserting or moving a column shifts every later ordinal
        /// and must be mirrored in the enum.
        /// </summary>
        protected const  string cstrSQLITESELECTRECORDCOLUMNSV19 = " " + "ID, UserID, Password, EmployeeCode, SessionInfoToken, LastUserAuthenticationDate, KBAccess, UserType " +
                                                                             ", FPMobileGPSTracking, MobileGPSTrackingEnabled, " +
                                                                             "LastCalendarSyncDate, ProfileCreateDate, MinAppVersionDeadlineLastReminderDate, FENREBEXSequenceNumber, " +
                                                                             "UserProfileMobileDeviceRecordID, RalrivelVersion";

        /// <summary>
        /// Has no WHERE clause, so it selects every row of the table. The string goes to the base
        /// constructor together with the V19 column list.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV19 =
            "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV19 + " FROM MProUserProfile";


        /// <summary>
        /// ID defaults to 1 and is the primary key of a WITHOUT ROWID table, so the table holds one
        /// profile row at ID 1, which GetRalrivelVersion reads. Date columns default to the schema
        /// utility's DATETIME default value.
        /// </summary>
        public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONNINETEEN =
          @"
                CREATE TABLE MProUserProfile (
                    ID                             INTEGER       PRIMARY KEY DEFAULT (1),
                    UserID                         VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''),
                    Password                       VARCHAR (300) NOT NULL,
                    EmployeeCode                   VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), 
                    SessionInfoToken               TEXT          COLLATE NOCASE NOT NULL DEFAULT (''),
                    LastUserAuthenticationDate     STRING        COLLATE NOCASE DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                    KBAccess                       VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), 
                    UserType                       VARCHAR (30)  COLLATE NOCASE NOT NULL DEFAULT (''),
                    FPMobileGPSTracking            VARCHAR (30)  COLLATE NOCASE NOT NULL DEFAULT (''),
                    MobileGPSTrackingEnabled       INTEGER       NOT NULL DEFAULT (0),
                    LastCalendarSyncDate           STRING        COLLATE NOCASE DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                    ProfileCreateDate              STRING        COLLATE NOCASE DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                    MinAppVersionDeadlineLastReminderDate STRING COLLATE NOCASE DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                    FENREBEXSequenceNumber            INTEGER       NOT NULL DEFAULT (0),
                    UserProfileMobileDeviceRecordID VARCHAR (40) COLLATE NOCASE NOT NULL DEFAULT (''),
                    RalrivelVersion              VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT ('')
                ) WITHOUT ROWID;
            ";

        /// <summary>
        /// Copies the V17 column list and appends RalrivelVersion, so its position must match the
        /// last value added in InitializeInsertOrUpdateParametersListV19; parameters are bound by
        /// position against this list.
        /// </summary>
        protected static readonly List<string> mlstSQLITEINSERTORUPDATECOLUMNSV19 =
            new List<string>(mlstSQLITEINSERTORUPDATECOLUMNSV17)
            {
                "RalrivelVersion"
            };

        /// <summary>
        /// Binds the fixed table name "MProUserProfile" to the V19 select and column list. The
        /// overload below lets a derived store supply its own table and statements.
        /// </summary>
        public MProUserProfileStoreV19()
			: base("MProUserProfile", cstrSQLITESELECTRECORDV19, mlstSQLITEINSERTORUPDATECOLUMNSV19)
		{
		}

		/// <summary>
		/// Allows derived stores to use a specific table name.
		/// </summary>
		/// <param name="pstrTableName"></param>
		/// <param name="pstrSQLSelectRecord"></param>
		/// <param name="plstInsertOrUpdateColumns"></param>
		public MProUserProfileStoreV19(string pstrTableName,
			string pstrSQLSelectRecord,
			List<string> plstInsertOrUpdateColumns)
			: base(pstrTableName, pstrSQLSelectRecord, plstInsertOrUpdateColumns)
		{
		}
        #endregion
        /// <summary>
        /// Base fields are filled first; RalrivelVersion is copied only when both the model and the
        /// server result are V19 types, otherwise it is left untouched.
        /// </summary>
        public override void PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(MProUserProfileModelV10 pfptMProUserProfileModelV10, RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerLoginResult)
        {
            // Runs before the V19 step, so every field from earlier versions is already set when
            // RalrivelVersion is copied.
            base.PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(pfptMProUserProfileModelV10, pfptRalrivelServerLoginResult);
            // Both type checks must pass before the two casts on the next line run. A V19 model
            // paired with an older login result therefore raises no cast exception.
            if (pfptMProUserProfileModelV10 is MProUserProfileModelV19 && pfptRalrivelServerLoginResult is RalrivelServerAuthenticateUserResultV19)
            {
                ((MProUserProfileModelV19)pfptMProUserProfileModelV10).mstrRalrivelVersion = ((RalrivelServerAuthenticateUserResultV19)pfptRalrivelServerLoginResult).RalrivelVersion;
            }
        }

        /// <summary>
        /// Called with the reader already on a row. It layers the V19 columns over whatever the
        /// base reads.
        /// </summary>
        protected override void InitializeSqlMProUserProfileModel(MProUserProfileModelV10 psqlMProUserProfileModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            // The base reads the earlier columns by its own ordinals, which must agree with the
            // select column order above.
            base.InitializeSqlMProUserProfileModel(psqlMProUserProfileModelV10, psqlSqliteDataReader);

            // A model of an older version skips the V19 reads, so its extra fields keep their
            // defaults.
            if (psqlMProUserProfileModelV10 is MProUserProfileModelV19)
            {
                InitializeSqlFormModel((MProUserProfileModelV19)psqlMProUserProfileModelV10, psqlSqliteDataReader);
            }
        }

        /// <summary>
        /// Reads four columns by FieldListIndex ordinal: RalrivelVersion (15),
        /// MinAppVersionDeadlineLastReminderDate (12), FENREBEXSequenceNumber (13) and
        /// UserProfileMobileDeviceRecordID (14).
        /// </summary>
        private void InitializeSqlFormModel(MProUserProfileModelV19 psqlMProUserProfileModelV19, SqliteDataReader psqlSqliteDataReader)
        {
            // Records which column is being read so that a failure can name it. It stays null only
            // if an exception comes before the first read.
            FieldListIndex? enmFieldListIndex = null;

            // Any reader failure, such as a type conversion on one column, is caught below and
            // rethrown with context.
            try
            {
                // The assignment inside the cast sets the tracker before GetString runs. If
                // reading ordinal 15 throws, the tracker already holds RalrivelVersion.
                psqlMProUserProfileModelV19.mstrRalrivelVersion = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.RalrivelVersion).Value);
                // GetDateTime converts the stored STRING value, which the schema defaults to the
                // DATETIME default from the schema utility.
                psqlMProUserProfileModelV19.mdatMinAppVersionDeadlineLastReminderDate = psqlSqliteDataReader.GetDateTime((int)(enmFieldListIndex = FieldListIndex.MinAppVersionDeadlineLastReminderDate).Value);

                // MobileGPSTrackingEnabled and this INTEGER column default to 0, so a row inserted
                // with defaults reads back as 0 here.
                psqlMProUserProfileModelV19.mintFENREBEXSequenceNumber = psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.FENREBEXSequenceNumber).Value);
                psqlMProUserProfileModelV19.mstrUserProfileMobileDeviceRecordID = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.UserProfileMobileDeviceRecordID).Value);
            }
            catch (Exception psqlException)
            {
                // Wraps the failure with the model's user ID and the tracked column name. ToString
                // on the nullable gives the enum name, for example "FENREBEXSequenceNumber". The
                // original exception is kept as the inner exception.
                throw new MobileProException(
                    FormatFetchDataExceptionMessage(psqlMProUserProfileModelV19?.mstrUserID, null, enmFieldListIndex.HasValue ? enmFieldListIndex.ToString() : null, psqlException),
                    psqlException,
                    StatusMessageType.Generic,
                    MobileProExceptionDisplayType.DEFAULT
                );
            }
        }


        #region public accessors

        /// <summary>
        /// Casts the model to V19 without a type check, so callers must pass a
        /// MProUserProfileModelV19; any other type throws InvalidCastException here.
        /// </summary>
        public override int InsertOrUpdate(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MProUserProfileModelV10 psqlMProUserProfileModelV10)
        {
            // A fresh list is built on each call, so no values carry over between inserts.
            List<object> pstrInsertOrUpdateParameters = new List<object>();
            InitializeInsertOrUpdateParametersListV19((MProUserProfileModelV19)psqlMProUserProfileModelV10, pstrInsertOrUpdateParameters);

            // Hands the positional values to the list-taking InsertOrUpdate overload, which pairs
            // them with mlstSQLITEINSERTORUPDATECOLUMNSV19.
            return InsertOrUpdate(psqlFPSqliteTransactionV10, pstrInsertOrUpdateParameters);
        }

        /// <summary>
        /// Protected, so a derived store can call it and then append its own values after
        /// RalrivelVersion.
        /// </summary>
        protected void InitializeInsertOrUpdateParametersListV19(MProUserProfileModelV19 psqlMProUserProfileModelV19, List<object> plstInsertOrUpdateParameters)
        {
            // Base parameters are added first so values line up with
            // mlstSQLITEINSERTORUPDATECOLUMNSV19, which ends in RalrivelVersion.
            InitializeInsertOrUpdateParametersListV17(psqlMProUserProfileModelV19, plstInsertOrUpdateParameters);
            plstInsertOrUpdateParameters.Add(psqlMProUserProfileModelV19.mstrRalrivelVersion);
        }

        /// <summary>
        /// Used to retrieve the current Ralrivel Version stored in the MProUserProfile table.
        /// </summary>
        /// <returns>Returns the current local Ralrivel Version as a string.</returns>
        public override string GetRalrivelVersion(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // SQLite matches table names without regard to case, so MPROUserProfile resolves to
            // MProUserProfile. Only the row with ID 1 is read.
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT RalrivelVersion FROM MPROUserProfile WHERE ID=1");
        }
        #endregion
        /// <summary>
        /// Ordinals match cstrSQLITESELECTRECORDCOLUMNSV19 position by position. Any change to that
        /// select must be mirrored here.
        /// </summary>
        protected enum FieldListIndex
        {
            /// <summary>
            /// Ordinal 0 is the first selected column. The enum counts from zero like
            /// SqliteDataReader ordinals.
            /// </summary>
            ID = 0,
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
            UserProfileMobileDeviceRecordID = 14,
            /// <summary>
            /// Last ordinal, 15, for the sixteenth and final selected column.
            /// </summary>
            RalrivelVersion = 15,
        }
    }
}
