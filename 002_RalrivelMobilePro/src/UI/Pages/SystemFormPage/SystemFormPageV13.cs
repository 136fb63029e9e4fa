/*
 * Evaluates the form's workflow expression through the page's own EvalExpression, wrapping any
 * failure in a MobileProException that names the expression and the form.
 */
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Utilities;
using System;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    internal class SystemFormPageV13 : SystemFormPageV10
    {
        public override bool EvalWorkflowExpression(SystemFormPage pxamSystemFormPage)
        {
            var blnreturn = false;

            try
            {
                // The form model is cast to FormModelV13 to reach mstrWorkflowExpression, and the
                // page evaluates it to a bool.
                blnreturn = pxamSystemFormPage.EvalExpression(((FormModelV13)pxamSystemFormPage.msqlFormModelV10).mstrWorkflowExpression);
            }
            catch (Exception e)
            {
                // Wraps the error with the expression text and form name and keeps the original as
                // the inner exception.
                throw new MobileProException("Error processing workflow eval expression '" +
                    ((FormModelV13)pxamSystemFormPage.msqlFormModelV10).mstrWorkflowExpression + "' on the '" +
                    pxamSystemFormPage.msqlFormModelV10.mstrFormName + "' form", e, StatusMessageType.Generic);
            }
            return blnreturn;
        }
    }
}
