using System;
using System.IO;
using System.Net;
using System.Text;
using Ralrivel.DataTransferService;

namespace Ralrivel.MobilePro.Utilities
{
    /// <summary>
    /// Client side of every call to the Ralrivel server: each call is a FENREBEX transfer named by
    /// a string. Wire form:
    /// <para>POST {server URL}/services/FPDTSWS.asmx, Content-Type text/xml; charset=utf-8, body =
    /// the request FENREBEX document (UTF-8).</para>
    /// <para>Headers FENREBEX-TransferName, FENREBEX-UserID, FENREBEX-Password and
    /// FENREBEX-BackgroundServerSync (true/false), each value escaped with Uri.EscapeDataString.
    /// The password is sent as the caller holds it: PublicDES3Crypto.EncryptString text from
    /// MobileProVersion 12 on, plain text before.</para>
    /// <para>Reply: status 200, body = the response FENREBEX document (UTF-8). A failure the server
    /// reports is a record with Status "Error" and ErrorMessage in that document
    /// (FENREBEXCoreXmlDocument.AppendErrorRecord / HasResponseError). Any other status, no
    /// connection or no reply within the timeout is thrown as a WebException (ProtocolError,
    /// ConnectFailure, Timeout), which ErrorLogV10 turns into the message the user sees.</para>
    /// </summary>
    public partial class FPDSTWS
    {
        /// <summary>
        /// Path of the transfer service under the server URL the user entered at login.
        /// </summary>
        public const string cstrFENREBEXTransferServicePath = "/services/FPDTSWS.asmx";

        /// <summary>
        /// Sends the request document as the named transfer to the given server with the given
        /// credentials and returns the server's response document.
        /// </summary>
        /// <param name="pstrRalrivelServerURL">Server URL as entered at login.</param>
        /// <param name="pstrTransferName">Name of the transfer the server runs.</param>
        /// <param name="pxmlRequestFENREBEXCoreXmlDocument">Request document.</param>
        /// <param name="pstrUserID">User ID.</param>
        /// <param name="pstrPassword">Password, as held by the caller.</param>
        /// <param name="pintTimeoutInMilliseconds">Time allowed for the whole call.</param>
        /// <param name="pblnBackgroundServerSync">True when called by a background sync.</param>
        public static FENREBEXCoreXmlDocument ExecuteFENREBEXTransfer(string pstrRalrivelServerURL, string pstrTransferName, FENREBEXCoreXmlDocument pxmlRequestFENREBEXCoreXmlDocument,
            string pstrUserID, string pstrPassword, int pintTimeoutInMilliseconds, bool pblnBackgroundServerSync)
        {
            byte[] arrRequestBytes = Encoding.UTF8.GetBytes(pxmlRequestFENREBEXCoreXmlDocument.OuterXml);
            HttpWebRequest sysHttpWebRequest = (HttpWebRequest)WebRequest.Create(pstrRalrivelServerURL + cstrFENREBEXTransferServicePath);

            sysHttpWebRequest.Method = "POST";
            sysHttpWebRequest.ContentType = "text/xml; charset=utf-8";
            sysHttpWebRequest.Timeout = pintTimeoutInMilliseconds;
            sysHttpWebRequest.ReadWriteTimeout = pintTimeoutInMilliseconds;
            sysHttpWebRequest.Headers["FENREBEX-TransferName"] = Uri.EscapeDataString(pstrTransferName ?? string.Empty);
            sysHttpWebRequest.Headers["FENREBEX-UserID"] = Uri.EscapeDataString(pstrUserID ?? string.Empty);
            sysHttpWebRequest.Headers["FENREBEX-Password"] = Uri.EscapeDataString(pstrPassword ?? string.Empty);
            sysHttpWebRequest.Headers["FENREBEX-BackgroundServerSync"] = pblnBackgroundServerSync ? "true" : "false";
            sysHttpWebRequest.ContentLength = arrRequestBytes.Length;

            using (Stream sysRequestStream = sysHttpWebRequest.GetRequestStream())
            {
                sysRequestStream.Write(arrRequestBytes, 0, arrRequestBytes.Length);
            }

            using (HttpWebResponse sysHttpWebResponse = (HttpWebResponse)sysHttpWebRequest.GetResponse())
            using (StreamReader sysStreamReader = new StreamReader(sysHttpWebResponse.GetResponseStream(), Encoding.UTF8))
            {
                return new FENREBEXCoreXmlDocument(sysStreamReader.ReadToEnd());
            }
        }
    }
}
