/*
 * Plain data holder for one appointment as a calendar event: an ID, a custom app link, a title, a
 * description, a location and start and end times, with no logic of its own.
 */
using System;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Dependencies;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Utilities.CalendarIntegrationManager
{
    public class CalendarAppointmentModelV16
    {
        // aka AppointmentNumber
        public String ID { get; set; }
        public String CustomAppUri { get; set; }
        public String Title { get; set; }
        public String Description { get; set; }
        public String Location { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
    }
}
