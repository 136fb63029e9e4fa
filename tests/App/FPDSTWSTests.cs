using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities;
using Xunit;

namespace Ralrivel.MobilePro.Tests.App
{
    /// <summary>
    /// FPDSTWS.ExecuteFENREBEXTransfer against a small HTTP listener on 127.0.0.1.
    /// </summary>
    [CollectionDefinition(nameof(FPDSTWSTests), DisableParallelization = true)]
    public class FPDSTWSTestsCollection
    {
    }

    // Runs alone: its timeout test needs a machine that is not busy with other tests.
    [Collection(nameof(FPDSTWSTests))]
    public class FPDSTWSTests
    {
        /// <summary>
        /// Binds port 0 so the system picks an unused loopback port, then releases it. Nothing
        /// holds the port after this returns, so the caller binds it again straight away.
        /// </summary>
        private static int FreePort()
        {
            TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            int intPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return intPort;
        }

        /// <summary>
        /// Answers one request with the document the handler builds from it.
        /// </summary>
        private static (string strServerURL, Task<HttpListenerRequest> tskRequest, Task<string> tskBody) ServeOnce(Func<FENREBEXCoreXmlDocument, FENREBEXCoreXmlDocument> pfncReply)
        {
            int intPort = FreePort();
            HttpListener sysHttpListener = new HttpListener();
            sysHttpListener.Prefixes.Add("http://127.0.0.1:" + intPort + "/");
            sysHttpListener.Start();
            TaskCompletionSource<HttpListenerRequest> tcsRequest = new TaskCompletionSource<HttpListenerRequest>();
            TaskCompletionSource<string> tcsBody = new TaskCompletionSource<string>();
            // Serves exactly one request. The listener stops after the first reply, so a second
            // call to the same URL finds no server.
            Task.Run(async () =>
            {
                HttpListenerContext sysContext = await sysHttpListener.GetContextAsync();
                // The whole request body is read before the reply is built, because the handler
                // receives the parsed request document.
                string strBody = new StreamReader(sysContext.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] arrReply = Encoding.UTF8.GetBytes(pfncReply(new FENREBEXCoreXmlDocument(strBody)).OuterXml);
                sysContext.Response.ContentType = "text/xml; charset=utf-8";
                sysContext.Response.OutputStream.Write(arrReply, 0, arrReply.Length);
                sysContext.Response.Close();
                // These tasks complete only after the reply is closed, so awaiting them never
                // holds up the client waiting for its answer.
                tcsRequest.SetResult(sysContext.Request);
                tcsBody.SetResult(strBody);
                sysHttpListener.Stop();
            });
            return ("http://127.0.0.1:" + intPort, tcsRequest.Task, tcsBody.Task);
        }

        private static FENREBEXCoreXmlDocument VersionRequest()
        {
            FENREBEXCoreXmlDocument xmlRequest = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
            xmlRequest.AppendRecordXmlNode().SetValue("UserID", "tech1");
            return xmlRequest;
        }

        [Fact]
        public void ServerErrorRecordIsReturnedForTheCallerToRead()
        {
            var (strServerURL, tskRequest, tskBody) = ServeOnce(xmlRequest =>
            {
                FENREBEXCoreXmlDocument xmlReply = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
                xmlReply.AppendErrorRecord("Credentials not valid");
                return xmlReply;
            });

            // The server's error comes back as an ordinary reply. The call returns the error
            // record instead of throwing, and the caller reads it.
            FENREBEXCoreXmlDocument xmlResponse = FPDSTWS.ExecuteFENREBEXTransfer(strServerURL, "RalrivelMobileProReadMobileProVersionNumber-IntExport",
                VersionRequest(), "tech1", "wrong", 5000, false);

            Assert.True(xmlResponse.HasResponseError());
            Assert.Contains("Credentials not valid", xmlResponse.ResponseErrorMessage());
        }

        [Fact]
        public void NoServerIsAConnectFailure()
        {
            // FreePort has already released this port, so nothing listens on it and the connection
            // is refused.
            WebException sysWebException = Assert.Throws<WebException>(() => FPDSTWS.ExecuteFENREBEXTransfer("http://127.0.0.1:" + FreePort(),
                "RalrivelMobileProReadMobileProVersionNumber-IntExport", VersionRequest(), "tech1", "pw", 5000, false));

            // ErrorLogV10.IsConnectionError counts both as a connection failure (.NET reports a
            // refused connection as UnknownError).
            Assert.Contains(sysWebException.Status, new[] { WebExceptionStatus.ConnectFailure, WebExceptionStatus.UnknownError });
        }

        [Fact]
        public void ServerThatDoesNotAnswerInTimeIsATimeout()
        {
            // The listener is started but never asks for a context, so no request is ever
            // answered.
            int intPort = FreePort();
            HttpListener sysHttpListener = new HttpListener();
            sysHttpListener.Prefixes.Add("http://127.0.0.1:" + intPort + "/");
            sysHttpListener.Start();
            try
            {
                // 500 ms keeps the wait short. The status must be Timeout, not a connect failure.
                WebException sysWebException = Assert.Throws<WebException>(() => FPDSTWS.ExecuteFENREBEXTransfer("http://127.0.0.1:" + intPort,
                    "RalrivelMobileProReadMobileProVersionNumber-IntExport", VersionRequest(), "tech1", "pw", 500, false));

                Assert.Equal(WebExceptionStatus.Timeout, sysWebException.Status);
            }
            finally
            {
                // Stopped in finally so the port is released even when the assertion fails.
                sysHttpListener.Stop();
            }
        }
    }
}
