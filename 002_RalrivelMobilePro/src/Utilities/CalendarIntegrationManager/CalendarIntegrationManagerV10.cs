/*
 * Base class for calendar sync where every virtual method does nothing. Permission reports false
 * and the menu stays hidden. Any real behaviour comes only from subclasses that override these
 * methods.
 */
using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Dependencies;

namespace Ralrivel.MobilePro.Utilities.CalendarIntegrationManager {
    public class CalendarIntegrationManagerV10 {

        public ICalendarIntegrationManager mfptICalendarIntegrationManager;
        /// <summary>
        /// Public constants for other code to use; nothing in this class reads them.
        /// </summary>
        public const String cstrAppointmentSeperator = "#|#";
        public const String cstrAppointmentIDPrefix = "fpmobilepro://loadappointment/";
        /// <summary>
        /// Starts false and is never set in this class.
        /// </summary>
        public Boolean mblnCalendarIntegrationActive = false;
        

        public virtual async void Initialize() {
            
        }
        /// <summary>
        /// Returns false without awaiting anything, so callers see permission as denied unless a
        /// subclass overrides this.
        /// </summary>
        public virtual async Task<Boolean> CalendarPermissionGranted() {
            return false;
        }
        
        public virtual void SyncAppointmentsToCalendar() {}

        public virtual void InertOrUpdateCalendarEvent(DynamicTableRecordV10 pfptAppointmentDynamicTableRecordV10) {}

        public virtual void DeleteCalendarEvent(String pstrAppointmentID, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10) { }
        public virtual void DeleteAllCalendarEvents() { }


        public virtual Boolean ShowCalendarIntegrationMenu() { return false; }
    }
}
