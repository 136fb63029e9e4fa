/*
 * A checklist field view that offers a picker built from the item's semicolon-separated
 * "AllowedValues". Initialize fills PickerValues and then copies the stored ValueString into the
 * display. It does this while the page's value-change event is switched off, then restores the
 * earlier switch state. The DisplayValueString setter drops writes until the picker list exists,
 * and OnValueChanged ignores null new values.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SelectListChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectListChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
    {
        public SelectListChecklistItemFieldViewV10()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One-way bindable list of picker options, replaced as a whole by Initialize.
        /// </summary>
        public static BindableProperty PickerValuesBindableProperty = BindableProperty.Create(nameof(PickerValues), typeof(ObservableCollection<string>), typeof(SelectListChecklistItemFieldViewV10), default(ObservableCollection<string>), defaultBindingMode: BindingMode.OneWay);
        public ObservableCollection<string> PickerValues
        {
            get
            {
                return (ObservableCollection<string>)GetValue(PickerValuesBindableProperty);
            }
            set
            {
                SetValue(PickerValuesBindableProperty, value);
            }
        }

        public override void Initialize
            (ChecklistPageV10 pxamChecklistPageV10,
             ChecklistPageViewV10 pxamParentChecklistPageViewV10,
             DynamicTableRecordV10 pdicDynamicChecklistItemV10,
             MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            base.Initialize(pxamChecklistPageV10, pxamParentChecklistPageViewV10, pdicDynamicChecklistItemV10, null);

            // The previous flag is saved so that a page which had already disabled the event keeps
            // it disabled afterwards.
            var booDisableChecklistItemValueChangeEventState = mxamChecklistPageV10.DisableChecklistItemValueChangeEvent;

            // For example "A;;B; " splits into "A", "", "B" and " "; the loop keeps only "A" and
            // "B", giving the list "", "A", "B".
            var strArrayAllowedValues = mdicDynamicChecklistItemV10["AllowedValues"].ValueString.Split(';');

            var obsStringCollection = new ObservableCollection<string>();

            // A leading empty entry gives the picker a blank choice for items with no value yet.
            obsStringCollection.Add("");

            foreach (var strAllowedValue in strArrayAllowedValues)
            {
                if (!string.IsNullOrWhiteSpace(strAllowedValue))
                {
                    obsStringCollection.Add(strAllowedValue);
                }
            }

            // This must come before DisplayValueString is assigned, because the setter discards
            // values while PickerValues is null.
            PickerValues = obsStringCollection;

            // Seeding the display from the stored value should not be reported as a user change.
            mxamChecklistPageV10.DisableChecklistItemValueChangeEvent = true;

            DisplayValueString = "";

            DisplayValueString = ValueString;

            mxamChecklistPageV10.DisableChecklistItemValueChangeEvent = booDisableChecklistItemValueChangeEventState;
        }

        public override void OnValueChanged(ChecklistItemPropertyChangedEvent e)
        {
            // Null values stop here and never reach the base handling.
            if (e.NewValue == null)
            {
                return;
            }

            base.OnValueChanged(e);
        }

        protected override void OnXxamEntryField_Focused(object sender, FocusEventArgs e)
        {
            base.OnXxamEntryField_Focused(sender, e);
        }

        public override string DisplayValueString
        {
            get
            {
                return base.DisplayValueString;
            }
            set
            {
                // A null value, or any value set before the picker list exists, is silently
                // ignored.
                if (GetValue(PickerValuesBindableProperty) != null && value != null)
                {
                    base.DisplayValueString = value;
                }
            }
        }
    }
}
