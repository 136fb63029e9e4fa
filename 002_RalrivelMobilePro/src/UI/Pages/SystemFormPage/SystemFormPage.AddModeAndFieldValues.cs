/*
 * Sets up a new record when the form page enters add mode, and handles the page's field values,
 * signature helper fields, workflow buttons, read-only state and context menu. EnterAddMode
 * replaces DynamicTableFieldRecordV10 with a fresh record and gives it an ID. It then rebinds
 * every view in mdicFormFieldViewV10s to that record's fields and writes default values. The
 * mblnDisableFormFieldValueChangeEvent flag is true during that work, so OnFormFieldValueChanged
 * skips FormFieldValueChanged until binding ends. ChangeFormFieldValue calls FormFieldValueChanged
 * directly without checking that flag. The record, keyed by field name, is the state that the
 * field views, the signature loader, the workflow toolbar and the context menu all read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.ButtonFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SelectFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Workflow.WorkflowActionButtonView;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.Data.System.WorkflowProcess;
using Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SignatureFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FileUploadFormFieldView;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    public partial class SystemFormPage : CenterPageV10
    {
        /// <summary>
        /// Initializes the new block entered by a user
        /// </summary>
        private void EnterAddMode()
        {
            // Holds the lowest integer key already stored in the local table, then becomes the new
            // ID. Null in either of these two variables counts as -1 in the comparison further
            // down.
            int? lintID;
            // Stays null unless the main page and its tabbed detail page both exist.
            int? lintLowestTempID;

            lintLowestTempID = null;
            // The same store creates the new record and, for INT IDs, queries the smallest key
            // already in the table.
            var lfptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            // Starts null and is opened only for INT IDs. The finally block passes it to Dispose
            // on every path.
            MobileProSqliteConnectionV10 lsqlMobileProSqliteConnectionV10 = null;

            try
            {
                // The check runs before any record is created, so a refusal leaves the page's
                // current record and field views as they were.
                if (msqlMobileDBSchemaUpdateTableModelV10.mblnIsEditableTable == false)
                {
                    throw new MobileProException($"'Is Editable Table' for {msqlMobileDBSchemaUpdateTableModelV10.mstrName} is not configured to add.", StatusMessageType.Generic);
                }

                // Replaces the page's record with an empty one for the form's base table. Every
                // bound field view is pointed at this record in the loop further down.
                DynamicTableFieldRecordV10 = lfptDynamicTableStoreV10.NewRecord(msqlFormModelV10.mstrBaseTable);

                // How the ID is filled depends on its column type. For any type other than these
                // three, the ID field keeps whatever NewRecord gave it and the page config ID is
                // not touched.
                if (msqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.UNIQUEIDENTIFIER)
                {
                    // A GUID made on the device is unique without any database lookup. The same
                    // string is copied into the page config so both stay in step.
                    DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].ValueString = Guid.NewGuid().ToString();
                    mfptCenterPageConfigV10.ID = DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].ValueString;
                }
                else if (msqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.VARCHAR ||
                         msqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.NVARCHAR)
                {
                    // Null ID fields are not allowed, set to empty string.
                    mfptCenterPageConfigV10.ID = "";
                    DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].ValueString = "";
                }
                else if (msqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.INT)
                {
                    // A connection is opened only here, because only the integer case needs to
                    // query existing keys.
                    lsqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                    // Find the lowest ID in Mobile DB first and then compare it with 
                    // MinTempIntegerID
                    lintID = lfptDynamicTableStoreV10.FetchSmallestIntegerPrimaryKey(lsqlMobileProSqliteConnectionV10, msqlMobileDBSchemaModelV10.mstrName, msqlMobileDBSchemaModelV10.mstrIDFieldName);
                    // The connection is handed to Dispose as soon as the query returns, because
                    // nothing else in add mode uses it.
                    MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnectionV10);

                    // Get the lowest ID in Ralrivel DB
                    // NOTE: In order to sync Temp IDs to Ralrivel, the largest temp ID should be the largest ID in Ralrivel + 1, 
                    //       So if Ralrivel contains ID -3, then Temp ID should be -4
                    if (MobileProApp.Instance.MobileProMainPageV10 != null &&
                        MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null)
                    {
                        // Asks the tabbed page for the lowest temporary integer ID it knows for
                        // this table. The result is combined with the local minimum so a new temp
                        // ID does not clash with either.
                        lintLowestTempID = MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10.GetMinTempIntegerIDValue(msqlMobileDBSchemaModelV10.mstrName);
                    }

                    // Compares with Ralrivel
                    if ((lintLowestTempID ?? -1) < (lintID ?? -1))
                    {
                        lintID = lintLowestTempID;
                    }

                    // Temp integer IDs are negative and count down: the new ID is one below the
                    // lowest ID found locally or in Ralrivel. If nothing is below zero, the first
                    // temp ID is -1. Example: local lowest -3 and Ralrivel lowest -5 gives -6.
                    if ((lintID == null) || (lintID > -1))
                    {
                        // This branch is also taken when both lowest values are zero or positive,
                        // because the comparison above then leaves null or a non-negative number.
                        lintID = SysUtilsV10.cintInitialValueForNewIntegerPrimaryKeyRecords;
                    }
                    else
                    {
                        // Steps one below the lowest value found. With the -5 from the example,
                        // the new ID is -6.
                        lintID--;
                    }

                    // The numeric ID goes into the record, and its string form is stored as the
                    // page config ID.
                    DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].ValueInt = lintID;
                    mfptCenterPageConfigV10.ID = DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].ValueInt.ToString();
                }

                // While this flag is true, OnFormFieldValueChanged ignores changes, so rebinding
                // and default values do not trigger dependent-field updates. The flag is set back
                // to false once the link field is filled.
                mblnDisableFormFieldValueChangeEvent = true;
                foreach (KeyValuePair<string, FormFieldViewV10> lpairFormFieldViewV10 in mdicFormFieldViewV10s)
                {
                    // A view with no field model is treated as bound. Each bound view is given the
                    // record field with the same key, which ties the view to the new record.
                    if ((lpairFormFieldViewV10.Value.msqlFormFieldModelV10 == null) ||
                        (lpairFormFieldViewV10.Value.msqlFormFieldModelV10.menmBindingType != FieldBindingType.Unbound))
                    {
                        // The list is cleared before rebinding, so the select view does not treat
                        // stale options as loaded for the new record.
                        if (lpairFormFieldViewV10.Value is SelectFormFieldViewV10)
                        {
                            // To Prevent a Select Form Field from thinking it has options before they are loaded.
                            (lpairFormFieldViewV10.Value as SelectFormFieldViewV10).ClearPickerItemsData();
                        }
                        lpairFormFieldViewV10.Value.DynamicTableFieldV10 = DynamicTableFieldRecordV10[lpairFormFieldViewV10.Key];
                    }
                    else if ((lpairFormFieldViewV10.Value.msqlFormFieldModelV10 != null) &&
                             (lpairFormFieldViewV10.Value.msqlFormFieldModelV10.menmBindingType == FieldBindingType.Unbound))
                    {
                        // Unbound views keep their own field object. Their value is cleared and
                        // the field is reset instead of being taken from the record.
                        lpairFormFieldViewV10.Value.Value = null;
                        lpairFormFieldViewV10.Value.DynamicTableFieldV10.Initialize(null, null);
                    }
                }
                // Defaults are applied in a second pass, so every view is already bound to the new
                // record when its default is written.
                foreach (KeyValuePair<string, FormFieldViewV10> item in mdicFormFieldViewV10s)
                {
                    PopulateFormFieldDefaultValue(item.Value);
                }
                //Populate LinkField data if not populated during field load or provided in PopulateFormFieldDefaultValue
                if (!string.IsNullOrWhiteSpace(msqlFormModelV10.mstrLinkField) &&
                    (!mdicFormFieldViewV10s.ContainsKey(msqlFormModelV10.mstrLinkField)) &&
                    (DynamicTableFieldRecordV10.ContainsKey(msqlFormModelV10.mstrLinkField)) &&
                    (!string.IsNullOrWhiteSpace(mfptCenterPageConfigV10.LinkField) && (!string.IsNullOrWhiteSpace(mfptCenterPageConfigV10.LinkValue) && IsParentLinkFieldValid())))
                {
                    // The link value comes as a formatted string. UnformatValue converts it to the
                    // data type of the field view before it is assigned.
                    this.GetFormFieldView(msqlFormModelV10.mstrLinkField).Value = SysUtilsV10.UnformatValue(mfptCenterPageConfigV10.LinkValue, this.GetFormFieldView(msqlFormModelV10.mstrLinkField).DataType);
                }
                mblnDisableFormFieldValueChangeEvent = false;
            }
            finally
            {
                // The connection is disposed even when the editable-table check throws or a later
                // step fails.
                MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnectionV10);
            }
        }
        /// <summary>
        /// Adds helper fields for every signature view to the record:
        /// "Signature_&lt;field&gt;_Base64Image", "_SignedDate" and "_SignedName", plus one
        /// "Signature_ReportName" shared by all of them. For a field named Sig1 the date key is
        /// "Signature_Sig1_SignedDate". Fields created here have mblnSaveToSqliteDB set to false. A
        /// key already in the record is never replaced.
        /// </summary>
        public void LoadPageSignatureFieldData(bool pblnRefreshModifiedFields)
        {
            List<FormFieldViewV10> lstFormFieldViews;
            SignatureFormFieldViewV10 lxamSignatureFormFieldViewV10;
            DynamicTableFieldV10 lfptDynamicTableFieldV10;
            string fieldName;

            // Only signature views are processed. With none, the record is left unchanged.
            lstFormFieldViews = mdicFormFieldViewV10s.Values.Where<FormFieldViewV10>(xamUnloadedSignatureFormFieldViewV10 => xamUnloadedSignatureFormFieldViewV10 is SignatureFormFieldViewV10).ToList<FormFieldViewV10>();

            // The shared report-name field is created once per record, and only when at least one
            // signature view exists.
            if ((lstFormFieldViews.Count > 0) && (!DynamicTableFieldRecordV10.ContainsKey("Signature_ReportName")))
            {
                lfptDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                lfptDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                DynamicTableFieldRecordV10.Add("Signature_ReportName", lfptDynamicTableFieldV10);
            }
            foreach (FormFieldViewV10 item in lstFormFieldViews)
            {
                lxamSignatureFormFieldViewV10 = item as SignatureFormFieldViewV10;

                // <selected_field_name>_Base64Image
                fieldName = "Signature_" + lxamSignatureFormFieldViewV10.msqlFormFieldModelV10.mstrFieldName + "_Base64Image";
                // If the key is already present, it is left alone even when
                // pblnRefreshModifiedFields is true.
                if (!DynamicTableFieldRecordV10.ContainsKey(fieldName))
                {
                    // Reuse any DynamicTableField that is already populated.
                    if ((lxamSignatureFormFieldViewV10.msqlSignaturePictureDynamicTableFieldV10 != null) &&
                        (pblnRefreshModifiedFields == false))
                    {
                        // Without a refresh, a field the view already holds is reused, so a value
                        // captured earlier stays in the record.
                        DynamicTableFieldRecordV10.Add(fieldName, lxamSignatureFormFieldViewV10.msqlSignaturePictureDynamicTableFieldV10);
                    }
                    else // Create a new DynamicTableField 
                    {
                        lfptDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                        lfptDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                        // The view keeps a reference to the new field, so the next call without a
                        // refresh reuses it instead of creating another.
                        lxamSignatureFormFieldViewV10.msqlSignaturePictureDynamicTableFieldV10 = lfptDynamicTableFieldV10;
                        DynamicTableFieldRecordV10.Add(fieldName, lfptDynamicTableFieldV10);
                    }
                }

                // <selected_field_name>_SignedDate
                fieldName = "Signature_" + lxamSignatureFormFieldViewV10.msqlFormFieldModelV10.mstrFieldName + "_SignedDate";
                if (!DynamicTableFieldRecordV10.ContainsKey(fieldName))
                {
                    // The signed date follows the same rules as the image: reuse the view's field
                    // unless refreshing, otherwise create a new one that is not saved to SQLite.
                    if ((lxamSignatureFormFieldViewV10.msqlSignatureDateTimeDynamicTableFieldV10 != null) &&
                        (pblnRefreshModifiedFields == false))
                    {
                        DynamicTableFieldRecordV10.Add(fieldName, lxamSignatureFormFieldViewV10.msqlSignatureDateTimeDynamicTableFieldV10);
                    }
                    else
                    {
                        lfptDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                        lfptDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                        lxamSignatureFormFieldViewV10.msqlSignatureDateTimeDynamicTableFieldV10 = lfptDynamicTableFieldV10;
                        DynamicTableFieldRecordV10.Add(fieldName, lfptDynamicTableFieldV10);
                    }
                }

                // <selected_field_name>_SignedName
                fieldName = "Signature_" + lxamSignatureFormFieldViewV10.msqlFormFieldModelV10.mstrFieldName + "_SignedName";
                if (!DynamicTableFieldRecordV10.ContainsKey(fieldName))
                {
                    // The signed name follows the same reuse-or-create rule as the image and the
                    // date.
                    if ((lxamSignatureFormFieldViewV10.msqlSignatureNameDynamicTableFieldV10 != null) &&
                        (pblnRefreshModifiedFields == false))
                    {
                        DynamicTableFieldRecordV10.Add(fieldName, lxamSignatureFormFieldViewV10.msqlSignatureNameDynamicTableFieldV10);
                    }
                    else
                    {
                        lfptDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                        lfptDynamicTableFieldV10.mblnSaveToSqliteDB = false;
                        lxamSignatureFormFieldViewV10.msqlSignatureNameDynamicTableFieldV10 = lfptDynamicTableFieldV10;
                        DynamicTableFieldRecordV10.Add(fieldName, lfptDynamicTableFieldV10);
                    }
                }

                // <selected_field_name>_ReportName
                if (lxamSignatureFormFieldViewV10.msqlReportNameDynamicTableFieldV10 != null &&
                    pblnRefreshModifiedFields == false)
                {
                    if (!DynamicTableFieldRecordV10.ContainsKey("Signature_ReportName"))
                    {
                        DynamicTableFieldRecordV10.Add("Signature_ReportName", lxamSignatureFormFieldViewV10.msqlReportNameDynamicTableFieldV10);
                    }

                    DynamicTableFieldRecordV10["Signature_ReportName"].Value = lxamSignatureFormFieldViewV10.msqlReportNameDynamicTableFieldV10.Value;
                }
                // Every signature view ends up referring to the same shared report-name field, and
                // receives the form's report name.
                lxamSignatureFormFieldViewV10.msqlReportNameDynamicTableFieldV10 = DynamicTableFieldRecordV10["Signature_ReportName"];
                lxamSignatureFormFieldViewV10.mstrSystemFormReportName = msqlFormModelV10.mstrReportName;
            }
        }
        /// <summary>
        /// Clears the value of every unbound view. Bound views and a null view dictionary are left
        /// as they are.
        /// </summary>
        public void ClearUnboundFieldData()
        {
            if (mdicFormFieldViewV10s != null)
            {
                foreach (FormFieldViewV10 item in mdicFormFieldViewV10s.Values)
                {
                    if ((item.msqlFormFieldModelV10 != null) && (item.msqlFormFieldModelV10.menmBindingType == FieldBindingType.Unbound))
                    {
                        //To prevent datatye issues
                        if (item.Value == null)
                        {
                            item.Value = ""; // This plus next line resets the size of the field reset.  It is workaround for problem with DateTimes updating the first time.
                        }
                        item.Value = null;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the caller's connection and does not dispose it. Visible select views of the
        /// four-parameter display-field kind load their picker items, and every other select view
        /// has its items cleared.
        /// </summary>
        public void LoadSelectListDisplayData(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            SelectFormFieldViewV10 lsqlSelectFormFieldViewV10;
            foreach (FormFieldViewV10 item in mdicFormFieldViewV10s.Values)
            {
                if (item is SelectFormFieldViewV10)
                {
                    lsqlSelectFormFieldViewV10 = item as SelectFormFieldViewV10;
                    if (lsqlSelectFormFieldViewV10.menumSELECT_LIST_TYPE == SELECT_LIST_TYPE.SELECT_4_PARAM_DISPLAYFIELD
                     && lsqlSelectFormFieldViewV10.IsHidden == false)
                    {
                        lsqlSelectFormFieldViewV10.LoadPickerItemsData(psqlMobileProSqliteConnectionV10, false);
                    }
                    else
                    {
                        lsqlSelectFormFieldViewV10.ClearPickerItemsData();
                    }
                }
            }
        }
        #region mmb Workflow

        /// <summary>
        /// Rebuilds the workflow action buttons for the current record. The process and its actions
        /// are read from SQLite only while msqlWorkflowProcessModelV10 is null, and the result is
        /// kept in fields for later calls. If no process is found, the next call tries the lookup
        /// again.
        /// </summary>
        private void LoadWorkflowToolbar()
        {
            WorkflowProcessStoreV10 lxamProcessStoreV10;
            WorkflowActionStoreV10 lxamActionStoreV10;
            MobileProSqliteConnectionV10 lxamMobileProSqliteConnectionV10 = null;
            WorkflowActionButtonViewV10 lxamWorkFlowActionButtonViewV10;
            bool lblnHasWorkflow;

            // A workflow applies only outside add and transition modes, when
            // EvalWorkflowExpression returns false, a process code is set, the record has an ID
            // field and the table is editable. The conditions are checked left to right and stop
            // at the first false one.
            lblnHasWorkflow = (mfptCenterPageConfigV10.IsAddMode == false) &&
                (mfptCenterPageConfigV10.Mode != MODE.TRANSITION) &&
                (mxamlSystemFormPageV10.EvalWorkflowExpression(this) == false) &&
                (string.IsNullOrWhiteSpace(this.msqlFormModelV10.mstrWorkFlowProcessCode) == false) &&
                (DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField] != null) &&
                (this.msqlMobileDBSchemaModelV10 != null) &&
                (this.msqlMobileDBSchemaModelV10.mblnIsEditableTable == true);

            if (lblnHasWorkflow)
            {
                try
                {
                    // Populate the workflow process and action models if not done so already.
                    if (msqlWorkflowProcessModelV10 == null)
                    {
                        lxamProcessStoreV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowProcessStoreV10>();
                        lxamActionStoreV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionStoreV10>();
                        // The connection is opened only when a fetch is actually needed, and the
                        // finally block disposes it.
                        lxamMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        this.msqlWorkflowProcessModelV10 = lxamProcessStoreV10.Fetch(lxamMobileProSqliteConnectionV10, this.msqlFormModelV10.mstrWorkFlowProcessCode);
                        if (msqlWorkflowProcessModelV10 != null)
                        {
                            // Make sure we don't sync status back up to Ralrivel when we initially set it.
                            this.DynamicTableFieldRecordV10[this.msqlWorkflowProcessModelV10.mstrStatusField].mblnSyncToRalrivel = false;

                            // Actions are fetched only once a process exists. If it does not, the
                            // action list is set to null so no buttons are built below.
                            this.mlstWorkflowActionModelV10s = lxamActionStoreV10.FetchByProcessCodeIncludingMultiSource(lxamMobileProSqliteConnectionV10, this.msqlFormModelV10.mstrWorkFlowProcessCode);
                        }
                        else
                        {
                            mlstWorkflowActionModelV10s = null;
                        }
                    }
                }
                finally
                {
                    MobileProSqliteConnectionV10.Dispose(lxamMobileProSqliteConnectionV10);
                }
            }

            // Clear the workflow action button state array
            xxamWorkflowActionStackLayout.Children.Clear();
            // The layout and the button list are cleared on every call, including when there is no
            // workflow, so buttons from a previous record never remain.
            mlstWorkflowActionButtonViewV10.Clear();

            if (lblnHasWorkflow &&
                (this.mlstWorkflowActionModelV10s != null) &&
                (this.mlstWorkflowActionModelV10s.Count > 0))
            {
                var lfptWorkflowActionStore = MobileProVersionFactory.CreateVersionedObject<WorkflowActionStoreV10>();
                // The record's current workflow status is kept in a page field and used to choose
                // which actions apply.
                mstrCurrentWorkflowActionStatus = this.DynamicTableFieldRecordV10[this.msqlWorkflowProcessModelV10.mstrStatusField].ValueString;

                // An action gets a button when its status code matches the current status,
                // ignoring case, and it is not read-only. EvalWorkflowExpression is evaluated
                // again for each action.
                foreach (WorkflowActionModelV10 lxamWorkflowActionModelV10 in this.mlstWorkflowActionModelV10s.FindAll(fptWorkflowActionModelV10 => (fptWorkflowActionModelV10.mstrStatusCode.Equals(mstrCurrentWorkflowActionStatus, StringComparison.CurrentCultureIgnoreCase)
                                                                                                                                                    && (mxamlSystemFormPageV10.EvalWorkflowExpression(this) == false)
                                                                                                                                                    && !IsWorkflowActionReadOnly(fptWorkflowActionModelV10))))
                {
                    lxamWorkFlowActionButtonViewV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionButtonViewV10>();
                    // Each button receives the action, this page and the table row view it acts
                    // on, then is added both to the list and to the layout.
                    lxamWorkFlowActionButtonViewV10.InitializeWorkFlowActionButton(lxamWorkflowActionModelV10, this, mxamTableRowViewV10);
                    this.mlstWorkflowActionButtonViewV10.Add(lxamWorkFlowActionButtonViewV10);
                    this.xxamWorkflowActionStackLayout.Children.Add(lxamWorkFlowActionButtonViewV10);
                }
            }
        }

        /// <summary>
        /// Evaluates the action's update expression on a SystemFormPageV10 made by the version
        /// factory, passing this page as context. A true result leaves the action without a button.
        /// </summary>
        private bool IsWorkflowActionReadOnly(WorkflowActionModelV10 psqlWorkflowActionModelV10)
        {
            return MobileProVersionFactory.CreateVersionedObject<SystemFormPageV10>().EvalWorkflowActionUpdateExpression(this, psqlWorkflowActionModelV10);
        }
        #endregion
        /// <summary>
        /// Handles value changes raised by field views. Errors are shown as dialogs and not
        /// rethrown, so a failing handler does not reach the view that raised the event.
        /// </summary>
        private void OnFormFieldValueChanged(object sender, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV1)
        {
            FormFieldViewV10 lfptFormFieldViewV10;
            try
            {
                lfptFormFieldViewV10 = (FormFieldViewV10)sender;
                // Changes made while EnterAddMode holds the flag are ignored entirely, including
                // the refresh of the Save or Close button.
                if (mblnDisableFormFieldValueChangeEvent == false)
                {
                    FormFieldValueChanged((FormFieldViewV10)sender, pfptFormFieldViewEventArgsV1);
                    // The Save or Close button is refreshed only after the change was handled
                    // without an exception.
                    RefreshSaveOrCloseButtonVisibility();
                }
            }
            catch (MobileProException exMain)
            {
                // Display this exception as alert
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, exMain.Message, StatusMessageType.Generic);
            }
            catch (Exception ex)
            {
                // A MobileProException is shown with its own message. Any other exception gets a
                // message naming the field's display title when the view has a model.
                if (((FormFieldViewV10)sender).msqlFormFieldModelV10 != null)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred on field change event for field '" + (((FormFieldViewV10)sender).msqlFormFieldModelV10).DisplayTitle + "'.", ex, StatusMessageType.Generic);
                }
                else
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred on field change event", ex, StatusMessageType.Generic);
                }
            }
        }


        /// <summary>
        /// The getter combines table editability, page mode, form security and the value stored by
        /// the setter. The setter stores that value and then pushes the combined result to every
        /// field view.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get
            {
                // Force to Readonly if can't modify
                var lblnResult = !(msqlMobileDBSchemaModelV10.mblnIsEditableTable && msqlMobileDBSchemaUpdateTableModelV10.mblnIsEditableTable);
                if (lblnResult == false)
                {
                    // DEFAULT and INQUIRE are always read-only. Modes not listed here keep the
                    // editable result. Example: MODIFY with SecurityAllowModify true but
                    // AllowModify false gives read-only.
                    switch (mfptCenterPageConfigV10.Mode)
                    {
                        case MODE.DEFAULT:
                        case MODE.INQUIRE:
                            lblnResult = true;
                            break;
                        case MODE.ADD:
                        case MODE.SELECTLISTQUICKADD:
                            lblnResult = (!(msqlFormModelV10.mblnSecurityAllowAdd));
                            break;
                        case MODE.MODIFY:
                        case MODE.TRANSITION:
                            lblnResult = !(msqlFormModelV10.mblnSecurityAllowModify && msqlFormModelV10.mblnAllowModify);
                            break;
                    }
                }
                // A read-only value set through the setter overrides an editable result, but a
                // false value set there cannot make a non-editable table editable.
                return lblnResult || mblnIsReadOnly;
            }
            set
            {
                mblnIsReadOnly = value;

                // Copies the keys so the lookup targets can be removed from the list while the
                // dictionary is being read.
                var keys = mdicFormFieldViewV10s.Keys.ToList();

                foreach (var item in mdicFormFieldViewV10s)
                {
                    // LinkFields are only ready only when they are populated.
                    if (!item.Key.StartsWith("MobilePro", StringComparison.OrdinalIgnoreCase) &&
                        item.Value.msqlFormFieldModelV10 != null &&
                        !String.IsNullOrEmpty(item.Value.msqlFormFieldModelV10.mstrLookUpFormField) &&
                        mdicFormFieldViewV10s.ContainsKey(item.Value.msqlFormFieldModelV10.mstrLookUpFormField))
                    {
                        mdicFormFieldViewV10s[item.Value.msqlFormFieldModelV10.mstrLookUpFormField].IsReadOnly = IsReadOnly;
                        // Removing the target keeps the second loop from setting the same view
                        // again. When two views name the same target, the second Remove finds
                        // nothing to remove.
                        keys.Remove(item.Value.msqlFormFieldModelV10.mstrLookUpFormField);
                    }
                }
                // Every remaining view gets the same computed value, which the getter works out
                // again on each assignment.
                foreach (var key in keys)
                {
                    mdicFormFieldViewV10s[key].IsReadOnly = IsReadOnly;
                }
            }
        }

        /// <summary>
        /// Sets a field view's value in code and then runs the same handling as a user change. The
        /// event arguments are built with the old and new values before anything is written.
        /// </summary>
        protected void ChangeFormFieldValue(FormFieldViewV10 pxamFormFieldViewV10, object pobjOldValue, object pobjNewValue)
        {
            FormFieldViewEventArgsV10 lxamFormFieldViewEventArgsV10 = MobileProVersionFactory.CreateVersionedObject<FormFieldViewEventArgsV10>();
            lxamFormFieldViewEventArgsV10.Initialize(pobjOldValue, pobjNewValue);
            // On object values the != operator compares references, so a boxed int, DateTime or
            // double is still written when it equals the current value.
            if (pxamFormFieldViewV10.Value != pobjNewValue)
            {
                // The setter is chosen by the runtime type of the new value. A null value, or a
                // type not listed here, writes nothing, but the change handler below still runs.
                if (pobjNewValue is string)
                {
                    pxamFormFieldViewV10.ValueString = (string)pobjNewValue;
                }
                else if (pobjNewValue is int)
                {
                    pxamFormFieldViewV10.ValueInt = (int?)pobjNewValue;
                }
                else if (pobjNewValue is DateTime)
                {
                    pxamFormFieldViewV10.ValueDateTime = (DateTime?)pobjNewValue;
                }
                else if (pobjNewValue is double)
                {
                    pxamFormFieldViewV10.ValueDouble = (double?)pobjNewValue;
                }
            }
            // This call does not check mblnDisableFormFieldValueChangeEvent, so it also runs while
            // add mode is initializing.
            FormFieldValueChanged(pxamFormFieldViewV10, lxamFormFieldViewEventArgsV10);
        }

        /// <summary>
        /// Sends a change to the handler for the view's type. Buttons run their click handler and
        /// return, signature and file-upload views run their own change hooks, and every other view
        /// updates the fields that depend on it.
        /// </summary>
        protected virtual void FormFieldValueChanged(FormFieldViewV10 pxamFormFieldViewV10, FormFieldViewEventArgsV10 pfptFormFieldViewEventArgsV10)
        {
            if (pxamFormFieldViewV10 is ButtonFormFieldViewV10)
            {
                (pxamFormFieldViewV10 as ButtonFormFieldViewV10).OnButtonClicked();
                return;
            }
            else if (pxamFormFieldViewV10 is SignatureFormFieldViewV10)
            {
                (pxamFormFieldViewV10 as SignatureFormFieldViewV10).OnValueChanged(pfptFormFieldViewEventArgsV10.NewValue);
            }
            else if (pxamFormFieldViewV10 is FileUploadFormFieldViewV10)
            {
                (pxamFormFieldViewV10 as FileUploadFormFieldViewV10).OnValueChanged();
            }
            else
            {
                UpdateDependentFields(pxamFormFieldViewV10);
            }
        }

        /// <summary>
        /// Builds the context menu in mlstContextMenuItems through AddToContextMenuList. The result
        /// of the base call is not used. The order is Cancel Changes, Revert Offline Changes, New,
        /// Delete, then Close Form, which is always added.
        /// </summary>
        public override List<ContextMenuItem> GetContextMenuItems()
        {
            base.GetContextMenuItems();

            // The null-conditional call logs the event only when the analytics service exists.
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogEvent("context_menu_show");

            if (IsModified && !mfptCenterPageConfigV10.IsAddMode)
            {
                this.AddToContextMenuList(new ContextMenuItem("Cancel Changes"));
            }
            // Revert is offered only for a dirty record whose MOBILEPROISNEW value is 0.
            if (IsDirty && DynamicTableFieldRecordV10["MOBILEPROISNEW"].ValueInt == 0)
            {
                this.AddToContextMenuList(new ContextMenuItem("Revert Offline Changes"));
            }
            // New needs a link field and value, an editable table, both add flags, and no unsaved
            // changes.
            if (!string.IsNullOrEmpty(mfptCenterPageConfigV10.LinkField) && !string.IsNullOrEmpty(mfptCenterPageConfigV10.LinkValue) &&
                this.msqlMobileDBSchemaModelV10.mblnIsEditableTable && msqlFormModelV10.mblnSecurityAllowAdd && msqlFormModelV10.mblnAllowAdd && (!IsModified))
            {
                this.AddToContextMenuList(new ContextMenuItem("New", this.msqlFormModelV10.mstrTitle));
            }

            bool canDelete = false;

            try
            {
                // A failure while evaluating the update expression is rethrown as a
                // MobileProException naming the expression and the form, so no menu list is
                // returned.
                canDelete = EvalExpression(msqlFormModelV10.mstrUpdateExpression);
            }
            catch (Exception ex)
            {
                throw new MobileProException($"Error processing UpdateExpression expression '{msqlFormModelV10.mstrUpdateExpression}' on the '{msqlFormModelV10.mstrFormName}' form", ex, StatusMessageType.Generic);
            }

            // Delete needs a mode other than ADD, SELECTLISTQUICKADD or TRANSITION, AllowDelete,
            // permission from the current workflow action, and an update expression that evaluated
            // to false.
            if (this.mfptCenterPageConfigV10.Mode != MODE.ADD &&
                this.mfptCenterPageConfigV10.Mode != MODE.SELECTLISTQUICKADD &&
                this.mfptCenterPageConfigV10.Mode != MODE.TRANSITION &&
                this.msqlFormModelV10.mblnAllowDelete &&
                CalculateCurrentWorkflowActionDeleteIsAllowed() &&
                !canDelete
            )
            {
                this.AddToContextMenuList(new ContextMenuItem("Delete", this.msqlFormModelV10.mstrTitle));
            }

            this.AddToContextMenuList(new ContextMenuItem("Close Form"));

            return mlstContextMenuItems;
        }
    }
}
