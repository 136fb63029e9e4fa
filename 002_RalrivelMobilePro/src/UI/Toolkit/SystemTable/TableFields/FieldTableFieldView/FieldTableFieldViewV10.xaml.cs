/*
 * A table cell that shows one field value in a label and reads it back as a string, an int or a
 * double, overriding the base field view's display accessors. Each setter formats the value by the
 * field's data type with SysUtilsV10.FormatValue and writes it to the label. If this field is the
 * parent table's current sort field, the setter also copies the label text into the row header.
 * Each getter parses the label text and returns null only when the value is null and the label is
 * empty.
 */
using System;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView;
using Xamarin.Forms;
using SignaturePad.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.FieldTableFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldTableFieldViewV10 : TableFieldViewV10
    {
        public FieldTableFieldViewV10()
        {
            InitializeComponent();
        }

        protected override string DisplayValueString
        {
            // For a temporary integer primary key the label carries a "NEW " prefix, which is cut
            // off here: "NEW 7" gives "7".
            get { return IsValueNull() && string.IsNullOrEmpty(xxamFieldTableFieldViewValueLabel.Text) ? null : mblnIsTemporaryIntegerPrimaryKey ? xxamFieldTableFieldViewValueLabel.Text.Substring("NEW ".Length) : xxamFieldTableFieldViewValueLabel.Text; }
            set
            {
                xxamFieldTableFieldViewValueLabel.Text = value == null ? string.Empty : SysUtilsV10.FormatValue(value, msqlTableFieldModelV10.menmDataType);

                // The sort field is the selected sort item's field, or the table's default sort
                // field when none is selected, and names match ignoring case. The row header
                // therefore follows whichever field the rows are sorted by.
                if (msqlTableFieldModelV10.mstrFieldName.Equals(mxamParentTableView.mxamSelectedTableSortFieldItemViewV10 == null ? mxamParentTableView.msqlTableDefModelV10.mstrDefaultSortField : mxamParentTableView.mxamSelectedTableSortFieldItemViewV10.msqlTableFieldModelV10.mstrFieldName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    mxamParentTableRowViewV10.mstrRowHeaderText = xxamFieldTableFieldViewValueLabel.Text;
                }
            }
        }

        protected override int? DisplayValueInt
        {
            // The label text must parse as an int. A temporary key "NEW 12" gives 12, and any
            // formatting that adds separators would make int.Parse throw.
            get { return IsValueNull() && string.IsNullOrEmpty(xxamFieldTableFieldViewValueLabel.Text) ? (int?)null : mblnIsTemporaryIntegerPrimaryKey ? int.Parse(xxamFieldTableFieldViewValueLabel.Text.Substring("NEW ".Length)) : int.Parse(xxamFieldTableFieldViewValueLabel.Text); }
            set
            {
                if (mblnIsTemporaryIntegerPrimaryKey)
                {
                    // Temporary keys skip FormatValue. Convert.ToInt32 turns a null value into 0,
                    // so the label shows "NEW 0".
                    xxamFieldTableFieldViewValueLabel.Text = "NEW " + Convert.ToInt32(value).ToString();
                }
                else
                {
                    xxamFieldTableFieldViewValueLabel.Text = !value.HasValue ? string.Empty : SysUtilsV10.FormatValue(value, msqlTableFieldModelV10.menmDataType);
                }

                if (msqlTableFieldModelV10.mstrFieldName.Equals(mxamParentTableView.mxamSelectedTableSortFieldItemViewV10 == null ? mxamParentTableView.msqlTableDefModelV10.mstrDefaultSortField : mxamParentTableView.mxamSelectedTableSortFieldItemViewV10.msqlTableFieldModelV10.mstrFieldName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    mxamParentTableRowViewV10.mstrRowHeaderText = xxamFieldTableFieldViewValueLabel.Text;
                }
            }
        }

        protected override double? DisplayValueDouble
        {
            // When the value is not null but the label is empty, this returns 0. Otherwise the
            // label is parsed with the current culture.
            get { return IsValueNull() && string.IsNullOrEmpty(xxamFieldTableFieldViewValueLabel.Text) ? (double?)null : string.IsNullOrEmpty(xxamFieldTableFieldViewValueLabel.Text) ? 0 : double.Parse(xxamFieldTableFieldViewValueLabel.Text); }
            set
            {
                xxamFieldTableFieldViewValueLabel.Text = !value.HasValue ? string.Empty : SysUtilsV10.FormatValue(value, msqlTableFieldModelV10.menmDataType);

                if (msqlTableFieldModelV10.mstrFieldName.Equals(mxamParentTableView.mxamSelectedTableSortFieldItemViewV10 == null ? mxamParentTableView.msqlTableDefModelV10.mstrDefaultSortField : mxamParentTableView.mxamSelectedTableSortFieldItemViewV10.msqlTableFieldModelV10.mstrFieldName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    mxamParentTableRowViewV10.mstrRowHeaderText = xxamFieldTableFieldViewValueLabel.Text;
                }
            }
        }
    }
}
