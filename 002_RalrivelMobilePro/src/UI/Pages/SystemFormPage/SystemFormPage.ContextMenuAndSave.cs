/*
 * Drives a form page's context-menu actions, record deletion, field validation, default values,
 * propagation of values to dependent fields, and the save pipeline. The actions, the save and the
 * dependent-field code all read and change shared page state: the in-memory record
 * DynamicTableFieldRecordV10, the page config mfptCenterPageConfigV10 (ID and mode), the field
 * views in mdicFormFieldViewV10s and the pending on-demand lookup records. A save pauses server
 * sync and then validates. It pushes any pending on-demand records and swaps a temporary primary
 * key if a mapping exists. Inside one SQLite transaction it reloads records that changed after a
 * sync, runs the workflow's first pass and writes the record. After the commit it runs the
 * workflow's second pass, updates the page mode and broadcasts the change through MessagingCenter.
 * Deletes and reverts also commit first and notify listeners afterwards.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomLabel;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    public partial class SystemFormPage : CenterPageV10
    {
        /// <summary>
        /// Chooses the action by an exact, case-sensitive match on the menu text; any other text
        /// shows a "not implemented" error dialog. Only the revert action opens a transaction.
        /// Errors from every action end up in the catch, which shows them in a dialog instead of
        /// throwing them to the caller.
        /// </summary>
        public override async Task ContextMenuSelected(string pstrAction)
        {
            MobileProSqliteTransactionV10 trans = null;
            try
            {
                switch (pstrAction)
                {
                    case "Cancel Changes":
                        // Reloads the page through RefreshPage with the "*" field argument; this
                        // action writes nothing to the database.
                        await RefreshPage("*", true, true); break;
                    case "New":
                        await AddNewRecordContextMenu(); break;
                    case "Revert Offline Changes":
                        // The record's offline changes in the update table are reverted to their
                        // original values, keyed by the value of the schema's ID field. The change
                        // is committed before any message goes out, so listeners never see a
                        // revert that has not been committed.
                        DynamicTableStoreV10 sql_pending_version = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                        trans = MobileProApp.Instance.BeginSqliteTransaction();
                        sql_pending_version.RevertRecordToOriginalValues(trans, msqlFormModelV10.mstrUpdateTable, DynamicTableFieldRecordV10[msqlMobileDBSchemaModelV10.mstrIDFieldName].Value);
                        trans.CommitSqliteTransaction();
                        // When MOBILEPROISNEW is 0, the page stays open and listeners are told
                        // that this entity's record changed. Any other value unloads the page
                        // instead.
                        if (DynamicTableFieldRecordV10["MOBILEPROISNEW"].ValueInt == 0)
                        {
                            MessagingCenter.Send<object, Data.SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new Data.SqliteStoreSqliteDBDataUpdateEvent(msqlFormModelV10.mstrEntity, RecordID));
                        }
                        else
                        {
                            MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this);
                        }
                        break;
                    case "Delete":
                        // DeleteRecord runs only when the user confirms the warning. It is
                        // synchronous, and any exception it wraps is caught and shown by this
                        // method's catch.
                        if (await MobileProApp.Instance.ConfirmationPage.ShowConfirmation(ErrorSeverity.Warning, "Are you sure you want to delete this record?", string.Empty,
                                                                                            null, StatusMessageType.Generic, false))
                            DeleteRecord();
                        break;
                    case "Close Form":
                        // A form that depends on a parent form notifies the parent before
                        // unloading, but only when the parent is a SystemFormPage. Other parent
                        // types are skipped and the page still unloads.
                        if (mfptCenterPageConfigV10.HasDependentParentForm)
                        {
                            if (mxamParentCenterPageV10 != null && mxamParentCenterPageV10 is SystemFormPage)
                            {
                                await (mxamParentCenterPageV10 as SystemFormPage).OnDependentChildFormClosed(mfptCenterPageConfigV10);
                            }
                        }
                        MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this);
                        break;

                    default:
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Click Handler Not implemented", StatusMessageType.Generic);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Rolls back a revert that failed partway. For every action except the revert,
                // trans is still null here.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(trans);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, pstrAction + "Error", ex, StatusMessageType.Generic);
            }
            finally
            {
                // Runs on every path, including after a successful commit and after the catch has
                // already been given the same transaction.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(trans);
            }
        }

        /// <summary>
        /// Deletes by setting the record's deleted flag and passing it through the same
        /// InsertUpdateDelete call that saves use, with the form's workflow process code. The three
        /// messages are sent only after the commit succeeds: unload without the check, a
        /// data-update broadcast for the entity, and an immediate background server sync.
        /// </summary>
        protected virtual void DeleteRecord()
        {
            MobileProSqliteTransactionV10 trans = null;
            try
            {
                DynamicTableStoreV10 dataStore_version = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                trans = MobileProApp.Instance.BeginSqliteTransaction();

                // The flag is set on the in-memory record before the store call, so the store sees
                // the record as deleted.
                DynamicTableFieldRecordV10.mblnIsDeleted = true;
                dataStore_version.InsertUpdateDelete(trans, msqlFormModelV10.mstrUpdateTable, DynamicTableFieldRecordV10, false, msqlFormModelV10.mstrWorkFlowProcessCode, false);

                trans.CommitSqliteTransaction();
                MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                MessagingCenter.Send<object, Data.SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new Data.SqliteStoreSqliteDBDataUpdateEvent(msqlFormModelV10.mstrEntity, RecordID));
                MessagingCenter.Send<object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateBackgroundSync);
            }
            catch (Exception ex)
            {
                // Wraps the failure with a "Failed to delete record." prefix and keeps the
                // original as the inner exception. The caller shows it to the user.
                throw new Exception("Failed to delete record. " + ex.Message, ex);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(trans);
            }
        }

        /// <summary>
        /// Called on a parent page when a dependent child form closes or saves. A child in
        /// TRANSITION mode makes this parent editable and reloads it. A child in SELECTLISTQUICKADD
        /// mode passes the child's record ID to the quick-add handler. For any other mode nothing
        /// happens.
        /// </summary>
        private async Task OnDependentChildFormClosed(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            if (pfptCenterPageConfigV10.Mode == MODE.TRANSITION)
            {
                IsReadOnly = false;
                await RefreshPage("*", true, true);
            }
            else if (pfptCenterPageConfigV10.Mode == MODE.SELECTLISTQUICKADD)
            {
                await OnChildSelectListQuickAddFormClosed(pfptCenterPageConfigV10.ID);
            }
        }

        /// <summary>
        /// Validates every field view and builds one line per failing field in the form "message -
        /// 'label'". An empty result means every field passed. Example: two fields labelled Name
        /// and Date that both return "Required" give "Required - 'Name'\nRequired - 'Date'".
        /// </summary>
        protected virtual string ValidatePageData()
        {
            string strValidationResult = string.Empty;
            StringBuilder strValidationMsg = new StringBuilder();
            foreach (var kv in mdicFormFieldViewV10s)
            {
                strValidationResult = kv.Value.Validate();
                if (!string.IsNullOrEmpty(strValidationResult))
                {
                    // The newline goes between entries only, so there is no leading or trailing
                    // newline.
                    if (strValidationMsg.Length > 0)
                        strValidationMsg.Append("\n");
                    strValidationMsg.Append(strValidationResult + " - '" + kv.Value.msqlFormFieldModelV10.mstrLabel + "'");
                }
            }
            return strValidationMsg.ToString();
        }

        /// <summary>
        /// Clears the validation state of every field view, with no check of whether the field was
        /// invalid.
        /// </summary>
        protected void ResetPageDataValidation()
        {
            foreach (var kv in mdicFormFieldViewV10s)
                kv.Value.ResetValidation();
        }

        /// <summary>
        /// Fills in one field's starting value in one of two cases; a field that fits neither is
        /// left unchanged. A field whose DependentOnField contains '+' gets its calculated default.
        /// The form's link field gets the config's LinkValue, but only if the config supplies both
        /// LinkField and LinkValue, the record has the column and the parent link passes
        /// IsParentLinkFieldValid. The '+' case is checked first and wins.
        /// </summary>
        private void PopulateFormFieldDefaultValue(Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 pfptFormFieldViewV10)
        {
            if (pfptFormFieldViewV10.msqlFormFieldModelV10 != null && !string.IsNullOrEmpty(pfptFormFieldViewV10.msqlFormFieldModelV10.mstrDependentOnField) && pfptFormFieldViewV10.msqlFormFieldModelV10.mstrDependentOnField.Contains("+"))
            {
                //usually for the placeholders
                pfptFormFieldViewV10.Value = pfptFormFieldViewV10.CalculateDefaultValue();
                // Pushes the new value on to every field that depends on this one.
                UpdateDependentFields(pfptFormFieldViewV10);
            }
            else if (!string.IsNullOrEmpty(msqlFormModelV10.mstrLinkField) && pfptFormFieldViewV10.mstrFieldName.Equals(msqlFormModelV10.mstrLinkField, StringComparison.InvariantCultureIgnoreCase) &&
                !string.IsNullOrEmpty(mfptCenterPageConfigV10.LinkField) && !string.IsNullOrEmpty(mfptCenterPageConfigV10.LinkValue) && DynamicTableFieldRecordV10.ContainsKey(msqlFormModelV10.mstrLinkField) && IsParentLinkFieldValid())
            {
                // LinkValue arrives as a string and is unformatted to the DataType of the link
                // field's view before it is assigned.
                pfptFormFieldViewV10.Value = SysUtilsV10.UnformatValue(mfptCenterPageConfigV10.LinkValue, GetFormFieldView(msqlFormModelV10.mstrLinkField).DataType);
                UpdateDependentFields(pfptFormFieldViewV10);
            }
        }

        private bool IsParentLinkFieldValid()
        {
            // Delegates the check to the versioned SystemFormPageV10 object, using the form model
            // and the page config.
            return MobileProVersionFactory.CreateVersionedObject<SystemFormPageV10>().IsParentLinkFieldValid(msqlFormModelV10, mfptCenterPageConfigV10);
        }

        /// <summary>
        /// Passes a field's value on to every field whose DependentOnField names it, compared
        /// without regard to case. A field with a join table and join field fetches the joined row
        /// by its own value, and each dependent takes the column named by its own DefaultValue. If
        /// the row is not in the local table, the field's pending on-demand lookup record is used
        /// instead. If neither exists, dependents reset to GetDefaultValue(). A field without a
        /// join gives dependents their CalculateDefaultValue(). ChangeFormFieldValue always gets
        /// both the old and the new value.
        /// </summary>
        public void UpdateDependentFields(Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 pxamFormFieldViewV10)
        {
            Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 sql_form_field_dependent = null;
            MobileProSqliteConnectionV10 pobjMobileProSqliteConnectionV10 = null;
            try
            {
                if (!string.IsNullOrEmpty(pxamFormFieldViewV10.JoinFieldName) && !string.IsNullOrEmpty(pxamFormFieldViewV10.JoinTable))
                {
                    DynamicTableStoreV10 sql_dynamictable_version = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                    // The connection is opened only for the fetch and disposed right after it,
                    // before any field value changes.
                    pobjMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                    DynamicTableRecordV10 sql_data = sql_dynamictable_version.Fetch(pobjMobileProSqliteConnectionV10, pxamFormFieldViewV10.JoinTable, pxamFormFieldViewV10.Value);
                    MobileProSqliteConnectionV10.Dispose(pobjMobileProSqliteConnectionV10);
                    if (sql_data != null)
                    {
                        foreach (Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 data in GetFormFieldsViewV1s().Values)
                        {
                            sql_form_field_dependent = data;
                            // In this branch the fetched row is indexed by the dependent's
                            // DefaultValue with no ContainsKey check. A dependent is changed only
                            // when its value differs from the row's value.
                            if (!string.IsNullOrEmpty(sql_form_field_dependent.DependentOnField) && sql_form_field_dependent.DependentOnField.Equals(
                            pxamFormFieldViewV10.mstrFieldName, StringComparison.InvariantCultureIgnoreCase) && sql_data != null &&
                            sql_form_field_dependent.Value != sql_data[sql_form_field_dependent.DefaultValue].Value)
                            {
                                //'check if the dependent field has already been set to value (Done in child form)
                                ChangeFormFieldValue(sql_form_field_dependent, sql_form_field_dependent.Value, sql_data[sql_form_field_dependent.DefaultValue].Value);
                            }
                        }
                    }
                    else if (mdicPendingOnDemandLookupRecords.ContainsKey(pxamFormFieldViewV10.mstrFieldName))
                    {
                        // This path uses a lookup record created on the device that is not yet in
                        // the table. SavePageData clears these records once they are synced.
                        sql_data = mdicPendingOnDemandLookupRecords[pxamFormFieldViewV10.mstrFieldName].PendingDynamicTableRecordV10;
                        foreach (Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 data in GetFormFieldsViewV1s().Values)
                        {
                            sql_form_field_dependent = data;
                            // This branch checks that the pending record has the column before
                            // reading it.
                            if (!string.IsNullOrEmpty(sql_form_field_dependent.DependentOnField) && sql_form_field_dependent.DependentOnField.Equals(
                            pxamFormFieldViewV10.mstrFieldName, StringComparison.InvariantCultureIgnoreCase) && sql_data != null && sql_data.ContainsKey(sql_form_field_dependent.DefaultValue) &&
                            sql_form_field_dependent.Value != sql_data[sql_form_field_dependent.DefaultValue].Value)
                            {
                                //'check if the dependent field has already been set to value (Done in child form)
                                ChangeFormFieldValue(sql_form_field_dependent, sql_form_field_dependent.Value, sql_data[sql_form_field_dependent.DefaultValue].Value);
                            }
                        }
                    }
                    else
                    {
                        // With no row from either source, ChangeFormFieldValue is called for every
                        // dependent, with no check of whether the value actually differs.
                        foreach (Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 data in GetFormFieldsViewV1s().Values)
                        {
                            sql_form_field_dependent = data;
                            if (!string.IsNullOrEmpty(sql_form_field_dependent.DependentOnField) && sql_form_field_dependent.DependentOnField.Equals(
                            pxamFormFieldViewV10.mstrFieldName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                //'check if the dependent field has already been set to value (Done in child form)
                                ChangeFormFieldValue(sql_form_field_dependent, sql_form_field_dependent.Value, sql_form_field_dependent.GetDefaultValue());
                            }
                        }
                    }
                }
                else
                {
                    //this assumes that this form field is the one just changed
                    foreach (Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 data in GetFormFieldsViewV1s().Values)
                    {
                        sql_form_field_dependent = data;
                        // The default is calculated twice: once for the comparison and once for
                        // the new value.
                        if (!string.IsNullOrEmpty(sql_form_field_dependent.DependentOnField) && sql_form_field_dependent.DependentOnField.Equals(
                        pxamFormFieldViewV10.mstrFieldName, StringComparison.InvariantCultureIgnoreCase) &&
                        sql_form_field_dependent.Value != sql_form_field_dependent.CalculateDefaultValue())
                        {
                            //'check if the dependent field has already been set to value (Done in child form)
                            ChangeFormFieldValue(sql_form_field_dependent, sql_form_field_dependent.Value, sql_form_field_dependent.CalculateDefaultValue());
                        }
                    }
                }
                // Returns inside the try so that the finally still disposes the connection.
                return;
            }
            catch (Exception ex)
            {
                // sql_form_field_dependent is still null only if the failure came before the first
                // loop, for example in the fetch. In that case the message names only the changed
                // field and keeps the inner exception; otherwise it also names the dependent field
                // being processed.
                if (sql_form_field_dependent != null)
                    throw new Exception("Error updating values of formfields dependant on '" + pxamFormFieldViewV10.mstrFieldName
                        + "'. Error getting default value for '" + sql_form_field_dependent.mstrFieldName + "'");
                else
                    throw new Exception("Error updating values of formfields dependant on '" + pxamFormFieldViewV10.mstrFieldName + "'.", ex);

            }
            finally
            {
                // Disposes the connection on every path; on the fetch path it has already been
                // passed to Dispose once.
                MobileProSqliteConnectionV10.Dispose(pobjMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Saves the page's record. Each check that fails throws, and the finally still releases
        /// the transaction and connection and resumes server sync. If synced data changed under a
        /// TRANSITION form and the form is no longer valid, the page is unloaded and the save is
        /// skipped without an exception.
        /// </summary>
        protected virtual async Task SavePageData()
        {
            MobileProSqliteTransactionV10 trans = null;
            MobileProSqliteConnectionV10 conn = null;
            bool blnOkToProceed = true;
            object objNewPrimaryKey = null;
            try
            {
                //Prevent Data synchronization and another Save Attempt
                MobileProApp.Instance.RequestServerSyncPause(true);

                // The sync pause has already been requested at this point; the finally lifts it
                // even when this check throws.
                if (!MainThread.IsMainThread)
                    throw new MobileProException("Error saving page data. Data cannot be saved on a background thread.",
                                                    StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);

                //1. Check for validation First
                string strValidationMessage = ValidatePageData();
                if (!string.IsNullOrEmpty(strValidationMessage))
                {
                    // Throws the whole combined validation text as one DataEntryValidation
                    // exception, so no partial save happens.
                    throw new MobileProException(strValidationMessage,
                                                StatusMessageType.DataEntryValidation, MobileProExceptionDisplayType.DEFAULT);
                }

                //Save OnDemand Record if there is any before saving page data. Notify the user accordingly.
                //_EP717 : Consolidated : Retain Data Entered by User on Error. Removed the onDemand saver as part of page data. This triggers the insert of pending records because errors are only available upon returning of the results from the server. This will not save to the database if there are error or executed cuyrrently.
                //Use segregated on-demand logic for this
                if (mdicPendingOnDemandLookupRecords.Count > 0)
                {
                    // On-demand records are pushed before the record is saved and the dictionary
                    // is emptied afterwards. Later dependent-field updates therefore no longer
                    // fall back to them.
                    await MobileProVersionFactory.CreateVersionedObject<SystemFormPageV10>().SyncOnDemandRecords(mdicPendingOnDemandLookupRecords);
                    mdicPendingOnDemandLookupRecords.Clear();
                }

                //2. Open Sqlite connections
                DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                Toolkit.WorkflowManager.WorkflowManagerV10 fptWorkflowManagerV10 = MobileProVersionFactory.CreateVersionedObject<Toolkit.WorkflowManager.WorkflowManagerV10>();

                //get the geolocation properties
                if (mfptCenterPageConfigV10.Mode == MODE.TRANSITION && mfptCenterPageConfigV10.msqlWorkflowActionModelV10 != null)
                {
                    // Geo-stamp properties are set up before the transaction opens, and only for a
                    // TRANSITION form that has a workflow action.
                    await fptWorkflowManagerV10.InitializeGeoStampingProperties();
                }

                // Everything from the key swap to the note fields shares this one transaction.
                trans = MobileProApp.Instance.BeginSqliteTransaction();
                MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
                //update primary keys if there are changes
                if (msqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.INT && RecordID != null && (int)RecordID < 0)
                {
                    // A negative integer ID is looked up in the shared swapped-key mapping. Its
                    // key joins update table, ID field and ID with no separator; for example,
                    // "Orders", "OrderID" and "-3" give "OrdersOrderID-3". The lock guards the
                    // shared dictionary.
                    lock (MobileProApp.Instance.mobjPrimaryKeySwappedMappingLock)
                    {
                        if (MobileProApp.Instance.mdicPrimaryKeySwappedMapping.ContainsKey(msqlFormModelV10.mstrUpdateTable + msqlFormModelV10.mstrIDField + mfptCenterPageConfigV10.ID))
                        {
                            objNewPrimaryKey = MobileProApp.Instance.mdicPrimaryKeySwappedMapping[msqlFormModelV10.mstrUpdateTable + msqlFormModelV10.mstrIDField + mfptCenterPageConfigV10.ID];
                        }
                    }
                    if (objNewPrimaryKey != null)
                    {
                        // In ADD mode the mapping entry is only removed. Otherwise the record's ID
                        // is swapped to the new key and the page is reloaded inside the
                        // transaction.
                        if (mfptCenterPageConfigV10.Mode == MODE.ADD)
                        {
                            lock (MobileProApp.Instance.mobjPrimaryKeySwappedMappingLock)
                            {
                                MobileProApp.Instance.mdicPrimaryKeySwappedMapping.Remove(msqlFormModelV10.mstrUpdateTable + msqlFormModelV10.mstrIDField + mfptCenterPageConfigV10.ID);
                            }
                        }
                        else
                        {
                            await UpdateIDField(RecordID, objNewPrimaryKey, msqlFormModelV10.mstrUpdateTable, msqlFormModelV10.mstrIDField, false);
                            await LoadPageData(mfptCenterPageConfigV10, "*", true, false, trans); //reload the latest sync results
                        }
                    }
                }

                //2.1 check record has changed
                if (!mfptCenterPageConfigV10.IsAddMode && sqlDynamicTableStoreV10.SyncedDataHasChanged(trans, DynamicTableFieldRecordV10,
                    msqlFormModelV10.mstrBaseTable, mfptCenterPageConfigV10.ID))
                {
                    // This is reached only in edit modes, and only when the store reports that the
                    // synced row differs from the loaded record. A TRANSITION form is checked
                    // again against the synced data, and a failure marks the workflow action as
                    // invalidated.
                    if (mfptCenterPageConfigV10.Mode == MODE.TRANSITION)
                    {
                        string strValidationMsg = TransitionFormStillValidAfterSync(sqlDynamicTableStoreV10, trans);
                        if (!string.IsNullOrEmpty(strValidationMsg))
                        {
                            mfptCenterPageConfigV10.msqlWorkflowActionModelV10.mblnInvalidated = true;
                            // Rolls back before the dialog is shown; conn is still null on this
                            // path.
                            MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(trans);
                            MobileProSqliteConnectionV10.Dispose(conn);
                            await ShowConfirmationDialogue(ErrorSeverity.Error, strValidationMsg, StatusMessageType.ServerSync, true);
                            MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                            // Setting this flag to false skips the reload and the whole save
                            // below; the page has already been unloaded without the check.
                            blnOkToProceed = false;
                        }
                    }

                    if (blnOkToProceed)
                    {
                        // Reloads the record from the synced data inside the same transaction
                        // before the save.
                        await LoadPageData(mfptCenterPageConfigV10, "*", true, false, trans);//reload the latest sync results
                    }
                }

                if (blnOkToProceed)
                {
                    //2.2 save method also depends if from FormAdd or From FormEdit
                    if (DynamicTableFieldRecordV10.ContainsKey("ModifyDate"))
                    {
                        // The ModifyDate column is stamped only when the record has one.
                        DynamicTableFieldRecordV10["ModifyDate"].ValueDateTime = SysUtilsV10.DateTimeNowHoursMinutesSecondsMilliseconds;
                    }
                    // Saves are tagged with the form's workflow process code. In TRANSITION mode
                    // they are tagged with the workflow process's code instead.
                    string entity = msqlFormModelV10.mstrWorkFlowProcessCode;
                    if (mfptCenterPageConfigV10.Mode == MODE.TRANSITION && mfptCenterPageConfigV10.msqlWorkflowActionModelV10 != null)
                    {
                        fptWorkflowManagerV10.Initialize(mfptCenterPageConfigV10.msqlWorkflowActionModelV10, mfptCenterPageConfigV10.msqlWorkflowProcessModelV10, DynamicTableFieldRecordV10, this);
                        // The first workflow pass runs inside the transaction with
                        // pblnDataCommitted false. The second pass runs after the commit with no
                        // transaction.
                        fptWorkflowManagerV10.Do_Workflow(pblnDataCommitted: false, psqlMobileProSqliteTransactionV10: trans);
                        entity = mfptCenterPageConfigV10.msqlWorkflowProcessModelV10.mstrWorkFlowProcessCode;
                    }

                    //3 only clear sync errors if saved directly
                    //reset error message on disk so it would be queried again
                    DynamicTableFieldRecordV10["MOBILEPROSYNCERROROCCURRED"].ValueInt = 0;
                    // The sync error flag and text are cleared on every save that gets this far.
                    DynamicTableFieldRecordV10["MOBILEPROSYNCERRORTEXT"].ValueString = string.Empty;

                    //Clear the Value object of FormfieldModelV10: data from IS EMPTY Frozen form field is not emptied otherwise
                    //Convert that to NULL Data
                    FormFieldModelV10 sql_form_field;
                    foreach (Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 form_field_view in mdicFormFieldViewV10s.Values)
                    {
                        sql_form_field = form_field_view.ActiveFormFieldModelV10;
                        // An empty field whose model has mblnEmptyStringIsNullValue set is stored
                        // as null rather than an empty string. Only fields with a matching column
                        // in the record are changed.
                        if (form_field_view.IsEmpty && sql_form_field != null && sql_form_field.mblnEmptyStringIsNullValue && DynamicTableFieldRecordV10.ContainsKey(sql_form_field.mstrFieldName))
                        {
                            DynamicTableFieldRecordV10[sql_form_field.mstrFieldName].Value = null;
                        }
                    }

                    //4. save record
                    sqlDynamicTableStoreV10.InsertUpdateDelete(trans,
                            msqlFormModelV10.mstrUpdateTable,
                            DynamicTableFieldRecordV10,
                            false, entity, false);

                    //5. Save the advanced note fields
                    SaveAdvancedNoteFieldData(trans);

                    // Commits the record and the note fields together. The post-commit workflow
                    // pass and the ID update that follow rely on this commit having succeeded.
                    trans.CommitSqliteTransaction();

                    //move this here so it will only be called if there is no possible failure with saving data below
                    if (mfptCenterPageConfigV10.Mode == MODE.TRANSITION && mfptCenterPageConfigV10.msqlWorkflowActionModelV10 != null)
                    {
                        fptWorkflowManagerV10.Do_Workflow(pblnDataCommitted: true, psqlMobileProSqliteTransactionV10: null); //perform them after save to assure actions of another WF are saved too
                    }

                    //6.Post-Save Actions
                    //6.1 Update Record ID if it is an insert after being saved. (next save must not perform insert again)
                    if (mfptCenterPageConfigV10.IsAddMode)
                    {
                        // After an insert, the config takes the ID from the record's ID field, so
                        // later saves treat the record as existing. Only ADD mode drops to DEFAULT
                        // here; other add-like modes keep their mode.
                        mfptCenterPageConfigV10.ID = Convert.ToString(DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].Value);

                        if (mfptCenterPageConfigV10.Mode == MODE.ADD)
                            mfptCenterPageConfigV10.Mode = MODE.DEFAULT;//transition or other process needs to retain its original mode
                    }

                    //Update Modified Values to be used on next save operation
                    sqlDynamicTableStoreV10.CommitModifiedValues(DynamicTableFieldRecordV10);

                    //Clear Unboundbound Field Data
                    ClearUnboundFieldData();
                    // Releases the transaction, which is already committed.
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(trans);

                    MessagingCenter.Send<object, Data.SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new Data.SqliteStoreSqliteDBDataUpdateEvent(msqlFormModelV10.mstrEntity, RecordID));

                    conn = MobileProApp.Instance.OpenSqliteConnection();
                    // Starts a server sync only when the setting equals "yes", compared without
                    // regard to case. Any other value, including empty, starts no sync.
                    if (string.Compare(sqlApplicationSettingStoreV10.FetchStartServerSyncOnSave(conn), "yes", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        MessagingCenter.Send<object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateBackgroundSync);
                    }
                    MobileProSqliteConnectionV10.Dispose(conn);

                    // A dependent child form notifies a parent that is a SystemFormPage, resets
                    // its mode to DEFAULT and unloads without the check.
                    if (mfptCenterPageConfigV10.HasDependentParentForm)
                    {
                        if (mxamParentCenterPageV10 != null && mxamParentCenterPageV10 is SystemFormPage)
                        {
                            await (mxamParentCenterPageV10 as SystemFormPage).OnDependentChildFormClosed(mfptCenterPageConfigV10);
                        }
                        mfptCenterPageConfigV10.Mode = MODE.DEFAULT;//Add mode needs to be cancelled here and reverted back to default to prevent an addition of another record

                        MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                    }


                    //6.3 Update Visible Properties if in Transition Mode
                    mfptCenterPageConfigV10.Mode = MODE.DEFAULT; //restore to default after getting the prime key
                    // The page switches to its edit-mode display and title and hides the save
                    // button. The close button is shown only on iOS.
                    ApplyFormEditMode();
                    LoadPageTitle();
                    xxamFloatingSaveButtonFrame.IsVisible = false;
                    xxamFloatingCloseButtonFrame.IsVisible = (Device.RuntimePlatform == Device.iOS);
                }
            }
            catch
            {
                // On any failure in TRANSITION mode, the workflow status field is reset so that
                // both its value and its unmodified value are the unmodified value. This discards
                // any status the workflow pass set. The exception is then rethrown unchanged.
                if (mfptCenterPageConfigV10 != null && DynamicTableFieldRecordV10 != null && mfptCenterPageConfigV10.Mode == MODE.TRANSITION && mfptCenterPageConfigV10.msqlWorkflowProcessModelV10 != null &&
                    DynamicTableFieldRecordV10.ContainsKey(mfptCenterPageConfigV10.msqlWorkflowProcessModelV10.mstrStatusField))
                {
                    //rollback possible workflow actions
                    DynamicTableFieldRecordV10[mfptCenterPageConfigV10.msqlWorkflowProcessModelV10.mstrStatusField].Initialize(DynamicTableFieldRecordV10[
                        mfptCenterPageConfigV10.msqlWorkflowProcessModelV10.mstrStatusField].UnmodifiedValue, DynamicTableFieldRecordV10[
                        mfptCenterPageConfigV10.msqlWorkflowProcessModelV10.mstrStatusField].UnmodifiedValue);
                }
                throw;
            }
            finally
            {
                // Runs on every path, including validation errors and the skipped save. It
                // releases the transaction and connection and lifts the server-sync pause.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(trans);
                MobileProSqliteConnectionV10.Dispose(conn);
                //Re-enable SQLiteData Synchronizaiton and save
                MobileProApp.Instance.RequestServerSyncPause(false);
            }
        }
    }
}
