/*
 * Keeps a company-equipment form's CompanyID and AddressID fields in step. When one of them
 * changes and the other is still blank, the other is looked up in the local SQLite store and
 * filled in. FormFieldValueChanged picks a helper by the lower-cased field name, and each helper
 * opens its own connection. After filling a field, a helper calls FormFieldValueChanged again for
 * that field. That second pass does no lookup, because the field that started the chain is no
 * longer blank, so one change causes at most one extra hop before the base handler runs.
 */
using System;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.UI.SystemPages.CompanyEquipmentPage
{
    /// <summary>
    /// Form page that adds only the two-way fill between company and address; all other form
    /// behaviour comes from SystemFormPage.
    /// </summary>
    internal class CompanyEquipmentPageV24 : SystemFormPage
    {
        public CompanyEquipmentPageV24() : base()
        {

        }

        /// <summary>
        /// The fill runs before the base handler. The recursive call made by a helper therefore
        /// reaches the base handler for the filled field before this call reaches it for the
        /// original field. Names are compared lower-cased, so "AddressID" and "addressid" both
        /// match.
        /// </summary>
        protected override void FormFieldValueChanged(FormFieldViewV10 pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV10)
        {
            switch (pxamFormFieldViewV10.mstrFieldName.ToLower())
            {
                case "addressid":

                    // Update Related Customer fields.
                    UpdateCompanyFieldsFromAddress();

                    break;
                case "companyid":

                    //Update related Address singular/plural form fields
                    UpdateAddressFieldsFromCompany();

                    break;

            }

            base.FormFieldValueChanged(pxamFormFieldViewV10, pfptFormFieldViewEventArgsV10);



        }

        /**
         * The related SSOT Wo Company fields will be populated using the Company with the Address ID
         * using the following preference (MailToAddressID, ShipToAddressID, BillToAddressID).
         */
        private void UpdateCompanyFieldsFromAddress()
        {

            var xamCompanyIDFormFieldViewV10 = GetFormFieldView("CompanyID");
            var xamAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            var sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            DynamicTableRecordV10 sqlCompanyDynamicTableRecordV10 = null;

            // The guard means a CompanyID the user already entered is never overwritten, and
            // nothing happens while AddressID is blank.
            try
            {
                // Check if either related SSOT Customer fields have not been populated yet by the User and Address ID has been entered.

                if (string.IsNullOrWhiteSpace(xamCompanyIDFormFieldViewV10.ValueString) && !string.IsNullOrWhiteSpace(xamAddressIDFormFieldViewV10.ValueString))
                {

                    // Find the customers where there MailToAddressID, ShipToAddressID or BillToAddressID is equal to the selected Address ID.
                    // Choosed the best matching Customer to populate the related SSOT Customer fields.

                    sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                    // A CompanyID stored on the address record takes priority over searching
                    // companies by their address columns.
                    var sqlAddressDynamicTableRecordV10 = sqlDynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV10, "Address", xamAddressIDFormFieldViewV10.ValueString);

                    if (!string.IsNullOrWhiteSpace(sqlAddressDynamicTableRecordV10["CompanyID"].ValueString))
                    {
                        sqlCompanyDynamicTableRecordV10 = sqlDynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV10, "Company", sqlAddressDynamicTableRecordV10["CompanyID"].ValueString);
                    }
                    else
                    {

                        // Finds every company that uses the address as ship-to, bill-to or
                        // mail-to; the same address value is bound to all three parameters.
                        var sqlCompanyDynamicTableRecordsV10 =
                            sqlDynamicTableStoreV10.FetchMultiple(sqlMobileProSqliteConnectionV10, "Company", null,
                            "(ShipToAddressID = @ShipToAddressID OR BillToAddressID = @BillToAddressID OR MailToAddressID = @MailToAddressID)",
                            new object[] { xamAddressIDFormFieldViewV10.ValueString, xamAddressIDFormFieldViewV10.ValueString, xamAddressIDFormFieldViewV10.ValueString }, null);


                        // One match is taken as is. Zero matches leave the company null, so no
                        // field is changed.
                        if (sqlCompanyDynamicTableRecordsV10.Count == 1)
                        {
                            sqlCompanyDynamicTableRecordV10 = sqlCompanyDynamicTableRecordsV10[0];
                        }
                        else if (sqlCompanyDynamicTableRecordsV10.Count > 0)
                        {

                            // With several matches the preference is mail-to, then ship-to, then
                            // bill-to. For example, if company A has ShipToAddressID equal to the
                            // address and company B has BillToAddressID equal to it, and no
                            // company matches on mail-to, A is chosen.
                            sqlCompanyDynamicTableRecordV10 = sqlCompanyDynamicTableRecordsV10.Find(sqlDynamicTableRecordV10 => sqlDynamicTableRecordV10["MailToAddressID"].ValueString.Equals(xamAddressIDFormFieldViewV10.ValueString));

                            if (sqlCompanyDynamicTableRecordV10 == null)
                            {
                                sqlCompanyDynamicTableRecordV10 = sqlCompanyDynamicTableRecordsV10.Find(sqlDynamicTableRecordV10 => sqlDynamicTableRecordV10["ShipToAddressID"].ValueString.Equals(xamAddressIDFormFieldViewV10.ValueString));

                                if (sqlCompanyDynamicTableRecordV10 == null)
                                {
                                    sqlCompanyDynamicTableRecordV10 = sqlCompanyDynamicTableRecordsV10.Find(sqlDynamicTableRecordV10 => sqlDynamicTableRecordV10["BillToAddressID"].ValueString.Equals(xamAddressIDFormFieldViewV10.ValueString));
                                }
                            }


                        }
                    }


                    // The connection is released before the recursive change handler runs; that
                    // handler reaches UpdateAddressFieldsFromCompany, which opens its own
                    // connection.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    // When no company was found, CompanyID stays blank and no dependent logic
                    // runs.
                    if (sqlCompanyDynamicTableRecordV10 != null)
                    {
                        xamCompanyIDFormFieldViewV10.ValueString = sqlCompanyDynamicTableRecordV10["CompanyID"].ValueString;

                        // Call dependent field logic upon the related SSOT Customer field being selected.
                        FormFieldValueChanged(xamCompanyIDFormFieldViewV10, null);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                // Failures are rethrown as a MobileProException that keeps the original exception
                // as its inner exception.
                throw new MobileProException("Error occurred while updating related customer fields.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

            }

        }

        /**
         * Fill in related Address fields using the Primary Address Assoc on the Company.
         */
        private void UpdateAddressFieldsFromCompany()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            var xamCompanyIDFormFieldViewV10 = GetFormFieldView("CompanyID");
            var xamAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");
            var sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

            try
            {
                // The connection is opened before the guard is checked, so it is opened even when
                // nothing needs filling; the finally block releases it.
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // Grab related Address fields for Customer if they have not been populated yet.
                if (string.IsNullOrWhiteSpace(xamAddressIDFormFieldViewV10.ValueString) && !string.IsNullOrWhiteSpace(xamCompanyIDFormFieldViewV10.ValueString))
                {
                    // Only the company's MailToAddressID is used in this direction; its ship-to
                    // and bill-to columns are not consulted.
                    var sqlCompanyDynamicTableRecordV10 = sqlDynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV10, "Company", xamCompanyIDFormFieldViewV10.ValueString);
                    var sqlAddressDynamicTableRecordV10 = sqlDynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV10, "Address", sqlCompanyDynamicTableRecordV10["MailToAddressID"].ValueString);
                    // Released before the recursive call. In that call,
                    // UpdateCompanyFieldsFromAddress finds CompanyID already set and does no
                    // lookup.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    // When no address record is found, AddressID stays blank and no dependent
                    // logic runs.
                    if (sqlAddressDynamicTableRecordV10 != null)
                    {
                        xamAddressIDFormFieldViewV10.ValueString = sqlAddressDynamicTableRecordV10["AddressID"].ValueString;

                        // Call dependent field logic upon the related SSOT Address fields being populated.
                        FormFieldValueChanged(xamAddressIDFormFieldViewV10, null);
                    }

                }

            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                // Failures are rethrown as a MobileProException with the original exception
                // inside.
                throw new MobileProException("Error occurred while updating related Address fields.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }




        }



    }


}
