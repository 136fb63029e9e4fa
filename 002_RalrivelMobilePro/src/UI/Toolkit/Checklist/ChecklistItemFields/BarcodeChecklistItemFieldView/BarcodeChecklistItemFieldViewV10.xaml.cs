using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities;
#if __MOBILE__
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Telerik.XamarinForms.Barcode;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.BarcodeChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
    {
        public BarcodeChecklistItemFieldViewV10()
        {
            InitializeComponent();
        }
        public override void Initialize(ChecklistPageV10 pxamChecklistPageV10, ChecklistPageView.ChecklistPageViewV10 pxamParentChecklistPageViewV10, DynamicTableRecordV10 pdicDynamicChecklistItemV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            base.Initialize(pxamChecklistPageV10, pxamParentChecklistPageViewV10, pdicDynamicChecklistItemV10, null);
            XxamBarcodeScannerTappedCommand = new Command(OnXxamBarcodeScanner_Tapped);
        }
        public System.Windows.Input.ICommand XxamBarcodeScannerTappedCommand { get; set; }
        private async void OnXxamBarcodeScanner_Tapped()
        {
            try
            {
                await AttachmentUtilities.CheckAndRequestCameraPermissionAsync();
                ZXing.Result result = await new MobileBarcodeScanner().Scan();
                if (result != null)
                {
                    DisplayValueString = result.Text;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading Barcode Scanner", ex, StatusMessageType.Generic);
            }
        }
    }
}
#endif
