/*
 * Maps the field's integer value to a checkbox: checked reads back as 1 and unchecked as 0.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.CheckboxTableFieldView {
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CheckboxTableFieldViewV10 : Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView.TableFieldViewV10 {
        
        public CheckboxTableFieldViewV10() {
            this.InitializeComponent();
        }

        protected override System.Nullable<int> DisplayValueInt {
            get {
                return new System.Nullable<int>(this.xxamCheckboxTableFieldViewCheckbox.IsChecked ? 1 : 0);
            }
            set {
                // Only exactly 1 checks the box; null, 0 or any other number leaves it unchecked.
                this.xxamCheckboxTableFieldViewCheckbox.IsChecked = (value == 1);
            }
        }
    }
}
