/*
 * Handles generic workflow actions that open, close or preview pages after the entity's data has
 * been committed. Run maps each action name to a page configuration string, built from the
 * caller's parameters, from fixed templates filled with the record's IncidentNumber, or from a
 * lookup of incident tasks in SQLite. LoadPage resolves placeholders in that string against the
 * record's fields, turns it into a CenterPageConfigV10 and sends it through Xamarin.Forms
 * MessagingCenter. Unloading and report preview are also sent as messages, each carrying the
 * center page or its config ID.
 */
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.Core;
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.UI.Toolkit.StandardWorkflow;

namespace Ralrivel.MobilePro.UI.StandardWorkflow.MobileProStandardWorkflow
{
    internal class MobileProStandardWorkflowV10 : StandardWorkflowV10
    {
        #region constants

        /// <summary>
        /// {0} is filled with IncidentNumber's ValueInt, so 42 gives LinkValue:42, linking the
        /// appointments table to that incident. A null number leaves LinkValue empty.
        /// </summary>
        private const string cstrOpenApptsLoadPageConfig = "Type:TABLE,Document:MPRO_APPOINTMENTS,LinkField:IncidentNumber,LinkValue:{0},Title:Appointments";
        /// <summary>
        /// Uses the same placeholder and opens the appointment form in add mode, linked to the
        /// incident.
        /// </summary>
        private const string cstrNewApptLoadPageConfig = "Type:FORM,Document:MPRO_APPOINTMENT,Mode:ADD,LinkField:IncidentNumber,LinkValue:{0}";
        #endregion 

        #region methods

        /// <summary>
        /// Does nothing before commit and always returns true. Names are lowercased with the
        /// invariant culture, and unknown names are ignored.
        /// </summary>
        public override bool Run(string pstrSubroutineName, List<string> plstOptionalParameters, bool pblnEntityDataIsCommitted)
        {
            if (pblnEntityDataIsCommitted)
            {
                switch (pstrSubroutineName.ToLowerInvariant())
                {
                    case "loadpage":
                        this.LoadPage(BuildLoadPageConfigString(plstOptionalParameters));
                        break;
                    case "unloadpage":
                        this.UnLoadPage();
                        break;
                    case "openappts":
                        this.LoadPage(BuildMobileOpenApptsConfigString());
                        break;
                    case "openinctasks":
                        this.LoadPage(BuildMobileOpenIncTasksConfigString());
                        break;
                    case "newappt":
                        this.LoadPage(BuildMobileNewApptConfigString());
                        break;
                    case "previewreport":
                        this.PreviewReport();
                        break;
                }
            }

            return true;
        }

        public void PreviewReport()
        {
            Xamarin.Forms.MessagingCenter.Send<object, string>((object)this, "MAINDETAILPAGEV10_MESSAGE__SUBSCRIBETOPREVIEWREPORT", this.mfptBusinessObjectCenterPageV10.mfptCenterPageConfigV10.ID);
        }

        /// <summary>
        /// A null or whitespace config is ignored, so the action quietly opens nothing. Builders
        /// return such a value when there is no IncidentNumber or no task to show.
        /// </summary>
        public void LoadPage(string pstrOptionalParameters)
        {
            if (!string.IsNullOrWhiteSpace(pstrOptionalParameters))
            {
                string strLoadPageConfig = this.mfptBusinessObjectCenterPageV10.ReplaceParameters(pstrOptionalParameters, this.mdicDynamicTableFieldV10s);
                CenterPageConfigV10 fptCenterPageConfigV10 = this.mfptBusinessObjectCenterPageV10.InitializeCenterPageConfigFromOnClick(strLoadPageConfig);

                Xamarin.Forms.MessagingCenter.Send<object, CenterPageConfigV10>((object)this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptCenterPageConfigV10);
            }
        }

        public void UnLoadPage()
        {
            Xamarin.Forms.MessagingCenter.Send<object, CenterPageV10>((object)this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this.mfptBusinessObjectCenterPageV10);
        }

        /// <summary>
        /// Returns null when the record has no IncidentNumber field, and LoadPage then skips it.
        /// </summary>
        private string BuildMobileNewApptConfigString()
        {
            string pstrLoadPageConfig = null;
            if (this.mdicDynamicTableFieldV10s.ContainsKey("IncidentNumber")) {
                pstrLoadPageConfig = string.Format(cstrNewApptLoadPageConfig, 
                    this.mdicDynamicTableFieldV10s["IncidentNumber"].ValueInt
                );
            }
            return pstrLoadPageConfig;
        }

        private string BuildMobileOpenApptsConfigString()
        {
            string pstrLoadPageConfig = null;
            if (this.mdicDynamicTableFieldV10s.ContainsKey("IncidentNumber")) {
                pstrLoadPageConfig = string.Format(cstrOpenApptsLoadPageConfig, 
                    this.mdicDynamicTableFieldV10s["IncidentNumber"].ValueInt
                );
            }
            return pstrLoadPageConfig;
        }

        /// <summary>
        /// Opens its own SQLite connection, which the finally block disposes even if a query
        /// throws. For an Incident, more than one task opens the task table, and exactly one task
        /// with a non-blank ChecklistTemplate opens its checklist by ID; otherwise the result stays
        /// empty. For an Appointment with both IncidentNumber and TaskNumber, only the single-task
        /// checklist case applies. Any other entity yields an empty string.
        /// </summary>
        private string BuildMobileOpenIncTasksConfigString() {
            string pstrLoadPageConfig = string.Empty;
            Data.DynamicTable.DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<Data.DynamicTable.DynamicTableStoreV10>();
            Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            try
            {
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                if (this.mfptWorkflowManagerV10.Entity.Equals("Incident", StringComparison.CurrentCultureIgnoreCase))
                {
                    var lstIncTasks = sqlDynamicTableStoreV10.FetchMultiple(sqlMobileProSqliteConnectionV10, "IncidentTask", null, "IncidentNumber = @IncidentNumber", new object[] { this.mdicDynamicTableFieldV10s["IncidentNumber"].ValueInt });

                    if (lstIncTasks.Count > 1) {
                        pstrLoadPageConfig = string.Format("Type:TABLE,Document:MPRO_INCIDENTTASKS,Title:Incident Tasks,LinkField:IncidentNumber,LinkValue:{0}",
                                                           this.mdicDynamicTableFieldV10s["IncidentNumber"].ValueInt);
                    } else if (lstIncTasks.Count == 1 && !string.IsNullOrWhiteSpace(lstIncTasks[0]["ChecklistTemplate"].ValueString)) {
                        pstrLoadPageConfig = "Type:CHECKLIST,ID:" + lstIncTasks[0]["ID"].ValueString;
                    }
                }
                else if (this.mfptWorkflowManagerV10.Entity.Equals("Appointment", StringComparison.CurrentCultureIgnoreCase) 
                    && this.mdicDynamicTableFieldV10s.ContainsKey("IncidentNumber") && this.mdicDynamicTableFieldV10s.ContainsKey("TaskNumber"))
                {
                    var lstIncTasks = sqlDynamicTableStoreV10.FetchMultiple(sqlMobileProSqliteConnectionV10, "IncidentTask", null, "IncidentNumber = @IncidentNumber and TaskNumber = @TaskNumber", new object[] { this.mdicDynamicTableFieldV10s["IncidentNumber"].ValueInt, this.mdicDynamicTableFieldV10s["TaskNumber"].ValueInt });

                    if (lstIncTasks.Count == 1 && !string.IsNullOrWhiteSpace(lstIncTasks[0]["ChecklistTemplate"].ValueString)) {
                        pstrLoadPageConfig = "Type:CHECKLIST,ID:" + lstIncTasks[0]["ID"].ValueString;
                    }
                }
            }
            finally
            {
                // cleanup temp objects
                Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
            return pstrLoadPageConfig;
        }


        /// <summary>
        /// Joins the parameters with commas, so ["Type:FORM", "Document:X"] gives
        /// "Type:FORM,Document:X". An empty list gives "", which LoadPage ignores. TrimEnd removes
        /// every trailing comma, including one the last parameter carried itself.
        /// </summary>
        public string BuildLoadPageConfigString(List<string> plstOptionalParameters)
        {
            System.Text.StringBuilder mstrLoadPageConfig = new System.Text.StringBuilder();

            foreach (string strParameter in plstOptionalParameters)
            {
                mstrLoadPageConfig.Append(strParameter);
                mstrLoadPageConfig.Append(",");
            }

            return mstrLoadPageConfig.ToString().TrimEnd(',');
        }
        #endregion
    }
}
