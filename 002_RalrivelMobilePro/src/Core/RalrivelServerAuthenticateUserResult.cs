/*
 * Holds one server login result and turns it into a status and a user message. The public fields
 * record the server's mobile version, the parsed authentication response node, a timestamp and an
 * invalid-credentials flag, and the properties combine them with MobileProApp's active client
 * profile and server config. LoginStatus picks one status. LoginStatusMessage maps that status to
 * text and, for the downgrade, forced reset and version-upgrade cases, lets the upload sync queue
 * store rework the message over a SQLite connection. The V17 and V19 subclasses only add accessors
 * that downcast the response node to a newer type.
 */
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode;
using System;

namespace Ralrivel.MobilePro.Core
{

    public class RalrivelServerAuthenticateUserResultV10
    {

        /// <summary>
        /// LoginStatus reads UNINITIALIZED here as a failed connection.
        /// </summary>
        public MobileProVersion menmRalrivelServerMobileProVersion;
        public FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10;
        /// <summary>
        /// Starts at the MIN_SQLDATETIME constant until a caller sets it.
        /// </summary>
        public DateTime mdatUserAuthenticationTimestamp = DataTransferService.FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

        public bool mblnInvalidUserCredentials;

        /// <summary>
        /// A credentials failure takes precedence over a server-reported error. With neither, or
        /// with no response node, the result is an empty string.
        /// </summary>
        public string ServerUserAuthenticationErrorMessage
        {
            get
            {
                string strServerUserAuthenticationErrorMessage = string.Empty;

                if (mblnInvalidUserCredentials)
                {
                    strServerUserAuthenticationErrorMessage = "Credentials not valid";
                }
                else if (mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 != null && mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.ErrorStatus)
                {
                    strServerUserAuthenticationErrorMessage = mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.ErrorMessage;
                }

                return strServerUserAuthenticationErrorMessage;

            }

        }

        /// <summary>
        /// True on a login with no active client profile, or when the local active version is below
        /// the server's (for example, local 17 and server 19). The config is read only after the
        /// profile check passes.
        /// </summary>
        public bool MobileProVersionUpgradeRequired
        {
            get
            {
                return !MobileProApp.Instance.HasActiveClientProfile() || MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion < menmRalrivelServerMobileProVersion;
            }
        }

        /// <summary>
        /// This flag and the next two read the response node without a null check, so they throw
        /// when it is null.
        /// </summary>
        public bool MobileDBSchemaSyncFromServerRequired
        {
            get
            {
                return mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.MobileDBSchemaSyncRequired;
            }
        }

        public bool MetadataSyncFromServerRequired
        {
            get
            {
                return mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.MetadataSyncRequired;
            }
        }

        public bool ApplicationSettingSyncFromServerRequired
        {
            get
            {
                return mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.ApplicationSettingSyncFromServerRequired;
            }
        }


        /// <summary>
        /// Order of checks is the priority: credentials, then no connection (version UNINITIALIZED),
        /// then app too old, reset, lockout, downgrade, and finally pending updates. The update
        /// check reads the response node unguarded, so reaching it with a null node throws.
        /// </summary>
        public virtual RALRIVELSERVERUSERAUTHENTICATIONSTATUS LoginStatus
        {
            get
            {
                RALRIVELSERVERUSERAUTHENTICATIONSTATUS enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS = RALRIVELSERVERUSERAUTHENTICATIONSTATUS.SUCCESS;

                if (mblnInvalidUserCredentials)
                {
                    enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS = RALRIVELSERVERUSERAUTHENTICATIONSTATUS.USERAUTHENTICATEDFAILED;
                }
                else if (menmRalrivelServerMobileProVersion == MobileProVersion.UNINITIALIZED)
                {
                    enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS = RALRIVELSERVERUSERAUTHENTICATIONSTATUS.CANNOTCONNECTOSERVER;
                }
                else if (RalrivelServerConfigModel.MaximumSupportedMobileProVersion < menmRalrivelServerMobileProVersion)
                {
                    enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS = RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROAPPUPDATEREQUIRED;
                }
                else if (mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 != null && mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.WipeMobileDataOnNextLogin)
                {
                    enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS = RALRIVELSERVERUSERAUTHENTICATIONSTATUS.FORCECLIENTPROFILERESET;
                }
                else if (mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 != null && mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.LockOutUser)
                {
                    enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS = RALRIVELSERVERUSERAUTHENTICATIONSTATUS.LOCKOUTUSER;
                }
                else if (MobileProApp.Instance.HasActiveClientProfile() && MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion > menmRalrivelServerMobileProVersion)
                {
                    enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS = RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROVERSIONDOWNGRADE;
                }
                else if (MobileProVersionUpgradeRequired || MobileDBSchemaSyncFromServerRequired || MetadataSyncFromServerRequired || ApplicationSettingSyncFromServerRequired)
                {
                    enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS = RALRIVELSERVERUSERAUTHENTICATIONSTATUS.USERNOTIFIEDMOBILEUPDATEREQUIRED;
                }

                return enmRALRIVELSERVERUSERAUTHENTICATIONSTATUS;

            }

        }


        /// <summary>
        /// A caller-supplied connection is used and left open. When none is given, a connection is
        /// opened only if the sync step runs, and it is disposed in the finally block.
        /// </summary>
        public virtual string LoginStatusMessage(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            string strLoginStatusMessage = string.Empty;

            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            bool blnProcessUploadSync = false;

            // LoginStatus is evaluated once here, and a status with no case leaves the message
            // empty.
            switch (LoginStatus)
            {
                case RALRIVELSERVERUSERAUTHENTICATIONSTATUS.SUCCESS:
                    strLoginStatusMessage = "Successfully authenticated with Ralrivel Web server";
                    break;
                case RALRIVELSERVERUSERAUTHENTICATIONSTATUS.CANNOTCONNECTOSERVER:
                    strLoginStatusMessage = "Error connecting to Ralrivel Web server";
                    break;
                case RALRIVELSERVERUSERAUTHENTICATIONSTATUS.USERAUTHENTICATEDFAILED:
                    strLoginStatusMessage = "Incorrect username or password";
                    break;
                case RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROVERSIONDOWNGRADE:
                    strLoginStatusMessage = "The Ralrivel Web server mobile compatibility version has decreased";
                    blnProcessUploadSync = true;
                    break;
                case RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROAPPUPDATEREQUIRED:
                    // The server version prints as its enum member name, while the maximum prints
                    // as its integer value.
                    strLoginStatusMessage = "Ralrivel Web server requires mobile compatibility version " + menmRalrivelServerMobileProVersion.ToString() + " and this version of the mobile application only supports up to version " + ((int)RalrivelServerConfigModel.MaximumSupportedMobileProVersion).ToString() + ".\nPlease update this mobile application via the app store.";
                    break;
                case RALRIVELSERVERUSERAUTHENTICATIONSTATUS.FORCECLIENTPROFILERESET:
                    strLoginStatusMessage = "Ralrivel Web server has forced mobile application reset";
                    blnProcessUploadSync = true;
                    break;
                case RALRIVELSERVERUSERAUTHENTICATIONSTATUS.LOCKOUTUSER:
                    // Shows the node's error text only when the node reports ErrorStatus;
                    // otherwise the message is empty.
                    strLoginStatusMessage = ServerUserAuthenticationErrorMessage;
                    break;
                case RALRIVELSERVERUSERAUTHENTICATIONSTATUS.USERNOTIFIEDMOBILEUPDATEREQUIRED:
                    strLoginStatusMessage = "MobilePro updates are required";
                    // Only a version upgrade triggers the sync step; schema, metadata or settings
                    // syncs on their own do not.
                    blnProcessUploadSync = MobileProVersionUpgradeRequired;
                    break;
            }

            // Without an active client profile, the sync step is skipped and the plain message is
            // returned.
            if (blnProcessUploadSync && MobileProApp.Instance.HasActiveClientProfile())
            {
                try
                {
                    // Built through the factory, so the store class is the newest one at or below
                    // the active version, or version TEN when no config is loaded.
                    UploadSyncQueueStoreV10 datUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
                    sqlMobileProSqliteConnectionV10 = (psqlMobileProSqliteConnectionV10 == null) ? MobileProApp.Instance.OpenSqliteConnection() : psqlMobileProSqliteConnectionV10;
                    // The store receives the current message, and its return value replaces it.
                    strLoginStatusMessage = datUploadSyncQueueStoreV10.PendingSyncRecordsDeletedMessage(sqlMobileProSqliteConnectionV10, strLoginStatusMessage);
                }
                finally
                {
                    // Disposes only a connection opened here, never one the caller supplied.
                    if (psqlMobileProSqliteConnectionV10 == null)
                    {
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }
                }
            }

            return strLoginStatusMessage;

        }


    }

    /// <summary>
    /// Adds the device record ID from a V17 response; all login logic is inherited unchanged.
    /// </summary>
    public class RalrivelServerAuthenticateUserResultV17 : RalrivelServerAuthenticateUserResultV10
    {

        public string UserProfileMobileDeviceRecordID
        {
            get
            {
                // Downcasts the node; throws InvalidCastException if it was not created as the V17
                // type.
                return ((FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV17)mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10).UserProfileMobileDeviceRecordID;
            }
        }
    }


    /// <summary>
    /// RalrivelVersion works only when the response node is the V19 type or derives from it.
    /// </summary>
    public class RalrivelServerAuthenticateUserResultV19 : RalrivelServerAuthenticateUserResultV17
    {
        public string RalrivelVersion
        {
            get
            {
                return ((FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV19)mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10).RalrivelVersion;
            }
        }
    }



}
