/*
 * Partial class of the checklist page that moves the selection between incomplete checklist items,
 * builds, copies and deletes item views, and filters items by search text. Navigation first
 * filters the visible page's item list in memory. When the target lies beyond that page, it walks
 * the other pages in page-number order, using in-memory items for pages already loaded and
 * database counts for the rest, then shows the matching page. Visibility, editability and search
 * matching form one chain: ChecklistItemIsEditable builds on ChecklistItemIsVisible, which
 * consults the applied search text, so changing the search changes which items navigation can
 * reach. The applied search text is set by the search handlers before ApplySearchFiltering turns
 * it into the shared SQLite filter condition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using System.Transactions;
using SignaturePad.Forms;
using Ralrivel.MobilePro.UI.Toolkit;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Services;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.LabelChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.NumberChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.TextChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.DateChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.DateTimeChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.NotesChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.PhoneChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.RadioChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SelectListChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.BarcodeChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SmartFieldChecklistItemFieldView;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.Data.System.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public partial class ChecklistPageV10 : CenterPageV10
    {
        #region Private Methods

        /// <summary>
        /// Moves the selection to the nearest incomplete item before or after the current one,
        /// optionally only among required items. Errors are logged, not shown.
        /// </summary>
        private async Task MoveToNextOrPreviousRecord(NavigationType penmNavigationType)
        {
            ChecklistItemFieldViewV10 xamCurrentChecklistItemFieldViewV10;
            List<ChecklistItemFieldViewV10> lstChecklistItemFieldViewV10s;
            ChecklistItemFieldViewV10 xamNavigationTargetChecklistItemFieldViewV10 = null;   
            Label xamNavigationButtonCountLabel = null;
            int intNavigationTargetChecklistItemFieldViewV10Index = 0;
            // Set when the target comes from another page; it also makes the code skip the in-page
            // index step below.
            bool mblnForceSaveOnMove = false; //if switched through bottom navigation board the save should be forced

            try
            {
                switch (penmNavigationType)
                {
                    case NavigationType.PreviousUncompleteRequired:
                        xamNavigationButtonCountLabel = xxamPreviousRequiredCountLabel;
                        break;
                    case NavigationType.PreviousUncomplete:
                        xamNavigationButtonCountLabel = xxamPreviousCountLabel;
                        break;
                    case NavigationType.NextUncomplete:
                        xamNavigationButtonCountLabel = xxamSubsequentCountLabel;
                        break;
                    case NavigationType.NextUncompleteRequired:
                        xamNavigationButtonCountLabel = xxamSubsequentRequiredCountLabel;
                        break;
                }
                // The count label for the chosen direction acts as a guard: if it reads "0",
                // nothing happens. A NavigationType other than the four handled leaves the label
                // null and also does nothing.
                if (xamNavigationButtonCountLabel != null && xamNavigationButtonCountLabel.Text != "0")
                {
                    xamCurrentChecklistItemFieldViewV10 = mxamVisibleChecklistPageViewV10.SelectedItem;

                    /* Narrow down the selectable items list */
                    lstChecklistItemFieldViewV10s = mxamVisibleChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll((ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10) =>
                    {
                        /*
						 * Create a list of filtered ChecklistItemFieldViewV10s. This list won't contain...
						 * 1) ChecklistItemFieldViewV10s that are completed.
						 * 2) ChecklistItemFieldViewV10s that are not required if the user wants to navigate
						 * 		to complete/required only. (If the passed in enum value is
						 * 		'NextUncompleteRequired' or 'PreviousUncompleteRequired', then
						 * 		exclude checklist items that are not required).
						 * 3) ChecklistItemFieldViewV10s of ChecklistItemAnswerFormatType.Label, because we can't
						 * 		actually do input on those type of fields. Move Next on these would be weird.
						 */
                        return (!xamChecklistItemFieldViewV10.IsCompleted
                        && (penmNavigationType == NavigationType.NextUncomplete || penmNavigationType == NavigationType.PreviousUncomplete || xamChecklistItemFieldViewV10.IsRequired)
                        && xamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType != ChecklistItemAnswerFormatType.Label
						|| xamChecklistItemFieldViewV10 == xamCurrentChecklistItemFieldViewV10)
                        && ChecklistItemIsVisible(xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10);
                    });
                    // Because of how && and || group, the filter above keeps the current item even
                    // when it is completed: (incomplete, right requirement and not Label, or is
                    // current) and visible. That gives IndexOf a position to work from. It returns
                    // -1 only when the current item is hidden, for example by the search, or when
                    // nothing is selected.
                    intNavigationTargetChecklistItemFieldViewV10Index = lstChecklistItemFieldViewV10s.IndexOf(xamCurrentChecklistItemFieldViewV10);

                    /*
                     * If the current item is the first one (or not in the list) and the navigation goes backwards, find the item on a previous ChecklistPage.
                     * If the current item is the last one (or not in the list) and the navigation goes forwards, find the item on a next ChecklistPage.
                     */
                    if (intNavigationTargetChecklistItemFieldViewV10Index == 0 || intNavigationTargetChecklistItemFieldViewV10Index == -1)
                    {
                        // At the first position, or when the current item is not in the list,
                        // backward navigation leaves this page. Example: with filtered list [A, B,
                        // C], current item A and PreviousUncomplete, the index is 0, so earlier
                        // pages are searched.
                        if (penmNavigationType == NavigationType.PreviousUncomplete || penmNavigationType == NavigationType.PreviousUncompleteRequired)
                        {
                            xamNavigationTargetChecklistItemFieldViewV10 = await FindNextOrPreviousItemOnNonVisiblePage(penmNavigationType);
                            mblnForceSaveOnMove = true;
                        }
                    }
                    // The same test at the last position for forward navigation. A -1 index passes
                    // both tests, but only the branch for the current direction runs, so at most
                    // one page search happens. With a single-item list the index is both 0 and
                    // Count - 1, and again only the direction's branch fires.
                    if (intNavigationTargetChecklistItemFieldViewV10Index == lstChecklistItemFieldViewV10s.Count - 1 || intNavigationTargetChecklistItemFieldViewV10Index == -1)
                    {
                        if (penmNavigationType == NavigationType.NextUncomplete || penmNavigationType == NavigationType.NextUncompleteRequired)
                        {
                            xamNavigationTargetChecklistItemFieldViewV10 = await FindNextOrPreviousItemOnNonVisiblePage(penmNavigationType);
                            mblnForceSaveOnMove = true;
                        }
                    }
                    if (!mblnForceSaveOnMove)
                    {
                        // Within the page the target is one step along the filtered list: with [A,
                        // B, C] and current item B, Next gives C and Previous gives A. The index
                        // stays in range because the end cases were diverted above.
                        xamNavigationTargetChecklistItemFieldViewV10 = lstChecklistItemFieldViewV10s[intNavigationTargetChecklistItemFieldViewV10Index + ((penmNavigationType == NavigationType.NextUncomplete || penmNavigationType == NavigationType.NextUncompleteRequired) ? 1 : -1)];
                    }

                    // select next item in the list for viewing
                    if (xamNavigationTargetChecklistItemFieldViewV10 != null)
                    {
                        // Reached only with a target. When the page search found nothing, the
                        // selection stays where it was.
                        mxamVisibleChecklistPageViewV10.SetSelectedItem(xamNavigationTargetChecklistItemFieldViewV10, true);
                        if (mblnForceSaveOnMove)
                        {
                            // For a target on a newly shown page, the selection-changed handler is
                            // also invoked directly, with the item as sender and null event args.
                            OnXamChecklistPage_SelectionChanged(xamNavigationTargetChecklistItemFieldViewV10, null);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including one inside the page search, is logged with the direction
                // name rather than shown to the user.
                ErrorLogger.LogError(ErrorSeverity.Error, "Failed to find " + penmNavigationType.ToString() + " checklist item", exc);
            }
        }

        /// <summary>
        /// Walks the pages other than the visible one in the navigation direction and returns the
        /// first incomplete, editable item it finds, making that item's page visible. Required-only
        /// directions also demand IsRequired. Returns null when no page qualifies.
        /// </summary>
        private async Task<ChecklistItemFieldViewV10> FindNextOrPreviousItemOnNonVisiblePage(NavigationType penmNavigationType)
        {
            ChecklistItemFieldViewV10 xamMatchingChecklistItemFieldViewV10 = null;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            ChecklistItemStoreV10 sqlChecklistItemStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();
            bool blnPrevious = penmNavigationType == NavigationType.PreviousUncomplete || penmNavigationType == NavigationType.PreviousUncompleteRequired;
            bool blnRequired = penmNavigationType == NavigationType.NextUncompleteRequired || penmNavigationType == NavigationType.PreviousUncompleteRequired;

            try
            {
                // One connection serves the page-visibility and count calls. It is released before
                // each delay, reopened when the loop may continue, and the finally block disposes
                // whichever one is current.
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                /* Previous loops from bottom to top */
                if (blnPrevious)
                {
                    // The shared page list is reversed in place so the foreach runs from the
                    // highest page down. Example: pages 1 to 4, page 3 visible, Previous: the
                    // order becomes 4, 3, 2, 1, and only 2 and then 1 pass the page-number test,
                    // so page 2 is tried first.
                    mlstChecklistPageModelV10s.Reverse();
                }

                /* Loop through all Checklist Pages */
                foreach (ChecklistPageModelV10 xamChecklistPageModelV10 in mlstChecklistPageModelV10s)
                {
                    // Only pages strictly before the visible page qualify for Previous, and only
                    // pages strictly after it for Next; the visible page itself is never searched
                    // here.
                    if (blnPrevious && xamChecklistPageModelV10.mintPageNumber < mxamVisibleChecklistPageViewV10.msqlChecklistPageModelV10.mintPageNumber
                        || !blnPrevious && xamChecklistPageModelV10.mintPageNumber > mxamVisibleChecklistPageViewV10.msqlChecklistPageModelV10.mintPageNumber)
                    {
                        // Page views are looked up by page model ID, so every model in the list
                        // needs an entry in mdicChecklistPageViewV10s.
                        ChecklistPageViewV10 xamLoopChecklistPageViewV10 = mdicChecklistPageViewV10s[xamChecklistPageModelV10.mstrID];

                        /* If we have already created a checklist page, get the in memory items instead */
                        if (xamLoopChecklistPageViewV10.mblnItemsLoaded)
                        {
                            /* Find the incomplete editable items of the loaded page */
                            List<ChecklistItemFieldViewV10> lstFilteredChecklistItems = xamLoopChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll((ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10) =>
                            {
                                // Same criteria as in-page navigation, without the current-item
                                // exception. ChecklistItemIsEditable supplies the visibility,
                                // search and Label tests.
                                if (!xamChecklistItemFieldViewV10.IsCompleted)
                                {
                                    if (penmNavigationType == NavigationType.NextUncomplete || penmNavigationType == NavigationType.PreviousUncomplete || xamChecklistItemFieldViewV10.IsRequired)
                                    {
                                        return ChecklistItemIsEditable(xamChecklistItemFieldViewV10);
                                    }
                                }
                                return false;
                            });
                            if (lstFilteredChecklistItems.Count > 0)
                            {
                                // The page is shown first, then the connection is released and a
                                // 100 ms delay is awaited before the item is returned.
                                SetChecklistPageViewVisible(sqlMobileProSqliteConnectionV10, xamLoopChecklistPageViewV10, true);
                                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                await Task.Delay(100);
                                // Picks the last match for Previous and the first match for Next,
                                // so the move lands on the item nearest the page boundary it
                                // crossed.
                                xamMatchingChecklistItemFieldViewV10 = lstFilteredChecklistItems[blnPrevious ? lstFilteredChecklistItems.Count - 1 : 0];
                                break;
                            }
                        }
                        /* Otherwise query quick counts */
                        else
                        {
                            // Unloaded pages have no item views yet, so a database count of
                            // incomplete items, or of incomplete required items, decides whether
                            // the page is worth opening.
                            int intIncompleteItems;
                            if (blnRequired)
                            {
                                intIncompleteItems = FetchChecklistPageIncompleteRequiredItemCount(sqlMobileProSqliteConnectionV10, xamLoopChecklistPageViewV10);
                            }
                            else
                            {
                                intIncompleteItems = FetchChecklistPageIncompleteItemCount(sqlMobileProSqliteConnectionV10, xamLoopChecklistPageViewV10);
                            }

                            if (intIncompleteItems > 0)
                            {
                                // The page is shown before its items are read back below. The
                                // connection is reopened because the loop may go on to later pages
                                // if the filter finds nothing.
                                SetChecklistPageViewVisible(sqlMobileProSqliteConnectionV10, xamLoopChecklistPageViewV10, true);
                                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                await Task.Delay(100);
                                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                                /* Get newly populated list of checklist items and break loop when matching checklist item is found */
                                List<ChecklistItemFieldViewV10> lstFilteredChecklistItems = xamLoopChecklistPageViewV10.mlstChecklistItemFieldViewV10s.FindAll((ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10) =>
                                {
                                    if (!xamChecklistItemFieldViewV10.IsCompleted)
                                    {
                                        if (penmNavigationType == NavigationType.NextUncomplete || penmNavigationType == NavigationType.PreviousUncomplete || xamChecklistItemFieldViewV10.IsRequired)
                                        {
                                            return ChecklistItemIsEditable(xamChecklistItemFieldViewV10);
                                        }
                                    }
                                    return false;
                                });
                                // A positive count does not guarantee a match: the counted items
                                // may fail the visibility or search test. In that case the loop
                                // moves on and this page stays shown.
                                if (lstFilteredChecklistItems.Count > 0)
                                {
                                    xamMatchingChecklistItemFieldViewV10 = lstFilteredChecklistItems[blnPrevious ? lstFilteredChecklistItems.Count - 1 : 0];
                                    break;
                                }
                            }
                        }
                    }
                }

                /* Restore order for subsequent calls to list properly */
                if (blnPrevious)
                {
                    mlstChecklistPageModelV10s.Reverse();
                }

                return xamMatchingChecklistItemFieldViewV10;
            }
            finally
            {
                // Runs on both return and exception, so the connection opened at the top or
                // reopened in the loop is disposed.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Swipe gestures only publish MessagingCenter messages, with this page as sender and the
        /// gesture's event args. Left and right use different message keys, and the subscribers
        /// decide what changes.
        /// </summary>
        private void OnXxamChecklistPage_SwipedLeft(object sender, EventArgs e)
        {
            MessagingCenter.Send<Object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETHISTORYPAGEASCURRENTPAGE", e);
        }

        private void OnXxamChecklistPage_SwipedRight(object sender, EventArgs e)
        {
            MessagingCenter.Send<Object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETMENUPAGEASCURRENTPAGE", e);
        }

        #endregion

        #region Instance Wrapper Methods


        /// <summary>
        /// Editable means visible under ChecklistItemIsVisible and not a Label item.
        /// </summary>
        public bool ChecklistItemIsEditable(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
        {
            return ChecklistItemIsVisible(pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10) && pxamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType != ChecklistItemAnswerFormatType.Label;
        }
        /// <summary>
        /// A record is visible only if its ID is a key of mdicChecklistItemFieldViewV10s, that view
        /// is not a SmartAnswer, its ItemVisible flag is set and it matches the applied search. A
        /// record whose view was never registered therefore counts as hidden rather than causing a
        /// failed lookup.
        /// </summary>
        public bool ChecklistItemIsVisible(DynamicTableRecordV10 pdicChecklistItemDynamicTableFieldV1s)
        {
            return mdicChecklistItemFieldViewV10s.ContainsKey(pdicChecklistItemDynamicTableFieldV1s["ID"].ValueString)
			    && mdicChecklistItemFieldViewV10s[pdicChecklistItemDynamicTableFieldV1s["ID"].ValueString].menumChecklistItemAnswerFormatType != ChecklistItemAnswerFormatType.SmartAnswer
                && mdicChecklistItemFieldViewV10s[pdicChecklistItemDynamicTableFieldV1s["ID"].ValueString].ItemVisible
                && ChecklistItemMatchesSearchCriteria(pdicChecklistItemDynamicTableFieldV1s);
        }
        /// <summary>
        /// Chooses the view subclass from the record's AnswerFormat string. Formats without a case
        /// here, such as SmartAnswer, get the base ChecklistItemFieldViewV10. The view is returned
        /// uninitialised, with only its value-changed event wired, so callers still call Initialize
        /// with a record, as DeepCopyChecklistItem does.
        /// </summary>
        public ChecklistItemFieldViewV10 CreateChecklistItemFieldView(DynamicTableRecordV10 pdicChecklistItemDynamicTableFieldV1s)
        {
            ChecklistItemAnswerFormatType menumChecklistItemAnswerFormatType = ChecklistItemStoreV10.GetChecklistItemAnswerFormatType(pdicChecklistItemDynamicTableFieldV1s["AnswerFormat"].ValueString);
            ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10;

            switch (menumChecklistItemAnswerFormatType)
            {
				case ChecklistItemAnswerFormatType.Label:
					xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<LabelChecklistItemViewV10>();
					break;
                case ChecklistItemAnswerFormatType.Number:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<NumberChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.Text:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<TextChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.SmartField:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<SmartFieldChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.Attachment:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<AttachmentChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.Barcode:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<BarcodeChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.Date:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<DateChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.DateTime:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<DateTimeChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.Notes:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<NotesChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.Phone:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<PhoneChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.Radio:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<RadioChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.SelectList:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<SelectListChecklistItemFieldViewV10>();
                    break;
                case ChecklistItemAnswerFormatType.Signature:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<SignatureChecklistItemFieldViewV10>();
                    break;
                default:
                    xamChecklistItemFieldViewV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemFieldViewV10>();
                    break;
            }
            // Every view created here reports value changes to this page's
            // OnChecklistItemValueChanged.
            xamChecklistItemFieldViewV10.ChecklistItemValueChangedEvent += OnChecklistItemValueChanged;
            return xamChecklistItemFieldViewV10;
        }
        /// <summary>
        /// Copies an item, and recursively its children, into new records on the given page.
        /// Returns the new item's ID, or null when the item is skipped. Each child gets the new
        /// copy's ID as parent and keeps its own TierStepNumber as step number.
        /// </summary>
        public string DeepCopyChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, ChecklistPageViewV10 pxamParentChecklistPageViewV10, string pstrParentChecklistItemID, int pintNewStepNumber, bool pblnFirstLayer = false)
        {
			DynamicTableRecordV10 sqlLoopChangedChecklistItemDynamicTableFieldV1s;
			ChecklistItemFieldViewV10 xamNewChecklistItemFieldView = null;
            string mstrOriginalChecklistItemID;

            // Children of a SmartField are copied only when they are SmartAnswers. Other
            // SmartField children are skipped unless the item is the one the copy started from
            // (pblnFirstLayer).
            if ((pxamChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10 == null || pxamChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType != ChecklistItemAnswerFormatType.SmartField || pxamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType == ChecklistItemAnswerFormatType.SmartAnswer) || pblnFirstLayer)
            {
                // A fresh ChecklistItem record receives the copy, and its Value starts empty.
                sqlLoopChangedChecklistItemDynamicTableFieldV1s = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>().NewRecord("ChecklistItem", null);
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["Value"].Initialize("", "");

                // The view type follows the source's answer format, so the copy gets the same kind
                // of field.
                xamNewChecklistItemFieldView = CreateChecklistItemFieldView(pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10);
                CopyChecklistItemFieldValues(pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10, sqlLoopChangedChecklistItemDynamicTableFieldV1s, new List<string>
                {
                    "Value",
                    "ID",
                    "Notes",
                    "DocumentIndex",
                    "IsCompleted",
                });
                // A copied SmartField starts with an empty SmartAnswer.
                if (pxamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType == ChecklistItemAnswerFormatType.SmartField)
                {
                    sqlLoopChangedChecklistItemDynamicTableFieldV1s["SmartAnswer"].ValueString = "";
                }

                // The copy starts incomplete and not rejected, with a new GUID as its ID.
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["IsCompleted"].ValueInt = 0;
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["IsRejected"].ValueInt = 0;
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["ID"].ValueString = Guid.NewGuid().ToString();
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["ParentChecklistItemID"].ValueString = pstrParentChecklistItemID;
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["StepNumber"].ValueInt = pintNewStepNumber;

                // Copies of copies point back to the first source. Example: copying A to B sets
                // B's CopiedFromChecklistItemID to A; copying B then gives the new item A again,
                // not B.
                mstrOriginalChecklistItemID = string.IsNullOrWhiteSpace(pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["CopiedFromChecklistItemID"].ValueString) ? pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["ID"].ValueString : pxamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["CopiedFromChecklistItemID"].ValueString;
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["CopiedFromChecklistItemID"].ValueString = mstrOriginalChecklistItemID;
                // Must follow the StepNumber and ParentChecklistItemID assignments above, because
                // CalculateSortSequence reads both, along with ChecklistPageID.
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["SortSequence"].ValueString = CalculateSortSequence(sqlLoopChangedChecklistItemDynamicTableFieldV1s);
                // MOBILEPROISNEW is initialised to 0 and then set to 1.
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["MOBILEPROISNEW"].Initialize(0, 0);
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["MOBILEPROISNEW"].ValueInt = 1;
                xamNewChecklistItemFieldView.Initialize(this, pxamParentChecklistPageViewV10, sqlLoopChangedChecklistItemDynamicTableFieldV1s);
                // The children are copied only after this insert. Their sort sequence looks up
                // this new ID as their parent in mdicChecklistItemFieldViewV10s.
                InsertChecklistItem(xamNewChecklistItemFieldView, pxamParentChecklistPageViewV10, false);
                // Written after Initialize and the insert, from the view's IsTemplateItem.
                sqlLoopChangedChecklistItemDynamicTableFieldV1s["SmartAnswerTemplate"].ValueInt = xamNewChecklistItemFieldView.IsTemplateItem ? 1 : 0;

                foreach (ChecklistItemFieldViewV10 pxamChildChecklistItemFieldViewV10 in pxamChecklistItemFieldViewV10.ChildChecklistItems)
                {
                    // No pblnFirstLayer is passed, so the SmartField child rule above applies to
                    // every descendant.
                    DeepCopyChecklistItem(pxamChildChecklistItemFieldViewV10, pxamParentChecklistPageViewV10, xamNewChecklistItemFieldView.ItemID, pxamChildChecklistItemFieldViewV10.TierStepNumber);
                }
            }

            return xamNewChecklistItemFieldView?.ItemID;
        }
        /// <summary>
        /// Deletes an item with all its descendants. The recursion only collects views, in
        /// post-order (children before their parent), and deletion runs once, in the outermost
        /// call, after the whole tree is gathered. Example: A with child B, which has child C,
        /// gives the list C, B, A, deleted in that order.
        /// </summary>
        public void DeepDeleteChecklistItem(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10, List<ChecklistItemFieldViewV10> plstItemsToDelete = null, bool pblnIsInitialLayer = true)
        {
            // Only the outermost call creates the list; nested calls add to the caller's list.
            if (plstItemsToDelete == null)
            {
                plstItemsToDelete = new List<ChecklistItemFieldViewV10>();
            }

            foreach (ChecklistItemFieldViewV10 pxamChildChecklistItemFieldViewV10 in pxamChecklistItemFieldViewV10.ChildChecklistItems)
            {
                DeepDeleteChecklistItem(pxamChildChecklistItemFieldViewV10, plstItemsToDelete, false);
            }

            plstItemsToDelete.Add(pxamChecklistItemFieldViewV10);

            /* To avoid list iteration issues with inserts/deletes, deletion is handled here on initial layer of recursion */
            if (pblnIsInitialLayer)
            {
                foreach (ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10ToDelete in plstItemsToDelete)
                {
                    DeleteChecklistItem(pxamChecklistItemFieldViewV10ToDelete);
                }
            }
        }
        /// <summary>
        /// Builds a sortable key "T&lt;task&gt;-P&lt;page&gt;-&lt;step path&gt;" with each number
        /// padded to three digits. Each ancestor's TierStepNumber is prefixed to the step path,
        /// nearest ancestor first. Example: task 2, page 1, step 5, under a parent with tier step 3
        /// whose own parent has tier step 1, gives "T002-P001-001.003.005".
        /// </summary>
        private string CalculateSortSequence(DynamicTableRecordV10 pdicChecklistItemDynamicTableFieldV1s)
        {
            // TaskNumber and StepNumber must have values, because .Value on a null ValueInt
            // throws. The page comes from the record's ChecklistPageID, which must be a key of
            // mdicChecklistPageViewV10s.
            int intTaskIndex = mdicIncidentTaskDynamicFieldsV10s["TaskNumber"].ValueInt.Value;
            int intPageIndex = mdicChecklistPageViewV10s[pdicChecklistItemDynamicTableFieldV1s["ChecklistPageID"].ValueString].msqlChecklistPageModelV10.mintPageNumber;
            int intStepIndex = pdicChecklistItemDynamicTableFieldV1s["StepNumber"].ValueInt.Value;
            // D3 pads to at least three digits; numbers of 1000 or more keep all their digits, so
            // the key gets longer.
            string mstrStepIndex = intStepIndex.ToString("D3");

            if (!string.IsNullOrWhiteSpace(pdicChecklistItemDynamicTableFieldV1s["ParentChecklistItemID"].ValueString))
            {
                // The parent ID must be a key of mdicChecklistItemFieldViewV10s. The walk then
                // follows ParentChecklistItemFieldViewV10 up to the root and prepends one segment
                // per ancestor. Trace for the example: "005", then "003.005", then "001.003.005".
                for (ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10 = mdicChecklistItemFieldViewV10s[pdicChecklistItemDynamicTableFieldV1s["ParentChecklistItemID"].ValueString];
                    pxamChecklistItemFieldViewV10 != null;
                    pxamChecklistItemFieldViewV10 = pxamChecklistItemFieldViewV10.ParentChecklistItemFieldViewV10)
                {
                    intStepIndex = pxamChecklistItemFieldViewV10.TierStepNumber;
                    mstrStepIndex = intStepIndex.ToString("D3") + "." + mstrStepIndex;
                }
            }
            return "T" + intTaskIndex.ToString("D3") + "-P" + intPageIndex.ToString("D3") + "-" + mstrStepIndex;
        }
        /// <summary>
        /// The save frame and save button follow IsModified. On iOS exactly one of the save and
        /// close frames is visible at a time.
        /// </summary>
        public void RefreshIsModifiedUI()
        {
            xxamFloatingSaveButtonFrame.IsVisible = IsModified;
            xxamFloatingSaveButton.IsVisible = xxamFloatingSaveButtonFrame.IsVisible;
            /* For iOS, close button appears where Save would if it is not forced due to pending changes */
            xxamFloatingCloseButtonFrame.IsVisible = (Device.RuntimePlatform == Device.iOS) && !IsModified;
        }

        /// <summary>
        /// Shows the search button while the entry differs from the text last applied, and the
        /// clear button once they match. After a clear the applied text is null and the entry is
        /// empty, which counts as different, so the search button shows.
        /// </summary>
        private void OnXxamChecklistSearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(mstrCurrentChecklistSearchText != xxamChecklistSearchEntry.Text)
            {
                xxamChecklistSearchButton.IsVisible = true;
                xxamChecklistSearchClearButton.IsVisible = false;
            }
            else
            {
                xxamChecklistSearchButton.IsVisible = false;
                xxamChecklistSearchClearButton.IsVisible = true;
            }
        }

        /// <summary>
        /// Pressing return in the entry applies its text the same way the search button does.
        /// Failures are shown in an error dialog.
        /// </summary>
        private void OnXxamChecklistSearchEntry_Completed(object sender, EventArgs e)
        {
            try
            {
                mstrCurrentChecklistSearchText = xxamChecklistSearchEntry.Text;
                ApplySearchFiltering();

                xxamChecklistSearchButton.IsVisible = false;
                xxamChecklistSearchClearButton.IsVisible = true;
            }
            catch (Exception exc)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to filter checklist", exc);
            }
        }

        private void OnXxamChecklistSearchButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                mstrCurrentChecklistSearchText = xxamChecklistSearchEntry.Text;
                ApplySearchFiltering();

                xxamChecklistSearchButton.IsVisible = false;
                xxamChecklistSearchClearButton.IsVisible = true;
            }
            catch (Exception exc)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to filter checklist", exc);
            }
        }

        /// <summary>
        /// Clearing sets the applied text to null, not to empty, and
        /// ChecklistItemMatchesSearchCriteria treats null as matching every item. Setting the entry
        /// text here also raises TextChanged.
        /// </summary>
        private void OnXxamChecklistSearchClearButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                mstrCurrentChecklistSearchText = null;
                xxamChecklistSearchEntry.Text = "";
                ApplySearchFiltering();

                xxamChecklistSearchButton.IsVisible = true;
                xxamChecklistSearchClearButton.IsVisible = false;
            }
            catch (Exception exc)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to clear checklist filtering.", exc);
            }
        }

        /// <summary>
        /// Applies mstrCurrentChecklistSearchText. Empty or whitespace text drops the SQLite
        /// condition; any other text sets the parameterised one. With a visible page, its records
        /// are reset and its first item selected, so the previous selection is replaced. With no
        /// visible page, only the condition changes.
        /// </summary>
        private void ApplySearchFiltering()
        {
            if (string.IsNullOrWhiteSpace(mstrCurrentChecklistSearchText))
            {
                mstrSQLiteChecklistSearchFilterCondition = null;
            }
            else
            {
                ConvertSearchTextToSQLiteQuery();
            }
            if(mxamVisibleChecklistPageViewV10 != null)
            {
                mxamVisibleChecklistPageViewV10.ResetVisibleRecords();
                mxamVisibleChecklistPageViewV10.SetFirstItemSelected();
            }
        }

        /// <summary>
        /// In-memory counterpart of the SQLite condition, over the same four columns. A null search
        /// matches everything. Otherwise the text must appear as a case-insensitive, culture-aware
        /// substring of one of the columns, and null columns are read as empty. Example: "pump"
        /// matches a TaskDescription of "Check Pump seal". An empty string also matches, since
        /// IndexOf finds it at 0.
        /// </summary>
        private bool ChecklistItemMatchesSearchCriteria(DynamicTableRecordV10 pdicDynamicTableRecordV10)
        {
            if(mstrCurrentChecklistSearchText != null)
            {
                if(CultureInfo.CurrentCulture.CompareInfo.IndexOf((pdicDynamicTableRecordV10["TaskDescription"].ValueString ?? ""), mstrCurrentChecklistSearchText, CompareOptions.IgnoreCase) >= 0)
                    return true;
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf((pdicDynamicTableRecordV10["Value"].ValueString ?? ""), mstrCurrentChecklistSearchText, CompareOptions.IgnoreCase) >= 0)
                    return true;
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf((pdicDynamicTableRecordV10["HelpText"].ValueString ?? ""), mstrCurrentChecklistSearchText, CompareOptions.IgnoreCase) >= 0)
                    return true;
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf((pdicDynamicTableRecordV10["CategoryCode"].ValueString ?? ""), mstrCurrentChecklistSearchText, CompareOptions.IgnoreCase) >= 0)
                    return true;
                return false;
            }
            return true;
        }

        private void ConvertSearchTextToSQLiteQuery()
        {
            mstrSQLiteChecklistSearchFilterCondition =
                "(TaskDescription like '%' || @Text1 || '%' or " +
                "Value like '%' || @Text2 || '%' or " +
                "HelpText like '%' || @Text3 || '%' or " +
                "CategoryCode like '%' || @Text4 || '%')";
        }

        #endregion
    }
}
