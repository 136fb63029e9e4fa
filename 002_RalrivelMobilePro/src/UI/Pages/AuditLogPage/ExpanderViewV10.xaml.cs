/*
 * Shows one audit log row as an expandable view, bound either to an error log entry or to a
 * deleted-record log entry. A row has a header (ID in a colored frame, title, formatted date) and
 * a detail section that stays hidden until the title is tapped. The two model setters clear each
 * other, so the mblnIsErrorLog and mblnIsDeletedRecordLog flags decide what the tap, copy and
 * email handlers do. LoadData must run before any handler, because every handler reads the loaded
 * model. Each handler does its work only when it starts or joins an app-wide UI event, and it ends
 * that event in finally only if it started it.
 */
using System;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.ErrorLog;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.AuditLogPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpanderViewV10 : ContentView
    {
        /// <summary>
        /// Tracks whether the detail section is shown. It starts false, which matches LoadData
        /// hiding the section.
        /// </summary>
        private bool mblnViewExpanded;
        private ErrorLogModelV10 mfptErrorLogModelV10;
        private DeletedRecordLogModelV23 mfptDeletedRecordLogModelV23;

        private ErrorLogModelV10 ErrorLogModelV10
        {
            get { return mfptErrorLogModelV10; }
            // Clears the deleted-record model, so at most one of the two models is non-null at a
            // time. Both mblnIs flags rely on this.
            set
            {
                mfptErrorLogModelV10 = value;
                mfptDeletedRecordLogModelV23 = null;
            }
        }

        private DeletedRecordLogModelV23 DeletedRecordLogModelV23
        {
            get { return mfptDeletedRecordLogModelV23; }
            // Clears the error model for the same reason: it keeps the two models exclusive.
            set
            {
                mfptDeletedRecordLogModelV23 = value;
                mfptErrorLogModelV10 = null;
            }
        }

        /// <summary>
        /// Both flags come only from the null checks. Before any LoadData call, both are false.
        /// </summary>
        private bool mblnIsErrorLog => ErrorLogModelV10 != null;
        private bool mblnIsDeletedRecordLog => DeletedRecordLogModelV23 != null;

        public ExpanderViewV10()
        {
            InitializeComponent();
        }

        ~ExpanderViewV10()
        {
            mfptErrorLogModelV10 = null;
            mfptDeletedRecordLogModelV23 = null;
        }

        /// <summary>
        /// Fills the row from an error log entry. It must assign the property first, because every
        /// later line and ErrorDetails read it back through the property.
        /// </summary>
        public void LoadData(ErrorLogModelV10 pfptErrorLogModelV10)
        {
            ErrorLogModelV10 = pfptErrorLogModelV10;

            xxamExpanderViewRowIDLabel.Text = ErrorLogModelV10.mintID.ToString();
            xxamErrorDetailSeverityLabel.Text = ErrorLogModelV10.menmErrorSeverity.ToString();

            // Picks the frame color resource by severity; for example, Warning selects
            // "WarningColor". A severity outside these four cases leaves the frame's current color
            // in place.
            switch (ErrorLogModelV10.menmErrorSeverity)
            {
                case ErrorSeverity.Error:
                    xxamExpanderViewRowIDFrame.BackgroundColor =
                        (Color) Application.Current.Resources["ErrorColor"];
                    break;
                case ErrorSeverity.Warning:
                    xxamExpanderViewRowIDFrame.BackgroundColor =
                        (Color) Application.Current.Resources["WarningColor"];
                    break;
                case ErrorSeverity.Info:
                    xxamExpanderViewRowIDFrame.BackgroundColor =
                        (Color) Application.Current.Resources["InfoColor"];
                    break;
                case ErrorSeverity.Verbose:
                    xxamExpanderViewRowIDFrame.BackgroundColor =
                        (Color) Application.Current.Resources["VerboseColor"];
                    break;
            }

            xxamExpanderViewTitleLabel.Text = ErrorLogModelV10.mstrErrorMessage;
            xxamExpanderViewSubTitleLabel.Text = SysUtilsV10.FormatValue(ErrorLogModelV10.mdatCreateDate,
                FieldDataType.DateTime);

            // Has to run after the assignment above, since ErrorDetails reads ErrorLogModelV10
            // rather than taking a parameter.
            xxamErrorDetailTextLabel.Text = ErrorDetails();

            // Every load starts collapsed. mblnViewExpanded is not changed here.
            xxamErrorDetailsContainerStackLayout.IsVisible = false;
        }

        /// <summary>
        /// Fills the row from a deleted-record entry. Assigning through the property clears any
        /// error model loaded before, so later taps no longer treat the row as an error.
        /// </summary>
        public void LoadData(DeletedRecordLogModelV23 pfptDeletedRecordLogModelV23)
        {
            DeletedRecordLogModelV23 = pfptDeletedRecordLogModelV23;

            xxamExpanderViewRowIDLabel.Text = DeletedRecordLogModelV23.mintID.ToString();
            // Deleted records carry no severity, so the label is cleared instead of keeping an
            // earlier value.
            xxamErrorDetailSeverityLabel.Text = null;

            xxamExpanderViewRowIDFrame.BackgroundColor =
                (Color) Application.Current.Resources["BlueButtonColor"];

            // Joins table and record ID with a space; for example, table "Orders" and ID "42" give
            // the title "Orders 42".
            xxamExpanderViewTitleLabel.Text = $"{pfptDeletedRecordLogModelV23.mstrDeletedTable} {pfptDeletedRecordLogModelV23.mstrDeletedRecordID}";
            xxamExpanderViewSubTitleLabel.Text = SysUtilsV10.FormatValue(pfptDeletedRecordLogModelV23.mdatCreateDate,
                FieldDataType.DateTime);

            xxamErrorDetailTextLabel.Text = DeletedRecordDetails(pfptDeletedRecordLogModelV23);

            xxamErrorDetailsContainerStackLayout.IsVisible = false;
        }

        /// <summary>
        /// Builds a six-line "Label: value" text from the given entry. The same text fills the
        /// detail label and is reused for the clipboard and for email.
        /// </summary>
        public string DeletedRecordDetails(DeletedRecordLogModelV23 pfptDeletedRecordLogModelV23)
        {
            return $"Deleted Table: {pfptDeletedRecordLogModelV23.mstrDeletedTable}" +
                   $"\nDeleted Entity: {pfptDeletedRecordLogModelV23.mstrDeletedEntity}" +
                   $"\nDeletion Type: {pfptDeletedRecordLogModelV23.menmRecordDeletionType}" +
                   $"\nDeleted Record ID: {pfptDeletedRecordLogModelV23.mstrDeletedRecordID}" +
                   $"\nCreateDate: {SysUtilsV10.FormatValue(pfptDeletedRecordLogModelV23.mdatCreateDate, FieldDataType.DateTime)}" +
                   $"\nDescription: {pfptDeletedRecordLogModelV23.mstrRecordDescription}";
        }

        /// <summary>
        /// Returns the error message, then the detailed message on its own line only when it is
        /// non-empty, then the exception message. For example, message "A", an empty detailed
        /// message and exception "B" give "A\nB". It is valid only after the error-log LoadData has
        /// set the model.
        /// </summary>
        public string ErrorDetails()
        {
            return $"{ErrorLogModelV10.mstrErrorMessage}\n" +
                   $"{(!string.IsNullOrEmpty(ErrorLogModelV10.mstrDetailedMessage) ? $"{ErrorLogModelV10.mstrDetailedMessage}\n" : string.Empty)}" +
                   ErrorLogModelV10.mstrExceptionMessage;
        }

        /// <summary>
        /// Toggles the detail section. It rotates the arrow to 90 when the section is currently
        /// expanded (collapsing) and to -90 when collapsed, and it waits for the 100 ms animation
        /// first.
        /// </summary>
        public async void OnXxamExpanderViewTitleGrid_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    if (mblnViewExpanded)
                    {
                        await xxamExpanderViewTitleToggleImage.RotateTo(90, 100);
                    }
                    else
                    {
                        await xxamExpanderViewTitleToggleImage.RotateTo(-90, 100);
                    }

                    // The flag flips only after the rotation finishes. If the animation throws,
                    // the expanded state and visibility stay as they were and an error dialog is
                    // shown.
                    mblnViewExpanded = !mblnViewExpanded;

                    xxamErrorDetailsContainerStackLayout.IsVisible = mblnViewExpanded;
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error expanding/collapsing row.", ex,
                        StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Opens the full error dialog for error rows only. The model's fields, including the stack
        /// trace, are copied into a new ErrorInfo for the error page.
        /// </summary>
        public async void OnXxamxxamErrorDetailTextLabel_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    //You can't tap on a deleted record log
                    if (mblnIsErrorLog)
                    {
                        var pfptErrorInfo = new ErrorInfo
                        {
                            menmErrorSeverity = ErrorLogModelV10.menmErrorSeverity,
                            menmErrorType = ErrorLogModelV10.menmErrorType,
                            mstrErrorMessage = ErrorLogModelV10.mstrErrorMessage,
                            mstrDetailedMessage = ErrorLogModelV10.mstrDetailedMessage,
                            mstrExceptionMessage = ErrorLogModelV10.mstrExceptionMessage,
                            mstrStackTrace = ErrorLogModelV10.mstrStackTrace
                        };
                        await MobileProApp.Instance.ErrorPage.ShowErrorDialogue(pfptErrorInfo);
                    }

                    // Do nothing with deleted record log...
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error showing error message details.", ex,
                        StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        public async void OnXxamCopyToClipboardButton_Clicked(object sender, EventArgs args)
        {
            // Records whether a UI event was already running before this handler. If one was, the
            // handler joins it instead of starting its own, and finally leaves ending it to
            // whoever started it.
            var blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress || MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // This ErrorLogV10 instance is used only to build the user-info section that
                    // heads the clipboard text.
                    var pfptErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
                    if (mblnIsErrorLog)
                    {
                        // The clipboard text is the user-info section, a blank line, then the
                        // error formatted by the model itself.
                        await SysUtilsV10.CopyToClipboard($"{pfptErrorLog.EmailMessageBodyUserInfoSection()}" +
                                                          $"\n\n{ErrorLogModelV10.ToNicelyFormattedErrorInfo()}");
                        MobileProApp.Instance.MainMobileProBasePage.ShowStatusMessage(
                            "Error details copied to clipboard", ErrorSeverity.Error, StatusMessageType.Generic);
                    }
                    else if (mblnIsDeletedRecordLog)
                    {
                        // For deleted records, the same user-info header is followed by the
                        // six-line DeletedRecordDetails text.
                        await SysUtilsV10.CopyToClipboard($"{pfptErrorLog.EmailMessageBodyUserInfoSection()}" +
                                                          $"\n\n{DeletedRecordDetails(DeletedRecordLogModelV23)}");
                        MobileProApp.Instance.MainMobileProBasePage.ShowStatusMessage(
                            "Deleted record details copied to clipboard", ErrorSeverity.Error,
                            StatusMessageType.Generic);
                    }
                }
                catch (Exception ex)
                {
                    // Chooses the failure message by which model is loaded. If neither model is
                    // set, the exception produces no dialog.
                    if (mblnIsErrorLog)
                    {
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                            "Error copying error information to the clipboard. Please use the email feature instead if applicable.", 
                            ex, StatusMessageType.Generic);
                    }
                    else if (mblnIsDeletedRecordLog)
                    {
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Info,
                            "Deleted record information to the clipboard.",
                            ex, StatusMessageType.Generic);
                    }
                }
                finally
                {
                    // Ends the UI event only when this handler started it, matching the check at
                    // entry.
                    if (!blnUIEventInProgress)
                        MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Emails the loaded entry, joining or starting a UI event the same way the copy handler
        /// does.
        /// </summary>
        public async void OnXxamEmailButton_Clicked(object sender, EventArgs args)
        {
            var blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress || MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    var pfptErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
                    if (mblnIsErrorLog)
                    {
                        // An error entry is sent as an ErrorInfo rebuilt from the model's fields.
                        await pfptErrorLog.SendEmail(new ErrorInfo
                        {
                            menmErrorSeverity = ErrorLogModelV10.menmErrorSeverity,
                            mstrErrorMessage = ErrorLogModelV10.mstrErrorMessage,
                            mstrDetailedMessage = ErrorLogModelV10.mstrDetailedMessage,
                            mstrExceptionMessage = ErrorLogModelV10.mstrExceptionMessage,
                            menmErrorType = ErrorLogModelV10.menmErrorType,
                            mstrStackTrace = ErrorLogModelV10.mstrStackTrace
                        }, null);
                    }
                    else if (DeletedRecordLogModelV23 != null)
                    {
                        // A deleted-record entry is sent as its six-line detail text. This branch
                        // tests the model directly, which is the same check as
                        // mblnIsDeletedRecordLog.
                        await pfptErrorLog.SendEmail(DeletedRecordDetails(DeletedRecordLogModelV23), null);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Sending Email.", ex,
                        StatusMessageType.Generic);
                }
                finally
                {
                    // As in the copy handler, an event that was already running before this
                    // handler stays open for its owner to end.
                    if (!blnUIEventInProgress)
                        MobileProApp.Instance.EndUIEvent();
                }
            }
        }
    }
}
