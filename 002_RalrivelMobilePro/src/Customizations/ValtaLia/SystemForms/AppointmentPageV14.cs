/*
 * Adds business rules to the appointment page it extends. A save first runs a fixed sequence of
 * validations, and the first rule that fails throws MobileProException, so the base save is never
 * reached. Deleting is blocked while the linked timesheet is in any status other than 'Entered' or
 * 'Rejected'. Several rules look up data in the local SQLite tables Timesheet, ProjectTask and
 * Employee. Each opens its own connection and closes it in a finally block or a using block. Most
 * rules skip themselves when their fields are missing from the form or empty.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Ralrivel.MobilePro.UI.SystemPages.AppointmentPage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Microsoft.Data.Sqlite;

namespace Ralrivel.MobilePro.Customizations.ValtaLia.SystemForms
{
    class AppointmentPageV14 : Ralrivel.MobilePro.UI.SystemPages.AppointmentPage.AppointmentPageV14
    {
        /// <summary>
        /// ValidateForm throws synchronously, so a failing rule surfaces from this call itself
        /// rather than from the returned Task, and nothing is saved.
        /// </summary>
        protected override Task SavePageData()
        {
            this.ValidateForm();
            return base.SavePageData();
        }

        /// <summary>
        /// The timesheet number stays 0 when the field is absent or empty, and in that case no
        /// query runs and the delete goes ahead.
        /// </summary>
        protected override void DeleteRecord()
        {
            MobileProSqliteConnectionV10 connection = null;
            string commandText;

            int invalidTimesheetCount = 0;
            int timesheetNumber = 0;

            #region Appointments can no longer be deleted unless the timesheet to which they are attached is in 'Entered' or 'Rejected' status.

            if (this.FormFieldExists("TimesheetNumber") && !this.GetFormFieldView("TimesheetNumber").IsValueNull())
            {
                // The null check just before this line is what makes reading .Value on the
                // nullable ValueInt valid.
                timesheetNumber = this.GetFormFieldView("TimesheetNumber").ValueInt.Value;
            }

            // Only a positive timesheet number triggers the lookup; 0 or a negative number skips
            // it.
            if (timesheetNumber > 0)
            {
                // Counts the linked timesheet only if its status is outside the allowed pair, so a
                // 'Submitted' timesheet yields 1 and an 'Entered' one yields 0.
                commandText = @"select count(*) from Timesheet where TimesheetNumber = @TimesheetNumber and Status not in ('Entered', 'Rejected')";
                try
                {
                    connection = MobileProApp.Instance.OpenSqliteConnection();

                    invalidTimesheetCount = connection.ExecuteScalar<int>(commandText, new object[] { timesheetNumber });
                }
                finally { MobileProSqliteConnectionV10.Dispose(connection); }
            }

            if (invalidTimesheetCount > 0)
            {
                throw new MobileProException("Appointments cannot be deleted unless the timesheet to which they are attached is in the 'Entered' or 'Rejected' state", StatusMessageType.Generic);
            }

            #endregion
            // Reached only when no blocking timesheet was found.
            base.DeleteRecord();
        }

        /// <summary>
        /// The checks run in this order and stop at the first exception, so the user sees one
        /// message per save attempt and later rules are not evaluated.
        /// </summary>
        private void ValidateForm()
        {
            this.ValidateZeroDuration();
            this.ValidateIncidentNumberOrProjectTaskID();
            this.ValidateAddToSubmittedTimesheetCount();
            this.ValidateBankedWithdrawalPayCode();
            this.ValidateChangesOnTimesheetStatus();
            this.ValidateProjectTaskCostCode();
            this.ValidateQuoteRequired();
            this.ValidateShiftPayCode();
            this.ValidateShiftPayCode();
            this.ValidateAppointmentCompleted();
        }

        #region Validations

        /// <summary>
        /// The rule fires only for a non-null hour value equal to 0; a missing or empty field
        /// passes.
        /// </summary>
        private void ValidateZeroDuration()
        {
            if (this.FormFieldExists("LaborHours") && !this.GetFormFieldView("LaborHours").IsValueNull())
            {
                if (this.GetFormFieldView("LaborHours").ValueInt == 0)
                {
                    throw new MobileProException("Zero duration appointments are not allowed.", StatusMessageType.Generic);
                }
            }
        }

        /// <summary>
        /// Throws only when both fields exist on the form and both are empty. If either field is
        /// absent from the form, the rule passes.
        /// </summary>
        private void ValidateIncidentNumberOrProjectTaskID()
        {
            // One of the incident number or project task ID must be set:

            if (this.FormFieldExists("IncidentNumber") && this.GetFormFieldView("IncidentNumber").IsValueNull() &&
                this.FormFieldExists("ProjectTaskID") && this.GetFormFieldView("ProjectTaskID").IsValueNull())
            {
                throw new MobileProException("Either Work Order # or Project Task must be selected when creating an appointment.", StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Runs only in ADD mode. The employee comes from the form field, or from the logged-in
        /// user's profile when that field is missing, null or empty.
        /// </summary>
        public void ValidateAddToSubmittedTimesheetCount()
        {
            MobileProSqliteConnectionV10 connection = null;
            string commandText;
            string employeeCode = string.Empty;
            int invalidTimesheetCount = 0;

            // Prevent adding appointments where they would be added to a submitted timesheet:

            if (this.mfptCenterPageConfigV10.Mode == MODE.ADD)
            {
                if (this.FormFieldExists("EmployeeCode") && !this.GetFormFieldView("EmployeeCode").IsValueNull())
                {
                    employeeCode = this.GetFormFieldView("EmployeeCode").ValueString;
                }

                if (string.IsNullOrEmpty(employeeCode))
                {
                    employeeCode = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode;
                }

                // Check only against the start date of the appointment as the end date will not be saved until the user closes the appointment:

                if (!this.GetFormFieldView("StartDatetime").IsValueNull())
                {
                    // .Date drops the time of day, so a start of 14:30 becomes midnight of the
                    // same day, and that value feeds both date parameters.
                    DateTime appointmentStartFromDate = this.GetFormFieldView("StartDatetime").ValueDateTime.Value.Date;

                    // A submitted or approved timesheet matches when the appointment day falls
                    // between StartDate and EndDate with the end day included, because EndDate is
                    // moved forward one day and then compared with >. For example, an appointment
                    // on a timesheet's last day D matches, since D plus one day is greater than D.
                    commandText = @"select count(*) from Timesheet where EmployeeCode = @EmployeeCode and (Status = 'Submitted' or IsApproved = 1) and StartDate <= datetime(@StartDatetimeFrom) and datetime(EndDate, '+1 days') > datetime(@StartDatetimeEnd)";

                    try
                    {
                        connection = MobileProApp.Instance.OpenSqliteConnection();

                        // Three values are given for the three placeholders in the order they
                        // appear; both date placeholders get the same midnight start date.
                        invalidTimesheetCount = connection.ExecuteScalar<int>(commandText, new object[]
                                { employeeCode, appointmentStartFromDate, appointmentStartFromDate});
                    }
                    finally { MobileProSqliteConnectionV10.Dispose(connection); }
                }

                // If the start date is empty, the count stays 0 and no error is raised.
                if (invalidTimesheetCount > 0)
                {
                    throw new MobileProException("Appointments cannot be added for submitted/approved timesheets", StatusMessageType.Generic);
                }

            }
        }

        /// <summary>
        /// Applies only when both the pay code and the project task are set and the pay code is not
        /// BANKW, compared without regard to case. The count tells whether the task is marked as a
        /// banked-hours task. For example, pay code REG on such a task gives a count of 1, and the
        /// rule throws.
        /// </summary>
        private void ValidateBankedWithdrawalPayCode()
        {
            MobileProSqliteConnectionV10 connection = null;
            string commandText;

            int isBankedWithdrawalTaskCodeChanged = 0;

            #region A withdrawal must have a pay code of Bankw

            if (this.FormFieldExists("PayCode") && !this.GetFormFieldView("PayCode").IsValueNull() &&
                this.FormFieldExists("ProjectTaskID") && !this.GetFormFieldView("ProjectTaskID").IsValueNull() &&
                this.GetFormFieldView("PayCode").ValueString.ToUpper() != "BANKW")
            {
                commandText = @"select count(*) from ProjectTask where ID = @ProjectTaskID and UDF_IsBankedHoursTask = 1";
                try
                {
                    connection = MobileProApp.Instance.OpenSqliteConnection();

                    // The task ID is read from the field as a string for the query parameter.
                    isBankedWithdrawalTaskCodeChanged = connection.ExecuteScalar<int>(commandText, new object[] { this.GetFormFieldView("ProjectTaskID").ValueString });
                }
                finally { MobileProSqliteConnectionV10.Dispose(connection); }

                if (isBankedWithdrawalTaskCodeChanged > 0)
                {
                    throw new MobileProException("Pay code must be set to 'BANKW' for banked hours withdrawals.", StatusMessageType.Generic);
                }
            }
            #endregion
        }

        /// <summary>
        /// The task's cost code must be LABOR, compared without regard to case. If the lookup
        /// yields null, the ?. operator avoids a call on null, and null is not equal to "LABOR", so
        /// the rule throws.
        /// </summary>
        private void ValidateProjectTaskCostCode()
        {
            MobileProSqliteConnectionV10 connection = null;
            string commandText;

            #region Appointments can only be added for items/task codes with a cost code of 'Labor'

            if (this.FormFieldExists("ProjectTaskID") && !this.GetFormFieldView("ProjectTaskID").IsValueNull())
            {
                commandText = @"select CostCode from ProjectTask where ID = @ProjectTaskID";

                try
                {
                    connection = MobileProApp.Instance.OpenSqliteConnection();

                    if (connection.ExecuteScalar<string>(commandText, new object[] { this.GetFormFieldView("ProjectTaskID").ValueString })?.ToUpper() != "LABOR")
                    {
                        // The throw happens inside the try block, so the finally block still
                        // disposes the connection.
                        throw new MobileProException("Appointments can only be added for budget items/project tasks with a cost code of 'Labor'", StatusMessageType.Generic);
                    }
                }
                finally { MobileProSqliteConnectionV10.Dispose(connection); }
            }
            #endregion
        }

        /// <summary>
        /// Fires only when the quote-required field exists and is null or empty while tech notes
        /// exist and hold text. If there are no tech notes, or the tech-notes field is absent, the
        /// rule passes.
        /// </summary>
        private void ValidateQuoteRequired()
        {
            if (this.FormFieldExists("UDF_QuoteRequired"))
            {
                if (this.GetFormFieldView("UDF_QuoteRequired").IsValueNull() || this.GetFormFieldView("UDF_QuoteRequired").ValueString == string.Empty)
                {
                    if (this.FormFieldExists("UDF_TechNotes") && !this.GetFormFieldView("UDF_TechNotes").IsValueNull() && this.GetFormFieldView("UDF_TechNotes").ValueString != string.Empty)
                    {
                        throw new MobileProException("If Tech Notes are entered, 'Quote Required ?' must be answered either Yes or No", StatusMessageType.Generic);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only in MODIFY mode. If any modified field other than the solution notes or tech
        /// notes has changed, it looks up the appointment's timesheet and rejects the save unless
        /// that timesheet is 'Entered' or 'Rejected'.
        /// </summary>
        private void ValidateChangesOnTimesheetStatus()
        {
            MobileProSqliteConnectionV10 connection = null;
            string commandText;
            int invalidTimesheetCount = 0;
            int timesheetNumber = 0;

            bool checkTimesheetStatus = false;

            // Allow only closeout notes changes when the timesheet for this appointment is not entered or rejected.
            // Since the check is only if anything changed, the whole code only executes on modify/close mode (which is the same for this page):

            if (this.mfptCenterPageConfigV10.Mode == MODE.MODIFY)
            {
                // Check if anything is changed on this appointment validations only then proceed:

                foreach (FormFieldViewV10 formFieldView in this.mdicFormFieldViewV10s.Values)
                {
                    // Field names are upper-cased before comparing, so the two notes fields are
                    // excluded whatever their casing. A change to any other field sets the flag.
                    if (formFieldView.IsModified && formFieldView.mstrFieldName.ToUpper() != "UDF_APPOINTMENTSOLUTIONNOTES" && formFieldView.mstrFieldName.ToUpper() != "UDF_TECHNOTES")
                    {
                        checkTimesheetStatus = true;
                    }
                }

                if (checkTimesheetStatus)
                {
                    if (this.FormFieldExists("TimesheetNumber") && !this.GetFormFieldView("TimesheetNumber").IsValueNull())
                    {
                        timesheetNumber = this.GetFormFieldView("TimesheetNumber").ValueInt.Value;
                    }

                    // As in DeleteRecord, a missing, empty or non-positive timesheet number skips
                    // the status lookup.
                    if (timesheetNumber > 0)
                    {
                        commandText = @"select count(*) from Timesheet where TimesheetNumber = @TimesheetNumber and Status not in ('Entered', 'Rejected')";
                        try
                        {
                            connection = MobileProApp.Instance.OpenSqliteConnection();

                            invalidTimesheetCount = connection.ExecuteScalar<int>(commandText, new object[] { timesheetNumber });
                        }
                        finally { MobileProSqliteConnectionV10.Dispose(connection); }

                        if (invalidTimesheetCount > 0)
                        {
                            throw new MobileProException("Only internal notes or solution notes fields may be modified on appointments attached to timesheets with statuses other than 'Entered' or 'Rejected'", StatusMessageType.Generic);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the employee may use the chosen shift code and pay code. The codes
        /// default to empty strings, so the ToUpper calls below are made on a string even when a
        /// field is missing. The employee code falls back to the user profile.
        /// </summary>
        private void ValidateShiftPayCode()
        {
            string commandText;

            // Check resource settings against Standby and other pay codes/shift codes

            string shiftCode = string.Empty,
                   payCode = string.Empty,
                   employeeCode = string.Empty;

            bool showStandbyPayCode = false,
                 showVPCBRPayCode = false,
                 showBERPayCode = false,
                 showSICKPayCode = false,
                 showPDPERPayCode = false;

            #region Initialize the local variables:
            if (this.FormFieldExists("UDF_ShiftCode") && !this.GetFormFieldView("UDF_ShiftCode").IsValueNull())
            {
                shiftCode = this.GetFormFieldView("UDF_ShiftCode").ValueString;
            }
            if (this.FormFieldExists("PayCode") && !this.GetFormFieldView("PayCode").IsValueNull())
            {
                payCode = this.GetFormFieldView("PayCode").ValueString;
            }
            if (this.FormFieldExists("EmployeeCode") && !this.GetFormFieldView("EmployeeCode").IsValueNull())
            {
                employeeCode = this.GetFormFieldView("EmployeeCode").ValueString;
            }

            if (string.IsNullOrEmpty(employeeCode))
            {
                employeeCode = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode;
            }
            #endregion

            #region Check the parameters against the employee:
            // We need to check the employee table and fetch data from their profile for item shift code check.
            if (!string.IsNullOrEmpty(employeeCode))
            {
                commandText = @"select * from Employee where EmployeeCode = @EmployeeCode";

                // The nested using blocks dispose the reader before its connection.
                using (MobileProSqliteConnectionV10 connection = MobileProApp.Instance.OpenSqliteConnection())
                {
                    using (SqliteDataReader sqlDataReader = connection.ExecuteDataReader(commandText, new object[] { employeeCode }))
                    {
                        // Only the first matching Employee row is read. If no employee row is
                        // found, every flag stays false, and any restricted code below is
                        // rejected.
                        if (sqlDataReader.Read())
                        {
                            showStandbyPayCode = Convert.ToBoolean(sqlDataReader["UDF_ShowStandbyPayCode"]);
                            showVPCBRPayCode = Convert.ToBoolean(sqlDataReader["UDF_ShowVPCBRPayCode"]);
                            showBERPayCode = Convert.ToBoolean(sqlDataReader["UDF_ShowBERPayCode"]);
                            showSICKPayCode = Convert.ToBoolean(sqlDataReader["UDF_ShowSICKPayCode"]);
                            showPDPERPayCode = Convert.ToBoolean(sqlDataReader["UDF_ShowPDPERPayCode"]);
                        }
                    }
                }
            }
            #endregion

            // Validate based on resource ^ employee specific settings:

            // Based on shift code entered throw the resource based error if it is not met to the criteria:

            if (shiftCode.ToUpper() == "STANDBY" && payCode.ToUpper() == "STANDBY" && showStandbyPayCode == false)
            {
                // The STANDBY rule needs both the shift code and the pay code to be STANDBY. Pay
                // code STANDBY with shift code DAY does not reach this throw, though
                // ValidateAppointmentCompleted handles that mix when the appointment is closed.
                throw new MobileProException("This resource does not have the Show Standby PayCode flag set, cannot select STANDBY for Shift or Pay Code dropdowns", StatusMessageType.Generic);
            }
            // The remaining rules look only at the pay code, compared without regard to case,
            // against the matching employee flag.
            if (payCode.ToUpper() == "VPCBR" && showVPCBRPayCode == false)
            {
                throw new MobileProException("This resource does not have the Show VPCBR PayCode flag set, cannot select VPCBR in the Pay Code dropdown", StatusMessageType.Generic);
            }
            if (payCode.ToUpper() == "BER" && showBERPayCode == false)
            {
                throw new MobileProException("This resource does not have the Show BER PayCode flag set, cannot select BER in the Pay Code dropdown", StatusMessageType.Generic);
            }
            if (payCode.ToUpper() == "SICK" && showSICKPayCode == false)
            {
                throw new MobileProException("This resource does not have the Show SICK PayCode flag set, cannot select SICK in the Pay Code dropdown", StatusMessageType.Generic);
            }
            if (payCode.ToUpper() == "PDPER" && showPDPERPayCode == false)
            {
                throw new MobileProException("This resource does not have the Show PDPER PayCode flag set, cannot select PDPER in the Pay Code dropdown", StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Treats the appointment as being closed only when EndDateTime is set to something other
        /// than the sentinel value built below. It then requires a pay code, solution notes, a
        /// shift code, and either a project task or a work order. The checks run in that order, and
        /// the first one missing is reported.
        /// </summary>
        private void ValidateAppointmentCompleted()
        {
            // This code is to check if the appointment is being closed, then check if Pay Code, 
            // Solution Notes, Shift code and project task is specified. However, for Shift Code and 
            // Payroll Code "STANDBY" only one is allowed so for this case an exclusion must be made for both
            // "STANDBY" Shift Code and Pay Code specified to close the appointment.

            if (this.FormFieldExists("EndDateTime") && !this.GetFormFieldView("EndDateTime").IsValueNull())
            {
                // On a blank record, EndDatetime is specified as 1/1/1900 even if Appointment record is new:

                if (!this.GetFormFieldView("EndDateTime").ValueDateTime.Equals(new DateTime(1900, 1, 1)))
                {
                    // This rule must always be check:
                    // It happens when user tries to close the appointment. When appointment close button is pressed
                    // it sets the EndDatetime and also "Solution Notes" is made readonly.

                    // To close an appointment Resource (Employee) must enter a pay code, solution notes, 
                    // shift code and project task.
                    // Only have to enter project task OR work order, not both.

                    if (!this.FormFieldExists("PayCode") ||
                        this.GetFormFieldView("PayCode").IsValueNull() ||
                        string.IsNullOrEmpty(this.GetFormFieldView("PayCode").ValueString))
                    {
                        throw new MobileProException("Unable to close Appointment without Pay Code.", StatusMessageType.Generic);
                    }

                    if (!this.FormFieldExists("UDF_AppointmentSolutionNotes") ||
                        this.GetFormFieldView("UDF_AppointmentSolutionNotes").IsValueNull() ||
                        string.IsNullOrEmpty(this.GetFormFieldView("UDF_AppointmentSolutionNotes").ValueString))
                    {
                        throw new MobileProException("Unable to close Appointment without Solution Notes.", StatusMessageType.Generic);
                    }

                    if (!this.FormFieldExists("UDF_ShiftCode") ||
                        this.GetFormFieldView("UDF_ShiftCode").IsValueNull() || 
                        string.IsNullOrEmpty(this.GetFormFieldView("UDF_ShiftCode").ValueString))
                    {
                        throw new MobileProException("Unable to close Appointment without Shift Code.", StatusMessageType.Generic);
                    }

                    // A project task alone is enough; the work order is checked only when the task
                    // is absent or empty.
                    if (!this.FormFieldExists("ProjectTaskID") ||
                        this.GetFormFieldView("ProjectTaskID").IsValueNull())
                    {
                        if (!this.FormFieldExists("IncidentNumber") ||
                            this.GetFormFieldView("IncidentNumber").IsValueNull())
                        {
                            throw new MobileProException("Unable to close Appointment because you do not have project task or work order reference on this appoitnment.", StatusMessageType.Generic);
                        }

                    }

                    // By this point the earlier checks have shown that both fields exist and are
                    // non-empty. Unlike ValidateShiftPayCode, this comparison is case-sensitive.
                    if (this.GetFormFieldView("PayCode").ValueString == "STANDBY" || this.GetFormFieldView("UDF_ShiftCode").ValueString == "STANDBY" )
                    {
                        // Throws when exactly one of the two codes is STANDBY. For example, pay
                        // code STANDBY with shift code DAY throws, while both STANDBY passes.
                        if (this.GetFormFieldView("PayCode").ValueString != "STANDBY" || this.GetFormFieldView("UDF_ShiftCode").ValueString != "STANDBY")
                        {
                            throw new MobileProException("Unable to close Appointment with only Shift Code or Pay Code as Standby.", StatusMessageType.Generic);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
