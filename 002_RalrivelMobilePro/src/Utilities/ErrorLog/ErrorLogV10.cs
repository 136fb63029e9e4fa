/*
 * Handles the app's error and trace logging, its user-facing error messages, log housekeeping and
 * support emails. Trace lines go to the console and, when a client profile or connection is
 * present and the severity passes a threshold held in application settings, to a daily text file.
 * Errors become ErrorInfo objects and are stored as rows through ErrorLogStoreV10 inside a Sqlite
 * transaction. ShowErrorDialogue logs first, then walks the inner-exception chain to choose
 * display text and severity, and publishes the result on MessagingCenter for a page to show.
 * Stack-walking helpers reduce frames to short "Class.Method()" names that skip this class and
 * non-application code.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.ErrorLog;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.Utilities.Email;
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Utilities.ErrorLog
{
    /// <summary>
    /// Instances have no fields of their own. All shared state is static: the file lock and the
    /// exclusion list. Instances built by MobileProVersionFactory, such as the message sender
    /// below, therefore behave the same as this one. Several members are virtual so that a derived
    /// version can replace the deleted-records trimming, the email user section and the record
    /// descriptions.
    /// </summary>
    public class ErrorLogV10
    {
        /// <summary>
        /// Static, so every instance and thread appending to the log file in this process queues on
        /// the same lock. Without it, concurrent appends could interleave lines or collide while
        /// opening the same daily file.
        /// </summary>
        private static readonly object mobjLogFileLockObject = new object();

        /// <summary>
        /// ShowErrorDialogue leaves out an inner message that equals one of these entries exactly,
        /// using ordinal element equality rather than a substring test.
        /// </summary>
        private static readonly string[] marrInnerArrayExclusions = new string[] { "Exception encountered in SOAPWebSerices.SendSOAPRequest" };

        /// <summary>
        /// A file name is a yyyy-MM-dd date followed by this suffix.
        /// DeleteErrorAndDeletedRecordsLogs strips the suffix to parse the date back, so both
        /// places must keep the same format.
        /// </summary>
        public const string cstrMobileProErrorlogFileName = "-RalrivelMobileProErrorlog.txt";

        /// <summary>
        /// Compared with the HResult of a failed write in LogToFile. A match with this value or the
        /// next one is swallowed; any other failure is rethrown.
        /// </summary>
        private const int HR_ERROR_HANDLE_DISK_FULL = -2147024857;

        private const int HR_ERROR_DISK_FULL = -2147024784;

        public ErrorLogV10()
        {
        }

        /// <summary>
        /// Writes a fixed marker at Verbose severity. LogTrace appends the caller's name by walking
        /// the stack, and frames whose class contains "ErrorLog" are skipped. The name reported is
        /// therefore the application method that called this, not this method.
        /// </summary>
        public void LogTraceExecutingMethod()
        {
            LogTrace("Executing Function");
        }

        public void LogTraceEnterMethod()
        {
            LogTrace("Entering Function");
        }

        public void LogTraceExitMethod()
        {
            LogTrace("Exiting Function");
        }

        /// <summary>
        /// The file write depends on two gates: a connection argument or an active client profile,
        /// and then the severity threshold. The console write has no gate at all. With the default
        /// Verbose, a line reaches the file only when the configured level's numeric value is at
        /// least Verbose's.
        /// </summary>
        public void LogTrace(string pstrTraceMessage, ErrorSeverity penmErrorSeverity = ErrorSeverity.Verbose, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            //Write trace to log file and console for debugging purposes
            string lstrCallerMethod = GetClassMethodAtTopOfCallStack();

            // A passed connection bypasses the profile check and is also used to read the severity
            // setting, so code holding its own connection or transaction can trace before or
            // outside a profile session.
            if (psqlMobileProSqliteConnectionV10 != null || MobileProApp.Instance.HasActiveClientProfile())  //Cannot log if no user logged in (e.g. error occurs logging in). Error will display to screen.
            {
                if (IsActiveErrorLogSeverity(penmErrorSeverity, psqlMobileProSqliteConnectionV10))
                {
                    // The caller name is added on its own line as "\n at Class.Method()". It is
                    // left out when no valid application frame is found and the name is empty.
                    LogToFile(pstrTraceMessage + (!string.IsNullOrEmpty(lstrCallerMethod) ? "\n at " + lstrCallerMethod : string.Empty));
                }
            }

            // Multi-line messages are bracketed by START and END markers so the whole block can be
            // found in console output. Single-line messages get only the prefix.
            if (pstrTraceMessage.Contains("\n"))
            {
                System.Console.WriteLine("[MOBILEPRO][START]" + (!string.IsNullOrEmpty(lstrCallerMethod) ? " at " + lstrCallerMethod : string.Empty));
                System.Console.WriteLine(pstrTraceMessage);
                System.Console.WriteLine("[MOBILEPRO][END]");
            }
            else
            {
                System.Console.WriteLine("[MOBILEPRO] " + pstrTraceMessage);
            }
        }

        /// <summary>
        /// The path is rebuilt on every call from the current date, so writes after midnight start
        /// a new file without any reset step.
        /// </summary>
        public string LogFileNameAndPath()
        {
            return MobileProApp.Instance.mfptClientProfileHelperAPI.GetErrorLogFolderPath() + "/" + DateTime.Now.ToString("yyyy-MM-dd") + cstrMobileProErrorlogFileName;
        }

        /// <summary>
        /// Each call opens the file, appends one line and closes it again while holding the lock.
        /// The line carries only HH:mm:ss because the date is already in the file name.
        /// </summary>
        public void LogToFile(string pstrTraceMessage)
        {
            try
            {
                lock (mobjLogFileLockObject)
                {
                    using (StreamWriter sw = File.AppendText(LogFileNameAndPath()))
                    {
                        sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " - " + pstrTraceMessage);
                    }
                }
            }
            catch (Exception excFileWrite)
            {
                // A bare throw keeps the original stack trace. In the swallowed case the line is
                // lost with no console output or other signal.
                if (excFileWrite.HResult != HR_ERROR_HANDLE_DISK_FULL && excFileWrite.HResult != HR_ERROR_DISK_FULL)
                {
                    //Rethrow unless the write failed due to a full device
                    throw;
                }
            }
        }

        /// <summary>
        /// ErrorInfo is built here, so the exception text and stack are captured at the moment of
        /// the call. A transaction may be passed only for severities other than Error. With Error,
        /// the private overload throws instead of logging.
        /// </summary>
        public void LogError(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage = "", Exception psysException = null, StatusMessageType penmErrorType = StatusMessageType.Generic, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            LogError(CreateErrorInfo(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType), psqlMobileProSqliteTransactionV10);
        }

        /// <summary>
        /// The setting is read on every call, so a change applies to the next log call without a
        /// restart. Info's name is the default when the setting is absent. Enum.Parse throws if the
        /// stored text is neither a member name nor a number.
        /// </summary>
        public ErrorSeverity ActiveErrorLogSeverity(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            return (ErrorSeverity)Enum.Parse(typeof(ErrorSeverity), MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.ErrorLoggingErrorSeverity", ErrorSeverity.Info.ToString(), psqlMobileProSqliteConnectionV10));
        }

        /// <summary>
        /// A message passes when its severity's numeric value is less than or equal to the
        /// configured one. For example, with the setting at Info, every severity whose value is at
        /// or below Info's value is kept and any larger value is dropped.
        /// </summary>
        public bool IsActiveErrorLogSeverity(ErrorSeverity penmErrorSeverity, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            return (int)penmErrorSeverity <= (int)ActiveErrorLogSeverity(psqlMobileProSqliteConnectionV10);
        }

        /// <summary>
        /// Same parsing rules as ActiveErrorLogSeverity, but with a separate setting and no
        /// connection argument.
        /// </summary>
        public ErrorSeverity ActiveNotificationErrorSeverity()
        {
            return (ErrorSeverity)Enum.Parse(typeof(ErrorSeverity), MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.NotificationErrorSeverity", ErrorSeverity.Info.ToString()));
        }

        /// <summary>
        /// Same less-than-or-equal comparison as IsActiveErrorLogSeverity, applied to the
        /// notification threshold.
        /// </summary>
        public bool IsActiveNotificationErrorSeverity(ErrorSeverity penmNotificationErrorSeverity)
        {
            return (int)penmNotificationErrorSeverity <= (int)ActiveNotificationErrorSeverity();
        }

        /// <summary>
        /// Transaction ownership decides the flow. With a caller's transaction, the row is inserted
        /// into it and committing is left to the caller. Without one, this method begins its own,
        /// commits it after the insert, and always rolls back and disposes it in finally.
        /// Data-entry validation errors are never stored, and neither is the message this method
        /// itself reports on failure.
        /// </summary>
        private void LogError(ErrorInfo pfptErrorInfo, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            // The check sits before the try, so this exception goes straight to the caller rather
            // than being turned into an error dialogue.
            if (pfptErrorInfo.menmErrorSeverity == ErrorSeverity.Error && psqlMobileProSqliteTransactionV10 != null) //If error, we're about to Rollback and Dispose the transaction object so we can't store to that transaction.
            {
                //Errors must not be logged inline with the application transaction since it will be rolled back
                throw new MobileProException("Errors cannot be logged using existing MobileProSqliteTransaction because it will be rolled back", pfptErrorInfo.mstrErrorMessage);
            }

            try
            {
                if (psqlMobileProSqliteTransactionV10 != null || MobileProApp.Instance.HasActiveClientProfile())  //Cannot log if no user logged in (e.g. error occurs logging in). Error will display to screen.
                {
                    // The catch below calls ShowErrorDialogue with "Error occurred logging error",
                    // and that call comes back into LogError. Skipping that message here stops a
                    // failing store from opening transaction after transaction in a loop.
                    if (pfptErrorInfo.menmErrorType != StatusMessageType.DataEntryValidation && ! pfptErrorInfo.mstrErrorMessage.Equals("Error occurred logging error"))
                    {
                        // The transaction is handed to LogTrace where a connection is expected, so
                        // the settings reads for both threshold checks share it.
                        sqlMobileProSqliteTransactionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.BeginSqliteTransaction();

                        // The trace passes its own severity check before reaching the file. The
                        // stored row below is checked again separately, against the same setting.
                        LogTrace(pfptErrorInfo.TraceErrorMessage, pfptErrorInfo.menmErrorSeverity, sqlMobileProSqliteTransactionV10);

                        if (IsActiveErrorLogSeverity(pfptErrorInfo.menmErrorSeverity, sqlMobileProSqliteTransactionV10))
                        {
                            ErrorLogStoreV10 sysErrorLogStore = MobileProVersionFactory.CreateVersionedObject<ErrorLogStoreV10>();
                            ErrorLogModelV10 sysErrorLogModel = MobileProVersionFactory.CreateVersionedObject<ErrorLogModelV10>();
                            sysErrorLogModel.mdatCreateDate = pfptErrorInfo.mdatCreateDate;
                            sysErrorLogModel.mstrErrorMessage = pfptErrorInfo.mstrErrorMessage;
                            sysErrorLogModel.mstrDetailedMessage = pfptErrorInfo.mstrDetailedMessage;
                            sysErrorLogModel.mstrExceptionMessage = pfptErrorInfo.mstrExceptionMessage;
                            sysErrorLogModel.mstrStackTrace = pfptErrorInfo.mstrStackTrace;
                            sysErrorLogModel.menmErrorSeverity = pfptErrorInfo.menmErrorSeverity;
                            sysErrorLogModel.menmErrorType = pfptErrorInfo.menmErrorType;

                            // Both branches give the caller's transaction when one was passed,
                            // because the variable was set from it above. Otherwise the row goes
                            // into the transaction opened above.
                            sysErrorLogStore.InsertOrReplace((psqlMobileProSqliteTransactionV10 == null ? sqlMobileProSqliteTransactionV10 : psqlMobileProSqliteTransactionV10), sysErrorLogModel);

                            if (psqlMobileProSqliteTransactionV10 == null)
                            {
                                // Only a transaction opened here is committed. A caller's
                                // transaction stays open for the caller to commit or roll back.
                                sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                            }
                        }
                    }
                }
            }
            catch (Exception excLogError)
            {
                // The transaction in use is rolled back and disposed, and that includes a
                // caller-supplied one. The dialogue call that follows logs again through the
                // guarded message.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                ShowErrorDialogue(ErrorSeverity.Error, "Error occurred logging error", "Error trying to log error.", excLogError);
            }
            finally
            {
                // Runs after a successful commit too, so an owned transaction is always disposed.
                // A caller's transaction is not touched here.
                if (psqlMobileProSqliteTransactionV10 == null)
                {
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                }
            }
        }

        /// <summary>
        /// Logs first, with the severity and message as given, and only then adjusts what is
        /// displayed. The stored row therefore keeps the original text and severity even when the
        /// dialogue shows an inner message or a different severity.
        /// </summary>
        public void ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrErrorDetails = "", Exception psysException = null, StatusMessageType penmErrorType = StatusMessageType.Generic, bool pblnShowConnectionErrors = false)
        {
            string lstrInnermostMobileProExceptionMessage;
            ErrorSeverity? lenmInnermostMobileProExceptionErrorSeverity;

            ErrorInfo lfptErrorInfo = CreateErrorInfo(penmErrorSeverity, pstrErrorMessage, pstrErrorDetails, psysException, penmErrorType);
            LogError(lfptErrorInfo);    //Log error is inside ShowErrorDialouge means even deeper errors (innerexception) messages will be later on shown in dialouge also.

            // Display is suppressed when a thread-abort exception appears anywhere in the chain.
            // It is also suppressed for connection errors anywhere in the chain unless
            // pblnShowConnectionErrors is true. For example, a MobileProException wrapping a
            // WebException with ConnectFailure is logged but not shown by default.
            bool blnShouldDisplay = psysException == null || (!IsThreadAbortException(psysException) && (pblnShowConnectionErrors || !IsConnectionErrorRecursive(psysException)));

            bool blnDisplayMessageExclusively = false;

            if (blnShouldDisplay)
            {
                if (psysException != null)
                {
                    // The helper sets the flag by ref when its message should replace the caller's
                    // text instead of being appended to it.
                    lstrInnermostMobileProExceptionMessage = GetInnermostMobileProExceptionMessage(psysException, ref blnDisplayMessageExclusively);

                    lenmInnermostMobileProExceptionErrorSeverity = GetInnermostMobileProExceptionErrorSeverity(psysException);

                    // Severity is taken from the innermost exception only when that exception is a
                    // MobileProException. Otherwise the value passed in is kept.
                    if (lenmInnermostMobileProExceptionErrorSeverity != null)
                    {
                        lfptErrorInfo.menmErrorSeverity = lenmInnermostMobileProExceptionErrorSeverity.Value;
                    }

                    // An inner message is skipped if it is blank, equals the outer text ignoring
                    // case, is already contained in it, or is an excluded entry. For example,
                    // outer "Save failed" with inner "Invalid Server URL. Please check and try
                    // again." becomes both joined by a blank line. Under the exclusive flag, only
                    // the inner message is shown.
                    if (! string.IsNullOrWhiteSpace(lstrInnermostMobileProExceptionMessage)
                        && ! lstrInnermostMobileProExceptionMessage.Equals(lfptErrorInfo.mstrErrorMessage, StringComparison.OrdinalIgnoreCase)
                        && ! lfptErrorInfo.mstrErrorMessage.Contains(lstrInnermostMobileProExceptionMessage)
                        && ! marrInnerArrayExclusions.Contains(lstrInnermostMobileProExceptionMessage))
                    {
                        if (blnDisplayMessageExclusively)
                        {
                            lfptErrorInfo.mstrErrorMessage = lstrInnermostMobileProExceptionMessage;
                        }
                        else
                        {
                            lfptErrorInfo.mstrErrorMessage = lfptErrorInfo.mstrErrorMessage + (! string.IsNullOrWhiteSpace(lfptErrorInfo.mstrErrorMessage) ? Environment.NewLine + Environment.NewLine : "") + lstrInnermostMobileProExceptionMessage;
                        }
                    }
                }

                // The sender is a new versioned instance whose static type is ErrorLogV10, so
                // subscribers must register with ErrorLogV10 as the sender type, this message name
                // and an ErrorInfo argument.
                MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>(), "ERRORSEVERITY_MESSAGE__SHOWERROR", lfptErrorInfo);
            }
        }

        /// <summary>
        /// Maps known exception kinds to user text, then recurses into the inner exception. A
        /// non-blank deeper result replaces this level's text. The recursion goes through every
        /// exception that is not a MobileProException, but through a MobileProException only when
        /// its display type is DEFAULT. For example, MobileProException(DEFAULT) wrapping a
        /// WebException with ProtocolError returns the server URL message.
        /// </summary>
        private string GetInnermostMobileProExceptionMessage(Exception psysException, ref bool pblnDisplayMessageExclusively)
        {
            string lstrInnermostMobileProExceptionMessage = "", lstrRecursiveInnerExceptionMessage, lstrURI = "", lstrNetworkIssuePowerSaving = "";
            MobileProException lsysMobileProException = psysException as MobileProException;

            if (lsysMobileProException != null)
            {
                // The SQL timeout text is checked only on MobileProException. A match replaces the
                // message and forces exclusive display.
                if (IsServerSQLTimeout(psysException))
                {
                    lstrInnermostMobileProExceptionMessage = "The server is taking too long to process the request. If the problem persists, contact support.";
                    pblnDisplayMessageExclusively = true;
                }
                else
                {
                    lstrInnermostMobileProExceptionMessage = lsysMobileProException.Message;
                }
            }
            else if (psysException is WebException)
            {
                // Must come before IsConnectionError, which also counts UnknownError. Otherwise
                // this case would get the generic unreachable-server text and exclusive display,
                // instead of the network message that is appended to the caller's text.
                if (((WebException)psysException).Status == WebExceptionStatus.UnknownError && psysException.Message.IndexOf("Network subsystem") > -1)
                {
                    // The power-saving hint is added only while energy saver is on, and the
                    // wording follows the runtime platform.
                    if (Battery.EnergySaverStatus == EnergySaverStatus.On)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            lstrNetworkIssuePowerSaving = " Please disable Low Power Mode in your device settings.";
                        }
                        else
                        {
                            lstrNetworkIssuePowerSaving = " Please exclude MobilePro from Battery Saver Mode in your device settings.";
                        }
                    }

                    lstrInnermostMobileProExceptionMessage = "A network connection issue has been detected. Please check your network connection and try again." + lstrNetworkIssuePowerSaving;
                }
                else if (IsConnectionError(psysException))
                {
                    lstrInnermostMobileProExceptionMessage = "The server cannot be reached or is taking too long to respond. Check Internet connection and try again.";
                    pblnDisplayMessageExclusively = true;
                }
                else if (((WebException)psysException).Status == WebExceptionStatus.ProtocolError)
                {
                    // The server URL is taken from the failing response, with the service path
                    // removed, so the user sees the base address that was entered.
                    lstrURI = ((WebException)psysException).Response.ResponseUri.OriginalString.Replace("/services/FPDTSWS.asmx", "");

                    lstrInnermostMobileProExceptionMessage = "Please make sure the provided Server URL '" + lstrURI + "' is correct and try again.";
                }
                else
                {
                    // Falls back to the configured server URL when the config model is loaded, or
                    // to a generic name when it is not. The raw exception message follows on a new
                    // line.
                    lstrInnermostMobileProExceptionMessage = "Error connecting to " + (MobileProApp.Instance.msqlRalrivelServerConfigModel == null ? "Ralrivel Web server" : "'" + MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL + "'") + Environment.NewLine + psysException.Message;
                }
            }
            else if (psysException is UriFormatException && psysException.Message.IndexOf("Invalid URI", StringComparison.OrdinalIgnoreCase) > -1)
            {
                lstrInnermostMobileProExceptionMessage = "Invalid Server URL. Please check and try again.";
            }

            // When the recursion is stopped because a MobileProException is not DEFAULT, that
            // exception's own message is the final one for this branch.
            if (psysException.InnerException != null && ((lsysMobileProException != null && lsysMobileProException.ExceptionMessageDisplayType == MobileProExceptionDisplayType.DEFAULT) || (psysException as MobileProException) == null))
            {
                lstrRecursiveInnerExceptionMessage = GetInnermostMobileProExceptionMessage(psysException.InnerException, ref pblnDisplayMessageExclusively);
                if (!string.IsNullOrWhiteSpace(lstrRecursiveInnerExceptionMessage))
                {
                    lstrInnermostMobileProExceptionMessage = lstrRecursiveInnerExceptionMessage;
                }
            }
            else if (lsysMobileProException != null && lsysMobileProException.ExceptionMessageDisplayType == MobileProExceptionDisplayType.DISPLAYEXCLUSIVELY)
            {
                // The flag travels by ref through the whole recursion and is never reset. Once any
                // level sets it, exclusive display holds for the whole chain. A DISPLAYEXCLUSIVELY
                // exception sets it whether or not it has an inner exception.
                pblnDisplayMessageExclusively = true;
            }
            return lstrInnermostMobileProExceptionMessage;
        }

        /// <summary>
        /// The inner chain's result replaces this level's value even when that result is null. The
        /// return value is therefore the severity of the last exception in the chain if it is a
        /// MobileProException, and null otherwise, whatever the outer exceptions carry.
        /// </summary>
        private ErrorSeverity? GetInnermostMobileProExceptionErrorSeverity(Exception psysException)
        {
            ErrorSeverity? lenmErrorSeverity = null;
            MobileProException lsysMobileProException = psysException as MobileProException;

            if (lsysMobileProException != null)
            {
                lenmErrorSeverity = lsysMobileProException.ErrorSeverity;
            }

            if (psysException.InnerException != null)
            {
                lenmErrorSeverity = GetInnermostMobileProExceptionErrorSeverity(psysException.InnerException);
            }

            return lenmErrorSeverity;
        }

        /// <summary>
        /// Null-safe walk down the inner chain that stops at the first exception IsConnectionError
        /// accepts.
        /// </summary>
        public bool IsConnectionErrorRecursive(Exception psysException)
        {
            bool llocConnectionError = false;

            if (psysException != null)
            {
                if (IsConnectionError(psysException))
                {
                    llocConnectionError = true;
                }
                else if (psysException.InnerException != null)
                {
                    llocConnectionError = IsConnectionErrorRecursive(psysException.InnerException);
                }
            }

            return llocConnectionError;
        }

        /// <summary>
        /// Only WebException counts. Any of these four statuses qualifies, UnknownError included,
        /// so the network-subsystem message is displayed only when ShowErrorDialogue is asked to
        /// show connection errors.
        /// </summary>
        private bool IsConnectionError(Exception psysException)
        {
            bool llocConnectionError = false;

            if (psysException is WebException)
            {
                if (((WebException)psysException).Status == WebExceptionStatus.ConnectFailure || ((WebException)psysException).Status == WebExceptionStatus.Timeout || ((WebException)psysException).Status == WebExceptionStatus.NameResolutionFailure || ((WebException)psysException).Status == WebExceptionStatus.UnknownError)
                {
                    llocConnectionError = true;
                }
            }

            return llocConnectionError;
        }

        /// <summary>
        /// Null-safe walk down the inner chain that is true as soon as any level is a WebException.
        /// </summary>
        public bool IsWebException(Exception psysException)
        {
            bool llocWebError = false;

            if (psysException != null)
            {
                if (psysException is WebException)
                {
                    llocWebError = true;
                }
                else if (psysException.InnerException != null)
                {
                    llocWebError = IsWebException(psysException.InnerException);
                }
            }

            return llocWebError;
        }

        /// <summary>
        /// Null-safe walk that applies IsServerSQLTimeout at each level until one matches.
        /// </summary>
        public bool IsServerSQLTimeoutRecursive(Exception psysException)
        {
            bool llocConnectionError = false;

            if (psysException != null)
            {
                if (IsServerSQLTimeout(psysException))
                {
                    llocConnectionError = true;
                }
                else if (psysException.InnerException != null)
                {
                    llocConnectionError = IsServerSQLTimeoutRecursive(psysException.InnerException);
                }
            }

            return llocConnectionError;
        }

        /// <summary>
        /// Reads the message directly, so the exception must not be null. The recursive wrapper
        /// checks for null first. The phrase match ignores case.
        /// </summary>
        public bool IsServerSQLTimeout(Exception psysException)
        {
            bool llocConnectionError = false;

            if (psysException.Message.IndexOf("The timeout period elapsed prior to completion of the operation", StringComparison.OrdinalIgnoreCase) > 0)
            {
                llocConnectionError = true;
            }

            return llocConnectionError;
        }

        /// <summary>
        /// Has no null check of its own. ShowErrorDialogue calls it only after testing the
        /// exception for null.
        /// </summary>
        public bool IsThreadAbortException(Exception psysException)
        {
            bool llocThreadAbortError = false;

            if (psysException is System.Threading.ThreadAbortException)
            {
                llocThreadAbortError = true;
            }
            else if (psysException.InnerException != null)
            {
                llocThreadAbortError = IsThreadAbortException(psysException.InnerException);
            }

            return llocThreadAbortError;
        }

        /// <summary>
        /// File cleanup runs first and always, then the database cleanup runs in one transaction,
        /// but only with an active profile. Because the files go first, a database failure does not
        /// bring them back. Every failure is rethrown as a Sqlite-type MobileProException.
        /// </summary>
        public void DeleteErrorAndDeletedRecordsLogs(int pintDaysToKeepIntoPast)
        {
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            DateTime ldatOldestKeptDateTime = DateTime.Now;
            ldatOldestKeptDateTime = ldatOldestKeptDateTime.AddDays(-pintDaysToKeepIntoPast);
            // The cutoff is midnight at the start of the day pintDaysToKeepIntoPast days ago. With
            // 0, everything before today is removed and today's file and rows are kept.
            DateTime ldatFilenameOldestKeptDateTime = ldatOldestKeptDateTime.Date;

            try
            {
                foreach (string lstrFile in Directory.EnumerateFiles(MobileProApp.Instance.mfptClientProfileHelperAPI.GetErrorLogFolderPath()))
                {
                    // Deletes only files named "<date>-RalrivelMobileProErrorlog.txt" whose date
                    // prefix parses and is before midnight of the cutoff day; files without a
                    // parseable date are kept. For example, with 7 days kept on the 15th, the
                    // cutoff is the 8th, so the file for the 7th is deleted and the file for the
                    // 8th is kept.
                    if (lstrFile.EndsWith(cstrMobileProErrorlogFileName, StringComparison.OrdinalIgnoreCase) && DateTime.TryParse(Path.GetFileName(lstrFile).Replace(cstrMobileProErrorlogFileName, ""), out DateTime ldatFileDate) && ldatFileDate < ldatFilenameOldestKeptDateTime)
                    {
                        File.Delete(lstrFile);
                    }
                }

                // The error-log rows and the deleted-records trim share this transaction, so they
                // commit together or are both rolled back in finally.
                if (MobileProApp.Instance.HasActiveClientProfile())
                {
                    sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                    //Delete all logs older than x days
                    MobileProVersionFactory.CreateVersionedObject<ErrorLogStoreV10>().Delete(sqlMobileProSqliteTransactionV10, DateTime.MinValue, ldatFilenameOldestKeptDateTime);

                    //Delete deleted records log, leaving records created from today back to x days (e.g. 7), but deleting records created 8 days ago
                    TruncateDeletedRecordsLogTable(sqlMobileProSqliteTransactionV10, ldatFilenameOldestKeptDateTime);

                    sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                }
            }
            catch (Exception e)
            {
                throw new MobileProException("Error trying to delete Error Logs.", e, StatusMessageType.Sqlite);
            }
            finally
            {
                // Runs after a commit as well, and also when no transaction was begun, in which
                // case the variable is still null.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// Empty here, so this version trims nothing. A derived version receives the shared
        /// transaction and the midnight cutoff, so its deletes commit or roll back together with
        /// the error-log delete.
        /// </summary>
        protected virtual void TruncateDeletedRecordsLogTable(MobileProSqliteTransactionV10 sqlFPSqliteTransaction, DateTime pdatOldestKeptDate) { }

        /// <summary>
        /// Unlike the dated cleanup, this removes every file in the folder whatever its name, and
        /// it has no profile check before beginning the transaction.
        /// </summary>
        public void DeleteAllErrorLogs()
        {
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            try
            {
                sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                ErrorLogStoreV10 sysErrorLogStore = MobileProVersionFactory.CreateVersionedObject<ErrorLogStoreV10>();

                // Files are deleted before the table is cleared. If the delete or the commit then
                // fails, the files are already gone while the rollback restores the rows.
                foreach (string lstrFile in Directory.EnumerateFiles(MobileProApp.Instance.mfptClientProfileHelperAPI.GetErrorLogFolderPath()))
                {
                    File.Delete(lstrFile);
                }

                sysErrorLogStore.DeleteAll(sqlMobileProSqliteTransactionV10);
                    
                sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
            }
            catch (Exception e)
            {
                throw new MobileProException("Error trying to clear Error Logs.", e);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// Publishes through the same sender mechanism as the error dialogue, but under a different
        /// message name with a StatusInfo payload. Nothing is logged.
        /// </summary>
        public void ShowStatus(StatusInfo pfptStatusInfo)
        {
            MessagingCenter.Send(MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>(), "ERRORSEVERITY_MESSAGE__SHOWSTATUS", pfptStatusInfo);
        }

        /// <summary>
        /// With an exception, the stack text comes from the exception chain. Without one, it comes
        /// from the current call stack filtered to application frames.
        /// </summary>
        public ErrorInfo CreateErrorInfo(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage = "", Exception psysException = null, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            ErrorInfo lfptErrorInfo = new ErrorInfo();
            lfptErrorInfo.mstrErrorMessage = pstrErrorMessage;
            lfptErrorInfo.mstrDetailedMessage = pstrDetailedMessage;
            lfptErrorInfo.mstrExceptionMessage = GetNestedExceptionMessages(psysException);
            lfptErrorInfo.mstrStackTrace = psysException == null ? GetStackTrace() : GetNestedExceptionStackTrace(psysException);
            lfptErrorInfo.menmErrorSeverity = penmErrorSeverity;
            lfptErrorInfo.menmErrorType = penmErrorType;

            return lfptErrorInfo;
        }

        /// <summary>
        /// Each level contributes "Message\n", plus its detailed message between blank lines for a
        /// MobileProException. If the inner chain's text starts with this level's text, only the
        /// inner text is kept. For example, outer "Timeout\n" with inner "Timeout\nmore\n" gives
        /// "Timeout\nmore\n" instead of repeating "Timeout".
        /// </summary>
        public string GetNestedExceptionMessages(Exception psysException)
        {
            string lstrOutput = string.Empty;

            if (psysException != null)
            {
                lstrOutput = psysException.Message + "\n" + (psysException is MobileProException && !string.IsNullOrWhiteSpace(((MobileProException)psysException).DetailedMessage) ? "\n" + ((MobileProException)psysException).DetailedMessage + "\n" : string.Empty);

                string lstrRecursiveExceptionMessage = GetNestedExceptionMessages(psysException.InnerException);
                lstrOutput = (lstrRecursiveExceptionMessage.StartsWith(lstrOutput) ? lstrRecursiveExceptionMessage : lstrOutput + lstrRecursiveExceptionMessage);
            }

            return lstrOutput;
        }

        /// <summary>
        /// The inner chain is appended before this level's trace, so the output lists the deepest
        /// exception's frames first.
        /// </summary>
        public string GetNestedExceptionStackTrace(Exception psysException)
        {
            return (psysException == null ? string.Empty : GetNestedExceptionStackTrace(psysException.InnerException) + GetExceptionStackTrace(psysException));
        }

        private bool IsValidStackMethod(StackFrame psysStackFrame)
        {
            // Frames from this class, the dialogue helpers, async plumbing and any assembly other
            // than Ralrivel.MobilePro.dll are excluded, so the first valid frame is the application
            // code that asked for the log or dialogue. A frame of a method made at run time (no
            // declaring type) is no user code either.
            if (psysStackFrame.GetMethod()?.DeclaringType == null)
                return false;
            // All the checks below are substring tests. Any class whose full name contains
            // "ErrorLog" anywhere, ErrorLogStoreV10 for example, is excluded. MoveNext is excluded
            // only when its class also contains "<LogError>".
            string lstrStackMethodClass = psysStackFrame.GetMethod().DeclaringType.FullName;
            string lstrStackMethodName = psysStackFrame.GetMethod().Name;
            string lstrStackMethodModule = psysStackFrame.GetMethod().Module.Name;

            //Only show user code in stack trace

            if (! lstrStackMethodClass.Contains("ErrorLog")
                && ! lstrStackMethodName.Contains("ErrorDialogue")
                && ! lstrStackMethodName.Contains("ConfirmationDialogue")
                && ! lstrStackMethodName.Contains("ErrorLog")
                && ! lstrStackMethodClass.Contains("ErrorDialogue")
                && ! lstrStackMethodClass.Contains("ConfirmationDialogue")
                && (! lstrStackMethodName.Equals("MoveNext") || ! lstrStackMethodClass.Contains("<LogError>"))
                && ! lstrStackMethodClass.Contains("AsyncVoidMethodBuilder")
                && lstrStackMethodModule.Contains("Ralrivel.MobilePro.dll"))
            {
                return true;
            }

            return false;
        }

        public string GetExceptionStackTrace(Exception psysException)
        {
            string lstrOutput = string.Empty;

            string[] larrStackTrace = null;
            string lstrFrameClass, lstrFrameFilePath, lstrStackItemAt = string.Empty, lstrPrevStackItemAt = string.Empty;

            if (psysException != null && ! string.IsNullOrEmpty(psysException.StackTrace))
            {
                // Splitting on " at " and " in " turns each frame into a method piece followed by
                // a location piece, and the loop takes them in pairs starting at index 1. The
                // pairing assumes every frame has both parts; a frame without location text shifts
                // which pieces are paired.
                larrStackTrace = psysException.StackTrace.Split(new string[] { " at ", " in " }, StringSplitOptions.None);

                for (int lintCntr = 1; lintCntr < larrStackTrace.Length - 1; lintCntr += 2)
                {
                    lstrFrameClass = larrStackTrace[lintCntr];
                    lstrFrameFilePath = larrStackTrace[lintCntr + 1];

                    lstrFrameClass = ExtractClassAndMethodNameFromDynamicAPI(lstrFrameClass);

                    // Keeps only the text after the last backslash. Paths written with forward
                    // slashes pass through unchanged.
                    lstrFrameFilePath = lstrFrameFilePath.Substring(lstrFrameFilePath.LastIndexOf('\\') + 1);
                    // A location piece containing '<' is treated as having no file and contributes
                    // nothing.
                    lstrFrameFilePath = ! lstrFrameFilePath.Contains("<") ? (" in " + lstrFrameFilePath) : string.Empty;

                    if (! String.IsNullOrEmpty(lstrFrameFilePath))
                    {
                        // Cuts at the first ';' or newline, removing anything that trails the
                        // location up to the next frame.
                        if (lstrFrameFilePath.IndexOfAny(new char[] { ';', '\n' }) > 0)
                        {
                            lstrFrameFilePath = lstrFrameFilePath.Substring(0, lstrFrameFilePath.IndexOfAny(new char[] { ';', '\n' }));
                        }
                        lstrFrameFilePath = lstrFrameFilePath.Replace("at line 0", string.Empty);
                    }

                    lstrStackItemAt = lstrFrameClass + lstrFrameFilePath + "\n";

                    // Only consecutive duplicates are dropped. The same frame text further down is
                    // added again.
                    if (! lstrStackItemAt.Equals(lstrPrevStackItemAt))
                    {
                        lstrOutput = lstrOutput + lstrStackItemAt;
                        lstrPrevStackItemAt = lstrStackItemAt;
                    }
                }
            }

            return lstrOutput;
        }

        /// <summary>
        /// Reduces a frame to "Class.Method()", keeping only the last name segment before the
        /// method. For example, class "NS.Pages.MainPage+&lt;OnSave&gt;d__5" with method "MoveNext"
        /// gives class "NS.Pages.MainPage" and method "OnSave", so "NS.Pages.MainPage.OnSave()"
        /// becomes "MainPage.OnSave()".
        /// </summary>
        private string ExtractClassAndMethodNameFromDynamicAPI(string pstrStackItemAt, string pstrMethodName = "")
        {
            string lstrCallMethod;

            string lstrClass = string.Empty, lstrMethod = string.Empty;

            // Turns ".<" into "+<" so that nested names written with either separator take the
            // branch below. For example, "NS.C+<>c.<Run>b__0" becomes "NS.C+<>c+<Run>b__0" and
            // yields "C.Run()".
            pstrStackItemAt = pstrStackItemAt.Replace(".<", "+<");

            // A leading parenthesised part, up to the first ')', is dropped before parsing.
            if (pstrStackItemAt.StartsWith("("))
            {
                pstrStackItemAt = pstrStackItemAt.Substring(pstrStackItemAt.IndexOf(")") + 1);
            }

            if (pstrStackItemAt.Contains("+<"))
            {
                lstrClass = pstrStackItemAt.Substring(0, pstrStackItemAt.IndexOf("+<"));
                lstrMethod = pstrStackItemAt.Substring(pstrStackItemAt.IndexOf("+<"), pstrStackItemAt.Length - pstrStackItemAt.IndexOf("+<"));
                lstrMethod = lstrMethod.Replace("+<>", "");
                // If no '<' is left after removing "+<>", the method name falls back to the one
                // passed in.
                lstrMethod = lstrMethod.Contains("<") ? lstrMethod : pstrMethodName;
            }
            else if (string.IsNullOrEmpty(pstrMethodName) && pstrStackItemAt.IndexOf('(') > -1)
            {
                // Used for exception-trace text that has no separate method name. For example,
                // "NS.C.M(int x)" splits into class "NS.C" and method "M".
                lstrClass = pstrStackItemAt.Substring(0, pstrStackItemAt.IndexOf('('));
                if (lstrClass.LastIndexOf('.') > -1 && lstrClass.LastIndexOf('.') + 1 < lstrClass.Length)
                {
                    lstrMethod = pstrStackItemAt.Substring(lstrClass.LastIndexOf('.') + 1, lstrClass.Length - lstrClass.LastIndexOf('.') - 1);
                    lstrClass = lstrClass.Substring(0, lstrClass.LastIndexOf('.'));
                }
            }

            if (string.IsNullOrEmpty(lstrClass))
            {
                lstrClass = pstrStackItemAt;
            }

            if (string.IsNullOrEmpty(lstrMethod))
            {
                lstrMethod = pstrMethodName;
            }

            // Keeps only the text between the last '<' and the next '>', for example "c+<Run>b__0"
            // becomes "Run".
            if (lstrMethod.Contains('<') && lstrMethod.Contains('>'))
            {
                lstrMethod = lstrMethod.Substring(lstrMethod.LastIndexOf('<') + 1, lstrMethod.Length - lstrMethod.LastIndexOf('<') - 1);
                lstrMethod = lstrMethod.Substring(0, lstrMethod.IndexOf('>'));
            }

            lstrCallMethod = lstrClass + "." + lstrMethod + "()";

            if (lstrCallMethod.Count(lchrChar => lchrChar == '.') > 1)
            {
                // Cuts at the second-to-last dot, so namespaces are dropped and only
                // "Class.Method()" remains.
                lstrCallMethod = lstrCallMethod.Substring(lstrCallMethod.Substring(0, lstrCallMethod.LastIndexOf('.')).LastIndexOf('.') + 1);
            }

            return lstrCallMethod;
        }

        /// <summary>
        /// Frame 0 is this method and is skipped. The loop also stops before the last frame. A line
        /// number is added only when the frame reports one greater than 0.
        /// </summary>
        public string GetStackTrace()
        {
            string lstrStackTrace = string.Empty;

            StackTrace lfptStackTrace = new StackTrace();
            StackFrame lfptStackFrame;
            string lstrStackMethodClass,lstrStackMethodName, lstrPrevStackItemAt = string.Empty, lstrStackItemAt;

            for (int lintCntr = 1; lintCntr < lfptStackTrace.FrameCount - 1; lintCntr++)
            {
                lfptStackFrame = lfptStackTrace.GetFrame(lintCntr);

                if (IsValidStackMethod(lfptStackFrame))
                {
                    lstrStackMethodClass = lfptStackFrame.GetMethod().DeclaringType.FullName;
                    lstrStackMethodName = lfptStackFrame.GetMethod().Name;

                    // Each entry ends with "\n"; the final Replace collapses any doubled newlines
                    // into one.
                    lstrStackItemAt = ExtractClassAndMethodNameFromDynamicAPI(lstrStackMethodClass, lstrStackMethodName) + (lfptStackFrame.GetFileLineNumber() > 0 ? " at line " + lfptStackFrame.GetFileLineNumber().ToString() : string.Empty) + "\n";

                    if (!lstrStackItemAt.Equals(lstrPrevStackItemAt))
                    {
                        lstrStackTrace = lstrStackTrace + lstrStackItemAt;
                        lstrPrevStackItemAt = lstrStackItemAt;
                    }
                }
            }

            return lstrStackTrace.Replace("\n\n", "\n");
        }

        /// <summary>
        /// Returns the first frame IsValidStackMethod accepts, or an empty string if none
        /// qualifies. LogTrace relies on the empty case to leave out its "at" suffix.
        /// </summary>
        public string GetClassMethodAtTopOfCallStack()
        {
            StackTrace lfptStackTrace = new StackTrace();
            StackFrame lfptStackFrame;
            string lstrStackMethodClass, lstrStackMethodName, lstrStackItemAt = string.Empty;

            if (lfptStackTrace != null)
            {
                for (int lintCntr = 1; lintCntr < lfptStackTrace.FrameCount - 1; lintCntr++)
                {
                    //The method that called this LogTrace method is what we want here...
                    lfptStackFrame = lfptStackTrace.GetFrame(lintCntr);

                    if (IsValidStackMethod(lfptStackFrame))
                    {
                        lstrStackMethodClass = lfptStackFrame.GetMethod().DeclaringType.FullName;
                        lstrStackMethodName = lfptStackFrame.GetMethod().Name;

                        lstrStackItemAt = ExtractClassAndMethodNameFromDynamicAPI(lstrStackMethodClass, lstrStackMethodName);

                        break;
                    }
                }
            }

            return lstrStackItemAt;
        }

        public string EmailSubject()
        {
            string lstrEmailSubject = "Ralrivel Service Applications - MobilePro support request from user ";

            if (MobileProApp.Instance.HasActiveClientProfile())
            {
                // With a profile, the user ID comes from the loaded profile. On the login page it
                // comes from the typed entry. Otherwise the subject ends without a user.
                lstrEmailSubject = lstrEmailSubject + "'" + MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID + "'";
            } else if (MobileProApp.Instance.MainPage is LoginPage)
            {
                // The entry is looked up by its name on the login page, so renaming that element
                // in the page changes what appears here.
                Entry xxamUserIDEntry = ((LoginPage)MobileProApp.Instance.MainPage).FindByName<Entry>("xxamUserIDEntry");

                lstrEmailSubject = lstrEmailSubject + "'" + xxamUserIDEntry.Text + "'";
            }

            return lstrEmailSubject;
        }

        /// <summary>
        /// Takes the same profile-or-login-page choice as EmailSubject. On neither, all three
        /// values stay empty. Any failure, including in the overridable contents method, is
        /// rethrown as a MobileProException.
        /// </summary>
        public string EmailMessageBodyUserInfoSection()
        {
            string lstrUserInfoSection = string.Empty, lstrServerURL = string.Empty, lstrUserID = string.Empty, lstrEmployeeCode = string.Empty;

            try
            {
                if (MobileProApp.Instance.HasActiveClientProfile())
                {
                    lstrServerURL = MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL;
                    lstrUserID = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID;
                    lstrEmployeeCode = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode;
                }
                else if (MobileProApp.Instance.MainPage is LoginPage)
                {
                    Entry xxamRalrivelServerURLEntry = ((LoginPage)MobileProApp.Instance.MainPage).FindByName<Entry>("xxamRalrivelServerURLEntry");
                    Entry xxamUserIDEntry = ((LoginPage)MobileProApp.Instance.MainPage).FindByName<Entry>("xxamUserIDEntry");

                    lstrEmployeeCode = "Login Page - No Employee Code";
                    lstrServerURL = xxamRalrivelServerURLEntry.Text;
                    lstrUserID = xxamUserIDEntry.Text;
                }

                lstrUserInfoSection = EmailMessageBodyUserInfoSectionContents(lstrServerURL, lstrUserID, lstrEmployeeCode);
            }
            catch (Exception e)
            {
                throw new MobileProException("Error Emailing Error Logs.", e);
            }

            return lstrUserInfoSection;
        }

        /// <summary>
        /// Virtual so a derived version can change the section. This one adds the app version,
        /// platform, device model and OS version to the three values passed in.
        /// </summary>
        protected virtual string EmailMessageBodyUserInfoSectionContents(string strServerURLEntry, string strUserIDEntry, string strEmployeeCode)
        {
            return string.Format("MobilePro User Details:\n\nRalrivel Server URL : {0}\nUser ID : {1}\nEmployee Code : {2}\nApp Version Number: {3}\nPlatform: {4}\nDevice Model: {5}\nOS Version Number: {6}", strServerURLEntry, strUserIDEntry, strEmployeeCode, MobileProAppVersion.AppVersion, Device.RuntimePlatform, DeviceInfo.Model, DeviceInfo.VersionString);
        }

        public async Task SendEmail(ErrorInfo pfptErrorInfo, string pstrAttachmentmentFileNamePath = null)
        {
            // Formats the ErrorInfo to text and sends it through the string overload.
            await SendEmail(pfptErrorInfo.ToNicelyFormattedErrorInfo(), pstrAttachmentmentFileNamePath);
        }

        /// <summary>
        /// A connection is opened only with an active profile. The support-address lookup receives
        /// null otherwise. Any failure is rethrown as a MobileProException, and the connection is
        /// disposed in finally as well.
        /// </summary>
        public async Task SendEmail(string pstrErrorMessage, string pstrAttachmentmentFileNamePath = null)
        {
            EmailV10 lfptEmailAPI = new EmailV10();

            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            string lstrCondensedEmailMessageBody = pstrErrorMessage;
            string lstrFileAttachmentName = null;
            bool blnIsEmailBodyTooLong = false;
            string lstrRecipients = null;

            try
            {
                if (MobileProApp.Instance.HasActiveClientProfile())
                {
                    sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                }

                MProApplicationSettingStoreV10 sysSettingStore = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                // For example, a 250000-character text keeps its first 200000 characters as the
                // fallback body. If zipping returns a file name, the body points to the attachment
                // instead. If it returns an empty name, the cut text is sent inline.
                if (pstrErrorMessage.Length > 200000)
                {
                    lstrCondensedEmailMessageBody = pstrErrorMessage.Substring(0, 200000);
                    lstrFileAttachmentName = SysUtils.SysUtilsV10.GetZipEmailBody(pstrErrorMessage, 20000000);
                    if (! string.IsNullOrEmpty(lstrFileAttachmentName))
                    {
                        blnIsEmailBodyTooLong = true;
                    }
                }

                lstrRecipients = sysSettingStore.FetchSupportEmailAddress(sqlMobileProSqliteConnectionV10);

                // Recipients from the setting are split on commas and semicolons and trimmed, so
                // "a;b, c" gives three addresses. An empty setting falls back to a fixed default
                // recipient.
                EmailMessage sysEmailMessage = new EmailMessage()
                {
                    Subject = EmailSubject(),
                    Body = EmailMessageBodyUserInfoSection() + "\n\n" + (blnIsEmailBodyTooLong ? "Please see the attachment" : lstrCondensedEmailMessageBody),
                    To = string.IsNullOrEmpty(lstrRecipients) ? new List<string> { "support@helpdesk.example" } : lstrRecipients.Split(',',';').Select(i => i.Trim()).ToList()
                };

                if (!string.IsNullOrEmpty(lstrFileAttachmentName))
                {
                    sysEmailMessage.Attachments.Add(new EmailAttachment(lstrFileAttachmentName));
                }

                if (! string.IsNullOrEmpty(pstrAttachmentmentFileNamePath))
                {
                    sysEmailMessage.Attachments.Add(new EmailAttachment(pstrAttachmentmentFileNamePath));
                }

                await lfptEmailAPI.ComposeEmailAsync(sysEmailMessage);

                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                // The status appears only after ComposeEmailAsync returns without throwing, and it
                // lists the recipients that were put in the To field.
                MobileProApp.Instance.MainMobileProBasePage.ShowStatusMessage("Email sent to " + (sysEmailMessage.To == null ? string.Empty : string.Join(", ", sysEmailMessage.To)), ErrorSeverity.Info, StatusMessageType.Generic);
            }
            catch (Exception e)
            {
                throw new MobileProException("Error Emailing Error Logs.", e);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// For example, a table whose schema entry names "Customer" with ID 42 gives "Customer 42
        /// was not found."
        /// </summary>
        public virtual string GetRecordNotFoundErrorMessage(string pstrMobileDBSchemaTableName, Object pobjIDOfRecord, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            return GetRecordDescription(pstrMobileDBSchemaTableName, pobjIDOfRecord, psqlMobileProSqliteConnectionV10) + " was not found.";
        }

        /// <summary>
        /// The default text is the table name and the ID. It is replaced by the schema's entity
        /// name when the lookup returns non-blank text. A connection opened here is disposed here;
        /// a passed one is left open. Lookup failures are not caught and reach the caller.
        /// </summary>
        public virtual string GetRecordDescription(string pstrMobileDBSchemaTableName, Object pobjIDOfRecord, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            string lstrDescription = string.Format("{0} {1}", pstrMobileDBSchemaTableName, pobjIDOfRecord), lstrNativeObjectName;

            MobileDBSchemaStoreV10 sysMobileDBSchemaStore = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            try
            {
                sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteConnectionV10 ?? MobileProApp.Instance.OpenSqliteConnection();

                lstrNativeObjectName = sysMobileDBSchemaStore.FetchEntityFromMobileDBSchemaName(sqlMobileProSqliteConnectionV10, pstrMobileDBSchemaTableName);

                if (! string.IsNullOrWhiteSpace(lstrNativeObjectName))
                {
                    lstrDescription = string.Format("{0} {1}", lstrNativeObjectName, pobjIDOfRecord);
                }
            }
            finally
            {
                if (psqlMobileProSqliteConnectionV10 == null)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                }
            }

            return lstrDescription;
        }
    }
}
