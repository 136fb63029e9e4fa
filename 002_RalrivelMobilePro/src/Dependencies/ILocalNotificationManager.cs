/*
 * Contract to initialize and show local notifications from a data dictionary, plus an event and a
 * callback for opening one.
 */
using System;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Dependencies
{
    public interface ILocalNotificationManager
    {
        event EventHandler msysLocalNotificationOpenedEvent;

        void Initialize();
        int ShowLocalNotification(IDictionary<string, object> pdicData);
        void OnLocalNotificationOpened(string pstrTitle, string pstrBody);
    }
}
