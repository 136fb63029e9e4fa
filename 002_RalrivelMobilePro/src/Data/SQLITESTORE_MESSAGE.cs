/*
 * Message keys; the data-update key is sent by ServerSyncManagerV11 after delete statements remove
 * rows.
 */
namespace Ralrivel.MobilePro.Data
{
    public static class SQLITESTORE_MESSAGE
    {
        public const string SQLITESTORE_SQLITEDBDATAUPDATE = "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE";
        public const string SQLITESTORE_SQLITEPRIMARYKEYSWAPPED = "SQLITESTORE_MESSAGE_SQLILTEPRIMARYKEYSWAPPED";
    }
}
