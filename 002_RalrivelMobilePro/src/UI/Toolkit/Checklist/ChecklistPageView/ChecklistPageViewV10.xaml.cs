/*
 * Shows one checklist page as a CollectionView that pages in item views, while every item view of
 * the page, hidden or not, stays in mlstChecklistItemFieldViewV10s in tree order.
 * LoadChecklistPageView builds new views or reuses cached ones, links children to parents and
 * shows the first 20 visible items. Scrolling, selection and inserts then add 10 more at a time
 * into VisibleChecklistItemContainerViewCells, which is kept as an in-order subset of
 * GetAllVisibleItems so that positions in both lists line up. Choosing a smart-field answer erases
 * the field's current answer items after a confirmation and puts in numbered copies of the chosen
 * answer's children. Modified views can be cached by ItemID before a reload, and the next
 * LoadChecklistPageView takes them back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.ChecklistPage;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemDataTemplateSelector;

using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.TextChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.LabelChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.NumberChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SmartFieldChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.BarcodeChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.DateChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.DateTimeChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.NotesChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.PhoneChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.RadioChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SelectListChecklistItemFieldView;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView
{
    public partial class ChecklistPageViewV10 : ContentView
    {
        /// <summary>
        /// Owning page, set by LoadChecklistPageView. Visibility checks, step comparison, copying,
        /// deleting and dialogs all go through it, so those methods only work after a load.
        /// </summary>
        private ChecklistPageV10 mxamParentChecklistPageV10;
        public ChecklistPageModelV10 msqlChecklistPageModelV10;
        /// <summary>
        /// Item last selected here. SetSelectedItem reads it to clear IsSelected and repeat styling
        /// on the previous item before it switches.
        /// </summary>
        private ChecklistItemFieldViewV10 mxamCurrentChecklistItemFieldViewV10;
        /// <summary>
        /// Every item view of the page, hidden ones included, in display order.
        /// CalculateChecklistItemIndex finds where a new item belongs in this list.
        /// </summary>
        public List<ChecklistItemFieldViewV10> mlstChecklistItemFieldViewV10s = new List<ChecklistItemFieldViewV10>();
        /// <summary>
        /// Modified views keyed by ItemID, matched without regard to case.
        /// CacheModifiedChecklistItems fills it, and LoadChecklistPageView empties it at the end.
        /// </summary>
        public Dictionary<string, ChecklistItemFieldViewV10> mdicCachedModifiedChecklistItemFieldViewV10s = new Dictionary<string, ChecklistItemFieldViewV10>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// True only when every loaded record has a Radio answer format, which includes a page with
        /// no records.
        /// </summary>
        public bool mblnIsCompactView = false;
        /// <summary>
        /// Set once LoadChecklistPageView has finished. Before that, IsModified does not look at
        /// the item views.
        /// </summary>
        public bool mblnItemsLoaded =false;

        /// <summary>
        /// Bound ItemsSource of the CollectionView: the loaded part of GetAllVisibleItems, in the
        /// same order. ClearVisibleItems replaces this instance.
        /// </summary>
        public ObservableCollection<ChecklistItemFieldViewV10> VisibleChecklistItemContainerViewCells { get; set; }

        /// <summary>
        /// Rows shown by the first load and by ResetVisibleRecords.
        /// </summary>
        private const int cintInitialPageSize = 20;
        /// <summary>
        /// Rows added per page when the threshold is reached, when an item is selected or inserted,
        /// and after a smart answer is chosen.
        /// </summary>
        private const int cintNewPageSize = 10;

        /// <summary>
        /// True while cached views are waiting for LoadChecklistPageView to take them back.
        /// </summary>
        public bool HasCachedModifiedRecords
        {
            get { return mdicCachedModifiedChecklistItemFieldViewV10s.Count > 0; }
        }

        public ChecklistPageViewV10()
        {
            InitializeComponent();
            VisibleChecklistItemContainerViewCells = new ObservableCollection<ChecklistItemFieldViewV10>();

            // The threshold event fires when scrolling comes within five rows of the last loaded
            // row, and its handler adds the next ten rows.
            xxamChecklistItemCollectionView.RemainingItemsThreshold = 5;
            xxamChecklistItemCollectionView.ItemsSource = VisibleChecklistItemContainerViewCells;
            // The selector is created through the version factory and given one DataTemplate per
            // field view type before it becomes the ItemTemplate.
            var checklistItemDataTemplateSelector = MobileProVersionFactory.CreateVersionedObject<ChecklistItemDataTemplateSelectorV10>();
            checklistItemDataTemplateSelector.TextChecklistItemTemplate = new DataTemplate(typeof(TextChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.LabelChecklistItemTemplate = new DataTemplate(typeof(LabelChecklistItemViewV10));
            checklistItemDataTemplateSelector.NumberChecklistItemTemplate = new DataTemplate(typeof(NumberChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.SmartFieldChecklistItemTemplate = new DataTemplate(typeof(SmartFieldChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.AttachmentChecklistItemTemplate = new DataTemplate(typeof(AttachmentChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.BarcodeChecklistItemTemplate = new DataTemplate(typeof(BarcodeChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.DateChecklistItemTemplate = new DataTemplate(typeof(DateChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.DateTimeChecklistItemTemplate = new DataTemplate(typeof(DateTimeChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.NotesChecklistItemTemplate = new DataTemplate(typeof(NotesChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.PhoneChecklistItemTemplate = new DataTemplate(typeof(PhoneChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.RadioChecklistItemTemplate = new DataTemplate(typeof(RadioChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.SelectListChecklistItemTemplate = new DataTemplate(typeof(SelectListChecklistItemFieldViewV10));
            checklistItemDataTemplateSelector.SignatureChecklistItemTemplate = new DataTemplate(typeof(SignatureChecklistItemFieldViewV10));
            xxamChecklistItemCollectionView.ItemTemplate = checklistItemDataTemplateSelector;
        }

        public async Task SetSmartAnswerSelected(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, string pstrSmartAnswerValue)
        {
            Boolean blnValidChildFound = false;
            ChecklistItemFieldViewV10 xamSmartAnswerChecklistItemFieldViewV10;

            try
            {
                // Finds the child of the smart field whose SmartAnswer value equals the chosen
                // value, using a case-sensitive Equals.
                xamSmartAnswerChecklistItemFieldViewV10 = pxamChecklistItemFieldViewV10.ChildChecklistItems.Find(xamChecklistItemFieldViewV10 => xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["SmartAnswer"].ValueString.Equals(pstrSmartAnswerValue));

                // Clear SmartField values
                if (await ClearSmartFieldValue(xamSmartAnswerChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10))
                {
                    // Reached only when there were no answer items to erase or the user confirmed
                    // the change. The field's value becomes the chosen answer.
                    xamSmartAnswerChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10.ValueString = xamSmartAnswerChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["SmartAnswer"].ValueString;

                    // Copies are numbered 1, 2, 3… in the order of the answer's children and are
                    // placed under the answer's ParentChecklistItemID.
                    int intItemStepNumber = 1;

                    foreach (ChecklistItemFieldViewV10 xamNewSmartAnswerChecklistItemFieldViewV10 in xamSmartAnswerChecklistItemFieldViewV10.ChildChecklistItems)
                    {
                        mxamParentChecklistPageV10.DeepCopyChecklistItem(xamNewSmartAnswerChecklistItemFieldViewV10, this, xamSmartAnswerChecklistItemFieldViewV10.ParentChecklistItemID, intItemStepNumber, false);
                        intItemStepNumber++;
                    }

                    // The walk starts at the smart field's row, so rows that now follow it in the
                    // visible list are inserted right after it. If the field is not shown, IndexOf
                    // gives -1 and the rows are appended after the shown cells instead.
                    int intSelectedIndex = VisibleChecklistItemContainerViewCells.IndexOf(xamSmartAnswerChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10);
                    LoadVisibleRecords(cintNewPageSize, intSelectedIndex);

                    // Selects the first child that is a real answer item, meaning not a
                    // SmartAnswer option and not deleted. If there is no such child, the smart
                    // field itself is selected.
                    if (xamSmartAnswerChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10.ChildChecklistItems.Count > 0)
                    {
                        foreach (ChecklistItemFieldViewV10 xamSmartAnswerCurrentChildChecklistItemFieldViewV10 in xamSmartAnswerChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10.ChildChecklistItems)
                        {
                            if (xamSmartAnswerCurrentChildChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType != ChecklistItemAnswerFormatType.SmartAnswer && !xamSmartAnswerCurrentChildChecklistItemFieldViewV10.mdicDynamicChecklistItemV10.mblnIsDeleted)
                            {
                                blnValidChildFound = true;
                                SetSelectedItem(xamSmartAnswerCurrentChildChecklistItemFieldViewV10);
                                break;
                            }
                        }
                    }

                    if (!blnValidChildFound)
                    {
                        SetSelectedItem(xamSmartAnswerChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10);
                    }
                }
                // Runs whether or not the user confirmed, so the page refreshes its modified state
                // either way.
                mxamParentChecklistPageV10.RefreshIsModifiedUI();

            }
            catch (Exception ex)
            {
                // Any failure in the steps above is rethrown with this message and the original
                // exception as inner exception.
                throw new Exception("Failed to Load Smart Answer items.", ex);
            }
        }

        public async Task<Boolean> ClearSmartFieldValue(ChecklistItemFieldViewV10 pxamSmartFieldChecklistItemFieldViewV10)
        {
            Boolean blnSuccessfullyCleared = false;
            List<ChecklistItemFieldViewV10> lstItemsToDelete;

            try
            {
                // Collects the field's current answer items: children that are neither SmartAnswer
                // options nor deleted. The deletion loop walks this separate list rather than
                // ChildChecklistItems itself.
                lstItemsToDelete = new List<ChecklistItemFieldViewV10>();
                foreach (ChecklistItemFieldViewV10 xamChildChecklistItemFieldViewV10 in pxamSmartFieldChecklistItemFieldViewV10.ChildChecklistItems)
                {
                    if (xamChildChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType != ChecklistItemAnswerFormatType.SmartAnswer && !xamChildChecklistItemFieldViewV10.mdicDynamicChecklistItemV10.mblnIsDeleted)
                    {
                        lstItemsToDelete.Add(xamChildChecklistItemFieldViewV10);
                    }
                }

                // With no answer items, the dialog is skipped and the result is true. Otherwise
                // the result is true only when the user accepts; declining leaves every child
                // untouched and returns false.
                if (lstItemsToDelete.Count == 0 || (lstItemsToDelete.Count > 0 && await mxamParentChecklistPageV10.ShowConfirmationDialogue(ErrorSeverity.Warning, "Selecting a new answer will erase all answers associated with the current answer to this question. Proceed with change?", StatusMessageType.Generic, false)))
                {
                    foreach (ChecklistItemFieldViewV10 xamChildItemWithData in lstItemsToDelete)
                    {
                        mxamParentChecklistPageV10.DeepDeleteChecklistItem(xamChildItemWithData, null, true);
                    }
                    blnSuccessfullyCleared = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to clear SmartField.", ex);
            }

            return blnSuccessfullyCleared;
        }

        /// <summary>
        /// Walks the full visible-item list from the starting index and inserts each item not yet
        /// shown at that same index, so the shown cells keep the order of GetAllVisibleItems. The
        /// loop ends once pintNumberOfRecords items are inserted, or through the break once the
        /// index passes the last visible item. A starting index of -1 means continue after the cells already shown; for example, with 20 cells
        /// shown, insertion starts at index 20.
        /// </summary>
        private void LoadVisibleRecords(int pintNumberOfRecords, int pintStartingIndex = -1)
        {
            int intItemIndex = -1;
            List<ChecklistItemFieldViewV10> lstVisibleChecklistItems = null;

            try
            {
                // Datalist of all visible items
                lstVisibleChecklistItems = GetAllVisibleItems();

                int intCountItemsInsert;
                // A start of -1 continues after the rows already shown. The conditional yields
                // Count for any Count, for example 0 for an empty collection and 20 when 20 rows
                // are shown.
                if (pintStartingIndex > -1) { intCountItemsInsert = pintStartingIndex; } else { intCountItemsInsert = VisibleChecklistItemContainerViewCells.Count - 1 > -1 ? VisibleChecklistItemContainerViewCells.Count : 0; }
                // intCountItemsInsert rises by one per insert, so the loop ends after
                // pintNumberOfRecords new rows. For example, start 20 with 10 records stops at 30.
                int intEndRecordInsert = intCountItemsInsert + pintNumberOfRecords;

                intItemIndex = intCountItemsInsert;
                while (intCountItemsInsert < intEndRecordInsert)
                {
                    // Stops early when the visible list runs out. For example, 25 visible items
                    // with 20 shown gives only 5 inserts.
                    if (intItemIndex > lstVisibleChecklistItems.Count - 1) { break; }

                    // Rows already shown are stepped over without counting toward the page. This
                    // keeps each row's index equal to its index in the visible list.
                    if (!VisibleChecklistItemContainerViewCells.Contains(lstVisibleChecklistItems[intItemIndex]))
                    {
                        VisibleChecklistItemContainerViewCells.Insert(intItemIndex, lstVisibleChecklistItems[intItemIndex]);
                        intCountItemsInsert++;
                    }
                    intItemIndex++;
                }
            }
            catch (Exception ex)
            {
                // Rethrown together with the row count, the visible item count and the walk index
                // at the time of failure.
                throw new MobileProException("Error rendering visible checklist items: " + ex.Message,
                                            "Error executing LoadVisibleItems:\n" +
                                            "VisibleChecklistItemContainerViewCells.Count(): " + VisibleChecklistItemContainerViewCells.Count() + "\n" +
                                            "lstVisibleChecklistItems.Count(): " + (lstVisibleChecklistItems?.Count ?? 0) + "\n" +
                                            "intItemIndex: " + intItemIndex + "\n",
                                            ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        public List<ChecklistItemFieldViewV10> GetAllVisibleItems()
        {
            // The parent page decides visibility for each record. FindAll keeps the order of the
            // full list, which the row indexes rely on.
            return mlstChecklistItemFieldViewV10s.FindAll(xamChecklistItemFieldViewV10 => mxamParentChecklistPageV10.ChecklistItemIsVisible(xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10));
        }

        public void ResetVisibleRecords()
        {
            // Rebuilds the shown rows from scratch: a new empty collection, then the first 20
            // visible items.
            ClearVisibleItems();
            LoadVisibleRecords(cintInitialPageSize, -1);
        }

        public void LoadChecklistPageView(ChecklistPageV10 pxamChecklistPageV10, ChecklistPageModelV10 psqlChecklistPageModelV10, List<DynamicTableRecordV10> plstDynamicChecklistItemV1sList, Dictionary<string, ChecklistItemFieldViewV10> pdicChecklistItemFieldViewV10s, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            msqlChecklistPageModelV10 = psqlChecklistPageModelV10;
            mxamParentChecklistPageV10 = pxamChecklistPageV10;
            // Find returns null only when no record has a non-Radio AnswerFormat, so compact view
            // means every record is Radio. An empty list also gives true.
            mblnIsCompactView = plstDynamicChecklistItemV1sList.Find(DynamicChecklistItemV1 => ChecklistItemStoreV10.GetChecklistItemAnswerFormatType(DynamicChecklistItemV1["AnswerFormat"].ValueString) != ChecklistItemAnswerFormatType.Radio) == null;

            // The page's item value-change handling is switched off while views are created or
            // restored, and switched back on at the end of this method.
            pxamChecklistPageV10.DisableChecklistItemValueChangeEvent = true;

            foreach (DynamicTableRecordV10 pdicDynamicChecklistItemV1 in plstDynamicChecklistItemV1sList)
            {
                ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10;

                // A cached modified view with the same ID (case ignored) is reused with its edits
                // instead of a fresh view. It is removed from the cache, so afterwards only
                // unmatched views remain there.
                if (mdicCachedModifiedChecklistItemFieldViewV10s.ContainsKey(pdicDynamicChecklistItemV1["ID"].ValueString))
                {
                    xamChecklistItemFieldViewV10 = mdicCachedModifiedChecklistItemFieldViewV10s[pdicDynamicChecklistItemV1["ID"].ValueString];
                    mdicCachedModifiedChecklistItemFieldViewV10s.Remove(pdicDynamicChecklistItemV1["ID"].ValueString);
                }
                else
                {
                    xamChecklistItemFieldViewV10 = mxamParentChecklistPageV10.CreateChecklistItemFieldView(pdicDynamicChecklistItemV1);
                    xamChecklistItemFieldViewV10.Initialize(pxamChecklistPageV10, this, pdicDynamicChecklistItemV1, psqlMobileProSqliteConnectionV10);
                }

                mlstChecklistItemFieldViewV10s.Add(xamChecklistItemFieldViewV10);
                // Dictionary.Add throws on a duplicate key, so IDs in the record list must be
                // unique and must not already be in pdicChecklistItemFieldViewV10s.
                pdicChecklistItemFieldViewV10s.Add(pdicDynamicChecklistItemV1["ID"].ValueString, xamChecklistItemFieldViewV10);
            }

            // Cached views whose IDs were not in the record list are kept. Each is registered in
            // the caller's dictionary and inserted into the full list at the position
            // CalculateChecklistItemIndex finds.
            foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in mdicCachedModifiedChecklistItemFieldViewV10s.Values)
            {
                pdicChecklistItemFieldViewV10s.Add(xamChecklistItemFieldViewV10.ItemID, xamChecklistItemFieldViewV10);
                InsertChecklistItemField(xamChecklistItemFieldViewV10);
            }

            // Links are built after every view, cached ones included, is in the list, and before
            // the first page of rows is shown.
            InitializeChecklistItemParentChildRelations();
            LoadVisibleRecords(cintInitialPageSize);
            mblnItemsLoaded = true;
            // Clearing the cache makes HasCachedModifiedRecords false. From here on, IsModified
            // depends on the item views themselves.
            mdicCachedModifiedChecklistItemFieldViewV10s.Clear();

            pxamChecklistPageV10.DisableChecklistItemValueChangeEvent = false;
        }

        public void InitializeChecklistItemParentChildRelations()
        {
            ChecklistItemFieldViewV10 xamParentChecklistItemFieldViewV10;

            foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in mlstChecklistItemFieldViewV10s)
            {
                // Links each item whose ParentChecklistItemID names a view the parent page's
                // dictionary holds. A blank or unknown ID leaves the item without a parent link.
                string strParentChecklistItemID = xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["ParentChecklistItemID"].ValueString;
                if (!string.IsNullOrWhiteSpace(strParentChecklistItemID))
                {
                    if (mxamParentChecklistPageV10.mdicChecklistItemFieldViewV10s.ContainsKey(strParentChecklistItemID))
                    {
                        xamParentChecklistItemFieldViewV10 = mxamParentChecklistPageV10.mdicChecklistItemFieldViewV10s[strParentChecklistItemID];

                        // The ItemID check stops repeated calls from adding the same child twice.
                        // The back-reference to the parent is set every time.
                        if (xamParentChecklistItemFieldViewV10.ChildChecklistItems.Find(xamExistingChecklistItemFieldViewV10 => xamExistingChecklistItemFieldViewV10.ItemID == xamChecklistItemFieldViewV10.ItemID) == null)
                        {
                            xamParentChecklistItemFieldViewV10.AddChildChecklistItem(xamChecklistItemFieldViewV10);
                        }
                        xamChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10 = xamParentChecklistItemFieldViewV10;
                    }
                }
            }
        }

        private void OnXxamChecklistItemCollectionView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            try
            {
                // Appends the next ten visible items. Errors go to a dialog because an event
                // handler has no caller to rethrow to.
                LoadVisibleRecords(cintNewPageSize);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to load checklist items page.", ex, StatusMessageType.Generic);
            }
        }

        private void OnXxamChecklistItemCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The body runs only when StartUIEvent returns true. EndUIEvent in the finally block
            // pairs with it even when an error dialog is shown.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Handle changes in CollectionView Item Selection
                    if (xxamChecklistItemCollectionView.SelectedItem is ChecklistItemFieldViewV10)
                    {
                        mxamCurrentChecklistItemFieldViewV10 = xxamChecklistItemCollectionView.SelectedItem as ChecklistItemFieldViewV10;
                        // The parent page is told about the new selection with a null connection.
                        // Then IsSelected moves from the previous selection to the current one.
                        mxamParentChecklistPageV10.OnXamChecklistPage_SelectionChanged(xxamChecklistItemCollectionView.SelectedItem as ChecklistItemFieldViewV10, null);

                        if (e.PreviousSelection.FirstOrDefault() is ChecklistItemFieldViewV10)
                        {
                            ((ChecklistItemFieldViewV10)e.PreviousSelection.FirstOrDefault()).IsSelected = false;
                        }
                        ((ChecklistItemFieldViewV10)e.CurrentSelection.FirstOrDefault()).IsSelected = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to select item.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        public void SetSelectedItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, bool pblnScrollToSelected = true, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            // Hidden items are ignored, and nothing changes for them.
            if (pxamChecklistItemFieldViewV10.ItemVisible)
            {
                int intTotalVisibleItems = GetAllVisibleItems().Count();

                // Loads ten rows at a time until the item is shown or every visible item is. For
                // example, with 20 rows shown and the item at visible index 34, two loads run,
                // reaching 30 and then 40.
                while (VisibleChecklistItemContainerViewCells.IndexOf(pxamChecklistItemFieldViewV10) < 0 && VisibleChecklistItemContainerViewCells.Count < intTotalVisibleItems)
                {
                    LoadVisibleRecords(cintNewPageSize);
                }

                // The previous selection is captured before it is overwritten, so its IsSelected
                // flag and repeat styling can be cleared.
                var xamPreviousSelection = mxamCurrentChecklistItemFieldViewV10;
                mxamCurrentChecklistItemFieldViewV10 = pxamChecklistItemFieldViewV10;
                mxamParentChecklistPageV10.OnXamChecklistPage_SelectionChanged(mxamCurrentChecklistItemFieldViewV10, psqlMobileProSqliteConnectionV10);

                if (xamPreviousSelection != null)
                {
                    xamPreviousSelection.IsSelected = false;
                    if (xamPreviousSelection.mblnRepeatConfirmationActive) { xamPreviousSelection.ClearRepeatableStyling(); }
                }

                pxamChecklistItemFieldViewV10.IsSelected = true ;
                if (pblnScrollToSelected)
                {
                    // The scroll target is the item's index in GetAllVisibleItems, which equals
                    // its row index while every earlier visible item is shown. Group index -1
                    // means the list has no groups.
                    xxamChecklistItemCollectionView.ScrollTo(GetAllVisibleItems().IndexOf(pxamChecklistItemFieldViewV10), -1, ScrollToPosition.MakeVisible, true);
                }
            }
        }

        public void SetFirstItemSelected(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            if (mlstChecklistItemFieldViewV10s.Count > 0)
            {
                // Selects the first item of the full list without scrolling to it. If that item is
                // hidden, SetSelectedItem does nothing, but the list still jumps to the top
                // without animation.
                SetSelectedItem(mlstChecklistItemFieldViewV10s[0], false, psqlMobileProSqliteConnectionV10);
                xxamChecklistItemCollectionView.ScrollTo(0,-1, ScrollToPosition.Start, false);
            }
        }

        /// <summary>
        /// Returns the position in mlstChecklistItemFieldViewV10s at which the new item belongs.
        /// Siblings under the same parent are walked in order. Each one that comes before the new
        /// item adds 1 for itself, plus the count of its own descendants from the recursive call.
        /// For example, if two earlier top-level siblings each have 3 descendants, the result is 8.
        /// Below the top level, step numbers are compared only among the children of an ancestor
        /// of the new item; the subtree of any other earlier sibling comes first in full.
        /// </summary>
        public int CalculateChecklistItemIndex(ChecklistItemFieldViewV10 pxamNewChecklistItemFieldViewV10, string pstrParentChecklistID = null)
        {
            int intCurrentOffset = 0;

            // Siblings are the top-level items (blank parent ID) when no parent ID is given,
            // otherwise the children of that ID, in full-list order.
            List<ChecklistItemFieldViewV10> lstChecklistItemFieldView = mlstChecklistItemFieldViewV10s.FindAll(xamExistingChecklistItemFieldView => 
                                                                                                                (pstrParentChecklistID == null && string.IsNullOrWhiteSpace(xamExistingChecklistItemFieldView.ParentChecklistItemID))
                                                                                                                ||
                                                                                                                xamExistingChecklistItemFieldView.ParentChecklistItemID == pstrParentChecklistID);
            foreach (ChecklistItemFieldViewV10 pxamExistingChecklistItemFieldViewV10 in lstChecklistItemFieldView)
            {
                // Step numbers are compared only at the top level or inside an ancestor of the new
                // item, and only when the flags match or an existing non-template sibling meets a
                // new template item. A new non-template item never compares against template
                // siblings, so it passes all of them. A result above -1 means the sibling does not
                // come before the new item. For example, a new step 3 stops at step 4 after
                // passing steps 1 and 2 and their descendants.
                if ((pstrParentChecklistID == null || IsAncestorChecklistItemID(pstrParentChecklistID, pxamNewChecklistItemFieldViewV10)) &&
                    (pxamExistingChecklistItemFieldViewV10.IsTemplateItem == pxamNewChecklistItemFieldViewV10.IsTemplateItem ||
                    (!pxamExistingChecklistItemFieldViewV10.IsTemplateItem && pxamNewChecklistItemFieldViewV10.IsTemplateItem)))
                {
                    if (mxamParentChecklistPageV10.CompareStepNumber(pxamExistingChecklistItemFieldViewV10.StepNumber, pxamNewChecklistItemFieldViewV10.StepNumber) > -1)
                    {
                        break;
                    }
                }
                // Under the new item's own parent, a new template item never goes past a
                // non-template sibling. It stops at the first one it meets.
                if (pxamExistingChecklistItemFieldViewV10.ParentChecklistItemID == pxamNewChecklistItemFieldViewV10.ParentChecklistItemID && !pxamExistingChecklistItemFieldViewV10.IsTemplateItem && pxamNewChecklistItemFieldViewV10.IsTemplateItem)
                {
                    break;
                }

                // Each passed sibling counts itself plus whatever the recursion passes among its
                // descendants. Inside an ancestor's subtree the recursion may stop early, which
                // gives the position within that subtree.
                intCurrentOffset++;
                intCurrentOffset += CalculateChecklistItemIndex(pxamNewChecklistItemFieldViewV10, pxamExistingChecklistItemFieldViewV10.ItemID);
            }
            return intCurrentOffset;
        }

        private bool IsAncestorChecklistItemID(string pstrAncestorID, ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
        {
            // Walks up the parent chain through the parent page's dictionary. Returns false when
            // the chain ends at a top-level item or at an ID the dictionary does not hold.
            string strParentID = pxamChecklistItemFieldViewV10.ParentChecklistItemID;
            while (!string.IsNullOrWhiteSpace(strParentID))
            {
                if (strParentID == pstrAncestorID) { return true; }
                if (!mxamParentChecklistPageV10.mdicChecklistItemFieldViewV10s.ContainsKey(strParentID)) { break; }
                strParentID = mxamParentChecklistPageV10.mdicChecklistItemFieldViewV10s[strParentID].ParentChecklistItemID;
            }
            return false;
        }

        public void InsertChecklistItemField(ChecklistItemFieldViewV10 pxamNewChecklistItemFieldViewV10, int pintItemIndex = -1, bool pblnSelectInsertedItem = false)
        {
            int intNewIndex = -1;
            // An explicit index is used as given; -1 means the position is computed from step
            // numbers and parents.
            if (pintItemIndex > -1)
            {
                intNewIndex = pintItemIndex;
            }
            else
            {
                intNewIndex = CalculateChecklistItemIndex(pxamNewChecklistItemFieldViewV10);
            }

            if (intNewIndex > -1)
            {
                mlstChecklistItemFieldViewV10s.Insert(intNewIndex, pxamNewChecklistItemFieldViewV10);

                // From here on, intNewIndex is the position in the visible list. A hidden item
                // gets -1 and is added only to the full list.
                intNewIndex = GetAllVisibleItems().IndexOf(pxamNewChecklistItemFieldViewV10);
                if (intNewIndex > -1)
                {
                    // When the item is to be selected and lies past the loaded rows, pages are
                    // loaded until the row count exceeds its index. LoadVisibleRecords inserts the
                    // new item on the way, which the Contains check below then detects.
                    if (pblnSelectInsertedItem && VisibleChecklistItemContainerViewCells.Count < intNewIndex)
                    {
                        while (VisibleChecklistItemContainerViewCells.Count <= intNewIndex)
                        {
                            LoadVisibleRecords(cintNewPageSize);
                        }
                    }

                    // An index equal to the row count appends, for example index 20 with 20 rows.
                    // A larger index without selection leaves the item to be inserted by later
                    // paging.
                    if (VisibleChecklistItemContainerViewCells.Count >= intNewIndex)
                    {
                        if (!VisibleChecklistItemContainerViewCells.Contains(pxamNewChecklistItemFieldViewV10)) { VisibleChecklistItemContainerViewCells.Insert(intNewIndex, pxamNewChecklistItemFieldViewV10); }

                        if (pblnSelectInsertedItem) { SetSelectedItem(pxamNewChecklistItemFieldViewV10); }
                    }
                }
            }
            else
            {
                throw new Exception("Failed to insert checklist item into current page.");
            }
        }

        public ChecklistItemFieldViewV10 SelectedItem
        {
            get { return mxamCurrentChecklistItemFieldViewV10; }
        }

        public Boolean IsModified
        {
            get
            {
                // Cached views count as modified even before a load. Otherwise the item views are
                // checked, but only once loading is done.
                Boolean blnIsModified = mdicCachedModifiedChecklistItemFieldViewV10s.Count > 0;

                if (!blnIsModified && mblnItemsLoaded && mlstChecklistItemFieldViewV10s != null)
                {
                    foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldView in mlstChecklistItemFieldViewV10s)
                    {
                        if (xamChecklistItemFieldView.IsModified)
                        {
                            blnIsModified = true;
                            break;
                        }
                    }
                }
                return blnIsModified;
            }
        }

        public void DeleteChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV1, Boolean pblnKeepInMemory = false)
        {
            if (VisibleChecklistItemContainerViewCells.Contains(pxamChecklistItemFieldViewV1))
            {
                VisibleChecklistItemContainerViewCells.Remove(pxamChecklistItemFieldViewV1);
            }

            // With pblnKeepInMemory set, the view leaves the rows but stays in the full list,
            // where IsModified and CacheModifiedChecklistItems still see it.
            if (!pblnKeepInMemory)
            {
                mlstChecklistItemFieldViewV10s.Remove(pxamChecklistItemFieldViewV1);
            }
        }

        public void ClearVisibleItems()
        {
            // A new collection is bound rather than the old one being cleared, so the
            // CollectionView gets a fresh empty source. Changes to the old collection no longer
            // reach the view.
            VisibleChecklistItemContainerViewCells = new ObservableCollection<ChecklistItemFieldViewV10>();
            xxamChecklistItemCollectionView.ItemsSource = VisibleChecklistItemContainerViewCells;
        }

        public void CacheModifiedChecklistItems()
        {
            // Dictionary.Add throws if an ID is already cached, so this needs an empty cache, as
            // LoadChecklistPageView leaves it.
            foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in mlstChecklistItemFieldViewV10s)
            {
                if (xamChecklistItemFieldViewV10.IsModified)
                {
                    mdicCachedModifiedChecklistItemFieldViewV10s.Add(xamChecklistItemFieldViewV10.ItemID, xamChecklistItemFieldViewV10);
                }
            }
        }
    }
}
