// Stand-in for Android.Provider (CalendarContract, MediaStore) of Mono.Android: the column names and content
// URIs of the calendar provider and MediaStore, whose rows the device's content store keeps.
namespace Android.Provider
{
    public enum RemindersMethod
    {
        Default = 0,
        Alert = 1,
        Email = 2,
        Sms = 3,
        Alarm = 4,
    }

    public static class CalendarContract
    {
        public static class Calendars
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/calendars");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string CalendarDisplayName = "calendar_displayName";
                public const string AccountName = "account_name";
                public const string OwnerAccount = "ownerAccount";
            }
        }

        public static class Events
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/events");

            public static class InterfaceConsts
            {
                public const string Id = "_id";
                public const string Title = "title";
            }
        }

        public static class EventsColumns
        {
            public const string CalendarId = "calendar_id";
            public const string Title = "title";
            public const string Description = "description";
            public const string Dtstart = "dtstart";
            public const string Dtend = "dtend";
            public const string EventLocation = "eventLocation";
            public const string CustomAppUri = "customAppUri";
            public const string CustomAppPackage = "customAppPackage";
            public const string EventTimezone = "eventTimezone";
            public const string EventEndTimezone = "eventEndTimezone";
        }

        public static class Reminders
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/reminders");
        }

        public static class RemindersColumns
        {
            public const string Minutes = "minutes";
            public const string EventId = "event_id";
            public const string Method = "method";
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

        public static class Images
        {
            public static class ImageColumns
            {
                public const string Title = "title";
                public const string DisplayName = "_display_name";
                public const string Description = "description";
                public const string MimeType = "mime_type";
                public const string DateAdded = "date_added";
                public const string DateTaken = "datetaken";
            }

            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}
