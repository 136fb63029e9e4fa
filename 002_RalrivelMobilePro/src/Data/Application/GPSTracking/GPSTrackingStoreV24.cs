/*
 * Numbers new GPS activity keys downward from the smallest negative key instead of upward from the
 * largest.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities.SysUtils;

namespace Ralrivel.MobilePro.Data.Application.GPSTracking
{
    internal class GPSTrackingStoreV24 : GPSTrackingStoreV15
    {
        protected override int? GetRecordPrimaryKey(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            int? nintSmallestRecord = FetchSmallestIntegerPrimaryKey(psqlMobileProSqliteTransactionV10, cstrMobileGPSActivityTable, "record");

            // A smallest key of -5 gives -6. A null or non-negative smallest key gives the
            // SysUtilsV10 initial value for new integer keys.
            return nintSmallestRecord.HasValue && nintSmallestRecord.Value < 0 ? nintSmallestRecord.Value - 1 : SysUtilsV10.cintInitialValueForNewIntegerPrimaryKeyRecords;
        }
    }
}
