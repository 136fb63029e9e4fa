using Ralrivel.MobilePro.Utilities;
using System;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.UI.Toolkit
{
    /// <summary>
    /// Dialogue, busy-indicator and status-message contract that every page offers.
    /// </summary>
    public interface IMobileProBasePageV10
    {

        /// <summary>
        /// The Task result carries the user's choice; with pblnNoCancel set to true, only a
        /// confirming answer is offered.
        /// </summary>
        Task<Boolean> ShowConfirmationDialogue(ErrorSeverity penmErrorSeverity, String pstrErrorMessage, StatusMessageType penmErrorType = StatusMessageType.Generic, Boolean pblnNoCancel = false);

        /// <summary>
        /// Same as the message-only overload, with an exception attached for the detail view.
        /// </summary>
        Task<Boolean> ShowConfirmationDialogue(ErrorSeverity penmErrorSeverity, String pstrErrorMessage, Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic, Boolean pblnNoCancel = false);

        /// <summary>
        /// The third string is shown as the error details.
        /// </summary>
        Task<Boolean> ShowConfirmationDialogue(ErrorSeverity penmErrorSeverity, String pstrErrorMessage, String mstrErrorDetails, StatusMessageType penmErrorType = StatusMessageType.Generic, Boolean pblnNoCancel = false);

        /// <summary>
        /// Both the details string and the exception are passed, and the exception may be null.
        /// </summary>
        Task<Boolean> ShowConfirmationDialogue(ErrorSeverity penmErrorSeverity, String pstrErrorMessage, String pstrDetailedMessage, Exception psysException = null, StatusMessageType penmErrorType = StatusMessageType.Generic, Boolean pblnNoCancel = false);

        /// <summary>
        /// Takes every part of the error from a single ErrorInfo value.
        /// </summary>
        Task ShowErrorDialogue(ErrorInfo pfptErrorInfo);

        /// <summary>
        /// Displays Reusable ErrorPage to user
        /// </summary>
        /// <param name="penmErrorSeverity">Severity of Error</param>
        /// <param name="pstrErrorMessage">Error Message</param>
        /// <param name="penmErrorType">Error Type</param>
        Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, String pstrErrorMessage, StatusMessageType penmErrorType = StatusMessageType.Generic);

        /// <summary>
        /// Pairs the message with an exception instead of a detail string.
        /// </summary>
        Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, String pstrErrorMessage, Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic);

        /// <summary>
        /// Displays Reusable ErrorPage to user
        /// </summary>
        /// <param name="penmErrorSeverity">Severity of Error</param>
        /// <param name="pstrErrorMessage">Error Message</param>
        /// <param name="penmErrorType">Error Type</param>
        Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, String pstrErrorMessage, String pstrDetailedMessage, StatusMessageType penmErrorType = StatusMessageType.Generic );

        /// <summary>
        /// Displays Reusable ErrorPage to user
        /// </summary>
        /// <param name="penmErrorSeverity">Severity of Error</param>
        /// <param name="pstrErrorMessage">Error Message</param>
        /// <param name="pstrDetailedMessage"> information of an error</param>
        /// <param name="penmErrorType">Error Type</param>
        /// <param name="psysException">System exception</param>
        Task ShowErrorDialogue(ErrorSeverity penmErrorSeverity, String pstrErrorMessage,String pstrDetailedMessage,  Exception psysException, StatusMessageType penmErrorType);
     
        /// <summary>
        /// Enqueues a BusyIndicator on the MobilePage.
        /// </summary>
        /// <param name="pstrActivityMessage">Task status message</param>
        Task EnqueuePageIsBusy(String pstrActivityMessage);

        /// <summary>
        /// Dequeues a BusyIndicator from the Mobile page. If optional parameter is provided, it will dequeue all BusyIndicators.
        /// </summary>
        /// <param name="pblnDequeueAll">(Optional) Dequeues all BusyIndicators</param>
        Task DequeuePageIsBusy(Boolean pblnDequeueAll = false);

        /// <summary>
        /// Will display a status dialog to the user.
        /// </summary>
        void ShowStatusMessage(StatusInfo pfptStatusInfo);

        /// <summary>
        /// With the defaults, a message is shown as Info severity and Generic type.
        /// </summary>
        void ShowStatusMessage(String pstrStatusMessage, ErrorSeverity penmStatusSeverity = ErrorSeverity.Info, StatusMessageType penmStatusType = StatusMessageType.Generic);
    }
}
