/*
 * Turns workflow geocoding on or off from the action model's mblnGeocode flag, which only V22
 * action models carry.
 */
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    internal class SystemFormPageV22 : SystemFormPageV21
    {
        public override bool IsWorkflowGeocodeEnabled(WorkflowActionModelV10 pfptWorkflowActionModelV10)
        {
            bool blnreturn = false;

            // Any other model type leaves the result false.
            if (pfptWorkflowActionModelV10 is WorkflowActionModelV22)
            {
                blnreturn = ((WorkflowActionModelV22)pfptWorkflowActionModelV10).mblnGeocode;
            }

            return blnreturn;
        }
    }
}
