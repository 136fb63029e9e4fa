/*
 * Loads the record behind a system form page into its field views on the main thread, then
 * refreshes the title, workflow toolbar, select lists, signatures, advanced notes and table grids.
 * LoadPageData compares the incoming page config with the current one to decide whether the same
 * record is already shown. It fetches again only when the record is new, its sync error state or
 * synced data changed, or modified fields are to be overwritten. Each database step runs on the
 * caller's transaction when one is given; otherwise it opens and disposes its own connection or
 * transaction. A missing record is looked up in the app-wide swapped primary key cache and
 * reloaded under its new ID; failing that, the page is unloaded and an exception thrown.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.WorkflowAction;
using Ralrivel.MobilePro.Data.System.WorkflowProcess;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.TableFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormTabView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    public partial class SystemFormPage : CenterPageV10
    {
        /// <summary>
        /// pstrEntity "*" accepts any entity; any other value reloads only when it matches the
        /// form's entity or one of its dependent entities. pblnLoadDataIntoModifiedFormFields
        /// decides whether unsaved edits may be overwritten, and pblnLoadDataImmediately is only
        /// forwarded to the recursive calls here. With psqlMobileProSqliteTransactionV10 supplied,
        /// all reads and the read-flag update join that transaction and nothing is committed or
        /// disposed here.
        /// </summary>
        public virtual async Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10, string pstrEntity = "*", bool pblnLoadDataImmediately = true, bool pblnLoadDataIntoModifiedFormFields = true, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            // Connection opened by this call when no caller transaction is given; disposed after
            // each step and again in the finally block.
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            // Transaction this call opens only to mark the record as read; it stays null
            // otherwise.
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            // Set when the unread flag was cleared, so that a data update message can be broadcast
            // after the load.
            bool blnMobileProIsUnreadFlagChanged = false;
            try
            {
                // Sync is paused so server sync does not change rows while the record is read; the
                // finally block resumes it even when the load throws or returns early.
                MobileProApp.Instance.RequestServerSyncPause(true);

                // Field views are UI elements, so loading is only allowed on the main thread; the
                // throw still passes through the finally block, which resumes sync.
                if (!MainThread.IsMainThread)
                {
                    throw new MobileProException(
                            "Error loading page data. Data cannot be loaded on a background thread.",
                            StatusMessageType.Generic,
                            MobileProExceptionDisplayType.DEFAULT);
                }

                // Exposes the caller's transaction to other members for the duration of the load;
                // reset to null in the finally block.
                msqlRefreshMobileProSqliteTransactionV10 = psqlMobileProSqliteTransactionV10;
                DynamicTableStoreV10 lsqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                DateTime? ldtmDateTime = new DateTime?(DateTime.MinValue);

                // Same record means a record is already held, the document types match ignoring
                // case, and the current ID is non-null and equal ignoring case. Example: current
                // "Job"/"A1" and new "JOB"/"a1" gives true.
                bool blnRecordIsAlreadyLoaded = DynamicTableFieldRecordV10 != null &&
                        (mfptCenterPageConfigV10.PageDocumentType.Equals(pfptCenterPageConfigV10.PageDocumentType, StringComparison.OrdinalIgnoreCase) &&
                        mfptCenterPageConfigV10.ID != null && mfptCenterPageConfigV10.ID.Equals(pfptCenterPageConfigV10.ID, StringComparison.OrdinalIgnoreCase));

                // Must come after the comparison above, which reads the old config.
                mfptCenterPageConfigV10 = pfptCenterPageConfigV10;

                // Unbound field data, pending on-demand lookups and the quick-add field are reset
                // when switching to a different record, or whenever modified fields are to be
                // reloaded.
                if ((DynamicTableFieldRecordV10 != null && !blnRecordIsAlreadyLoaded) || pblnLoadDataIntoModifiedFormFields)
                {
                    ClearUnboundFieldData();
                    mdicPendingOnDemandLookupRecords.Clear();
                    mxamSelectListQuickAddFormFieldV10 = null;
                }

                if (mfptCenterPageConfigV10.ID != null)
                {
                    // Entity filter: "*" or the form's own entity or a dependent entity reloads
                    // the record; any other entity only refreshes select-list display data.
                    if (pstrEntity.Equals("*", StringComparison.OrdinalIgnoreCase) ||
                            pstrEntity.Equals(msqlFormModelV10.mstrEntity, StringComparison.OrdinalIgnoreCase) ||
                            msqlFormModelV10.mstrDependentEntities.IndexOf(pstrEntity, StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        if (!mfptCenterPageConfigV10.IsAddMode)
                        {
                            // Set only for editable tables when the stored sync error state
                            // differs from what the form shows.
                            Boolean blnServerSyncErrorInSurveyResult = false;
                            if (blnRecordIsAlreadyLoaded)
                            {
                                sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                                ldtmDateTime = lsqlDynamicTableStoreV10.FetchRecordModifyDate(sqlMobileProSqliteConnectionV10, msqlMobileDBSchemaModelV10.mstrName, mfptCenterPageConfigV10.ID);
                                if (psqlMobileProSqliteTransactionV10 == null)
                                {
                                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                }
                            }
                            // Editable tables only. The form field MOBILEPROSYNCERROROCCURRED is
                            // compared with the store's value. Example: the form shows 0 and the
                            // store returns 1, so the record is fetched again.
                            if (blnRecordIsAlreadyLoaded && msqlMobileDBSchemaModelV10.mblnIsEditableTable)
                            {
                                sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                                Int32 sintErrorExists = lsqlDynamicTableStoreV10.MobileProSyncErrorExists(sqlMobileProSqliteConnectionV10, msqlMobileDBSchemaModelV10.mstrName, mfptCenterPageConfigV10.ID);
                                if (psqlMobileProSqliteTransactionV10 == null)
                                {
                                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                }
                                blnServerSyncErrorInSurveyResult = GetFormFieldView("MOBILEPROSYNCERROROCCURRED").ValueInt != sintErrorExists;
                            }

                            if (ldtmDateTime != null)
                            {
                                Boolean blnHasSyncedDataChanged = false;
                                if (blnRecordIsAlreadyLoaded)
                                {
                                    sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                                    // Compares the held record with the base table to detect
                                    // changes that arrived through sync.
                                    blnHasSyncedDataChanged = lsqlDynamicTableStoreV10.SyncedDataHasChanged(sqlMobileProSqliteConnectionV10, DynamicTableFieldRecordV10, msqlFormModelV10.mstrBaseTable, mfptCenterPageConfigV10.ID);
                                    if (psqlMobileProSqliteTransactionV10 == null)
                                    {
                                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                    }
                                }
                                // Example: same record, no sync error change, no synced change,
                                // IsModified true but pblnLoadDataIntoModifiedFormFields false: no
                                // fetch, so the user's edits stay.
                                if (!blnRecordIsAlreadyLoaded || blnServerSyncErrorInSurveyResult || blnHasSyncedDataChanged || (IsModified && pblnLoadDataIntoModifiedFormFields))
                                {
                                    sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                                    // The fetch reads the base table, while the read flag below is
                                    // written to the update table.
                                    DynamicTableRecordV10 lsqlDynamicTableRecordV10 = lsqlDynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV10, msqlFormModelV10.mstrBaseTable, mfptCenterPageConfigV10.ID);
                                    if (psqlMobileProSqliteTransactionV10 == null)
                                    {
                                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                    }

                                    if (lsqlDynamicTableRecordV10 != null)
                                    {
                                        // Mark the record as read unless it is opened as a table row
                                        if (lsqlDynamicTableRecordV10["MOBILEPROISUNREAD"].ValueInt == 1 && mfptCenterPageConfigV10.Mode != MODE.TABLEROW)
                                        {
                                            // Uses the caller's transaction when given and commits
                                            // only one it opened itself; the caller keeps control
                                            // of its own commit.
                                            sqlMobileProSqliteTransactionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.BeginSqliteTransaction();
                                            lsqlDynamicTableStoreV10.UpdateRecordIsRead(sqlMobileProSqliteTransactionV10, msqlFormModelV10.mstrUpdateTable, RecordID);
                                            if (psqlMobileProSqliteTransactionV10 == null)
                                            {
                                                sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();
                                            }
                                            // Keeps the in-memory copy in line with the row just
                                            // updated, so the form does not show the record as
                                            // unread.
                                            lsqlDynamicTableRecordV10["MOBILEPROISUNREAD"].ValueInt = 0;
                                            blnMobileProIsUnreadFlagChanged = true;
                                        }

                                        // Assigned before the transition check because
                                        // TransitionFormStillValidAfterSync reads the status field
                                        // from this record.
                                        DynamicTableFieldRecordV10 = lsqlDynamicTableRecordV10;
                                        //
                                        // If this is a transition form, the record and status code can have changed since the form started when the form was based on a
                                        //  list view.
                                        //
                                        if (mfptCenterPageConfigV10.Mode == MODE.TRANSITION && !mfptCenterPageConfigV10.msqlWorkflowActionModelV10.mblnInvalidated)
                                        {
                                            string lstrTransitionErrorMessage = string.Empty;
                                            sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                                            // An empty string means the action is still valid;
                                            // otherwise it holds the message to show.
                                            lstrTransitionErrorMessage = TransitionFormStillValidAfterSync(lsqlDynamicTableStoreV10, sqlMobileProSqliteConnectionV10);
                                            if (psqlMobileProSqliteTransactionV10 == null)
                                            {
                                                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                            }
                                            // Show a warning if the Transition is no longer valid
                                            var lblnTransitionIsInvalid = !String.IsNullOrEmpty(lstrTransitionErrorMessage);
                                            if (lblnTransitionIsInvalid)
                                            {
                                                // The dialogue result replaces the flag, so the form
                                                // is abandoned only when the dialogue returns true;
                                                // otherwise the load continues with the fresh
                                                // record.
                                                lblnTransitionIsInvalid = await ShowConfirmationDialogue(
                                                    ErrorSeverity.Info,
                                                    lstrTransitionErrorMessage,
                                                    StatusMessageType.ServerSync,
                                                    true);
                                            }
                                            // Abandon the form once the warning is confirmed
                                            if (lblnTransitionIsInvalid)
                                            {
                                                // Unloads without the unsaved-changes check and
                                                // returns; the finally block still releases
                                                // resources and resumes sync.
                                                MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                                                return;
                                            }
                                        }
                                        // Pushes the fetched values into the field views; the flag
                                        // decides whether fields the user already changed are
                                        // overwritten.
                                        SetDynamicTableFieldToFormFieldV10s(mdicFormFieldViewV10s, pblnLoadDataIntoModifiedFormFields);
                                    }
                                    else
                                    {
                                        // Cache Check for Changed ID mappings. If we find an updated ID, update the Form Record ID attribute and call the load again recursively
                                        var lobjNewId = GetNewPrimarykeyFromCache();
                                        // A cached mapping means the record's primary key was
                                        // swapped, so the row now lives under a new ID.
                                        if (lobjNewId != null)
                                        {
                                            // The ID is updated first, then the load is repeated
                                            // with the same arguments. The recursive call has its
                                            // own try/finally, and this call returns straight
                                            // after it.
                                            await UpdateIDField(this.RecordID, lobjNewId, msqlFormModelV10.mstrUpdateTable, msqlFormModelV10.mstrIDField, false);
                                            await LoadPageData(mfptCenterPageConfigV10, pstrEntity, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields, psqlMobileProSqliteTransactionV10);
                                            return;
                                        }

                                        // No mapping: the page is unloaded before the not-found
                                        // message is built and the exception thrown.
                                        MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                                        ErrorLogV10 lfptErrorLogV10 = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
                                        sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                                        string lstrRecordNotFoundErrorMessage = lfptErrorLogV10.GetRecordNotFoundErrorMessage(msqlFormModelV10.mstrUpdateTable, mfptCenterPageConfigV10.ID, sqlMobileProSqliteConnectionV10);
                                        if (psqlMobileProSqliteTransactionV10 == null)
                                        {
                                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                        }
                                        // The helper only builds the exception; it is thrown here.
                                        throw GetRecordDeletedException(lstrRecordNotFoundErrorMessage);
                                    }
                                }
                                // Edit mode is entered only on the first load of a record, so
                                // dependent defaults are not recalculated on every refresh.
                                if (!blnRecordIsAlreadyLoaded)
                                {
                                    if (mfptCenterPageConfigV10.Mode == MODE.MODIFY || mfptCenterPageConfigV10.Mode == MODE.TRANSITION)
                                    {
                                        EnterEditMode();
                                    }
                                }
                                // Title, toolbar and field data are refreshed whenever the modify
                                // date is present, even when no new fetch took place.
                                LoadPageTitle();
                                LoadWorkflowToolbar();

                                sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                                // Select lists, signatures and advanced notes need the field
                                // values loaded above.
                                LoadFieldSpecificData(sqlMobileProSqliteConnectionV10, pblnLoadDataIntoModifiedFormFields);
                                if (psqlMobileProSqliteTransactionV10 == null)
                                {
                                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                }
                                // Applied last so it sees the mode set by EnterEditMode and the
                                // refreshed field data.
                                ApplyFormEditMode();
                            }
                            else
                            {
                                // Cache Check for Changed ID mappings. If we find an updated ID, update the Form Record ID attribute and call the load again recursively
                                var lobjNewId = GetNewPrimarykeyFromCache();
                                if (lobjNewId != null)
                                {
                                    await UpdateIDField(this.RecordID, lobjNewId, msqlFormModelV10.mstrUpdateTable, msqlFormModelV10.mstrIDField, false);
                                    // No return is needed here because the else branch ends the
                                    // load path.
                                    await LoadPageData(mfptCenterPageConfigV10, pstrEntity, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields, psqlMobileProSqliteTransactionV10);
                                }
                                else
                                {
                                    MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                                    ErrorLogV10 lfptErrorLogV10 = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
                                    sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                                    string lstrRecordNotFoundErrorMessage = lfptErrorLogV10.GetRecordNotFoundErrorMessage(msqlFormModelV10.mstrUpdateTable, mfptCenterPageConfigV10.ID, sqlMobileProSqliteConnectionV10);
                                    if (psqlMobileProSqliteTransactionV10 == null)
                                    {
                                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                    }
                                    throw GetRecordDeletedException(lstrRecordNotFoundErrorMessage);
                                }
                            }
                        }
                        else
                        {
                            // Add mode with an ID: only select-list display text is refreshed,
                            // without a connection.
                            LoadSelectListDisplayData(null);
                        }
                    }
                    else
                    {
                        LoadSelectListDisplayData(null);
                    }
                    // Runs for every branch that had an ID, including the entity-filtered ones.
                    RefreshSaveOrCloseButtonVisibility();
                }
                else if (mfptCenterPageConfigV10.IsAddMode)
                {
                    // Add mode without an ID: the form is set up for a new record and its toolbar
                    // and field data are loaded.
                    EnterAddMode();
                    LoadWorkflowToolbar();

                    sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();
                    LoadFieldSpecificData(sqlMobileProSqliteConnectionV10, pblnLoadDataIntoModifiedFormFields);
                    if (psqlMobileProSqliteTransactionV10 == null)
                    {
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }
                    ApplyFormEditMode();

                    // The user is not allowed to add new records with this form
                    if (mfptCenterPageConfigV10.Mode == MODE.INQUIRE)
                    {
                        // An INQUIRE mode after the add setup means creating is not allowed.
                        // menumOrignalMode holds the mode that was requested; a quick-add child
                        // tells its parent SystemFormPage that it closed before unloading.
                        if (menumOrignalMode == MODE.SELECTLISTQUICKADD && (mxamParentCenterPageV10 != null) && (mxamParentCenterPageV10 is SystemFormPage))
                        {
                            await (mxamParentCenterPageV10 as SystemFormPage).OnDependentChildFormClosed(mfptCenterPageConfigV10);
                        }
                        // This unload message is the one without NOCHECK, unlike the other unload
                        // paths in this method.
                        MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this);

                        // The second message names the form and the requested mode for the log.
                        throw new MobileProException(
                                "Could not open new record form '" + msqlFormModelV10.mstrFormName + "': Permission denied.",
                                string.Format("Could not open {0} in {1} mode, user security has disabled creating records with this form.", msqlFormModelV10.mstrFormName, menumOrignalMode),
                                StatusMessageType.Generic,
                                MobileProExceptionDisplayType.DEFAULT);
                    }
                }
                // Load grid data - NOTE All form fields need to be loaded first since grids need data from them
                LoadPageSyncErrorText();
                // Called again after the sync error text is loaded.
                RefreshSaveOrCloseButtonVisibility();
                // Table fields are handled after all other fields because grids use values from
                // them.
                List<FormFieldModelV10> lstFormFieldModelV10s = mlstFormFieldModelV10s.FindAll(
                        delegate (FormFieldModelV10 lsqlFormFieldModelV10)
                        {
                            return lsqlFormFieldModelV10.menmControlType == FieldControlType.Table;
                        });

                foreach (FormFieldModelV10 lsqlFormFieldModelV10 in lstFormFieldModelV10s)
                {
                    if (mdicFormFieldViewV10s.ContainsKey(lsqlFormFieldModelV10.mstrFieldName))
                    {
                        TableFormFieldViewV10 lxamTableFormFieldViewV10 = (TableFormFieldViewV10)mdicFormFieldViewV10s[lsqlFormFieldModelV10.mstrFieldName];
                        // A grid is marked stale only when its table's entity matches, or when
                        // every entity is being reloaded.
                        if (pstrEntity.Equals("*", StringComparison.OrdinalIgnoreCase) || pstrEntity.Equals(lxamTableFormFieldViewV10.mxamMProTableView.msqlTableDefModelV10.mstrEntity, StringComparison.OrdinalIgnoreCase))
                        {
                            lxamTableFormFieldViewV10.mxamMProTableView.mblnDataLoaded = false;
                        }
                        // Only the current page loads grid data, and only for the grid on the
                        // visible tab, which is not necessarily the one from this iteration; a
                        // grid already marked loaded is skipped.
                        if (this.mblnIsCurrentCenterPage)
                        {
                            lxamTableFormFieldViewV10 = GetTableFormFieldView(mxamVisibleFormTabViewV10);
                            if (lxamTableFormFieldViewV10 != null && !lxamTableFormFieldViewV10.mxamMProTableView.mblnDataLoaded)
                            {
                                UpdateTableFormFieldView(lxamTableFormFieldViewV10);
                                await LoadTableFormFieldData(lxamTableFormFieldViewV10, true);
                            }
                        }
                    }
                }
                // Resources this call owns are released before the broadcast; the finally block
                // repeats the same calls.
                if (psqlMobileProSqliteTransactionV10 == null)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                }
                // Broadcast only when this call committed the read flag itself; with a caller's
                // transaction the change is not yet committed, so no message is sent.
                if (blnMobileProIsUnreadFlagChanged && psqlMobileProSqliteTransactionV10 == null)
                {
                    MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE",
                            new SqliteStoreSqliteDBDataUpdateEvent(msqlFormModelV10.mstrEntity, this.RecordID));

                }

                // Reached when no path left a record in place, for example when the ID is null
                // outside add mode; the page is closed and an error is raised.
                if (DynamicTableFieldRecordV10 == null)
                {
                    MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                    throw new MobileProException(
                        $"{mfptCenterPageConfigV10.Title} - {mfptCenterPageConfigV10.ID} failed to load in {mfptCenterPageConfigV10.Mode} Mode. Closing form now.",
                        ErrorSeverity.Info,
                        StatusMessageType.Sqlite,
                        MobileProExceptionDisplayType.DEFAULT);
                }
                //History Record Check
                xxamIsHistoryRecordStackLayout.IsVisible = this.GetFormFieldView("MOBILEPROISHISTORY").ValueInt == 1;
            }
            finally
            {
                // Cleared so other members no longer see the caller's transaction after the load.
                msqlRefreshMobileProSqliteTransactionV10 = null;

                // Releases whatever this call opened, including on a throw or an early return.
                if (psqlMobileProSqliteTransactionV10 == null)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                }
                MobileProApp.Instance.RequestServerSyncPause(false);
            }
        }

        /// <summary>
        /// Looks up a swapped primary key under a key built by joining the update table, the ID
        /// field and the record ID with no separator. Example: "JOBS" + "JOBID" + "-5" gives
        /// "JOBSJOBID-5". It reads the app-wide mapping under its shared lock and returns null when
        /// no mapping exists.
        /// </summary>
        private object GetNewPrimarykeyFromCache()
        {
            object lstrNewPK = null;
            lock (MobileProApp.Instance.mobjPrimaryKeySwappedMappingLock)
            {
                if (MobileProApp.Instance.mdicPrimaryKeySwappedMapping.ContainsKey(msqlFormModelV10.mstrUpdateTable +
                    msqlFormModelV10.mstrIDField +
                    mfptCenterPageConfigV10.ID))
                {
                    lstrNewPK = MobileProApp.Instance.mdicPrimaryKeySwappedMapping[
                    msqlFormModelV10.mstrUpdateTable +
                    msqlFormModelV10.mstrIDField +
                    mfptCenterPageConfigV10.ID];
                }
            }
            return lstrNewPK;
        }

        /// <summary>
        /// Returns an empty string when the transition is still valid or cannot be checked: no
        /// store, not in transition mode, no workflow process, or no status field in the held
        /// record. Otherwise it returns a sentence built from the store's reason. It must run after
        /// DynamicTableFieldRecordV10 holds the freshly fetched record.
        /// </summary>
        private string TransitionFormStillValidAfterSync(DynamicTableStoreV10 psqlDynamicTableStoreV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            //This function should only be called if the record is already in Transition mode - no point reloading it if it's being saved.
            string lstrResultOfTransitionTest = string.Empty;
            if (psqlDynamicTableStoreV10 != null && mfptCenterPageConfigV10.Mode == MODE.TRANSITION && mfptCenterPageConfigV10.msqlWorkflowProcessModelV10 != null)
            {
                //Check the Status Code is available on the current record (shouldn't be much point transtioning a record from a view without the status field)
                // If it is, check for any changes since the original transition
                if (DynamicTableFieldRecordV10.ContainsKey(mfptCenterPageConfigV10.msqlWorkflowProcessModelV10.mstrStatusField))
                {
                    // Compares the record's current status in the base table with the status code
                    // of the workflow action being performed.
                    lstrResultOfTransitionTest = psqlDynamicTableStoreV10.TransitionFormStillValid(psqlMobileProSqliteConnectionV10,
                        msqlFormModelV10.mstrBaseTable,
                        mfptCenterPageConfigV10.ID,
                        mfptCenterPageConfigV10.msqlWorkflowProcessModelV10.mstrStatusField,
                        mfptCenterPageConfigV10.msqlWorkflowActionModelV10.mstrStatusCode);
                    if (!String.IsNullOrEmpty(lstrResultOfTransitionTest))
                    {
                        // Example: display text "Complete" and reason R give "The Complete Action
                        // is no longer valid as R".
                        lstrResultOfTransitionTest = "The " + mfptCenterPageConfigV10.msqlWorkflowActionModelV10.mstrDisplayText +
                            " Action is no longer valid as " + lstrResultOfTransitionTest;
                    }
                }
            }
            return lstrResultOfTransitionTest;
        }

        /// <summary>
        /// Builds the exception through a versioned SystemFormPageV10 from the factory, passing the
        /// form model and page config; it returns the exception and callers throw it.
        /// </summary>
        private MobileProException GetRecordDeletedException(String pstrRecordNotFoundErrorMessage)
        {
            SystemFormPageV10 lxamSystemFormPageV10 = MobileProVersionFactory.CreateVersionedObject<SystemFormPageV10>();
            return lxamSystemFormPageV10.GetRecordDeletedException(pstrRecordNotFoundErrorMessage, msqlFormModelV10, mfptCenterPageConfigV10);
        }

        /// <summary>
        /// Order is select lists, then signatures, then advanced notes; the signature step takes no
        /// connection.
        /// </summary>
        private void LoadFieldSpecificData(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, Boolean pblnLoadDataIntoModifiedFormFields)
        {
            // Load selectlist data, signatures and advanced notes
            LoadSelectListDisplayData(psqlMobileProSqliteConnectionV10);
            LoadPageSignatureFieldData(pblnLoadDataIntoModifiedFormFields);
            LoadAdvancedNoteFieldData(psqlMobileProSqliteConnectionV10, pblnLoadDataIntoModifiedFormFields);
        }

        /// <summary>
        /// Delegates to the versioned page helper, which works over the whole field view dictionary
        /// with this page as context.
        /// </summary>
        private void LoadAdvancedNoteFieldData(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, Boolean pblnLoadDataIntoModifiedFormFields)
        {
            mxamlSystemFormPageV10.LoadAdvancedNoteFormFieldViews(psqlMobileProSqliteConnectionV10, mdicFormFieldViewV10s, this, pblnLoadDataIntoModifiedFormFields);
        }

        /// <summary>
        /// Counterpart of the load above; writes advanced notes inside the given transaction
        /// through the same helper.
        /// </summary>
        private void SaveAdvancedNoteFieldData(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            mxamlSystemFormPageV10.SaveAdvancedNoteFormFieldViews(psqlMobileProSqliteTransactionV10, mdicFormFieldViewV10s, this);
        }

        /// <summary>
        /// Recalculates defaults of dependent fields when a record is first loaded in MODIFY or
        /// TRANSITION mode; fields without a dependency, or with no form field model, are left as
        /// loaded.
        /// </summary>
        private void EnterEditMode()
        {
            foreach (FormFieldViewV10 item in mdicFormFieldViewV10s.Values)
            {
                // If this field is dependent on another, recalculate it. Modify mode only.
                if (item.msqlFormFieldModelV10 != null
                        && String.IsNullOrWhiteSpace(item.msqlFormFieldModelV10.mstrDependentOnField) == false)
                {
                    // Only dependencies containing a "#" are recalculated; other dependent fields
                    // keep their loaded value.
                    if (item.msqlFormFieldModelV10.mstrDependentOnField.Contains("#"))
                    {
                        item.Value = item.CalculateDefaultValue();
                    }
                }
            }
        }
    }
}
