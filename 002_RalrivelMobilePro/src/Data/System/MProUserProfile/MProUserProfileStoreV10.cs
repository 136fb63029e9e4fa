/*
 * Keeps the signed-in user's profile as a single row, with ID 1, in a SQLite table. The populate
 * methods copy login and server-authentication results into a model. Fetch reads that row back
 * column by column. InsertOrUpdate writes the model with an UPDATE or an INSERT, depending on
 * whether the row already exists. Reading relies on the select column string and FieldListIndex
 * listing columns in the same order, and writing relies on the parameter list and the
 * insert/update column list sharing one order. Virtual members and the list-taking constructor let
 * a derived store add columns without rewriting the SQL builders.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Microsoft.Data.Sqlite;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Pages;

namespace Ralrivel.MobilePro.Data.System.MProUserProfile
{
  /// <summary>
  /// Store for the one-row profile table; derived versions pass longer select strings and column
  /// lists through the second constructor.
  /// </summary>
  public class MProUserProfileStoreV10 : StaticSqliteStoreV10
  {
    public const string cstrTABLENAME = "MProUserProfile";

    #region SQL

    /// <summary>
    /// Schema for the first mobile version. ID defaults to 1 and is never written by
    /// InsertOrUpdate, so an INSERT always creates the row with ID 1 and the table holds at most
    /// one profile. Password is NOT NULL with no default, so every insert must supply it.
    /// </summary>
    public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE =
      $@"
                CREATE TABLE MProUserProfile (
                    ID                             INTEGER       PRIMARY KEY DEFAULT (1),
                    UserID                         VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''),
                    Password                       VARCHAR (300) NOT NULL,
                    EmployeeCode                   VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), 
                    SessionInfoToken               TEXT          COLLATE NOCASE NOT NULL DEFAULT (''),
                    LastUserAuthenticationDate     STRING        COLLATE NOCASE DEFAULT ('{SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)}'),
                    KBAccess                       VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), 
                    UserType                       VARCHAR(30)   COLLATE NOCASE NOT NULL DEFAULT ('')
                ) WITHOUT ROWID;
            ";

    /// <summary>
    /// Column order here defines the reader ordinals used by FieldListIndex; inserting or
    /// reordering a column shifts every index after it and breaks
    /// InitializeSqlMProUserProfileModel.
    /// </summary>
    protected const string cstrSQLITESELECTRECORDCOLUMNSV10 =
      " ID, UserID, Password, EmployeeCode, SessionInfoToken, LastUserAuthenticationDate, KBAccess, UserType ";

    private const string cstrSQLITESELECTRECORDV10 =
      "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV10 +
      " FROM " + cstrTABLENAME;

    /// <summary>
    /// Columns written by InsertOrUpdate, without ID. Their order must match the order in which
    /// InitializeInsertOrUpdateParametersListV10 adds values.
    /// </summary>
    protected static readonly List<string> mlstSQLITEINSERTORUPDATECOLUMNSV10 = new List<string>()
    {
      "UserID", "Password", "EmployeeCode", "SessionInfoToken", "LastUserAuthenticationDate",
      "KBAccess", "UserType"
    };

    /// <summary>
    /// Column list actually used for building UPDATE and INSERT SQL; set once by the constructor,
    /// so a derived store can write extra columns with the same builder.
    /// </summary>
    private List<string> mlstSQLITEINSERTORUPDATECOLUMNS { get; set; }

    #endregion

    #region Constructor

    public MProUserProfileStoreV10()
      : base(cstrTABLENAME, cstrSQLITESELECTRECORDV10, "")
    {
      this.mlstSQLITEINSERTORUPDATECOLUMNS = mlstSQLITEINSERTORUPDATECOLUMNSV10;
    }

    /// <summary>
    /// Used by derived stores to supply an extended select statement and column list; both must
    /// stay in step with their reader and parameter code.
    /// </summary>
    public MProUserProfileStoreV10(string pstrTableName, string pstrSQLSelectRecord,
      List<string> plstSQLInsertOrUpdateColumns)
      : base(pstrTableName, pstrSQLSelectRecord, "")
    {
      this.mlstSQLITEINSERTORUPDATECOLUMNS = plstSQLInsertOrUpdateColumns;
    }

    #endregion

    #region GetUserProfile

    /// <summary>
    /// Copies credentials and the server's authentication fields straight from a login result,
    /// including the session token even when it is empty.
    /// </summary>
    public void PopulateMProUserProfileWithLoginResults(MProUserProfileModelV10 pfptMProUserProfileModelV10, LoginPageLoginResult pfptLoginPageLoginResult)
    {
      pfptMProUserProfileModelV10.mstrUserID = pfptLoginPageLoginResult.mstrUserID;
      pfptMProUserProfileModelV10.Password = pfptLoginPageLoginResult.mstrUserPassword;
      pfptMProUserProfileModelV10.mstrSessionInfoToken = pfptLoginPageLoginResult.mfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.SessionInfoToken;
      pfptMProUserProfileModelV10.mstrEmployeeCode = pfptLoginPageLoginResult.mfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.EmployeeCode;
      pfptMProUserProfileModelV10.mstrKBAccess = pfptLoginPageLoginResult.mfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.KBAccess;
      pfptMProUserProfileModelV10.mstrUserType = pfptLoginPageLoginResult.mfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.UserType;
    }

    /// <summary>
    /// Refreshes a model after re-authentication. The session token is replaced only when the
    /// server sent a non-empty one, so a reply without a token keeps the stored session.
    /// </summary>
    public virtual void PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(MProUserProfileModelV10 pfptMProUserProfileModelV10, RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerLoginResult)
    {
      pfptMProUserProfileModelV10.mdatLastUserAuthenticationDate = pfptRalrivelServerLoginResult.mdatUserAuthenticationTimestamp;
      pfptMProUserProfileModelV10.mstrEmployeeCode = pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.EmployeeCode;
      pfptMProUserProfileModelV10.mstrKBAccess = pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.KBAccess;
      pfptMProUserProfileModelV10.mstrUserType = pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.UserType;
      if (!String.IsNullOrEmpty(pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.SessionInfoToken))
      {
        pfptMProUserProfileModelV10.mstrSessionInfoToken = pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.SessionInfoToken;
      }
    }

    /// <summary>
    /// Returns null when no row with ID 1 exists. The model comes from the versioned factory, so it
    /// may be a derived model type that an overriding InitializeSqlMProUserProfileModel fills
    /// further.
    /// </summary>
    public virtual MProUserProfileModelV10 Fetch(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
    {
      var sqlMProUserProfileModel = (MProUserProfileModelV10)null;

      using (var dbReader = psqlFPSqliteConnectionV10.ExecuteDataReader(this.SQLSelectRecord + " WHERE ID=1"))
      {
        if (dbReader.Read())
        {
          sqlMProUserProfileModel = MobileProVersionFactory.CreateVersionedObject<MProUserProfileModelV10>();
          this.InitializeSqlMProUserProfileModel(sqlMProUserProfileModel, dbReader);
        }
      }

      return sqlMProUserProfileModel;
    }

    /// <summary>
    /// Reader ordinals for the V10 select column string; ID is index 0, UserID index 1, and so on
    /// through UserType at 7.
    /// </summary>
    protected enum FieldListIndex
    {
      ID,
      UserID,
      Password,
      EmployeeCode,
      SessionInfoToken,
      LastUserAuthenticationDate,
      KBAccess,
      UserType
    }

    protected virtual void InitializeSqlMProUserProfileModel(MProUserProfileModelV10 psqlMProUserProfileModelV10, SqliteDataReader sqlSqliteDataReader)
    {
      // The current column is recorded inside each call's argument, so if a read throws, the
      // exception message names the column that failed. ID is not read into the model.
      FieldListIndex? enmFieldListIndex = null;
      try
      {
        psqlMProUserProfileModelV10.mstrUserID = sqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.UserID));
        psqlMProUserProfileModelV10.Password = sqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.Password));
        psqlMProUserProfileModelV10.mstrEmployeeCode = sqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.EmployeeCode));
        psqlMProUserProfileModelV10.mstrSessionInfoToken = sqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.SessionInfoToken));
        psqlMProUserProfileModelV10.mdatLastUserAuthenticationDate = sqlSqliteDataReader.GetDateTime((int)(enmFieldListIndex = FieldListIndex.LastUserAuthenticationDate));
        psqlMProUserProfileModelV10.mstrKBAccess = sqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.KBAccess));
        psqlMProUserProfileModelV10.mstrUserType = sqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.UserType));
      }
      catch (Exception fptGenericProcessException)
      {
        throw new MobileProException(
          this.FormatFetchDataExceptionMessage((psqlMProUserProfileModelV10 == null) ? null : psqlMProUserProfileModelV10.mstrUserID, null, (enmFieldListIndex != null) ? enmFieldListIndex.ToString() : null, fptGenericProcessException),
          fptGenericProcessException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
      }
    }

    #endregion

    #region InsertOrUpdate

    /// <summary>
    /// Builds the parameter list from the model and hands it to the SQL-building overload.
    /// </summary>
    public virtual int InsertOrUpdate(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MProUserProfileModelV10 psqlMProUserProfileModelV10)
    {
      var lst = new List<object>();
      InitializeInsertOrUpdateParametersListV10(psqlMProUserProfileModelV10, lst);
      return InsertOrUpdate(psqlMobileProSqliteTransactionV10, lst);
    }

    protected int InsertOrUpdate(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, List<object> plstInsertOrUpdateParameters)
    {
      var sbSqlInstance = new StringBuilder();

      if (this.UserProfileRecordExists(psqlMobileProSqliteTransactionV10))
      {
        sbSqlInstance.Append($@"UPDATE {cstrTABLENAME} SET ");
        for (int i = 0; i < mlstSQLITEINSERTORUPDATECOLUMNS.Count; i++)
        {
          sbSqlInstance.Append(mlstSQLITEINSERTORUPDATECOLUMNS[i] + " = @" + mlstSQLITEINSERTORUPDATECOLUMNS[i]);
          if (i != mlstSQLITEINSERTORUPDATECOLUMNS.Count - 1)
          {
            sbSqlInstance.Append(", ");
          }
        }
        sbSqlInstance.Append(" WHERE ID = 1;");
      }
      else
      {
        // INSERT lists the same columns and one @-named placeholder for each, in the same order;
        // ID is left to its default of 1.
        sbSqlInstance.Append($@"INSERT INTO {cstrTABLENAME} (");
        for (int i = 0; i < mlstSQLITEINSERTORUPDATECOLUMNS.Count; i++)
        {
          sbSqlInstance.Append(mlstSQLITEINSERTORUPDATECOLUMNS[i] ?? "");
          if (i != mlstSQLITEINSERTORUPDATECOLUMNS.Count - 1)
          {
            sbSqlInstance.Append(", ");
          }
        }
        sbSqlInstance.Append(") VALUES (");
        for (int i = 0; i < mlstSQLITEINSERTORUPDATECOLUMNS.Count; i++)
        {
          sbSqlInstance.Append("@" + mlstSQLITEINSERTORUPDATECOLUMNS[i]);
          if (i != mlstSQLITEINSERTORUPDATECOLUMNS.Count - 1)
          {
            sbSqlInstance.Append(", ");
          }
        }
        sbSqlInstance.Append(");");
      }
      return psqlMobileProSqliteTransactionV10.Execute(sbSqlInstance.ToString(), plstInsertOrUpdateParameters);
    }

    /// <summary>
    /// Adds values in exactly the order of mlstSQLITEINSERTORUPDATECOLUMNSV10; derived stores call
    /// this first and then append their own values.
    /// </summary>
    protected void InitializeInsertOrUpdateParametersListV10(MProUserProfileModelV10 psqlMProUserProfileModelV10, List<object> lstInsertOrReplaceParameters)
    {
      lstInsertOrReplaceParameters.Add(psqlMProUserProfileModelV10.mstrUserID);
      lstInsertOrReplaceParameters.Add(psqlMProUserProfileModelV10.Password);
      lstInsertOrReplaceParameters.Add(psqlMProUserProfileModelV10.mstrEmployeeCode);
      lstInsertOrReplaceParameters.Add(psqlMProUserProfileModelV10.mstrSessionInfoToken);
      lstInsertOrReplaceParameters.Add(psqlMProUserProfileModelV10.mdatLastUserAuthenticationDate);
      lstInsertOrReplaceParameters.Add(psqlMProUserProfileModelV10.mstrKBAccess);
      lstInsertOrReplaceParameters.Add(psqlMProUserProfileModelV10.mstrUserType);
    }

    #endregion

    #region Upgrade

    //--------------------------------------------------------------------------
    //  Changing table name from UserProfile to MProUserProfile.
    //--------------------------------------------------------------------------
    public void UpgradeMProUserProfileToV1_13_4(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
    {
      psqlMobileProSqliteTransactionV10.Execute($"ALTER TABLE UserProfile RENAME TO {cstrTABLENAME};");
    }

    /// <summary>
    /// Reads the profile from another client profile's database file, not from the current
    /// connection. Returns null when that file does not exist. Any failure while opening or reading
    /// is rethrown as a MobileProException that names the client profile.
    /// </summary>
    public MProUserProfileModelV10 FetchByClientProfileName(string pstrClientProfileName)
    {
      MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
      var fptMProUserProfileModelV10 = (MProUserProfileModelV10)null;
      var strFRMDatabasePath = global::System.IO.Path.Combine(MobileProApp.Instance.mfptClientProfileHelperAPI.GetDatabaseFolderPath(pstrClientProfileName), "RalrivelMobilePro.db3");

      try
      {
        if (global::System.IO.File.Exists(strFRMDatabasePath))
        {
          sqlMobileProSqliteConnectionV10 = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteConnectionV10>();
          sqlMobileProSqliteConnectionV10.Open(strFRMDatabasePath, false);

          fptMProUserProfileModelV10 = this.Fetch(sqlMobileProSqliteConnectionV10);

          MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
        }
      }
      catch (Exception fptGenericProcessingException)
      {
        throw new MobileProException($"Error loading MProUserProfileModelV10 for MobilePro client profile '{pstrClientProfileName}'",
          fptGenericProcessingException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
      }
      finally
      {
        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
      }

      return fptMProUserProfileModelV10;
    }

    /// <summary>
    /// Adds the two GPS tracking columns and sets them on the existing row to 0 and an empty
    /// string, the values that MProUserProfileStoreV15 expects to read.
    /// </summary>
    public void UpgradeMProUserProfileToV1_15_1(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
    {
      psqlMobileProSqliteTransactionV10.Execute(
        $@"ALTER TABLE {cstrTABLENAME} ADD COLUMN MobileGPSTrackingEnabled INTEGER NOT NULL DEFAULT (0); UPDATE {cstrTABLENAME} SET MobileGPSTrackingEnabled = 0;");
      psqlMobileProSqliteTransactionV10.Execute(
        $@"ALTER TABLE {cstrTABLENAME} ADD COLUMN FPMobileGPSTracking VARCHAR(30) COLLATE NOCASE NOT NULL DEFAULT (''); UPDATE {cstrTABLENAME} SET FPMobileGPSTracking = '';");
    }
    
    #endregion

    //--------------------------------------------------------------------------
    //  Notify users in advance about the app version deadline
    //--------------------------------------------------------------------------
    public virtual DateTime GetMinAppVersionDeadlineLastReminderDate(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10) => DateTime.MaxValue;

    /// <summary>
    /// Does nothing in this class; a derived store can override it to record the reminder time.
    /// </summary>
    public virtual void SetMinAppVersionDeadlineLastReminderDateToCurrentDateTime(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
    {
    }

    /// <summary>
    /// Returns an empty string in this class; a derived store can override it.
    /// </summary>
    public virtual string GetRalrivelVersion(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10) => string.Empty;

    /// <summary>
    /// True when the row with ID 1 exists; InsertOrUpdate uses this to choose between UPDATE and
    /// INSERT.
    /// </summary>
    public bool UserProfileRecordExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
    {
      return psqlMobileProSqliteConnectionV10.ExecuteScalar<int>($"SELECT COUNT(*) FROM {cstrTABLENAME} WHERE ID = 1") > 0;
    }

	}
}
