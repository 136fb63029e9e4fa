// Stand-in for Xamarin.Forms.Maps.Distance (package Xamarin.Forms.Maps, not served here): a length
// on the map, made from kilometres.
namespace Xamarin.Forms.Maps
{
    public struct Distance
    {
        public Distance(double pdblMeters) { Meters = pdblMeters; }

        public double Meters { get; }
        public double Kilometers => Meters / 1000.0;

        public static Distance FromKilometers(double pdblKilometers) => new Distance(pdblKilometers * 1000.0);
    }
}
