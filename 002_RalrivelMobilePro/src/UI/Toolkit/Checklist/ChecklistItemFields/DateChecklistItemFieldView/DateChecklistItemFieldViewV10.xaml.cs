/*
 * Implements a checklist item field for a nullable date, keeping a string display value and a
 * `DateTime?` bindable property in step. Assigning the string parses it into the date property.
 * The date property's change callback formats the new date and raises the item's value-changed
 * event, unless a flag suppresses it. Focusing an empty field first fills in the current time,
 * then runs the base focus handling.
 */
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomNullableDatePicker;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.DateChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
    {
        public DateChecklistItemFieldViewV10()
        {
            InitializeComponent();
        }
        public override void Initialize(ChecklistPageV10 pxamChecklistPageV10, ChecklistPageViewV10 pxamParentChecklistPageViewV1, DynamicTableRecordV10 pdicDynamicChecklistItemV1, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // The SQLite connection is not passed on; the base receives null in its place.
            base.Initialize(pxamChecklistPageV10, pxamParentChecklistPageViewV1, pdicDynamicChecklistItemV1, null);
        }
        protected override void OnXxamEntryField_Focused(object sender, FocusEventArgs e)
        {
            // Only an empty picker is prefilled, so focusing a field that already holds a date
            // leaves it unchanged.
            if (xxamDatePicker.NullableDate == null)
            {
                xxamDatePicker.NullableDate = SysUtilsV10.DateTimeNowHoursMinutes;
            }

            base.OnXxamEntryField_Focused(sender, e);
        }

        public override string DisplayValueString
        {
            get { return base.DisplayValueString; }
            set
            {
                if (String.IsNullOrWhiteSpace(value) == false)
                {
                    // `DateTime.Parse` uses the current culture and throws on non-blank text it
                    // cannot read.
                    this.DisplayValueDateTime = DateTime.Parse(value);
                }
                else
                {
                    // Clearing the date is wrapped in the flag so the change callback raises no
                    // value-changed event; the flag is reset right after.
                    this.FieldValueChangeEventIsDisabled = true;
                    this.DisplayValueDateTime = null;
                    this.FieldValueChangeEventIsDisabled = false;
                }

                // The base string is stored only after the date property has been updated from it.
                base.DisplayValueString = value;
            }
        }

        public static BindableProperty DisplayValueDateTimeBindableProperty = BindableProperty.Create(
                  nameof(DisplayValueDateTime),
                  typeof(DateTime?),
                  typeof(DateChecklistItemFieldViewV10),
                  defaultValue: null,
                  defaultBindingMode: BindingMode.TwoWay,
                  validateValue: null,
                  propertyChanged: OnDisplayValueDateTimeProperty_Changed);
        public DateTime? DisplayValueDateTime
        {
            get { return (DateTime?)GetValue(DisplayValueDateTimeBindableProperty); }
            set { SetValue(DisplayValueDateTimeBindableProperty, value); }
        }
        private static void OnDisplayValueDateTimeProperty_Changed(BindableObject pxamBindableInstance, object pobjOldValue, object pobjNewValue)
        {
            // A null date becomes an empty string; otherwise the date uses the culture's short
            // date pattern.
            string strNewValue = pobjNewValue != null ? ((DateTime)pobjNewValue).ToString("d") : "";
            if (((DateChecklistItemFieldViewV10)pxamBindableInstance).FieldValueChangeEventIsDisabled == false)
            {
                ((DateChecklistItemFieldViewV10)pxamBindableInstance).OnValueChanged(new ChecklistItemPropertyChangedEvent() { NewValue = strNewValue, FieldType = EditableChecklistFieldType.Value });
            }
        }


    }
}
