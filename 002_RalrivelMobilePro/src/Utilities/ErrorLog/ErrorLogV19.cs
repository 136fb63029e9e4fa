using System;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Dependencies;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Utilities.Email;
using Ralrivel.MobilePro.Core;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Utilities.ErrorLog {
    public class ErrorLogV19 : ErrorLogV10 {

        public ErrorLogV19()
            : base()
        { }



        //
        // @Override Method
        //
        /*
        * This method constructs the MobilePro user details that is used int the error report email
        * pstrServerURLEntry: The ClientProfileSetting entered by the user in the xxamRalrivelServerURLEntry
        * pstrUserIDEntry: The User ID entered by the user in the mclsMProUserProfile
        * pstrEmployeeCode: The Employee Code entered by the user in the mclsMProUserProfile
        */
        protected override String EmailMessageBodyUserInfoSectionContents(String pstrServerURLEntry, String pstrUserIDEntry, String pstrEmployeeCode) {
            // The Ralrivel version falls back to "N/A" when there is no user profile or its version
            // is empty. The compat number is the integer value of ActiveMobileProVersion, so
            // msqlRalrivelServerConfigModel must not be null here.
            return String.Format("MobilePro User Details:\n\nRalrivel Server URL : {0}\nUser ID : {1}\nEmployee Code : {2}\nApp Version Number: {3}\nRalrivel Version Number: {4}\nRalrivel Compat Number: {5}\nPlatform: {6}\nDevice Model: {7}\nOS Version Number: {8}",
            pstrServerURLEntry, 
            pstrUserIDEntry,
            pstrEmployeeCode,
            MobileProAppVersion.AppVersion, 
            (MobileProApp.Instance.MProUserProfileModelV19 != null && !String.IsNullOrEmpty(MobileProApp.Instance.MProUserProfileModelV19.mstrRalrivelVersion)) ? MobileProApp.Instance.MProUserProfileModelV19.mstrRalrivelVersion : "N/A",
            ((int)MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion).ToString(),
            Device.RuntimePlatform.ToString(),
            Xamarin.Essentials.DeviceInfo.Model,
            Xamarin.Essentials.DeviceInfo.VersionString);
        }
    }
}
