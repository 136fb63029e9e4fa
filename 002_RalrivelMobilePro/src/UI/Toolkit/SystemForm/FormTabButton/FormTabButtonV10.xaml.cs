/*
 * Sets up a button for one form tab: it shows the tab's display label, keeps the tab's ID as text
 * in StyleId, and sends clicks to the owning form page's handler.
 */
using Ralrivel.MobilePro.Data.System.FormTab;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormTabButton
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormTabButtonV10 : ContentView
    {
        public FormTabButtonV10()
        {
            InitializeComponent();
        }

        public void Initialize(FormTabModelV10 psqlFormTabModelV10, SystemFormPage pxamSystemFormPageV10)
        {
            xxamFormTabButton.Text = psqlFormTabModelV10.mstrDisplayLabel;
            xxamFormTabButton.StyleId = psqlFormTabModelV10.mguidID.ToString();

            // Each call adds one more subscription, so calling Initialize twice makes the handler
            // run twice per click.
            xxamFormTabButton.Clicked += pxamSystemFormPageV10.OnXxamFormTabButton_Clicked;
        }
    }
}
