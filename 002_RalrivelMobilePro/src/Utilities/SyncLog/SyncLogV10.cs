/*
 * Accumulates record counts, character totals and timings for one table's sync with the server,
 * and writes progress lines to ErrorLogger, gated by the severity captured in Initialize.
 * Initialize resets all state. Each page or attachment then runs request, completed and processed
 * steps in that order. The request step bumps the page count, clears RecordCount and restarts the
 * shared stopwatch. The completed step reads the web-call span while the stopwatch runs, and the
 * processed or response step stops it for the full page span. Callers set RecordCount between
 * steps, and the final-page or totals call hands this object to the app's sync summary log.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Data.Sqlite;


using Ralrivel.MobilePro.Core;
using ServerSyncManager = Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Utilities;

using Xamarin.Forms;
using Xamarin.Essentials;

using Ralrivel.MobilePro.Data;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities.ErrorLog;

namespace Ralrivel.MobilePro.Utilities.SyncLog
{
    public class SyncLogV10
    {
        /// <summary>
        /// Prepended to the server's own error text in the exception that PageRequestCompleted
        /// throws.
        /// </summary>
        public const string cstrRalrivelServerSyncMessagePrefix = "Error returned from the Ralrivel Web Server. ";

        private SyncDirection menmSyncDirection;

        private ServerSyncManager.SERVERSYNCTYPE menmSERVERSYNCTYPE;
        /// <summary>
        /// Records in the current page. Each request method resets it to 0, and callers set it
        /// through RecordCount before the page is logged.
        /// </summary>
        private int mintRecordCount;
        private int mintTotalRecordCount;
        /// <summary>
        /// Both byte totals add string lengths in characters (the request URL or OuterXml), not
        /// encoded bytes. A 120-character URL adds 120.
        /// </summary>
        private int mintTotalBytesUploaded;
        private int mintTotalBytesDownloaded;

        /// <summary>
        /// One stopwatch is shared by all steps of a page. The request methods restart it, the
        /// completed methods read it while it is still running, and the response and processed
        /// methods stop it.
        /// </summary>
        private Stopwatch msysStopWatch = new Stopwatch();
        /// <summary>
        /// Full page span, from request to response, including local processing after the web call
        /// returns.
        /// </summary>
        private TimeSpan msysPageElapsedTimeSpan;
        /// <summary>
        /// Span from the request until the web call returns, and nothing after.
        /// </summary>
        private TimeSpan msysPageWSCallOnlyElapsedTimeSpan;
        private int mintPageCount;

        /// <summary>
        /// Sums of the per-page spans across the whole sync. Only Initialize resets them.
        /// </summary>
        private TimeSpan msysAllPagesElapsedTimeSpan = TimeSpan.Zero;
        private TimeSpan msysAllPagesPageWSCallOnlyElapsedTimeSpan = TimeSpan.Zero;

        /// <summary>
        /// Read once in Initialize, so a severity change during the sync is not picked up.
        /// </summary>
        private ErrorSeverity menmActiveErrorLogSeverity;

        /// <summary>
        /// Initialize adds a sync-type prefix to it, and it appears in the short summary messages.
        /// </summary>
        private string mstrAbbreviatedSyncDescr;

        private string mstrSyncDescr;

        private string mstrDBTableName;
        private string mstrFENREBEXTransferName;
       
        public ErrorSeverity ActiveErrorLogSeverity {
            get { return menmActiveErrorLogSeverity; }
        }
        public SyncDirection SyncDirection {
            get { return menmSyncDirection; }
        }
     
        public ServerSyncManager.SERVERSYNCTYPE ServerSyncType {
            get { return menmSERVERSYNCTYPE; }
        }

        public int TotalRecordCount {
            get {
                return mintTotalRecordCount;
            }
        }
     
        public int PageCount {
            get {
                return mintPageCount;
            }
        }

        public string DBTableName {
            get {
                return mstrDBTableName;
            }
        }
        public string FENREBEXTransferName {
            get {
                return mstrFENREBEXTransferName;
            }
        }
        public int TotalBytesDownloaded {
            get {
                return mintTotalBytesDownloaded;
            }
        }
        public int TotalBytesUploaded {
            get {
                return mintTotalBytesUploaded;
            }
        }
        public TimeSpan AllPagesElapsedTimeSpan {
            get {
                return msysAllPagesElapsedTimeSpan;
            }
        }
        public TimeSpan AllPagesPageWSCallOnlyElapsedTimeSpan {
            get {
                return msysAllPagesPageWSCallOnlyElapsedTimeSpan;
            }
        }


        /// <summary>
        /// Pausing needs a running stopwatch and resuming needs a stopped one; otherwise a
        /// MobileProException is thrown. Paused time is left out of Elapsed, so it drops out of
        /// both the web-call span and the full-page span.
        /// </summary>
        public void SetStopWatchIsPaused(bool pblnPauseElapsedTimeStopwatch) {
            if (pblnPauseElapsedTimeStopwatch) {
                if (!msysStopWatch.IsRunning) {
                    throw new MobileProException("Cannot PauseStopWatch() when SyncLogV10's stopwatch is not running.", StatusMessageType.Generic);
                }
                msysStopWatch.Stop();
            } else {
                if (msysStopWatch.IsRunning) {
                    throw new MobileProException("Cannot PauseStopWatch() when SyncLogV10's stopwatch is not running.", StatusMessageType.Generic);
                }
                msysStopWatch.Start();
            }
        }

        public int RecordCount {
            get { return mintRecordCount; }
            set { mintRecordCount = value; }
        }



        /// <summary>
        /// Must run before any logging. It resets every counter and span, replaces the stopwatch
        /// with a new unstarted one and captures the severity. The connection is optional and goes
        /// straight to ErrorLogV10.ActiveErrorLogSeverity.
        /// </summary>
        public void Initialize(SyncDirection penmSyncDirection, ServerSyncManager.SERVERSYNCTYPE penmSERVERSYNCTYPE, string pstrAbbreviatedSyncDescr, string pstrSyncDescr, 
                                string pstrDBTableName, string pstrExportFENREBEXTransferName, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null) {

            var objErrorLogV10 = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();

            menmActiveErrorLogSeverity = objErrorLogV10.ActiveErrorLogSeverity(psqlMobileProSqliteConnectionV10);

            this.menmSyncDirection = penmSyncDirection;
            mintRecordCount = 0;
            mintTotalRecordCount = 0;
            mintTotalBytesUploaded = 0;
            mintTotalBytesDownloaded = 0;

            msysStopWatch = new Stopwatch();
            msysPageElapsedTimeSpan = new TimeSpan(TimeSpan.Zero.Ticks);
            msysPageWSCallOnlyElapsedTimeSpan = new TimeSpan(TimeSpan.Zero.Ticks);
            mintTotalRecordCount = 0;
            this.mstrSyncDescr = pstrSyncDescr;        
            mstrDBTableName = pstrDBTableName;
            mstrFENREBEXTransferName = pstrExportFENREBEXTransferName;                
            menmSERVERSYNCTYPE = penmSERVERSYNCTYPE;
            this.mstrAbbreviatedSyncDescr = pstrAbbreviatedSyncDescr;

            msysAllPagesElapsedTimeSpan = new TimeSpan(TimeSpan.Zero.Ticks);
            msysAllPagesPageWSCallOnlyElapsedTimeSpan = new TimeSpan(TimeSpan.Zero.Ticks);
            mintPageCount = 0;

            // Prefixes the short description by sync type. For example, Differential with "Cust"
            // gives "Diff Cust". A type not named in the switch keeps the description unprefixed.
            switch (menmSERVERSYNCTYPE) {
                case ServerSyncManager.SERVERSYNCTYPE.Initial:
                    mstrAbbreviatedSyncDescr = string.Format("Init {0}", this.mstrAbbreviatedSyncDescr);
                    break;
                case ServerSyncManager.SERVERSYNCTYPE.Differential:
                    mstrAbbreviatedSyncDescr = string.Format("Diff {0}", this.mstrAbbreviatedSyncDescr);
                    break;
                case ServerSyncManager.SERVERSYNCTYPE.Full:
                    mstrAbbreviatedSyncDescr = string.Format("Full {0}", this.mstrAbbreviatedSyncDescr);
                    break;
                case ServerSyncManager.SERVERSYNCTYPE.InitialExtended:
                    mstrAbbreviatedSyncDescr = string.Format("InitExt {0}", this.mstrAbbreviatedSyncDescr);
                    break;
            }
        }


        /// <summary>
        /// Starts one attachment as one page. The page counter rises, the per-page count and spans
        /// are cleared, and the stopwatch restarts. The URL's length counts toward the uploaded
        /// total, or adds zero when the URL is null.
        /// </summary>
        public void LogAttachmentRequest(string pstrRalrivelSyncURL = null) {
            
            var strErrorMessage = string.Empty;
            var strErrorMessageDetails = string.Empty;
            mintRecordCount = 0;
            mintPageCount += 1;

            msysPageElapsedTimeSpan = new TimeSpan(TimeSpan.Zero.Ticks);
            msysPageWSCallOnlyElapsedTimeSpan = new TimeSpan(TimeSpan.Zero.Ticks);

            mintTotalBytesUploaded += pstrRalrivelSyncURL?.Length ?? 0;
            msysStopWatch.Restart();
            // Request lines are written only at Verbose. In the import branch RecordCount has just
            // been reset, so that message always begins "+0".
            if (this.ActiveErrorLogSeverity == ErrorSeverity.Verbose) {            
                if (this.menmSyncDirection == SyncDirection.Export) {                   
                    // The export branch hides the page number on page 1, while the import branch
                    // always shows it.
                    strErrorMessage = string.Concat("↓ ",mstrDBTableName, "⇅"  ,
                        mintPageCount > 1 ? mintPageCount.ToString() : string.Empty, " Request");

                    strErrorMessageDetails = string.Concat(mstrSyncDescr, " #", mintPageCount.ToString(), "\n");
                }
                else {
                    // Import
                    strErrorMessage = string.Concat("+", (RecordCount.ToString()), "↑ ", mstrDBTableName, "⇅" ,
                        mintPageCount.ToString(), " Request");

                    strErrorMessageDetails = string.Concat(mstrSyncDescr, " #", mintPageCount.ToString(), "\n");
                }
                strErrorMessageDetails = strErrorMessageDetails + "Ralrivel " + this.mstrSyncDescr + " URL: " + pstrRalrivelSyncURL + "\n";

                ErrorLogger.LogError(ErrorSeverity.Verbose, strErrorMessage, strErrorMessageDetails, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Reads the stopwatch without stopping it, so this span covers only the download;
        /// LogAttachmentExportSyncInfo stops the stopwatch later. Each attachment counts as exactly
        /// one record.
        /// </summary>
        public void AttachmentRequestCompleted(int pintBytesSynced) {
            msysPageWSCallOnlyElapsedTimeSpan = msysStopWatch.Elapsed;
            mintTotalBytesDownloaded += pintBytesSynced;
            mintRecordCount = 1;
            mintTotalRecordCount += mintRecordCount;
            msysAllPagesPageWSCallOnlyElapsedTimeSpan = msysAllPagesPageWSCallOnlyElapsedTimeSpan.Add(msysPageWSCallOnlyElapsedTimeSpan);
        }

        /// <summary>
        /// Logs the page when there is at least one record and severity is Warning or higher, or
        /// always when severity is Verbose. The &amp;&amp; binds tighter than the ||, which gives
        /// that grouping. On the last attachment the totals are also logged, and the summary is
        /// recorded whether or not anything was logged.
        /// </summary>
        public void LogAttachmentExportSyncInfo(string pstrRalrivelSyncURL = null, bool pblnIsLastAttachmentToProcess = false, 
            MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null) {
            var strErrorMessage = string.Empty;
            var strErrorMessageDetails = string.Empty;
            // Stopping here fixes the full attachment span, including any work after
            // AttachmentRequestCompleted, and adds it to the all-pages total.
            msysStopWatch.Stop();
            msysPageElapsedTimeSpan = msysStopWatch.Elapsed;
            msysAllPagesElapsedTimeSpan = msysAllPagesElapsedTimeSpan.Add(msysPageElapsedTimeSpan);
            if (mintTotalRecordCount > 0 && this.ActiveErrorLogSeverity >= ErrorSeverity.Warning || this.ActiveErrorLogSeverity == ErrorSeverity.Verbose) {
                // The last attachment shows the running total instead of "+1". The page number is
                // hidden only when the first attachment is also the last.
                strErrorMessage = pblnIsLastAttachmentToProcess ? this.TotalRecordCount.ToString() : ("+1");
                strErrorMessage = string.Concat(strErrorMessage, "↓" , mstrDBTableName, "⇅" ,
                    (mintPageCount > 1 || !pblnIsLastAttachmentToProcess) ? mintPageCount.ToString() : string.Empty, " ",
                    this.mstrAbbreviatedSyncDescr, " Sync");
                // Per-page timing lines appear only from page 2 on, and the total timing and byte
                // lines appear only on the last attachment. The formats use the Minutes, Seconds
                // and Milliseconds components, not totals, so a span of 1 h 2 min 3.004 s prints
                // as 02:03.004.
                strErrorMessageDetails = string.Concat(this.mstrSyncDescr, " Sync #", mintPageCount.ToString(), " (+", (RecordCount.ToString()),
                    RecordCount == 1 ? " record" : " records", ")\n",
                    "Ralrivel ", this.mstrSyncDescr, " URL: ", pstrRalrivelSyncURL, "\n\n",
                    mintPageCount > 1 ? 
                        string.Concat(string.Format(this.mstrAbbreviatedSyncDescr + " #" + mintPageCount.ToString() + " elapsed {0:00}:{1:00}.{2:000} M:S.mmm \n", msysPageElapsedTimeSpan.Minutes, msysPageElapsedTimeSpan.Seconds, msysPageElapsedTimeSpan.Milliseconds),
                        " ", string.Format(this.mstrAbbreviatedSyncDescr + " #" + mintPageCount.ToString() + " elapsed download only M:S.mmm {0:00}:{1:00}.{2:000}] M:S.mmm\n", msysPageWSCallOnlyElapsedTimeSpan.Minutes, msysPageWSCallOnlyElapsedTimeSpan.Seconds, msysPageWSCallOnlyElapsedTimeSpan.Milliseconds))
                        : string.Empty, 
                    " ", 
                    pblnIsLastAttachmentToProcess ? 
                        string.Concat(string.Format(@"Total elapsed {0:00}:{1:00}.{2:000} M:S.mmm" + "\n", this.msysAllPagesElapsedTimeSpan.Minutes, this.msysAllPagesElapsedTimeSpan.Seconds, this.msysAllPagesElapsedTimeSpan.Milliseconds),
                        " ",
                        string.Format("Total download only elapsed {0:00}:{1:00}.{2:000} M:S.mmm\n",
                            this.msysAllPagesPageWSCallOnlyElapsedTimeSpan.Minutes, this.msysAllPagesPageWSCallOnlyElapsedTimeSpan.Seconds, this.msysAllPagesPageWSCallOnlyElapsedTimeSpan.Milliseconds),
                            string.Format("Total bytes downloaded {0}\n", this.mintTotalBytesDownloaded))
                        : string.Empty, "\n");

                // Only the final attachment is logged at Warning. Each intermediate attachment is
                // logged at Verbose, so a normal log gets one line per table.
                ErrorLogger.LogError(pblnIsLastAttachmentToProcess ? ErrorSeverity.Warning : ErrorSeverity.Verbose, strErrorMessage, strErrorMessageDetails, StatusMessageType.Generic, psqlMobileProSqliteTransactionV10);
            
            }
            if (pblnIsLastAttachmentToProcess) {
                MobileProApp.Instance.mfptSyncSummaryLogV10.LogSyncInfo(this);
            }
        }

        /// <summary>
        /// Starts one page of a paged sync with the same resets and stopwatch restart as
        /// LogAttachmentRequest, but counts no bytes; PageRequestCompleted counts both XML
        /// documents instead.
        /// </summary>
        public void LogPageRequest(FENREBEXCoreXmlDocument xmlRequestFENREBEXXmlDocument, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null) {
            
            var strErrorMessage = string.Empty;
            var strErrorMessageDetails = string.Empty;

            mintRecordCount = 0;
            mintPageCount += 1;
            msysPageElapsedTimeSpan = new TimeSpan(TimeSpan.Zero.Ticks);
            msysPageWSCallOnlyElapsedTimeSpan = new TimeSpan(TimeSpan.Zero.Ticks);
            msysStopWatch.Restart();
            // Only at Verbose is the formatted request XML written, with the transfer name, inside
            // the given transaction when one is passed.
            if (this.ActiveErrorLogSeverity == ErrorSeverity.Verbose) {
                // Log Page Request XML
                if (this.menmSyncDirection == SyncDirection.Export) {
                    strErrorMessage = string.Concat("↓ ", mstrDBTableName, "⇅" , mintPageCount > 1 ? mintPageCount.ToString() : string.Empty, " Request XML");
                    strErrorMessageDetails = string.Concat(menmSERVERSYNCTYPE.ToString(), " ", this.mstrSyncDescr, @" Sync Page #", mintPageCount.ToString() + "\n");

                }
                else {
                    // Import

                    strErrorMessage = string.Concat("+", (RecordCount.ToString()),"↑ ",mstrDBTableName, "⇅"  , mintPageCount.ToString(), @" Request XML");
                    strErrorMessageDetails = string.Concat(menmSERVERSYNCTYPE.ToString(), " ", this.mstrSyncDescr, @" Sync Page #", mintPageCount.ToString(), "\n");
                }
                strErrorMessageDetails = string.Concat(strErrorMessageDetails, "FENREBEX Transfer: '", mstrFENREBEXTransferName, "'\n\n" ,xmlRequestFENREBEXXmlDocument.AsNicelyFormattedXmlString() , "\n");

                ErrorLogger.LogError(ErrorSeverity.Verbose, strErrorMessage, strErrorMessageDetails, StatusMessageType.Generic, psqlMobileProSqliteTransactionV10);
            }
        }
        public void PageRequestCompleted(FENREBEXCoreXmlDocument xmlRequestFENREBEXXmlDocument, FENREBEXCoreXmlDocument pxmlResponseFENREBEXXmlDocument) {
            // The stopwatch is still running, so this reading is the web-service time alone. It is
            // added to the all-pages web-service total straight away.
            msysPageWSCallOnlyElapsedTimeSpan = msysStopWatch.Elapsed;
            msysAllPagesPageWSCallOnlyElapsedTimeSpan = msysAllPagesPageWSCallOnlyElapsedTimeSpan.Add(msysPageWSCallOnlyElapsedTimeSpan);

            // Each byte total grows by the character length of its document's OuterXml.
            mintTotalBytesUploaded += xmlRequestFENREBEXXmlDocument.OuterXml.Length;
            mintTotalBytesDownloaded += pxmlResponseFENREBEXXmlDocument.OuterXml.Length;
            // Timing and sizes have already been added, so a failing page still counts in the
            // totals. The exception message is the prefix plus the server's error text. The built
            // string is passed as the details, with both XML documents appended when the active
            // severity compares at or above Info.
            if (pxmlResponseFENREBEXXmlDocument.HasResponseError()) {
                var strErrorMessage = string.Concat(this.menmSyncDirection == SyncDirection.Export ? "↓ " : "↑ ", mstrDBTableName, "⇅" 
                    , this.mintPageCount > 1 ? mintPageCount.ToString() : string.Empty, 
                    " Error ", this.menmSERVERSYNCTYPE.ToString(), " ", this.mstrSyncDescr, @" Sync Page #", mintPageCount.ToString(),
                        "\nFENREBEX Transfer: '", mstrFENREBEXTransferName, @"'" + "\n");
                if (this.menmActiveErrorLogSeverity >= ErrorSeverity.Info) {
                    strErrorMessage = strErrorMessage + "\n" + xmlRequestFENREBEXXmlDocument.AsNicelyFormattedXmlString() + "\n";
                    strErrorMessage = strErrorMessage + "\n" + pxmlResponseFENREBEXXmlDocument.AsNicelyFormattedXmlString() + "\n";
                }
                throw new MobileProException(cstrRalrivelServerSyncMessagePrefix + pxmlResponseFENREBEXXmlDocument.ResponseErrorMessage(), strErrorMessage, StatusMessageType.Generic);
            }
        }
        /// <summary>
        /// Order matters. LogPageResponse stops the stopwatch and stores the page span that
        /// LogExportSyncInfo prints; run the other way round, the log would show a zero page span
        /// and a total missing this page. The last-page flag defaults to true.
        /// </summary>
        public void LogExportPageProcessed(FENREBEXCoreXmlDocument pxmlResponseFENREBEXXmlDocument = null, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null, bool pblnIsLastPageToProcess = true) {
            LogPageResponse(pxmlResponseFENREBEXXmlDocument, psqlMobileProSqliteTransactionV10, pblnIsLastPageToProcess);

            LogExportSyncInfo(pxmlResponseFENREBEXXmlDocument, psqlMobileProSqliteTransactionV10, pblnIsLastPageToProcess);
        }
        public void LogPageResponse(FENREBEXCoreXmlDocument pxmlResponseFENREBEXXmlDocument = null, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null, bool pblnIsLastParentIDPageToProcess = true)  {
            var strErrorMessage = string.Empty;
            var strErrorMessageDetails = string.Empty;
            // Closes the page timing started by the request method and adds it to the all-pages
            // span, whatever the severity.
            msysStopWatch.Stop();
            msysPageElapsedTimeSpan = msysStopWatch.Elapsed;
            msysAllPagesElapsedTimeSpan = msysAllPagesElapsedTimeSpan.Add(msysPageElapsedTimeSpan);
            // Because && binds before ||, the export message shows the page number from page 2 on.
            // On page 1 it shows it only when the response is not the last page and this is not
            // the last parent-ID page, and the response's flag is read only on page 1. The export
            // message gets a "+" only from page 2.
            if (this.ActiveErrorLogSeverity == ErrorSeverity.Verbose) {
                // Log Page Retrieve XML
                if (this.menmSyncDirection == SyncDirection.Export) {
                    // Export
                    strErrorMessage = string.Concat(mintPageCount > 1 ? "+" : string.Empty, (RecordCount.ToString()), "↓ ", mstrDBTableName, "⇅" ,
                        (mintPageCount > 1 || !pxmlResponseFENREBEXXmlDocument.IsLastPageToProcess && !pblnIsLastParentIDPageToProcess) ?
                        mintPageCount.ToString() : string.Empty, " Response XML");
                }
                else {
                    // Import
                    strErrorMessage = string.Concat("↑ ", mstrDBTableName, "⇅" ,mintPageCount.ToString(), " Response XML");
                }
                strErrorMessageDetails = string.Concat(menmSERVERSYNCTYPE.ToString(), " ", this.mstrSyncDescr, " Sync Page #" + mintPageCount.ToString() + "\n" +
                    "FENREBEX Transfer: '" + mstrFENREBEXTransferName + "'\n\n" + pxmlResponseFENREBEXXmlDocument.AsNicelyFormattedXmlString() + "\n");
                ErrorLogger.LogError(ErrorSeverity.Verbose, strErrorMessage, strErrorMessageDetails, StatusMessageType.Generic, psqlMobileProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// Folds the page's RecordCount into the total but does not touch the stopwatch. The page
        /// spans it prints are those LogPageResponse last stored, or zero if that was not called
        /// after the page request.
        /// </summary>
        public void LogImportSyncInfo(FENREBEXCoreXmlDocument pxmlResponseFENREBEXXmlDocument) {
            var strErrorMessage = string.Empty;
            var strErrorMessageDetails = string.Empty;
            mintTotalRecordCount += RecordCount;
            // Nothing is written below Verbose, even for pages with records.
            if (this.ActiveErrorLogSeverity == ErrorSeverity.Verbose) {
                strErrorMessage = string.Concat("+", (RecordCount.ToString()), "↑", mstrDBTableName, "⇅" ,
                    mintPageCount > 1 ? mintPageCount.ToString() : string.Empty, " ", this.mstrAbbreviatedSyncDescr, " Sync");

                strErrorMessageDetails = string.Concat(this.mstrSyncDescr, " Sync Page #", mintPageCount.ToString(), " (+", (RecordCount.ToString()), " record",
                                                        this.RecordCount == 1 ? string.Empty : "s", ")\n",
                                                "FENREBEX Transfer: '" , mstrFENREBEXTransferName , "'\n\n",
                                                string.Format(@"Page #" + mintPageCount.ToString() + @" elapsed {0:00}:{1:00}.{2:000} M:S.mmm " + "\n", msysPageElapsedTimeSpan.Minutes, msysPageElapsedTimeSpan.Seconds, msysPageElapsedTimeSpan.Milliseconds),
                                                " ", string.Format(@"Page #" + mintPageCount.ToString() + @" elapsed FENREBEX WS only M:S.mmm {0:00}:{1:00}.{2:000}] M:S.mmm" + "\n", msysPageWSCallOnlyElapsedTimeSpan.Minutes, msysPageWSCallOnlyElapsedTimeSpan.Seconds, msysPageWSCallOnlyElapsedTimeSpan.Milliseconds),
                                                "\n");

                // A page with no records is logged at Info, so empty pages drop out of Warning
                // logs.
                ErrorLogger.LogError(RecordCount > 0 ? ErrorSeverity.Warning : ErrorSeverity.Info, strErrorMessage, strErrorMessageDetails, StatusMessageType.Generic);
            }

        }
        /// <summary>
        /// Reports totals without adding to them, so it relies on LogImportSyncInfo having run for
        /// each page. The summary log receives this object whether or not anything is written.
        /// </summary>
        public void LogImportSyncTotalsInfo() {
            var strErrorMessage = string.Empty;
            var strErrorMessageDetails = string.Empty;

            // For example, 250 records over 3 pages gives the details "Total … import sync of 250
            // records (3 Pages)", logged at Warning.
            if (this.TotalRecordCount > 0 && this.ActiveErrorLogSeverity >= ErrorSeverity.Warning || this.ActiveErrorLogSeverity == ErrorSeverity.Verbose) {
                strErrorMessage = string.Concat(this.TotalRecordCount.ToString(), "↑", this.mstrDBTableName, "⇅", (this.mintPageCount > 1 ? this.mintPageCount.ToString() : string.Empty), this.mstrAbbreviatedSyncDescr,
                    " Sync");
                strErrorMessageDetails = string.Concat(new string[] {
                    "Total ",
                    this.mstrSyncDescr,
                    " import sync of ",
                    (this.TotalRecordCount.ToString()),
                    " records (",
                    (this.mintPageCount.ToString()),
                    " Page",
                    (mintPageCount == 1 ? string.Empty :"s"),
                    ")\nFENREBEX Transfer: '",
                    mstrFENREBEXTransferName,
                    @"'" + "\n\n",
                    string.Format(@"Total elapsed {0:00}:{1:00}.{2:000} M:S.mmm" + "\n", this.msysAllPagesElapsedTimeSpan.Minutes, this.msysAllPagesElapsedTimeSpan.Seconds, this.msysAllPagesElapsedTimeSpan.Milliseconds),
                    " ", string.Format(@"Total FENREBEX WS only elapsed {0:00}:{1:00}.{2:000} M:S.mmm" + "\n", this.msysAllPagesPageWSCallOnlyElapsedTimeSpan.Minutes, this.msysAllPagesPageWSCallOnlyElapsedTimeSpan.Seconds, this.msysAllPagesPageWSCallOnlyElapsedTimeSpan.Milliseconds),
                    "\n"
                });

                ErrorLogger.LogError(TotalRecordCount > 0 ? ErrorSeverity.Warning : ErrorSeverity.Info, strErrorMessage, strErrorMessageDetails, StatusMessageType.Generic);
            }
            MobileProApp.Instance.mfptSyncSummaryLogV10.LogSyncInfo(this);
        }

        /// <summary>
        /// Export counterpart of LogImportSyncInfo, reached through LogExportPageProcessed. The
        /// final page means both the response's IsLastPageToProcess and the last-parent-ID flag are
        /// true, and the non-short-circuit &amp; evaluates both.
        /// </summary>
        private void LogExportSyncInfo(FENREBEXCoreXmlDocument pxmlResponseFENREBEXXmlDocument, MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, bool pblnIsLastParentIDPageToProcess = true) {
            
            var strErrorMessage = string.Empty;
            var strErrorMessageDetails = string.Empty;

            mintTotalRecordCount += RecordCount;

            if (this.mintTotalRecordCount > 0 && this.ActiveErrorLogSeverity >= ErrorSeverity.Warning || this.ActiveErrorLogSeverity == ErrorSeverity.Verbose) {
                // Take pages of 100, 100 and 37 records, with only the third flagged last and the
                // parent flag true. The messages read "+100↓T⇅ …", then "+100↓T⇅2 …", then
                // "237↓T⇅3 …" with the running total.
                strErrorMessage = pxmlResponseFENREBEXXmlDocument.IsLastPageToProcess & pblnIsLastParentIDPageToProcess ? TotalRecordCount.ToString() : "+" + (RecordCount.ToString());
                strErrorMessage = strErrorMessage +
                "↓" + mstrDBTableName + "⇅" +
                (mintPageCount > 1 || !pxmlResponseFENREBEXXmlDocument.IsLastPageToProcess && !pblnIsLastParentIDPageToProcess ? mintPageCount.ToString() : string.Empty) +
                " " + this.mstrAbbreviatedSyncDescr +
                " Sync";
                // Per-page timing lines appear only from page 2 on, and the total lines appear
                // only on the final page.
                strErrorMessageDetails = this.mstrSyncDescr + " Sync Page #" + mintPageCount.ToString() + " (+" + (RecordCount.ToString()) + 
                    (RecordCount == 1 ? " record" : " records") + ")" + "\n" +
                    "FENREBEX Transfer: '" + mstrFENREBEXTransferName + @"'" + "\n\n" +
                    (mintPageCount > 1 ? 
                        String.Format(@"Page #" + mintPageCount.ToString() + @" elapsed {0:00}:{1:00}.{2:000} M:S.mmm " + "\n", msysPageElapsedTimeSpan.Minutes, msysPageElapsedTimeSpan.Seconds, msysPageElapsedTimeSpan.Milliseconds) +
                        " " + String.Format(@"Page #" + mintPageCount.ToString() + @" elapsed FENREBEX WS only M:S.mmm {0:00}:{1:00}.{2:000}] M:S.mmm" + "\n", msysPageWSCallOnlyElapsedTimeSpan.Minutes, msysPageWSCallOnlyElapsedTimeSpan.Seconds, msysPageWSCallOnlyElapsedTimeSpan.Milliseconds)
                        : string.Empty) +
                    " " +
                    ((pxmlResponseFENREBEXXmlDocument.IsLastPageToProcess & pblnIsLastParentIDPageToProcess) ?
                        (string.Format(@"Total elapsed {0:00}:{1:00}.{2:000} M:S.mmm" + "\n", msysAllPagesElapsedTimeSpan.Minutes, msysAllPagesElapsedTimeSpan.Seconds, msysAllPagesElapsedTimeSpan.Milliseconds) +
                        " " + string.Format(@"Total FENREBEX WS only elapsed {0:00}:{1:00}.{2:000} M:S.mmm" + "\n", msysAllPagesPageWSCallOnlyElapsedTimeSpan.Minutes, msysAllPagesPageWSCallOnlyElapsedTimeSpan.Seconds, msysAllPagesPageWSCallOnlyElapsedTimeSpan.Milliseconds))
                        : string.Empty) +
                    "\n";
                // Unlike the import path, intermediate export pages are logged at Warning as soon
                // as any record has been counted.
                ErrorLogger.LogError(this.TotalRecordCount > 0 ? ErrorSeverity.Warning : ErrorSeverity.Info, strErrorMessage, strErrorMessageDetails, StatusMessageType.Generic, psqlMobileProSqliteTransactionV10);
            }

            // Only the final page of the final parent ID hands this object to the summary log;
            // earlier pages just update the totals.
            if (pxmlResponseFENREBEXXmlDocument.IsLastPageToProcess & pblnIsLastParentIDPageToProcess) {
                MobileProApp.Instance.mfptSyncSummaryLogV10.LogSyncInfo(this);
            }
        }


    }
}
