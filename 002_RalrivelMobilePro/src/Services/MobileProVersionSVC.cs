/*
 * Asks the Ralrivel server for its MobileProVersion number through a single data transfer and
 * reuses that call as a reachability probe. GetMobileProVersionNumber returns the version, or
 * reports the server's error text through its out parameter. IsServerAvailable runs it off the
 * calling thread with a short timeout and treats any error text or exception as unavailable.
 */
using Ralrivel.MobilePro.Data;
using System;
using System.Threading.Tasks;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Services
{
    public class MobileProVersionSVC
    {
        /// <summary>
        /// DTS Error message when credentials are not valid
        /// </summary>
        public const string cstrFENREBEXCredentialsNotValidErrorMessage = "Credentials not valid";

        /// <summary>
        /// The default timeout of 30000 / 2 evaluates to 15000 milliseconds. On a response error
        /// the result stays MobileProVersion.UNINITIALIZED and the out parameter carries the
        /// message; otherwise the message stays empty.
        /// </summary>
        public MobileProVersion GetMobileProVersionNumber(string pstrRalrivelServerURL, string pstrUserID, string pstrUserPassword, out string pstrFENREBEXResponseErrorMessage, bool pblnBackgroundServerSync, int pintTimeoutInMilliseconds = (30000 / 2))
        {
            DataTransferService.FENREBEXCoreXmlDocument xmlFENREBEXCoreXmlDocumentRequest = new DataTransferService.FENREBEXCoreXmlDocument
                (DataTransferService.TransferDirection.OUTBOUND);
            DataTransferService.FENREBEXCoreXmlDocument xmlFENREBEXCoreXmlDocumentResponse = new DataTransferService.FENREBEXCoreXmlDocument();

            MobileProVersion result = MobileProVersion.UNINITIALIZED;

            pstrFENREBEXResponseErrorMessage = string.Empty;

            // The request carries one empty record; no fields are set on it.
            xmlFENREBEXCoreXmlDocumentRequest.AppendRecordXmlNode();

            xmlFENREBEXCoreXmlDocumentResponse = FPDSTWS.ExecuteFENREBEXTransfer(pstrRalrivelServerURL,
              "RalrivelMobileProReadMobileProVersionNumber-IntExport", xmlFENREBEXCoreXmlDocumentRequest,
              pstrUserID, pstrUserPassword, pintTimeoutInMilliseconds, pblnBackgroundServerSync);

            if (xmlFENREBEXCoreXmlDocumentResponse.HasResponseError())
            {
                pstrFENREBEXResponseErrorMessage = xmlFENREBEXCoreXmlDocumentResponse.ResponseErrorMessage();
            }
            else
            {
                // Reads the integer from the first response record and casts it to the enum. A
                // number with no matching member is still returned as that cast value.
                result = (MobileProVersion)xmlFENREBEXCoreXmlDocumentResponse.GetRecordXmlNode(0).GetValueInteger("MobileProVersion");
            }

            return result;
        }

        /// <summary>
        /// Determines if the Ralrivel server is available
        /// </summary>
        public async Task<bool> IsServerAvailable()
        {
            bool blnServerAvailable = false;

            await Task.Run(() =>
            {
                try
                {
                    string strFENREBEXResponseErrorMessage;
                    // Uses a 2000 ms timeout and passes false for background sync. The returned
                    // version is ignored; only the error text decides availability.
                    GetMobileProVersionNumber(MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL,
                        MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID, MobileProApp.Instance.msqlMProUserProfileModelV10.Password, out strFENREBEXResponseErrorMessage, false,
                        2000);

                    if (string.IsNullOrWhiteSpace(strFENREBEXResponseErrorMessage))
                    {
                        // no errors, connection has been made and is good
                        blnServerAvailable = true;
                    }
                    else
                    {
                        // cannot connect for some reason
                        blnServerAvailable = false;
                    }
                }
                catch
                {
                    blnServerAvailable = false;
                }
            });

            return blnServerAvailable;
        }
    }
}
