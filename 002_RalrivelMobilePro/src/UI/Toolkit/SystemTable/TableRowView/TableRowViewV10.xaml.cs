/*
 * Shows one record as a table row: it builds a field view for each table field model, picks the
 * widget type from the field's control type, and keeps every field view in a name-keyed
 * dictionary. LoadTableRowWorkflowToolbar works out a detail form config for the row's record and
 * reuses or builds a SystemFormPage in the static MProTableView.DetailSystemForms cache, which all
 * rows share and which is keyed by form document. It then makes the row's workflow buttons match
 * that form's buttons. LoadTableRowView must run first, because it sets mxamMProTableView, which
 * the toolbar and tap handling both use.
 */
using Acr.UserDialogs;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Data.System.TableField;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Pages.SystemTablePage;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.CheckboxTableFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.ColorTableFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.DateTimeTableFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.FieldTableFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.HyperLinkTableFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.ImageTableFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Workflow.WorkflowActionButtonView;
using Ralrivel.MobilePro.Utilities;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableRowView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TableRowViewV10 : ContentView
	{
		/// <summary>
		/// Keys are field names matched case-insensitively; hidden fields are stored too, and a
		/// repeated field name makes Add throw, which surfaces as the wrapped MobileProException.
		/// </summary>
		public Dictionary<string, TableFieldViewV10> mdicTableFieldViewV10s = new Dictionary<string, TableFieldViewV10>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Not assigned here; it must be set before LoadTableRowWorkflowToolbar, which passes it to
		/// GenerateCenterPageConfigFromTableRow.
		/// </summary>
		public DynamicTableRecordV10 mdicDynamicTableRecordV10;
		public MProTableView mxamMProTableView;
		/// <summary>
		/// Set only when the generated config is a FORM with a non-empty Document;
		/// RefreshDetailFormData reads its Document as the cache key.
		/// </summary>
		public CenterPageConfigV10 mfptDetailFormCenterPageConfigV10;
		public string mstrRowHeaderText;

		public TableRowViewV10()
		{
			InitializeComponent();
		}

		public void LoadTableRowView(MProTableView pxamTableView, List<TableFieldModelV10> plstTableFieldModelV10, List<MobileDBSchemaColumnModelV10> plstMobileDBSchemaColumnModelV10, ROWSELECTIONMODE penmRowSelectionMode = ROWSELECTIONMODE.SINGLE)
		{
			try
			{
				this.mxamMProTableView = pxamTableView;

				// Multi-select shows the checkbox and fixes the first grid column at 32 units;
				// single mode leaves the XAML layout unchanged.
				if (penmRowSelectionMode.Equals(ROWSELECTIONMODE.MULTI))
				{
					this.xxamCheckbox.IsVisible = true;
					this.xxamTableRowGrid.ColumnDefinitions[0].Width = new GridLength(32);
				}

				foreach (TableFieldModelV10 sqlTableFieldModelV10 in plstTableFieldModelV10)
				{
					TableFieldViewV10 xamTableFieldView;

					switch (sqlTableFieldModelV10.menmControlType)
					{
						case FieldControlType.Date:
						case FieldControlType.DateTime:
							xamTableFieldView = MobileProVersionFactory.CreateVersionedObject<DateTimeTableFieldViewV10>();
							break;
						case FieldControlType.CheckBox:
							xamTableFieldView = MobileProVersionFactory.CreateVersionedObject<CheckboxTableFieldViewV10>();
							break;
						case FieldControlType.Hyperlink:
							xamTableFieldView = MobileProVersionFactory.CreateVersionedObject<HyperLinkTableFieldViewV10>();
							break;
						case FieldControlType.Image:
							xamTableFieldView = MobileProVersionFactory.CreateVersionedObject<ImageTableFieldViewV10>();
							break;
						case FieldControlType.Color:
							xamTableFieldView = MobileProVersionFactory.CreateVersionedObject<ColorTableFieldViewV10>();
							break;
						// Every control type not listed above falls back to the plain field view.
						default:
							xamTableFieldView = MobileProVersionFactory.CreateVersionedObject<FieldTableFieldViewV10>();
							break;
					}
					// Schema columns are matched by upper-cased name; Find returns the first
					// match, or null if no column matches, and that value is passed to Initialize.
					xamTableFieldView.Initialize(sqlTableFieldModelV10, plstMobileDBSchemaColumnModelV10.Find(lsqlMobileDBSchemaColumnModelV10 => lsqlMobileDBSchemaColumnModelV10.mstrColumnName.ToUpper() == sqlTableFieldModelV10.mstrFieldName.ToUpper()), this, pxamTableView);

					this.mdicTableFieldViewV10s.Add(sqlTableFieldModelV10.mstrFieldName, xamTableFieldView);

					// Hidden fields stay in the dictionary but get no place in the layout.
					if (!sqlTableFieldModelV10.mblnHidden)
					{
						this.xxamFieldsStackLayout.Children.Add(xamTableFieldView);
					}
				}
			}
			catch (Exception e)
			{
				throw new MobileProException("Error trying to load table row.", e, StatusMessageType.Sqlite);
			}
		}

		public async Task LoadTableRowWorkflowToolbar()
		{
			MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

			try
			{
				FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();

				// The connection is needed only to generate the config and is disposed straight
				// after, before any await; the catch and finally blocks call Dispose again so it
				// is also released when generation throws.
				sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

				CenterPageConfigV10 fptDetailFormCenterPageConfigV10 = this.mxamMProTableView.GenerateCenterPageConfigFromTableRow(sqlMobileProSqliteConnectionV10, this.mdicDynamicTableRecordV10);

				MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

				// A null config, an empty document or a non-FORM type skips the whole toolbar
				// update, so any existing buttons stay as they are.
				if (fptDetailFormCenterPageConfigV10 != null && !String.IsNullOrEmpty(fptDetailFormCenterPageConfigV10.Document) && fptDetailFormCenterPageConfigV10.Type == CenterPageType.FORM)
				{
					fptDetailFormCenterPageConfigV10.Mode = MODE.TABLEROW;
					string strDetailForm = fptDetailFormCenterPageConfigV10.Document;
					this.mfptDetailFormCenterPageConfigV10 = fptDetailFormCenterPageConfigV10;

					// The first row to use a form document builds and loads the shared page with
					// itself; later rows only reload that page's data for their own record.
					if (!MProTableView.DetailSystemForms.ContainsKey(strDetailForm))
					{
						SystemFormPage xamDetailSystemFramePage = new SystemFormPage();

						await xamDetailSystemFramePage.LoadPage(fptDetailFormCenterPageConfigV10, this);

						MProTableView.DetailSystemForms.Add(strDetailForm, xamDetailSystemFramePage);
					}
					else
					{
						await this.RefreshDetailFormData();
					}

					SystemFormPage xamDetailSystemFormPage = MProTableView.DetailSystemForms[strDetailForm];
					// Each button is identified by action ID joined with status code, and the
					// existing and new key lists are compared with Except. Example: existing {A1,
					// B1} and new {B1, C2} give remove {A1} and add {C2}, so the B1 button is left
					// in place.
					List<string> lstExistingWorkflowActionButtonIDStatus = new List<string>();
					List<string> lstNewWorkflowActionButtonIDStatus = new List<string>();

					foreach (View xamView in this.xxamWorkflowActionFlexLayout.Children)
					{
						// Assumes every child of the flex layout is a workflow button; any other
						// child throws InvalidCastException, which is wrapped below.
						WorkflowActionButtonViewV10 xamWorkflowActionButtonViewV10 = (WorkflowActionButtonViewV10)xamView;
						lstExistingWorkflowActionButtonIDStatus.Add(xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrWorkFlowActionID + xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrStatusCode);
					}

					foreach (WorkflowActionButtonViewV10 xamWorkflowActionButtonViewV10 in xamDetailSystemFormPage.mlstWorkflowActionButtonViewV10)
					{
						lstNewWorkflowActionButtonIDStatus.Add(xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrWorkFlowActionID + xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrStatusCode);
					}

					List<string> lstWFActionBtnIDStatusToRemove = lstExistingWorkflowActionButtonIDStatus.Except(lstNewWorkflowActionButtonIDStatus).ToList();
					List<string> lstWFActionBtnIDStatusToAdd = lstNewWorkflowActionButtonIDStatus.Except(lstExistingWorkflowActionButtonIDStatus).ToList();

					// Walking backwards keeps RemoveAt from shifting the indices not yet visited.
					for (int i = this.xxamWorkflowActionFlexLayout.Children.Count - 1; i >= 0; i--)
					{
						WorkflowActionButtonViewV10 xamWorkflowActionButtonViewV10 = (WorkflowActionButtonViewV10)this.xxamWorkflowActionFlexLayout.Children[i];

						if (lstWFActionBtnIDStatusToRemove.Contains(xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrWorkFlowActionID + xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrStatusCode))
						{
							Console.WriteLine("### Removed " + ((WorkflowActionButtonViewV10)this.xxamWorkflowActionFlexLayout.Children[i]).mfptWorkflowActionModelV10.mstrDisplayText);
							this.xxamWorkflowActionFlexLayout.Children.RemoveAt(i);
						}
					}

					// On Android in TABLEFORMFIELD mode, a 5 ms pause comes between the removals
					// and the additions, but only when something will be added.
					if (Device.RuntimePlatform == "Android" && this.mxamMProTableView.menmTableMode == TABLEMODE.TABLEFORMFIELD)
					{
						if (lstWFActionBtnIDStatusToAdd.Count > 0)
						{
							await Task.Delay(5);
						}
					}

					// The button instances held by the shared form page are added themselves, in
					// the page's order, after the buttons that were kept.
					foreach (WorkflowActionButtonViewV10 xamWorkflowActionButtonViewV10 in xamDetailSystemFormPage.mlstWorkflowActionButtonViewV10)
					{
						if (lstWFActionBtnIDStatusToAdd.Contains(xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrWorkFlowActionID + xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrStatusCode))
						{
							Console.WriteLine("### Added " + xamWorkflowActionButtonViewV10.mfptWorkflowActionModelV10.mstrDisplayText);
							this.xxamWorkflowActionFlexLayout.Children.Add(xamWorkflowActionButtonViewV10);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Releases the connection before the error is wrapped with a Generic status and
				// rethrown.
				MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
				throw new MobileProException("Error Loading Workflow Toolbar.", e, StatusMessageType.Generic);
			}
			finally
			{
				MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
			}
		}

		/// <summary>
		/// Needs mfptDetailFormCenterPageConfigV10 to be set and its page cached, which only
		/// LoadTableRowWorkflowToolbar does; without them the dictionary lookup or Document access
		/// fails.
		/// </summary>
		public async Task RefreshDetailFormData()
		{
			await MProTableView.DetailSystemForms[this.mfptDetailFormCenterPageConfigV10.Document].LoadPageData(this.mfptDetailFormCenterPageConfigV10, this);
		}

		/// <summary>
		/// Sends each tap to exactly one table-view handler: multi-select mode takes priority, then
		/// lookup-field tables, then the general row handler.
		/// </summary>
		private void OnXxamTableRowGrid_Tapped(object sender, EventArgs e)
		{
			if (this.mxamMProTableView.menmRowSelectionMode == ROWSELECTIONMODE.MULTI)
			{
				this.mxamMProTableView.OnXxamTableRowMultiSelectGrid_Tapped(this);
				return;
			}
			else
			{
				if (this.mxamMProTableView.menmTableMode == TABLEMODE.LOOKUPFORMFIELD)
				{
					this.mxamMProTableView.OnXxamLookupTableRowGrid_Tapped(this);
					return;
				}

				this.mxamMProTableView.OnXxamTableRowGrid_Tapped(this);
			}
		}
	}
}
