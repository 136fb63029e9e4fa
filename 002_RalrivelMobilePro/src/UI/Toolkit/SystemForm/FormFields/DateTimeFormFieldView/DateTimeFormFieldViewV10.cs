/*
 * A form field that edits a nullable date and time, using one combined picker on iOS and separate
 * date and time pickers on Android. The constructor wires platform-specific handlers, and each one
 * reports the picker contents through FieldValueChanged unless FieldValueChangeEventIsDisabled is
 * set. The DisplayValueDateTime getter builds a minute-precision value from the pickers. Its
 * setter pushes a value back into the pickers and the read-only labels with reporting suspended,
 * so programmatic updates do not echo back as edits. Initialize attaches a display-change handler,
 * and the page's Appearing and Disappearing events then attach and detach it, so the stack
 * layout's orientation is recalculated after rotations.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.DateTimeFormFieldView {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DateTimeFormFieldViewV10 : global::Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10 {
        
        /// <summary>
        /// On iOS only the combined picker is used and it reports when it loses focus. On Android
        /// the separate pickers report on every value change and the combined picker is disabled.
        /// On any other platform neither branch runs and only the clear button is wired.
        /// </summary>
        public DateTimeFormFieldViewV10() {
            this.InitializeComponent();
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                xxamCustomNullableDateTimePickerV10.Unfocused += OnXxamDateTimePicker_Unfocused;
                xxamCustomNullableDateTimePickerV10.Focused += OnXxamDateTimePicker_Focused;
                xxamCustomNullableDatePickerV10.IsEnabled = false;
                xxamCustomNullableTimePickerV10.IsEnabled = false;
            }
            else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                xxamCustomNullableDatePickerV10.NullableDateValueChangedEvent += OnXxamDatePicker_Unfocused;
                xxamCustomNullableTimePickerV10.NullableTimeValueChangedEvent += OnXxamTimePicker_Unfocused;
                xxamCustomNullableDateTimePickerV10.IsEnabled = false;
            }
            xxamClearDatetimeImageButton.Clicked += OnXxamClearDatetimeImageButtonClicked;
        }
        
        /// <summary>
        /// Subscribed on Android to the time picker's value-changed event. It passes Value and a
        /// freshly built DisplayValueDateTime, and stays silent while the setter is writing to the
        /// pickers.
        /// </summary>
        public void OnXxamTimePicker_Unfocused(object sender, System.EventArgs e)
        {
            if (!FieldValueChangeEventIsDisabled)  
            {
                FieldValueChanged(Value, DisplayValueDateTime);
            }
        }
        
        /// <summary>
        /// Seeds an empty date picker with the current local time truncated to the minute, so the
        /// picker opens on now. For example, focusing at 14:37:52 sets today at 14:37:00 and a time
        /// of 14:37. The time picker is filled too, so the getter sees both parts.
        /// </summary>
        public void OnXxamDatePicker_Focused(object sender, System.EventArgs e)
        {
            if (!FieldValueChangeEventIsDisabled)  
            {
                if (xxamCustomNullableDatePickerV10.NullableDate == null)
                {
                    xxamCustomNullableDatePickerV10.NullableDate = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, 0);
                    xxamCustomNullableTimePickerV10.NullableTime = new System.TimeSpan(System.DateTime.Now.Hour, System.DateTime.Now.Minute, 0);
                }
            }
        }
        
        /// <summary>
        /// The same seeding as the date picker, applied to the single iOS picker.
        /// </summary>
        public void OnXxamDateTimePicker_Focused(object sender, System.EventArgs e)
        {
            if (!FieldValueChangeEventIsDisabled)  
            {
                if (xxamCustomNullableDateTimePickerV10.NullableDateTime == null)
                {
                    xxamCustomNullableDateTimePickerV10.NullableDateTime = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, 0);
                }
            }
        }
        
        /// <summary>
        /// Tests the date picker's null state, not the time picker's, and seeds both pickers
        /// together as on date focus.
        /// </summary>
        public void OnXxamTimePicker_Focused(object sender, System.EventArgs e)
        {
            if (!FieldValueChangeEventIsDisabled)  
            {
                if (xxamCustomNullableDatePickerV10.NullableDate == null)
                {
                    xxamCustomNullableDatePickerV10.NullableDate = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, 0);
                    xxamCustomNullableTimePickerV10.NullableTime = new System.TimeSpan(System.DateTime.Now.Hour, System.DateTime.Now.Minute, 0);
                }
            }
        }
        
        /// <summary>
        /// Subscribed on Android to the date picker's value-changed event rather than to a focus
        /// change.
        /// </summary>
        public void OnXxamDatePicker_Unfocused(object sender, System.EventArgs e)
        {
            if (!FieldValueChangeEventIsDisabled)  
            {
                FieldValueChanged(Value, DisplayValueDateTime);
            }
        }
        
        /// <summary>
        /// Subscribed on iOS, so the value is reported once the combined picker closes.
        /// </summary>
        public void OnXxamDateTimePicker_Unfocused(object sender, System.EventArgs e)
        {
            if (!FieldValueChangeEventIsDisabled)  
            {
                FieldValueChanged(Value, DisplayValueDateTime);
            }
        }
        
        /// <summary>
        /// Moves focus from the blank placeholder to the real picker, but only when the field is
        /// editable.
        /// </summary>
        private void OnBlankDateValueLabelFocus(object sender, System.EventArgs args)
        {
            if (!IsReadOnly)
            {
                xxamCustomNullableDatePickerV10.Focus();
            }
        }
        
        private void OnBlankTimeValueLabelFocus(object sender, System.EventArgs args)
        {
            if (!IsReadOnly)
            {
                xxamCustomNullableTimePickerV10.Focus();
            }
        }
        
        public override void Initialize(Ralrivel.MobilePro.UI.Pages.SystemFormPage.SystemFormPage pxamSystemFormPage, Ralrivel.MobilePro.Data.System.FormField.FormFieldModelV10 psqlFormFieldModelV10)
        {
            // Base initialization runs first so IsReadOnly and the stored values are available to
            // the steps below.
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
            // Called directly so the display handler is attached now, without waiting for the next
            // Appearing event.
            OnSystemFormPageAppearing(pxamSystemFormPage, System.EventArgs.Empty);
            pxamSystemFormPage.Appearing += OnSystemFormPageAppearing;
            pxamSystemFormPage.Disappearing += OnSystemFormPageDisappearing;
            // Sets the starting orientation. Later changes come through the display-change
            // subscription.
            SetDateTimePickerValueStackLayoutOrientation();
        }
        
        /// <summary>
        /// While the form page is shown, orientation is checked again on each display change, such
        /// as a rotation.
        /// </summary>
        private void OnSystemFormPageAppearing(object sender, System.EventArgs e)
        {
            // Removing before adding keeps a single subscription when Appearing fires repeatedly,
            // because removing an absent handler does nothing.
            Xamarin.Essentials.DeviceDisplay.MainDisplayInfoChanged -= SetDateTimePickerValueStackLayoutOrientation;
            Xamarin.Essentials.DeviceDisplay.MainDisplayInfoChanged += SetDateTimePickerValueStackLayoutOrientation;
        }
        
        private void OnSystemFormPageDisappearing(object sender, System.EventArgs e)
        {
            // The display event is static, so leaving the handler attached would keep this view
            // reachable and relaying it out while off-screen.
            Xamarin.Essentials.DeviceDisplay.MainDisplayInfoChanged -= SetDateTimePickerValueStackLayoutOrientation;
        }
        
        protected override System.DateTime? DisplayValueDateTime 
        {
            get 
            {
                // Fallback when the pickers are empty. A field whose unmodified value was null
                // stays null. Otherwise it reports the MIN_SQLDATETIME_1900_1_1 constant, the same
                // value the clear button sends.
                System.DateTime? datDateTime = UnmodifiedValue == null ? (System.DateTime?)null : Ralrivel.DataTransferService.FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    if (xxamCustomNullableDateTimePickerV10.NullableDateTime != null)  
                    {
                        // Rebuilt with seconds set to zero, so a picked value is always at minute
                        // precision.
                        datDateTime = new System.DateTime(xxamCustomNullableDateTimePickerV10.DateTime.Year, xxamCustomNullableDateTimePickerV10.DateTime.Month, xxamCustomNullableDateTimePickerV10.DateTime.Day, xxamCustomNullableDateTimePickerV10.DateTime.Hour, xxamCustomNullableDateTimePickerV10.DateTime.Minute, 0);
                    }
                }
                else
                {
                    // If only one picker is filled, the missing part comes from the current time.
                    // An empty date with a time of 09:15 gives today at 09:15:00. A set date with
                    // an empty time gives that date at the current hour and minute.
                    if (xxamCustomNullableDatePickerV10.NullableDate != null || xxamCustomNullableTimePickerV10.NullableTime != null)
                    {
                        datDateTime = new System.DateTime( 
                            xxamCustomNullableDatePickerV10.NullableDate == null ? System.DateTime.Now.Year : xxamCustomNullableDatePickerV10.Date.Year, 
                            xxamCustomNullableDatePickerV10.NullableDate == null ? System.DateTime.Now.Month : xxamCustomNullableDatePickerV10.Date.Month,
                            xxamCustomNullableDatePickerV10.NullableDate == null ? System.DateTime.Now.Day : xxamCustomNullableDatePickerV10.Date.Day,
                            xxamCustomNullableTimePickerV10.NullableTime == null ? System.DateTime.Now.Hour : xxamCustomNullableTimePickerV10.Time.Hours,
                            xxamCustomNullableTimePickerV10.NullableTime == null ? System.DateTime.Now.Minute : xxamCustomNullableTimePickerV10.Time.Minutes, 0
                        );
                    }
                }
                return datDateTime;
            }
            set
            {
                // Assigning the pickers below raises their change events on Android. This flag
                // keeps those handlers from reporting the write as a user edit, and it is cleared
                // again at the end.
                FieldValueChangeEventIsDisabled = true;
                // Uses the incoming value, so the clear button appears only when the new value is
                // non-empty.
                SetChildCtrlsVisibility(value);
                if (!IsValueEmpty(value))
                {
                    // Assigns only when the value differs, which avoids change notifications for a
                    // value already shown. The time picker is filled on every platform because the
                    // time label below reads from it.
                    if (xxamCustomNullableTimePickerV10.NullableTime != value.Value.TimeOfDay)  
                    {
                        xxamCustomNullableTimePickerV10.NullableTime = value.Value.TimeOfDay;
                    }
                    
                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    {
                        if (xxamCustomNullableDateTimePickerV10.NullableDateTime != value.Value)  
                        {
                            xxamCustomNullableDateTimePickerV10.NullableDateTime = value.Value;
                        }

                        // Uses the standard "d" short-date format, so the label follows the
                        // current culture.
                        xxamReadOnlyDateValueLabel0.Text = xxamCustomNullableDateTimePickerV10.NullableDateTime.Value.ToString("d");
                    }
                    else 
                    {
                        if (xxamCustomNullableDatePickerV10.NullableDate != value.Value)  
                        {
                            xxamCustomNullableDatePickerV10.NullableDate = value.Value;
                        }

                        xxamReadOnlyDateValueLabel0.Text = xxamCustomNullableDatePickerV10.NullableDate.Value.ToString("d");
                    }

                    // Formats as zero-padded hours and minutes, e.g. 9:05 becomes "09:05".
                    xxamReadOnlyTimeValueLabel0.Text = xxamCustomNullableTimePickerV10.NullableTime.Value.Hours.ToString("00") + ":" + xxamCustomNullableTimePickerV10.Time.Minutes.ToString("00");
                }
                else
                {
                    // Empty values clear whichever pickers the platform uses and show dash
                    // placeholders in the read-only labels.
                    if (xxamCustomNullableTimePickerV10.NullableTime != null)  
                    {
                        xxamCustomNullableTimePickerV10.NullableTime = null;
                    }

                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                    {
                        if (xxamCustomNullableDateTimePickerV10.NullableDateTime != null)  
                        {
                            xxamCustomNullableDateTimePickerV10.NullableDateTime = null;
                        }
                    }
                    else
                    {
                        if (xxamCustomNullableDatePickerV10.NullableDate != null)  
                        {
                            xxamCustomNullableDatePickerV10.NullableDate = null;
                        }
                    }
                    
                    xxamReadOnlyDateValueLabel0.Text = "--/--/----";
                    xxamReadOnlyTimeValueLabel0.Text = "--:--";
                }
                FieldValueChangeEventIsDisabled = false;
            }
        }
        
        private void OnXxamClearDatetimeImageButtonClicked(object sender, System.EventArgs e)
        {
            // Runs only when StartUIEvent returns true. The finally block makes sure EndUIEvent is
            // called even if FieldValueChanged throws.
            if (MobileProApp.Instance.StartUIEvent())  
            {
                try  
                {
                    if (!IsReadOnly)
                    {
                        // Clearing reports the minimum date constant rather than null, matching
                        // what the getter returns for an emptied field that once had a value.
                        FieldValueChanged(Value, Ralrivel.DataTransferService.FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1);
                    }
                }
                finally  
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
        
        public override bool IsReadOnly 
        {
            set 
            {
                // Visibility depends on IsReadOnly, so it is recomputed right after the base
                // setter runs.
                base.IsReadOnly = value;
                SetChildCtrlsVisibility(ValueDateTime);
            }
        }
        
        /// <summary>
        /// Editors show only when the field is visible and editable, and the labels only when it is
        /// visible and read-only. The clear button shows only when the field is visible, editable
        /// and holds a non-empty value.
        /// </summary>
        private void SetChildCtrlsVisibility(System.DateTime? pdatDateTime)
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) 
            {
                xxamCustomNullableDatePickerV10.IsVisible = false;
                xxamCustomNullableTimePickerV10.IsVisible = false;
                xxamCustomNullableDateTimePickerV10.IsVisible = !IsHidden && !IsReadOnly;
            }
            else 
            {
                xxamCustomNullableTimePickerV10.IsVisible = !IsHidden && !IsReadOnly;
                xxamCustomNullableDatePickerV10.IsVisible = !IsHidden && !IsReadOnly;
                xxamCustomNullableDateTimePickerV10.IsVisible = false;
            }
            xxamReadOnlyDateValueLabel0.IsVisible = !IsHidden && IsReadOnly;
            xxamReadOnlyTimeValueLabel0.IsVisible = !IsHidden && IsReadOnly;
            xxamClearDatetimeImageButton.IsVisible = !IsValueEmpty(pdatDateTime) && !IsHidden && !IsReadOnly;
        }
        
        /// <summary>
        /// The default parameters let the method be called directly and also serve as the
        /// display-change handler. Width is read only after a one-second wait.
        /// </summary>
        private async void SetDateTimePickerValueStackLayoutOrientation(object sender = null, Xamarin.Essentials.DisplayInfoChangedEventArgs e = null)
        {
            await System.Threading.Tasks.Task.Delay(1000);
            // A Width of -1 means the layout has not been measured, so it falls to horizontal.
            // Editable layouts narrower than 182 units stack vertically: 150 gives Vertical and
            // 200 gives Horizontal. Read-only fields are always horizontal.
            if (!IsReadOnly && xxamDateTimePickerValueStackLayout.Width > -1 && xxamDateTimePickerValueStackLayout.Width < 182)
            {
                xxamDateTimePickerValueStackLayout.Orientation = Xamarin.Forms.StackOrientation.Vertical;
            }
            else
            {
                xxamDateTimePickerValueStackLayout.Orientation = Xamarin.Forms.StackOrientation.Horizontal;
            }
        }
    }
}
