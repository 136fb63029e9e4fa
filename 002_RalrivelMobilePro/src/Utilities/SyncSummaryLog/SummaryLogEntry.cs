/*
 * A plain data holder with public fields and no logic: one table's sync direction and type,
 * record, page and byte totals, elapsed times and deleted-record count.
 */
using System;


using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Utilities.SyncLog;

namespace Ralrivel.MobilePro.Utilities.SyncSummaryLog
{
	public class SummaryLogEntry
	{
		public SyncDirection menmSyncDirection;
		public SERVERSYNCTYPE menmSERVERSYNCTYPE;
		public string mstrDBTableName;
		
		public int mintTotalRecordCount;
		public int mintPageCount;
		/// <summary>
		/// Int32 is the same type as int, so these byte totals top out at Int32.MaxValue.
		/// </summary>
		public Int32 mintTotalBytesUploaded;
		public Int32 mintTotalBytesDownloaded;
		public TimeSpan mtmsAllPagesElapsedTimeSpan;
		public TimeSpan mtmsAllPagesPageWSCallOnlyElapsedTimeSpan;

		public int mintRecordsDeletedCount;
		public string mstrFENREBEXTransferName;

	}
}
