/*
 * Shows whether device calendar integration is working and lets the user force a full resync. The
 * constructor logs the screen view and initializes the shared calendar integration manager.
 * LoadPage is then awaited with a caller-supplied connection. If the manager's active flag is set,
 * LoadPage only reveals the manual sync frame. Otherwise it marks each failing prerequisite
 * (permission, enable setting, calendar found) with a red icon and message. The sync button clears
 * events and resets the stored sync time in a committed transaction, then syncs appointments,
 * while tapping the permission label asks for calendar permission again.
 */
using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.UI.Toolkit;
using Ralrivel.MobilePro.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileProBasePage = Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;

namespace Ralrivel.MobilePro.UI.Pages.CalendarIntegrationPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarIntegrationPageV16 : MobileProBasePage.MobileProBasePageV10
    {       
        public CalendarIntegrationPageV16()
        {
            InitializeComponent();

            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Calendar Integration");

            // The manager is initialized here, before any LoadPage call, so LoadPage reads its
            // active flag only after initialization.
            MobileProApp.Instance.CalendarIntegrationManagerV10.Initialize();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// The connection belongs to the caller: it is used only for the setting lookup and is not
        /// disposed here.
        /// </summary>
        public async Task LoadPage(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            try
            {
                if (MobileProApp.Instance.CalendarIntegrationManagerV10.mblnCalendarIntegrationActive == true)
                {
                    xxamManualSyncFrame.IsVisible = true;
                    // In the active case the status area keeps whatever the XAML defines, and none
                    // of the checks below run.
                    return;
                }

                //Status
                xxamIntegrationStatusStackLayout.BackgroundColor = Color.Red;
                xxamIntegrationStatusLabel.Text = "Calendar Integration Inactive.";

                bool blnPermissionGranted = await MobileProApp.Instance.CalendarIntegrationManagerV10.CalendarPermissionGranted();

                //Calendar Permission.
                if (blnPermissionGranted == false)
                {
                    xxamCalendarPermissionImage.Source = "ic_error_outline_red_48pt.png";
                    xxamCalendarPermissionLabel.Text = "Calendar permission not granted";
                }

                //Enable Calendar Setting.
                string strEnabledCalendarString = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>().FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10, "MobilePro.EnableCalendar", null);
                // Only "yes", in any letter case, counts as enabled. A missing setting (null) or
                // any other value leaves it disabled, so "YES" enables it while "true" does not.
                bool blnCalendarEnabled = strEnabledCalendarString != null && strEnabledCalendarString.Equals("yes", StringComparison.OrdinalIgnoreCase) == true;

                if (blnCalendarEnabled == false)
                {
                    xxamCalendarEnabledImage.Source = "ic_error_outline_red_48pt.png";
                    xxamCalendarEnabledLabel.Text = "Calendar integration is not enabled in the settings.";
                }

                //Calendar Found.
                if (MobileProApp.Instance.CalendarIntegrationManagerV10.mblnCalendarIntegrationActive == false)
                {
                    xxamCalendarFoundImage.Source = "ic_error_outline_red_48pt.png";
                    // The iOS message leaves out the advice to create the calendar by hand first.
                    xxamCalendarFoundLabel.Text = Device.RuntimePlatform == Device.iOS ? "Calendar specified in the settings was not found in your device calendar." : "Calendar specified in the settings was not found in your device calendar. Make sure you have manually created a Calendar with the specified name in your calendar first.";
                }
            }
            catch (Exception e)
            {
                // Failures are shown as an error dialogue instead of being thrown to the code
                // awaiting LoadPage.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Loading Calendar Integration Page.", e, StatusMessageType.Generic);
            }
        }

        private void OnXxamManuallySyncCalendarButton_Clicked(object sender, EventArgs e)
        {
            // Declared outside the try so that catch and finally can reach it. It is still null if
            // the failure happens before BeginSqliteTransaction returns.
            MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null;

            try
            {
                MProUserProfileStoreV16 psqlMProUserProfileStoreV16 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV16>();
                psqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                // Events are deleted and the last sync time is reset and committed before syncing,
                // so the sync that follows starts from a cleared calendar and a reset timestamp.
                MobileProApp.Instance.CalendarIntegrationManagerV10.DeleteAllCalendarEvents();
                psqlMProUserProfileStoreV16.ResetLastCalendarSyncDateTime(psqlMobileProSqliteTransactionV10);

                psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                // The sync runs after the commit, outside the transaction. If it throws, the error
                // dialogue appears, but the reset has already been saved.
                MobileProApp.Instance.CalendarIntegrationManagerV10.SyncAppointmentsToCalendar();
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Info, "Calendar Sync complete. Changes can take a few minutes to show up in calendar.", StatusMessageType.ServerSync);
            }
            catch (Exception ex)
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error syncing Appointments to calendar.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// This is async void because it is an event handler. Only a Denied result shows a message,
        /// and every other status ends silently.
        /// </summary>
        private async void OnXxamCalendarPermissionDeniedLabel_Tapped(object sender, EventArgs e)
        {
            PermissionStatus lpsRequest = await MobileProApp.Instance.CheckAndRequestCalendarPermissions();

            if (lpsRequest == PermissionStatus.Denied)
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to request calendar permission. You have to manually go to your Device's App Settings and grant location permissions to this App.", StatusMessageType.Sqlite);
        }
    }
}
