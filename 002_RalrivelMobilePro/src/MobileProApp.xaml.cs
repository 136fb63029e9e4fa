/*
 * Part of the Xamarin.Forms application class that serves as a process-wide hub. It exposes a
 * static Instance holding the active SQLite database path, the server config and user profile,
 * lazily created UI helpers, and the bookkeeping for several background sync threads. Sync threads
 * register themselves through thread properties guarded by mobjServerSyncLock, which refuse a
 * second thread of the same kind while one is registered; CurrentMobileProThread identifies the
 * caller by matching managed thread ids against those registrations. The UI thread can ask sync
 * threads to pause through a counter that background threads poll in
 * SleepIfServerSyncPauseRequested, which stops waiting and clears the counter after ten seconds.
 * Schema metadata and application settings are read through a borrow-or-own connection pattern: a
 * passed connection is used and left open, otherwise one is opened and disposed in the same call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using Xamarin.Forms;
using Ralrivel.MobilePro.Utilities;
using System.Linq;
using Xamarin.Essentials;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using System.Data;
using Plugin.FirebasePushNotification;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.UI.Pages.MainPage;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.UI.Toolkit;
using Ralrivel.MobilePro.UI.Toolkit.ConfirmationPage;
using Ralrivel.MobilePro.UI.Toolkit.ErrorPage;
using Ralrivel.MobilePro.UI.Toolkit.ToastControl;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Utilities.Analytics;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Utilities.GPSTracking;
using Ralrivel.MobilePro.Utilities.ClientProfile;
using Ralrivel.MobilePro.UI.Toolkit.ActivityIndicatorPage;
using Ralrivel.MobilePro.Utilities.CalendarIntegrationManager;
using Rg.Plugins.Popup.Services;
using MobileProSqliteTransaction = Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using MobileProSqliteConnection = Ralrivel.MobilePro.Data.MobileProSqliteConnection;

namespace Ralrivel.MobilePro
{
    public partial class MobileProApp : Application
    {
        public SERVERDATASYNCTYPE? menmPendingSERVERDATASYNCTYPE = null;
        public SERVERDATASYNCTYPE? menmLatestSERVERDATASYNCTYPE = null;

        /// <summary>
        /// Volatile so background sync threads see the latest reference.
        /// FetchApplicationSettingValue only reads the database when this is non-null and its
        /// ActiveMobileProVersion is above UNINITIALIZED; otherwise it returns the caller's
        /// default.
        /// </summary>
        public volatile RalrivelServerConfigModel msqlRalrivelServerConfigModel = null;
        public MProUserProfileModelV10 msqlMProUserProfileModelV10 = null;
        private ErrorPageV10 mfptErrorPage = null; // To simplify syntax when managing the application's error page instance
        private ConfirmationPageV10 mfptConfirmationPage = null; // To simplify syntax when managing the application's confirmation page instance
        private ActivityIndicatorPageV10 mfptActivityIndicatorPage = null; // To simplify syntax when managing the application's ActivityIndicatorPage instance
        private ToastControlV10 macrToastControlV10 = null; // To simplify syntax when managing the application's ToastControl instance
        private GPSTrackingV10 mfptGPSTrackingV10 = null; // To simplify syntax when managing the application's GPSTrackingV10 instance
        /// <summary>
        /// Count of outstanding pause requests, so nested requests stack: each
        /// RequestServerSyncPause(true) adds one and each RequestServerSyncPause(false) removes
        /// one. All reads and writes shown happen under mobjServerSyncPauseLock.
        /// </summary>
        private volatile int mintServerSyncPauseRequestCounter = 0;
        /// <summary>
        /// Each Thread reference below marks a registered sync of that kind, and its matching bool
        /// mirrors whether the reference is non-null. The thread setters keep the two in step, but
        /// the bool setters can change the flag on its own.
        /// </summary>
        private volatile System.Threading.Thread msysServerSyncThread = null;
        private volatile bool mblnServerSyncThreadInProgress = false;
        private volatile Thread msysServerSchemaAndMetaDataSyncThread = null;
        private volatile Thread msysLookupServerSyncThread = null;
        private volatile bool mblnLookupServerSyncThreadInProgress = false;
        private volatile Thread msysInitialExtendedSyncThread = null;
        private volatile bool mblnInitialExtendedSyncThreadInProgress = false;
        private volatile Thread msysAttachmentSyncThread = null;
        private volatile bool mblnAttachmentSyncThreadInProgress = false;
        public volatile string mstrActiveClientProfileName = "";
        /// <summary>
        /// Plain fields used by StartUIEvent and EndUIEvent. The busy flag is also cleared from the
        /// thread-pool task that StartUIEvent starts.
        /// </summary>
        private bool mblnUIEventInProgress = false;
        private bool mblnUIEventBusyIndicated = false;
        public bool mblnAppIsInBackground = false;
        public readonly ClientProfile mfptClientProfileHelperAPI = null;
        private CalendarIntegrationManagerV10 mfptCalendarIntegrationManagerV10 = null;
         
        public DateTime? mdatAppInstantiationTimeStamp = null;
        private AnalyticsV10 mfptAnalyticsV10 = null;
        /// <summary>
        /// Public constants given as raw numbers; 180 seconds is three minutes.
        /// </summary>
        public const int cintDefaultNextSyncInSecondsFromNow = 180;
        public const int cintDaysToKeepErrorLogInPast = 7;
        public const int cintDaysToKeepGPSActivityInPast = 14;
        private string mstrQueuedPNRecordMDSchemaName = null;
        private string mstrQueuedPNRecordPrimaryKeyValue = null;
        
        /// <summary>
        /// True while at least one pause request is outstanding. The read happens under the same
        /// lock as RequestServerSyncPause and SleepIfServerSyncPauseRequested, so it sees their
        /// latest change to the counter.
        /// </summary>
        public bool ServerSyncPauseRequested
        {
            get
            {
                bool retval;
                lock(mobjServerSyncPauseLock)
                {
                    retval = mintServerSyncPauseRequestCounter > 0;
                }
                return retval;
            }
        }
        /// <summary>
        /// Main-thread-only switch for pausing background sync. Passing true adds a request and
        /// passing false removes one, never going below zero. For example, two true calls and one
        /// false call leave the counter at 1, so sync stays paused.
        /// </summary>
        public void RequestServerSyncPause(bool pblnRequestServerSyncPause)
        {
            // Enforces the main-thread rule by throwing MobileProException before the counter is
            // touched.
            if(!MainThread.IsMainThread)
            {
                throw new MobileProException("MobileProApp.RequestServerSyncPause() can only be called from the application's main thread.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
           
            lock(mobjServerSyncPauseLock)
            {
                if(pblnRequestServerSyncPause)
                {
                    mintServerSyncPauseRequestCounter++;
                    return;
                }

                //  Reasons we'd get here: 
                //  1)  if the thread that requested a pause terminated before the pause was ended.
                //  2)  if the pause has been waiting way too long
                //  3)  General programming err
                if(mintServerSyncPauseRequestCounter > 0)
                {
                    mintServerSyncPauseRequestCounter--;
                    return;
                }

                //  Should never get here
                ErrorLogger.LogError(ErrorSeverity.Error, "UI thread requested a server sync pause for too long. Server Sync has automatically resumed.", (StatusMessageType.ServerSync), null);
            }
        }
        /// <summary>
        /// Background threads call this to wait out a UI pause. It polls every 500 ms while a pause
        /// is requested and waits at most 10000 ms in total. For example, if the pause is released
        /// after 3 seconds, the loop sleeps six times (3000 ms) and returns. If the pause is held
        /// 10 seconds, the twentieth sleep reaches 10000, the counter is forced to zero and the
        /// loop ends.
        /// </summary>
        public void SleepIfServerSyncPauseRequested()
        {
            int intMilliSecondsSlept = 0;
            // The main thread is rejected because sleeping here would block the UI that must
            // release the pause.
            if (MainThread.IsMainThread)
            {
                throw new MobileProException("MobileProApp.SleepIfServerSyncPauseRequested() can only be called from the application's background threads", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            while (ServerSyncPauseRequested && intMilliSecondsSlept < 10000)
            {
                Thread.Sleep(500);
                intMilliSecondsSlept += 500;
                if (intMilliSecondsSlept >= 10000)
                {
                    // Clears every outstanding request, not just one, so later false calls from
                    // the UI land in the logging branch of RequestServerSyncPause.
                    lock (mobjServerSyncPauseLock)
                    {
                        mintServerSyncPauseRequestCounter = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Created through MobileProVersionFactory on first read and reused afterwards. The same
        /// lazy pattern is used by ErrorPage, ConfirmationPage, ActivityIndicatorPage,
        /// ToastControlV10, GPSTrackingV10 and AnalyticsV10, none of which take a lock.
        /// </summary>
        public CalendarIntegrationManagerV10 CalendarIntegrationManagerV10
        {
            get
            {
                if (mfptCalendarIntegrationManagerV10 == null)
                {
                    mfptCalendarIntegrationManagerV10 = MobileProVersionFactory.CreateVersionedObject<CalendarIntegrationManagerV10>();
                }
                return mfptCalendarIntegrationManagerV10;
            }
        }

        /// <summary>
        /// Path of the active SQLite database file. When it is null or empty, OpenSqliteConnection
        /// throws and HasActiveClientProfile returns false.
        /// </summary>
        public string RalrivelMobileProSqliteDBFileNameAndPath
        {
            get
            {
                return mstrRalrivelMobileProSqliteDBFileNameAndPath;
            }
            set
            {
                mstrRalrivelMobileProSqliteDBFileNameAndPath = value;
            }
        }
        public bool HasActiveClientProfile()
        {
            // The && short-circuits, so IsActiveClientProfile is only asked about a non-empty
            // path.
            return !String.IsNullOrEmpty(RalrivelMobileProSqliteDBFileNameAndPath) && mfptClientProfileHelperAPI.IsActiveClientProfile(RalrivelMobileProSqliteDBFileNameAndPath);
        }

        //  Convenience method that casts the versioned MProUserProfileModelV10 object as a MProUserProfileModelV15
        public MProUserProfileModelV15 MProUserProfileModelV15
        {
            // A direct cast: it throws InvalidCastException if the stored profile is not a V15 or
            // derived object, and it yields null when the field is null. The V16, V17 and V19
            // properties behave the same way.
            get
            {
                return (MProUserProfileModelV15)msqlMProUserProfileModelV10;
            }
        }
        //  Convenience method that casts the versioned MProUserProfileModelV10 object as a MProUserProfileModelV16
        public MProUserProfileModelV16 MProUserProfileModelV16
        {
            get
            {
                return (MProUserProfileModelV16)msqlMProUserProfileModelV10;
            }
        }

        /// <summary>
        /// Same cast pattern as the properties above, for V17.
        /// </summary>
        public MProUserProfileModelV17 MProUserProfileModelV17
        {
            get
            {
                return (MProUserProfileModelV17)msqlMProUserProfileModelV10;
            }
        }

        /// <summary>
        /// Same cast pattern, for V19.
        /// </summary>
        public MProUserProfileModelV19 MProUserProfileModelV19
        {
            get
            {
                return (MProUserProfileModelV19)msqlMProUserProfileModelV10;
            }
        }

        /// <summary>
        /// Classifies the calling thread. The main thread is checked first; then the current
        /// managed thread id is compared with each registered sync thread, under mobjServerSyncLock
        /// so registrations cannot change mid-check. A thread-pool task or any unregistered thread
        /// yields Unknown.
        /// </summary>
        public MOBILEPROTHREADTYPE CurrentMobileProThread
        {
            get
            {
                var retval = MOBILEPROTHREADTYPE.Unknown;

                lock(mobjServerSyncLock)
                {
                    if (MainThread.IsMainThread)
                    {
                        retval = MOBILEPROTHREADTYPE.UIMainThread;
                    }
                    else if(msysServerSyncThread != null && Environment.CurrentManagedThreadId == msysServerSyncThread.ManagedThreadId)
                    {
                        retval = MOBILEPROTHREADTYPE.ServerSync;
                    }
                    else if (msysAttachmentSyncThread != null && Environment.CurrentManagedThreadId == msysAttachmentSyncThread.ManagedThreadId)
                    {
                        retval = MOBILEPROTHREADTYPE.AttachmentSync;
                    }
                    else if (msysLookupServerSyncThread != null && Environment.CurrentManagedThreadId == msysLookupServerSyncThread.ManagedThreadId)
                    {
                        retval = MOBILEPROTHREADTYPE.LookupServerSync;
                    }
                    else if(msysServerSchemaAndMetaDataSyncThread != null && Environment.CurrentManagedThreadId == msysServerSchemaAndMetaDataSyncThread.ManagedThreadId)
                    {
                        retval = MOBILEPROTHREADTYPE.ServerSchemaAndMetaDataSync;
                    }
                    else if(msysInitialExtendedSyncThread != null && Environment.CurrentManagedThreadId == msysInitialExtendedSyncThread.ManagedThreadId)
                    {
                        retval = MOBILEPROTHREADTYPE.InitialExtendedSync;
                    }
                
                }

                return retval;
            }
        }
        //  All MobileDBSchema related metadata is cached in mdicCachedMobileDBSchemaModelV10s and
        //  mdicCachedMobileDBSchemaColumnModelV10Lists until ClearCachedMobileDBSchemaMetadata() is called.
        //  If we need to retrieve a metadata record that is not currently in cache, we store the fetched
        //  metadata in the cache so it is available for future calls.
        //  To keep the caches in sync we lock on mobjMobileDBSchemaSyncLock.
        public void ClearCachedMobileDBSchemaMetadata()
        {
            //  See comment above about locking since we're clearing the caches out.
            lock (Instance.mobjMobileDBSchemaSyncLock)
            {
                // Both caches are cleared inside one lock, so no reader can see one cleared and
                // the other still full. The next Get call refetches from the database and refills
                // the cache.
                mdicCachedMobileDBSchemaModelV10s.Clear();
                mdicCachedMobileDBSchemaColumnModelV10Lists.Clear();
            }
        }

        /// <summary>
        /// Enabling or disabling server sync only acts when the value actually changes, so setting
        /// the current value again does nothing.
        /// </summary>
        public bool ServerSyncEnabled
        {
            get
            {
                return mblnServerSyncEnabled;
            }
            set
            {
                if (ServerSyncEnabled != value)
                {
                    mblnServerSyncEnabled = value;
                    if (value)
                    {
                        // This opens a database connection, so it throws if no database path is
                        // set. A frequency of zero or less leaves sync enabled but schedules
                        // nothing.
                        if (FetchApplicationSettingValueInt("MobilePro.BackgroundSyncFrequencyMinutes") > 0)
                            ScheduleRalrivelServerSync(SERVERDATASYNCTYPE.ScheduledBackgroundSync);
                    }
                    else
                    {
                        // Disabling sync stops any running background sync work right away.
                        CancelOrKillBackgroundSyncThreads();
                    }
                }
            }
        }
        /// <summary>
        /// Read-through cache of schema records keyed by table name. The lock is held during the
        /// database fetch, so concurrent misses for the same name fetch once and later callers hit
        /// the cache. A connection is used only on a miss: the caller's if passed, otherwise one
        /// opened here and disposed in the finally block.
        /// </summary>
        public MobileDBSchemaModelV10 GetMobileDBSchemaModelV10(string pstrMobileDbSchemaTableName, MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            var sqlMobileProSqliteConnection = (MobileProSqliteConnection.MobileProSqliteConnectionV10)null;
            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = null;
            
            try
            {
                
                lock (mobjMobileDBSchemaSyncLock)
                {
                    if (!mdicCachedMobileDBSchemaModelV10s.ContainsKey(pstrMobileDbSchemaTableName))
                    {
                        // Opened only on a cache miss; on a hit the local stays null.
                        sqlMobileProSqliteConnection = (psqlMobileProSqliteConnectionV10 == null) ? OpenSqliteConnection() : psqlMobileProSqliteConnectionV10;
                        var sqlMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
                        
                        sqlMobileDBSchemaModelV10 = sqlMobileDBSchemaStoreV10.Fetch(sqlMobileProSqliteConnection, pstrMobileDbSchemaTableName);
                        if (sqlMobileDBSchemaModelV10 != null)
                        {
                            mdicCachedMobileDBSchemaModelV10s.Add(pstrMobileDbSchemaTableName, sqlMobileDBSchemaModelV10);
                        }
                        else
                        {
                            // A missing record is not cached, so the next call queries the
                            // database again. This exception is caught below and wrapped, so the
                            // caller sees an error-retrieving exception whose inner exception is
                            // the not-found one.
                            throw new MobileProException("MobileDBSchema record with name '" + pstrMobileDbSchemaTableName + "' not found.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                        }

                    }
                    // Both the hit path and the freshly filled miss path return the cached
                    // instance.
                    sqlMobileDBSchemaModelV10 = mdicCachedMobileDBSchemaModelV10s[pstrMobileDbSchemaTableName];
                }
                
            }
            catch(Exception ex)
            {
                // Wraps every failure, including OpenSqliteConnection throwing when the database
                // path is blank.
                throw new MobileProException("Error retrieving MobileDBSchema record with name '" + pstrMobileDbSchemaTableName + "'", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                // Disposes only a connection this method owns; a caller-supplied connection stays
                // open for the caller.
                if(psqlMobileProSqliteConnectionV10 == null)
                    MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
            }
            return sqlMobileDBSchemaModelV10;

        }
        public MobileDBSchemaColumnModelV10 GetMobileDBSchemaColumnModelV10(string pstrMobileDbSchemaTableName, string pstrColumnName)
        {
            // Always uses the method's own connection by passing null. The column-name match
            // ignores case, and List.Find returns null when no column matches.
            return GetMobileDBSchemaColumnModelV10List(pstrMobileDbSchemaTableName, null).Find(new Predicate<MobileDBSchemaColumnModelV10>(lsqlMobileDBSchemaColumnModelV10 => { return lsqlMobileDBSchemaColumnModelV10.mstrColumnName.Equals(pstrColumnName, StringComparison.OrdinalIgnoreCase); }));
        }
        /// <summary>
        /// Same locking, caching and connection ownership as GetMobileDBSchemaModelV10, but for a
        /// table's column list. The list returned is the cached instance itself, so any change a
        /// caller makes to it also changes what later callers receive.
        /// </summary>
        public List<MobileDBSchemaColumnModelV10> GetMobileDBSchemaColumnModelV10List(string pstrMobileDbSchemaTableName, MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            var sqlMobileProSqliteConnection = (MobileProSqliteConnection.MobileProSqliteConnectionV10)null;
            List<MobileDBSchemaColumnModelV10> sqlMobileDBSchemaColumnModelV10List = null;
           
            try
            {
                
                lock (mobjMobileDBSchemaSyncLock)
                {
                    if (!mdicCachedMobileDBSchemaColumnModelV10Lists.ContainsKey(pstrMobileDbSchemaTableName))
                    {
                        sqlMobileProSqliteConnection = (psqlMobileProSqliteConnectionV10 == null) ? OpenSqliteConnection() : psqlMobileProSqliteConnectionV10;
                        var sqlMobileDBSchemaColumnStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnStoreV10>();
                        sqlMobileDBSchemaColumnModelV10List = sqlMobileDBSchemaColumnStoreV10.FetchByMobileDBSchemaName(sqlMobileProSqliteConnection, pstrMobileDbSchemaTableName);
                        if (sqlMobileDBSchemaColumnModelV10List != null)
                        {
                            mdicCachedMobileDBSchemaColumnModelV10Lists.Add(pstrMobileDbSchemaTableName, sqlMobileDBSchemaColumnModelV10List);
                        }
                        else
                        {
                            // A null list is not cached, so the lookup is retried on the next
                            // call.
                            throw new MobileProException("MobileDBSchemaColumns list for table '" + pstrMobileDbSchemaTableName + "' not found.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                        }
                    }
                    sqlMobileDBSchemaColumnModelV10List = mdicCachedMobileDBSchemaColumnModelV10Lists[pstrMobileDbSchemaTableName];
                }
                
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error retrieving MobileDBSchemaColumns list metadata for table '" + pstrMobileDbSchemaTableName + "'", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                // Disposes only a self-opened connection, matching the single-record lookup.
                if(psqlMobileProSqliteConnectionV10 == null)
                    MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnection);
            }
            return sqlMobileDBSchemaColumnModelV10List;
            
        }
      
        //  Static Application
        public static MobileProApp Instance { set; get; }


        /// <summary>
        /// Read-only view of the flag that StartUIEvent sets and EndUIEvent clears.
        /// </summary>
        public bool UIEventInProgress
        {
            get
            {
                return mblnUIEventInProgress;
            }
        }
        /// <summary>
        /// Lets only one UI action run at a time. It returns true and sets the in-progress flag
        /// when no event is running; a caller that gets true must later call EndUIEvent. While an
        /// event runs it returns false, and only the first rejected call shows a brief "Working..."
        /// indicator.
        /// </summary>
        public bool StartUIEvent()
        {
            var retval = false;
            try
            {
                retval = !mblnUIEventInProgress;
                if (retval)
                {
                    mblnUIEventInProgress = true;
                }
                else if (!mblnUIEventBusyIndicated)
                {
                    // Set before the popup check, so once a rejection has been handled no further
                    // indicators appear until this flag is cleared.
                    mblnUIEventBusyIndicated = true;

                    // With a popup open no indicator is shown, and the busy flag stays true until
                    // EndUIEvent clears it.
                    if (!PopupNavigation.Instance.PopupStack.Any())
                    {
                        ActivityIndicatorPage.EnqueuePageIsBusy("Working...");
                        
                        // Fire-and-forget task: after one second it removes the indicator and
                        // clears the busy flag from a thread-pool thread, so the next rejected
                        // call can show it again.
                        _ = Task.Run(async () =>
                        {
                            await Task.Delay(1000);
                            await ActivityIndicatorPage.DequeuePageIsBusy(true);
                            mblnUIEventBusyIndicated = false;
                        });
                    }
                }
            }
            catch (Exception ex)
            {            
                throw new MobileProException("Error attempting to start UI Event", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            return retval;
        }
        /// <summary>
        /// Removes the busy indicator if it is still flagged, then frees the UI event slot so the
        /// next StartUIEvent returns true.
        /// </summary>
        public void EndUIEvent()
        {
            if(mblnUIEventBusyIndicated)
            {
                mblnUIEventBusyIndicated = false;
                ActivityIndicatorPage.DequeuePageIsBusy(false);
            }            
            mblnUIEventInProgress = false;
        }

        //  Every MOBILE Pro app page should be based upon the MobileProBasePage.  These helpers return the
        //  MainPage typed accordingly, or null when it is not of that type.
        public IMobileProBasePageV10 MainMobileProBasePage
        {
            get
            {
                // Returns null when MainPage is not a MobileProBasePage, so callers must
                // null-check the result.
                if (!(MainPage is IMobileProBasePageV10))
                    return null;

                return (IMobileProBasePageV10)MainPage;
            }
        }

        public MainPageV10 MobileProMainPageV10
        {
            get
            {
                if(!(MainPage is MainPageV10))
                {
                    return null;
                }
                return (MainPageV10)MainPage;
            }
        }

        /// <summary>
        /// Returns null when MainPage is not a MainPageV10; otherwise it delegates to that page.
        /// </summary>
        public CenterPageV10 GetCurrentCenterPage()
        {
            CenterPageV10 sqlCenterPageV10 = null;
            if (MobileProMainPageV10 != null)
            {
                sqlCenterPageV10 = MobileProMainPageV10.GetCurrentCenterPage();
            }
            return sqlCenterPageV10;
        }
        //  The Threading code is really simple, but access to the supporting vars must be locked since they're accessed
        //  from different threads.  We don't need to expose any of the Thread object methods publically, and if they were used
        //  unadvisedly, or the MobileProApp was brought into a memory corrupt state, it could fail.
        public Thread ServerSyncThread
        {
            get
            {
                lock (mobjServerSyncLock)
                {
                    return msysServerSyncThread;
                }
            }
            // Refuses to replace one registered thread with another. Setting null clears the
            // registration and the in-progress flag together. For example, with thread A
            // registered, setting B throws; setting null and then B succeeds.
            set
            {
                lock (mobjServerSyncLock)
                {
                    if (msysServerSyncThread != null && value != null)
                    {
                        throw (new Exception("Error attempting to set a new MobileProApp.ServerSyncThread while a server sync is in progress."));
                    }
                    mblnServerSyncThreadInProgress = (value != null);
                    msysServerSyncThread = value;
                }
            }
        }
        /// <summary>
        /// Flag setter that works independently of the thread reference, under the same lock.
        /// </summary>
        public bool ServerSyncThreadInProgress { 
            get
            {
                lock(mobjServerSyncLock)
                {
                    return mblnServerSyncThreadInProgress;
                }
            }
            set
            {
                lock(mobjServerSyncLock)
                {
                    mblnServerSyncThreadInProgress = value;
                }
            }
        }
        public Thread ServerSchemaAndMetaDataSyncThread
        {
            get
            {
                lock (mobjServerSyncLock)
                {
                    return msysServerSchemaAndMetaDataSyncThread;
                }
            }
            // This thread has no separate in-progress flag; a non-null reference is the only
            // signal that a schema sync is registered.
            set
            {
               lock (mobjServerSyncLock)
               {
                    if (msysServerSchemaAndMetaDataSyncThread != null && value != null)
                    {
                        throw (new Exception("Error attempting to set a new MobileProApp.ServerSchemaAndMetaDataSync while a ServerSchemaAndMetaData sync is in progress."));
                    }
                    msysServerSchemaAndMetaDataSyncThread = value;
                }
            }
        }
        public bool IsTransactionalServerSyncInProgress()
        {
           // True when the main sync flag is set or a schema and metadata thread is registered.
           return ServerSyncThreadInProgress || (ServerSchemaAndMetaDataSyncThread != null);
        }

       
        public bool IsLookupServerSyncInProgress()
        {
            // Checks the thread reference rather than the in-progress flag, so a flag changed on
            // its own through the setter does not affect the result.
            return LookupServerSyncThread != null;
        }
        public bool IsInitialExtendedServerSyncInProgress()
        {
            return InitialExtendedSyncThread != null;
        }

        public bool IsAttachmentServerSyncInProgress()
        {
            // Like the two checks above, this is based on the registered thread reference, not the
            // flag.
            return AttachmentServerSyncThread != null;
        }

        public Thread LookupServerSyncThread
        {
            // Reads the volatile field directly, without taking mobjServerSyncLock.
            get
            {
                return msysLookupServerSyncThread;
            }
            // Same one-at-a-time registration rule as ServerSyncThread, and the flag follows the
            // reference.
            set
            {
                lock (mobjServerSyncLock)
                {
                    if (msysLookupServerSyncThread != null && value != null)
                    {
                        throw (new Exception("Error attempting to set a new MobileProApp.LookupServerSyncThread while a LookupServerSync is in progress."));
                    }
                    mblnLookupServerSyncThreadInProgress = (value != null);
                    msysLookupServerSyncThread = value;
                }
            }
        }
        public bool LookupServerSyncThreadInProgress
        {
            get
            {
                lock (mobjServerSyncLock)
                {
                    return mblnLookupServerSyncThreadInProgress;
                }
            }
            set
            {
                lock (mobjServerSyncLock)
                {
                    mblnLookupServerSyncThreadInProgress = value;
                }
            }
        }

        public Thread InitialExtendedSyncThread
        {
            get
            {
                return msysInitialExtendedSyncThread;
            }
            // Same registration rule: a non-null value is refused while another thread is
            // registered.
            set
            {
                lock (mobjServerSyncLock)
                {
                    if (msysInitialExtendedSyncThread != null && value != null)
                    {
                        throw (new Exception("Error attempting to set a new MobileProApp.InitialExtendedSyncThread while a InitialExtendedSync is in progress."));
                    }
                    mblnInitialExtendedSyncThreadInProgress = (value != null);
                    msysInitialExtendedSyncThread = value;
                }
            }
        }
        public bool InitialExtendedSyncThreadInProgress
        {
            get
            {
                lock (mobjServerSyncLock)
                {
                    return mblnInitialExtendedSyncThreadInProgress;
                }
            }
            set
            {
                lock (mobjServerSyncLock)
                {
                    mblnInitialExtendedSyncThreadInProgress = value;
                }
            }
        }

        public Thread AttachmentServerSyncThread
        {
            get
            {
                return msysAttachmentSyncThread;
            }
            // Same registration rule for attachment sync; assigning null frees the slot.
            set
            {
                lock (mobjServerSyncLock)
                {
                    if (msysAttachmentSyncThread != null && value != null)
                    {
                        throw (new Exception("Error attempting to set a new MobileProApp.AttachmentSyncThread while a Attachment is in progress."));
                    }
                    mblnAttachmentSyncThreadInProgress = (value != null);
                    msysAttachmentSyncThread = value;
                }
            }
        }
        /// <summary>
        /// Independent flag setter under the lock, like the other in-progress flags.
        /// </summary>
        public bool AttachmentServerSyncThreadInProgress
        {
            get
            {
                lock (mobjServerSyncLock)
                {
                    return mblnAttachmentSyncThreadInProgress;
                }
            }
            set
            {
                lock (mobjServerSyncLock)
                {
                    mblnAttachmentSyncThreadInProgress = value;
                }
            }
        }

        /// <summary>
        /// Error page shared across the app, created on first use.
        /// </summary>
        public ErrorPageV10 ErrorPage
        {
            get
            {
                if (mfptErrorPage == null)
                {
                    mfptErrorPage = MobileProVersionFactory.CreateVersionedObject<ErrorPageV10>();
                }
                return mfptErrorPage;
            }
        }
        public ConfirmationPageV10 ConfirmationPage
        {
            get
            {
                if (mfptConfirmationPage == null)
                {
                    mfptConfirmationPage = MobileProVersionFactory.CreateVersionedObject<ConfirmationPageV10>();
                }
                return mfptConfirmationPage;
            }
        }

        public ActivityIndicatorPageV10 ActivityIndicatorPage
        {
            get
            {
                if (mfptActivityIndicatorPage == null)
                {
                    mfptActivityIndicatorPage = MobileProVersionFactory.CreateVersionedObject<ActivityIndicatorPageV10>();
                }
                return mfptActivityIndicatorPage;
            }
        }
        public ToastControlV10 ToastControlV10 
        {
            get
            {
                if (macrToastControlV10 == null)
                {
                    macrToastControlV10 = MobileProVersionFactory.CreateVersionedObject<ToastControlV10>();
                }
                return macrToastControlV10;
            }
        }

        public GPSTrackingV10 GPSTrackingV10
        {
            get
            {
                if (mfptGPSTrackingV10 == null)
                {
                    mfptGPSTrackingV10 = MobileProVersionFactory.CreateVersionedObject<GPSTrackingV10>();
                }
                return mfptGPSTrackingV10;
            }
        }

        public AnalyticsV10 AnalyticsV10
        {
            get
            {
                if(mfptAnalyticsV10 == null)
                {
                    mfptAnalyticsV10 = MobileProVersionFactory.CreateVersionedObject<AnalyticsV10>();
                }
                return mfptAnalyticsV10;
            }
        }

        /// <summary>
        /// When the plugin holds no token yet, registration is requested first. The token is then
        /// read again, so the returned value is whatever the plugin holds at that moment.
        /// </summary>
        public string PushNotificationToken
        {
            get
            {
                if (string.IsNullOrEmpty(CrossFirebasePushNotification.Current.Token))
                {
                    CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                }

                return CrossFirebasePushNotification.Current.Token;
            }
        }

        /// <summary>
        /// Checks storage write permission and asks the user once if it is not granted. If it is
        /// still denied, an alert is shown and false is returned, so callers must stop when they
        /// get false.
        /// </summary>
        private async Task<bool> CheckStoragePermission()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.StorageWrite>();
                if (status != PermissionStatus.Granted)
                {
                    await MainPage.DisplayAlert("Error", "The App can not work without storage access. Please reopen the app to get prompted again or go to the settings screen and provide storage permission.", "OK");
                    return false;
                }
            }          
            return true;
        }

        /// <summary>
        /// Opens a new connection on the active database and starts a ReadCommitted transaction.
        /// The caller owns the returned object and is responsible for finishing and releasing it.
        /// </summary>
        public MobileProSqliteTransaction.MobileProSqliteTransactionV10 BeginSqliteTransaction()
        {
            MobileProSqliteTransaction.MobileProSqliteTransactionV10 retval = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteTransaction.MobileProSqliteTransactionV10>();
            retval.Open(RalrivelMobileProSqliteDBFileNameAndPath, false);
            retval.BeginSqliteTransaction(IsolationLevel.ReadCommitted);

            return retval;
        }
        /// <summary>
        /// Throws when no database path is set. Otherwise it returns a newly opened connection that
        /// the caller must dispose, as the using blocks below do.
        /// </summary>
        public MobileProSqliteConnection.MobileProSqliteConnectionV10 OpenSqliteConnection()
        {
            if (String.IsNullOrEmpty(RalrivelMobileProSqliteDBFileNameAndPath))
            {
                throw new MobileProException("Cannot OpenSqliteConnection() because the mstrRalrivelMobileProSqliteDBFileNameAndPath is blank",
                                             StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            MobileProSqliteConnection.MobileProSqliteConnectionV10 retval = MobileProVersionFactory.CreateVersionedObject<MobileProSqliteConnection.MobileProSqliteConnectionV10>();
            retval.Open(RalrivelMobileProSqliteDBFileNameAndPath, false);

            return retval;
        }

     

        /// <summary>
        /// Returns pstrDefaultValue without touching the database while the server config is
        /// missing or its version is uninitialized. Otherwise it returns the stored value when the
        /// key exists and the default when it does not. For example, with the config still null,
        /// any key yields the default.
        /// </summary>
        public string FetchApplicationSettingValue(string pstrSettingKey, string pstrDefaultValue,
                                                   MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            var sqlMProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
            string strRetVal = pstrDefaultValue;
            var sqlMobileProSqliteConnectionV10 = (MobileProSqliteConnection.MobileProSqliteConnectionV10)null;
            
            if((msqlRalrivelServerConfigModel != null) &&
               (msqlRalrivelServerConfigModel.ActiveMobileProVersion > MobileProVersion.UNINITIALIZED))
            {
                try
                {
                    // Borrows the caller's connection if one was given, otherwise opens one that
                    // the finally block disposes. Exceptions are not caught here and reach the
                    // caller.
                    sqlMobileProSqliteConnectionV10 = (psqlMobileProSqliteConnectionV10 == null) ? OpenSqliteConnection() : psqlMobileProSqliteConnectionV10;
                    if (sqlMProApplicationSettingStoreV10.ApplicationSettingExists(sqlMobileProSqliteConnectionV10, pstrSettingKey))
                    {
                        strRetVal = sqlMProApplicationSettingStoreV10.FetchApplicationSettingValue(sqlMobileProSqliteConnectionV10, pstrSettingKey);
                    }
                }
                finally
                {
                    if(psqlMobileProSqliteConnectionV10 == null)
                        MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                }
            }
            return strRetVal;
        }
        /// <summary>
        /// Always opens its own connection, so it throws if no database path is set. It has no
        /// default and no config check; the result comes entirely from the settings store.
        /// </summary>
        public bool FetchApplicationSettingValueBoolean(string pstrSettingKey)
        {
            var sqlMProApplicationSettingStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
            bool blnRetVal = false;
            
            using(var sqlMobileProSqliteConnectionV10 = OpenSqliteConnection())
            {
                blnRetVal = sqlMProApplicationSettingStoreV10.FetchApplicationSettingValueBoolean(sqlMobileProSqliteConnectionV10, pstrSettingKey);
            }
            return blnRetVal;
        }
        /// <summary>
        /// Same pattern as the Boolean lookup. ServerSyncEnabled uses it to read the background
        /// sync frequency.
        /// </summary>
        public int FetchApplicationSettingValueInt(string pstrSettingKey)
        {
            var sqlMProApplicationSettingStore = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
            int intRetVal = 0;
            
            using (var sqlMobileProSqliteConnectionV10 = OpenSqliteConnection())
            {
                intRetVal = sqlMProApplicationSettingStore.FetchApplicationSettingValueInt(sqlMobileProSqliteConnectionV10, pstrSettingKey);
            }
            return intRetVal;
        }

    }
}
