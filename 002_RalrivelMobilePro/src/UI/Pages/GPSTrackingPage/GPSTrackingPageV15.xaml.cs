/*
 * Runs a GPS tracking status page for the user. LoadPage opens a SQLite connection, calls the
 * app's GPS tracking service and reads shift-hour records into a two-column grid. It then sets the
 * tracking switch, status label and red warning icons from the user profile and the geolocator's
 * listening state. The switch handler is attached only at the end of LoadPage, so on the first
 * load the IsToggled values set in code do not reach it. On a toggle, the handler writes the new
 * flag inside a transaction, calls the tracking service again, refreshes every status icon, and
 * commits only if no step threw.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.Application.GPSTracking;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Telerik.XamarinForms.Barcode;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.GPSTrackingPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GPSTrackingPageV15 : Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage.MobileProBasePageV10
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public GPSTrackingPageV15()
        {
            // Builds the XAML controls (the xxam fields) that LoadPage and the toggle handler
            // later read and change.
            this.InitializeComponent();
            // Log Screen Analytics for this page.
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("GPS Tracking");

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Callers must await this to fill the page, because OnAppearing below only calls the base
        /// class.
        /// </summary>
        public async Task LoadPage()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnection = null;
            List<DynamicTableRecordV10> sqlShiftHours = new List<DynamicTableRecordV10>();
            // Grid row counter: the first shift record goes to row 0, the third to row 2, and so
            // on.
            int intIndex = 0;
            try
            {
                sqlMobileProSqliteConnection = MobileProApp.Instance.OpenSqliteConnection();

                // Called before any control is set, so the IsListening check further down reads
                // the geolocator state after this call.
                await MobileProApp.Instance.GPSTrackingV10.StartOrStopGPSTracking(sqlMobileProSqliteConnection, false);

                GPSTrackingStoreV15 objStoreV15 = MobileProVersionFactory.CreateVersionedObject<GPSTrackingStoreV15>();
                // Each record is read for its WeekDay, StartTimeOfDay and EndTimeOfDay fields in
                // the loop below.
                sqlShiftHours = objStoreV15.FetchMultiple(sqlMobileProSqliteConnection, "ShiftHours");

                // The switch position mirrors the profile's GPS tracking flag.
                if (MobileProApp.Instance.MProUserProfileModelV15.mblnMobileGPSTrackingEnabled)
                {
                    xxamGPSTrackingSettingSwitch.IsToggled = true;
                }
                else
                {
                    xxamGPSTrackingSettingSwitch.IsToggled = false;
                }

                // When the profile setting is exactly "on" or "off" (any case), the switch ignores
                // taps. Other values, such as "default off", leave the switch usable.
                if (string.Equals(MobileProApp.Instance.MProUserProfileModelV15.mstrFPMobileGPSTracking, "on", StringComparison.OrdinalIgnoreCase) || string.Equals(MobileProApp.Instance.MProUserProfileModelV15.mstrFPMobileGPSTracking, "off", StringComparison.OrdinalIgnoreCase))
                {
                    xxamGPSTrackingSettingSwitch.InputTransparent = true;
                }
                else
                {
                    xxamGPSTrackingSettingSwitch.InputTransparent = false;
                }

                foreach (DynamicTableRecordV10 recCurrent in sqlShiftHours)
                {
                    Label lblCurrent = new Label() { Text = recCurrent["WeekDay"].ValueString };
                    // DayOfWeek.ToString() gives English names such as "Monday", so today's row is
                    // bold only when WeekDay holds that spelling; letter case is ignored.
                    if(string.Equals(recCurrent["WeekDay"].ValueString,DateTime.Now.DayOfWeek.ToString(),StringComparison.OrdinalIgnoreCase))
                    {
                        lblCurrent.FontAttributes = FontAttributes.Bold;
                    }
                    xxamShiftHrsGrid.Children.Add(lblCurrent, 0, intIndex);

                    string strStart;
                    string strEnd;
                    // Both integer times are formatted as durations and joined as "start - end" in
                    // column 1 of the same row.
                    SysUtilsV10.TryFormatValue(recCurrent["StartTimeOfDay"].ValueInt, FieldDataType.Duration, out strStart);

                    SysUtilsV10.TryFormatValue(recCurrent["EndTimeOfDay"].ValueInt, FieldDataType.Duration, out strEnd);

                    lblCurrent = new Label() { Text = strStart + " - " + strEnd };
                    xxamShiftHrsGrid.Children.Add(lblCurrent, 1, intIndex);

                    intIndex += 1;
                }

                // While not listening, only failing checks get a red icon; icons for passing
                // checks keep whatever source they already have.
                if (!CrossGeolocator.Current.IsListening)
                {
                    xxamTrackingStatusLabel.Text = "GPS Tracking Inactive.";
                    xxamTrackingStatusStackLayout.BackgroundColor = Color.Red;
                    // The enabled icon turns red here only from the profile's text setting, not
                    // from the boolean flag used for the switch.
                    if (string.Equals(MobileProApp.Instance.MProUserProfileModelV15.mstrFPMobileGPSTracking, "off", StringComparison.OrdinalIgnoreCase) || string.Equals(MobileProApp.Instance.MProUserProfileModelV15.mstrFPMobileGPSTracking, "default off", StringComparison.OrdinalIgnoreCase))
                    {
                        xxamTrackingEnabledImage.Source = "ic_error_outline_red_48pt.png";
                    }
                    if (!await MobileProApp.Instance.GPSTrackingV10.GPSPermissionGranted())
                    {
                        xxamLocationPermissionImage.Source = "ic_error_outline_red_48pt.png";
                    }
                    if (!MobileProApp.Instance.GPSTrackingV10.InsideShiftHours(sqlMobileProSqliteConnection, DateTime.Now))
                    {
                        xxamWithinShiftHoursImage.Source = "ic_error_outline_red_48pt.png";
                    }
                }
                // Attached after IsToggled is set above, so the initial toggle set during loading
                // does not write to the profile.
                xxamGPSTrackingSettingSwitch.Toggled += OnXxamGPSTrackingSettingSwitch_Toggled;
            }
            catch (Exception)
            {
                // Disposing here and again in finally is safe: a second Dispose does nothing.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
                // On any failure the page shows a come-back-after-sync message and locks the
                // switch against input.
                xxamTrackingStatusStackLayout.BackgroundColor = Color.Red;
                xxamTrackingStatusLabel.Text = "Please come back to this page once sync is complete.";
                xxamGPSTrackingSettingSwitch.InputTransparent = true;
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
            }

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// An async void event handler, so it catches its own exceptions instead of passing them to
        /// the caller.
        /// </summary>
        private async void OnXxamGPSTrackingSettingSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransaction = null;

            try
            {
                sqlMobileProSqliteTransaction = MobileProApp.Instance.BeginSqliteTransaction();

                GPSTrackingStoreV15 ojbGPSTracking = MobileProVersionFactory.CreateVersionedObject<GPSTrackingStoreV15>();
                MProUserProfileStoreV15 ojbMProUserProfileStoreV15 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV15>();

                // The switch value is stored as 1 for on and 0 for off.
                ojbMProUserProfileStoreV15.SetMProUserProfileGPSTrackingEnabled(sqlMobileProSqliteTransaction, ((e.Value == true) ? 1 : 0));

                // The same transaction is passed here and to InsideShiftHours below, before
                // anything is committed.
                await MobileProApp.Instance.GPSTrackingV10.StartOrStopGPSTracking(sqlMobileProSqliteTransaction, true);

                // Unlike LoadPage, every check gets either a green tick or a red icon here, so
                // icons that turned red earlier are reset when a check now passes.
                if (CrossGeolocator.Current.IsListening)
                {
                    xxamTrackingStatusLabel.Text = "GPS Tracking Active.";
                    xxamTrackingStatusStackLayout.BackgroundColor = Color.Green;
                    xxamTrackingEnabledImage.Source = "green_checkmark.png";
                }
                else
                {
                    xxamTrackingStatusLabel.Text = "GPS Tracking Inactive.";
                    xxamTrackingStatusStackLayout.BackgroundColor = Color.Red;

                    // In this handler the enabled icon follows the new switch value, not the
                    // profile's text setting.
                    if (e.Value == false)
                    {
                        xxamTrackingEnabledImage.Source = "ic_error_outline_red_48pt.png";
                    }
                    else
                    {
                        xxamTrackingEnabledImage.Source = "green_checkmark.png";
                    }

                    if (!await MobileProApp.Instance.GPSTrackingV10.GPSPermissionGranted())
                    {
                        xxamLocationPermissionImage.Source = "ic_error_outline_red_48pt.png";
                    }
                    else
                    {
                        xxamLocationPermissionImage.Source = "green_checkmark.png";
                    }
                    if (!MobileProApp.Instance.GPSTrackingV10.InsideShiftHours(sqlMobileProSqliteTransaction, DateTime.Now))
                    {
                        xxamWithinShiftHoursImage.Source = "ic_error_outline_red_48pt.png";
                    }
                    else
                    {
                        xxamWithinShiftHoursImage.Source = "green_checkmark.png";
                    }
                }
                // Reached only when every step above succeeded; any exception skips the commit.
                sqlMobileProSqliteTransaction.CommitSqliteTransaction();
            }
            catch (Exception ex)
            {
                // The switch is not moved back on failure, so it keeps the position the user
                // chose.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransaction);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error switching GPSTracking setting.", ex, StatusMessageType.Sqlite);
            }
            finally
            {
                // Runs on both paths, so the transaction object is handed to
                // RollbackAndDisposeTransaction whether the commit or the catch block ran.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransaction);
            }
        }

        #endregion
    }
}
