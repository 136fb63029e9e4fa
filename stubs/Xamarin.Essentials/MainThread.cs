// Stand-in for Xamarin.Essentials (device side): MainThread is the device's UI thread (stubs/DeviceHub).
using DeviceHub;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>True only on the device's UI thread.</summary>
        public static bool IsMainThread => StandInDevice.IsUIThread();
    }
}
