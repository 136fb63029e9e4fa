/*
 * Shows terms-and-conditions text that is read from the application settings stored in SQLite. The
 * constructor builds the page and logs a screen view. OnAppearing only calls the base, so the text
 * is filled in only when LoadPage is called. LoadPage opens a connection, reads the setting, sets
 * the frame's visibility and the label's text, and reports any failure in an error dialog.
 */
using System;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Toolkit;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using MobileProSqliteConnection = Ralrivel.MobilePro.Data.MobileProSqliteConnection;


namespace Ralrivel.MobilePro.UI.Pages.TermsAndConditionsPage
{
    public partial class TermsAndConditionsPageV10 : MobileProBasePageV10
    {
        #region Constructors
        public TermsAndConditionsPageV10()
        {
            InitializeComponent();

            // The null-conditional logs the view only when an analytics service exists; otherwise
            // construction carries on.
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Terms and Conditions");
        }
        #endregion

        #region Overridden - Page
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        #endregion

        #region Public - LoadPage
        public void LoadPage()
        {
            MobileProSqliteConnection.MobileProSqliteConnectionV10 sqliteConnection = null;
            
            try
            {
                // Opening inside the try means a failed open is also reported through the error
                // dialog below.
                sqliteConnection = MobileProApp.Instance.OpenSqliteConnection();

                MProApplicationSettingStoreV10 mobileProApplicationSettingStore = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                // Text that is null or only whitespace hides the frame below; for example "  "
                // sets IsVisible false, while the label still receives "  ".
                string termsAndConditions = mobileProApplicationSettingStore.FetchApplicationSettingValue(sqliteConnection, "MobilePro.TermsAndConditions", null);

                // Hide Frame when there is no text
                xxamTnCFrame.IsVisible = !string.IsNullOrWhiteSpace(termsAndConditions);

                // Set value in T&C Label
                xxamTnCLabel.Text = termsAndConditions;
            }
            catch (Exception ex)
            {
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqliteConnection);
                
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Getting Terms and Conditions.", ex, StatusMessageType.Generic);
            }
            finally
            {
                // Runs on both success and failure, so the connection is released whichever way
                // the fetch ends.
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqliteConnection);
            }

        }
        #endregion
    }
}
