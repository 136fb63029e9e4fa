/*
 * Hosts the app's main master-detail shell. The constructor has the version factory build a master
 * menu page and a tabbed detail page, and wraps the detail page in a navigation page. Menu taps
 * are routed by item ID: most push a settings, GPS, calendar, audit log, sync queue, profile,
 * about or terms page onto the detail navigation stack, while privacy policy, sync and logout send
 * messages instead. Each accepted tap runs between StartUIEvent and EndUIEvent on the app
 * instance. The back button is handled in stages, ending with the current center page, and opening
 * the menu refreshes the GPS item's icon to match the geolocator's listening state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Utilities;

using Xamarin.Forms;
using Plugin.Geolocator;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage;
using Ralrivel.MobilePro.UI.Pages.SystemTablePage;
using Ralrivel.MobilePro.UI.Pages.MapPage;
using Ralrivel.MobilePro.UI.Pages.GPSTrackingPage;
using Ralrivel.MobilePro.UI.Pages.MenuPage;
using Ralrivel.MobilePro.UI.Pages.ApplicationSettingsPage;
using Ralrivel.MobilePro.UI.Pages.UploadSyncQueuePage;
using Ralrivel.MobilePro.UI.Pages.MyProfilePage;
using Ralrivel.MobilePro.UI.Pages.AboutPage;
using Ralrivel.MobilePro.UI.Pages.NavHistoryPage;
using Ralrivel.MobilePro.UI.Pages.AuditLogPage;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Pages.CalendarIntegrationPage;
using Ralrivel.MobilePro.UI.Pages.MainMasterPage;
using Ralrivel.MobilePro.UI.Pages.TermsAndConditionsPage;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBaseMasterDetailPage;

namespace Ralrivel.MobilePro.UI.Pages.MainPage
{
    public partial class MainPageV10 : MobileProBaseMasterDetailPageV10
    {
        /// <summary>
        /// Master menu page. Initialize wires its pages list view to the tap handler, and
        /// OnIsPresentedChanged edits its item list.
        /// </summary>
        public MainMasterPageV10 mxamMainMasterPageV10;
        /// <summary>
        /// Tabbed detail page that owns the menu tab and supplies the current center page. It is
        /// the root of the navigation page below.
        /// </summary>
        public MainDetailTabbedPageV10 mxamMainDetailTabbedPageV10;
        /// <summary>
        /// Navigation page assigned as Detail, so every PushAsync in this class lands on its stack,
        /// and OnBackButtonPressed counts that stack.
        /// </summary>
        public NavigationPage mxamMainDetailTabbedNavigationPage;

        public MainPageV10()
        {
            InitializeComponent();

            // Builds Master and Detail. Any failure there is shown in an error dialogue instead of
            // being thrown, so the constructor still completes.
            Initialize();

            // On iOS the swipe gesture is turned off, so the menu does not open by swiping.
            if (Device.RuntimePlatform == "iOS")
            {
                this.IsGestureEnabled = false;
            }
        }

        /// <summary>
        /// Runs on every open and close of the menu, but only rebuilds the GPS item while the menu
        /// is open. The old item is removed and a new one inserted at the same position rather than
        /// edited in place, so the list gets an item created with the current icon. Title and ID
        /// are set to fixed values, so no other property of the old item carries over.
        /// </summary>
        void OnIsPresentedChanged(object sender, EventArgs e)
        {
            if (this.Master is MainMasterPageV10 && this.IsPresented)
            {
                var gpsTrackingMasterPageItem = ((MainMasterPageV10)this.Master).mlstPagesMasterPageItem
                    .Where(fptMasterPageItem => fptMasterPageItem.ID == "GPS_TRACKING_PAGE")
                    .FirstOrDefault();

                if (gpsTrackingMasterPageItem != null)
                {
                    // ToList copies the items so IndexOf can find the matched item's position. The
                    // same index is reused for the insert, so the menu order is kept: an item at
                    // position 3 comes back at position 3.
                    var rintIndex = ((MainMasterPageV10)this.Master).mlstPagesMasterPageItem.ToList().IndexOf(gpsTrackingMasterPageItem);
                    ((MainMasterPageV10)this.Master).mlstPagesMasterPageItem.RemoveAt(rintIndex);

                    // Uses the fixed icon while the geolocator is listening and the off icon
                    // otherwise.
                    gpsTrackingMasterPageItem = new MasterPageItem()
                    {
                        Title = "GPS Tracking",
                        ID = "GPS_TRACKING_PAGE",
                        IconSource = (CrossGeolocator.Current.IsListening ? "ic_gps_fixed_48pt.png" : "ic_gps_off_48pt.png")
                    };

                    ((MainMasterPageV10)this.Master).mlstPagesMasterPageItem.Insert(rintIndex, gpsTrackingMasterPageItem);
                }
            }
        }

        void Initialize()
        {
            try
            {
                mxamMainMasterPageV10 = MobileProVersionFactory.CreateVersionedObject<MainMasterPageV10>();
                mxamMainDetailTabbedPageV10 = MobileProVersionFactory.CreateVersionedObject<MainDetailTabbedPageV10>();
                this.Master = mxamMainMasterPageV10;

                // Subscribed before the menu is first shown, so the GPS icon is already refreshed
                // on the first opening.
                this.IsPresentedChanged += OnIsPresentedChanged;

                // Menu taps are handled here because the target pages are pushed onto this page's
                // Detail navigation.
                mxamMainMasterPageV10.xxamMasterPagePagesListView.ItemTapped += OnXxamMasterPageListView_ItemTapped;

                // The bar colour comes from the PrimaryColor application resource. A missing key
                // throws into the catch below, and Detail is then left unset.
                mxamMainDetailTabbedNavigationPage = new NavigationPage(mxamMainDetailTabbedPageV10)
                {
                    BarBackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                    BarTextColor = Color.White
                };

                this.Detail = mxamMainDetailTabbedNavigationPage;
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Initializing Main Page.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Returns true when the press is consumed and false to let the platform's default back
        /// action run. The checks go in order. First, a detail stack deeper than its root is
        /// popped. Next, the system table, nav history or map tab switches back to the menu tab.
        /// The menu tab itself is left unhandled. Otherwise the current center page decides.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            bool rblnHandled;
            CenterPageV10 mxamCenterPageV10;

            rblnHandled = false;
            // Fetched before the checks but used only to guard the last branch.
            mxamCenterPageV10 = GetCurrentCenterPage();

            // A count above one means a page sits over the tabbed root. For example, a count of 2
            // after opening settings pops back to the tabs.
            if (this.Detail.Navigation.NavigationStack.Count > 1)
            {
                this.Detail.Navigation.PopAsync();
                rblnHandled = true;
            }
            else if (this.mxamMainDetailTabbedPageV10.CurrentPage is SystemTablePage.SystemTablePageV10
                || this.mxamMainDetailTabbedPageV10.CurrentPage is NavHistoryPage.NavHistoryPageV10
                || this.mxamMainDetailTabbedPageV10.CurrentPage is MapPage.MapPageV10)
            {
                this.mxamMainDetailTabbedPageV10.CurrentPage = this.mxamMainDetailTabbedPageV10.mxamMenuPageV10;
                rblnHandled = true;
            }
            else if (this.mxamMainDetailTabbedPageV10.CurrentPage is MenuPage.MenuPageV10)
            {
                // On the menu tab the press is not consumed, so the platform back behaviour
                // applies.
                rblnHandled = false;
            }
            else if (mxamCenterPageV10 != null)
            {
                rblnHandled = GetCurrentCenterPage().BackButtonPressed();
            }

            return rblnHandled;
        }

        /// <summary>
        /// Returns null while the tabbed detail page has not been created, for example after
        /// Initialize failed early.
        /// </summary>
        public CenterPageV10 GetCurrentCenterPage()
        {
            if (mxamMainDetailTabbedPageV10 == null)
                return null;
            else
                return mxamMainDetailTabbedPageV10.GetCurrentCenterPage();
        }

        /// <summary>
        /// When StartUIEvent refuses, the tap is dropped and the menu closed without calling
        /// EndUIEvent. Otherwise the finally ends the UI event and passes the connection variable
        /// to Dispose, whichever branch ran.
        /// </summary>
        async void OnXxamMasterPageListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            MobileProSqliteConnectionV10 mobileProSqliteConnectionV10;

            // Shared by the calendar and logout branches and handed to Dispose in the finally.
            mobileProSqliteConnectionV10 = null;

            if (!MobileProApp.Instance.StartUIEvent())
            {
                this.IsPresented = false;
                return;
            }

            try
            {
                // Dispatches on the tapped item's ID. An ID that matches no case only closes the
                // menu.
                switch (((MasterPageItem)e.Item).ID)
                {
                    case "MOBILE_APP_SETTINGS_PAGE":
                        try
                        {
                            ApplicationSettingsPageV10 xamApplicationSettingsPageV10 = MobileProVersionFactory.CreateVersionedObject<ApplicationSettingsPageV10>();
                            xamApplicationSettingsPageV10.LoadPage();
                            await this.Detail.Navigation.PushAsync(xamApplicationSettingsPageV10);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error opening Mobile App Settings page", ex, StatusMessageType.Generic);
                        }
                        break;
                    case "UPLOAD_SYNC_QUEUE_PAGE":
                        // Delegates to ShowUploadSyncQueuePage, which manages its own busy
                        // indicator and error dialogue.
                        await ShowUploadSyncQueuePage();
                        break;
                    case "PRIVACY_POLICY":

                        CenterPageConfigV10 rxamCenterPageConfig = new CenterPageConfigV10();
                        rxamCenterPageConfig.Title = "Privacy Policy";
                        rxamCenterPageConfig.Type = CenterPageType.WEBPAGE;
                        rxamCenterPageConfig.URL = "https://vendor.example/privacy-policy";

                        // Goes to subscribers of this message name with the web page config. The
                        // message name and argument type must match what the subscriber
                        // registered.
                        MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", rxamCenterPageConfig);

                        break;
                    case "GPS_TRACKING_PAGE":
                        try
                        {
                            GPSTrackingPageV15 xamGPSTrackingPage = MobileProVersionFactory.CreateVersionedObject<GPSTrackingPageV15>();
                            // LoadPage is awaited before the push, so the page appears only after
                            // loading finishes.
                            await xamGPSTrackingPage.LoadPage();
                            await this.Detail.Navigation.PushAsync(xamGPSTrackingPage);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error opening GPS Tracking page.", ex, StatusMessageType.Generic);
                        }
                        break;
                    case "CALENDAR_INTEGRATION_PAGE":
                        try
                        {
                            mobileProSqliteConnectionV10 = null;

                            CalendarIntegrationPageV16 xamCalendarIntegrationPageV16 = MobileProVersionFactory.CreateVersionedObject<CalendarIntegrationPageV16>();
                            // The connection is used only while loading and is disposed before the
                            // page is pushed, so it is not held while the page is shown.
                            mobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                            await xamCalendarIntegrationPageV16.LoadPage(mobileProSqliteConnectionV10);
                            MobileProSqliteConnectionV10.Dispose(mobileProSqliteConnectionV10);

                            await this.Detail.Navigation.PushAsync(xamCalendarIntegrationPageV16);
                        }
                        catch (Exception ex)
                        {
                            MobileProSqliteConnectionV10.Dispose(mobileProSqliteConnectionV10);
                            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error opening Calendar Integration Page.", ex, StatusMessageType.Generic);
                        }
                        break;
                    case "ERROR_LOG_PAGE":
                        try
                        {
                            // Busy state is queued before loading. The finally dequeues it even
                            // when loading fails, keeping every enqueue paired with a dequeue.
                            await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading Audit logs...");

                            AuditLogPageV10 mxamAuditLogPage = MobileProVersionFactory.CreateVersionedObject<AuditLogPageV10>();
                            await mxamAuditLogPage.LoadPage();

                            await this.Detail.Navigation.PushAsync(mxamAuditLogPage);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error opening Error Logs page", ex, StatusMessageType.Generic);
                        }
                        finally
                        {
                            await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
                        }

                        break;
                    case "SYNC":
                        // Requests an immediate manual server sync by message, and the menu closes
                        // without waiting for the sync.
                        MessagingCenter.Send<object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateManualSync);
                        break;
                    case "MY_PROFILE_PAGE":

                        MyProfilePageV10 xamMyProfilePageV10 = MobileProVersionFactory.CreateVersionedObject<MyProfilePageV10>();
                        xamMyProfilePageV10.LoadPage();

                        await this.Detail.Navigation.PushAsync(xamMyProfilePageV10);
                        break;
                    case "ABOUT_PAGE":

                        AboutPageV10 xamAboutPageV10 = MobileProVersionFactory.CreateVersionedObject<AboutPageV10>();

                        await this.Detail.Navigation.PushAsync(xamAboutPageV10);
                        break;
                    case "TNC_PAGE":

                        TermsAndConditionsPageV10 xamTermsAndConditionsPageV10 = MobileProVersionFactory.CreateVersionedObject<TermsAndConditionsPageV10>();
                        xamTermsAndConditionsPageV10.LoadPage();

                        await this.Detail.Navigation.PushAsync(xamTermsAndConditionsPageV10);
                        break;
                    case "LOGOUT":
                        // Builds the logout warning from the upload sync queue store, using an
                        // open connection and the base text about local data deletion. The
                        // connection is released before the dialogue waits on the user.
                        UploadSyncQueueStoreV10 mxamUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

                        mobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        string strDisplayMessage = mxamUploadSyncQueueStoreV10.PendingSyncRecordsDeletedMessage(
                            mobileProSqliteConnectionV10, "All local data will be deleted.");
                        MobileProSqliteConnectionV10.Dispose(mobileProSqliteConnectionV10);

                        // Only a confirmed dialogue sends the logged-out message. Cancelling
                        // changes nothing.
                        if (await this.ShowConfirmationDialogue(ErrorSeverity.Warning, strDisplayMessage))
                        {
                            await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Logging out...");

                            // Subscribers of this message carry out the logout while the busy
                            // indicator is shown.
                            MessagingCenter.Send<object>(this, "MAINPAGEV1_MESSAGE__LOGGEDOUT");

                            await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
                        }

                        break;
                }
            }
            finally
            {
                // Runs for every case, including when a branch throws outside its own catch, so
                // each accepted StartUIEvent is matched by EndUIEvent.
                MobileProSqliteConnectionV10.Dispose(mobileProSqliteConnectionV10);
                MobileProApp.Instance.EndUIEvent();
            }

            // Reached only when the switch completes without an escaping exception.
            this.IsPresented = false;
        }

        /// <summary>
        /// Public entry point for opening the sync queue. It shows a busy state while loading,
        /// reports errors using the exception's own message, and always dequeues the busy state
        /// afterwards.
        /// </summary>
        public async Task ShowUploadSyncQueuePage()
        {
            try
            {
                await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading Sync Queue...");

                UploadSyncQueuePageV10 xamUploadSyncQueuePageV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueuePageV10>();
                await xamUploadSyncQueuePageV10.LoadPage();

                await this.Detail.Navigation.PushAsync(xamUploadSyncQueuePageV10);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, ex.Message, ex, StatusMessageType.Generic);
            }
            finally
            {
                await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
            }
        }

        private void OnXxamIntPromptOKButton_Clicked(object sender, EventArgs e)
        {
        }
    }
}
