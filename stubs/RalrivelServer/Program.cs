// Stand-in: the Ralrivel web server, the other end of the app's Utilities.FPDSTWS.ExecuteFENREBEXTransfer
// (not a package; the real server cannot be had here). It serves HTTP on 127.0.0.1: a POST carries one
// FENREBEX request document, the transfer name and the caller's credentials, and the reply body is the
// response document. Every answer is computed from a SQLite database loaded from seed.sql beside the program.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using Ralrivel.DataTransferService;

namespace RalrivelServer
{
    /// <summary>
    /// Listens on 127.0.0.1:PORT and hands each FENREBEX transfer to <see cref="TransferHandlers"/>.
    /// </summary>
    public class RalrivelServerHost : IDisposable
    {
        #region Constants
        /// <summary>The error text the app looks for when the user or password is wrong.</summary>
        public const string cstrCredentialsNotValidErrorMessage = "Credentials not valid";

        /// <summary>Path of the transfer service under the server URL (FPDSTWS.cstrFENREBEXTransferServicePath).</summary>
        public const string cstrFENREBEXTransferServicePath = "/services/FPDTSWS.asmx";

        /// <summary>Path of the document download the app's attachment sync GETs.</summary>
        public const string cstrKBOutputDocumentPath = "/KBOutputDocument.aspx";
        #endregion

        #region Fields
        private readonly HttpListener mhttpHttpListener = new HttpListener();
        private readonly SqliteConnection msqlSqliteConnection;
        private readonly TransferHandlers mfptTransferHandlers;
        private readonly object mobjDatabaseLock = new object();
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the server's database in memory from the seed file; nothing is served until Start.
        /// </summary>
        public RalrivelServerHost(int pintPort, string pstrSeedFilePath)
        {
            Port = pintPort;
            msqlSqliteConnection = new SqliteConnection("Data Source=:memory:");
            msqlSqliteConnection.Open();

            using (SqliteCommand sqlSqliteCommand = msqlSqliteConnection.CreateCommand())
            {
                sqlSqliteCommand.CommandText = File.ReadAllText(pstrSeedFilePath);
                sqlSqliteCommand.ExecuteNonQuery();
            }

            mfptTransferHandlers = new TransferHandlers(msqlSqliteConnection);
            mhttpHttpListener.Prefixes.Add("http://127.0.0.1:" + pintPort + "/");
        }
        #endregion

        #region Properties
        public int Port { get; }

        public string ServerURL => "http://127.0.0.1:" + Port;
        #endregion

        #region Public Methods
        public void Start()
        {
            mhttpHttpListener.Start();
            new Thread(ListenLoop) { IsBackground = true, Name = "RalrivelServer" }.Start();
        }

        public void Dispose()
        {
            if (mhttpHttpListener.IsListening)
            {
                mhttpHttpListener.Stop();
            }
            mhttpHttpListener.Close();
            msqlSqliteConnection.Dispose();
        }

        /// <summary>
        /// Runs one transfer: checks the credentials, then answers from the database. Transfers run one
        /// at a time, since they share the one database connection.
        /// </summary>
        public FENREBEXCoreXmlDocument ExecuteFENREBEXTransfer(string pstrTransferName, string pstrUserID, string pstrPassword, FENREBEXCoreXmlDocument pxmlRequestXmlDocument)
        {
            FENREBEXCoreXmlDocument xmlResponseXmlDocument;

            lock (mobjDatabaseLock)
            {
                try
                {
                    if (mfptTransferHandlers.CredentialsValid(pstrUserID, pstrPassword) == false)
                    {
                        xmlResponseXmlDocument = TransferHandlers.CreateResponseXmlDocument(pstrTransferName);
                        xmlResponseXmlDocument.AppendErrorRecord(cstrCredentialsNotValidErrorMessage);
                    }
                    else
                    {
                        xmlResponseXmlDocument = mfptTransferHandlers.Execute(pstrTransferName, pstrUserID, pxmlRequestXmlDocument);
                    }
                }
                catch (Exception ex)
                {
                    xmlResponseXmlDocument = TransferHandlers.CreateResponseXmlDocument(pstrTransferName);
                    xmlResponseXmlDocument.AppendErrorRecord("Error executing FENREBEX Transfer '" + pstrTransferName + "': " + ex.Message);
                }
            }

            return xmlResponseXmlDocument;
        }

        /// <summary>
        /// A stored document, or its thumbnail, for a session token the server gave at sign-in; null
        /// when refused.
        /// </summary>
        public byte[] ReadDocument(string pstrDocumentIndex, string pstrSessionInfoToken, bool pblnThumbnail)
        {
            lock (mobjDatabaseLock)
            {
                return int.TryParse(pstrDocumentIndex, out int intDocumentIndex) ? mfptTransferHandlers.ReadDocument(intDocumentIndex, pstrSessionInfoToken, pblnThumbnail) : null;
            }
        }
        #endregion

        #region HTTP
        private void ListenLoop()
        {
            while (mhttpHttpListener.IsListening)
            {
                HttpListenerContext httpHttpListenerContext;
                try
                {
                    httpHttpListenerContext = mhttpHttpListener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was stopped.
                    break;
                }

                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        HandleRequest(httpHttpListenerContext);
                    }
                    catch (Exception)
                    {
                        // The server was stopped while it answered: the caller gets no reply.
                    }
                });
            }
        }

        /// <summary>
        /// A POST to the transfer service path is one transfer, in the app's FPDSTWS wire form: the
        /// body is the request document; the headers FENREBEX-TransferName, FENREBEX-UserID and
        /// FENREBEX-Password (each URI-escaped) carry the transfer name and credentials.
        /// </summary>
        private void HandleRequest(HttpListenerContext phttpHttpListenerContext)
        {
            HttpListenerRequest httpRequest = phttpHttpListenerContext.Request;
            HttpListenerResponse httpResponse = phttpHttpListenerContext.Response;
            string strResponseText;

            try
            {
                string strRequestText;
                using (StreamReader sysStreamReader = new StreamReader(httpRequest.InputStream, Encoding.UTF8))
                {
                    strRequestText = sysStreamReader.ReadToEnd();
                }

                if (httpRequest.HttpMethod == "GET" && httpRequest.Url.AbsolutePath.Equals(cstrKBOutputDocumentPath, StringComparison.OrdinalIgnoreCase))
                {
                    byte[] arrDocumentBytes = ReadDocument(httpRequest.QueryString["documentindex"], httpRequest.QueryString["sessioninfotoken"], httpRequest.QueryString["Thumbnail"] == "1");
                    httpResponse.StatusCode = arrDocumentBytes == null ? 403 : 200;
                    httpResponse.ContentType = "application/octet-stream";
                    httpResponse.ContentLength64 = arrDocumentBytes?.Length ?? 0;
                    httpResponse.OutputStream.Write(arrDocumentBytes ?? new byte[0], 0, arrDocumentBytes?.Length ?? 0);
                    httpResponse.Close();
                    return;
                }
                else if (httpRequest.HttpMethod != "POST" || httpRequest.Url.AbsolutePath.Equals(cstrFENREBEXTransferServicePath, StringComparison.OrdinalIgnoreCase) == false)
                {
                    httpResponse.StatusCode = 404;
                    strResponseText = string.Empty;
                }
                else
                {
                    FENREBEXCoreXmlDocument xmlRequestXmlDocument = new FENREBEXCoreXmlDocument(strRequestText);
                    strResponseText = ExecuteFENREBEXTransfer(HeaderValue(httpRequest, "FENREBEX-TransferName"), HeaderValue(httpRequest, "FENREBEX-UserID"),
                        HeaderValue(httpRequest, "FENREBEX-Password"), xmlRequestXmlDocument).OuterXml;
                    httpResponse.ContentType = "text/xml; charset=utf-8";
                }
            }
            catch (Exception ex)
            {
                httpResponse.StatusCode = 500;
                strResponseText = ex.Message;
            }

            byte[] arrResponseBytes = Encoding.UTF8.GetBytes(strResponseText);
            httpResponse.ContentLength64 = arrResponseBytes.Length;
            httpResponse.OutputStream.Write(arrResponseBytes, 0, arrResponseBytes.Length);
            httpResponse.Close();
        }

        private static string HeaderValue(HttpListenerRequest phttpHttpListenerRequest, string pstrHeaderName)
        {
            return Uri.UnescapeDataString(phttpHttpListenerRequest.Headers[pstrHeaderName] ?? string.Empty);
        }
        #endregion
    }

    public static class Program
    {
        /// <summary>
        /// RalrivelServer PORT [SEEDFILE]: serves until it is stopped; the seed defaults to seed.sql
        /// beside the program.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || int.TryParse(args[0], out int intPort) == false)
            {
                Console.Error.WriteLine("usage: RalrivelServer PORT [SEEDFILE]");
                return 2;
            }

            string strSeedFilePath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "seed.sql");

            using (RalrivelServerHost fptRalrivelServerHost = new RalrivelServerHost(intPort, strSeedFilePath))
            {
                fptRalrivelServerHost.Start();
                Console.WriteLine("Ralrivel server stand-in listening on " + fptRalrivelServerHost.ServerURL + " (seed " + strSeedFilePath + ")");
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
