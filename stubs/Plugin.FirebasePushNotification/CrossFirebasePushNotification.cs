// Stand-in for Plugin.FirebasePushNotification (package Plugin.FirebasePushNotification, not served
// here): the app-wide push client, its events and their arguments. There is no Firebase here: a
// registration gets a new token from the device; a push is what the person gives the device as an
// input of kind "push" (received) or "push-opened" (the person opens its notification), its value a
// JSON object of key/values (nested keys are joined with dots, as "aps.alert.title") or plain text,
// which becomes the "body".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DeviceHub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string pstrToken) { Token = pstrToken; }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> pdicData) { Data = pdicData; }

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> pdicData) { Data = pdicData; }

        public IDictionary<string, object> Data { get; }
    }

    public interface IFirebasePushNotification
    {
        /// <summary>The device's registration token; empty until it registers.</summary>
        string Token { get; }

        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        void RegisterForPushNotifications();
        void UnregisterForPushNotifications();
    }

    public static class CrossFirebasePushNotification
    {
        static readonly Lazy<IFirebasePushNotification> mobjCurrent = new Lazy<IFirebasePushNotification>(() => new FirebasePushNotificationImplementation());

        public static IFirebasePushNotification Current => mobjCurrent.Value;
    }

    class FirebasePushNotificationImplementation : IFirebasePushNotification
    {
        public FirebasePushNotificationImplementation()
        {
            StandInDevice.InputSent += OnDeviceInput;
        }

        public string Token { get; private set; } = "";

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        /// <summary>Registers the device when it is not registered: it gets a new token, announced by OnTokenRefresh.</summary>
        public void RegisterForPushNotifications()
        {
            if (!string.IsNullOrEmpty(Token)) return;
            Token = Guid.NewGuid().ToString("N");
            OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(Token));
        }

        /// <summary>Drops the registration; its token is no longer the device's.</summary>
        public void UnregisterForPushNotifications()
        {
            Token = "";
        }

        void OnDeviceInput(string pstrKind, string pstrValue)
        {
            if (string.Equals(pstrKind, "push", StringComparison.OrdinalIgnoreCase))
            {
                OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(ParsePayload(pstrValue)));
            }
            else if (string.Equals(pstrKind, "push-opened", StringComparison.OrdinalIgnoreCase))
            {
                OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(ParsePayload(pstrValue)));
            }
        }

        /// <summary>The payload's key/values: a JSON object's leaves by their dotted paths, or the text as "body".</summary>
        static IDictionary<string, object> ParsePayload(string pstrValue)
        {
            string lstrValue = (pstrValue ?? "").Trim();
            if (lstrValue.StartsWith("{"))
            {
                try
                {
                    return JObject.Parse(lstrValue)
                        .Descendants().OfType<JValue>()
                        .ToDictionary(fjsnValue => fjsnValue.Path, fjsnValue => (object)Convert.ToString(fjsnValue.Value, CultureInfo.InvariantCulture));
                }
                catch (JsonReaderException)
                {
                }
            }
            return new Dictionary<string, object> { { "body", pstrValue ?? "" } };
        }
    }
}
