using System;
using System.Collections.Generic;
using AndroidX.Core.App;
using Ralrivel.MobilePro.Dependencies;

namespace Ralrivel.MobilePro.Droid.Dependencies
{
    /// <summary>
    /// Shows a push message's title and body as a notification on the device and raises the opened
    /// event when the person opens one.
    /// </summary>
    public class LocalNotificationManager : ILocalNotificationManager
    {
        private const string cstrChannelID = "MobileProNotifications";
        private NotificationManagerCompat mandNotificationManager;
        private int mintLastNotificationID = 0;

        public event EventHandler msysLocalNotificationOpenedEvent;

        public void Initialize()
        {
            mandNotificationManager = NotificationManagerCompat.From(Android.App.Application.Context);
        }

        /// <summary>
        /// Returns the id of the notification shown.
        /// </summary>
        public int ShowLocalNotification(IDictionary<string, object> pdicData)
        {
            mintLastNotificationID++;

            Notification andNotification = new NotificationCompat.Builder(Android.App.Application.Context, cstrChannelID)
                .SetContentTitle(pdicData["title"].ToString())
                .SetContentText(pdicData["body"].ToString())
                .SetAutoCancel(true)
                .Build();

            mandNotificationManager.Notify(mintLastNotificationID, andNotification);

            return mintLastNotificationID;
        }

        public void OnLocalNotificationOpened(string pstrTitle, string pstrBody)
        {
            msysLocalNotificationOpenedEvent?.Invoke(this, new LocalNotificationEventArgs() { Title = pstrTitle, Body = pstrBody });
        }
    }
}
