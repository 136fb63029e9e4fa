/*
 * Displays one record through form metadata read from the local SQLite store, and lets the user
 * edit it. LoadPage reads the metadata on a short-lived connection, fills in the form's dependent
 * entities if they are empty, checks read permission, builds the UI unless the page is in
 * table-row mode, and then loads the data. Each form field view is built on first request by
 * GetFormFieldView, bound to a column of DynamicTableFieldRecordV10 and cached by field name, so
 * later calls reuse it. The orientation methods reflow each tab's section layout and update the
 * table field of the visible tab. UpdateIDField applies an ID change to the page and to its table
 * fields, then reloads.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using Ralrivel.MobilePro.Core;
using Telerik.XamarinForms.PdfViewer;
using Telerik.XamarinForms.Primitives;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.Data.System.FormSection;
using Ralrivel.MobilePro.Data.System.FormTab;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomScrollView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.TableFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormTabView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView;
using Ralrivel.MobilePro.UI.Toolkit.Workflow;
using Ralrivel.MobilePro.UI.Toolkit.Workflow.WorkflowActionButtonView;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Telerik.XamarinForms.Input;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.Data.System.WorkflowProcess;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using SysUtils = Ralrivel.MobilePro.Utilities.SysUtils;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemFormPage : CenterPageV10
    {
        /// <summary>
        /// Form metadata fetched by LoadPageMetaData; it stays null until then, and RecordID,
        /// UpdateIDField, the title code and DatabaseColumnExists all dereference it.
        /// </summary>
        public FormModelV10 msqlFormModelV10;

        protected List<FormTabModelV10> mlstFormTabModelV10s;

        protected List<FormSectionModelV10> mlstFormSectionModelV10s;

        protected List<FormFieldModelV10> mlstFormFieldModelV10s;

        /// <summary>
        /// Schema of the form's base table; a second schema for the update table follows, and
        /// LoadPageSyncErrorText requires both to be editable.
        /// </summary>
        protected MobileDBSchemaModelV10 msqlMobileDBSchemaModelV10;

        protected MobileDBSchemaModelV10 msqlMobileDBSchemaUpdateTableModelV10;

        /// <summary>
        /// Column schema of the base table; GetFormFieldView refuses any field name that has no
        /// entry here, matched ordinally and without regard to case.
        /// </summary>
        protected List<MobileDBSchemaColumnModelV10> mlstMobileDBSchemaColumnModelV10;

        protected FormTabViewV10 mxamVisibleFormTabViewV10;

        /// <summary>
        /// The record the field views bind to; the property below rejects null, but the field
        /// itself is null until first set, which is why GetFormFieldView and UpdateIDField test it.
        /// </summary>
        private DynamicTableRecordV10 mdicDynamicTableFieldRecordV10;

        public DynamicTableRecordV10 DynamicTableFieldRecordV10
        {
            get
            {
                return this.mdicDynamicTableFieldRecordV10;
            }
            set
            {
                if (value == null)
                {
                    throw new MobileProException("Error setting Record Data. Value cannot be null.", StatusMessageType.Generic);
                }
                this.mdicDynamicTableFieldRecordV10 = value;
            }
        }

        /// <summary>
        /// Cache of field views keyed case-insensitively, so "Name" and "NAME" resolve to the same
        /// view; GetFormFieldView fills it and GetFormFieldsViewV1s exposes it.
        /// </summary>
        protected Dictionary<string, FormFieldViewV10> mdicFormFieldViewV10s = new Dictionary<string, FormFieldViewV10>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tab views keyed case-insensitively; both orientation methods walk every entry to restyle
        /// its section container.
        /// </summary>
        protected Dictionary<string, FormTabViewV10> mdicFormTabViews = new Dictionary<string, FormTabViewV10>(StringComparer.OrdinalIgnoreCase);

        protected List<WorkflowActionModelV10> mlstWorkflowActionModelV10s;

        protected WorkflowProcessModelV10 msqlWorkflowProcessModelV10;

        private FormTabViewV10 mxamInitialFormTabViewV10;

        private Dictionary<string, PendingOnDemandRecordData> mdicPendingOnDemandLookupRecords = new Dictionary<string, PendingOnDemandRecordData>(StringComparer.OrdinalIgnoreCase);

        private bool mblnDisableFormFieldValueChangeEvent;

        private bool mblnIsReadOnly;

        private string mstrCurrentWorkflowActionStatus;

        private DateTime mdatXxamSystemFormMainScrollView = DateTime.MinValue;

        public List<WorkflowActionButtonViewV10> mlstWorkflowActionButtonViewV10 = new List<WorkflowActionButtonViewV10>();

        private List<TableFormFieldViewV10> mlstLoadedTableFormFieldViewV10s = new List<TableFormFieldViewV10>();

        private SystemFormPageV10 mxamlSystemFormPageV10;
        public MobileProSqliteTransactionV10 msqlRefreshMobileProSqliteTransactionV10;

        /// <summary>
        /// While false, each orientation method parks the overlay grid below the page by
        /// translating it down by the page height.
        /// </summary>
        private bool mblnOverlayIsVisible;

        public TableRowViewV10 mxamTableRowViewV10;

        /// <summary>
        /// Field initializers run before this body, so the dictionaries already exist here; the tab
        /// dictionary is still empty, so the layout call can only affect the table field and the
        /// overlay.
        /// </summary>
        public SystemFormPage()
        {
            this.InitializeComponent();
            // Reserves 24 units at the bottom when the device reports a home indicator, so the
            // form content stays clear of it.
            if (DependencyService.Get<IUtilities>().HomeIndicatorExists())
            {
                xxamWrapperSystemFormAbsoluteLayout.Margin = new Thickness(0, 0, 0, 24);
            }
            if (this.IsLandscapeMode())
                this.SetupLandscapeLayout();
            else
                this.SetupPortraitLayout();
            mxamlSystemFormPageV10 = MobileProVersionFactory.CreateVersionedObject<SystemFormPageV10>();
        }

        /// <summary>
        /// Converts the textual ID from the page configuration into the C# type named by the
        /// base-table schema's ID data type; it needs LoadPageMetaData to have run first.
        /// </summary>
        public object RecordID
        {
            get
            {
                return MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().ConvertTextToCSharpType(mfptCenterPageConfigV10.ID, msqlMobileDBSchemaModelV10.menmIDFieldDataType);
            }
        }
        /// <summary>
        /// Lays section containers out as wrapping rows in which each section gets half the width,
        /// so two sections share a row; a lone last section on an odd count is given Auto basis
        /// instead.
        /// </summary>
        public override void SetupLandscapeLayout()
        {
            foreach (KeyValuePair<String, FormTabViewV10> entry in mdicFormTabViews)
            {
                Int32 intFormTabSectionIndex = 0;
                FlexLayout xxamFormSectionsContainerFlexLayout = entry.Value.FindByName<FlexLayout>("xxamFormSectionsContainerFlexLayout");
                if (xxamFormSectionsContainerFlexLayout != null)
                {
                    xxamFormSectionsContainerFlexLayout.Direction = FlexDirection.Row;
                    xxamFormSectionsContainerFlexLayout.AlignItems = FlexAlignItems.Center;
                    xxamFormSectionsContainerFlexLayout.Wrap = FlexWrap.Wrap;
                    foreach (var child in xxamFormSectionsContainerFlexLayout.Children)
                    {
                        intFormTabSectionIndex += 1;
                        // Counter is 1-based and compared with the child count, so with 3 sections
                        // the first two get half width and the third, being last and odd, gets
                        // Auto; with 4 sections all four get half width.
                        if (xxamFormSectionsContainerFlexLayout.Children.Count == intFormTabSectionIndex && intFormTabSectionIndex % 2 != 0)
                        {
                            FlexLayout.SetBasis(child, FlexBasis.Auto);
                        }
                        else
                        {
                            FlexLayout.SetBasis(child, new FlexBasis(.5f, true));
                        }
                    }
                }
            }
            var xxamTableFormFieldView = this.GetTableFormFieldView(mxamVisibleFormTabViewV10);
            if (xxamTableFormFieldView != null)
            {
                this.UpdateTableFormFieldView(xxamTableFormFieldView);
            }
            if (!mblnOverlayIsVisible)
            {
                xxamSystemFormOverlayGrid.TranslationY = this.Height;
            }
        }
        /// <summary>
        /// Stacks sections in a single non-wrapping column and resets every section to Auto basis,
        /// undoing the half-width basis that landscape assigns.
        /// </summary>
        public override void SetupPortraitLayout()
        {
            foreach (KeyValuePair<String, FormTabViewV10> entry in mdicFormTabViews)
            {
                FlexLayout xxamFormSectionsContainerFlexLayout = entry.Value.FindByName<FlexLayout>("xxamFormSectionsContainerFlexLayout");
                if (xxamFormSectionsContainerFlexLayout != null)
                {
                    xxamFormSectionsContainerFlexLayout.Direction = FlexDirection.Column;
                    xxamFormSectionsContainerFlexLayout.AlignItems = FlexAlignItems.Start;
                    xxamFormSectionsContainerFlexLayout.Wrap = FlexWrap.NoWrap;
                    foreach (var child in xxamFormSectionsContainerFlexLayout.Children)
                    {
                        FlexLayout.SetBasis(child, FlexBasis.Auto);
                    }
                }
            }
            var xxamTableFormFieldView = this.GetTableFormFieldView(mxamVisibleFormTabViewV10);
            if (xxamTableFormFieldView != null)
            {
                this.UpdateTableFormFieldView(xxamTableFormFieldView);
            }
            if (!mblnOverlayIsVisible)
            {
                xxamSystemFormOverlayGrid.TranslationY = this.Height;
            }
        }

        #region RefreshPage
        /// <summary>
        /// The base refresh always receives true for dirty fields whatever the caller passed; the
        /// caller's flag reaches only LoadPageData, and validation is reset after the new data is
        /// loaded.
        /// </summary>
        public override async System.Threading.Tasks.Task RefreshPage(string pstrEntity = "*", bool pblnRefreshDataImmediately = true, bool pblnRefreshDirtyFormFields = true)
        {
            await base.RefreshPage(pstrEntity, pblnRefreshDataImmediately, true);
            await this.LoadPageData(mfptCenterPageConfigV10, pstrEntity, pblnRefreshDataImmediately, pblnRefreshDirtyFormFields);
            this.ResetPageDataValidation();
        }
        #endregion

        #region UpdateIDField
        /// <summary>
        /// Reacts to a record ID changing from an old value to a new one in some table. Three cases
        /// are tried in order: the loaded record's own ID was swapped, a column of the record held
        /// the old value, or no record matched but the page configuration's ID text equals the old
        /// value. Table fields are told about the swap in every case, and the page reloads only
        /// when a case matched and the caller allows it.
        /// </summary>
        public virtual async System.Threading.Tasks.Task UpdateIDField(object pobjOldIDValue, object pobjNewIDValue, string pstrSQLTableName, string pstrColumnName, bool pblnRefreshIfSwappedFieldFound = true)
        {
            bool blnRefreshPage = false;
            if (pstrSQLTableName.Equals(msqlFormModelV10.mstrUpdateTable, StringComparison.CurrentCultureIgnoreCase)
                && DynamicTableFieldRecordV10 != null
                && DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].Value.Equals(pobjOldIDValue))
            {
                // Both the configuration ID, which RecordID reads, and the record's ID field are
                // moved to the new value, so the reload fetches the record under its new key.
                mfptCenterPageConfigV10.ID = pobjNewIDValue.ToString();
                DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].Initialize(pobjNewIDValue, pobjNewIDValue);
                blnRefreshPage = true;
            }
            else if (DynamicTableFieldRecordV10 != null && DynamicTableFieldRecordV10.ContainsKey(pstrColumnName)
                && Equals(DynamicTableFieldRecordV10[pstrColumnName].Value, pobjOldIDValue))
            {
                // A column such as a reference to another table still holds the old ID; nothing is
                // rewritten here, and the reload fetches the current value. The static Equals
                // tolerates a null column value.
                blnRefreshPage = true;
            }
            else if (pstrSQLTableName.Equals(msqlFormModelV10.mstrUpdateTable, StringComparison.CurrentCultureIgnoreCase)
                && mfptCenterPageConfigV10.ID.Equals(pobjOldIDValue.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                // Covers a page whose record is not loaded or whose ID field did not match; only
                // the configuration text is updated, compared case-insensitively, e.g. "abc"
                // matches old value "ABC".
                mfptCenterPageConfigV10.ID = pobjNewIDValue.ToString();
                blnRefreshPage = true;
            }
            // Only table fields whose views have already been created receive the swap; table
            // fields never requested through GetFormFieldView are skipped.
            foreach (FormFieldModelV10 lstSQLFormFieldModelV10 in mlstFormFieldModelV10s)
            {
                if (lstSQLFormFieldModelV10.menmControlType == FieldControlType.Table
                    && mdicFormFieldViewV10s.ContainsKey(lstSQLFormFieldModelV10.mstrFieldName))
                {
                    TableFormFieldViewV10 xamTableFormFieldView = mdicFormFieldViewV10s[lstSQLFormFieldModelV10.mstrFieldName] as TableFormFieldViewV10;
                    if (xamTableFormFieldView != null && xamTableFormFieldView.mxamMProTableView != null)
                    {
                        await xamTableFormFieldView.mxamMProTableView.UpdateIDFieldOfRows(pobjOldIDValue, pobjNewIDValue, pstrSQLTableName, pstrColumnName, pblnRefreshIfSwappedFieldFound);
                    }
                }
            }
            if (blnRefreshPage && pblnRefreshIfSwappedFieldFound)
            {
                await RefreshPage("*", true, false);
            }
        }
        #endregion UpdateIDField

        #region UpdateValue
        public bool DisableFormFieldValueChangeEvent
        {
            get
            {
                return this.mblnDisableFormFieldValueChangeEvent;
            }
            set
            {
                this.mblnDisableFormFieldValueChangeEvent = value;
            }
        }
        #endregion

        #region GetFormFieldView
        /// <summary>
        /// Builds a field view on first request and afterwards returns the cached one without
        /// repeating any check. The name must exist in the base-table column schema and, if a
        /// record is loaded, in the record as well. Form-field metadata is used when a match
        /// exists, otherwise the view is set up from the name alone. Any failure, including the two
        /// checks here, is wrapped with the field name.
        /// </summary>
        public FormFieldViewV10 GetFormFieldView(string pstrFieldName)
        {
            try
            {
                if (!FormFieldExists(pstrFieldName))
                {
                    MobileDBSchemaColumnModelV10 sqlMobileDBSchemaColumnModelV10 = mlstMobileDBSchemaColumnModelV10.Find(lsqlMobileDBSchemaColumnModelV10 => lsqlMobileDBSchemaColumnModelV10.mstrColumnName.Equals(pstrFieldName, StringComparison.OrdinalIgnoreCase));

                    if (sqlMobileDBSchemaColumnModelV10 == null)
                    {
                        throw new MobileProException("Could not find MobileDBSchemaColumn record with column name '" + pstrFieldName + "'.", StatusMessageType.Generic);
                    }

                    if (DynamicTableFieldRecordV10 != null && !DynamicTableFieldRecordV10.ContainsKey(pstrFieldName))
                    {
                        throw new MobileProException("Sqlite table '" + msqlFormModelV10.mstrBaseTable + " does not contain column '" + pstrFieldName + "'.", StatusMessageType.Generic);
                    }

                    var xxamSystemFormFieldView = MobileProVersionFactory.CreateVersionedObject<FormFieldViewV10>();
                    xxamSystemFormFieldView.msqlMobileDBSchemaColumnModelV10 = sqlMobileDBSchemaColumnModelV10;
                    // With no record loaded, the view is created without a bound column; a view
                    // cached this way stays unbound even after a record is assigned.
                    if (DynamicTableFieldRecordV10 != null)
                    {
                        xxamSystemFormFieldView.DynamicTableFieldV10 = DynamicTableFieldRecordV10[pstrFieldName];
                    }

                    // Field metadata is matched with current-culture case-insensitive comparison,
                    // whereas the schema lookup above is ordinal; a field such as
                    // MOBILEPROSYNCERRORTEXT with no form-field row falls to the name-only setup.
                    FormFieldModelV10 sqlMatchingSQLFormFieldModelV10 = mlstFormFieldModelV10s.Find(sqlMatchingFormFieldModelV10 => sqlMatchingFormFieldModelV10.mstrFieldName.Equals(pstrFieldName, StringComparison.CurrentCultureIgnoreCase));
                    if (sqlMatchingSQLFormFieldModelV10 != null)
                    {
                        xxamSystemFormFieldView.Initialize(this, sqlMatchingSQLFormFieldModelV10);
                    }
                    else
                    {
                        xxamSystemFormFieldView.Initialize(this, pstrFieldName);
                    }

                    // The view is cached only after Initialize returns, so a failed initialization
                    // leaves no entry and the next call tries again.
                    mdicFormFieldViewV10s.Add(pstrFieldName, xxamSystemFormFieldView);
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error accessing formfield '" + pstrFieldName + "'.", ex, StatusMessageType.Generic);
            }

            return mdicFormFieldViewV10s[pstrFieldName];
        }
        #endregion

        #region FormFieldExists
        public bool FormFieldExists(string pstrFieldName)
        {
            return mdicFormFieldViewV10s.ContainsKey(pstrFieldName);
        }
        #endregion

        #region DatabaseColumnExists
        /// <summary>
        /// Asks the live SQLite schema of the base table, unlike GetFormFieldView, which checks
        /// only the column list loaded with the metadata.
        /// </summary>
        public bool DatabaseColumnExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrFieldname)
        {
            return MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().ColumnExists(psqlMobileProSqliteConnectionV10, msqlFormModelV10.mstrBaseTable, pstrFieldname);
        }
        #endregion

        #region GetFormFieldsViewV1s
        /// <summary>
        /// Returns the cache itself, not a copy, so changes made by a caller alter what
        /// GetFormFieldView returns.
        /// </summary>
        public Dictionary<string, FormFieldViewV10> GetFormFieldsViewV1s()
        {
            return mdicFormFieldViewV10s;
        }
        #endregion

        #region LoadPage
        /// <summary>
        /// Remembers the row view, then delegates; the cast of null to CenterPageV10 picks the
        /// overriding overload instead of calling this method again.
        /// </summary>
        public async System.Threading.Tasks.Task LoadPage(CenterPageConfigV10 pfptCenterPageConfigV10, TableRowViewV10 pxamTableRowViewV10)
        {
            mxamTableRowViewV10 = pxamTableRowViewV10;
            await this.LoadPage(pfptCenterPageConfigV10, (CenterPageV10)null);
        }
        // Populates the instance attributes and loads the UI
        public override async System.Threading.Tasks.Task LoadPage(CenterPageConfigV10 pfptCenterPageConfigV10, CenterPageV10 pfptParentCenterPageV10 = null)
        {
            await base.LoadPage(pfptCenterPageConfigV10, pfptParentCenterPageV10);
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            try
            {
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                LoadPageMetaData(sqlMobileProSqliteConnectionV10); // load schema & form data

                // The connection is released before a transaction is begun; the finally block
                // below also releases it if LoadPageMetaData throws.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                // Dependent entities are computed and stored only while the form's value is empty;
                // the form model goes by ref, so the store may replace msqlFormModelV10 itself.
                if (String.IsNullOrWhiteSpace(msqlFormModelV10.mstrDependentEntities))
                {
                    try
                    {
                        sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                        FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                        sqlFormStoreV10.UpdateDependentEntities(sqlMobileProSqliteTransactionV10, ref msqlFormModelV10);

                        sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                    }
                    finally
                    {
                        // Runs whether or not the commit was reached, so the transaction is always
                        // disposed.
                        MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                    }
                }

                // Checked after metadata loads but before any UI or data, so a form without read
                // access never shows content.
                if (!msqlFormModelV10.mblnSecurityAllowRead)
                {
                    throw new MobileProException("You do not have permission to access the '" + msqlFormModelV10.mstrTitle + "' form", StatusMessageType.Generic); ;
                }
                // Table-row mode builds no UI but still loads the record data.
                if (pfptCenterPageConfigV10.Mode != MODE.TABLEROW)
                {
                    this.LoadPageUI();
                }
                await this.LoadPageData(pfptCenterPageConfigV10, "*");
            }
            catch (Exception ex)
            {
                // Every failure, the permission error included, is rethrown tagged as a Sqlite
                // status with the form's document name.
                throw new MobileProException("Error loading form '" + mfptCenterPageConfigV10.Document + "'", ex, StatusMessageType.Sqlite);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }
        #endregion LoadPage

        #region LoadPageMetaData
        /// <summary>
        /// Everything is fetched by the configured document name on the caller's connection; the
        /// form row must exist first because the base and update table names come from it.
        /// </summary>
        protected virtual void LoadPageMetaData(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            try
            {
                FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                FormTabStoreV10 sqlFormTabStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormTabStoreV10>();
                FormSectionStoreV10 sqlFormSectionStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormSectionStoreV10>();
                FormFieldStoreV10 sqlFormFieldStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormFieldStoreV10>();

                msqlFormModelV10 = sqlFormStoreV10.FetchFormByFormName(psqlMobileProSqliteConnectionV10, mfptCenterPageConfigV10.Document);
                if (msqlFormModelV10 == null)
                {
                    throw new MobileProException("Could not find metadata for form '" + mfptCenterPageConfigV10.Document + "' on the device. Ensure you have security access for this form.", StatusMessageType.Generic);
                }
                mlstFormTabModelV10s = sqlFormTabStoreV10.FetchFormTabsByFormName(psqlMobileProSqliteConnectionV10, mfptCenterPageConfigV10.Document);
                mlstFormSectionModelV10s = sqlFormSectionStoreV10.FetchFormSectionsByFormName(psqlMobileProSqliteConnectionV10, mfptCenterPageConfigV10.Document);
                mlstFormFieldModelV10s = sqlFormFieldStoreV10.FetchFormFieldsByFormName(psqlMobileProSqliteConnectionV10, mfptCenterPageConfigV10.Document);
                msqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(msqlFormModelV10.mstrBaseTable, psqlMobileProSqliteConnectionV10);
                msqlMobileDBSchemaUpdateTableModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(msqlFormModelV10.mstrUpdateTable, psqlMobileProSqliteConnectionV10);
                mlstMobileDBSchemaColumnModelV10 = MobileProApp.Instance.GetMobileDBSchemaColumnModelV10List(msqlFormModelV10.mstrBaseTable, psqlMobileProSqliteConnectionV10);
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error loading metadata for form '" + mfptCenterPageConfigV10.Document + "'", ex, StatusMessageType.Sqlite);
            }
        }
        #endregion LoadPageMetaData

        #region LoadPageTitle
        /// <summary>
        /// Outside add mode the title is the form title, a dash and the formatted value of the
        /// title field, falling back to the ID field. For a form titled "Order" with no title field
        /// and an ID that formats as "42", the result is "Order - 42"; in add mode it is "New -
        /// Order".
        /// </summary>
        public void LoadPageTitle()
        {
            if (mfptCenterPageConfigV10.Mode != MODE.ADD)
            {
                this.Title = msqlFormModelV10.mstrTitle + " - " + (!string.IsNullOrEmpty(msqlFormModelV10.mstrTitleField)
                   ? SysUtils.SysUtilsV10.FormatValue(GetFormFieldView(msqlFormModelV10.mstrTitleField).Value, GetFormFieldView(msqlFormModelV10.mstrTitleField).DataType)
                   : SysUtils.SysUtilsV10.FormatValue(GetFormFieldView(msqlFormModelV10.mstrIDField).Value, GetFormFieldView(msqlFormModelV10.mstrIDField).DataType));
            }
            else
            {
                this.Title = "New - " + msqlFormModelV10.mstrTitle;
            }
        }
        #endregion LoadPageTitle

        #region LoadPageSyncErrorText
        /// <summary>
        /// The banner shows only when both the base and update tables are editable and the record's
        /// sync-error flag is 1; because of short-circuiting, the flag's field view is not even
        /// created for tables that are not editable. The stored error text goes through the
        /// upload-queue store's extractor before display.
        /// </summary>
        protected void LoadPageSyncErrorText()
        {
            if (msqlMobileDBSchemaModelV10.mblnIsEditableTable && msqlMobileDBSchemaUpdateTableModelV10.mblnIsEditableTable && GetFormFieldView("MOBILEPROSYNCERROROCCURRED").ValueInt == 1)
            {
                UploadSyncQueueStoreV10 adminTableSqliteStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
                xxamHeaderSyncErrorMessageStackLayout.IsVisible = true;
                xxamHeaderSyncErrorMessageLabel.Text = adminTableSqliteStoreV10.ExtractRootServerSyncErrorMessage(GetFormFieldView("MOBILEPROSYNCERRORTEXT").ValueString);
            }
            else
            {
                xxamHeaderSyncErrorMessageStackLayout.IsVisible = false;
            }
        }
        #endregion LoadPageSyncErrorText
    }
}
