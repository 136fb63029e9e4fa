/*
 * Makes the two min-version getters read the MobilePro.MinAppVersion and
 * MobilePro.MinAppVersionDeadline keys from the settings child transfer, each returning an empty
 * string when not found. It also adds UserProfileMobileDeviceRecordID.
 */
using Ralrivel.DataTransferService;

namespace Ralrivel.MobilePro.Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode
{
    public class FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV17 : FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10
    {
        public override string GetMobileProMinAppVersionAppSetting()
        {
            return GetMobileProAppSettingFromFENREBEXChildTransferXmlNode(cstrRalrivelMobileProMinAppVersionAppSetting);
        }

        public override string GetMobileProMinAppVersionDeadlineAppSetting()
        {
            return GetMobileProAppSettingFromFENREBEXChildTransferXmlNode(cstrRalrivelMobileProMinAppVersionDeadlineAppSetting);
        }

        public string UserProfileMobileDeviceRecordID
        {
            get
            {
                return GetValue("UserProfileMobileDeviceRecordID");
            }
        }
    }
}
