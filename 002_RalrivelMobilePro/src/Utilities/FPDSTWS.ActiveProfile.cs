using Ralrivel.DataTransferService;

namespace Ralrivel.MobilePro.Utilities
{
    public partial class FPDSTWS
    {
        /// <summary>
        /// Sends the request document as the named transfer to the server of the active client
        /// profile, with its user's credentials, and returns the server's response document.
        /// </summary>
        public static FENREBEXCoreXmlDocument ExecuteFENREBEXTransfer(string pstrTransferName, FENREBEXCoreXmlDocument pxmlRequestFENREBEXCoreXmlDocument, int pintTimeoutInMilliseconds)
        {
            return ExecuteFENREBEXTransfer(MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL, pstrTransferName, pxmlRequestFENREBEXCoreXmlDocument,
                MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID, MobileProApp.Instance.msqlMProUserProfileModelV10.Password, pintTimeoutInMilliseconds, false);
        }
    }
}
