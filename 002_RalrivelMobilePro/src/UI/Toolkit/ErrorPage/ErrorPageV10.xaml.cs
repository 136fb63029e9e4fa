/*
 * Shows errors in a popup and lets only one be on screen at a time: the first error pushes the
 * popup, and errors that arrive while it is showing are queued. Every ShowErrorDialogue call then
 * awaits a shared completion source, which is set only when the OK button or the back button
 * closes the popup after the queue is empty. The OK path takes the next queued error and redraws
 * the same popup with a fade-and-scale animation instead of pushing it again. It skips queued
 * errors whose exception message matches the current one up to a "FENREBEX Request" marker. A
 * static semaphore keeps the show and OK paths from touching the queue and the showing flag at the
 * same time. The dialog opens collapsed; expanding it shows the full message and tabs for details,
 * exception and stack trace, and the copy and email actions send the current error onward.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.ErrorPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPageV10 : PopupPage
    {
        /// <summary>
        /// Serves two purposes: the collapsed message label is cut to this many characters, and
        /// LineBreakText splits expanded text into chunks of at most this size.
        /// </summary>
        private const int cintMaxLabelLength = 1000;
        /// <summary>
        /// Holds errors that arrive while one is already displayed. The OK handler drains it in
        /// first-in, first-out order.
        /// </summary>
        private Queue<ErrorInfo> msysErrorInfoQueue = new Queue<ErrorInfo>();
        /// <summary>
        /// Created when the popup is first pushed and completed once, when the popup is popped.
        /// Every waiting ShowErrorDialogue caller resumes at that point.
        /// </summary>
        TaskCompletionSource<bool> mTaskCompletionSource;
        /// <summary>
        /// Read and written only while the semaphore is held, by the show path and the OK path.
        /// </summary>
        private volatile bool mblnIsErrorShowing;
        public readonly object mobjErrorDialogueLock = new object();
        /// <summary>
        /// The error currently on screen. Expand, copy, email and the duplicate check against
        /// queued errors all read this field.
        /// </summary>
        private ErrorInfo mfptErrorInfo;
        /// <summary>
        /// The detail tab currently highlighted, so its colour can be restored when another tab is
        /// chosen.
        /// </summary>
        private Button mxamSelectedDetailButton;
        private bool mblnExpanded;
        /// <summary>
        /// Static, so it is shared by every instance of the page. Its count of one lets only one
        /// show or OK step run at a time across the whole app.
        /// </summary>
        private static SemaphoreSlim msysSerializeErrorDialogSemaphoreSlim = new SemaphoreSlim(1, 1);

        public ErrorPageV10() : base()
        {
            InitializeComponent();
            // Tapping the background cannot dismiss the popup. Dismissal always goes through the
            // OK or back path, which drains the queue and completes the waiting task.
            CloseWhenBackgroundIsClicked = false;
        }

        /// <summary>
        /// Immediately displays the provided validation, severity and error messages on the active window
        /// </summary>
        public async Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            // These convenience overloads pass null for the missing detail text or exception and
            // then build an ErrorInfo through the full overload.
            await ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, null, null, penmErrorType);
        }

        /// <summary>
        /// Immediately displays the provided validation, severity and error messages on the active window
        /// </summary>
        public async Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            await ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, null, psysException, penmErrorType);
        }

        /// <summary>
        /// Immediately displays the provided validation, severity and error messages on the active window
        /// </summary>
        public async Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            await ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, null, penmErrorType);
        }

        /// <summary>
        /// Immediately displays the provided validation, severity and error messages on the active window
        /// </summary>
        public async Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, Exception psysException, StatusMessageType penmErrorType)
        {
            // Builds the ErrorInfo through the versioned error-log object, so the display overload
            // below receives fully populated fields.
            ErrorInfo fptErrorInfo = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>().CreateErrorInfo(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType);
            await ShowErrorDialogue(fptErrorInfo);
        }

        /// <summary>
        /// Immediately displays the fully populated ErrorInfo object on the active window
        /// </summary>
        public async Task ShowErrorDialogue(ErrorInfo pfptErrorInfo)
        {
            bool blnPushErorInfoDialogue = false;
            // The resulting label reads "MobilePro v" followed by the provider's AppVersion.
            string strMobileProVersionNumber = "v" + DependencyService.Get<IAppVersionProvider>().AppVersion;
            // Besides building the log text, this call rewrites a blank message on the ErrorInfo
            // to "Unspecified Error". So every shown or queued error has a non-empty message,
            // which the OK handler relies on.
            string strErrorMessageDetail = GenerateErrorMessage(pfptErrorInfo);
            strMobileProVersionNumber = "MobilePro " + strMobileProVersionNumber;
            xxamAppVersionNumber.Text = strMobileProVersionNumber;

            ErrorLogger.LogTrace("Error Dialogue Message: \t" + strErrorMessageDetail);

            try
            {
                //Each time the errorDialog is accessed, wait until we have a lock on the semaphore. 
                await msysSerializeErrorDialogSemaphoreSlim.WaitAsync();

                //While an error is displayed, queue the new error
                if (mblnIsErrorShowing)
                    msysErrorInfoQueue.Enqueue(pfptErrorInfo);
                else
                {
                    // The first caller claims the display while still holding the semaphore. A
                    // later caller that takes the semaphore sees the flag and queues instead.
                    mblnIsErrorShowing = true;
                    blnPushErorInfoDialogue = true;
                }

                if (blnPushErorInfoDialogue)
                {
                    // A new completion source is made only for a fresh popup. Queued callers await
                    // the one already stored in the field.
                    mTaskCompletionSource = new TaskCompletionSource<bool>();
                    await PushErrorDialogueAsync(pfptErrorInfo);
                }
            }
            finally
            {
                // Released before the await below. Otherwise the OK handler, which needs the same
                // semaphore, could never close the popup.
                msysSerializeErrorDialogSemaphoreSlim.Release();
            }

            // Blocks until the dialog closes, not just until this particular error has been seen.
            // Example: with errors A, B and C shown in turn, all three callers resume together
            // when C is dismissed.
            await mTaskCompletionSource.Task;
        }

        private static string GenerateErrorMessage(Ralrivel.MobilePro.Utilities.ErrorInfo pfptErrorInfo)
        {
            // Mutates the caller's ErrorInfo. Example: the message "X" with detail "D" and no
            // exception or stack trace gives "X\n\nDetails\n\nD\n".
            pfptErrorInfo.mstrErrorMessage = string.IsNullOrWhiteSpace(pfptErrorInfo.mstrErrorMessage) ? "Unspecified Error" : pfptErrorInfo.mstrErrorMessage;
            return pfptErrorInfo.mstrErrorMessage + "\n" + (string.IsNullOrEmpty(pfptErrorInfo.mstrDetailedMessage) ? string.Empty : "\nDetails\n\n" + pfptErrorInfo.mstrDetailedMessage + "\n")
                + (string.IsNullOrEmpty(pfptErrorInfo.mstrExceptionMessage) ? string.Empty : "\nException\n\n" + pfptErrorInfo.mstrExceptionMessage + "\n")
                + (string.IsNullOrEmpty(pfptErrorInfo.mstrStackTrace) ? string.Empty : "\nStack Trace\n\n" + pfptErrorInfo.mstrStackTrace + "\n");
        }

        /// <summary>
        /// When the popup is already open (pblnReuseErrorDialog), it shrinks the frame and fades it
        /// out, swaps in the new content, and animates it back. Otherwise it pushes the page as a
        /// new popup.
        /// </summary>
        private async Task PushErrorDialogueAsync(ErrorInfo pfptErrorInfo, bool pblnReuseErrorDialog = false)
        {
            if (pblnReuseErrorDialog)
            {
                // Scaling runs without being awaited, alongside the awaited 250 ms fade, so both
                // animations finish together.
                _ = this.xxamErrorDialogFrame.ScaleTo(0.75, 250, Easing.SinOut);
                await this.xxamErrorDialogFrame.FadeTo(0, 250, Easing.SinOut);
            }

            xxamErrorTitle.Text = pfptErrorInfo.menmErrorSeverity.ToString();
            mfptErrorInfo = pfptErrorInfo;
            //Collapse our detail display
            mblnExpanded = false;
            // Every new error starts collapsed. ToggleExpand then writes the trimmed message and
            // hides the detail area and the copy button.
            await ToggleExpand();
            // The OK handler disabled this button to stop repeated taps. It is turned back on only
            // once the next error is in place.
            xxamErrorOKButton.IsEnabled = true;

            //Set header color based upon severity
            if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Info)
            {
                // Info is the only severity that replaces the title. Any severity not listed keeps
                // the background colour from the previous error.
                this.xxamMainErrorPageStackLayout.BackgroundColor = (Color)Application.Current.Resources["InfoColor"];
                this.xxamErrorTitle.Text = "Information";
            }
            else if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Verbose)
                this.xxamMainErrorPageStackLayout.BackgroundColor = (Color)Application.Current.Resources["VerboseColor"];
            else if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Error)
                this.xxamMainErrorPageStackLayout.BackgroundColor = (Color)Application.Current.Resources["ErrorColor"];
            else if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Warning)
                this.xxamMainErrorPageStackLayout.BackgroundColor = (Color)Application.Current.Resources["WarningColor"];
            if (pblnReuseErrorDialog)
            {
                //Animate showing to user that a new modal is active
                _ = this.xxamErrorDialogFrame.ScaleTo(1, 250, Easing.SinOut);
                await this.xxamErrorDialogFrame.FadeTo(1, 250, Easing.SinOut);
            }
            else
                await PopupNavigation.Instance.PushAsync(this);
        }

        /// <summary>
        /// Toggles the expand/collapse arrow and then calls the method responsible for expanding and collapsing
        /// </summary>
        public async void OnXxamExpandButton_Clicked(object sender, EventArgs args)
        {
            // This guard runs the handler only if a UI event is already in progress, or if
            // StartUIEvent succeeds. It ends the event only when this handler started it. The
            // other handlers use the same pattern.
            bool blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress || MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    mblnExpanded = !mblnExpanded;
                    await ToggleExpand();
                }
                catch (Exception psysException)
                {
                    // On failure, the current dialog is dismissed or advanced first, and then the
                    // error is reported through a new dialog.
                    OnXxamErrorOKButton_Clicked(this, null);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to expand error dialog.", psysException, StatusMessageType.Generic);
                }
                finally
                {
                    if (!blnUIEventInProgress)
                        MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        public async Task ToggleExpand()
        {
            try
            {
                if (mblnExpanded)
                {
                    // The arrow rotation and the copy button's slide-in and fade-in are not
                    // awaited, so they run at the same time as the label updates below.
                    _ = xxamExpandButton.RotateTo(-90, 200);
                    xxamCopyToClipboardButton.IsVisible = true;
                    _ = xxamCopyToClipboardButton.TranslateTo(0, 0, 180, Easing.SinOut);
                    _ = xxamCopyToClipboardButton.FadeTo(1, 200);

                    //Update both detail labels
                    xxamErrorMessageLabel.Text = LineBreakText(mfptErrorInfo.mstrErrorMessage);

                    //Enable Expanded mode tools
                    xxamShowErrorDetailsButton.IsVisible = !string.IsNullOrEmpty(mfptErrorInfo.mstrDetailedMessage);
                    // A tab is shown only when its field has text. The first visible tab, in the
                    // order details, exception, stack trace, is then selected.
                    xxamShowExceptionButton.IsVisible = !string.IsNullOrEmpty(mfptErrorInfo.mstrExceptionMessage);
                    xxamShowStackTraceButton.IsVisible = !string.IsNullOrEmpty(mfptErrorInfo.mstrStackTrace);
                    //Select the first available detail tab
                    if (xxamShowErrorDetailsButton.IsVisible)
                        OnXxamShowErrorDetailsButton_Clicked(this.xxamShowErrorDetailsButton, null);
                    else if (xxamShowExceptionButton.IsVisible)
                        OnXxamShowErrorDetailsButton_Clicked(this.xxamShowExceptionButton, null);
                    else if (xxamShowStackTraceButton.IsVisible)
                        OnXxamShowErrorDetailsButton_Clicked(this.xxamShowStackTraceButton, null);

                    xxamErrorDetailsStackLayout.IsVisible = true;
                }
                else
                {
                    // In this branch mblnExpanded is false, so the arrow turns to 90 degrees.
                    _ = xxamExpandButton.RotateTo(mblnExpanded ? -90 : 90, 200);
                    _ = xxamCopyToClipboardButton.FadeTo(0, 200);
                    // The slide of 48 units to the right is awaited, so the copy button is hidden
                    // only after it has moved out of view.
                    await xxamCopyToClipboardButton.TranslateTo(48, 0, 180, Easing.SinOut);

                    xxamErrorDetailsStackLayout.IsVisible = false;
                    xxamCopyToClipboardButton.IsVisible = false;
                    this.SetTrimmedText(xxamErrorMessageLabel, mfptErrorInfo.mstrErrorMessage);
                }
            }
            catch (Exception psysException)
            {
                // Before rethrowing as a MobileProException, it tries to dismiss or advance the
                // dialog so it does not stay in a broken state.
                OnXxamErrorOKButton_Clicked(this, null);
                throw new MobileProException("Error trying to expand/collapse error dialog record.", psysException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

        }

        /// <summary>
        /// Checks if there are more errors queued, launches the next queued error if there is an error to display. Closes the error page 
        /// if there are no more errors shown
        /// </summary>
        public async void OnXxamErrorOKButton_Clicked(object sender, EventArgs e)
        {

            // Stays an empty ErrorInfo when the queue is empty. In that case it is never
            // displayed.
            ErrorInfo fptNextErrorInfo = new ErrorInfo();
            bool blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress || MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Waits for the same semaphore as the show path, so a new error cannot be
                    // queued while this step decides whether to close.
                    await msysSerializeErrorDialogSemaphoreSlim.WaitAsync();
                    xxamErrorOKButton.IsEnabled = false;

                    //If there are additional errors queued, dequeue the next error and continue, else exit
                    if (msysErrorInfoQueue.Count > 0)
                    {
                        fptNextErrorInfo = GetNextUniqueErrorInfoFromQueue();
                        // GetNextUniqueErrorInfoFromQueue returns a new ErrorInfo once every
                        // queued entry has been skipped as a duplicate. Its empty message is taken
                        // to mean there is nothing left to show.
                        if (string.IsNullOrEmpty(fptNextErrorInfo.mstrErrorMessage))
                        {
                            mfptErrorInfo = new ErrorInfo();
                            mblnIsErrorShowing = false;
                        }
                        else
                            mblnIsErrorShowing = true;
                    }
                    else
                        mblnIsErrorShowing = false;

                    if (mblnIsErrorShowing)
                        await PushErrorDialogueAsync(fptNextErrorInfo, true);
                    else
                    {
                        // The popup is popped and the waiters released only when the popup stack
                        // is not empty. Setting the result is guarded so a second close attempt
                        // does not complete the source twice.
                        if (PopupNavigation.Instance.PopupStack.Any())
                        {
                            await PopupNavigation.Instance.PopAsync();
                            if (!mTaskCompletionSource.Task.IsCompleted)
                                mTaskCompletionSource.SetResult(true);
                        }
                    }
                }
                finally
                {
                    if (!blnUIEventInProgress)
                        MobileProApp.Instance.EndUIEvent();
                    // The semaphore is released even if pushing the next error or popping the
                    // popup throws.
                    msysSerializeErrorDialogSemaphoreSlim.Release();
                }
            }
        }

        /// <summary>
        /// Dequeues recursively until it finds an entry that does not match the currently displayed
        /// error. Example: the current error is "Timeout FENREBEX Request 17" and the queue holds
        /// "Timeout … 42", "Timeout … 43" and "Other"; both timeouts are dropped and "Other" is
        /// returned. The recursion depth grows with the number of consecutive duplicates.
        /// </summary>
        private ErrorInfo GetNextUniqueErrorInfoFromQueue()
        {
            ErrorInfo fptNextErrorInfo = new ErrorInfo();
            if (msysErrorInfoQueue.Count > 0)
            {
                fptNextErrorInfo = msysErrorInfoQueue.Dequeue();
                if (CompareErrorInfoExceptionMessageIsSame(fptNextErrorInfo, mfptErrorInfo))
                    fptNextErrorInfo = GetNextUniqueErrorInfoFromQueue();
            }
            return fptNextErrorInfo;
        }

        /// <summary>
        /// Two errors count as the same only when both exception messages contain "FENREBEX Request"
        /// and the text before it matches, so "Timeout FENREBEX Request 17" and "Timeout FENREBEX Request
        /// 42" match. Messages without the marker never match, even when identical. Both exception
        /// messages must be non-null.
        /// </summary>
        private bool CompareErrorInfoExceptionMessageIsSame(ErrorInfo pfptFirstErrorInfo, ErrorInfo pfptSecondErrorInfo)
        {
            int intFirstIndexOfRequestID = -1;
            int intSecondIndexOfRequestID = -1;
            bool blnFirstPartIsSame = false;

            intFirstIndexOfRequestID = pfptFirstErrorInfo.mstrExceptionMessage.IndexOf("FENREBEX Request");

            if (intFirstIndexOfRequestID > -1)
            {
                intSecondIndexOfRequestID = pfptSecondErrorInfo.mstrExceptionMessage.IndexOf("FENREBEX Request");

                if (intSecondIndexOfRequestID > -1)
                {
                    // Only the text before the marker is compared; the request identifiers after
                    // it are ignored.
                    blnFirstPartIsSame = pfptFirstErrorInfo.mstrExceptionMessage.Substring(0, intFirstIndexOfRequestID) == pfptSecondErrorInfo.mstrExceptionMessage.Substring(0, intSecondIndexOfRequestID)
                        ? true : false;
                }
            }
            return blnFirstPartIsSame;
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back button goes through the OK path, so it also advances the queue.
            // Returning true marks the press as handled, so the popup is not closed a second way.
            OnXxamErrorOKButton_Clicked(this, null);
            return true;
        }

        public async void OnXxamCopyToClipboardButton_Clicked(object sender, EventArgs args)
        {
            bool blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress || MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // The copied text is the error log's user-info section, a blank line, and the
                    // formatted current error.
                    await SysUtilsV10.CopyToClipboard(MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>().EmailMessageBodyUserInfoSection() + "\n\n" + mfptErrorInfo.ToNicelyFormattedErrorInfo());
                    MobileProApp.Instance.MainMobileProBasePage.ShowStatusMessage("Error details copied to clipboard", ErrorSeverity.Error, StatusMessageType.Generic);
                }
                catch (Exception psysException)
                {
                    OnXxamErrorOKButton_Clicked(this, null);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error copying error message to clipboard.", psysException, StatusMessageType.Generic);
                }
                finally
                {
                    if (!blnUIEventInProgress)
                        MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        public async void OnXxamEmailButton_Clicked(object sender, EventArgs args)
        {
            bool blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress || MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Sends the currently displayed error through the versioned error-log object,
                    // with null as the second argument.
                    await MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>().SendEmail(mfptErrorInfo, null);
                }
                catch (Exception psysException)
                {
                    OnXxamErrorOKButton_Clicked(this, null);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to send email.", psysException, StatusMessageType.Generic);
                }
                finally
                {
                    if (!blnUIEventInProgress)
                        MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private void OnXxamShowErrorDetailsButton_Clicked(object sender, EventArgs args)
        {
            bool blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress || MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // The sender must be a Button. ToggleExpand calls this directly with one of
                    // the three tab buttons and null args.
                    this.SetSelectedDetailText((Button)sender);
                }
                finally
                {
                    if (!blnUIEventInProgress)
                        MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Inserts a line break at least every 1000 characters, preferring the text's own newlines.
        /// Example: 2500 characters with no newline gives chunks of 1000, 1000 and 500, separated
        /// by two line terminators. A newline at index 300 instead sends characters 0 to 300
        /// through unchanged and continues from 301.
        /// </summary>
        private string LineBreakText(string pstrText)
        {
            // The capacity allows one extra character per 1000-character chunk. The builder grows
            // if AppendLine adds more.
            StringBuilder fpbText = new StringBuilder((pstrText.Length + pstrText.Length / cintMaxLabelLength) + 1);
            int intStart = 0;
            int intNextNewLine = 0;

            while (pstrText.Length - intStart > cintMaxLabelLength)
            {
                intNextNewLine = pstrText.IndexOf("\n", intStart);
                // A newline is used only if it lies within the next 1000 characters. A later
                // newline is left for a following pass of the loop.
                if (intNextNewLine > -1 && (intNextNewLine - intStart) < cintMaxLabelLength)
                {
                    fpbText.Append(pstrText.Substring(intStart, intNextNewLine - intStart + 1));
                    intStart = intNextNewLine + 1;
                }
                else
                {
                    fpbText.AppendLine(pstrText.Substring(intStart, cintMaxLabelLength));
                    intStart += cintMaxLabelLength;
                }
            }
            // The loop stops once 1000 or fewer characters remain. The remainder is appended
            // as-is, without a trailing break.
            fpbText.Append(pstrText.Substring(intStart, pstrText.Length - intStart));
            return fpbText.ToString();
        }

        private void SetSelectedDetailText(Button pxamButton)
        {
            // A button that is not one of the three tabs leaves the label unchanged, but it is
            // still highlighted below.
            if (pxamButton == xxamShowErrorDetailsButton)
                xxamErrorDetailLabel.Text = LineBreakText(mfptErrorInfo.mstrDetailedMessage);
            else if (pxamButton == xxamShowExceptionButton)
                xxamErrorDetailLabel.Text = LineBreakText(mfptErrorInfo.mstrExceptionMessage);
            else if (pxamButton == xxamShowStackTraceButton)
                xxamErrorDetailLabel.Text = LineBreakText(mfptErrorInfo.mstrStackTrace);

            //De-highlight the last selected button
            if (mxamSelectedDetailButton != null)
                mxamSelectedDetailButton.TextColor = (Color)Application.Current.Resources["AccentColor"];

            pxamButton.TextColor = Color.FromHex("#333");
            mxamSelectedDetailButton = pxamButton;
        }

        /// <summary>
        /// Trims the text to fit a max length for the label
        /// </summary>
        private void SetTrimmedText(Label pxamLabel, string pstrText)
        {
            if (pxamLabel != null)
            {
                //Trim the text if it's too long for the detail label. 
                if (pstrText == null)
                    pstrText = "";
                // A null label does nothing, and null text becomes empty. Longer text is cut at
                // exactly 1000 characters, with no marker added.
                pxamLabel.Text = pstrText.Length <= cintMaxLabelLength ? pstrText : pstrText.Substring(0, cintMaxLabelLength);
            }
        }
    }
}
