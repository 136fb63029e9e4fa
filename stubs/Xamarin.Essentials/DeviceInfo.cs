// Stand-in for Xamarin.Essentials (device side): DeviceInfo reports the stand-in device, a plain Android phone.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// Model, version, platform and idiom are fixed in this stub, whereas Xamarin.Essentials
        /// reads them from the running device.
        /// </summary>
        public static string Model => "Android SDK built for x86_64";
        public static string VersionString => "11";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    /// <summary>A platform, compared by name.</summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string mstrName;
        DevicePlatform(string pstrName) => mstrName = pstrName;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform pdplOther) => string.Equals(mstrName, pdplOther.mstrName, StringComparison.Ordinal);
        public override bool Equals(object pobjOther) => pobjOther is DevicePlatform ldplOther && Equals(ldplOther);
        public override int GetHashCode() => mstrName?.GetHashCode() ?? 0;
        public override string ToString() => mstrName ?? string.Empty;
        public static bool operator ==(DevicePlatform pdplLeft, DevicePlatform pdplRight) => pdplLeft.Equals(pdplRight);
        public static bool operator !=(DevicePlatform pdplLeft, DevicePlatform pdplRight) => !pdplLeft.Equals(pdplRight);
    }

    /// <summary>The kind of device, compared by name.</summary>
    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string mstrName;
        DeviceIdiom(string pstrName) => mstrName = pstrName;

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom pdidOther) => string.Equals(mstrName, pdidOther.mstrName, StringComparison.Ordinal);
        public override bool Equals(object pobjOther) => pobjOther is DeviceIdiom ldidOther && Equals(ldidOther);
        public override int GetHashCode() => mstrName?.GetHashCode() ?? 0;
        public override string ToString() => mstrName ?? string.Empty;
        public static bool operator ==(DeviceIdiom pdidLeft, DeviceIdiom pdidRight) => pdidLeft.Equals(pdidRight);
        public static bool operator !=(DeviceIdiom pdidLeft, DeviceIdiom pdidRight) => !pdidLeft.Equals(pdidRight);
    }
}
