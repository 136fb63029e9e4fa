/*
 * Analytics contract for events with parameters, user properties, screen views and a collection
 * switch.
 */
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Dependencies
{
    public interface IFirebaseAnalyticsService
    {
        void LogEvent(string pstrEventId);

        void LogEvent(string pstrEventId, string pstrParamName, string pstrValue);

        void LogEvent(string pstrEventId, IDictionary<string, string> pdicParameters);

        void SetUserProperties(string pstrUserID, IDictionary<string, string> pdicParameters);

        void LogScreenView(string pstrScreenName);
        /// <summary>
        /// A call that passes only a screen name binds to the one-argument overload above, not this
        /// one.
        /// </summary>
        void LogScreenView(string pstrScreenName, string pstrExtraParamValue = null);
        void SetAnalyticsCollectionEnabled(bool pblnValue);
    }
}
