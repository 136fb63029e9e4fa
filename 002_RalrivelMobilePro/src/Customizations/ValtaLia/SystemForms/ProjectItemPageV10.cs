/*
 * Before the base page saves a project item, rejects any cost code outside an allowed set of five,
 * compared without regard to case. A failure throws MobileProException before the base save runs.
 */
using System;

using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.UI.SystemPages.ProjectItemPage;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Customizations.ValtaLia.SystemForms
{
    class ProjectItemPageV10 : Ralrivel.MobilePro.UI.SystemPages.ProjectItemPage.ProjectItemPageV10
    {
        protected override System.Threading.Tasks.Task SavePageData()
        {
            this.ValidateForm();
            return base.SavePageData();
        }

        /// <summary>
        /// An empty or absent cost code passes. A value such as "Travel" matches none of the five,
        /// is rejected, and throws.
        /// </summary>
        private void ValidateForm()
        {
            // Project items can only be added for items/task codes with a cost code of 'Equipment', 'Part', 'Subcontractor', 'Labor' or 'Other'
            
            if (this.FormFieldExists("CostCode") && !this.GetFormFieldView("CostCode").IsValueNull() &&
                this.GetFormFieldView("CostCode").ValueString.ToUpper() != "EQUIPMENT" &&
                this.GetFormFieldView("CostCode").ValueString.ToUpper() != "PART" &&
                this.GetFormFieldView("CostCode").ValueString.ToUpper() != "SUBCONTRACTOR" &&
                this.GetFormFieldView("CostCode").ValueString.ToUpper() != "LABOR" &&
                this.GetFormFieldView("CostCode").ValueString.ToUpper() != "OTHER")
            {
                throw new MobileProException("Project items can only be added for budget items/project tasks with a cost code of 'Equipment', 'Other', 'Part', 'Labor', or 'Subcontractor'.", StatusMessageType.Generic);
            }
        }
    }
}
