// Stand-in for Xamarin.Forms.Maps.Position (package Xamarin.Forms.Maps, not served here): a point on
// the earth in degrees; the default (0,0) is what the app reads as "no position".
namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        /// <summary>Latitude is held within -90..90 and longitude within -180..180, as on a map.</summary>
        public Position(double pdblLatitude, double pdblLongitude)
        {
            Latitude = System.Math.Min(System.Math.Max(pdblLatitude, -90.0), 90.0);
            Longitude = System.Math.Min(System.Math.Max(pdblLongitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => System.FormattableString.Invariant($"{Latitude},{Longitude}");
    }
}
