/*
 * Drives the login screen. The constructor pre-fills the server URL and user ID from the app's
 * current config and active client profile, and shows Cancel only when at least one stored client
 * profile is not locked out. The grid layout is rebuilt on each size allocation: logo and form sit
 * side by side in landscape and are stacked in portrait. Login first tries a local match against a
 * stored client profile. Otherwise it authenticates against the server, checks the minimum app
 * version and, on an accepted status, publishes a LOGINPAGE_MESSAGE__LOGGEDIN message for
 * subscribers to act on. Each started login click is bracketed by StartUIEvent and EndUIEvent,
 * with the busy indicator removed in finally.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ClientProfile;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : MobileProBasePageV10
    {
        public LoginPage() : base()
        {
            string sClientProfilesRootFolder;
            MProUserProfileStoreV10 oMProUserProfileStoreV10 = null;
            RalrivelServerConfigStore oRalrivelServerConfigStore = null;
            MProUserProfileModelV10 oMProUserProfileModelV10 = null;
            string sActiveUserID = string.Empty;


            sClientProfilesRootFolder = System.IO.Path.Combine(ClientProfile.GetApplicatonRootPath(), "ClientProfiles");

            InitializeComponent();

            xxamRalrivelServerURLEntry.Text = (MobileProApp.Instance.msqlRalrivelServerConfigModel != null
                && !string.IsNullOrEmpty(MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL) ? MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL : "https://");


            // The user ID is looked up only when an active client profile name is set; otherwise
            // sActiveUserID stays empty and the field is left blank.
            if (!String.IsNullOrEmpty(MobileProApp.Instance.mstrActiveClientProfileName)) {
                // The user profile store comes from the version factory, while the server config
                // store below is built directly with new.
                oMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>();
                oMProUserProfileModelV10 = oMProUserProfileStoreV10.FetchByClientProfileName(MobileProApp.Instance.mstrActiveClientProfileName);
                sActiveUserID = oMProUserProfileModelV10.mstrUserID;
            }

            xxamUserIDEntry.Text = (String.IsNullOrEmpty(sActiveUserID) ? String.Empty : sActiveUserID);
            // The password field is always cleared, even when the user ID is pre-filled.
            xxamUserPasswordEntry.Text = String.Empty;


            xxamRalrivelMobileProVersionInfoLabel.Text = LoadingPage.RalrivelMobileProVersionInfo();


            oRalrivelServerConfigStore = new RalrivelServerConfigStore();

            // Cancel starts hidden and becomes visible at the first profile folder that is not
            // locked out, where the loop stops; with no profile folders at all, Cancel stays
            // hidden.
            xxamCancelButton.IsVisible = false;
            foreach (string sClientProfileFolderName in MobileProApp.Instance.mfptClientProfileHelperAPI.GetClientProfileFolderNames())
            {
                if (!oRalrivelServerConfigStore.FetchIsUserLockedOut(sClientProfileFolderName))
                {
                    xxamCancelButton.IsVisible = true;
                    break;
                }
            }

        }


        /// <summary>
        /// This runs on every size change, including rotation, so the grid is rebuilt whenever the
        /// orientation may have changed.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (IsLandscapeMode())
            { SetupLandscapeLayout(); }
            else { SetupPortraitLayout(); }

        }

        public override void SetupLandscapeLayout()
        {

            // Clearing rows, columns and children first stops the two setup methods from stacking
            // definitions on top of the previous layout's.
            xxamMainGrid.RowDefinitions.Clear();
            xxamMainGrid.ColumnDefinitions.Clear();
            xxamMainGrid.Children.Clear();

            // Two equal star columns split the width; for example, a width of 800 gives each
            // column 400, with the logo in column 0 and the form in column 1.
            xxamMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            xxamMainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            xxamMainGrid.Children.Add(xxamLogoStackLayout, 0, 0);
            xxamMainGrid.Children.Add(xxamFormStackLayout, 1, 0);



            // Only one of the two logo images is visible for each orientation.
            xxamPortraitLogoImage.IsVisible = false;
            xxamLandscapeLogoImage.IsVisible = true;

        }

        public override void SetupPortraitLayout()
        {

            xxamMainGrid.RowDefinitions.Clear();
            xxamMainGrid.ColumnDefinitions.Clear();
            xxamMainGrid.Children.Clear();


            // An Auto row sized to the logo is followed by a Star row that takes the remaining
            // height for the form.
            xxamMainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            xxamMainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Added without coordinates, the logo lands in row 0, column 0.
            xxamMainGrid.Children.Add(xxamLogoStackLayout);
            xxamMainGrid.Children.Add(xxamFormStackLayout, 0, 1);
            // Start keeps the form pinned to the top of its row instead of filling it.
            xxamFormStackLayout.VerticalOptions = LayoutOptions.Start;

            xxamPortraitLogoImage.IsVisible = true;
            xxamLandscapeLogoImage.IsVisible = false;

        }


        private void OnXxamCancelButton_Clicked(object sender, EventArgs e)
        {
            // This resets the app back to the login page with the flags to delete the active
            // client profile and to select an active client config.
            MobileProApp.Instance.ApplicationReset(pblnRestartApplicationGotoLoginPage: true, pblnDeleteActiveClientProfile: true, pblnSelectActiveClientConfig: true);
        }

        private async void OnXxamLoginButton_Clicked(object sender, EventArgs e)
        {
            bool blnUserDidNotAbortLogin = true;
            string sErrorDialogueTitle = string.Empty;
            string sErrorDialogueMessage = string.Empty;
            string sClientProfileFolderName = string.Empty;

            RalrivelServerAuthenticateUserResultV10 oRalrivelServerLoginResult;

            // When StartUIEvent returns false nothing runs, so the EndUIEvent in finally is only
            // reached for an event that was started.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Both the URL and the user ID must be non-blank, but the password may be
                    // empty.
                    if (!(string.IsNullOrWhiteSpace(xxamRalrivelServerURLEntry.Text) || string.IsNullOrWhiteSpace(xxamUserIDEntry.Text)))
                    {

                        // This looks up a stored profile for this URL and user ID and returns its
                        // folder name, with its server config and user profile models through the
                        // out parameters.
                        sClientProfileFolderName = MobileProApp.Instance.mfptClientProfileHelperAPI.GetClientProfileFolderName(xxamRalrivelServerURLEntry.Text, xxamUserIDEntry.Text, out RalrivelServerConfigModel safFPServerConfigModel, out MProUserProfileModelV10 safUserProfileModel);
                        // The stored password may be kept encrypted; EncryptString leaves an encrypted value as it is,
                        // so both sides compare in the same form. A different password goes to the server login.
                        if (!string.IsNullOrEmpty(sClientProfileFolderName) && !safFPServerConfigModel.IsUserLockedOut
                            && DataTransferService.PublicDES3Crypto.EncryptString(xxamUserPasswordEntry.Text ?? string.Empty) == DataTransferService.PublicDES3Crypto.EncryptString(safUserProfileModel.Password))
                        {
                            // A local match that is not locked out activates that profile without
                            // contacting the server; an empty folder name, a lockout or a password
                            // mismatch all take the server path instead.
                            MobileProApp.Instance.mfptClientProfileHelperAPI.SetActiveClientProfile(sClientProfileFolderName);
                        }
                        else
                        {

                            // The busy indicator is queued before the server call, and
                            // DequeuePageIsBusy in finally removes it.
                            await EnqueuePageIsBusy("Connecting to Ralrivel Web server");


                            // The server login uses the raw text of the three fields, and
                            // pblnBackgroundServerSync is false for this foreground login.
                            oRalrivelServerLoginResult = ServerSyncManagerV10.ValidateMobileProVersionAndLoginToServer(xxamRalrivelServerURLEntry.Text, xxamUserIDEntry.Text, xxamUserPasswordEntry.Text, pblnBackgroundServerSync: false);

                            // The upgrade check needs both the response node and its
                            // application-settings child; if either is null, the version check is
                            // skipped and the login status alone decides.
                            if (oRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10 != null
                                && oRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.ApplicationSettingsFENREBEXChildTransferXmlNode() != null
                                && MobileProApp.Instance.IsMinAppVersionUpgradeRequired(pstrMinAppVersionAppSetting: oRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.GetMobileProMinAppVersionAppSetting(),
                                                                                     pstrMinAppVersionDeadlineAppSetting: oRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.GetMobileProMinAppVersionDeadlineAppSetting()))
                            {
                                // An app older than the server's minimum version stops here, with
                                // no profile reset and no logged-in message.
                                ErrorLogger.ShowErrorDialogue(penmErrorSeverity: ErrorSeverity.Error,
                                                                        pstrErrorMessage: "Please upgrade MobilePro App via the app store.",
                                                                        penmErrorType: StatusMessageType.Generic);
                            }
                            else
                            {
                                // The downgrade confirmation is asked only when an active profile
                                // already exists; without one, blnUserDidNotAbortLogin stays true
                                // and login goes on.
                                if (MobileProApp.Instance.HasActiveClientProfile() && oRalrivelServerLoginResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROVERSIONDOWNGRADE)
                                {
                                    blnUserDidNotAbortLogin = await ShowConfirmationDialogue(penmErrorSeverity: ErrorSeverity.Warning,
                                                                                                        pstrErrorMessage: oRalrivelServerLoginResult.LoginStatusMessage() + "\nContunue with login?",
                                                                                                        penmErrorType: StatusMessageType.Generic,
                                                                                                        pblnNoCancel: false);
                                }


                                if (blnUserDidNotAbortLogin)
                                {
                                    // Downgrade and forced reset both call ApplicationReset before
                                    // the logged-in message below is sent, since that message is
                                    // also sent for these two statuses.
                                    if (oRalrivelServerLoginResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROVERSIONDOWNGRADE
                                        || oRalrivelServerLoginResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.FORCECLIENTPROFILERESET)
                                    {
                                        MobileProApp.Instance.ApplicationReset(pblnRestartApplicationGotoLoginPage: true);
                                    }

                                    // These four statuses count as a successful login; any other
                                    // status goes to the error dialogue along with the server's
                                    // detailed message.
                                    if (oRalrivelServerLoginResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.SUCCESS
                                        || oRalrivelServerLoginResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.MOBILEPROVERSIONDOWNGRADE
                                        || oRalrivelServerLoginResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.FORCECLIENTPROFILERESET
                                        || oRalrivelServerLoginResult.LoginStatus == RALRIVELSERVERUSERAUTHENTICATIONSTATUS.USERNOTIFIEDMOBILEUPDATEREQUIRED)
                                    {
                                        // The result carries the entered URL, user ID and password
                                        // together with the full server result.
                                        LoginPageLoginResult loginpageLogginResult = new LoginPageLoginResult()
                                        {
                                            mstrRalrivelServerURL = xxamRalrivelServerURLEntry.Text,
                                            mstrUserID = xxamUserIDEntry.Text,
                                            mstrUserPassword = xxamUserPasswordEntry.Text,
                                            mfptRalrivelServerLoginResult = oRalrivelServerLoginResult
                                        };

                                        // Subscribers match on the object sender type, the
                                        // LoginPageLoginResult argument type and this exact
                                        // message string.
                                        MessagingCenter.Send<object, LoginPageLoginResult>(sender: this, message: "LOGINPAGE_MESSAGE__LOGGEDIN", args: loginpageLogginResult);

                                    }
                                    else
                                    {


                                        // Any status outside the accepted four is shown with its
                                        // status message and the server's authentication error
                                        // text, tagged as a server sync error.
                                        string strErrorDialogueMessage = oRalrivelServerLoginResult.LoginStatusMessage();

                                        ErrorLogger.ShowErrorDialogue(penmErrorSeverity: ErrorSeverity.Error,
                                                                pstrErrorMessage: strErrorDialogueMessage,
                                                                pstrDetailedMessage: oRalrivelServerLoginResult.ServerUserAuthenticationErrorMessage,
                                                                penmErrorType: StatusMessageType.ServerSync);
                                    }
                                }
                            }

                        }

                    }
                    else
                    {
                        // A blank URL or user ID never reaches the profile lookup or the server.
                        ErrorLogger.ShowErrorDialogue(penmErrorSeverity: ErrorSeverity.Error,
                                                                pstrErrorMessage: "Server URL and User ID cannot be blank", penmErrorType: StatusMessageType.Generic);
                    }

                }
                catch (Exception exc)
                {
                    // This is the default title for any exception; the null detail message stays
                    // null unless one of the cases below fills it.
                    sErrorDialogueTitle = "Login failed";
                    sErrorDialogueMessage = null;


                    // Matching is done on message text, and either of these messages is shown as
                    // an authorization problem with a list of likely causes.
                    if (exc.Message.Contains("Cannot find Active FENREBEX Transfer 'RalrivelMobileProReadMobileProVersionNumber-IntExport'")
                        || exc.Message.Contains("Unable to login user "))
                    {
                        sErrorDialogueTitle = "Login failed" + Environment.NewLine + "User not authorized";

                        sErrorDialogueMessage = ("Possible causes:" + Environment.NewLine
                            + "(1) MobilePro application feature is disabled." + Environment.NewLine
                            + "(2) User is not authorized to use MobilePro." + Environment.NewLine
                            + "(3) User Group does not have access to the MobilePro TransferGroup." + Environment.NewLine
                            + "(4) FENREBEX Transfer 'ReadMobileProVersionNumber' is disabled.");

                        // Setting exc to null means the raw exception is not passed to the
                        // dialogue for these known cases.
                        exc = null;
                    }
                    else if (ServerSyncManagerV10.ServerSyncTimeoutError(exc))
                    {
                        // For timeouts, the title names the server URL and the exception message
                        // becomes the detail.
                        sErrorDialogueTitle = "Error connecting to '" + xxamRalrivelServerURLEntry.Text + "'";
                        sErrorDialogueMessage = exc.Message;
                        exc = null;
                    }


                    // pblnShowConnectionErrors is passed as true only here, in the exception path.
                    ErrorLogger.ShowErrorDialogue(penmErrorSeverity: ErrorSeverity.Error,
                                                                        pstrErrorMessage: sErrorDialogueTitle,
                                                                        pstrDetailedMessage: sErrorDialogueMessage,
                                                                        psysException: exc,
                                                                        penmErrorType: StatusMessageType.Generic,
                                                                        pblnShowConnectionErrors: true);


                }
                finally
                {
                    // The 300 ms pause runs before the busy indicator is dequeued, on every path
                    // including errors.
                    await Task.Delay(millisecondsDelay: 300);

                    await DequeuePageIsBusy();
                    // EndUIEvent comes last, after the busy indicator is gone, and pairs with
                    // StartUIEvent above.
                    MobileProApp.Instance.EndUIEvent();
                }



            }
        }


        private void OnXxamRalrivelServerURLEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                xxamRalrivelServerURLEntry.Text = xxamRalrivelServerURLEntry.Text.Replace(" ", "");
            }
            catch (Exception exc)
            {
                // A failure here, such as Text being null, is shown in a dialogue instead of
                // escaping the event handler.
                ErrorLogger.ShowErrorDialogue(penmErrorSeverity: ErrorSeverity.Error,
                                        pstrErrorMessage: "Error when trying to remove spaces in Server URL",
                                        psysException: exc,
                                        penmErrorType: StatusMessageType.Generic);
            }

        }

    }
}
