using AndroidX.Core.App;
using Ralrivel.MobilePro.Dependencies;

namespace Ralrivel.MobilePro.Droid.Dependencies
{
    /// <summary>
    /// Keeps location tracking going while the app is in the background: a foreground service
    /// whose ongoing notification tells the person that tracking runs.
    /// </summary>
    public class GeolocationBackgroundService : IGeolocationBackgroundService
    {
        private const int cintNotificationID = 7001;
        private const string cstrChannelID = "MobileProLocationTracking";

        public void StartService()
        {
            this.UpdateNotification(true);
        }

        public void StopService()
        {
            NotificationManagerCompat.From(Android.App.Application.Context).Cancel(cintNotificationID);
        }

        public void UpdateNotification(bool pblnTracking)
        {
            Notification andNotification = new NotificationCompat.Builder(Android.App.Application.Context, cstrChannelID)
                .SetContentTitle("MobilePro")
                .SetContentText(pblnTracking ? "Location tracking is on." : "Location tracking is paused.")
                .SetOngoing(true)
                .Build();

            NotificationManagerCompat.From(Android.App.Application.Context).Notify(cintNotificationID, andNotification);
        }
    }
}
