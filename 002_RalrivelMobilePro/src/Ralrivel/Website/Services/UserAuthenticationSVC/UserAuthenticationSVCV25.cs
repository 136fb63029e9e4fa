using System;

using Ralrivel.DataTransferService;
using Ralrivel.MobilePro;

namespace Ralrivel.Website.Services.UserAuthenticationSVC
{
    /// <summary>
    /// Provides a wrapper around Mobile Pro Ralrivel DTS web services specific to User Authentication.
    /// </summary>
    public class UserAuthenticationSVCV25 : UserAuthenticationSVCV17
    {
        /// <summary>
        /// Add additional fields to the DTS request record.
        /// <para>
        /// Ralrivel Component Version 25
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
            // The base call runs the version 17 and version 10 initializers in turn. The record
            // therefore holds every earlier field before the token is added.
            base.InitializeFENREBEXRequestRecord(pstrUserID, pstrPassword, pdatLastSyncMinMetadataModifyDate,
                    pdatLastSyncMinMobileDBSchemaModifyDate, pdatLastUserAuthenticationDate, fptFENREBEXRecordXmlNode);
            // The token is sent exactly as the app currently holds it, so its value depends on
            // whether registration has finished before authentication.
            fptFENREBEXRecordXmlNode.SetValue("PushNotificationToken", MobileProApp.Instance.PushNotificationToken);         
        }//protected override void InitializeFENREBEXRequestRecord(String pstrUserID, String pstrPassword, 
         //      DateTime pdatLastSyncMinMetadataModifyDate, DateTime pdatLastSyncMinMobileDBSchemaModifyDate, 
         //      DateTime pdatLastUserAuthenticationDate, FENREBEXRecordXmlNode fptFENREBEXRecordXmlNode)
    }
}
