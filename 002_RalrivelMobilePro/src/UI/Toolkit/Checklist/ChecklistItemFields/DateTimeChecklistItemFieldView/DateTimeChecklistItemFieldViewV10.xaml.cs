/*
 * Edits a checklist field as a date picker plus a time picker and reports changes as a UTC
 * timestamp string. A stored string is split into the two bindable properties by the
 * DisplayValueString setter, with change events suppressed. When either picker changes, a shared
 * static callback rebuilds one timestamp from both properties and raises OnValueChanged. Focusing
 * the entry fills empty pickers with the current time before the base focus handling runs.
 */
using System;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.DateTimeChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateTimeChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
    {
        public DateTimeChecklistItemFieldViewV10()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Setting this property feeds a saved string into the date and time pickers without
        /// raising a change event.
        /// </summary>
        public override string DisplayValueString
        {
            get
            {
                return base.DisplayValueString;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value) == false)
                {
                    // DateTime.Parse uses the current culture and throws FormatException on a
                    // non-blank string it cannot read. Events are switched off while the date and
                    // the time are set and then restored, so neither half reports a change.
                    DateTime mydtmParsedValue = DateTime.Parse(value);
                    bool myblnFieldValueChangeEventIsDisabled = FieldValueChangeEventIsDisabled;
                    FieldValueChangeEventIsDisabled = true;
                    DisplayValueDate = mydtmParsedValue;
                    DisplayValueTime = mydtmParsedValue.TimeOfDay;
                    FieldValueChangeEventIsDisabled = myblnFieldValueChangeEventIsDisabled;
                }
                else
                {
                    // A null or blank value clears both pickers, with events off, so an empty
                    // field shows no date or time.
                    FieldValueChangeEventIsDisabled = true;
                    DisplayValueDate = null;
                    DisplayValueTime = null;
                    FieldValueChangeEventIsDisabled = false;
                }

                // The base value is stored only after both halves are set, and it keeps the
                // original string rather than a reformatted one.
                base.DisplayValueString = value;
            }
        }

        /// <summary>
        /// Opening an empty field starts both pickers at the current time to the hour and minute,
        /// rather than at a blank value.
        /// </summary>
        protected override void OnXxamEntryField_Focused(object sender, FocusEventArgs e)
        {
            if (xxamDatePicker.NullableDate == null)
            {
                xxamDatePicker.NullableDate = SysUtilsV10.DateTimeNowHoursMinutes;
            }

            if (xxamTimePicker.NullableTime == null)
            {
                xxamTimePicker.NullableTime = SysUtilsV10.DateTimeNowHoursMinutes.TimeOfDay;
            }

            base.OnXxamEntryField_Focused(sender, e);
        }

        public DateTime? DisplayValueDate
        {
            get
            {
                return (DateTime?)GetValue(DisplayValueDateBindableProperty);
            }
            set
            {
                SetValue(DisplayValueDateBindableProperty, value);
            }
        }

        /// <summary>
        /// This defaults to null and binds two-way. It shares its change callback with the time
        /// property, so either half triggers the same audit update.
        /// </summary>
        public static BindableProperty DisplayValueDateBindableProperty = BindableProperty.Create(nameof(DisplayValueDate), typeof(DateTime?), typeof(DateTimeChecklistItemFieldViewV10), null, BindingMode.TwoWay, null, OnDisplayValueProperty_Changed);

        public TimeSpan? DisplayValueTime
        {
            get
            {
                return (TimeSpan?)GetValue(DisplayValueTimeBindableProperty);
            }
            set
            {
                SetValue(DisplayValueTimeBindableProperty, value);
            }
        }

        public static BindableProperty DisplayValueTimeBindableProperty = BindableProperty.Create(nameof(DisplayValueTime), typeof(TimeSpan?), typeof(DateTimeChecklistItemFieldViewV10), null, BindingMode.TwoWay, null, OnDisplayValueProperty_Changed);


        /// <summary>
        /// The callback ignores the old value and reads both current properties. This means a
        /// change to one half still reports the full date and time.
        /// </summary>
        private static void OnDisplayValueProperty_Changed(BindableObject pxamBindableInstance, object pobjOldValue, object pobjNewValue)
        {
            DateTimeChecklistItemFieldViewV10 myxamComponentInstance = pxamBindableInstance as DateTimeChecklistItemFieldViewV10;

            // This is skipped while events are suppressed, so loading values through
            // DisplayValueString never raises a change.
            if (myxamComponentInstance != null && myxamComponentInstance.FieldValueChangeEventIsDisabled == false)
            {
                string mystrAuditValue = string.Empty;

                // A null new value sends an empty string, even if the other half still holds a
                // value.
                if (pobjNewValue != null)
                {
                    // Convert the picked data and time to UTC

                    mystrAuditValue = new DateTime(myxamComponentInstance.DisplayValueDate?.Year ?? DateTime.Now.Year, myxamComponentInstance.DisplayValueDate?.Month ?? DateTime.Now.Month, myxamComponentInstance.DisplayValueDate?.Day ?? DateTime.Now.Day, myxamComponentInstance.DisplayValueTime?.Hours ?? 0, myxamComponentInstance.DisplayValueTime?.Minutes ?? 0, 0).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                }

                // A missing date takes today's date and a missing time gives midnight. Seconds are
                // dropped, so a time of 14:37:52 becomes 14:37:00. The value, treated as local
                // time, is then formatted with .000 milliseconds and a trailing Z.
                myxamComponentInstance.OnValueChanged(new ChecklistItemPropertyChangedEvent()
                {
                    NewValue = mystrAuditValue,
                    FieldType = EditableChecklistFieldType.Value
                });
            }
        }
    }
}
