/*
 * Fills one row of the cached-pages list with a document name and usage count, wiring its delete
 * button to the owning page and hiding it for documents still in navigation history.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.CachedCenterPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CachedCenterPageItemViewV10 : ContentView
    {
        public CachedCenterPageItemViewV10()
        {
            this.InitializeComponent();
        }

        public void Initialize(string strPageDocumentName, int pintUsageCount, CachedCenterPageV10 pxamCachedCenterPage)
        {
            UI.Pages.MainDetailTabbedPage.MainDetailTabbedPageV10 xamMainDetailTabbedPageV10;
            
            // The cast requires the app's main page to be a MainPageV10; any other type throws
            // InvalidCastException.
            xamMainDetailTabbedPageV10 = ((UI.Pages.MainPage.MainPageV10)(Application.Current.MainPage)).mxamMainDetailTabbedPageV10;

            xxamDocumentName.Text = strPageDocumentName;
            xxamUsageCount.Text = pintUsageCount.ToString();
            xxamDeleteButton.Clicked += pxamCachedCenterPage.OnXxamDeleteButton_Clicked;
            // StyleId carries the document name so the shared click handler can tell which row was
            // pressed.
            xxamDeleteButton.StyleId = strPageDocumentName;

            foreach (UI.Pages.CenterPage.CenterPageV10 loopCenterPageV10 in xamMainDetailTabbedPageV10.mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s)
            {
                // The first history page whose document type matches hides the delete button and
                // ends the search.
                if (loopCenterPageV10.mfptCenterPageConfigV10.PageDocumentType == strPageDocumentName)
                {
                    this.xxamDeleteButton.IsVisible = false;
                    break;
                }
            }
        }
    }
}
