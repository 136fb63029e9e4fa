/*
 * Handles what follows a login: finding or creating the client profile, reacting to the server's
 * authentication outcome, stopping the background sync threads, resetting the application, and
 * routing sync and status messages to the pages. After a login, the active server config and user
 * profile are swapped in and saved through short SQLite transactions, then the app either starts
 * an immediate sync or shows the main page. The authentication handler picks between an error
 * dialog, a lockout reset, a profile reset, a metadata sync or a rescheduled background sync. The
 * methods share the fields msqlRalrivelServerConfigModel, msqlMProUserProfileModelV10,
 * mstrActiveClientProfileName and msysCancellationTokenSource. ApplicationReset cancels the sync
 * threads first and only then clears these fields.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using ServerSyncManager = Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.LoginTermsAndSettingsPage;
using Ralrivel.MobilePro.UI.Pages.MainPage;
using Ralrivel.MobilePro.UI.Toolkit;
using Ralrivel.MobilePro.UI.Toolkit.ToastControl;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.CalendarIntegrationManager;
using Ralrivel.MobilePro.Utilities.ClientProfile;
using Ralrivel.MobilePro.Utilities.GPSTracking;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using MobileProSqliteTransaction = Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using MobileProSqliteConnection = Ralrivel.MobilePro.Data.MobileProSqliteConnection;

namespace Ralrivel.MobilePro
{
    public partial class MobileProApp : Application
    {
        #region Ralrivel Server Login

        /// <summary>
        /// Switches the app to the profile that matches the login result's server URL and user ID.
        /// The steps run in a fixed order: the password check reads the previously active profile,
        /// the old config is deactivated, and only then are the instance fields replaced and saved.
        /// </summary>
        private void
            OnLOGINPAGE_MESSAGE_LOGGEDIN(LoginPageLoginResult pfptLoginPageLoginResult)
        {
            var sqlMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>();
            // This is computed before msqlMProUserProfileModelV10 is reassigned below, so the new
            // password is compared with the previously active profile's password. It is true
            // whenever no profile was active.
            var blnPasswordHasChanged = !Instance.HasActiveClientProfile() ||
                                        !pfptLoginPageLoginResult.mstrUserPassword.Equals(msqlMProUserProfileModelV10
                                            .Password);

            // One transaction variable serves all three try/finally blocks. Each block reassigns
            // it before its finally hands it to RollbackAndDisposeTransaction.
            MobileProSqliteTransaction.MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            RalrivelServerConfigModel sqlRalrivelServerConfigModel;
            MProUserProfileModelV10 sqlMProUserProfileModelV10;

            // Looks up a stored profile folder for this URL and user, returning that profile's
            // config and user models through the out parameters. A null or empty folder name means
            // no stored profile and is handled further down.
            mstrActiveClientProfileName = mfptClientProfileHelperAPI.GetClientProfileFolderName(
                pfptLoginPageLoginResult.mstrRalrivelServerURL, pfptLoginPageLoginResult.mstrUserID,
                out sqlRalrivelServerConfigModel, out sqlMProUserProfileModelV10);

            //Deactivate previous client profile
            try
            {
                // Runs only when a config was active before this login. It is saved with
                // IsActiveConfiguration false so that the config flagged true below is the active
                // one.
                if (msqlRalrivelServerConfigModel != null)
                {
                    msqlRalrivelServerConfigModel.IsActiveConfiguration = false;
                    sqlMobileProSqliteTransactionV10 = BeginSqliteTransaction();
                    RalrivelServerConfigStore.Instance.InsertOrReplace(sqlMobileProSqliteTransactionV10,
                        msqlRalrivelServerConfigModel);
                    sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                }
            }
            finally
            {
                MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(
                    sqlMobileProSqliteTransactionV10);
            }

            //Create new client profile if one does not exist
            var blnUserProfileExists = true;
            // New profile: a fresh folder structure and blank models are created.
            // blnUserProfileExists becomes false, which skips both saves below and triggers the
            // immediate sync at the end.
            if (string.IsNullOrEmpty(mstrActiveClientProfileName))
            {
                mstrActiveClientProfileName = mfptClientProfileHelperAPI.CreateNewClientProfileFolderStructure();
                blnUserProfileExists = false;
                msqlMProUserProfileModelV10 = new MProUserProfileModelV10();
                msqlRalrivelServerConfigModel = new RalrivelServerConfigModel();
            }
            else
            {
                msqlRalrivelServerConfigModel = sqlRalrivelServerConfigModel;
                var userModel = MobileProVersionFactory.CreateVersionedObject<MProUserProfileModelV10>();

                // The stored model can be a different versioned type from the one the factory
                // builds now. When the types match, the stored object is reused. Otherwise only
                // the seven fields below are copied into the new object, and any other field keeps
                // that object's defaults.
                if (userModel.GetType() == sqlMProUserProfileModelV10.GetType())
                {
                    msqlMProUserProfileModelV10 = sqlMProUserProfileModelV10;
                }
                else
                {
                    userModel.mstrUserID = sqlMProUserProfileModelV10.mstrUserID;
                    userModel.Password = sqlMProUserProfileModelV10.Password;
                    userModel.mstrEmployeeCode = sqlMProUserProfileModelV10.mstrEmployeeCode;
                    userModel.mstrSessionInfoToken = sqlMProUserProfileModelV10.mstrSessionInfoToken;
                    userModel.mstrKBAccess = sqlMProUserProfileModelV10.mstrKBAccess;
                    userModel.mstrUserType = sqlMProUserProfileModelV10.mstrUserType;
                    userModel.mdatLastUserAuthenticationDate = sqlMProUserProfileModelV10.mdatLastUserAuthenticationDate;

                    msqlMProUserProfileModelV10 = userModel;
                }
            }

            //Set Instance Private Variables
            RalrivelMobileProSqliteDBFileNameAndPath =
                Path.Combine(
                    mfptClientProfileHelperAPI.GetDatabaseFolderPath(), "RalrivelMobilePro.db3");
            // Applies to both new and existing configs. Later saves and syncs read this URL, the
            // active flag and the cleared lockout flag.
            msqlRalrivelServerConfigModel.RalrivelWebServerURL = pfptLoginPageLoginResult.mstrRalrivelServerURL;
            msqlRalrivelServerConfigModel.IsActiveConfiguration = true;
            msqlRalrivelServerConfigModel.IsUserLockedOut = false;

            //Populate mproUserProfile model with Login results from Server
            sqlMProUserProfileStoreV10.PopulateMProUserProfileWithLoginResults(msqlMProUserProfileModelV10,
                pfptLoginPageLoginResult);

            //Persist user profile model
            if (blnUserProfileExists)
            {
                // For an existing profile, the user model is written only when the password
                // differs from the previously active profile or no profile was active. Otherwise
                // the login results populated above are not saved here.
                if (blnPasswordHasChanged)
                {
                    try
                    {
                        sqlMobileProSqliteTransactionV10 = BeginSqliteTransaction();
                        sqlMProUserProfileStoreV10.InsertOrUpdate(sqlMobileProSqliteTransactionV10,
                            Instance.msqlMProUserProfileModelV10);
                        sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                    }
                    finally
                    {
                        MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(
                            sqlMobileProSqliteTransactionV10);
                    }
                }

                //Persist server configuration model
                try
                {
                    // The server config is saved on every login to an existing profile, so the
                    // active flag and the cleared lockout flag are written.
                    sqlMobileProSqliteTransactionV10 = BeginSqliteTransaction();
                    RalrivelServerConfigStore.Instance.InsertOrReplace(sqlMobileProSqliteTransactionV10,
                        msqlRalrivelServerConfigModel);
                    sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                }
                finally
                {
                    MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(
                        sqlMobileProSqliteTransactionV10);
                }
            }

            // A new profile has no local data yet, so an immediate manual sync is scheduled. An
            // existing profile goes straight to the versioned main page.
            if (!blnUserProfileExists)
            {
                ScheduleRalrivelServerSync(SERVERDATASYNCTYPE.ImmediateManualSync);
            }
            else
            {
                LoadMobileApplicationVersionedMainPage();
            }
        }

        /// <summary>
        /// Acts on the LoginStatus of a server authentication result. Statuses not tested below,
        /// such as SUCCESS, fall through with no action. Being async void, any exception not caught
        /// here is not returned to a caller.
        /// </summary>
        private async void OnSYNCSTATUS_SERVERSYNCUSERNOTIFICATIONREQUIRED(
            RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerAuthenticateUserResult)
        {
            // An initial sync is one where the config still has no MobileProVersion recorded
            // (UNINITIALIZED).
            var blnInitialSync = msqlRalrivelServerConfigModel.ActiveMobileProVersion ==
                                 MobileProVersion.UNINITIALIZED;

            var fptLoginTermsAndSettingsPageResult = new LoginTermsAndSettingsPageResult
            {
                Accepted = true
            };

            MobileProSqliteTransaction.MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            // Authentication failure and lockout are handled alike: the error is shown, the config
            // is marked as locked out and saved, and the app is reset.
            if (pfptRalrivelServerAuthenticateUserResult.LoginStatus ==
                RALRIVELSERVERUSERAUTHENTICATIONSTATUS.USERAUTHENTICATEDFAILED
                ||
                pfptRalrivelServerAuthenticateUserResult.LoginStatus ==
                RALRIVELSERVERUSERAUTHENTICATIONSTATUS.LOCKOUTUSER)
            {
                await MainMobileProBasePage.ShowErrorDialogue(ErrorSeverity.Error,
                    pfptRalrivelServerAuthenticateUserResult.LoginStatusMessage(),
                    pfptRalrivelServerAuthenticateUserResult.ServerUserAuthenticationErrorMessage,
                    StatusMessageType.ServerSync);

                try
                {
                    // The lockout flag must be saved before ApplicationReset runs, because that
                    // reset sets msqlRalrivelServerConfigModel to null.
                    msqlRalrivelServerConfigModel.IsUserLockedOut = true;
                    sqlMobileProSqliteTransactionV10 = BeginSqliteTransaction();
                    RalrivelServerConfigStore.Instance.InsertOrReplace(sqlMobileProSqliteTransactionV10,
                        msqlRalrivelServerConfigModel);
                    sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                }
                finally
                {
                    MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(
                        sqlMobileProSqliteTransactionV10);
                }

                // Keeps the profile folder (first argument false) and skips choosing another
                // active config (second false). The third argument keeps its default, so the app
                // still restarts at startup.
                ApplicationReset(false, false);
            }
            else if (pfptRalrivelServerAuthenticateUserResult.LoginStatus ==
                     RALRIVELSERVERUSERAUTHENTICATIONSTATUS.FORCECLIENTPROFILERESET)
            {
                await MainMobileProBasePage.ShowErrorDialogue(ErrorSeverity.Error,
                    pfptRalrivelServerAuthenticateUserResult.LoginStatusMessage(),
                    pfptRalrivelServerAuthenticateUserResult.ServerUserAuthenticationErrorMessage,
                    StatusMessageType.ServerSync);
                // Deletes and rebuilds the profile by logging in again with the current URL, user
                // ID and password.
                ClientProfileDataReset();
            }
            else if (pfptRalrivelServerAuthenticateUserResult.LoginStatus ==
                     RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROVERSIONDOWNGRADE)
            {
                // For a version downgrade, confirming runs a full reset with every default: delete
                // the profile, select a config and restart. Declining keeps the profile and
                // schedules a background sync.
                if (await MainMobileProBasePage.ShowConfirmationDialogue(ErrorSeverity.Warning,
                    pfptRalrivelServerAuthenticateUserResult.LoginStatusMessage(),
                    pfptRalrivelServerAuthenticateUserResult.ServerUserAuthenticationErrorMessage,
                    StatusMessageType.ServerSync))
                {
                    ApplicationReset();
                }
                else
                {
                    ScheduleRalrivelServerSync(SERVERDATASYNCTYPE.ScheduledBackgroundSync);
                }
            }
            else if (pfptRalrivelServerAuthenticateUserResult.LoginStatus ==
                     RALRIVELSERVERUSERAUTHENTICATIONSTATUS
                         .MOBILEPROAPPUPDATEREQUIRED)
            {
                // For a required app update, only a warning is shown and background syncing
                // continues.
                await MainMobileProBasePage.ShowErrorDialogue(ErrorSeverity.Warning,
                    pfptRalrivelServerAuthenticateUserResult.LoginStatusMessage(),
                    StatusMessageType.ServerSync);
                ScheduleRalrivelServerSync(SERVERDATASYNCTYPE.ScheduledBackgroundSync);
            }
            else if (pfptRalrivelServerAuthenticateUserResult.LoginStatus ==
                     RALRIVELSERVERUSERAUTHENTICATIONSTATUS
                         .USERNOTIFIEDMOBILEUPDATEREQUIRED)
            {
                try
                {
                    // On an initial sync, no confirmation is asked and the metadata sync always
                    // proceeds. Otherwise the user chooses, and declining reschedules a background
                    // sync.
                    if (blnInitialSync || await MainMobileProBasePage.ShowConfirmationDialogue(ErrorSeverity.Warning,
                        pfptRalrivelServerAuthenticateUserResult.LoginStatusMessage(),
                        StatusMessageType.ServerSync, true))
                    {
                        ErrorLogger.LogError(ErrorSeverity.Info,
                            "Metadata Sync started",
                            StatusMessageType.ServerSync);

                        if (blnInitialSync)
                        {
                            // The terms and settings page is shown only on an initial sync. If it
                            // is declined, this branch neither syncs nor reschedules.
                            fptLoginTermsAndSettingsPageResult =
                                await ShowLoginTermsAndSettingsPageV10(
                                    pfptRalrivelServerAuthenticateUserResult);
                        }

                        if (!blnInitialSync || fptLoginTermsAndSettingsPageResult.Accepted)
                        {
                            // The loading page is set before the sync because
                            // OnERRORLOGGING_MESSAGE_SHOWSTATUS writes status text to its label
                            // while it is the MainPage.
                            SetMainPage(new LoadingPage());
                            // The token is taken before the task starts.
                            // CancelOrKillBackgroundSyncThreads cancels the current source and
                            // then replaces it, and this captured token stays tied to the
                            // cancelled source.
                            var sysCancellationToken = msysCancellationTokenSource.Token;
                            // The schema, settings and metadata sync runs off the UI thread. An
                            // exception it throws resurfaces at this await and reaches the catch
                            // below.
                            await Task.Run(() =>
                            {
                                ServerSyncManager.ServerSyncManagerV10 fptServerSyncManagerV10;
                                fptServerSyncManagerV10 =
                                    MobileProVersionFactory
                                        .CreateVersionedObject<ServerSyncManager.ServerSyncManagerV10>();
                                fptServerSyncManagerV10.PerformServerSchemaAppSettingsAndMetaDataSync(
                                    pfptRalrivelServerAuthenticateUserResult,
                                    sysCancellationToken);
                            }, sysCancellationToken);
                        }
                    }
                    else
                    {
                        ScheduleRalrivelServerSync(SERVERDATASYNCTYPE.ScheduledBackgroundSync);
                    }
                }
                catch (Exception ex)
                {
                    // On an initial sync, a failure leaves no usable state, so a reset is forced.
                    // Otherwise the user chooses between a reset and another background sync. Both
                    // messages get a prefix when IsUpdateDependenciesRequired matches.
                    if (blnInitialSync)
                    {
                        await MainMobileProBasePage.ShowErrorDialogue(ErrorSeverity.Error,
                            (IsUpdateDependenciesRequired(ex)
                                ? "Please contact your system admin to perform an Update Dependencies on the Mobile DB Schema Table.\r\n\r\n"
                                : "") +
                            "Error initializing the mobile application. Mobile application reset is required.", ex,
                            StatusMessageType.Generic);

                        ApplicationReset();
                    }
                    else if (await MainMobileProBasePage.ShowConfirmationDialogue(ErrorSeverity.Error,
                        (IsUpdateDependenciesRequired(ex)
                            ? "Please contact your system admin to perform an Update Dependencies on the Mobile DB Schema Table.\r\n\r\n"
                            : "") +
                        "Error synchronizing mobile application with Ralrivel Server. Perform a mobile application reset?",
                        ex,
                        StatusMessageType.Generic))
                    {
                        ApplicationReset();
                    }
                    else
                    {
                        ScheduleRalrivelServerSync(SERVERDATASYNCTYPE.ScheduledBackgroundSync);
                    }
                }
            }
        }

        /// <summary>
        /// Searches the exception's message, then its inner exceptions one after another, for
        /// "Update Dependencies", ignoring case. For example, an outer "Sync failed" wrapping an
        /// inner "run update dependencies" returns true. A null Message ends the search with false,
        /// even if an inner exception exists.
        /// </summary>
        private bool IsUpdateDependenciesRequired(Exception ex)
        {
            var blnRetValue = false;
            if (ex.Message != null)
            {
                if (ex.Message.IndexOf("Update Dependencies", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    blnRetValue = true;
                }
                else if (ex.InnerException != null)
                {
                    blnRetValue = IsUpdateDependenciesRequired(ex.InnerException);
                }
            }

            return blnRetValue;
        }

        /// <summary>
        /// Awaits the page's accept or decline result, then reads the terms text from the same page
        /// object and returns both together.
        /// </summary>
        private async Task<LoginTermsAndSettingsPageResult>
            ShowLoginTermsAndSettingsPageV10(
                RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerAuthenticateUserResult)
        {
            var fptLoginTermsAndSettingsPageV10 =
                MobileProVersionFactory.CreateVersionedObject<LoginTermsAndSettingsPageV10>();
            var blnAccepted =
                await fptLoginTermsAndSettingsPageV10.ShowLoginTermsAndSettingsPage(
                    pfptRalrivelServerAuthenticateUserResult);
            var strTermsAndConditions = fptLoginTermsAndSettingsPageV10.GetTermsAndConditions();

            return new LoginTermsAndSettingsPageResult
            {
                Accepted = blnAccepted,
                TermsAndConditions = strTermsAndConditions
            };
        }

        #endregion

        #region Server Sync / Cancel / Reset

        /// <summary>
        /// Cancels the shared token, then checks the five sync thread fields once a second. The
        /// loop ends only when all five are null. Until count reaches maxsec (30) it only waits;
        /// from then on, every thread still set is aborted and its field cleared.
        /// </summary>
        public void CancelOrKillBackgroundSyncThreads()
        {
            var count = 0;
            var maxsec = 30;
            msysCancellationTokenSource.Cancel();
            ErrorLogger.LogTrace("MobileProapp msysCancellationTokenSource.Cancelled!!!!");

            while (ServerSyncThread != null || LookupServerSyncThread != null || InitialExtendedSyncThread != null ||
                   ServerSchemaAndMetaDataSyncThread != null || AttachmentServerSyncThread != null)
            {
                if (count >= maxsec)
                {
                    ErrorLogger.LogTrace("Killing Threads Now!!!!");
                    if (ServerSyncThread != null)
                    {
                        ServerSyncThread.Abort();
                        ServerSyncThread = null;
                    }

                    if (LookupServerSyncThread != null)
                    {
                        LookupServerSyncThread.Abort();
                        LookupServerSyncThread = null;
                    }

                    if (InitialExtendedSyncThread != null)
                    {
                        InitialExtendedSyncThread.Abort();
                        InitialExtendedSyncThread = null;
                    }

                    if (ServerSchemaAndMetaDataSyncThread != null)
                    {
                        ServerSchemaAndMetaDataSyncThread.Abort();
                        ServerSchemaAndMetaDataSyncThread = null;
                    }

                    if (AttachmentServerSyncThread != null)
                    {
                        AttachmentServerSyncThread.Abort();
                        AttachmentServerSyncThread = null;
                    }
                }

                // This blocks the calling thread. If no thread clears, there are 30 one-second
                // waits, then the aborts at count 30, then one more wait before the loop exits:
                // about 31 seconds in all.
                Task.Delay(1000).Wait();
                count++;
            }

            // The in-progress flags and the sync summary log are reset only after every thread
            // field has cleared.
            LookupServerSyncThreadInProgress = false;
            AttachmentServerSyncThreadInProgress = false;
            InitialExtendedSyncThreadInProgress = false;
            ServerSyncThreadInProgress = false;
            mfptSyncSummaryLogV10.Clear();
            // A fresh source is needed because a cancelled token stays cancelled; without it,
            // every later sync would start already cancelled.
            msysCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Rebuilds the active profile by resetting it and logging in again. The URL, user ID and
        /// password are copied first because ApplicationReset sets both models to null. Without an
        /// active profile, nothing is reset.
        /// </summary>
        public void ClientProfileDataReset()
        {
            var blnRetVal = string.Empty;
            var strRalrivelServerURL = msqlRalrivelServerConfigModel.RalrivelWebServerURL;
            var strUserID = msqlMProUserProfileModelV10.mstrUserID;
            var strUserPassword = msqlMProUserProfileModelV10.Password;

            if (HasActiveClientProfile())
            {
                // Deletes the profile folder but neither selects another config nor restarts.
                // Control continues to the re-login below.
                ApplicationReset(true, false, false);

                try
                {
                    var fptServerAuthUserResult =
                        ServerSyncManager.ServerSyncManagerV10.ValidateMobileProVersionAndLoginToServer(
                            strRalrivelServerURL, strUserID,
                            strUserPassword, false);

                    // These three statuses count as a usable login. The result is posted like a
                    // login page result, so OnLOGINPAGE_MESSAGE_LOGGEDIN finds no folder and
                    // builds a new profile.
                    if (fptServerAuthUserResult.LoginStatus ==
                        RALRIVELSERVERUSERAUTHENTICATIONSTATUS
                            .SUCCESS ||
                        fptServerAuthUserResult.LoginStatus ==
                        RALRIVELSERVERUSERAUTHENTICATIONSTATUS
                            .MOBILEPROVERSIONDOWNGRADE ||
                        fptServerAuthUserResult.LoginStatus ==
                        RALRIVELSERVERUSERAUTHENTICATIONSTATUS
                            .USERNOTIFIEDMOBILEUPDATEREQUIRED)
                    {
                        var fptLoginPageLoginResult = new LoginPageLoginResult
                        {
                            mstrRalrivelServerURL = strRalrivelServerURL,
                            mstrUserID = strUserID,
                            mstrUserPassword = strUserPassword,
                            mfptRalrivelServerLoginResult = fptServerAuthUserResult
                        };

                        // This is sent through Xamarin.Forms MessagingCenter with this app as the
                        // sender and the login result as the argument.
                        MessagingCenter.Send<object, LoginPageLoginResult>(this, "LOGINPAGE_MESSAGE__LOGGEDIN",
                            fptLoginPageLoginResult);
                    }
                    else
                    {
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                            fptServerAuthUserResult.LoginStatusMessage(),
                            fptServerAuthUserResult.ServerUserAuthenticationErrorMessage,
                            StatusMessageType.ServerSync);
                        // Any other status shows the server's message and restarts the app through
                        // ApplicationStartup.
                        ApplicationStartup();
                    }
                }
                catch (Exception ex)
                {
                    // A failed login attempt or send also ends in an error dialog and a restart
                    // through ApplicationStartup.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Reset profile failed\n", blnRetVal,
                        ex,
                        StatusMessageType.Generic, true);
                    ApplicationStartup();
                }
            }
        }

        /// <summary>
        /// Stops all syncing and clears profile state. The flags control three things: deleting the
        /// profile folder, selecting another active config, and restarting into ApplicationStartup.
        /// The defaults do all three.
        /// </summary>
        public void ApplicationReset(bool pblnDeleteActiveClientProfile = true,
            bool pblnSelectActiveClientConfig = true, bool pblnRestartApplicationGotoLoginPage = true)
        {
            // The counter is incremented once before and once after the thread shutdown, so each
            // reset changes it by 2.
            mintActiveClientProfileCounter++;
            CancelOrKillBackgroundSyncThreads();
            mintActiveClientProfileCounter++;
            mdatNextServerSyncDateTime = DateTime.MinValue;
            // Exceptions from GPS, calendar, analytics and push cleanup are swallowed so they
            // cannot stop the rest of the reset.
            try
            {
                // This waits synchronously for GPS tracking to stop before the calendar and push
                // cleanup.
                GPSTrackingV10.StopGPSTracking(null, true).Wait();

                if (CalendarIntegrationManagerV10.mblnCalendarIntegrationActive)
                {
                    CalendarIntegrationManagerV10.DeleteAllCalendarEvents();
                }

                AnalyticsV10.mfptFirebaseAnalyticsService?.SetAnalyticsCollectionEnabled(false);

                // The device is unregistered from push notifications and then registered again.
                CrossFirebasePushNotification.Current.UnregisterForPushNotifications();
                CrossFirebasePushNotification.Current.RegisterForPushNotifications();
            }
            catch (Exception)
            {
            }

            // Page, toast, schema cache, connection pool and folder cleanup run only when a server
            // config was loaded.
            if (msqlRalrivelServerConfigModel != null)
            {
                if (MobileProMainPageV10 != null)
                {
                    DeleteMainDetailPageAndHistory();
                }

                ToastControlV10.ClearToastUIQueue();

                ClearCachedMobileDBSchemaMetadata();

                // All SQLite connection pools are cleared before the profile folder is deleted.
                MobileProSqliteConnection.MobileProSqliteConnectionV10.ClearAllPools();

                if (pblnDeleteActiveClientProfile)
                {
                    mfptClientProfileHelperAPI.DeleteClientProfileFolderStructure(mstrActiveClientProfileName);
                }
            }

            // These fields are cleared whether or not a config was loaded, so no profile, database
            // path or per-profile helper stays set after the reset.
            mfptGPSTrackingV10 = null;
            mfptCalendarIntegrationManagerV10 = null;
            mfptAnalyticsV10 = null;
            mstrActiveClientProfileName = string.Empty;
            RalrivelMobileProSqliteDBFileNameAndPath = string.Empty;
            msqlMProUserProfileModelV10 = null;
            msqlRalrivelServerConfigModel = null;
            // Lets the helper pick the next active config. Lockout and reset-for-rebuild callers
            // pass false to skip this.
            if (pblnSelectActiveClientConfig)
            {
                mfptClientProfileHelperAPI.SelectActiveClientConfig();
            }

            // When false, the caller decides what happens next, as ClientProfileDataReset does
            // with its re-login.
            if (pblnRestartApplicationGotoLoginPage)
            {
                ApplicationStartup();
            }
        }

        #endregion

        #region Page Helpers

        /// <summary>
        /// The old detail page is torn down before MainPage is replaced.
        /// </summary>
        public void SetMainPage(Page pxamMainPage)
        {
            DeleteMainDetailPageAndHistory();
            MainPage = pxamMainPage;
        }

        //Cleanup references to pages used in the app so that can be destroyed when Detailpage is tossed and replaced
        public void DeleteMainDetailPageAndHistory()
        {
            // With no main page, there is nothing to tear down.
            if (MobileProMainPageV10 != null)
            {
                if (MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null)
                {
                    // The tabbed page unsubscribes from messages first, and its page-changed flag
                    // is turned off before its children are cleared.
                    MobileProMainPageV10.mxamMainDetailTabbedPageV10.UnRegisterMessageCenterSubscriptions();

                    MobileProMainPageV10.mxamMainDetailTabbedPageV10.mblnCurrentPageChangedEventEnabled = false;

                    MobileProMainPageV10.mxamMainDetailTabbedPageV10.Children.Clear();

                    // The menu page's message subscriptions are removed along with those of the
                    // tabbed page.
                    MobileProMainPageV10.mxamMainDetailTabbedPageV10.
                        mxamMenuPageV10.UnRegisterMessageCenterSubscriptions();

                    MobileProMainPageV10.mxamMainDetailTabbedPageV10 = null;
                }

                // PopAsync is not awaited, so this method returns before the pop completes.
                MobileProMainPageV10.mxamMainDetailTabbedNavigationPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Shows the error. If the app is still on the loading page and the severity is Error, it
        /// restarts through ApplicationStartup.
        /// </summary>
        private async Task OnERRORLOGGING_MESSAGE_SHOWERROR(ErrorInfo pfptErrorInfo)
        {
            await MainMobileProBasePage.ShowErrorDialogue(pfptErrorInfo);
            if (MainPage is LoadingPage && pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Error)
            {
                await ApplicationStartup();
            }
        }

        /// <summary>
        /// Logs the sync start, shows it as a status message, and shows the progress bar when the
        /// tabbed detail page exists.
        /// </summary>
        private void OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_SERVERSYNCSTARTED(
            ServerSyncManager.SERVERSYNCTYPE penmSERVERSYNCTYPE
        )
        {
            ErrorLogger.LogTrace(penmSERVERSYNCTYPE + " sync started");
            MainMobileProBasePage.ShowStatusMessage(penmSERVERSYNCTYPE + " sync started", ErrorSeverity.Info,
                StatusMessageType.ServerSync);

            if (MobileProMainPageV10 != null && MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null)
            {
                MobileProMainPageV10.mxamMainDetailTabbedPageV10.ShowSyncProgressBar();
            }
        }

        /// <summary>
        /// Status text goes to the loading page label while that page is the MainPage, and to the
        /// main page status area otherwise.
        /// </summary>
        private void OnERRORLOGGING_MESSAGE_SHOWSTATUS(StatusInfo pfptStatusInfo)
        {
            if (MainPage is LoadingPage)
            {
                ((LoadingPage)MainPage).SetLoadingStatusLabel(pfptStatusInfo.mstrStatusMessage);
                ErrorLogger.LogTrace("Updating Status " + pfptStatusInfo.mstrStatusMessage);
            }
            else
            {
                MainMobileProBasePage.ShowStatusMessage(pfptStatusInfo.mstrStatusMessage,
                    pfptStatusInfo.menmStatusSeverity, pfptStatusInfo.menmStatusType);
            }
        }

        private void OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_SERVERSYNCCOMPLETED(
            ServerSyncManager.ServerSyncCompleted pfptServerSyncCompleted)
        {
            // A cancelled sync reports "not completed" and any other reports "completed", for
            // example "Differential sync completed ".
            OnERRORLOGGING_MESSAGE_SHOWSTATUS(new StatusInfo(
                pfptServerSyncCompleted.menmSERVERSYNCTYPE +
                " sync " + (pfptServerSyncCompleted.mblnCancelled
                    ? "not completed"
                    : "completed "), ErrorSeverity.Info, StatusMessageType.ServerSync));

            if (HasActiveClientProfile())
            {
                // Only Initial and Differential completions schedule the next sync. A pending sync
                // type, when one is set, takes priority over the default background sync.
                if (pfptServerSyncCompleted.menmSERVERSYNCTYPE == ServerSyncManager.SERVERSYNCTYPE.Initial ||
                    pfptServerSyncCompleted.menmSERVERSYNCTYPE == ServerSyncManager.SERVERSYNCTYPE.Differential)
                {
                    ScheduleRalrivelServerSync(menmPendingSERVERDATASYNCTYPE.HasValue
                        ? menmPendingSERVERDATASYNCTYPE.Value
                        : SERVERDATASYNCTYPE.ScheduledBackgroundSync);
                }
            }

            // The progress bar is hidden for every sync type. Queued records and calendar
            // appointments are processed only after InitialExtended or Differential syncs.
            if (MobileProMainPageV10 != null && MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null)
            {
                MobileProMainPageV10.mxamMainDetailTabbedPageV10.HideSyncProgressBar();

                if (pfptServerSyncCompleted.menmSERVERSYNCTYPE == ServerSyncManager.SERVERSYNCTYPE.InitialExtended ||
                    pfptServerSyncCompleted.menmSERVERSYNCTYPE == ServerSyncManager.SERVERSYNCTYPE.Differential)
                {
                    CheckForQueuedRecordsToBeOpened();
                    if (Instance.CalendarIntegrationManagerV10.mblnCalendarIntegrationActive)
                        Instance.CalendarIntegrationManagerV10.SyncAppointmentsToCalendar();
                }
            }
        }

        /// <summary>
        /// Reports synced record counts. A count of zero or less shows nothing. An "s" is added
        /// unless the count is 1 or the table name already ends in "s". For example, 5 and
        /// "Contact" give "5 Contacts - Differential sync", 1 and "Account" give "1 Account", and 3
        /// and "Status" give "3 Status".
        /// </summary>
        private void OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_SERVERSYNCEVENT(
            ServerSyncManager.ServerSyncEvent pfptServerSyncEvent)
        {
            if (pfptServerSyncEvent.mintRecordCount > 0)
            {
                OnERRORLOGGING_MESSAGE_SHOWSTATUS(new StatusInfo(pfptServerSyncEvent.mintRecordCount +
                                                                 " " +
                                                                 pfptServerSyncEvent.mstrTableName + (
                                                                     pfptServerSyncEvent.mintRecordCount == 1 ||
                                                                     pfptServerSyncEvent.mstrTableName.EndsWith("s",
                                                                         StringComparison.OrdinalIgnoreCase)
                                                                         ? ""
                                                                         : "s") + " - " +
                                                                 pfptServerSyncEvent.menmSERVERSYNCTYPE +
                                                                 " sync", ErrorSeverity.Verbose,
                    StatusMessageType.ServerSync));
            }
        }

        #endregion
    }
}
