// Stand-in for Xamarin.Essentials (device side): DeviceDisplay is the stand-in phone's screen. It is turned when the
// person sends the device an "orientation" input (portrait or landscape).
using System;
using DeviceHub;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        #region Fields
        /// <summary>px per unit of a plain phone screen (1080 x 2340 at 440 dpi).</summary>
        const double mdblDensity = 2.75;
        static DisplayInfo mdinMainDisplayInfo = new DisplayInfo(DisplayOrientation.Portrait, mdblDensity);
        #endregion

        static DeviceDisplay()
        {
            StandInDevice.InputSent += OnDeviceInputSent;
        }

        public static DisplayInfo MainDisplayInfo => mdinMainDisplayInfo;

        /// <summary>Keeps the screen from turning off while true.</summary>
        public static bool KeepScreenOn { get; set; }

        /// <summary>Raised on the UI thread when the screen turns.</summary>
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

        static void OnDeviceInputSent(string pstrKind, string pstrValue)
        {
            if (!string.Equals(pstrKind, "orientation", StringComparison.OrdinalIgnoreCase)
                || !Enum.TryParse(pstrValue?.Trim(), true, out DisplayOrientation lenmOrientation)
                || lenmOrientation == mdinMainDisplayInfo.Orientation)
                return;
            DisplayInfo ldinDisplayInfo = new DisplayInfo(lenmOrientation, mdblDensity);
            mdinMainDisplayInfo = ldinDisplayInfo;
            StandInDevice.BeginInvokeOnUIThread(() => MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(ldinDisplayInfo)));
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(DisplayOrientation penmOrientation, double pdblDensity)
        {
            Orientation = penmOrientation;
            Density = pdblDensity;
        }

        public DisplayOrientation Orientation { get; }
        public double Density { get; }
    }

    public enum DisplayOrientation
    {
        Unknown,
        Portrait,
        Landscape
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo pdinDisplayInfo) => DisplayInfo = pdinDisplayInfo;

        public DisplayInfo DisplayInfo { get; }
    }
}
