/*
 * A map whose pins are entries of an observable collection bound as ItemsSource: adding,
 * inserting, moving or removing entries in msysCustomMapPinsCollection is what puts pins on or
 * takes them off the map, through the ItemTemplate. Pins are created through
 * MobileProVersionFactory and initialized either from dynamic table records or from an address and
 * position. Centering on a pin and opening its info window are not done here but handed to
 * subscribers of SetCenterEvent and ShowInfoWindowEvent. Other methods move the visible region
 * directly with MoveToRegion. A shared flag keeps PinClickedEvent quiet while those two events
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms.Maps;
using Xamarin.Forms;

using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities.GPSTracking;
using Xamarin.Essentials;
using Map = Xamarin.Forms.Maps.Map;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomMap
{
    public class CustomMapV10 : Map
    {
        #region Public Variables

        /// <summary>
        /// Shared by every instance: the constructor starts on this span, and RemoveMapPins returns
        /// to it when resetting the region. It has a fixed center and a 1600 km radius.
        /// </summary>
        public static MapSpan mmapDefaultMapSpan = MapSpan.FromCenterAndRadius(new Position(38.6148027, -100.1887387), Distance.FromKilometers(1600));
        public bool mblnMapClickedEnabled = true;
        /// <summary>
        /// True only while ShowInfoWindow or SetCenter are raising their events, so a marker click
        /// that arrives during those handlers is not forwarded to PinClickedEvent.
        /// </summary>
        private bool mblnDisablePinClickedEvent = false;

        #endregion

        #region Public Events

        public event EventHandler CameraMoveStart;
        public event EventHandler CameraMoveCancelled;
        public event EventHandler<CustomMapPinEvent> ShowInfoWindowEvent;
        public event EventHandler<CustomMapPinEvent> SetCenterEvent;
        public event EventHandler PinClickedEvent;

        #endregion

        #region Public Properties

        public int? GoogleMapsBottomPadding { get; set; }
        /// <summary>
        /// The constructor assigns this instance to ItemsSource once, so pins must be changed by
        /// mutating this collection; assigning a new collection here leaves the map bound to the
        /// old one.
        /// </summary>
        public ObservableCollection<CustomMapPinV10> msysCustomMapPinsCollection { get; set; }

        #endregion

        #region Constructors

        public CustomMapV10()
               : base(mmapDefaultMapSpan)
        {
            try
            {
                IsShowingUser = true; //This will show the blue dot signifying the users location.
                MoveToLastRegionOnLayoutChange = false; //This property is set to true by default, which means that map can intelligently detect a map layout change that should zoom in or out to the last location of the map.

                msysCustomMapPinsCollection = new ObservableCollection<CustomMapPinV10>();

                ItemsSource = msysCustomMapPinsCollection;

                // For each item, the template builds a fresh CustomMapPinV10 and binds its
                // properties to the same-named properties of the item. The items are themselves
                // CustomMapPinV10 objects, so the drawn pin mirrors the stored one.
                ItemTemplate = new DataTemplate(() =>
                {
                    var pin = new CustomMapPinV10();
                    pin.SetBinding(Pin.AddressProperty, "Address");
                    pin.SetBinding(Pin.LabelProperty, "Label");
                    pin.SetBinding(Pin.PositionProperty, "Position");
                    pin.SetBinding(CustomMapPinV10.CustomMapPinTypeProperty, "CustomMapPinType");
                    pin.SetBinding(CustomMapPinV10.OrderProperty, "Order");
                    pin.SetBinding(CustomMapPinV10.IDProperty, "ID");
                    pin.SetBinding(CustomMapPinV10.StatusProperty, "Status");
                    pin.SetBinding(CustomMapPinV10.DisplayDateTimeProperty, "DisplayDateTime");

                    // Every templated pin sends its marker click through MapPin_MarkerClicked,
                    // which is where the suppression flag is checked.
                    pin.MarkerClicked += MapPin_MarkerClicked;

                    return pin;
                });
            }
            catch (Exception loex_Ex)
            {
                // Any failure while setting up the map is rethrown wrapped in a
                // MobileProException.
                throw new MobileProException("Error Initializing CustomMapV10.", loex_Ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        #endregion

        #region Private Events

        private void MapPin_MarkerClicked(object sender, EventArgs e)
        {
            // The click is forwarded only when there is a subscriber and no ShowInfoWindow or
            // SetCenter call is in progress. The sender passed on is the templated pin, not the
            // map.
            if (PinClickedEvent != null && !mblnDisablePinClickedEvent)
            {
                PinClickedEvent(sender, e);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Does nothing when no one subscribes; the subscriber performs the actual display of the
        /// info window.
        /// </summary>
        public void ShowInfoWindow(CustomMapPinV10 pmapCustomMapPinV10)
        {
            if (ShowInfoWindowEvent != null)
            {
                mblnDisablePinClickedEvent = true;

                ShowInfoWindowEvent(this, new CustomMapPinEvent
                {
                    CustomMapPinV10 = pmapCustomMapPinV10
                });

                mblnDisablePinClickedEvent = false;
            }
        }

        /// <summary>
        /// This overload does not move the map itself. It packs the pin, the info-window choice and
        /// the zoom level (null is passed on unchanged) into a CustomMapPinEvent for the
        /// SetCenterEvent subscriber.
        /// </summary>
        public void SetCenter(CustomMapPinV10 pmapCustomMapPinV10, bool pblnShowInfoWindow, int? pintZoomLevel)
        {
            if (SetCenterEvent != null)
            {
                mblnDisablePinClickedEvent = true;

                SetCenterEvent(this, new CustomMapPinEvent
                {
                    CustomMapPinV10 = pmapCustomMapPinV10,
                    ShowInfoWindow = pblnShowInfoWindow,
                    ZoomLevel = pintZoomLevel,
                });

                mblnDisablePinClickedEvent = false;
            }
        }

        public void SetCenter(CustomMapPinV10 pmapCustomMapPinV10, double pdblZoom = 0.2)
        {
            // This overload moves the region directly. It starts from a 0.01 by 0.01 degree span
            // around the pin, and WithZoom divides the spans by the factor, so the default 0.2
            // widens it to 0.05 degrees.
            var loMapSpan = new MapSpan(pmapCustomMapPinV10.Position, 0.01, 0.01);
            loMapSpan = loMapSpan.WithZoom(pdblZoom);

            MoveToRegion(loMapSpan);
        }

        /// <summary>
        /// This will focus the map above all of the map pins.
        /// </summary>
        public async Task SetCenterAndAppropriateZoomLevel(bool pblnIncludeCurrentLocation)
        {
            // Latitudes and longitudes are collected in separate lists, so the min and max of each
            // list give the bounding box of all points.
            List<Double> llstLatitudes = new List<double>();
            List<Double> llstLongitudes = new List<double>();
            Location loxamCurrentGeoLocation = null;

            if (pblnIncludeCurrentLocation)
            {
                // The current location is added only if GPS permission is granted and a last known
                // location exists; otherwise only the pins are fitted.
                if (await MobileProVersionFactory.CreateVersionedObject<GPSTrackingV10>().GPSPermissionGranted())
                {
                    loxamCurrentGeoLocation = await Geolocation.GetLastKnownLocationAsync();
                }

                if (loxamCurrentGeoLocation != null)
                {
                    llstLatitudes.Add(loxamCurrentGeoLocation.Latitude);
                    llstLongitudes.Add(loxamCurrentGeoLocation.Longitude);
                }
            }

            foreach (var lomapCustomMapPinV10 in msysCustomMapPinsCollection)
            {
                llstLatitudes.Add(lomapCustomMapPinV10.Position.Latitude);
                llstLongitudes.Add(lomapCustomMapPinV10.Position.Longitude);
            }
            // When there is no location and no pins, the region is left unchanged.
            if (llstLatitudes.Count > 0)
            {
                var ldblLowestLat = llstLatitudes.Min();
                var ldblHighestLat = llstLatitudes.Max();
                var ldblLowestLng = llstLongitudes.Min();
                var ldblHighestLng = llstLongitudes.Max();

                // The center is the midpoint of the bounding box, in degrees.
                var ldblLatitude = (ldblLowestLat + ldblHighestLat) / 2;
                var ldblLongitude = (ldblLowestLng + ldblHighestLng) / 2;

                // The diagonal of the box, in kilometres, is used as the radius, so the region
                // reaches beyond the box. It is floored at 1 km: a single pin gives min equal to
                // max and a distance of 0, which becomes a 1 km radius.
                var ldblDistance = CalcDistance(ldblLowestLat, ldblLowestLng, ldblHighestLat, ldblHighestLng);
                ldblDistance = ldblDistance < 1 ? 1 : ldblDistance;

                MoveToRegion(MapSpan.FromCenterAndRadius(new Position(ldblLatitude, ldblLongitude), Distance.FromKilometers(ldblDistance)));
            }
        }

        public void OnCameraMoveStart(object sender, EventArgs e)
        {
            // Re-raised with the map as sender and null arguments; the incoming sender and
            // arguments are dropped.
            CameraMoveStart?.Invoke(this, null);
        }

        public void OnCameraMoveCancelled(object sender, EventArgs e)
        {
            CameraMoveCancelled?.Invoke(this, null);
        }


        public static double ToRadian(double pdblValue) { return pdblValue * (Math.PI / 180); }
        public static double DiffRadian(double pdblValue1, double pdblValue2) { return ToRadian(pdblValue2) - ToRadian(pdblValue1); }
        /// <summary>
        /// Haversine great-circle distance in kilometres, using an Earth radius of 6367 km.
        /// Math.Min(1, …) keeps the Asin argument in its domain when rounding exceeds 1. Example:
        /// (0,0) to (0,1) gives 12734 × asin(sin 0.5°), about 111.1 km.
        /// </summary>
        public static double CalcDistance(double pdblLowestLat, double pdblLowestLng, double pdblHighestLat, double pdblHighestLng) { return 6367 * 2 * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((DiffRadian(pdblLowestLat, pdblHighestLat)) / 2.0), 2.0) + Math.Cos(ToRadian(pdblLowestLat)) * Math.Cos(ToRadian(pdblHighestLat)) * Math.Pow(Math.Sin((DiffRadian(pdblLowestLng, pdblHighestLng)) / 2.0), 2.0))))); }
       
        /// <summary>
        /// This works with WorkOrders and with Appointments
        /// </summary>
        public async Task RenderPinsOnMap(CUSTOMMAPPINTYPE penmCustomMapPinType, CLEARMAPPINTYPE penmClearMapPinType, bool pblnResetZoomLevel, List<DynamicTableRecordV10> plstDynamicTableRecordV10)
        {
            try
            {
                // ALL clears every pin, because DEFAULT removes pins of any type. ENTITYSPECIFIC
                // clears only pins of the requested type. Any other value clears nothing. The
                // region is not reset here.
                switch (penmClearMapPinType)
                {
                    case CLEARMAPPINTYPE.ALL:
                        RemoveMapPins(CUSTOMMAPPINTYPE.DEFAULT, false);
                        break;
                    case CLEARMAPPINTYPE.ENTITYSPECIFIC:
                        RemoveMapPins(penmCustomMapPinType, false);
                        break;
                }

                int lintRowIndex = 0;
                // Records are initialized and appended in list order. A record that fails is
                // logged with its ID or IncidentNumber and its FullAddress, then skipped, so the
                // remaining records are still rendered.
                while (lintRowIndex < plstDynamicTableRecordV10.Count)
                {
                    try
                    {
                        CustomMapPinV10 loxamCustomMapPinV10 = MobileProVersionFactory.CreateVersionedObject<CustomMapPinV10>();

                        await loxamCustomMapPinV10.Initialize(penmCustomMapPinType, plstDynamicTableRecordV10[lintRowIndex]);

                        msysCustomMapPinsCollection.Add(loxamCustomMapPinV10);
                    }
                    catch (Exception loex_Ex)
                    {
                        ErrorLogger.LogError(ErrorSeverity.Error, "Failed to render " + (penmCustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT ? "Appointment - " + plstDynamicTableRecordV10[lintRowIndex]["ID"].ValueString : "Work Order - " + plstDynamicTableRecordV10[lintRowIndex]["IncidentNumber"].ValueInt.ToString()) + " with Address " + plstDynamicTableRecordV10[lintRowIndex]["FullAddress"].ValueString, loex_Ex);
                    }

                    lintRowIndex++;
                }
                if (pblnResetZoomLevel)
                {
                    // Waits 200 ms, then fits the view to all pins plus the current location.
                    await Task.Delay(200);
                    await SetCenterAndAppropriateZoomLevel(true);
                }
            }
            catch (Exception loex_Ex)
            {
                // Any other failure is rethrown wrapped, including a null record list, which fails
                // at Count.
                throw new MobileProException("Error trying to populate Map Pins.", loex_Ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// This works with any random address that doesn't have to be a WorkOrder or Appointment
        /// </summary>
        public async Task RenderPinOnMap(CUSTOMMAPPINTYPE penmCustomMapPinType, bool pblnClearCollectionBeforeAdding, string pstrAddress, Position pmapPosition, bool pblnShowInfoWindow, int? pintZoomLevel)
        {
            try
            {
                if (pblnClearCollectionBeforeAdding)
                {
                    // Removes from the end so each RemoveAt leaves the unvisited indices
                    // unchanged; every pin goes, whatever its type.
                    for (int lintI = msysCustomMapPinsCollection.Count - 1; lintI >= 0; lintI--)
                    {
                        msysCustomMapPinsCollection.RemoveAt(lintI);
                    }
                }

                CustomMapPinV10 loxamCustomMapPinV10 = MobileProVersionFactory.CreateVersionedObject<CustomMapPinV10>();

                loxamCustomMapPinV10.Initialize(penmCustomMapPinType, pstrAddress, pmapPosition);

                msysCustomMapPinsCollection.Add(loxamCustomMapPinV10);

                // Centering uses the event-based SetCenter, so the view changes only if
                // SetCenterEvent has a subscriber.
                await Task.Delay(200);
                SetCenter(loxamCustomMapPinV10, pblnShowInfoWindow, pintZoomLevel);
            }
            catch (Exception loex_Ex)
            {
                throw new MobileProException("Error trying to add Map Pin.", loex_Ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        public CustomMapPinV10 GetMapPin(string pstrMapPinID)
        {
            // Returns the first pin with a matching ID, or null.
            return msysCustomMapPinsCollection.FirstOrDefault(fptmapCustomMapPinV10 => fptmapCustomMapPinV10.ID == pstrMapPinID);
        }

        public int GetIndexOfMapPin(string pstrMapPinID)
        {
            // Returns the position of the first pin with a matching ID, or -1 when none matches.
            int lintIndex = 0, lintRecordIndex = -1;
            foreach (CustomMapPinV10 lomapCustomMapPinV10 in msysCustomMapPinsCollection)
            {
                if (lomapCustomMapPinV10.ID == pstrMapPinID)
                {
                    lintRecordIndex = lintIndex;
                    break;
                }
                lintIndex++;
            }
            return lintRecordIndex;
        }

        public CustomMapPinV10 GetMapPinAtIndex(int pintIndex)
        {
            // An index at or past Count returns null; a negative index still reaches the indexer,
            // which throws ArgumentOutOfRangeException.
            if (msysCustomMapPinsCollection.Count <= pintIndex)
            {
                return null;
            }
            return msysCustomMapPinsCollection[pintIndex];
        }

        public void MoveMapPinToIndex(string pstrMapPinID, int pintMoveToIndex)
        {
            // Targets from 0 to Count are accepted, and Count is clamped to the last index: with 3
            // pins, a target of 3 moves the pin to index 2.
            if (pintMoveToIndex > -1 && pintMoveToIndex <= msysCustomMapPinsCollection.Count)
            {
                msysCustomMapPinsCollection.Move(GetIndexOfMapPin(pstrMapPinID), Math.Min(pintMoveToIndex, msysCustomMapPinsCollection.Count - 1));
            }
        }

        /// <summary>
        /// This has the ability to remove the DEFAULT, APPOINTMENT or INCIDENT type of map pin.
        /// 
        /// If passed DEFAULT, it will remove any type of Pins.
        /// 
        /// If passed APPOINTMENT it will only remove APPOINTMENT type Pins.
        /// If passed INCIDENT it will only remove INCIDENT type Pins.
        /// </summary>
        public void RemoveMapPins(CUSTOMMAPPINTYPE penmCustomMapPinTypeToRemove = CUSTOMMAPPINTYPE.DEFAULT, bool pblnResetCurrentMapRegion = true)
        {
            // Iterates backwards so that RemoveAt does not shift entries not yet checked. A type
            // other than DEFAULT, APPOINTMENT or INCIDENT removes nothing.
            for (int lintI = msysCustomMapPinsCollection.Count - 1; lintI >= 0; lintI--)
            {
                if (penmCustomMapPinTypeToRemove == CUSTOMMAPPINTYPE.DEFAULT)
                {
                    msysCustomMapPinsCollection.RemoveAt(lintI);
                }
                else if (penmCustomMapPinTypeToRemove == CUSTOMMAPPINTYPE.APPOINTMENT && msysCustomMapPinsCollection[lintI].CustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT)
                {
                    msysCustomMapPinsCollection.RemoveAt(lintI);
                }
                else if (penmCustomMapPinTypeToRemove == CUSTOMMAPPINTYPE.INCIDENT && msysCustomMapPinsCollection[lintI].CustomMapPinType == CUSTOMMAPPINTYPE.INCIDENT)
                {
                    msysCustomMapPinsCollection.RemoveAt(lintI);
                }
            }

            // By default the view also returns to the shared default span.
            if (pblnResetCurrentMapRegion)
            {
                MoveToRegion(mmapDefaultMapSpan);
            }
        }

        public void RemoveMapPin(string pstrMapPinID)
        {
            int lintIndex = GetIndexOfMapPin(pstrMapPinID);
            if (lintIndex < 0)
            {
                return;
            }

            // Removes the first match, then recurses while another pin with the same ID remains,
            // so duplicates are all removed; each pass rescans from the start.
            msysCustomMapPinsCollection.RemoveAt(lintIndex);

            if (GetIndexOfMapPin(pstrMapPinID) > -1)
            {
                RemoveMapPin(pstrMapPinID);
            }
        }

        public async Task<CustomMapPinV10> InsertMapPin(int pintInsertAt, CUSTOMMAPPINTYPE penmCustomMapPinType, DynamicTableRecordV10 pmapDynamicTableRecordV10)
        {
            try
            {
                CustomMapPinV10 loxamCustomMapPinV10 = MobileProVersionFactory.CreateVersionedObject<CustomMapPinV10>();

                await loxamCustomMapPinV10.Initialize(penmCustomMapPinType, pmapDynamicTableRecordV10);

                // An index up to Count inserts the pin (Count appends it); a larger index appends.
                // A negative index throws from Insert and is rethrown wrapped. The new pin is
                // returned.
                if (pintInsertAt <= msysCustomMapPinsCollection.Count)
                {
                    msysCustomMapPinsCollection.Insert(pintInsertAt, loxamCustomMapPinV10);
                }
                else
                {
                    msysCustomMapPinsCollection.Add(loxamCustomMapPinV10);
                }

                return loxamCustomMapPinV10;
            }
            catch (Exception loex_Ex)
            {
                throw new MobileProException("Error trying to insert new Map Pin.", loex_Ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        public int GetAppointmentMapPinCount()
        {
            // Counts only pins whose type is APPOINTMENT.
            return msysCustomMapPinsCollection.Where(mapCustomMapPinV10 => mapCustomMapPinV10.CustomMapPinType == CUSTOMMAPPINTYPE.APPOINTMENT).Count();
        }

        #endregion
    }
}
