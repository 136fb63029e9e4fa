/*
 * Hosts one MProTableView inside a stack layout and passes page lifecycle events on to it.
 * LoadPage creates or reuses the table view, links it back to this page, loads the table from the
 * config's document, and then adds it to the layout. ShowPage, RefreshPage,
 * OnCenterPageTitleBarTapped and UpdateIDField all use the view without a null check, so LoadPage
 * has to run before any of them.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.SystemTablePage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SystemTablePageV10 : CenterPageV10
	{
		/// <summary>
		/// The hosted table. It is null until LoadPage runs, and every later call shares it.
		/// </summary>
		public MProTableView mxamMProTableView;
		public enum SystemTablePageType : int
		{
			Undefined = -1,
			StandAlone = 0,
			FormLookupBrowser = 1,
			TableLookupBrowser = 2,
			FormTableField = 3
		}

		public SystemTablePageV10()
		{
			InitializeComponent();

			// On devices with a home indicator, a 24-unit bottom margin keeps the layout's content
			// above the indicator.
			if (DependencyService.Get<IUtilities>().HomeIndicatorExists())
			{
				xxamSystemPageStackLayout.Margin = new Thickness(0, 0, 0, 24);
			}

			if (IsLandscapeMode())
			{
				SetupLandscapeLayout();
			}
			else
			{
				SetupPortraitLayout();
			}
		}

		public override void SetupLandscapeLayout()
		{
		}

		public override void SetupPortraitLayout()
		{
		}

		public override void ResetUI()
		{
			base.ResetUI();

			// ResetUI can run before LoadPage, when there is no table yet.
			if (mxamMProTableView != null)
			{
				mxamMProTableView.ResetUI();
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

		}

		public override List<ContextMenuItem> GetContextMenuItems()
		{
			// Adds no items of its own and returns the list held by the base class.
			base.GetContextMenuItems();

			return mlstContextMenuItems;
		}

		public override async Task LoadPage(CenterPageConfigV10 pfptLoaderPageModelV10, CenterPageV10 pfptParentCenterPageV10 = null)
		{
			await base.LoadPage(pfptLoaderPageModelV10, pfptParentCenterPageV10);

			if (mxamMProTableView == null)
			{
				mxamMProTableView = new MProTableView();
			}
			mxamMProTableView.mxamParentCenterPageV10 = this;

			await mxamMProTableView.LoadTable(pfptLoaderPageModelV10.Document, true, TABLEMODE.STANDARD, pfptLoaderPageModelV10, ROWSELECTIONMODE.SINGLE);
			// The view is added only after LoadTable finishes, so it is never shown half-loaded. A
			// repeated LoadPage leaves it in the stack once.
			if (!xxamSystemPageStackLayout.Children.Contains(mxamMProTableView))
			{
				xxamSystemPageStackLayout.Children.Add(mxamMProTableView);
			}
		}

		public override async Task RefreshPage(string pstrEntity, bool pblnRefreshDataImmediately, bool pblnLoadDirtyFormFields = true)
		{
			//Call parent method
			await base.RefreshPage(pstrEntity, pblnRefreshDataImmediately, pblnRefreshDirtyFormFields: true);

			// Reloads when the entity is either the table's own entity or appears in
			// mstrDependentEntities. IndexOf is a substring test, so "Order" also matches a
			// dependent list such as "OrderLine".
			if (pstrEntity.Equals(mxamMProTableView.msqlTableDefModelV10.mstrEntity, StringComparison.OrdinalIgnoreCase) ||
				mxamMProTableView.msqlTableDefModelV10.mstrDependentEntities.IndexOf(pstrEntity, StringComparison.OrdinalIgnoreCase) > -1)
			{
				// The loaded flag is cleared even when pblnRefreshDataImmediately is false.
				mxamMProTableView.mblnDataLoaded = false;
				if (pblnRefreshDataImmediately)
				{
					await mxamMProTableView.LoadTableData();
				}
			}
		}

		public override async Task ShowPage()
		{
			await base.ShowPage();

			// Table data is loaded again each time the page is shown.
			await mxamMProTableView.LoadTableData();
		}
		public override async Task OnCenterPageTitleBarTapped()
		{
			try
			{
				//Scroll table to the top.
				await mxamMProTableView.ScrollToTop(pblnAnimate: true);
			}
			catch (Exception loException)
			{
				// A scroll failure is shown in a dialogue and is not passed to the caller.
				ErrorLogger.ShowErrorDialogue(Utilities.ErrorSeverity.Error, "Unable to scroll to the top of the table.", loException, StatusMessageType.Generic);
			}
		}

		/// <summary>
		/// Hands the old and new ID values to the table so its rows are updated.
		/// </summary>
		public virtual async Task UpdateIDField(object pobjOldIDValue, object pobjNewIDValue, string pstrSQLTableName, string pstrColumnName, bool pblnRefreshIfSwappedFieldFound = true)
		{
			//Call the UpdateIDFieldOfRows in the MProTableView.
			await mxamMProTableView.UpdateIDFieldOfRows(pobjOldIDValue, pobjNewIDValue, pstrSQLTableName, pstrColumnName, pblnRefreshIfSwappedFieldFound);
		}
	}
}
