/*
 * Shows a popup that presents an error or confirmation message and hands the user's OK or Cancel
 * answer back to the caller as a Task<bool>. ShowConfirmation waits on a static semaphore shared
 * by every instance, so callers queue until the previous dialog is answered. It then styles the
 * page by severity, collapses the details, pushes the popup and awaits a TaskCompletionSource that
 * the OK, Cancel and back-button handlers complete after popping. The expand button switches
 * between a trimmed message and a full view with tabs for the detailed message, exception and
 * stack trace. Copy and email handlers export the same ErrorInfo, and all click handlers share one
 * UI-event guard.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.ConfirmationPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationPageV10 : PopupPage
    {
        /// <summary>
        /// Recreated for each display and completed once by whichever handler closes the dialog; a
        /// second SetResult on the same source throws, which the click handlers swallow in their
        /// empty catch.
        /// </summary>
        private TaskCompletionSource<bool> mTaskCompletionSource;
        /// <summary>
        /// False shows the trimmed message with details hidden; true shows the full message and the
        /// detail section. Reset to false on every ShowConfirmation.
        /// </summary>
        private bool mblnExpanded;
        /// <summary>
        /// The message currently on screen; ToggleExpand, SetSelectedDetailText and the copy and
        /// email handlers all read it, so it must be set before ToggleExpand first runs.
        /// </summary>
        private ErrorInfo mfptErrorInfo;
        /// <summary>
        /// Highlighted detail tab; null until the first selection, and kept across displays so the
        /// previous tab can be greyed when another is picked.
        /// </summary>
        private Button mxamSelectedDetailButton;
        /// <summary>
        /// Used both as the chunk size in LineBreakText and as the cut-off in SetTrimmedText.
        /// </summary>
        private const int cintMaxLabelLength = 1000;
        /// <summary>
        /// Static with a count of one, so all instances share a single slot and only one
        /// ShowConfirmation runs past WaitAsync at a time.
        /// </summary>
        private static SemaphoreSlim msysSerializeMessageCentreSemaphoreSlim = new SemaphoreSlim(1, 1);

        public ConfirmationPageV10()
        {
            InitializeComponent();
            // Background taps are ignored so the dialog closes only through a handler that also
            // completes the pending task.
            this.CloseWhenBackgroundIsClicked = false;
        }

        /// <summary>
        /// Builds an ErrorInfo through ErrorLogV10 from the loose arguments, then defers to the
        /// ErrorInfo overload.
        /// </summary>
        public async Task<bool> ShowConfirmation(
            ErrorSeverity penmErrorSeverity, 
            string pstrErrorMessage, 
            string pstrDetailedMessage = "",
            Exception psysException = null,
            StatusMessageType penmErrorType = StatusMessageType.Generic,
            bool pblnNoCancel = false)
        {
            ErrorLogV10 xxamErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            return await ShowConfirmation(xxamErrorLog.CreateErrorInfo(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType), pblnNoCancel);
        }

        /// <summary>
        /// Returns true for OK and false for Cancel or back; pblnNoCancel hides Cancel and also
        /// disables the back-button path.
        /// </summary>
        public async Task<bool> ShowConfirmation(ErrorInfo pfptErrorInfo, bool pblnNoCancel)
        {
            // Only one message can be displayed at a time

            // Serialize access to methods that display alert and message dialogs
            await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();
            // The try begins after WaitAsync, so the finally releases only a slot that was
            // actually acquired.
            try
            {
                // Get App version
                string xxamAppVersion = "v" + DependencyService.Get<IAppVersionProvider>().AppVersion;

                // Set the version in the dialogue
                string xxamAppVersionTitle = "MobilePro " + xxamAppVersion;
                xxamAppVersionNumber.Text = xxamAppVersionTitle;

                // Set up completion process
                ErrorLogger.LogTrace("Confirmation Dialogue Message: \t" + pfptErrorInfo.mstrErrorMessage);
                // A fresh source per display keeps an answer from an earlier dialog from
                // completing this one.
                this.mTaskCompletionSource = new TaskCompletionSource<bool>();

                // Style display's main panel and title bar color              
                if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Info)
                {
                    xxamMainConfirmationPageStackLayout.BackgroundColor = (Color)Application.Current.Resources["InfoColor"];
                    xxamErrorTitle.Text = "Information";
                }
                else if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Verbose)
                {
                    xxamMainConfirmationPageStackLayout.BackgroundColor = (Color)Application.Current.Resources["VerboseColor"];
                }
                else if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Error)
                {
                    xxamMainConfirmationPageStackLayout.BackgroundColor = (Color)Application.Current.Resources["ErrorColor"];
                }
                else if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Warning)
                {
                    xxamMainConfirmationPageStackLayout.BackgroundColor = (Color)Application.Current.Resources["WarningColor"];
                }

                // This visibility doubles as the flag OnBackButtonPressed checks before treating
                // back as Cancel.
                xxamConfirmationCancelButton.IsVisible = !pblnNoCancel;

                // Set title bar
                xxamErrorTitle.Text = pfptErrorInfo.menmErrorSeverity.ToString();

                // Stored before ToggleExpand, which reads it to fill the message label.
                mfptErrorInfo = pfptErrorInfo;
                mblnExpanded = false;
                // With the flag false this runs the collapse branch, so every display opens with
                // the trimmed message and the detail section hidden.
                await ToggleExpand();

                // Make sure OK button is clickable after each popup
                xxamErrorOKButton.IsEnabled = true;

                // Display dialog
                await PopupNavigation.Instance.PushAsync(this, true);

                // Caller will be called back with returned value
                var result = await this.mTaskCompletionSource.Task;
                // Reached only after a handler completes the source; until then the semaphore
                // stays held and other callers keep waiting.
                return result;
            }
            finally
            {
                // The semaphore is released once the user answers, or when showing the dialog
                // fails, so a failure does not leave every later dialog waiting.
                msysSerializeMessageCentreSemaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Pops the top popup, then reports true; the stack check stops a pop when nothing is
        /// shown.
        /// </summary>
        public async void OnXxamConfirmationOKButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                  if (PopupNavigation.Instance.PopupStack.Any())
                  {
                      await PopupNavigation.Instance.PopAsync(true);                
                      // Set after the pop so the awaiting caller resumes once the dialog is gone.
                      mTaskCompletionSource.SetResult(true);
                  } 
            }
            catch { }          
        }

        /// <summary>
        /// Same as OK but reports false; the other handlers also call it on failure to close the
        /// dialog and release the waiting caller.
        /// </summary>
        public async void OnXxamConfirmationCancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    mTaskCompletionSource.SetResult(false);
                }
            }
            catch { }
        }

        protected override bool OnBackButtonPressed()
        {
            // Correspond to clicking outside the dialog or hitting cancel on the dialog only if cancel is allowed
            if (xxamConfirmationCancelButton.IsVisible == true)
            {
                // Popping runs off the UI thread so this override can return synchronously. The
                // result is set only after the pop finishes. The press is reported as handled, so
                // the popup library does not pop a second page as well.
                Task.Run(async () =>
                {
                    await PopupNavigation.Instance.PopAsync(true);
                    mTaskCompletionSource.SetResult(false);
                });
            }

            return true;
        }

        /// <summary>
        /// The expanded branch reveals a tab for each non-empty part and selects the first; the
        /// collapsed branch animates the copy button out and trims the message. Any failure cancels
        /// the dialog, so the caller gets false, and the exception is rethrown wrapped.
        /// </summary>
        public async Task ToggleExpand()
        {
            try
            {
                if (mblnExpanded == true)
                {
                    // Rotate to up
                    xxamExpandButton.RotateTo(-90, 200, null);

                    // Show copy to clipboard
                    xxamCopyToClipboardButton.IsVisible = true;
                    // These animations are not awaited and run alongside the rotation.
                    xxamCopyToClipboardButton.TranslateTo(0, 0, 180, Easing.SinOut);
                    xxamCopyToClipboardButton.FadeTo(1, 200);

                    // Expanded view shows the whole message split into chunks rather than cut at
                    // 1000 characters.
                    xxamErrorMessageLabel.Text = LineBreakText(mfptErrorInfo.mstrErrorMessage);
                    xxamShowErrorDetailsButton.IsVisible = !string.IsNullOrEmpty(mfptErrorInfo.mstrDetailedMessage);
                    xxamShowExceptionButton.IsVisible = !string.IsNullOrEmpty(mfptErrorInfo.mstrExceptionMessage);
                    xxamShowStackTraceButton.IsVisible = !string.IsNullOrEmpty(mfptErrorInfo.mstrStackTrace);

                    // Picks the first available part in the order details, exception, stack trace;
                    // for example, with no detailed message but an exception, the exception text
                    // is shown.
                    if (xxamShowErrorDetailsButton.IsVisible == true)
                    {
                        this.OnXxamShowErrorDetailsButton_Clicked(xxamShowErrorDetailsButton, null);
                    }
                    else if (xxamShowExceptionButton.IsVisible == true)
                    {
                        this.OnXxamShowErrorDetailsButton_Clicked(xxamShowExceptionButton, null);
                    }
                    else if (xxamShowStackTraceButton.IsVisible == true)
                    {
                        this.OnXxamShowErrorDetailsButton_Clicked(xxamShowStackTraceButton, null);
                    }

                    xxamErrorDetailsStackLayout.IsVisible = true;

                    return;
                }

                // Rotate to down
                xxamExpandButton.RotateTo(mblnExpanded ? -90 : 90, 200, null);

                // Fade out copy to clipboard
                xxamCopyToClipboardButton.FadeTo(0, 200);
                // Awaited so the button is hidden only after it has slid out; the fade runs
                // alongside.
                await xxamCopyToClipboardButton.TranslateTo(24, 0, 180, Easing.SinOut);

                // Hide error details
                xxamErrorDetailsStackLayout.IsVisible = false;

                // Hide copy to clipboard
                xxamCopyToClipboardButton.IsVisible = false;

                // Show error text
                this.SetTrimmedText(xxamErrorMessageLabel, mfptErrorInfo.mstrErrorMessage);
            }
            catch(Exception xxamException)
            {
                OnXxamConfirmationCancelButton_Clicked(this, null);
                throw new MobileProException("Error trying to expand/collapse confirmation dialog.", xxamException);
            }
        }

        /// <summary>
        /// If a UI event is already running the toggle proceeds inside it; otherwise it runs only
        /// when StartUIEvent returns true, and only an event started here is ended here.
        /// </summary>
        public async void OnXxamExpandButton_Clicked(object sender, EventArgs args)
        {
            bool blnAlreadyInUIEvent = MobileProApp.Instance.UIEventInProgress;

            if (blnAlreadyInUIEvent == true || MobileProApp.Instance.StartUIEvent() == true)
            {
                try
                {
                    // Flipped first because ToggleExpand decides its branch from this flag.
                    this.mblnExpanded = !this.mblnExpanded;
                    await ToggleExpand();
                }
                catch (Exception xxamException)
                {
                    OnXxamConfirmationCancelButton_Clicked(this, null);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to expand/collapse confrimation dialog details.", xxamException);
                }
                finally
                {
                    if (blnAlreadyInUIEvent == false)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Also called directly by ToggleExpand with null args, in which case the UI-event guard
        /// lets it join the event already running.
        /// </summary>
        private void OnXxamShowErrorDetailsButton_Clicked(object sender, EventArgs args)
        {
            bool blnAlreadyInUIEvent = MobileProApp.Instance.UIEventInProgress;

            if (blnAlreadyInUIEvent == true || MobileProApp.Instance.StartUIEvent() == true)
            {
                try
                {
                    this.SetSelectedDetailText((Button)sender);
                }
                finally
                {
                    if (blnAlreadyInUIEvent == false)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
        }

        /// <summary>
        /// A button matching none of the three tabs leaves the label text unchanged but is still
        /// highlighted.
        /// </summary>
        private void SetSelectedDetailText(Button pxamButton)
        {
            if (pxamButton == xxamShowErrorDetailsButton)
            {
                xxamErrorDetailLabel.Text = LineBreakText(mfptErrorInfo.mstrDetailedMessage);
            }
            else if (pxamButton == xxamShowExceptionButton)
            {
                xxamErrorDetailLabel.Text = LineBreakText(mfptErrorInfo.mstrExceptionMessage);
            }
            else if (pxamButton == xxamShowStackTraceButton)
            {
                xxamErrorDetailLabel.Text = LineBreakText(mfptErrorInfo.mstrStackTrace);
            }

            if (mxamSelectedDetailButton != null)
            {
                // Returns the previous tab to the unselected grey before the new one takes the
                // accent colour.
                mxamSelectedDetailButton.TextColor = Color.FromHex("#333"); // Not black anymore
            }

            pxamButton.TextColor = Color.Accent;
            this.mxamSelectedDetailButton = pxamButton;
        }

        /// <summary>
        /// Texts of 1000 characters or fewer come back unchanged; pstrText must not be null since
        /// its Length is read first. The capacity is only a starting size for the builder.
        /// </summary>
        private string LineBreakText(string pstrText)
        {
            var xxamBuilder = new StringBuilder(pstrText.Length + (pstrText.Length / cintMaxLabelLength) + 1);

            int intStartIndex = 0;
            int intLineEndIndex = 0;
            // Loops while more than 1000 characters remain; for 2500 characters with no newline it
            // emits 0–999 plus a line break, 1000–1999 plus a line break, then the last 500 below.
            while ((pstrText.Length - intStartIndex) > cintMaxLabelLength)
            {
                intLineEndIndex = pstrText.IndexOf("\n", intStartIndex);
                // A newline fewer than 1000 characters ahead ends the chunk there, keeping the
                // newline itself, so existing line breaks are preferred over forced ones.
                if (intLineEndIndex >= 0 && (intLineEndIndex - intStartIndex) < cintMaxLabelLength)
                {
                    xxamBuilder.Append(pstrText.Substring(intStartIndex, intLineEndIndex - intStartIndex + 1));
                    intStartIndex = intLineEndIndex + 1;
                }
                else
                {
                    // No newline close enough, so exactly 1000 characters are taken and AppendLine
                    // adds the platform line break.
                    xxamBuilder.AppendLine(pstrText.Substring(intStartIndex, cintMaxLabelLength));
                    intStartIndex += cintMaxLabelLength;
                }
            }

            // The remainder, at most 1000 characters, is appended without a trailing break.
            xxamBuilder.Append(pstrText.Substring(intStartIndex, pstrText.Length - intStartIndex));
            return xxamBuilder.ToString();
        }

        private void SetTrimmedText(Label pxamLabel, string pstrText)
        {
            if (pxamLabel != null)
            {
                // Cuts hard at 1000 characters with no marker; pstrText must not be null.
                pxamLabel.Text = (pstrText.Length <= cintMaxLabelLength) ? pstrText : pstrText.Substring(0, cintMaxLabelLength);
            }
        }

        /// <summary>
        /// Copies the user-info section, a blank line and the formatted error info, then confirms
        /// with a status message; on failure the dialog is cancelled before the error dialogue is
        /// shown.
        /// </summary>
        public async void OnXxamCopyToClipboardButton_Clicked(object sender, EventArgs args)
        {
            bool blnAlreadyInUIEvent = MobileProApp.Instance.UIEventInProgress;

            if (blnAlreadyInUIEvent == true || MobileProApp.Instance.StartUIEvent() == true)
            {
                try
                {
                    await SysUtilsV10.CopyToClipboard(MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>().EmailMessageBodyUserInfoSection() + "\n\n" + mfptErrorInfo.ToNicelyFormattedErrorInfo());
                    MobileProApp.Instance.MainMobileProBasePage.ShowStatusMessage("Error details copied to clipboard", ErrorSeverity.Error, StatusMessageType.Generic);
                }
                catch (Exception xxamException)
                {
                    OnXxamConfirmationCancelButton_Clicked(this, null);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error copying error message to clipboard.", xxamException);
                }
                finally
                {
                    if (blnAlreadyInUIEvent == false)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the displayed ErrorInfo through ErrorLogV10; a failure cancels this dialog, so the
        /// waiting caller receives false, before the error dialogue is shown.
        /// </summary>
        public async void OnXxamEmailButton_Clicked(object sender, EventArgs args)
        {
            bool blnAlreadyInUIEvent = MobileProApp.Instance.UIEventInProgress;

            if (blnAlreadyInUIEvent == true || MobileProApp.Instance.StartUIEvent() == true)
            {
                try
                {
                    await MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>().SendEmail(mfptErrorInfo, null);
                }
                catch (Exception xxamException)
                {
                    OnXxamConfirmationCancelButton_Clicked(this, null);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to send email.", xxamException);
                }               
                finally
                {
                    if (blnAlreadyInUIEvent == false)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
        }      
    }
}
