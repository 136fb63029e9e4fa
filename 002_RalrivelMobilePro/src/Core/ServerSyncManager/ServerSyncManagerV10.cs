/*
 * Drives the device's synchronization with the web server: it checks the server's version, logs
 * the user in, upgrades the local SQLite schema to match, refreshes schema, settings and metadata,
 * and then runs the upload, download, lookup, attachment and extended sync passes.
 * ValidateMobileProVersionAndLoginToServer produces the login result that
 * PerformServerSchemaAppSettingsAndMetaDataSync applies inside one transaction. PerformServerSync
 * runs uploads and transactional downloads on the calling thread, and it starts lookup, attachment
 * and initial extended passes as background tasks. Shared state lives on the app instance: thread
 * references, in-progress flags guarded by mobjServerSyncLock, the app-wide cancellation token
 * source and an active sync count that each pass raises before it starts and lowers in its finally
 * block. Progress goes out as MessagingCenter started and completed messages that carry the sync
 * type and whether the pass ended in error or cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Utilities;
using Xamarin.Forms;
using Xamarin.Essentials;
using static Ralrivel.DataTransferService.FENREBEXCoreXmlDocument;

namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    /// <summary>
    /// Holds no fields of its own, so any instance will do as a message sender; the code creates a
    /// fresh one through the version factory for each MessagingCenter send. Instances are made
    /// through the version factory for a given version. The virtual members (website
    /// authentication, schema delete statements, transaction history sync and application upgrade)
    /// are the points where a type returned for another version can supply its own behaviour.
    /// </summary>
    internal class ServerSyncManagerV10
    {
        /// <summary>
        /// Asks the server for its version, sending the password after PublicDES3Crypto encryption,
        /// and builds a result object of the type for that version. A server message containing
        /// "Credentials not valid" sets mblnInvalidUserCredentials and returns without a website
        /// login. Any other non-empty message throws. No message stamps the authentication time and
        /// runs the full login through a manager made for that version. Every failure leaves as a
        /// MobileProException that wraps the original exception.
        /// </summary>
        public static RalrivelServerAuthenticateUserResultV10 ValidateMobileProVersionAndLoginToServer(string pstrRalrivelServerURL,
                string pstrUserID,
                string pstrUserPassword,
                bool pblnBackgroundServerSync)
        {
            RalrivelServerAuthenticateUserResultV10 fptAuthenticateUserResult;
            ServerSyncManagerV10 fptServerSyncManagerV10;
            Services.MobileProVersionSVC fptGetMobileProVersionNumberSVC = new Services.MobileProVersionSVC();
            // Filled through the out parameter of the version call and reused by the catch as the
            // message of the wrapping exception. If neither the server nor the catch sets it, the
            // wrapper carries an empty message.
            string strServerMessage = string.Empty;

            try
            {
                MobileProVersion menmMobileProVersion = fptGetMobileProVersionNumberSVC.GetMobileProVersionNumber(pstrRalrivelServerURL,
                        pstrUserID, DataTransferService.PublicDES3Crypto.EncryptString(pstrUserPassword),
                        out strServerMessage, pblnBackgroundServerSync, 15000);
                // An UNINITIALIZED reply from the server is treated as version TEN, the lowest
                // versioned object this class builds, so the factory below always gets a concrete
                // version.
                if (menmMobileProVersion == MobileProVersion.UNINITIALIZED)
                {
                    menmMobileProVersion = MobileProVersion.TEN;
                }

                // The versioned result type is chosen from the server's version, and that version
                // is also stored on the result. PerformServerSchemaAppSettingsAndMetaDataSync
                // later reads it back to decide what to upgrade to.
                fptAuthenticateUserResult = MobileProVersionFactory.CreateVersionedObject<RalrivelServerAuthenticateUserResultV10>(menmMobileProVersion);
                fptAuthenticateUserResult.menmRalrivelServerMobileProVersion = menmMobileProVersion;
                if (String.IsNullOrEmpty(strServerMessage) == false)
                {
                    // A substring match, not an equality test. Bad credentials are returned on the
                    // result rather than thrown, and in that case the authentication response node
                    // on the result stays unset because no website login runs.
                    if (strServerMessage.Contains("Credentials not valid"))
                    {
                        fptAuthenticateUserResult.mblnInvalidUserCredentials = true;
                    }
                    else
                    {
                        // Thrown inside the try, so the catch below rewraps it; strServerMessage
                        // still holds the server's text, so the outer exception repeats that
                        // message with this one as its inner exception.
                        throw new MobileProException(strServerMessage, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }
                }
                else if (fptAuthenticateUserResult.menmRalrivelServerMobileProVersion != MobileProVersion.UNINITIALIZED)
                {
                    // Recorded in UTC, and recorded before the website call, so it marks when
                    // authentication began rather than when it finished.
                    fptAuthenticateUserResult.mdatUserAuthenticationTimestamp = DateTime.UtcNow;
                    // Get a ServerSyncManager for the correct Version...
                    fptServerSyncManagerV10 = MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(menmMobileProVersion);
                    // The website authentication method is virtual and is called on a manager
                    // built for the server's version, so an override for that version is the one
                    // that runs here.
                    fptAuthenticateUserResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 = fptServerSyncManagerV10.AuthenticateUserWithRalrivelWebsite(
                            pstrRalrivelServerURL, pstrUserID, pstrUserPassword, pblnBackgroundServerSync, menmMobileProVersion);
                }
            }
            catch (Exception ex)
            {
                // Matched on the transfer name in the exception text. When the server has no
                // active version transfer, the raw error is replaced with a message saying the
                // feature or transfer is not enabled.
                if (ex.Message.Contains("Cannot find Active FENREBEX Transfer 'RalrivelMobileProReadMobileProVersionNumber-IntExport'"))
                {
                    strServerMessage = "Mobile Pro application feature or 'ReadMobileProVersionNumber' FENREBEX Transfer is not enabled on Ralrivel Server";
                }
                else if (ServerSyncTimeoutError(ex))
                {
                    strServerMessage = "Timeout error occurred attempting to connect to the Ralrivel Web Server";
                }

                // Reached for every failure, including the MobileProException thrown above and
                // ones thrown by the version call. Only the two recognised cases get a new
                // message; otherwise the server's message, possibly empty, is kept and the
                // original exception becomes the inner exception.
                throw new MobileProException(strServerMessage, ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            return fptAuthenticateUserResult;
        }

        /// <summary>
        /// True in either of two cases. The first is when the message names a failure of the
        /// version transfer and the exception two levels down the InnerException chain is a
        /// WebException. The second is when the message contains any of the three socket error
        /// texts. For example, a transfer error whose inner exception has no inner exception of its
        /// own returns false, because the null checks stop the test before the type check.
        /// </summary>
        public static bool ServerSyncTimeoutError(Exception ex)
        {
            return ((ex.Message.Contains("Error executing FENREBEX Transfer 'RalrivelMobileProReadMobileProVersionNumber-IntExport'") &&
                    ex.InnerException != null && ex.InnerException.InnerException != null && (ex.InnerException.InnerException is System.Net.WebException)) ||
                    ex.Message.Contains("Error: SecureChannelFailure") || ex.Message.Contains("Error: NameResolutionFailure") || ex.Message.Contains("Error: ConnectFailure"));
        }

        /// <summary>
        /// Sends the last metadata, schema and user authentication dates to the server's
        /// authentication service and parses record 0 of the reply into a response node of the
        /// server's version type. A reply with ErrorStatus set throws, unless it also asks to lock
        /// the user out or to wipe mobile data; those two cases are returned for the caller to act
        /// on. Any failure is wrapped in a message naming the user and the server URL.
        /// </summary>
        public virtual Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode.FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 AuthenticateUserWithRalrivelWebsite(
            string pstrRalrivelServerURL,
            string pstrUserID,
            string pstrUserPassword,
            bool pblnBackgroundServerSync,
            MobileProVersion penmRalrivelServerMobileProVersion)
        {
            Website.Services.UserAuthenticationSVC.UserAuthenticationSVCV10 fptUserAuthenticationSVC;
            FENREBEXCoreXmlDocument fptAuthenticateUserResult = null;
            Data.System.MobileDBSchema.MobileDBSchemaStoreV10 fptMobileDBSchemaStoreV10;
            // These three dates stay at the minimum SQL datetime unless an active client profile
            // exists, so a device without a profile sends that minimum for all of them.
            DateTime datLastMetaDataSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            DateTime datLastMobileDBSchemaSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            // Created before the try, for the server's version, so the object returned at the end
            // is always of the type matching that version.
            Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode.FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 fptFMTReadUserAuthenticationInfoIntExpResponseXmlNode = 
                    MobileProVersionFactory.CreateVersionedObject<Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode.FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10>(penmRalrivelServerMobileProVersion);
            DateTime datLastUserAuthenticationDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

            try
            {
                // The authentication service is also version-specific, so the request format
                // follows the server's version and not the app's current one.
                fptUserAuthenticationSVC = MobileProVersionFactory.CreateVersionedObject<Website.Services.UserAuthenticationSVC.UserAuthenticationSVCV10>(penmRalrivelServerMobileProVersion);

                if (MobileProApp.Instance.HasActiveClientProfile())
                {
                    fptMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<Data.System.MobileDBSchema.MobileDBSchemaStoreV10>();
                    Data.System.MProUserProfile.MProUserProfileStoreV10 fptMProUserProfileStore = MobileProVersionFactory.CreateVersionedObject<Data.System.MProUserProfile.MProUserProfileStoreV10>();
                    // The connection is opened only for these three reads and is disposed by the
                    // using block before the network call.
                    using (Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 fptSqliteDBConnection = MobileProApp.Instance.OpenSqliteConnection())
                    {
                        datLastMetaDataSyncDate = fptMobileDBSchemaStoreV10.FetchLastMetaDataSyncDate(fptSqliteDBConnection);
                        datLastMobileDBSchemaSyncDate = fptMobileDBSchemaStoreV10.FetchLastMobileDBSchemaSyncDate(fptSqliteDBConnection);
                        // The last authentication date comes from the stored user profile row read
                        // on the same connection as the two schema dates.
                        datLastUserAuthenticationDate = fptMProUserProfileStore.Fetch(fptSqliteDBConnection).mdatLastUserAuthenticationDate;
                    }
                }

                fptAuthenticateUserResult = fptUserAuthenticationSVC.AuthenticateUser(
                        pstrRalrivelServerURL, pstrUserID, pstrUserPassword,
                        datLastMetaDataSyncDate, datLastMobileDBSchemaSyncDate, datLastUserAuthenticationDate, pblnBackgroundServerSync);

                // Only the first record of the returned transfer document is read; any further
                // records are ignored.
                fptFMTReadUserAuthenticationInfoIntExpResponseXmlNode.Initialize(fptAuthenticateUserResult.GetRecordXmlNode(0));

                if (fptFMTReadUserAuthenticationInfoIntExpResponseXmlNode.ErrorStatus == true &&
                    fptFMTReadUserAuthenticationInfoIntExpResponseXmlNode.LockOutUser == false &&
                    fptFMTReadUserAuthenticationInfoIntExpResponseXmlNode.WipeMobileDataOnNextLogin == false)
                {
                    throw new MobileProException(fptFMTReadUserAuthenticationInfoIntExpResponseXmlNode.ResponseErrorMessage(),
                            StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

            }
            catch (Exception ex)
            {
                // Also wraps the MobileProException thrown for ErrorStatus, so the server's error
                // text ends up as the inner exception's message under this generic login failure.
                throw new MobileProException("Unable to login user '" + pstrUserID + "' to Ralrivel Web server '" + pstrRalrivelServerURL + "'",
                        ex, StatusMessageType.ServerSync, MobileProExceptionDisplayType.DEFAULT);
            }

            return fptFMTReadUserAuthenticationInfoIntExpResponseXmlNode;
        }


        /// <summary>
        /// Maps each record of the settings child transfer onto a settings model and merges it
        /// through the caller's transaction. The method neither commits nor rolls back, so the
        /// caller's transaction decides whether the settings are kept. An empty child transfer
        /// merges nothing. A failure on any record stops the loop, leaves the earlier merges in the
        /// transaction and rethrows as a MobileProException.
        /// </summary>
        public void InsertOrUpdateApplicationSettingsToSqliteDB(Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10,
                FENREBEXChildTransferXmlNode pfptApplicationSettingsFENREBEXChildTransferXmlNode)
        {
            try
            {
                Data.Application.MProApplicationSetting.MProApplicationSettingStoreV10 fptMProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<Data.Application.MProApplicationSetting.MProApplicationSettingStoreV10>();
                for (int intRecordIndex = 0; intRecordIndex < pfptApplicationSettingsFENREBEXChildTransferXmlNode.RecordXmlNodeCount(); intRecordIndex++)
                {
                    FENREBEXRecordXmlNode fptRecord = pfptApplicationSettingsFENREBEXChildTransferXmlNode.GetRecordXmlNode(intRecordIndex);

                    Data.Application.MProApplicationSetting.MProApplicationSettingModelV10 fptMProApplicationSettingModelV10 = MobileProVersionFactory.CreateVersionedObject<Data.Application.MProApplicationSetting.MProApplicationSettingModelV10>();
                    // SettingKey, Value, TextValue and Label default to null when read, while
                    // Comments and SelectList default to an empty string.
                    fptMProApplicationSettingModelV10.mstrSettingKey = fptRecord.GetValue("SettingKey", null);
                    fptMProApplicationSettingModelV10.mstrValue = fptRecord.GetValue("Value", null);
                    // Enum.Parse is case-sensitive and throws on a null or unknown name. If
                    // DataType comes back as null, or as a name that ApplicationSettingDataType
                    // does not define, the whole import fails through the catch below.
                    fptMProApplicationSettingModelV10.menmDataType = (Data.Application.MProApplicationSetting.ApplicationSettingDataType)Enum.Parse(typeof(Data.Application.MProApplicationSetting.ApplicationSettingDataType), fptRecord.GetValue("DataType", null));
                    fptMProApplicationSettingModelV10.mstrComments = fptRecord.GetValue("Comments", string.Empty);
                    fptMProApplicationSettingModelV10.mstrSelectList = fptRecord.GetValue("SelectList", string.Empty);
                    // Missing flags and orders fall back to false and 0.
                    fptMProApplicationSettingModelV10.mblnIsLocked = fptRecord.GetValueBoolean("IsLocked", false);
                    fptMProApplicationSettingModelV10.mintDisplayOrder = fptRecord.GetValueInteger("DisplayOrder", 0);
                    fptMProApplicationSettingModelV10.mstrTextValue = fptRecord.GetValue("TextValue", null);
                    fptMProApplicationSettingModelV10.mstrLabel = fptRecord.GetValue("Label", null);

                    // Each record is merged on its own, inside the shared transaction passed in by
                    // the caller.
                    fptMProApplicationSettingStoreV10.MergeAppSettings(psqlMobileProSqliteTransactionV10, fptMProApplicationSettingModelV10);
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error updating application settings in the MobilePro SQLite database",
                        ex, StatusMessageType.ServerSync, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Runs one complete sync. It decides between Initial and Differential from local state,
        /// logs in, saves the profile, and starts the lookup task. It then uploads, downloads
        /// transactional, history and on-demand data, and shows deferred upload errors. It starts
        /// the attachment task, and either starts the initial extended task or runs the schema
        /// delete statements. Exceptions are caught and shown, never rethrown, so callers do not
        /// see sync failures as exceptions. pblnIgnoreConnectionErrors is passed on, inverted, as
        /// the show-connection-errors flag of every error dialogue.
        /// </summary>
        public void PerformServerSync(CancellationToken psysCancellationToken, bool pblnIgnoreConnectionErrors = true)
        {
            Services.LookupTablesSVC.LookupTablesSVCSVCV10 fptLookupTablesSVCV10;
            Services.TransactionalTablesSVC.TransactionalTablesSVCV10 fptTransactionalTablesSVCV10;
            Data.System.MobileDBSchema.MobileDBSchemaStoreV10 fptMobileDBSchemaStoreV10 = null;
            RalrivelServerAuthenticateUserResultV10 fptRalrivelServerLoginResult = null;
            Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 fptSqliteDBConnection = null;
            Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 fptSqliteTransaction = null;
            // Decides which sync type the started and completed messages report, and is passed on
            // to the transaction history step.
            SERVERSYNCTYPE enmServerSyncCompletedEvent = SERVERSYNCTYPE.Initial;
            CancellationToken sysLookupSyncCancellationToken;
            CancellationToken sysInitialExtendedSyncCancellationToken;
            // Set only by the catch. It makes the final completed message report a failure even
            // when the token was never cancelled.
            bool blnServerSyncErrorOccured = false;
            // When true, the catch skips its cleanup and error dialogue. It is set true on the
            // cannot-connect path, and after the main steps finish, for a run that was not
            // cancelled.
            bool blnServerSyncResultHandled = false;
            // Gates the decrement and completed message in the finally block, so a run that never
            // got past login and the profile save sends no completed message for Initial or
            // Differential.
            bool blnActiveSyncCountIncreased = false;

            ErrorLogger.LogTraceEnterMethod();

            try
            {
                // Publishes the running thread on the app instance; the finally block clears it
                // again on every path.
                MobileProApp.Instance.ServerSyncThread = Thread.CurrentThread;

                fptMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<Data.System.MobileDBSchema.MobileDBSchemaStoreV10>();
                fptSqliteDBConnection = MobileProApp.Instance.OpenSqliteConnection();
                // Differential is chosen only when the database is initialised and the initial
                // transactional table sync has finished. A fresh install, or one whose initial
                // pass never completed, runs as Initial.
                if (fptSqliteDBConnection.IsDatabaseInitialized() &&
                        fptMobileDBSchemaStoreV10.IsInitialTransactionalTableSyncComplete(fptSqliteDBConnection))
                {
                    enmServerSyncCompletedEvent = SERVERSYNCTYPE.Differential;
                }
                else
                {
                    enmServerSyncCompletedEvent = SERVERSYNCTYPE.Initial;
                }
                // The connection is released before the login, which is network work and can take
                // a long time.
                Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(fptSqliteDBConnection);

                // Logs in as a background sync, with the server URL, user ID and stored password
                // taken from the app's current configuration and profile.
                fptRalrivelServerLoginResult = ValidateMobileProVersionAndLoginToServer(MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL,
                        MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID, MobileProApp.Instance.msqlMProUserProfileModelV10.Password, true);

                // Three outcomes. Any status other than SUCCESS or CANNOTCONNECTOSERVER sends a
                // user-notification message and skips the sync. SUCCESS runs the full sync.
                // CANNOTCONNECTOSERVER only shows an error, and only when connection errors are
                // not ignored.
                if (fptRalrivelServerLoginResult.LoginStatus != RALRIVELSERVERUSERAUTHENTICATIONSTATUS.SUCCESS &&
                        fptRalrivelServerLoginResult.LoginStatus != RALRIVELSERVERUSERAUTHENTICATIONSTATUS.CANNOTCONNECTOSERVER)
                {
                    blnServerSyncResultHandled = false;

                    // The whole login result goes with the message, so a subscriber can tell the
                    // user which authentication problem occurred.
                    MessagingCenter.Send<ServerSyncManagerV10, RalrivelServerAuthenticateUserResultV10>(
                            MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                            "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCUSERNOTIFICATIONREQUIRED", fptRalrivelServerLoginResult);
                }
                else if (fptRalrivelServerLoginResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.SUCCESS)
                {
                    // Announces the Initial or Differential pass before any data moves, so
                    // subscribers can show progress.
                    MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                            "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCSTARTED", enmServerSyncCompletedEvent);

                    ErrorLogger.LogTrace(enmServerSyncCompletedEvent.ToString() + " sync started");

                    // The stored session token is replaced only when the server returned a
                    // non-empty one; otherwise the previous token is kept.
                    if (String.IsNullOrEmpty(fptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.SessionInfoToken) == false)
                    {
                        MobileProApp.Instance.msqlMProUserProfileModelV10.mstrSessionInfoToken = fptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.SessionInfoToken;
                    }

                    Data.System.MProUserProfile.MProUserProfileStoreV10 fptMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<Data.System.MProUserProfile.MProUserProfileStoreV10>();
                    // The profile is saved in its own short transaction, committed straight away.
                    // If it fails before the commit, the catch and the finally both pass the
                    // transaction to the rollback helper.
                    fptSqliteTransaction = MobileProApp.Instance.BeginSqliteTransaction();
                    fptMProUserProfileStoreV10.PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(MobileProApp.Instance.msqlMProUserProfileModelV10, fptRalrivelServerLoginResult);
                    fptMProUserProfileStoreV10.InsertOrUpdate(fptSqliteTransaction, MobileProApp.Instance.msqlMProUserProfileModelV10);
                    fptSqliteTransaction.CommitSqliteTransaction();
                    blnActiveSyncCountIncreased = true;

                    fptLookupTablesSVCV10 = MobileProVersionFactory.CreateVersionedObject<Services.LookupTablesSVC.LookupTablesSVCSVCV10>();
                    fptTransactionalTablesSVCV10 = MobileProVersionFactory.CreateVersionedObject<Services.TransactionalTablesSVC.TransactionalTablesSVCV10>();

                    // This increase pairs with the decrease in the finally block of this method.
                    MobileProApp.Instance.mfptSyncSummaryLogV10.IncreaseActiveSyncCount();

                    fptSqliteDBConnection = MobileProApp.Instance.OpenSqliteConnection();
                    // The list of parent transactional tables is loaded once on a short-lived
                    // connection, before any background task starts using the transactional
                    // service.
                    fptTransactionalTablesSVCV10.InitializeParentTransactionalTablesList(fptSqliteDBConnection);
                    Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(fptSqliteDBConnection);

                    // Checking and setting the in-progress flag under the shared lock means
                    // overlapping calls start at most one lookup task while the flag is set.
                    lock (MobileProApp.Instance.mobjServerSyncLock)
                    {
                        if (MobileProApp.Instance.LookupServerSyncThreadInProgress == false)
                        {
                            // Taken from the app-wide token source, not from
                            // psysCancellationToken. The lookup task is cancelled by the app's
                            // source, separately from the caller's token.
                            sysLookupSyncCancellationToken = MobileProApp.Instance.msysCancellationTokenSource.Token;

                            // 2. Lookup sync
                            MobileProApp.Instance.mfptSyncSummaryLogV10.IncreaseActiveSyncCount();
                            // The flag is left false when the token is already cancelled, so a
                            // later call may try again.
                            MobileProApp.Instance.LookupServerSyncThreadInProgress = !sysLookupSyncCancellationToken.IsCancellationRequested;

                            // Passing the token to Task.Run lets a cancelled token stop the task
                            // before it runs; the count raised above is then reset by
                            // CancelOrKillBackgroundSyncThreads.
                            Task.Run(() =>
                            {
                                // Tracked per task and reported in this task's own completed
                                // message; it does not affect the main sync's result.
                                bool blnLookupSyncErrorOccured = false;
                                try
                                {
                                    MobileProApp.Instance.LookupServerSyncThread = Thread.CurrentThread;
                                    ErrorLogger.LogTrace(SERVERSYNCTYPE.Lookup + " sync started");

                                    MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                                            "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCSTARTED", SERVERSYNCTYPE.Lookup);

                                    // Downloads all lookup data on the task's pool thread while
                                    // the main thread carries on with the uploads below.
                                    fptLookupTablesSVCV10.SyncAllLookupDataFromServer(sysLookupSyncCancellationToken);
                                }
                                catch (Exception ex1)
                                {
                                    // This is to trap sync error on first iteration after lookup tables haven't been synced yet.
                                    blnLookupSyncErrorOccured = true;

                                    // Shown rather than rethrown. A task failure cannot reach the
                                    // main sync's catch, so it has to be reported here.
                                    ShowSyncException("Error Synchronizing Initial Lookup Data From Server", string.Empty, ex1, 
                                            (pblnIgnoreConnectionErrors == false));
                                }
                                finally
                                {
                                    // Runs whether the lookup sync succeeded, failed or was
                                    // cancelled, so the thread reference, the active count and the
                                    // completed message are always settled once the task body has
                                    // started.
                                    MobileProApp.Instance.LookupServerSyncThread = null;
                                    MobileProApp.Instance.mfptSyncSummaryLogV10.DecreaseActiveSyncCount();

                                    ErrorLogger.LogTrace(SERVERSYNCTYPE.Lookup + " sync " + (sysLookupSyncCancellationToken.IsCancellationRequested ? "not completed" : "completed "));
                                    // The completed flag is true when the pass failed or its token
                                    // was cancelled. For example, a cancel that stops the sync
                                    // without an exception still reports true.
                                    MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                                            "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED", new ServerSyncCompleted(SERVERSYNCTYPE.Lookup,
                                                blnLookupSyncErrorOccured || sysLookupSyncCancellationToken.IsCancellationRequested));
                                }
                            },
                            sysLookupSyncCancellationToken);
                        }
                    }

                    // 3. Perform Data Upload from Mobile...
                    fptTransactionalTablesSVCV10.SyncAllTransactionalDataToServer(psysCancellationToken);

                    // 4.A. Perform Transactional  Sync...
                    fptTransactionalTablesSVCV10.SyncAllTransactionalDataFromServer(psysCancellationToken);

                    // 4.B. Perform Transaction History Sync...
                    SyncAllTransactionHistoryDataFromServer(psysCancellationToken, enmServerSyncCompletedEvent);

                    // 5. OnDemand Sync...
                    fptTransactionalTablesSVCV10.SyncAllOnDemandDataFromServer(psysCancellationToken);

                    // 6. Show the user any deferred upload errors.  Data error workflow transitions.
                    DisplayDeferredWorkflowUploadSyncErrorMessages(psysCancellationToken);

                    // 7. Launch a Startup background thread for the Attachment sync process
                    StartAttachmentSyncBackgroundThread(pblnIgnoreConnectionErrors);

                    // x. Extended Sync Perform Model Logic determining if an InitialExtendedSync Execution is required...
                    fptSqliteDBConnection = MobileProApp.Instance.OpenSqliteConnection();
                    // The model decides whether an initial extended pass is needed; the answer is
                    // read on its own short-lived connection.
                    bool blnIsInitialExtendedSyncRequired = fptMobileDBSchemaStoreV10.FetchInitialExtendedSyncRequired(fptSqliteDBConnection);
                    Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(fptSqliteDBConnection);
                    if (blnIsInitialExtendedSyncRequired == true)
                    {
                        // Same start pattern as the lookup task: at most one extended task is
                        // started while the flag is set. The active count is raised before the
                        // task starts and lowered in its finally block.
                        lock (MobileProApp.Instance.mobjServerSyncLock)
                        {
                            sysInitialExtendedSyncCancellationToken = MobileProApp.Instance.msysCancellationTokenSource.Token;
                            if (MobileProApp.Instance.InitialExtendedSyncThreadInProgress == false)
                            {
                                MobileProApp.Instance.mfptSyncSummaryLogV10.IncreaseActiveSyncCount();
                                MobileProApp.Instance.InitialExtendedSyncThreadInProgress = !sysInitialExtendedSyncCancellationToken.IsCancellationRequested;

                                Task.Run(() =>
                                {
                                    bool blnInitialExtendedSyncErrorOccured = false;
                                    try
                                    {
                                        ErrorLogger.LogTrace(SERVERSYNCTYPE.InitialExtended + " sync started");

                                        MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                                                "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCSTARTED", SERVERSYNCTYPE.InitialExtended);

                                        MobileProApp.Instance.InitialExtendedSyncThread = Thread.CurrentThread;
                                        // The same transactional download as step 4.A, with its
                                        // extra argument set to true. It runs on the background
                                        // task with the app-wide token.
                                        fptTransactionalTablesSVCV10.SyncAllTransactionalDataFromServer(sysInitialExtendedSyncCancellationToken, true);

                                        // 9. Seek out and launch an Attachment sync background thread
                                        StartAttachmentSyncBackgroundThread(pblnIgnoreConnectionErrors);

                                        // 10. Perform Delete Records Per Schema...
                                        if (sysInitialExtendedSyncCancellationToken.IsCancellationRequested == false)
                                        {
                                            // Schema delete statements run only after the extended
                                            // download, and only if that pass was not cancelled.
                                            ExecuteMobileDBSchemaDeleteStatementsV11(sysInitialExtendedSyncCancellationToken);
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        blnInitialExtendedSyncErrorOccured = true;
                                        // As with the lookup task, errors are shown here because
                                        // nothing awaits this task.
                                        ShowSyncException("Error Synchronizing Initial Extended Transactional Data From Server", string.Empty, ex1, (pblnIgnoreConnectionErrors == false));
                                    }
                                    finally
                                    {
                                        MobileProApp.Instance.mfptSyncSummaryLogV10.DecreaseActiveSyncCount();

                                        MobileProApp.Instance.InitialExtendedSyncThread = null;
                                        ErrorLogger.LogTrace(SERVERSYNCTYPE.InitialExtended + " sync " + 
                                            (blnInitialExtendedSyncErrorOccured || sysInitialExtendedSyncCancellationToken.IsCancellationRequested ? "not completed" : "completed "));
                                        MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                                                "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED", new ServerSyncCompleted(SERVERSYNCTYPE.InitialExtended,
                                                blnInitialExtendedSyncErrorOccured || sysInitialExtendedSyncCancellationToken.IsCancellationRequested));
                                    }
                                },
                                sysInitialExtendedSyncCancellationToken);
                            }
                        }
                    }

                    // Delete statements run here only when no extended pass is needed and none is
                    // running. When the extended pass is required, this call skips them; the task
                    // started above runs them at its own end.
                    if (psysCancellationToken.IsCancellationRequested == false &&
                            blnIsInitialExtendedSyncRequired == false && MobileProApp.Instance.InitialExtendedSyncThreadInProgress == false)
                    {
                        ExecuteMobileDBSchemaDeleteStatementsV11(psysCancellationToken);
                    }

                    blnServerSyncResultHandled = !psysCancellationToken.IsCancellationRequested;
                }
                else
                {
                    // Cannot-connect is treated as handled. A dialogue with the server's
                    // authentication error text is shown only when connection errors are not
                    // ignored.
                    blnServerSyncResultHandled = true;
                    if (pblnIgnoreConnectionErrors == false)
                    {
                        ShowSyncException("Error performing data synchronization with the Ralrivel Web server",
                            fptRalrivelServerLoginResult.ServerUserAuthenticationErrorMessage, null, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above lands here; the exception is shown, not rethrown.
                blnServerSyncErrorOccured = true;

                // Cleanup and the dialogue happen only for runs not already marked handled, so
                // cannot-connect does not produce a second dialogue.
                if (blnServerSyncResultHandled == false)
                {
                    Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(fptSqliteDBConnection);
                    Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(fptSqliteTransaction);

                    ShowSyncException("Error performing data synchronization with the Ralrivel Web server", string.Empty, ex, (pblnIgnoreConnectionErrors == false));
                }
            }
            finally
            {
                // Runs on every path. The same connection and transaction may already have been
                // passed to these helpers earlier in the try or in the catch.
                Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(fptSqliteTransaction);
                Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(fptSqliteDBConnection);

                MobileProApp.Instance.ServerSyncThread = null;

                // only release count if the sync has been increased...
                if (blnActiveSyncCountIncreased == true)
                {
                    // Balances the increase made after the profile save; the background tasks
                    // lower their own counts separately.
                    MobileProApp.Instance.mfptSyncSummaryLogV10.DecreaseActiveSyncCount();

                    ErrorLogger.LogTrace(enmServerSyncCompletedEvent + " sync " + (blnServerSyncErrorOccured || psysCancellationToken.IsCancellationRequested ? "not completed" : "completed "));
                    // Reports the Initial or Differential pass as failed when the catch ran or the
                    // caller's token was cancelled.
                    MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                            "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED", new ServerSyncCompleted(enmServerSyncCompletedEvent,
                                blnServerSyncErrorOccured || psysCancellationToken.IsCancellationRequested));
                }
            }

            ErrorLogger.LogTraceExitMethod();
        }


        /// <summary>
        /// Builds the detailed text of a sync error dialogue. A connection error puts the user
        /// message and a network timeout explanation ahead of the given detail. A server SQL
        /// timeout puts the user message and an SQL timeout explanation there instead. Any other
        /// exception, or none, keeps the detail unchanged. For example, a connection error with
        /// detail "" gives the user message, a newline, the timeout text and two newlines. The
        /// connection check is made first, so it wins if both tests would match.
        /// </summary>
        public static void ShowSyncException(string pstrUserErrorMessage, string pstrDetailedErrorMessage, Exception psysException = null, bool pblnShowConnectionErrors = true)
        {
            string strUserErrorMessage = pstrUserErrorMessage;
            string strDetailedErrorMessage = pstrDetailedErrorMessage;
            Exception sysException = psysException;
            if (psysException != null)
            {
                if (ErrorLogger.IsConnectionError(psysException))
                {
                    strDetailedErrorMessage = pstrUserErrorMessage + Environment.NewLine +
                            "Network Timeout. The connection to the Ralrivel server could not be resolved and has timed out."
                            + Environment.NewLine + Environment.NewLine + pstrDetailedErrorMessage;
                }
                else if (ErrorLogger.IsServerSQLTimeout(psysException))
                {
                    strDetailedErrorMessage = pstrUserErrorMessage + Environment.NewLine +
                            "SQL Timeout. FENREBEX transfer timed out processing the data. Possible causes include customizations, slow database queries or insufficient Server resources."
                            + Environment.NewLine + Environment.NewLine + pstrDetailedErrorMessage;
                }
            }

            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, strUserErrorMessage, strDetailedErrorMessage, sysException, StatusMessageType.ServerSync, pblnShowConnectionErrors);
        }



        /// <summary>
        /// Empty at this version. PerformServerSync calls it directly at the end of a sync, or from
        /// the extended task, so a version type can add its delete logic here.
        /// </summary>
        protected virtual void ExecuteMobileDBSchemaDeleteStatementsV11(CancellationToken psysCancellationToken)
        {
        }

        /// <summary>
        /// Called at step 7 and again at step 9 of a sync. The second call finds the in-progress
        /// flag already set by the first and starts nothing, unless that flag was left false
        /// because the token was already cancelled. The attachment task reports its own started and
        /// completed messages and holds its own count in the active sync total.
        /// </summary>
        private void StartAttachmentSyncBackgroundThread(bool pblnIgnoreConnectionErrors)
        {
            CancellationToken sysCancellationToken;
            // The service is created before the lock, even on calls that start no task.
            Services.AttachmentSVC.AttachmentSVCV10 fptAttachmentSVCV10 = MobileProVersionFactory.CreateVersionedObject<Services.AttachmentSVC.AttachmentSVCV10>();

            lock (MobileProApp.Instance.mobjServerSyncLock)
            {
                if (MobileProApp.Instance.AttachmentServerSyncThreadInProgress == false)
                {
                    // 9. Attachment Sync Thread - need to make sure the app shutdown blocks the main user thread until termination occurs... 
                    MobileProApp.Instance.mfptSyncSummaryLogV10.IncreaseActiveSyncCount();

                    // Taken inside the lock from the app-wide source, so the task observes the
                    // app's cancellation rather than the caller's.
                    sysCancellationToken = MobileProApp.Instance.msysCancellationTokenSource.Token;
                    MobileProApp.Instance.AttachmentServerSyncThreadInProgress = !sysCancellationToken.IsCancellationRequested;

                    Task.Run(() =>
                    {
                        bool blnAttachmentSyncErrorOccured = false;
                        try
                        {
                            ErrorLogger.LogTrace(SERVERSYNCTYPE.Attachment + " sync started");

                            MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                                    "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCSTARTED", SERVERSYNCTYPE.Attachment);

                            MobileProApp.Instance.AttachmentServerSyncThread = Thread.CurrentThread;
                            // Downloads attachments on the pool thread; cancellation is observed
                            // through the captured app-wide token.
                            fptAttachmentSVCV10.SyncAllAttachmentDataFromServer(sysCancellationToken);
                        }
                        catch (Exception ex1)
                        {
                            blnAttachmentSyncErrorOccured = true;
                            // Shown directly rather than through ShowSyncException, so no network
                            // or SQL timeout text is added; the detail is just the exception
                            // message.
                            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Synchronizing Attachment Data From Server", ex1.Message, ex1,
                                    StatusMessageType.ServerSync, (pblnIgnoreConnectionErrors == false));

                        }
                        finally
                        {
                            // Always lowers the count and sends the completed message once the
                            // task body has started, whether the download succeeded, failed or was
                            // cancelled.
                            MobileProApp.Instance.mfptSyncSummaryLogV10.DecreaseActiveSyncCount();

                            MobileProApp.Instance.AttachmentServerSyncThread = null;
                            ErrorLogger.LogTrace(SERVERSYNCTYPE.Attachment + " sync " + (blnAttachmentSyncErrorOccured || sysCancellationToken.IsCancellationRequested ? "not completed" : "completed "));
                            MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(),
                                    "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED", new ServerSyncCompleted(SERVERSYNCTYPE.Attachment, blnAttachmentSyncErrorOccured || sysCancellationToken.IsCancellationRequested));

                        }
                    },
                    sysCancellationToken);
                }
            }
        }


        /// <summary>
        /// Empty at this version. It is called as step 4.B with the Initial or Differential type,
        /// so a version type can add a history download that depends on it.
        /// </summary>
        protected virtual void SyncAllTransactionHistoryDataFromServer(CancellationToken psysCancellationToken,
                SERVERSYNCTYPE penmSERVERSYNCTYPE)
        {
        }




        /// <summary>
        /// Applies a login result to the local database in one transaction. In order, it upgrades
        /// the schema version if required, upserts the profile, and merges application settings. It
        /// syncs the mobile schema, resets tables that have queued uploads, syncs metadata and
        /// clears dependent-entity fields. It commits unless cancelled, then asks subscribers to
        /// load the versioned main page. There is no outer catch: failures propagate to the caller
        /// after the finally block has rolled back, cleared the thread reference and let the screen
        /// sleep again.
        /// </summary>
        public void PerformServerSchemaAppSettingsAndMetaDataSync(RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerLoginResult, CancellationToken psysCancellationToken)
        {
            Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 fptSqliteTransaction = null;
            // Publishes the running thread on the app instance; the finally block clears it.
            MobileProApp.Instance.ServerSchemaAndMetaDataSyncThread = Thread.CurrentThread;

            try
            {
                // 2018-07-31 To keep the Android device from going into sleep mode...
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Queued to the main thread and turned off again in the finally block, so the
                    // screen setting is restored even when the sync throws.
                    DeviceDisplay.KeepScreenOn = true;
                });

                // A single transaction spans every step below, so a failure or a cancel leaves the
                // local schema and data as they were.
                fptSqliteTransaction = MobileProApp.Instance.BeginSqliteTransaction();

                // The schema upgrade runs first, so the profile, settings and schema steps below
                // write to tables that already match the server's version.
                if (pfptRalrivelServerLoginResult.MobileProVersionUpgradeRequired == true)
                {
                    UpgradeMobileProApplicationToServerMobileProVersion(fptSqliteTransaction, pfptRalrivelServerLoginResult.menmRalrivelServerMobileProVersion);

                    // A separate check for the installed app build, made after the schema version
                    // step.
                    if (RalrivelServerConfigStore.Instance.IsMobileProAppVersionUpgradeRequired(fptSqliteTransaction) == true)
                    {
                        MobileProApp.Instance.UpgradeMobileProApplicationToNewMobileProApplicationVersion(fptSqliteTransaction);
                    }

                    ErrorLogger.ShowStatus("MobilePro application upgrade to version " + pfptRalrivelServerLoginResult.menmRalrivelServerMobileProVersion.ToString(), ErrorSeverity.Warning, StatusMessageType.ServerSync);
                }

                // Upsert fields that are updated upon login authentication into MProUserProfile....
                Data.System.MProUserProfile.MProUserProfileStoreV10 fptMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<Data.System.MProUserProfile.MProUserProfileStoreV10>(pfptRalrivelServerLoginResult.menmRalrivelServerMobileProVersion);
                // The profile store is created for the server's version, so it writes the profile
                // with that version's table layout.
                fptMProUserProfileStoreV10.PopulateMProUserProfileWithRalrivelServerAuthenticateUserResult(MobileProApp.Instance.msqlMProUserProfileModelV10, pfptRalrivelServerLoginResult);
                fptMProUserProfileStoreV10.InsertOrUpdate(fptSqliteTransaction, MobileProApp.Instance.msqlMProUserProfileModelV10);

                // Settings are merged only when the login response says they changed on the
                // server.
                if (pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.ApplicationSettingSyncFromServerRequired == true)
                {
                    ErrorLogger.ShowStatus("Syncronizing application settings with Ralrivel server", ErrorSeverity.Warning, StatusMessageType.ServerSync);
                    InsertOrUpdateApplicationSettingsToSqliteDB(fptSqliteTransaction, pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.ApplicationSettingsFENREBEXChildTransferXmlNode());
                }

                // Schema sync runs when either flag is set. The queue reset inside it runs only
                // when the schema itself changed.
                if (pfptRalrivelServerLoginResult.MobileDBSchemaSyncFromServerRequired == true || pfptRalrivelServerLoginResult.MetadataSyncFromServerRequired == true)
                {
                    ErrorLogger.ShowStatus("Synchronizing MobilePro database structure with Ralrivel server", ErrorSeverity.Warning, StatusMessageType.ServerSync);

                    try
                    {
                        // Cached schema metadata and detail forms are dropped first, so later
                        // reads rebuild them from the new schema.
                        MobileProApp.Instance.ClearCachedMobileDBSchemaMetadata();

                        UI.Toolkit.SystemTable.TableView.MProTableView.DetailSystemForms.Clear();

                        MobileProVersionFactory.CreateVersionedObject<Services.MobileDBSchemaSVC.MobileDBSchemaSVCV10>().SyncMobileDBSchemaFromServer(fptSqliteTransaction);

                        if (pfptRalrivelServerLoginResult.MobileDBSchemaSyncFromServerRequired == true)
                        {
                            UploadSyncQueueStoreV10 sqllUploadSyncQueueStore = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
                            Data.System.MobileDBSchema.MobileDBSchemaStoreV10 sqlMobileDBSchemaStore = MobileProVersionFactory.CreateVersionedObject<Data.System.MobileDBSchema.MobileDBSchemaStoreV10>();

                            // For every queued upload, the target table is emptied and all of its
                            // sync dates are set back to the minimum. The initial and
                            // initial-extended passes are marked incomplete, and the full and
                            // differential passes are marked complete. The "" argument passes an
                            // empty filter to FetchAll. Several queue entries for the same schema
                            // empty that table more than once, which leaves it just as empty.
                            foreach (UploadSyncQueueModelV10 fptUploadSyncQueueModel in sqllUploadSyncQueueStore.FetchAll(fptSqliteTransaction, ""))
                            {
                                Data.System.MobileDBSchema.MobileDBSchemaModelV10 sqlMobileDBSchemaModel = sqlMobileDBSchemaStore.Fetch(fptSqliteTransaction, fptUploadSyncQueueModel.mstrMobileDBSchemaName);
                                // The table name is quoted as an SQLite identifier, with any
                                // embedded double quote doubled; a name a"b becomes "a""b".
                                fptSqliteTransaction.Execute("DELETE FROM \"" + sqlMobileDBSchemaModel.mstrName.Replace("\"", "\"\"") + "\"");
                                sqlMobileDBSchemaModel.mdatLastSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

                                sqlMobileDBSchemaModel.mdatInitialSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                sqlMobileDBSchemaModel.mdatInitialSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                sqlMobileDBSchemaModel.mdatDifferentialSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                sqlMobileDBSchemaModel.mdatDifferentialSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                sqlMobileDBSchemaModel.mdatFullSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                sqlMobileDBSchemaModel.mdatFullSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

                                sqlMobileDBSchemaModel.mdatInitialExtendedSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                sqlMobileDBSchemaModel.mdatInitialExtendedSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                sqlMobileDBSchemaModel.mdatInitialExtendedSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                                sqlMobileDBSchemaModel.mdatInitialExtendedSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

                                // With the initial and extended flags false, the next sync treats
                                // this table as never downloaded.
                                sqlMobileDBSchemaModel.mblnIsInitialSyncComplete = false;
                                sqlMobileDBSchemaModel.mblnIsInitialExtendedSyncComplete = false;
                                sqlMobileDBSchemaModel.mblnIsFullSyncComplete = true;
                                sqlMobileDBSchemaModel.mblnIsDifferentialSyncComplete = true;

                                // The reset schema row is written back inside the shared
                                // transaction.
                                sqlMobileDBSchemaStore.InsertOrReplace(fptSqliteTransaction, sqlMobileDBSchemaModel);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Wraps the failure so the caller sees a schema sync error; the finally
                        // block rolls the transaction back.
                        throw new MobileProException("Error performing mobile database schema synchronization with the Ralrivel Web server",
                                ex, StatusMessageType.ServerSync, MobileProExceptionDisplayType.DEFAULT);
                    }
                }

                // Metadata follows the schema step under the same two flags, using the new schema.
                if (pfptRalrivelServerLoginResult.MetadataSyncFromServerRequired == true ||
                        pfptRalrivelServerLoginResult.MobileDBSchemaSyncFromServerRequired == true)
                {
                    ErrorLogger.ShowStatus("Synchronizing metadata with Ralrivel server", ErrorSeverity.Info, StatusMessageType.ServerSync);

                    try
                    {
                        MobileProVersionFactory.CreateVersionedObject<Services.MobileDBSchemaSVC.MobileDBSchemaSVCV10>().SyncAllMetaDataFromServer(psysCancellationToken, fptSqliteTransaction);
                    }
                    catch (Exception ex)
                    {
                        // Rolls back and shows a dialogue before rethrowing the original
                        // exception; the finally block passes the same transaction to the rollback
                        // helper again.
                        Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(fptSqliteTransaction);

                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error performing metadata synchronization with the Ralrivel Web server",
                                ex, StatusMessageType.ServerSync);
                        throw;
                    }
                }

                // And cleanup the WhereChanged & WhereDependentFields for composed fields...
                MobileProVersionFactory.CreateVersionedObject<Data.System.Form.FormStoreV10>().ClearDependentEntitiesField(fptSqliteTransaction);
                // Runs on every call, whether or not schema or metadata changed.
                MobileProVersionFactory.CreateVersionedObject<Data.System.TableDef.TableDefStoreV10>().ClearDependentEntitiesField(fptSqliteTransaction);

                // Cancellation discards everything done in this transaction, including the version
                // upgrade and the settings merge.
                if (psysCancellationToken.IsCancellationRequested == false)
                {
                    fptSqliteTransaction.CommitSqliteTransaction();
                }
                else
                {
                    fptSqliteTransaction.RollbackAndDisposeTransaction();
                }

                // Sent after both commit and rollback, so subscribers load the main page either
                // way.
                MessagingCenter.Send<object>(this, "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_LOADMOBILEAPPLICATIONVERSIONEDMAINPAGE");
            }
            finally
            {
                // Runs on every path; the transaction may already have been committed or rolled
                // back above.
                Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(fptSqliteTransaction);

                MobileProApp.Instance.ServerSchemaAndMetaDataSyncThread = null;

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    DeviceDisplay.KeepScreenOn = false;
                });
            }
        }


        /// <summary>
        /// Acts only when the app's active version is below the server's and the server's is no
        /// higher than MaximumSupportedMobileProVersion. For example, active 10, server 25 and
        /// maximum 25 upgrades, while a server at 26 with a maximum of 25 does nothing. It upgrades
        /// the schema, saves the configuration with the installed app version, and swaps the
        /// in-memory profile model for the server version's type. On failure it rolls back the
        /// caller's transaction and rethrows.
        /// </summary>
        public virtual void UpgradeMobileProApplicationToServerMobileProVersion(Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileProVersion penmRalrivelServerMobileProVersion)
        {
            Data.System.MProUserProfile.MProUserProfileModelV10 fptMProUserProfileModelV10;
            if (MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion < penmRalrivelServerMobileProVersion &&
                    RalrivelServerConfigModel.MaximumSupportedMobileProVersion >= penmRalrivelServerMobileProVersion)
            {
                try
                {
                    UpgradeSQLiteDBSchemaToServerMobileProVersion(psqlMobileProSqliteTransactionV10, penmRalrivelServerMobileProVersion);
                    // The app build string comes from the platform's registered version provider.
                    MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProAppVersion = DependencyService.Get<IAppVersionProvider>(DependencyFetchTarget.GlobalInstance).AppVersion;
                    // Saved after the schema step has moved ActiveMobileProVersion, so the stored
                    // configuration records the new version inside the same transaction.
                    RalrivelServerConfigStore.Instance.InsertOrReplace(psqlMobileProSqliteTransactionV10, MobileProApp.Instance.msqlRalrivelServerConfigModel);

                    // Persist user settings to the new-model...
                    fptMProUserProfileModelV10 = MobileProVersionFactory.CreateVersionedObject<Data.System.MProUserProfile.MProUserProfileModelV10>(penmRalrivelServerMobileProVersion);
                    fptMProUserProfileModelV10.mstrUserID = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID;
                    fptMProUserProfileModelV10.Password = MobileProApp.Instance.msqlMProUserProfileModelV10.Password;
                    fptMProUserProfileModelV10.mstrEmployeeCode = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode;
                    fptMProUserProfileModelV10.mstrSessionInfoToken = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrSessionInfoToken;
                    fptMProUserProfileModelV10.mstrKBAccess = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrKBAccess;
                    fptMProUserProfileModelV10.mstrUserType = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserType;

                    // Replaces the app-wide profile. PerformServerSchemaAppSettingsAndMetaDataSync
                    // then fills it from the login result and upserts it into the recreated table.
                    MobileProApp.Instance.msqlMProUserProfileModelV10 = fptMProUserProfileModelV10;
                }
                catch (Exception ex)
                {
                    Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);

                    throw new MobileProException("Error executing UpgradeMobileProApplicationToServerMobileProVersion(" + penmRalrivelServerMobileProVersion.ToString() + ")",
                            ex, StatusMessageType.ServerSync, MobileProExceptionDisplayType.DEFAULT);
                }
            }
        }



        /// <summary>
        /// Walks the upgrade blocks in ascending order. Each block runs when the server's version
        /// is at or above its target and the active version is still below it. Each block then
        /// moves the active version to its target, so the next block sees the updated value. For
        /// example, active 15 and server 23 runs the 16, 17, 19, 21, 22 and 23 blocks and ends at
        /// 23. Versions with no block are passed over.
        /// </summary>
        public void UpgradeSQLiteDBSchemaToServerMobileProVersion(Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileProVersion penmRalrivelServerMobileProVersion)
        {
            // Kept so the catch can restore the in-memory active version after a failed upgrade.
            MobileProVersion menmSQLiteDBMobileProVersion = MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion;
            Data.SqliteSchemaUtil.SqliteSchemaUtilV10 fptSqliteSchemaUtilSVC = MobileProVersionFactory.CreateVersionedObject<Data.SqliteSchemaUtil.SqliteSchemaUtilV10>();

            try
            {
                // A server at or below the active version changes nothing, and the active version
                // is left as it is.
                if (MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion < penmRalrivelServerMobileProVersion)
                {
                    // V9 -> V10...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.TEN && MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion < MobileProVersion.TEN)
                    {

                        // The version TEN block creates the base system tables in one pass for a
                        // database older than TEN.
                        psqlMobileProSqliteTransactionV10.Execute(Data.ErrorLog.ErrorLogStoreV10.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE);

                        // A single-row configuration table: ID defaults to 1 as the primary key,
                        // and the flag columns are limited to 0 or 1 by CHECK constraints.
                        psqlMobileProSqliteTransactionV10.Execute(
                                "\r\n                CREATE TABLE RalrivelServerConfig (\r\n                    ID                             INTEGER           PRIMARY KEY DEFAULT (1),\r\n                    RalrivelWebServerURL         VARCHAR (500)     COLLATE NOCASE NOT NULL DEFAULT(''),\r\n                    ActiveMobileProVersionNumber   INTEGER           NOT NULL CHECK (ActiveMobileProVersionNumber >= 1) DEFAULT (1),\r\n                    ActiveMobileProAppVersion      VARCHAR (50)      COLLATE NOCASE NOT NULL DEFAULT('000000.000000.000000'),\r\n                    IsActiveConfiguration          INTEGER           NOT NULL CHECK (IsActiveConfiguration = 1 OR IsActiveConfiguration = 0) DEFAULT (1),\r\n                    IsUserLockedOut                INTEGER           NOT NULL CHECK (IsUserLockedOut = 1 OR IsUserLockedOut = 0) DEFAULT (0)\r\n                ) WITHOUT ROWID;\r\n            ");

                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MProUserProfile.MProUserProfileStoreV10.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE);

                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MobileDBSchema.MobileDBSchemaStoreV10.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE);

                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MobileDBSchema.MobileDBSchemaColumnStoreV10.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE);

                        // Two statements in one call: the settings table, then a view named
                        // ApplicationSetting over all of its columns.
                        psqlMobileProSqliteTransactionV10.Execute("CREATE TABLE MProApplicationSetting (\r\n                SettingKey          VARCHAR (50)  COLLATE NOCASE PRIMARY KEY,\r\n                Value               VARCHAR (200) COLLATE NOCASE NOT NULL DEFAULT (''),  \r\n                DataType            VARCHAR (10) COLLATE NOCASE NOT NULL DEFAULT (''),\r\n                Comments            TEXT COLLATE NOCASE NOT NULL DEFAULT (''),\r\n                SelectList          VARCHAR (255) COLLATE NOCASE NOT NULL DEFAULT (''),\r\n                IsLocked            BIT NOT NULL DEFAULT ('0'),\r\n                DisplayOrder        SMALLINT NOT NULL DEFAULT ('0'),\r\n                TextValue           TEXT COLLATE NOCASE NOT NULL DEFAULT (''),\r\n                Label               VARCHAR(50) COLLATE NOCASE NOT NULL DEFAULT ('')) WITHOUT ROWID;" +
                            "CREATE VIEW ApplicationSetting AS SELECT * FROM MProApplicationSetting;");

                        psqlMobileProSqliteTransactionV10.Execute(Data.System.UploadSyncQueue.UploadSyncQueueStoreV10.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE);

                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.TEN);
                    }

                    // V10 -> V11...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.ELEVEN && MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion < MobileProVersion.ELEVEN)
                    {
                        // Adds the delete-statement column with a default of '' and then sets
                        // every existing row to '' as well.
                        psqlMobileProSqliteTransactionV10.Execute("ALTER TABLE MobileDBSchema ADD SQLiteRecordDeleteStatement STRING COLLATE NOCASE NOT NULL DEFAULT (''); UPDATE MobileDBSchema SET SQLiteRecordDeleteStatement = '';");
                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.ELEVEN);
                    }

                    // V14 -> V15...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.FIFTEEN && MobileProVersion.FIFTEEN > MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion)
                    {
                        // Version FIFTEEN alters the schema table and then drops and recreates the
                        // profile table, so rows in the old profile table are not carried over
                        // here.
                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MobileDBSchema.MobileDBSchemaStoreV15.cstrSQLITEALTERTABLE_MOBILEVERSIONFIFTEEN);

                        fptSqliteSchemaUtilSVC.DropTable(psqlMobileProSqliteTransactionV10, "MProUserProfile");
                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MProUserProfile.MProUserProfileStoreV15.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONFIFTEEN);

                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.FIFTEEN);
                    }

                    // V15 -> V16...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.SIXTEEN && MobileProVersion.SIXTEEN > MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion)
                    {
                        // The profile table is rebuilt again for SIXTEEN; the in-memory profile
                        // written back later refills it.
                        fptSqliteSchemaUtilSVC.DropTable(psqlMobileProSqliteTransactionV10, "MProUserProfile");
                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MProUserProfile.MProUserProfileStoreV16.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONSIXTEEN);

                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.SIXTEEN);
                    }

                    // V16 -> V17...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.SEVENTEEN && MobileProVersion.SEVENTEEN > MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion)
                    {
                        // For SEVENTEEN the table is rebuilt and then the V17 store updates dates
                        // on whatever profile rows now exist.
                        fptSqliteSchemaUtilSVC.DropTable(psqlMobileProSqliteTransactionV10, "MProUserProfile");
                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MProUserProfile.MProUserProfileStoreV17.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONSEVENTEEN);

                        Data.System.MProUserProfile.MProUserProfileStoreV17 fptMProUserProfileStoreV17 = new Data.System.MProUserProfile.MProUserProfileStoreV17();
                        fptMProUserProfileStoreV17.UpdateExistingMProUserProfileDate(psqlMobileProSqliteTransactionV10);
                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.SEVENTEEN);
                    }

                    // V18 -> V19...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.NINETEEN && MobileProVersion.NINETEEN > MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion)
                    {
                        // NINETEEN repeats the drop-and-recreate of the profile table with its own
                        // definition.
                        fptSqliteSchemaUtilSVC.DropTable(psqlMobileProSqliteTransactionV10, "MProUserProfile");
                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MProUserProfile.MProUserProfileStoreV19.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONNINETEEN);

                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.NINETEEN);
                    }

                    // V20 -> V21...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.TWENTYONE && MobileProVersion.TWENTYONE > MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion)
                    {
                        // TWENTYONE only alters the schema table.
                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MobileDBSchema.MobileDBSchemaStoreV21.cstrSQLITEALTERTABLE_MOBILEVERSIONTWENTYONE);

                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.TWENTYONE);
                    }

                    // V21 -> V22...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.TWENTYTWO && MobileProVersion.TWENTYTWO > MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion)
                    {
                        // TWENTYTWO removes the incident item and project item rows from the
                        // schema table.
                        Data.System.MobileDBSchema.MobileDBSchemaStoreV21.RemoveIncidentItemAndProjectItemMobileDBSchemaRecords(psqlMobileProSqliteTransactionV10);

                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.TWENTYTWO);
                    }

                    // V22 -> V23...
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.TWENTYTHREE && MobileProVersion.TWENTYTHREE > MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion)
                    {
                        // TWENTYTHREE alters the schema table and creates the deleted-record log
                        // table.
                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MobileDBSchema.MobileDBSchemaStoreV23.cstrSQLITEALTERTABLE_MOBILEVERSIONTWENTYTHREE);
                        psqlMobileProSqliteTransactionV10.Execute(Data.DeletedRecordLog.DeletedRecordLogStoreV23.cstrSQLITEINITIALIZETABLE_MOBILEVERSIONTWENTYTHREE);

                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.TWENTYTHREE);
                    }

                    // V23 -> V24
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.TWENTYFOUR && MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion < MobileProVersion.TWENTYFOUR)
                    {
                        // Adds the referenced-table column with a default of '' and then fills
                        // existing rows with ''.
                        psqlMobileProSqliteTransactionV10.Execute("ALTER TABLE MobileDBSchemaColumn ADD ReferencedTable STRING COLLATE NOCASE NOT NULL DEFAULT (''); UPDATE MobileDBSchemaColumn SET ReferencedTable = '';");

                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.TWENTYFOUR);
                    }

                    // V24 -> V25
                    if (penmRalrivelServerMobileProVersion >= MobileProVersion.TWENTYFIVE && MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion < MobileProVersion.TWENTYFIVE)
                    {
                        // TWENTYFIVE alters the schema table and then upgrades every dynamic table
                        // to the V25 layout.
                        psqlMobileProSqliteTransactionV10.Execute(Data.System.MobileDBSchema.MobileDBSchemaStoreV25.cstrSQLITEALTERTABLE_MOBILEVERSIONTWENTYFIVE);

                        DynamicTableStoreV25.UpgradeDynamicTablesToV25(psqlMobileProSqliteTransactionV10);
                        // Save last Sqlite MobileProVersion upgraded to...
                        SetActiveMobileProVersion(MobileProVersion.TWENTYFIVE);
                    }

                    // Finally moves the active version to the server's exact version, even when
                    // that is above the last block. A server at 30 still ends at 30 once the 25
                    // block has run.
                    SetActiveMobileProVersion(penmRalrivelServerMobileProVersion);
                }
            }
            catch (Exception ex)
            {
                // Apply back the lastest version before upgrade...
                SetActiveMobileProVersion(menmSQLiteDBMobileProVersion);
                // The caller's transaction is rolled back here, so none of the partial schema
                // changes are kept.
                Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);

                // The message is built after the restore, so it shows the version from before the
                // upgrade alongside the server's version.
                throw new MobileProException("Error synchronizing the mobile application version with the Ralrivel Web server",
                        "Error executing UpgradeSQLiteDBSchemaToServerMobileProVersion() upgrading from MobileProVersion (" +
                                MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion.ToString()
                                + ") to Ralrivel Server at version MobileProVersion (" + penmRalrivelServerMobileProVersion.ToString() + ")",
                        ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Changes only the in-memory configuration model; the value reaches the database when that
        /// model is saved.
        /// </summary>
        private void SetActiveMobileProVersion(MobileProVersion penmMobileProVersion)
        {
            MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion = penmMobileProVersion;
        }

        /// <summary>
        /// Drains deferred upload errors one record at a time, each fetched on a fresh connection
        /// that is closed at once. Workflow transitions and non-retryable errors are notified as
        /// deferred errors, reverted and deleted from the queue, and a data update message follows.
        /// Other records are notified unless already reported and are marked with the Error status.
        /// Each record is handled in its own committed transaction. The loop ends when no record is
        /// returned or the token is cancelled; failures rethrow wrapped.
        /// </summary>
        private void DisplayDeferredWorkflowUploadSyncErrorMessages(CancellationToken psysCancellationToken)
        {
            Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 fptSqliteTransaction = null;
            Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 sqlMobileProSqliteConnection = null;
            UploadSyncQueueStoreV10 fptUploadSyncQueueStore;
            UploadSyncQueueModelV10 fptUploadSyncQueueStoreRecord;
            bool blnErrorOccuredOnTransactionalRecord = false;

            try
            {
                fptUploadSyncQueueStore = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

                do
                {
                    sqlMobileProSqliteConnection = MobileProApp.Instance.OpenSqliteConnection();
                    fptUploadSyncQueueStoreRecord = fptUploadSyncQueueStore.FetchNextDeferredErrorRecord(sqlMobileProSqliteConnection, -1);
                    Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);

                    if (fptUploadSyncQueueStoreRecord != null)
                    {
                        // If this was a workflow transition - fire a StateUpdate RalrivelUserMessage
                        // rather than a DisplayRalrivelUserMessage...
                        if (fptUploadSyncQueueStoreRecord.mblnIsWorkflowTransition == true ||
                                fptUploadSyncQueueStoreRecord.menumStatus == UploadSyncQueueStatus.NonRetryableError)
                        {
                            // Pass false for pblnRepeatError as this is a new error for a different record,
                            // thus we still need to notify the userof this error...
                            Xamarin.Forms.MessagingCenter.Send<object, UploadSyncQueueErrorEvent>(this,
                                    "SERVERSYNCMANAGER_MESSAGE__NOTIFYUSERUPLOADSYNCDEFERREDERROR", new UploadSyncQueueErrorEvent(fptUploadSyncQueueStoreRecord, false));
                        }
                        else if (fptUploadSyncQueueStoreRecord.mblnIsRepeatedErrorMessage == false)
                        {
                            Xamarin.Forms.MessagingCenter.Send<object, UploadSyncQueueErrorEvent>(this,
                                    "SERVERSYNCMANAGER_MESSAGE__NOTIFYUSERUPLOADSYNCERROR", new UploadSyncQueueErrorEvent(fptUploadSyncQueueStoreRecord, false));
                        }

                        // One transaction per record, committed before the next fetch, so work on
                        // earlier records is kept if a later one fails.
                        fptSqliteTransaction = MobileProApp.Instance.BeginSqliteTransaction();

                        // 2018-06-27 For a workflow record, revert back to the original state...
                        // This should delete the record being reverted back as well...
                        if (fptUploadSyncQueueStoreRecord.mblnIsWorkflowTransition == true ||
                                fptUploadSyncQueueStoreRecord.menumStatus == UploadSyncQueueStatus.NonRetryableError)
                        {
                            fptUploadSyncQueueStore = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
                            // Reverts the local record to its state before the failed upload, then
                            // removes the queue row by its row ID.
                            fptUploadSyncQueueStore.RevertChanges(fptSqliteTransaction, fptUploadSyncQueueStoreRecord);
                            blnErrorOccuredOnTransactionalRecord = true;

                            // Having RevertChanges() execute here causes deletion of the UploadSyncQueue
                            // record anyways...
                            fptUploadSyncQueueStore.Delete(fptSqliteTransaction, fptUploadSyncQueueStoreRecord.mintRowID);
                        }
                        else
                        {
                            // A retryable error is kept in the queue, with its status changed to
                            // Error.
                            fptUploadSyncQueueStoreRecord.menumStatus = Data.System.UploadSyncQueue.UploadSyncQueueStatus.Error;
                            fptUploadSyncQueueStore.Update(fptSqliteTransaction, fptUploadSyncQueueStoreRecord);
                        }

                        // Commits, then passes the finished transaction to the same helper the
                        // finally block uses.
                        fptSqliteTransaction.CommitSqliteTransaction();
                        Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(fptSqliteTransaction);

                        // Only refresh the tables with a record update 
                        // if this record is no longer accessible...
                        if (blnErrorOccuredOnTransactionalRecord == true)
                        {
                            // The entity name is derived from the queue row's schema name and sent
                            // with the record ID, so subscribers can refresh views that showed the
                            // reverted record.
                            Xamarin.Forms.MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this,
                                    "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent(
                                            Data.System.MobileDBSchema.MobileDBSchemaStoreV10.GetEntityFromMobileDBSchemaName(fptUploadSyncQueueStoreRecord.mstrMobileDBSchemaName),
                                            fptUploadSyncQueueStoreRecord.mstrRecordID));
                        }
                    }
                }
                while (fptUploadSyncQueueStoreRecord != null && psysCancellationToken.IsCancellationRequested == false);
            }
            catch (Exception ex)
            {
                throw new MobileProException("Failed to display Upload Sync error messages. See Audit Log for more info.",
                        ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                // Runs on every path, for whatever transaction and connection were used last in
                // the loop.
                Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(fptSqliteTransaction);
                Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
            }
        }

    }
}
