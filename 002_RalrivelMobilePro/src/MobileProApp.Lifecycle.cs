/*
 * Holds app-wide shared state for the partial application class (sync locks, schema caches, a
 * key-mapping table, sync timing fields and a client profile counter), runs launch and resume
 * work, and routes MessagingCenter messages to handler methods of the class. The constructor
 * stamps an instantiation time and publishes the instance statically before registering
 * subscriptions. Each subscription captures that stamp and unsubscribes itself once a newer
 * instance has replaced it. Most handlers hop to the main thread and pass through a one-slot
 * semaphore so their state changes run one after another. OnStart shows a loading page, wires push
 * notification events, checks storage permission, runs startup and then clears temporary
 * attachments.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ClientProfile;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Dependencies;
using Ralrivel.MobilePro.Utilities.GPSTracking;
using System.IO;
using Ralrivel.MobilePro.Utilities.Analytics;
using Acr.UserDialogs;
using Plugin.FirebasePushNotification;

namespace Ralrivel.MobilePro
{
    public partial class MobileProApp : Application
    {
        private string mstrRalrivelMobileProSqliteDBFileNameAndPath = string.Empty;

        /// <summary>
        /// Public and readonly so other classes lock on this same object; a lock only works if
        /// every caller sees the same reference, which readonly guarantees.
        /// </summary>
        public readonly object mobjServerSyncLock = new object();

        /// <summary>
        /// Paired by name with mdicPrimaryKeySwappedMapping below; the dictionary is not
        /// thread-safe on its own.
        /// </summary>
        public readonly object mobjPrimaryKeySwappedMappingLock = new object();
        /// <summary>
        /// Keys compare ordinally and ignore case, so "Abc" and "ABC" address the same entry; a
        /// duplicate key in that sense would throw on Add.
        /// </summary>
        public Dictionary<string, object> mdicPrimaryKeySwappedMapping =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public readonly object mobjServerSyncPauseLock = new object();

        public Utilities.SyncSummaryLog.SyncSummaryLogV10 mfptSyncSummaryLogV10 =
            new Utilities.SyncSummaryLog.SyncSummaryLogV10();

        /// <summary>
        /// DateTime.MinValue is earlier than any real time, so a "now is at or past this value"
        /// check passes until a real time is stored here.
        /// </summary>
        public DateTime mdatNextServerSyncDateTime = DateTime.MinValue;
        /// <summary>
        /// Volatile so a thread reading this field sees the most recently assigned token source,
        /// not a stale reference.
        /// </summary>
        public volatile CancellationTokenSource msysCancellationTokenSource = new CancellationTokenSource();

        #region Switch to disable (false) and enable (true) ServerSync processing
        
        bool mblnServerSyncEnabled = true;

        #endregion
        
        /// <summary>
        /// Lock object for the two schema caches below.
        /// </summary>
        public readonly object mobjMobileDBSchemaSyncLock = new object();

        /// <summary>
        /// Readonly fixes the dictionary reference only; entries can still be added and removed.
        /// Keys ignore case, like the mapping table above.
        /// </summary>
        public readonly Dictionary<string, MobileDBSchemaModelV10> mdicCachedMobileDBSchemaModelV10s =
            new Dictionary<string, MobileDBSchemaModelV10>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// Same case-insensitive keying as the schema cache above, holding a column list per key.
        /// </summary>
        public readonly Dictionary<string, List<MobileDBSchemaColumnModelV10>> mdicCachedMobileDBSchemaColumnModelV10Lists =
            new Dictionary<string, List<MobileDBSchemaColumnModelV10>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 
        /// This is to provide an easy validation in multi-threaded situations using the SyncUploadQueue table to ensure
        ///  that we are always interacting with a logged in user with a specific queued request in the SyncUploadQueue
        /// 
        /// </summary>
        public volatile int mintActiveClientProfileCounter =
            1;

        /// <summary>
        /// One at a time: serializes the MessagingCenter handlers that change app state.
        /// </summary>
        private readonly SemaphoreSlim msysSerializeMessageCentreSemaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Steps run in a fixed order: the subscription registration reads
        /// MobileProApp.Instance.mdatAppInstantiationTimeStamp, so both the timestamp and the
        /// static Instance must be set before it is called.
        /// </summary>
        public MobileProApp()
        {
            InitializeComponent();
            
            this.mfptClientProfileHelperAPI = new Utilities.ClientProfile.ClientProfile();
            
            // Identifies this instance; every subscription compares its captured copy with the
            // current instance's value to detect replacement.
            this.mdatAppInstantiationTimeStamp = DateTime.Now;
            
            MobileProApp.Instance = this;

            this.RegisterMessageCenterSubscriptionsOnStart();

            // Platform code is reached through DependencyService; ReceiveMemoryWarning is passed
            // as the callback for low-memory events.
            DependencyService.Get<IUtilities>()
                .RegisterLowMemoryEventHandler(this.ReceiveMemoryWarning);

            // The local notification manager is initialized only on Android; other platforms skip
            // it.
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<ILocalNotificationManager>().Initialize();
            }
        }

        /// <summary>
        /// Async void, so exceptions from the awaited calls are not returned to a caller but raised
        /// on the synchronization context.
        /// </summary>
        protected override async void OnStart()
        {
            // A loading page is shown first so the screen is not empty while permission and
            // startup run; the else branch below casts MainPage to LoadingPage and depends on
            // this.
            this.SetMainPage(new LoadingPage());

            // Each handler is removed before it is added, which keeps a single copy attached even
            // if OnStart runs more than once on this instance.
            CrossFirebasePushNotification.Current.OnTokenRefresh -= this.PushNotification_OnTokenRefresh;
            CrossFirebasePushNotification.Current.OnTokenRefresh += this.PushNotification_OnTokenRefresh;
            CrossFirebasePushNotification.Current.OnNotificationOpened -= this.PushNotification_OnNotificationOpened;
            CrossFirebasePushNotification.Current.OnNotificationOpened += this.PushNotification_OnNotificationOpened;
            CrossFirebasePushNotification.Current.OnNotificationReceived -= this.PushNotification_OnNotificationReceived;
            CrossFirebasePushNotification.Current.OnNotificationReceived += this.PushNotification_OnNotificationReceived;

            // Startup runs only when storage permission is granted; otherwise the loading page
            // shows a message and nothing else happens.
            if (await this.CheckStoragePermission())
            {
                // Startup runs on the main thread and is awaited, so the file cleanup below starts
                // only after startup has finished.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    Utilities.ErrorLogger.LogTraceEnterMethod();

                    await this.ApplicationStartup();
                });
                // The temporary folder path comes from the client profile helper, so the cleanup
                // runs only when a profile is active.
                if(HasActiveClientProfile())
                {
                    // Clear all temporary files in the temp folder to clear files causing an error before next synchronization run
                    foreach(string strFilePath in Directory.EnumerateFiles(Instance.mfptClientProfileHelperAPI.GetTemporaryAttachmentsFolderPath()))
                    {
                        // Every file in the folder is deleted, not just files from a failed run;
                        // subfolders are not enumerated.
                        File.Delete(strFilePath);
                    }
                 }
            }
            else
            {
               ((LoadingPage)this.MainPage).SetLoadingStatusLabel("The App can not work without storage access. Please reopen the app to get prompted again or go to the settings screen and provide storage permission.");
            }
        }

        /// <summary>
        /// Waits 300 ms, then does housekeeping only if a client profile is active.
        /// </summary>
        protected override async void OnResume()
        {
            await Task.Delay(300);

            if (this.HasActiveClientProfile())
            {
                // Any exception from either deletion is logged with the Sqlite status type rather
                // than rethrown, so it cannot escape this async void method.
                try
                {
                    Utilities.ErrorLogger.LogTrace("OnResume Triggered");

                    // Delete older error logs
                    Utilities.ErrorLogger.DeleteErrorLogs(cintDaysToKeepErrorLogInPast);

                    // Delete older GPS Activities
                    GPSTrackingV10.DeleteGPSActivities(cintDaysToKeepGPSActivityInPast);
                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError(
                        ErrorSeverity.Error,
                        "Error trying to run OnResume routine.",
                        ex,
                        StatusMessageType.Sqlite);
                }
            }
        }

        /// <summary>
        /// The token is always written to the console, but goes to the error log at Info severity
        /// only while a client profile is active.
        /// </summary>
        private void PushNotification_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            Console.WriteLine("TOKEN: " + e.Token);

            if (HasActiveClientProfile())
            {
                ErrorLogger.LogError(
                    ErrorSeverity.Info,
                    $"Push Notification Token Refresh",
                    e.Token,
                    StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// A null or empty URL is ignored, as is any URL arriving before the tabbed page exists;
        /// such a URL is dropped, not kept for later.
        /// </summary>
        void CustomURLSchemeInvoked(string strURL)
        {
            if (string.IsNullOrEmpty(strURL))
                return;

            if (this.MobileProMainPageV10.mxamMainDetailTabbedPageV10 == null)
                return;

            this.MobileProMainPageV10.mxamMainDetailTabbedPageV10.HandleCustomURLSchemeInvoked(strURL);
        }

        /// <summary>
        /// Every subscription captures this instance's timestamp once. When a message arrives, a
        /// different current value means a newer instance has replaced this one. For example,
        /// instance A stamped 10:00 and a later instance B stamped 10:05 both receive a message.
        /// A's handler sees 10:00 differ from 10:05 and unsubscribes itself, while B's handler
        /// proceeds.
        /// </summary>
        private void RegisterMessageCenterSubscriptionsOnStart()
        {
            var appInstantiationTimestamp = MobileProApp.Instance.mdatAppInstantiationTimeStamp;
            
            // This handler runs on the sender's thread with no main-thread hop and no semaphore,
            // unlike most handlers below.
            MessagingCenter.Subscribe<object, string>(
                this,
                "MOBILEPROAPP_MESSAGE__MOBILEPROAPP_MESSAGE__CUSTOMURLINVOKED",
                (sender, pstrURL) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    this.CustomURLSchemeInvoked(pstrURL);
                }
                else
                {
                    MessagingCenter.Unsubscribe<object, string>(
                        this,
                        "MOBILEPROAPP_MESSAGE__MOBILEPROAPP_MESSAGE__CUSTOMURLINVOKED");
                }
            });
            
            MessagingCenter.Subscribe<object, LoginPageLoginResult>(
                this,
                "LOGINPAGE_MESSAGE__LOGGEDIN",
                (sender, pfptLoginPageLoginResult) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    // Handlers that change state use the same pattern: marshal to the main thread,
                    // wait for the one-slot semaphore, run the handler, then release.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // WaitAsync yields instead of blocking the main thread while another
                        // handler holds the semaphore.
                        await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();

                        this.OnLOGINPAGE_MESSAGE_LOGGEDIN(
                            pfptLoginPageLoginResult);

                        msysSerializeMessageCentreSemaphoreSlim.Release();
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<object, LoginPageLoginResult>(
                        this,
                        "LOGINPAGE_MESSAGE__LOGGEDIN");
                }
            });

            MessagingCenter.Subscribe<ServerSyncManagerV10, Core.ServerSyncManager.SERVERSYNCTYPE>(
                this,
                "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCSTARTED",
                (sender, penmSERVERSYNCTYPE) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();

                        this.OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_SERVERSYNCSTARTED(
                            penmSERVERSYNCTYPE);

                        msysSerializeMessageCentreSemaphoreSlim.Release();
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<ServerSyncManagerV10, Core.ServerSyncManager.SERVERSYNCTYPE>(
                        this,
                        "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCSTARTED");
                }
            });

            MessagingCenter.Subscribe<ServerSyncManagerV10, RalrivelServerAuthenticateUserResultV10>(
                this,
                "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCUSERNOTIFICATIONREQUIRED",
                (sender, pfptRalrivelServerLoginResult) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();

                        this.OnSYNCSTATUS_SERVERSYNCUSERNOTIFICATIONREQUIRED(
                            pfptRalrivelServerLoginResult);

                        msysSerializeMessageCentreSemaphoreSlim.Release();
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<ServerSyncManagerV10, RalrivelServerAuthenticateUserResultV10>(
                        this,
                        "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCUSERNOTIFICATIONREQUIRED");
                }
            });
            
            MessagingCenter.Subscribe<ServerSyncManagerV10, Core.ServerSyncManager.ServerSyncCompleted>(
                this,
                "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED",
                (sender, pfptServerSyncCompleted) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();

                        this.OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_SERVERSYNCCOMPLETED(
                            pfptServerSyncCompleted);

                        msysSerializeMessageCentreSemaphoreSlim.Release();
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<ServerSyncManagerV10, Core.ServerSyncManager.ServerSyncCompleted>(
                        this,
                        "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED");
                }
            });
            
            MessagingCenter.Subscribe<ServerSyncManagerV10, Core.ServerSyncManager.ServerSyncEvent>(
                this,
                "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCEVENT",
                (sender, pfptServerSyncEvent) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    // The sync event handler skips the semaphore, so it can run while a serialized
                    // handler is still in progress.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_SERVERSYNCEVENT(
                            pfptServerSyncEvent);
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<ServerSyncManagerV10, Core.ServerSyncManager.ServerSyncEvent>(
                        this,
                        "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCEVENT");
                }
            });
            
            MessagingCenter.Subscribe<object>(
                this,
                "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_LOADMOBILEAPPLICATIONVERSIONEDMAINPAGE",
                (sender) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();

                        this.LoadMobileApplicationVersionedMainPage();

                        msysSerializeMessageCentreSemaphoreSlim.Release();
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<object>(
                        this,
                        "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_LOADMOBILEAPPLICATIONVERSIONEDMAINPAGE");
                }
            });

            MessagingCenter.Subscribe<object>(
                this,
                "MAINPAGEV1_MESSAGE__LOGGEDOUT",
                (sender) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();
                        // The logout analytics event is sent before the reset; the
                        // null-conditional call skips it when no analytics service is set.
                        AnalyticsV10.mfptFirebaseAnalyticsService?.LogEvent("logout");
                        // Resets the app to the login page, deletes the active client profile and
                        // selects the client configuration.
                        this.ApplicationReset(pblnRestartApplicationGotoLoginPage: true, pblnDeleteActiveClientProfile: true, pblnSelectActiveClientConfig: true);
                        msysSerializeMessageCentreSemaphoreSlim.Release();
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<object>(
                        this, 
                        "MAINPAGEV1_MESSAGE__LOGGEDOUT");
                }
            });

            MessagingCenter.Subscribe<object, SERVERDATASYNCTYPE>(
                this,
                "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC",
                (sender, penmSERVERDATASYNCTYPE) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();

                        // Only schedules a server sync of the requested type, inside the
                        // serialized section.
                        this.ScheduleRalrivelServerSync(penmSERVERDATASYNCTYPE);

                        msysSerializeMessageCentreSemaphoreSlim.Release();
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<object, SERVERDATASYNCTYPE>(
                        this,
                        "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC");
                }
            });
            
            MessagingCenter.Subscribe<Utilities.ErrorLog.ErrorLogV10, Utilities.ErrorInfo>(
                this,
                "ERRORSEVERITY_MESSAGE__SHOWERROR",
                (sender, pfptErrorInfo) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    // Error display is awaited but not serialized, so an error can be shown while
                    // another handler holds the semaphore.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await OnERRORLOGGING_MESSAGE_SHOWERROR(
                            pfptErrorInfo);
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<Utilities.ErrorLog.ErrorLogV10, Utilities.ErrorInfo>(
                        this,
                        "ERRORSEVERITY_MESSAGE__SHOWERROR");
                }
            });
            
            MessagingCenter.Subscribe<Utilities.ErrorLog.ErrorLogV10, Utilities.StatusInfo>(
                this,
                "ERRORSEVERITY_MESSAGE__SHOWSTATUS",
                (sender, pfptStatusInfo) =>
            {
                if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    // Status display runs on the main thread without the semaphore and without
                    // awaiting.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.OnERRORLOGGING_MESSAGE_SHOWSTATUS(
                            pfptStatusInfo);
                    });
                }
                else
                {
                    MessagingCenter.Unsubscribe<Utilities.ErrorLog.ErrorLogV10, Utilities.StatusInfo>(
                        this,
                        "ERRORSEVERITY_MESSAGE__SHOWSTATUS");
                }
            });

            MessagingCenter.Subscribe<object, Data.UploadSyncQueueErrorEvent>(
                this,
                "SERVERSYNCMANAGER_MESSAGE__NOTIFYUSERUPLOADSYNCERROR",
                (sender, pfptUploadSyncErrorEvent) =>
                {
                    if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                    {
                        // Upload sync errors are shown inside the serialized section, and the
                        // semaphore is held until the async handler completes.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();

                            await this.OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_NOTIFYUSERUPLOADSYNCERROR(
                                pfptUploadSyncErrorEvent);

                            msysSerializeMessageCentreSemaphoreSlim.Release();
                        });
                    }
                    else
                    {
                        MessagingCenter.Unsubscribe<object, Data.UploadSyncQueueErrorEvent>(
                            this,
                            "SERVERSYNCMANAGER_MESSAGE__NOTIFYUSERUPLOADSYNCERROR");
                    }
                });

            MessagingCenter.Subscribe<object, Data.UploadSyncQueueErrorEvent>(
                this,
                "SERVERSYNCMANAGER_MESSAGE__NOTIFYUSERUPLOADSYNCDEFERREDERROR",
                (sender, pfptUploadSyncErrorEvent) =>
                {
                    if (appInstantiationTimestamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();

                            // A deferred error is shown only if the profile counter has not
                            // changed since the event was raised. For example, an event stamped
                            // with counter 3 arriving when the counter is 4 is dropped.
                            if (pfptUploadSyncErrorEvent.mintActiveClientProfileCounterAtEvent ==
                                MobileProApp.Instance.mintActiveClientProfileCounter)
                            {
                                await this.OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_NOTIFYUSERUPLOADSYNCDEFERREDERROR(
                                    pfptUploadSyncErrorEvent);
                            }

                            // Released whether or not the deferred error was shown, so a dropped
                            // event does not leave the semaphore held.
                            msysSerializeMessageCentreSemaphoreSlim.Release();
                        });
                    }
                    else
                    {
                        MessagingCenter.Unsubscribe<object, Data.UploadSyncQueueErrorEvent>(
                            this,
                            "SERVERSYNCMANAGER_MESSAGE__NOTIFYUSERUPLOADSYNCDEFERREDERROR");
                    }
                });
        }
    }
}
