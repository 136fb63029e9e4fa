// Stand-in: the Ralrivel web server's FENREBEX transfers that the app calls (not a package). Each answer
// is read from or written to the server's SQLite database; the per-table export transfers are found
// through the MobileDBSchema rows, which name each table's transfers, table and key.
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;
using Ralrivel.DataTransferService;

namespace RalrivelServer
{
    /// <summary>
    /// The transfers of the Ralrivel server, answered from its database.
    /// </summary>
    public partial class TransferHandlers
    {
        #region Constants
        public const string cstrReadMobileProVersionNumberTransferName = "RalrivelMobileProReadMobileProVersionNumber-IntExport";
        public const string cstrReadUserAuthenticationInfoTransferName = "RalrivelMobileProReadUserAuthenticationInfo-IntExport";
        public const string cstrReadMobileProApplicationSettingsInfoTransferName = "RalrivelMobileProReadMobileProApplicationSettingsInfo-IntExport";
        public const string cstrCreateUserTermsAndConditionsAgreementTransferName = "RalrivelMobileProCreateUserTermsAndConditionsAgreement-IntImport";
        public const string cstrReadMobileDBSchemaTransferName = "RalrivelMobileProReadMobileDBSchema-InExport";
        public const string cstrReadMobileDBSchemaColumnTransferName = "RalrivelMobileProReadMobileDBSchemaColumn-InExport";
        public const string cstrInitialIncidentHistoryTransferName = "RalrivelMobileProReadRalrivelApp-InitialIncidentHistory-InExport";
        public const string cstrBusinessCentralInventoryTransferName = "BusinessCentralInventoryTransfer-InExport";

        /// <summary>Rows per page of a table export; the app asks again until IsLastPageToProcess.</summary>
        public const int cintExportPageSize = 100;

        private const string cstrFENREBEXDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        #endregion

        #region Fields
        private readonly SqliteConnection msqlSqliteConnection;
        #endregion

        #region Constructors
        public TransferHandlers(SqliteConnection psqlSqliteConnection)
        {
            msqlSqliteConnection = psqlSqliteConnection;
        }
        #endregion

        #region Dispatch
        /// <summary>
        /// Answers one transfer by its name: the fixed transfers here, else the transfers that the
        /// MobileDBSchema rows and table defs name (see ExecuteTableTransfer).
        /// </summary>
        public FENREBEXCoreXmlDocument Execute(string pstrTransferName, string pstrUserID, FENREBEXCoreXmlDocument pxmlRequestXmlDocument)
        {
            FENREBEXRecordXmlNode fptRequestRecord = pxmlRequestXmlDocument.GetRecordXmlNode(0) ?? pxmlRequestXmlDocument.AppendRecordXmlNode();
            FENREBEXCoreXmlDocument xmlResponseXmlDocument = CreateResponseXmlDocument(pstrTransferName);

            switch (pstrTransferName)
            {
                case cstrReadMobileProVersionNumberTransferName:
                    xmlResponseXmlDocument.AppendRecordXmlNode().SetValue("MobileProVersion", ReadServerSetting("MobileProVersion"));
                    break;
                case cstrReadUserAuthenticationInfoTransferName:
                    ReadUserAuthenticationInfo(fptRequestRecord, xmlResponseXmlDocument.AppendRecordXmlNode());
                    break;
                case cstrCreateUserTermsAndConditionsAgreementTransferName:
                    ExecuteNonQuery("INSERT INTO UserTermsAndConditionsAgreement (UserID, AcceptanceDateTime) VALUES (@UserID, @AcceptanceDateTime)",
                        fptRequestRecord.GetValue("UserID", pstrUserID), NormalizeDateTime(fptRequestRecord.GetValue("AcceptanceDateTime")));
                    xmlResponseXmlDocument.AppendRecordXmlNode().SetValue("Status", "Success");
                    break;
                case cstrReadMobileDBSchemaTransferName:
                    ReadMobileDBSchema(fptRequestRecord, xmlResponseXmlDocument);
                    break;
                case cstrInitialIncidentHistoryTransferName:
                    ExportIncidentHistoryPage(fptRequestRecord, xmlResponseXmlDocument);
                    break;
                case cstrBusinessCentralInventoryTransferName:
                    TransferInventory(fptRequestRecord, xmlResponseXmlDocument.AppendRecordXmlNode());
                    break;
                default:
                    ExecuteTableTransfer(pstrTransferName, pxmlRequestXmlDocument, xmlResponseXmlDocument);
                    break;
            }

            return xmlResponseXmlDocument;
        }

        /// <summary>
        /// A response document stamped with the server's UTC time, which the app keeps as its next
        /// LastExportedModifyDate.
        /// </summary>
        public static FENREBEXCoreXmlDocument CreateResponseXmlDocument(string pstrTransferName)
        {
            return new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND, pstrTransferName ?? string.Empty, "", DateTime.UtcNow);
        }
        #endregion

        #region Users
        /// <summary>
        /// True when the user exists and the password matches, sent plain or as the app encrypts it
        /// (PublicDES3Crypto.EncryptString, which gives the same text for the same password). A
        /// locked-out user still passes here; the authentication transfer reports the lock.
        /// </summary>
        public bool CredentialsValid(string pstrUserID, string pstrPassword)
        {
            object objPassword = ExecuteScalar("SELECT Password FROM RalrivelUser WHERE UserID = @UserID", pstrUserID ?? string.Empty);
            return objPassword != null && string.IsNullOrEmpty(pstrPassword) == false &&
                (pstrPassword == objPassword.ToString() || pstrPassword == PublicDES3Crypto.EncryptString(objPassword.ToString()));
        }

        /// <summary>
        /// Checks the user and password of the request record and answers the user's profile, a new
        /// session token, whether schema or metadata changed since the dates the app sent, and the
        /// application settings as a child transfer when any changed since the user's last sign-in.
        /// </summary>
        private void ReadUserAuthenticationInfo(FENREBEXRecordXmlNode pfptRequestRecord, FENREBEXRecordXmlNode pfptResponseRecord)
        {
            string strUserID = pfptRequestRecord.GetValue("UserID", string.Empty);

            if (CredentialsValid(strUserID, pfptRequestRecord.GetValue("Password", string.Empty)) == false)
            {
                pfptResponseRecord.SetValue("Status", "Error");
                pfptResponseRecord.SetValue("ErrorMessage", RalrivelServerHost.cstrCredentialsNotValidErrorMessage);
                return;
            }

            using (SqliteDataReader sqlUserReader = ExecuteReader("SELECT UserID, KBAccess, UserType, FPMobileGPSTracking, WipeMobileDataOnNextLogin, LockOutUser, EmployeeCode FROM RalrivelUser WHERE UserID = @UserID", strUserID))
            {
                sqlUserReader.Read();
                bool blnLockOutUser = sqlUserReader.GetInt32(5) == 1;
                pfptResponseRecord.SetValue("Status", blnLockOutUser ? "Error" : "Success");
                pfptResponseRecord.SetValue("ErrorMessage", blnLockOutUser ? "User '" + strUserID + "' is locked out of Ralrivel Mobile Pro. Please contact your system administrator." : string.Empty);
                for (int intColumn = 0; intColumn < sqlUserReader.FieldCount; intColumn++)
                {
                    pfptResponseRecord.SetValue(sqlUserReader.GetName(intColumn), Convert.ToString(sqlUserReader.GetValue(intColumn), CultureInfo.InvariantCulture));
                }
            }

            if (pfptResponseRecord.GetValue("Status") == "Error")
            {
                return;
            }

            string strSessionInfoToken = Guid.NewGuid().ToString();
            ExecuteNonQuery("INSERT INTO UserSession (SessionInfoToken, UserID, CreateDate) VALUES (@SessionInfoToken, @UserID, @CreateDate)", strSessionInfoToken, strUserID, NowText());
            pfptResponseRecord.SetValue("SessionInfoToken", strSessionInfoToken);
            pfptResponseRecord.SetValue("UserProfileMobileDeviceRecordID", RecordMobileDevice(strUserID, pfptRequestRecord));
            pfptResponseRecord.SetValue("RalrivelVersion", ReadServerSetting("RalrivelVersion"));

            string strLastSchemaDate = NormalizeDateTime(pfptRequestRecord.GetValue("LastSyncMinMobileDBSchemaModifyDate", FENREBEXRecordXmlNode.MIN_SQLDATETIMELITERAL_1900_1_1));
            string strLastMetadataDate = NormalizeDateTime(pfptRequestRecord.GetValue("LastSyncMinMetadataModifyDate", FENREBEXRecordXmlNode.MIN_SQLDATETIMELITERAL_1900_1_1));
            pfptResponseRecord.SetValue("MobileDBSchemaSyncRequired", FENREBEXRecordXmlNode.FormatFENREBEXBool(Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM MobileDBSchema WHERE ModifyDate > @Date", strLastSchemaDate)) > 0));
            pfptResponseRecord.SetValue("MetadataSyncRequired", FENREBEXRecordXmlNode.FormatFENREBEXBool(MetadataModifiedAfter(strLastMetadataDate)));

            string strLastAuthenticationDate = NormalizeDateTime(pfptRequestRecord.GetValue("LastUserAuthenticationDate", FENREBEXRecordXmlNode.MIN_SQLDATETIMELITERAL_1900_1_1));
            if (Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM MobileProApplicationSetting WHERE ModifyDate > @Date", strLastAuthenticationDate)) > 0)
            {
                FENREBEXChildTransferXmlNode fptSettingsChildTransfer = pfptResponseRecord.AppendFPDSTSChildTransferXmlNode(cstrReadMobileProApplicationSettingsInfoTransferName);
                using (SqliteDataReader sqlSettingReader = ExecuteReader("SELECT SettingKey, Value, DataType, Comments, SelectList, IsLocked, DisplayOrder, coalesce(TextValue, '') AS TextValue, coalesce(Label, '') AS Label FROM MobileProApplicationSetting ORDER BY DisplayOrder"))
                {
                    while (sqlSettingReader.Read())
                    {
                        AppendRow(fptSettingsChildTransfer.AppendRecordXmlNode(), sqlSettingReader);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one row per user and app installation with the device facts the app sends (V17 on),
        /// and answers its ID.
        /// </summary>
        private string RecordMobileDevice(string pstrUserID, FENREBEXRecordXmlNode pfptRequestRecord)
        {
            string strAppInstallDate = pfptRequestRecord.GetValue("AppInstallDate", string.Empty);
            ExecuteNonQuery("INSERT OR IGNORE INTO UserProfileMobileDevice (UserID, AppInstallDate) VALUES (@UserID, @AppInstallDate)", pstrUserID, strAppInstallDate);
            ExecuteNonQuery("UPDATE UserProfileMobileDevice SET OS = @OS, OSVersion = @OSVersion, AppVersion = @AppVersion, DeviceModel = @DeviceModel, LastLoginDate = @LastLoginDate WHERE UserID = @UserID AND AppInstallDate = @AppInstallDate",
                pfptRequestRecord.GetValue("OS", string.Empty), pfptRequestRecord.GetValue("OSVersion", string.Empty), pfptRequestRecord.GetValue("AppVersion", string.Empty),
                pfptRequestRecord.GetValue("DeviceModel", string.Empty), NowText(), pstrUserID, strAppInstallDate);
            return Convert.ToString(ExecuteScalar("SELECT ID FROM UserProfileMobileDevice WHERE UserID = @UserID AND AppInstallDate = @AppInstallDate", pstrUserID, strAppInstallDate), CultureInfo.InvariantCulture);
        }

        private bool MetadataModifiedAfter(string pstrDate)
        {
            bool blnModified = false;
            using (SqliteDataReader sqlSchemaReader = ExecuteReader("SELECT SQLTableName FROM MobileDBSchema WHERE IsMetadataTable = 1 AND Type = 'TABLE'"))
            {
                while (sqlSchemaReader.Read() && blnModified == false)
                {
                    blnModified = Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM [" + sqlSchemaReader.GetString(0) + "] WHERE ModifyDate > @Date", pstrDate)) > 0;
                }
            }
            return blnModified;
        }

        private string ReadServerSetting(string pstrSettingKey)
        {
            return Convert.ToString(ExecuteScalar("SELECT Value FROM ServerSetting WHERE SettingKey = @SettingKey", pstrSettingKey), CultureInfo.InvariantCulture);
        }
        #endregion

        #region Schema and table exports
        /// <summary>
        /// Every schema row modified after LastExportedModifyDate, in dependency order, each with its
        /// columns as the child transfer the app reads them from.
        /// </summary>
        private void ReadMobileDBSchema(FENREBEXRecordXmlNode pfptRequestRecord, FENREBEXCoreXmlDocument pxmlResponseXmlDocument)
        {
            string strLastExportedModifyDate = NormalizeDateTime(pfptRequestRecord.GetValue("LastExportedModifyDate", FENREBEXRecordXmlNode.MIN_SQLDATETIMELITERAL_1900_1_1));

            using (SqliteDataReader sqlSchemaReader = ExecuteReader("SELECT * FROM MobileDBSchema WHERE ModifyDate > @Date ORDER BY DependencyOrder, Name", strLastExportedModifyDate))
            {
                while (sqlSchemaReader.Read())
                {
                    FENREBEXRecordXmlNode fptSchemaRecord = pxmlResponseXmlDocument.AppendRecordXmlNode();
                    AppendRow(fptSchemaRecord, sqlSchemaReader);

                    FENREBEXChildTransferXmlNode fptColumnChildTransfer = fptSchemaRecord.AppendFPDSTSChildTransferXmlNode(cstrReadMobileDBSchemaColumnTransferName);
                    using (SqliteDataReader sqlColumnReader = ExecuteReader("SELECT ColumnName, DataType, IsIDField, ReferencedColumn, ReferencedTable FROM MobileDBSchemaColumn WHERE MobileDBSchemaName = @Name ORDER BY Ordinal", fptSchemaRecord.GetValue("Name")))
                    {
                        while (sqlColumnReader.Read())
                        {
                            AppendRow(fptColumnChildTransfer.AppendRecordXmlNode(), sqlColumnReader);
                        }
                    }
                }
            }

            pxmlResponseXmlDocument.IsLastPageToProcess = true;
        }

        #endregion

        #region Database helpers
        /// <summary>
        /// Writes every column of the current row as a field of the record; NULL becomes xsi:nil.
        /// </summary>
        internal static void AppendRow(FENREBEXRecordXmlNode pfptRecord, SqliteDataReader psqlSqliteDataReader)
        {
            for (int intColumn = 0; intColumn < psqlSqliteDataReader.FieldCount; intColumn++)
            {
                if (psqlSqliteDataReader.IsDBNull(intColumn))
                {
                    pfptRecord.SetValueNull(psqlSqliteDataReader.GetName(intColumn));
                }
                else
                {
                    pfptRecord.SetValue(psqlSqliteDataReader.GetName(intColumn), Convert.ToString(psqlSqliteDataReader.GetValue(intColumn), CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Dates are kept as FENREBEX date text, so they compare as text; a date the app sends as UTC
        /// (ending in Z) is kept as UTC.
        /// </summary>
        public static string NormalizeDateTime(string pstrDateTime)
        {
            DateTimeStyles enmDateTimeStyles = pstrDateTime.Trim().EndsWith("Z", StringComparison.OrdinalIgnoreCase) ? DateTimeStyles.AdjustToUniversal : DateTimeStyles.None;
            return DateTime.Parse(pstrDateTime, CultureInfo.InvariantCulture, enmDateTimeStyles).ToString(cstrFENREBEXDateTimeFormat, CultureInfo.InvariantCulture);
        }

        internal static string NowText()
        {
            return DateTime.UtcNow.ToString(cstrFENREBEXDateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A command whose parameters @P are bound in the order they first appear in the text.
        /// </summary>
        private SqliteCommand CreateCommand(string pstrSQL, object[] parrParameterValues)
        {
            SqliteCommand sqlSqliteCommand = msqlSqliteConnection.CreateCommand();
            sqlSqliteCommand.CommandText = pstrSQL;

            int intParameter = 0;
            foreach (System.Text.RegularExpressions.Match rgxMatch in System.Text.RegularExpressions.Regex.Matches(pstrSQL, @"@\w+"))
            {
                if (sqlSqliteCommand.Parameters.Contains(rgxMatch.Value) == false)
                {
                    sqlSqliteCommand.Parameters.AddWithValue(rgxMatch.Value, parrParameterValues[intParameter++] ?? DBNull.Value);
                }
            }

            return sqlSqliteCommand;
        }

        /// <summary>
        /// The command is left to the reader: disposing it would close the reader.
        /// </summary>
        internal SqliteDataReader ExecuteReader(string pstrSQL, params object[] parrParameterValues)
        {
            return CreateCommand(pstrSQL, parrParameterValues).ExecuteReader();
        }

        internal object ExecuteScalar(string pstrSQL, params object[] parrParameterValues)
        {
            using (SqliteCommand sqlSqliteCommand = CreateCommand(pstrSQL, parrParameterValues))
            {
                return sqlSqliteCommand.ExecuteScalar();
            }
        }

        internal int ExecuteNonQuery(string pstrSQL, params object[] parrParameterValues)
        {
            using (SqliteCommand sqlSqliteCommand = CreateCommand(pstrSQL, parrParameterValues))
            {
                return sqlSqliteCommand.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
