using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Ralrivel.MobilePro.Constants;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.Application.GPSTracking;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Xamarin.Essentials;
using Ralrivel.MobilePro.UI.Pages.GPSTrackingDisclosurePage;
using Ralrivel.MobilePro.Dependencies;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Plugin.Geolocator.Abstractions;

namespace Ralrivel.MobilePro.Utilities.GPSTracking
{
    /// <summary>
    /// Tracks position through CrossGeolocator and keeps only points that fall inside today's shift
    /// window, differ from the last kept point and meet the accuracy limit. Each kept point is
    /// queued for upload in its own transaction.
    /// </summary>
    class GPSTrackingV15 : GPSTrackingV10
    {
        /// <summary>
        /// Largest Position.Accuracy value, in the units Plugin.Geolocator reports, that
        /// IsValidGPSPosition still accepts. A point whose accuracy is exactly 30 is kept; one at
        /// 30.1 is dropped.
        /// </summary>
        const int cintGPSAccuracy = 30;

        //volatile means the thread will always read the latest value
        private volatile Plugin.Geolocator.Abstractions.Position
            mgeoLastGPSPosition = new Plugin.Geolocator.Abstractions.Position();

        /// <summary>
        /// Monitor locks are re-entrant, so IsValidGPSPosition can hold this lock and still read
        /// GeoLastGPSPosition, which takes the same lock again on the same thread.
        /// </summary>
        public readonly object mobjGPSPositionLock = new object(); // Synchronize storing latest GeoLocation.

        /// <summary>
        /// Holds only the last point that passed IsValidGPSPosition, never a rejected one. It
        /// starts as a default Position, so the first fix is compared against that default's
        /// coordinates.
        /// </summary>
        public Plugin.Geolocator.Abstractions.Position GeoLastGPSPosition
        {
            get
            {
                //Make sure we have a single thread as we read the latest GeoLocation
                lock (mobjGPSPositionLock)
                {
                    return mgeoLastGPSPosition;
                }
            }
            set
            {
                lock (mobjGPSPositionLock)
                {
                    mgeoLastGPSPosition = value;
                }
            }
        }

        public override async Task UpdateGPSTrackingStatus(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10) 
        {
            string strStatus = "";

            try
            {
                MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                // With the setting anything other than "yes", the stored status is left unchanged.
                if (sqlApplicationSettingStoreV10.FetchGPSTrackingEnabledAppSetting(psqlMobileProSqliteTransactionV10).Equals("yes", StringComparison.OrdinalIgnoreCase))
                {
                    GPSTrackingStoreV15 sqlGPSTrackingStoreV15 = MobileProVersionFactory.CreateVersionedObject<GPSTrackingStoreV15>();
                    MProUserProfileStoreV10 sqlMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>();

                    //Get Permission status
                    if (await this.GPSPermissionGranted())
                    {
                        strStatus += "Permission: Granted ";
                    }
                    else
                    {
                        strStatus += "Permission: Denied ";
                    }

                    //Get Location Service status
                    if (CrossGeolocator.Current.IsGeolocationAvailable) 
                    {
                        if (CrossGeolocator.Current.IsGeolocationEnabled)
                        {
                            strStatus += "| Location Service: Enabled ";
                        }
                        else
                        {
                            strStatus += "| Location Service: Disabled ";
                        }
                    }
                    else
                    {
                        strStatus += "| Location Service: Not Available ";
                    }

                    //Get Tracking
                    if (MobileProApp.Instance.MProUserProfileModelV15.mblnMobileGPSTrackingEnabled)
                    {
                        strStatus += "| Tracking: Allowed ";
                    }
                    else
                    {
                        strStatus += "| Tracking: Not Allowed ";
                    }

                    //Get TIME
                    strStatus += "| As of " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                    sqlGPSTrackingStoreV15.UpdateUserProfileGPSTrackingStatus(psqlMobileProSqliteTransactionV10, strStatus);

                }
            }
            catch (Exception exExceptionGeneral)
            {
                throw new MobileProException("Error trying to update GPSTracking Status.", exExceptionGeneral, StatusMessageType.Sqlite);
            }
        }
        /// <summary>
        /// Only logs the error. Listening is not stopped here, so the geolocator can keep raising
        /// further positions or errors.
        /// </summary>
        void GPSPositionError(object sender, PositionErrorEventArgs e)
        {
            Console.WriteLine("Error getting GPS location - "+e.Error.ToString());
            ErrorLogger.LogError(ErrorSeverity.Error, "Error getting GPS location", e.Error.ToString(), StatusMessageType.Generic);

        }


        /// <summary>
        /// Runs on whatever thread the geolocator raises events on. Every database step shares one
        /// transaction, which is committed at the end of the try block.
        /// </summary>
        void GPSPositionChanged(object sender, PositionEventArgs e)
        {
            Plugin.Geolocator.Abstractions.Position geoPosition = e.Position;
            GPSTrackingStoreV15 sqlGPSTrackingStoreV15 = MobileProVersionFactory.CreateVersionedObject<GPSTrackingStoreV15>();
            MobileProSqliteTransactionV10 sqlMobileProTransaction = null;
            try
            {
                sqlMobileProTransaction = MobileProApp.Instance.BeginSqliteTransaction();
                // The shift check uses the fix's own timestamp converted to local time, not the
                // time the event arrives, so a delayed fix is judged by when it was taken.
                if( InsideShiftHours(sqlMobileProTransaction, geoPosition.Timestamp.DateTime.ToLocalTime() ) )
                {
                    // The point must be validated before it is stored as the last position.
                    // Storing it first would make every point equal to itself and reject all of
                    // them.
                    if (IsValidGPSPosition(geoPosition))
                    {
                        GeoLastGPSPosition = e.Position; // Save Reference to last GeoLocation since GPS is robust.
                        string strGPSPointInfo = string.Format("Time: {0} \nLat: {1} \nLong: {2} \nAltitude: {3} \nAltitude Accuracy: {4} \nAccuracy: {5} \nHeading: {6} \nSpeed: {7}",
                                                                GeoLastGPSPosition.Timestamp,
                                                                GeoLastGPSPosition.Latitude,
                                                                GeoLastGPSPosition.Longitude,
                                                                GeoLastGPSPosition.Altitude,
                                                                GeoLastGPSPosition.AltitudeAccuracy,
                                                                GeoLastGPSPosition.Accuracy,
                                                                GeoLastGPSPosition.Heading,
                                                                GeoLastGPSPosition.Speed);
                        Console.WriteLine("GPS POINT - "+strGPSPointInfo);
                        sqlGPSTrackingStoreV15.InsertUpdateGPSActivityUpboundSyncQueueRecord(sqlMobileProTransaction, geoPosition);
                    }
                }
                else
                {
                    Console.WriteLine("Stopping GPS Tracking since we are outside ShiftHours");
                    // Blocks with Wait so the listener is stopped before the transaction commits.
                    // If stopping throws, nothing is committed and the catch below only writes to
                    // the console.
                    StopGPSTracking(sqlMobileProTransaction, false).Wait();
                }
                // After a successful commit, the finally block still calls
                // RollbackAndDisposeTransaction. That call must accept an already committed
                // transaction, or a null one when BeginSqliteTransaction threw.
                sqlMobileProTransaction.CommitSqliteTransaction();
            }
            catch (Exception exGPSTracking)
            {
                //do not ErrorLogger.LogError here as it would be a loop of errors and locations when an error occurs
                Console.WriteLine("Error trying to save a new GPS Position " + exGPSTracking?.ToString());
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProTransaction);
            }
        }


        //   Condition 
        // 1.) Verifies GPS Position they retrieved is different from last position(s)  OR (and) 
        // 2.) GPS accuracy is within limits
        bool IsValidGPSPosition(Plugin.Geolocator.Abstractions.Position pgeoPosition)
        {
            // Rules are checked in order: identical latitude and longitude to the last kept point
            // is rejected first, then any accuracy above cintGPSAccuracy. Only exact coordinate
            // equality counts as a repeat; a change in the last decimal passes.
            bool blnIsValidGPSPosition = true;
            
            lock (mobjGPSPositionLock)
            {
                //Scenario 1.)
                if ((pgeoPosition.Latitude == GeoLastGPSPosition.Latitude)
                    && (pgeoPosition.Longitude == GeoLastGPSPosition.Longitude))
                {
                    blnIsValidGPSPosition = false;
                }
                //Scenario 2.)
                else if (pgeoPosition.Accuracy > cintGPSAccuracy)
                {
                    blnIsValidGPSPosition = false;
                }
            }
            return blnIsValidGPSPosition;
        }

        /// <summary>
        /// pblnStopService only matters on the stop path. On Android it forces the background
        /// service to stop, not just listening.
        /// </summary>
        public override async Task StartOrStopGPSTracking(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10,
                                                          bool pblnStopService)
        {
            if(await TrackingCurrentlyPermitted(psqlMobileProSqliteConnectionV10) == true)
            {
                await this.StartGPSTracking();
            }
            else
            {
                await this.StopGPSTracking(psqlMobileProSqliteConnectionV10, pblnStopService);
            }
        }

        /// <summary>
        /// All four conditions must hold: permission, the "yes" app setting, the current local time
        /// inside shift hours, and the profile flag. Any failure, including a database read, is
        /// wrapped in MobileProException instead of returning false.
        /// </summary>
        public override async Task<bool> TrackingCurrentlyPermitted(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            bool blnShouldBeTrackingNow = false;

            try
            {
                MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                //if Permission is Granted, if App Setting GPSTrackingEnabled is "yes", Current time is within ShiftHours and Mobile Tracking Enabled is 1
                if ((await GPSPermissionGranted() == true) &&
                   (sqlApplicationSettingStoreV10.FetchGPSTrackingEnabledAppSetting(psqlMobileProSqliteConnectionV10 )
                    .Equals("yes", StringComparison.OrdinalIgnoreCase))
                    && InsideShiftHours(psqlMobileProSqliteConnectionV10, DateTime.Now)
                    && MobileProApp.Instance.MProUserProfileModelV15.mblnMobileGPSTrackingEnabled == true)
                {
                    blnShouldBeTrackingNow = true;
                }

            }
            catch (Exception exExceptionGeneral)
            {
                throw new MobileProException("Unable to determine whether GPSTracking should be enabled or not.", exExceptionGeneral, StatusMessageType.Generic);
            }

            return blnShouldBeTrackingNow;
        }

        
        //Based on the current DateTime is DateTime within ShiftHours.
        public override bool InsideShiftHours(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10,
                                              DateTime pdatDateTime)
        {
            // Returns false when no ShiftHours row exists for the weekday, so days without a row
            // are never tracked.
            bool blnIsInsideShiftHours=false;

            DateTime datStartTimeOfDay = DateTime.Today; //to make sure we get midnight we initialize the start/end hours as midnight so when we add on
            DateTime datEndTimeOfDay = DateTime.Today;   //ShiftHours from MobilePro they will equal the correct hour for both Date and Time.
            List<DynamicTableRecordV10> arySQLMobileShiftHoursList = new List<DynamicTableRecordV10>();
            // DayOfWeek.ToString gives the enum name, such as "Monday", whatever the device
            // culture is, so WEEKDAY must hold those English names.
            arySQLMobileShiftHoursList = MobileProVersionFactory.CreateVersionedObject<GPSTrackingStoreV15>().FetchMultiple(
                                                          psqlMobileProSqliteConnectionV10,
                                                          "ShiftHours",
                                                          null,
                                                          "WEEKDAY = @Value",
                                                          new object[] { pdatDateTime.DayOfWeek.ToString() },
                                                          null);

            //Convert minutes from midnight to DateTime
            if (arySQLMobileShiftHoursList.Count > 0)
            {
                // Only the first matching row is used. StartTimeOfDay and EndTimeOfDay are minutes
                // from midnight: 480 gives 08:00 and 1020 gives 17:00. A null value makes .Value
                // throw.
                datStartTimeOfDay = datStartTimeOfDay.AddMinutes( (double) arySQLMobileShiftHoursList[0]["StartTimeOfDay"].ValueInt.Value);
                datEndTimeOfDay = datEndTimeOfDay.AddMinutes((double)arySQLMobileShiftHoursList[0]["EndTimeOfDay"].ValueInt.Value);
                
                // Both bounds are exclusive, so a time of exactly 08:00 or 17:00 counts as
                // outside. If the end is not after the start, for example 1320 to 360, nothing is
                // ever inside.
                if( pdatDateTime > datStartTimeOfDay && pdatDateTime < datEndTimeOfDay  )
                {
                    blnIsInsideShiftHours = true;
                }
            }
             
            return blnIsInsideShiftHours;
        }

        //Different from MP GPSTrackingV13 -> this class supports running in the background on multiple threads
        public async Task StartGPSTracking() 
        {
            bool blnAllowBackgroundUpdates = true;

            try
            {
                // When already listening, the whole setup is skipped, so changed settings only
                // take effect after a stop.
                if (!CrossGeolocator.Current.IsListening)
                {
                    //This service keps our app alive in the background.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // On Android the foreground service is started before listening begins, so
                        // the process stays alive while updates run in the background.
                        IGeolocationBackgroundService geolocationBackgroundServiceDEPEND = DependencyService.Get<IGeolocationBackgroundService>();
                        geolocationBackgroundServiceDEPEND.StartService();
                    }

                    // Removing the handlers before adding them keeps exactly one subscription,
                    // even when a previous stop did not unsubscribe. A second subscription would
                    // insert every point twice.
                    CrossGeolocator.Current.PositionChanged -= this.GPSPositionChanged;
                    CrossGeolocator.Current.PositionError -= this.GPSPositionError;
                    CrossGeolocator.Current.PositionChanged += this.GPSPositionChanged;
                    CrossGeolocator.Current.PositionError += this.GPSPositionError;
                    CrossGeolocator.Current.DesiredAccuracy = 10;

                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS, background updates are requested only when LocationAlways is
                        // granted; with only WhenInUse, listening runs in the foreground alone.
                        PermissionStatus xesLocationAlwaysPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
                        blnAllowBackgroundUpdates = (xesLocationAlwaysPermissionStatus == Xamarin.Essentials.PermissionStatus.Granted);
                    }

                    // Updates arrive at most every 10 seconds, and only after a move of at least
                    // 75 metres.
                    await CrossGeolocator.Current.StartListeningAsync(
                            TimeSpan.FromSeconds(10),
                            75,     //record where the user has been for the last 75 meters, default is 25
                            true,   //whether or not to include the heading (orientation)
                            new ListenerSettings
                            {
                                ActivityType = ActivityType.Other,
                                PauseLocationUpdatesAutomatically = false, //When set to false, user's GPS device won't ask user permission to stop location services when it feels like it is not necessary
                                AllowBackgroundUpdates = blnAllowBackgroundUpdates, //This enables our app to continue tracking GPS when the app is in the background
                                DeferLocationUpdates = false, //When set to false IOS sends an update immediatly.  When set to true, IOS waits until some other trigger to send the update to our app
                                DeferralDistanceMeters = 75, //When deferring location updates when the user distance a very brief increment from their last known position, don't send the update to MobilePro
                                DeferralTime = null,  //null for both of these properties, since they are optional
                                ListenForSignificantChanges = false //We no longer want to utilize IOS's battery saver ability.  We need an uninterrupted stream of GPS points so we don't want our app to periodically shutoff.
                            });
                              
                }
            }
            catch (Exception)
            {
                //do not ErrorLogger.LogError here as it would be a loop of errors and locations when an error occurs
            }
        }

        public override async Task StopGPSTracking(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, bool pblnStopService)
        {
            try
            {
                MProApplicationSettingStoreV10 sqlApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                //This service keps our app alive in the background.
                if (Device.RuntimePlatform == Device.Android)
                {
                    // A null connection skips the app-setting check, so the service is then
                    // stopped only when pblnStopService is true.
                    if (pblnStopService
                        || (psqlMobileProSqliteConnectionV10 != null
                        && sqlApplicationSettingStoreV10.FetchGPSTrackingEnabledAppSetting(psqlMobileProSqliteConnectionV10)
                        .Equals("no", StringComparison.OrdinalIgnoreCase)))
                    {
                        //if pblnStopService, or AppSetting GPSTracking is set to "no"
                        //Completely stops all GPS Tracking
                        IGeolocationBackgroundService geolocationBackgroundServiceDEPEND = DependencyService.Get<IGeolocationBackgroundService>();
                        geolocationBackgroundServiceDEPEND.StopService();
                    }
                    else if (CrossGeolocator.Current.IsListening)
                    {
                        //Since the App is no longer tracking GPS, update the notifcation to say "GPS is off"
                        IGeolocationBackgroundService geolocationBackgroundServiceDEPEND = DependencyService.Get<IGeolocationBackgroundService>();
                        // The service keeps running and only its notification changes to show
                        // tracking is off, so a later StartGPSTracking can resume without
                        // restarting it.
                        geolocationBackgroundServiceDEPEND.UpdateNotification(false);
                    }
                }

                //Stop Activities and leave the service running
                if (CrossGeolocator.Current.IsListening)
                {
                    // Handlers are removed before StopListeningAsync, so no position that arrives
                    // during shutdown reaches GPSPositionChanged.
                    CrossGeolocator.Current.PositionChanged -= this.GPSPositionChanged;
                    CrossGeolocator.Current.PositionError -= this.GPSPositionError;
                    await CrossGeolocator.Current.StopListeningAsync();
                }

            }
            catch (Exception exExceptionGeneral)
            {
                //do not ErrorLogger.LogError here as it would be a loop of errors and locations when an error occurs
                throw new MobileProException("Error trying to stop GPSTracking.", exExceptionGeneral, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// async void: callers cannot await this or see its errors, so every failure is caught here
        /// and shown as a dialogue.
        /// </summary>
        public async void GetCurrentPosition()
        {
            try
            {
                if (await GPSPermissionGranted())
                {
                    //Fetch Current Position Once       
                    Plugin.Geolocator.Abstractions.Position geoPosition =  await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(5), null, true);
                    if (geoPosition != null)
                    {
                        string strGPSPointInfo = string.Format("Time: {0} \nLat: {1} \nLong: {2} \nAltitude: {3} \nAltitude Accuracy: {4} \nAccuracy: {5} \nHeading: {6} \nSpeed: {7}",
                                                                geoPosition.Timestamp, 
                                                                geoPosition.Latitude, 
                                                                geoPosition.Longitude, 
                                                                geoPosition.Altitude, 
                                                                geoPosition.AltitudeAccuracy, 
                                                                geoPosition.Accuracy, 
                                                                geoPosition.Heading, 
                                                                geoPosition.Speed);
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Info, strGPSPointInfo, StatusMessageType.Generic);
                    }

                }
                else
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "The App can not work without location access. Please reopen the app to get prompted again or go to the settings screen and provide location permission.", StatusMessageType.Generic);
                }
                
            }
            catch (Exception exExceptionGeneral)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error getting Current Location.", exExceptionGeneral, StatusMessageType.Generic);
            }

        }

        public override void DeleteGPSActivities(int pintDaysToKeepIntoPast)
        {
            MobileProSqliteTransactionV10 sqlMobileProTransaction = null;
            DateTime datFirstPointToKeep;
            int cintRecordsDeleted = 0;

            DateTime dt = DateTime.Now;
            // With 7 days to keep, the cutoff is midnight at the start of the day seven days back,
            // so older points are removed whatever the time of day this runs.
            DateTime datKeepAfter = dt.AddDays(-pintDaysToKeepIntoPast);
            datFirstPointToKeep = datKeepAfter.Date;

            try
            {
                // Without an active client profile no transaction is opened. The finally block
                // then receives null.
                if(MobileProApp.Instance.HasActiveClientProfile())
                {
                    sqlMobileProTransaction = MobileProApp.Instance.BeginSqliteTransaction();
                    cintRecordsDeleted = MobileProVersionFactory.CreateVersionedObject<GPSTrackingStoreV15>().Delete(sqlMobileProTransaction, datFirstPointToKeep);
                    sqlMobileProTransaction.CommitSqliteTransaction();

                    if (cintRecordsDeleted > 0)
                    {
                        ErrorLogger.LogError(ErrorSeverity.Info, cintRecordsDeleted.ToString()+
                                                                 " GPS Records deleted where ActivityDate <= than "+
                                                                 datFirstPointToKeep.ToString(), 
                                                                 StatusMessageType.Sqlite);
                    }
                }
            }
            catch (Exception exDeleteGPSActivities)
            {
                throw new MobileProException("Error deleting GPSTracking records.", exDeleteGPSActivities, StatusMessageType.Sqlite);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProTransaction);
            }
        }

        public override async Task ShowGPSTrackingDisclosure()
        {
            GPSTrackingDisclosurePageV10 gps = MobileProVersionFactory.CreateVersionedObject<GPSTrackingDisclosurePageV10>();
            // The popup is pushed on the Rg.Plugins.Popup stack. This method does not wait for the
            // user to close it.
            await PopupNavigation.Instance.PushAsync(gps);
        }

        public override async Task<bool> GPSPermissionGranted()
        {
            bool blnGranted = false;
            //For Android, as long as LocationAlways is granted, then so is LocationWhenInUse
            PermissionStatus xesLocationAlwaysPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            PermissionStatus xesLocationInUsePermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if(xesLocationAlwaysPermissionStatus == Xamarin.Essentials.PermissionStatus.Granted
               || xesLocationInUsePermissionStatus == Xamarin.Essentials.PermissionStatus.Granted)
            {
                blnGranted = true;
            }

            return blnGranted;
        }

    }
}
