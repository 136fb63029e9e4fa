/*
 * Part line page for an incident. On add it defaults the stock location from the current user's
 * employee record. On save it decides whether vendor cost, unit cost and unit price should be
 * synced, using four flags that carry state between change events and the save.
 * FormFieldValueChanged records an ItemNumber change. SavePageData then checks each modified cost
 * or price field against the item master to record manual edits, marks unedited ones as not to
 * sync when the item number changed, and clears all four flags. A second save step can add a
 * QuantityFilled entry before the base save runs.
 */
using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.SystemPages.IncidentItemPage
{
    internal class IncidentItemPageV13 : SystemFormPage
    {

        /// <summary>
        /// Set when ItemNumber changes and cleared in SavePageData. While it is set, cost and price
        /// fields not flagged as manually edited are excluded from sync on save.
        /// </summary>
        private bool mblnItemNumberSet;
        /// <summary>
        /// Manual-edit flags for the three cost and price fields. Only
        /// CheckIfCostOrPriceHasBeenManuallySet sets them, and the first step of each save clears
        /// them.
        /// </summary>
        private bool mblnVendorCostSet;
        private bool mblnUnitCostSet;
        private bool mblnUnitPriceSet;

        public IncidentItemPageV13() : base()
        {

        }


        /// <summary>
        /// The stock location field view is taken before the base load and its value is read after
        /// it, so the check sees whatever the base load put in.
        /// </summary>
        public async override Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10,
            string pstrSqliteDBSchemaTableName = "*", bool pblnLoadDataImmediately = true,
            bool pblnLoadDataIntoModifiedFormFields = true, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            var xamStockLocationFormFieldV10 = GetFormFieldView("StockLocation");

            // Only the first four arguments are passed, so the base load receives its default for
            // the transaction argument.
            await base.LoadPageData(pfptCenterPageConfigV10,
                pstrSqliteDBSchemaTableName, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields);

            try
            {
                // Runs only in ADD mode with an empty stock location, so an existing part keeps
                // its stored location.
                if (mfptCenterPageConfigV10.Mode == MODE.ADD && string.IsNullOrEmpty(xamStockLocationFormFieldV10.ValueString))
                {
                    var sqlTechnicianDynamicTableStore = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                    sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                    // The Employee record is fetched by the signed-in user's employee code. When
                    // the record is missing or has no stock location, the field stays empty.
                    var sqlTechinicianDynamicTableRecord = sqlTechnicianDynamicTableStore.Fetch(sqlMobileProSqliteConnectionV10,
                        "Employee", MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode);
                    // Released right after the fetch; the finally block also releases it on every
                    // path.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    if (sqlTechinicianDynamicTableRecord != null && !string.IsNullOrEmpty(sqlTechinicianDynamicTableRecord["StockLocation"].ValueString))
                    {
                        xamStockLocationFormFieldV10.ValueString = sqlTechinicianDynamicTableRecord["StockLocation"].ValueString;
                    }

                }

            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }


        }

        /// <summary>
        /// The base handler runs first and only then is the flag set; the name comparison ignores
        /// case.
        /// </summary>
        protected override void FormFieldValueChanged(FormFieldViewV10 pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV10)
        {
            base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV10);

            // Record what fields have been modified by the user.
            if (pxamFormFieldViewV10.mstrFieldName.Equals("ItemNumber", StringComparison.OrdinalIgnoreCase))
            {
                mblnItemNumberSet = true;
            }
        }

        /**
         * Set Boolean Flag if the Unit Price or Unit Cost has been changed by the user.
         */
        private void CheckIfCostOrPriceHasBeenManuallySet(FormFieldViewV10 pxamFormFieldViewV10)
        {
            // vendorCost, unitCost, unitPrice
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV = null;
            var xamItemNumberFormFieldV10 = GetFormFieldView("ItemNumber");

            try
            {
                // Without an item number nothing is flagged, so a cost or price never counts as
                // manual when no item is chosen.
                if (xamItemNumberFormFieldV10.Value != null && !string.IsNullOrWhiteSpace(xamItemNumberFormFieldV10.ValueString))
                {
                    sqlMobileProSqliteConnectionV = MobileProApp.Instance.OpenSqliteConnection();
                    var sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                    var sqlDynamicTableRecordV10 =
                        sqlDynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV, "ItemMaster", xamItemNumberFormFieldV10.ValueString);
                    // A missing ItemMaster record also leaves every flag unchanged.
                    if (sqlDynamicTableRecordV10 != null)
                    {
                        // The field's DefaultValue names the ItemMaster column to compare with.
                        // The field counts as manually set when it is not dependent on ItemNumber,
                        // the column is missing, one side is null while the other is not, or their
                        // doubles differ. For example, with the column holding 12.5, a field value
                        // of 12.5 sets no flag while 14 sets one.
                        if (string.IsNullOrWhiteSpace(pxamFormFieldViewV10.DependentOnField) || !pxamFormFieldViewV10.DependentOnField.Equals("ItemNumber", StringComparison.OrdinalIgnoreCase)
                            || !sqlDynamicTableRecordV10.ContainsKey(pxamFormFieldViewV10.DefaultValue) || (sqlDynamicTableRecordV10[pxamFormFieldViewV10.DefaultValue].Value == null
                            && pxamFormFieldViewV10.ValueDouble != null) || (pxamFormFieldViewV10.Value == null && sqlDynamicTableRecordV10[pxamFormFieldViewV10.DefaultValue].Value != null)
                            || pxamFormFieldViewV10.ValueDouble != sqlDynamicTableRecordV10[pxamFormFieldViewV10.DefaultValue].ValueDouble)
                        {
                            // Field names other than the three cost and price names set no flag.
                            switch (pxamFormFieldViewV10.mstrFieldName.ToLower())
                            {

                                case "vendorcost":
                                    mblnVendorCostSet = true;
                                    break;
                                case "unitcost":
                                    mblnUnitCostSet = true;
                                    break;
                                case "unitprice":
                                    mblnUnitPriceSet = true;
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are wrapped in a MobileProException; the finally block releases the
                // connection whether or not the check succeeds.
                throw new MobileProException("Error occurred while checking if Unit Price or Unit Cost have been changed by the user.", ex,
                    StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV);

            }

        }

        /// <summary>
        /// The first try block handles cost and price, the second handles quantity, and each wraps
        /// failures in its own MobileProException. A failure in either one stops the save before
        /// base.SavePageData.
        /// </summary>
        protected override async Task SavePageData()
        {

            try
            {
                FormFieldViewV10 fptVendorCostformFieldViewV10 = GetFormFieldView("VendorCost");
                FormFieldViewV10 fptUnitCostformFieldViewV10 = GetFormFieldView("UnitCost");
                FormFieldViewV10 fptUnitPriceformFieldViewV10 = GetFormFieldView("UnitPrice");

                // All three fields must exist on the form. If one is missing, the save stops with
                // a MobileProException that the catch below wraps again.
                if (fptVendorCostformFieldViewV10 == null)
                {
                    throw new MobileProException("Step 1 fptVendorCostformFieldViewV10 is null",
                        StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                if (fptUnitCostformFieldViewV10 == null)
                {
                    throw new MobileProException("Step 2 fptUnitCostformFieldViewV10 is null",
                        StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                if (fptUnitPriceformFieldViewV10 == null)
                {
                    throw new MobileProException("Step 3 fptUnitPriceformFieldViewV10 is null",
                        StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                // Determine if the user has manually set the Unit Price or Unit Cost.
                if (fptVendorCostformFieldViewV10.IsModified)
                {
                    // Only modified fields are compared against the item master, so an untouched
                    // field never counts as manually set.
                    CheckIfCostOrPriceHasBeenManuallySet(fptVendorCostformFieldViewV10);
                }

                if (fptUnitCostformFieldViewV10.IsModified)
                {
                    CheckIfCostOrPriceHasBeenManuallySet(fptUnitCostformFieldViewV10);
                }

                if (fptUnitPriceformFieldViewV10.IsModified)
                {
                    CheckIfCostOrPriceHasBeenManuallySet(fptUnitPriceformFieldViewV10);
                }

                // When the item number changed, each cost or price field the user did not set by
                // hand gets mblnSyncToRalrivel false. Fields without a DynamicTableFieldV10 are
                // skipped.
                if (mblnItemNumberSet)
                {
                    // Set fields to not sync if they have not been manually changed and the Item Number has been changed.

                    if (!mblnVendorCostSet
                        && fptVendorCostformFieldViewV10.DynamicTableFieldV10 != null)
                    {
                        fptVendorCostformFieldViewV10.DynamicTableFieldV10.mblnSyncToRalrivel = false;
                    }

                    if (!mblnUnitCostSet
                        && fptUnitCostformFieldViewV10.DynamicTableFieldV10 != null)
                    {
                        fptUnitCostformFieldViewV10.DynamicTableFieldV10.mblnSyncToRalrivel = false;
                    }

                    if (!mblnUnitPriceSet
                        && fptUnitPriceformFieldViewV10.DynamicTableFieldV10 != null)
                    {
                        fptUnitPriceformFieldViewV10.DynamicTableFieldV10.mblnSyncToRalrivel = false;
                    }

                }

                //Clear Variables.
                mblnItemNumberSet = false;
                // All four flags are reset here, so they describe edits made since the last save.
                // An exception thrown earlier in this block leaves them as they were.
                mblnUnitCostSet = false;
                mblnUnitPriceSet = false;
                mblnVendorCostSet = false;
            }
            catch (Exception ex)
            {
                throw new MobileProException("Failed to calculate unit cost or price while saving Part.", ex,
                    StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            try
            {

                var xamIsQuantityFulfilledFormFieldV10 = GetFormFieldView("QuantityFulfilled");
                var xamRequisitionRequiredFormFieldV10 = GetFormFieldView("RequisitionRequired");
                var xamQuantityFormFieldV10 = GetFormFieldView("Quantity");

                // Applies only outside ADD mode and only when RequisitionRequired has a value.
                if (mfptCenterPageConfigV10.Mode != MODE.ADD && xamRequisitionRequiredFormFieldV10.Value != null)
                {
                    // When no requisition is required and the fulfilled quantity differs from the
                    // quantity, QuantityFilled is set to the full quantity. For example, Quantity
                    // 5 and QuantityFulfilled 3 give QuantityFilled 5; equal values add nothing.
                    if (xamRequisitionRequiredFormFieldV10.ValueInt == 0 && xamIsQuantityFulfilledFormFieldV10.Value != null 
                        && xamQuantityFormFieldV10.Value != null && xamIsQuantityFulfilledFormFieldV10.ValueDouble != xamQuantityFormFieldV10.ValueDouble)
                    {
                        // Created once with mblnSaveToSqliteDB false, so the entry travels with
                        // the record into the base save but is not written to SQLite.
                        if(!DynamicTableFieldRecordV10.ContainsKey("QuantityFilled"))
                        {
                            var sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                            sqlDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                            DynamicTableFieldRecordV10.Add("QuantityFilled", sqlDynamicTableFieldV10);
                        }

                        DynamicTableFieldRecordV10["QuantityFilled"].ValueDouble = xamQuantityFormFieldV10.ValueDouble;
                    }

                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Failed to update quantity fulfilled.", ex,
                    StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            // The base save runs only after both steps above succeed.
            await base.SavePageData();



        }
    }

}
