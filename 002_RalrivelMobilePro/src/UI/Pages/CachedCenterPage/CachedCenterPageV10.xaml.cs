/*
 * Lists the center pages cached on the main tabbed page and removes one when its delete button is
 * clicked. The constructor builds one item view per key in the tabbed page's cached-center-page
 * dictionary and tags each with that key as its StyleId. The click handler uses the button's
 * StyleId to find the matching tab, then removes that tab, the list item and the dictionary entry.
 * Both paths cast the application's main page to MainPageV10.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage;
using Ralrivel.MobilePro.UI.Pages.MainPage;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.UI.Pages.CenterPage;

namespace Ralrivel.MobilePro.UI.Pages.CachedCenterPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CachedCenterPageV10 : MobileProBasePageV10
    {
        public CachedCenterPageV10()
        {
            InitializeComponent();

            // Drops any children declared in XAML so the list holds only the generated item views.
            xxamMainStackLayout.Children.Clear();

            CachedCenterPageItemViewV10 xamCachedCenterPageItemView;
            foreach (string pstrPageDocumentType in ((MainPageV10)Xamarin.Forms.Application.Current.MainPage).mxamMainDetailTabbedPageV10.mdicCachedCenterPages.Keys)
            {
                xamCachedCenterPageItemView = MobileProVersionFactory.CreateVersionedObject<CachedCenterPageItemViewV10>();
                xamCachedCenterPageItemView.Initialize(
                    pstrPageDocumentType,
                    ((MainPageV10)Xamarin.Forms.Application.Current.MainPage).mxamMainDetailTabbedPageV10.mdicCachedCenterPages[pstrPageDocumentType],
                    this);
                // The StyleId lets the delete handler find this view by document type.
                xamCachedCenterPageItemView.StyleId = pstrPageDocumentType;
                xxamMainStackLayout.Children.Add(xamCachedCenterPageItemView);
            }
        }

        public void OnXxamDeleteButton_Clicked(object sender, EventArgs e)
        {
            MainDetailTabbedPageV10 xamMainDetailTabbedPageV10 = ((MainPageV10)Xamarin.Forms.Application.Current.MainPage).mxamMainDetailTabbedPageV10;
            // The clicked button's StyleId is expected to hold the document type key.
            string pstrPageDocumentType = ((Button)sender).StyleId;
            // Starts at -1 so the first increment gives 0, keeping the counter equal to the tab's
            // position for RemoveAt.
            int plngPageIndexCounter = -1;
            foreach (Page xamPage in xamMainDetailTabbedPageV10.Children)
            {
                plngPageIndexCounter++;
                if (xamPage is CenterPageV10)
                {
                    if (((CenterPageV10)xamPage).mfptCenterPageConfigV10.PageDocumentType == pstrPageDocumentType)
                    {
                        // remove the CenterPage from the tabbedpage
                        xamMainDetailTabbedPageV10.Children.RemoveAt(plngPageIndexCounter);
                        // remove the item from the list
                        foreach (View xamView in xxamMainStackLayout.Children)
                        {
                            if (xamView.StyleId == pstrPageDocumentType)
                            {
                                // The collection is changed while it is being enumerated, so the
                                // break below must leave the loop at once.
                                xxamMainStackLayout.Children.Remove(xamView);
                                ((MainPageV10)Xamarin.Forms.Application.Current.MainPage).mxamMainDetailTabbedPageV10.mdicCachedCenterPages.Remove(pstrPageDocumentType);
                                foreach (CenterPageV10 xamCenterPage in xamMainDetailTabbedPageV10.mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s)
                                {
                                    if (xamCenterPage.mblnIsCurrentCenterPage)
                                    {
                                        // Removing a tab shifts the later indexes, so the index of
                                        // the page flagged as current is looked up again; IndexOf
                                        // gives -1 if that page is no longer a tab.
                                        xamMainDetailTabbedPageV10.mintCurrentCenterPageIndex = xamMainDetailTabbedPageV10.Children.IndexOf(xamCenterPage);
                                    }
                                }

                                break;
                            }
                        }
                        // Only the first tab with a matching document type is removed.
                        break;
                    }
                } 
            }
        }
    }
}
