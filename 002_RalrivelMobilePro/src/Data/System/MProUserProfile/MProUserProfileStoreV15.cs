/*
 * Extends the profile store with two GPS tracking columns, a text setting and an enabled flag. It
 * does this by passing a longer select string and a longer column list to the base constructor, so
 * the base Fetch and InsertOrUpdate builders handle the new columns. The overrides first run the
 * base logic and then read, populate or write the extra fields, but only when the model is an
 * MProUserProfileModelV15. The server's GPS setting is merged with the user's stored choice.
 * Separate helpers read the GPS values directly and change them, keeping the database and the
 * app's in-memory profile in step.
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
  /// Store for the profile table with the GPS columns; expects MProUserProfileModelV15 models when
  /// writing.
  /// </summary>
  public class MProUserProfileStoreV15 : MProUserProfileStoreV10
  {
    #region SQL

    /// <summary>
    /// Same table as the V10 schema plus the two GPS columns, for databases created at this
    /// version.
    /// </summary>
    public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONFIFTEEN =
      $@"
                CREATE TABLE MProUserProfile (
                    ID                             INTEGER       PRIMARY KEY DEFAULT (1),
                    UserID                         VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''),
                    Password                       VARCHAR (300) NOT NULL,
                    EmployeeCode                   VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), 
                    SessionInfoToken               TEXT          COLLATE NOCASE NOT NULL DEFAULT (''),
                    LastUserAuthenticationDate     STRING        COLLATE NOCASE DEFAULT ('{SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME)}'),
                    KBAccess                       VARCHAR (15)  COLLATE NOCASE NOT NULL DEFAULT (''), 
                    UserType                       VARCHAR(30)   COLLATE NOCASE NOT NULL DEFAULT (''),
                    FPMobileGPSTracking            VARCHAR(30)   COLLATE NOCASE NOT NULL DEFAULT (''),
                    MobileGPSTrackingEnabled       INTEGER       NOT NULL DEFAULT (0)
                ) WITHOUT ROWID;
            ";

    /// <summary>
    /// Appends the GPS columns after the eight V10 columns, so FPMobileGPSTracking is reader
    /// ordinal 8 and MobileGPSTrackingEnabled is 9.
    /// </summary>
    protected const string cstrSQLITESELECTRECORDCOLUMNSV15 =
      cstrSQLITESELECTRECORDCOLUMNSV10 +
      " , FPMobileGPSTracking, MobileGPSTrackingEnabled";
    
    private const string cstrSQLITESELECTRECORDV15 =
    "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV15 +
    " FROM " + cstrTABLENAME;

    /// <summary>
    /// Hides the base enum inside this class; the first eight values keep the base positions, so
    /// ordinals 8 and 9 point at the appended GPS columns.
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
      UserType,
      FPMobileGPSTracking,
      MobileGPSTrackingEnabled
    }

    /// <summary>
    /// Base write columns plus the GPS columns; the order must match
    /// InitializeInsertOrUpdateParametersListV15.
    /// </summary>
    protected static readonly List<string> mlstSQLITEINSERTORUPDATECOLUMNSV15 =
      new List<string>(mlstSQLITEINSERTORUPDATECOLUMNSV10)
        {"FPMobileGPSTracking", "MobileGPSTrackingEnabled"};

    #endregion

    #region Constructor

    /// <summary>
    /// Passes the extended select string and column list, so the base Fetch and InsertOrUpdate
    /// builders include the GPS columns.
    /// </summary>
    public MProUserProfileStoreV15()
      : base(cstrTABLENAME, cstrSQLITESELECTRECORDV15, mlstSQLITEINSERTORUPDATECOLUMNSV15)
    {
    }

    public MProUserProfileStoreV15(string pstrTableName, string pstrSQLSelectRecord, List<string> plstInsertOrUpdateColumns)
      : base(pstrTableName, pstrSQLSelectRecord, plstInsertOrUpdateColumns)
    {
    }

    #endregion

    #region GetUserProfile

    /// <summary>
    /// Runs the base copy first; the GPS merge applies only when the model is a V15 model.
    /// </summary>
    public override void PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(MProUserProfileModelV10 pfptMProUserProfileModelV10, RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerLoginResult)
    {
      base.PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(pfptMProUserProfileModelV10, pfptRalrivelServerLoginResult);

      if (pfptMProUserProfileModelV10 is MProUserProfileModelV15)
      {
        this.PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult((MProUserProfileModelV15)pfptMProUserProfileModelV10, pfptRalrivelServerLoginResult);
      }
    }

    /// <summary>
    /// Merges the server setting with the value already in the model, comparing without regard to
    /// case. "off" and "on" always win. "default on" applies unless the stored value is "default
    /// off", and the reverse holds too. For example, when the server sends "Default On" and the
    /// user has saved "Default Off", no branch matches, so tracking stays off. Any other value, an
    /// empty one included, leaves both fields unchanged.
    /// </summary>
    private void PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(MProUserProfileModelV15 psqlMProUserProfileModelV15, RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerLoginResult)
    {
      // Adding here client setting for mobilegpstracking

      if (string.Equals(pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.FPMobileGPSTracking, "off", StringComparison.OrdinalIgnoreCase))
      {
        psqlMProUserProfileModelV15.mblnMobileGPSTrackingEnabled = false;
        psqlMProUserProfileModelV15.mstrFPMobileGPSTracking = pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.FPMobileGPSTracking;
      }
      else if (string.Equals(pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.FPMobileGPSTracking, "default on", StringComparison.OrdinalIgnoreCase)
        && !string.Equals(psqlMProUserProfileModelV15.mstrFPMobileGPSTracking, "default off", StringComparison.OrdinalIgnoreCase))
      {
        psqlMProUserProfileModelV15.mblnMobileGPSTrackingEnabled = true;
        psqlMProUserProfileModelV15.mstrFPMobileGPSTracking = pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.FPMobileGPSTracking;
      }
      else if (string.Equals(pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.FPMobileGPSTracking, "default off", StringComparison.OrdinalIgnoreCase)
        && !string.Equals(psqlMProUserProfileModelV15.mstrFPMobileGPSTracking, "default on", StringComparison.OrdinalIgnoreCase))
      {
        psqlMProUserProfileModelV15.mblnMobileGPSTrackingEnabled = false;
        psqlMProUserProfileModelV15.mstrFPMobileGPSTracking = pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.FPMobileGPSTracking;
      }
      else if (string.Equals(pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.FPMobileGPSTracking, "on", StringComparison.OrdinalIgnoreCase))
      {
        psqlMProUserProfileModelV15.mblnMobileGPSTrackingEnabled = true;
        psqlMProUserProfileModelV15.mstrFPMobileGPSTracking = pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.FPMobileGPSTracking;
      }
    }

    /// <summary>
    /// Reads the base columns first, then the GPS columns, but only for a V15 model.
    /// </summary>
    protected override void InitializeSqlMProUserProfileModel(MProUserProfileModelV10 psqlMProUserProfileModelV10, SqliteDataReader psqlSqliteDataReader)
    {
      base.InitializeSqlMProUserProfileModel(psqlMProUserProfileModelV10, psqlSqliteDataReader);

      if (psqlMProUserProfileModelV10 is MProUserProfileModelV15)
      {
        this.InitializeSqlFormModel((MProUserProfileModelV15)psqlMProUserProfileModelV10, psqlSqliteDataReader);
      }
    }

    private void InitializeSqlFormModel(MProUserProfileModelV15 psqlMProUserProfileModelV15, SqliteDataReader psqlSqliteDataReader)
    {
      // Records the current column so the exception message can name the one that failed to read.
      FieldListIndex? enmFieldListIndex = null;

      try
      {
        psqlMProUserProfileModelV15.mstrFPMobileGPSTracking = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.FPMobileGPSTracking));
        psqlMProUserProfileModelV15.mblnMobileGPSTrackingEnabled = psqlSqliteDataReader.GetBoolean((int)(enmFieldListIndex = FieldListIndex.MobileGPSTrackingEnabled));
      }
      catch (Exception fptGenericProcessException)
      {
        throw new MobileProException(
          this.FormatFetchDataExceptionMessage((psqlMProUserProfileModelV15 == null) ? null : psqlMProUserProfileModelV15.mstrUserID, null, (enmFieldListIndex != null) ? enmFieldListIndex.ToString() : null, fptGenericProcessException),
          fptGenericProcessException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
      }
    }

    #endregion

    #region InsertOrUpdate

    /// <summary>
    /// Appends the GPS values after the V10 values, in the order of
    /// mlstSQLITEINSERTORUPDATECOLUMNSV15.
    /// </summary>
    protected void InitializeInsertOrUpdateParametersListV15(MProUserProfileModelV15 psqlMProUserProfileModelV15, List<object> plstInsertOrUpdateParameters)
    {
      this.InitializeInsertOrUpdateParametersListV10(psqlMProUserProfileModelV15, plstInsertOrUpdateParameters);
      plstInsertOrUpdateParameters.Add(psqlMProUserProfileModelV15.mstrFPMobileGPSTracking);
      plstInsertOrUpdateParameters.Add(psqlMProUserProfileModelV15.mblnMobileGPSTrackingEnabled);
    }

    /// <summary>
    /// The model must be an MProUserProfileModelV15; the cast throws for any other type.
    /// </summary>
    public override int InsertOrUpdate(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MProUserProfileModelV10 psqlMProUserProfileModelV10)
    {
      var lst = new List<object>(); this.InitializeInsertOrUpdateParametersListV15((MProUserProfileModelV15)psqlMProUserProfileModelV10, lst);
      return InsertOrUpdate(psqlFPSqliteTransactionV10, lst);
    }

    public string GetMProUserProfileGPSTracking(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
    {
      return psqlFPSqliteConnectionV10.ExecuteScalar<string>("SELECT FPMobileGPSTracking FROM MPROUserProfile WHERE ID=1");
    }

    public bool GetMProUserProfileGPSTrackingEnabled(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
    {
      // True only when the stored flag equals 1.
      return psqlFPSqliteConnectionV10.ExecuteScalar<int>("SELECT MobileGPSTrackingEnabled FROM MPROUserProfile WHERE ID=1") == 1;
    }

    /// <summary>
    /// Stores the user's choice as "Default On" or "Default Off", which the merge in
    /// PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult keeps when the server sends
    /// a default value. Any value other than 1 yields "Default Off".
    /// </summary>
    public void SetMProUserProfileGPSTrackingEnabled(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, int pintEnabled)
    {
      try
      {
        psqlMobileProSqliteTransactionV10.Execute("UPDATE MPROUserProfile SET " +
          " FPMobileGPSTracking = @FPMobileGPSTracking, MobileGPSTrackingEnabled = @MobileGPSTrackingEnabled WHERE ID=1",
          new object[] { pintEnabled == 1 ? "Default On" : "Default Off", pintEnabled });
        // The in-memory profile is updated only after the database write succeeds, so a failed
        // write leaves both unchanged.
        MobileProApp.Instance.MProUserProfileModelV15.mblnMobileGPSTrackingEnabled = pintEnabled == 1;
        MobileProApp.Instance.MProUserProfileModelV15.mstrFPMobileGPSTracking = pintEnabled == 1 ? "Default On" : "Default Off";
      }
      catch (Exception ex)
      {
        throw new MobileProException("Error trying to set GPSTracking setting in UserProfile table.", ex, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
      }
    }

    #endregion
  }
}
