// Stand-in for Xamarin.Forms.Maps.MapSpan (package Xamarin.Forms.Maps, not served here): the region
// a map shows, a centre and its height and width in degrees.
using System;

namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        const double cdblEarthCircumferenceKm = 6371.0 * 2 * Math.PI;
        /// <summary>One metre in degrees: a span is never narrower.</summary>
        const double cdblMinimumRangeDegrees = 0.001 / cdblEarthCircumferenceKm * 360;

        public MapSpan(Position pmapCenter, double pdblLatitudeDegrees, double pdblLongitudeDegrees)
        {
            Center = pmapCenter;
            LatitudeDegrees = Math.Min(Math.Max(pdblLatitudeDegrees, cdblMinimumRangeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(pdblLongitudeDegrees, cdblMinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>A span reaching the radius from the centre in each direction.</summary>
        public static MapSpan FromCenterAndRadius(Position pmapCenter, Distance pmapRadius)
        {
            double ldblLatitudeCircumferenceKm = cdblEarthCircumferenceKm * Math.Cos(pmapCenter.Latitude * Math.PI / 180.0);
            return new MapSpan(pmapCenter,
                               2 * pmapRadius.Kilometers / cdblEarthCircumferenceKm * 360,
                               2 * pmapRadius.Kilometers / ldblLatitudeCircumferenceKm * 360);
        }

        /// <summary>The same centre, the span divided by the factor (a factor below 1 widens it), never past a pole.</summary>
        public MapSpan WithZoom(double pdblZoomFactor)
        {
            double ldblMaxLatitudeDegrees = Math.Min(90 - Center.Latitude, 90 + Center.Latitude);
            return new MapSpan(Center, Math.Min(LatitudeDegrees / pdblZoomFactor, ldblMaxLatitudeDegrees), LongitudeDegrees / pdblZoomFactor);
        }

        public override string ToString() => FormattableString.Invariant($"{Center} ±{LatitudeDegrees / 2:0.#####}/{LongitudeDegrees / 2:0.#####}°");
    }
}
