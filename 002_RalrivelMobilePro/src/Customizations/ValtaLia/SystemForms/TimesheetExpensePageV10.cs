/*
 * Before a timesheet expense is saved on the generic system form page, rejects any expense date
 * later than the current local time. The exception stops base.SavePageData from being reached.
 */
using System;

using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Customizations.ValtaLia.SystemForms
{
    class TimesheetExpensePageV10 : SystemFormPage
    {
        protected override System.Threading.Tasks.Task SavePageData()
        {
            this.ValidateForm();
            return base.SavePageData();
        }

        private void ValidateForm()
        {
            if (this.FormFieldExists("ExpenseDate") && !this.GetFormFieldView("ExpenseDate").IsValueNull())
            {
                // A date with a time of day later than now fails, even on the current day.
                if (this.GetFormFieldView("ExpenseDate").ValueDateTime.Value > DateTime.Now)
                {
                    throw new MobileProException("Expense dates cannot be in the future.", StatusMessageType.Generic);
                }
            }
        }
    }
}
