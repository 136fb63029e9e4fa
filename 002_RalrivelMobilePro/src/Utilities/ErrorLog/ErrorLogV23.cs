using System;
using System.Linq;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Utilities.ErrorLog
{
    /// <summary>
    /// Extends ErrorLogV19 so that record-not-found messages can tell a record deleted on the
    /// device apart from one that is missing or present but unreadable.
    /// </summary>
    public class ErrorLogV23 : ErrorLogV19
    {
        public ErrorLogV23():base() {}

        //
        // @Override Method
        //
        protected override void TruncateDeletedRecordsLogTable(MobileProSqliteTransactionV10 psqlFPSqliteTransaction, DateTime pdatOldestKeptDate) {
            // Deletes every deleted-record log entry from DateTime.MinValue up to the oldest kept
            // date, so entries older than that date are dropped and newer ones stay.
            MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogStoreV23>().Delete(psqlFPSqliteTransaction, DateTime.MinValue, pdatOldestKeptDate);
        }
        /// <summary>
        /// Overload for callers that only need the text; the two existence flags are computed and
        /// then thrown away.
        /// </summary>
        public override String GetRecordDescription(String pstrMobileDBSchemaTableName, Object pobjIDOfRecord, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)   {
                Boolean blnDeletedRecordLogEntryExists;
                Boolean blnRecordExistsInDB;
                return GetRecordDescription(pstrMobileDBSchemaTableName, pobjIDOfRecord, out blnDeletedRecordLogEntryExists, out blnRecordExistsInDB, psqlMobileProSqliteConnectionV10);
        }

        /*
        * This method attempts to create a description for the record
        * pstrMobileDBSchemaTableName: The name of the MobileDBSchema table
        * pobjIDOfRecord: The ID of the record
        * pblnDeletedRecordLogEntryExists: Whether or not the deletedRecordLog entry exists
        * pblnRecordExistsInDB: Whether or not the actual record exists in the DB
        * psqlMobileProSqliteConnectionV10: The connection to the DB
        */
        public String GetRecordDescription(String pstrMobileDBSchemaTableName, Object pobjIDOfRecord, out Boolean pblnDeletedRecordLogEntryExists, out Boolean pblnRecordExistsInDB, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null) {
            String strRecordDescription = String.Empty;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10_1;

            // When no connection is passed in, this method opens its own and owns it; a connection
            // passed in by the caller is never disposed here.
            if (psqlMobileProSqliteConnectionV10 == null)  {
                sqlMobileProSqliteConnectionV10_1 = MobileProApp.Instance.OpenSqliteConnection();
            }
            else {
                sqlMobileProSqliteConnectionV10_1 = psqlMobileProSqliteConnectionV10;
            }
            MobileDBSchemaStoreV23 psqlMobileDBSchemaStore = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV23>();
            try {
                strRecordDescription = psqlMobileDBSchemaStore.FetchRecordDescription(sqlMobileProSqliteConnectionV10_1, pstrMobileDBSchemaTableName, pobjIDOfRecord, out pblnDeletedRecordLogEntryExists, out pblnRecordExistsInDB);
            }
            finally {
                // Only the connection opened above is disposed, and the finally block disposes it
                // even when the fetch throws.
                if (psqlMobileProSqliteConnectionV10 == null) {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10_1);
                }
            }
            return strRecordDescription;
        }

        /*
        * This method retrieves a record description and then bases on this description to construct an error message for a record that cannot be found
        * pstrMobileDBSchemaTableName: The name of the MobileDBSchema table
        * pobjIDOfRecord: The ID of the record
        * psqlMobileProSqliteConnectionV10: The connection to the DB
        */
        public override String GetRecordNotFoundErrorMessage(String pstrMobileDBSchemaTableName, Object pobjIDOfRecord, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null) {
            String strRecordNotFoundErrorMessage; 
            Boolean blnDeletedRecordLogEntryExists;
            Boolean blnRecordExistsInDB;
            String strRecordDescription = GetRecordDescription(pstrMobileDBSchemaTableName, pobjIDOfRecord, out blnDeletedRecordLogEntryExists, out blnRecordExistsInDB, psqlMobileProSqliteConnectionV10);

            // The deleted-log check comes first, so a record that has a deletion log entry is
            // reported as deleted whatever the value of blnRecordExistsInDB.
            if (blnDeletedRecordLogEntryExists == true) {
                strRecordNotFoundErrorMessage = strRecordDescription + " has been deleted from the device.";
            }    
            else if (blnRecordExistsInDB == false) {
                strRecordNotFoundErrorMessage = strRecordDescription + " does not exist on the device.";
            }
            else {
                // Reached when the row exists in the database, which points to a failure in how it
                // was retrieved rather than to missing data.
                strRecordNotFoundErrorMessage = strRecordDescription + " was found in the app database even though it could not be retrieved by the app.";
            }
            return strRecordNotFoundErrorMessage;
        }
        
    }
}
