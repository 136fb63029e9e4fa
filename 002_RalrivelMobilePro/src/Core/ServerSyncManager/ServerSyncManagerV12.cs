using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.ClientProfile;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.DynamicTable.RawDataStorage;
using Ralrivel.MobilePro.Data.FormTemplateVersion;
using Ralrivel.MobilePro.Data.MProSystemObject;
using Ralrivel.MobilePro.Data.MProUserProfile;
using Ralrivel.MobilePro.Data.System.AttachmentFile;
using Ralrivel.MobilePro.Data.System.ChecklistTemplateItem;
using Ralrivel.MobilePro.Data.System.ChecklistTemplateVersion;
using Ralrivel.MobilePro.Data.System.DashboardTabView;
using Ralrivel.MobilePro.Data.System.Entity;
using Ralrivel.MobilePro.Data.System.FormLayout;
using Ralrivel.MobilePro.Data.System.FormTab;
using Ralrivel.MobilePro.Data.System.FormTabView;
using Ralrivel.MobilePro.Data.System.MenuEntry;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.SystemVersion;
using Ralrivel.MobilePro.Data.System.TableDef;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Data.System.WorkflowTemplateVersion;
using Ralrivel.MobilePro.Data.SystemSQLiteObject;
using Ralrivel.MobilePro.Data.UserGroups;
using Ralrivel.MobilePro.Data.UserRestrictions;
using Ralrivel.MobilePro.Data.UserTabView;
using Ralrivel.MobilePro.Services.UserAuthenticationSVC;
using Ralrivel.MobilePro.Utilities;
using FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 = Ralrivel.MobilePro.Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode.FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10;

namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    internal class ServerSyncManagerV12 : ServerSyncManagerV11
    {
        public override FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 AuthenticateUserWithRalrivelWebsite(string pstrRalrivelServerURL, string pstrUserID, string pstrUserPassword, bool pblnBackgroundServerSync, MobileProVersion penmRalrivelServerMobileProVersion)
        {
            // The password is encrypted before it reaches the base authentication.
            return base.AuthenticateUserWithRalrivelWebsite(pstrRalrivelServerURL, pstrUserID, PublicDES3Crypto.EncryptString(pstrUserPassword), pblnBackgroundServerSync, penmRalrivelServerMobileProVersion);
        }
    }
}
