/*
 * Validates a project expense before the base page saves it. The expense date may not be later
 * than now, and an expense tied to a project task may not use the LABOR cost code. Either failure
 * throws MobileProException before base.SavePageData runs.
 */
using System;

using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.UI.SystemPages.ProjectExpensePage;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Customizations.ValtaLia.SystemForms
{
    class ProjectExpensePageV10 : Ralrivel.MobilePro.UI.SystemPages.ProjectExpensePage.ProjectExpensePageV10
    {
        protected override System.Threading.Tasks.Task SavePageData()
        {
            this.ValidateForm();
            return base.SavePageData();
        }

        private void ValidateForm()
        {
            // Expense date can't be in future:                
            if (this.FormFieldExists("ExpenseDate") && !this.GetFormFieldView("ExpenseDate").IsValueNull())
            {
                // The value is compared with the local DateTime.Now including the time of day, so
                // a value at midnight today passes, while one later than the current moment fails.
                if (this.GetFormFieldView("ExpenseDate").ValueDateTime.Value > DateTime.Now)
                {
                    throw new MobileProException("Expense dates cannot be in the future.", StatusMessageType.Generic);
                }
            }

            // Cannot add New Expense on Labor Cost Code:
            if (this.FormFieldExists("ProjectTaskID") && !this.GetFormFieldView("ProjectTaskID").IsValueNull() &&
                this.FormFieldExists("CostCode") && !this.GetFormFieldView("CostCode").IsValueNull() &&
                this.GetFormFieldView("CostCode").ValueString.ToUpper() == "LABOR")
            {
                // This needs a project task and a cost code on the form, and the cost code is
                // compared without regard to case.
                throw new MobileProException("Expenses cannot be added on cost code 'Labor'.", StatusMessageType.Generic);
            }
        }
    }
}
