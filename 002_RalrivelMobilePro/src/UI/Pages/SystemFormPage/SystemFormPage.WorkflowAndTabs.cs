/*
 * Runs workflow actions for the record shown on this form page and manages its tabs and its header
 * and toolbar areas. A workflow tap first checks the upload sync queue and any unsaved edits. It
 * then either opens a transition form, or does all of the following inside one SQLite transaction:
 * re-checks the record status against synced data, runs the workflow manager, writes the record
 * and commits. After the commit it runs the post-commit workflow step and broadcasts messages that
 * announce the data change and ask for a background sync. Tab helpers link a tab view to form
 * sections by comparing its StyleId with each section's tab GUID string, and link sections to form
 * fields through the relative section ID. Every header or toolbar visibility setter resizes the
 * table field on the visible tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
	using Ralrivel.MobilePro.Core;
	using Ralrivel.MobilePro.Data;
	using Ralrivel.MobilePro.Data.DynamicTable;
	using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
	using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
	using Ralrivel.MobilePro.Data.System.FormField;
	using Ralrivel.MobilePro.Data.System.FormSection;
	using Ralrivel.MobilePro.Data.System.Field;
	using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
	using Ralrivel.MobilePro.Data.System.WorkflowAction;
	using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
	using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.TableFormFieldView;
	using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormTabView;
	using Ralrivel.MobilePro.UI.Toolkit.Workflow.WorkflowActionButtonView;
	using Ralrivel.MobilePro.UI.Toolkit.WorkflowManager;
	using Ralrivel.MobilePro.Utilities;
	using Ralrivel.MobilePro.Data.SqliteSchemaUtil;

	public partial class SystemFormPage : CenterPage.CenterPageV10
    {
        /// <summary>
        /// Handles a workflow button tap from end to end. Errors are caught here, shown in a
        /// dialog, and followed by a page refresh, so nothing is thrown to the caller. The order
        /// is: sync-error check, optional save, then either the transition form or the
        /// transactional workflow run.
        /// </summary>
        public async Task OnWorkflowActionButtonTapped(WorkflowActionButtonViewV10 pxamWorkflowActionButtonViewV10)
        {
            // Declared outside the try so the catch and finally blocks can reach them for cleanup.
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            WorkflowActionModelV10 fptWorkflowActionModelV10 = pxamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10;
            // Records a yes to the combined save-and-confirm question, so the later confirmation
            // prompt is skipped by short-circuit evaluation.
            Boolean blnUserAnswerToProceed = false;

            // The 200 ms await hands control back to the caller before any dialog or database work
            // starts.
            await Task.Delay(200);

            try
            {
                // The sync error lookup uses its own short-lived connection, disposed right after
                // the check and before any transaction is begun. The record is keyed by the update
                // table and the string form of the ID field value.
                UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                Boolean blnSyncQueueErrorRecordExists = sqlUploadSyncQueueStoreV10.NonWorkflowSyncQueueErrorRecordExists(sqlMobileProSqliteConnectionV10, msqlFormModelV10.mstrUpdateTable, DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].Value.ToString());
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                // Cleared at the start of every tap, before any check or workflow step runs.
                fptWorkflowActionModelV10.mblnInvalidated = false;

                if (!blnSyncQueueErrorRecordExists)
                {                    
                    // With unsaved edits, one question covers both saving and confirming. The GPS
                    // notice is appended only when geocoding is enabled for this action.
                    if (IsModified)
                    {
                        blnUserAnswerToProceed = await ShowConfirmationDialogue(ErrorSeverity.Warning, "Save " + mfptCenterPageConfigV10.Title + " changes and Confirm " + fptWorkflowActionModelV10.mstrDisplayText + " ?" + (IsWorkflowGeocodeEnabled(fptWorkflowActionModelV10) ? "\nYour device's current GPS location will be recorded upon selecting OK" : ""), StatusMessageType.Generic, false);

                        if (blnUserAnswerToProceed)
                        {
                            await SavePageData();
                        }
                    }

                    // IsModified is read again after the save attempt. If the user declined, or
                    // the page still reports changes, the method ends here with no further
                    // message.
                    if (!IsModified)
                    {
                        // An empty transition form name means the action runs in place; otherwise
                        // the transition form is opened instead.
                        if (string.IsNullOrWhiteSpace(fptWorkflowActionModelV10.mstrTransitionForm))
                        {
                            if (blnUserAnswerToProceed || await ShowConfirmationDialogue(ErrorSeverity.Warning, "Confirm " + fptWorkflowActionModelV10.mstrDisplayText + (IsWorkflowGeocodeEnabled(fptWorkflowActionModelV10) ? "\nYour device's current GPS location will be recorded upon selecting OK" : ""), StatusMessageType.Generic, false))
                            {
                                // A button on a table row whose ID differs from the page's record
                                // first loads that row's detail form, so the workflow acts on the
                                // row's record and not on the page's current one.
                                if ((pxamWorkflowActionButtonViewV10.mxamTableRowViewV10 != null) && (!DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].Equals(pxamWorkflowActionButtonViewV10.mxamTableRowViewV10.mdicDynamicTableRecordV10[msqlFormModelV10.mstrIDField])))
                                {
                                    await LoadPageData(pxamWorkflowActionButtonViewV10.mxamTableRowViewV10.mfptDetailFormCenterPageConfigV10);
                                }

                                // Geo-stamping setup is awaited before the transaction is begun,
                                // so no awaited work other than a possible page reload runs while
                                // the transaction is open.
                                WorkflowManagerV10 fptWorkflowManagerV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowManagerV10>();
                                await fptWorkflowManagerV10.InitializeGeoStampingProperties();
                                sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();
                                DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                                // When synced data changed after the page loaded, an invalid
                                // status change aborts with a message built from the unmodified
                                // and original Status values. Otherwise the page data is reloaded
                                // within the same transaction, so the status check below sees
                                // current values.
                                if (sqlDynamicTableStoreV10.SyncedDataHasChanged(sqlMobileProSqliteTransactionV10, DynamicTableFieldRecordV10, msqlFormModelV10.mstrBaseTable, mfptCenterPageConfigV10.ID))
                                {
                                    if (sqlDynamicTableStoreV10.CurrentStatusChangeIsInvalid(sqlMobileProSqliteTransactionV10, DynamicTableFieldRecordV10, msqlFormModelV10.mstrUpdateTable, mfptCenterPageConfigV10.ID))
                                    {
                                        throw new MobileProException("The current status is no longer " + DynamicTableFieldRecordV10["Status"].UnmodifiedValueString + ". The status has been updated from the server to " + DynamicTableFieldRecordV10["Status"].OriginalValueString + ".", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                                    }

                                    await LoadPageData(mfptCenterPageConfigV10, psqlMobileProSqliteTransactionV10: sqlMobileProSqliteTransactionV10);
                                }

                                // The action only runs when the record's current Status equals the
                                // action's status code, compared without regard to case. For
                                // example, a status of "open" matches the code "OPEN".
                                if (DynamicTableFieldRecordV10["Status"].ValueString.Equals(fptWorkflowActionModelV10.mstrStatusCode, StringComparison.OrdinalIgnoreCase))
                                {
                                    fptWorkflowManagerV10.Initialize(
                                        psqlWorkflowActionModelV10: fptWorkflowActionModelV10,
                                        psqlWorkflowProcessModelV10: msqlWorkflowProcessModelV10,
                                        pdictRecordData: DynamicTableFieldRecordV10,
                                        pfptBusinessObject: this
                                    );

                                    // Do_Workflow runs twice. The first call passes false and the
                                    // open transaction, before the record is written. The second
                                    // call, below, passes true and a null transaction, after the
                                    // commit.
                                    fptWorkflowManagerV10.Do_Workflow(pblnDataCommitted: false, psqlMobileProSqliteTransactionV10: sqlMobileProSqliteTransactionV10);
                                    // The sync error fields are reset before the write. Their keys
                                    // start with "MobilePro", so IsModified ignores them.
                                    DynamicTableFieldRecordV10["MOBILEPROSYNCERROROCCURRED"].ValueInt = 0;
                                    DynamicTableFieldRecordV10["MOBILEPROSYNCERRORTEXT"].ValueString = string.Empty;
                                    sqlDynamicTableStoreV10.InsertUpdateDelete(sqlMobileProSqliteTransactionV10, msqlFormModelV10.mstrUpdateTable, DynamicTableFieldRecordV10, false, msqlFormModelV10.mstrWorkFlowProcessCode, false);
                                    // The transaction is committed before CommitModifiedValues
                                    // marks the in-memory field values as committed. If the commit
                                    // throws, the record keeps its pending changes.
                                    sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                                    sqlDynamicTableStoreV10.CommitModifiedValues(DynamicTableFieldRecordV10);
                                    fptWorkflowManagerV10.Do_Workflow(pblnDataCommitted: true, psqlMobileProSqliteTransactionV10: null);
                                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                                    // Announces the data change for this entity and record ID,
                                    // then asks for an immediate background server sync.
                                    MessagingCenter.Send<Object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent(msqlFormModelV10.mstrEntity, RecordID));
                                    MessagingCenter.Send<Object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateBackgroundSync);
                                }
                                else
                                {
                                    throw new MobileProException("Workflow action '" + fptWorkflowActionModelV10.mstrActionName + "' failed because the record status on the server was already set to '" + DynamicTableFieldRecordV10["Status"].ValueString + "'.", StatusMessageType.ServerSync, MobileProExceptionDisplayType.DEFAULT);
                                }

                                // "*" with both flags true refreshes the whole page after a
                                // successful run.
                                await RefreshPage("*", true, true);
                            }
                        }
                        else
                        {
                            // The current page becomes read-only while the transition form
                            // collects input for this action.
                            IsReadOnly = true;
                            this.DisplayTransitionForm(fptWorkflowActionModelV10);
                        }
                    }
                }
                else
                {
                    // A pending non-workflow sync error blocks the action until the user corrects
                    // the record and saves it.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Please correct the error and save the " + mfptCenterPageConfigV10.Title + ", then press the workflow button.", StatusMessageType.Generic);
                }
            }
            catch (Exception ex)
            {
                // Cleans up the connection and any open transaction before the error dialog, which
                // names the action and describes the record.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error completing workflow action '" + fptWorkflowActionModelV10.mstrDisplayText + "' for " + ErrorLogger.GetRecordDescription(msqlFormModelV10.mstrUpdateTable, mfptCenterPageConfigV10.ID), ex, StatusMessageType.Generic);

                // The page is refreshed even after a failure, so it shows stored data. A refresh
                // error gets its own dialog and is not rethrown.
                try
                {
                    await RefreshPage("*", true, true);
                }
                catch (Exception exRefresh)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error refreshing form after failed workflow.", exRefresh, StatusMessageType.Generic);
                }
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// Delegates to a new SystemFormPageV10 instance from the version factory on every call,
        /// instead of using this page instance.
        /// </summary>
        private Boolean IsWorkflowGeocodeEnabled(WorkflowActionModelV10 fptWorkflowActionModelV10)
        {
            return MobileProVersionFactory.CreateVersionedObject<SystemFormPageV10>().IsWorkflowGeocodeEnabled(fptWorkflowActionModelV10);
        }

        /// <summary>
        /// Builds a FORM page config in TRANSITION mode and sends it with the LOADPAGE message. The
        /// config carries the transition form document name, the action and the workflow process.
        /// For example, a record ID of 42 gives the ID "42" and the title "Transition Form - 42".
        /// </summary>
        public void DisplayTransitionForm(WorkflowActionModelV10 psqlWorkflowActionModelV10)
        {
            CenterPageConfigV10 lfptCenterPageConfigV10 = new CenterPageConfigV10();
            lfptCenterPageConfigV10.ID = DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].Value.ToString();
            lfptCenterPageConfigV10.Type = CenterPageType.FORM;
            lfptCenterPageConfigV10.Document = psqlWorkflowActionModelV10.mstrTransitionForm;
            lfptCenterPageConfigV10.Title = "Transition Form - " + DynamicTableFieldRecordV10[msqlFormModelV10.mstrIDField].Value.ToString();
            lfptCenterPageConfigV10.Mode = MODE.TRANSITION;
            lfptCenterPageConfigV10.msqlWorkflowActionModelV10 = psqlWorkflowActionModelV10;
            lfptCenterPageConfigV10.msqlWorkflowProcessModelV10 = msqlWorkflowProcessModelV10;

            MessagingCenter.Send<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", lfptCenterPageConfigV10);
        }

        /// <summary>
        /// Reports changes only when the page config and form model allow them: add permission in
        /// add mode, modify permission otherwise. Without that permission the result is false
        /// whatever was edited.
        /// </summary>
        public override Boolean IsModified
        {
            get
            {
                Boolean lblnIsModified = false;

                if ((this.mfptCenterPageConfigV10.IsAddMode && this.msqlFormModelV10.mblnAllowAdd) || (!this.mfptCenterPageConfigV10.IsAddMode && this.msqlFormModelV10.mblnAllowModify))
                {
                    // ADD, TRANSITION and SELECTLISTQUICKADD modes always count as modified, so a
                    // confirm or save path is always offered in those modes.
                    lblnIsModified = (this.mfptCenterPageConfigV10.Mode == MODE.ADD || this.mfptCenterPageConfigV10.Mode == MODE.TRANSITION || this.mfptCenterPageConfigV10.Mode == MODE.SELECTLISTQUICKADD);

                    if (!lblnIsModified && this.DynamicTableFieldRecordV10 != null)
                    {
                        // Skips the ID field and any key starting with "MobilePro", ignoring case,
                        // so internal sync columns never mark the page as modified.
                        foreach (KeyValuePair<String, DynamicTableFieldV10> lkvpDynamicTableFieldIterator in this.DynamicTableFieldRecordV10)
                        {
                            if (!lkvpDynamicTableFieldIterator.Key.Equals(this.msqlFormModelV10.mstrIDField) && !lkvpDynamicTableFieldIterator.Key.StartsWith("MobilePro", StringComparison.OrdinalIgnoreCase) &&
                                lkvpDynamicTableFieldIterator.Value.IsModified())
                            {
                                lblnIsModified = true;
                                break;
                            }
                        }
                    }

                    if (!lblnIsModified)
                    {
                        // Only unbound fields and signature controls are checked here, each
                        // through its own view's IsModified.
                        foreach (FormFieldViewV10 lxamFormFieldViewV10Iterator in this.mdicFormFieldViewV10s.Values)
                        {
                            if (lxamFormFieldViewV10Iterator.msqlFormFieldModelV10 != null &&
                                (lxamFormFieldViewV10Iterator.msqlFormFieldModelV10.menmBindingType == FieldBindingType.Unbound || lxamFormFieldViewV10Iterator.msqlFormFieldModelV10.menmControlType == FieldControlType.Signature))
                            {
                                if (lxamFormFieldViewV10Iterator.IsModified)
                                {
                                    lblnIsModified = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                return lblnIsModified;
            }
        }

        /// <summary>
        /// True when any field in the record reports IsDirty. Unlike IsModified, it makes no
        /// permission check and excludes no keys. A null record gives false.
        /// </summary>
        public override Boolean IsDirty
        {
            get
            {
                Boolean lblnIsDirty = false;

                if (this.DynamicTableFieldRecordV10 != null)
                {
                    foreach (KeyValuePair<String, DynamicTableFieldV10> lkvpDynamicTableFieldIterator in this.DynamicTableFieldRecordV10)
                    {
                        if (lkvpDynamicTableFieldIterator.Value.IsDirty())
                        {
                            lblnIsDirty = true;
                            break;
                        }
                    }
                }

                return lblnIsDirty;
            }
        }

        public object MobileProSQLConnection { get; private set; }

        /// <summary>
        /// Example traces. Header shown and toolbar hidden: scroll to the top, then show both. Both
        /// shown: hide both. Header hidden: show both. The second assignment reads the header value
        /// that was just set.
        /// </summary>
        public async Task ToggleFormHeaderStackLayoutVisibility()
        {
            Boolean blnShowWorkflowToolbar = this.FormHeaderStackLayoutIsVisible && !this.WorkflowToolbarContentStackLayoutIsVisible;

            if (blnShowWorkflowToolbar)
            {
                // Scrolls to the top without animation before the header is revealed.
                await this.xxamSystemFormMainScrollView.ScrollToAsync(0, 0, false);
            }

            this.FormHeaderStackLayoutIsVisible = (blnShowWorkflowToolbar || !this.FormHeaderStackLayoutIsVisible);
            this.WorkflowToolbarContentStackLayoutIsVisible = (blnShowWorkflowToolbar || this.FormHeaderStackLayoutIsVisible);
        }

        /// <summary>
        /// Reads and writes the same control as FormHeaderStackLayoutIsVisible.
        /// </summary>
        public Boolean xxamHeaderFieldsStackLayoutIsVisible
		{
			get
			{
				return this.xxamHeaderFieldsStackLayout.IsVisible;
			}
			set
			{
				this.xxamHeaderFieldsStackLayout.IsVisible = value;

                // After the visibility change, the visible tab's table field, if there is one, has
                // its height recomputed.
                TableFormFieldViewV10 lxamTableFormFieldViewV10 = this.GetTableFormFieldView(this.mxamVisibleFormTabViewV10);

				if (lxamTableFormFieldViewV10 != null)
				{
					this.UpdateTableFormFieldView(lxamTableFormFieldViewV10);
				}
			}
		}

		public Boolean WorkflowToolbarContentStackLayoutIsVisible
		{
			get
			{
				return this.xxamWorkflowToolbarContentStackLayout.IsVisible;
			}
			set
			{
				this.xxamWorkflowToolbarContentStackLayout.IsVisible = value;

				TableFormFieldViewV10 lxamTableFormFieldViewV10 = this.GetTableFormFieldView(this.mxamVisibleFormTabViewV10);

				if (lxamTableFormFieldViewV10 != null)
				{
					this.UpdateTableFormFieldView(lxamTableFormFieldViewV10);
				}
			}
		}

        public Boolean FormHeaderStackLayoutIsVisible
        {
            get
            {
                return this.xxamHeaderFieldsStackLayout.IsVisible;
            }
            set
            {
                this.xxamHeaderFieldsStackLayout.IsVisible = value;

                TableFormFieldViewV10 lxamTableFormFieldViewV10 = this.GetTableFormFieldView(this.mxamVisibleFormTabViewV10);

                if (lxamTableFormFieldViewV10 != null)
                {
                    this.UpdateTableFormFieldView(lxamTableFormFieldViewV10);
                }
            }
        }

		/// <summary>
		/// Sizes the table view. When the table is the only field in its section, it fills the form
		/// layout height minus 8, and minus 37 more when the section title is shown. For example, a
		/// height of 600 gives 555 with a title and 592 without one. Otherwise the height is fixed
		/// at 500.
		/// </summary>
		public async void UpdateTableFormFieldView(TableFormFieldViewV10 pxamTableFormFieldViewV10)
		{
			FormSectionModelV10 sqlFormSectionModelV10 = this.mlstFormSectionModelV10s.Find(delegate(FormSectionModelV10 lsqlFormSectionModelV10)
			{
				return (lsqlFormSectionModelV10.mguidID == pxamTableFormFieldViewV10.msqlFormFieldModelV10.mguidRelativeFormSectionID);
			});

			Int32 lintTablesFormFieldsCount = this.mlstFormFieldModelV10s.Count(delegate (FormFieldModelV10 lsqlFormFieldModelV10)
			{
				return (lsqlFormFieldModelV10.mguidRelativeFormSectionID == sqlFormSectionModelV10.mguidID);
			});

			if (lintTablesFormFieldsCount == 1)
			{
				// The main scroll view's padding is zeroed in the fill case. Switching tabs later
				// sets it back to 96 at the bottom.
				this.xxamSystemFormMainScrollView.Padding = new Thickness(0, 0, 0, 0);

				Frame lxamFormSectionFrame = pxamTableFormFieldViewV10.mxamFormSectionViewV10.FindByName<Frame>("xxamFormSectionFrame");

				// The layout height is read after a 10 ms wait.
				await Task.Delay(10);

				pxamTableFormFieldViewV10.mxamMProTableView.HeightRequest = (xxamSystemFormAbsoluteLayout.Height - 8 - (sqlFormSectionModelV10.mblnShowTitle ? 37 : 0));
			}
			else
			{
				pxamTableFormFieldViewV10.mxamMProTableView.HeightRequest = 500;
			}
		}

		/// <summary>
		/// Loads a table field's rows, filtered by the table's link field. The filter value comes
		/// from the form field named by the lookup link field. Both names must be set, or an error
		/// dialog names the missing one, checking the table's link field first.
		/// </summary>
		public async Task LoadTableFormFieldData(TableFormFieldViewV10 pxamTableFormFieldViewV10, Boolean pblnLoadDataImmediately = false)
		{
			if (!String.IsNullOrEmpty(pxamTableFormFieldViewV10.mxamMProTableView.msqlTableDefModelV10.mstrLinkField) && !String.IsNullOrEmpty(pxamTableFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField))
			{
				// Clearing the loaded flag makes the table count as not yet loaded, which also
				// lets the history tab switch below happen.
				if (pblnLoadDataImmediately)
				{
					pxamTableFormFieldViewV10.mxamMProTableView.mblnDataLoaded = false;
				}

				// Each table view is added to the loaded list at most once.
				if (!this.mlstLoadedTableFormFieldViewV10s.Contains(pxamTableFormFieldViewV10))
				{
					this.mlstLoadedTableFormFieldViewV10s.Add(pxamTableFormFieldViewV10);
				}

				// The key is checked first because the record may not contain the history column.
				// When the column holds 1 and the table is not loaded yet, the table switches to
				// its history tab before loading.
				if (this.DynamicTableFieldRecordV10.ContainsKey("MOBILEPROISHISTORY"))
				{
					if (this.DynamicTableFieldRecordV10["MOBILEPROISHISTORY"].ValueInt == 1)
					{
						if (!pxamTableFormFieldViewV10.mxamMProTableView.mblnDataLoaded)
						{
							pxamTableFormFieldViewV10.mxamMProTableView.SwitchToHistoryTab();
						}
					}
				}

				await pxamTableFormFieldViewV10.mxamMProTableView.LoadTableData(pxamTableFormFieldViewV10.mxamMProTableView.msqlTableDefModelV10.mstrLinkField, GetFormFieldView(pxamTableFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField).DynamicTableFieldV10.Value);
			}
			else
			{
				ErrorLogger.ShowErrorDialogue(
					penmErrorSeverity: ErrorSeverity.Error, 
					pstrErrorMessage: (String.IsNullOrEmpty(pxamTableFormFieldViewV10.mxamMProTableView.msqlTableDefModelV10.mstrLinkField)) ? "LinkField on the Table '" + pxamTableFormFieldViewV10.mxamMProTableView.msqlTableDefModelV10.mstrTableName + "' is missing." :
						"Lookup Link Field on the Form Field '" + pxamTableFormFieldViewV10.msqlFormFieldModelV10.mstrFieldName + "' is missing.",
					penmErrorType: StatusMessageType.Sqlite
				);
			}
		}

		/// <summary>
		/// Returns the table field view for a tab, or null for a null tab or a section with no
		/// table field. Only the first section matching the tab's StyleId is searched, and within
		/// it only the first field with a Table control. Any exception is wrapped in a
		/// MobileProException naming the tab.
		/// </summary>
		public TableFormFieldViewV10 GetTableFormFieldView(FormTabViewV10 pxamFormTabViewV10)
		{
			try
			{
				if (pxamFormTabViewV10 != null)
				{
					FormSectionModelV10 sqlFormSectionModelV10 = this.mlstFormSectionModelV10s.Find(delegate(FormSectionModelV10 lsqlFormSectionModelV10)
					{
						return lsqlFormSectionModelV10.mguidFormTabID.ToString() == pxamFormTabViewV10.StyleId;
					} );

					FormFieldModelV10 lsqlTableFormFieldModelV10 = this.mlstFormFieldModelV10s.Find(delegate(FormFieldModelV10 lsqlFormFieldModelV10)
					{
						return lsqlFormFieldModelV10.menmControlType == FieldControlType.Table && lsqlFormFieldModelV10.mguidRelativeFormSectionID == sqlFormSectionModelV10.mguidID;
					} );

                    // The view is found by field name in the form field view dictionary and cast
                    // to the table view type.
                    return (lsqlTableFormFieldModelV10 == null) ? null : (TableFormFieldViewV10)this.mdicFormFieldViewV10s[lsqlTableFormFieldModelV10.mstrFieldName];
				}	

				return null;
			}
			catch (Exception ex)
			{
				throw new MobileProException("Error getting TableFormField for Tab: " + pxamFormTabViewV10.StyleId, ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}
		}

		/// <summary>
		/// Collects every form field view in every section of the tab, keyed by field name. A null
		/// tab gives an empty dictionary.
		/// </summary>
		private Dictionary<String, FormFieldViewV10> GetFormFieldViewV10sInFormTab(FormTabViewV10 pxamFormTabViewV10)
		{
			Dictionary<String, FormFieldViewV10> ldicFormTabFormFieldViewV10s = new Dictionary<string, FormFieldViewV10>();

			try
			{
				if (pxamFormTabViewV10 != null)
				{
					FormTabViewV10 lxamFormTabViewV10Iterator = pxamFormTabViewV10;

					foreach (FormSectionModelV10 lsqlFormSectionModelV10Iterator in this.mlstFormSectionModelV10s.FindAll((FormSectionModelV10 lsqlFormSectionModelV10) => { return lsqlFormSectionModelV10.mguidFormTabID.ToString() == lxamFormTabViewV10Iterator.StyleId; }))
					{
						foreach (KeyValuePair<String, FormFieldViewV10> lkvpFormFieldViewV10Iterator in this.mdicFormFieldViewV10s)
						{
							// The key check keeps a view from being added twice when it is reached
							// from more than one section.
							if (!ldicFormTabFormFieldViewV10s.Keys.Contains(lkvpFormFieldViewV10Iterator.Key))
							{
								if (lkvpFormFieldViewV10Iterator.Value.msqlFormFieldModelV10 != null && lkvpFormFieldViewV10Iterator.Value.msqlFormFieldModelV10.mguidRelativeFormSectionID == lsqlFormSectionModelV10Iterator.mguidID)
								{
									ldicFormTabFormFieldViewV10s.Add(lkvpFormFieldViewV10Iterator.Key, lkvpFormFieldViewV10Iterator.Value);
								}
							}
						}
					}
				}

				return ldicFormTabFormFieldViewV10s;
			}
			catch (Exception ex)
			{
				throw new MobileProException("Error getting TableFormField for Tab: " + pxamFormTabViewV10.StyleId, ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}
		}

		/// <summary>
		/// Returns the record's integer ID only when all of these hold: the table matches the base
		/// table, ignoring case; the page is in ADD mode; the schema's ID type is INT; and the
		/// record holds the ID field. Otherwise it returns null.
		/// </summary>
		public Int32? GetTempIntegerIDValue(String pstrSQLTableName)
		{
			Int32? lnum = null;

			if (pstrSQLTableName.Equals(this.msqlFormModelV10.mstrBaseTable, StringComparison.CurrentCultureIgnoreCase) && this.mfptCenterPageConfigV10.Mode == MODE.ADD && this.msqlMobileDBSchemaModelV10.menmIDFieldDataType == SqlServerFieldDataType.INT &&
				this.DynamicTableFieldRecordV10 != null && this.DynamicTableFieldRecordV10.ContainsKey(this.msqlFormModelV10.mstrIDField))
			{
				lnum = this.DynamicTableFieldRecordV10[this.msqlFormModelV10.mstrIDField].ValueInt;
			}

			return lnum;
		}

		/// <summary>
		/// Does nothing when the tab is already visible. Otherwise it loads the tab's views on
		/// first display, hides the old tab and shows the new one.
		/// </summary>
		public void InitializeFormTabViewAndMakeItVisible(FormTabViewV10 pxamFormTabViewV10)
		{
			try
			{
				if (pxamFormTabViewV10 != this.mxamVisibleFormTabViewV10)
				{
					if (!pxamFormTabViewV10.mblnIsTabLoaded)
					{
						pxamFormTabViewV10.LoadFormTabView(
							pxamSystemFormPage: this,
							psqlFormTabModelV10: pxamFormTabViewV10.msqlFormTabModelV10,
							plstFormSectionModelV10s: this.mlstFormSectionModelV10s,
							plstFormFieldModelV10s: this.mlstFormFieldModelV10s,
							pdicFormFieldViews: this.mdicFormFieldViewV10s
						);
					}

					// Restores a 96-unit bottom padding, which UpdateTableFormFieldView may have
					// set to zero.
					this.xxamSystemFormMainScrollView.Padding = new Thickness(0, 0, 0, 96);

					if (this.mxamVisibleFormTabViewV10 != null)
					{
						// The old tab is reset to hidden, opacity 0 and a 50-unit downward offset,
						// so showing it again fades and slides it in from that state.
						this.mdicFormTabViews[this.mxamVisibleFormTabViewV10.StyleId].IsVisible = false;
						this.mdicFormTabViews[this.mxamVisibleFormTabViewV10.StyleId].Opacity = 0;
						this.mdicFormTabViews[this.mxamVisibleFormTabViewV10.StyleId].TranslationY = 50;

						Button lxamFormTabButton = this.GetFormTabButton(this.mxamVisibleFormTabViewV10.StyleId);

						if (lxamFormTabButton != null)
						{
							lxamFormTabButton.Style = Application.Current.Resources["FormTabButtonStyle"] as Style;
						}
					}

					pxamFormTabViewV10.IsVisible = true;
					// The fade and slide run together for 250 ms and are not awaited, so the
					// method returns before they finish.
					pxamFormTabViewV10.FadeTo(1, 250, Easing.SinOut);
					pxamFormTabViewV10.TranslateTo(0, 0, 250, Easing.SinOut);

					Button lxamFormTabButtonSelected = this.GetFormTabButton(pxamFormTabViewV10.StyleId);

					if (lxamFormTabButtonSelected != null)
					{
						lxamFormTabButtonSelected.Style = Application.Current.Resources["SelectedFormTabButtonStyle"] as Style;
					}

					// The visible tab is set before the visibility setters below, because they use
					// it to find which table to resize.
					this.mxamVisibleFormTabViewV10 = pxamFormTabViewV10;
					// The header and workflow toolbar are shown only on the initial tab.
					this.WorkflowToolbarContentStackLayoutIsVisible = (this.mxamInitialFormTabViewV10 == this.mxamVisibleFormTabViewV10);
					this.FormHeaderStackLayoutIsVisible = (this.mxamInitialFormTabViewV10 == this.mxamVisibleFormTabViewV10);
				}
			}
			catch (Exception ex)
			{
				throw new MobileProException("Error in SetFormTabView for Tab ID: " + pxamFormTabViewV10.StyleId, ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}
		}

		/// <summary>
		/// Looks inside each child of the tab button stack for the element named xxamFormTabButton
		/// and stops at the one whose StyleId equals the given tab ID. The result is null when the
		/// stack has no children.
		/// </summary>
		public Button GetFormTabButton(string pstrID)
		{
			Button lxamSelectedFormTabButtonStyle = null;

			foreach (View lxamRootFormTabButtonIterator in this.xxamFormTabButtonsStackLayout.Children)
			{
				lxamSelectedFormTabButtonStyle = lxamRootFormTabButtonIterator.FindByName<Button>("xxamFormTabButton");

				if (lxamSelectedFormTabButtonStyle.StyleId == pstrID)
				{
					break;
				}
			}

			return lxamSelectedFormTabButtonStyle;
		}
	}
}
