/*
 * Contract to start and stop a background location service and update its notification.
 */
namespace Ralrivel.MobilePro.Dependencies
{
    public interface IGeolocationBackgroundService
    {
        void StartService();
        void StopService();
        void UpdateNotification(bool pblnTracking);
    }
}
