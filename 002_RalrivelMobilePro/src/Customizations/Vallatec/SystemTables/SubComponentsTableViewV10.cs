/*
 * Handles the add-new action of a table view embedded in a form. It fills a page configuration in
 * add mode and, when the parent page is a SystemFormPage, carries that page's link field and value
 * across and points the page at a subcomponent form chosen by the parent's UDF_TYPE field. It then
 * asks the main detail page to load it through MessagingCenter. The SQLite connection is opened
 * inside the try and released in the finally, so it is released even when a form-field lookup
 * throws.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Customizations.Vallatec.SystemTables
{
    internal class SubComponentsTableViewV10 : MProTableView
    {

        protected override bool OnAddNew()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnection = null;

            CenterPageConfigV10 cpcCenterPageConfigV10 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();

            try
            {
                cpcCenterPageConfigV10.ID = null;
                cpcCenterPageConfigV10.Title = "New - " + msqlTableDefModelV10.mstrTitle;
                cpcCenterPageConfigV10.Type = CenterPageType.FORM;
                cpcCenterPageConfigV10.Mode = MODE.ADD;
                // The table definition supplies the default form. It is replaced below whenever
                // the parent page is a SystemFormPage; for example, a UDF_TYPE value of PUMP
                // selects MPRO_SUBCOMPONENT_PUMP.
                cpcCenterPageConfigV10.Document = msqlTableDefModelV10.mstrNewRecordForm;

                if (mxamParentCenterPageV10 is SystemFormPage systemFormPage)
                {
                    if (systemFormPage != null)
                    {
                        // Link field and value are set only when the field model names a lookup
                        // link field. The value is read from the parent form's field of that name
                        // and formatted by that field's data type.
                        if (!String.IsNullOrWhiteSpace(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField))
                        {
                            cpcCenterPageConfigV10.LinkField = mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField;
                            cpcCenterPageConfigV10.LinkValue = SysUtilsV10.FormatValue(systemFormPage.GetFormFieldView(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField).Value,
                                                                                       systemFormPage.GetFormFieldView(mxamParentFormTableFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField).DataType);
                        }

                        sqlMobileProSqliteConnection = MobileProApp.Instance.OpenSqliteConnection();

                        //Retreieve the Subcomponent Record associated with this parent record
                        cpcCenterPageConfigV10.Document = "MPRO_SUBCOMPONENT_" + systemFormPage.GetFormFieldView("UDF_TYPE").ValueString;
                    }
                }
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
            }

            // The new-record page is opened through this message rather than through the return
            // value, and false is returned on every path that gets here.
            MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", cpcCenterPageConfigV10);

            return false;
        }

    }
}
