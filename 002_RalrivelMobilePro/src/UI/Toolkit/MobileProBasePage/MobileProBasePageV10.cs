using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;

using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage
{
    /// <summary>
    /// Base content page that records screen size and orientation on every layout pass and routes
    /// all dialogues, busy indicators and toasts to the app-wide pages held by
    /// MobileProApp.Instance.
    /// </summary>
    public class MobileProBasePageV10 : ContentPage, IMobileProBasePageV10
    {
        /// <summary>
        /// The width of the screen in density-independent pixels.
        /// </summary>
        public double mdblScreenWidth;

        /// <summary>
        /// The height of the screen in density-independent pixels.
        /// </summary>
        public double mdblScreenHeight;

        /// <summary>
        /// The display orientation of the screen (portrait or landscape).
        /// </summary>
        public DisplayOrientation menmDisplayOrientation;

        /// <summary>
        /// Creates a new <see cref="MobileProBasePageV10"/>.
        /// </summary>
        public MobileProBasePageV10()
        {
            // Width and Height are still unset while the constructor runs, so these values are
            // placeholders until OnSizeAllocated stores the real size.
            mdblScreenWidth = Width;
            mdblScreenHeight = Height;
            menmDisplayOrientation = DeviceDisplay.MainDisplayInfo.Orientation;

            // Throws if the "BGColorLight" resource is missing or is not a Color, so every page
            // built on this base needs that resource in the application resources.
            BackgroundColor = (Color)Application.Current.Resources["BGColorLight"];
        }

        /// <summary>
        /// Ignore pressing of the device's back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the platform never pops the page;
            // navigation away has to happen in code.
            return true;
        }

        /// <summary>
        /// Provides the ability to trigger the the behaviour of <see cref="OnBackButtonPressed()"/> via code.
        /// </summary>
        public bool BackButtonPressed()
        {
            // Only reports what OnBackButtonPressed returns; a subclass override runs here, but
            // when it is not overridden nothing navigates and the result is always true.
            return OnBackButtonPressed();
        }

        /// <summary>
        /// Runs on every layout pass, including rotation, so the layout hooks below can fire many
        /// times for one page and must be safe to repeat.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // Base call first so Xamarin.Forms finishes its own sizing before the stored fields
            // and layout hooks see the new size.
            base.OnSizeAllocated(width, height);

            mdblScreenWidth = width;
            mdblScreenHeight = height;
            // Orientation is read from the device display rather than worked out from width and
            // height, so it reflects the whole screen, not this page's bounds.
            menmDisplayOrientation = DeviceDisplay.MainDisplayInfo.Orientation;

            // Anything other than Landscape, including an unknown orientation, takes the portrait
            // branch.
            if (IsLandscapeMode())
            {
                SetupLandscapeLayout();
            }
            else
            {
                SetupPortraitLayout();
            }
        }

        /// <summary>
        /// Virtual method to be overridden to give opportunity for developers to setup UI style for landscape
        /// using code behind rather than xaml.
        /// </summary>
        public virtual void SetupLandscapeLayout()
        {
            // do nothing
        }

        /// <summary>
        /// Virtual method to be overridden to give opportunity for developers to setup UI style for portrait
        /// using code behind rather than xaml.
        /// </summary>
        public virtual void SetupPortraitLayout()
        {
            // do nothing
        }

        /// <summary>
        /// Helper method to determine if the current page is in landscape mode.
        /// </summary>
        /// <returns>True if the current page is in landscape mode. Otherwise, false.</returns>
        public bool IsLandscapeMode()
        {
            // Compares only with Landscape, so an unknown or undetermined orientation counts as
            // portrait.
            return DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;
        }

        /// <summary>
        /// Shows a confirmation dialogue for actions that require a yes/no response.
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
        /// <param name="pblnNoCancel">A boolean flag to indicate if buttons are cancel/confirm or yes/no</param>
        /// <returns>True or false, a return value indicating if the user selected yes (or confirm) or false.</returns>
        public async Task<bool> ShowConfirmationDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, StatusMessageType penmErrorType = StatusMessageType.Generic, bool pblnNoCancel = false)
        {
            // The two nulls are the detailed message and the exception; they must line up with the
            // six-parameter overload's order.
            return await ShowConfirmationDialogue(penmErrorSeverity, pstrErrorMessage, null, null, penmErrorType, pblnNoCancel);
        }

        /// <summary>
        /// Shows a confirmation dialogue for actions that require a yes/no response.
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="psysException">The <see cref="Exception"/> to be logged and include the exception message in the screen's display.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
        /// <param name="pblnNoCancel">A boolean flag to indicate if buttons are cancel/confirm or yes/no</param>
        /// <returns>True or false, a return value indicating if the user selected yes (or confirm) or false.</returns>
        public async Task<bool> ShowConfirmationDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic, bool pblnNoCancel = false)
        {
            return await ShowConfirmationDialogue(penmErrorSeverity, pstrErrorMessage, null, psysException, penmErrorType, pblnNoCancel);
        }

        /// <summary>
        /// Shows a confirmation dialogue for actions that require a yes/no response.
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="mstrErrorDetails">Displays additional details about the error on the screen.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
        /// <param name="pblnNoCancel">A boolean flag to indicate if buttons are cancel/confirm or yes/no</param>
        /// <returns>True or false, a return value indicating if the user selected yes (or confirm) or false.</returns>
        public async Task<bool> ShowConfirmationDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string mstrErrorDetails, StatusMessageType penmErrorType = StatusMessageType.Generic, bool pblnNoCancel = false)
        {
            return await ShowConfirmationDialogue(penmErrorSeverity, pstrErrorMessage, mstrErrorDetails, null, penmErrorType, pblnNoCancel);
        }

        /// <summary>
        /// Shows a confirmation dialogue for actions that require a yes/no response.
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="pstrDetailedMessage">Displays additional details about the error on the screen.</param>
        /// <param name="psysException">The <see cref="Exception"/> to be logged and include the exception message in the screen's display.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
        /// <param name="pblnNoCancel">A boolean flag to indicate if buttons are cancel/confirm or yes/no</param>
        /// <returns>True or false, a return value indicating if the user selected yes (or confirm) or false.</returns>
        public async Task<bool> ShowConfirmationDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, Exception psysException = null, StatusMessageType penmErrorType = StatusMessageType.Generic, bool pblnNoCancel = false)
        {
            // A new ErrorLogV10 is made for each call so that the error info comes from the
            // versioned factory's current implementation.
            ErrorLogV10 fptErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            ErrorInfo fptErrorInfo = fptErrorLog.CreateErrorInfo(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType);

            // Waits for the user's answer on the shared confirmation page, so the calling code
            // stays suspended until the dialogue is closed.
            return await MobileProApp.Instance.ConfirmationPage.ShowConfirmation(fptErrorInfo, pblnNoCancel);
        }

        /// <summary>
        /// Displays an error dialogue that includes an error message about the error and an exception message as provided
        /// in the <see cref="ErrorInfo"/>.
        /// </summary>
        /// <param name="pfptErrorInfo">The information about the error being displayed.</param>
        public async Task ShowErrorDialogue(ErrorInfo pfptErrorInfo)
        {
            // GenerateErrorMessage writes back into pfptErrorInfo, so a blank message becomes
            // "Unspecified Error" before the error page sees it.
            string mstrErrorMessage = GenerateErrorMessage(pfptErrorInfo);

            // Only the trace log gets the full formatted text; the error page is given the
            // ErrorInfo itself, not this string.
            ErrorLogger.LogTrace("Error Dialogue Message: \t" + mstrErrorMessage);

            await MobileProApp.Instance.ErrorPage.ShowErrorDialogue(pfptErrorInfo);
        }

        /// <summary>
        /// Shows an error dialogue that includes the error message provided as the only details shown to the user.
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
        public async Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            // Passes null, null for the detailed message and exception so that the five-parameter
            // overload builds the ErrorInfo.
            await ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, null, null, penmErrorType);
        }

        /// <summary>
        /// Displays an error dialogue that includes an error message and the exception message of the provided
        /// exception.
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="psysException">The <see cref="Exception"/> to be logged and include the exception message in the screen's display.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
        public async Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            await ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, null, psysException, penmErrorType);
        }

        /// <summary>
        /// Displays an error dialogue that presents an error message and the detailed message.
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="pstrDetailedMessage">Displays additional details about the error on the screen.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
        public async Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            await ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, null, penmErrorType);
        }

        /// <summary>
        /// Displays an error dialogue that includes an error message, optional details, and optionally an exception
        /// message (if the provided exception is not null.)
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="pstrDetailedMessage">Displays additional details about the error on the screen.</param>
        /// <param name="psysException">The <see cref="Exception"/> to be logged and include the exception message in the screen's display.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
        public async Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, Exception psysException, StatusMessageType penmErrorType)
        {
            // Builds the ErrorInfo here and then goes through the ErrorInfo overload so that every
            // error dialogue from this page is trace-logged.
            ErrorLogV10 fptErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            ErrorInfo fptErrorInfo = fptErrorLog.CreateErrorInfo(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType);

            await ShowErrorDialogue(fptErrorInfo);
        }

        /// <summary>
        /// Enqueued an indicator to act as an indicator to a busy page. The <see cref="ActivityIndicatorPageV10"/> will be
        /// set the busy if it currently isn't and then add the provided message to the message box found on the 
        /// <see cref="ActivityIndicatorPageV10"/>. The <see cref="ActivityIndicatorPageV10"/> will become visible if it 
        /// hasn't been already.
        /// </summary>
        /// <param name="pstrActivityMessage">The display message</param>
        public async Task EnqueuePageIsBusy(string pstrActivityMessage)
        {
            await MobileProApp.Instance.ActivityIndicatorPage.EnqueuePageIsBusy(pstrActivityMessage);
        }

        /// <summary>
        /// Indicates that the page is no longer busy and toggles the visibility of the <see cref="ActivityIndicatorPageV10"/>.
        /// </summary>
        public async Task DequeuePageIsBusy(bool pblnDequeueAll = false)
        {
            await MobileProApp.Instance.ActivityIndicatorPage.DequeuePageIsBusy(pblnDequeueAll);
        }

        /// <summary>
        /// Creates a toast message of of type <see cref="StatusInfo"/> using the provided <paramref name="pfptStatusInfo"/>.
        /// </summary>
        /// <param name="pfptStatusInfo">The information about the toast message to be displayed.</param>
        public void ShowStatusMessage(StatusInfo pfptStatusInfo)
        {
            DisplayToast(pfptStatusInfo);
        }

        /// <summary>
        /// Builds a <see cref="StatusInfo"/> to be used to display the provided <paramref name="pstrStatusMessage"/> in
        /// the toast. The severity of the message is defaulted to <see cref="ErrorSeverity.Info"/>.
        /// </summary>
        /// <param name="pstrStatusMessage">The message to display to the user.</param>
        /// <param name="penmStatusSeverity">[Optional: Default ErrorSeverity.Info] The severity of the toast.</param>
        /// <param name="penmStatusType">[Optional: Default StatusMessageType.Generic] The type of toast message being displayed.</param>
        public void ShowStatusMessage(string pstrStatusMessage, ErrorSeverity penmStatusSeverity = ErrorSeverity.Info, StatusMessageType penmStatusType = StatusMessageType.Generic)
        {
            // A toast for a plain string always comes out of this builder; the severity defaults
            // to Info and the type to Generic.
            StatusInfo fptStatusInfo = new StatusInfo()
            {
                mstrStatusMessage = pstrStatusMessage,
                menmStatusSeverity = penmStatusSeverity,
                menmStatusType = penmStatusType
            };

            DisplayToast(fptStatusInfo);
        }

        /// <summary>
        /// Displays a toast message at the bottom of the screen for the provided <see cref="StatusInfo"/>.
        /// </summary>
        /// <param name="pfptStatusInfo">The information about the toast message to be displayed.</param>
        private void DisplayToast(StatusInfo pfptStatusInfo)
        {
            // Every toast from this page is shown at the bottom of the screen; there is no
            // overload to choose another position.
            MobileProApp.Instance.ToastControlV10.ShowToast(pfptStatusInfo, Acr.UserDialogs.ToastPosition.Bottom);
        }

        /// <summary>
        /// Generated the message to be used in the dilaogue to the user that indicates information about a given error.
        /// </summary>
        /// <param name="pfptErrorInfo">The information about the error to be displayed to the user.</param>
        /// <returns>The error message followed by any details, exception message and stack trace of the error.</returns>
        private string GenerateErrorMessage(ErrorInfo pfptErrorInfo)
        {
            // Changes the caller's ErrorInfo, not just the text built here: a null, empty or
            // whitespace message is replaced in place.
            pfptErrorInfo.mstrErrorMessage = String.IsNullOrWhiteSpace(pfptErrorInfo.mstrErrorMessage) ? "Unspecified Error" : pfptErrorInfo.mstrErrorMessage;

            // Sections are added only when their value is non-empty, in this order: details,
            // exception, stack trace. For example, a message "Save failed" with details "Disk
            // full" gives "Save failed\n\nDetails\n\nDisk full\n".
            string mstrErrorMessageDialogue = pfptErrorInfo.mstrErrorMessage + "\n" +
                                              (String.IsNullOrEmpty(pfptErrorInfo.mstrDetailedMessage) ? String.Empty : "\nDetails\n\n" + pfptErrorInfo.mstrDetailedMessage + "\n") +
                                              (String.IsNullOrEmpty(pfptErrorInfo.mstrExceptionMessage) ? String.Empty : "\nException\n\n" + pfptErrorInfo.mstrExceptionMessage + "\n") +
                                              (String.IsNullOrEmpty(pfptErrorInfo.mstrStackTrace) ? String.Empty : "\nStack Trace\n\n" + pfptErrorInfo.mstrStackTrace + "\n");

            return mstrErrorMessageDialogue;
        }
    }
}
