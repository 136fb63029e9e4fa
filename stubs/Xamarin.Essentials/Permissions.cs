// Stand-in for Xamarin.Essentials (device side): a permission's status is what the person answered on the stand-in
// device ("permission" input: granted or denied), kept across runs as Android keeps a grant. As on Android, each
// permission stands for Android permissions that the app's manifest (AndroidManifest.xml beside the app) must declare.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using DeviceHub;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        static readonly KeptValues mkvlAnswers = new KeptValues("xamarin.essentials.permissions");

        static Permissions()
        {
            // The person changes a grant in the device's settings app: a "settings" input "PERMISSION granted|denied".
            StandInDevice.RegisterEventKind("settings");
            StandInDevice.InputSent += (pstrKind, pstrValue) =>
            {
                string[] larrParts = (pstrValue ?? "").Trim().Split(' ');
                if (string.Equals(pstrKind, "settings", StringComparison.OrdinalIgnoreCase) && larrParts.Length == 2 && Enum.TryParse(larrParts[1], true, out PermissionStatus lenmStatus))
                    mkvlAnswers.Set(larrParts[0], lenmStatus.ToString());
            };
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        static readonly XNamespace mxnsAndroid = "http://schemas.android.com/apk/res/android";

        /// <summary>The app's manifest as the device installed it beside the app; an empty one when there is none.</summary>
        static XElement AppManifest()
        {
            string lstrPath = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            return File.Exists(lstrPath) ? XDocument.Load(lstrPath).Root : new XElement("manifest");
        }

        /// <summary>The Android API level the app's manifest targets (uses-sdk targetSdkVersion, else its minSdkVersion, else 1).</summary>
        static int TargetSdkVersion()
        {
            XElement lxelSdk = AppManifest().Element("uses-sdk");
            return int.TryParse((string)lxelSdk?.Attribute(mxnsAndroid + "targetSdkVersion") ?? (string)lxelSdk?.Attribute(mxnsAndroid + "minSdkVersion"), out int lintLevel) ? lintLevel : 1;
        }

        public abstract class BasePermission
        {
            /// <summary>The Android permissions this one needs; none for what Android gives without asking.</summary>
            protected virtual string[] AndroidPermissions => new string[0];

            /// <summary>The current grant: the person's kept answer, Denied until one is given. Throws when the app's
            /// manifest does not declare one of its Android permissions.</summary>
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                string[] larrAndroidPermissions = AndroidPermissions;
                var llstDeclared = AppManifest().Elements("uses-permission").Select(x => (string)x.Attribute(mxnsAndroid + "name")).ToList();
                string lstrMissing = larrAndroidPermissions.FirstOrDefault(p => !llstDeclared.Contains(p, StringComparer.OrdinalIgnoreCase));
                if (lstrMissing != null) throw new PermissionException($"The app's AndroidManifest.xml does not declare the permission {lstrMissing}.");
                if (larrAndroidPermissions.Length == 0) return Task.FromResult(PermissionStatus.Granted);
                return Task.FromResult(Enum.TryParse(mkvlAnswers.Get(GetType().Name), out PermissionStatus lenmStatus) ? lenmStatus : PermissionStatus.Denied);
            }

            /// <summary>Asks the person on the device unless granted, and keeps the answer.</summary>
            public virtual async Task<PermissionStatus> RequestAsync()
            {
                PermissionStatus lenmStatus = await CheckStatusAsync();
                if (lenmStatus == PermissionStatus.Granted) return lenmStatus;
                string lstrAnswer = await StandInDevice.RequestInput("permission", $"Allow the app {GetType().Name}? (granted/denied)");
                if (!Enum.TryParse(lstrAnswer?.Trim(), true, out lenmStatus) || !Enum.IsDefined(typeof(PermissionStatus), lenmStatus))
                    lenmStatus = PermissionStatus.Denied;
                mkvlAnswers.Set(GetType().Name, lenmStatus.ToString());
                return lenmStatus;
            }
        }

        public class CalendarRead : BasePermission { protected override string[] AndroidPermissions => new[] { "android.permission.READ_CALENDAR" }; }
        public class CalendarWrite : BasePermission { protected override string[] AndroidPermissions => new[] { "android.permission.WRITE_CALENDAR" }; }
        public class Camera : BasePermission { protected override string[] AndroidPermissions => new[] { "android.permission.CAMERA" }; }
        public class LocationWhenInUse : BasePermission { protected override string[] AndroidPermissions => new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" }; }
        /// <summary>The device runs Android 11: an app that targets Android 10 (API 29) or later also needs background location.</summary>
        public class LocationAlways : BasePermission
        {
            protected override string[] AndroidPermissions => TargetSdkVersion() >= 29
                ? new[] { "android.permission.ACCESS_BACKGROUND_LOCATION", "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" }
                : new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION" };
        }
        public class StorageWrite : BasePermission { protected override string[] AndroidPermissions => new[] { "android.permission.WRITE_EXTERNAL_STORAGE" }; }
        /// <summary>Picking photos needs no Android permission.</summary>
        public class Photos : BasePermission { }
    }

    /// <summary>A permission that the app's manifest does not declare.</summary>
    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string pstrMessage) : base(pstrMessage) { }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }
}
