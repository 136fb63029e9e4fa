/*
 * Every member here is virtual and does nothing. The Task methods complete without awaiting
 * anything, and TrackingCurrentlyPermitted, GPSPermissionGranted and InsideShiftHours all return
 * false. Without an override, each check answers no and each action is a no-op.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using System;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.Utilities.GPSTracking
{
    public class GPSTrackingV10
    {
        /// <summary>
        /// Only the key name is held here. No member of this class reads or writes it, so any code
        /// that stores the disclosure acknowledgement has to use this exact string.
        /// </summary>
        public const string cstrGPSDisclosureSecureStorageAcknowledgedKey = "MPRO_GPS_DISCLOSURE_ACKNOWLEDGED_KEY";     

        public virtual async Task StartOrStopGPSTracking(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, bool pblnStopService)
        {
        }

        public virtual async Task UpdateGPSTrackingStatus(Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
        }

        public virtual async Task<bool> TrackingCurrentlyPermitted(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return false;
        }

        public virtual async Task<bool> GPSPermissionGranted() {
            return false;
        }

        public virtual async Task StopGPSTracking(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, bool pblnStopService)
        {
        }

        public virtual bool InsideShiftHours(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, DateTime pdatDateTime) {
            return false;
        }

        /// <summary>
        /// Takes a number of days to keep, but deletes nothing here.
        /// </summary>
        public virtual void DeleteGPSActivities(int pintDaysToKeepIntoPast) {
        }

        public virtual async Task ShowGPSTrackingDisclosure() {
        }
    }
}
