// Stand-in for Telerik UI for Xamarin's Telerik.XamarinForms.Input.RadDateTimePicker (package not served
// here): holds the picked date and time (null when none). Built on an Entry: the person types a date and
// time into it (a text that does not read as one leaves the date as it was; an empty text clears it), and
// the Entry shows the date held; a placeholder label shows while there is none.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Input
{
    public class RadDateTimePicker : ContentView
    {
        const string cstrPlaceholder = "Select date and time";
        const string cstrDisplayFormat = "g";

        public static readonly BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(RadDateTimePicker), null, BindingMode.TwoWay, propertyChanged: OnDateChanged);
        public static readonly BindableProperty MinimumDateProperty =
            BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(RadDateTimePicker), new DateTime(1900, 1, 1));
        public static readonly BindableProperty PlaceholderLabelStyleProperty =
            BindableProperty.Create(nameof(PlaceholderLabelStyle), typeof(Style), typeof(RadDateTimePicker), null, propertyChanged: (b, o, n) => ((RadDateTimePicker)b).mxamPlaceholderLabel.Style = (Style)n);
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadDateTimePicker), Color.Default);
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadDateTimePicker), default(Thickness));
        public static readonly BindableProperty SelectorSettingsProperty =
            BindableProperty.Create(nameof(SelectorSettings), typeof(PickerPopupSelectorSettings), typeof(RadDateTimePicker), null);

        /// <summary>The picked date and time; null when none. Each change raises SelectionChanged.</summary>
        public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        /// <summary>The earliest date and time the person can pick.</summary>
        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
        public Style PlaceholderLabelStyle { get => (Style)GetValue(PlaceholderLabelStyleProperty); set => SetValue(PlaceholderLabelStyleProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public PickerPopupSelectorSettings SelectorSettings { get => (PickerPopupSelectorSettings)GetValue(SelectorSettingsProperty); set => SetValue(SelectorSettingsProperty, value); }

        public event EventHandler SelectionChanged;

        readonly Entry mxamDateEntry;
        readonly Label mxamPlaceholderLabel;
        bool mblnShowingDate;

        public RadDateTimePicker()
        {
            mxamDateEntry = new Entry();
            mxamPlaceholderLabel = new Label { Text = cstrPlaceholder, InputTransparent = true, VerticalOptions = LayoutOptions.Center };
            mxamDateEntry.TextChanged += OnDateEntry_TextChanged;
            Content = new Grid { Children = { mxamDateEntry, mxamPlaceholderLabel } };
        }

        /// <summary>Clears the picked date.</summary>
        public void ClearSelection()
        {
            Date = null;
        }

        void OnDateEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mblnShowingDate) return;
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
                Date = null;
            else if (DateTime.TryParse(e.NewTextValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime dattTyped))
                Date = dattTyped < MinimumDate ? MinimumDate : dattTyped;
        }

        static void OnDateChanged(BindableObject pobjPicker, object pobjOld, object pobjNew)
        {
            var xamPicker = (RadDateTimePicker)pobjPicker;
            var dattDate = (DateTime?)pobjNew;
            xamPicker.mxamPlaceholderLabel.IsVisible = dattDate == null;
            if (!xamPicker.mxamDateEntry.IsFocused || dattDate == null)
            {
                xamPicker.mblnShowingDate = true;
                xamPicker.mxamDateEntry.Text = dattDate?.ToString(cstrDisplayFormat, CultureInfo.CurrentCulture) ?? string.Empty;
                xamPicker.mblnShowingDate = false;
            }
            xamPicker.SelectionChanged?.Invoke(xamPicker, EventArgs.Empty);
        }
    }

    /// <summary>Stand-in for Telerik's PickerPopupSelectorSettings: the look of the picker's selector popup.</summary>
    public class PickerPopupSelectorSettings : BindableObject
    {
        public static readonly BindableProperty CancelButtonStyleProperty =
            BindableProperty.Create(nameof(CancelButtonStyle), typeof(Style), typeof(PickerPopupSelectorSettings), null);

        public Style CancelButtonStyle { get => (Style)GetValue(CancelButtonStyleProperty); set => SetValue(CancelButtonStyleProperty, value); }
    }
}
