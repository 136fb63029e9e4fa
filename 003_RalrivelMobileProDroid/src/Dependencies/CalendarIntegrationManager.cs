/*
 * Mirrors app appointments into one device calendar through the Android calendar content provider.
 * InitializeCalendar has to run first: it finds the calendar whose display name matches and stores
 * its ID and the reminder lead time, which later queries and inserts use. GetAllEventsInCalendar
 * rebuilds an in-memory map from calendar event IDs to appointment IDs, which it reads from event
 * titles after a "#|#" marker. The insert, update and delete methods find existing events only
 * through that map, and they keep it current as they add or remove rows. Provider calls go through
 * the current activity's content resolver, and errors are rethrown wrapped with a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Plugin.CurrentActivity;
using Ralrivel.MobilePro.Dependencies;
using Xamarin.Essentials;
using RalrivelMobilePro = Ralrivel.MobilePro.Utilities.CalendarIntegrationManager;

namespace Ralrivel.MobilePro.Droid.Dependencies
{
    class CalendarIntegrationManager : ICalendarIntegrationManager
    {       
        /// <summary>
        /// -1 marks that no calendar was found. The value is also written into event rows and used
        /// in the event query filter, so InitializeCalendar has to set it before those calls.
        /// </summary>
        public long mlngCalendarID = -1;
        public int mintCalendarReminderOffsetMins;
        /// <summary>
        /// Maps each calendar event row ID to an appointment ID. Several events can map to the same
        /// appointment, and InertOrUpdateEvent collapses them to one.
        /// </summary>
        public Dictionary<long, string> mdicCalendarEventToAppointmentID = new Dictionary<long, string>();

        /// <summary>
        /// Initializes the calendar so it can then add events to the calendar.
        /// </summary>
        /// <param name="pstrCalendarDisplayName">The name of the calendar in the native calendar (IT CAN NOT BE CHANGED BY THE USERS after it is set.)</param>
        /// <param name="pintCalendarReminderOffsetMins">The amount of time before the event to remind the user of the event.</param>
        /// <returns>true if the calendar ID was found, false if not.</returns>
        public bool InitializeCalendar(string pstrCalendarDisplayName, int pintCalendarReminderOffsetMins)
        {
            string[] arrstrCalendarFields = new string[] { Android.Provider.CalendarContract.Calendars.InterfaceConsts.Id, Android.Provider.CalendarContract.Calendars.InterfaceConsts.CalendarDisplayName, Android.Provider.CalendarContract.Calendars.InterfaceConsts.AccountName, Android.Provider.CalendarContract.Calendars.InterfaceConsts.OwnerAccount };
            // Column indexes into arrstrCalendarFields; they have to follow its order.
            int DATA_ID = 0;
            int DATA_DISPLAYNAME = 1;

            try
            {
                // The ID is reset first so that a failed lookup reports false instead of keeping
                // an ID from an earlier call.
                mlngCalendarID = -1;
                mintCalendarReminderOffsetMins = pintCalendarReminderOffsetMins;

                string displayName;

                Android.Database.ICursor cursor = CrossCurrentActivity.Current.Activity.BaseContext.ContentResolver.Query(Android.Provider.CalendarContract.Calendars.ContentUri, arrstrCalendarFields, null, null, null);
                while (cursor.MoveToNext())
                {
                    displayName = cursor.GetString(DATA_DISPLAYNAME);

                    // The first calendar whose name matches, ignoring case, is used; later matches
                    // are not checked.
                    if (pstrCalendarDisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase))
                    {
                        mlngCalendarID = cursor.GetLong(DATA_ID);                        
                        break;
                    }
                }

                return (mlngCalendarID > -1);
            }
            catch (Exception ex)
            {
                throw new Exception("Error trying to find the CalendarID with Name ." + pstrCalendarDisplayName, ex);
            }
        }

        /// <summary>
        /// Gets all the events in the calendar.
        /// </summary>
        public void GetAllEventsInCalendar()
        {
            string strEventTitle;
            string strAppointmentID;
            long lngCalendarEventID;
             
            string[] arrstrEventFields = new string[] { Android.Provider.CalendarContract.Events.InterfaceConsts.Id, Android.Provider.CalendarContract.Events.InterfaceConsts.Title };
            int DATA_ID = 0;
            int DATA_TITLE = 1;

            try
            {
                // The map is rebuilt from scratch, so events deleted outside the app drop out of
                // it.
                mdicCalendarEventToAppointmentID.Clear();

                // Only events of the calendar found by InitializeCalendar are read, earliest start
                // first.
                Android.Database.ICursor cursor = CrossCurrentActivity.Current.Activity.BaseContext.ContentResolver.Query(Android.Provider.CalendarContract.Events.ContentUri, arrstrEventFields, string.Format("calendar_id={0}", mlngCalendarID), null, "dtstart ASC");
                while (cursor.MoveToNext())
                {
                    strEventTitle = cursor.GetString(DATA_TITLE) ?? string.Empty;

                    // Titles without the marker are skipped. Otherwise everything after the first
                    // marker is the appointment ID; for example, "Site visit#|#A17" maps to A17.
                    int index = strEventTitle.IndexOf("#|#");
                    if (index > -1)
                    {
                        strAppointmentID = strEventTitle.Substring(index + "#|#".Length);
                        lngCalendarEventID = cursor.GetLong(DATA_ID);
                        mdicCalendarEventToAppointmentID.Add(lngCalendarEventID, strAppointmentID);                        
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error trying to get all the Events", ex);
            }
        }

        /// <summary>
        /// Adds or updates calendar event based on the passed in fptCalendarAppointmentModelV15. 
        /// </summary>
        /// <param name="fptCalendarAppointmentModelV15">The Calendar Appointment to add or update the existing calendar event.</param>
        public void InertOrUpdateEvent(RalrivelMobilePro.CalendarAppointmentModelV16 fptCalendarAppointmentModelV15)
        {
            // Existing events are found only through the map, so GetAllEventsInCalendar or earlier
            // inserts must have filled it; an appointment with no map entry gets a new event.
            Android.Content.ContentValues andEventValues = new Android.Content.ContentValues();
            Android.Content.ContentValues andReminderValues = new Android.Content.ContentValues();

            try
            {
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.CalendarId, mlngCalendarID);
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.Title, fptCalendarAppointmentModelV15.Title);
                // An HTML link to CustomAppUri is appended after the appointment description.
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.Description, fptCalendarAppointmentModelV15.Description+"<br/><br/><a href='"+fptCalendarAppointmentModelV15.CustomAppUri+"'>Open Appointment</a>");
                // Start and end are stored as Unix milliseconds, and the device's default time
                // zone is used for both.
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.Dtstart, ((DateTimeOffset)fptCalendarAppointmentModelV15.StartDateTime).ToUnixTimeMilliseconds());
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.Dtend, ((DateTimeOffset)fptCalendarAppointmentModelV15.EndDateTime).ToUnixTimeMilliseconds());
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.EventLocation, fptCalendarAppointmentModelV15.Location);
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.CustomAppUri, fptCalendarAppointmentModelV15.CustomAppUri);
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.CustomAppPackage, AppInfo.PackageName);
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.EventTimezone, Java.Util.TimeZone.Default.ID);                
                andEventValues.Put(Android.Provider.CalendarContract.EventsColumns.EventEndTimezone, Java.Util.TimeZone.Default.ID);
                Android.Net.Uri uri;
                // Collects every event already mapped to this appointment. ToList takes a snapshot
                // because DeleteEvent removes map entries inside the loop below.
                List<long> list = mdicCalendarEventToAppointmentID.Where(pair => pair.Value == fptCalendarAppointmentModelV15.ID).Select(pair => pair.Key).ToList();

                //Check to see if this event already exists in the calendar.
                if (list.Count() > 0)
                {
                    //It does exist, since it might have been added more then one time accendentaly delete all the other events, but last one.
                    for(int i=0;i < list.Count();i++)
                    {
                        // For example, with three matches [5, 8, 9], events 5 and 8 are deleted
                        // and 9 is updated, leaving one event for the appointment.
                        if(i==list.Count()-1)
                        {
                            //This is the last one, update this.
                            uri = Android.Content.ContentUris.WithAppendedId(Android.Provider.CalendarContract.Events.ContentUri, list[i]);
                            // An update leaves the event's existing reminders as they are;
                            // reminders are added only when an event is inserted.
                            CrossCurrentActivity.Current.Activity.BaseContext.ContentResolver.Update(uri, andEventValues, null, null);
                        }
                        else
                        {
                            //delete all the others.
                            DeleteEvent(list[i]);
                        }
                    }
                }
                else
                {
                    //It does not exist, let's add a new one.
                    uri = CrossCurrentActivity.Current.Activity.BaseContext.ContentResolver.Insert(Android.Provider.CalendarContract.Events.ContentUri, andEventValues);
                    // The inserted event's URI ends in its new row ID, which both the map and the
                    // reminder row need.
                    long lngEventID = long.Parse(uri.LastPathSegment);

                    //Add it to the dictionary.
                    mdicCalendarEventToAppointmentID.Add(lngEventID, fptCalendarAppointmentModelV15.ID);

                    //Add the Reminder to it.
                    andReminderValues.Put(Android.Provider.CalendarContract.RemindersColumns.Minutes, mintCalendarReminderOffsetMins);
                    andReminderValues.Put(Android.Provider.CalendarContract.RemindersColumns.EventId, lngEventID);
                    // The reminder fires as an alert mintCalendarReminderOffsetMins minutes before
                    // the start.
                    andReminderValues.Put(Android.Provider.CalendarContract.RemindersColumns.Method, (int)Android.Provider.RemindersMethod.Alert);

                    uri = CrossCurrentActivity.Current.Activity.BaseContext.ContentResolver.Insert(Android.Provider.CalendarContract.Reminders.ContentUri, andReminderValues);
                }                
            }
            catch (Exception ex)
            {
                throw new Exception("Error trying to insert or update calendar event.", ex);
            }
        }

        /// <summary>
        /// Deletes all the events from the calendar.
        /// </summary>
        public void DeleteAllEvents()
        {
            try
            {
                // The map is refreshed first so that every app event now in the calendar is found,
                // including events not added in this session.
                this.GetAllEventsInCalendar();

                // ToArray takes a snapshot because DeleteEvent removes map entries while this loop
                // runs; enumerating the dictionary directly would throw once it changed.
                foreach(KeyValuePair<long, string> kvp in mdicCalendarEventToAppointmentID.ToArray())
                {
                    DeleteEvent(kvp.Key);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error trying to Delete all calendar events.", ex);
            }
        }

        /// <summary>
        /// Deletes the event based on the appointment ID passed in.
        /// </summary>
        public void DeleteEvent(string pstrAppointmentID)
        {
            try
            {
                // Deletes every event mapped to the appointment, so duplicates are removed too; an
                // ID with no map entry does nothing.
                List<long> list = mdicCalendarEventToAppointmentID.Where(pair => pair.Value == pstrAppointmentID).Select(pair => pair.Key).ToList();
                for (int i = 0; i < list.Count(); i++)
                {
                    DeleteEvent(list[i]);                    
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error trying to delete a calendar event.", ex);
            }
        }

        /// <summary>
        /// Deletes the calendar event.
        /// </summary>
        /// <param name="plngEventID">The CalendarEventID to Delete.</param>
        private void DeleteEvent(long plngEventID)
        {
            try
            {
                Android.Net.Uri andCalendarDeletionUri = null;
                andCalendarDeletionUri = Android.Content.ContentUris.WithAppendedId(Android.Provider.CalendarContract.Events.ContentUri, plngEventID);
                // The map entry is removed only when the provider reports a deleted row, so an
                // event that was already gone stays in the map until the next
                // GetAllEventsInCalendar.
                if (CrossCurrentActivity.Current.Activity.BaseContext.ContentResolver.Delete(andCalendarDeletionUri, null, null) > 0)
                {
                    mdicCalendarEventToAppointmentID.Remove(plngEventID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error trying to delete a calendar event.", ex);
            }
        }
    }
}
