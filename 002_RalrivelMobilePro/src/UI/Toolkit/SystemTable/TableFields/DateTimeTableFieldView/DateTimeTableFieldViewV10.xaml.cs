/*
 * Shows one date or date-time cell of a table row in a label, converting between the UTC value the
 * base view reads and writes and local-time text. The label's visibility marks whether the cell
 * has a value. The setter also updates the row header when this field is the table's current sort
 * field. Tapping the label sends a page-load message built from the field's click setting.
 */
using System;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.DateTimeTableFieldView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DateTimeTableFieldViewV10 : TableFieldView.TableFieldViewV10
	{
		public DateTimeTableFieldViewV10()
		{
			InitializeComponent();
		}

		public Boolean IsValueBlank()
		{
			// A hidden label means the setter's last value fell below its cutoff, so the cell
			// counts as blank.
			return !xxamDateTimeTableFieldValueLabel.IsVisible;
		}

		protected override DateTime? DisplayValueDateTime
		{
			get
			{
				DateTime? dtmReturnValue = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;

				if (!this.IsValueBlank())
				{
					dtmReturnValue = DateTimeOffset.Parse(xxamDateTimeTableFieldValueLabel.Text).UtcDateTime;
					// The value is parsed back from the displayed local text; UtcDateTime already
					// has Utc kind, so this call leaves it unchanged.
					dtmReturnValue = dtmReturnValue.Value.ToUniversalTime();
				}

				return dtmReturnValue;
			}

			set
			{
				// A null value compares false here, which hides the label and leaves its old text
				// in place.
				xxamDateTimeTableFieldValueLabel.IsVisible = value >= new DateTime(1900, 1, 2, 00, 00, 00);
				if (value > FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1)
				{
					xxamDateTimeTableFieldValueLabel.Text = SysUtilsV10.FormatValue(value.Value.ToLocalTime(), msqlTableFieldModelV10.menmControlType == Ralrivel.MobilePro.Data.System.Field.FieldControlType.Date ? FieldDataType.Date : FieldDataType.DateTime);
				}

				// Matches against the selected sort field, or the table's default sort field when
				// none is selected.
				if (msqlTableFieldModelV10.mstrFieldName.Equals(this.mxamParentTableView.mxamSelectedTableSortFieldItemViewV10 == null ? this.mxamParentTableView.msqlTableDefModelV10.mstrDefaultSortField : this.mxamParentTableView.mxamSelectedTableSortFieldItemViewV10.msqlTableFieldModelV10.mstrFieldName, StringComparison.CurrentCultureIgnoreCase))
				{
					mxamParentTableRowViewV10.mstrRowHeaderText = value.HasValue ? value.Value.ToLocalTime().Date.ToString("d") : String.Empty;
				}
			}
		}

		private void OnXxamDateTimeTableFieldValueLabel_GestureTap(Object sender, EventArgs e)
		{
			try
			{
				// Fills parameters in the click setting from this row's record before the page
				// config is built.
				String strOnClick = mxamParentTableView.mxamParentCenterPageV10.ReplaceParameters(msqlTableFieldModelV10.mstrOnClick, mxamParentTableRowViewV10.mdicDynamicTableRecordV10);
				CenterPageConfigV10 sqlCenterPageConfig = mxamParentTableView.mxamParentCenterPageV10.InitializeCenterPageConfigFromOnClick(strOnClick);

				MessagingCenter.Send<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", sqlCenterPageConfig);
			}
			catch (Exception ex)
			{
				ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to execute the Table Field Onclick.", ex, StatusMessageType.Generic);
			}
		}
	}
}
