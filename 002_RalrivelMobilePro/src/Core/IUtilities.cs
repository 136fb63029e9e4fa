/*
 * Platform hooks: home-indicator check, app close, memory figures in bytes, a low-memory handler,
 * and clearing the badge number.
 */
using System;

namespace Ralrivel.MobilePro.Core
{
    public interface IUtilities
    {
        bool HomeIndicatorExists();
        void CloseApp();
        long GetMaxAvailableMemory(); // Bytes
        long GetTotalMemoryUsed(); // Bytes
        void RegisterLowMemoryEventHandler(EventHandler<EventArgs> psysEventHandler);
        void ClearAppBadgeNumber();
    }
}
