using System;

namespace Ralrivel.MobilePro.Utilities
{
    /// <summary>
    /// The app's own exception. Besides the message it carries a detailed message, the severity and
    /// type the error log records, and how the error dialogue shows the message
    /// (MobileProExceptionDisplayType): ErrorLogV10 reads ErrorSeverity, DetailedMessage and
    /// ExceptionMessageDisplayType when it builds the message the user sees.
    /// </summary>
    public class MobileProException : Exception
    {
        #region properties
        /// <summary>
        /// Extra text shown under DETAILS in the error log and error e-mails; empty when not given.
        /// </summary>
        public string DetailedMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Severity of the error; Error unless the thrower gives another.
        /// </summary>
        public ErrorSeverity ErrorSeverity { get; private set; } = ErrorSeverity.Error;

        /// <summary>
        /// Kind of operation the error came from.
        /// </summary>
        public StatusMessageType StatusMessageType { get; private set; } = StatusMessageType.Generic;

        /// <summary>
        /// DEFAULT lets the error dialogue look for a deeper message in the inner exceptions;
        /// DISPLAY shows this message; DISPLAYEXCLUSIVELY shows this message alone.
        /// </summary>
        public MobileProExceptionDisplayType ExceptionMessageDisplayType { get; private set; } = MobileProExceptionDisplayType.DEFAULT;
        #endregion

        #region constructors
        public MobileProException(string pstrMessage, StatusMessageType penmStatusMessageType = StatusMessageType.Generic, MobileProExceptionDisplayType penmDisplayType = MobileProExceptionDisplayType.DEFAULT)
            : this(pstrMessage, string.Empty, null, ErrorSeverity.Error, penmStatusMessageType, penmDisplayType)
        {
        }

        public MobileProException(string pstrMessage, ErrorSeverity penmErrorSeverity, StatusMessageType penmStatusMessageType = StatusMessageType.Generic, MobileProExceptionDisplayType penmDisplayType = MobileProExceptionDisplayType.DEFAULT)
            : this(pstrMessage, string.Empty, null, penmErrorSeverity, penmStatusMessageType, penmDisplayType)
        {
        }

        public MobileProException(string pstrMessage, Exception psysInnerException, StatusMessageType penmStatusMessageType = StatusMessageType.Generic, MobileProExceptionDisplayType penmDisplayType = MobileProExceptionDisplayType.DEFAULT)
            : this(pstrMessage, string.Empty, psysInnerException, ErrorSeverity.Error, penmStatusMessageType, penmDisplayType)
        {
        }

        public MobileProException(string pstrMessage, string pstrDetailedMessage, StatusMessageType penmStatusMessageType = StatusMessageType.Generic, MobileProExceptionDisplayType penmDisplayType = MobileProExceptionDisplayType.DEFAULT)
            : this(pstrMessage, pstrDetailedMessage, null, ErrorSeverity.Error, penmStatusMessageType, penmDisplayType)
        {
        }

        public MobileProException(string pstrMessage, string pstrDetailedMessage, ErrorSeverity penmErrorSeverity, StatusMessageType penmStatusMessageType = StatusMessageType.Generic, MobileProExceptionDisplayType penmDisplayType = MobileProExceptionDisplayType.DEFAULT)
            : this(pstrMessage, pstrDetailedMessage, null, penmErrorSeverity, penmStatusMessageType, penmDisplayType)
        {
        }

        public MobileProException(string pstrMessage, string pstrDetailedMessage, Exception psysInnerException, StatusMessageType penmStatusMessageType = StatusMessageType.Generic, MobileProExceptionDisplayType penmDisplayType = MobileProExceptionDisplayType.DEFAULT)
            : this(pstrMessage, pstrDetailedMessage, psysInnerException, ErrorSeverity.Error, penmStatusMessageType, penmDisplayType)
        {
        }

        public MobileProException(string pstrMessage, string pstrDetailedMessage, Exception psysInnerException, ErrorSeverity penmErrorSeverity, StatusMessageType penmStatusMessageType, MobileProExceptionDisplayType penmDisplayType)
            : base(pstrMessage, psysInnerException)
        {
            this.DetailedMessage = pstrDetailedMessage ?? string.Empty;
            this.ErrorSeverity = penmErrorSeverity;
            this.StatusMessageType = penmStatusMessageType;
            this.ExceptionMessageDisplayType = penmDisplayType;
        }
        #endregion
    }
}
