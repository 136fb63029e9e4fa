/*
 * Read-only view over the user authentication response record. It exposes plain fields such as
 * UserID and SessionInfoToken, boolean flags, and an optional application-settings child transfer.
 * GetMobileProAppSettingFromFENREBEXChildTransferXmlNode looks up one setting by key in that child
 * transfer. The two virtual min-version getters give subclasses a place to use it; at this version
 * they return empty strings.
 */
using System;
using Ralrivel.DataTransferService;

namespace Ralrivel.MobilePro.Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode
{
    public class FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 : FENREBEXRecordXmlNode
    {
        private const string cstrRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXTransferName = "RalrivelMobileProReadMobileDBSchemaColumn-InExport";
        private const string cstrRalrivelMobileProReadMobileProApplicationSettingsInfoIntExportFENREBEXTransferName = "RalrivelMobileProReadMobileProApplicationSettingsInfo-IntExport";

        /// <summary>
        /// Setting keys that the V17 overrides pass to the settings lookup.
        /// </summary>
        public const string cstrRalrivelMobileProMinAppVersionDeadlineAppSetting = "MobilePro.MinAppVersionDeadline";
        public const string cstrRalrivelMobileProMinAppVersionAppSetting = "MobilePro.MinAppVersion";

        /// <summary>
        /// Shares the given record's XmlNode instead of copying it, so the properties below read
        /// that record.
        /// </summary>
        public void Initialize(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
        {
            base.XmlNode = pxmlFENREBEXRecordXmlNode.XmlNode;
        }

        /// <summary>
        /// True only when Status reads Error, ignoring case; any other status, including an empty
        /// one, gives false.
        /// </summary>
        public bool ErrorStatus
        {
            get
            {
                return GetValue("Status").Equals("Error", StringComparison.OrdinalIgnoreCase);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return GetValue("ErrorMessage");
            }
        }

        public string UserID
        {
            get
            {
                return GetValue("UserID");
            }
        }

        public string KBAccess
        {
            get
            {
                return GetValue("KBAccess");
            }
        }

        public string UserType
        {
            get
            {
                return GetValue("UserType");
            }
        }

        public string FPMobileGPSTracking
        {
            get
            {
                return GetValue("FPMobileGPSTracking");
            }
        }

        public bool WipeMobileDataOnNextLogin
        {
            get
            {
                return GetValueBoolean("WipeMobileDataOnNextLogin");
            }
        }

        public bool LockOutUser
        {
            get
            {
                // Passes false as the fallback to GetValueBoolean, unlike the other flags in this
                // class.
                return GetValueBoolean("LockOutUser", false);
            }
        }

        public string EmployeeCode
        {
            get
            {
                return GetValue("EmployeeCode");
            }
        }

        public string SessionInfoToken
        {
            get
            {
                return GetValue("SessionInfoToken");
            }
        }

        public bool MobileDBSchemaSyncRequired
        {
            get
            {
                return GetValueBoolean("MobileDBSchemaSyncRequired");
            }
        }

        public bool MetadataSyncRequired
        {
            get
            {
                return GetValueBoolean("MetadataSyncRequired");
            }
        }

        /// <summary>
        /// True exactly when the application-settings child transfer exists, because
        /// ApplicationSettingsFENREBEXChildTransferXmlNode returns null only when it is absent.
        /// </summary>
        public bool ApplicationSettingSyncFromServerRequired
        {
            get
            {
                return (ApplicationSettingsFENREBEXChildTransferXmlNode() != null);
            }
        }

        public FENREBEXChildTransferXmlNode ApplicationSettingsFENREBEXChildTransferXmlNode()
        {
            if (!FPDSTSChildTransferXmlNodeExists(cstrRalrivelMobileProReadMobileProApplicationSettingsInfoIntExportFENREBEXTransferName))
            {
                return null;
            }

            return GetFPDSTSChildTransferXmlNode(cstrRalrivelMobileProReadMobileProApplicationSettingsInfoIntExportFENREBEXTransferName);
        }

        /// <summary>
        /// Scans the settings records in order and returns the Value of the first record whose
        /// SettingKey equals pstrAppSettingKey, ignoring case, with an empty-string fallback for
        /// Value. For example, a key of mobilepro.minappversion matches a record keyed
        /// MobilePro.MinAppVersion. Returns an empty string when the child transfer is missing,
        /// holds no records or has no matching key.
        /// </summary>
        public string GetMobileProAppSettingFromFENREBEXChildTransferXmlNode(string pstrAppSettingKey)
        {
            string strValue = string.Empty;
            int i;
            FENREBEXRecordXmlNode appSettingsFENREBEXRecordXmlNode;

            FENREBEXChildTransferXmlNode appSettingsFENREBEXChildTransferXmlNode = ApplicationSettingsFENREBEXChildTransferXmlNode();

            if (appSettingsFENREBEXChildTransferXmlNode != null)
            {
                for (i = 0; i < appSettingsFENREBEXChildTransferXmlNode.RecordXmlNodeCount(); i++)
                {
                    appSettingsFENREBEXRecordXmlNode = appSettingsFENREBEXChildTransferXmlNode.GetRecordXmlNode(i);

                    if (string.Equals(appSettingsFENREBEXRecordXmlNode.GetValue("SettingKey"), pstrAppSettingKey, StringComparison.OrdinalIgnoreCase))
                    {
                        strValue = appSettingsFENREBEXRecordXmlNode.GetValue("Value", "");
                        break;
                    }
                }
            }

            return strValue;
        }

        /// <summary>
        /// Empty at this version; V17 overrides both getters to read them from the settings child
        /// transfer.
        /// </summary>
        public virtual string GetMobileProMinAppVersionAppSetting()
        {
            return string.Empty;
        }

        public virtual string GetMobileProMinAppVersionDeadlineAppSetting()
        {
            return string.Empty;
        }
    }
}
