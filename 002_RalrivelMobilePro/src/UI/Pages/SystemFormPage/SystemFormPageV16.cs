/*
 * Evaluates a workflow action's update expression on the form page, but only for V16 action
 * models. Any other model gives false, and an evaluation error is wrapped with the expression, the
 * action's display text and the form name.
 */
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Utilities;
using System;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    internal class SystemFormPageV16 : SystemFormPageV13
    {
        public override bool EvalWorkflowActionUpdateExpression(SystemFormPage pxamSystemFormPage, WorkflowActionModelV10 psqlWorkflowActionModelV10)
        {
            var blnreturn = false;

            // Older action models have no mstrWorkflowUpdateExpression, so for them the method
            // skips evaluation and returns the initial false.
            if (psqlWorkflowActionModelV10 is WorkflowActionModelV16)
            {
                try
                {
                    blnreturn = pxamSystemFormPage.EvalExpression(((WorkflowActionModelV16)psqlWorkflowActionModelV10).mstrWorkflowUpdateExpression);
                }
                catch (Exception e)
                {
                    // The message carries the expression, the action's display text and the form
                    // name, with the original error as the inner exception.
                    throw new MobileProException("Failed to evaluate workflow action update expression: '" +
                        ((WorkflowActionModelV16)psqlWorkflowActionModelV10).mstrWorkflowUpdateExpression + "' for '" +
                        psqlWorkflowActionModelV10.mstrDisplayText + "' action.' on the '" +
                        pxamSystemFormPage.msqlFormModelV10.mstrFormName + "' form", e, StatusMessageType.Generic);
                }
            }
            return blnreturn;
        }
    }
}
