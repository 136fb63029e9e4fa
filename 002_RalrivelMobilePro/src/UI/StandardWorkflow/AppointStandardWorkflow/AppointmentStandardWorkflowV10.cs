/*
 * Turns appointment workflow actions into time bookkeeping on the open form. Most status changes
 * close the period since the previous change, add its length in whole minutes to one of the hour
 * fields, and then recompute Duration and the start or end time. Run lowercases the action name
 * and sends it either to a handler here or to the base class. The handlers share two values: the
 * StatusModifiedDateTime form field holds when the last action happened, and the
 * FENREBEXWorkflowActionCompletedDateTime table field supplies the time of the current one. Within
 * a handler the start must be read before the end helper overwrites StatusModifiedDateTime.
 * SetCrewTime copies the resulting totals onto the matching TimeSheetDetail rows.
 */
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.Core;
using Xamarin.Forms;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.StandardWorkflow.MobileProStandardWorkflow;

namespace Ralrivel.MobilePro.UI.StandardWorkflow.AppointStandardWorkflow
{
    internal class AppointmentStandardWorkflowV10 : MobileProStandardWorkflowV10
    {

        #region methods

        /// <summary>
        /// Names are matched case-insensitively through ToLower. Only "rejected" runs whatever
        /// pblnEntityDataIsCommitted says. Every other action handled here runs only before the
        /// entity data is committed; once the data is committed, the case breaks out and returns
        /// true without doing anything. Names not listed go to the base Run, which acts only on
        /// committed data, so for example "LoadPage" before commit does nothing at either level.
        /// </summary>
        public override bool Run(string pstrSubroutineName, List<string> plstOptionalParameters, bool pblnEntityDataIsCommitted)
        {
            switch (pstrSubroutineName.ToLower())
            {
                case "rejected":
                   // Checked on every call, committed or not, so a reject with a real end time
                   // throws either way.
                   return this.VerifyReject();

                case "onroute":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.OnRoute();
                    }
                    break;

                case "onsite":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.OnSite();
                    }
                    break;

                case "break":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.Break();
                    }
                    break;

                case "onlunch":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.OnLunch();
                    }
                    break;

                case "resume":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.Resume();
                    }
                    break;

                case "leavesite":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.LeaveSite();
                    }
                    break;

                case "complete":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.Complete();
                    }
                    break;
                case "setcrewtime":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.SetCrewTime();
                    }
                    break;
                case "setcrewtimewithtravel":
                    if (!pblnEntityDataIsCommitted)
                    {
                        return this.SetCrewTimeWithTravel();
                    }
                    break;

                default:
                    return base.Run(pstrSubroutineName, plstOptionalParameters, pblnEntityDataIsCommitted);
            }

            // Reached only when an action handled here arrives with committed data.
            return true;
        }

        /// <summary>
        /// Allows a reject only when EndDateTime is empty or equals 1 Jan 1900 after conversion to
        /// UTC; any other value throws. The catch throws a new exception that carries only the
        /// original message, so callers see "Can't Reject Appointment with time entered." and never
        /// get false back.
        /// </summary>
        private bool VerifyReject()
        {
            DateTime? xamEndDateTime = this.GetFormFieldView("EndDateTime").ValueDateTime;
            bool xamResult = true;
            if (xamEndDateTime.HasValue)
            {
                try
                {
                    DateTime xamEndDate = xamEndDateTime.Value;
                    xamEndDate = xamEndDate.ToUniversalTime();
                    if (!xamEndDate.Equals(new DateTime(1900, 1, 1)))
                    {
                        throw new Exception("Can't Reject Appointment with time entered.");
                    }
                }
                catch (Exception xamException)
                {
                    throw new Exception(xamException.Message);
                }
            }

            return xamResult;
        }

        /// <summary>
        /// Starts the trip by stamping StatusModifiedDateTime with this action's completed time and
        /// moving StartDateTime to it. Before that, ScheduledStartDateTime is kept filled. An
        /// existing value is shifted by one millisecond, and an empty one takes StartDateTime as it
        /// stood before being overwritten, which is why that copy comes before StartDateTime is
        /// reassigned. No hours are added here; OnSite later measures the travel from this stamp.
        /// </summary>
        private bool OnRoute()
        {
            bool xamResult = true;
            try
            {
                FormFieldViewV10 xamStatusModifiedDateTimeFormFieldView = this.GetFormFieldView("StatusModifiedDateTime");
                xamStatusModifiedDateTimeFormFieldView.ValueDateTime = this.mdicDynamicTableFieldV10s["FENREBEXWorkflowActionCompletedDateTime"].ValueDateTime.Value;

                FormFieldViewV10 xamScheduleStartDateTimeFormFieldView = this.GetFormFieldView("ScheduledStartDateTime");
                FormFieldViewV10 xamStartDateTimeFormFieldView = this.GetFormFieldView("StartDateTime");
                if (xamScheduleStartDateTimeFormFieldView.ValueDateTime.HasValue)
                {
                    xamScheduleStartDateTimeFormFieldView.ValueDateTime = xamScheduleStartDateTimeFormFieldView.ValueDateTime.Value.AddMilliseconds(1);
                }
                else
                {
                    xamScheduleStartDateTimeFormFieldView.ValueDateTime = xamStartDateTimeFormFieldView.ValueDateTime;
                }
                xamStartDateTimeFormFieldView.ValueDateTime = xamStatusModifiedDateTimeFormFieldView.ValueDateTime.Value;
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'OnRoute' WF Action Sub. Details : " + xamException.Message);
            }
            return xamResult;
        }

        /// <summary>
        /// Closes the travel-to period: the time from the last stamp, normally set by OnRoute, up
        /// to this action goes into TravelToHours. For example, a stamp of 08:10 and a completed
        /// time of 08:55 add 45 minutes.
        /// </summary>
        private bool OnSite()
        {
            bool xamResult = true;

            try
            {
                // Must be read before the next call, which overwrites StatusModifiedDateTime. In
                // the reverse order, start and end would be equal and nothing would be added.
                DateTime xamStartDateTime = GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction();
                DateTime xamEndDateTime = GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction();

                CalculateAndSetHoursForTheField("TravelToHours", xamEndDateTime, xamStartDateTime);
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'OnSite' WF Action Sub. Details : " + xamException.Message);
            }

            return xamResult;
        }

        /// <summary>
        /// The work period that ends at the break counts as labor, so the minutes since the last
        /// stamp go to LaborHours. BreakHours is filled only when Resume ends the break.
        /// </summary>
        private bool Break()
        {
            bool xamResult = true;

            try
            {
                DateTime xamStartDateTime = GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction();
                DateTime xamEndDateTime = GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction();

                CalculateAndSetHoursForTheField("LaborHours", xamEndDateTime, xamStartDateTime);
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'Break' WF Action Sub. Details : " + xamException.Message);
            }

            return xamResult;
        }

        /// <summary>
        /// Same as Break: the time before lunch is labor, and LunchHours is added by Resume.
        /// </summary>
        private bool OnLunch()
        {
            bool xamResult = true;
            try
            {
                DateTime xamStartDateTime = GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction();
                DateTime xamEndDateTime = GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction();

                CalculateAndSetHoursForTheField("LaborHours", xamEndDateTime, xamStartDateTime);
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'OnLunch' WF Action Sub. Details : " + xamException.Message);
            }

            return xamResult;
        }

        private bool Resume()
        {
            bool xamResult = true;
            try
            {
                // Chooses the bucket from Status's UnmodifiedValueString: Break adds to BreakHours
                // and OnLunch adds to LunchHours. Any other value adds nothing and leaves
                // StatusModifiedDateTime unstamped, so the next action measures from the older
                // stamp.
                string xamStatus = this.GetFormFieldView("Status").UnmodifiedValueString;
                if (xamStatus.Equals("Break", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime xamStartDateTime = GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction();
                    DateTime xamEndDateTime = GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction();

                    CalculateAndSetHoursForTheField("BreakHours", xamEndDateTime, xamStartDateTime);
                }
                else if (xamStatus.Equals("OnLunch", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime xamStartDateTime = GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction();
                    DateTime xamEndDateTime = GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction();

                    CalculateAndSetHoursForTheField("LunchHours", xamEndDateTime, xamStartDateTime);
                }
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'Resume' WF Action Sub. Details : " + xamException.Message);
            }

            return xamResult;
        }

        /// <summary>
        /// Closes the on-site work period into LaborHours. Travel home is added by Complete when
        /// the status is OnReturnedRoute.
        /// </summary>
        private bool LeaveSite()
        {
            bool xamResult = true;

            try
            {
                DateTime xamStartDateTime = GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction();
                DateTime xamEndDateTime = GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction();

                CalculateAndSetHoursForTheField("LaborHours", xamEndDateTime, xamStartDateTime);
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'LeaveSite' WF Action Sub. Details : " + xamException.Message);
            }

            return xamResult;
        }

        private bool Complete()
        {
            bool xamResult = true;

            try
            {
                // The bucket depends on Status's UnmodifiedValueString: OnSite closes a labor
                // period and OnReturnedRoute closes a travel-from period. Any other status changes
                // nothing.
                string xamStatus = this.GetFormFieldView("Status").UnmodifiedValueString;
                if (xamStatus.Equals("OnSite", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime xamStartDateTime = GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction();
                    DateTime xamEndDateTime = GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction();

                    CalculateAndSetHoursForTheField("LaborHours", xamEndDateTime, xamStartDateTime);
                }
                else if (xamStatus.Equals("OnReturnedRoute", StringComparison.OrdinalIgnoreCase))
                {
                    DateTime xamStartDateTime = GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction();
                    DateTime xamEndDateTime = GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction();

                    CalculateAndSetHoursForTheField("TravelFromHours", xamEndDateTime, xamStartDateTime);
                }
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'Complete' WF Action Sub. Details : " + xamException.Message);
            }

            return xamResult;
        }

        /// <summary>
        /// Copies the appointment's minute totals and times onto every TimeSheetDetail row whose
        /// CrewTimesheetDetailID matches this form's value. The rows are written back inside the
        /// workflow manager's current transaction, the same one the fetch used. Travel fields are
        /// copied only when blnWithTravelHours is true, and Status takes UnmodifiedValueString.
        /// With no matching rows the loop is skipped and an empty list is passed to
        /// InsertUpdateDelete.
        /// </summary>
        private bool SetCrewTime(bool blnWithTravelHours = false)
        {
            bool xamResult = true;

            string strCrewTimesheetDetailID;
            MobileProSqliteTransactionV10 sqliteOriginalTransaction = this.mfptWorkflowManagerV10.CurrentWorkflowTransaction;
            try
            {
                strCrewTimesheetDetailID = this.GetFormFieldView("CrewTimesheetDetailID").ValueString;
                DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                var lstDynamicTableRecordV10 = sqlDynamicTableStoreV10.FetchMultiple(sqliteOriginalTransaction, "TimeSheetDetail", null, "CrewTimesheetDetailID = @ID", new object[] { strCrewTimesheetDetailID });
                foreach (DynamicTableRecordV10 dicDynamicTableRecordV10 in lstDynamicTableRecordV10)
                {
                    dicDynamicTableRecordV10["LaborHours"].ValueInt = this.GetFormFieldView("LaborHours").ValueInt;
                    dicDynamicTableRecordV10["BreakHours"].ValueInt = this.GetFormFieldView("BreakHours").ValueInt;
                    dicDynamicTableRecordV10["LunchHours"].ValueInt = this.GetFormFieldView("LunchHours").ValueInt;
                    dicDynamicTableRecordV10["StartDateTime"].ValueDateTime = this.GetFormFieldView("StartDateTime").ValueDateTime;
                    dicDynamicTableRecordV10["EndDateTime"].ValueDateTime = this.GetFormFieldView("EndDateTime").ValueDateTime;
                    if (blnWithTravelHours)
                    {
                        dicDynamicTableRecordV10["TravelFromHours"].ValueInt = this.GetFormFieldView("TravelFromHours").ValueInt;
                        dicDynamicTableRecordV10["TravelToHours"].ValueInt = this.GetFormFieldView("TravelToHours").ValueInt;
                    }

                    dicDynamicTableRecordV10["Status"].ValueString = this.GetFormFieldView("Status").UnmodifiedValueString;
                }
                
                sqlDynamicTableStoreV10.InsertUpdateDelete(sqliteOriginalTransaction, "TimeSheetDetail", lstDynamicTableRecordV10);
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'SetCrewTime' WF Action Sub. Details : " + xamException.Message);
            }

            return xamResult;
        }

        /// <summary>
        /// Wraps SetCrewTime(true), so an error message carries both prefixes, e.g. "Error occured
        /// in 'SetCrewTimeWithTravel' WF Action Sub. Details : Error occured in 'SetCrewTime' WF
        /// Action Sub. Details : ...".
        /// </summary>
        private bool SetCrewTimeWithTravel()
        {
            bool xamResult = true;

            try
            {
                this.SetCrewTime(true);
            }
            catch (Exception xamException)
            {
                throw new Exception("Error occured in 'SetCrewTimeWithTravel' WF Action Sub. Details : " + xamException.Message);
            }

            return xamResult;
        }

        /// <summary>
        /// Returns the start of the period being closed, which is the stamp left by the previous
        /// action. If no stamp is stored, or it equals 1 Jan 1900 once converted to UTC, the
        /// current action's completed time is used instead. That makes start equal end, so
        /// CalculateAndSetHoursForTheField adds no minutes.
        /// </summary>
        public DateTime GetStartDateTimeFromStatusModifiedDateTimeStoredForLastWorkflowAction()
        {
            FormFieldViewV10 xamStatusModifiedDateTimeFormFieldView = this.GetFormFieldView("StatusModifiedDateTime");
            if (!xamStatusModifiedDateTimeFormFieldView.ValueDateTime.HasValue
                || xamStatusModifiedDateTimeFormFieldView.ValueDateTime.Value.ToUniversalTime().Equals(new DateTime(1900, 1, 1)))
            {
                return this.mdicDynamicTableFieldV10s["FENREBEXWorkflowActionCompletedDateTime"].ValueDateTime.Value;
            }

            return xamStatusModifiedDateTimeFormFieldView.ValueDateTime.Value;
        }

        /// <summary>
        /// Stamps StatusModifiedDateTime with this action's completed time, so the next action
        /// measures from here, and returns that time as the period's end. Reading .Value throws if
        /// the completed time is null.
        /// </summary>
        public DateTime GetEndDateTimeAndSetStatusModifiedDateTimeForThisWorkflowAction()
        {
            FormFieldViewV10 xamStatusModifiedDateTimeFormFieldView = this.GetFormFieldView("StatusModifiedDateTime");
            xamStatusModifiedDateTimeFormFieldView.ValueDateTime = this.mdicDynamicTableFieldV10s["FENREBEXWorkflowActionCompletedDateTime"].ValueDateTime.Value;
            return xamStatusModifiedDateTimeFormFieldView.ValueDateTime.Value;
        }

        /// <summary>
        /// Adds the period to the named field in whole minutes, despite the "Hours" names.
        /// TotalMinutes is truncated by the int cast, so 09:00 to 10:30:45 adds 90. Nothing happens
        /// when end is not after start. Duration and the times are recomputed only when at least
        /// one minute was added; a 40-second period adds 0 and skips the recompute.
        /// </summary>
        public void CalculateAndSetHoursForTheField(string pstrFieldNameForTheHoursUpdate, DateTime pdateTimeEndDateTime, DateTime pdateTimeStartDateTime)
        {
            if (pdateTimeEndDateTime > pdateTimeStartDateTime)
            {
                int xamDurationInMinutes;
                TimeSpan xamTimeSpan = pdateTimeEndDateTime - pdateTimeStartDateTime;
                xamDurationInMinutes = (int)xamTimeSpan.TotalMinutes;
                FormFieldViewV10 xamFormFieldView = this.GetFormFieldView(pstrFieldNameForTheHoursUpdate);
                // A null total is counted as zero before the minutes are added.
                xamFormFieldView.ValueInt = xamFormFieldView.ValueInt.GetValueOrDefault() + xamDurationInMinutes;
                if (xamDurationInMinutes > 0)
                {
                    this.ReCalculateAppointmentDurationAndAdjustStartTimeAndEndTimeAccordingly();
                }
            }
        }

        /// <summary>
        /// Duration is the sum of the five minute totals, with each null counted as 0, e.g.
        /// TravelTo 30 + Labor 120 + TravelFrom 20 = 170. StartDateTime is the anchor: End becomes
        /// Start plus Duration minutes. Start is moved back from End only when Start is empty. With
        /// both empty, only Duration changes.
        /// </summary>
        public void ReCalculateAppointmentDurationAndAdjustStartTimeAndEndTimeAccordingly()
        {
            FormFieldViewV10 xamAppointmentDurationFormFieldView = this.GetFormFieldView("Duration");
            FormFieldViewV10 xamStartDateTimeFormFieldView = this.GetFormFieldView("StartDateTime");
            FormFieldViewV10 xamEndDateTimeFormFieldView = this.GetFormFieldView("EndDateTime");
            xamAppointmentDurationFormFieldView.ValueInt = this.GetFormFieldView("TravelToHours").ValueInt.GetValueOrDefault() + this.GetFormFieldView("Laborhours").ValueInt.GetValueOrDefault() + this.GetFormFieldView("TravelFromHours").ValueInt.GetValueOrDefault()
                + this.GetFormFieldView("LunchHours").ValueInt.GetValueOrDefault() + this.GetFormFieldView("BreakHours").ValueInt.GetValueOrDefault();

            if (xamStartDateTimeFormFieldView.ValueDateTime != null)
            {
                xamEndDateTimeFormFieldView.ValueDateTime = xamStartDateTimeFormFieldView.ValueDateTime.Value.AddMinutes(xamAppointmentDurationFormFieldView.ValueInt.Value);
            }
            else if (xamEndDateTimeFormFieldView.ValueDateTime != null)
            {
                xamStartDateTimeFormFieldView.ValueDateTime = xamEndDateTimeFormFieldView.ValueDateTime.Value.AddMinutes(xamAppointmentDurationFormFieldView.ValueInt.Value * -1);
            }
        }
        #endregion 
    }

}
