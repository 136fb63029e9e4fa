/*
 * Carries error and status details and routes logging, error dialogues, status display and
 * error-log cleanup to ErrorLogV10. ErrorInfo holds one error's messages, severity, type and UTC
 * creation time, and renders them as a compact trace line or a multi-section report. Each static
 * ErrorLogger method builds a fresh ErrorLogV10 through MobileProVersionFactory. The shorter
 * overloads fill in an empty detail string or a null exception, so every LogError call ends in one
 * method and every ShowErrorDialogue call in another. StatusInfo bundles the values that
 * ShowStatus passes on.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities.ErrorLog;

namespace Ralrivel.MobilePro.Utilities
{
    public class ErrorInfo
    {
        public string mstrErrorMessage;
        public string mstrDetailedMessage;
        public string mstrExceptionMessage;
        public string mstrStackTrace;
        public ErrorSeverity menmErrorSeverity;
        public StatusMessageType menmErrorType;
        /// <summary>
        /// Set when the instance is created, not when it is logged or shown, so reports show the
        /// construction time in UTC.
        /// </summary>
        public DateTime mdatCreateDate = DateTime.UtcNow;

        /// <summary>
        /// Builds trace text from the upper-cased severity and type names joined by hyphens, then
        /// the message. DETAILS and EXCEPTION sections are added only when they are not blank. For
        /// Info, Generic and "Saved" with no details, it reads "INFO-GENERIC-Saved".
        /// </summary>
        public string TraceErrorMessage
        {
            get
            {
                return $"{this.menmErrorSeverity.ToString("g").ToUpperInvariant()}-{this.menmErrorType.ToString("g").ToUpperInvariant()}-{this.mstrErrorMessage}{(!String.IsNullOrWhiteSpace(this.mstrDetailedMessage) ? ".\nDETAILS:\n" + this.mstrDetailedMessage : String.Empty)}{(!String.IsNullOrWhiteSpace(this.mstrExceptionMessage) ? ".\nEXCEPTION:\n" + this.mstrExceptionMessage : String.Empty)}";
            }
        }

        /// <summary>
        /// Formats this instance's fields through the static overload, so both produce identical
        /// text for the same values.
        /// </summary>
        public string ToNicelyFormattedErrorInfo()
        {
            return ToNicelyFormattedErrorInfo(this.mstrErrorMessage, this.mstrDetailedMessage, this.mstrExceptionMessage, this.mstrStackTrace, this.menmErrorSeverity, this.menmErrorType, this.mdatCreateDate);
        }

        /// <summary>
        /// Builds header lines followed by blank-line-separated sections, and skips each section
        /// whose text is null or whitespace. Messages are trimmed at the end and get a period if
        /// needed; the stack trace never gets one.
        /// </summary>
        public static string ToNicelyFormattedErrorInfo(string pstrErrorMessage, string pstrDetailedMessage, string pstrExceptionMessage, string pstrStackTrace, ErrorSeverity penmErrorSeverity, StatusMessageType penmErrorType, DateTime pdatCreateDate)
        {
            // The date is printed as given, followed by a literal UTC suffix, with no conversion.
            // In a custom format, / and : are replaced by the current culture's date and time
            // separators.
            return $"Error Severity: {penmErrorSeverity.ToString("g")}" +
                $"\nError Type: {penmErrorType.ToString("g")}" +
                $"\nError Date: {pdatCreateDate.ToString("yyyy/MM/dd HH:mm")}UTC" +
                $"\n\n{penmErrorSeverity.ToString("g").ToUpperInvariant()}:\n\n{(!String.IsNullOrWhiteSpace(pstrErrorMessage) ? pstrErrorMessage.TrimEnd() + PeriodIfNeed(pstrErrorMessage.TrimEnd()) : String.Empty)}" +
                $"{(!String.IsNullOrWhiteSpace(pstrDetailedMessage) ? $"\n\nDETAILS:\n\n" + pstrDetailedMessage.TrimEnd() + PeriodIfNeed(pstrDetailedMessage.TrimEnd()) : String.Empty)}" +
                $"{(!String.IsNullOrWhiteSpace(pstrExceptionMessage) ? "\n\nEXCEPTION:\n\n" + pstrExceptionMessage.TrimEnd() + PeriodIfNeed(pstrExceptionMessage.TrimEnd()) : String.Empty)}" +
                $"{(!String.IsNullOrWhiteSpace(pstrStackTrace) ? "\n\nSTACK TRACE:\n\n" + pstrStackTrace.TrimEnd() : String.Empty)}";
        }

        /// <summary>
        /// Returns "" for blank input or text already ending in a period or newline, otherwise ".".
        /// So "Saved" becomes "Saved." and "Done." stays as it is.
        /// </summary>
        private static string PeriodIfNeed(string pstrMessage)
        {
            if (String.IsNullOrWhiteSpace(pstrMessage) 
                || new string[] { ".", "\n" }.Any(x => pstrMessage.EndsWith(x)))
            {
                return String.Empty;
            }
            return ".";
        }
    }

    /// <summary>
    /// Value type, so a default instance has a null message. ShowStatus fills one with an object
    /// initializer instead of this constructor, with the same result.
    /// </summary>
    public struct StatusInfo
    {
        public string mstrStatusMessage;
        public ErrorSeverity menmStatusSeverity;
        public StatusMessageType menmStatusType;

        public StatusInfo(string pstrStatusMessage, ErrorSeverity penmStatusSeverity, StatusMessageType penmStatusType)
        {
            this.mstrStatusMessage = pstrStatusMessage;
            this.menmStatusSeverity = penmStatusSeverity;
            this.menmStatusType = penmStatusType;
        }
    }
    public class ErrorLogger
    {
        public static void LogTraceExecutingMethod()
        {
        }

        public static void LogTraceEnterMethod()
        {
        }

        public static void LogTraceExitMethod()
        {
        }

        /// <summary>
        /// Always logs at Verbose severity and passes null as the third argument of
        /// ErrorLogV10.LogTrace.
        /// </summary>
        public static void LogTrace(string pstrErrorMessage)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            objErrorLog.LogTrace(pstrErrorMessage, ErrorSeverity.Verbose, null);
        }

        /// <summary>
        /// Fullest LogError overload, which the others call into. The optional transaction is
        /// forwarded unchanged, as null when omitted.
        /// </summary>
        public static void LogError(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, System.Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            objErrorLog.LogError(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType, psqlMobileProSqliteTransactionV10);
        }

        /// <summary>
        /// Supplies an empty detail string. The exception may be omitted, in which case it is
        /// forwarded as null.
        /// </summary>
        public static void LogError(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, System.Exception psysException = null, StatusMessageType penmErrorType = StatusMessageType.Generic, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            LogError(penmErrorSeverity, pstrErrorMessage, string.Empty, psysException, penmErrorType, psqlMobileProSqliteTransactionV10);
        }

        /// <summary>
        /// Chosen when the third argument is a string, because a string cannot bind to the
        /// Exception parameter of the previous overload. Forwards a null exception.
        /// </summary>
        public static void LogError(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, StatusMessageType penmErrorType = StatusMessageType.Generic, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            LogError(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, null, penmErrorType, psqlMobileProSqliteTransactionV10);
        }

        public static void LogError(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, StatusMessageType penmErrorType = StatusMessageType.Generic, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            LogError(penmErrorSeverity, pstrErrorMessage, string.Empty, null, penmErrorType, psqlMobileProSqliteTransactionV10);
        }

        /// <summary>
        /// The only overload that exposes pblnShowConnectionErrors; every shorter ShowErrorDialogue
        /// overload passes false.
        /// </summary>
        public static void ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, System.Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic, bool pblnShowConnectionErrors = false)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            objErrorLog.ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType, pblnShowConnectionErrors);
        }

        /// <summary>
        /// Returns the ErrorInfo built by ErrorLogV10. This wrapper only hands it back.
        /// </summary>
        public static ErrorInfo CreateErrorInfo(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, System.Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            return objErrorLog.CreateErrorInfo(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, psysException, penmErrorType);
        }

        public static void ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, System.Exception psysException, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, string.Empty, psysException, penmErrorType, false);
        }

        public static void ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, string pstrDetailedMessage, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, pstrDetailedMessage, null, penmErrorType, false);
        }

        public static void ShowErrorDialogue(ErrorSeverity penmErrorSeverity, string pstrErrorMessage, StatusMessageType penmErrorType = StatusMessageType.Generic)
        {
            ShowErrorDialogue(penmErrorSeverity, pstrErrorMessage, string.Empty, null, penmErrorType, false);
        }

        /// <summary>
        /// Packs the three values into a StatusInfo and hands it over. Severity defaults to Info
        /// and type to Generic.
        /// </summary>
        public static void ShowStatus(string pstrStatusMessage, ErrorSeverity penmStatusSeverity = ErrorSeverity.Info, StatusMessageType penmStatusType = StatusMessageType.Generic)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            StatusInfo objStatusInfo = new StatusInfo
            {
                mstrStatusMessage = pstrStatusMessage,
                menmStatusSeverity = penmStatusSeverity,
                menmStatusType = penmStatusType
            };

            objErrorLog.ShowStatus(objStatusInfo);
        }

        /// <summary>
        /// Calls IsConnectionErrorRecursive, just as IsServerSQLTimeout calls
        /// IsServerSQLTimeoutRecursive, whereas IsWebException calls a method without that suffix.
        /// </summary>
        public static bool IsConnectionError(System.Exception psysException)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            return objErrorLog.IsConnectionErrorRecursive(psysException);
        }

        public static bool IsWebException(System.Exception psysException)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            return objErrorLog.IsWebException(psysException);
        }

        public static bool IsServerSQLTimeout(System.Exception psysException)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            return objErrorLog.IsServerSQLTimeoutRecursive(psysException);
        }

        public static void DeleteErrorLogs(int pintDaysToKeepIntoPast)
        {
            try
            {
                var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
                objErrorLog.DeleteErrorAndDeletedRecordsLogs(pintDaysToKeepIntoPast);
            }
            catch (System.Exception objException)
            {
                throw new MobileProException("Error deleting Error Logs", objException, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Unlike DeleteErrorLogs, this does not wrap exceptions; they reach the caller as thrown.
        /// </summary>
        public static void DeleteAllErrorLogs()
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            objErrorLog.DeleteAllErrorLogs();
        }

        /// <summary>
        /// Forwards the table name and record id. When no connection is given, null is passed on.
        /// </summary>
        public static string GetRecordDescription(string pstrMobileDBSchemaTableName, object pobjIDOfRecord, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            var objErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            return objErrorLog.GetRecordDescription(pstrMobileDBSchemaTableName, pobjIDOfRecord, psqlMobileProSqliteConnectionV10);
        }
    }
}
