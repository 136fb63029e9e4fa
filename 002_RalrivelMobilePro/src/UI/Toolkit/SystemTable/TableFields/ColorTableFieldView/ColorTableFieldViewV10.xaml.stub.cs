/*
 * Shows a table field whose text value holds a hex color and a legend separated by a semicolon.
 * Setting the display value parses that text through CalculateColorAndLegend into two fields, then
 * applies them. In column 0 the color paints named elements of the parent row; in any other column
 * it fills this view's frame and the legend fills its label. Reading the value returns the label
 * text.
 */
using Xamarin.Forms;
namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.ColorTableFieldView {
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ColorTableFieldViewV10 : Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView.TableFieldViewV10 {
        
        /// <summary>
        /// Color part of the last parsed value, passed to Color.FromHex.
        /// </summary>
        private string mstrHexColor;
        
        /// <summary>
        /// Text after the first semicolon of the last parsed value.
        /// </summary>
        private string mstrLegend;
        
        public ColorTableFieldViewV10() {
            this.InitializeComponent();
        }

        protected override string DisplayValueString {
            get {
                // Label text is returned when the field value is not null or the label already has
                // text; otherwise null.
                if (((this.IsValueNull() == false) 
                            || (string.IsNullOrEmpty(this.xxamFieldTableFieldViewValueLabel.Text) == false))) {
                    return this.xxamFieldTableFieldViewValueLabel.Text;
                }
                else {
                    return null;
                }
            }
            set {
                // A null value changes nothing, so the label, frame and row colors keep their
                // previous state.
                if (((value == null) 
                            == false)) {
                    // Parsing runs first, so an invalid value throws before any color or text is
                    // applied.
                    this.CalculateColorAndLegend(Ralrivel.MobilePro.Utilities.SysUtils.SysUtilsV10.FormatValue(value, this.msqlTableFieldModelV10.menmDataType));
                    if ((this.msqlTableFieldModelV10.mintCol == 0)) {
                        // In column 0 the label text is not set, so the getter keeps returning
                        // whatever text the label already held.
                        this.mxamParentTableRowViewV10.FindByName<Xamarin.Forms.StackLayout>("xxamIconsStackLayout").BackgroundColor = Xamarin.Forms.Color.FromHex(this.mstrHexColor);
                        this.mxamParentTableRowViewV10.FindByName<Xamarin.Forms.BoxView>("xxamHorizontalBarBoxView").BackgroundColor = Xamarin.Forms.Color.FromHex(this.mstrHexColor);
                    }
                    else {
                        this.xxamFieldTableFieldViewValueLabel.Text = this.mstrLegend;
                        this.xxamColorTableFieldCustomFrame.BackgroundColor = Xamarin.Forms.Color.FromHex(this.mstrHexColor);
                    }
                }
            }
        }
        
        /// <summary>
        /// Example: "#336699;Open" gives color "#336699" and legend "Open"; only the first
        /// semicolon splits, so later semicolons stay in the legend.
        /// </summary>
        protected void CalculateColorAndLegend(string pstrFieldValue) {
            try {
                if ((pstrFieldValue.StartsWith("#"))) {
                    if ((pstrFieldValue.IndexOf(";") > -1)) {
                        this.mstrLegend = pstrFieldValue.Substring((pstrFieldValue.IndexOf(";") + 1));
                        this.mstrHexColor = pstrFieldValue.Substring(0, pstrFieldValue.IndexOf(";"));
                    }
                    else {
                        throw new Ralrivel.MobilePro.Utilities.MobileProException("Unable to initialize Color Table Field due to invalid value: \'" + pstrFieldValue + "\'", Ralrivel.MobilePro.Utilities.StatusMessageType.Generic, Ralrivel.MobilePro.Utilities.MobileProExceptionDisplayType.DEFAULT);
                    }
                }
                else {
                    throw new Ralrivel.MobilePro.Utilities.MobileProException("Unable to initialize Color Table Field due to invalid value: \'" + pstrFieldValue + "\'", Ralrivel.MobilePro.Utilities.StatusMessageType.Generic, Ralrivel.MobilePro.Utilities.MobileProExceptionDisplayType.DEFAULT);
                }
            }
            catch (System.Exception lexException) {
                throw new Ralrivel.MobilePro.Utilities.MobileProException("Unable to initialize Color Table Field due to invalid value: \'" + pstrFieldValue + "\'", lexException, Ralrivel.MobilePro.Utilities.StatusMessageType.Generic, Ralrivel.MobilePro.Utilities.MobileProExceptionDisplayType.DEFAULT);
            }
        }
    }
}
