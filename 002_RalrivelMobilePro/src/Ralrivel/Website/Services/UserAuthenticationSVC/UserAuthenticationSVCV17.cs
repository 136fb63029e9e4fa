using System;

using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities.ClientProfile;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Xamarin.Forms;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro;
using Xamarin.Essentials;

namespace Ralrivel.Website.Services.UserAuthenticationSVC
{
    /// <summary>
    /// Provides a wrapper around Mobile Pro Ralrivel DTS web services specific to User Authentication.
    /// </summary>
    public class UserAuthenticationSVCV17 : UserAuthenticationSVCV10
    {

        /// <summary>
        /// Add additional fields to the DTS request record.
        /// <para>
        /// Ralrivel Component Version 17
        /// </para>
        /// </summary>
        /// <param name="pstrUserID">The User ID for the user to authenticate.</param>
        /// <param name="pstrPassword">The Password for the user to authenticate.</param>
        /// <param name="pdatLastSyncMinMetadataModifyDate">The minimum Metadata Modified Date for the server's return data.</param>
        /// <param name="pdatLastSyncMinMobileDBSchemaModifyDate">The minimum Mobile Database Schema Modified Date for 
        ///     the server's return data.</param> 
        /// <param name="pdatLastUserAuthenticationDate">The last date and time Ralrivel authenticated this user.  This
        ///     date and time is reset anytime the Ralrivel database is purged.</param>
        /// <param name="fptFENREBEXRecordXmlNode">The current record to initialize fields on.</param>
        protected override void InitializeFENREBEXRequestRecord(String pstrUserID, String pstrPassword,
                DateTime pdatLastSyncMinMetadataModifyDate, DateTime pdatLastSyncMinMobileDBSchemaModifyDate, 
                DateTime pdatLastUserAuthenticationDate, FENREBEXRecordXmlNode fptFENREBEXRecordXmlNode)
        {
            // This default is sent whenever no active profile exists or the active version is
            // below 17, so ProfileCreateDate is always present in the record.
            DateTime datProfileCreateDate = FENREBEXRecordXmlNode.MIN_UTCSQLDATETIME_1900_1_1;
            // The base fields are set first, and the version 17 fields are then added to the same
            // record.
            base.InitializeFENREBEXRequestRecord(pstrUserID, pstrPassword, pdatLastSyncMinMetadataModifyDate,
                    pdatLastSyncMinMobileDBSchemaModifyDate, pdatLastUserAuthenticationDate, fptFENREBEXRecordXmlNode);

            // The install date is sent on every call, whether or not a profile is active.
            fptFENREBEXRecordXmlNode.SetValue("AppInstallDate", ClientProfile.GetAppInstallDateUTC());

            // The enum values match the version numbers, so it compares numerically. The profile
            // store is only read when the server version supports it.
            if (MobileProApp.Instance.HasActiveClientProfile() &&
                    MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion >= MobileProVersion.SEVENTEEN)
            {
                MProUserProfileStoreV17 mdlMProUserProfileStoreV17 = MobileProVersionFactory.
                        CreateVersionedObject<MProUserProfileStoreV17>();
                // The connection is disposed as soon as the date has been read.
                using (MobileProSqliteConnectionV10 conMobileProSqLiteConnection = MobileProApp.Instance.OpenSqliteConnection())
                {
                    // This is converted to UTC to match the other dates in the request.
                    datProfileCreateDate = mdlMProUserProfileStoreV17.GetProfileCreateDate(
                            conMobileProSqLiteConnection).ToUniversalTime();
                }// using (MobileProSqliteConnectionV10 conMobileProSqLiteConnection = MobileProApp.Instance.OpenSqliteConnection())
            }// if( MobileProApp.Instance.HasActiveClientProfile() )

            fptFENREBEXRecordXmlNode.SetValue("ProfileCreateDate", datProfileCreateDate);
            // The platform, OS version and device model come from Xamarin at call time.
            fptFENREBEXRecordXmlNode.SetValue("OS", Device.RuntimePlatform);
            fptFENREBEXRecordXmlNode.SetValue("OSVersion", DeviceInfo.VersionString);
            fptFENREBEXRecordXmlNode.SetValue("AppVersion", MobileProAppVersion.MobileProAppReleaseNumberText);
            fptFENREBEXRecordXmlNode.SetValue("DeviceModel", DeviceInfo.Model);
        }//protected override void InitializeFENREBEXRequestRecord(String pstrUserID, String pstrPassword, 
         //      DateTime pdatLastSyncMinMetadataModifyDate, DateTime pdatLastSyncMinMobileDBSchemaModifyDate, 
         //      DateTime pdatLastUserAuthenticationDate, FENREBEXRecordXmlNode fptFENREBEXRecordXmlNode)
    }
}
