/*
 * Drives the app's startup, its in-place database upgrade and its background server sync
 * scheduling, all on the shared application object. ApplicationStartup works out the active client
 * profile and database path, reads the stored server config and user profile, and picks either the
 * login page or the versioned main page. When the stored app version is behind the installed one,
 * it first runs UpgradeMobileProApplicationToNewMobileProApplicationVersion inside one SQLite
 * transaction. Loading the main page starts an immediate background sync through
 * ScheduleRalrivelServerSync. That method uses mobjServerSyncLock, mdatNextServerSyncDateTime and
 * the active-profile counter to make sure only the latest scheduled timer starts a sync, and only
 * while no transactional sync is running.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.Attachment;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Data.System.TableDef;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.UI.Pages.MainPage;
using Ralrivel.MobilePro.UI.Toolkit;
using Ralrivel.MobilePro.UI.Toolkit.ConfirmationPage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.Analytics;
using Ralrivel.MobilePro.Utilities.CalendarIntegrationManager;
using Ralrivel.MobilePro.Utilities.GPSTracking;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralrivel.MobilePro
{
    public partial class MobileProApp : Application
    {
        /// <summary>
        /// Keeps retrying startup until it succeeds or the user confirms a reset. Each pass reads
        /// the profile config over a short-lived connection, fires the calendar permission check
        /// without awaiting it, and then shows either the login page or the main page. The main
        /// page is shown only after any needed schema upgrade has been committed. Any exception,
        /// from the upgrade or elsewhere, drops into the retry and reset dialogs instead of leaving
        /// the method.
        /// </summary>
        public async Task ApplicationStartup()
        {
            // This flag ends the loop. It is set both on a normal finish and after a confirmed
            // reset.
            bool blnApplicationStartupCompleted = false;
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            // These two flags are declared outside the loop, so a retry that fails before
            // reassigning them keeps the values from the previous pass. They are only assigned in
            // the multi-profile branch; otherwise they stay false.
            bool blnForceActiveProfileLogin = false;
            bool blnIsMobileProAppVersionUpgradeRequired = false;

            ErrorLogger.LogTraceEnterMethod();

            // Each pass reruns the whole sequence from the start, so every step inside the loop
            // has to tolerate being repeated after a partial failure.
            while (!blnApplicationStartupCompleted)
            {
                try
                {
                    ErrorLogger.LogTrace("Attempting to perform application startup");

                    // Cached in the field so later code works against the same profile. It may be
                    // replaced further down when a single-profile layout is converted.
                    mstrActiveClientProfileName = mfptClientProfileHelperAPI.GetActiveClientProfileFolderName();

                    // When the database folder does not exist, the path is set to an empty string
                    // rather than to a file in a missing folder.
                    RalrivelMobileProSqliteDBFileNameAndPath = Directory.Exists(mfptClientProfileHelperAPI.GetDatabaseFolderPath()) ?
                        Path.Combine(mfptClientProfileHelperAPI.GetDatabaseFolderPath(), "RalrivelMobilePro.db3") : string.Empty;

                    // The stored config and user profile can only be read when multi-profile
                    // support is on and a profile is active. Without both, nothing is read here
                    // and the login or conversion path below takes over.
                    if (mfptClientProfileHelperAPI.IsMultiClientProfileSupportEnabled() && HasActiveClientProfile())
                    {
                        RalrivelServerConfigStore sqlRalrivelServerConfigStore = new RalrivelServerConfigStore();

                        // The connection lives only for these reads and is disposed once the
                        // upgrade check is done. The catch block disposes it again if one of these
                        // reads throws.
                        sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();
                        msqlRalrivelServerConfigModel = sqlRalrivelServerConfigStore.Fetch(sqlMobileProSqliteConnectionV10);
                        
                        // A locked-out user is sent back to the login page even when a profile is
                        // cached.
                        blnForceActiveProfileLogin = msqlRalrivelServerConfigModel.IsUserLockedOut;

                        // The store class is picked by the database's stored schema version, so
                        // Fetch reads columns that match that version and not the installed app's
                        // version.
                        MProUserProfileStoreV10 sqlMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>(msqlRalrivelServerConfigModel.ActiveMobileProVersion);
                        
                        msqlMProUserProfileModelV10 = sqlMProUserProfileStoreV10.Fetch(sqlMobileProSqliteConnectionV10);

                        //Check whether or not the active Client Data Base needs to be converted from its current version to the version of the currently installed version of MobilePro
                        blnIsMobileProAppVersionUpgradeRequired = RalrivelServerConfigStore.Instance.IsMobileProAppVersionUpgradeRequired(sqlMobileProSqliteConnectionV10);

                        // The connection is released here because the upgrade below opens its own
                        // transaction through BeginSqliteTransaction.
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }

                    //Call method to trigger the automated evaluation of device permission based on the preferences
                    //configured within the application settings file.
                    CheckAndRequestCalendarPermissions();

                    // Login is shown when there is no active profile or the stored config flags
                    // the user as locked out. Either condition skips both the upgrade and the main
                    // page for this pass.
                    if (!HasActiveClientProfile() || blnForceActiveProfileLogin)
                    {
                        //If either there is not already a valid login cached for previous use or a previous login attempt has been made and failed (by username / password or by device permission)
                        //we show the login page to force the user to attempt to enter their username/password again, which then will bump them to the MainPage IF their device permissions are allowing them to use the app
                        SetMainPage(new UI.Pages.LoginPage());
                    }
                    else
                    {
                        // An active profile in the single-profile layout is converted to the
                        // multi-profile folder structure first. The database path is then rebuilt
                        // from the new folder. On this pass the upgrade flag stays false because
                        // the config was never read above.
                        if (!mfptClientProfileHelperAPI.IsMultiClientProfileSupportEnabled())
                        {
                            mstrActiveClientProfileName = mfptClientProfileHelperAPI.ConvertFromSingleToMultiClientProfileFolderStructure();
                            RalrivelMobileProSqliteDBFileNameAndPath = Path.Combine(mfptClientProfileHelperAPI.GetDatabaseFolderPath(), "RalrivelMobilePro.db3");
                        }

                        try
                        {
                            // The upgrade runs inside one transaction, so either every applicable
                            // step and the final version stamp are committed together, or the
                            // transaction ends up in the finally below.
                            if (blnIsMobileProAppVersionUpgradeRequired)
                            {
                                sqlMobileProSqliteTransactionV10 = BeginSqliteTransaction();
                                UpgradeMobileProApplicationToNewMobileProApplicationVersion(sqlMobileProSqliteTransactionV10);
                                sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                            }
                        }
                        catch (Exception appException)
                        {
                            // Wrapping the error with a generic status type lets the outer catch
                            // show it in the retry dialog rather than letting it escape.
                            throw new MobileProException("Exception upgrading Ralrivel MobilePro application", appException, StatusMessageType.Generic);
                        }
                        finally
                        {
                            // Placed in finally so the transaction object is released whether the
                            // commit was reached or an exception was thrown. It is also called
                            // when no transaction was started and the variable is still null.
                            MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                        }

                        // Reached only after a committed upgrade or when none was needed, so the
                        // main page always opens against a database that matches the installed
                        // version.
                        LoadMobileApplicationVersionedMainPage();
                    }
                    // Both the login path and the main-page path count as a completed startup.
                    blnApplicationStartupCompleted = true;
                }
                catch (Exception ex)
                {
                    // Releases a connection still held if the failure happened between opening it
                    // and its normal dispose above.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    // OK returns true and leads to a retry; Cancel returns false and leads to a
                    // reset offer.
                    bool blnConfirmationResult = await ConfirmationPage.ShowConfirmation(ErrorSeverity.Error, "Application startup error!\n\nSelect OK to retry or Cancel to reset", string.Empty, ex, StatusMessageType.ServerSync, false);

                    // Cancel on the first dialog does not reset straight away. A second
                    // confirmation is needed because a reset loses offline changes.
                    if (!blnConfirmationResult)
                    {
                        // The one-second pause separates the two dialogs before the reset question
                        // is shown.
                        await Task.Delay(1000);
                        blnConfirmationResult = await ConfirmationPage.ShowConfirmation(ErrorSeverity.Error, "Are you sure you want to reset?\n\nAll offline changes will be lost.", string.Empty, null, StatusMessageType.ServerSync, false);
                        if (blnConfirmationResult)
                        {
                            // After a confirmed reset the loop ends without loading a page here;
                            // only the reset call is made.
                            ApplicationReset(true, true, true);
                            blnApplicationStartupCompleted = true;
                        }
                        else
                        {
                            // Declining the reset falls back to a retry after a two-second pause,
                            // the same as choosing OK.
                            await Task.Delay(2000);
                        }


                    }
                    else
                    {
                        // The pause keeps a failing startup from retrying in a tight loop.
                        await Task.Delay(2000);
                    }
                }
            }

            ErrorLogger.LogTraceExitMethod();
        }

        /// <summary>
        /// Applies the schema and data changes in ascending version order, all through the caller's
        /// transaction. Each block runs only when the installed app version has reached its step
        /// version and the database's stored version is still below it. For example, with the app
        /// at 1.16.13 and the database at 1.15.1, only the 1.16.1, 1.16.7 and 1.16.13 blocks run.
        /// The 1.15.1 block is skipped because the stored version is not below it, and the 1.16.23
        /// and later blocks are skipped because the app is below them.
        /// </summary>
        public void UpgradeMobileProApplicationToNewMobileProApplicationVersion(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // Both versions start out empty, so the error message below prints "Unknown" for any
            // version that was not computed before the failure.
            string strAppVersion = string.Empty;
            string strActiveMobileProVersion = string.Empty;

            //Check whether attachment table upgrade is needed
            try
            {
                // Both versions are converted to the same zero-padded, fixed-width form, such as
                // 000001.000013.000004. That way plain string comparison orders them the same way
                // as numeric comparison.
                strAppVersion = msqlRalrivelServerConfigModel.GetComparableActiveMobileProAppVersion(DependencyService.Get<IAppVersionProvider>().AppVersion);
                // The stored version is read through the caller's transaction, so it reflects the
                // same database state that these steps change.
                strActiveMobileProVersion = msqlRalrivelServerConfigModel.GetComparableActiveMobileProAppVersion(RalrivelServerConfigStore.Instance.GetActiveMobileProApplicationVersionNumber(psqlMobileProSqliteTransactionV10));

                // A database older than 1.13.4 has no ActiveMobileProAppVersion column yet. This
                // block adds it with an all-zero default before the attachment and user-profile
                // data are upgraded.
                if (string.Compare(strAppVersion, "000001.000013.000004") > -1 && string.Compare(strActiveMobileProVersion, "000001.000013.000004") < 0)
                {
                    // The helper is given both the table and the column name together with the DDL
                    // to run. The stored config starts at version zero until the stamp at the end
                    // of this method.
                    SqliteSchemaUtilV10.AddDBColumnToSQLiteDBTable(psqlMobileProSqliteTransactionV10, "RalrivelServerConfig", "ActiveMobileProAppVersion",
@"alter table RalrivelServerConfig add column
                ActiveMobileProAppVersion    VARCHAR (50)      COLLATE NOCASE NOT NULL DEFAULT('000000.000000.000000');
                UPDATE RalrivelServerConfig set ActiveMobileProAppVersion = '000000.000000.000000';");

                    // The attachment and user-profile conversions run after the column is added
                    // and inside the same transaction, so a failure in either one discards the new
                    // column as well.
                    AttachmentStoreV13 sqlAttachmentStoreV13 = new AttachmentStoreV13();

                    sqlAttachmentStoreV13.UpgradeMobileProAttachmentDataToV1_13_4(psqlMobileProSqliteTransactionV10);

                    MProUserProfileStoreV10 sqlMProUserProfileStoreV10 = new MProUserProfileStoreV10();
                    sqlMProUserProfileStoreV10.UpgradeMProUserProfileToV1_13_4(psqlMobileProSqliteTransactionV10);
                }

                // Adds the IsActiveConfiguration and IsUserLockedOut columns. ApplicationStartup
                // reads IsUserLockedOut to force a login. Existing rows are set to active and not
                // locked out.
                if (string.Compare(strAppVersion, "000001.000015.000001") > -1 && string.Compare(strActiveMobileProVersion, "000001.000015.000001") < 0)
                {
                    SqliteSchemaUtilV10.AddDBColumnToSQLiteDBTable(psqlMobileProSqliteTransactionV10, "RalrivelServerConfig", "IsActiveConfiguration",
@"alter table RalrivelServerConfig add column     IsActiveConfiguration           INTEGER           NOT NULL CHECK (IsActiveConfiguration = 1 OR IsActiveConfiguration = 0) DEFAULT (1);
                  update RalrivelServerConfig set IsActiveConfiguration=1;
                  alter table RalrivelServerConfig add column     IsUserLockedOut                 INTEGER           NOT NULL CHECK (IsUserLockedOut = 1 OR IsUserLockedOut = 0) DEFAULT (0);
                  update RalrivelServerConfig set IsUserLockedOut=0;");


                    // The user-profile data conversion for 1.15.1 uses the V15 store class,
                    // whatever name the variable carries.
                    MProUserProfileStoreV15 sqlMProUserProfileStoreV10 = new MProUserProfileStoreV15();
                    sqlMProUserProfileStoreV10.UpgradeMProUserProfileToV1_15_1(psqlMobileProSqliteTransactionV10);
                }

                if (string.Compare(strAppVersion, "000001.000016.000001") > -1 && string.Compare(strActiveMobileProVersion, "000001.000016.000001") < 0)
                {
                    // Adds the LastCalendarSyncDate column to MProUserProfile, using DDL defined
                    // on the V16 user-profile store.
                    SqliteSchemaUtilV10.AddDBColumnToSQLiteDBTable(psqlMobileProSqliteTransactionV10, "MProUserProfile", "LastCalendarSyncDate", MProUserProfileStoreV16.cstrUpgradeRalrivelServerConfigStoreToV1_16_1);
                }

                // For 1.16.7 no schema changes; only the temporary attachments folder is created,
                // with a null first argument and the upgrade transaction.
                if (string.Compare(strAppVersion, "000001.000016.000007") > -1 && string.Compare(strActiveMobileProVersion, "000001.000016.000007") < 0)
                {
                    mfptClientProfileHelperAPI.CreateTemporaryAttachmentsFolder(null, psqlMobileProSqliteTransactionV10);
                }

                // Drops invalid SQLite views before the upload sync queue is converted. The same
                // view cleanup runs again in the 1.22.0 block.
                if (string.Compare(strAppVersion, "000001.000016.000013") > -1 && string.Compare(strActiveMobileProVersion, "000001.000016.000013") < 0)
                {
                    MobileDBSchemaStoreV10 sqlMobileDBSchemaStore = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
                    sqlMobileDBSchemaStore.DropInvalidSQLiteViews(psqlMobileProSqliteTransactionV10);

                    UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10 = new UploadSyncQueueStoreV10();
                    sqlUploadSyncQueueStoreV10.UpgradeMProUploadSyncQueueToV1_16_13(psqlMobileProSqliteTransactionV10);
                }

                // A second upload-queue conversion, applied on top of the 1.16.13 one when a
                // database jumps across both versions.
                if (string.Compare(strAppVersion, "000001.000016.000023") > -1 && string.Compare(strActiveMobileProVersion, "000001.000016.000023") < 0)
                {
                    UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10 = new UploadSyncQueueStoreV10();
                    sqlUploadSyncQueueStoreV10.UpgradeMProUploadSyncQueueToV1_16_23(psqlMobileProSqliteTransactionV10);
                }

                // Schema-store upgrade for 1.17.0. It uses a directly created V10 store rather
                // than the factory.
                if (string.Compare(strAppVersion, "000001.000017.000000") > -1 && string.Compare(strActiveMobileProVersion, "000001.000017.000000") < 0)
                {
                    MobileDBSchemaStoreV10 sqlMobileDBSchemaStore = new MobileDBSchemaStoreV10();
                    sqlMobileDBSchemaStore.UpgradeMproMobileDBSchemaStoreToV1_17_0(psqlMobileProSqliteTransactionV10);
                }

                // Unlike the other blocks, this one also requires the stored schema version to be
                // at least SEVENTEEN. Databases on an older schema skip the existing-date update
                // even when the version strings would qualify.
                if (Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion >= MobileProVersion.SEVENTEEN && string.Compare(strAppVersion, "000001.000017.000003") > -1 && string.Compare(strActiveMobileProVersion, "000001.000017.000003") < 0)
                {
                    MProUserProfileStoreV17 sqlMProUserProfileStore = new MProUserProfileStoreV17();
                    sqlMProUserProfileStore.UpdateExistingMProUserProfileDate(psqlMobileProSqliteTransactionV10);
                }

                // Schema-store upgrade for 1.18.2, again through the directly created V10 store.
                if (string.Compare(strAppVersion, "000001.000018.000002") > -1 && string.Compare(strActiveMobileProVersion, "000001.000018.000002") < 0)
                {
                    MobileDBSchemaStoreV10 sqlMobileDBSchemaStore = new MobileDBSchemaStoreV10();
                    sqlMobileDBSchemaStore.UpgradeMproMobileDBSchemaStoreToV1_18_2(psqlMobileProSqliteTransactionV10);
                }

                // Views are dropped again before the application-setting table is upgraded for
                // 1.22.0.
                if (string.Compare(strAppVersion, "000001.000022.000000") > -1 && string.Compare(strActiveMobileProVersion, "000001.000022.000000") < 0)
                {
                    MobileDBSchemaStoreV10 sqlMobileDBSchemaStore = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
                    sqlMobileDBSchemaStore.DropInvalidSQLiteViews(psqlMobileProSqliteTransactionV10);

                    Data.Application.MProApplicationSetting.MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = new Data.Application.MProApplicationSetting.MProApplicationSettingStoreV10();
                    sqlApplicationSettingStoreV10.UpgradeMproApplicationSettingStoreToV1_22_0(psqlMobileProSqliteTransactionV10);
                }

                // The form and table-definition stores are both upgraded for 1.23.0, each created
                // by the version factory.
                if (string.Compare(strAppVersion, "000001.000023.000000") > -1 && string.Compare(strActiveMobileProVersion, "000001.000023.000000") < 0)
                {
                    MobileProVersionFactory.CreateVersionedObject<Data.System.Form.FormStoreV10>().UpgradeMproFormStoreToV1_23_0(psqlMobileProSqliteTransactionV10);
                    MobileProVersionFactory.CreateVersionedObject<Data.System.TableDef.TableDefStoreV10>().UpgradeMproTableDefStoreToV1_23_0(psqlMobileProSqliteTransactionV10);
                }
                
                // The config is fetched again after the steps because earlier blocks may have
                // added columns to RalrivelServerConfig. Stamping the installed app version here is
                // what stops these steps from running again on the next startup.
                msqlRalrivelServerConfigModel = RalrivelServerConfigStore.Instance.Fetch(psqlMobileProSqliteTransactionV10);
                msqlRalrivelServerConfigModel.ActiveMobileProAppVersion = DependencyService.Get<IAppVersionProvider>().AppVersion;
                RalrivelServerConfigStore.Instance.InsertOrReplace(psqlMobileProSqliteTransactionV10, msqlRalrivelServerConfigModel);

                // The user profile is reloaded through a store picked by the freshly fetched
                // stored version, so the cached model matches the upgraded schema.
                MProUserProfileStoreV10 sqlVersionedMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>(this.msqlRalrivelServerConfigModel.ActiveMobileProVersion);
                msqlMProUserProfileModelV10 = sqlVersionedMProUserProfileStoreV10.Fetch(psqlMobileProSqliteTransactionV10);

            }
            catch (Exception appException)
            {
                // Any step failure is rewrapped with both versions in the message. The caller's
                // finally then deals with the uncommitted transaction.
                throw new MobileProException("Error Upgrading MobileProApplication from version '" + (!String.IsNullOrEmpty(strActiveMobileProVersion) ? strActiveMobileProVersion : "Unknown") +
                    "' to '" + (!String.IsNullOrEmpty(strAppVersion) ? strAppVersion : "Unknown") + "'", appException, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Builds the versioned main page and immediately asks for a background sync.
        /// ApplicationStartup calls this only after any upgrade has been committed.
        /// </summary>
        private void LoadMobileApplicationVersionedMainPage()
        {
            ErrorLogger.LogTraceEnterMethod();

            // The GPS tracking, calendar integration and analytics helper fields are cleared
            // before the main page is built, so no earlier instances are kept in these fields.
            mfptGPSTrackingV10 = null;
            mfptCalendarIntegrationManagerV10 = null;
            mfptAnalyticsV10 = null;

            // The calendar integration manager is reached through the shared Instance and
            // initialized before the main page is shown.
            Instance.CalendarIntegrationManagerV10.Initialize();

            // The version factory decides which concrete main page class is created from
            // MainPageV10.
            SetMainPage(MobileProVersionFactory.CreateVersionedObject<MainPageV10>());

            // An immediate background sync uses zero delay and is marked as a background run.
            // ScheduleRalrivelServerSync still skips it when syncing is disabled or the sync
            // frequency setting is not positive.
            ScheduleRalrivelServerSync(SERVERDATASYNCTYPE.ImmediateBackgroundSync);

            ErrorLogger.LogTraceExitMethod();
        }

        /// <summary>
        /// Returns Granted without prompting only when both calendar read and write are already
        /// granted. Otherwise it asks for write first and asks for read only if write was granted.
        /// The returned status is the last answer received, so a denied write returns Denied
        /// without the read prompt ever being shown.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestCalendarPermissions()
        {
            PermissionStatus status = PermissionStatus.Unknown;
            // Both checks only query the current status; neither one shows a prompt.
            PermissionStatus calendarWriteStatus = await Permissions.CheckStatusAsync<Permissions.CalendarWrite>();
            PermissionStatus calendarReadStatus = await Permissions.CheckStatusAsync<Permissions.CalendarRead>();
            if (calendarWriteStatus == PermissionStatus.Granted && calendarReadStatus == PermissionStatus.Granted)
            {
                status = PermissionStatus.Granted;
                return status;
            }
            // Write is requested even when only read was missing, because this branch does not
            // look at which of the two was granted.
            status = await Permissions.RequestAsync<Permissions.CalendarWrite>();
            // Read is requested only after write was granted, so the result reflects the read
            // answer only in that case.
            if (status == PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.CalendarRead>();
            }

            return status;
        }

        /// <summary>
        /// Sets up a one-shot timer for a server sync and keeps the earliest pending target time in
        /// mdatNextServerSyncDateTime. When the timer fires, it first checks the minimum app
        /// version, then starts a sync if its target time is still current, and finally updates GPS
        /// tracking. A sync request that cannot take over the timer is either recorded as pending
        /// or dropped, as decided at the end.
        /// </summary>
        private void ScheduleRalrivelServerSync(SERVERDATASYNCTYPE penmSERVERDATASYNCTYPE)
        {
            int intRalrivelServerSyncFrequency = 0;
            DateTime datScheduledRalrivelServerSync;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            string strMinAppVersionAppSetting = string.Empty;
            string strMinAppVersionDeadlineAppSetting = string.Empty;
            bool blnMinAppVersionUpgradeWarningRequired = false;
            bool blnMinAppVersionUpgradeRequired = false;
            // The user-profile and schema stores are created up front so the timer callback can
            // use them later.
            MProUserProfileStoreV10 fptUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>();
            RalrivelServerAuthenticateUserResultV10 fptRalrivelServerAuthenticateUserResult = null;
            MobileDBSchemaStoreV10 fptMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();

            // The profile counter is captured now so the callback can tell whether the active
            // client profile changed before the timer fired.
            int intActiveClientProfileCounterAtTimerStart = Instance.mintActiveClientProfileCounter;

            // When server sync is disabled, the method does nothing at all, including setting the
            // pending sync type.
            if (this.ServerSyncEnabled)
            {
                if (HasActiveClientProfile())
                {
                    // The frequency setting is in minutes and is converted to milliseconds here;
                    // 15 minutes becomes 900000. It stays 0 when there is no active profile.
                    intRalrivelServerSyncFrequency = FetchApplicationSettingValueInt("MobilePro.BackgroundSyncFrequencyMinutes") * 60000;
                }

                // A manual sync always goes ahead. Background and scheduled syncs go ahead only
                // when the frequency is positive, so a setting of 0 or less turns background
                // syncing off.
                if (penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ImmediateManualSync ||
                    intRalrivelServerSyncFrequency > 0)
                {
                    // Only a scheduled background sync waits for the full interval. Immediate
                    // syncs use a delay of 0.
                    intRalrivelServerSyncFrequency =
                        penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ScheduledBackgroundSync ?
                        FetchApplicationSettingValueInt("MobilePro.BackgroundSyncFrequencyMinutes") * 60000 : 0;
                    // The target time is worked out to match the delay: now plus the interval for
                    // a scheduled sync, and now for an immediate one. This value identifies the
                    // timer in later checks.
                    datScheduledRalrivelServerSync =
                        penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ScheduledBackgroundSync ?
                        DateTime.Now.AddMilliseconds(intRalrivelServerSyncFrequency) : DateTime.Now;

                    // All reads and writes of mdatNextServerSyncDateTime and of the in-progress
                    // state happen under this lock, here, in the timer callback and in the sync
                    // tasks.
                    lock (mobjServerSyncLock)
                    {
                        // A new timer replaces the current one only when the current target has
                        // already passed or the new target is earlier. A scheduled request that
                        // lands after an existing future target therefore falls through without
                        // starting a timer.
                        if (mdatNextServerSyncDateTime < DateTime.Now ||
                            datScheduledRalrivelServerSync < mdatNextServerSyncDateTime)
                        {
                            // No new timer is started while a transactional sync is running. The
                            // request falls through to the pending bookkeeping below.
                            if (!IsTransactionalServerSyncInProgress())
                            {
                                // Recording this timer's target makes any earlier timer stale,
                                // because those timers compare their own target with this field
                                // before syncing.
                                mdatNextServerSyncDateTime = datScheduledRalrivelServerSync;
                                // A new timer clears any pending request, since the new timer
                                // covers it.
                                menmPendingSERVERDATASYNCTYPE = null;

                                //Create a Scheduled Command to kick off the Server Sync after X minutes
                                Device.StartTimer(TimeSpan.FromMilliseconds(intRalrivelServerSyncFrequency), () =>
                                {
                                    // The callback takes the same lock, so its version checks,
                                    // sync start and GPS update do not interleave with a new
                                    // scheduling call.
                                    lock (mobjServerSyncLock)
                                    {
                                        //Make sure there was no change in the active client profile since the time 
                                        //that the background timer was kicked off
                                        if (intActiveClientProfileCounterAtTimerStart == Instance.mintActiveClientProfileCounter)
                                        {
                                            // Minimum-version settings are read over a connection
                                            // that lives only for this check. It is disposed on
                                            // success, in the catch and in the finally.
                                            try
                                            {
                                                // Reading the settings is only attempted once the
                                                // application-setting table exists, so a database
                                                // that has never been synced skips the version
                                                // checks.
                                                sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();

                                                //Only check against mobile application minimum requirements if the foundation has been established
                                                if (fptMobileDBSchemaStoreV10.ApplicationSettingTableExists(sqlMobileProSqliteConnectionV10))
                                                {
                                                    MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
                                                    strMinAppVersionAppSetting = sqlApplicationSettingStoreV10.FetchMobileProMinAppVersion(sqlMobileProSqliteConnectionV10);
                                                    strMinAppVersionDeadlineAppSetting = sqlApplicationSettingStoreV10.FetchMobileProMinAppVersionDeadline(sqlMobileProSqliteConnectionV10);

                                                    // The warning check is given the connection as well
                                                    // as the minimum-version setting. The
                                                    // hard-requirement check also looks at the deadline
                                                    // setting.
                                                    blnMinAppVersionUpgradeWarningRequired = IsMinAppVersionUpgradeWarningRequired(sqlMobileProSqliteConnectionV10, strMinAppVersionAppSetting);
                                                    blnMinAppVersionUpgradeRequired = IsMinAppVersionUpgradeRequired(strMinAppVersionAppSetting, strMinAppVersionDeadlineAppSetting);

                                                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to validate minimum App version requirements.", ex, StatusMessageType.Generic);
                                            }
                                            finally
                                            {
                                                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                            }

                                            // A hard upgrade requirement stops this callback
                                            // before any sync or GPS work and returns false, so
                                            // this timer does not fire again.
                                            if (blnMinAppVersionUpgradeRequired)
                                            {
                                                //Log a call to server sync (passing in the override flag to bypass the Mobile Max App Version Requirements)
                                                //to see what happens when the server sync has been made
                                                fptRalrivelServerAuthenticateUserResult = ServerSyncManagerV10.ValidateMobileProVersionAndLoginToServer(msqlRalrivelServerConfigModel.RalrivelWebServerURL, msqlMProUserProfileModelV10.mstrUserID, msqlMProUserProfileModelV10.Password, true);
                                                // The login call passes true as its last argument. A
                                                // dialog is shown only when the server result is not
                                                // already the user-notified-update-required status.
                                                if (fptRalrivelServerAuthenticateUserResult.LoginStatus != RALRIVELSERVERUSERAUTHENTICATIONSTATUS.USERNOTIFIEDMOBILEUPDATEREQUIRED)
                                                {
                                                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Please upgrade MobilePro App via the app store.", StatusMessageType.Generic);
                                                }
                                                // alert user that their device is incompatible with the current version of MobilePro server and they must upgrade
                                                MessagingCenter.Send<ServerSyncManagerV10, RalrivelServerAuthenticateUserResultV10>(MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>(), "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCUSERNOTIFICATIONREQUIRED", fptRalrivelServerAuthenticateUserResult);
                                                // Returning false ends the timer here; no later sync
                                                // is scheduled from this path.
                                                return false;
                                            }
                                            else if (blnMinAppVersionUpgradeWarningRequired)
                                            {
                                                // The warning path stamps the reminder date in its
                                                // own transaction before showing the dialog, so the
                                                // warning can be limited on later runs.
                                                sqlMobileProSqliteTransactionV10 = Instance.BeginSqliteTransaction();
                                                try
                                                {
                                                    //Update last reminder flag to indicate that we have already warned the user today so they don't get warned again for several hours
                                                    fptUserProfileStoreV10.SetMinAppVersionDeadlineLastReminderDateToCurrentDateTime(sqlMobileProSqliteTransactionV10);
                                                    sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                                    // The deadline is added to the message only when it
                                                    // is set; otherwise the text ends with a period
                                                    // right after the request.
                                                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, "Please upgrade MobilePro App via the app store" +
                                                        (string.IsNullOrEmpty(strMinAppVersionDeadlineAppSetting) ? "." : " by " + strMinAppVersionDeadlineAppSetting + "."), StatusMessageType.Generic);
                                                }
                                                finally
                                                {
                                                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                                                }
                                            }

                                            // The sync starts only if this timer is still the
                                            // current one, meaning no later call has moved
                                            // mdatNextServerSyncDateTime, and only if no
                                            // transactional sync is running.
                                            if (!IsTransactionalServerSyncInProgress() && datScheduledRalrivelServerSync == Instance.mdatNextServerSyncDateTime)
                                            {
                                                //Create a serverSyncManager to kick off the server sync
                                                ServerSyncManagerV10 fptServerSyncManagerV10 = MobileProVersionFactory.CreateVersionedObject<ServerSyncManagerV10>();
                                                // The sync type that is about to run is recorded
                                                // before the sync task starts.
                                                menmLatestSERVERDATASYNCTYPE = penmSERVERDATASYNCTYPE;
                                                // A cancelled token source cannot be reused, so a
                                                // new one is created. A plain Stop request from an
                                                // earlier sync does not block this one.
                                                if (msysCancellationTokenSource.IsCancellationRequested)
                                                {
                                                    msysCancellationTokenSource = new CancellationTokenSource();
                                                }
                                                CancellationToken sysCancellationToken = msysCancellationTokenSource.Token;

                                                //On iOS, we need to initiate the Server Sync with a dependency service that will kick off a new task object that
                                                //allows the long-running process to take up to 10 minutes in the back-ground
                                                if (Device.RuntimePlatform == "iOS")
                                                {
                                                    // On iOS the sync runs through the platform
                                                    // backgrounding service, which is given both the
                                                    // token source and the token.
                                                    DependencyService.Get<IBackgroundingService>().StartBackgroundTask(() =>
                                                    {
                                                        bool blnServerSyncThreadShouldBeInitiated = false;

                                                        lock (mobjServerSyncLock)
                                                        {
                                                            // The condition is checked again inside the
                                                            // background task, because another schedule or sync
                                                            // may have started between queuing this task and
                                                            // running it.
                                                            blnServerSyncThreadShouldBeInitiated = (!IsTransactionalServerSyncInProgress() &&
                                                                datScheduledRalrivelServerSync == Instance.mdatNextServerSyncDateTime);
                                                            if (blnServerSyncThreadShouldBeInitiated)
                                                            {
                                                                // On iOS the in-progress flag is only ever set to
                                                                // true here; it is not cleared when the re-check
                                                                // fails.
                                                                this.ServerSyncThreadInProgress = true;
                                                            }
                                                        }
                                                        if (blnServerSyncThreadShouldBeInitiated)
                                                        {
                                                            // The second argument is true for immediate and
                                                            // scheduled background syncs and false for a manual
                                                            // sync.
                                                            fptServerSyncManagerV10.PerformServerSync(sysCancellationToken,
                                                                penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ImmediateBackgroundSync || penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ScheduledBackgroundSync);
                                                        }
                                                    }, msysCancellationTokenSource, sysCancellationToken);
                                                }
                                                else
                                                {
                                                    // On other platforms the sync runs on a thread-pool
                                                    // task that shares the same cancellation token.
                                                    System.Threading.Tasks.Task.Run(() =>
                                                    {
                                                        bool blnServerSyncThreadShouldBeInitiated;

                                                        lock (mobjServerSyncLock)
                                                        {
                                                            blnServerSyncThreadShouldBeInitiated = (!IsTransactionalServerSyncInProgress() &&
                                                                        datScheduledRalrivelServerSync == Instance.mdatNextServerSyncDateTime);
                                                            // Here the flag is assigned the result of the
                                                            // re-check, so a failed re-check also clears it.
                                                            this.ServerSyncThreadInProgress = blnServerSyncThreadShouldBeInitiated;
                                                        }
                                                        if (blnServerSyncThreadShouldBeInitiated)
                                                        {
                                                            // Same background/manual rule for the second
                                                            // argument as on the iOS path.
                                                            fptServerSyncManagerV10.PerformServerSync(sysCancellationToken,
                                                                penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ImmediateBackgroundSync || penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ScheduledBackgroundSync);
                                                        }
                                                    }, sysCancellationToken);
                                                }
                                            }

                                            //GPS Tracking Task (only once the initial transactional table sync is complete)
                                            sqlMobileProSqliteTransactionV10 = Instance.BeginSqliteTransaction();
                                            try
                                            {
                                                // GPS tracking starts or stops, and its status is
                                                // updated, only after the first transactional table
                                                // sync has finished. Before that, the transaction is
                                                // opened and released without a commit.
                                                if (fptMobileDBSchemaStoreV10.IsInitialTransactionalTableSyncComplete(sqlMobileProSqliteTransactionV10))
                                                {
                                                    // Both GPS calls are waited on synchronously while
                                                    // the lock is held, so they finish before the
                                                    // transaction is committed.
                                                    GPSTrackingV10.StartOrStopGPSTracking(sqlMobileProSqliteTransactionV10, false).Wait();
                                                    GPSTrackingV10.UpdateGPSTrackingStatus(sqlMobileProSqliteTransactionV10).Wait();

                                                    // The commit is reached only when the initial sync
                                                    // is complete and both GPS calls succeeded.
                                                    sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A GPS failure is logged rather than shown, so a
                                                // background timer does not bring up a dialog for
                                                // it.
                                                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                                                ErrorLogger.LogError(ErrorSeverity.Error, "Error trying to run GPS Tracking routine.", ex, StatusMessageType.Generic);
                                            }
                                            finally
                                            {
                                                // Runs after success, failure or the skipped branch,
                                                // so the transaction object is released in every
                                                // case.
                                                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                                            }
                                        }
                                    }
                                    // Every other path through the callback also returns false, so
                                    // each Device.StartTimer timer fires only once. Repeated syncs
                                    // need a new call to this method.
                                    return false;
                                });
                                // Returning here skips the pending bookkeeping, because the new
                                // timer already covers this request.
                                return;
                            }
                        }

                        // Reached when no timer was started. An immediate request made while a
                        // transactional sync is running is saved as pending. Any other request
                        // clears the pending value to null.
                        menmPendingSERVERDATASYNCTYPE = (penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ImmediateBackgroundSync ||
                            penmSERVERDATASYNCTYPE == SERVERDATASYNCTYPE.ImmediateManualSync) && IsTransactionalServerSyncInProgress() ?
                            penmSERVERDATASYNCTYPE : (SERVERDATASYNCTYPE?)null;
                    }
                }
            }
        }
    }
}
