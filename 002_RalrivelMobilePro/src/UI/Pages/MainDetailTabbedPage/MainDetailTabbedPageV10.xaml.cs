using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Dependencies;
using Ralrivel.MobilePro.Integrations.PaySimple;
using Ralrivel.MobilePro.Utilities.Email;
using Ralrivel.MobilePro.Utilities.ErrorLog;
using Ralrivel.MobilePro.Utilities.Phone;
using Ralrivel.MobilePro.Utilities.WebPage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.UI.Pages.MenuPage;
using Ralrivel.MobilePro.UI.Pages.MapPage;
using Ralrivel.MobilePro.UI.Pages.NavHistoryPage;
using Ralrivel.MobilePro.UI.SystemPages.InvoicePage;
using Ralrivel.MobilePro.Data.Application.Attachment;
using Ralrivel.MobilePro.UI.Toolkit.MobileProNavStackPage;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Data.System.TableDef;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Pages.SystemTablePage;
using Ralrivel.MobilePro.UI.Toolkit.CustomTabbedPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Data;

namespace Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage
{
    using SystemFormPage = global::Ralrivel.MobilePro.UI.Pages.SystemFormPage.SystemFormPage;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainDetailTabbedPageV10 : CustomTabbedPageV10
    {
        /// <summary>
        /// Prefix that RebuildTitleBarView strips from a center page title before showing it in the
        /// title bar, so a page titled "New - Invoice" appears as "Invoice".
        /// </summary>
        public const string cstrNEWRecordTitlePrefix = "New - ";

        /// <summary>
        /// Guards the two progress-bar flags below; ShowSyncProgressBar, HideSyncProgressBar and
        /// each sweep of AnimateSyncProgressBar read or change them only inside this lock.
        /// </summary>
        public readonly object mobjProgressBarLock = new object();
        /// <summary>
        /// Set when ShowSyncProgressBar starts an animation loop and cleared only by that loop, at
        /// the end of a sweep in which it finds the bar hidden. While it is true
        /// ShowSyncProgressBar starts no new loop, so that method never runs two loops at once.
        /// </summary>
        private bool mblnProgressBarIsAnimating;
        /// <summary>
        /// Whether the bar should be showing. HideSyncProgressBar clears it only when none of the
        /// four sync kinds is running, and the animation loop stops after the sweep during which it
        /// turns false.
        /// </summary>
        private bool mblnProgressBarIsVisible;

        /// <summary>
        /// Last size seen by OnSizeAllocated, seeded in Initialize from Width and Height.
        /// </summary>
        private double mdblPageHeight;
        private double mdblPageWidth;

        /// <summary>
        /// Re-entry guard for LoadPreviewReport. It is set for the whole scan of subscriptions and
        /// cleared on both the normal and the error path, so an Attachments update that arrives
        /// mid-scan does nothing instead of starting a second scan.
        /// </summary>
        private bool mblnLoadPreviewInProgress;

        /// <summary>
        /// Fixed first tab. Initialize adds it as Children[0], and the page falls back to it
        /// whenever the nav history becomes empty.
        /// </summary>
        public readonly MenuPageV10 mxamMenuPageV10 = MobileProVersionFactory.CreateVersionedObject<MenuPageV10>();
        /// <summary>
        /// Owns mcolNavHistoryCenterPageV1s, the ordered list of open center pages that loads,
        /// unloads, data refreshes and key swaps all walk. LoadCenterPage adds this page as a tab
        /// the first time a center page is loaded.
        /// </summary>
        public readonly NavHistoryPageV10 mxamNavHistoryPageV10 = MobileProVersionFactory.CreateVersionedObject<NavHistoryPageV10>();
        /// <summary>
        /// Position in Children of the center page last made current by SetAsCurrentCenterPage, or
        /// -1 once the history has emptied. GetCurrentCenterPage reads Children at this index.
        /// </summary>
        public int mintCurrentCenterPageIndex = -1;
        /// <summary>
        /// Cap on tab children used by GetMaxChildrenCachedCount on iOS.
        /// ReduceiOSNoOfMaxTabbedPagesAllowed lowers it one step per call and never below 7.
        /// </summary>
        public int intMaxNoOfTabbedPagesAllowedForiOS = 10;
        /// <summary>
        /// Load count per PageDocumentType, raised by UpdateCachedCenterPagesList on each load. An
        /// entry is removed when RemoveExcessCachedChildren evicts an unbookmarked page of that
        /// type.
        /// </summary>
        public Dictionary<string, int> mdicCachedCenterPages = new Dictionary<string, int>();
        /// <summary>
        /// Default overflow item that opens the context-menu action sheet. OnCurrentPageChanged
        /// swaps it for mxamMapPageToolbarItem while the map page is showing.
        /// </summary>
        public ToolbarItem mxamEllipsesToolbarItem;
        public ToolbarItem mxamMapPageToolbarItem;

        /// <summary>
        /// Maps a record ID (primary key value) to the document index its last unsigned report had
        /// at the time of subscribing. LoadPreviewReport opens a report once a higher index appears
        /// and then drops the entry.
        /// </summary>
        private Dictionary<string, int> mdicPreviewReportIDLastDocumentIndex = new Dictionary<string, int>();

        /// <summary>
        /// When false, OnCurrentPageChanged does only the base call: no toolbar swap, no ShowPage
        /// and no title bar rebuild.
        /// </summary>
        public bool mblnCurrentPageChangedEventEnabled = true;

        /// <summary>
        /// Static, with a single permit, so it is shared by every instance of this page.
        /// Data-update refreshes therefore run one after another instead of interleaving at their
        /// awaits.
        /// </summary>
        private static SemaphoreSlim msysSerializeMessageCentreSemaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// InitializeComponent has to run first. Initialize sets CurrentPage, which can raise
        /// OnCurrentPageChanged and RebuildTitleBarView, and those use the title bar elements
        /// created from the XAML.
        /// </summary>
        public MainDetailTabbedPageV10()
        {
            InitializeComponent();
            RegisterMessageCenterSubscriptions();
            Initialize();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Stores the new size only when it differs; nothing else in this page reacts to the
            // change here.
            if (mdblPageWidth != width || mdblPageHeight != height)
            {
                mdblPageWidth = width;
                mdblPageHeight = height;
            }
        }

        /// <summary>
        /// async void because it overrides a framework callback. Nothing awaits it, so exceptions
        /// from ShowPage or the title bar rebuild are caught here and shown with a message naming
        /// the page.
        /// </summary>
        protected override async void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            if (mblnCurrentPageChangedEventEnabled)
            {
                try
                {
                    // The map page gets the filter button in place of the ellipsis. On leaving it,
                    // the swap is reversed only when the filter item is actually present, so the
                    // ellipsis isn't added twice when moving between two non-map pages.
                    if (CurrentPage is MapPageV10)
                    {
                        ToolbarItems.Remove(mxamEllipsesToolbarItem);
                        ToolbarItems.Add(mxamMapPageToolbarItem);
                    }
                    else if (ToolbarItems.Contains(mxamMapPageToolbarItem))
                    {
                        ToolbarItems.Remove(mxamMapPageToolbarItem);
                        ToolbarItems.Add(mxamEllipsesToolbarItem);
                    }

                    if (CurrentPage is CenterPageV10)
                    {
                        // Each time a center page becomes the visible tab it is asked to show
                        // itself. This runs before RebuildTitleBarView, which reads the page's
                        // title.
                        await ((CenterPageV10)CurrentPage).ShowPage();
                    }

                    RebuildTitleBarView();
                }
                catch (Exception ex)
                {
                    string strErrorMessage;
                    // Picks the most specific description available: the map page, then a center
                    // page with a configured Document (for example "Error loading
                    // 'MPRO_APPOINTMENT' FORM"), otherwise a generic text.
                    if (CurrentPage != null && CurrentPage is MapPageV10)
                    {
                        strErrorMessage = "Error loading map page.";
                    }
                    else if (CurrentPage != null && CurrentPage is CenterPageV10 && ((CenterPageV10)CurrentPage).mfptCenterPageConfigV10 != null && !string.IsNullOrWhiteSpace(((CenterPageV10)CurrentPage).mfptCenterPageConfigV10.Document))
                    {
                        strErrorMessage = string.Format("Error loading '{0}' {1}",
                            ((CenterPageV10)CurrentPage).mfptCenterPageConfigV10.Document,
                            ((CenterPageV10)CurrentPage).mfptCenterPageConfigV10.Type);
                    }
                    else
                    {
                        strErrorMessage = "Error loading page.";
                    }
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, strErrorMessage, ex, StatusMessageType.Generic);
                }
            }
        }


        #region Page Initialization and Message Center Topics

        /// <summary>
        /// There are ten subscriptions, and each captures the app-instantiation timestamp at
        /// registration. If a message arrives after the app instance has been re-created (the
        /// timestamp differs), the handler unsubscribes itself instead of acting, so a stale page
        /// stops handling messages. Handlers call straight through when already on the main thread
        /// and otherwise post to it, because they change UI state.
        /// </summary>
        private void RegisterMessageCenterSubscriptions()
        {
            DateTime? datMessageCenterRegistrationTimeStamp = MobileProApp.Instance.mdatAppInstantiationTimeStamp;
            // Captured once. Only the data-update handler compares it, so a data change raised
            // after the active client profile has switched is ignored, without unsubscribing.
            int intActiveClientProfileCounterMessageCenterRegistration = MobileProApp.Instance.mintActiveClientProfileCounter;

            MessagingCenter.Subscribe<object, CenterPageConfigV10>(
               this,
               "MAINDETAILPAGEV1_MESSAGE__LOADPAGE",
               async (sender, pfptCenterPageConfigV1) =>
               {
                   // Same app instance: the page is loaded now if this is the main thread,
                   // otherwise it is queued there. The sender never waits for the load to finish.
                   if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                   {
                       if (MainThread.IsMainThread)
                       {
                           await LoadPage(pfptCenterPageConfigV1);
                       }
                       else
                       {
                           Device.BeginInvokeOnMainThread(async () =>
                           {
                               await LoadPage(pfptCenterPageConfigV1);
                           });
                       }
                   }
                   else
                   {
                       // Re-created app: this stale subscription is dropped, so later LOADPAGE
                       // messages reach only the current page instance.
                       MessagingCenter.Unsubscribe<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE");
                   }
               });

            MessagingCenter.Subscribe<object, CenterPageV10>(
                this,
                "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE",
                async (sender, pxamCenterPageV1) =>
                {
                    if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                    {
                        if (MainThread.IsMainThread)
                        {
                            // UNLOADPAGE asks for confirmation when the page has unsaved changes,
                            // whereas UNLOADPAGENOCHECK below closes it outright.
                            await UnLoadCenterPageCheck(pxamCenterPageV1);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await UnLoadCenterPageCheck(pxamCenterPageV1);
                            });
                        }
                    }
                    else
                    {
                        MessagingCenter.Unsubscribe<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE");
                    }
                });

            MessagingCenter.Subscribe<object, CenterPageV10>(
               this,
               "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK",
               (sender, pxamCenterPageV1) =>
               {
                   if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                   {
                       if (MainThread.IsMainThread)
                       {
                           UnLoadCenterPage(pxamCenterPageV1);
                       }
                       else
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               UnLoadCenterPage(pxamCenterPageV1);
                           });
                       }
                   }
                   else
                   {
                       MessagingCenter.Unsubscribe<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK");
                   }
               });

            MessagingCenter.Subscribe<object, CenterPageV10>(
               this,
               "MAINDETAILPAGEV1_MESSAGE__SETCURRENTPAGE",
               (sender, pxamCenterPageV1) =>
               {
                   if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                   {
                       if (MainThread.IsMainThread)
                       {
                           SetAsCurrentCenterPage(pxamCenterPageV1);
                       }
                       else
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               SetAsCurrentCenterPage(pxamCenterPageV1);
                           });
                       }
                   }
                   else
                   {
                       MessagingCenter.Unsubscribe<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__SETCURRENTPAGE");
                   }
               });

            MessagingCenter.Subscribe<object, SqliteStoreSqliteDBDataUpdateEvent>(
                this,
                "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE",
                (sender, SqliteStoreSqliteDBDataUpdateEvent) =>
                {
                    if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                    {
                        if (intActiveClientProfileCounterMessageCenterRegistration == MobileProApp.Instance.mintActiveClientProfileCounter)
                        {
                            // Always posted to the main thread, even when already on it. Each
                            // refresh then waits for the shared semaphore, so overlapping data
                            // updates refresh the pages one at a time.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();
                                await OnSqliteStoreSqliteDBDataUpdateEvent(SqliteStoreSqliteDBDataUpdateEvent);
                                msysSerializeMessageCentreSemaphoreSlim.Release();
                            });
                        }
                    }
                    else
                    {
                        MessagingCenter.Unsubscribe<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE");
                    }
                });

            MessagingCenter.Subscribe<object, ServerSyncRecordPrimaryKeySwappedEvent>(
                this,
                "SQLITESTORE_MESSAGE_SQLILTEPRIMARYKEYSWAPPED",
                (sender, ServerSyncRecordPrimaryKeySwappedEvent) =>
                {
                    if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                    {
                        if (MainThread.IsMainThread)
                        {
                            OnServerSyncRecordPrimaryKeySwappedEvent(ServerSyncRecordPrimaryKeySwappedEvent);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OnServerSyncRecordPrimaryKeySwappedEvent(ServerSyncRecordPrimaryKeySwappedEvent);
                            });
                        }
                    }
                    else
                    {
                        MessagingCenter.Unsubscribe<object, ServerSyncRecordPrimaryKeySwappedEvent>(this, "SQLITESTORE_MESSAGE_SQLILTEPRIMARYKEYSWAPPED");
                    }
                });

            MessagingCenter.Subscribe<object, EventArgs>(
               this,
               "MAINDETAILPAGEV1_MESSAGE__SETMENUPAGEASCURRENTPAGE",
               (sender, psysSwipeEvent) =>
               {
                   if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                   {
                       if (MainThread.IsMainThread)
                       {
                           // The message's sender is passed on as the tap sender, so analytics
                           // records it as a "Swipe" unless that sender is a Label.
                           OnXxamMenuTitleBarFrame_Tapped(sender, psysSwipeEvent);
                       }
                       else
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               OnXxamMenuTitleBarFrame_Tapped(sender, psysSwipeEvent);
                           });
                       }
                   }
                   else
                   {
                       MessagingCenter.Unsubscribe<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETMENUPAGEASCURRENTPAGE");
                   }
               });


            MessagingCenter.Subscribe<object, EventArgs>(
               this,
               "MAINDETAILPAGEV1_MESSAGE__SETHISTORYPAGEASCURRENTPAGE",
               (sender, psysSwipeEvent) =>
               {
                   if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                   {
                       if (MainThread.IsMainThread)
                       {
                           OnXxamHistoryTitleBarFrame_Tapped(sender, psysSwipeEvent);
                       }
                       else
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               OnXxamHistoryTitleBarFrame_Tapped(sender, psysSwipeEvent);
                           });
                       }
                   }
                   else
                   {
                       MessagingCenter.Unsubscribe<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETHISTORYPAGEASCURRENTPAGE");
                   }
               });

            MessagingCenter.Subscribe<object, EventArgs>(
               this,
               "MAINDETAILPAGEV1_MESSAGE__SETCENTERPAGEASCURRENTPAGE",
               (sender, psysSwipeEvent) =>
               {
                   if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                   {
                       if (MainThread.IsMainThread)
                       {
                           OnXxamCenterPageTitleBarFrame_Tapped(sender, psysSwipeEvent);
                       }
                       else
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               OnXxamCenterPageTitleBarFrame_Tapped(sender, psysSwipeEvent);
                           });
                       }
                   }
                   else
                   {
                       MessagingCenter.Unsubscribe<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETCENTERPAGEASCURRENTPAGE");
                   }
               });

            MessagingCenter.Subscribe<object, string>(
               this,
               "MAINDETAILPAGEV10_MESSAGE__SUBSCRIBETOPREVIEWREPORT",
               (sender, pstrRecordID) =>
               {
                   if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                   {
                       if (MainThread.IsMainThread)
                       {
                           // The string payload is the record ID whose next generated report
                           // should be opened automatically.
                           SubscribeToPreviewReport(pstrRecordID);
                       }
                       else
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               SubscribeToPreviewReport(pstrRecordID);
                           });
                       }
                   }
                   else
                   {
                       MessagingCenter.Unsubscribe<object, string>(this, "MAINDETAILPAGEV10_MESSAGE__SUBSCRIBETOPREVIEWREPORT");
                   }
               });
        }

        /// <summary>
        /// Mirrors the ten subscriptions made in RegisterMessageCenterSubscriptions; any
        /// subscription added there needs a matching line here.
        /// </summary>
        public void UnRegisterMessageCenterSubscriptions()
        {
            MessagingCenter.Unsubscribe<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE");
            MessagingCenter.Unsubscribe<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE");
            MessagingCenter.Unsubscribe<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK");
            MessagingCenter.Unsubscribe<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__SETCURRENTPAGE");
            MessagingCenter.Unsubscribe<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE");
            MessagingCenter.Unsubscribe<object, ServerSyncRecordPrimaryKeySwappedEvent>(this, "SQLITESTORE_MESSAGE_SQLILTEPRIMARYKEYSWAPPED");
            MessagingCenter.Unsubscribe<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETMENUPAGEASCURRENTPAGE");
            MessagingCenter.Unsubscribe<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETHISTORYPAGEASCURRENTPAGE");
            MessagingCenter.Unsubscribe<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETCENTERPAGEASCURRENTPAGE");
            MessagingCenter.Unsubscribe<object, string>(this, "MAINDETAILPAGEV10_MESSAGE__SUBSCRIBETOPREVIEWREPORT");
        }

        /// <summary>
        /// Seeds the stored size and builds both toolbar items, of which only the ellipsis starts
        /// on the toolbar. It then makes the menu page the first and current child and starts the
        /// delayed start-up work without awaiting it.
        /// </summary>
        private void Initialize()
        {
            mdblPageWidth = Width;
            mdblPageHeight = Height;

            mxamEllipsesToolbarItem = new ToolbarItem();
            mxamEllipsesToolbarItem.IconImageSource = "ic_more_vert_white_36pt.png";
            mxamEllipsesToolbarItem.Clicked += OnXxamEllipsesToolbarItem_Clicked;
            ToolbarItems.Add(mxamEllipsesToolbarItem);

            mxamMapPageToolbarItem = new ToolbarItem();
            mxamMapPageToolbarItem.IconImageSource = "outline_filter_alt_white_36pt.png";
            mxamMapPageToolbarItem.Clicked += OnXxamMapPageToolbarItem_Clicked;

            Children.Add(mxamMenuPageV10);
            CurrentPage = mxamMenuPageV10;

            // SetAnalyticsCollectionState runs synchronously inside this call; control returns
            // here at the five-second delay, and the location check happens later.
            MainDetailTabbedPageInitializedAsync();
        }

        /// <summary>
        /// async void, so nothing observes its completion or its exceptions;
        /// CheckAndRequestLocationPermission has its own try/catch.
        /// </summary>
        public async void MainDetailTabbedPageInitializedAsync()
        {
            SetAnalyticsCollectionState();

            // Waits 5000 ms before checking location permission. The check happens only if an
            // active client profile exists at that later moment.
            await Task.Delay(5000);

            //If Application has an Active Client Profile check location permission.
            if (MobileProApp.Instance.HasActiveClientProfile())
            {
                await CheckAndRequestLocationPermission();
            }
        }

        /// <summary>
        /// Analytics is enabled only when the "MobilePro.EnableAnalytics" setting exists and equals
        /// "Yes" ignoring case ("yes" and "YES" also match). A missing setting or any other value
        /// disables it. Enabling fetches the service from DependencyService, sets default user
        /// properties and logs an initial Menu screen view. Disabling clears the service reference,
        /// so every null-conditional analytics call in this page does nothing until it is set
        /// again.
        /// </summary>
        private void SetAnalyticsCollectionState()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnection = null;
            try
            {
                MProApplicationSettingStoreV10 sqlMProApplicationSettingStore = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                sqlMobileProSqliteConnection = MobileProApp.Instance.OpenSqliteConnection();

                if (sqlMProApplicationSettingStore.ApplicationSettingExists(sqlMobileProSqliteConnection, "MobilePro.EnableAnalytics") &&
                    sqlMProApplicationSettingStore.FetchApplicationSettingValue(sqlMobileProSqliteConnection, "MobilePro.EnableAnalytics").Equals("Yes", StringComparison.OrdinalIgnoreCase))
                {
                    //Enable Analytics.
                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService =  DependencyService.Get<IFirebaseAnalyticsService>();
                    // DependencyService.Get returns null when no implementation is registered,
                    // hence the null-conditional calls.
                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.SetAnalyticsCollectionEnabled(true);

                    //Set default User Property values each time Analytics is enabled.
                    MobileProApp.Instance.AnalyticsV10.SetUserProperties(sqlMobileProSqliteConnection);

                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Menu", "Initial");
                    ErrorLogger.LogError(ErrorSeverity.Info, "Analytics is enabled.", StatusMessageType.Generic);
                }
                else
                {
                    //Disable Analytics.
                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService = null;
                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.SetAnalyticsCollectionEnabled(false);
                    ErrorLogger.LogError(ErrorSeverity.Info, "Analytics is disabled.", StatusMessageType.Generic);
                }
            }
            catch (Exception ex)
            {
                // Failures are shown only as warnings and page start-up carries on.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);

                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, "Error occurred setting Analytics State.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
            }
        }

        /// <summary>
        /// Acts only when the GPS tracking setting is "yes", ignoring case. On iOS the system
        /// prompt for always-on location is requested only while the status is still Unknown.
        /// Elsewhere an in-app disclosure is shown unless the permission is already granted or
        /// secure storage records the disclosure as acknowledged. Errors are logged rather than
        /// shown, since this runs in the background after start-up.
        /// </summary>
        public async Task CheckAndRequestLocationPermission()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            try
            {
                //Check GPS Tracking Enabled Setting Value if the setting has been initialized..
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                MProApplicationSettingStoreV10 sqlMProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                string strGPSTracking = sqlMProApplicationSettingStoreV10.FetchGPSTrackingEnabledAppSetting(sqlMobileProSqliteConnectionV10);

                // Closed right after the read, so the connection isn't held open across the
                // permission awaits below.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                if (string.Equals(strGPSTracking, "yes", StringComparison.OrdinalIgnoreCase))
                {
                    var locationAlwaysStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        if (locationAlwaysStatus == PermissionStatus.Unknown)
                        {
                            await Permissions.RequestAsync<Permissions.LocationAlways>();
                        }
                    }
                    else
                    {
                        //Show GPS Tracking Disclosure Alert.
                        var StoredDisclosureStatus =
                            await SecureStorage.GetAsync("MPRO_GPS_DISCLOSURE_ACKNOWLEDGED_KEY");
                        // The acknowledgement check is an exact, case-sensitive match on "yes"; a
                        // missing key (null) or any other value shows the disclosure again.
                        if (locationAlwaysStatus != PermissionStatus.Granted &&
                            !string.Equals(StoredDisclosureStatus, "yes"))
                        {
                            await MobileProApp.Instance.GPSTrackingV10.ShowGPSTrackingDisclosure();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                ErrorLogger.LogError(ErrorSeverity.Error, "Error opening GPS Tracking Disclosure Page.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }
        #endregion
        /// <summary>
        /// This method returns the Context menu items of the current Center Page.
        /// </summary>
        public List<ContextMenuItem> GetContextMenuItems()
        {
            // Non-center pages such as the menu or history tab yield an empty list, so the action
            // sheet then offers only Cancel.
            return ((CurrentPage is CenterPageV10) ? ((CenterPageV10)CurrentPage).GetContextMenuItems() : new List<ContextMenuItem>());
        }

        /// <summary>
        /// This Method Shows the list of Context Menu Items in the Ellipses Context Menu.
        /// </summary>
        public async void OnXxamEllipsesToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Runs only when StartUIEvent returns true; EndUIEvent is then called in finally on
            // every path, including errors.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    List<ContextMenuItem> lstContextMenuItems = GetContextMenuItems();
                    // Each button label is "ActionName EntityName", and the chosen label is
                    // matched back with the same concatenation. Two items with identical labels
                    // resolve to the first one, and only the action name is passed to the page.
                    string strAction = await DisplayActionSheet(@"Available Actions", "Cancel", null,
                        lstContextMenuItems.Select(i => i.ActionName + " " + i.EntityName).ToArray());
                    if (strAction != null && !strAction.Equals("Cancel"))
                    {
                        ContextMenuItem xamSelectedMenuItem = lstContextMenuItems.Where(i => strAction == i.ActionName + " " + i.EntityName).FirstOrDefault();
                        if (xamSelectedMenuItem != null)
                        {
                            await ((CenterPageV10)CurrentPage).ContextMenuSelected(xamSelectedMenuItem.ActionName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error showing main app context menu.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private async Task AnimateSyncProgressBar()
        {
            // Starts a fresh loop with Color.Default as the previous colour, so GetNextColor
            // begins at the first colour in the list.
            await AnimateSyncProgressBar(Color.Default, DateTime.MinValue);
        }

        /// <summary>
        /// One sweep of the sync bar, then scheduling of the next. The box slides from its current
        /// offset to twice the holder's width over 1000 ms, then jumps back to minus the holder's
        /// width. If the bar is still visible, it gets its colour and a one-shot 1-second timer
        /// calls this method again with the last colour, the last check time and the colour-mode
        /// flag. The loop ends when the bar has been hidden, or when the active client profile has
        /// changed since this sweep began.
        /// </summary>
        private async Task AnimateSyncProgressBar(Color psysLastUsedColor, DateTime pdatLastShowSyncSpecificColorsCheck, bool blnShowSyncSpecificColors = false)
        {
            bool blnContinueTimer = true;
            List<Color> lstColors = new List<Color>();
            Color xmfSelectedColor = psysLastUsedColor;
            int intActiveClientProfileCounterAtTimerStart = MobileProApp.Instance.mintActiveClientProfileCounter;

            await xxamSyncProgressBarBoxView.TranslateTo(xxamSyncProgressBarHolderStackLayout.Width * 2, 0, 1000,
               Easing.Linear);

            // Minus the holder's width puts the box just left of the visible area, so the next
            // sweep enters from the left edge.
            xxamSyncProgressBarBoxView.TranslationX = -xxamSyncProgressBarHolderStackLayout.Width;

            // Checked under the shared lock so Show, Hide and the loop agree. When the bar is
            // hidden, the animating flag is cleared here, which is what lets ShowSyncProgressBar
            // start a new loop later.
            lock (mobjProgressBarLock)
            {
                if (!mblnProgressBarIsVisible)
                {
                    blnContinueTimer = false;
                    mblnProgressBarIsAnimating = false;
                }
            }

            if (blnContinueTimer)
            {
                // Re-reads whether Info severity is active for the error log or notifications when
                // the Seconds component of the span since the last check is above 30. Otherwise
                // the flag passed in from the previous sweep is kept.
                if (DateTime.Now.Subtract(pdatLastShowSyncSpecificColorsCheck).Seconds > 30)
                {
                    ErrorLogV10 mobjErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
                    blnShowSyncSpecificColors = mobjErrorLog.IsActiveErrorLogSeverity(ErrorSeverity.Info) || 
                                                mobjErrorLog.IsActiveNotificationErrorSeverity(ErrorSeverity.Info);
                    pdatLastShowSyncSpecificColorsCheck = DateTime.Now;
                }

                // In colour mode, each running sync kind adds its colour (transactional,
                // attachment, initial extended, lookup, in that order) and the bar moves to the
                // next colour on each sweep. With none running, the previous colour stays. Without
                // Info severity the bar simply uses the AccentColor resource.
                if (blnShowSyncSpecificColors)
                {
                    if (MobileProApp.Instance.IsTransactionalServerSyncInProgress())
                    {
                        lstColors.Add(Color.FromHex("2ee6df"));
                    }

                    if (MobileProApp.Instance.IsAttachmentServerSyncInProgress())
                    {
                        lstColors.Add(Color.FromHex("2ee662"));
                    }

                    if (MobileProApp.Instance.IsInitialExtendedServerSyncInProgress())
                    {
                        lstColors.Add(Color.FromHex("e62e2e"));
                    }

                    if (MobileProApp.Instance.IsLookupServerSyncInProgress())
                    {
                        lstColors.Add(Color.FromHex("fcfc19"));
                    }

                    if (lstColors.Count > 0)
                    {
                        xmfSelectedColor = GetNextColor(psysLastUsedColor, lstColors);
                        // The colour read back from the view is what is carried to the next sweep,
                        // so GetNextColor looks up the colour the bar really shows.
                        xxamSyncProgressBarBoxView.BackgroundColor = xmfSelectedColor;
                        psysLastUsedColor = xxamSyncProgressBarBoxView.BackgroundColor;
                    }
                }
                else
                {
                    xxamSyncProgressBarBoxView.BackgroundColor = (Color)Application.Current.Resources["AccentColor"];
                }

                // The callback returns false, so the timer fires once. The next sweep is posted to
                // the main thread because it animates a view.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (intActiveClientProfileCounterAtTimerStart == MobileProApp.Instance.mintActiveClientProfileCounter)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Color LastUsedColor = psysLastUsedColor;
                            await AnimateSyncProgressBar(LastUsedColor, pdatLastShowSyncSpecificColorsCheck, blnShowSyncSpecificColors);
                        });
                    }

                    return false;
                });
            }
        }

        /// <summary>
        /// Returns the colour after the last used one, wrapping round to the first. With [A, B, C]:
        /// last A gives B, last B gives C, and last C (the final index) gives A. Color.Default, or
        /// a colour no longer in the list, also gives A. An empty list throws, and that is rethrown
        /// as a generic exception; AnimateSyncProgressBar calls this only with at least one colour.
        /// </summary>
        public Color GetNextColor(Color psysLastUsedColor, List<Color> plstColorList)
        {
            try
            {
                Color xamNextColor = plstColorList[0];
                if (psysLastUsedColor != Color.Default)
                {
                    var intCurrentIndex = plstColorList.IndexOf(psysLastUsedColor);
                    if (plstColorList.Count > 1 && intCurrentIndex > -1 && intCurrentIndex != plstColorList.Count - 1)
                    {
                        xamNextColor = plstColorList[++intCurrentIndex];
                    }
                }

                return xamNextColor;
            }
            catch
            {
                throw new Exception("Error rendering Sync Progress Bar.");
            }
        }

        /// <summary>
        /// Hides the bar only when it is visible and none of the four sync kinds is still running,
        /// so a hide request during an ongoing sync is ignored. The screen is allowed to sleep
        /// again. The animation loop isn't stopped here; it notices the hidden state at the end of
        /// its current sweep.
        /// </summary>
        public void HideSyncProgressBar()
        {
            lock (mobjProgressBarLock)
            {
                if (mblnProgressBarIsVisible &&
                   !MobileProApp.Instance.IsTransactionalServerSyncInProgress() &&
                   !MobileProApp.Instance.IsAttachmentServerSyncInProgress() &&
                   !MobileProApp.Instance.IsInitialExtendedServerSyncInProgress() &&
                   !MobileProApp.Instance.IsLookupServerSyncInProgress())
                {
                    mblnProgressBarIsVisible = false;
                    xxamSyncProgressBarBoxView.IsVisible = false;
                    DeviceDisplay.KeepScreenOn = false;
                }
            }
        }

        /// <summary>
        /// Starts a loop only when the bar is neither visible nor still animating. The flags,
        /// visibility and keep-screen-on are set under the lock, but the animation is started after
        /// leaving it. Keep-screen-on stays in force until HideSyncProgressBar succeeds.
        /// </summary>
        public void ShowSyncProgressBar()
        {
            bool blnAnimateSyncProgressBar = false;
            lock (mobjProgressBarLock)
            {
                if (!mblnProgressBarIsVisible && !mblnProgressBarIsAnimating)
                {
                    blnAnimateSyncProgressBar = true;
                    mblnProgressBarIsVisible = true;
                    mblnProgressBarIsAnimating = true;
                    xxamSyncProgressBarBoxView.IsVisible = true;
                    DeviceDisplay.KeepScreenOn = true;
                }
            }

            if (blnAnimateSyncProgressBar)
            {
                // Not awaited: the loop runs on its own, rescheduling itself through timers, and
                // this call returns at once.
                AnimateSyncProgressBar();
            }
        }

        /// <summary>
        /// Runs once per data-change message, serialised by the semaphore in the subscription.
        /// Every page in the nav history is refreshed for the changed entity and told whether it is
        /// the current page. When the entity is exactly "Attachments" and at least one preview
        /// subscription exists, LoadPreviewReport then checks for newly generated reports.
        /// </summary>
        public async Task OnSqliteStoreSqliteDBDataUpdateEvent(SqliteStoreSqliteDBDataUpdateEvent pfptSqliteStoreSqliteDBDataUpdateEvent)
        {
            ErrorSeverity enmDefaultErrorSeverity = ErrorSeverity.Error;
            try
            {
                //Update Pages in NavHistory
                for (int intIndex = 0; intIndex < mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count; intIndex++)
                {
                    // The entity name and the page's current flag are passed; what each page
                    // reloads is decided inside RefreshPage.
                    await mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].RefreshPage(
                        pfptSqliteStoreSqliteDBDataUpdateEvent.mstrEntity, 
                        mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].mblnIsCurrentCenterPage);
                }

                //Load subscribed preview document if it exists.
                if (mdicPreviewReportIDLastDocumentIndex.Count > 0 && string.Equals(pfptSqliteStoreSqliteDBDataUpdateEvent.mstrEntity, "Attachments"))
                {
                    LoadPreviewReport();
                }
            }
            catch (Exception ex)
            {
                // A MobileProException carries its own severity, which replaces the default Error
                // level in the dialogue.
                if (ex is MobileProException)
                {
                    enmDefaultErrorSeverity = ((MobileProException)ex).ErrorSeverity;
                }

                ErrorLogger.ShowErrorDialogue(enmDefaultErrorSeverity, ex.Message ?? "Failed to refresh '" + pfptSqliteStoreSqliteDBDataUpdateEvent.mstrEntity + "' record.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Records the baseline, the document index of the record's last unsigned report as it is
        /// now. Calling again for the same ID overwrites the baseline instead of adding an entry.
        /// Example: subscribing when the last index is 41 stores 41, and a later Attachments update
        /// that finds index 42 opens that report.
        /// </summary>
        public void SubscribeToPreviewReport(string pstrRecordID)
        {
            //Find and Save the last document index for the Report to the given PrimaryKeyValue (RecordID)
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            try
            {
                AttachmentStoreV10 sqlAttachmentSchemaV10 = MobileProVersionFactory.CreateVersionedObject<AttachmentStoreV10>();
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                int intDocumentIndex = sqlAttachmentSchemaV10.GetDocumentIndexOfLastUnsignedReport(sqlMobileProSqliteConnectionV10, pstrRecordID);
                // The connection is closed before the dictionary is touched; the index lookup is
                // the only database work here.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                if (!mdicPreviewReportIDLastDocumentIndex.ContainsKey(pstrRecordID))
                {
                    mdicPreviewReportIDLastDocumentIndex.Add(pstrRecordID, intDocumentIndex);
                }
                else
                {
                    mdicPreviewReportIDLastDocumentIndex[pstrRecordID] = intDocumentIndex;
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occured while trying to register for preview report.", ex, StatusMessageType.Sqlite);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }

        }

        /// <summary>
        /// For each subscribed record ID it re-reads the last unsigned report index. When that
        /// index is higher than the stored baseline, the subscription is removed, so each
        /// subscription opens at most one report, and the attachment record at that index is
        /// fetched. If its MobileProFilePath is empty, the attachment is synced from the server and
        /// read again. The viewer is requested through a LOADPAGE message with a NAVSTACKPAGE
        /// config whose ID is the file path and whose title is the document name; LoadPage routes
        /// it to LoadNavStackPage.
        /// </summary>
        protected void LoadPreviewReport()
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            AttachmentStoreV10 sqlAttachmentSchemaV10;
            DynamicTableRecordV10 xamAttachmentRecord = null;
            CenterPageConfigV10 xamCenterPageConfigV1;

            bool blnLoadDocument = false;

            try
            {
                if (mblnLoadPreviewInProgress == false)
                {
                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogEvent("preview_report_show");
                    mblnLoadPreviewInProgress = true;
                    sqlAttachmentSchemaV10 = MobileProVersionFactory.CreateVersionedObject<AttachmentStoreV10>();

                    // Iterates over a copy because entries are removed inside the loop, and
                    // changing a Dictionary while enumerating it throws.
                    foreach (var xmfReportPrimaryKey in mdicPreviewReportIDLastDocumentIndex.ToDictionary(keyValuePair => keyValuePair.Key, keyValuePair => keyValuePair.Value))
                    {
                        // A short-lived connection is opened and disposed around each query, so
                        // none is held during SyncAttachmentFromServer or while the load message
                        // is handled.
                        sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        var intDocumentIndex = sqlAttachmentSchemaV10.GetDocumentIndexOfLastUnsignedReport(sqlMobileProSqliteConnectionV10, xmfReportPrimaryKey.Key);
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                        // An equal or lower index means no new report yet; the subscription stays
                        // for the next Attachments update.
                        if (intDocumentIndex > xmfReportPrimaryKey.Value)
                        {
                            // Always remove and update PrimaryKeys because we are "in a loop" and will have more than one. 
                            if (mdicPreviewReportIDLastDocumentIndex.ContainsKey(xmfReportPrimaryKey.Key))
                            {
                                mdicPreviewReportIDLastDocumentIndex.Remove(xmfReportPrimaryKey.Key);
                            }

                            //New Document! Fetch Attachment to check if Record is Synced or Local.
                            sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                            xamAttachmentRecord = sqlAttachmentSchemaV10.Fetch(sqlMobileProSqliteConnectionV10, "Attachment", intDocumentIndex);
                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                            if (xamAttachmentRecord != null)
                            {
                                // An empty path leads to a server sync of the attachment at that
                                // index followed by a second read of its record.
                                if (string.IsNullOrWhiteSpace(xamAttachmentRecord["MobileProFilePath"].ValueString))
                                {
                                    //Attachment Not Loaded In UI - Load Attachment & then Show Attachment Document.
                                    AttachmentUtilities.SyncAttachmentFromServer(intDocumentIndex);
                                    sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                                    xamAttachmentRecord = sqlAttachmentSchemaV10.Fetch(sqlMobileProSqliteConnectionV10, "Attachment", intDocumentIndex);
                                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                    // The viewer config reads its file path and document name from
                                    // this re-read record; blnLoadDocument is set on both
                                    // branches.
                                    blnLoadDocument = true;
                                }
                                else
                                {
                                    //File loaded and Can Open Attachment for Viewing - View the Document.
                                    blnLoadDocument = true;
                                }

                                if (blnLoadDocument)
                                {
                                    //Load attachment.

                                    xamCenterPageConfigV1 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
                                    xamCenterPageConfigV1.Type = CenterPageType.NAVSTACKPAGE;
                                    xamCenterPageConfigV1.Document = "Ralrivel.MobilePro.UI.Pages.AttachmentViewerPage.AttachmentViewerPageV10";
                                    xamCenterPageConfigV1.ID = xamAttachmentRecord["MobileProFilePath"].ValueString;
                                    xamCenterPageConfigV1.Title = xamAttachmentRecord["DocumentName"].ValueString;
                                    // Sent through MessagingCenter rather than calling LoadPage
                                    // directly, so it takes the same subscription path as any
                                    // other load request.
                                    MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", xamCenterPageConfigV1);
                                }
                            }
                        }
                    }
                    mblnLoadPreviewInProgress = false;
                }
            }
            catch (Exception ex)
            {
                mblnLoadPreviewInProgress = false;

                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occured while trying to display the preview report.", ex, StatusMessageType.Sqlite);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// The event carries parallel lists indexed together: old ID, new ID, SQL table name and ID
        /// column name for each swapped record. For each swap, every page in the nav history is
        /// updated: form and table pages replace the ID field value, and checklist pages update
        /// their attachments. The pending mapping entry is then removed under the app's lock. Its
        /// key is table name, column name and old ID joined with no separator, so table "Invoice",
        /// column "record" and old ID -5 give "Invoicerecord-5"; a null old ID adds nothing to the
        /// key.
        /// </summary>
        public void OnServerSyncRecordPrimaryKeySwappedEvent(ServerSyncRecordPrimaryKeySwappedEvent pfptServerSyncRecordPrimaryKeySwappedEvent)
        {
            try
            {
                // Swap old value with new value
                for (int intIndex = 0; intIndex < pfptServerSyncRecordPrimaryKeySwappedEvent.mlstNewIDValues.Count; intIndex++)
                {
                    //Pass new primary key to each convert the record primary key value and reload form.
                    foreach (CenterPageV10 xamCenterPageV1 in mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s)
                    {
                        if (xamCenterPageV1 is SystemFormPage)
                        {
                            ((SystemFormPage)xamCenterPageV1).UpdateIDField(
                            pfptServerSyncRecordPrimaryKeySwappedEvent.mlstOldIDValues[intIndex],
                            pfptServerSyncRecordPrimaryKeySwappedEvent.mlstNewIDValues[intIndex],
                            pfptServerSyncRecordPrimaryKeySwappedEvent.SQLTableNames[intIndex],
                            pfptServerSyncRecordPrimaryKeySwappedEvent.mlstIDFieldColumnNames[intIndex],
                            true);
                        }
                        if (xamCenterPageV1 is ChecklistPageV10)
                        {
                            ((ChecklistPageV10)xamCenterPageV1).UpdateChecklistAttachments(
                                pfptServerSyncRecordPrimaryKeySwappedEvent.SQLTableNames[intIndex],
                                pfptServerSyncRecordPrimaryKeySwappedEvent.mlstOldIDValues[intIndex],
                                pfptServerSyncRecordPrimaryKeySwappedEvent.mlstNewIDValues[intIndex]);
                        }
                        
                        if (xamCenterPageV1 is SystemTablePageV10 xamSystemTablePageV10)
                        {
                            xamSystemTablePageV10.UpdateIDField(
                                pfptServerSyncRecordPrimaryKeySwappedEvent.mlstOldIDValues[intIndex],
                                pfptServerSyncRecordPrimaryKeySwappedEvent.mlstNewIDValues[intIndex],
                                pfptServerSyncRecordPrimaryKeySwappedEvent.SQLTableNames[intIndex],
                                pfptServerSyncRecordPrimaryKeySwappedEvent.mlstIDFieldColumnNames[intIndex],
                                true);
                        }
                    }

                    // The mapping entry for this swap is removed only after every open page has
                    // been updated for it.
                    lock (MobileProApp.Instance.mobjPrimaryKeySwappedMappingLock)
                    {
                        MobileProApp.Instance.mdicPrimaryKeySwappedMapping.Remove(pfptServerSyncRecordPrimaryKeySwappedEvent.SQLTableNames[intIndex] + pfptServerSyncRecordPrimaryKeySwappedEvent.mlstIDFieldColumnNames[intIndex] + pfptServerSyncRecordPrimaryKeySwappedEvent.mlstOldIDValues[intIndex]?.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to swap device ID for new record.", ex, StatusMessageType.Generic);
            }
        }


        #region Loading Pages
        /// <summary>
        /// Dispatches by page type. Form, table, checklist and map go to LoadCenterPage, web pages
        /// to LoadWebPage, external apps to LoadExternalApp, and NAVSTACKPAGE pushes onto the
        /// navigation stack. UNDEFINED shows an error, and a type not listed does nothing. Errors
        /// thrown by the loaders are shown with the page title.
        /// </summary>
        public async Task LoadPage(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            try
            {
                switch (pfptCenterPageConfigV10.Type)
                {
                    case CenterPageType.UNDEFINED:
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                            "Page type is undefined or not supported.", StatusMessageType.Generic);
                        break;
                    case CenterPageType.FORM:
                    case CenterPageType.TABLE:
                    case CenterPageType.CHECKLIST:
                    case CenterPageType.MAP:
                        await LoadCenterPage(pfptCenterPageConfigV10);
                        break;
                    case CenterPageType.WEBPAGE:
                        await LoadWebPage(pfptCenterPageConfigV10.URL);
                        break;
                    case CenterPageType.EXTERNALAPP:
                        await LoadExternalApp(pfptCenterPageConfigV10);
                        break;
                    case CenterPageType.NAVSTACKPAGE:
                        await LoadNavStackPage(pfptCenterPageConfigV10);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to Load " + pfptCenterPageConfigV10.Title,
                    ex, StatusMessageType.Generic);
            }
            finally
            {
                // Sent in finally, so listeners hear about every request, with its config, whether
                // it succeeded, failed or was ignored.
                MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED",
                    pfptCenterPageConfigV10);
            }
        }

        /// <summary>
        /// The URL field carries pipe-separated name=value pairs. The whole string is lower-cased
        /// before parsing, so names and values are lower case for every target except email. Email
        /// re-parses the original string and lower-cases only the names, so addresses, subject and
        /// body keep their case. Example: "target=Email|Subject=Hello" gives target "email", and
        /// subject "Hello" for the email call. A value containing '=' keeps only the part before
        /// it. A pair without '=' or a repeated name throws and is rethrown as a
        /// MobileProException; a missing or unknown target does nothing.
        /// </summary>
        public async Task LoadExternalApp(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            try
            {
                Dictionary<string, string> xmfNameValue;
                xmfNameValue = pfptCenterPageConfigV10.URL.ToLower().Split('|').Select(strParameter => strParameter.Split('=')).ToDictionary(row => row[0], row => row[1]);

                if (xmfNameValue.ContainsKey("target"))
                {
                    switch (xmfNameValue["target"])
                    {
                        case "map":
                            {
                                //Initiate Map
                                await InitiateLoadingExternalMap(xmfNameValue);
                                break;
                            }
                        case "paysimple":
                            {
                                await InitiatePaymentToPaySimpleAppConnect(xmfNameValue);
                                break;
                            }
                        case "phone":
                            {
                                InitiatePhoneCall(xmfNameValue);
                                break;
                            }
                        case "sms":
                            {
                                await InitiateSendSMS(xmfNameValue);
                                break;
                            }
                        case "email":
                            {
                                // Re-parsed from the original URL: names are lower-cased, values
                                // are left as written.
                                Dictionary<string, string> xmfEmailNameValues =
                                    pfptCenterPageConfigV10.URL.Split('|').Select(strParameter => strParameter.Split('=')).ToDictionary(row => row[0].ToLower(), row => row[1]);
                                //Initiate Email.
                                await InitiateSendEmail(xmfEmailNameValues);
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error loading external app.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Does nothing unless "addresses" is present and non-empty. The value is split on commas
        /// with no trimming, so "a, b" gives a second recipient that starts with a space. Body and
        /// subject are optional.
        /// </summary>
        public async Task InitiateSendEmail(Dictionary<string, string> pdicKeyVal)
        {
            try
            {
                if (pdicKeyVal.ContainsKey("addresses") && !string.IsNullOrEmpty(pdicKeyVal["addresses"]))
                {
                    EmailV10 mobjEmail = MobileProVersionFactory.CreateVersionedObject<EmailV10>();
                    EmailMessage message = new EmailMessage
                    {
                        To = pdicKeyVal["addresses"].Split(',').ToList(),
                    };

                    if (pdicKeyVal.ContainsKey("body"))
                    {
                        message.Body = pdicKeyVal["body"];
                    }

                    if (pdicKeyVal.ContainsKey("subject"))
                    {
                        message.Subject = pdicKeyVal["subject"];
                    }

                    await mobjEmail.ComposeEmailAsync(message);
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error initiating email to " + pdicKeyVal["addresses"],
                    ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Opens the dialer only when "phonenumber" is present and non-empty; otherwise nothing
        /// happens.
        /// </summary>
        public void InitiatePhoneCall(Dictionary<string, string> pdicKeyVal)
        {
            try
            {
                if (pdicKeyVal.ContainsKey("phonenumber") && !string.IsNullOrEmpty(pdicKeyVal["phonenumber"]))
                {
                    PhoneV10 mobjPhone = MobileProVersionFactory.CreateVersionedObject<PhoneV10>();
                    mobjPhone.OpenPhoneDialer(pdicKeyVal["phonenumber"]);
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error initiating phone call to " + pdicKeyVal["phonenumber"], ex, StatusMessageType.Generic);
            }

        }

        /// <summary>
        /// Opens the SMS composer for "phonenumber", with the "message" value as text when present
        /// and non-empty, or an empty text otherwise. Without a phone number nothing happens.
        /// </summary>
        public async Task InitiateSendSMS(Dictionary<string, string> pdicKeyVal)
        {
            try
            {
                if (pdicKeyVal.ContainsKey("phonenumber") && !string.IsNullOrEmpty(pdicKeyVal["phonenumber"]))
                {
                    PhoneV10 mobjPhone = MobileProVersionFactory.CreateVersionedObject<PhoneV10>();
                    if (pdicKeyVal.ContainsKey("message") && !string.IsNullOrEmpty(pdicKeyVal["message"]))
                    {

                        await mobjPhone.SendSms(pdicKeyVal["phonenumber"], pdicKeyVal["message"]);
                    }
                    else
                    {
                        await mobjPhone.SendSms(pdicKeyVal["phonenumber"], "");

                    }
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error initiating phone call to " + pdicKeyVal["phonenumber"], ex, StatusMessageType.Generic);
            }

        }

        /// <summary>
        /// Requires a non-empty "id", sent as the purchase order number. "amount" and "description"
        /// must also be present, or the lookup throws and surfaces as a MobileProException; first
        /// name, last name and email default to empty strings. Values arrive lower-cased from
        /// LoadExternalApp. The payment object is serialised to JSON, URL-encoded and placed in the
        /// data parameter of the make-payment URL. OnPaymentComplete, reached through
        /// HandleCustomURLSchemeInvoked with host "paymentcomplete", handles the reply.
        /// </summary>
        public async Task InitiatePaymentToPaySimpleAppConnect(Dictionary<string, string> pdicKeyVal)
        {
            string strRequestURL;
            try
            {
                if (pdicKeyVal.ContainsKey("id") && !string.IsNullOrEmpty(((string)pdicKeyVal["id"])))
                {
                    string strMakePaymentData = HttpUtility.UrlEncode(JsonConvert.SerializeObject(new MakePayment
                    {
                        Customer = new Customer
                        {
                            FirstName = pdicKeyVal.ContainsKey("firstname") ? (string)pdicKeyVal["firstname"] : "",
                            LastName = pdicKeyVal.ContainsKey("lastname") ? (string)pdicKeyVal["lastname"] : "",
                            Email = pdicKeyVal.ContainsKey("email") ? (string)pdicKeyVal["email"] : ""
                        },
                        Total = ((string)pdicKeyVal["amount"]),
                        Description = ((string)pdicKeyVal["description"]),
                        PurchaseOrderNumber = ((string)pdicKeyVal["id"])
                    }));

                    strRequestURL = "paysimple-v1://make-payment/?data=" + strMakePaymentData;
                    // Checked against the bare scheme first, so a device without the payment app
                    // gets an error dialogue instead of a failed launch.
                    if (await Launcher.CanOpenAsync("paysimple-v1://"))
                    {
                        await Launcher.OpenAsync(strRequestURL);
                    }
                    else
                    {
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                            "Unable to Open PaySimple AppConnect to complete payment.", StatusMessageType.Generic);
                    }
                }
                else
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                        "Invoice record number missing. Unable to start payment.", StatusMessageType.Generic);
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error initiating payment to PaySimple.", ex, StatusMessageType.Generic);
            }

        }

        public void HandleCustomURLSchemeInvoked(string pstrURL)
        {
            UriBuilder xamUriBuilder = new UriBuilder(pstrURL);
            string strHost = xamUriBuilder.Host;

            switch (strHost)
            {
                case "paymentcomplete":
                    {
                        OnPaymentComplete(HttpUtility.ParseQueryString(xamUriBuilder.Query).Get("data"));
                        break;
                    }
                case "loadappointment":
                    {
                        OnLoadAppointment(xamUriBuilder.Path.Substring(1));
                        break;
                    }
            }
        }

        public void OnLoadAppointment(string pstrAppointmentID)
        {
            try
            {
                // If a page is pushed on the navigation stack, the top one is popped first.
                // PopAsync isn't awaited, so the load request below is sent while the pop may
                // still be running.
                if (Navigation.NavigationStack.Count > 1)
                {
                    Navigation.PopAsync();
                }

                CenterPageConfigV10 xamCenterPageConfigV1 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
                xamCenterPageConfigV1.Type = CenterPageType.FORM;
                xamCenterPageConfigV1.Document = "MPRO_APPOINTMENT";
                xamCenterPageConfigV1.ID = pstrAppointmentID;
                xamCenterPageConfigV1.Title = "Appointment";
                MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", xamCenterPageConfigV1);
            }
            catch (Exception ConnrolException)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Opening Appt " + pstrAppointmentID, ConnrolException, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Handles the payment app's reply, and only an Authorized status writes data. A
        /// PaymentTransaction row is filled from the reply and from the Invoice fetched by its
        /// purchase order number, then inserted and committed in one transaction. After that, a
        /// matching open invoice page is given the amount, an immediate background sync is
        /// requested, and success is shown. Failed and Cancelled only show a message; any other
        /// status does nothing.
        /// </summary>
        public void OnPaymentComplete(string pstrPaymentCompleteResponse = null)
        {
            DynamicTableStoreV10 mobjDynamicTableStore = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransaction = null;

            try
            {
                if (Navigation.NavigationStack.Count > 1)
                {
                    Navigation.PopAsync();
                }

                // A missing or unparsable response throws here and ends in the catch with the
                // reconciliation message.
                PaymentComplete xamPaymentComplete = JsonConvert.DeserializeObject<PaymentComplete>(pstrPaymentCompleteResponse);

                if (xamPaymentComplete.Status == PaymentStatus.Authorized)
                {
                    sqlMobileProSqliteTransaction = MobileProApp.Instance.BeginSqliteTransaction();

                    // The new record, the invoice lookup and the key query all use the same
                    // transaction.
                    DynamicTableRecordV10 mobjPaymentTransactionRecord = mobjDynamicTableStore.NewRecord("PaymentTransaction", sqlMobileProSqliteTransaction);

                    DynamicTableRecordV10 mobjInvoiceRecord = mobjDynamicTableStore.Fetch(sqlMobileProSqliteTransaction,
                        "Invoice", xamPaymentComplete.PurchaseOrderNumber);

                    int? SmallestRecordPrimaryKey = mobjDynamicTableStore.FetchSmallestIntegerPrimaryKey(
                        sqlMobileProSqliteTransaction, "PaymentTransaction",
                        "record");

                    // New rows get a key below every existing one. With no rows, or a smallest key
                    // of 0 or more, the configured starting value is used; otherwise one less than
                    // the smallest, so a smallest key of -3 gives -4.
                    if (SmallestRecordPrimaryKey == null || SmallestRecordPrimaryKey > -1)
                    {
                        SmallestRecordPrimaryKey = SysUtilsV10.cintInitialValueForNewIntegerPrimaryKeyRecords;
                    }
                    else
                    {
                        SmallestRecordPrimaryKey = SmallestRecordPrimaryKey - 1;
                    }

                    mobjPaymentTransactionRecord["record"].ValueInt =
                        SmallestRecordPrimaryKey;

                    mobjPaymentTransactionRecord["TransactionId"]
                        .ValueString = xamPaymentComplete.PaymentId.ToString();
                    mobjPaymentTransactionRecord["TransactionDate"]
                        .ValueDateTime = DateTime.Now;
                    mobjPaymentTransactionRecord["TransactionAmount"]
                        .ValueDouble = xamPaymentComplete.AmountPaid;
                    mobjPaymentTransactionRecord["TransactionType"]
                        .ValueString = xamPaymentComplete.PaymentType.ToString();
                    mobjPaymentTransactionRecord["TransactionSubType"]
                        .ValueString = xamPaymentComplete.PaymentSubType.ToString();
                    mobjPaymentTransactionRecord["TransactionCard"]
                        .ValueString = xamPaymentComplete.LastFour.ToString();
                    mobjPaymentTransactionRecord["TransactionAccountId"]
                        .ValueString = xamPaymentComplete.AccountId.ToString();
                    mobjPaymentTransactionRecord["TransactionStatus"]
                        .ValueString = xamPaymentComplete.Status.ToString();
                    mobjPaymentTransactionRecord["TransactionErrorMessage"].ValueString = string.IsNullOrEmpty(xamPaymentComplete.ErrorMessage) ? "" : xamPaymentComplete.ErrorMessage.ToString();
                    mobjPaymentTransactionRecord["CompanyCode"]
                        .ValueString = mobjInvoiceRecord["BillToCompanyCode"].ValueString;
                    mobjPaymentTransactionRecord["Notes"]
                        .ValueString = mobjInvoiceRecord["InvoiceDescription"]
                            .ValueString;
                    mobjPaymentTransactionRecord["InvoiceNumber"]
                        .ValueString =
                        mobjInvoiceRecord["InvoiceNumber"].ValueString;
                    mobjPaymentTransactionRecord["IncidentNumber"]
                        .ValueInt = mobjInvoiceRecord["IncidentNumber"].ValueInt;
                    mobjPaymentTransactionRecord["ProjectNumber"]
                        .ValueString = mobjInvoiceRecord["ProjectNumber"]
                        .ValueString;
                    mobjPaymentTransactionRecord["PaymentPlatform"]
                        .ValueString = "PaySimple";

                    mobjDynamicTableStore.InsertUpdateDelete(sqlMobileProSqliteTransaction,
                        "PaymentTransaction", mobjPaymentTransactionRecord, false, null, false);
                    // Committed before the invoice page and the sync request are notified.
                    sqlMobileProSqliteTransaction.CommitSqliteTransaction();
                    MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransaction);

                    // Only an open invoice page whose ID equals this purchase order number is
                    // updated in place.
                    if (CurrentPage is InvoicePageV10 && ((InvoicePageV10)CurrentPage).mfptCenterPageConfigV10.ID ==
                        xamPaymentComplete.PurchaseOrderNumber)
                    {
                        ((InvoicePageV10)CurrentPage).AsSoonAsPaymentIsComplete(xamPaymentComplete.AmountPaid);
                    }

                    MessagingCenter.Send<object, SERVERDATASYNCTYPE>(
                        this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC",
                        SERVERDATASYNCTYPE.ImmediateBackgroundSync);

                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Info, "The Payment went through successfully.", StatusMessageType.Generic);

                }
                else if (xamPaymentComplete.Status == PaymentStatus.Failed)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "The Payment failed to go through.", StatusMessageType.Generic);
                }
                else if (xamPaymentComplete.Status == PaymentStatus.Cancelled)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "The Payment was cancelled.", StatusMessageType.Generic);
                }

            }
            catch (Exception ex)
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransaction);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to upload the payment confirmation to the server. Please contact support to reconcile the transaction if necessary.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransaction);
            }
        }

        /// <summary>
        /// Needs a "location" value, used as the placemark's street and as the query text in URLs;
        /// it arrives lower-cased from LoadExternalApp. Navigation mode accepts driving, bicycling,
        /// transit and walking, and anything else means none. On Android the platform map is opened
        /// through Map.OpenAsync. Elsewhere the Google Maps scheme is used when it can be opened:
        /// q= for a plain search, or daddr= with directionsmode set to the enum name such as
        /// "Driving". Otherwise an Apple Maps URL (q= or daddr=) is opened without a travel mode.
        /// strMapAppName only feeds the error messages.
        /// </summary>
        public async Task InitiateLoadingExternalMap(Dictionary<string, string> pdicKeyVal)
        {
            Placemark xamPlacemark = new Placemark();
            MapLaunchOptions MapLaunchOptions = new MapLaunchOptions() { NavigationMode = NavigationMode.None };
            string strMapAppName = "Maps";
            try
            {
                if (pdicKeyVal.ContainsKey("location"))
                {
                    xamPlacemark.Thoroughfare = pdicKeyVal["location"];

                    if (pdicKeyVal.ContainsKey("navigationmode"))
                    {
                        switch (pdicKeyVal["navigationmode"])
                        {
                            case "driving":
                                {
                                    MapLaunchOptions.NavigationMode = NavigationMode.Driving;
                                    break;
                                }
                            case "bicycling":
                                {
                                    MapLaunchOptions.NavigationMode = NavigationMode.Bicycling;
                                    break;
                                }
                            case "transit":
                                {
                                    MapLaunchOptions.NavigationMode = NavigationMode.Transit;
                                    break;
                                }
                            case "walking":
                                {
                                    MapLaunchOptions.NavigationMode = NavigationMode.Walking;
                                    break;
                                }
                            default:
                                {
                                    MapLaunchOptions.NavigationMode = NavigationMode.None;
                                    break;
                                }
                        }
                    }
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        strMapAppName = "Google Maps";
                        await Map.OpenAsync(xamPlacemark, MapLaunchOptions);
                    }
                    else
                    {
                        if (await Launcher.CanOpenAsync("comgooglemaps://"))
                        {
                            strMapAppName = "Google Maps";
                            if (MapLaunchOptions.NavigationMode == NavigationMode.None)
                            {
                                await Launcher.OpenAsync("comgooglemaps://?q=" + xamPlacemark.Thoroughfare);
                            }
                            else
                            {
                                await Launcher.OpenAsync("comgooglemaps://?daddr=" +
                                                                         xamPlacemark.Thoroughfare +
                                                                         "&directionsmode=" + MapLaunchOptions.NavigationMode.ToString());
                            }
                        }
                        else
                        {
                            if (MapLaunchOptions.NavigationMode == NavigationMode.None)
                            {
                                await Launcher.OpenAsync("http://maps.apple.com/?q=" + xamPlacemark.Thoroughfare);
                            }
                            else
                            {
                                await Launcher.OpenAsync("http://maps.apple.com/?daddr=" +
                                                                         xamPlacemark.Thoroughfare);
                            }
                        }
                    }
                }
                else
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                        "Unable to open " + strMapAppName + " because location not specified properly in the Onclick Metadata.", StatusMessageType.Generic);
                }
            }
            catch (Exception ex)
            {
                throw new MobileProException("Unable to open " + strMapAppName + ".",
                    ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DISPLAYEXCLUSIVELY);
            }
        }

        /// <summary>
        /// A null or empty URL shows "Invalid URL." and returns. Otherwise the URL goes through
        /// FormatWebPageURL before being opened, and errors are shown here rather than rethrown.
        /// </summary>
        public async Task LoadWebPage(string pstrURL)
        {
            try
            {
                if (string.IsNullOrEmpty(pstrURL))
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Invalid URL.", StatusMessageType.Generic);
                    return;
                }
                WebPageV10 mobjWebPage = MobileProVersionFactory.CreateVersionedObject<WebPageV10>();

                await mobjWebPage.OpenWebPageAsync(mobjWebPage.FormatWebPageURL(pstrURL));
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Unable to open Webpage: " + pstrURL, ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Document holds a type name to instantiate. The page is pushed only when the created
        /// object is a MobileProNavStackPageV10 and its Initialize accepts the config; otherwise
        /// the request ends silently.
        /// </summary>
        private async Task LoadNavStackPage(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            MobileProNavStackPageV10 xamNavStackPage;
            object MobileProNavStackPage = MobileProVersionFactory.CreateVersionedObject(pfptCenterPageConfigV10.Document);
            if (MobileProNavStackPage is MobileProNavStackPageV10)
            {
                xamNavStackPage = (MobileProNavStackPageV10)MobileProNavStackPage;
                if (xamNavStackPage.Initialize(pfptCenterPageConfigV10))
                {
                    await Navigation.PushAsync(xamNavStackPage);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation only when the page reports unsaved changes, and declining leaves
        /// it open. On confirmation, or with no changes, UnLoadCenterPage closes it along with its
        /// open descendants.
        /// </summary>
        public async Task UnLoadCenterPageCheck(CenterPageV10 pxamCenterPageV10)
        {
            try
            {
                bool blnUnLoadPage = true;

                if (pxamCenterPageV10.IsModified)
                {
                    blnUnLoadPage = await MobileProApp.Instance.ConfirmationPage.ShowConfirmation(ErrorSeverity.Warning,
                        "Page '" + pxamCenterPageV10.Title + "' has unsaved changes and will be closed. Continue?", "",
                        null,
                        StatusMessageType.Generic, false);
                }

                if (blnUnLoadPage)
                {
                    UnLoadCenterPage(pxamCenterPageV10);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                    "Error checking whether '" + pxamCenterPageV10.Title + "' page can be unloaded.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Closes a page together with the run of history entries right after it whose parent chain
        /// leads back to it; the run stops at the first entry that isn't a descendant. Example: for
        /// history [A, B child of A, C child of B, D], unloading A collects indices 0, 1 and 2,
        /// stops at D, and leaves [D]. A page not in the history only has its bookmark cleared.
        /// </summary>
        public void UnLoadCenterPage(CenterPageV10 pxamCenterPageV10)
        {
            try
            {
                int intIndexOfPage = mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.IndexOf(pxamCenterPageV10);
                // Cleared first, so that when RemoveExcessCachedChildren later evicts this page
                // its document type is also dropped from mdicCachedCenterPages.
                pxamCenterPageV10.mblnIsBookmarked = false;
                List<int> UnLoadList = new List<int>();
                if (intIndexOfPage > -1)
                {
                    UnLoadList.Add(intIndexOfPage);
                    if (intIndexOfPage + 1 != mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count)
                    {
                        for (int intIndex = intIndexOfPage + 1;
                            intIndex < mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count;
                            intIndex++)
                        {
                            if (!IsAncestorCenterPage(pxamCenterPageV10,
                                mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex])) break;

                            UnLoadList.Add(intIndex);
                        }
                    }

                    // Removal goes from the highest index down, so indices still waiting in the
                    // list stay valid.
                    UnLoadList = UnLoadList.OrderByDescending(intIndex => intIndex).ToList();
                    foreach (int intIndex in UnLoadList)
                    {
                        // The page being closed is removed even with unsaved changes; only its
                        // modified descendants are kept, and they are bookmarked.
                        if (pxamCenterPageV10 != mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex] &&
                            mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].IsModified)
                        {
                            mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].mblnIsBookmarked = true;
                        } 
                        else
                        {
                            // Checklist pages leave the tabs at once; other closed pages stay as
                            // cached children that GetCenterPage can reuse until they are evicted.
                            if (mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex] is ChecklistPageV10)
                            {
                                // Remove Checklist Pages from the Children
                                Children.Remove(mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex]);
                            }
                            mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.RemoveAt(intIndex);
                        }
                    }

                    // The new current page is the menu when nothing is left; otherwise the closed
                    // page's parent if it is still open, or else the first history entry.
                    if (mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count == 0)
                    {
                        CurrentPage = mxamMenuPageV10;
                        mintCurrentCenterPageIndex = -1;
                    }
                    else
                    {
                        if (mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Contains(pxamCenterPageV10.mxamParentCenterPageV10))
                        {
                            SetAsCurrentCenterPage(pxamCenterPageV10.mxamParentCenterPageV10);
                        }
                        else
                        {
                            SetAsCurrentCenterPage(mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[0]);
                        }
                    }

                    mxamNavHistoryPageV10.LoadNavItems();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error closing page " + pxamCenterPageV10.Title, ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Loads a form, table, checklist or map page. It notes whether an equal config is already
        /// in the history, adds the history tab on first use, and finds a reusable instance through
        /// GetCenterPage. If the current page has unsaved changes and the load would replace it
        /// (ROOTPAGE or REPLACECURRENTPAGE), it asks first and stops on refusal. Pages not already
        /// in the history are created or reloaded from cache, and the history is trimmed. The page
        /// is then made current, the history view and cache counts are refreshed, and excess cached
        /// tabs are evicted. Load time is logged as "initial" or "cached".
        /// </summary>
        public async Task LoadCenterPage(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            CenterPageV10 xamCenterPageV10 = null;

            bool blnUnLoadPage = true;
            bool blnPageAlreadyExistsInNavHistory;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            Stopwatch sysStopWatch = new Stopwatch();
            string strPageLoadType = "initial";
            try
            {
                sysStopWatch.Start();

                blnPageAlreadyExistsInNavHistory = (GetIndexOfPageInNavHistoryList(pfptCenterPageConfigV10) > -1);

                // Children starts with only the menu page; the history tab goes behind it on the
                // first load, and InsertCenterPage later places center pages at index 1, between
                // the two.
                if (Children.Count == 1)
                {
                    Children.Add(mxamNavHistoryPageV10);
                }

                CenterPageV10 xamCurrentCenterPageV10 = GetCurrentCenterPage();
                xamCenterPageV10 = GetCenterPage(pfptCenterPageConfigV10);

                if (xamCurrentCenterPageV10 != null && xamCurrentCenterPageV10.IsModified)
                {
                    if (Equals(pfptCenterPageConfigV10.LoadAs, LOADAS.ROOTPAGE) ||
                        Equals(pfptCenterPageConfigV10.LoadAs, LOADAS.REPLACECURRENTPAGE))
                    {
                        blnUnLoadPage = await MobileProApp.Instance.MainMobileProBasePage.ShowConfirmationDialogue(ErrorSeverity.Warning,
                            "Page '" + xamCurrentCenterPageV10.Title + "' has unsaved changes and will be closed. Continue?", StatusMessageType.Generic, false);
                    }
                }

                if (blnUnLoadPage)
                {
                    if (pfptCenterPageConfigV10.LoadAs == LOADAS.REPLACECURRENTPAGE &&
                        xamCurrentCenterPageV10 != null)
                    {
                        // Closed through the UNLOADPAGENOCHECK handler, without another
                        // unsaved-changes prompt. The config then continues as a CHILD load.
                        MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", xamCurrentCenterPageV10);
                        
                        //Reset Load As Type to Loadpage correctly.
                        pfptCenterPageConfigV10.LoadAs = LOADAS.CHILD;

                        //If unable to load TableView data first time around, after UnloadPage load CenterPage again.
                        await Task.Delay(100);

                        // The unload has changed the history and Children, so the existing-page
                        // check, the current page and the reusable instance are all looked up
                        // again.
                        blnPageAlreadyExistsInNavHistory =
                            (GetIndexOfPageInNavHistoryList(pfptCenterPageConfigV10) > -1);
                        xamCurrentCenterPageV10 = GetCurrentCenterPage();
                        xamCenterPageV10 = GetCenterPage(pfptCenterPageConfigV10);
                    }

                    // A config already open in the history skips creation and reload; the instance
                    // GetCenterPage found is made current as it is.
                    if (!blnPageAlreadyExistsInNavHistory)
                    {
                        switch (pfptCenterPageConfigV10.Type)
                        {
                            case CenterPageType.FORM:
                                {
                                    if (xamCenterPageV10 == null)
                                    {
                                        await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading " + pfptCenterPageConfigV10.Title + "...");

                                        sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                                        FormStoreV10 mobjFormStore = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                                        string strCodeBehindAssembly =
                                            mobjFormStore.FetchCodeBehindAssembly(sqlMobileProSqliteConnectionV10,
                                                pfptCenterPageConfigV10.Document);
                                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                                        // A form may name its own page class in the form store;
                                        // otherwise the generic SystemFormPage is used. The parent
                                        // is the current page only for a CHILD load from a center
                                        // page. A root load gets no parent, which makes
                                        // UpdateNavHistoryItemsOnCenterPageLoad trim the whole
                                        // history.
                                        xamCenterPageV10 = !string.IsNullOrWhiteSpace(strCodeBehindAssembly) ? (SystemFormPage)MobileProVersionFactory.CreateVersionedObject(strCodeBehindAssembly) : new SystemFormPage();
                                        xamCenterPageV10.menumOrignalMode = pfptCenterPageConfigV10.Mode;
                                        await xamCenterPageV10.LoadPage(pfptCenterPageConfigV10,
                                            IsCurrentPageACenterPage() && Equals(pfptCenterPageConfigV10.LoadAs, LOADAS.CHILD)
                                                ? (CenterPageV10)CurrentPage
                                                : null);
                                        InsertCenterPage(xamCenterPageV10);
                                    }
                                    else
                                    {
                                        // Cached reuse: the existing instance gets a new parent
                                        // and mode, and its use count goes up, which keeps it
                                        // longer in RemoveExcessCachedChildren. Its UI is then
                                        // reset and its data reloaded for the new config.
                                        strPageLoadType = "cached";
                                        ((SystemFormPage)xamCenterPageV10).mxamParentCenterPageV10 =
                                            IsCurrentPageACenterPage() &&
                                            Equals(pfptCenterPageConfigV10.LoadAs, LOADAS.CHILD)
                                                ? ((CenterPageV10)CurrentPage)
                                                : null;
                                        ((SystemFormPage)xamCenterPageV10).menumOrignalMode =
                                           pfptCenterPageConfigV10.Mode;
                                        xamCenterPageV10.mintUsedCount++;
                                        ((SystemFormPage)xamCenterPageV10).ResetUI();
                                        await ((SystemFormPage)xamCenterPageV10).LoadPageData(pfptCenterPageConfigV10,
                                            "*", true, true);
                                    }

                                    if (((SystemFormPage) xamCenterPageV10).msqlFormModelV10 != null &&
                                        !string.IsNullOrEmpty(((SystemFormPage) xamCenterPageV10).msqlFormModelV10
                                            .mstrEntity))
                                    {
                                        MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("System Form - " + ((SystemFormPage) xamCenterPageV10).msqlFormModelV10.mstrEntity);
                                    }

                                    break;
                                }

                            case CenterPageType.TABLE:
                                {
                                    if (xamCenterPageV10 == null)
                                    {
                                        await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading " + pfptCenterPageConfigV10.Title + "...");

                                        string strCodeBehindAssembly =
                                            MobileProVersionFactory.CreateVersionedObject<TableDefStoreV10>()
                                                .GetCodeBehindAssembly(pfptCenterPageConfigV10.Document);

                                        // Tables always use the generic table page; a table-view
                                        // class named by the table definition, if any, replaces
                                        // its view.
                                        xamCenterPageV10 = MobileProVersionFactory.CreateVersionedObject<SystemTablePageV10>();
                                        if (!string.IsNullOrWhiteSpace(strCodeBehindAssembly))
                                        {
                                            //Load Specific Table View.
                                            ((SystemTablePageV10)xamCenterPageV10).mxamMProTableView = (MProTableView)MobileProVersionFactory.CreateVersionedObject(strCodeBehindAssembly);
                                        }
                                        await ((SystemTablePageV10)xamCenterPageV10).LoadPage(pfptCenterPageConfigV10,
                                            IsCurrentPageACenterPage() && Equals(pfptCenterPageConfigV10.LoadAs, LOADAS.CHILD)
                                                ? (CenterPageV10)CurrentPage
                                                : null);

                                        InsertCenterPage(xamCenterPageV10);
                                    }
                                    else
                                    {
                                        strPageLoadType = "cached";
                                        //Update Parent Center Page.
                                        ((SystemTablePageV10)xamCenterPageV10).mxamParentCenterPageV10 =
                                            IsCurrentPageACenterPage() &&
                                            Equals(pfptCenterPageConfigV10.LoadAs, LOADAS.CHILD)
                                                ? ((CenterPageV10)CurrentPage)
                                                : null;

                                        ((SystemTablePageV10)xamCenterPageV10).mxamMProTableView.mblnDataLoaded = false;
                                        ((SystemTablePageV10)xamCenterPageV10).ResetUI();
                                        xamCenterPageV10.mintUsedCount++;
                                        await ((SystemTablePageV10)xamCenterPageV10).mxamMProTableView.LoadTableData(
                                            pfptCenterPageConfigV10);
                                    }
                                    if (((SystemTablePageV10)xamCenterPageV10).mxamMProTableView != null && ((SystemTablePageV10)xamCenterPageV10).mxamMProTableView.msqlTableDefModelV10 != null &&
                                        !string.IsNullOrEmpty(((SystemTablePageV10)xamCenterPageV10).mxamMProTableView.msqlTableDefModelV10.mstrEntity))
                                    {
                                        MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("System Table - " + ((SystemTablePageV10)xamCenterPageV10).mxamMProTableView.msqlTableDefModelV10.mstrEntity);
                                    }

                                    break;
                                }

                            case CenterPageType.CHECKLIST:
                                {
                                    await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading " + pfptCenterPageConfigV10.Title + "...");

                                    // Checklists are never reused. A new instance is always
                                    // created with the current page as its parent, and
                                    // UpdateCachedCenterPagesList never starts a count for them.
                                    xamCenterPageV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistPageV10>();
                                    await xamCenterPageV10.LoadPage(pfptCenterPageConfigV10,
                                        (CenterPageV10)CurrentPage);
                                    InsertCenterPage(xamCenterPageV10);
                                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Checklist");
                                    break;
                                }

                            case CenterPageType.MAP:
                                {
                                    if (xamCenterPageV10 == null)
                                    {
                                        await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading " + pfptCenterPageConfigV10.Title + "...");

                                        xamCenterPageV10 = MobileProVersionFactory.CreateVersionedObject<MapPageV10>();
                                        // The map page never has a parent; a cached map page only
                                        // has its data marked unloaded and loaded again.
                                        await xamCenterPageV10.LoadPage(pfptCenterPageConfigV10, null);
                                        InsertCenterPage(xamCenterPageV10);
                                    }
                                    else
                                    {
                                        strPageLoadType = "cached";
                                        await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading " + pfptCenterPageConfigV10.Title + "...");

                                        //Mark Data as not loaded and reload the map data
                                        ((MapPageV10)xamCenterPageV10).mblnDataLoaded = false;
                                        await ((MapPageV10)xamCenterPageV10).LoadMapData();
                                    }
                                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Map");
                                    break;
                                }

                            default:
                                throw new MobileProException("Unsupported Center Page type for center page titled '" + pfptCenterPageConfigV10.Title + "'",
                                    StatusMessageType.Generic);
                        }

                        // Only for pages not already in the history: the forward history is
                        // trimmed and the new page appended.
                        UpdateNavHistoryItemsOnCenterPageLoad(xamCenterPageV10, xamCurrentCenterPageV10);
                    }

                    SetAsCurrentCenterPage(xamCenterPageV10);

                    mxamNavHistoryPageV10.LoadNavItems();
                    UpdateCachedCenterPagesList(pfptCenterPageConfigV10);

                    //Remove excess cached Center Page Children.
                    RemoveExcessCachedChildren();
                }
            }
            catch (Exception ex)
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(true);

                // The message names the type in lower case. For non-web types it adds the title
                // (with " - " replaced by a space), the document, and either a record description,
                // for a form whose model loaded, or the raw ID. For WEBPAGE the URL is appended
                // instead.
                string strErrorMessage = "Error loading " + pfptCenterPageConfigV10.Type.ToString().ToLower();
                if (pfptCenterPageConfigV10.Type != CenterPageType.WEBPAGE)
                {
                    if (!string.IsNullOrEmpty(pfptCenterPageConfigV10.Title))
                    {
                        strErrorMessage = strErrorMessage + " '" + pfptCenterPageConfigV10.Title.Replace(" - ", " ") + "'";
                    }
                    if (!string.IsNullOrEmpty(pfptCenterPageConfigV10.Document))
                    {
                        strErrorMessage = strErrorMessage + "\nDocument: '" + pfptCenterPageConfigV10.Document + "'";
                    }
                    if (!string.IsNullOrEmpty(pfptCenterPageConfigV10.ID))
                    {
                        if (xamCenterPageV10 is SystemFormPage systemFormPage && systemFormPage.msqlFormModelV10 != null)
                        {
                            strErrorMessage = strErrorMessage + "\nRecord: '" + ErrorLogger.GetRecordDescription(systemFormPage.msqlFormModelV10.mstrBaseTable, pfptCenterPageConfigV10.ID) + "'";
                        }
                        else
                        {
                            strErrorMessage = strErrorMessage + "\nID: '" + pfptCenterPageConfigV10.ID + "'";
                        }

                    }
                }
                else
                {
                    strErrorMessage = strErrorMessage + pfptCenterPageConfigV10.URL;
                    strErrorMessage = strErrorMessage + "' Page\n";
                }
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, strErrorMessage, ex, StatusMessageType.Generic);
            }
            finally
            {
                await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(true);
                sysStopWatch.Stop();

                if (pfptCenterPageConfigV10 != null && xamCenterPageV10 != null)
                {
                    // Elapsed time in seconds as text, so 1530 ms gives "1.53". It is logged only
                    // when both a config and a page exist, which includes a failed load whose page
                    // was already created.
                    MobileProApp.Instance.AnalyticsV10.LogCenterPageLoadEvent((sysStopWatch.Elapsed.TotalMilliseconds / 1000).ToString(), pfptCenterPageConfigV10, xamCenterPageV10, strPageLoadType);
                }

                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Evicts cached center pages, meaning children not in the history, while Children exceeds
        /// the limit from GetMaxChildrenCachedCount. Candidates are sorted by use count descending
        /// and walked from the end, so the least used go first. Example: with a limit of 5, 7
        /// children and unused pages used 9, 4 and 1 times, the pages with 1 and then 4 are removed
        /// and the one with 9 stays. Menu, history and open pages are never candidates.
        /// </summary>
        public void RemoveExcessCachedChildren()
        {
            List<CenterPageV10> xxamUnusedCenterPages = new List<CenterPageV10>();
            int intMaxChildrenCachedCount = GetMaxChildrenCachedCount();

            if (Children.Count > intMaxChildrenCachedCount)
            {
                MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogEvent("cached_pages_removed");
                // The candidate list is built first so Children isn't changed while it is being
                // enumerated.
                foreach (Page xamChildPage in Children)
                {
                    if (xamChildPage is CenterPageV10 &&
                        !mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Contains(xamChildPage))
                    {
                        xxamUnusedCenterPages.Add((CenterPageV10)xamChildPage);
                    }
                }
                if (xxamUnusedCenterPages.Count > 0)
                {
                    xxamUnusedCenterPages = xxamUnusedCenterPages
                        .OrderByDescending(xamUnusedCenterPageV10 => xamUnusedCenterPageV10.mintUsedCount).ToList();
                    for (int intIndex = xxamUnusedCenterPages.Count - 1; intIndex >= 0; intIndex--)
                    {
                        if (Children.Count > intMaxChildrenCachedCount)
                        {
                            Children.Remove(xxamUnusedCenterPages[intIndex]);
                            if (!xxamUnusedCenterPages[intIndex].mblnIsBookmarked)
                            {
                                mdicCachedCenterPages.Remove(xxamUnusedCenterPages[intIndex]
                                    .mfptCenterPageConfigV10.PageDocumentType);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs after a page not yet in the history is loaded, and leaves a bookmarked page out
        /// entirely. For a child load (the page has a parent) the entries after the current page
        /// are trimmed; for a root load every entry is. Trimmed entries with unsaved changes, other
        /// than the current page, are kept and bookmarked, and bookmarked ones are left alone.
        /// Example: history [A, B, C] with B current and a new child D: C is removed unless it is
        /// modified or bookmarked, then D is appended, giving [A, B, D].
        /// </summary>
        public void UpdateNavHistoryItemsOnCenterPageLoad(CenterPageV10 pxamAddedCenterPageV10, CenterPageV10 pxamCurrentCenterPageV10)
        {
            int intCurrentCenterPageIndex = -1;

            if (!pxamAddedCenterPageV10.mblnIsBookmarked)
            {
                if (pxamAddedCenterPageV10.mxamParentCenterPageV10 != null)
                {
                    intCurrentCenterPageIndex =
                        mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.IndexOf(pxamCurrentCenterPageV10);
                }

                // Walks backwards so RemoveAt doesn't shift entries still to be visited; with the
                // index at -1 the loop covers the whole list.
                for (int intIndex = mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count - 1;
                    intIndex > intCurrentCenterPageIndex;
                    intIndex--)
                {
                    if (!mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].mblnIsBookmarked)
                    {
                        if (pxamCurrentCenterPageV10 != mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex] &&
                            mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].IsModified)
                        {
                            mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].mblnIsBookmarked = true;
                        }
                        else
                        {
                            if (mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex] is ChecklistPageV10)
                            {
                                // Remove Checklist Pages from the Children
                                Children.Remove(mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex]);
                            }
                            mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.RemoveAt(intIndex);
                        }
                    }
                }

                //Add CenterPage to CenterPage History List
                mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Add(pxamAddedCenterPageV10);
            }
        }

        /// <summary>
        /// Counts loads per document type. An existing count grows on every load, checklists
        /// included, but a checklist never starts a new count.
        /// </summary>
        public void UpdateCachedCenterPagesList(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            //Update Cached CenterPage List
            if (mdicCachedCenterPages.ContainsKey(pfptCenterPageConfigV10.PageDocumentType))
            {
                mdicCachedCenterPages[pfptCenterPageConfigV10.PageDocumentType] =
                    mdicCachedCenterPages[pfptCenterPageConfigV10.PageDocumentType] + 1;
            }
            else
            {
                if (pfptCenterPageConfigV10.Type != CenterPageType.CHECKLIST)
                {
                    mdicCachedCenterPages[pfptCenterPageConfigV10.PageDocumentType] = 1;
                }
            }
        }
        #endregion

        #region Center Page Helpers
        /// <summary>
        /// Looks up Children at the stored index. ElementAtOrDefault gives null for -1 or an index
        /// past the end, and a non-center page at that position also yields null.
        /// </summary>
        public CenterPageV10 GetCurrentCenterPage()
        {
            if (Children.ElementAtOrDefault(mintCurrentCenterPageIndex) != null &&
                Children[mintCurrentCenterPageIndex] is CenterPageV10)
            {
                return (CenterPageV10)Children[mintCurrentCenterPageIndex];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Prefers a child whose config equals the requested one. Failing that, it takes any child
        /// of the same document type that isn't in the history, i.e. a cached page free for reuse.
        /// Null means a new page has to be created.
        /// </summary>
        private CenterPageV10 GetCenterPage(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            CenterPageV10 xamCenterPageV10 = null;

            // First, Look for a matching CenterPage
            foreach (Page xamPage in Children)
            {
                if (xamPage is CenterPageV10 &&
                    ((CenterPageV10)xamPage).mfptCenterPageConfigV10.Equals(pfptCenterPageConfigV10))
                {
                    xamCenterPageV10 = (CenterPageV10)xamPage;
                    break;
                }
            }

            if (xamCenterPageV10 == null)
            {
                foreach (Page xamPage in Children)
                {
                    if (xamPage is CenterPageV10 &&
                        ((CenterPageV10)xamPage).mfptCenterPageConfigV10.PageDocumentType.Equals(
                                pfptCenterPageConfigV10.PageDocumentType) &&
                        GetIndexOfPageInNavHistoryList(((CenterPageV10)xamPage).mfptCenterPageConfigV10) == -1)
                    {
                        xamCenterPageV10 = (CenterPageV10)xamPage;
                        break;
                    }
                }
            }

            return xamCenterPageV10;
        }

        /// <summary>
        /// True when A's config appears anywhere in B's parent chain; the recursion ends at a page
        /// with no parent. Configs are compared with Equals, not by reference.
        /// </summary>
        private bool IsAncestorCenterPage(CenterPageV10 pxamCenterPageV10A, CenterPageV10 pxamCenterPageV10B)
        {
            bool blnIsAncestorCenterPage = true;

            if (pxamCenterPageV10B.mxamParentCenterPageV10 == null)
            {
                blnIsAncestorCenterPage = false;
            }
            else if (pxamCenterPageV10B.mxamParentCenterPageV10.mfptCenterPageConfigV10.Equals(pxamCenterPageV10A
                .mfptCenterPageConfigV10))
            {
                blnIsAncestorCenterPage = true;
            }
            else
            {
                blnIsAncestorCenterPage = IsAncestorCenterPage(pxamCenterPageV10A, pxamCenterPageV10B.mxamParentCenterPageV10);
            }

            return blnIsAncestorCenterPage;
        }

        public bool IsCurrentPageACenterPage()
        {
            return CurrentPage is CenterPageV10;
        }

        /// <summary>
        /// Reference position in Children, or -1 if the page isn't a child.
        /// </summary>
        private int GetCenterPageIndex(CenterPageV10 pxamCenterPage)
        {
            int intIndex = -1;
            int intLocalIndex = -1;
            foreach (Page xamPage in Children)
            {
                intLocalIndex++;
                if (xamPage == pxamCenterPage)
                {
                    intIndex = intLocalIndex;
                    break;
                }
            }

            return intIndex;
        }

        /// <summary>
        /// Scans the whole list and returns the last matching index, or -1. Errors are wrapped with
        /// the page title.
        /// </summary>
        public int GetIndexOfPageInNavHistoryList(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            try
            {
                int intIndex;
                int intReturnIndex = -1;
                for (intIndex = 0; intIndex < mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count; intIndex++)
                {
                    if (pfptCenterPageConfigV10.Equals(mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].mfptCenterPageConfigV10))
                    {
                        intReturnIndex = intIndex;
                    }
                }

                return intReturnIndex;
            }
            catch (Exception ex)
            {
                throw new MobileProException(
                    "Error trying to get index of page " + pfptCenterPageConfigV10.Title +
                    " in Activity List.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Clears the current flag on every history entry and marks the new page current. Form
        /// pages have field value-change events disabled only while the insert runs. Index 1 places
        /// the page right after the menu tab, ahead of earlier center pages and the history tab.
        /// </summary>
        public void InsertCenterPage(CenterPageV10 pxamCenterPageV10)
        {
            try
            {
                for (int intIndex = mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count - 1;
                    intIndex >= 0;
                    intIndex--)
                {
                    mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].mblnIsCurrentCenterPage = false;
                }

                if (pxamCenterPageV10 is SystemFormPage)
                {
                    ((SystemFormPage)pxamCenterPageV10).DisableFormFieldValueChangeEvent = true;
                }

                Children.Insert(1, pxamCenterPageV10);

                if (pxamCenterPageV10 is SystemFormPage)
                {
                    ((SystemFormPage)pxamCenterPageV10).DisableFormFieldValueChangeEvent = false;
                }

                pxamCenterPageV10.mblnIsCurrentCenterPage = true;
            }
            catch (Exception ex)
            {
                throw new MobileProException(
                    "Error trying to add center page.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Smallest temporary integer ID that any open form page holds for the table. The running
        /// minimum starts as null and compares as 0, so only negative IDs are taken: temps -2 and
        /// -7 give -7, and with none below zero the result is null. On error a dialogue is shown
        /// and whatever was found so far is returned.
        /// </summary>
        public int? GetMinTempIntegerIDValue(string pstrSQLTableName)
        {
            int? intMinTempID = null; int? intTempID = null;

            try
            {
                foreach (CenterPageV10 xamCenterPageV10 in mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s)
                {
                    if (xamCenterPageV10 is SystemFormPage)
                    {
                        intTempID = ((SystemFormPage)xamCenterPageV10).GetTempIntegerIDValue(pstrSQLTableName);
                        if (intTempID != null)
                        {
                            if (intTempID < intMinTempID.GetValueOrDefault())
                            {
                                intMinTempID = intTempID;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to get temp ID value.", ex, StatusMessageType.Generic);
            }

            return intMinTempID;
        }

        /// <summary>
        /// Setting CurrentPage raises OnCurrentPageChanged when the page actually changes. The
        /// index recorded here is what GetCurrentCenterPage reads, and afterwards only the given
        /// page carries the current flag.
        /// </summary>
        public void SetAsCurrentCenterPage(CenterPageV10 pxamCenterPageV10)
        {
            CurrentPage = pxamCenterPageV10;
            mintCurrentCenterPageIndex = GetCenterPageIndex(pxamCenterPageV10);

            for (int intIndex = mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count - 1; intIndex >= 0; intIndex--)
            {
                mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s[intIndex].mblnIsCurrentCenterPage = false;
            }

            pxamCenterPageV10.mblnIsCurrentCenterPage = true;
        }
        #endregion

        #region Top Menu Header
        /// <summary>
        /// With no open pages the bar collapses to the centred menu segment; otherwise all three
        /// segments show. The visible page's segment gets a white background and primary-coloured
        /// text. For center pages, form titles are reloaded first, and the label shows the title
        /// without the "New - " prefix or else the part before the first " - ". So "Invoice - 1001"
        /// shows "Invoice", and "New - Invoice" also shows "Invoice".
        /// </summary>
        public void RebuildTitleBarView()
        {
            try
            {
                if (mxamNavHistoryPageV10.mcolNavHistoryCenterPageV1s.Count == 0)
                {
                    xxamMenuTitleBarGrid.HorizontalOptions = LayoutOptions.Center;
                    xxamMenuTitleBarGrid.ColumnSpacing = 0;
                    xxamMenuTitleBarGrid.ColumnDefinitions[1].Width = 0;
                    xxamMenuTitleBarGrid.ColumnDefinitions[2].Width = 0;
                    xxamCenterPageTitleBarFrame.IsVisible = false;
                    xxamActivityPageTitleBarFrame.IsVisible = false;
                }
                else
                {
                    xxamMenuTitleBarGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
                    xxamMenuTitleBarGrid.ColumnSpacing = 4;
                    xxamMenuTitleBarGrid.ColumnDefinitions[1].Width = GridLength.Star;
                    xxamMenuTitleBarGrid.ColumnDefinitions[2].Width = 64;
                    xxamCenterPageTitleBarFrame.IsVisible = true;
                    xxamActivityPageTitleBarFrame.IsVisible = true;
                }

                if (CurrentPage is NavHistoryPageV10)
                {
                    xxamActivityPageTitleBarFrame.BackgroundColor = Color.White;
                    xxamCenterPageTitleBarFrame.BackgroundColor = Color.Transparent;
                    xxamMenuPageTitleBarFrame.BackgroundColor = Color.Transparent;

                    xxamTitleBarMenuLabel.TextColor = Color.White;
                    xxamTitleBarCenterLabel.TextColor = Color.White;
                    xxamTitleBarHistoryLabel.TextColor = (Color)Application.Current.Resources["PrimaryColor"];
                }
                else if (CurrentPage is CenterPageV10)
                {
                    if (CurrentPage is SystemFormPage)
                    {
                        ((SystemFormPage)CurrentPage).LoadPageTitle();
                    }
                    xxamActivityPageTitleBarFrame.BackgroundColor = Color.Transparent;
                    xxamCenterPageTitleBarFrame.BackgroundColor = Color.White;
                    xxamMenuPageTitleBarFrame.BackgroundColor = Color.Transparent;

                    xxamTitleBarMenuLabel.TextColor = Color.White;
                    xxamTitleBarCenterLabel.TextColor = (Color)Application.Current.Resources["PrimaryColor"];
                    xxamTitleBarHistoryLabel.TextColor = Color.White;

                    if (this.CurrentPage.Title.StartsWith(cstrNEWRecordTitlePrefix))
                    {
                        xxamTitleBarCenterLabel.Text = this.CurrentPage.Title.Substring(cstrNEWRecordTitlePrefix.Length);
                    } else
                    {
                        xxamTitleBarCenterLabel.Text = !CurrentPage.Title.Contains(" - ") ? xxamTitleBarCenterLabel.Text = CurrentPage.Title : xxamTitleBarCenterLabel.Text = (CurrentPage.Title.Substring(0, CurrentPage.Title.IndexOf(" - ")));
                    }
                }
                else
                {
                    xxamActivityPageTitleBarFrame.BackgroundColor = Color.Transparent;
                    xxamCenterPageTitleBarFrame.BackgroundColor = Color.Transparent;
                    xxamMenuPageTitleBarFrame.BackgroundColor = Color.White;
                    xxamTitleBarMenuLabel.TextColor = (Color)Application.Current.Resources["PrimaryColor"];
                    xxamTitleBarCenterLabel.TextColor = Color.White;
                    xxamTitleBarHistoryLabel.TextColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error rebuilding title bar.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Selects the menu tab. Analytics records "Tap" when the sender is a Label and "Swipe"
        /// otherwise, which covers the message-center path.
        /// </summary>
        private void OnXxamMenuTitleBarFrame_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Menu", (sender is Label) ? "Tap" : "Swipe");
                    CurrentPage = mxamMenuPageV10;
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private void OnXxamHistoryTitleBarFrame_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Activity", (sender is Label) ? "Tap" : "Swipe");
                    CurrentPage = mxamNavHistoryPageV10;
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Tapping the bar while it is visible explains the colours when Info severity is active
        /// for the log or notifications, or otherwise says how to get those details. With the bar
        /// hidden no dialogue appears.
        /// </summary>
        private void OnXxamSyncProgressBar_Tapped(object sender, EventArgs e)
        {
            ErrorLogV10 mobjErrorLog = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();
            bool blnShowSyncProgressBars = mobjErrorLog.IsActiveErrorLogSeverity(ErrorSeverity.Info) ||
                                           mobjErrorLog.IsActiveNotificationErrorSeverity(ErrorSeverity.Info);
            if (mblnProgressBarIsVisible)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Info, "Server data sync in progress." + "\n" + (blnShowSyncProgressBars ? "Blue-Transactional & Historical Sync" + "\n" + "Green-Attachment Sync" + "\n" + "Red-Initial Extended Sync" + "\n" + "Yellow-Lookup Sync" + "\n" : "Set Notification Severity application setting to 'Info' for more sync details"), StatusMessageType.DataEntryValidation);
            }
        }

        /// <summary>
        /// On a center page the tap is handed to that page; from the menu or history tab it
        /// switches back to the center page GetCurrentCenterPage reports.
        /// </summary>
        private async void OnXxamCenterPageTitleBarFrame_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    if (IsCurrentPageACenterPage())
                    {
                        MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogEvent("center_page_title_tap");
                        await ((CenterPageV10)CurrentPage).OnCenterPageTitleBarTapped();
                    }
                    else
                    {
                        CurrentPage = GetCurrentCenterPage();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error running title bar tapped routine.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// On iOS the limit is the fixed cap. Elsewhere it is free memory divided by the average
        /// memory per child: 300 MB used by 6 children averages 50 MB, and 220 MB free gives
        /// floor(4.4) = 4.
        /// </summary>
        private int GetMaxChildrenCachedCount()
        {
            int intMaxChildrenCachedCount;
            if (Device.RuntimePlatform == Device.iOS)
            {
                intMaxChildrenCachedCount = intMaxNoOfTabbedPagesAllowedForiOS;
            }
            else
            {
                //Logic to calculate the max number of tabbed tages cached based upon required space and available space.
                long lngAvailableMemory = MobileProApp.Instance.GetAvailableMemory();

                long lngTotalMemoryUsed =
                    DependencyService.Get<IUtilities>(DependencyFetchTarget.GlobalInstance).GetTotalMemoryUsed();


                if (lngTotalMemoryUsed <= 0)
                {
                    // Memory use unknown (0 or less): the limit equals the current count, so
                    // RemoveExcessCachedChildren removes nothing.
                    intMaxChildrenCachedCount = Children.Count;
                }
                else
                {
                    if (Children.Count == 0)
                    {
                        //first time through, shouldn't happen
                        intMaxChildrenCachedCount = 1;
                    }
                    else
                    {
                        // Integer division gives the average, then the free memory is expressed in
                        // units of that average and rounded down.
                        long lngAverageChildrenSize = lngTotalMemoryUsed / Children.Count;
                        intMaxChildrenCachedCount =
                            (int)Math.Floor(lngAvailableMemory / (double)lngAverageChildrenSize);
                    }

                }
            }

            return intMaxChildrenCachedCount;
        }

        /// <summary>
        /// Lowers the iOS cap by one per call, from its starting 10 to no less than 7, and evicts
        /// at once against the new limit.
        /// </summary>
        public void ReduceiOSNoOfMaxTabbedPagesAllowed()
        {
            if (intMaxNoOfTabbedPagesAllowedForiOS > 7)
            {
                intMaxNoOfTabbedPagesAllowedForiOS--;
            }
            RemoveExcessCachedChildren();
        }

        /// <summary>
        /// Forwards to the map page's filter handler; ignored on any other page.
        /// </summary>
        private void OnXxamMapPageToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (CurrentPage is MapPageV10)
            {
                ((MapPageV10)CurrentPage).OnXxamMapPageFilterToolbarItem_Clicked(sender, e);
            }
        }
        #endregion
    }
}
