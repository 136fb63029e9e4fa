/*
 * A date-only form field view that shows an editable nullable date picker, a read-only date label
 * and a clear button, toggling them by the field's hidden and read-only state and by whether the
 * value is empty. Edits are committed through FieldValueChanged. On iOS this happens when the
 * picker loses focus, and on Android when the picker reports a new value. A committed date keeps
 * the original time only if the day is unchanged, while an empty picker or the clear button sends
 * FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1. The DisplayValueDateTime setter pushes values
 * into the controls with FieldValueChangeEventIsDisabled set, so those pushes are not reported
 * back as user edits.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomLabel;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.UI.Toolkit.CustomNullableDatePicker;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.LabelFormFieldView;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.DataTransferService;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.DateFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateFormFieldViewV10 : FormFieldViewV10
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DateFormFieldViewV10()
        {
            // The picker and button referenced below are created here, so handlers can only be
            // attached after this call.
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, the edit is committed when the picker is dismissed, not on every change
                // of the wheel.
                xxamCustomNullableDatePickerV10.Unfocused += OnXxamDatePicker_Unfocused;
                // Focus is only hooked on iOS, so seeding an empty picker with the current time
                // never happens on Android.
                xxamCustomNullableDatePickerV10.Focused += OnXxamDatePicker_Focused;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // On Android, the same commit handler is reused for every value change the picker
                // raises.
                xxamCustomNullableDatePickerV10.NullableDateValueChangedEvent += OnXxamDatePicker_Unfocused;
            }

            xxamClearDatetimeImageButton.Clicked += OnXxamClearDatetimeImageButtonClicked;
        }

        /// <summary>
        /// Event handler : OnBlankDateValueLabelFocus.
        /// </summary>
        /// <param name="sender">Sender, object.</param>
        /// <param name="args">EventArgs.</param>
        private void OnBlankDateValueLabelFocus(Object sender, EventArgs args)
        {
            // Taps on a read-only field are ignored, otherwise the picker is opened.
            if (!IsReadOnly)
                xxamCustomNullableDatePickerV10.Focus();
        }

        /// <summary>
        /// Initializes the object
        /// </summary>
        /// <param name="pxamSystemFormPage">The SystemFormPage the FormField belongs to</param>
        /// <param name="psqlFormFieldModelV10">The FormField Model</param>
        public override void Initialize(SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
        }

        /// <summary>
        /// Event handler : OnXxamDatePicker_Focused.
        /// </summary>
        /// <param name="sender">Sender, object.</param>
        /// <param name="e">EventArgs.</param>
        public void OnXxamDatePicker_Focused(object sender, EventArgs e)
        {
            // Skipped while the setter is pushing a value, so a programmatic refresh never seeds
            // the picker.
            if (!FieldValueChangeEventIsDisabled)
            {
                // Seeds an empty picker so it opens on the current date and time instead of a
                // blank.
                if (!xxamCustomNullableDatePickerV10.NullableDate.HasValue)
                    xxamCustomNullableDatePickerV10.NullableDate = SysUtilsV10.DateTimeNowHoursMinutes;
            }
        }

        /// <summary>
        /// Event handler : OnXxamDatePicker_Unfocused.
        /// </summary>
        /// <param name="sender">Sender, object.</param>
        /// <param name="args">EventArgs.</param>
        public void OnXxamDatePicker_Unfocused(Object sender, EventArgs args)
        {
            // Set by the DisplayValueDateTime setter, so values it assigns to the picker are not
            // committed back.
            if (FieldValueChangeEventIsDisabled)
                return;

            // Stays at the minimum SQL date when the picker is empty, which is the value reported
            // for a blank field.
            DateTime? datValue = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            {
                // True when the picked day equals the unmodified value's day, meaning its time of
                // day is kept.
                Boolean blnCleaningUp = false;

                if (xxamCustomNullableDatePickerV10.NullableDate != null)
                {
                    // If the Date hasn't been changed by the user, preserve the Time - otherwise default Time to zero.
                    if (UnmodifiedValueDateTime != null)
                    {
                        // For example, if the unmodified value is 14:30:15 and the same day is
                        // re-picked, 14:30:15 is kept, while picking another day gives 00:00:00.
                        if (UnmodifiedValueDateTime.Value.Date == xxamCustomNullableDatePickerV10.Date)
                            blnCleaningUp = true;
                    }

                    // Create a DateTime from the new date selected and the preserved/default Time.
                    datValue = new DateTime(xxamCustomNullableDatePickerV10.Date.Year, xxamCustomNullableDatePickerV10.Date.Month,
                        xxamCustomNullableDatePickerV10.Date.Day,
                        blnCleaningUp ? UnmodifiedValueDateTime.Value.Hour : 0,
                        blnCleaningUp ? UnmodifiedValueDateTime.Value.Minute : 0,
                        blnCleaningUp ? UnmodifiedValueDateTime.Value.Second : 0);

                    // Notify the Parent via FieldValueChanged function.
                    FieldValueChanged(Value, datValue);
                }
                else
                    FieldValueChanged(Value, datValue);
            }
        }

        /// <summary>
        /// Value DateTime.
        /// </summary>
        protected override DateTime? DisplayValueDateTime
        {
            get
            {
                {
                    Boolean blnCleaningUp = false;
                    // An empty picker reads back as null for a field with no unmodified value, but
                    // as the minimum SQL date for a field that had one.
                    DateTime? datReturn = UnmodifiedValue != null ? FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1 : default(DateTime?);

                    // If the control's date equals that of the Unmodified Form Data Date, then don't blank out the Time part
                    if (UnmodifiedValueDateTime != null)
                    {
                        // Same day-match rule as the commit handler, so reading and committing
                        // agree on the time part.
                        if (UnmodifiedValueDateTime.Value.Date == xxamCustomNullableDatePickerV10.Date)
                            blnCleaningUp = true;
                    }

                    // Built only when the picker holds a date, with the same preserved-or-zero
                    // time as a commit.
                    if (xxamCustomNullableDatePickerV10.NullableDate != null)
                        datReturn = new DateTime(xxamCustomNullableDatePickerV10.NullableDate != null ? xxamCustomNullableDatePickerV10.Date.Year : DateTime.Now.Year,
                        xxamCustomNullableDatePickerV10.NullableDate != null ? xxamCustomNullableDatePickerV10.Date.Month : DateTime.Now.Month,
                        xxamCustomNullableDatePickerV10.NullableDate != null ? xxamCustomNullableDatePickerV10.Date.Day : DateTime.Now.Day,
                        (xxamCustomNullableDatePickerV10.NullableDate != null) && blnCleaningUp ? UnmodifiedValueDateTime.Value.Hour : 0,
                        (xxamCustomNullableDatePickerV10.NullableDate != null) && blnCleaningUp ? UnmodifiedValueDateTime.Value.Minute : 0,
                        (xxamCustomNullableDatePickerV10.NullableDate != null) && blnCleaningUp ? UnmodifiedValueDateTime.Value.Second : 0);

                    return datReturn;
                }
            }

            set
            {
                // Assigning NullableDate can raise the picker's change event, so handlers are
                // muted until the end of the setter.
                FieldValueChangeEventIsDisabled = true;

                // Uses the incoming value, so the clear button appears or disappears together with
                // the new value.
                SetChildCtrlsVisibility(value);

                if (!IsValueEmpty(value))
                {
                    // Assigned only when different, avoiding a needless change notification from
                    // the picker.
                    if (xxamCustomNullableDatePickerV10.NullableDate != value.Value)
                        xxamCustomNullableDatePickerV10.NullableDate = value.Value;

                    // "d" formats with the current culture's short date pattern.
                    xxamReadOnlyDateValueLabel.Text = xxamCustomNullableDatePickerV10.Date.ToString("d");
                }
                else
                {
                    if (xxamCustomNullableDatePickerV10.NullableDate != null)
                        xxamCustomNullableDatePickerV10.NullableDate = null;

                    // Placeholder shown in read-only mode for an empty value.
                    xxamReadOnlyDateValueLabel.Text = "--/--/----";
                }

                // Re-enables commits once the controls reflect the new value.
                FieldValueChangeEventIsDisabled = false;
            }
        }

        /// <summary>
        /// Event handler : OnXxamClearDatetimeImageButtonClicked.
        /// </summary>
        /// <param name="sender">Sender, object.</param>
        /// <param name="args">EventArgs.</param>
        private void OnXxamClearDatetimeImageButtonClicked(Object sender, EventArgs args)
        {
            // The body only runs when StartUIEvent returns true, and the finally block always
            // pairs it with EndUIEvent.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    DateTime? ClearedDateTime;

                    // Check This Control is Editable
                    if (!IsReadOnly)
                    {
                        // Clearing reports the same minimum SQL date that an empty picker commits.
                        ClearedDateTime = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                        FieldValueChanged(Value, ClearedDateTime);
                    }
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        //------------------------------------------
        // Properties
        //------------------------------------------
        /// <summary>
        /// IsReadOnly property
        /// </summary>
        /// <returns>
        /// True or False
        /// </returns>
        public override Boolean IsReadOnly
        {
            set
            {
                base.IsReadOnly = value;
                // Refreshes control visibility for the current value whenever the read-only state
                // changes.
                SetChildCtrlsVisibility(ValueDateTime);
            }
        }

        //------------------------------------------
        // Private Methods
        //------------------------------------------
        /// <summary>
        /// Sets the Child Control IsReadOnly/IsHidden Visibilities
        /// </summary>
        /// <param name="pdatDateTime"></param>
        private void SetChildCtrlsVisibility(DateTime? pdatDateTime)
        {
            // Unless the field is hidden, exactly one of the picker and the read-only label is
            // visible.
            xxamCustomNullableDatePickerV10.IsVisible = !IsHidden && !IsReadOnly;
            xxamReadOnlyDateValueLabel.IsVisible = !IsHidden && IsReadOnly;
            // The clear button only shows for an editable, visible field that has a non-empty
            // value.
            xxamClearDatetimeImageButton.IsVisible = !IsValueEmpty(pdatDateTime) && !IsHidden && !IsReadOnly;
        }
    }
}
