/*
 * Invoice form page that tracks the remaining balance in two fields: a read-only balance and an
 * editable amount to pay. It guards the pay button against amounts that are too large or not
 * positive, and a pay button change reaches the base handler only after that check passes. After a
 * payment, AsSoonAsPaymentIsComplete lowers the read-only balance and copies the result into the
 * editable field. The page never reports itself as modified. Its load always writes data into form
 * fields, even ones the user has edited.
 */
using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;

namespace Ralrivel.MobilePro.UI.SystemPages.InvoicePage
{
    public class InvoicePageV10 : SystemFormPage
    {
        public InvoicePageV10()
        {
        }

        /// <summary>
        /// Always false, so this page never counts as having unsaved changes, whatever has been
        /// typed into it.
        /// </summary>
        public override bool IsModified => false;

        /// <summary>
        /// Subtracts the paid amount from the read-only balance, then copies the new balance into
        /// the editable field so that both show what is left. Example: a balance of 100 and a
        /// payment of 30 leave both fields at 70. Nothing changes if either field is missing.
        /// </summary>
        public void AsSoonAsPaymentIsComplete(double dblAmountPaid)
        {       
            var remainingBalanceReadOnlyView = GetFormFieldView("remainingbalancereadonly");
            var remainingBalanceView = GetFormFieldView("remainingbalance");

            if (remainingBalanceReadOnlyView != null && remainingBalanceView != null)
            {
                remainingBalanceReadOnlyView.ValueDouble = remainingBalanceReadOnlyView.ValueDouble - dblAmountPaid;
                remainingBalanceView.ValueDouble = remainingBalanceReadOnlyView.ValueDouble;
            }    
        }

        protected override void FormFieldValueChanged(FormFieldViewV10 pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV1)
        {
            var remainingBalanceReadOnlyView = GetFormFieldView("remainingbalancereadonly");
            var remainingBalanceView = GetFormFieldView("remainingbalance");

            // Example with a remaining balance of 50: entering 60 fails the first check, and
            // entering 0 or -5 fails the second. Entering 20 is passed to the base handler. When
            // either check fails, the pay button change never reaches the base handler.
            if (pxamFormFieldViewV10.mstrFieldName.ToLowerInvariant() == "unboundpaybutton" && remainingBalanceReadOnlyView != null)
            {
                if (remainingBalanceView.ValueDouble > remainingBalanceReadOnlyView.ValueDouble)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, $"The amount you are trying to pay ${SysUtilsV10.FormatValue(remainingBalanceView.ValueDouble, FieldDataType.Money)}, is greater than the remaining balance ${SysUtilsV10.FormatValue(remainingBalanceReadOnlyView.ValueDouble, FieldDataType.Money)}. Unable to process payment.", StatusMessageType.Generic);
                }
                else if (remainingBalanceView.ValueDouble <= 0)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, $"Please enter a valid amount to process payment.", StatusMessageType.Generic);
                }
                else
                {
                    base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV1);
                }
            }
            else
            {
                base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV1);
            }
        }

        /// <summary>
        /// Passes true for the modified-fields flag whatever the caller asked for, so stored values
        /// replace any edits on every load.
        /// </summary>
        public override async Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10, string pstrSqliteDBSchemaTableName = "*", bool pblnLoadDataImmediately = true, bool pblnLoadDataIntoModifiedFormFields = true, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            // Always load values in DataIntoModifiedFormFields
            await base.LoadPageData(pfptCenterPageConfigV10, pstrSqliteDBSchemaTableName, pblnLoadDataImmediately, true, psqlMobileProSqliteTransactionV10);
        }

    }
}
