// Stand-in for Xamarin.Essentials (device side): the last known location is the last "location" input ("lat,lon")
// the person gave the stand-in device.
using System.Globalization;
using System.Threading.Tasks;
using DeviceHub;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        /// <summary>The device's last fix; null when it has none.</summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            string[] larrParts = StandInDevice.LastInput("location")?.Split(',');
            if (larrParts == null || larrParts.Length < 2
                || !double.TryParse(larrParts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double ldblLatitude)
                || !double.TryParse(larrParts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double ldblLongitude))
                return Task.FromResult<Location>(null);
            return Task.FromResult(new Location(ldblLatitude, ldblLongitude));
        }
    }

    public class Location
    {
        public Location(double pdblLatitude, double pdblLongitude)
        {
            Latitude = pdblLatitude;
            Longitude = pdblLongitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
