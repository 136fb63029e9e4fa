// Stand-in for Telerik UI for Xamarin's Telerik.XamarinForms.Barcode.RadBarcode and Code39 (package not
// served here): a view showing the value it encodes, in its foreground colour, in the symbology set.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Barcode
{
    public enum SizingMode
    {
        Stretch
    }

    /// <summary>The Code 39 symbology; Stretch sizes the bars to fill the barcode's area.</summary>
    public class Code39 : BindableObject
    {
        public static readonly BindableProperty SizingModeProperty =
            BindableProperty.Create(nameof(SizingMode), typeof(SizingMode), typeof(Code39), SizingMode.Stretch);

        public SizingMode SizingMode { get => (SizingMode)GetValue(SizingModeProperty); set => SetValue(SizingModeProperty, value); }
    }

    public class RadBarcode : ContentView
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(RadBarcode), null, propertyChanged: (b, o, n) => ((RadBarcode)b).mxamValueLabel.Text = (string)n);
        public static readonly BindableProperty ForegroundColorProperty =
            BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(RadBarcode), Color.Black, propertyChanged: (b, o, n) => ((RadBarcode)b).mxamValueLabel.TextColor = (Color)n);
        public static readonly BindableProperty SymbologyProperty =
            BindableProperty.Create(nameof(Symbology), typeof(Code39), typeof(RadBarcode), null);

        /// <summary>The text the barcode encodes.</summary>
        public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }
        public Code39 Symbology { get => (Code39)GetValue(SymbologyProperty); set => SetValue(SymbologyProperty, value); }

        readonly Label mxamValueLabel;

        public RadBarcode()
        {
            mxamValueLabel = new Label { TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, InputTransparent = true };
            Content = mxamValueLabel;
        }
    }
}
