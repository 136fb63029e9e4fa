using System;
using System.Net;

using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.Website.Services.UserAuthenticationSVC
{
    /// <summary>
    /// Provides a wrapper around Mobile Pro Ralrivel DTS web services specific to User Authentication.
    /// </summary>
    public class UserAuthenticationSVCV10
    {
        /// <summary>
        /// Call the Ralrivel DTS Web Service with authenticate a Mobile Pro user request.
        /// <para>
        /// Ralrivel Component Version 10
        /// </para>
        /// </summary>
        /// <param name="pstrRalrivelServerURL">The URL of the Ralrivel server to connect to.</param>
        /// <param name="pstrUserID">The User ID for the user to authenticate.</param>
        /// <param name="pstrPassword">The Password for the user to authenticate.</param>
        /// <param name="pdatLastSyncMinMetadataModifyDate">The minimum Metadata Modified Date for the server's return data.</param>
        /// <param name="pdatLastSyncMinMobileDBSchemaModifyDate">The minimum Mobile Database Schema Modified Date for 
        ///     the server's return data.</param>
        /// <param name="pdatLastUserAuthenticationDate">The last date and time Ralrivel authenticated this user.  This
        ///     date and time is reset anytime the Ralrivel database is purged.</param>
        /// <param name="pblnBackgroundServerSync">A boolean flag that determines whether the Ralrivel FiledDTS failure email are sent
        ///     for this export or not.</param>
        public FENREBEXCoreXmlDocument AuthenticateUser(String pstrRalrivelServerURL, String pstrUserID, String pstrPassword,
                DateTime pdatLastSyncMinMetadataModifyDate, DateTime pdatLastSyncMinMobileDBSchemaModifyDate,
                DateTime pdatLastUserAuthenticationDate, Boolean pblnBackgroundServerSync)
        {
            // The request is a single export document holding one record, which is filled in
            // before the transfer is sent.
            FENREBEXCoreXmlDocument fptRequestXmlDoc = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
            FENREBEXRecordXmlNode fptUserAuthenticationRecord = fptRequestXmlDoc.AppendRecordXmlNode();
            // This is a virtual call, so subclasses can add their own fields to the same record.
            // The record must already be appended to the document before this runs.
            this.InitializeFENREBEXRequestRecord(pstrUserID, pstrPassword, pdatLastSyncMinMetadataModifyDate,
                pdatLastSyncMinMobileDBSchemaModifyDate, pdatLastUserAuthenticationDate, fptUserAuthenticationRecord); 

            // This ID selects the transfer the server runs, so it must match a transfer definition
            // on the server exactly.
            String strTransferDefinitionID = "RalrivelMobileProReadUserAuthenticationInfo-IntExport";
            // The user ID and password go into the record and are also passed to the transfer call
            // itself.
            FENREBEXCoreXmlDocument fptUserReturnDataXmlDoc =
                    FPDSTWS.ExecuteFENREBEXTransfer(pstrRalrivelServerURL, strTransferDefinitionID, fptRequestXmlDoc,
                    pstrUserID, pstrPassword, 100000, pblnBackgroundServerSync);

            // The server's reply document is returned as is. Reading the authentication result
            // from it is left to the caller.
            return fptUserReturnDataXmlDoc;
        }// public FENREBEXCoreXmlDocument AuthenticateUser(String pstrRalrivelServerURL, String pstrUserID, String pstrPassword, 
         //      DateTime pdatLastSyncMinMetadataModifyDate, DateTime pdatLastSyncMinMobileDBSchemaModifyDate, 
         //     DateTime pdatLastUserAuthenticationDate, Boolean pblnBackgroundServerSync)

        /// <summary>
        /// Add additional fields to the DTS request record.
        /// <para>
        /// Ralrivel Component Version 10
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
        protected virtual void InitializeFENREBEXRequestRecord(String pstrUserID, String pstrPassword,
                DateTime pdatLastSyncMinMetadataModifyDate, DateTime pdatLastSyncMinMobileDBSchemaModifyDate, 
                DateTime pdatLastUserAuthenticationDate, FENREBEXRecordXmlNode fptFENREBEXRecordXmlNode)
        {
            fptFENREBEXRecordXmlNode.SetValue("UserID", pstrUserID);
            fptFENREBEXRecordXmlNode.SetValue("Password", pstrPassword);
            // All dates are sent as UTC. A value whose Kind is Local or Unspecified is shifted
            // from local time, and a value already marked Utc is unchanged.
            fptFENREBEXRecordXmlNode.SetValue("LastSyncMinMetadataModifyDate", pdatLastSyncMinMetadataModifyDate.ToUniversalTime());
            fptFENREBEXRecordXmlNode.SetValue("LastSyncMinMobileDBSchemaModifyDate", pdatLastSyncMinMobileDBSchemaModifyDate.ToUniversalTime());
            fptFENREBEXRecordXmlNode.SetValue("LastUserAuthenticationDate", pdatLastUserAuthenticationDate.ToUniversalTime());
            fptFENREBEXRecordXmlNode.SetValue("BackgroundServerSync", false);
        }//protected virtual void InitializeFENREBEXRequestRecord(String pstrUserID, String pstrPassword, 
         //      DateTime pdatLastSyncMinMetadataModifyDate, DateTime pdatLastSyncMinMobileDBSchemaModifyDate, 
         //      DateTime pdatLastUserAuthenticationDate, FENREBEXRecordXmlNode fptFENREBEXRecordXmlNode)

        /// <summary>
        /// Call the Ralrivel DTS Web Service with Upload Terms And Conditions Agreement Date request.
        /// <para>
        /// Ralrivel Component Version 10
        /// </para>
        /// </summary>
        /// <param name="pstrUserID">The User ID for the user that accepted the terms and conditions.</param>
        public void UploadTermsAndConditionsAgreementDate(String pstrUserID)
        {
            // Only the first host address is used. When the device reports no addresses, an empty
            // string is sent instead.
            IPAddress[] hostAddresses = SOAPWebServices.GetHostAddress();
            // The document header carries the transfer ID, the host address, the current UTC time
            // and the user ID.
            FENREBEXCoreXmlDocument fptRequestXmlDoc = new FENREBEXCoreXmlDocument(TransferDirection.INBOUND,
                "RalrivelMobileProCreateUserTermsAndConditionsAgreement-IntImport",
                hostAddresses.Length > 0 ? hostAddresses[0].ToString() : String.Empty, DateTime.UtcNow, pstrUserID);
            FENREBEXRecordXmlNode fptUserAuthenticationRecord = fptRequestXmlDoc.AppendRecordXmlNode();
            fptUserAuthenticationRecord.SetValue("UserID", pstrUserID);
            // The acceptance time is taken from the device clock in UTC when this method runs.
            fptUserAuthenticationRecord.SetValue("AcceptanceDateTime", DateTime.UtcNow);

            // Unlike the authentication call, this overload is given no server URL and no
            // credentials.
            FPDSTWS.ExecuteFENREBEXTransfer("RalrivelMobileProCreateUserTermsAndConditionsAgreement-IntImport",
                fptRequestXmlDoc, 100000);
        }// public void UploadTermsAndConditionsAgreementDate(String pstrUserID)
    }
}
