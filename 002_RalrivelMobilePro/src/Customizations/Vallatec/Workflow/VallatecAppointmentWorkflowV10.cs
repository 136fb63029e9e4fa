/*
 * Customizes the appointment workflow so that, while the entity data is not yet committed, the
 * startlabor subroutine moves the linked incident from Scheduled into the Working On action of the
 * INCIDENT_PROT process. Run routes by subroutine name, and only startlabor is handled here.
 * StartLabor looks up the incident by the current record's IncidentNumber, then runs a fresh
 * workflow manager on it and saves it. Every read and write goes through the current workflow
 * manager's transaction.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.Data.System.WorkflowProcess;
using Ralrivel.MobilePro.UI.StandardWorkflow.AppointStandardWorkflow;
using Ralrivel.MobilePro.UI.Toolkit.WorkflowManager;
using System;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Customizations.Vallatec.Workflow
{
    internal class VallatecAppointmentWorkflowV10 : AppointmentStandardWorkflowV10
    {
        public override bool Run(string pstrSubroutineName, List<string> plstOptionalParameters, bool pblnEntityDataIsCommitted)
        {
            // Names are matched case-insensitively through ToLower, so StartLabor or STARTLABOR
            // also take this branch. Every other name goes to the standard appointment workflow.
            if (pstrSubroutineName.ToLower() == "startlabor")
            {
                // Once the entity data is committed, startlabor does nothing and Run returns true.
                if (pblnEntityDataIsCommitted == false)
                {
                    return StartLabor();
                }
            }
            else
            {
                return base.Run(pstrSubroutineName, plstOptionalParameters, pblnEntityDataIsCommitted);
            }

            return true;
        }

        private bool StartLabor()
        {
            DynamicTableRecordV10 dtrIncident;

            DynamicTableStoreV10 sqlTableStore = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

            WorkflowActionModelV10 sqlWorkflowActionModelV10;
            WorkflowActionStoreV10 sqlWorkflowActionStore = MobileProVersionFactory.CreateVersionedObject<WorkflowActionStoreV10>();

            WorkflowProcessModelV10 sqlWorkflowProcessModelV10;
            WorkflowProcessStoreV10 sqlWorkflowProcessStore = MobileProVersionFactory.CreateVersionedObject<WorkflowProcessStoreV10>();

            WorkflowManagerV10 wfmWorkflowManager = MobileProVersionFactory.CreateVersionedObject<WorkflowManagerV10>();

            // Without an incident number, with a null one, or with no matching incident, nothing
            // is fetched or changed and the method still returns true.
            if (mdicDynamicTableFieldV10s.ContainsKey("incidentnumber"))
            {
                if (mdicDynamicTableFieldV10s["IncidentNumber"].ValueInt != null)
                {
                    //Incident Table
                    dtrIncident = sqlTableStore.Fetch(mfptWorkflowManagerV10.CurrentWorkflowTransaction, "Incident", mdicDynamicTableFieldV10s["IncidentNumber"].ValueInt);

                    if (dtrIncident != null)
                    {
                        // Only an incident whose Status equals Scheduled, ignoring case, is moved
                        // on; any other status leaves it untouched.
                        if (dtrIncident.ContainsKey("status") && String.Equals(dtrIncident["Status"].ValueString, "Scheduled", StringComparison.OrdinalIgnoreCase))
                        {
                            sqlWorkflowProcessModelV10 = sqlWorkflowProcessStore.Fetch(mfptWorkflowManagerV10.CurrentWorkflowTransaction, "INCIDENT_PROT");
                            sqlWorkflowActionModelV10 = sqlWorkflowActionStore.FetchByProcessCodeAndActionName(mfptWorkflowManagerV10.CurrentWorkflowTransaction, "INCIDENT_PROT", "Working On");

                            // A separate workflow manager is initialized on the incident record
                            // and the business object page, given the current manager's
                            // geolocation, and run inside the current transaction.
                            wfmWorkflowManager.Initialize(sqlWorkflowActionModelV10, sqlWorkflowProcessModelV10, dtrIncident, mfptBusinessObjectCenterPageV10);
                            wfmWorkflowManager.CurrentGeoLocation = mfptWorkflowManagerV10.CurrentGeoLocation;
                            wfmWorkflowManager.Do_Workflow(false, mfptWorkflowManagerV10.CurrentWorkflowTransaction);

                            // Saving after Do_Workflow writes the same record instance that was
                            // handed to Initialize, tagged with the fetched process's code.
                            sqlTableStore.InsertUpdateDelete(mfptWorkflowManagerV10.CurrentWorkflowTransaction, "Incident", dtrIncident, false, sqlWorkflowProcessModelV10.mstrWorkFlowProcessCode);
                        }
                    }
                }
            }

            return true;
        }
    }
}
