/*
 * Sends analytics events, screen views and user properties to Firebase Analytics on Android. Each
 * call fetches the FirebaseAnalytics instance from the current activity's application context, so
 * no state is kept between calls. The event overloads all lead into the dictionary-based LogEvent,
 * which copies each pair into a Bundle as a string. Apart from SetAnalyticsCollectionEnabled,
 * failures are caught and written to the console, and are also reported through ErrorLogger when
 * an active client profile exists.
 */
using System;
using Android.OS;
using Ralrivel.MobilePro.Dependencies;
using Firebase.Analytics;
using Plugin.CurrentActivity;
using Ralrivel.MobilePro.Utilities;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Droid.Dependencies
{
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        public void LogEvent(string pstrEventId)
        {
            // Passing null makes the main overload log the event with no parameter bundle.
            this.LogEvent(pstrEventId, null);
        }

        public void LogEvent(string pstrEventId, string pstrParamName, string pstrValue)
        {
            // The one-pair dictionary is built outside the try block, so a null parameter name
            // throws ArgumentNullException to the caller instead of being logged.
            this.LogEvent(pstrEventId, new Dictionary<string, string>() { { pstrParamName, pstrValue } });
        }

        public void LogEvent(string pstrEventId, IDictionary<string, string> pdicParameters)
        {
            try
            {
                FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
                Bundle bundle = new Bundle();

                // A null dictionary logs the bare event, while an empty one sends an empty bundle.
                if (pdicParameters == null)
                {
                    firebaseAnalytics.LogEvent(pstrEventId, null);
                }
                else
                {
                    foreach (var paramItem in pdicParameters)
                    {
                        // Values are stored as strings, so numeric parameters reach Firebase as
                        // text.
                        bundle.PutString(paramItem.Key, paramItem.Value);
                    }

                    firebaseAnalytics.LogEvent(pstrEventId, bundle);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "\r\n" + ex.StackTrace);

                // Without an app instance or an active client profile, the error goes only to the
                // console and ErrorLogger is not called.
                if (MobileProApp.Instance != null && MobileProApp.Instance.HasActiveClientProfile())
                {
                    ErrorLogger.LogError(ErrorSeverity.Error, "Error trying to Log Event with ID: '" + pstrEventId + "'", ex);
                }
            }
        }

        public void LogScreenView(string pstrScreenName)
        {
            try
            {
                FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
                Bundle bundle = new Bundle();
                // screen_view with a screen_name parameter follows Firebase's standard
                // screen-tracking event.
                bundle.PutString("screen_name", pstrScreenName);

                firebaseAnalytics.LogEvent("screen_view", bundle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "\r\n" + ex.StackTrace);

                if (MobileProApp.Instance != null && MobileProApp.Instance.HasActiveClientProfile())
                {
                    ErrorLogger.LogError(ErrorSeverity.Error, "Error trying to set Screen Name.", ex);
                }
            }
        }

        public void LogScreenView(string pstrScreenName, string pstrExtraParamValue)
        {
            try
            {
                FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
                Bundle bundle = new Bundle();
                bundle.PutString("screen_name", pstrScreenName);
                // The second argument is sent as screen_class, so LogScreenView("Home",
                // "MainPage") logs screen_name Home and screen_class MainPage.
                bundle.PutString("screen_class", pstrExtraParamValue);

                firebaseAnalytics.LogEvent("screen_view", bundle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "\r\n" + ex.StackTrace);

                if (MobileProApp.Instance != null && MobileProApp.Instance.HasActiveClientProfile())
                {
                    ErrorLogger.LogError(ErrorSeverity.Error, "Error trying to set Screen Name.", ex);
                }
            }
        }

        public void SetAnalyticsCollectionEnabled(bool pblnValue)
        {
            // There is no try/catch here, so any exception from getting the instance or setting
            // the flag reaches the caller.
            FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
            firebaseAnalytics.SetAnalyticsCollectionEnabled(pblnValue);
        }

        public void SetUserProperties(string pstrUserID, IDictionary<string, string> pdicParameters)
        {
            try
            {
                FirebaseAnalytics firebaseAnalytics = FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
                // The user ID is set before the loop, so if pdicParameters is null the ID is
                // already applied when the resulting NullReferenceException is caught and logged.
                firebaseAnalytics.SetUserId(pstrUserID);

                foreach (var paramItem in pdicParameters)
                {
                    firebaseAnalytics.SetUserProperty(paramItem.Key, paramItem.Value);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "\r\n" + ex.StackTrace);

                if (MobileProApp.Instance != null && MobileProApp.Instance.HasActiveClientProfile())
                {
                    ErrorLogger.LogError(ErrorSeverity.Error, "Error trying to set Analytics User properties.", ex);
                }
            }
        }
    }
}
