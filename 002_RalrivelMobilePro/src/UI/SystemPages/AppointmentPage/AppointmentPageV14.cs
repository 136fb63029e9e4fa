/*
 * Extends the appointment page so that projects tracked at task level offer cost codes from
 * ProjectTaskCost filtered by ProjectTaskID, and leaves every other tracking level to
 * AppointmentPageV13's lists.
 */
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SelectFormFieldView;

namespace Ralrivel.MobilePro.UI.SystemPages.AppointmentPage
{
    public class AppointmentPageV14 : AppointmentPageV13
    {
        #region constructors

        public AppointmentPageV14() {
        }

        #endregion

        #region methods

        protected override string GetCostCodeSelectList(CostCodeTrackingLevel penmCostCodeTrackingLevel) {
            string strSelectList;
            // Only ProjectTask changes; None and Project fall back to the base lists.
            if (penmCostCodeTrackingLevel == CostCodeTrackingLevel.ProjectTask) {
                strSelectList = "Select(RalrivelApp,ProjectTaskCost,CostCode,ProjectTaskID,ProjectTaskID)";
            } else {
                strSelectList = base.GetCostCodeSelectList(penmCostCodeTrackingLevel);
            }

            return strSelectList;
        }

        #endregion
    }
}
