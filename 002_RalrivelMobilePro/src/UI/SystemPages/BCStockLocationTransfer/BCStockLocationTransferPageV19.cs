/*
 * Runs a form page that moves a quantity of an item from one stock location to another. Loading
 * the page can reset its fields and pre-fill them from the page config and from a parent form
 * page. Whether it resets depends on the stored config and a loaded flag. Changing the transfer
 * button field checks the inputs and builds a one-record outbound transfer document. It sends that
 * document on a background thread, then clears the inputs and refreshes the target quantity from
 * the response. The page always reports itself as editable and unmodified, and it has no save
 * button.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.UI.SystemPages.BCStockLocationTransfer
{
    class BCStockLocationTransferPageV19 : SystemFormPage
    {
        /// <summary>
        /// Starts false, so the first load always resets the fields. Only the reset branch in
        /// LoadPageData writes it, and it only sets it to true, so later resets depend on the
        /// config ID changing.
        /// </summary>
        bool mblnIsRecordLoaded = false;

        /// <summary>
        /// Resets the fields when there is no stored config, when the stored ID differs from the
        /// new one ignoring case, or when the flag is false. Otherwise the fields keep what the
        /// user entered. Only the config argument is read; the other parameters go unused here.
        /// </summary>
        public override async Task LoadPageData(
            CenterPageConfigV10 pfptCenterPageConfigV10,
            String pstrSqliteDBSchemaTableName = "*",
            bool pblnLoadDataImmediately = true,
            bool pblnLoadDataIntoModifiedFormFields = true,
            MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            // Runs before the reset check, so it happens on every load, including loads that keep
            // the field values.
            LoadPageSyncErrorText();

            /*
             * SETUP:
             * - If the mfptCenterPageConfigV10 is null, then it is the first time this page has loaded.
             * - If the id of the config changes we need to re-render the page.
             * - Additionally, regarding whether or not we need to regenerate the page, if mblnIsRecordLoaded is false,
             *      then we need to regenerate the page because a new record is being rendered on this page. The reason
             *      we need this is because the this form page has data pre-loaded into it which can never be unloaded,
             *      which means when a different record has loaded, we causing an auto load unwanted data.
             */
            if (
                mfptCenterPageConfigV10 == null ||
                !mfptCenterPageConfigV10.ID.Equals(pfptCenterPageConfigV10.ID, StringComparison.OrdinalIgnoreCase) ||
                !mblnIsRecordLoaded
            )
            {
                // Set before the fields are filled, so a later load with the same ID (for example
                // "MAIN" and then "main") skips the reset and keeps the user's entries.
                mblnIsRecordLoaded = true;

                FormFieldViewV10 xamSourceLocationFormFieldViewV10 = GetFormFieldView("SourceStockLocation");
                FormFieldViewV10 xamTargetLocationFormFieldViewV10 = GetFormFieldView("TargetStockLocation");
                FormFieldViewV10 xamAvailableQauntityFormFieldViewV10 = GetFormFieldView("QuantityToTransfer");
                FormFieldViewV10 xamTargetLocationQuantityFormFieldViewV10 = GetFormFieldView("TargetLocationQuantity");
                FormFieldViewV10 xamItemDescriptionFormFieldViewV10 = GetFormFieldView("ItemDescription");
                FormFieldViewV10 xamItemPartNumberFormFieldViewV10 = GetFormFieldView("ItemERPRecordID");

                // The source is cleared on every reset, so the user must pick one again;
                // TransferStock rejects a blank source.
                xamSourceLocationFormFieldViewV10.Value = null;

                // The target location is the config ID itself; a config with ID "MAIN" gives
                // target "MAIN". The available quantity starts at 0, which TransferStock rejects
                // until the user changes it.
                xamTargetLocationFormFieldViewV10.ValueString = pfptCenterPageConfigV10.ID;
                xamAvailableQauntityFormFieldViewV10.ValueInt = 0;

                int intTargetLocationQuantity;

                // LinkValue holds the target quantity as text, so "12" gives 12. If it is null or
                // not an integer, TryParse fails and the field keeps its earlier value.
                if (int.TryParse(pfptCenterPageConfigV10.LinkValue, out intTargetLocationQuantity))
                {
                    xamTargetLocationQuantityFormFieldViewV10.ValueInt = intTargetLocationQuantity;
                }

                // The item number and description are copied only when the parent is a
                // SystemFormPage that has those fields. The parent's "Description" fills this
                // page's "ItemDescription". Otherwise both keep their earlier values.
                if (mxamParentCenterPageV10 != null)
                {
                    if (mxamParentCenterPageV10 is SystemFormPage)
                    {
                        SystemFormPage pxamParentFormPage = mxamParentCenterPageV10 as SystemFormPage;

                        if (pxamParentFormPage.FormFieldExists("ItemERPRecordID"))
                        {
                            xamItemPartNumberFormFieldViewV10.ValueString = pxamParentFormPage.GetFormFieldView("ItemERPRecordID").ValueString;
                        }

                        if (pxamParentFormPage.FormFieldExists("Description"))
                        {
                            xamItemDescriptionFormFieldViewV10.ValueString = pxamParentFormPage.GetFormFieldView("Description").ValueString;
                        }
                    }
                }
            }

            // Stored on every call, so the next load compares against this config.
            mfptCenterPageConfigV10 = pfptCenterPageConfigV10;
        }

        /// <summary>
        /// Only the field named "btn_StockTransfer" starts a transfer, and base handling is skipped
        /// for it. The returned task is not awaited, so this handler returns while the transfer is
        /// still running.
        /// </summary>
        protected override void FormFieldValueChanged(FormFieldViewV10 pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV10)
        {
            if (pxamFormFieldViewV10.mstrFieldName == "btn_StockTransfer")
            {
                TransferStock();
            }
            else
            {
                base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV10);
            }
        }

        /// <summary>
        /// Transfers the stock from one stock location to another.
        /// </summary>
        async Task TransferStock()
        {
            FENREBEXCoreXmlDocument xmlFENREBEXCoreRequestXmlDocument;
            FENREBEXCoreXmlDocument xmlFENREBEXCoreResponseXmlDocument = null;

            FormFieldViewV10 xamSourceLocationFormFieldViewV10;
            FormFieldViewV10 xamTargetLocationFormFieldViewV10;
            FormFieldViewV10 xamQuantityToTransferFormFieldViewV10;
            FormFieldViewV10 xamTargetLocationQuantityFormFieldViewV10;

            try
            {
                // Each call to TransferStock enqueues the busy indicator once, and the finally
                // block dequeues it, so a validation failure still clears it.
                await MobileProApp.Instance.ActivityIndicatorPage.EnqueuePageIsBusy("Transferring...");

                xamSourceLocationFormFieldViewV10 = GetFormFieldView("SourceStockLocation");
                xamTargetLocationFormFieldViewV10 = GetFormFieldView("TargetStockLocation");
                xamQuantityToTransferFormFieldViewV10 = GetFormFieldView("QuantityToTransfer");
                xamTargetLocationQuantityFormFieldViewV10 = GetFormFieldView("TargetLocationQuantity");
                FormFieldViewV10 xamItemDescriptionFormFieldViewV10 = GetFormFieldView("ItemDescription");
                FormFieldViewV10 xamItemPartNumberFormFieldViewV10 = GetFormFieldView("ItemERPRecordID");

                // The checks run in this order: source, quantity, target. The first failure throws
                // a MobileProException, the catch below shows it, and nothing is sent.
                if (String.IsNullOrWhiteSpace(xamSourceLocationFormFieldViewV10.ValueString))
                {
                    throw new MobileProException(
                        "Source stock location must have a value.",
                        StatusMessageType.Generic,
                        MobileProExceptionDisplayType.DEFAULT
                    );
                }

                // Rejects an empty quantity as well as 0 or any negative value.
                if (xamQuantityToTransferFormFieldViewV10.ValueInt == null || xamQuantityToTransferFormFieldViewV10.ValueInt <= 0)
                {
                    throw new MobileProException(
                        "Quantity to transfer must be more than 0.",
                        StatusMessageType.Generic,
                        MobileProExceptionDisplayType.DEFAULT
                    );
                }

                // The target comes from the config ID written during LoadPageData, so it is blank
                // only when that ID was blank.
                if (String.IsNullOrWhiteSpace(xamTargetLocationFormFieldViewV10.ValueString))
                {
                    throw new MobileProException(
                        "Target stock location must have a value. Ensure the parent Part form has a Stock Location.",
                        StatusMessageType.Generic,
                        MobileProExceptionDisplayType.DEFAULT
                    );
                }

                // Perform transfer
                IPAddress[] arrHostAddresses = SOAPWebServices.GetHostAddress();

                // The request records the first host address as text, or an empty string when none
                // is found. It also records the current UTC time and the profile's user ID.
                xmlFENREBEXCoreRequestXmlDocument = new FENREBEXCoreXmlDocument(
                    TransferDirection.OUTBOUND,
                    "BusinessCentralInventoryTransfer-InExport",
                    arrHostAddresses.Length > 0 ? arrHostAddresses[0].ToString() : String.Empty,
                    DateTime.UtcNow,
                    MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID
                );

                // Create the record xml node holding the transfer values
                FENREBEXRecordXmlNode xmlFENREBEXCoreRecordXmlNode = xmlFENREBEXCoreRequestXmlDocument.AppendRecordXmlNode();

                // Builds the single record the server reads. ReceiptDate and ShipmentDate use
                // local time, while the document header uses UTC.
                xmlFENREBEXCoreRecordXmlNode.SetValue("QuantityToBeTransferred", xamQuantityToTransferFormFieldViewV10.ValueInt);
                xmlFENREBEXCoreRecordXmlNode.SetValue("TransferFromLocation", xamSourceLocationFormFieldViewV10.ValueString);
                xmlFENREBEXCoreRecordXmlNode.SetValue("TransferToLocation", xamTargetLocationFormFieldViewV10.ValueString);
                xmlFENREBEXCoreRecordXmlNode.SetValue("BCItemNumber", xamItemPartNumberFormFieldViewV10.ValueString);
                xmlFENREBEXCoreRecordXmlNode.SetValue("Description", xamItemDescriptionFormFieldViewV10.ValueString);
                xmlFENREBEXCoreRecordXmlNode.SetValue("ReceiptDate", DateTime.Now);
                xmlFENREBEXCoreRecordXmlNode.SetValue("ShipmentDate", DateTime.Now);

                // The call blocks, so it runs on a pool thread to keep the UI responsive. Its
                // result is written to the outer variable and read only after the await completes.
                await Task.Run(() =>
                {
                    xmlFENREBEXCoreResponseXmlDocument = FPDSTWS.ExecuteFENREBEXTransfer("BusinessCentralInventoryTransfer-InExport", xmlFENREBEXCoreRequestXmlDocument, 100000);
                });

                // A server error becomes an exception that carries the server's message. The catch
                // shows it, and the form fields are left unchanged.
                if (xmlFENREBEXCoreResponseXmlDocument.HasResponseError())
                {
                    throw new Exception("Error returned from the Ralrivel server while transferring stock." + xmlFENREBEXCoreResponseXmlDocument.ResponseErrorMessage());
                }

                // For 5 items from "A" to "B", the message reads "Successfully transferred 5 items
                // from A to B."
                MobileProApp.Instance.ToastControlV10.ShowToast(
                    new StatusInfo("Successfully transferred " + $"{xamQuantityToTransferFormFieldViewV10.ValueInt} " + "items from " + xamSourceLocationFormFieldViewV10.ValueString + " to " + xamTargetLocationFormFieldViewV10.ValueString + ".", ErrorSeverity.Error, StatusMessageType.Generic),
                    Acr.UserDialogs.ToastPosition.Top
                );

                // Only the inputs are cleared; the target location and item fields stay, so
                // another transfer can follow. The target quantity is nulled, and it is refilled
                // only when the response supplies a value.
                xamSourceLocationFormFieldViewV10.Value = null;
                xamTargetLocationQuantityFormFieldViewV10.ValueInt = null;
                xamQuantityToTransferFormFieldViewV10.Value = null;

                // Reuses the variable to read the response's first record, which may be null.
                xmlFENREBEXCoreRecordXmlNode = xmlFENREBEXCoreResponseXmlDocument.GetRecordXmlNode(0);

                // Requires the record to exist and NewAvailableQuantity to be present and
                // non-null; otherwise the target quantity stays empty.
                if (xmlFENREBEXCoreRecordXmlNode != null && xmlFENREBEXCoreRecordXmlNode.ValueExists("NewAvailableQuantity") && !xmlFENREBEXCoreRecordXmlNode.ValueIsNull("NewAvailableQuantity"))
                {
                    xamTargetLocationQuantityFormFieldViewV10.ValueInt = xmlFENREBEXCoreRecordXmlNode.GetValueInteger("NewAvailableQuantity");
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from validation, the network or the server response, is
                // reported through the error dialog using the exception's message.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, ex.Message, ex, StatusMessageType.Generic);
            }
            finally
            {
                await MobileProApp.Instance.ActivityIndicatorPage.DequeuePageIsBusy(true);
            }
        }

        /// <summary>
        /// The getter always returns false, even though the setter passes the value to the base
        /// class, so the page stays editable whatever is assigned.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
            set
            {
                base.IsReadOnly = value;
            }
        }

        /// <summary>
        /// A virtual function specifying the visibility behavior of the Save button.
        /// This is for developers who wish to customize the logic that determines if the save button is hidden or visible.
        /// </summary>
        /// <returns>Always false; this page never shows the save button.</returns>
        protected override bool IsSaveButtonVisible()
        {
            return false;
        }

        /// <summary>
        /// Always false, so the page never reports unsaved changes. Field edits here are sent
        /// through the transfer, not saved.
        /// </summary>
        override public bool IsModified
        {
            get
            {
                return false;
            }
        }
    }
}
