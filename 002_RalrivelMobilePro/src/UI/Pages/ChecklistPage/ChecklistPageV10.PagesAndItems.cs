/*
 * Keeps the checklist screen's pages and items in step across several parallel structures, and
 * works out how many items are still incomplete and where a given item falls among them. Each page
 * lives in four places that must agree: mlstChecklistPageModelV10s (ordered by page number), the
 * button stack layout and the page stack layout at the same index, and mdicChecklistPageViewV10s
 * keyed by page ID. Items are kept in mdicChecklistItemFieldViewV10s by item ID, inside their page
 * view, and under a parent item when one is registered. Counts are taken in memory for pages whose
 * items are loaded, and from the database for the rest, adjusted by that page's cached edits.
 * Value-change events from item views are routed to the item's value or notes, and page-button
 * clicks open a SQLite connection to show the chosen page.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.Data.System.ChecklistPage;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageButtonView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.Utilities;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Barcode;
using Telerik.XamarinForms.ImageEditor;
using Telerik.XamarinForms.PdfViewer;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage {
    public partial class ChecklistPageV10 : CenterPageV10 {
        #region Checklist Page Customization

        /// <summary>
        /// Finds the insert position by counting existing pages whose page number is strictly
        /// lower, so the model list is expected to stay sorted ascending. Example: existing numbers
        /// 1, 3, 5 and new page 4 gives index 2; a new page 3 also gives index 2, landing before
        /// the existing 3 because the loop stops at the first number that is greater or equal. The
        /// same index is then used for the button layout, the model list and the page layout, which
        /// keeps all three aligned; the final dictionary Add throws if the page ID is already
        /// present.
        /// </summary>
        public void InsertChecklistPage(ChecklistPageModelV10 psqlChecklistPageModelV10)
        {
            // Insert the new page at the correct index (which is the correct insert position according to page number)
            int intInsertIndex = 0;
            foreach (ChecklistPageModelV10 sqlChecklistPageModelV10 in mlstChecklistPageModelV10s)
            {
                if (sqlChecklistPageModelV10.mintPageNumber >= psqlChecklistPageModelV10.mintPageNumber)
                {
                    break;
                }
                intInsertIndex++;
            }

            // Insert Checklist Page Button
            ChecklistPageButtonViewV10 xamChecklistPageButtonViewV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageButtonViewV10>();
            // The button is initialized with this page so it can call back into it.
            xamChecklistPageButtonViewV10.Initialize(psqlChecklistPageModelV10, this);
            xxamChecklistPageButtonsStackLayout.Children.Insert(intInsertIndex, xamChecklistPageButtonViewV10);

            // Add the Page to the model list
            mlstChecklistPageModelV10s.Insert(intInsertIndex, psqlChecklistPageModelV10);

            // Create the Page Checklist Page View
            ChecklistPageViewV10 xamChecklistPageViewV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageViewV10>();

            // Assign the ChecklistPageID
            xamChecklistPageViewV10.StyleId = psqlChecklistPageModelV10.mstrID.ToString();

            // Set the checklist page model
            xamChecklistPageViewV10.msqlChecklistPageModelV10 = psqlChecklistPageModelV10;

            // Add the Page to the Page stack panel
            xxamChecklistPagesStackLayout.Children.Insert(intInsertIndex, xamChecklistPageViewV10);

            // Add the Page to the page dictionary
            mdicChecklistPageViewV10s.Add(xamChecklistPageViewV10.StyleId, xamChecklistPageViewV10);
        }

        /// <summary>
        /// Removes a page from all four structures and drops its item views from the item
        /// dictionary. When the page being deleted is the visible one, another page is made visible
        /// first, while the deleted page is still in the list and can be counted for the index
        /// choice.
        /// </summary>
        public void DeleteChecklistPage(ChecklistPageViewV10 pxamChecklistPageViewV10)
        {
            if (mxamVisibleChecklistPageViewV10 == pxamChecklistPageViewV10)
            {
                MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
                try
                {
                    if (mlstChecklistPageModelV10s != null && mlstChecklistPageModelV10s.Count > 0)
                    {
                        // Picks the first page unless the deleted page is itself the first, in
                        // which case the second is picked. Example: pages A, B, C with B visible
                        // gives index 0 (A); with A visible gives index 1 (B). With A as the only
                        // page, index 1 equals Count, so nothing is shown and the visible page is
                        // cleared.
                        int intIndexToShow = mlstChecklistPageModelV10s[0].mstrID == pxamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID ? 1 : 0;
                        // The connection is opened only when there is at least one page, so the
                        // finally below may receive null.
                        sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        if (intIndexToShow < mlstChecklistPageModelV10s.Count)
                        {
                            // The page view is found by the chosen model's mstrID; the indexer
                            // throws if that page is missing from the dictionary.
                            SetChecklistPageViewVisible(sqlMobileProSqliteConnectionV10, mdicChecklistPageViewV10s[mlstChecklistPageModelV10s[intIndexToShow].mstrID], true);
                        }
                        else
                        {
                            mxamVisibleChecklistPageViewV10 = null;
                        }
                    }
                }
                finally
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                }
            }

            // Remove the button
            Button xamChecklistPageButtonViewV10 = GetChecklistTabButton(pxamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID);
            // The button is looked up by page ID and hidden and disabled before it is taken out of
            // the layout.
            xamChecklistPageButtonViewV10.IsVisible = false;
            xamChecklistPageButtonViewV10.IsEnabled = false;
            xxamChecklistPageButtonsStackLayout.Children.Remove(xamChecklistPageButtonViewV10);

            // Remove the page
            mdicChecklistPageViewV10s.Remove(pxamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID);
            // List and layout removal are by reference; Remove on a missing entry returns false
            // rather than throwing.
            mlstChecklistPageModelV10s.Remove(pxamChecklistPageViewV10.msqlChecklistPageModelV10);
            xxamChecklistPagesStackLayout.Children.Remove(pxamChecklistPageViewV10);
            // Each item view that belonged to the page is dropped from the screen-wide item
            // dictionary by its ItemID, so later lookups by ID no longer find it.
            foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in pxamChecklistPageViewV10.mlstChecklistItemFieldViewV10s)
            {
                mdicChecklistItemFieldViewV10s.Remove(xamChecklistItemFieldViewV10.ItemID);
            }
        }

        /// <summary>
        /// Has two modes. With pblnOnlyDeleteFromMemory the item is removed from the item
        /// dictionary and its page is told to delete it with false. Otherwise the record is flagged
        /// mblnIsDeleted, the page is told to delete it with true, and the view stays registered in
        /// mdicChecklistItemFieldViewV10s. Both modes detach it from its parent item. The page is
        /// found by ChecklistPageID, and the dictionary indexer throws if that page is not
        /// registered.
        /// </summary>
        public void DeleteChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, bool pblnOnlyDeleteFromMemory = false)
        {
            if (pblnOnlyDeleteFromMemory)
            {
                // Remove the checklist item from the dictionaries
                mdicChecklistItemFieldViewV10s.Remove(pxamChecklistItemFieldViewV10.ItemID);
                // Remove the checklist item from the ChecklistPageView
                mdicChecklistPageViewV10s[pxamChecklistItemFieldViewV10.ChecklistPageID].DeleteChecklistItem(pxamChecklistItemFieldViewV10, false);
            }
            else
            {
                pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10.mblnIsDeleted = true;
                mdicChecklistPageViewV10s[pxamChecklistItemFieldViewV10.ChecklistPageID].DeleteChecklistItem(pxamChecklistItemFieldViewV10, true);
            }


            // If the parent checklist item field view is not null, remove the checklist item field from the parent's list
            if (pxamChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10 != null)
            {
                pxamChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10.RemoveChildChecklistItem(pxamChecklistItemFieldViewV10);
            }
        }

        /// <summary>
        /// Builds a view from a record and resolves the page it goes on: the page passed in, or
        /// else the page named by the record's ChecklistPageID field. If neither gives a page it
        /// throws, before anything is registered.
        /// </summary>
        private void InsertChecklistItem(DynamicTableRecordV10 pdicChecklistItemDynamicTableFieldV10s, ChecklistPageViewV10 pxamChecklistPageViewV10 = null, bool pblnSelectInsertedItem = false)
        {
            // Create the Checklist Item Field View
            ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 = CreateChecklistItemFieldView(pdicChecklistItemDynamicTableFieldV10s);
            ChecklistPageViewV10 xamParentPage;
            if (pxamChecklistPageViewV10 == null)
            {
                if (mdicChecklistPageViewV10s.ContainsKey(pdicChecklistItemDynamicTableFieldV10s["ChecklistPageID"].ValueString))
                {
                    xamParentPage = mdicChecklistPageViewV10s[pdicChecklistItemDynamicTableFieldV10s["ChecklistPageID"].ValueString];
                }
                else
                {
                    // Nothing has been added to the dictionaries at this point, so the throw
                    // leaves the screen state unchanged.
                    throw new Exception("Failed to insert checklist item: No parent checklist page found.");
                }
            }
            else
            {
                xamParentPage = pxamChecklistPageViewV10;
            }
            xamChecklistItemFieldViewV10.Initialize(this, xamParentPage, pdicChecklistItemDynamicTableFieldV10s, null);

            // Registration, parent linking and placement happen in the overload below.
            InsertChecklistItem(xamChecklistItemFieldViewV10, xamParentPage, pblnSelectInsertedItem);
        }

        /// <summary>
        /// Adds the item to the item dictionary first, because parent links are resolved through
        /// that dictionary; Add throws on an ItemID that is already registered. A child is linked
        /// only if its parent is already registered, so parents must be inserted before their
        /// children, or the link is skipped without error.
        /// </summary>
        private void InsertChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, ChecklistPageViewV10 pxamChecklistPageViewV10, bool pblnSelectInsertedItem = false)
        {
            // Add the Checklist Item to the item dictionary
            mdicChecklistItemFieldViewV10s.Add(pxamChecklistItemFieldViewV10.ItemID, pxamChecklistItemFieldViewV10);
            // A blank ParentChecklistItemID marks a top-level item and skips the parent step.
            if (!string.IsNullOrWhiteSpace(pxamChecklistItemFieldViewV10.ParentChecklistItemID) && mdicChecklistItemFieldViewV10s.ContainsKey(pxamChecklistItemFieldViewV10.ParentChecklistItemID))
            {
                // The link is set both ways: the child stores its parent and the parent adds the
                // child.
                pxamChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10 = mdicChecklistItemFieldViewV10s[pxamChecklistItemFieldViewV10.ParentChecklistItemID];
                mdicChecklistItemFieldViewV10s[pxamChecklistItemFieldViewV10.ParentChecklistItemID].AddChildChecklistItem(pxamChecklistItemFieldViewV10);
            }

            // Insert the Checklist Item into the page
            pxamChecklistPageViewV10.InsertChecklistItemField(pxamChecklistItemFieldViewV10, -1, pblnSelectInsertedItem);
        }

        #endregion

        #region UI Customization

        /// <summary>
        /// Reports whether the store holds a sync error for the incident task whose ID is in
        /// mdicIncidentTaskDynamicFieldsV10s["ID"].
        /// </summary>
        private bool SyncErrorExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>().SyncErrorExists(psqlMobileProSqliteConnectionV10, mdicIncidentTaskDynamicFieldsV10s["ID"].ValueString);
        }

        /// <summary>
        /// Shows or hides the header sync-error banner from the store's message for the current
        /// incident task; a null, empty or whitespace message hides it.
        /// </summary>
        private void ShowSyncErrorText(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            string strErrorMessage = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>().FetchSyncErrorMessage(psqlMobileProSqliteConnectionV10, mdicIncidentTaskDynamicFieldsV10s["ID"].ValueString);

            // If the incident task failed sync
            if (!string.IsNullOrWhiteSpace(strErrorMessage))
            {
                // Show the error message
                xxamHeaderSyncErrorMessageStackLayout.IsVisible = true;
                xxamHeaderSyncErrorMessageLabel.Text = strErrorMessage;
            }
            else
            {
                // Hide the error message
                xxamHeaderSyncErrorMessageStackLayout.IsVisible = false;
                // The label is cleared as well as hidden, so an old message is not shown if the
                // banner is made visible again some other way.
                xxamHeaderSyncErrorMessageLabel.Text = "";
            }
        }

        /// <summary>
        /// Sums the incomplete required items over every registered page. For a loaded page it
        /// counts item views that are required, not completed, visible by ChecklistItemIsVisible,
        /// and not Label-format. For a page not yet loaded it uses the database count, which
        /// applies the current search filter and text and corrects for cached edits.
        /// </summary>
        private int GetIncompleteRequiredItemCount(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            int intIncompleteRequiredItemCount = 0;

            ChecklistItemStoreV10 sqlChecklistItemsStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();
            // The dictionary is enumerated, so pages are visited in no set order; that does not
            // matter for a sum.
            foreach (ChecklistPageViewV10 xamChecklistPageViewV10 in mdicChecklistPageViewV10s.Values)
            {
                if (xamChecklistPageViewV10.mblnItemsLoaded)
                {
                    // The Checklist Page has been loaded, calc the counts in memory
                    intIncompleteRequiredItemCount += xamChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll(xamChecklistItemViewV10 => xamChecklistItemViewV10.IsRequired && xamChecklistItemViewV10.IsCompleted == false && ChecklistItemIsVisible(xamChecklistItemViewV10.mdicDynamicChecklistItemV10) && xamChecklistItemViewV10.menumChecklistItemAnswerFormatType != ChecklistItemAnswerFormatType.Label).Count;
                }
                else
                {
                    // The checklist page hasn't been loaded yet, calc the counts from the database
                    intIncompleteRequiredItemCount += FetchChecklistPageIncompleteRequiredItemCount(psqlMobileProSqliteConnectionV10, xamChecklistPageViewV10);
                }
            }


            return intIncompleteRequiredItemCount;
        }

        /// <summary>
        /// Same as the required count above but without the IsRequired condition, so it counts
        /// every incomplete, visible, non-Label item.
        /// </summary>
        private int GetIncompleteItemCount(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            int intIncompleteRequiredItemCount = 0;

            ChecklistItemStoreV10 sqlChecklistItemsStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();
            foreach (ChecklistPageViewV10 xamChecklistPageViewV10 in mdicChecklistPageViewV10s.Values)
            {
                if (xamChecklistPageViewV10.mblnItemsLoaded)
                {
                    // The Checklist Page has been loaded, calc the counts in memory
                    intIncompleteRequiredItemCount += xamChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll(xamChecklistItemViewV10 => xamChecklistItemViewV10.IsCompleted == false && ChecklistItemIsVisible(xamChecklistItemViewV10.mdicDynamicChecklistItemV10) && xamChecklistItemViewV10.menumChecklistItemAnswerFormatType != ChecklistItemAnswerFormatType.Label).Count;
                }
                else
                {
                    // The checklist page hasn't been loaded yet, calc the counts from the database
                    intIncompleteRequiredItemCount += FetchChecklistPageIncompleteItemCount(psqlMobileProSqliteConnectionV10, xamChecklistPageViewV10);
                }
            }


            return intIncompleteRequiredItemCount;
        }

        /// <summary>
        /// Starts from the stored incomplete count for the page under the current search filter and
        /// text, then corrects it for cached edited items whose IsCompleted changed. Example: the
        /// database says 5; one cached item now has ValueInt 1 where UnmodifiedValueInt was 0,
        /// giving 4; another now has 0 where it was 2, giving 5 again. Cached items whose
        /// completion did not change leave the count alone.
        /// </summary>
        private int FetchChecklistPageIncompleteItemCount(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, ChecklistPageViewV10 pxamChecklistPageViewV10)
        {
            int intIncompleteCount = 0;
            ChecklistItemStoreV10 sqlChecklistItemStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();

            // Fetch incomplete count from database
            intIncompleteCount += sqlChecklistItemStoreV10.FetchIncompleteCountByPage(psqlMobileProSqliteConnectionV10, pxamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID, mstrSQLiteChecklistSearchFilterCondition, mstrCurrentChecklistSearchText);

            // If checklist page has been modified, update the counts accordingly
            if (pxamChecklistPageViewV10.HasCachedModifiedRecords)
            {
                // Only the cached modified items can differ from what the database query counted,
                // so only they are checked.
                foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in pxamChecklistPageViewV10.mdicCachedModifiedChecklistItemFieldViewV10s.Values)
                {
                    // If it is now complete, but was not complete in the database, decrement the incomplete items count
                    if (xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].ValueInt > 0 &&  xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].UnmodifiedValueInt == 0)
                    {
                        intIncompleteCount--;
                    }
                    // If it is now incomplete, but is complete in the database, increment the incomplete items count
                    else if (xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].ValueInt == 0 && xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].UnmodifiedValueInt > 0)
                    {
                        intIncompleteCount++;
                    }
                }
            }

            return intIncompleteCount;
        }

        /// <summary>
        /// Same correction as the incomplete count above, but both the query and the adjustments
        /// count required items only; a cached item that is not required never changes the total.
        /// </summary>
        private int FetchChecklistPageIncompleteRequiredItemCount(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10,ChecklistPageViewV10 pxamChecklistPageViewV10)
        {
            int intIncompleteCount = 0;
            ChecklistItemStoreV10 sqlChecklistItemStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();

            // Fetch incomplete count from database
            intIncompleteCount += sqlChecklistItemStoreV10.FetchIncompletRequiredCountByPage(psqlMobileProSqliteConnectionV10, pxamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID, mstrSQLiteChecklistSearchFilterCondition, mstrCurrentChecklistSearchText);

            // If checklist page has been modified, update the counts accordingly
            if (pxamChecklistPageViewV10.HasCachedModifiedRecords)
            {
                foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in pxamChecklistPageViewV10.mdicCachedModifiedChecklistItemFieldViewV10s.Values)
                {
                    // If it is now complete, but was not complete in the database, decrement the incomplete items count
                    if (xamChecklistItemFieldViewV10.IsRequired && xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].ValueInt > 0 && xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].UnmodifiedValueInt == 0)
                    {
                        intIncompleteCount--;
                    }
                    // If it is now incomplete, but is complete in the database, increment the incomplete items count
                    else if (xamChecklistItemFieldViewV10.IsRequired && xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].ValueInt == 0 && xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].UnmodifiedValueInt > 0)
                    {
                        intIncompleteCount++;
                    }
                }
            }

            return intIncompleteCount;
        }


        /// <summary>
        /// Returns the zero-based position of an item among the incomplete, editable items of all
        /// pages taken in page-number order. This is the number of such items on earlier pages plus
        /// the item's position within its own page. Example: earlier pages hold 3 and 2, and the
        /// item is fourth on its page, giving 5 + 3 = 8. The item and its page must both be
        /// registered, or the dictionary indexers throw.
        /// </summary>
        private int GetIncompleteItemIndex(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrChecklistItemID)
        {
            ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 = mdicChecklistItemFieldViewV10s[pstrChecklistItemID];
            ChecklistPageViewV10 xamevChecklistPageViewV10 = mdicChecklistPageViewV10s[xamChecklistItemFieldViewV10.ChecklistPageID];

            ChecklistItemStoreV10 sqlChecklistItemsStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();

            // Get the count of incomplete items in the parent view
            int intIncompleteInParentViewCount = 0;
            int intIncompleteInPreviousPageCount = 0;
            // The item itself is always kept by the filter, even if it is complete or not
            // editable, so IndexOf finds it and never returns -1; the result is how many
            // qualifying items come before it in the page's list.
            intIncompleteInParentViewCount = xamevChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll(xamNotCompleteChecklistItemFieldViewV10 => (xamNotCompleteChecklistItemFieldViewV10.IsCompleted == false && ChecklistItemIsEditable(xamNotCompleteChecklistItemFieldViewV10)) || xamNotCompleteChecklistItemFieldViewV10 == xamChecklistItemFieldViewV10).IndexOf(xamChecklistItemFieldViewV10);
            foreach (ChecklistPageViewV10 xamChecklistPageViewV10 in mdicChecklistPageViewV10s.Values)
            {
                // Only pages with a strictly lower page number are counted; a page sharing the
                // same number adds nothing.
                if (xamChecklistPageViewV10.msqlChecklistPageModelV10.mintPageNumber < xamevChecklistPageViewV10.msqlChecklistPageModelV10.mintPageNumber)
                {
                    // This checklist page is before the pages we already checked
                    if (xamChecklistPageViewV10.mblnItemsLoaded)
                    {
                        // This checklist page has been loaded into memory, calc the count in memory
                        intIncompleteInPreviousPageCount += xamChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll(xamNotCompleteChecklistItemFieldViewV10 => xamNotCompleteChecklistItemFieldViewV10.IsCompleted == false && ChecklistItemIsEditable(xamNotCompleteChecklistItemFieldViewV10)).Count;
                    }
                    else
                    {
                        // This checklist page has NOT been loaded into memory, calc the count query the database
                        intIncompleteInPreviousPageCount += FetchChecklistPageIncompleteItemCount(psqlMobileProSqliteConnectionV10, xamChecklistPageViewV10);
                    }
                }
            }

            return intIncompleteInPreviousPageCount + intIncompleteInParentViewCount;
        }


        /// <summary>
        /// Same position calculation as the incomplete index above, restricted to required items:
        /// the item's place among incomplete, required, editable items on its page, plus the
        /// incomplete required count of every page with a lower page number.
        /// </summary>
        private int GetRequiredItemIndex(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrChecklistItemID)
        {
            ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 = mdicChecklistItemFieldViewV10s[pstrChecklistItemID];
            ChecklistPageViewV10 xamChecklistPageViewV10 = mdicChecklistPageViewV10s[xamChecklistItemFieldViewV10.ChecklistPageID];

            ChecklistItemStoreV10 sqlChecklistItemsStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();

            // Get the count of incomplete items in the parent view
            int intIncompleteInParentViewCount = 0;
            int intIncompleteInPreviousPageCount = 0;
            // As above, the item itself always passes the filter, so its index is found even when
            // it is complete.
            intIncompleteInParentViewCount = xamChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll(xamNotCompleteChecklistItemFieldViewV10 => (xamNotCompleteChecklistItemFieldViewV10.IsCompleted == false && xamNotCompleteChecklistItemFieldViewV10.IsRequired && ChecklistItemIsEditable(xamNotCompleteChecklistItemFieldViewV10)) || xamNotCompleteChecklistItemFieldViewV10 == xamChecklistItemFieldViewV10).IndexOf(xamChecklistItemFieldViewV10);
            foreach (ChecklistPageViewV10 xamevChecklistPageViewV10 in mdicChecklistPageViewV10s.Values)
            {
                if (xamevChecklistPageViewV10.msqlChecklistPageModelV10.mintPageNumber < xamChecklistPageViewV10.msqlChecklistPageModelV10.mintPageNumber)
                {
                    // This checklist page is before the pages we already checked
                    if (xamevChecklistPageViewV10.mblnItemsLoaded)
                    {
                        // This checklist page has been loaded into memory, calc the count in memory
                        intIncompleteInPreviousPageCount += xamevChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll(xamNotCompleteChecklistItemFieldViewV10 => xamNotCompleteChecklistItemFieldViewV10.IsCompleted == false && xamNotCompleteChecklistItemFieldViewV10.IsRequired && ChecklistItemIsEditable(xamNotCompleteChecklistItemFieldViewV10)).Count;
                    }
                    else
                    {
                        // This checklist page has NOT been loaded into memory, calc the count query the database
                        intIncompleteInPreviousPageCount += FetchChecklistPageIncompleteRequiredItemCount(psqlMobileProSqliteConnectionV10, xamevChecklistPageViewV10);
                    }
                }
            }

            return intIncompleteInPreviousPageCount + intIncompleteInParentViewCount;
        }

        #endregion

        #region Checklist Value UI Event Hadlers

        #region Checklist Item Field Value Event Handling

        /// <summary>
        /// Handles a value change raised by an item field view. While
        /// DisableChecklistItemValueChangeEvent is set, the event is ignored completely and
        /// RefreshIsModifiedUI is not called. The new value is cast to string, and any exception is
        /// reported in an error dialog that names the item's ID.
        /// </summary>
        private void OnChecklistItemValueChanged(object sender, ChecklistItemPropertyChangedEvent pfptChecklistItemPropertyChangedEvent)
        {
            try
            {
                ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 = (ChecklistItemFieldViewV10)sender;
                if (!DisableChecklistItemValueChangeEvent)
                {
                    ChecklistItemFieldValueChanged(xamChecklistItemFieldViewV10, (string)pfptChecklistItemPropertyChangedEvent.NewValue, pfptChecklistItemPropertyChangedEvent.FieldType);
                    // Runs after the value is stored, so the modified indicator reflects the new
                    // value.
                    RefreshIsModifiedUI();
                }
            }
            catch (Exception xcptException)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, $"Error occurred on item change event for item '{((ChecklistItemFieldViewV10)sender).mdicDynamicChecklistItemV10["ID"]}'.", xcptException, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Sends the new text to the item's value or to its notes depending on which field was
        /// edited; any other field type falls through the switch and changes nothing.
        /// </summary>
        private void ChecklistItemFieldValueChanged(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, string pstrNewValue, EditableChecklistFieldType penmEditableChecklistFieldType)
        {
            // Get the value that is being modified

            switch (penmEditableChecklistFieldType)
            {
                case EditableChecklistFieldType.Value:
                    // Update the value of the checklist item
                    pxamChecklistItemFieldViewV10.ValueString = pstrNewValue;
                    break;
                case EditableChecklistFieldType.Notes:
                    // Update the notes of the checklist item
                    pxamChecklistItemFieldViewV10.NotesValueString = pstrNewValue;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Shows the page whose key matches the clicked button's StyleId. The whole handler runs
        /// only when StartUIEvent returns true, and EndUIEvent is called in the finally only in
        /// that case, so the two calls stay paired. A StyleId with no matching page throws
        /// KeyNotFoundException, which is caught and shown as the "Unable to show Checklist Page."
        /// error.
        /// </summary>
        public void OnXxamChecklistPageButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
                try
                {
                    sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                    // Get the Checklist Page View that was clicked
                    ChecklistPageViewV10 xamChecklistPageViewV10 = mdicChecklistPageViewV10s[((Button)sender).StyleId];

                    // Show the Checklist Page View
                    SetChecklistPageViewVisible(sqlMobileProSqliteConnectionV10, xamChecklistPageViewV10, true);
                }
                catch (Exception xcptException)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to show Checklist Page.", xcptException, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        #endregion

        #region UI Overrides

        /// <summary>
        /// The override returns a completed task without doing anything, so tapping the title bar
        /// has no effect on this page.
        /// </summary>
        public override async Task OnCenterPageTitleBarTapped()
        {

        }

        #endregion
    }
}
