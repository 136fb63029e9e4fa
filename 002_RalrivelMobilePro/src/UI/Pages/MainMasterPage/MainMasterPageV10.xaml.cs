/*
 * Builds the app's side navigation menu and handles a hidden shortcut on its version footer. The
 * constructor loads the schema store, opens a SQLite connection, fills an observable list of menu
 * entries, and binds that list to the list view; some entries are added only when a stored setting
 * or the calendar manager allows them. It also sets the toolbar icon, title and version footer,
 * and disposes the connection in its finally block. Double-tapping the footer pushes a
 * cached-center page onto the main page's detail stack and closes the drawer, wrapped in the app's
 * UI-event start and end calls.
 */
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.Core;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Pages.MainPage;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.UI.Pages.CachedCenterPage;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;

namespace Ralrivel.MobilePro.UI.Pages.MainMasterPage
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   public partial class MainMasterPageV10 : MobileProBasePageV10
   {
      /// <summary>
      /// The order of the Add calls in the constructor is the order of the rows on screen, and each
      /// entry's ID is the key that identifies it.
      /// </summary>
      public ObservableCollection<MasterPageItem> mlstPagesMasterPageItem = new ObservableCollection<MasterPageItem>(); //List which hold all listview items

      public MainMasterPageV10()
      {
         InitializeComponent();

         string sFooterTitle = string.Empty;

         MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>(); //To load the static MobilePro Db Tables/Fields Column

         // Declared outside the try block so the catch and finally blocks can reach it; it stays
         // null if opening the connection throws.
         MobileProSqliteConnectionV10 db = null;
         try
         {
            db = MobileProApp.Instance.OpenSqliteConnection();

            //Create Objects
            var MProApplicationSettingStore = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

            // NOTE: These items will appear in the left side menu
            mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "Sync Now", ID = "SYNC", IconSource = "ic_sync_48pt.png" });
            mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "Unsynced Changes", ID = "UPLOAD_SYNC_QUEUE_PAGE", IconSource = "ic_sync_problem_48pt.png" });
            mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "Audit Log", ID = "ERROR_LOG_PAGE", IconSource = "ic_error_outline_48pt.png" });

            // The GPS entry is added only when this setting equals "yes" in any letter case; null
            // or any other value leaves it out.
            string csTrackerStatus = MProApplicationSettingStore.FetchGPSTrackingEnabledAppSetting(db);
            if (string.Equals(csTrackerStatus, "yes", StringComparison.OrdinalIgnoreCase))
               mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "GPS Tracking", ID = "GPS_TRACKING_PAGE", IconSource = "ic_gps_fixed_48pt.png" });

            if (MobileProApp.Instance.CalendarIntegrationManagerV10.ShowCalendarIntegrationMenu())
               mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "Calendar Integration", ID = "CALENDAR_INTEGRATION_PAGE", IconSource = "outline_calendar_today_black_48pt.png" });

            mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "My Profile", ID = "MY_PROFILE_PAGE", IconSource = "outline_account_circle_black_48pt.png" });
            mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "Settings", ID = "MOBILE_APP_SETTINGS_PAGE", IconSource = "outline_settings_black_48pt.png"  });

            // The fallback is null, so the entry appears only when the setting holds text other
            // than whitespace.
            var csTNC = MProApplicationSettingStore.FetchApplicationSettingValue(db, "MobilePro.TermsAndConditions", null);
            if (!string.IsNullOrWhiteSpace(csTNC))
               mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "Terms and Conditions", ID = "TNC_PAGE", IconSource = "outline_insert_drive_file_black_48pt.png" });

            mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "Privacy Policy", ID = "PRIVACY_POLICY", IconSource = "outline_policy_black_48pt.png" });
            mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "About", ID = "ABOUT_PAGE", IconSource = "outline_article_black_48pt.png" });
            mlstPagesMasterPageItem.Add(new MasterPageItem { Title = "Logout", ID = "LOGOUT", IconSource = "ic_exit_to_app_48pt.png"});

            xxamMasterPagePagesListView.ItemsSource = mlstPagesMasterPageItem;
            // With selection off, no row stays highlighted after it is tapped.
            xxamMasterPagePagesListView.SelectionMode = ListViewSelectionMode.None;

            IconImageSource = "ic_menu_white_36pt.png"; // This image will appear in toolbar
            Title = "Main Menu"; // Toolbar title

            var appVersionProvider = DependencyService.Get<IAppVersionProvider>();
            // For example, an AppVersion of "3.2" gives "v3.2" here, and the next line turns that
            // into "MobilePro v3.2".
            sFooterTitle = "v" + appVersionProvider.AppVersion;

            sFooterTitle = $"MobilePro {sFooterTitle}";

            xxamMenuRalrivelMobileProVersionInfoLabel.Text = sFooterTitle;
         }
         catch (Exception exc)
         {
            MobileProSqliteConnectionV10.Dispose(db);
            // The error is shown as a dialog and the constructor still returns, so a failure
            // before the list view is bound leaves the menu empty.
            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Adding Navigation Drawer Items.", exc);
         }
         finally
         {
            MobileProSqliteConnectionV10.Dispose(db);
         }
      }

      private async void OnXxamMenuRalrivelMobileProVersionInfoLabel_DoubleTapped(object sender, EventArgs e)
      {
         // The body runs only when StartUIEvent returns true, and the finally block pairs it with
         // EndUIEvent.
         if (MobileProApp.Instance.StartUIEvent())
         {
            try
            {
               // Show cached center pages
               var cachedCenterPage = MobileProVersionFactory.CreateVersionedObject<CachedCenterPageV10>();
               // Both casts require the current main page to be a MainPageV10, and any other type
               // throws here into the catch block. The drawer closes only after the push
               // completes.
               await ((MainPageV10)Application.Current.MainPage).Detail.Navigation.PushAsync(cachedCenterPage);
               ((MainPageV10)Application.Current.MainPage).IsPresented = false;  // close navigation
            }
            catch (Exception exc)
            {
               ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to load Cached Center Pages list.", exc);
            }
            finally
            {
               // Runs even when navigation fails, so a later tap can still start a new UI event.
               MobileProApp.Instance.EndUIEvent();
            }
         }
      }
   }
}
