/*
 * Builds the About page: the constructor fills the version labels once, and the handlers send
 * label taps to the phone dialer, a web page or an email draft, and the release-notes button to a
 * popup. The app version comes from the IAppVersionProvider dependency service, the compatibility
 * number from the server config model, and the server version from the local SQLite database
 * through the user profile store. Each tap handler does its work only when StartUIEvent returns
 * true and then calls EndUIEvent in finally; the release-notes button does not use this pair.
 * Failures are shown through ErrorLogger dialogs instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.UI.Pages.ReleaseNotesPage;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.Email;
using Ralrivel.MobilePro.Utilities.Phone;
using Ralrivel.MobilePro.Utilities.WebPage;
using Microsoft.Data.Sqlite;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.AboutPage
{
    /// <summary>
    /// About Page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPageV10 : MobileProBasePageV10
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AboutPageV10()
        {
            string strVersion = string.Empty;
            string strRalrivelVersion = string.Empty;
            IAppVersionProvider iAppVersionProvider;
            MProUserProfileStoreV10 mMProUserProfileStoreV10;
            // Starts as null so that, if an exception is thrown before OpenSqliteConnection runs,
            // catch and finally hand null to Dispose rather than an unassigned variable.
            MobileProSqliteConnectionV10 mobileProSqliteConnectionV10 = null;

            try
            {
                // Must run before any label is touched, because it creates the named XAML elements
                // such as xxamAppVersionLabel.
                InitializeComponent();

                // Add Screen View to Firebase Analytics
                MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("About");

                // Create mMProUserProfileStoreV10 so we can get the current user profile.
                mMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>();
                iAppVersionProvider = DependencyService.Get<IAppVersionProvider>();
                strVersion = "v" + iAppVersionProvider.AppVersion;
                // Set up Version fields
                strVersion = "MobilePro " + strVersion;
                xxamAppVersionLabel.Text = strVersion;
                // The active version is cast to int so the label shows its numeric value; a value
                // of 10 gives "Compatibility v10".
                xxamCompatVersionLabel.Text = "Compatibility v" + ((int)MobileProApp.Instance.msqlRalrivelServerConfigModel.ActiveMobileProVersion).ToString();

                // Open the Database
                mobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // Get the Ralrivel Version. We grab it from the database.
                strRalrivelVersion = mMProUserProfileStoreV10.GetRalrivelVersion(mobileProSqliteConnectionV10);


                // Releases the connection as soon as the server version is read, before the labels
                // change. The finally block passes the same reference to Dispose again.
                MobileProSqliteConnectionV10.Dispose(mobileProSqliteConnectionV10);

                // Set if the Ralrivel Version is visible or not, if couldn't get one it wont be visible.
                if (string.IsNullOrEmpty(strRalrivelVersion))
                {
                    // With no server version the label is hidden instead of showing "Ralrivel v"
                    // followed by an empty value.
                    xxamWebsiteVersionNumberLabel.IsVisible = false;
                }
                else
                {
                    // Set Ralrivel Server Version Label
                    xxamWebsiteVersionNumberLabel.Text = "Ralrivel v" + strRalrivelVersion;
                }
            }
            catch (Exception ex)
            {
                // On failure the connection is released before the dialog is shown. Labels set
                // before the exception keep their text, and the page is still constructed.
                MobileProSqliteConnectionV10.Dispose(mobileProSqliteConnectionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error initializing About Page.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(mobileProSqliteConnectionV10);
            }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// On Appearing
        /// </summary>
        protected override void OnAppearing()
        {
            // Adds nothing to the base page's appearing behaviour.
            base.OnAppearing();
        }
        #endregion

        #region Misc. Methods
        /// <summary>
        /// Open Phone Number
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnXxamPhoneNumberLabel_GestureTap(Object sender, EventArgs e)
        {
            PhoneV10 mPhoneV10;

            // When StartUIEvent returns false the tap is ignored, and EndUIEvent is not called.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    mPhoneV10 = MobileProVersionFactory.CreateVersionedObject<PhoneV10>();
                    // The number is the tap gesture's Parameter. A null parameter makes ToString
                    // throw, and that exception reaches the catch below.
                    mPhoneV10.OpenPhoneDialer(((TappedEventArgs)e).Parameter.ToString());
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to open Phone Dialer.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    // Sits in finally so that a failed dial still ends the UI event started above.
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
        /// <summary>
        ///  Open URL
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnXxamURLLabel_GestureTap(Object sender, EventArgs e)
        {
            WebPageV10 mWebPageV10;
            // Declared outside the try so the error message can name the link. It stays empty if
            // the cast or ToString fails.
            String strPageLink = string.Empty;

            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    strPageLink = ((TappedEventArgs)e).Parameter.ToString();
                    mWebPageV10 = MobileProVersionFactory.CreateVersionedObject<WebPageV10>();
                    // Awaited inside the try so errors from the asynchronous open reach this catch
                    // instead of escaping the async void handler.
                    await mWebPageV10.OpenWebPageAsync(strPageLink);
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to open link " + strPageLink, ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
        /// <summary>
        /// Open Email
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnXxamEmailLabel_GestureTap(Object sender, EventArgs e)
        {
            EmailV10 mEmailV10;
            // The draft has exactly one recipient, the tap parameter added below.
            List<string> lsAddressList = new List<string>();
            EmailMessage mailMessage;

            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    mEmailV10 = MobileProVersionFactory.CreateVersionedObject<EmailV10>();
                    lsAddressList.Add(((TappedEventArgs)e).Parameter.ToString());

                    mailMessage = new EmailMessage
                    {
                        To = lsAddressList
                    };
                    // Awaited inside the try so that a compose failure reaches the catch below and
                    // is shown as a dialog.
                    await mEmailV10.ComposeEmailAsync(mailMessage);
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to compose email.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Release Notes Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnXxamReleaseNotesImageButton_Clicked(Object sender, EventArgs e)
        {
            // Unlike the label taps, this handler is not gated by StartUIEvent, so it runs on
            // every click.
            try
            {   
                ReleaseNotesPageV10 releaseNotesPage = MobileProVersionFactory.CreateVersionedObject<ReleaseNotesPageV10>();
                // The page is pushed onto the Rg.Plugins popup stack rather than the normal
                // navigation stack, so it shows over the About page.
                await PopupNavigation.Instance.PushAsync(releaseNotesPage);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error opening Release Notes Page.", ex, StatusMessageType.Generic);
            }
        }
        #endregion
    }
}
