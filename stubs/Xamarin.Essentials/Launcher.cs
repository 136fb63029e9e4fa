// Stand-in for Xamarin.Essentials (device side): what the app hands to other apps (a URI, a file to open or share,
// an address for the maps app) is shown on the stand-in device's screen; other apps are installed by the device input "app".
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceHub;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>The schemes the apps of a plain Android phone open (browser, mail, dialer, messages, maps, files).</summary>
        static readonly HashSet<string> mhstHandledSchemes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "http", "https", "mailto", "tel", "sms", "smsto", "geo", "file", "content" };

        static Launcher()
        {
            // The person installs another app (device input "app SCHEME", e.g. paysimple-v1): it opens links of its scheme.
            StandInDevice.InputSent += (pstrKind, pstrValue) =>
            {
                if (string.Equals(pstrKind, "app", StringComparison.OrdinalIgnoreCase)) InstallApp(pstrValue);
            };
            StandInDevice.RegisterEventKind("app");
            for (string lstrScheme; (lstrScheme = StandInDevice.TryTakeInput("app")) != null;) InstallApp(lstrScheme);
        }

        static void InstallApp(string pstrScheme)
        {
            lock (mhstHandledSchemes) mhstHandledSchemes.Add(pstrScheme.Trim());
        }

        /// <summary>Whether an app on the device opens the URI (or local file path).</summary>
        public static Task<bool> CanOpenAsync(string pstrUri)
        {
            lock (mhstHandledSchemes)
                return Task.FromResult(Uri.TryCreate(pstrUri, UriKind.Absolute, out Uri luriUri) && mhstHandledSchemes.Contains(luriUri.Scheme));
        }

        public static Task OpenAsync(string pstrUri)
        {
            StandInDevice.Show("uri", pstrUri);
            return Task.CompletedTask;
        }

        /// <summary>Opens the file in the device's app for it.</summary>
        public static Task OpenAsync(OpenFileRequest pxamRequest)
        {
            StandInDevice.Show("open", $"{pxamRequest.Title}: {pxamRequest.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public string Title { get; set; }
        public ReadOnlyFile File { get; set; }
    }

    public static class Share
    {
        /// <summary>Shows the device's share sheet for the file.</summary>
        public static Task RequestAsync(ShareFileRequest pxamRequest)
        {
            StandInDevice.Show("share", $"{pxamRequest.Title}: {pxamRequest.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
        /// <summary>Where an iPad anchors the share sheet; a phone has no use for it.</summary>
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Map
    {
        /// <summary>Opens the device's maps app at the address, or with directions to it.</summary>
        public static Task OpenAsync(Placemark pxamPlacemark, MapLaunchOptions pxamOptions)
        {
            string lstrAddress = Uri.EscapeDataString(pxamPlacemark.Thoroughfare ?? string.Empty);
            StandInDevice.Show("uri", pxamOptions.NavigationMode == NavigationMode.None
                ? "geo:0,0?q=" + lstrAddress
                : "https://www.google.com/maps/dir/?api=1&destination=" + lstrAddress + "&travelmode=" + pxamOptions.NavigationMode.ToString().ToLowerInvariant());
            return Task.CompletedTask;
        }
    }

    public class Placemark
    {
        public string Thoroughfare { get; set; }
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public enum NavigationMode
    {
        None,
        Default,
        Bicycling,
        Driving,
        Transit,
        Walking
    }
}
