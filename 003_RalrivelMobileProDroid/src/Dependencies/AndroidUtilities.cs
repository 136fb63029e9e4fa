using System;
using Android.Content;
using AndroidX.Core.App;
using Plugin.CurrentActivity;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Droid.Dependencies
{
    /// <summary>
    /// Android's answers to the app's device questions: memory, closing, badges.
    /// </summary>
    public class AndroidUtilities : IUtilities
    {
        /// <summary>
        /// Android phones have no home indicator bar over the content.
        /// </summary>
        public bool HomeIndicatorExists()
        {
            return false;
        }

        public void CloseApp()
        {
            CrossCurrentActivity.Current.Activity.Finish();
        }

        public long GetMaxAvailableMemory()
        {
            return Java.Lang.Runtime.GetRuntime().MaxMemory();
        }

        public long GetTotalMemoryUsed()
        {
            return Java.Lang.Runtime.GetRuntime().TotalMemory();
        }

        public void RegisterLowMemoryEventHandler(EventHandler<EventArgs> psysEventHandler)
        {
            Android.App.Application.Context.RegisterComponentCallbacks(new LowMemoryCallbacks(psysEventHandler));
        }

        /// <summary>
        /// The badge on Android follows the app's notifications, so clearing them clears it.
        /// </summary>
        public void ClearAppBadgeNumber()
        {
            NotificationManagerCompat.From(Android.App.Application.Context).CancelAll();
        }

        private class LowMemoryCallbacks : Java.Lang.Object, IComponentCallbacks
        {
            private readonly EventHandler<EventArgs> msysEventHandler;

            public LowMemoryCallbacks(EventHandler<EventArgs> psysEventHandler)
            {
                msysEventHandler = psysEventHandler;
            }

            public void OnLowMemory()
            {
                msysEventHandler(this, EventArgs.Empty);
            }
        }
    }
}
