/*
 * Shows the signed-in user's appointments and incidents as pins on a custom map, with a carousel
 * card under the map that shows the selected pin's details. ShowPage, RefreshPage and LoadPage all
 * go through LoadMapData. LoadMapData reads the two filter indexes, gets SQL clauses from
 * BuildWhereClause, fetches rows for each entity, renders them as pins and then selects a pin
 * through SetAsSelectedItem. The mblnDataLoaded flag makes LoadMapData do nothing until a relevant
 * refresh or an error clears it. Pin taps, buttons and swipes change the selected pin ID, and
 * TransitionCarouselCard swaps between two identical card frames so one slides out while the other
 * slides in.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomMap;
using Ralrivel.MobilePro.Utilities;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;

namespace Ralrivel.MobilePro.UI.Pages.MapPage
{
    ///<summary>
    ///Page Class for MapPageV10.xaml
    ///</summary>
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class MapPageV10 : CenterPageV10
    {
        #region Member variables
        /// <summary>
        /// Default form names for the two entities, read once in the constructor and used when the
        /// carousel card is tapped to open the selected record's form.
        /// </summary>
        string mstrDefaultIncidentFormName;
        string mstrDefaultAppointmentFormName;
        /// <summary>
        /// ID of the pin the carousel shows. It is empty until the first selection and is kept
        /// across reloads, so the same record can be selected again if it is still among the pins.
        /// </summary>
        string mstrSelectedItemID = string.Empty;
        /// <summary>
        /// Selects which of the two card frames animates in next. True means the copy frame comes
        /// in and the main frame goes out; TransitionCarouselCard flips it after each swap.
        /// </summary>
        bool mblnUseCarouselCardCopy = true;

        /// <summary>
        /// Record type filter: 0 is appointments only, 1 is incidents only and 2 is both. Any other
        /// value makes LoadMapData fetch nothing.
        /// </summary>
        public int mintFilterRecordTypeIndex = 0;
        /// <summary>
        /// Time frame filter for appointments only: 0 is today, 1 is tomorrow, 2 is this week and 3
        /// is next week. The incident query ignores it.
        /// </summary>
        public int mintFilterTimeFrameIndex = 0;
        /// <summary>
        /// Set after a successful load. While it is true, LoadMapData returns without querying or
        /// redrawing.
        /// </summary>
        public bool mblnDataLoaded;

        #endregion

        #region Constructors
        ///<summary>
        ///Constructor for the MapPage class
        ///</summary> 
        public MapPageV10()
        {
            // Declared before the try block so the finally block can dispose whatever connection
            // was opened, even if a later step throws.
            MobileProSqliteConnectionV10 lsqlMobileProSqliteConnectionV10 = null;

            try
            {
                InitializeComponent();

                FormStoreV10 lsqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();

                // Subscribed here so that tapping a pin on the map selects it in the carousel.
                xxamCustomMapV10.PinClickedEvent += XxamCustomMapV10_PinClickedEvent;

                lsqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // Appointments are stored under the TimesheetDetail schema, which is why the
                // appointment form name is looked up with that name.
                this.mstrDefaultIncidentFormName = lsqlFormStoreV10.FetchDefaultMobileDBSchemaFormName(lsqlMobileProSqliteConnectionV10, "Incident");
                this.mstrDefaultAppointmentFormName = lsqlFormStoreV10.FetchDefaultMobileDBSchemaFormName(lsqlMobileProSqliteConnectionV10, "TimesheetDetail");

                MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnectionV10);
            }
            catch (Exception ex)
            {
                // Any failure, including one in InitializeComponent, surfaces as a
                // MobileProException, so the page cannot be constructed half-initialized without
                // an error.
                throw new MobileProException("Error Initializing Map Page.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnectionV10);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Calls LoadMapData on every show. This costs little once data is loaded, because the
        /// mblnDataLoaded flag makes it return at once. Errors show a dialog instead of
        /// propagating.
        /// </summary>
        public override async Task ShowPage()
        {
            await base.ShowPage();
            try
            {
                await this.LoadMapData();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to refresh Map View.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Only the entities "Appointment" and "Incident" (any case) invalidate the map. With the
        /// default "*" nothing is reloaded. If pblnRefreshDataImmediately is false, the flag is
        /// still cleared, so the next ShowPage or LoadMapData call reloads.
        /// </summary>
        public override async Task RefreshPage(string pstrEntity = "*", bool pblnRefreshDataImmediately = true, bool pblnRefreshDirtyFormFields = true)
        {
            await base.RefreshPage(pstrEntity, pblnRefreshDataImmediately, pblnRefreshDirtyFormFields);
            try
            {
                if (pstrEntity.Equals("Appointment", StringComparison.OrdinalIgnoreCase)
                    || pstrEntity.Equals("Incident", StringComparison.OrdinalIgnoreCase))
                {
                    this.mblnDataLoaded = false;
                    if (pblnRefreshDataImmediately)
                    {
                        await this.LoadMapData();
                    }
                }

            }
            catch (Exception ex)
            {
                this.mblnDataLoaded = false;
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to refresh Map View.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Unlike ShowPage and RefreshPage, failures here are rethrown with the configured document
        /// name instead of being shown in a dialog.
        /// </summary>
        public override async Task LoadPage(CenterPageConfigV10 pfptCenterPageConfigV10, CenterPageV10 pfptParentCenterPageV10 = null)
        {
            await base.LoadPage(pfptCenterPageConfigV10, pfptParentCenterPageV10);
            try
            {
                // Converts 180 device-independent units to pixels and adds 8. Example: on a
                // display with density 2.0, the padding is 180 * 2 + 8 = 368.
                xxamCustomMapV10.GoogleMapsBottomPadding = Convert.ToInt32(180 * DeviceDisplay.MainDisplayInfo.Density) + 8;
                await this.LoadMapData();
            }
            catch (Exception ex)
            {
                throw new MobileProException($"Error loading '{this.mfptCenterPageConfigV10.Document}'.", ex, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Must run on the main thread because it updates map pins and carousel views. A call from
        /// any other thread throws before touching data.
        /// </summary>
        public async Task LoadMapData()
        {
            MobileProSqliteConnectionV10 lsqlMobileProSqliteConnectionV10 = null;
            try
            {
                if (!MainThread.IsMainThread)
                {
                    throw new MobileProException("Error loading Map data. Data cannot be loaded on a background thread.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                List<DynamicTableRecordV10> llstDynamicTableRecord;
                // Parameters for the appointment query only. They are added in the order their
                // placeholders appear in the appointment clause: employee code, then start and end
                // for the week filters.
                List<object> llstParams = new List<object>();

                // Skips the entire reload, pin selection included, while data is flagged as
                // loaded.
                if (!this.mblnDataLoaded)
                {
                    DynamicTableStoreV10 lsqlDynamicTableStore = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                    // Load Appointments
                    if (this.mintFilterRecordTypeIndex == 0 || this.mintFilterRecordTypeIndex == 2)
                    {
                        // Bound to @EmployeeCode in the appointment clause.
                        llstParams.Add(MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode);

                        if (this.mintFilterTimeFrameIndex == 2)
                        {
                            // This Week
                            var ldtStartOfThisWeek = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)); 
                            // The week starts on Monday. Example: on a Wednesday, DayOfWeek is 3,
                            // so the offset is -((3 + 6) % 7) = -2 days, which gives Monday. The end is 7
                            // days later minus one second, Sunday 23:59:59.
                            var ldtEndOfThisWeek = ldtStartOfThisWeek.AddDays(7).AddSeconds(-1);
                            llstParams.Add(ldtStartOfThisWeek);
                            llstParams.Add(ldtEndOfThisWeek);
                        }

                        else if (this.mintFilterTimeFrameIndex == 3)
                        {
                            // Next Week
                            var ldtEndOfCurrWeek = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
                            // ldtEndOfCurrWeek actually holds Monday of the current week, so
                            // adding 7 days gives next Monday at midnight. The end is the
                            // following Sunday at 23:59:59. Time frames 0 and 1 add no date
                            // parameters because their clauses use SQLite date functions instead.
                            var ldtStartOfNextWeek = ldtEndOfCurrWeek.AddDays(7);
                            var ldtEndOfNextWeek = ldtStartOfNextWeek.AddDays(7).AddSeconds(-1);
                            llstParams.Add(ldtStartOfNextWeek);
                            llstParams.Add(ldtEndOfNextWeek);
                        }

                        // A connection is opened for this fetch and disposed right after it, so no
                        // connection is held open across the await on rendering.
                        lsqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        llstDynamicTableRecord = lsqlDynamicTableStore.FetchMultiple(lsqlMobileProSqliteConnectionV10, "Timesheetdetail", null, BuildWhereClause(CUSTOMMAPPINTYPE.APPOINTMENT), llstParams.ToArray());

                        MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnectionV10);
                        // Clears all pins before drawing appointments. The third argument is true
                        // only when appointments are shown alone.
                        await this.xxamCustomMapV10.RenderPinsOnMap(CUSTOMMAPPINTYPE.APPOINTMENT, CLEARMAPPINTYPE.ALL, this.mintFilterRecordTypeIndex == 0, llstDynamicTableRecord);
                    }

                    // Load Incidents
                    if (this.mintFilterRecordTypeIndex == 1 || this.mintFilterRecordTypeIndex == 2)
                    {
                        // A separate connection is opened for the incident fetch. The employee
                        // code here is bound to @AssignedTo.
                        lsqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                        llstDynamicTableRecord = lsqlDynamicTableStore.FetchMultiple(lsqlMobileProSqliteConnectionV10, "Incident", null, BuildWhereClause(CUSTOMMAPPINTYPE.INCIDENT), new object[] { MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode });

                        MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnectionV10);
                        // With incidents alone (index 1), all pins are cleared first. With both
                        // types (index 2), the appointment pins were just drawn, and
                        // ENTITYSPECIFIC is passed instead of ALL.
                        await this.xxamCustomMapV10.RenderPinsOnMap(CUSTOMMAPPINTYPE.INCIDENT, this.mintFilterRecordTypeIndex == 1 ? CLEARMAPPINTYPE.ALL : CLEARMAPPINTYPE.ENTITYSPECIFIC, true, llstDynamicTableRecord);
                    }

                    // Update Carousal



                    if (this.xxamCustomMapV10.msysCustomMapPinsCollection.Count > 0)
                    {
                        // Looks up the previously selected ID so a reload keeps showing the same
                        // record when it is still on the map. Otherwise the first pin is used.
                        CustomMapPinV10 lmapCustomMapPinV10 = this.xxamCustomMapV10.GetMapPin(this.mstrSelectedItemID);

                        // If previous Map pin cannot be found, then set pin collection's first item as the current map pin
                        if (lmapCustomMapPinV10 == null)
                        {
                            lmapCustomMapPinV10 = this.xxamCustomMapV10.msysCustomMapPinsCollection[0];
                        }

                        // The carousel is shown only when at least one pin exists and is hidden
                        // when the filters return no rows.
                        this.xxamCarousalGrid.IsVisible = true;
                        await this.SetAsSelectedItem(lmapCustomMapPinV10);
                    }
                    else
                    {
                        this.xxamCarousalGrid.IsVisible = false;

                    }

                    // Set only after both fetches and the selection finish. The catch block clears
                    // it so the next call retries the full load.
                    this.mblnDataLoaded = true;
                }
            }
            catch (Exception ex)
            {
                this.mblnDataLoaded = false;
                throw new MobileProException($"Error loading MapPage data.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                // Disposes the last opened connection if an exception occurred between opening and
                // the explicit dispose.
                MobileProSqliteConnectionV10.Dispose(lsqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Returns the condition text plus ORDER BY and LIMIT for one entity. The limits split 50
        /// pins between the types: appointments take 35 and incidents 15 when both are shown, and
        /// either takes 50 alone. Any other pin type gets only the shared condition.
        /// </summary>
        private string BuildWhereClause(CUSTOMMAPPINTYPE penmCustomMapPinType)
        {
            StringBuilder lbdyStringBuilder = new StringBuilder("");
            // Shared by both entities: rows with a null or empty FullAddress, and rows whose
            // MOBILEPROISHISTORY is not 0, are excluded.
            lbdyStringBuilder.Append($" FullAddress IS NOT NULL AND FullAddress <> '' AND MOBILEPROISHISTORY = 0 ");

            int lintMaxItems;
            if (penmCustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT)
            {
                lintMaxItems = this.mintFilterRecordTypeIndex == 2 ? 35 : 50; // If displaying both, top 35, else top 50
                lbdyStringBuilder.Append($" AND EmployeeCode = @EmployeeCode ");

                if (this.mintFilterTimeFrameIndex == 0)
                {
                    // Today
                    lbdyStringBuilder.Append($" AND Date('now','localtime') = date(StartDateTime, '+0 day', 'localtime') ");
                }
                else if (this.mintFilterTimeFrameIndex == 1)
                {
                    // Tomorrow
                    lbdyStringBuilder.Append($" AND date('now', 'localtime', '+1 day') = date(StartDateTime, '+0 day', 'localtime') ");
                }
                else
                {
                    // This/Next week
                    lbdyStringBuilder.Append($" AND StartDateTime >= @dtStartDate AND StartDateTime <= @dtEndDate ");
                }

                // The limit comes from an int, so only digits are placed into the SQL text.
                // Appointments are ordered by start time, so the earliest come first.
                lbdyStringBuilder.Append($" ORDER BY StartDateTime LIMIT {lintMaxItems.ToString()}");
            }
            else if (penmCustomMapPinType == CUSTOMMAPPINTYPE.INCIDENT)
            {
                lintMaxItems = this.mintFilterRecordTypeIndex == 2 ? 15 : 50; // If displaying both, top 15, else top 50
                // Incidents are matched on AssignedTo and ordered by RequestDateTime. No date
                // filter applies.
                lbdyStringBuilder.Append($" AND AssignedTo = @AssignedTo");
                lbdyStringBuilder.Append($" ORDER BY RequestDateTime LIMIT {lintMaxItems.ToString()}");
            }

            return lbdyStringBuilder.ToString();
        }

        /// <summary>
        /// Changes the icon only when the map's filter item is on the tabbed page's toolbar. The
        /// filled icon means a filter differs from its default of 0 and 0, and the outline icon
        /// means both are at their defaults.
        /// </summary>
        public void SetFilterToolBarIcon()
        {
            if (MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10.ToolbarItems.Contains(MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10.mxamMapPageToolbarItem))
            {
                if (this.mintFilterRecordTypeIndex != 0 || this.mintFilterTimeFrameIndex != 0)
                {
                    MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10.mxamMapPageToolbarItem.IconImageSource = "baseline_filter_alt_white_36pt.png";
                }
                else
                {
                    MobileProApp.Instance.MobileProMainPageV10.mxamMainDetailTabbedPageV10.mxamMapPageToolbarItem.IconImageSource = "outline_filter_alt_white_36pt.png";
                }
            }
        }

        /// <summary>
        /// The popup receives this page through Initialize. Failures while creating or pushing it
        /// are shown in a dialog instead of escaping this async void handler.
        /// </summary>
        public async void OnXxamMapPageFilterToolbarItem_Clicked(object sender, EventArgs e)
        {

            try
            {
                FilterPopupPageV10 lxamPopup = MobileProVersionFactory.CreateVersionedObject<FilterPopupPageV10>();

                lxamPopup.Initialize(this);
                await PopupNavigation.Instance.PushAsync(lxamPopup, true);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error opening Filter Page.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Builds an external app request whose URL string carries the selected pin's address. It
        /// is sent with the same message key the carousel tap uses to ask the main detail page to
        /// load a page.
        /// </summary>
        private void XxamOpenNativeMapButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                CenterPageConfigV10 lfptConfig = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
                CustomMapPinV10 lmapCustomMapPinV10 = this.xxamCustomMapV10.GetMapPin(this.mstrSelectedItemID);

                lfptConfig.Type = CenterPageType.EXTERNALAPP;
                lfptConfig.URL = $"Target=Map|NavigationMode=None|Location={lmapCustomMapPinV10.Address}";

                MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", lfptConfig);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, $"Error opening native map app for location '{((Button)sender).CommandParameter}'", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// The map raises this event with the tapped pin as the sender, so the cast recovers the
        /// pin to select.
        /// </summary>
        private async void XxamCustomMapV10_PinClickedEvent(object sender, EventArgs e)
        {
            CustomMapPinV10 lmapCustomMapPinV10 = (CustomMapPinV10)sender;
            try
            {
                await SetAsSelectedItem(lmapCustomMapPinV10);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to set the Carousel to the selected marker.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Opens the selected record as a child form page. Appointment pins use the default
        /// TimesheetDetail form with the title "Appointment", and any other pin uses the incident
        /// form with the title "Work Order".
        /// </summary>
        private void XxamCarousalItem_Tapped(object sender, EventArgs e)
        {
            try
            {
                CustomMapPinV10 lmapCustomMapPinV10 = this.xxamCustomMapV10.GetMapPin(this.mstrSelectedItemID);

                CenterPageConfigV10 lfptCenterPageConfigV10 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
                lfptCenterPageConfigV10.Title = lmapCustomMapPinV10.CustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ? "Appointment" : "Work Order";
                lfptCenterPageConfigV10.Document = lmapCustomMapPinV10.CustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ? this.mstrDefaultAppointmentFormName : this.mstrDefaultIncidentFormName;
                lfptCenterPageConfigV10.Type = CenterPageType.FORM;
                lfptCenterPageConfigV10.ID = this.mstrSelectedItemID;
                lfptCenterPageConfigV10.LoadAs = LOADAS.CHILD;

                MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", lfptCenterPageConfigV10);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, $"Error loading record {this.mstrSelectedItemID}", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// The direction is computed before mstrSelectedItemID is replaced, by comparing the new
        /// pin's index with the current one. Example: moving from index 3 to 1 gives true, so the
        /// new card comes in from the left. The first selection has no current ID and comes in from
        /// the right.
        /// </summary>
        private async Task SetAsSelectedItem(CustomMapPinV10 pmapCustomMapPinV10)
        {
            bool lblnGoingToPrevCard = false;
            try
            {
                if (!string.IsNullOrEmpty(this.mstrSelectedItemID))
                {
                    // Determine if going to prev card or a next card
                    lblnGoingToPrevCard = this.xxamCustomMapV10.GetIndexOfMapPin(pmapCustomMapPinV10.ID) < this.xxamCustomMapV10.GetIndexOfMapPin(this.mstrSelectedItemID);
                }

                // Set Carousal Card Color
                this.xxamCarousalItemCustomFrame.BorderColor = (pmapCustomMapPinV10.CustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ? Color.Orange : Color.Red);
                // Every value is written to both the main and the copy frame, so whichever frame
                // animates in already shows the new pin.
                this.xxamCopyCarousalItemCustomFrame.BorderColor = this.xxamCarousalItemCustomFrame.BorderColor;
                this.xxamDirectionsCustomFrame.BackgroundColor = (pmapCustomMapPinV10.CustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ? Color.Orange : Color.Red);
                this.xxamCopyDirectionsCustomFrame.BackgroundColor = this.xxamDirectionsCustomFrame.BackgroundColor;

                // Set Carousal Details
                this.xxamCarousalLabelLabel.Text = pmapCustomMapPinV10.Label;
                this.xxamCopyCarousalLabelLabel.Text = this.xxamCarousalLabelLabel.Text;
                this.xxamCarousalAddressLabel.Text = pmapCustomMapPinV10.Address;
                this.xxamCopyCarousalAddressLabel.Text = this.xxamCarousalAddressLabel.Text;
                this.xxamEntityNameSpan.Text = pmapCustomMapPinV10.CustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ? "Appt." : "W/O";
                this.xxamCopyEntityNameSpan.Text = this.xxamEntityNameSpan.Text;
                this.xxamDisplayDateTextSpan.Text = pmapCustomMapPinV10.CustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ? " Start" : " Request";
                this.xxamCopyDisplayDateTextSpan.Text = this.xxamDisplayDateTextSpan.Text;
                this.xxamCarousalDisplayDateTimeLabel.Text = pmapCustomMapPinV10.DisplayDateTime;
                this.xxamCopyCarousalDisplayDateTimeLabel.Text = this.xxamCarousalDisplayDateTimeLabel.Text;
                this.xxamCarousalStatusLabel.Text = pmapCustomMapPinV10.Status;
                this.xxamCopyCarousalStatusLabel.Text = this.xxamCarousalStatusLabel.Text;

                // The map is centered on the pin before the card animates.
                this.xxamCustomMapV10.SetCenter(pmapCustomMapPinV10);

                // Must be set before the transition, because UpdatePagination reads this ID to
                // compute the shown index.
                this.mstrSelectedItemID = pmapCustomMapPinV10.ID;

                await this.TransitionCarouselCard(lblnGoingToPrevCard);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error setting the selected Item.", ex, StatusMessageType.Generic);
            }
        }

        private void OnXxamPrevPageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.GoToPrevious();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error setting Carousal Item.", ex, StatusMessageType.Generic);
            }
        }

        private void OnXxamNextPageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.GoToNext();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error setting Carousal Item.", ex, StatusMessageType.Generic);
            }
        }

        private void OnXxamCarousal_SwipedLeft(object sender, EventArgs e)
        {
            try
            {
                this.GoToNext();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error setting Carousal Item.", ex, StatusMessageType.Generic);
            }
        }

        private void OnXxamCarousal_SwipedRight(object sender, EventArgs e)
        {
            try
            {
                this.GoToPrevious();
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error setting Carousal Item.", ex, StatusMessageType.Generic);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Does nothing on the first pin. The index is decremented before the pin at that position
        /// is fetched. This is async void, so the callers' try blocks only catch errors thrown
        /// before the first await.
        /// </summary>
        private async void GoToPrevious()
        {
            var lintCurrentPinIndex = this.xxamCustomMapV10.GetIndexOfMapPin(this.mstrSelectedItemID);
            if (lintCurrentPinIndex > 0)
            {
                await this.SetAsSelectedItem(this.xxamCustomMapV10.GetMapPinAtIndex(--lintCurrentPinIndex));
            }
        }

        /// <summary>
        /// Does nothing on the last pin. Example: with 5 pins and the current index 4, the test 4
        /// &lt; 4 fails.
        /// </summary>
        private async void GoToNext()
        {
            var lintCurrentPinIndex = this.xxamCustomMapV10.GetIndexOfMapPin(this.mstrSelectedItemID);
            if (lintCurrentPinIndex < this.xxamCustomMapV10.msysCustomMapPinsCollection.Count - 1)
            {
                await this.SetAsSelectedItem(this.xxamCustomMapV10.GetMapPinAtIndex(++lintCurrentPinIndex));
            }
        }

        /// <summary>
        /// Places the incoming frame one card width off-screen, on the left when going back and the
        /// right when going forward. It slides the outgoing frame the other way while fading it
        /// over 200 ms; the slide is not awaited and runs during the fade. The pagination is
        /// updated while both frames are hidden, then the incoming frame slides to 0 and fades in.
        /// </summary>
        private async Task TransitionCarouselCard(bool pblnGoToPrev)
        {
            var ldblWidth = this.xxamCarousalItemCustomFrame.Width;
            if (this.mblnUseCarouselCardCopy)
            {
                this.xxamCopyCarousalItemCustomFrame.TranslationX = pblnGoToPrev ? -ldblWidth : ldblWidth;
                this.xxamCarousalItemCustomFrame.TranslateTo(pblnGoToPrev ? ldblWidth : -ldblWidth, this.xxamCarousalItemCustomFrame.TranslationY, 200);
                await this.xxamCarousalItemCustomFrame.FadeTo(0, 200);
                this.xxamCarousalItemCustomFrame.IsVisible = false;

                this.UpdatePagination();

                this.xxamCopyCarousalItemCustomFrame.IsVisible = true;
                this.xxamCopyCarousalItemCustomFrame.TranslateTo(0, this.xxamCopyCarousalItemCustomFrame.TranslationY, 200, Easing.SpringOut);
                await this.xxamCopyCarousalItemCustomFrame.FadeTo(1, 200);

                // The flag is flipped only after the copy frame is fully faded in, so the next
                // transition uses the main frame as the incoming card.
                this.mblnUseCarouselCardCopy = false;
            }
            else
            {
                this.xxamCarousalItemCustomFrame.TranslationX = pblnGoToPrev ? -ldblWidth : ldblWidth;
                this.xxamCopyCarousalItemCustomFrame.TranslateTo(pblnGoToPrev ? ldblWidth : -ldblWidth, this.xxamCopyCarousalItemCustomFrame.TranslationY, 200);
                await this.xxamCopyCarousalItemCustomFrame.FadeTo(0, 200);
                this.xxamCopyCarousalItemCustomFrame.IsVisible = false;

                this.UpdatePagination();

                this.xxamCarousalItemCustomFrame.IsVisible = true;
                this.xxamCarousalItemCustomFrame.TranslateTo(0, this.xxamCarousalItemCustomFrame.TranslationY, 200, Easing.SpringOut);
                await this.xxamCarousalItemCustomFrame.FadeTo(1, 200);

                this.mblnUseCarouselCardCopy = true;
            }
        }

        /// <summary>
        /// Index labels are 1-based. Example: with 3 pins and index 0, next is visible, previous is
        /// hidden and the labels read 1 and 3. Both frames' labels are updated so either card shows
        /// the right position.
        /// </summary>
        private void UpdatePagination()
        {
            var lintCurrentPinIndex = this.xxamCustomMapV10.GetIndexOfMapPin(this.mstrSelectedItemID);

            this.xxamNextItemCustomFrame.IsVisible = this.xxamCustomMapV10.msysCustomMapPinsCollection.Count - 1 > lintCurrentPinIndex;
            this.xxamPrevItemCustomFrame.IsVisible = lintCurrentPinIndex > 0 && lintCurrentPinIndex < this.xxamCustomMapV10.msysCustomMapPinsCollection.Count;
            this.xxamCurrentIndex.Text = (lintCurrentPinIndex + 1).ToString();
            this.xxamCopyCurrentIndex.Text = (lintCurrentPinIndex + 1).ToString();
            this.xxamTotalCount.Text = this.xxamCustomMapV10.msysCustomMapPinsCollection.Count.ToString();
            this.xxamCopyTotalCount.Text = this.xxamCustomMapV10.msysCustomMapPinsCollection.Count.ToString();
        }
        #endregion
    }
}
