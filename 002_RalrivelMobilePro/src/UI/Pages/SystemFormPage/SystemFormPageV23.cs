/*
 * Relaxes the parent link check so it always passes, and reports a deleted record with the
 * caller's message plus a detail naming the update table and record ID.
 */
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    internal class SystemFormPageV23 : SystemFormPageV22
    {
        public override bool IsParentLinkFieldValid(FormModelV10 psqlFormModelV10, CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            // Ignores both arguments, so a link field mismatch no longer blocks the form.
            return true;
        }

        public override MobileProException GetRecordDeletedException(string pstrDeletedRecordMessage, FormModelV10 psqlFormModelV10, CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            // For update table "Orders" and ID "42", the detail reads "Orders '42' not found.",
            // alongside the caller-supplied message.
            return new MobileProException(pstrDeletedRecordMessage, $"{psqlFormModelV10.mstrUpdateTable} '{pfptCenterPageConfigV10.ID}' not found.", ErrorSeverity.Info, StatusMessageType.Generic);
        }
    }
}
