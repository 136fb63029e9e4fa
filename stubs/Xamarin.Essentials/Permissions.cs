// Stand-in for Xamarin.Essentials (device side): a permission's status is what the person answered on the stand-in
// device ("permission" input: granted or denied), kept across runs as Android keeps a grant.
using System;
using System.Threading.Tasks;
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

        public abstract class BasePermission
        {
            /// <summary>False for what Android gives without asking.</summary>
            protected virtual bool RequiresGrant => true;

            /// <summary>The current grant: the person's kept answer, Denied until one is given.</summary>
            public virtual Task<PermissionStatus> CheckStatusAsync()
            {
                if (!RequiresGrant) return Task.FromResult(PermissionStatus.Granted);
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

        public class CalendarRead : BasePermission { }
        public class CalendarWrite : BasePermission { }
        public class Camera : BasePermission { }
        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }
        public class StorageWrite : BasePermission { }
        /// <summary>Picking photos needs no grant on Android.</summary>
        public class Photos : BasePermission { protected override bool RequiresGrant => false; }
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
