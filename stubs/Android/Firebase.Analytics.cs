// Stand-in for Firebase.Analytics (Xamarin.Firebase.Analytics): events, user id and user properties are shown
// where the device shows its log (DeviceHub.StandInDevice.Show("log", ...)).
using Android.Content;
using Android.OS;
using DeviceHub;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics mfbaInstance = new FirebaseAnalytics();
        bool mblnCollectionEnabled = true;

        FirebaseAnalytics() { }

        public static FirebaseAnalytics GetInstance(Context pandContext) => mfbaInstance;

        public void LogEvent(string pstrName, Bundle pandParameters)
        {
            if (mblnCollectionEnabled) StandInDevice.Show("log", "analytics event " + pstrName + (pandParameters == null ? "" : " " + pandParameters));
        }

        public void SetAnalyticsCollectionEnabled(bool pblnEnabled) => mblnCollectionEnabled = pblnEnabled;

        public void SetUserId(string pstrUserId)
        {
            if (mblnCollectionEnabled) StandInDevice.Show("log", "analytics user id " + pstrUserId);
        }

        public void SetUserProperty(string pstrName, string pstrValue)
        {
            if (mblnCollectionEnabled) StandInDevice.Show("log", "analytics user property " + pstrName + "=" + pstrValue);
        }
    }
}
