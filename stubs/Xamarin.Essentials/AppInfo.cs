// Stand-in for Xamarin.Essentials (device side): the app's package and settings screen, the network the stand-in
// device is on and its battery saver. The person sets these with device inputs: "network" (profiles such as WiFi,
// Cellular, Ethernet, separated by commas) and "energysaver" (on/off); until then the network is the machine's own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using DeviceHub;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string PackageName => StandInDevice.AppPackageName;

        /// <summary>Opens the app's page in the device's settings.</summary>
        public static void ShowSettingsUI() => StandInDevice.Show("settings", "package:" + PackageName);
    }

    public static class Connectivity
    {
        /// <summary>The kinds of connection the device has now.</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                string lstrNetwork = StandInDevice.LastInput("network");
                if (lstrNetwork != null)
                    return lstrNetwork.Split(',').Select(p => Enum.TryParse(p.Trim(), true, out ConnectionProfile lenmProfile) ? lenmProfile : ConnectionProfile.Unknown).Distinct().ToList();
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectionProfile.WiFi
                        : n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ? ConnectionProfile.Ethernet
                        : n.NetworkInterfaceType == NetworkInterfaceType.Wwanpp || n.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2 ? ConnectionProfile.Cellular
                        : ConnectionProfile.Unknown)
                    .Distinct().ToList();
            }
        }
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    public static class Battery
    {
        /// <summary>On while the person has the device's battery saver on ("energysaver" input).</summary>
        public static EnergySaverStatus EnergySaverStatus
            => string.Equals(StandInDevice.LastInput("energysaver")?.Trim(), "on", StringComparison.OrdinalIgnoreCase) ? EnergySaverStatus.On : EnergySaverStatus.Off;
    }

    public enum EnergySaverStatus
    {
        Unknown,
        On,
        Off
    }
}
