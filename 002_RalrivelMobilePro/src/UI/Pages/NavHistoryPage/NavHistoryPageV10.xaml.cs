/*
 * Shows a navigation history as a vertical list of item views, one per CenterPageV10 in
 * mcolNavHistoryCenterPageV1s, and turns taps and right swipes into MessagingCenter messages.
 * LoadNavItems rebuilds the list from the collection, which is still empty when the constructor
 * calls it, so callers fill the collection and call LoadNavItems again.
 */
using System;
using System.Collections.ObjectModel;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.NavHistoryPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavHistoryPageV10 : MobileProBasePageV10
    {		
        /// <summary>
        /// This class does not redraw when items are added here, so LoadNavItems must be called
        /// afterwards.
        /// </summary>
        public ObservableCollection<CenterPageV10> mcolNavHistoryCenterPageV1s = new ObservableCollection<CenterPageV10>();
		
        public NavHistoryPageV10()
        {
            InitializeComponent();
            LoadNavItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
		
        public void LoadNavItems()
        {
            // Clearing first makes each call a full rebuild, so repeated calls never leave
            // duplicate views.
            xxamNavHistoryMenuItemsStackLayoutView.Children.Clear();
            foreach (CenterPageV10 CenterPageV10 in mcolNavHistoryCenterPageV1s)
            {
                NavItemViewV10 newNavItemView = MobileProVersionFactory.CreateVersionedObject<NavItemViewV10>();
                // The view keeps the page it stands for, and the tap handler reads it back through
                // mxamCenterPageV10.
                newNavItemView.LoadNavItemView(CenterPageV10, this);
                xxamNavHistoryMenuItemsStackLayoutView.Children.Add(newNavItemView);
            }
        }
        public void OnXxamHistoryItemsListView_ItemTapped(object sender, EventArgs e)
        {
            // The tap is handled only when StartUIEvent returns true, and the finally block pairs
            // each accepted start with EndUIEvent even if sending or reloading throws.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // The sender must be a NavItemViewV10 or the cast throws.
                    MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__SETCURRENTPAGE", ((NavItemViewV10)sender).mxamCenterPageV10);				

                    LoadNavItems();
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        void OnXxamNavHistoryScrollView_SwipedRight(object sender, EventArgs e)
        {
            // The swipe's event args go on unchanged as the message payload.
            MessagingCenter.Send<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETCENTERPAGEASCURRENTPAGE", e);
        }
	}
}
