// Stand-in for Xamarin.Forms.Maps.Geocoder (package Xamarin.Forms.Maps, not served here): turns an
// address into positions. The device has no map service here, so it answers from the places it was
// given: the address of every pin placed at a position, and the device inputs of kind "geocode"
// with the value "ADDRESS=LAT,LON". An address it was never given has no positions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DeviceHub;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        const string cstrInputKind = "geocode";
        static readonly object mobjLock = new object();
        /// <summary>Positions known for each address, the latest first.</summary>
        static readonly Dictionary<string, List<Position>> mdicPlaces = new Dictionary<string, List<Position>>(StringComparer.OrdinalIgnoreCase);

        static Geocoder()
        {
            // The device keeps "geocode" inputs until the geocoder reads them.
            StandInDevice.RegisterRequestedKind(cstrInputKind);
        }

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string pstrAddress)
        {
            string lstrInput;
            while ((lstrInput = StandInDevice.TryTakeInput(cstrInputKind)) != null)
            {
                LearnInput(lstrInput);
            }
            lock (mobjLock)
            {
                IEnumerable<Position> lenmPositions = mdicPlaces.TryGetValue(Key(pstrAddress), out var llstPositions) ? llstPositions.ToList() : new List<Position>();
                return Task.FromResult(lenmPositions);
            }
        }

        /// <summary>The address stands at the position; (0,0) is no position and teaches nothing.</summary>
        internal static void Learn(string pstrAddress, Position pmapPosition)
        {
            string lstrKey = Key(pstrAddress);
            if (lstrKey.Length == 0 || (pmapPosition.Latitude == 0 && pmapPosition.Longitude == 0)) return;
            lock (mobjLock)
            {
                if (!mdicPlaces.TryGetValue(lstrKey, out var llstPositions)) mdicPlaces[lstrKey] = llstPositions = new List<Position>();
                llstPositions.Remove(pmapPosition);
                llstPositions.Insert(0, pmapPosition);
            }
        }

        /// <summary>"ADDRESS=LAT,LON" from the device; anything else is not a place and is dropped.</summary>
        static void LearnInput(string pstrInput)
        {
            int lintSplit = pstrInput.LastIndexOf('=');
            string[] larrCoordinates = lintSplit < 0 ? new string[0] : pstrInput.Substring(lintSplit + 1).Split(',');
            if (larrCoordinates.Length == 2
                && double.TryParse(larrCoordinates[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double ldblLatitude)
                && double.TryParse(larrCoordinates[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double ldblLongitude))
            {
                Learn(pstrInput.Substring(0, lintSplit), new Position(ldblLatitude, ldblLongitude));
            }
        }

        /// <summary>An address as looked up: case, outer spaces and runs of spaces do not matter.</summary>
        static string Key(string pstrAddress) => Regex.Replace(pstrAddress ?? "", @"\s+", " ").Trim();
    }
}
