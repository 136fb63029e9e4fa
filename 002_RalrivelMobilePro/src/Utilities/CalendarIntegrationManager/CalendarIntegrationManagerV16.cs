/*
 * Connects the app's appointments to the device calendar through the platform
 * ICalendarIntegrationManager obtained from DependencyService. Initialize reads three application
 * settings and checks both calendar permissions, and sets mblnCalendarIntegrationActive from the
 * platform's InitializeCalendar. SyncAppointmentsToCalendar selects the current employee's
 * TimeSheetDetail records modified since the stored sync date. It converts each one into a
 * CalendarAppointmentModelV16 through InertOrUpdateCalendarEvent, then advances the date in the
 * same transaction. The delete methods pass through to the platform service and wrap its failures
 * in MobileProException.
 */
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Dependencies;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.DynamicTable;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Ralrivel.MobilePro.Utilities.CalendarIntegrationManager
{
    public class CalendarIntegrationManagerV16 : CalendarIntegrationManagerV10
    {
        /// <summary>
        /// Every calendar call in this class goes through the service set here, after the base
        /// constructor has run.
        /// </summary>
        public CalendarIntegrationManagerV16() : base()
        {
            mfptICalendarIntegrationManager = DependencyService.Get<ICalendarIntegrationManager>();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, and mblnCalendarIntegrationActive
        /// keeps its previous value until the permission check completes. Integration turns on only
        /// when MobilePro.EnableCalendar is 'yes' in any case, both permissions are granted, a
        /// calendar name is set and InitializeCalendar returns true. An exception leaves the flag
        /// unchanged and shows an error dialog.
        /// </summary>
        public override async void Initialize()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            string strCalendarName;

            try
            {
                MProApplicationSettingStoreV10 fptMProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                string strEnableCalendar = fptMProApplicationSettingStoreV10.FetchApplicationSettingValue(sqlMobileProSqliteConnectionV10, "MobilePro.EnableCalendar");
                strCalendarName = fptMProApplicationSettingStoreV10.FetchApplicationSettingValue(sqlMobileProSqliteConnectionV10, "MobilePro.CalendarName");
                // The reminder offset is parsed before the enable check, so it must be an integer
                // even when the calendar is disabled. The connection stays open across the awaited
                // permission check and is disposed in finally.
                int intCalendarReminderOffsetMins = Int32.Parse(fptMProApplicationSettingStoreV10.FetchApplicationSettingValue(sqlMobileProSqliteConnectionV10, "MobilePro.CalendarReminderOffsetInMins"));

                if (strEnableCalendar.Equals("yes", StringComparison.OrdinalIgnoreCase) && await CalendarPermissionGranted())
                {
                    if (!string.IsNullOrEmpty(strCalendarName))
                    {
                        mblnCalendarIntegrationActive = this.mfptICalendarIntegrationManager.InitializeCalendar(strCalendarName, intCalendarReminderOffsetMins);

                        if (mblnCalendarIntegrationActive)
                        {
                            // Events are fetched only after the platform calendar initialized
                            // successfully.
                            this.mfptICalendarIntegrationManager.GetAllEventsInCalendar();
                        }
                    }
                    else
                    {
                        mblnCalendarIntegrationActive = false;
                    }
                }
                else
                {
                    mblnCalendarIntegrationActive = false;
                }
            }
            catch (Exception lexException)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to initialize Calendar Integration.", lexException, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Only checks CalendarWrite and CalendarRead without requesting them, so no prompt
        /// appears; returns true only when both are Granted.
        /// </summary>
        public override async Task<bool> CalendarPermissionGranted()
        {
            bool blnGranted = false;

            var calendarWritePermissionStatus = await Permissions.CheckStatusAsync<Permissions.CalendarWrite>();
            var calendarReadPermissionStatus = await Permissions.CheckStatusAsync<Permissions.CalendarRead>();
            if (calendarWritePermissionStatus == PermissionStatus.Granted && calendarReadPermissionStatus == PermissionStatus.Granted)
            {
                blnGranted = true;
            }

            return blnGranted;
        }

        /// <summary>
        /// Pushes only appointments modified since the last sync date. The sync date is advanced
        /// inside the same transaction, so it moves forward only when the commit succeeds. An
        /// appointment that fails to convert or send is reported and skipped.
        /// </summary>
        public override void SyncAppointmentsToCalendar()
        {
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            try
            {
                DynamicTableStoreV10 fptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                var profileHelper = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV16>();
                // This date bounds the selection below, which keeps non-history records for the
                // logged-in employee code whose ModifyDate is strictly later. Parameter values
                // follow the order of the names in the clause.
                var lastCalendarSyncDate = profileHelper.GetLastCalendarSyncDate(sqlMobileProSqliteTransactionV10);

                // Add and Update all modified appointment since the last calendar sync date
                List<DynamicTableRecordV10> aflAppointmentDynamicTableRecords = fptDynamicTableStoreV10.FetchMultiple(sqlMobileProSqliteTransactionV10, "TimeSheetDetail", pstrFilterClause: "MOBILEPROISHISTORY = 0 AND EmployeeCode = @EmployeeCode AND ModifyDate > @LastCalendarSyncDate",
                                                                                   parrFilterClauseParameters: new object[] { MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode, lastCalendarSyncDate });

                // If an appointment throws, it is skipped, so one record cannot hold back the rest
                // of the batch or the sync date. The first error is reported after the commit, as
                // logging it opens a transaction of its own.
                Exception lexFirstRecordException = null;
                for (int intDynamicTableRecord = 0; intDynamicTableRecord < aflAppointmentDynamicTableRecords.Count; intDynamicTableRecord++)
                {
                    try
                    {
                        InertOrUpdateCalendarEvent(aflAppointmentDynamicTableRecords[intDynamicTableRecord]);
                    }
                    catch (Exception lexRecordException)
                    {
                        lexFirstRecordException = lexFirstRecordException ?? lexRecordException;
                    }
                }

                // Runs even when some records failed, so a failed record is sent again only if its
                // ModifyDate is later than the new sync date.
                profileHelper.SetLastCalendarSyncDateToCurrentDateTime(sqlMobileProSqliteTransactionV10);
                sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                // Reported only after the commit has succeeded; if the commit throws, the outer
                // catch reports that failure instead.
                if (lexFirstRecordException != null)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to sync an Appointment to Calendar.", lexFirstRecordException, StatusMessageType.Generic);
                }
            }
            catch (Exception lexException)
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);

                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to sync Appointments to Calendar.", lexException, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// Converts one TimeSheetDetail record into a calendar model and passes it to the platform
        /// service's InertOrUpdateEvent. The record ID is used as the model ID and, after
        /// cstrAppointmentIDPrefix, as CustomAppUri.
        /// </summary>
        public override void InertOrUpdateCalendarEvent(DynamicTableRecordV10 pfptAppointmentDynamicTableRecordV10)
        {
            try
            {
                CalendarAppointmentModelV16 CalendarAppointmentModelV16 = MobileProVersionFactory.CreateVersionedObject<CalendarAppointmentModelV16>();
                CalendarAppointmentModelV16.ID = pfptAppointmentDynamicTableRecordV10["ID"].ValueString;
                CalendarAppointmentModelV16.CustomAppUri = cstrAppointmentIDPrefix + pfptAppointmentDynamicTableRecordV10["ID"].ValueString;

                // Title example: IncidentNumber 1234, CustomerName 'Customer A' and ID '77' give
                // '[WO# 1234] Customer A #|#77'. With no incident but ProjectNumber 'P9', the
                // title is '[PRJ# P9] Customer A #|#77', and otherwise it is 'Customer A #|#77'.
                if (pfptAppointmentDynamicTableRecordV10["IncidentNumber"].ValueInt != null)
                {
                    CalendarAppointmentModelV16.Title = "[WO# " + pfptAppointmentDynamicTableRecordV10["IncidentNumber"].ValueInt.ToString() + "] " + pfptAppointmentDynamicTableRecordV10["CustomerName"].ValueString;
                }
                else if (!string.IsNullOrEmpty(pfptAppointmentDynamicTableRecordV10["ProjectNumber"].ValueString))
                {
                    CalendarAppointmentModelV16.Title = "[PRJ# " + pfptAppointmentDynamicTableRecordV10["ProjectNumber"].ValueString + "] " + pfptAppointmentDynamicTableRecordV10["CustomerName"].ValueString;
                }
                else
                {
                    CalendarAppointmentModelV16.Title = pfptAppointmentDynamicTableRecordV10["CustomerName"].ValueString;
                }
                CalendarAppointmentModelV16.Title += " #|#" + pfptAppointmentDynamicTableRecordV10["ID"].ValueString;
                // Notes are appended after a blank line, under a 'Notes:' heading, only when
                // IncidentProblemNotes is not blank.
                CalendarAppointmentModelV16.Description = pfptAppointmentDynamicTableRecordV10["Description"].ValueString + (String.IsNullOrWhiteSpace(pfptAppointmentDynamicTableRecordV10["IncidentProblemNotes"].ValueString) ? "" : "\n\nNotes: \n" + pfptAppointmentDynamicTableRecordV10["IncidentProblemNotes"].ValueString);
                CalendarAppointmentModelV16.Location = pfptAppointmentDynamicTableRecordV10["Location"].ValueString;
                // The cast requires a StartDateTime. A null value makes the nullable cast throw
                // InvalidOperationException, which the catch below wraps.
                CalendarAppointmentModelV16.StartDateTime = (DateTime)pfptAppointmentDynamicTableRecordV10["StartDateTime"].ValueDateTime;

                if (pfptAppointmentDynamicTableRecordV10["EndDateTime"].ValueDateTime != null)
                {
                    CalendarAppointmentModelV16.EndDateTime = (DateTime)pfptAppointmentDynamicTableRecordV10["EndDateTime"].ValueDateTime;

                    // An end at or before the start is replaced by start plus ScheduledDuration
                    // minutes. For example, start 09:00, end 08:30 and duration 45 give 09:45.
                    if (CalendarAppointmentModelV16.EndDateTime <= CalendarAppointmentModelV16.StartDateTime)
                    {
                        CalendarAppointmentModelV16.EndDateTime = CalendarAppointmentModelV16.StartDateTime.AddMinutes(Convert.ToDouble(pfptAppointmentDynamicTableRecordV10["ScheduledDuration"].ValueInt));
                    }
                }
                else
                {
                    // A missing end time gives a one-hour appointment.
                    CalendarAppointmentModelV16.EndDateTime = CalendarAppointmentModelV16.StartDateTime.AddMinutes(60);
                }

                this.mfptICalendarIntegrationManager.InertOrUpdateEvent(CalendarAppointmentModelV16);
            }
            catch (Exception lexException)
            {
                // SyncAppointmentsToCalendar catches this wrapped exception per record; the
                // message names the record ID when a record was passed.
                if (pfptAppointmentDynamicTableRecordV10 != null)
                {
                    throw new MobileProException("Error trying to Insert or Update the Appointment " + pfptAppointmentDynamicTableRecordV10["ID"].ValueString + " from Calendar.", lexException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
                else
                {
                    throw new MobileProException("Error trying to Insert or Update an Appointment in Calendar.", lexException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
            }
        }

        /// <summary>
        /// The transaction is used only on failure, to look up a readable description of the
        /// TimesheetDetail record for the error message. A null or empty ID gets the generic
        /// message.
        /// </summary>
        public override void DeleteCalendarEvent(string pstrAppointmentID, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            string strAppointmentDescription = "Appointment '" + pstrAppointmentID + "'";

            try
            {
                this.mfptICalendarIntegrationManager.DeleteEvent(pstrAppointmentID);
            }
            catch (Exception lexException)
            {
                // The description lookup runs before the ID check, so it is attempted even for an
                // empty ID.
                strAppointmentDescription = ErrorLogger.GetRecordDescription("TimesheetDetail", pstrAppointmentID, psqlMobileProSqliteTransactionV10);

                if (string.IsNullOrEmpty(pstrAppointmentID))
                {
                    throw new MobileProException("Error trying to delete Appointment from Calendar.", lexException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
                else
                {
                    throw new MobileProException("Error trying to delete " + strAppointmentDescription + " from Calendar.", lexException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
            }
        }

        /// <summary>
        /// Removes every event through the platform service; any failure is rethrown as a
        /// MobileProException with the original as inner exception.
        /// </summary>
        public override void DeleteAllCalendarEvents()
        {
            try
            {
                this.mfptICalendarIntegrationManager.DeleteAllEvents();
            }
            catch (Exception lexException)
            {
                throw new MobileProException("Error trying to Delete all Appointments from the Calendar.", lexException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Returns true whether or not Initialize activated the integration.
        /// </summary>
        public override bool ShowCalendarIntegrationMenu()
        {
            return true;
        }
    }
}
