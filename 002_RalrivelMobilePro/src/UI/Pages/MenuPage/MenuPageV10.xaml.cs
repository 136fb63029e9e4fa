/*
 * Shows the menu entries of one menu group read from SQLite, lets the user move into submenus and
 * back through breadcrumbs, and opens other pages by sending MessagingCenter messages. The
 * constructor finds the root group and seeds the breadcrumb. It then calls LoadMenuMetadata, which
 * fills the entry list, and LoadMenuData, which builds the on-screen items from that list, so the
 * two must run in that order. The entry list, the ID-to-item dictionary and the breadcrumb list
 * are shared by every handler. Database update messages and each appearance of the page refresh
 * the record count badges and the appointment pins on the map. Each tap pairs StartUIEvent with
 * EndUIEvent, except a page load, whose EndUIEvent waits for the page-loaded message.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Toolkit.CustomMap;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.MenuEntry;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomScrollView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.MenuPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPageV10 : MobileProBasePageV10
    {

        /// <summary>
        /// Entries of the group being shown; LoadMenuData and the count updates read this list, so
        /// it must be loaded by LoadMenuMetadata first.
        /// </summary>
        private List<MenuEntryModelV10> mlstMenuEntryModelV10s;
        /// <summary>
        /// Lets the count updates find the on-screen item of an entry by its ID; LoadMenuData
        /// clears and refills it, and Add throws if two entries share an ID.
        /// </summary>
        private Dictionary<Guid, MenuEntryItemV10> mdicMenuEntryItemV10 = new Dictionary<Guid, MenuEntryItemV10>();
        /// <summary>
        /// Path from the root group at index 0 to the group now shown; tapping a crumb trims every
        /// crumb after it.
        /// </summary>
        private List<MenuBreadCrumbItem> mlstMenuBreadCrumbItem = new List<MenuBreadCrumbItem>();
        /// <summary>
        /// True while a page opened from this menu is loading; the page-loaded subscription uses it
        /// to close the UI event that the tap left open.
        /// </summary>
        private bool mblnLoadingPage = false;
        /// <summary>
        /// Records that appointments changed while another tab was shown, so the next
        /// UpdateAllMenuEntries redraws the map pins once and clears it.
        /// </summary>
        private bool mblnRefreshMapMenu = false;
        /// <summary>
        /// When not null, size changes and Appointment updates act on the map inside this item.
        /// </summary>
        public MenuEntryItemV10 mxamMapMenuEntryItemV10;

        public const string MAP_MENU_TODAYS_APPOINTMENTS_SQLITE_QUERY = "FullAddress IS NOT NULL AND FullAddress <> ''" +
                                                                        " AND MOBILEPROISHISTORY = 0" +
                                                                        " AND EmployeeCode = @EmployeeCode" +
                                                                        " AND Date('now','localtime') = date(StartDateTime, '+0 day', 'localtime')" +    //Only populate the Map with today's appointments.
                                                                        " ORDER BY StartDateTime" +
                                                                        " LIMIT 50";    //Get the next 50 appointments.

        /// <summary>
        ///     The Menu Page is responsible for:
        ///     Determining the top-most Menu Group Tier 1 and seeding the Bread Crumb
        ///     Building the Bread Crumb
        ///     Building the Menu Items
        ///     Running any processes needed
        ///     
        ///     All Menu Item should call other pages. Such as out to the Form Page, or Table Page or Map Page ect.
        /// </summary>
        public MenuPageV10()
        {

            InitializeComponent();

            try
            {

                // Reads the root group name from the database; if this throws, the catch below
                // shows the dialog and nothing else loads.
                string strRootMenuGroupName = LoadRootMenuGroup();

                // With only this crumb in the list, RebuildMenuBreadCrumbs sets the breadcrumb row
                // height to 0, so the bar stays hidden at the root.
                mlstMenuBreadCrumbItem.Add(new MenuBreadCrumbItem { MenuGroup = strRootMenuGroupName, DisplayLabel = "Home" });

                LoadMenuMetadata(strRootMenuGroupName);
                LoadMenuData();
                // Subscriptions are registered only after loading has succeeded, because an
                // exception skips this call.
                RegisterMessageCenterSubscriptions();

            }
            catch (Exception pexcException)
            {
                // The page is still constructed after a failure, possibly with an empty menu.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Loading Menu Page", pexcException, StatusMessageType.Generic);
            }

        }

        protected override void OnSizeAllocated(double width, double height)
        {

            base.OnSizeAllocated(width, height);

            // The map height depends on the scroll view height, so it is worked out again on each
            // size allocation.
            if (mxamMapMenuEntryItemV10 != null)
            {
                SetMapViewMenuEntryHeight();
            }

        }

        protected override void OnAppearing()
        {

            base.OnAppearing();

            // Recounts every table entry each time the page is shown and runs any map refresh that
            // was deferred while another tab was current.
            UpdateAllMenuEntries();

        }

        private void RegisterMessageCenterSubscriptions()
        {

            // Captures the app timestamp at registration; a handler that later sees a different
            // timestamp unsubscribes itself instead of acting.
            DateTime?   datMessageCenterRegistrationTimeStamp;
            
            datMessageCenterRegistrationTimeStamp = MobileProApp.Instance.mdatAppInstantiationTimeStamp;

            /// <summary>
            ///     When the Main Detail Page finishes loading
            /// </summary>
            MessagingCenter.Subscribe<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED", (sender, pfptCenterPageConfigV1) =>
            {

                // Work runs on the main thread because it ends a UI event and changes page state.
                Device.BeginInvokeOnMainThread(() =>
                {

                    if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                    {
                        
                        // Closes only a UI event that this page opened; page-loaded messages that
                        // arrive while the flag is false change nothing.
                        if (mblnLoadingPage)
                        {

                            MobileProApp.Instance.EndUIEvent();

                            mblnLoadingPage = false;

                        }

                    }
                    else
                    {

                        MessagingCenter.Unsubscribe<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED");

                    }

                });

            });

            /// <summary>
            ///     When a Sqlite DB is Updated
            /// </summary>
            MessagingCenter.Subscribe<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", (sender, pfptServerSyncCompleted) =>
            {

                // This handler checks the timestamp before moving to the main thread, unlike the
                // page-loaded handler, which checks it inside.
                if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        UpdateMenuEntryRecordCountForUpdatedTable(pfptServerSyncCompleted);

                    });

                }
                else
                {

                    MessagingCenter.Unsubscribe<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE");

                }

            });

        }

        /// <summary>
        /// Message names must match the ones used in RegisterMessageCenterSubscriptions, or the
        /// handlers stay registered.
        /// </summary>
        public void UnRegisterMessageCenterSubscriptions()    //called from the Detail Page when a new Main Content Page is being loaded
        {

            MessagingCenter.Unsubscribe<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__PAGELOADED");
            MessagingCenter.Unsubscribe<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE");

        }

        /// <summary>
        ///     Loading the Data from the Menu Entry Table that belong to the current Menu Group
        /// </summary>
        /// <param name="pstrMenuGroupName"></param>
        public void LoadMenuMetadata(string pstrMenuGroupName)
        {

            MenuEntryStoreV10                   penmMenuEntryStoreV10;
            MobileProSqliteConnectionV10        psqlMobileProSqliteConnectionV10 = null;
            try
            {

                // Store objects come from the versioned factory, as with every other store and
                // item in this page.
                penmMenuEntryStoreV10 = MobileProVersionFactory.CreateVersionedObject<MenuEntryStoreV10>();

                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // Replaces the whole entry list; LoadMenuData must run afterwards to rebuild the
                // items from it.
                mlstMenuEntryModelV10s = penmMenuEntryStoreV10.FetchMenuEntriesByMenuGroup(psqlMobileProSqliteConnectionV10, pstrMenuGroupName);

            }
            catch (Exception pexcException)
            {
                // Wraps any store or connection failure so callers get a MobileProException that
                // holds the cause.
                throw new MobileProException("Error loading Menu Metadata.", pexcException);
            }
            finally
            {
                // The connection is released in finally, so it is freed whether or not the fetch
                // succeeds.
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }

        }

        public void LoadMenuData()
        {

            MenuEntryItemV10    xamMenuEntryItem;
            int                 intMenuEntryCount = 0;
            SwipeGestureRecognizer  xamMenuSwipeGestureRecognizer;
            bool                blnDoesMapDisplay;

            try
            {

                // Old items and their dictionary keys are removed first, so a reload after a
                // breadcrumb or submenu tap starts empty.
                xxamMenuPageMainFlexLayout.Children.Clear();

                mdicMenuEntryItemV10.Clear();

                // True when at least one entry of the group is a map; this decides where the swipe
                // gestures are attached.
                blnDoesMapDisplay = mlstMenuEntryModelV10s.Find(sqlMenuEntryModelV10 => sqlMenuEntryModelV10.Type == MenuEntryType.map) != null;

                /// <summary>
                ///     If the Map does not display, add a Swipe Left gesture to the Menu Scroll View. The Gesture will open the Main Menu.
                ///     IOS User Experience is interesting with the placement of the Swipe Gesture, because iOS Users can slide the Main Detail Page
                ///     to the Right to open the Main Menu too.
                /// </summary>
                if (!blnDoesMapDisplay)
                {
                    // Added to the scroll view on each call in which no map is present.
                    xamMenuSwipeGestureRecognizer = new SwipeGestureRecognizer() { Direction = SwipeDirection.Left };
                    xamMenuSwipeGestureRecognizer.Swiped += OnXxamMenuScrollView_SwipedLeft;
                    xxamMenuScrollView.GestureRecognizers.Add(xamMenuSwipeGestureRecognizer);
                } 

                foreach (MenuEntryModelV10 sqlMenuEntryModelV10 in mlstMenuEntryModelV10s)
                {

                    // Counts from 1, so the comparison below is true only for the final entry;
                    // with 4 entries, only the 4th gets true.
                    intMenuEntryCount++;

                    xamMenuEntryItem = MobileProVersionFactory.CreateVersionedObject<MenuEntryItemV10>();

                    // The last-entry flag later lets SetMapViewMenuEntryHeight stretch a map item
                    // that sits at the bottom.
                    xamMenuEntryItem.Initialize(sqlMenuEntryModelV10, this, intMenuEntryCount == mlstMenuEntryModelV10s.Count);

                    /// <summary>
                    ///     If this is an iOS Device and the Map displays, add a Swipe Gesture to the Current Menu Entry Item unless it is the Map. The Gesture will open the Main Menu.
                    ///     IOS User Experience is interesting with the placement of the Swipe Gesture, because iOS Users can slide the Main Detail Page
                    ///     to the Right to open the Main Menu too.
                    /// </summary>
                    if (Device.RuntimePlatform == "iOS" && blnDoesMapDisplay && sqlMenuEntryModelV10.Type != MenuEntryType.map)
                    {

                        // With a map present, the gesture goes on each non-map item instead of the
                        // scroll view.
                        xamMenuSwipeGestureRecognizer = new SwipeGestureRecognizer() { Direction = SwipeDirection.Left };
                        xamMenuSwipeGestureRecognizer.Swiped += OnXxamMenuScrollView_SwipedLeft;
                        xamMenuEntryItem.GestureRecognizers.Add(xamMenuSwipeGestureRecognizer);

                    }

                    // Keyed by entry ID so UpdateMenuRecordCount can reach this item's badge frame
                    // and label.
                    mdicMenuEntryItemV10.Add(sqlMenuEntryModelV10.ID, xamMenuEntryItem);

                    xxamMenuPageMainFlexLayout.Children.Add(xamMenuEntryItem);
                    
                }

                /// <summary>
                ///     Get the Record Count for each of the Record type Menu Entries
                /// </summary>
                UpdateAllMenuEntries();

                RebuildMenuBreadCrumbs();

                // Fades the layout to opacity 1 over 600 ms; the animation is not awaited, so the
                // method returns while it runs.
                xxamMenuPageMainFlexLayout.FadeTo(1, 600);

            }
            catch (Exception pexcException)
            {
                throw new MobileProException("Error loading Menu Data.", pexcException);
            }

        }

        /// <summary>
        /// Acts only when the main page and its tabbed page exist. If the menu is the current tab,
        /// it recounts the table entries whose Entity matches the updated entity and redraws pins
        /// after an Appointment update. Otherwise it only marks the map for a refresh; counts need
        /// no flag because OnAppearing recounts all entries.
        /// </summary>
        private void UpdateMenuEntryRecordCountForUpdatedTable(SqliteStoreSqliteDBDataUpdateEvent pfptServerSyncCompleted)
        {

            List<MenuEntryModelV10>             lstTableTypeMenuEntryModel;
            MobileProSqliteConnectionV10        psqlMobileProSqliteConnectionV10 = null;

            try
            {

                if (MobileProApp.Instance.MobileProMainPageV10 != null && MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null)
                {

                    /// <summary>
                    ///     If the Detail Page (Tabbed Page) is currently displaying the Menu Page
                    /// </summary>
                    if (MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10.CurrentPage is MenuPageV10)
                    {

                        // One connection is shared by the count query and the appointment fetch.
                        psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                        // Entity must match exactly here, while the Appointment test below ignores
                        // case.
                        lstTableTypeMenuEntryModel = mlstMenuEntryModelV10s.FindAll(sqlMenuEntryModelV10 => sqlMenuEntryModelV10.Type == MenuEntryType.table && sqlMenuEntryModelV10.Entity == pfptServerSyncCompleted.mstrEntity);

                        if (lstTableTypeMenuEntryModel.Count > 0)
                        {
                            UpdateMenuRecordCount(psqlMobileProSqliteConnectionV10, lstTableTypeMenuEntryModel);
                        }

                        /// <summary>
                        ///     If the Appointment entity was updated and also if a Map Menu Entry Item Exists
                        /// </summary>
                        if (pfptServerSyncCompleted.mstrEntity.Equals("Appointment", StringComparison.OrdinalIgnoreCase) && mxamMapMenuEntryItemV10 != null)
                        {

                            // Loads today's appointments for the signed-in employee with the
                            // shared filter; the object array supplies @EmployeeCode.
                            List<DynamicTableRecordV10> lstTimesheetdetailDynamicTableRecordV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>().FetchMultiple(psqlMobileProSqliteConnectionV10,
                                "Timesheetdetail", 
                                null, 
                                MAP_MENU_TODAYS_APPOINTMENTS_SQLITE_QUERY, 
                                new object[] { MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode }, 
                                null);
                            
                            // The connection is released before pins are drawn, so map rendering
                            // does not hold it.
                            MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);

                            // Clears all pins and draws the fetched rows as appointment pins.
                            mxamMapMenuEntryItemV10.mxamCustomMapV10.RenderPinsOnMap(CUSTOMMAPPINTYPE.APPOINTMENT, CLEARMAPPINTYPE.ALL, true, lstTimesheetdetailDynamicTableRecordV10);

                        }

                        MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);

                    }
                    else
                    {

                        if (pfptServerSyncCompleted.mstrEntity.Equals("Appointment", StringComparison.OrdinalIgnoreCase) && mxamMapMenuEntryItemV10 != null)
                        {
                            // Deferred until the menu is shown again, when UpdateAllMenuEntries
                            // redraws the pins.
                            mblnRefreshMapMenu = true;
                        }

                    }

                }

            }
            catch (Exception pexcException)
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                // Failures are only logged, so a failed count update shows no dialog and leaves
                // the old counts on screen.
                ErrorLogger.LogError(ErrorSeverity.Error, "Error getting Menu record count.", pexcException, StatusMessageType.Sqlite);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }

        }

        /// <summary>
        /// Recounts every table entry, then redraws the map pins if a refresh was deferred;
        /// OnAppearing and LoadMenuData both call it.
        /// </summary>
        private void UpdateAllMenuEntries()
        {

            List<MenuEntryModelV10> lstTableTypeMenuEntryModel;
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;

            try
            {

                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                /// <summary>
                ///     Update the Record Count for each of the Table type Menu Entries
                /// </summary>

                lstTableTypeMenuEntryModel = mlstMenuEntryModelV10s.FindAll(sqlMenuEntryModelV10 => sqlMenuEntryModelV10.Type == MenuEntryType.table);

                // UpdateMenuRecordCount changes the UI only for counts that differ from the stored
                // value.
                UpdateMenuRecordCount(psqlMobileProSqliteConnectionV10, lstTableTypeMenuEntryModel);

                if (mblnRefreshMapMenu)
                {

                    // Cleared before the fetch, so a failed fetch is not tried again on the next
                    // appearance.
                    mblnRefreshMapMenu = false;

                    List<DynamicTableRecordV10> lstTimesheetdetailDynamicTableRecordV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>().FetchMultiple(psqlMobileProSqliteConnectionV10,
                                "Timesheetdetail",
                                null,
                                MAP_MENU_TODAYS_APPOINTMENTS_SQLITE_QUERY,
                                new object[] { MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode },
                                null);

                    // Released before drawing, as in the update handler.
                    MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
        
                    mxamMapMenuEntryItemV10.mxamCustomMapV10.RenderPinsOnMap(CUSTOMMAPPINTYPE.APPOINTMENT, CLEARMAPPINTYPE.ALL, true, lstTimesheetdetailDynamicTableRecordV10);

                }

            }
            catch (Exception pexcException)
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                // Logged only, because this runs from OnAppearing and from LoadMenuData.
                ErrorLogger.LogError(ErrorSeverity.Error, "Error getting Menu record count.", pexcException, StatusMessageType.Sqlite);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }

        }

        /// <summary>
        /// Asks the store for the count of each given entry by its ID and writes it back to the
        /// model. The badge is touched only when the value changed. For example, a count going from
        /// 3 to 0 hides the frame and sets the label to "0", and a count staying at 3 changes
        /// nothing.
        /// </summary>
        private void UpdateMenuRecordCount(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, List<MenuEntryModelV10> plstTableTypeMenuEntryModelV10s)
        {

            MenuEntryStoreV10 penmMenuEntryStoreV10;
            long lngMenuEntryRecordCount;

            try
            {

                penmMenuEntryStoreV10 = MobileProVersionFactory.CreateVersionedObject<MenuEntryStoreV10>();

                foreach (MenuEntryModelV10 sqlMenuEntryModelV10 in plstTableTypeMenuEntryModelV10s)
                {

                    lngMenuEntryRecordCount = penmMenuEntryStoreV10.GetMenuEntryRecordCount(psqlMobileProSqliteConnectionV10, sqlMenuEntryModelV10.ID.ToString());

                    if (sqlMenuEntryModelV10.RecordCount != lngMenuEntryRecordCount)
                    {
                        sqlMenuEntryModelV10.RecordCount = lngMenuEntryRecordCount;
                        // The badge frame shows only for a positive count; the indexer throws if
                        // the entry has no item in the dictionary.
                        mdicMenuEntryItemV10[sqlMenuEntryModelV10.ID].xxamMenuEntryItemRecordsCountFrame.IsVisible = lngMenuEntryRecordCount > 0;
                        mdicMenuEntryItemV10[sqlMenuEntryModelV10.ID].xxamMenuEntryItemRecordsCountLabel.Text = lngMenuEntryRecordCount.ToString();
                    }

                }

            }
            catch (Exception pexcException)
            {
                // Rethrown wrapped; both callers catch it and log it.
                throw new MobileProException("Error getting Menu record count.", pexcException, StatusMessageType.Sqlite);
            }

        }

        /// <summary>
        /// Rebuilds the breadcrumb bar from the list, putting a separator image before every crumb
        /// except the first, and shows the bar only when below the root.
        /// </summary>
        private void RebuildMenuBreadCrumbs()
        {

            Image   xamBreadCrumbSeperatorImageView;
            Label   xamBreadCrumbLabel;

            try
            {

                xxamMenuBreadCrumbStackLayout.Children.Clear();

                for (int intBreadCrumbCount = 0; intBreadCrumbCount < mlstMenuBreadCrumbItem.Count; intBreadCrumbCount++)
                {

                    // A separator is created on every pass, but the check below adds it only after
                    // the first crumb.
                    xamBreadCrumbSeperatorImageView = new Image { Style = Application.Current.Resources["MenuBreadCrumbSeperatorImageStyle"] as Style, Source = "is_submenu.png" };

                    xamBreadCrumbLabel = new Label { Style = Application.Current.Resources["MenuBreadCrumbLabelStyle"] as Style, Text = mlstMenuBreadCrumbItem[intBreadCrumbCount].DisplayLabel };
                    // StyleId carries the group name that the tap handler uses to find the crumb.
                    xamBreadCrumbLabel.StyleId = mlstMenuBreadCrumbItem[intBreadCrumbCount].MenuGroup;
                    // A fresh local per pass gives each command its own label; the loop variable
                    // is declared outside the loop, so capturing it would give every command the
                    // last label.
                    Label xamTappedBreadCrumbLabel = xamBreadCrumbLabel;
                    xamBreadCrumbLabel.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(
                                    () => OnXamBreadCrumbLabel_ItemTapped(xamTappedBreadCrumbLabel)
                        )
                    });

                    if (intBreadCrumbCount > 0)
                    {
                        xxamMenuBreadCrumbStackLayout.Children.Add(xamBreadCrumbSeperatorImageView);
                    }

                    xxamMenuBreadCrumbStackLayout.Children.Add(xamBreadCrumbLabel);

                }

                // A height of 58 shows the bar once a submenu is open; 0 hides it at the root.
                xxamMainMenuGrid.RowDefinitions[0].Height = (mlstMenuBreadCrumbItem.Count > 1) ? 58 : 0;

            }
            catch (Exception pexcException)
            {
                throw new MobileProException("Error building Menu breadcrumbs.", pexcException);
            }

        }

        private void OnXamBreadCrumbLabel_ItemTapped(Label pxamBreadCrumbLabel)
        {

            string strMenuGroupName = string.Empty;

            // A false result means another UI event is in progress, and the tap is ignored.
            if (MobileProApp.Instance.StartUIEvent())
            {

                try
                {

                    strMenuGroupName = pxamBreadCrumbLabel.StyleId;

                    // Finds the first crumb with that group name; if two crumbs share a name, the
                    // earlier one wins.
                    int intMenuGroupIndex = mlstMenuBreadCrumbItem.FindIndex(fptMenuBreadCrumbItem => fptMenuBreadCrumbItem.MenuGroup == strMenuGroupName);
                    int intBreadCrumbCount = mlstMenuBreadCrumbItem.Count;

                    // With crumbs [Home, A, B, C] and A tapped, index 1 and count 4 give
                    // RemoveRange(2, 2), which drops B and C. Tapping the last crumb removes
                    // nothing and reloads the same group. An index of -1 gives RemoveRange(0,
                    // count).
                    mlstMenuBreadCrumbItem.RemoveRange((intMenuGroupIndex + 1), (intBreadCrumbCount - intMenuGroupIndex) - 1);

                    LoadMenuMetadata(strMenuGroupName);

                    LoadMenuData();

                }
                catch (Exception pexcException)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error showing Menu items for " + strMenuGroupName + " group.", pexcException, StatusMessageType.Generic);
                }
                finally
                {
                    // No page load starts here, so the UI event always ends at once.
                    MobileProApp.Instance.EndUIEvent();
                }

            }

        }

        /// <summary>
        ///     Handle Menu Entry being tapped by loading the proper Detail Page with the relevant info.
        /// 
        ///     Note:   If the Menu Type is 'submenu' then, instead of loading a new page, we add a Bread Crumb and reload a new menu with the entries belonging to the new Menu Group.
        /// </summary>
        public void OnXxamMenuEntryItem_ItemTapped(object sender, EventArgs e)
        {

            // The sender must be a MenuEntryItemV10; the cast runs before StartUIEvent, so a wrong
            // sender throws without opening a UI event.
            MenuEntryModelV10 sqlMenuEntryModel = ((MenuEntryItemV10)sender).mMenuEntryModelV10;
            CenterPageConfigV10 tMenuEntryItemTappedCenterPageConfigV1 = new CenterPageConfigV10();

            if (MobileProApp.Instance.StartUIEvent())
            {

                try
                {
                    
                    // A submenu reloads this page with a new group instead of opening another
                    // page.
                    if (sqlMenuEntryModel.Type == MenuEntryType.submenu)
                    {
                        
                        // Target names the child group, and DisplayName becomes its crumb label.
                        mlstMenuBreadCrumbItem.Add(new MenuBreadCrumbItem { MenuGroup = sqlMenuEntryModel.Target, DisplayLabel = sqlMenuEntryModel.DisplayName });

                        LoadMenuMetadata(sqlMenuEntryModel.Target);

                        LoadMenuData();

                    }
                    else
                    {

                        tMenuEntryItemTappedCenterPageConfigV1.Title = sqlMenuEntryModel.DisplayName;
                        // Target is passed as both Document and URL, so the page that is loaded
                        // can use whichever one applies to its type.
                        tMenuEntryItemTappedCenterPageConfigV1.Document = sqlMenuEntryModel.Target;
                        tMenuEntryItemTappedCenterPageConfigV1.Type = GetLoaderPageType(sqlMenuEntryModel.Type);
                        tMenuEntryItemTappedCenterPageConfigV1.URL = sqlMenuEntryModel.Target;
                        tMenuEntryItemTappedCenterPageConfigV1.LoadAs = LOADAS.ROOTPAGE;

                        // The main detail page handles this message and loads the page.
                        MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", tMenuEntryItemTappedCenterPageConfigV1);
                        // Set after Send, so the finally block ends the UI event if Send throws.
                        // The page-loaded handler queues its work on the main thread, so it runs
                        // after this method, when the flag is already set.
                        mblnLoadingPage = true;

                    }
                    
                }
                catch (Exception pexcException)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to run Menu Item: '" + sqlMenuEntryModel.DisplayName + "'", pexcException, StatusMessageType.Generic);
                }
                finally
                {

                    // While a page load is pending, the page-loaded subscription calls EndUIEvent
                    // instead.
                    if (!mblnLoadingPage)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }

                }

            }

        }

        /// <summary>
        /// Maps an entry type to the kind of page to load. Submenu and undefined give UNDEFINED,
        /// and any type not listed, such as map, falls to the default and also stays UNDEFINED.
        /// </summary>
        public CenterPageType GetLoaderPageType(MenuEntryType penmMenuEntryType)
        {

            CenterPageType enmCenterPageType = CenterPageType.UNDEFINED;

            switch (penmMenuEntryType)
            {
                case MenuEntryType.submenu:
                    enmCenterPageType = CenterPageType.UNDEFINED;
                    break;
                case MenuEntryType.form:
                    enmCenterPageType = CenterPageType.FORM;
                    break;
                case MenuEntryType.table:
                    enmCenterPageType = CenterPageType.TABLE;
                    break;
                case MenuEntryType.undefined:
                    enmCenterPageType = CenterPageType.UNDEFINED;
                    break;
                case MenuEntryType.webpage:
                    enmCenterPageType = CenterPageType.WEBPAGE;
                    break;
                default:
                    break;
            }

            return enmCenterPageType;

        }

        public void OnXxamMenuScrollView_SwipedLeft(object sender, EventArgs e)
        {
            // Forwards the swipe event args; whatever happens next is up to the subscriber of this
            // message.
            MessagingCenter.Send<object, EventArgs>(this, "MAINDETAILPAGEV1_MESSAGE__SETCENTERPAGEASCURRENTPAGE", e);
        }

        /// <summary>
        /// No catch is used, so failures reach the constructor's catch, while finally still
        /// releases the connection.
        /// </summary>
        private string LoadRootMenuGroup()
        {

            MobileProSqliteConnectionV10    psqlMobileProSqliteConnectionV10 = null;
            MenuEntryStoreV10               penmMenuEntryStoreV10;

            penmMenuEntryStoreV10 = MobileProVersionFactory.CreateVersionedObject<MenuEntryStoreV10>();

            try
            {

                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                return penmMenuEntryStoreV10.GetRootMenuGroup(psqlMobileProSqliteConnectionV10);

            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }

        }

        public void XamMap_MapClicked(object sender, MapClickedEventArgs e)
        {

            CenterPageConfigV10             tMenuMapMapClickedCenterPageConfigV1 = new CenterPageConfigV10();

            if (MobileProApp.Instance.StartUIEvent())
            {

                try
                {

                    // The sender must be a CustomMapV10; clicks do nothing while its
                    // mblnMapClickedEnabled is false.
                    if (((CustomMapV10)sender).mblnMapClickedEnabled)
                    {

                        // The map page takes its title from the map menu entry's display name.
                        tMenuMapMapClickedCenterPageConfigV1.Title = mxamMapMenuEntryItemV10.mMenuEntryModelV10.DisplayName;
                        tMenuMapMapClickedCenterPageConfigV1.Type = CenterPageType.MAP;
                        tMenuMapMapClickedCenterPageConfigV1.LoadAs = LOADAS.ROOTPAGE;

                        MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", tMenuMapMapClickedCenterPageConfigV1);

                    }

                }
                catch (Exception pexcException)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to open Map Page", pexcException, StatusMessageType.Generic);
                }
                finally
                {
                    // No loading flag is set for the map page, so the UI event ends as soon as the
                    // message is sent.
                    MobileProApp.Instance.EndUIEvent();
                }

            }

        }

        /// <summary>
        /// Gives the map item a height of at least 240. When it is the last item, it is stretched
        /// to fill the rest of the scroll view less 16. With a scroll height of 800 and an item Y
        /// of 300, 800 - 300 - 16 = 484. With a height of 500, the result of 184 is raised to 240.
        /// </summary>
        public void SetMapViewMenuEntryHeight()
        {

            double  dblMapViewMenuEntryRowHeight;
            double  dblMapViewMenuEntryHeight = 240;

            // A height of -1 means layout has not run yet, so nothing is set until OnSizeAllocated
            // calls this again.
            if (mxamMapMenuEntryItemV10 != null && xxamMenuScrollView.Height > -1)
            {

                // Only a map at the bottom of the menu can grow; in any other position it keeps
                // 240.
                if (mxamMapMenuEntryItemV10.mblnIsTheLastMenuEntryItem)
                {
                    dblMapViewMenuEntryRowHeight = xxamMenuScrollView.Height - mxamMapMenuEntryItemV10.Y - 16;
                    dblMapViewMenuEntryHeight = dblMapViewMenuEntryRowHeight > dblMapViewMenuEntryHeight ? dblMapViewMenuEntryRowHeight : dblMapViewMenuEntryHeight;
                }

                mxamMapMenuEntryItemV10.HeightRequest = dblMapViewMenuEntryHeight;

            }

        }

    }

}
