/*
 * A checklist field view whose Initialize runs the shared base setup, then fills a bindable list
 * of choice strings from the item's semicolon-separated "AllowedValues" field.
 */
using System;

using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;

using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.RadioChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioChecklistItemFieldViewV10 : Checklist.ChecklistItemFieldView.ChecklistItemFieldViewV10
    {
        public ObservableCollection<string> PickerValues
        {
            set { SetValue(PickerValuesBindableProperty, value); }
            get { return (ObservableCollection<string>)GetValue(PickerValuesBindableProperty); }
        }

        /// <summary>
        /// The default is null, so PickerValues stays null until Initialize assigns it.
        /// </summary>
        public static BindableProperty PickerValuesBindableProperty =
        BindableProperty.Create(nameof(PickerValues), typeof(ObservableCollection<string>),
            typeof(RadioChecklistItemFieldViewV10), null, BindingMode.OneWay);

        public RadioChecklistItemFieldViewV10()
        {
            InitializeComponent();
        }

        private void OnRadioButton_Selected(object sender, EventArgs e)
        {
            return;
        }

        public override void Initialize(ChecklistPageV10 pxamChecklistPageV10,
            ChecklistPageViewV10 pxamParentChecklistPageViewV10,
            DynamicTableRecordV10 pdicDynamicChecklistItemV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            base.Initialize(pxamChecklistPageV10, pxamParentChecklistPageViewV10,
                pdicDynamicChecklistItemV10, null);

            // A new collection replaces any earlier one, so calling Initialize again does not
            // duplicate choices.
            PickerValues = new ObservableCollection<string> { };

            // The item record is read after base.Initialize, which is expected to set it, so the
            // base call must come first.
            foreach (var vstValue in mdicDynamicChecklistItemV10["AllowedValues"].ValueString.Split(';'))
            {
                // Empty or whitespace-only entries are dropped, so "Yes;No;;N/A" yields Yes, No
                // and N/A; entries are not trimmed, so " No" keeps its leading space.
                if (!string.IsNullOrWhiteSpace(vstValue))
                {
                    PickerValues.Add(vstValue);
                }
            }
        }
    }
}
