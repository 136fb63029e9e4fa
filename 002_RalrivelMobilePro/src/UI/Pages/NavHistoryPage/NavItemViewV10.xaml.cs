/*
 * Shows one center page as an item in the navigation history: its title, page type, a bookmark
 * icon, and a border that marks the current page. LoadNavItemView must run before any bookmark
 * click, because it stores the page that the click handler changes. It also sends taps on the item
 * to the history page's handler.
 */
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.NavHistoryPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavItemViewV10 : ContentView
    {
        /// <summary>
        /// Assigned only in LoadNavItemView; the bookmark click handler reads it without a null
        /// check.
        /// </summary>
        public CenterPageV10 mxamCenterPageV10;

        public NavItemViewV10()
        {
            InitializeComponent();
        }

        public void LoadNavItemView(CenterPageV10 pxamCenterPageV10, NavHistoryPageV10 pxamNavHistoryPageV10)
        {
            mxamCenterPageV10 = pxamCenterPageV10;

            var lxamTapGestureRecognizer = new TapGestureRecognizer();

            // A tap anywhere on this view goes to the history page's handler; each call to
            // LoadNavItemView adds one more recognizer.
            lxamTapGestureRecognizer.Tapped += pxamNavHistoryPageV10.OnXxamHistoryItemsListView_ItemTapped;

            GestureRecognizers.Add(lxamTapGestureRecognizer);

            xxamHistoryItemTitleLabel.Text = pxamCenterPageV10.Title;
            xxamHistoryItemCenterPageTypeLabel.Text = pxamCenterPageV10.menmPageType.ToString();

            xxamHistoryItemBookmarkImageButton.Source = pxamCenterPageV10.mblnIsBookmarked ? "ic_bookmark_48pt.png" : "ic_bookmark_border_48pt.png";

            // The accent border marks the current center page. Both resource keys must exist and
            // hold Color values, or the lookup or the cast throws.
            xxamHistoryItemFrame.BorderColor =
                pxamCenterPageV10.mblnIsCurrentCenterPage ? (Color)Application.Current.Resources["AccentColor"] : (Color)Application.Current.Resources["SeperatorColor"];
        }

        private void OnXxamHistoryItemBookmarkImageButton_Clicked(object sender, EventArgs e)
        {
            // The toggle runs only when StartUIEvent returns true, and the finally block pairs it
            // with EndUIEvent even if the toggle throws.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Writes the flipped flag onto the stored page object, then redraws the icon
                    // from that new value.
                    mxamCenterPageV10.mblnIsBookmarked = !mxamCenterPageV10.mblnIsBookmarked;

                    xxamHistoryItemBookmarkImageButton.Source = mxamCenterPageV10.mblnIsBookmarked ? "ic_bookmark_48pt.png" : "ic_bookmark_border_48pt.png";
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
    }
}
