/*
 * Reports user properties and events to an analytics service held in a public field. Every call
 * goes through the null-conditional operator, so nothing is sent while that field is null.
 * SetUserProperties reads two app settings from the SQLite store and sends an identifier built
 * from the user ID and the server host. It also sends profile fields with it. LogSyncSummaryEvent
 * folds sync log entries into per-type counts and durations, then sends one event for
 * non-attachment syncs and one for attachment syncs. LogCenterPageLoadEvent picks an event name
 * from the page type, and every method catches its own exceptions and logs them as warnings.
 */
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Dependencies;
using Ralrivel.MobilePro.Utilities.SyncSummaryLog;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Pages.SystemTablePage;

namespace Ralrivel.MobilePro.Utilities.Analytics
{
    public class AnalyticsV10
    {
        /// <summary>
        /// This is assigned from outside the class. While it is null, each method still does its
        /// reading and totalling, but the calls that send data are skipped.
        /// </summary>
        public IFirebaseAnalyticsService mfptFirebaseAnalyticsService;

        public AnalyticsV10()
        {
        }

        public void SetUserProperties(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            UriBuilder sysRalrivelServerURIBuilder = null;
            // These strings go into a string-valued property dictionary. They stay "false" when a
            // setting is missing, holds anything other than "yes" in any letter case, or when an
            // exception is thrown before they are set.
            string pstrCalendarEnabledValue = "false";
            string pstrGPSEnabledValue = "false";

            try
            {
                MProApplicationSettingStoreV10 plnqMProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();

                // Only the Host part of the configured server URL is used. A malformed URL makes
                // UriBuilder throw, the catch below logs a warning, and no properties are sent.
                sysRalrivelServerURIBuilder = new UriBuilder(MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL);

                // The existence check comes first, so the value is fetched only for a key that is
                // present. The comparison ignores case, so "YES" also enables the setting.
                if (plnqMProApplicationSettingStoreV10.ApplicationSettingExists(psqlMobileProSqliteConnectionV10, "MobilePro.GPSTrackingEnabled")
                    && plnqMProApplicationSettingStoreV10.FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10, "MobilePro.GPSTrackingEnabled").Equals("Yes", StringComparison.OrdinalIgnoreCase))
                {
                    pstrGPSEnabledValue = "true";
                }

                if (plnqMProApplicationSettingStoreV10.ApplicationSettingExists(psqlMobileProSqliteConnectionV10, "MobilePro.EnableCalendar")
                    && plnqMProApplicationSettingStoreV10.FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10, "MobilePro.EnableCalendar").Equals("Yes", StringComparison.OrdinalIgnoreCase))
                {
                    pstrCalendarEnabledValue = "true";
                }

                // The user identifier is the user ID, an underscore and the host, cut to its first
                // 36 characters when longer. Example: a 4-character ID with a 40-character host
                // gives 4 + 1 + 40 = 45 characters, and only the first 36 are kept, which ends the
                // host after 31 characters. The server_url value is cut to 36 characters the same
                // way. server_version, profile_create_date and profile_id become "" when their
                // profile model is null.
                mfptFirebaseAnalyticsService?.SetUserProperties((MobileProApp.Instance.MProUserProfileModelV19.mstrUserID + "_" + sysRalrivelServerURIBuilder.Host).Length > 36 ? 
                    (MobileProApp.Instance.MProUserProfileModelV19.mstrUserID + "_" + sysRalrivelServerURIBuilder.Host).Substring(0, 36) :
                    MobileProApp.Instance.MProUserProfileModelV19.mstrUserID + "_" + sysRalrivelServerURIBuilder.Host, 
                    new Dictionary<string, string>
                    {
                        { "employee_code" , MobileProApp.Instance.MProUserProfileModelV19.mstrEmployeeCode },
                        { "fp_user_id" , MobileProApp.Instance.MProUserProfileModelV19.mstrUserID },
                        { "user_type" , MobileProApp.Instance.MProUserProfileModelV19.mstrUserType },
                        { "server_url" , sysRalrivelServerURIBuilder.Host.Length > 36 ? sysRalrivelServerURIBuilder.Host.Substring(0, 36) : sysRalrivelServerURIBuilder.Host },
                        { "device_timezone" , TimeZoneInfo.Local.DisplayName },
                        { "gps_app_setting", pstrGPSEnabledValue },
                        { "calendar_app_setting", pstrCalendarEnabledValue },
                        { "server_version", MobileProApp.Instance.MProUserProfileModelV19 == null ? "" : MobileProApp.Instance.MProUserProfileModelV19.mstrRalrivelVersion },
                        { "profile_create_date", MobileProApp.Instance.MProUserProfileModelV17 == null ? "" : MobileProApp.Instance.MProUserProfileModelV17.mdatProfileCreateDate.ToString() },
                        { "profile_id", MobileProApp.Instance.MProUserProfileModelV17 == null ? "" : MobileProApp.Instance.MProUserProfileModelV17.mstrUserProfileMobileDeviceRecordID }
                    });
            }
            catch (Exception e)
            {
                // The failure is only logged, not rethrown, so the caller carries on without user
                // properties.
                ErrorLogger.LogError(
                    ErrorSeverity.Warning,
                    "Error occurred setting Analytics User Properties.",
                    e,
                    StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// The start and end strings are passed into the event unchanged. Only the entry list is
        /// aggregated.
        /// </summary>
        public void LogSyncSummaryEvent(string pstrStartDateTime, string pstrEndDateTime, List<SummaryLogEntry> plstSummaryLogEntryList)
        {
            // These totals cover every entry that is not an attachment sync. The four attachment
            // totals below are kept apart and sent in their own event.
            int pintTotalRecordCount = 0;
            int pintTotalBytesDownloaded = 0;
            TimeSpan pmtsTotalElapsedTimeSpan = new TimeSpan();
            int pintTotalDeletionCount = 0;

            int pintTotalAttachmentRecordCount = 0;
            int pintTotalAttachmentBytesDownloaded = 0;
            TimeSpan pmtsTotalAttachmentElapsedTimeSpan = new TimeSpan();
            int pintTotalAttachmentDeletionCount = 0;

            // These are per-sync-type counts and durations. The durations are in whole seconds,
            // while the total duration keeps fractional seconds.
            int pintSchemaAndMetadataRecordCount = 0;
            int pintSchemaAndMetadataDuration = 0;
            int pintLookupRecordCount = 0;
            int pintLookupDuration = 0;
            int pintInitialRecordCount = 0;
            int pintInitialDuration = 0;
            int pintInitialExtendedRecordCount = 0;
            int pintInitialExtendedDuration = 0;
            int pintDifferentialRecordCount = 0;
            int pintDifferentialDuration = 0;
            int pintFullRecordCount = 0;
            int pintFullDuration = 0;
            int pintChildFullRecordCount = 0;
            int pintChildFullDuration = 0;
            int pintInitialHistoryRecordCount = 0;
            int pintInitialHistoryDuration = 0;
            int pintHistoryRecordCount = 0;
            int pintHistoryDuration = 0;

            try
            {
                // An empty list still sends both events with every figure at 0. A null list throws
                // here, the error is logged, and no event is sent.
                foreach (SummaryLogEntry plnqSyncSummaryLogEntry in plstSummaryLogEntryList)
                {
                    // Attachment entries feed only the attachment totals. The switch below has no
                    // Attachment case, so they add nothing to the per-type figures of
                    // sync_summary.
                    if (plnqSyncSummaryLogEntry.menmSERVERSYNCTYPE == SERVERSYNCTYPE.Attachment)
                    {
                        pintTotalAttachmentRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                        pintTotalAttachmentBytesDownloaded += plnqSyncSummaryLogEntry.mintTotalBytesDownloaded;
                        pmtsTotalAttachmentElapsedTimeSpan += plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan;
                        pintTotalAttachmentDeletionCount += plnqSyncSummaryLogEntry.mintRecordsDeletedCount;
                    }
                    else
                    {
                        pintTotalRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                        pintTotalBytesDownloaded += plnqSyncSummaryLogEntry.mintTotalBytesDownloaded;
                        pmtsTotalElapsedTimeSpan += plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan;
                        pintTotalDeletionCount += plnqSyncSummaryLogEntry.mintRecordsDeletedCount;
                    }

                    // Every non-attachment entry has already been added to the overall totals. A
                    // type with no case here reaches default and is counted only in those totals.
                    switch (plnqSyncSummaryLogEntry.menmSERVERSYNCTYPE)
                    {
                        case SERVERSYNCTYPE.SchemaAndMetadata:
                            pintSchemaAndMetadataRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            // Each entry's seconds are rounded to an int before summing, and
                            // Convert.ToInt32 rounds halves to even. Example: entries of 1.5 s and
                            // 2.5 s add 2 + 2 = 4 here, while total_duration_sec sums the raw
                            // TimeSpans to 4.0. With 0.5 s and 2.5 s, these durations add 0 + 2 =
                            // 2 but the total is 3.0, so per-type durations need not add up to the
                            // total.
                            pintSchemaAndMetadataDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        case SERVERSYNCTYPE.Lookup:
                            pintLookupRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            pintLookupDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        case SERVERSYNCTYPE.Initial:
                            pintInitialRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            pintInitialDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        case SERVERSYNCTYPE.InitialExtended:
                            pintInitialExtendedRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            pintInitialExtendedDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        case SERVERSYNCTYPE.Differential:
                            pintDifferentialRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            pintDifferentialDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        case SERVERSYNCTYPE.Full:
                            pintFullRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            pintFullDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        case SERVERSYNCTYPE.ChildFull:
                            pintChildFullRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            pintChildFullDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        case SERVERSYNCTYPE.InitialHistory:
                            pintInitialHistoryRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            pintInitialHistoryDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        case SERVERSYNCTYPE.History:
                            pintHistoryRecordCount += plnqSyncSummaryLogEntry.mintTotalRecordCount;
                            pintHistoryDuration += Convert.ToInt32(plnqSyncSummaryLogEntry.mtmsAllPagesElapsedTimeSpan.TotalSeconds);
                            break;

                        default:
                            break;
                    }
                }

                // Every parameter value is a string. The int totals use ToString.
                // total_duration_sec comes from a double and may carry a fraction, formatted in
                // the current culture. Bytes are summed as int, so very large downloads could
                // exceed its range.
                mfptFirebaseAnalyticsService?.LogEvent("sync_summary",
                    new Dictionary<string, string>
                    {
                        { "start_datetime" , pstrStartDateTime },
                        { "end_datetime" , pstrEndDateTime },
                        { "schema_metadata_duration_sec" , pintSchemaAndMetadataDuration.ToString() },
                        { "schema_metadata_record_count" , pintSchemaAndMetadataRecordCount.ToString() },
                        { "lookup_record_count" , pintLookupRecordCount.ToString() },
                        { "lookup_duration_sec" , pintLookupDuration.ToString() },
                        { "initial_record_count" , pintInitialRecordCount.ToString() },
                        { "initial_duration_sec" , pintInitialDuration.ToString() },
                        { "differential_record_count" , pintDifferentialRecordCount.ToString() },
                        { "differential_duration_sec" , pintDifferentialDuration.ToString() },
                        { "full_record_count" , pintFullRecordCount.ToString() },
                        { "full_duration_sec" , pintFullDuration.ToString() },
                        { "initial_extended_record_count" , pintInitialExtendedRecordCount.ToString() },
                        { "initial_extended_duration_sec" , pintInitialExtendedDuration.ToString() },
                        { "child_full_record_count" , pintChildFullRecordCount.ToString() },
                        { "child_full_duration_sec" , pintChildFullDuration.ToString() },
                        { "initial_history_record_count" , pintInitialHistoryRecordCount.ToString() },
                        { "initial_history_duration_sec" , pintInitialHistoryDuration.ToString() },
                        { "history_record_count" , pintHistoryRecordCount.ToString() },
                        { "history_duration_sec" , pintHistoryDuration.ToString() },
                        { "total_duration_sec" , pmtsTotalElapsedTimeSpan.TotalSeconds.ToString() },
                        { "total_record_count" , pintTotalRecordCount.ToString() },
                        { "total_deletion_count" , pintTotalDeletionCount.ToString() },
                        { "total_bytes_downloaded" , pintTotalBytesDownloaded.ToString() }
                    });

                // This event is sent right after sync_summary even when no attachment entries
                // exist, and then it reports zeros. An exception in the first event stops this one
                // from being sent.
                mfptFirebaseAnalyticsService?.LogEvent("attachment_sync_summary",
                    new Dictionary<string, string>
                    {
                        { "total_duration_sec" , pmtsTotalAttachmentElapsedTimeSpan.TotalSeconds.ToString() },
                        { "total_record_count" , pintTotalAttachmentRecordCount.ToString() },
                        { "total_deletion_count" , pintTotalAttachmentDeletionCount.ToString() },
                        { "total_bytes_downloaded" , pintTotalAttachmentBytesDownloaded.ToString() }
                    });
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(
                    ErrorSeverity.Warning,
                    "Error trying to log sync summary Event.",
                    ex,
                    StatusMessageType.Generic);
            }

        }

        /// <summary>
        /// The page type picks both the event name and how pxamCenterPageV10 is cast. If the page
        /// does not match the configured type, the cast throws and the error is only logged. The
        /// load time and load type strings are passed through as given.
        /// </summary>
        public void LogCenterPageLoadEvent(string pstrLoadTime, CenterPageConfigV10 pfptCenterPageConfigV10, CenterPageV10 pxamCenterPageV10, string pstrPageLoadType)
        {
            try
            {
                switch (pfptCenterPageConfigV10.Type)
                {
                    case CenterPageType.FORM:
                        mfptFirebaseAnalyticsService?.LogEvent("form_load",
                            new Dictionary<string, string>
                            {
                                { "form_name", pfptCenterPageConfigV10.Document },
                                { "load_type", pstrPageLoadType },
                                { "load_time_sec", pstrLoadTime },
                                { "entity", ((SystemFormPage)pxamCenterPageV10).msqlFormModelV10?.mstrEntity }
                            });
                        break;

                    case CenterPageType.TABLE:
                        mfptFirebaseAnalyticsService?.LogEvent("table_load",
                            new Dictionary<string, string>
                            {
                                { "table_name", pfptCenterPageConfigV10.Document },
                                { "load_type", pstrPageLoadType },
                                { "load_time_sec", pstrLoadTime },
                                { "entity", ((SystemTablePageV10)pxamCenterPageV10).mxamMProTableView?.msqlTableDefModelV10?.mstrEntity }
                            });
                        break;

                    case CenterPageType.CHECKLIST:
                        mfptFirebaseAnalyticsService?.LogEvent("checklist_load",
                            new Dictionary<string, string>
                            {
                                { "task_id", pfptCenterPageConfigV10.ID },
                                { "template_name", ((ChecklistPageV10)pxamCenterPageV10).mstrChecklistTemplateName },
                                { "load_type", pstrPageLoadType },
                                { "load_time_sec", pstrLoadTime }
                            });
                        break;

                    case CenterPageType.MAP:
                        // Map loads carry no page-specific fields, so only the page's timing and
                        // load type are sent.
                        mfptFirebaseAnalyticsService?.LogEvent("map_load",
                            new Dictionary<string, string>
                            {
                                { "load_type", pstrPageLoadType },
                                { "load_time_sec", pstrLoadTime }
                            });
                        break;

                    default:
                        // Any other page type sends no event.
                        break;
                }      
            }
            catch (Exception e)
            {
                // The message names the config's Document so the failing page can be found in the
                // log. For checklist and map pages that value may not be the one their events
                // report.
                ErrorLogger.LogError(
                    ErrorSeverity.Warning,
                    $"Error occurred logging Page Load Event for '{pfptCenterPageConfigV10.Document}'.",
                    e,
                    StatusMessageType.Generic);
            }
        }
    }
}
