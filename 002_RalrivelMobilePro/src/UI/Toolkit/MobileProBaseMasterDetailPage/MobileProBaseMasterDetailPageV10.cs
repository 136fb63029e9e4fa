using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;

using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.MobileProBaseMasterDetailPage
{
    /// <summary>
    /// Master-detail version of the base page; it implements the same contract but does no size or
    /// orientation tracking and sets no background color.
    /// </summary>
    public class MobileProBaseMasterDetailPageV10 : MasterDetailPage, IMobileProBasePageV10
    {
        /// <summary>
        /// Ignore pressing of the device's back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button never
            // closes the master-detail page.
            return true;
        }

        /// <summary>
        /// Shows a confirmation dialogue for actions that require a yes/no response.
        /// </summary>
        /// <param name="penmErrorSeverity">The severity of the error.</param>
        /// <param name="pstrErrorMessage">The error message to be displayed on the screen.</param>
        /// <param name="penmErrorType">Indicates the class of the error.</param>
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
            // Unlike the content base page, this passes the ErrorInfo straight to the error page
            // without filling in a blank message or writing a trace log.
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
            // Calls the error page's own overload with the raw arguments, so the ErrorInfo is
            // built there rather than through ErrorLogV10 on this page.
            await MobileProApp.Instance.ErrorPage.ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, null, null, penmErrorType);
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
            await MobileProApp.Instance.ErrorPage.ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, null, psysException, penmErrorType);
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
            await MobileProApp.Instance.ErrorPage.ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, null, penmErrorType);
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
            // Every error overload on this page forwards straight to the shared error page, so its
            // behavior follows that page, not the content base page.
            await MobileProApp.Instance.ErrorPage.ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType);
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
            // Both base pages share the one app-wide activity indicator, so busy entries added
            // from either page are counted together.
            await MobileProApp.Instance.ActivityIndicatorPage.EnqueuePageIsBusy(pstrActivityMessage);
        }

        /// <summary>
        /// Indicates that the page is no longer busy and toggles the visibility of the <see cref="ActivityIndicatorPageV10"/>.
        /// </summary>
        public async Task DequeuePageIsBusy(bool pblnDequeueAll = false)
        {
            // Without pblnDequeueAll only one busy entry is removed, so the indicator stays up
            // until every enqueue has been matched.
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
            // Every toast from this page is shown at the bottom of the screen through the shared
            // app toast control, the same as the content base page.
            MobileProApp.Instance.ToastControlV10.ShowToast(pfptStatusInfo, Acr.UserDialogs.ToastPosition.Bottom);
        }
    }
}
