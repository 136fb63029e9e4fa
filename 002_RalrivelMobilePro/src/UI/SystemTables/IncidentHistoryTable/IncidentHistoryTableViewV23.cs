/*
 * Extends the incident history table so it also works on equipment pages that have an ItemNumber
 * field and no IncidentNumber field. On those pages the line ID comes from LineID, the incident
 * number is empty and no filter is applied. Every other page keeps the base behaviour.
 */
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.SystemTables.IncidentHistoryTable;

namespace Ralrivel.MobilePro.UI.SystemTables.IncidentHistoryTable
{
    class IncidentHistoryTableViewV23 : IncidentHistoryTableViewV15
    {
        /// <summary>
        /// The page is treated as an equipment page only when IncidentNumber is absent, so a page
        /// that has both fields still takes the incident path.
        /// </summary>
        private bool IsCompanyEquipmentHistoryPage(SystemFormPage pxamSystemFormPage)
        {
            return !pxamSystemFormPage.FormFieldExists("IncidentNumber") && pxamSystemFormPage.FormFieldExists("ItemNumber");
        }

        protected override bool IsCorrectPage(SystemFormPage pxamSystemFormPage)
        {
            return IsCompanyEquipmentHistoryPage(pxamSystemFormPage) || base.IsCorrectPage(pxamSystemFormPage);
        }

        protected override string GetLineIdValue(SystemFormPage pxamSystemFormPage)
        {
            if (IsCompanyEquipmentHistoryPage(pxamSystemFormPage))
            {
                return pxamSystemFormPage.GetFormFieldView("LineID").ValueString;
            }
            else
            {
                return base.GetLineIdValue(pxamSystemFormPage);
            }
        }

        protected override string GetIncidentNumberValue(SystemFormPage pxamSystemFormPage)
        {
            if (IsCompanyEquipmentHistoryPage(pxamSystemFormPage))
            {
                // An empty string is sent as the incident number to the history sync, since an
                // equipment page has no incident.
                return "";
            }
            else
            {
                return base.GetIncidentNumberValue(pxamSystemFormPage);
            }
        }

        protected override void SetCustomFilter(SystemFormPage pxamSystemFormPage)
        {
            if (IsCompanyEquipmentHistoryPage(pxamSystemFormPage))
            {
                // Clearing the filter shows every history row, instead of leaving one incident
                // out.
                CustomFilter = null;
            }
            else
            {
                base.SetCustomFilter(pxamSystemFormPage);
            }
        }
    }
}
