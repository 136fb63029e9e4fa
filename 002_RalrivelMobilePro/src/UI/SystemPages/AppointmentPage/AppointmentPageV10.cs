/*
 * Appointment form page built on the system form page. After the base load in add mode, it copies
 * values from a parent Project Task or Incident form into the new appointment. It also keeps start
 * time, end time, total duration and the breakout minutes (travel to, labor, travel from, lunch
 * and optional break) consistent as the user edits them. FormFieldValueChanged passes time-field
 * edits to CalculateTimeValues. That method gathers the fields and checks whether a BreakHours
 * database column exists. It then recalculates the duration from the breakouts, moves the end or
 * start and pushes the duration into labor through SynchDurationToBreakouts, or clears everything
 * when the start or end is emptied. Durations are whole minutes, since every shift uses
 * AddMinutes.
 */
using XSysFormPage = Ralrivel.MobilePro.UI.Pages.SystemFormPage.SystemFormPage;
using FormField = Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10;
using MobileProSqliteConnection = Ralrivel.MobilePro.Data.MobileProSqliteConnection.MobileProSqliteConnectionV10;
using System.Threading.Tasks;
using System;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Pages;

namespace Ralrivel.MobilePro.UI.SystemPages.AppointmentPage
{
    /// <summary>
    /// Adds appointment-specific prefilling and time arithmetic to the generic system form page;
    /// all state lives in the form fields looked up by name.
    /// </summary>
    public class AppointmentPageV10 : XSysFormPage
    {
        public AppointmentPageV10() : base()
        {
        }

        /// <summary>
        /// Calls the base load first, so any values copied here are written over whatever the base
        /// load put into these fields, not the other way round.
        /// </summary>
        public override async Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10, string pstrSqliteDBSchemaTableName = "*", bool pblnLoadDataImmediately = true, bool pblnLoadDataIntoModifiedFormFields = true, Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            await base.LoadPageData(pfptCenterPageConfigV10, pstrSqliteDBSchemaTableName, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields, psqlMobileProSqliteTransactionV10);

            // If in ADD mode, load information from parent systemform into form, if available.
            // For example if user is in workorder, and then clicks on add appt button, the appt form should
            // be pre-populated with certain information from the Workorder form
            if (pfptCenterPageConfigV10.Mode == MODE.ADD)
            {
                // A parent page that is not a system form page, or no parent at all, makes the
                // "is" test false, so nothing is prefilled.
                if (mxamParentCenterPageV10 is XSysFormPage)
                {
                    // The entity name comparison ignores case, so "project task" or "PROJECT TASK"
                    // also takes this branch.
                    if (((XSysFormPage)mxamParentCenterPageV10).msqlFormModelV10.mstrEntity.Equals("Project Task", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // pre-fill the project number/task 
                        FormField extProjectTaskIdFormFieldViewV10 = GetFormFieldView("projecttaskid");

                        // If this form has no projecttaskid field, none of the project fields
                        // below are copied, even if they exist.
                        if (extProjectTaskIdFormFieldViewV10 != null)
                        {
                            // The task id comes from this page's config link value rather than
                            // from a field on the parent form.
                            extProjectTaskIdFormFieldViewV10.ValueString = mfptCenterPageConfigV10.LinkValue;

                            FormField extProjectNumberFormFieldViewV10 = GetFormFieldView("projectnumber");
                            FormField extTaskNumberFormFieldViewV10 = GetFormFieldView("tasknumber");
                            FormField extDescriptionFormFieldViewV10 = GetFormFieldView("taskdescription");

                            // The parent's "description" field feeds this form's "taskdescription"
                            // field; the other two names match on both forms.
                            FormField extProjectTaskProjectNumberFormFieldViewV10 = ((XSysFormPage)mxamParentCenterPageV10).GetFormFieldView("projectnumber");
                            FormField extProjectTaskTaskNumberFormFieldViewV10 = ((XSysFormPage)mxamParentCenterPageV10).GetFormFieldView("tasknumber");
                            FormField extProjectTaskDescriptionFormFieldViewV10 = ((XSysFormPage)mxamParentCenterPageV10).GetFormFieldView("description");

                            // Each copy happens only when both the target and the source field
                            // exist; a missing field is skipped silently rather than raising an
                            // error.
                            if (extProjectNumberFormFieldViewV10 != null && extProjectTaskProjectNumberFormFieldViewV10 != null)
                                extProjectNumberFormFieldViewV10.ValueString = extProjectTaskProjectNumberFormFieldViewV10.ValueString;

                            // Task number is copied through ValueInt while project number and
                            // description go through ValueString.
                            if (extTaskNumberFormFieldViewV10 != null && extProjectTaskTaskNumberFormFieldViewV10 != null)
                                extTaskNumberFormFieldViewV10.ValueInt = extProjectTaskTaskNumberFormFieldViewV10.ValueInt;

                            if (extDescriptionFormFieldViewV10 != null && extProjectTaskDescriptionFormFieldViewV10 != null)
                                extDescriptionFormFieldViewV10.ValueString = extProjectTaskDescriptionFormFieldViewV10.ValueString;
                        }
                    }
                    else if (((XSysFormPage)mxamParentCenterPageV10).msqlFormModelV10.mstrEntity.Equals("Incident", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // For an incident parent, only the service code is copied, using the
                        // untyped Value so the value passes across as it is.
                        FormField extIncidentServiceCodeFormFieldViewV10 = ((XSysFormPage)mxamParentCenterPageV10).GetFormFieldView("servicecode");
                        FormField extAppointmentServiceCodeFormFieldViewV10 = GetFormFieldView("servicecode");

                        // Both service code fields must exist; otherwise the appointment's service
                        // code is left untouched.
                        if (extIncidentServiceCodeFormFieldViewV10 != null && extAppointmentServiceCodeFormFieldViewV10 != null)
                            extAppointmentServiceCodeFormFieldViewV10.Value = extIncidentServiceCodeFormFieldViewV10.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the base handling first, then routes time-related fields to CalculateTimeValues by
        /// their lower-cased field name.
        /// </summary>
        protected override void FormFieldValueChanged(FormField pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV1)
        {
            base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV1);

            switch (pxamFormFieldViewV10.mstrFieldName.ToLowerInvariant())
            {
                case "startdatetime":
                case "enddatetime":
                // Duration and scheduledduration are routed here, but CalculateTimeValues has no
                // case for them, so for these two only the field lookup and the column check run
                // and no value changes.
                case "scheduledduration":
                case "duration":
                case "traveltohours":
                case "laborhours":
                case "lunchhours":
                case "travelfromhours":
                case "breakhours":
                    // Passes the field name with its original casing; CalculateTimeValues
                    // lower-cases it again before matching.
                    CalculateTimeValues(pxamFormFieldViewV10.mstrFieldName);
                    break;
            }
        }

        /// <summary>
        /// Looks up every time field, then changes the others according to which one was edited. A
        /// breakout edit rebuilds the duration from the parts. A start or end edit fixes the other
        /// end, recomputes the duration and pushes it into labor. Clearing the start or end empties
        /// the dependent fields.
        /// </summary>
        public void CalculateTimeValues(string pstrFieldName)
        {
            MobileProSqliteConnection extMobileProSqliteConnectionV10 = null;

            FormField extStartTimeFormFieldViewV10 = GetFormFieldView("startdatetime");
            FormField extEndTimeFormFieldViewV10 = GetFormFieldView("enddatetime");
            FormField extDurationFormFieldViewV10 = GetFormFieldView("duration");
            FormField extScheduledDurationFormFieldViewV10 = GetFormFieldView("ScheduledDuration");
            FormField extTravelToHoursFormFieldViewV10 = GetFormFieldView("TravelToHours");
            FormField extTravelFromHoursFormFieldViewV10 = GetFormFieldView("TravelFromHours");
            FormField extLaborHoursFormFieldViewV10 = GetFormFieldView("LaborHours");
            FormField extLunchHoursFormFieldViewV10 = GetFormFieldView("LunchHours");
            // Stays null unless the database has a BreakHours column; every method below treats a
            // null break field as zero minutes and skips writing to it.
            FormField extBreakHoursFormFieldViewV10 = null;

            // When entering time tracking data in centerpage appointments items, somehow the form is incorrectly getting the BreakHours element
            // even if that field does not exist in the sqlitedb at all. To combat this, it is only grabbing this form d/c if that column exists in db.
            try
            {
                // The connection is opened only for the BreakHours column check, and the finally
                // block disposes of it even if that check throws.
                extMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // When the column is absent, the BreakHours form field is never looked up at all.
                extBreakHoursFormFieldViewV10 = DatabaseColumnExists(extMobileProSqliteConnectionV10, "BreakHours") ? GetFormFieldView("BreakHours") : null;

                MobileProSqliteConnection.Dispose(extMobileProSqliteConnectionV10);
            }
            finally
            {
                MobileProSqliteConnection.Dispose(extMobileProSqliteConnectionV10);
            }

            switch (pstrFieldName.ToLowerInvariant())
            {
                case "traveltohours":
                case "laborhours":
                case "travelfromhours":
                case "lunchhours":
                case "breakhours":
                    // A breakout edit recalculates the total duration from the breakouts and moves
                    // the end time, or the start time when only the end is set. That method throws
                    // on a negative value or a value above 2879.
                    ReCalculateAppointmentDurationAndAdjustStartTimeAndEndTimeAccordingly(extDurationFormFieldViewV10, extStartTimeFormFieldViewV10, extEndTimeFormFieldViewV10, extTravelToHoursFormFieldViewV10, extLaborHoursFormFieldViewV10, extTravelFromHoursFormFieldViewV10, extLunchHoursFormFieldViewV10, extBreakHoursFormFieldViewV10);
                    break;

                case "startdatetime":
                    // A start that was just cleared wipes the end, the durations and the breakouts
                    // instead of recalculating them.
                    if (!extStartTimeFormFieldViewV10.IsEmpty)
                    {
                        if (!extEndTimeFormFieldViewV10.IsEmpty)
                        {
                            // An end before the new start is pulled up to the start, which leaves
                            // a zero duration. Otherwise an existing duration is kept and the end
                            // is shifted with the start; with no duration the end stays as it is.
                            if (extEndTimeFormFieldViewV10.ValueDateTime < extStartTimeFormFieldViewV10.ValueDateTime)
                                extEndTimeFormFieldViewV10.ValueDateTime = extStartTimeFormFieldViewV10.ValueDateTime;
                            else if (extDurationFormFieldViewV10.ValueInt != null)
                                extEndTimeFormFieldViewV10.ValueDateTime = extStartTimeFormFieldViewV10.ValueDateTime.Value.AddMinutes(extDurationFormFieldViewV10.ValueInt.Value);

                            // The duration is rebuilt from the final start and end, and the int
                            // cast drops any partial minute. Example: start moved from 09:00 to
                            // 10:00, end 11:00, duration 120. The end moves to 12:00 and the
                            // duration stays 120. An end of 08:30 against a 09:00 start becomes
                            // 09:00, which gives a duration of 0.
                            extDurationFormFieldViewV10.ValueInt = (int)(extEndTimeFormFieldViewV10.ValueDateTime.Value - extStartTimeFormFieldViewV10.ValueDateTime.Value).TotalMinutes;
                        }

                        // Runs even when the end is empty, so labor is redistributed from whatever
                        // duration the form already held.
                        SynchDurationToBreakouts(extStartTimeFormFieldViewV10, extEndTimeFormFieldViewV10, extDurationFormFieldViewV10, extScheduledDurationFormFieldViewV10, extTravelToHoursFormFieldViewV10, extTravelFromHoursFormFieldViewV10, extLaborHoursFormFieldViewV10, extLunchHoursFormFieldViewV10, extBreakHoursFormFieldViewV10);
                    }
                    else
                    {
                        // The start itself is not passed in, since it is already empty; everything
                        // that depends on it is cleared.
                        ClearAllAppointmentDetails(extEndTimeFormFieldViewV10, extDurationFormFieldViewV10, extScheduledDurationFormFieldViewV10, extTravelToHoursFormFieldViewV10, extTravelFromHoursFormFieldViewV10, extLaborHoursFormFieldViewV10, extLunchHoursFormFieldViewV10, extBreakHoursFormFieldViewV10);
                    }
                    break;

                case "enddatetime":
                    // Clearing the end empties the same dependent fields as clearing the start.
                    if (!extEndTimeFormFieldViewV10.IsEmpty)
                    {
                        if (!extStartTimeFormFieldViewV10.IsEmpty)
                        {
                            // An end before the start moves the start back instead of rejecting
                            // the end. It moves back by the current duration, else by the
                            // scheduled duration, else to the end itself. Example: start 09:00,
                            // end changed to 08:00, duration 60. The start becomes 07:00 and the
                            // recomputed duration stays 60.
                            if (extEndTimeFormFieldViewV10.ValueDateTime < extStartTimeFormFieldViewV10.ValueDateTime)
                            {
                                if (extDurationFormFieldViewV10.ValueInt != null)
                                    extStartTimeFormFieldViewV10.ValueDateTime = extEndTimeFormFieldViewV10.ValueDateTime.Value.AddMinutes(extDurationFormFieldViewV10.ValueInt.Value * -1);
                                else if (extScheduledDurationFormFieldViewV10.ValueInt != null)
                                    extStartTimeFormFieldViewV10.ValueDateTime = extEndTimeFormFieldViewV10.ValueDateTime.Value.AddMinutes(extScheduledDurationFormFieldViewV10.ValueInt.Value * -1);
                                else
                                    extStartTimeFormFieldViewV10.ValueDateTime = extEndTimeFormFieldViewV10.ValueDateTime;
                            }

                            // Recomputed after any start adjustment; when the end is after the
                            // start, the duration simply becomes their difference in minutes.
                            extDurationFormFieldViewV10.ValueInt = (int)(extEndTimeFormFieldViewV10.ValueDateTime.Value - extStartTimeFormFieldViewV10.ValueDateTime.Value).TotalMinutes;
                        }
                        else if (!extDurationFormFieldViewV10.IsEmpty)
                        {
                            extStartTimeFormFieldViewV10.ValueDateTime = extEndTimeFormFieldViewV10.ValueDateTime.Value.AddMinutes(extDurationFormFieldViewV10.ValueInt.Value * -1);
                        }

                        SynchDurationToBreakouts(extStartTimeFormFieldViewV10, extEndTimeFormFieldViewV10, extDurationFormFieldViewV10, extScheduledDurationFormFieldViewV10, extTravelToHoursFormFieldViewV10, extTravelFromHoursFormFieldViewV10, extLaborHoursFormFieldViewV10, extLunchHoursFormFieldViewV10, extBreakHoursFormFieldViewV10);
                    }
                    else
                    {
                        ClearAllAppointmentDetails(extEndTimeFormFieldViewV10, extDurationFormFieldViewV10, extScheduledDurationFormFieldViewV10, extTravelToHoursFormFieldViewV10, extTravelFromHoursFormFieldViewV10, extLaborHoursFormFieldViewV10, extLunchHoursFormFieldViewV10, extBreakHoursFormFieldViewV10);
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets labor to the duration minus travel to, travel from, lunch and break, counting empty
        /// values as zero. Example: duration 480, travel 30 each way, lunch 60 and break 15 give
        /// labor 345. Nothing happens when the duration is empty.
        /// </summary>
        public void SynchDurationToBreakouts(FormField pextStartTimeFormFieldViewV10, FormField pextEndTimeFormFieldViewV10, FormField pextDurationFormFieldViewV10, FormField pextScheduledDurationFormFieldViewV10, FormField pextTravelToHoursFormFieldViewV10, FormField pextTravelFromHoursFormFieldViewV10, FormField pextLaborHoursFormFieldViewV10, FormField pextLunchHoursFormFieldViewV10, FormField pextBreakHoursFormFieldViewV10)
        {
            if (pextDurationFormFieldViewV10.ValueInt != null)
            {
                pextLaborHoursFormFieldViewV10.ValueInt = pextDurationFormFieldViewV10.ValueInt.GetValueOrDefault() - pextTravelToHoursFormFieldViewV10.ValueInt.GetValueOrDefault() - pextTravelFromHoursFormFieldViewV10.ValueInt.GetValueOrDefault() - pextLunchHoursFormFieldViewV10.ValueInt.GetValueOrDefault() - (pextBreakHoursFormFieldViewV10 == null ? 0 : pextBreakHoursFormFieldViewV10.ValueInt.GetValueOrDefault());

                // When the other breakouts exceed the duration, labor takes the whole duration and
                // the others are zeroed. Example: duration 60 with travel to 90 gives labor 60 and
                // travel to 0. An empty labor value compares as false here, since a lifted
                // comparison with null is false.
                if (pextLaborHoursFormFieldViewV10.ValueInt < 0)
                {
                    pextLaborHoursFormFieldViewV10.ValueInt = pextDurationFormFieldViewV10.ValueInt;
                    pextTravelToHoursFormFieldViewV10.ValueInt = 0;
                    pextTravelFromHoursFormFieldViewV10.ValueInt = 0;
                    pextLunchHoursFormFieldViewV10.ValueInt = 0;

                    if (pextBreakHoursFormFieldViewV10 != null)
                        pextBreakHoursFormFieldViewV10.ValueInt = 0;
                }
            }
        }

        /// <summary>
        /// Checks each breakout in order: travel to, labor, travel from, lunch, break. It then sets
        /// the duration to their sum and moves the end to start plus duration, or the start to end
        /// minus duration when the start is empty. The first failed check throws, so later
        /// breakouts go unchecked and the duration and times stay as they were.
        /// </summary>
        public void ReCalculateAppointmentDurationAndAdjustStartTimeAndEndTimeAccordingly(FormField pextDurationFormFieldViewV10, FormField pextStartTimeFormFieldViewV10, FormField pextEndTimeFormFieldViewV10, FormField pextTravelToHoursFormFieldViewV10, FormField pextLaborHoursFormFieldViewV10, FormField pextTravelFromHoursFormFieldViewV10, FormField pextLunchHoursFormFieldViewV10, FormField pextBreakHoursFormFieldViewV10)
        {
            if (pextTravelToHoursFormFieldViewV10 != null)
            {
                // A negative value is reverted to the field's unmodified value and marked valid
                // before the throw, so the form keeps a usable number while the user sees the
                // error.
                if (pextTravelToHoursFormFieldViewV10.ValueInt < 0)
                {
                    pextTravelToHoursFormFieldViewV10.ValueInt = pextTravelToHoursFormFieldViewV10.UnmodifiedValueInt;
                    pextTravelToHoursFormFieldViewV10.IsValid = true;

                    throw new MobileProException(pextTravelToHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be negative");
                }

                // A value above 2879 keeps the entered value but marks the field invalid before
                // throwing; the message formats the limit as a duration.
                if (pextTravelToHoursFormFieldViewV10.ValueInt > 2879)
                {
                    pextTravelToHoursFormFieldViewV10.IsValid = false;

                    throw new MobileProException(pextTravelToHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be greater than " + SysUtilsV10.FormatValue(2879, FieldDataType.Duration));
                }

                // Reached only when the value lies between 0 and 2879 or is empty, since
                // comparisons with null are false.
                pextTravelToHoursFormFieldViewV10.IsValid = true;
            }

            if (pextLaborHoursFormFieldViewV10 != null)
            {
                // Labor follows the same revert-on-negative and flag-on-too-large rules as the
                // other breakouts.
                if (pextLaborHoursFormFieldViewV10.ValueInt < 0)
                {
                    pextLaborHoursFormFieldViewV10.ValueInt = pextLaborHoursFormFieldViewV10.UnmodifiedValueInt;
                    pextLaborHoursFormFieldViewV10.IsValid = true;

                    throw new MobileProException(pextLaborHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be negative");
                }

                if (pextLaborHoursFormFieldViewV10.ValueInt > 2879)
                {
                    pextLaborHoursFormFieldViewV10.IsValid = false;

                    throw new MobileProException(pextLaborHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be greater than " + SysUtilsV10.FormatValue(2879, FieldDataType.Duration));
                }

                pextLaborHoursFormFieldViewV10.IsValid = true;
            }

            if (pextTravelFromHoursFormFieldViewV10 != null)
            {
                // Travel from follows the same revert-on-negative and flag-on-too-large rules as
                // travel to.
                if (pextTravelFromHoursFormFieldViewV10.ValueInt < 0)
                {
                    pextTravelFromHoursFormFieldViewV10.ValueInt = pextTravelFromHoursFormFieldViewV10.UnmodifiedValueInt;
                    pextTravelFromHoursFormFieldViewV10.IsValid = true;

                    throw new MobileProException(pextTravelFromHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be negative");
                }

                if (pextTravelFromHoursFormFieldViewV10.ValueInt > 2879)
                {
                    pextTravelFromHoursFormFieldViewV10.IsValid = false;

                    throw new MobileProException(pextTravelFromHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be greater than " + SysUtilsV10.FormatValue(2879, FieldDataType.Duration));
                }

                pextTravelFromHoursFormFieldViewV10.IsValid = true;
            }

            if (pextLunchHoursFormFieldViewV10 != null)
            {
                // Lunch follows the same revert-on-negative and flag-on-too-large rules as the
                // other breakouts.
                if (pextLunchHoursFormFieldViewV10.ValueInt < 0)
                {
                    pextLunchHoursFormFieldViewV10.ValueInt = pextLunchHoursFormFieldViewV10.UnmodifiedValueInt;
                    pextLunchHoursFormFieldViewV10.IsValid = true;

                    throw new MobileProException(pextLunchHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be negative");
                }

                if (pextLunchHoursFormFieldViewV10.ValueInt > 2879)
                {
                    pextLunchHoursFormFieldViewV10.IsValid = false;

                    throw new MobileProException(pextLunchHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be greater than " + SysUtilsV10.FormatValue(2879, FieldDataType.Duration));
                }

                pextLunchHoursFormFieldViewV10.IsValid = true;
            }

            // Break is checked only when the BreakHours column exists, which is when
            // CalculateTimeValues passed a field.
            if (pextBreakHoursFormFieldViewV10 != null)
            {
                if (pextBreakHoursFormFieldViewV10.ValueInt < 0)
                {
                    pextBreakHoursFormFieldViewV10.ValueInt = pextBreakHoursFormFieldViewV10.UnmodifiedValueInt;
                    pextBreakHoursFormFieldViewV10.IsValid = true;

                    throw new MobileProException(pextBreakHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be negative");
                }

                if (pextBreakHoursFormFieldViewV10.ValueInt > 2879)
                {
                    pextBreakHoursFormFieldViewV10.IsValid = false;

                    throw new MobileProException(pextBreakHoursFormFieldViewV10.ActiveFormFieldModelV10?.DisplayTitle + " cannot be greater than " + SysUtilsV10.FormatValue(2879, FieldDataType.Duration));
                }

                pextBreakHoursFormFieldViewV10.IsValid = true;
            }

            if (pextDurationFormFieldViewV10 != null)
            {
                // Empty breakouts count as zero in the sum. Example: travel to 30, labor 240,
                // travel from 30, lunch 30 and no break field give a duration of 330.
                pextDurationFormFieldViewV10.ValueInt = pextTravelToHoursFormFieldViewV10.ValueInt.GetValueOrDefault() + pextLaborHoursFormFieldViewV10.ValueInt.GetValueOrDefault() + pextTravelFromHoursFormFieldViewV10.ValueInt.GetValueOrDefault() + pextLunchHoursFormFieldViewV10.ValueInt.GetValueOrDefault() + (pextBreakHoursFormFieldViewV10 == null ? 0 : pextBreakHoursFormFieldViewV10.ValueInt.GetValueOrDefault());

                // The total itself must also fall between 0 and 2879; unlike the breakouts, a
                // failing total is only marked invalid and keeps the computed sum.
                if (pextDurationFormFieldViewV10.ValueInt < 0)
                {
                    pextDurationFormFieldViewV10.IsValid = false;

                    throw new MobileProException("Duration cannot be negative");
                }

                if (pextDurationFormFieldViewV10.ValueInt > 2879)
                {
                    pextDurationFormFieldViewV10.IsValid = false;

                    throw new MobileProException("Duration cannot be greater than " + SysUtilsV10.FormatValue(2879, FieldDataType.Duration));
                }

                pextDurationFormFieldViewV10.IsValid = true;
            }

            // The start takes priority: with a start, the end is recalculated. Example: start
            // 08:00 and duration 330 give an end of 13:30. The start is moved back from the end
            // only when the start is empty and the end is set.
            if (pextStartTimeFormFieldViewV10 != null && pextEndTimeFormFieldViewV10 != null)
            {
                if (!pextStartTimeFormFieldViewV10.IsEmpty)
                {
                    pextEndTimeFormFieldViewV10.ValueDateTime = pextStartTimeFormFieldViewV10.ValueDateTime.Value.AddMinutes(pextDurationFormFieldViewV10.ValueInt.Value);
                }
                else if (pextEndTimeFormFieldViewV10 != null && !pextEndTimeFormFieldViewV10.IsEmpty)
                {
                    pextStartTimeFormFieldViewV10.ValueDateTime = pextEndTimeFormFieldViewV10.ValueDateTime.Value.AddMinutes(pextDurationFormFieldViewV10.ValueInt.Value * -1);
                }
            }
        }

        /// <summary>
        /// Empties the end, both durations and all breakouts, and the break field only when it
        /// exists. The start is not a parameter and is left unchanged.
        /// </summary>
        public void ClearAllAppointmentDetails(FormField pextEndTimeFormFieldViewV10, FormField pextDurationFormFieldViewV10, FormField pextScheduledDurationFormFieldViewV10, FormField pextTravelToHoursFormFieldViewV10, FormField pextTravelFromHoursFormFieldViewV10, FormField pextLaborHoursFormFieldViewV10, FormField pextLunchHoursFormFieldViewV10, FormField pextBreakHoursFormFieldViewV10)
        {
            pextEndTimeFormFieldViewV10.IsEmpty = true;
            pextDurationFormFieldViewV10.IsEmpty = true;
            pextScheduledDurationFormFieldViewV10.IsEmpty = true;
            pextTravelToHoursFormFieldViewV10.IsEmpty = true;
            pextTravelFromHoursFormFieldViewV10.IsEmpty = true;
            pextLaborHoursFormFieldViewV10.IsEmpty = true;
            pextLunchHoursFormFieldViewV10.IsEmpty = true;

            if (pextBreakHoursFormFieldViewV10 != null)
                pextBreakHoursFormFieldViewV10.IsEmpty = true;
        }
    }
}
