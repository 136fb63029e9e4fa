/*
 * Shows one checklist page as a button: Initialize sets its label and ID tag and hooks its clicks
 * to the owning page, and UpdateButtonLabel later refreshes the label alone.
 */
using Ralrivel.MobilePro.Data.System.ChecklistPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageButtonView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChecklistPageButtonViewV10 : ContentView
    {
        public ChecklistPageButtonViewV10()
        {
            InitializeComponent();
        }

        public void Initialize(ChecklistPageModelV10 psqlChecklistPageModelV10, Pages.ChecklistPage.ChecklistPageV10 pxamChecklistPageV10)
        {
            //Header Button Initialization
            xxamChecklistPageButton.Text = psqlChecklistPageModelV10.mstrName;
            // The page ID is stored as text, so the click handler's sender carries which page was
            // chosen.
            xxamChecklistPageButton.StyleId = psqlChecklistPageModelV10.mstrID.ToString();
            // Each call adds another subscription, so calling Initialize twice runs the handler
            // twice per click.
            xxamChecklistPageButton.Clicked += pxamChecklistPageV10.OnXxamChecklistPageButton_Clicked;
        }

        public void UpdateButtonLabel(ChecklistPageModelV10 psqlChecklistPageModelV10)
        {
            // StyleId and the click subscription stay as Initialize left them.
            xxamChecklistPageButton.Text = psqlChecklistPageModelV10.mstrName;
        }
    }
}
