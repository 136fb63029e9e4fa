/*
 * Shows the checklist attached to one incident task and lets the user fill it in, one checklist
 * page at a time. LoadPage runs three steps in order: it reads the IncidentTask record from
 * SQLite, fills the header from that record, and then builds one button and one page view per
 * checklist page before loading items for the first page. The dictionaries keyed by page ID let a
 * later LoadPageData call with an ID find the view it should fill. The context menu lets the user
 * close the page, cancel unsaved edits or revert unsynced local changes. ProcessNewAttachmentID
 * moves the document index of an attachment or signature item from an old ID to a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.Data.System.ChecklistPage;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageButtonView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.HeaderFormFieldView;
using Ralrivel.MobilePro.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChecklistPageV10 : CenterPageV10
    {
        /// <summary>
        /// Page models for the current incident task, filled by LoadPageData(null) in fetch order;
        /// the first entry is the page shown at load.
        /// </summary>
        public List<ChecklistPageModelV10> mlstChecklistPageModelV10s;
        /// <summary>
        /// Page views keyed by page ID (their StyleId), case-insensitive under the current culture;
        /// LoadPageData needs an entry here for any ID it is asked to show, otherwise the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, ChecklistPageViewV10> mdicChecklistPageViewV10s = new Dictionary<string, ChecklistPageViewV10>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Shared map handed to every LoadChecklistPageView call, so item field views from all
        /// loaded pages live in one dictionary, with case-insensitive keys.
        /// </summary>
        public Dictionary<string, ChecklistItemFieldViewV10> mdicChecklistItemFieldViewV10s = new Dictionary<string, ChecklistItemFieldViewV10>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Page buttons keyed by page ID; Dictionary.Add throws if a fetch returns the same page ID
        /// twice, and LoadPageData reports that as a load error.
        /// </summary>
        protected Dictionary<string, ChecklistPageButtonViewV10> mdicChecklistPageButtonViewV10s = new Dictionary<string, ChecklistPageButtonViewV10>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// When a page switch leaves more than this many IDs in mlstCachedChecklistPageIDs, the
        /// oldest cached page is unloaded (at most one per switch).
        /// </summary>
        const int cintMaxCachedChecklistPages = 1;
        private List<string> mlstCachedChecklistPageIDs = new List<string>();
        /// <summary>
        /// The IncidentTask row fetched by LoadPageMetaData and indexed by column name; LoadPageUI
        /// and the revert action read its ID, TaskNumber, ChecklistTemplate and IncidentNumber
        /// columns.
        /// </summary>
        protected DynamicTableRecordV10 mdicIncidentTaskDynamicFieldsV10s;
        protected ChecklistPageViewV10 mxamVisibleChecklistPageViewV10;
        public string mstrChecklistTemplateName = string.Empty;

        protected string mstrCurrentChecklistSearchText { get; set; }
        protected string mstrSQLiteChecklistSearchFilterCondition { get; set; }
        private bool mblnOverlayShown = false;

        /// <summary>
        /// The XAML elements are only created by InitializeComponent, so it must run before the
        /// margin is set.
        /// </summary>
        public ChecklistPageV10()
        {
            this.InitializeComponent();

            // Add spacing for home indicator.
            if (DependencyService.Get<IUtilities>().HomeIndicatorExists())
            {
                // Adds 24 units of bottom margin so the content clears the home indicator.
                xxamWrapperSystemFormAbsoluteLayout.Margin = new Thickness(0, 0, 0, 24);
            }
        }

        public bool DisableChecklistItemValueChangeEvent { get; set; }

        /// <summary>This method is called by the master page to ask OUR page to decide if it needs to act if the master page changes layout. In concrete classes that display grids or lists etc may decided to change the layout from 1 column to multiple columns.
        /// </summary>
        public override void SetupLandscapeLayout()
        {
            // Unless the overlay is showing, moves it down by the page height so it sits just
            // below the visible area after the layout change.
            if (!mblnOverlayShown)
                xxamChecklistOverlayGrid.TranslationY = this.Height;
        }

        /// <summary>This method is called by the master page to ask OUR page to decide if it needs to act if the master page changes layout. In concrete classes that display grids or lists etc may decided to change the layout from 1 column to multiple columns.
        /// </summary>
        public override void SetupPortraitLayout()
        {
            // Same rule as in landscape: a hidden overlay is pushed one page height down.
            if (!mblnOverlayShown)
                xxamChecklistOverlayGrid.TranslationY = this.Height;
        }

        /// <summary>
        /// Builds the menu in a fixed order: Close Checklist always, then Cancel Changes when there
        /// are unsaved edits, then Revert Offline Changes when the database holds unsynced
        /// checklist changes. Each label must match a case in ContextMenuSelected exactly, because
        /// that switch compares strings case-sensitively.
        /// </summary>
        public override List<ContextMenuItem> GetContextMenuItems()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            try
            {
                // Runs the base menu logic first, then adds this page's items to the shared static
                // list that is returned at the end.
                base.GetContextMenuItems();

                // A connection is only needed for the dirty check; the finally block disposes it
                // even if that check throws.
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                AddToContextMenuList(new ContextMenuItem("Close Checklist"));

                if (this.IsModified == true)
                {
                    AddToContextMenuList(new ContextMenuItem("Cancel Changes"));
                }

                if (this.IsChecklistDirty(sqlMobileProSqliteConnectionV10) == true)
                {
                    AddToContextMenuList(new ContextMenuItem("Revert Offline Changes"));
                }
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }

            // Returns the static list on CenterPageV10 that AddToContextMenuList appends to, not a
            // list owned by this page.
            return CenterPageV10.mlstContextMenuItems;
        }

        /// <summary>
        /// Handles one menu label. Only the revert branch opens a transaction. The catch and
        /// finally blocks both hand that variable to RollbackAndDisposeTransaction, so the
        /// transaction is disposed on every path, including when it was never opened.
        /// </summary>
        public async override Task ContextMenuSelected(string pstrAction)
        {
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;

            try
            {
                switch (pstrAction)
                {
                    case "Cancel Changes":
                        // Reloads the checklist items from the database and drops the unsaved
                        // edits held in the item views.
                        await this.RefreshPage("Checklist Item", pblnRefreshDataImmediately: true, pblnRefreshDirtyChecklistRecords: true);
                        break;

                    case "Revert Offline Changes":
                        // Reverts the stored checklist items of this incident task, matched by the
                        // task's ID column, and commits the change. It then reloads the page so
                        // the views show the reverted values.
                        DynamicTableStoreV10 sqlDynamicTableStoreIncidentTask = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                        sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                        // Don't save the record, just revert to last sync version
                        sqlDynamicTableStoreIncidentTask.RevertChecklistItems(sqlMobileProSqliteTransactionV10, mdicIncidentTaskDynamicFieldsV10s["ID"].ValueString);

                        sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                        await RefreshPage("Checklist Item", pblnRefreshDataImmediately: true, pblnRefreshDirtyChecklistRecords: true);
                        break;

                    case "Close Checklist":
                        // Asks the main detail page, through MessagingCenter, to unload this page;
                        // the page passes itself as the payload.
                        MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this);
                        break;

                    default:
                        // A label with no matching case reaches this branch and shows an error
                        // dialogue instead of throwing.
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Click Handler Not implemented", StatusMessageType.Generic);
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception from any branch, such as a failed revert or refresh, is shown to
                // the user as a dialogue and not rethrown.
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);

                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, pstrAction + "Error", e, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// The base LoadPage must run first, because the steps below read mfptCenterPageConfigV10.
        /// The steps then run in order because LoadPageUI needs the record that LoadPageMetaData
        /// fetches, and LoadPageData fills the layouts that LoadPageUI set up.
        /// </summary>
        public async override Task LoadPage(CenterPageConfigV10 pfptCenterPageConfigV10, CenterPageV10 pfptParentCenterPageV10 = null)
        {
            await base.LoadPage(pfptCenterPageConfigV10, pfptParentCenterPageV10);

            try
            {
                LoadPageMetaData();

                LoadPageUI();

                // Load the first checklist page
                LoadPageData();
            }
            catch (Exception e)
            {
                // Any failure, including a MobileProException already thrown by a step, is wrapped
                // again with the document name of the page configuration.
                throw new MobileProException($"Error loading form '{mfptCenterPageConfigV10.Document}'", e, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Fetches the IncidentTask row whose ID is the configured page ID and stores it in
        /// mdicIncidentTaskDynamicFieldsV10s. The connection is disposed in finally whether or not
        /// the fetch succeeds.
        /// </summary>
        protected virtual void LoadPageMetaData()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            try
            {
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                DynamicTableStoreV10 sqlDynamicTableStoreIncidentTask = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                this.mdicIncidentTaskDynamicFieldsV10s = sqlDynamicTableStoreIncidentTask.Fetch(sqlMobileProSqliteConnectionV10, "IncidentTask", mfptCenterPageConfigV10.ID);
            }
            catch (Exception e)
            {
                // Wraps the failure with the IncidentTask ID so the message identifies which task
                // failed to load.
                throw new MobileProException($"Error loading metadata for checklist with IncidentTask ID '{mfptCenterPageConfigV10.ID}'", e, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Sets the title and the header grid from the IncidentTask record. Each column read here
        /// must exist in that record, or the indexer fails.
        /// </summary>
        protected virtual void LoadPageUI()
        {
            // If TaskNumber is null, ValueInt.ToString() on the empty int? gives an empty string,
            // so the title becomes "Task  - Checklist" rather than throwing.
            this.Title = $"Task {this.mdicIncidentTaskDynamicFieldsV10s["TaskNumber"].ValueInt.ToString()} - Checklist";

            // Initialize tap handler for expand / collapse
            xxamHeaderFieldsStackLayout.GestureRecognizers.Clear();
            // Existing recognizers are cleared first, so a second call does not attach a second
            // tap handler to the header.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Command = new Command(() => { this.OnCenterPageTitleBarTapped(); });
            xxamHeaderFieldsStackLayout.GestureRecognizers.Add(tapGestureRecognizer);

            mstrChecklistTemplateName = this.mdicIncidentTaskDynamicFieldsV10s["ChecklistTemplate"].ValueString;
            var xamHeaderFormFieldViewV10 = new HeaderFormFieldViewV10();
            // The header grid holds the template name at column 0, row 0 and the task number at
            // column 1, row 0. The work order number sits in row 1 and spans both columns.
            xamHeaderFormFieldViewV10.initalize("Checklist Template", this.mdicIncidentTaskDynamicFieldsV10s["ChecklistTemplate"].ValueString);
            xxamHeaderSummaryFieldsGrid.Children.Add(xamHeaderFormFieldViewV10, left: 0, top: 0);
            Grid.SetColumnSpan(xamHeaderFormFieldViewV10, 1);

            xamHeaderFormFieldViewV10 = new HeaderFormFieldViewV10();
            // A null TaskNumber or IncidentNumber is shown as an empty string.
            xamHeaderFormFieldViewV10.initalize("Task Number", this.mdicIncidentTaskDynamicFieldsV10s["TaskNumber"].IsValueNull() ? "" : this.mdicIncidentTaskDynamicFieldsV10s["TaskNumber"].ValueInt.ToString());
            xxamHeaderSummaryFieldsGrid.Children.Add(xamHeaderFormFieldViewV10, left: 1, top: 0);
            Grid.SetColumnSpan(xamHeaderFormFieldViewV10, 1);

            xamHeaderFormFieldViewV10 = new HeaderFormFieldViewV10();
            xamHeaderFormFieldViewV10.initalize("W/O Num.", this.mdicIncidentTaskDynamicFieldsV10s["IncidentNumber"].IsValueNull() ? "" : this.mdicIncidentTaskDynamicFieldsV10s["IncidentNumber"].ValueInt.ToString());
            xxamHeaderSummaryFieldsGrid.Children.Add(xamHeaderFormFieldViewV10, left: 0, top: 1);
            Grid.SetColumnSpan(xamHeaderFormFieldViewV10, 2);
        }

        /// <summary>
        /// With no argument, fetches all pages for the task, rebuilds every button and page view,
        /// and shows the first page. With an ID, it reuses the existing lists and only loads and
        /// shows that page. For example, three pages give three buttons and three empty views, and
        /// only page [0] gets its items loaded here.
        /// </summary>
        public void LoadPageData(string pstrChecklistPageID = null)
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            string strChecklistPageID = null;
            try
            {
                // Pauses server sync while the page reads the database; the finally block resumes
                // it even when loading throws.
                MobileProApp.Instance.RequestServerSyncPause(true);

                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                ChecklistPageStoreV10 sqlChecklistPageStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageStoreV10>();
                ChecklistItemStoreV10 sqlChecklistItemStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();

                if (pstrChecklistPageID == null)
                {
                    this.mlstChecklistPageModelV10s = sqlChecklistPageStoreV10.FetchByIncidentTaskID(sqlMobileProSqliteConnectionV10, mfptCenterPageConfigV10.ID);

                    // Clears both layouts before adding the new buttons and views, so the stack
                    // layouts hold only the freshly fetched pages.
                    xxamChecklistPageButtonsStackLayout.Children.Clear();
                    xxamChecklistPagesStackLayout.Children.Clear();

                    foreach (ChecklistPageModelV10 sqlLoopChecklistPageModelV10 in mlstChecklistPageModelV10s)
                    {
                        ChecklistPageButtonViewV10 xamChecklistPageButtonViewV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageButtonViewV10>();
                        xamChecklistPageButtonViewV10.Initialize(sqlLoopChecklistPageModelV10, this);
                        xxamChecklistPageButtonsStackLayout.Children.Add(xamChecklistPageButtonViewV10);
                        mdicChecklistPageButtonViewV10s.Add(sqlLoopChecklistPageModelV10.mstrID, xamChecklistPageButtonViewV10);

                        ChecklistPageViewV10 xamChecklistPageViewV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageViewV10>();
                        xamChecklistPageViewV10.msqlChecklistPageModelV10 = sqlLoopChecklistPageModelV10;
                        xamChecklistPageViewV10.StyleId = sqlLoopChecklistPageModelV10.mstrID;
                        xxamChecklistPagesStackLayout.Children.Add(xamChecklistPageViewV10);
                        mdicChecklistPageViewV10s.Add(xamChecklistPageViewV10.StyleId, xamChecklistPageViewV10);
                    }

                    // Set current checklist page
                    if (mlstChecklistPageModelV10s.Count > 0)
                        strChecklistPageID = mlstChecklistPageModelV10s[0].mstrID;

                    // Hide button page if there is only 1 checklist page
                    if (this.mlstChecklistPageModelV10s.Count <= 1)
                    {
                        // With exactly one page, only the button row collapses and the filter row
                        // stays. With zero pages, both rows collapse and strChecklistPageID stays
                        // null, so no page is shown.
                        xxamChecklistMainGrid.RowDefinitions[5].Height = 0;
                    }

                    // Hide filter if there are no checklists
                    if (this.mlstChecklistPageModelV10s.Count == 0)
                    {
                        xxamChecklistMainGrid.RowDefinitions[3].Height = 0;
                    }

                }
                else
                {
                    // The caller's ID must already be a key in mdicChecklistPageViewV10s from an
                    // earlier full load.
                    strChecklistPageID = pstrChecklistPageID;
                }

                // Display selected checklist page
                if (strChecklistPageID != null)
                {
                    // Find returns null if no model has this exact ID.
                    ChecklistPageModelV10 sqlChecklistPageModelV10 = this.mlstChecklistPageModelV10s.Find(sqlMatchingChecklistPageModelV10 => sqlMatchingChecklistPageModelV10.mstrID == strChecklistPageID);
                    ChecklistPageViewV10 xamChecklistPageViewV10 = this.mdicChecklistPageViewV10s[strChecklistPageID];
                    // Items are fetched on every call for the requested page, so switching pages
                    // reads that page's items again from SQLite.
                    List<DynamicTableRecordV10> sqlChecklistItemModelV10s = sqlChecklistItemStoreV10.FetchByChecklistPageID(sqlMobileProSqliteConnectionV10, strChecklistPageID);
                    xamChecklistPageViewV10.LoadChecklistPageView(this, sqlChecklistPageModelV10, sqlChecklistItemModelV10s, this.mdicChecklistItemFieldViewV10s, sqlMobileProSqliteConnectionV10);

                    // Wire up events
                    foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in xamChecklistPageViewV10.mlstChecklistItemFieldViewV10s)
                    {
                        // Subscribes the page handler to each item view that the page view
                        // created, then has each item work out whether it can repeat.
                        xamChecklistItemFieldViewV10.ChecklistItemValueChangedEvent += OnChecklistItemValueChanged;
                        xamChecklistItemFieldViewV10.CalculateIsRepeatable();
                    }

                    if (mlstChecklistPageModelV10s.Count > 0)
                    {
                        // Makes the requested page view the visible one; the count check skips
                        // this when no pages were loaded.
                        SetChecklistPageViewVisible(sqlMobileProSqliteConnectionV10, this.mdicChecklistPageViewV10s[strChecklistPageID], true);
                    }

                    // Shows the sync error text when a sync error is recorded, and otherwise hides
                    // that area so an error from an earlier load does not stay on screen.
                    if (SyncErrorExists(sqlMobileProSqliteConnectionV10))
                    {
                        this.ShowSyncErrorText(sqlMobileProSqliteConnectionV10);
                    }
                    else
                    {
                        xxamHeaderSyncErrorMessageStackLayout.IsVisible = false;
                    }
                }

                // Updates the modified-state UI after every load, whether or not a page was
                // displayed.
                this.RefreshIsModifiedUI();
            }
            catch (Exception e)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                throw new MobileProException($"Error loading item data for checklist with IncidentTask ID '{mfptCenterPageConfigV10.ID}'", e, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                // Runs on success and failure, so the connection is released and the sync pause is
                // always lifted.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                MobileProApp.Instance.RequestServerSyncPause(false);
            }
        }

        /// <summary>
        /// Moves the document index of an attachment or signature item field view from the old ID
        /// to the new one, and returns true if either field type matched. Both IDs must be boxed
        /// ints, because the (int) unboxing casts throw on null or on any other type.
        /// </summary>
        private bool ProcessNewAttachmentID(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, object pobjOldIDValue, object pobjNewIDValue)
        {
            bool blnWasFound = false;

            // Both casts are tried one after the other, so one view can match at most once per
            // type check.
            AttachmentChecklistItemFieldViewV10 xamLoopChecklistItemFieldViewV10 = pxamChecklistItemFieldViewV10 as AttachmentChecklistItemFieldViewV10;

            if (xamLoopChecklistItemFieldViewV10 != null)
            {
                // First case: the current value equals the old ID. The item's DocumentIndex, and
                // the linked attachment record's if there is one, are re-initialized with the new
                // ID. For example, old 5 and new 42 with a current value of 5 give 42.
                if (xamLoopChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt != null && xamLoopChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt == (int)pobjOldIDValue)
                {
                    if (xamLoopChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10 != null)
                    {
                        xamLoopChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10["DocumentIndex"].Initialize((int)pobjNewIDValue, (int)pobjNewIDValue);
                    }

                    xamLoopChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].Initialize((int)pobjNewIDValue, (int)pobjNewIDValue);

                    blnWasFound = true;
                }
                else if (xamLoopChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].UnmodifiedValueInt != null && xamLoopChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].UnmodifiedValueInt == (int)pobjOldIDValue)
                {
                    // Second case: only the unmodified value matches the old ID, which means the
                    // user has changed it since. The current value is saved before re-initializing
                    // so it can be restored afterwards.
                    int? intValueInt = xamLoopChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt;

                    xamLoopChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].Initialize((int)pobjNewIDValue, (int)pobjNewIDValue);
                    // Puts back the saved current value, so a pending edit survives while the
                    // field is re-initialized with the new ID. For example, an unmodified value of
                    // 5 and a current value of 7 with new ID 42 leave the current value at 7.
                    xamLoopChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt = intValueInt;

                    if (xamLoopChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10 != null)
                    {
                        xamLoopChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10["DocumentIndex"].Initialize((int)pobjNewIDValue, (int)pobjNewIDValue);
                        xamLoopChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10["DocumentIndex"].ValueInt = intValueInt;
                    }

                    blnWasFound = true;
                }
            }

            // Signature item views follow the same two cases as attachment views above.
            SignatureChecklistItemFieldViewV10 xamLoopSignatureChecklistItemFieldViewV10 = pxamChecklistItemFieldViewV10 as SignatureChecklistItemFieldViewV10;

            if (xamLoopSignatureChecklistItemFieldViewV10 != null)
            {
                if (xamLoopSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt != null && xamLoopSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt == (int)pobjOldIDValue)
                {
                    if (xamLoopSignatureChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10 != null)
                    {
                        xamLoopSignatureChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10["DocumentIndex"].Initialize((int)pobjNewIDValue, (int)pobjNewIDValue);
                    }

                    xamLoopSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].Initialize((int)pobjNewIDValue, (int)pobjNewIDValue);

                    blnWasFound = true;
                }
                else if (xamLoopSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].UnmodifiedValueInt != null && xamLoopSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].UnmodifiedValueInt == (int)pobjOldIDValue)
                {
                    // Same save and restore of the current value as in the attachment branch,
                    // applied to the signature item and its attachment record.
                    int? intValueInt = xamLoopSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt;

                    xamLoopSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].Initialize((int)pobjNewIDValue, (int)pobjNewIDValue);
                    xamLoopSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt = intValueInt;

                    if (xamLoopSignatureChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10 != null)
                    {
                        xamLoopSignatureChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10["DocumentIndex"].Initialize((int)pobjNewIDValue, (int)pobjNewIDValue);
                        xamLoopSignatureChecklistItemFieldViewV10.mdicAttachmentDynamicTableRecordV10["DocumentIndex"].ValueInt = intValueInt;
                    }

                    blnWasFound = true;
                }
            }

            // False means neither the current nor the unmodified DocumentIndex equalled the old
            // ID, and nothing was changed.
            return blnWasFound;
        }
    }
}
