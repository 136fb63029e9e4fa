/*
 * Runs the app's first-sign-in sync steps against a locally hosted server and checks what lands in
 * the device's SQLite database and attachment folder. The constructor builds all process-wide
 * state for one test: a server on a free loopback port, device storage in a new folder, Forms and
 * the platform services registered as Android would, and an app holding a new client profile,
 * database path, server configuration and credentials. Each test calls
 * SignInAndSyncSchemaSettingsAndMetadata first, then any data syncs it needs; the appointment and
 * attachment tests also call DownloadTransactionalData before using those records. ReadIDs reads
 * query results back, and Dispose stops the server and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Dependencies;
using Ralrivel.MobilePro.Droid.Dependencies;
using Ralrivel.MobilePro.Services.AttachmentSVC;
using Ralrivel.MobilePro.Services.LookupTablesSVC;
using Ralrivel.MobilePro.Services.TransactionalTablesSVC;
using Ralrivel.MobilePro.Utilities;
using RalrivelServer;
using Xamarin.Forms;
using Xunit;

namespace Ralrivel.MobilePro.Tests.App
{
    /// <summary>
    /// Runs alone: the app, Xamarin.Forms and the device's storage folders are process-wide.
    /// </summary>
    [CollectionDefinition(nameof(ServerSyncTests), DisableParallelization = true)]
    public class ServerSyncTestsCollection
    {
    }

    /// <summary>
    /// A first sign-in's syncs against the server stand-in, each into a new SQLite database in a
    /// temporary device folder: the app as Android starts it (Forms.Init, the 003 services), on
    /// the loading page the first sync shows.
    /// </summary>
    [Collection(nameof(ServerSyncTests))]
    public class ServerSyncTests : IDisposable
    {
        /// <summary>
        /// Started in the constructor and disposed in Dispose; its ServerURL feeds both the sign-in
        /// call and the app's server configuration.
        /// </summary>
        private readonly RalrivelServerHost mfptServer;
        /// <summary>
        /// Holds the fields the sync code reads: the active profile name, the database path, the
        /// server configuration and the user profile.
        /// </summary>
        private readonly MobileProApp mfptMobileProApp;
        // Taken once: a device's storage moves the temporary folder into itself.
        private static readonly string cstrTemporaryFolder = Path.GetTempPath();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance gets its own
        /// folder and therefore a new database; Dispose deletes it.
        /// </summary>
        private readonly string mstrDeviceFolder = Path.Combine(cstrTemporaryFolder, "sync-test-" + Guid.NewGuid().ToString("N"));

        public ServerSyncTests()
        {
            // Binding to port 0 makes the operating system choose an unused loopback port. The
            // listener is stopped at once so the server can take that port.
            var tcpFreePort = new TcpListener(IPAddress.Loopback, 0);
            tcpFreePort.Start();
            int intPort = ((IPEndPoint)tcpFreePort.LocalEndpoint).Port;
            tcpFreePort.Stop();
            // The server is built from seed.sql in the test output folder.
            mfptServer = new RalrivelServerHost(intPort, Path.Combine(AppContext.BaseDirectory, "seed.sql"));
            mfptServer.Start();

            // Storage is pointed at the per-test folder before Forms, the app or the profile
            // helper touch any files.
            AndroidDevice.Device.UseStorage(mstrDeviceFolder);
            Directory.CreateDirectory(Path.Combine(mstrDeviceFolder, ".local", "share"));

            // Forms is initialised with a new activity before the services are registered and the
            // app is created, in the order an Android start uses.
            Forms.Init(new Android.App.Activity(), null);
            // The app resolves these four interfaces through DependencyService, so each needs a
            // registered implementation before the app runs.
            DependencyService.Register<IUtilities, AndroidUtilities>();
            DependencyService.Register<IFileHelper, Droid.Core.FileHelper>();
            DependencyService.Register<IAppVersionProvider, AppVersionProvider>();
            DependencyService.Register<ILocalNotificationManager, LocalNotificationManager>();

            mfptMobileProApp = new MobileProApp();
            // The loading page is set because the first sync runs on it.
            mfptMobileProApp.MainPage = new MobilePro.UI.Pages.LoadingPage();
            // The tests stop at the data: loading the main page and scheduling the next sync are
            // the app's part.
            MessagingCenter.Unsubscribe<object>(mfptMobileProApp, "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_LOADMOBILEAPPLICATIONVERSIONEDMAINPAGE");

            // What signing in leaves for a new client profile.
            mfptMobileProApp.mstrActiveClientProfileName = mfptMobileProApp.mfptClientProfileHelperAPI.CreateNewClientProfileFolderStructure();
            // The database file goes into the new profile's database folder, so every test starts
            // with an empty file.
            mfptMobileProApp.RalrivelMobileProSqliteDBFileNameAndPath = Path.Combine(mfptMobileProApp.mfptClientProfileHelperAPI.GetDatabaseFolderPath(), "RalrivelMobilePro.db3");
            // Only this configuration exists, and it is marked active, so the sync code talks to
            // this test's server.
            mfptMobileProApp.msqlRalrivelServerConfigModel = new RalrivelServerConfigModel { RalrivelWebServerURL = mfptServer.ServerURL, IsActiveConfiguration = true };
            // These credentials match the ones the sign-in helper passes. The attachment test
            // later reads the session token from this same object.
            mfptMobileProApp.msqlMProUserProfileModelV10 = new MProUserProfileModelV10 { mstrUserID = "tech", Password = "tech123" };
        }

        public void Dispose()
        {
            mfptServer.Dispose();
            MobileProSqliteConnectionV10.ClearAllPools();
            Directory.Delete(mstrDeviceFolder, true);
        }

        /// <returns>the sign-in's status, which sends a new profile to this sync</returns>
        private RALRIVELSERVERUSERAUTHENTICATIONSTATUS SignInAndSyncSchemaSettingsAndMetadata()
        {
            // Checks the server's MobileProVersion and signs in. The result carries that version,
            // and the next step uses it.
            RalrivelServerAuthenticateUserResultV10 fptLoginResult = ServerSyncManagerV10.ValidateMobileProVersionAndLoginToServer(mfptServer.ServerURL, "tech", "tech123", false);
            RALRIVELSERVERUSERAUTHENTICATIONSTATUS enmLoginStatus = fptLoginResult.LoginStatus;
            // The factory builds the versioned sync manager for the server's version, which then
            // syncs the schema, app settings and metadata that the later data syncs read.
            MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(fptLoginResult.menmRalrivelServerMobileProVersion)
                .PerformServerSchemaAppSettingsAndMetaDataSync(fptLoginResult, CancellationToken.None);
            return enmLoginStatus;
        }

        /// <summary>
        /// Reads the first column of every row as a 64-bit integer, in the order the SQL gives. A
        /// query with no rows returns an empty list. The reader and connection are disposed before
        /// the list is returned.
        /// </summary>
        private List<long> ReadIDs(string pstrSQL)
        {
            var lstIDs = new List<long>();
            using (MobileProSqliteConnectionV10 sqlConnection = mfptMobileProApp.OpenSqliteConnection())
            using (var sqlReader = sqlConnection.ExecuteDataReader(pstrSQL))
            {
                while (sqlReader.Read())
                {
                    lstIDs.Add(sqlReader.GetInt64(0));
                }
            }
            return lstIDs;
        }

        private void DownloadTransactionalData()
        {
            // Downloads transactional records in two steps. The parent table list is built on a
            // connection of its own, and that connection is closed before the download starts.
            TransactionalTablesSVCV10 fptTransactionalTablesSVC = MobileProVersionFactory.CreateVersionedObject<TransactionalTablesSVCV10>();
            using (MobileProSqliteConnectionV10 sqlConnection = mfptMobileProApp.OpenSqliteConnection())
            {
                fptTransactionalTablesSVC.InitializeParentTransactionalTablesList(sqlConnection);
            }
            fptTransactionalTablesSVC.SyncAllTransactionalDataFromServer(CancellationToken.None);
        }

        [Fact]
        public void LookupSyncStoresTheServersLookupRows()
        {
            SignInAndSyncSchemaSettingsAndMetadata();

            // The lookup sync needs the schema from the sign-in sync. Afterwards the Address table
            // holds exactly IDs 1 and 2.
            MobileProVersionFactory.CreateVersionedObject<LookupTablesSVCSVCV10>().SyncAllLookupDataFromServer(CancellationToken.None);

            Assert.Equal(new long[] { 1, 2 }, ReadIDs("SELECT ID FROM Address ORDER BY ID"));
        }

        [Fact]
        public void ATableThatIsAParentOnlyInTheFirstDependencyRowIsAParent()
        {
            SignInAndSyncSchemaSettingsAndMetadata();

            TransactionalTablesSVCV10 fptTransactionalTablesSVC = MobileProVersionFactory.CreateVersionedObject<TransactionalTablesSVCV10>();
            using (MobileProSqliteConnectionV10 sqlConnection = mfptMobileProApp.OpenSqliteConnection())
            {
                fptTransactionalTablesSVC.InitializeParentTransactionalTablesList(sqlConnection);
            }

            // Incident is in the second column of only the first dependency row.
            // IsParentTransactionalTable must still count it as a parent.
            Assert.Equal("Incident", fptTransactionalTablesSVC.marrTransactionTableParentDependenciesList[0][1]);
            Assert.True(fptTransactionalTablesSVC.IsParentTransactionalTable("Incident"));
        }

        [Fact]
        public void SavingTwoAppointmentsQueuesOnlyTheChangedOne()
        {
            SignInAndSyncSchemaSettingsAndMetadata();
            DownloadTransactionalData();

            DynamicTableStoreV10 fptDynamicTableStore = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            MobileProSqliteTransactionV10 sqlTransaction = mfptMobileProApp.BeginSqliteTransaction();
            try
            {
                // Ordering by ID puts 3001 at index 0 and 3002 at index 1.
                List<DynamicTableRecordV10> lstAppointments = fptDynamicTableStore.FetchMultiple(sqlTransaction, "Timesheetdetail", pstrFilterClause: "ID IN (3001, 3002)", pstrOrderByClause: "ID");
                // Only record 3001 gets a new Subject; record 3002 is left as it was fetched.
                lstAppointments[0]["Subject"].ValueString = "Pump inspection, moved to the afternoon";
                // Both records are handed to the store. The assertion then shows that only the
                // modified one reaches the upload queue.
                fptDynamicTableStore.InsertUpdateDelete(sqlTransaction, "Timesheetdetail", lstAppointments);
                sqlTransaction.CommitSqliteTransaction();
            }
            finally
            {
                // This runs whether or not the commit is reached. An exception before the commit
                // still gets a rollback, and the transaction is released in every case.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlTransaction);
            }

            // RecordID is cast to INTEGER because ReadIDs reads Int64. Exactly one queued row, for
            // 3001, is expected.
            Assert.Equal(new long[] { 3001 }, ReadIDs("SELECT CAST(RecordID AS INTEGER) FROM UploadSyncQueue WHERE MobileDBSchemaName = 'Timesheetdetail'"));
        }

        [Fact]
        public void AttachmentSyncSavesTheServersDocumentAndMarksItDownloaded()
        {
            SignInAndSyncSchemaSettingsAndMetadata();
            DownloadTransactionalData();

            // a document that cannot be written is an error, and the record stays to download
            string strAttachmentsFolder = mfptMobileProApp.mfptClientProfileHelperAPI.GetAttachmentsFolderPath();
            // With the attachments folder gone, the document cannot be written, so the sync must
            // fail.
            Directory.Delete(strAttachmentsFolder, true);
            // ThrowsAny accepts any exception type, including subclasses.
            Assert.ThrowsAny<Exception>(() => new AttachmentSVCV10().SyncAllAttachmentDataFromServer(CancellationToken.None));
            // ReadIDs is reused to read the flag: 0 means document 5001 is still waiting to be
            // downloaded.
            Assert.Equal(new long[] { 0 }, ReadIDs("SELECT MobileProIsDownloaded FROM Attachment WHERE DocumentIndex = 5001"));
            // The folder is restored so the second sync can write the document.
            Directory.CreateDirectory(strAttachmentsFolder);

            new AttachmentSVCV10().SyncAllAttachmentDataFromServer(CancellationToken.None);

            string strFilePath;
            using (MobileProSqliteConnectionV10 sqlConnection = mfptMobileProApp.OpenSqliteConnection())
            {
                // The flag is now 1 for the same document.
                Assert.Equal(1, sqlConnection.ExecuteScalar<long>("SELECT MobileProIsDownloaded FROM Attachment WHERE DocumentIndex = 5001"));
                // The stored MobileProFilePath is turned into the file's path on disk before its
                // bytes are read.
                strFilePath = mfptMobileProApp.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(
                    sqlConnection.ExecuteScalar<string>("SELECT MobileProFilePath FROM Attachment WHERE DocumentIndex = 5001"));
            }
            // The server's own copy is fetched with the session token the sign-in left in the user
            // profile, then compared byte for byte with the saved file.
            byte[] arrServerDocument = mfptServer.ReadDocument("5001", mfptMobileProApp.msqlMProUserProfileModelV10.mstrSessionInfoToken, false);
            Assert.Equal(arrServerDocument, File.ReadAllBytes(strFilePath));

            // changed twice on the device, the server's document is still the one kept to revert to
            AttachmentUtilities.UpdateAttachmentFile(strFilePath, Convert.ToBase64String(new byte[] { 1 }), ".txt", false).Wait();
            // The second update writes byte 2 over the byte 1 written by the first.
            AttachmentUtilities.UpdateAttachmentFile(strFilePath, Convert.ToBase64String(new byte[] { 2 }), ".txt", false).Wait();
            // The working file holds only the latest content.
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(strFilePath));
            // The file at GetOVFilePath still holds the server's bytes after two updates. So the
            // first update kept the original, and the second did not overwrite it.
            Assert.Equal(arrServerDocument, File.ReadAllBytes(AttachmentUtilities.GetOVFilePath(strFilePath)));
        }
    }
}
