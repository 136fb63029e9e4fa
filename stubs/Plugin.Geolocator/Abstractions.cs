// Stand-in for Plugin.Geolocator.Abstractions (package Xam.Plugin.Geolocator, not served here): the
// geolocator's interface, a position fix, the listener's settings and the event arguments. No type
// here is named like a Xamarin.Essentials type, as files import both namespaces.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>One fix of the device's location.</summary>
    public class Position
    {
        /// <summary>When the fix was taken.</summary>
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>Metres above sea level.</summary>
        public double Altitude { get; set; }
        /// <summary>Metres; 0 when the fix has none.</summary>
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        /// <summary>Degrees from north; 0 when the fix has none.</summary>
        public double Heading { get; set; }
        /// <summary>Metres per second; 0 when the fix has none.</summary>
        public double Speed { get; set; }
    }

    public enum GeolocationError
    {
        /// <summary>The location service could not give a position.</summary>
        PositionUnavailable
    }

    public enum ActivityType
    {
        Other
    }

    /// <summary>How the platform should deliver updates while listening (background, deferral, pausing).</summary>
    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
        public ActivityType ActivityType { get; set; }
        public bool ListenForSignificantChanges { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public double? DeferralDistanceMeters { get; set; }
        public TimeSpan? DeferralTime { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position pgeoPosition) { Position = pgeoPosition; }

        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError penmError) { Error = penmError; }

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        /// <summary>Metres the fixes should be accurate to.</summary>
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }

        event EventHandler<PositionErrorEventArgs> PositionError;
        event EventHandler<PositionEventArgs> PositionChanged;

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}
