/*
 * Provides the checklist page's tab switching, its sliding overlay for notes, help and signatures,
 * its modified and dirty checks, and its save routine. SetChecklistPageViewVisible hides the
 * current page view, loads the requested one on first visit and wires its item events to
 * OnChecklistItemValueChanged. It also keeps a first-in, first-out list of visited page IDs so
 * that the oldest loaded page is unloaded once the limit is passed. The overlay methods put a
 * fresh editor into the overlay layout, slide the overlay in, and only then initialize the editor.
 * SavePageData writes attachments and checklist item records in one SQLite transaction, refreshes
 * the views and sends update messages, and can then request a background server sync.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.Data.System.ChecklistPage;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public partial class ChecklistPageV10 : CenterPageV10
    {
        /// <summary>
        /// Switches the visible checklist page view. It also keeps mlstCachedChecklistPageIDs and
        /// mxamVisibleChecklistPageViewV10 in step, so that later calls and SavePageData know which
        /// page views hold loaded items.
        /// </summary>
        public void SetChecklistPageViewVisible(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, ChecklistPageViewV10 pxamChecklistPageViewV10, bool pblnSetFirstItemSelected = true)
        {
            try
            {
                // The page ID is recorded before the cache limit is checked, so the page being
                // shown counts toward the limit. An ID that is already in the list keeps its first
                // position, so revisiting a page does not move it to the end of the eviction
                // order.
                if (!mlstCachedChecklistPageIDs.Contains(pxamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID)) mlstCachedChecklistPageIDs.Add(pxamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID);
                // Calling this for the page that is already visible skips the hide, load and
                // animation steps and goes straight to the optional first-item selection.
                if (pxamChecklistPageViewV10 != mxamVisibleChecklistPageViewV10)
                {
                    if (mxamVisibleChecklistPageViewV10 != null)
                    {
                        // The old page view is looked up by its StyleId, which is also used as its
                        // page ID.
                        mdicChecklistPageViewV10s[mxamVisibleChecklistPageViewV10.StyleId].IsVisible = false;
                        mdicChecklistPageViewV10s[mxamVisibleChecklistPageViewV10.StyleId].Opacity = 0;
                        // Leaving the hidden view at opacity 0 and 50 units down lets the fade and
                        // translate below animate it back into place the next time it is shown.
                        mdicChecklistPageViewV10s[mxamVisibleChecklistPageViewV10.StyleId].TranslationY = 50;

                        Button xamVisibleButton = GetChecklistTabButton(mxamVisibleChecklistPageViewV10.StyleId);
                        // The tab button style is changed through an "as Style" cast from the
                        // application resources, so a missing key gives a null style rather than
                        // an exception.
                        if (xamVisibleButton != null) xamVisibleButton.Style = Application.Current.Resources["FormTabButtonStyle"] as Style;
                    }

                    //Load the page if it's not already loaded
                    if (!pxamChecklistPageViewV10.mblnItemsLoaded)
                    {
                        // Items are fetched from the database only on the first visit, or after
                        // UnloadChecklistPageView has released them. A page that is still loaded
                        // keeps its in-memory views and unsaved edits.
                        var lstDynamicChecklistItemV10s = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>().FetchByChecklistPageID(psqlMobileProSqliteConnectionV10, pxamChecklistPageViewV10.StyleId);
                        pxamChecklistPageViewV10.LoadChecklistPageView(this, mlstChecklistPageModelV10s.Find(sqlMatchingChecklistPageModelV10 => sqlMatchingChecklistPageModelV10.mstrID == pxamChecklistPageViewV10.StyleId), lstDynamicChecklistItemV10s, mdicChecklistItemFieldViewV10s, psqlMobileProSqliteConnectionV10);
                        foreach (var xamChecklistItemFieldViewV10 in pxamChecklistPageViewV10.mlstChecklistItemFieldViewV10s)
                        {
                            // Each item view created by the load is subscribed once here. Views
                            // that were already loaded are not subscribed again, because this
                            // block is skipped for them.
                            xamChecklistItemFieldViewV10.ChecklistItemValueChangedEvent += OnChecklistItemValueChanged;
                            xamChecklistItemFieldViewV10.CalculateIsRepeatable();
                        }
                    }
                    //Unload the last checklist page that is being cached
                    if (mlstCachedChecklistPageIDs.Count > cintMaxCachedChecklistPages)
                    {
                        // Index 0 is the page ID visited earliest. Example with a limit of 3: the
                        // list holds A, B and C, then D is shown. The list becomes A, B, C, D, its
                        // count of 4 is greater than 3, and A is unloaded and removed. At most one
                        // page is removed per call.
                        string strChecklistPageIDToRemove = mlstCachedChecklistPageIDs[0];
                        if (strChecklistPageIDToRemove != null)
                        {
                            if (mdicChecklistPageViewV10s.ContainsKey(strChecklistPageIDToRemove))
                            {
                                // A page that has no view in mdicChecklistPageViewV10s is still
                                // removed from the ID list, so the list cannot keep a stale entry
                                // that blocks later evictions.
                                UnloadChecklistPageView(mdicChecklistPageViewV10s[strChecklistPageIDToRemove]);
                            }
                            mlstCachedChecklistPageIDs.Remove(strChecklistPageIDToRemove);
                        }
                    }

                    pxamChecklistPageViewV10.IsVisible = true;
                    // These animations are started without being awaited, so the fade and slide of
                    // 250 ms run together and the method returns before they finish.
                    pxamChecklistPageViewV10.FadeTo(1, 250, Easing.SinOut);
                    pxamChecklistPageViewV10.TranslateTo(0, 0, 250, Easing.SinOut);

                    Button xamButton = GetChecklistTabButton(pxamChecklistPageViewV10.StyleId);
                    if (xamButton != null) xamButton.Style = Application.Current.Resources["SelectedFormTabButtonStyle"] as Style;

                    mxamVisibleChecklistPageViewV10 = pxamChecklistPageViewV10;
                }

                //Selects the first item and if it has been selected it refreshes the status
                if (pblnSetFirstItemSelected && mxamVisibleChecklistPageViewV10 != null) mxamVisibleChecklistPageViewV10.SetFirstItemSelected(psqlMobileProSqliteConnectionV10);
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with the tab ID so the caller receives a
                // MobileProException instead of the raw exception.
                throw new MobileProException("Error in SetFormTabView for Tab ID: " + pxamChecklistPageViewV10.StyleId, ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Returns the tab button whose StyleId equals the given page ID. The method returns null
        /// when no child of the tab stack layout holds a matching button.
        /// </summary>
        public Button GetChecklistTabButton(string pstrID)
        {
            Button xxamChecklistPageButton = null;
            foreach (var xamChildStackLayout in xxamChecklistPageButtonsStackLayout.Children)
            {
                // Each child of the tab stack layout is searched by the same element name, so
                // every tab is expected to contain a button named xxamChecklistPageButton.
                xxamChecklistPageButton = xamChildStackLayout.FindByName<Button>("xxamChecklistPageButton");

                // The first match ends the loop. Otherwise the variable is reset so that a
                // non-matching button from the last child is not returned.
                if (xxamChecklistPageButton.StyleId == pstrID) break;
                else xxamChecklistPageButton = null;
            }
            return xxamChecklistPageButton;
        }

        /// <summary>
        /// Slides the shared overlay grid in or out and records the result in mblnOverlayShown. The
        /// title is set only when the overlay is shown.
        /// </summary>
        public async Task ToggleOverlayVisibility(bool pblnShowOverlay, OverlayContent penmOverlayContent = OverlayContent.Notes)
        {
            if (pblnShowOverlay)
            {
                // An overlay content value that none of these cases covers leaves the title label
                // as it was.
                switch (penmOverlayContent)
                {
                    case OverlayContent.Notes:
                        xxamOverlayTitleLabel.Text = "Notes";
                        break;
                    case OverlayContent.Help:
                        xxamOverlayTitleLabel.Text = "Help";
                        break;
                    case OverlayContent.Signature:
                        xxamOverlayTitleLabel.Text = "Signature";
                        break;
                }
                // The overlay is shown by translating it to Y = 0 over 300 ms. mblnOverlayShown
                // becomes true only after the animation has finished.
                await xxamChecklistOverlayGrid.TranslateTo(0, 0, 300, Easing.SinIn);
                mblnOverlayShown = true;
            }
            else
            {
                // Hiding moves the grid down by the page Height, which places it just below the
                // visible area rather than collapsing it.
                await xxamChecklistOverlayGrid.TranslateTo(0, Height, 300, Easing.SinInOut);
                mblnOverlayShown = false;
            }
        }

        private async void OnXxamOverlayCloseImageButton_Clicked(object sender, EventArgs e)
        {
            // The close logic runs only when StartUIEvent returns true. EndUIEvent in the finally
            // block is paired with that call, so it is reached only on that path.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    await ToggleOverlayVisibility(false);
                }
                catch (Exception ex)
                {
                    // A failed close is reported to the user with an error dialog and not
                    // rethrown, because this is an async void event handler.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to close Overlay.", ex);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Shows the notes editor, editable or read-only. A help document index of -1 is passed,
        /// and the optional modify date and item view are forwarded to the editor.
        /// </summary>
        public async Task ShowEditorOverlay(string pstrValue, bool pblnIsEditable, string pstrModifyDate = "", ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10 = null)
        {
            var xamChecklistNotesAndHelpEditorV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageNotesAndHelpEditorV10>();
            // Clearing the layout first means the overlay holds only the editor created for this
            // call, with nothing left from an earlier notes, help or signature overlay.
            xxamChecklistOverlayStackLayout.Children.Clear();
            xxamChecklistOverlayStackLayout.Children.Add(xamChecklistNotesAndHelpEditorV10);
            await ToggleOverlayVisibility(true, OverlayContent.Notes);
            // Initialize is called after the slide-in animation has finished, so the editor
            // receives its value while already on screen.
            xamChecklistNotesAndHelpEditorV10.Initialize(pstrValue, pblnIsEditable, -1, pstrModifyDate, pxamChecklistItemFieldViewV10, this);
        }

        /// <summary>
        /// Shows help text with the same editor type, always read-only and without a modify date.
        /// pintHelpDocumentIndex is forwarded as given and defaults to -1.
        /// </summary>
        public async Task ShowHelpText(string pstrValue, ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, int pintHelpDocumentIndex = -1)
        {
            var xamChecklistPageNotesAndHelpEditorV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageNotesAndHelpEditorV10>();
            xxamChecklistOverlayStackLayout.Children.Clear();
            xxamChecklistOverlayStackLayout.Children.Add(xamChecklistPageNotesAndHelpEditorV10);
            await ToggleOverlayVisibility(true, OverlayContent.Help);
            xamChecklistPageNotesAndHelpEditorV10.Initialize(pstrValue, false, pintHelpDocumentIndex, "", pxamChecklistItemFieldViewV10, this);
        }

        /// <summary>
        /// Shows a new signature editor, filled with the given signature data and linked to the
        /// signature item view that opened it.
        /// </summary>
        public async Task ShowSignatureOverlay(SignatureData pfptSignatureData, SignatureChecklistItemFieldViewV10 pxamSignatureChecklistItemFieldViewV10)
        {
            var xamChecklistPageSignatureEditorV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageSignatureEditorV10>();
            xxamChecklistOverlayStackLayout.Children.Clear();
            xxamChecklistOverlayStackLayout.Children.Add(xamChecklistPageSignatureEditorV10);
            await ToggleOverlayVisibility(true, OverlayContent.Signature);
            xamChecklistPageSignatureEditorV10.Initialize(pfptSignatureData, pxamSignatureChecklistItemFieldViewV10, this);
        }

        /// <summary>
        /// True when any page view in mdicChecklistPageViewV10s reports itself as modified.
        /// Unloaded page views are included, so their cached edits count as well. A null or empty
        /// dictionary gives false.
        /// </summary>
        public override bool IsModified
        {
            get
            {
                bool blnIsModified = false;
                if (mdicChecklistPageViewV10s != null)
                {
                    foreach (var xamChecklistPageView in mdicChecklistPageViewV10s.Values)
                    {
                        if (xamChecklistPageView.IsModified)
                        {
                            blnIsModified = true;
                            break;
                        }
                    }
                }

                return blnIsModified;
            }
        }

        /// <summary>
        /// Asks the checklist item store whether the checklist is dirty for the current incident
        /// task, using that task's "ID" field. This checks the database state, unlike IsModified,
        /// which checks the in-memory views.
        /// </summary>
        public bool IsChecklistDirty(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>().IsChecklistDirty(psqlMobileProSqliteConnectionV10, mdicIncidentTaskDynamicFieldsV10s["ID"].ValueString);
        }

        /// <summary>
        /// The handler only forwards to SavePageData, which runs its own UI-event guard and shows
        /// its own error dialogs, so no exception handling is needed here.
        /// </summary>
        protected async void OnXxamFloatingSaveButton_Clicked(object sender, EventArgs e)
        {
            await SavePageData();
        }

        /// <summary>
        /// Saves page data & attachments and runs server sync on save.
        /// </summary>
        /// <returns></returns>
        public async Task SavePageData()
        {
            // These variables are declared outside the try block so that the catch and finally
            // blocks can roll back or dispose whatever was opened before a failure.
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            // blnRecordSaved tracks whether any checklist item records were written.
            // blnDataCommitted tracks whether the transaction was committed, which the catch block
            // uses to choose its error message.
            bool blnRecordSaved = false;
            List<DynamicTableRecordV10> lstModifiedDynamicTableFieldV1s = new List<DynamicTableRecordV10>();
            List<ChecklistItemFieldViewV10> lstModifiedAttachmentRecords = new List<ChecklistItemFieldViewV10>();
            List<DynamicTableRecordV10> lstDeletedDynamicTableFieldV10s = new List<DynamicTableRecordV10>();
            bool blnDataCommitted = false;

            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Server sync is paused for the whole save and resumed as the last step in
                    // finally, so a sync does not run against data that is partly written.
                    MobileProApp.Instance.RequestServerSyncPause(true);
                    await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Saving...");

                    sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                    var sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                    var sqlApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<Data.Application.MProApplicationSetting.MProApplicationSettingStoreV10>();

                    // Attachments and signatures are saved first in the same transaction. The item
                    // views they change are collected in lstModifiedAttachmentRecords so they can
                    // be refreshed after the commit.
                    bool blnAttachmentsSaved = await SaveChecklistAttachmentAndSignatures(sqlMobileProSqliteTransactionV10, lstModifiedAttachmentRecords);
                    //Check and see if any anchor pages have been loaded and then save based off that
                    //If it's unloaded grab the modified items from the mdicCachedModifiedChecklistItemFieldViewV10s
                    foreach (var xamChecklistPageView in mdicChecklistPageViewV10s.Values)
                    {
                        // A loaded page is read from its live item list. An unloaded page is read
                        // from the modified views it cached when it was unloaded.
                        if (xamChecklistPageView.mblnItemsLoaded)
                        {
                            foreach (var xamChecklistItemFieldView in xamChecklistPageView.mlstChecklistItemFieldViewV10s)
                            {
                                if (xamChecklistItemFieldView.IsModified || xamChecklistItemFieldView.IsDirty)
                                {
                                    // This first pass collects only existing records
                                    // (MOBILEPROISNEW not equal to 1) that are modified or dirty
                                    // and not deleted. Updates therefore come before inserts in
                                    // the batch.
                                    if (!xamChecklistItemFieldView.mdicDynamicChecklistItemV10.mblnIsDeleted && xamChecklistItemFieldView.mdicDynamicChecklistItemV10["MOBILEPROISNEW"].ValueInt != 1)
                                    {
                                        lstModifiedDynamicTableFieldV1s.Add(xamChecklistItemFieldView.mdicDynamicChecklistItemV10);
                                    }
                                }
                            }
                        }
                        else if (xamChecklistPageView.HasCachedModifiedRecords)
                        {
                            foreach (var xamChecklistItemFieldView in xamChecklistPageView.mdicCachedModifiedChecklistItemFieldViewV10s.Values)
                            {
                                if (xamChecklistItemFieldView.IsModified || xamChecklistItemFieldView.IsDirty)
                                {
                                    if (!xamChecklistItemFieldView.mdicDynamicChecklistItemV10.mblnIsDeleted && xamChecklistItemFieldView.mdicDynamicChecklistItemV10["MOBILEPROISNEW"].ValueInt != 1)
                                    {
                                        lstModifiedDynamicTableFieldV1s.Add(xamChecklistItemFieldView.mdicDynamicChecklistItemV10);
                                    }
                                }
                            }
                        }
                    }

                    // The second pass collects new, non-deleted records (MOBILEPROISNEW equal to
                    // 1). They are appended after every update.
                    foreach (var xamChecklistPageView in mdicChecklistPageViewV10s.Values)
                    {
                        if (xamChecklistPageView.mblnItemsLoaded)
                        {
                            foreach (var xamChecklistItemFieldView in xamChecklistPageView.mlstChecklistItemFieldViewV10s)
                            {
                                if (xamChecklistItemFieldView.IsModified || xamChecklistItemFieldView.IsDirty)
                                {
                                    if (!xamChecklistItemFieldView.mdicDynamicChecklistItemV10.mblnIsDeleted && xamChecklistItemFieldView.mdicDynamicChecklistItemV10["MOBILEPROISNEW"].ValueInt == 1)
                                    {
                                        lstModifiedDynamicTableFieldV1s.Add(xamChecklistItemFieldView.mdicDynamicChecklistItemV10);
                                    }
                                }
                            }
                        }
                        else if (xamChecklistPageView.HasCachedModifiedRecords)
                        {
                            // Cached views come from a dictionary, so new items are sorted with
                            // SortChecklistItemList before being appended. Loaded pages keep the
                            // order of their item list.
                            List<ChecklistItemFieldViewV10> lstSortedAddedChecklistItemFields = new List<ChecklistItemFieldViewV10>();
                            foreach (var xamChecklistItemFieldView in xamChecklistPageView.mdicCachedModifiedChecklistItemFieldViewV10s.Values)
                            {
                                if (xamChecklistItemFieldView.IsModified || xamChecklistItemFieldView.IsDirty)
                                {
                                    if (!xamChecklistItemFieldView.mdicDynamicChecklistItemV10.mblnIsDeleted && xamChecklistItemFieldView.mdicDynamicChecklistItemV10["MOBILEPROISNEW"].ValueInt == 1)
                                    {
                                        lstSortedAddedChecklistItemFields.Add(xamChecklistItemFieldView);
                                    }
                                }
                            }

                            SortChecklistItemList(lstSortedAddedChecklistItemFields);
                            foreach (var xamChecklistItemFieldView in lstSortedAddedChecklistItemFields)
                            {
                                lstModifiedDynamicTableFieldV1s.Add(xamChecklistItemFieldView.mdicDynamicChecklistItemV10);
                            }
                        }
                    }

                    // The third pass collects every deleted item, whether new or existing and
                    // whether modified or not. Unloaded pages again have their deleted items
                    // sorted.
                    foreach (var xamChecklistPageView in mdicChecklistPageViewV10s.Values)
                    {
                        if (xamChecklistPageView.mblnItemsLoaded)
                        {
                            foreach (var xamChecklistItemFieldView in xamChecklistPageView.mlstChecklistItemFieldViewV10s)
                            {
                                if (xamChecklistItemFieldView.mdicDynamicChecklistItemV10.mblnIsDeleted) lstDeletedDynamicTableFieldV10s.Add(xamChecklistItemFieldView.mdicDynamicChecklistItemV10);
                            }
                        }
                        else if (xamChecklistPageView.HasCachedModifiedRecords)
                        {
                            List<ChecklistItemFieldViewV10> lstSortedChecklistItemFieldViewV10s = new List<ChecklistItemFieldViewV10>();
                            foreach (var xamChecklistItemFieldView in xamChecklistPageView.mdicCachedModifiedChecklistItemFieldViewV10s.Values)
                            {
                                if (xamChecklistItemFieldView.mdicDynamicChecklistItemV10.mblnIsDeleted) lstSortedChecklistItemFieldViewV10s.Add(xamChecklistItemFieldView);
                            }
                            SortChecklistItemList(lstSortedChecklistItemFieldViewV10s);
                            foreach (var xamChecklistItemFieldView in lstSortedChecklistItemFieldViewV10s)
                            {
                                lstDeletedDynamicTableFieldV10s.Add(xamChecklistItemFieldView.mdicDynamicChecklistItemV10);
                            }
                        }
                    }
                    // Deletions are reversed, so the last one collected is written first. They go
                    // after all updates and inserts, and dirty items from unloaded pages that were
                    // read through the transaction come last. The batch order is: updates,
                    // inserts, deletions in reverse, then unloaded dirty items.
                    lstDeletedDynamicTableFieldV10s.Reverse();
                    lstModifiedDynamicTableFieldV1s.AddRange(lstDeletedDynamicTableFieldV10s);
                    lstModifiedDynamicTableFieldV1s.AddRange(GetUnloadedDirtyChecklistItems(sqlMobileProSqliteTransactionV10));

                    if (lstModifiedDynamicTableFieldV1s.Count > 0)
                    {
                        foreach (var dicModifiedRecord in lstModifiedDynamicTableFieldV1s)
                        {
                            // Every record in the batch, deletions included, is stamped with the
                            // same user and a current time taken from SysUtilsV10 before it is
                            // written.
                            dicModifiedRecord["ModifyDate"].ValueDateTime = SysUtilsV10.DateTimeNowHoursMinutesSecondsMilliseconds;
                            dicModifiedRecord["ModifiedByUser"].ValueString = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID;
                        }
                        // The whole list is written to the ChecklistItem table in one call within
                        // the open transaction, scoped to the current incident task ID.
                        sqlDynamicTableStoreV10.InsertUpdateDelete(sqlMobileProSqliteTransactionV10, "ChecklistItem", lstModifiedDynamicTableFieldV1s, false, null, true, mdicIncidentTaskDynamicFieldsV10s["ID"].ValueString, false);
                        blnRecordSaved = true;

                        foreach (var dicModifiedRecord in lstModifiedDynamicTableFieldV1s)
                        {
                            // Each field's modified value is committed in memory after the write.
                            // The in-memory values now match what was written, although the
                            // database transaction is not committed until later.
                            foreach (string strFieldName in dicModifiedRecord.Keys) dicModifiedRecord[strFieldName].CommitModifiedValue();
                        }

                        // Deleted views are first collected into a separate list, so that any
                        // change DeleteChecklistItem makes to mdicChecklistItemFieldViewV10s does
                        // not happen while that dictionary is being enumerated.
                        List<ChecklistItemFieldViewV10> lstDeletedChecklistItemFieldViewV10s = new List<ChecklistItemFieldViewV10>();
                        foreach (var xamChecklistItemFieldView in mdicChecklistItemFieldViewV10s.Values)
                        {
                            if (xamChecklistItemFieldView.mdicDynamicChecklistItemV10.mblnIsDeleted) lstDeletedChecklistItemFieldViewV10s.Add(xamChecklistItemFieldView);
                        }
                        foreach (var xamDeletedChecklistItemFieldView in lstDeletedChecklistItemFieldViewV10s)
                        {
                            DeleteChecklistItem(xamDeletedChecklistItemFieldView, true);
                        }
                    }
                    // The transaction is committed whether or not any item records were written,
                    // because the attachment save above used the same transaction.
                    sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                    // From here on the data is stored, so a later exception is reported as a
                    // refresh failure rather than a save failure.
                    blnDataCommitted = true;

                    //Delete unused Attachment files
                    if (blnAttachmentsSaved)
                    {
                        // Once attachments are saved, every file in the temporary attachments
                        // folder is deleted, not only the files this save used.
                        foreach (string strFilePath in Directory.EnumerateFiles(MobileProApp.Instance.mfptClientProfileHelperAPI.GetTemporaryAttachmentsFolderPath()))
                        {
                            File.Delete(strFilePath);
                        }

                        //After files are saved, reload attachments in view so they're no longer using the temporary image paths since they've overwritten the original images.
                        DisableChecklistItemValueChangeEvent = true;
                        foreach (var xamChecklistItemFieldViewV10 in lstModifiedAttachmentRecords)
                        {
                            xamChecklistItemFieldViewV10.FieldValueChangeEventIsDisabled = true;
                            // Views that are not attachment views are handled as signature views,
                            // since the attachment save returns only these two kinds.
                            if (xamChecklistItemFieldViewV10 is AttachmentChecklistItemFieldViewV10) ((AttachmentChecklistItemFieldViewV10)xamChecklistItemFieldViewV10).RefreshAttachmentData();
                            else ((SignatureChecklistItemFieldViewV10)xamChecklistItemFieldViewV10).RefreshAttachmentData();
                            xamChecklistItemFieldViewV10.FieldValueChangeEventIsDisabled = false;
                        }
                        DisableChecklistItemValueChangeEvent = false;

                        // Other listeners are told that attachment data changed for this incident
                        // task.
                        MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent("Attachments", mdicIncidentTaskDynamicFieldsV10s["ID"].ValueString));
                    }

                    if (blnRecordSaved)
                    {
                        // A separate message is sent for checklist item changes, and only when
                        // item records were written.
                        MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent("Checklist Item", mdicIncidentTaskDynamicFieldsV10s["ID"].ValueString));
                    }

                    // A new connection is opened after the commit to read the sync-on-save
                    // setting. A sync is requested only when something was saved and the setting
                    // equals "yes", compared without regard to case, so "YES" also matches.
                    sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                    if ((blnAttachmentsSaved || blnRecordSaved) && string.Equals(sqlApplicationSettingStoreV10.FetchStartServerSyncOnSave(sqlMobileProSqliteConnectionV10), "yes", StringComparison.OrdinalIgnoreCase))
                    {
                        MessagingCenter.Send<object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateBackgroundSync);
                    }

                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    // With everything written, the cached edits of unloaded pages are cleared, and
                    // the page cache list is reset to hold only the visible page.
                    foreach (var xamChecklistPageView in mdicChecklistPageViewV10s.Values)
                        xamChecklistPageView.mdicCachedModifiedChecklistItemFieldViewV10s.Clear();
                    mlstCachedChecklistPageIDs = new List<string> { mxamVisibleChecklistPageViewV10.msqlChecklistPageModelV10.mstrID };

                    // RefreshIsModifiedUI is called last, after the save and all cache updates are
                    // done.
                    RefreshIsModifiedUI();
                }
                catch (Exception ex)
                {
                    // The transaction is rolled back here. The message shown depends on whether
                    // the exception is a MobileProException and on whether the commit had already
                    // happened.
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                    if (ex is MobileProException) ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, ex.Message, ex);
                    else if (blnDataCommitted) ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while refreshing checklist after saving data. Close and reopen this checklist to see updated data.", ex);
                    else ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while saving checklist items", ex);
                }
                finally
                {
                    // Cleanup runs in the reverse order of setup: the transaction and connection
                    // are released, the busy indicator is removed, the UI event ends, and server
                    // sync is resumed.
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(false);
                    MobileProApp.Instance.EndUIEvent();
                    MobileProApp.Instance.RequestServerSyncPause(false);
                }
            }
        }
    }
}
