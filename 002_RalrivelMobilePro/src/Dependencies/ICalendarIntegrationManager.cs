/*
 * Contract for a device calendar: set up a named calendar with a reminder offset in minutes, then
 * read, insert or update, and delete its events.
 */
using Ralrivel.MobilePro.Utilities.CalendarIntegrationManager;

namespace Ralrivel.MobilePro.Dependencies
{
    public interface ICalendarIntegrationManager
    {
        bool InitializeCalendar(string pCalendarDisplayName, int pintCalendarReminderOffsetMins);
        void GetAllEventsInCalendar();
        void InertOrUpdateEvent(CalendarAppointmentModelV16 fptCalendarAppointmentModelV15);
        void DeleteEvent(string pstrAppointmentID);
        void DeleteAllEvents();
    }
}
