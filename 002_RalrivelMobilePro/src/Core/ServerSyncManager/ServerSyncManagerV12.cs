/*
 * Changes only user authentication: the password is encrypted with PublicDES3Crypto.EncryptString
 * and then passed, with every other argument unchanged, to the inherited authentication method.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.FormTab;
using Ralrivel.MobilePro.Data.System.MenuEntry;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.TableDef;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Services.UserAuthenticationSVC;
using Ralrivel.MobilePro.Utilities;
using FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 = Ralrivel.MobilePro.Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode.FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10;

namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    internal class ServerSyncManagerV12 : ServerSyncManagerV11
    {
        /// <summary>
        /// The base call never receives the plain password. Derived classes such as
        /// ServerSyncManagerV15 keep this encryption unless they override the method again.
        /// </summary>
        public override FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 AuthenticateUserWithRalrivelWebsite(string pstrRalrivelServerURL, string pstrUserID, string pstrUserPassword, bool pblnBackgroundServerSync, MobileProVersion penmRalrivelServerMobileProVersion)
        {
            return base.AuthenticateUserWithRalrivelWebsite(pstrRalrivelServerURL, pstrUserID, PublicDES3Crypto.EncryptString(pstrUserPassword), pblnBackgroundServerSync, penmRalrivelServerMobileProVersion);
        }
    }
}
