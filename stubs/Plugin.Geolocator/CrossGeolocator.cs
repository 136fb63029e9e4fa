// Stand-in for Plugin.Geolocator.CrossGeolocator (package Xam.Plugin.Geolocator, not served here): the
// app-wide geolocator. The device has no GPS here; its location is what the person gives it as an
// input of kind "location": "LAT,LON" or "LAT,LON,ACCURACY" (metres), "off" to switch the device's
// location service off and "on" to switch it on again.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using DeviceHub;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly Lazy<IGeolocator> mobjCurrent = new Lazy<IGeolocator>(() => new GeolocatorImplementation());

        public static IGeolocator Current => mobjCurrent.Value;
    }

    /// <summary>The device's geolocator: every location input is a fix; while listening, fixes far enough from the last one delivered raise PositionChanged.</summary>
    class GeolocatorImplementation : IGeolocator
    {
        const string cstrInputKind = "location";
        readonly object mobjLock = new object();
        Position mgeoDeviceLocation;
        Position mgeoLastDelivered;
        double mdblMinimumDistance;
        TaskCompletionSource<Position> mtcsNextFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);

        public GeolocatorImplementation()
        {
            StandInDevice.InputSent += OnDeviceInput;
        }

        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening { get; private set; }
        /// <summary>The device has a location service.</summary>
        public bool IsGeolocationAvailable => true;
        /// <summary>The device's location service is switched on.</summary>
        public bool IsGeolocationEnabled { get; private set; } = true;

        public event EventHandler<PositionErrorEventArgs> PositionError;
        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>A fix at the device's location; when it has none yet, the next location the device is given.
        /// Throws TaskCanceledException when none comes within the timeout or the token is cancelled.</summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            Task<Position> ltskFix;
            lock (mobjLock)
            {
                if (IsGeolocationEnabled && mgeoDeviceLocation != null) return Fix(mgeoDeviceLocation);
                ltskFix = mtcsNextFix.Task;
            }
            StandInDevice.Show("waiting", cstrInputKind + ": a position fix");
            var ltskTimeout = Task.Delay(timeout ?? Timeout.InfiniteTimeSpan, token ?? CancellationToken.None);
            if (await Task.WhenAny(ltskFix, ltskTimeout) != ltskFix) throw new TaskCanceledException("No position fix came in time.");
            return await ltskFix;
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            lock (mobjLock)
            {
                mdblMinimumDistance = minimumDistance;
                mgeoLastDelivered = null;
                IsListening = true;
            }
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (mobjLock) IsListening = false;
            return Task.FromResult(true);
        }

        void OnDeviceInput(string pstrKind, string pstrValue)
        {
            if (!string.Equals(pstrKind, cstrInputKind, StringComparison.OrdinalIgnoreCase)) return;
            string lstrValue = (pstrValue ?? "").Trim();
            bool lblnListening;
            lock (mobjLock) lblnListening = IsListening;

            if (lstrValue.Equals("off", StringComparison.OrdinalIgnoreCase) || lstrValue.Equals("on", StringComparison.OrdinalIgnoreCase))
            {
                IsGeolocationEnabled = lstrValue.Equals("on", StringComparison.OrdinalIgnoreCase);
                if (!IsGeolocationEnabled && lblnListening) PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
                return;
            }
            if (!IsGeolocationEnabled) return;

            Position lgeoFix = Parse(lstrValue);
            if (lgeoFix == null)
            {
                if (lblnListening) PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
                return;
            }

            TaskCompletionSource<Position> ltcsWaiting;
            bool lblnDeliver;
            lock (mobjLock)
            {
                mgeoDeviceLocation = lgeoFix;
                ltcsWaiting = mtcsNextFix;
                mtcsNextFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
                lblnDeliver = IsListening && (mgeoLastDelivered == null || DistanceInMeters(mgeoLastDelivered, lgeoFix) >= mdblMinimumDistance);
                if (lblnDeliver) mgeoLastDelivered = lgeoFix;
            }
            ltcsWaiting.TrySetResult(Fix(lgeoFix));
            if (lblnDeliver) PositionChanged?.Invoke(this, new PositionEventArgs(Fix(lgeoFix)));
        }

        /// <summary>"LAT,LON[,ACCURACY]" in invariant culture; null when it is not that.</summary>
        static Position Parse(string pstrValue)
        {
            string[] larrParts = pstrValue.Split(',');
            double[] larrNumbers = new double[larrParts.Length];
            if (larrParts.Length < 2 || larrParts.Length > 3) return null;
            for (int lintI = 0; lintI < larrParts.Length; lintI++)
            {
                if (!double.TryParse(larrParts[lintI].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out larrNumbers[lintI])) return null;
            }
            if (Math.Abs(larrNumbers[0]) > 90 || Math.Abs(larrNumbers[1]) > 180) return null;
            return new Position { Latitude = larrNumbers[0], Longitude = larrNumbers[1], Accuracy = larrParts.Length == 3 ? larrNumbers[2] : 0 };
        }

        /// <summary>A fix taken now at the location given.</summary>
        static Position Fix(Position pgeoLocation) =>
            new Position { Timestamp = DateTimeOffset.Now, Latitude = pgeoLocation.Latitude, Longitude = pgeoLocation.Longitude, Accuracy = pgeoLocation.Accuracy };

        /// <summary>Great-circle distance (haversine, earth radius 6371 km).</summary>
        static double DistanceInMeters(Position pgeoFrom, Position pgeoTo)
        {
            double ldblLatitude = (pgeoTo.Latitude - pgeoFrom.Latitude) * Math.PI / 180;
            double ldblLongitude = (pgeoTo.Longitude - pgeoFrom.Longitude) * Math.PI / 180;
            double ldblA = Math.Pow(Math.Sin(ldblLatitude / 2), 2)
                         + Math.Cos(pgeoFrom.Latitude * Math.PI / 180) * Math.Cos(pgeoTo.Latitude * Math.PI / 180) * Math.Pow(Math.Sin(ldblLongitude / 2), 2);
            return 6371000 * 2 * Math.Asin(Math.Min(1, Math.Sqrt(ldblA)));
        }
    }
}
