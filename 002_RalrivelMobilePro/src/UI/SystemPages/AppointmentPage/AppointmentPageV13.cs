using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SelectFormFieldView;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.DynamicTable;

namespace Ralrivel.MobilePro.UI.SystemPages.AppointmentPage
{
    public class AppointmentPageV13 : AppointmentPageV10
    {
        protected const string cstrUnboundLaborCostCodeFieldName = "LaborCostCode_ProjectOrIncident";
        protected const string cstrUnboundTravelCostCodeFieldName = "TravelCostCode_ProjectOrIncident";
        protected const string cstrLaborCostCodeFieldName = "LaborCostCode";
        protected const string cstrTravelCostCodeFieldName = "TravelCostCode";

        #region types

        /// <summary>
        /// None when no project is linked, Project for a linked project, and ProjectTask when that
        /// project's TrackingLevel is "Task".
        /// </summary>
        protected enum CostCodeTrackingLevel
        {
            None,
            Project,
            ProjectTask
        }

        #endregion

        #region constructors

        public AppointmentPageV13()
        {
        }

        #endregion

        #region methods

        /// <summary>
        /// The field views are fetched before the base load but their values are read after it, so
        /// they reflect the newly loaded record.
        /// </summary>
        public override async Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10, string pstrSqliteDBSchemaTableName = "*", bool pblnLoadDataImmediately = true, bool pblnLoadDataIntoModifiedFormFields = true, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            FormFieldViewV10 xamProjectNumberFormFieldV10 = this.GetFormFieldView("ProjectNumber");
            FormFieldViewV10 xamProjectTaskIDFormFieldV10 = this.GetFormFieldView("ProjectTaskID");
            FormFieldViewV10 xamLaborCostCodeFormFieldViewV10 = this.GetFormFieldView(AppointmentPageV13.cstrLaborCostCodeFieldName);
            FormFieldViewV10 xamTravelCostCodeFormFieldViewV10 = this.GetFormFieldView(AppointmentPageV13.cstrTravelCostCodeFieldName);
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            CostCodeTrackingLevel enmCostCodeTrackingLevel = CostCodeTrackingLevel.None;

            await base.LoadPageData(pfptCenterPageConfigV10, pstrSqliteDBSchemaTableName, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields, psqlMobileProSqliteTransactionV10);

            try
            {
                if (!string.IsNullOrWhiteSpace(xamProjectNumberFormFieldV10.ValueString)) {
                    enmCostCodeTrackingLevel = CostCodeTrackingLevel.Project;
                    // A caller's transaction is reused and left open. Otherwise a connection is
                    // opened just for the Project fetch and disposed right after it.
                    sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                    var projectRecord = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>().Fetch(sqlMobileProSqliteConnectionV10, "Project", xamProjectNumberFormFieldV10.ValueString);
                    if (psqlMobileProSqliteTransactionV10 == null)
                    {
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }
                    // The match ignores case, so "task" or "TASK" also selects ProjectTask. A
                    // missing record or TrackingLevel column leaves the level at Project.
                    if (projectRecord != null && projectRecord.ContainsKey("TrackingLevel") && projectRecord["TrackingLevel"].ValueString.Equals("Task", StringComparison.OrdinalIgnoreCase))
                    {
                        enmCostCodeTrackingLevel = CostCodeTrackingLevel.ProjectTask;
                    }
                }

                if (this.FormFieldExists(AppointmentPageV13.cstrUnboundLaborCostCodeFieldName))
                {
                    FormFieldViewV10 xamUnboundLaborCostCodeFormFieldViewV10 = this.GetFormFieldView(AppointmentPageV13.cstrUnboundLaborCostCodeFieldName);
                    // Refreshed only when empty or not edited, so a code the user already picked
                    // survives a reload of the page data.
                    if ((xamUnboundLaborCostCodeFormFieldViewV10.Value == null)  || (!xamUnboundLaborCostCodeFormFieldViewV10.IsModified))
                    {
                        xamUnboundLaborCostCodeFormFieldViewV10.Value = xamLaborCostCodeFormFieldViewV10.Value;
                        xamUnboundLaborCostCodeFormFieldViewV10.DynamicTableFieldV10.Initialize(xamLaborCostCodeFormFieldViewV10.ValueString, xamLaborCostCodeFormFieldViewV10.OriginalValueString);
                        // Set before the two picker calls below, which are made only when the
                        // field is a select field. Other field types just keep the copied value.
                        xamUnboundLaborCostCodeFormFieldViewV10.msqlFormFieldModelV10.mstrSelectList = this.GetCostCodeSelectList(enmCostCodeTrackingLevel);
                        SelectFormFieldViewV10 xamUnboundLaborCostCodeSelectFormFieldViewV10 = xamUnboundLaborCostCodeFormFieldViewV10 as SelectFormFieldViewV10;
                        if (xamUnboundLaborCostCodeSelectFormFieldViewV10 != null) {
                            xamUnboundLaborCostCodeSelectFormFieldViewV10.LoadSelectListProperties();
                            xamUnboundLaborCostCodeSelectFormFieldViewV10.LoadPickerItemsData(psqlMobileProSqliteTransactionV10, true);
                        }
                    }
                }
                // Same steps as for the labor field, applied to the travel code with the same
                // select list.
                if (this.FormFieldExists(AppointmentPageV13.cstrUnboundTravelCostCodeFieldName))
                {
                    FormFieldViewV10 xamUnboundTravelCostCodeFormFieldViewV10 = this.GetFormFieldView(AppointmentPageV13.cstrUnboundTravelCostCodeFieldName);
                    if ((xamUnboundTravelCostCodeFormFieldViewV10.Value == null) || (!xamUnboundTravelCostCodeFormFieldViewV10.IsModified))
                    {
                        xamUnboundTravelCostCodeFormFieldViewV10.Value = xamTravelCostCodeFormFieldViewV10.Value;
                        xamUnboundTravelCostCodeFormFieldViewV10.DynamicTableFieldV10.Initialize(xamTravelCostCodeFormFieldViewV10.ValueString, xamTravelCostCodeFormFieldViewV10.OriginalValueString);
                        xamUnboundTravelCostCodeFormFieldViewV10.msqlFormFieldModelV10.mstrSelectList = this.GetCostCodeSelectList(enmCostCodeTrackingLevel);
                        SelectFormFieldViewV10 xamUnboundTravelCostCodeSelectFormFieldViewV10 = xamUnboundTravelCostCodeFormFieldViewV10 as SelectFormFieldViewV10;
                        if (xamUnboundTravelCostCodeSelectFormFieldViewV10 != null) {
                            xamUnboundTravelCostCodeSelectFormFieldViewV10.LoadSelectListProperties();
                            xamUnboundTravelCostCodeSelectFormFieldViewV10.LoadPickerItemsData(psqlMobileProSqliteTransactionV10, true);
                        }
                    }
                }

                // Runs after the unbound values may have changed, so the button state is computed
                // from them.
                this.RefreshSaveOrCloseButtonVisibility();
            }
            finally
            {
                // cleanup temp objects
                if (psqlMobileProSqliteTransactionV10 == null)
                {
                    // Runs only when no transaction was passed in. It also covers the case where
                    // the Project fetch throws before the earlier dispose is reached.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                }
            }
        }

        /// <summary>
        /// The Project level filters ProjectCost by ProjectNumber. None and ProjectTask both get
        /// the plain CostCode list here; AppointmentPageV14 gives ProjectTask its own list.
        /// </summary>
        protected virtual string GetCostCodeSelectList(CostCodeTrackingLevel penmCostCodeTrackingLevel)
        {
            string strSelectList;
            if (penmCostCodeTrackingLevel == CostCodeTrackingLevel.Project)
            {
                strSelectList = "Select(RalrivelApp,ProjectCost,CostCode,ProjectNumber,ProjectNumber)";
            }
            else
            {
                strSelectList = "Select(RalrivelApp,CostCode,CostCode)";
            }

            return strSelectList;
        }
        
        /// <summary>
        /// Copies each unbound code into its bound field when the two differ by !=, then commits
        /// the unbound fields' modified values. All of this happens before base.SavePageData, so
        /// the bound fields carry the chosen codes into the save. A form without a given unbound
        /// field leaves that bound code untouched.
        /// </summary>
        protected override async Task SavePageData()
        {
            FormFieldViewV10 xamUnboundLaborCostCodeFormFieldViewV10 = null;
            FormFieldViewV10 xamUnboundTravelCostCodeFormFieldViewV10 = null;
            FormFieldViewV10 xamProjectNumberFormFieldV10 = this.GetFormFieldView("ProjectNumber");
            FormFieldViewV10 xamLaborCostCodeFormFieldViewV10 = this.GetFormFieldView(AppointmentPageV13.cstrLaborCostCodeFieldName);
            FormFieldViewV10 xamTravelCostCodeFormFieldViewV10 = this.GetFormFieldView(AppointmentPageV13.cstrTravelCostCodeFieldName);

            if (this.FormFieldExists(AppointmentPageV13.cstrUnboundLaborCostCodeFieldName))
            {
                xamUnboundLaborCostCodeFormFieldViewV10 = this.GetFormFieldView(AppointmentPageV13.cstrUnboundLaborCostCodeFieldName);
                if (xamUnboundLaborCostCodeFormFieldViewV10.Value != xamLaborCostCodeFormFieldViewV10.Value)
                {
                    xamLaborCostCodeFormFieldViewV10.Value = xamUnboundLaborCostCodeFormFieldViewV10.Value;
                }
                xamUnboundLaborCostCodeFormFieldViewV10.DynamicTableFieldV10.CommitModifiedValue();
            }
            if (this.FormFieldExists(AppointmentPageV13.cstrUnboundTravelCostCodeFieldName))
            {
                xamUnboundTravelCostCodeFormFieldViewV10 = this.GetFormFieldView(AppointmentPageV13.cstrUnboundTravelCostCodeFieldName);
                if (xamUnboundTravelCostCodeFormFieldViewV10.Value != xamTravelCostCodeFormFieldViewV10.Value)
                {
                    xamTravelCostCodeFormFieldViewV10.Value = xamUnboundTravelCostCodeFormFieldViewV10.Value;
                }
            }

            if (xamUnboundLaborCostCodeFormFieldViewV10 != null)
            {
                xamUnboundLaborCostCodeFormFieldViewV10.DynamicTableFieldV10.CommitModifiedValue();
            }
            if (xamUnboundTravelCostCodeFormFieldViewV10 != null)
            {
                xamUnboundTravelCostCodeFormFieldViewV10.DynamicTableFieldV10.CommitModifiedValue();
            }

            await base.SavePageData();
        }
        #endregion
    }
}
