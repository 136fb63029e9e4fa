/*
 * Brings an open checklist's views back in line with the local SQLite store, and adds copies of
 * repeatable checklist items. RefreshPage runs the base refresh, then picks an attachment, page or
 * item refresh by entity name and afterwards restores the item selection. The page and item
 * refreshes fetch database records, compare them by ID and ModifyDate with the views cached in
 * mdicChecklistPageViewV10s and mdicChecklistItemFieldViewV10s, and then delete, insert or
 * reinitialize views to match. The "Refreshing..." busy indicator is queued only once per refresh
 * and is dequeued in a finally block. Adding a repeatable item pushes later sibling step numbers
 * and sort sequences down by one before the deep copy takes the freed slot.
 */
using System.Linq;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
	using Ralrivel.MobilePro.Core;
	using Ralrivel.MobilePro.Data;
	using Ralrivel.MobilePro.Data.DynamicTable;
	using Ralrivel.MobilePro.Data.System.ChecklistItem;
	using Ralrivel.MobilePro.Data.System.ChecklistPage;
	using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
	using Ralrivel.MobilePro.UI.Pages.CenterPage;
	using Ralrivel.MobilePro.UI.Toolkit.Checklist;
	using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
	using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageButtonView;
	using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
	using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView;
	using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView;
	using Ralrivel.MobilePro.Utilities;
	
	public partial class ChecklistPageV10 : global::Ralrivel.MobilePro.UI.Pages.CenterPage.CenterPageV10
	{
		/// <summary>
		/// Only the exact entity names "Attachments", "Checklist Page" and "Checklist Item" are
		/// matched, ignoring case. With the default "*" none of them match, so only the base
		/// refresh runs.
		/// </summary>
		public override async global::System.Threading.Tasks.Task RefreshPage(string pstrEntity = "*", bool pblnRefreshDataImmediately = true, bool pblnRefreshDirtyChecklistRecords = true)
		{
			// The base refresh finishes first. ConfigureAwait(true) resumes on the captured
			// context, so the view updates below run there.
			await base.RefreshPage(pstrEntity, pblnRefreshDataImmediately, pblnRefreshDirtyChecklistRecords).ConfigureAwait(true);
			try {
				if (pstrEntity.Equals("Attachments", global::System.StringComparison.CurrentCultureIgnoreCase))
				{
					await RefreshChecklistAttachments();
				}
				
				if (pstrEntity.Equals("Checklist Page", global::System.StringComparison.CurrentCultureIgnoreCase))
				{
					await RefreshChecklistPages();
				}
				
				if (pstrEntity.Equals("Checklist Item", global::System.StringComparison.CurrentCultureIgnoreCase))
				{
					await RefreshChecklistItems(pblnRefreshDirtyChecklistRecords);
				}
				
				// After a page or item refresh the selected item may have been deleted or rebuilt.
				// If it is still cached, its selection handler runs again. If not, the first item
				// is selected instead.
				if (pstrEntity.Equals("Checklist Page", global::System.StringComparison.CurrentCultureIgnoreCase) || pstrEntity.Equals("Checklist Item", global::System.StringComparison.CurrentCultureIgnoreCase))
				{
					if (mxamVisibleChecklistPageViewV10 is object && mxamVisibleChecklistPageViewV10.SelectedItem is object)
					{
						if (mdicChecklistItemFieldViewV10s.ContainsKey(mxamVisibleChecklistPageViewV10.SelectedItem.ItemID))
						{
							// The handler is called directly with null event arguments rather than
							// through a real selection event.
							OnXamChecklistPage_SelectionChanged(mxamVisibleChecklistPageViewV10.SelectedItem, null);
							return;
						}
						
						mxamVisibleChecklistPageViewV10.SetFirstItemSelected();
					}
					
				}
				
			} catch (global::System.Exception e) {
				// The message depends on IsModified: with unsaved changes the user is told to save
				// before reopening, otherwise only to reopen.
				if (IsModified)
				{
					ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to refresh Checklist. It is recommended to save changes, close and reopen the current checklist before continuing.", e, StatusMessageType.Generic);
				}
				else
				{
					ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to refresh Checklist. Close and reopen this checklist to see updated data.", e, StatusMessageType.Generic);
				}
			}
		}
		
		/// <summary>
		/// Fetches the pages for the incident task whose ID is in
		/// mdicIncidentTaskDynamicFieldsV10s. Views with no matching database page are deleted.
		/// Pages with a changed ModifyDate get either a new button label or a full rebuild of the
		/// button order. Pages without a view are inserted. If no page is visible yet, the first
		/// database page is shown.
		/// </summary>
		private async global::System.Threading.Tasks.Task RefreshChecklistPages()
		{
			MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
			try {
				var sqlChecklistPageStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageStoreV10>();
				sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
				var lstDatabaseChecklistPageModelV10s = sqlChecklistPageStoreV10.FetchByIncidentTaskID(sqlMobileProSqliteConnectionV10, mdicIncidentTaskDynamicFieldsV10s["ID"].ValueString);
				// The connection is released right after the fetch, so none is held open while
				// views are rebuilt. The finally block disposes the same variable, which a second
				// connection reuses further down.
				MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
				// Deletions are collected first and applied after the loop, so
				// mdicChecklistPageViewV10s is not changed by DeleteChecklistPage while it is
				// being enumerated.
				var lstDeletedChecklistPageViewV10s = new global::System.Collections.Generic.List<ChecklistPageViewV10>();
				foreach (ChecklistPageViewV10 xamChecklistPageViewV10 in mdicChecklistPageViewV10s.Values)
				{
					if (lstDatabaseChecklistPageModelV10s.Find((ChecklistPageModelV10 sqlChecklistPageModelV10) => sqlChecklistPageModelV10.mstrID == xamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID) is null)
					{
						lstDeletedChecklistPageViewV10s.Add(xamChecklistPageViewV10);
					}
				}
				
				// Shared by all three loops, so the busy indicator is queued at most once and only
				// when a page actually changes.
				bool blnPageIsBusySet = false;
				foreach (ChecklistPageViewV10 xamChecklistPageViewV10 in lstDeletedChecklistPageViewV10s)
				{
					if (!blnPageIsBusySet)
					{
						await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Refreshing...");
						blnPageIsBusySet = true;
					}
					
					DeleteChecklistPage(xamChecklistPageViewV10);
				}
				
				foreach (var sqlChecklistPageModelV10 in lstDatabaseChecklistPageModelV10s)
				{
					// A page counts as changed only when it already has a view and its ModifyDate
					// differs from the stored model.
					if (mdicChecklistPageViewV10s.ContainsKey(sqlChecklistPageModelV10.mstrID) && mdicChecklistPageViewV10s[sqlChecklistPageModelV10.mstrID].msqlChecklistPageModelV10.mdtModifyDate != sqlChecklistPageModelV10.mdtModifyDate)
					{
						if (!blnPageIsBusySet)
						{
							await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Refreshing...");
							blnPageIsBusySet = true;
						}
						
						// If the page number is unchanged, only the button label needs updating; a
						// changed number means the page has moved.
						if (mdicChecklistPageViewV10s[sqlChecklistPageModelV10.mstrID].msqlChecklistPageModelV10.mintPageNumber == sqlChecklistPageModelV10.mintPageNumber)
						{
							mdicChecklistPageButtonViewV10s[sqlChecklistPageModelV10.mstrID].UpdateButtonLabel(sqlChecklistPageModelV10);
						}
						else
						{
							// The page is moved within mlstChecklistPageModelV10s using its
							// 1-based page number. For example, a page renumbered from 3 to 1 is
							// removed from index 2 and inserted at index 0. The new number must be
							// between 1 and the list count after removal plus one, or Insert
							// throws.
							mlstChecklistPageModelV10s.RemoveAt(mlstChecklistPageModelV10s.FindIndex((ChecklistPageModelV10 sqlExistingChecklistPageModelV10) => sqlExistingChecklistPageModelV10.mstrID == sqlChecklistPageModelV10.mstrID));
							mlstChecklistPageModelV10s.Insert(sqlChecklistPageModelV10.mintPageNumber - 1, sqlChecklistPageModelV10);
							// All buttons are recreated from the reordered model list, so the
							// stack layout order and mdicChecklistPageButtonViewV10s match the new
							// page numbers.
							xxamChecklistPageButtonsStackLayout.Children.Clear();
							mdicChecklistPageButtonViewV10s.Clear();
							foreach (var sqlExistingChecklistPageModelV10 in mlstChecklistPageModelV10s)
							{
								var xamChecklistPageButtonViewV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageButtonViewV10>();
								xamChecklistPageButtonViewV10.Initialize(sqlExistingChecklistPageModelV10, this);
								xxamChecklistPageButtonsStackLayout.Children.Add(xamChecklistPageButtonViewV10);
								mdicChecklistPageButtonViewV10s.Add(sqlExistingChecklistPageModelV10.mstrID, xamChecklistPageButtonViewV10);
							}
							
							// The recreated buttons replace the old ones, so the selected style is
							// set again on the visible page's button, found by its StyleId. This
							// requires a visible page to be set.
							GetChecklistTabButton(mxamVisibleChecklistPageViewV10.StyleId).Style = global::Xamarin.Forms.Application.Current.Resources["SelectedFormTabButtonStyle"] as global::Xamarin.Forms.Style;
						}
						
						// The model is replaced only after the comparisons above, because they
						// read the old page number.
						mdicChecklistPageViewV10s[sqlChecklistPageModelV10.mstrID].msqlChecklistPageModelV10 = sqlChecklistPageModelV10;
					}
					
					if (!mdicChecklistPageViewV10s.ContainsKey(sqlChecklistPageModelV10.mstrID))
					{
						if (!blnPageIsBusySet)
						{
							await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Refreshing...");
							blnPageIsBusySet = true;
						}
						
						// If exactly one page exists before this insert, there will now be two, so
						// the page button strip and its scroll view are made visible.
						if (mdicChecklistPageViewV10s.Count == 1)
						{
							xxamChecklistPageButtonsStackLayout.IsVisible = true;
							xxamChecklistPageButtonScrollView.IsVisible = true;
						}
						
						InsertChecklistPage(sqlChecklistPageModelV10);
					}
					
				}
				
				// This covers a checklist that had no visible page, for example one that had no
				// pages before the refresh. The first page returned by the fetch is shown, but
				// only once its view exists.
				if (mxamVisibleChecklistPageViewV10 is null && lstDatabaseChecklistPageModelV10s.Count > 0 && mdicChecklistPageViewV10s.ContainsKey(lstDatabaseChecklistPageModelV10s[0].mstrID))
				{
					sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
					SetChecklistPageViewVisible(sqlMobileProSqliteConnectionV10, mdicChecklistPageViewV10s[lstDatabaseChecklistPageModelV10s[0].mstrID], true);
					MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
					RefreshIsModifiedUI();
				}
				
				// With 0 or 1 pages row 5 collapses to height 0, and row 3 collapses only when
				// there are no pages. For example, a single page gives row 5 a height of 0 and row
				// 3 an Auto height.
				xxamChecklistMainGrid.RowDefinitions[5].Height = mdicChecklistPageViewV10s.Count <= 1 ? 0 : global::Xamarin.Forms.GridLength.Auto;
				xxamChecklistMainGrid.RowDefinitions[3].Height = mdicChecklistPageViewV10s.Count == 0 ? 0 : global::Xamarin.Forms.GridLength.Auto;
			} finally {
				MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
				await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(true);
			}
		}
		
		/// <summary>
		/// Only pages whose items are loaded are fully reconciled against the database. Unloaded
		/// pages with cached modified views have just those views refetched by ID. The page-level
		/// repeatable flags and parent/child links are rebuilt once any item changes.
		/// </summary>
		private async global::System.Threading.Tasks.Task RefreshChecklistItems(bool pblnRefreshDirtyChecklistItems)
		{
			MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
			var lstDeletedChecklistItemFieldViewV10s = new global::System.Collections.Generic.List<ChecklistItemFieldViewV10>();
			bool blnPageIsBusySet = false;
			bool blnItemsChanged = false;
			try {
				// Large refreshes show the busy indicator up front: more than 150 item views, or
				// more than 3 pages with loaded items (for example 4). Smaller refreshes queue it
				// on the first change.
				if (mdicChecklistItemFieldViewV10s.Values.Count > 150 || mdicChecklistPageViewV10s.Where((global::System.Collections.Generic.KeyValuePair<string, ChecklistPageViewV10> xamChecklistPage) => xamChecklistPage.Value.mblnItemsLoaded).Count() > 3)
				{
					await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Refreshing...");
					blnPageIsBusySet = true;
				}
				
				var sqlChecklistItemStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();
				foreach (ChecklistPageViewV10 xamChecklistPageViewV10 in mdicChecklistPageViewV10s.Values)
				{
					if (xamChecklistPageViewV10.mblnItemsLoaded)
					{
						sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
						// Each page's fetch opens and disposes its own connection, so a connection
						// is never held across the view updates for that page.
						var lstDatabaseChecklistItemModelV10s = sqlChecklistItemStoreV10.FetchByChecklistPageID(sqlMobileProSqliteConnectionV10, xamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID);
						MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
						foreach (var dicChecklistItemDynamicTableFieldV10s in lstDatabaseChecklistItemModelV10s)
						{
							if (mdicChecklistItemFieldViewV10s.ContainsKey(dicChecklistItemDynamicTableFieldV10s["ID"].ValueString))
							{
								var xamExistingChecklistItemFieldViewV10 = mdicChecklistItemFieldViewV10s[dicChecklistItemDynamicTableFieldV10s["ID"].ValueString];
								// The call comes before the || so it always runs. Putting
								// blnItemsChanged first would skip the refresh once any earlier
								// item had changed.
								blnItemsChanged = RefreshChecklistItemFieldView(xamExistingChecklistItemFieldViewV10, dicChecklistItemDynamicTableFieldV10s, pblnRefreshDirtyChecklistItems, xamChecklistPageViewV10) || blnItemsChanged;
								if (blnItemsChanged && !blnPageIsBusySet)
								{
									await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Refreshing...");
									blnPageIsBusySet = true;
								}
								
							}
							else
							{
								if (!blnPageIsBusySet)
								{
									await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Refreshing...");
									blnPageIsBusySet = true;
								}
								
								// Records with no cached view are new in the database and get a
								// new item view.
								InsertChecklistItem(dicChecklistItemDynamicTableFieldV10s, null, false);
								blnItemsChanged = true;
							}
							
						}
						
						// The list is reused for each page, so it is cleared before this page's
						// missing items are collected.
						lstDeletedChecklistItemFieldViewV10s.Clear();
						foreach (var xamExistingChecklistItemFieldViewV10 in xamChecklistPageViewV10.mlstChecklistItemFieldViewV10s)
						{
							// A view missing from the database is deleted if it is not flagged as
							// new (MOBILEPROISNEW is 0) or if a dirty refresh was asked for. So an
							// unsaved new item with the flag set to 1 survives a normal refresh.
							if ((xamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["MOBILEPROISNEW"].ValueInt == 0 || pblnRefreshDirtyChecklistItems) && lstDatabaseChecklistItemModelV10s.Find((DynamicTableRecordV10 dicChecklistItemDynamicTableFieldV10s) => xamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["ID"].ValueString == dicChecklistItemDynamicTableFieldV10s["ID"].ValueString) is null)
							{
								lstDeletedChecklistItemFieldViewV10s.Add(xamExistingChecklistItemFieldViewV10);
								blnItemsChanged = true;
							}
							
						}
						
						// Deletions are applied after the loop over
						// mlstChecklistItemFieldViewV10s, so that list is not changed while it is
						// being enumerated.
						foreach (var xamChecklistItemFieldViewV10 in lstDeletedChecklistItemFieldViewV10s)
						{
							if (!blnPageIsBusySet)
							{
								await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Refreshing...");
								blnPageIsBusySet = true;
							}
							
							DeleteChecklistItem(xamChecklistItemFieldViewV10, true);
						}
						
						// Inserts, moves and deletes can change sibling order, so repeatability
						// and parent/child links are recomputed for the whole page.
						if (blnItemsChanged)
						{
							foreach (var xamChecklistItemFieldViewV10 in xamChecklistPageViewV10.mlstChecklistItemFieldViewV10s)
							{
								xamChecklistItemFieldViewV10.CalculateIsRepeatable();
							}
							
							xamChecklistPageViewV10.InitializeChecklistItemParentChildRelations();
						}
						
					}
					else if (xamChecklistPageViewV10.HasCachedModifiedRecords)
					{
						// Pages whose items are not loaded keep only their cached modified views.
						// Each one is refetched by ID: a found record refreshes the view, and a
						// missing record drops the view from the cache unless the view is flagged
						// new. This branch never queues the busy indicator.
						lstDeletedChecklistItemFieldViewV10s.Clear();
						foreach (var xamCachedModifiedChecklistItemFieldViewV10 in xamChecklistPageViewV10.mdicCachedModifiedChecklistItemFieldViewV10s.Values)
						{
							sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
							DynamicTableRecordV10 dicChecklistItemDynamicTableFieldV10s = (DynamicTableRecordV10)sqlChecklistItemStoreV10.FetchByID(sqlMobileProSqliteConnectionV10, xamCachedModifiedChecklistItemFieldViewV10.ItemID);
							MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
							if (dicChecklistItemDynamicTableFieldV10s is object)
							{
								blnItemsChanged = RefreshChecklistItemFieldView(xamCachedModifiedChecklistItemFieldViewV10, dicChecklistItemDynamicTableFieldV10s, pblnRefreshDirtyChecklistItems, xamChecklistPageViewV10) || blnItemsChanged;
								// A found record skips the removal check below.
								continue;
							}
							
							if (xamCachedModifiedChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["MOBILEPROISNEW"].ValueInt != 1)
							{
								lstDeletedChecklistItemFieldViewV10s.Add(xamCachedModifiedChecklistItemFieldViewV10);
							}
							
						}
						
						foreach (var xamCachedModifiedChecklistItemFieldViewV10 in lstDeletedChecklistItemFieldViewV10s)
						{
							// Cache entries are removed after the loop over its values, using each
							// view's ItemID as the key.
							xamChecklistPageViewV10.mdicCachedModifiedChecklistItemFieldViewV10s.Remove(xamCachedModifiedChecklistItemFieldViewV10.ItemID);
						}
						
					}
				}
				
				// A dirty refresh can replace edited records, so the visible page resets the
				// records it shows.
				if (pblnRefreshDirtyChecklistItems && mxamVisibleChecklistPageViewV10 is object)
				{
					mxamVisibleChecklistPageViewV10.ResetVisibleRecords();
				}
				
				RefreshIsModifiedUI();
			} finally {
				MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
				await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(true);
			}
		}
		
		/// <summary>
		/// Reloads attachment data for attachment and signature item views across all pages. Views
		/// with IsModified set are left untouched.
		/// </summary>
		private async global::System.Threading.Tasks.Task RefreshChecklistAttachments()
		{
			try {
				await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Refreshing...");
				foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in mdicChecklistItemFieldViewV10s.Values)
				{
					if (!xamChecklistItemFieldViewV10.IsModified)
					{
						if (xamChecklistItemFieldViewV10 is AttachmentChecklistItemFieldViewV10)
						{
							((AttachmentChecklistItemFieldViewV10)xamChecklistItemFieldViewV10).RefreshAttachmentData();
						}
						else if (xamChecklistItemFieldViewV10 is SignatureChecklistItemFieldViewV10)
						{
							((SignatureChecklistItemFieldViewV10)xamChecklistItemFieldViewV10).RefreshAttachmentData();
						}
						
					}
					
				}
				
			} finally {
				await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(true);
			}
		}
		
		/// <summary>
		/// Returns true when the view was refreshed. That happens when the ModifyDate differs, when
		/// the item is flagged new (MOBILEPROISNEW is 1), or when a dirty refresh was asked for and
		/// the view is modified or dirty; &amp;&amp; binds tighter than || here. For example, an
		/// unchanged date on a non-new, edited item refreshes only if
		/// pblnRefreshDirtyChecklistItems is true.
		/// </summary>
		private bool RefreshChecklistItemFieldView(ChecklistItemFieldViewV10 pxamExistingChecklistItemFieldViewV10, DynamicTableRecordV10 pdicChecklistItemDynamicTableFieldV10s, bool pblnRefreshDirtyChecklistItems, ChecklistPageViewV10 pxamChecklistPageViewV10)
		{
			bool blnItemsChanged = false;

			if ((pxamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["ModifyDate"].ValueDateTime != pdicChecklistItemDynamicTableFieldV10s["ModifyDate"].ValueDateTime || (pxamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["MOBILEPROISNEW"].ValueInt == 1 || pblnRefreshDirtyChecklistItems && (pxamExistingChecklistItemFieldViewV10.IsModified || pxamExistingChecklistItemFieldViewV10.IsDirty))))
			{
				blnItemsChanged = true;
				// On a normal refresh, each modified field value on the view is copied onto the
				// fetched record, and the record's deleted flag is cleared. This keeps local edits
				// when the view is rebuilt from database data.
				if (!pblnRefreshDirtyChecklistItems)
				{
					foreach (string strEntryField in pxamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10.Keys)
					{
						if (pxamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10[strEntryField].IsModified())
						{
							pdicChecklistItemDynamicTableFieldV10s[strEntryField].Value = pxamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10[strEntryField].Value;
						}
						
					}
					
					pdicChecklistItemDynamicTableFieldV10s.mblnIsDeleted = false;
				}
				
				// If the sort sequence and step number are unchanged, the item keeps its position
				// and is reinitialized in place. The page is looked up by the record's
				// ChecklistPageID, which must have a cached page view.
				if (pdicChecklistItemDynamicTableFieldV10s["SortSequence"].ValueString == pxamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["SortSequence"].ValueString && pdicChecklistItemDynamicTableFieldV10s["StepNumber"].ValueInt == pxamExistingChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["StepNumber"].ValueInt)
				{
					pxamExistingChecklistItemFieldViewV10.Initialize(this, mdicChecklistPageViewV10s[pdicChecklistItemDynamicTableFieldV10s["ChecklistPageID"].ValueString], pdicChecklistItemDynamicTableFieldV10s);
				}
				else
				{
					// Selection is read before the delete, so it can be restored on the reinserted
					// view.
					bool blnItemIsSelected = mdicChecklistPageViewV10s[pdicChecklistItemDynamicTableFieldV10s["ChecklistPageID"].ValueString].SelectedItem == pxamExistingChecklistItemFieldViewV10;
					// A changed position is applied by deleting the view, reinitializing it with
					// the new record and inserting it again.
					DeleteChecklistItem(pxamExistingChecklistItemFieldViewV10, true);
					pxamExistingChecklistItemFieldViewV10.Initialize(this, pxamChecklistPageViewV10, pdicChecklistItemDynamicTableFieldV10s);
					InsertChecklistItem(pxamExistingChecklistItemFieldViewV10, pxamChecklistPageViewV10, false);
					if (blnItemIsSelected)
					{
						pxamChecklistPageViewV10.SetSelectedItem(pxamExistingChecklistItemFieldViewV10, true);
					}
					
				}
				
			}
			
			return blnItemsChanged;
		}
		
		/// <summary>
		/// Inserts a deep copy of a repeatable item right after it, among its siblings on the same
		/// page. Later siblings under the same parent are first pushed one step down. For example,
		/// repeating the item at tier step 2, with siblings at 3 and 4, moves those to 4 and 5, and
		/// the copy takes step 3. Returns the new item's ID, or null if any step throws.
		/// </summary>
		public string AddRepeatableChecklistItem(ChecklistItemFieldViewV10 pxamRepeatableChecklistItemFieldViewV10, ChecklistPageViewV10 pxamParentChecklistPageViewV10)
		{
			string strRepeatedXamChecklistItemFieldViewV10Id = null;
			try {
				foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in mdicChecklistItemFieldViewV10s.Values)
				{
					// Siblings are items on the same page with the same parent and a higher tier
					// step; items elsewhere keep their numbers.
					if (pxamParentChecklistPageViewV10.msqlChecklistPageModelV10.mstrID.Equals(xamChecklistItemFieldViewV10.ChecklistPageID) && pxamRepeatableChecklistItemFieldViewV10.ParentChecklistItemID == xamChecklistItemFieldViewV10.ParentChecklistItemID && pxamRepeatableChecklistItemFieldViewV10.TierStepNumber < xamChecklistItemFieldViewV10.TierStepNumber)
					{
						xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["StepNumber"].ValueInt = xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["StepNumber"].ValueInt + 1;
						// The sort sequence is recalculated from the record after its StepNumber
						// increment, so these two lines must stay in this order.
						xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["SortSequence"].ValueString = CalculateSortSequence(xamChecklistItemFieldViewV10.mdicDynamicChecklistItemV10);
						xamChecklistItemFieldViewV10.CalculateStepNumber();
						// The shifted item's sort sequence is part of its descendants' position,
						// so their sort sequences and step numbers are recalculated too, to any
						// depth.
						UpdateChildSortSequences(xamChecklistItemFieldViewV10);
						CalculateChildStepNumbers(xamChecklistItemFieldViewV10);
					}
					
				}
				
				// The copy is placed at the original's tier step plus one, which the shift above
				// has just freed.
				strRepeatedXamChecklistItemFieldViewV10Id = DeepCopyChecklistItem(pxamRepeatableChecklistItemFieldViewV10, pxamParentChecklistPageViewV10, pxamRepeatableChecklistItemFieldViewV10.ParentChecklistItemID, pxamRepeatableChecklistItemFieldViewV10.TierStepNumber + 1, true);
				// The original is marked not repeatable once it has been repeated.
				pxamRepeatableChecklistItemFieldViewV10.IsRepeatable = false;
				// The new item is selected on the visible page view, which is not necessarily the
				// page passed in. Its ID must already be in mdicChecklistItemFieldViewV10s.
				mxamVisibleChecklistPageViewV10.SetSelectedItem(mdicChecklistItemFieldViewV10s[strRepeatedXamChecklistItemFieldViewV10Id], true);
				RefreshIsModifiedUI();
			} catch (global::System.Exception e) {
				ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to add repeatable item.", e, StatusMessageType.Generic);
			}
			
			return strRepeatedXamChecklistItemFieldViewV10Id;
		}
		
		/// <summary>
		/// Walks all descendants depth first, recalculating each sort sequence from its own record
		/// after its parent's has changed.
		/// </summary>
		private void UpdateChildSortSequences(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
		{
			foreach (ChecklistItemFieldViewV10 xamChildChecklistItemFieldViewV10 in pxamChecklistItemFieldViewV10.ChildChecklistItems)
			{
				xamChildChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["SortSequence"].ValueString = CalculateSortSequence(xamChildChecklistItemFieldViewV10.mdicDynamicChecklistItemV10);
				UpdateChildSortSequences(xamChildChecklistItemFieldViewV10);
			}
			
		}
		
		/// <summary>
		/// Same depth-first walk as UpdateChildSortSequences, but recalculating displayed step
		/// numbers instead.
		/// </summary>
		private void CalculateChildStepNumbers(ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10)
		{
			foreach (ChecklistItemFieldViewV10 xamChildChecklistItemFieldViewV10 in pxamChecklistItemFieldViewV10.ChildChecklistItems)
			{
				xamChildChecklistItemFieldViewV10.CalculateStepNumber();
				CalculateChildStepNumbers(xamChildChecklistItemFieldViewV10);
			}
			
		}
		
		/// <summary>
		/// Copies every field value from source to target except the field names in
		/// plstIgnoredFields. Each copied source key is looked up by name on the target record.
		/// </summary>
		private void CopyChecklistItemFieldValues(DynamicTableRecordV10 pdicSourceDynamicTableFieldV1s, DynamicTableRecordV10 pdicTargetDynamicTableFieldV10s, global::System.Collections.Generic.List<string> plstIgnoredFields)
		{
			foreach (string strEntryField in pdicSourceDynamicTableFieldV1s.Keys)
			{
				if (!plstIgnoredFields.Contains(strEntryField))
				{
					pdicTargetDynamicTableFieldV10s[strEntryField].Value = pdicSourceDynamicTableFieldV1s[strEntryField].Value;
				}
				
			}
			
		}
	}
}
