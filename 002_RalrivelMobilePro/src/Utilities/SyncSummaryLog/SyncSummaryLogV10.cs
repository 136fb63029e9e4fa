/*
 * Collects per-table sync statistics across overlapping sync runs and, when the last active run
 * ends, reports them once as an analytics event and, at Info severity or above, as a
 * comma-separated text summary in the error log. Callers bracket each sync with
 * IncreaseActiveSyncCount and DecreaseActiveSyncCount. Between those calls, LogSyncInfo adds one
 * entry per call and LogDeletedRecords adds delete counts to an entry already added. The count,
 * start time and entry list are shared state guarded by one lock object. The summary text is built
 * inside the lock but written after it is released, and the entries are then cleared so each burst
 * of syncs yields one summary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ralrivel.MobilePro;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;
using Ralrivel.MobilePro.Utilities.SyncLog;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;

namespace Ralrivel.MobilePro.Utilities.SyncSummaryLog
{
    public class SyncSummaryLogV10
    {
        /// <summary>
        /// Separates every column in the rows. The header row hard-codes the same ", ", so changing
        /// this value means changing InsertSyncInfoHeader too.
        /// </summary>
        private const string cstrDelimiter = ", ";

        private int mintActiveSyncCount = 0;    // track as syncs start and stop, when it reaches 0 we log the summary
        /// <summary>
        /// Set only when the count goes from 0 to 1, so nested or overlapping syncs share one
        /// reporting window.
        /// </summary>
        private DateTime mdatStartDateTimeUTC;
        private DateTime mdatEndDateTimeUTC;

        /// <summary>
        /// Guards the count, start time and entry list together, so a decrement to zero cannot
        /// interleave with an entry being added or updated.
        /// </summary>
        private object mobjSyncLogSummaryLockObject = new object();

        public int ActiveSyncCount
        {
            get { lock (mobjSyncLogSummaryLockObject) { return (mintActiveSyncCount); } }
        }

        /// <summary>
        /// Holds one entry per LogSyncInfo call, so the same table can appear on several rows.
        /// </summary>
        private List<SummaryLogEntry> mlstSummaryLogEntryList = new List<SummaryLogEntry>();

        public int IncreaseActiveSyncCount()
        {
            lock (mobjSyncLogSummaryLockObject)
            {
                mintActiveSyncCount++;
                // Example: two syncs start back to back; the first call makes the count 1 and
                // stamps the start time, and the second makes it 2 and leaves the time alone.
                if (mintActiveSyncCount == 1)
                {
                    mdatStartDateTimeUTC = DateTime.UtcNow;
                }
                return (mintActiveSyncCount);
            }
        }

        /// <summary>
        /// Drops the entries and zeroes the count without logging anything, and leaves the start
        /// time as it was; the next increase stamps a fresh start.
        /// </summary>
        public void Clear()
        {
            lock (mobjSyncLogSummaryLockObject)
            {
                mlstSummaryLogEntryList.Clear();
                mintActiveSyncCount = 0;
            }
        }

        public int DecreaseActiveSyncCount(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            // Severity is read once, before the lock, and decides whether the text summary is
            // built at all.
            ErrorSeverity czenmErrorSeverity = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>().ActiveErrorLogSeverity(null);
            StringBuilder sbSyncLogSummary = null;
            int intActiveSyncCount;

            lock (mobjSyncLogSummaryLockObject)
            {
                // A decrease with no matching increase throws here and leaves the count at 0.
                if (mintActiveSyncCount <= 0)
                {
                    throw new MobileProException("Cannot decrease active sync count below 0 active syncs", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                mintActiveSyncCount--;
                if (mintActiveSyncCount == 0)
                {
                    // With no entries, neither the analytics event nor the text is produced, and
                    // the end time stays unchanged.
                    if (mlstSummaryLogEntryList.Count > 0)
                    {
                        mdatEndDateTimeUTC = DateTime.UtcNow;

                        MobileProApp.Instance.AnalyticsV10.LogSyncSummaryEvent(mdatStartDateTimeUTC.ToString("yyyy-MM-ddTHH:mm:ss.fff") + " UTC", mdatEndDateTimeUTC.ToString("yyyy-MM-ddTHH:mm:ss.fff") + " UTC", mlstSummaryLogEntryList);

                        if (czenmErrorSeverity >= ErrorSeverity.Info)
                        {
                            sbSyncLogSummary = new StringBuilder();
                            sbSyncLogSummary.AppendLine("Start at\t" + mdatStartDateTimeUTC.ToString("yyyy-MM-ddTHH:mm:ss.fff") + " UTC");
                            sbSyncLogSummary.AppendLine("End at\t" + mdatEndDateTimeUTC.ToString("yyyy-MM-ddTHH:mm:ss.fff") + " UTC");

                            TimeSpan tsDuration = mdatEndDateTimeUTC - mdatStartDateTimeUTC;
                            // Uses the time components without padding, so 1 h 2 min 3 s 45 ms
                            // prints as 1:2:3.45.
                            sbSyncLogSummary.AppendLine("Duration \t" + tsDuration.Hours.ToString() + ":" + tsDuration.Minutes.ToString() + ":" + tsDuration.Seconds.ToString() + "." + tsDuration.Milliseconds.ToString() + " (HH:MM:SS.mmm)");

                            sbSyncLogSummary.Append("\n\nSave Text Below the line to a text file and import into Excel using it's Data->Import from Text/CSV feature\n");
                            sbSyncLogSummary.Append("-------------------------------------------------------------------------------------------------------------------------\n\n");
                            InsertSyncInfoHeader(sbSyncLogSummary);

                            // Accumulates column sums across all rows. Its direction and sync type
                            // stay at their defaults, which the TOTALS layout in AppendSyncInfo
                            // never prints.
                            SummaryLogEntry fptSummaryLogEntryTotals = new SummaryLogEntry();

                            foreach (SummaryLogEntry fptSummaryLogEntry in mlstSummaryLogEntryList)
                            {
                                AppendSyncInfo(fptSummaryLogEntry, sbSyncLogSummary);

                                fptSummaryLogEntryTotals.mintPageCount += fptSummaryLogEntry.mintPageCount;
                                fptSummaryLogEntryTotals.mintTotalRecordCount += fptSummaryLogEntry.mintTotalRecordCount;
                                fptSummaryLogEntryTotals.mintRecordsDeletedCount += fptSummaryLogEntry.mintRecordsDeletedCount;
                                fptSummaryLogEntryTotals.mintTotalBytesDownloaded += fptSummaryLogEntry.mintTotalBytesDownloaded;
                                fptSummaryLogEntryTotals.mintTotalBytesUploaded += fptSummaryLogEntry.mintTotalBytesUploaded;
                                fptSummaryLogEntryTotals.mtmsAllPagesElapsedTimeSpan += fptSummaryLogEntry.mtmsAllPagesElapsedTimeSpan;
                                fptSummaryLogEntryTotals.mtmsAllPagesPageWSCallOnlyElapsedTimeSpan += fptSummaryLogEntry.mtmsAllPagesPageWSCallOnlyElapsedTimeSpan;
                            }

                            // This name switches AppendSyncInfo to the totals layout; the
                            // comparison there ignores case.
                            fptSummaryLogEntryTotals.mstrDBTableName = "TOTALS";
                            AppendSyncInfo(fptSummaryLogEntryTotals, sbSyncLogSummary);

                            sbSyncLogSummary.Append("\n-------------------------------------------------------------------------------------------------------------------------\n");
                            sbSyncLogSummary.Append("Save Text above the line to a text file and import into Excel using it's Data->Import from Text/CSV feature\n");
                        }
                    }
                    // Runs whether or not a summary was produced, so entries never carry over into
                    // the next window.
                    mlstSummaryLogEntryList.Clear();
                }
                // Captured inside the lock, so the return value is the count right after this
                // decrement, unaffected by later calls from other threads.
                intActiveSyncCount = mintActiveSyncCount;
            }

            // Logged after the lock is released: LogError may wait for the SQLite transaction,
            // which a sync thread can hold while it waits for this lock in LogSyncInfo.
            if (sbSyncLogSummary != null)
            {
                ErrorLogger.LogError(ErrorSeverity.Info, "Server Sync Summary", sbSyncLogSummary.ToString(), StatusMessageType.Generic, psqlMobileProSqliteTransactionV10);
            }
            return intActiveSyncCount;
        }

        /// <summary>
        /// Copies the sync log's figures into a new entry at call time. No check for an existing
        /// entry with the same table is made, so repeated syncs of one table add separate rows.
        /// </summary>
        public void LogSyncInfo(SyncLogV10 ppftLogSyncV10)
        {
            lock (mobjSyncLogSummaryLockObject) mlstSummaryLogEntryList.Add(new SummaryLogEntry()
            {
                menmSyncDirection = ppftLogSyncV10.SyncDirection,
                menmSERVERSYNCTYPE = ppftLogSyncV10.ServerSyncType,

                mstrDBTableName = ppftLogSyncV10.DBTableName,

                mintTotalRecordCount = ppftLogSyncV10.TotalRecordCount,
                mintPageCount = ppftLogSyncV10.PageCount,

                mintTotalBytesUploaded = ppftLogSyncV10.TotalBytesUploaded,
                mintTotalBytesDownloaded = ppftLogSyncV10.TotalBytesDownloaded,

                mtmsAllPagesElapsedTimeSpan = ppftLogSyncV10.AllPagesElapsedTimeSpan,
                mtmsAllPagesPageWSCallOnlyElapsedTimeSpan = ppftLogSyncV10.AllPagesPageWSCallOnlyElapsedTimeSpan,

                mintRecordsDeletedCount = 0,            // Tricky to log this because GUID is not know until storing, so pass in through a different method

                mstrFENREBEXTransferName = ppftLogSyncV10.FENREBEXTransferName
            });
        }

        /// <summary>
        /// Adds the count to the first entry whose table name matches, ignoring case, and stops
        /// there. If LogSyncInfo has not yet added that table, the count is silently dropped.
        /// </summary>
        public void LogDeletedRecords(string pstrTableName, int pintRecordsDeletedCount)
        {
            lock (mobjSyncLogSummaryLockObject) foreach (SummaryLogEntry fptSummaryLogEntry in mlstSummaryLogEntryList)
            {
                if (fptSummaryLogEntry.mstrDBTableName.Equals(pstrTableName, StringComparison.OrdinalIgnoreCase))
                {
                    fptSummaryLogEntry.mintRecordsDeletedCount += pintRecordsDeletedCount;
                    return;
                }
            }
        }

        /// <summary>
        /// Writes one comma-separated row whose eleven columns must stay in the same order as the
        /// header from InsertSyncInfoHeader.
        /// </summary>
        public void AppendSyncInfo(SummaryLogEntry pfptSummaryLogEntry, StringBuilder psbSyncLogSummary)
        {
            if (!pfptSummaryLogEntry.mstrDBTableName.Equals("TOTALS", StringComparison.OrdinalIgnoreCase))
            {
                psbSyncLogSummary.Append(pfptSummaryLogEntry.menmSyncDirection);
                psbSyncLogSummary.Append(cstrDelimiter);

                psbSyncLogSummary.Append(pfptSummaryLogEntry.menmSERVERSYNCTYPE);
                psbSyncLogSummary.Append(cstrDelimiter);

                psbSyncLogSummary.Append(pfptSummaryLogEntry.mstrDBTableName);
            } else
            {
                // Together with the two delimiters below and the shared delimiter after the
                // branch, this gives "TOTALS, , , ". TOTALS therefore lands in the Direction
                // column, with Server-Sync-Type and DB-Table-Name left empty.
                psbSyncLogSummary.Append("\n"); // Line seperator for easier totals reading in raw text, doesw not show up when imported in Excel
                psbSyncLogSummary.Append("TOTALS");
                psbSyncLogSummary.Append(cstrDelimiter);
                psbSyncLogSummary.Append(cstrDelimiter);
            }
            psbSyncLogSummary.Append(cstrDelimiter);

            psbSyncLogSummary.Append(pfptSummaryLogEntry.mintTotalRecordCount);
            psbSyncLogSummary.Append(cstrDelimiter);

            psbSyncLogSummary.Append(pfptSummaryLogEntry.mintPageCount);
            psbSyncLogSummary.Append(cstrDelimiter);

            psbSyncLogSummary.Append(pfptSummaryLogEntry.mintTotalBytesUploaded);
            psbSyncLogSummary.Append(cstrDelimiter);

            psbSyncLogSummary.Append(pfptSummaryLogEntry.mintTotalBytesDownloaded);
            psbSyncLogSummary.Append(cstrDelimiter);

            // Prints only the minutes, seconds and milliseconds components, so hours are not
            // shown: 1 h 5 min 3.2 s prints as 05:03.200.
            psbSyncLogSummary.Append(string.Format("{0:00}:{1:00}.{2:000}", pfptSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.Minutes, pfptSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.Seconds, pfptSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.Milliseconds));
            psbSyncLogSummary.Append(cstrDelimiter);

            // Uses the same minutes-seconds-milliseconds layout as the column before, applied to
            // the time spent in web service calls only.
            psbSyncLogSummary.Append(string.Format("{0:00}:{1:00}.{2:000}", pfptSummaryLogEntry.mtmsAllPagesPageWSCallOnlyElapsedTimeSpan.Minutes, pfptSummaryLogEntry.mtmsAllPagesPageWSCallOnlyElapsedTimeSpan.Seconds, pfptSummaryLogEntry.mtmsAllPagesPageWSCallOnlyElapsedTimeSpan.Milliseconds));
            psbSyncLogSummary.Append(cstrDelimiter);

            psbSyncLogSummary.Append(pfptSummaryLogEntry.mintRecordsDeletedCount);
            psbSyncLogSummary.Append(cstrDelimiter);

            // AppendLine ends the row, so each entry occupies exactly one line in the imported
            // text.
            psbSyncLogSummary.AppendLine(pfptSummaryLogEntry.mstrFENREBEXTransferName);
        }

        /// <summary>
        /// Writes the single header line naming the eleven columns that AppendSyncInfo fills in the
        /// same order. It is written once per summary, before the data rows.
        /// </summary>
        public void InsertSyncInfoHeader(StringBuilder psbSyncLogSummary)
        {
            psbSyncLogSummary.Append("Direction, ");

            psbSyncLogSummary.Append("Server-Sync-Type, ");

            psbSyncLogSummary.Append("DB-Table-Name, ");

            psbSyncLogSummary.Append("Record-Count, ");
            psbSyncLogSummary.Append("Page-Count, ");

            psbSyncLogSummary.Append("Total-Bytes-Uploaded, ");
            psbSyncLogSummary.Append("Total-Bytes-Downloaded, ");

            psbSyncLogSummary.Append("Elapsed-Time-MM:SS.sss, ");
            psbSyncLogSummary.Append("WS-Call-Only-Elapsed-Time-MM:SS.sss, ");

            psbSyncLogSummary.Append("Records-Deleted-Count, ");

            psbSyncLogSummary.AppendLine("FENREBEXTransferName");
        }
    }
}
