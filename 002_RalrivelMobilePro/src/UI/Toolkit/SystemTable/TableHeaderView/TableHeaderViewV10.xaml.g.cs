namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableHeaderView {
    using System;
    using Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TableHeaderViewV10 : global::Xamarin.Forms.ContentView {
        
        public TableHeaderViewV10() {
            this.InitializeComponent();
        }
        
        public void LoadTableHeaderView(System.Collections.Generic.List<Ralrivel.MobilePro.Data.System.TableField.TableFieldModelV10> plstTableFieldModelV10) {
            try {
                foreach (Ralrivel.MobilePro.Data.System.TableField.TableFieldModelV10 loopFieldModel in plstTableFieldModelV10) {
                    if (loopFieldModel.mblnHidden == false) {
                        if (!(loopFieldModel.menmControlType == Data.System.Field.FieldControlType.Color && loopFieldModel.mintCol == 0)) {
                            var labelView = Core.MobileProVersionFactory.CreateVersionedObject<Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableHeaderLabel.TableHeaderLabelV10>();
                            labelView.Initialize(loopFieldModel);
                            this.xxamHeaderFieldsStackLayout.Children.Add(labelView);
                        }
                    }
                }
            } catch (System.Exception ex) {
                throw new Utilities.MobileProException("Error trying to load table header field.", ex, Utilities.StatusMessageType.Sqlite, Utilities.MobileProExceptionDisplayType.DEFAULT);
            }
        }
    }
}
