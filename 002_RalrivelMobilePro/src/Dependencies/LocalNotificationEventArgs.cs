using System;

namespace Ralrivel.MobilePro.Dependencies
{
    /// <summary>
    /// Event data for a local notification: its title and body text.
    /// </summary>
    public class LocalNotificationEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// Gets or sets the title of the local notification.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the body of the local notification.
        /// </summary>
        public string Body { get; set; }

        #endregion
    }
}
