namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableHeaderLabel {
    using Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TableHeaderLabelV10 : Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView.TableFieldViewV10 {
        
        public TableHeaderLabelV10() {
            this.InitializeComponent();
        }
        
        public void Initialize(Ralrivel.MobilePro.Data.System.TableField.TableFieldModelV10 psqlTableFieldModelV10) {
            ImageSource imageIcon = null;
            this.xxamTableHeaderViewLabel.Text = psqlTableFieldModelV10.mstrColumnHeading;
            this.xxamTableHeaderFieldViewMainGrid.ColumnDefinitions[1].Width = (psqlTableFieldModelV10.mintWidth == 0) ? 100 : psqlTableFieldModelV10.mintWidth * 1.5;
            if (!string.IsNullOrEmpty(psqlTableFieldModelV10.mstrLabelIcon)) {
                imageIcon = Core.MobileProVersionFactory.CreateVersionedObject<Utilities.AttachmentUtility.AttachmentUtilityV10>().GetIconImageSource(psqlTableFieldModelV10.mstrLabelIcon);
                if (imageIcon != null) {
                    this.xxamTableFieldLabelIconImage.Source = imageIcon;
                    this.xxamTableFieldLabelIconImage.IsVisible = true;
                } else {
                    this.xxamTableFieldLabelIconImage.IsVisible = false;
                }
            }
        }
    }
}
