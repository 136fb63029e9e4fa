/*
 * Builds one tile of the menu page from a menu entry model. Ordinary entries show an image, a
 * label and a sub-menu marker, and forward taps to the page's handler. A map entry instead fills
 * its frame with a custom map carrying pins for the signed-in employee's appointments for today,
 * read from local SQLite. The page is told about the map tile and asked to size it. Initialize
 * must run after construction before the tile shows anything.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.MenuEntry;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomMap;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Ralrivel.MobilePro.Data.DynamicTable;
using System.Collections.Generic;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;

namespace Ralrivel.MobilePro.UI.Pages.MenuPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuEntryItemV10 : ContentView
    {
        public MenuEntryModelV10 mMenuEntryModelV10;

        public CustomMapV10 mxamCustomMapV10;

        /// <summary>
        /// Stays true until Initialize overwrites it with the caller's flag.
        /// </summary>
        public bool mblnIsTheLastMenuEntryItem = true;

        public MenuEntryItemV10()
        {
            InitializeComponent();
        }

        public void Initialize(MenuEntryModelV10 psqlMenuEntryModelV10,
                               MenuPageV10 pxamMenuPageV10,
                               bool pblnLastMenuEntry)
        {
            // Declared outside the try so the finally block can release it; it stays null for
            // non-map entries, which never open a connection.
            MobileProSqliteConnectionV10 sqlMpSqliteConnection = null;
            try
            {
                mMenuEntryModelV10 = psqlMenuEntryModelV10;
                mblnIsTheLastMenuEntryItem = pblnLastMenuEntry;

                if (psqlMenuEntryModelV10.Type != MenuEntryType.map)
                {
                    // Only non-map entries get a tap recognizer; the map tile reports clicks
                    // through MapClicked instead.
                    TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
                    tapRecognizer.Tapped += pxamMenuPageV10.OnXxamMenuEntryItem_ItemTapped;
                    this.GestureRecognizers.Add(tapRecognizer);

                    xxamMenuEntryItemImage.Source = psqlMenuEntryModelV10.Image;
                    xxamMenuEntryItemLabel.Text = psqlMenuEntryModelV10.DisplayName;

                    xxamMenuEntryItemIsSubMenuImage.IsVisible = psqlMenuEntryModelV10.IsSubMenu;
                }
                else
                {
                    DynamicTableStoreV10 sqlDynamicTableStore = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                    sqlMpSqliteConnection = MobileProApp.Instance.OpenSqliteConnection();

                    mxamCustomMapV10 = MobileProVersionFactory.CreateVersionedObject<CustomMapV10>();

                    // The page keeps a single reference, so if several map entries were
                    // initialized, the last one would be the one it holds.
                    pxamMenuPageV10.mxamMapMenuEntryItemV10 = this;

                    xxamMenuEntryMainCustomFrame.Padding = new Thickness(0);

                    // A relative basis of 1 (100%) makes the map tile take a whole row of the flex
                    // layout.
                    FlexLayout.SetBasis(this, new FlexBasis(1, true));

                    // Posted with a 10 ms delay, so the page sets the map height only after
                    // Initialize has returned and the tile has been added to the layout. This
                    // still runs if a later step throws.
                    Device.BeginInvokeOnMainThread(async () =>
                                                          {
                                                              await Task.Delay(10);

                                                              pxamMenuPageV10.SetMapViewMenuEntryHeight();
                                                          });

                    // Keeps rows with a non-empty FullAddress and MOBILEPROISHISTORY of 0 that
                    // belong to the current employee, bound to @EmployeeCode. Their start must
                    // fall on today's local date: a row starting tomorrow at 08:00 is dropped.
                    // Rows come ordered by start time, at most 50.
                    List<DynamicTableRecordV10> lstDynTblAppointments = sqlDynamicTableStore.FetchMultiple(sqlMpSqliteConnection,
                                                                                                           "Timesheetdetail",
                                                                                                           null,
                                                                                                           "FullAddress IS NOT NULL AND FullAddress <> '' " +
                                                                                                           "AND MOBILEPROISHISTORY = 0 " +
                                                                                                           "AND EmployeeCode = @EmployeeCode " +
                                                                                                           "AND Date('now','localtime') = date(StartDateTime, '+0 day', 'localtime') " +
                                                                                                           "ORDER BY StartDateTime LIMIT 50",
                                                                                                           new object[] { MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode },
                                                                                                           null);

                    // Released as soon as the rows are read, so rendering the pins does not hold
                    // the connection open.
                    MobileProSqliteConnectionV10.Dispose(sqlMpSqliteConnection);

                    // All existing pins are cleared before the appointment pins are drawn, so
                    // calling Initialize again does not leave pins from an earlier call.
                    mxamCustomMapV10.RenderPinsOnMap(CUSTOMMAPPINTYPE.APPOINTMENT,
                                                     CLEARMAPPINTYPE.ALL,
                                                     true,
                                                     lstDynTblAppointments);

                    mxamCustomMapV10.MapClicked += pxamMenuPageV10.XamMap_MapClicked;

                    xxamMenuEntryMainCustomFrame.Content = mxamCustomMapV10;
                }
            }
            catch (Exception Ex)
            {
                // Any failure is rethrown with the entry's display name, so the message says which
                // tile failed.
                throw new MobileProException("Error initializing Menu Entry Item '" + psqlMenuEntryModelV10.DisplayName + "'", Ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                // Covers failures that happen after the connection opens but before the earlier
                // Dispose call is reached.
                MobileProSqliteConnectionV10.Dispose(sqlMpSqliteConnection);
            }
        }
    }
}
