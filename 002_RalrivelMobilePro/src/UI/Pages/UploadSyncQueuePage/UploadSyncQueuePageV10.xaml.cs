/*
 * Shows the local upload sync queue twenty rows at a time. It reuses a fixed pool of hidden
 * expander views: LoadUI builds the pool once, and LoadData fills it from the store with an ORDER
 * BY RowID LIMIT/OFFSET query. LoadPage must run first, because LoadData indexes into the pool
 * that LoadUI builds. The paging buttons, the sync-completed message, the Sync Now action and
 * queue clearing all change mintCurrentPageNumber, and every path except Sync Now then reloads
 * through LoadData. Clearing reverts queued records one transaction at a time, with
 * ServerSyncEnabled switched off while it runs.
 */
#region Using Directives

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.Utilities;

using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.DynamicTable;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ServerSyncManager = Ralrivel.MobilePro.Core.ServerSyncManager;

#endregion

namespace Ralrivel.MobilePro.UI.Pages.UploadSyncQueuePage
{

    #region UploadSyncQueuePageV10 Class

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadSyncQueuePageV10 : MobileProBasePageV10
    {

        #region Constants

        #endregion

        #region Private Variables

        #region Pagination
        /// <summary>
        /// Row count from the last BuildPaging call; shown in the toolbar as "Total N rows".
        /// </summary>
        private long mlngTotalRows = 0;
        /// <summary>
        /// Always at least 1, even for an empty queue, so clamping the current page to it in
        /// BuildPaging never yields page 0.
        /// </summary>
        private int mintPageCount = 1;
        /// <summary>
        /// Also the number of expander views LoadUI creates, so the loop over mintPageSize in
        /// LoadData only indexes views that exist.
        /// </summary>
        private const int mintPageSize = 20;
        #endregion

        #region Sync Queue UI Refresh local variables

        /// <summary>
        /// LoadData only ever sets this to true, never back to false, so once an error row has been
        /// loaded the Clear Errors action stays offered for this page instance.
        /// </summary>
        protected bool mblnShowClearErrorMenu; // Set this to true if and error is found in LoadData
        /// <summary>
        /// Drives whether the context menu button is shown after each load.
        /// </summary>
        protected bool mblnSyncQueueDataAvailable; // Set this to true if and data is found in LoadData

        #endregion

        #region Message Center Registrations
        /// <summary>
        /// Keeps OnAppearing from adding a second subscription when the page appears again;
        /// OnDisappearing clears it after unsubscribing.
        /// </summary>
        bool mblnIsMessageCenterRegistered = false;
        #endregion

        #endregion

        #region Public Variables

        /// <summary>
        /// One-based page number; page buttons move it, and BuildPaging lowers it when it exceeds
        /// the page count.
        /// </summary>
        public int mintCurrentPageNumber = 1;

        #endregion

        #region UI References

        /// <summary>
        /// Same views in the same order as the stack layout's children, so index N shows row N of
        /// the current page.
        /// </summary>
        private List<UploadSyncQueueExpanderViewV10> mlstUploadSyncQueueExpanderViewV1s = new List<UploadSyncQueueExpanderViewV10>();

        #endregion

        #region Constructors

        public UploadSyncQueuePageV10()
        {
            //This call will instantiate and hydrate all the named controls declared in XAML
            InitializeComponent();

            // The null-conditional call skips logging when no analytics service is set.
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Unsynced Changes");

            // Adds 24 units of bottom margin on devices that report a home indicator, keeping
            // content clear of it.
            if (DependencyService.Get<IUtilities>().HomeIndicatorExists()) this.xxamMainGrid.Margin = new Thickness(0, 0, 0, 24);
        }

        #endregion

        #region Event Handlers

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing happens here rather than in the constructor, so a page that has
            // disappeared and reappeared resubscribes.
            if (!mblnIsMessageCenterRegistered)
            {
                RegisterMessageCenterSubscriptions();
                mblnIsMessageCenterRegistered = true;
            }         
        }

        #region LoadPage

        /// <summary>
        /// Loads without the busy indicator; any failure is shown as an error dialog instead of
        /// being rethrown to the caller.
        /// </summary>
        public async Task LoadPage()
        {
            try
            {
                LoadUI();
                await LoadData(false);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Loading UploadSyncQueue Page", ex);
            }
        }

        public void LoadUI()
        {
            try
            {
                // The returned store is discarded.
                MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

                // Clearing both the list and the layout keeps them in step when LoadUI runs again;
                // otherwise old views would stay on screen.
                mlstUploadSyncQueueExpanderViewV1s.Clear();
                this.xxamUploadSyncQueueRecordsStackLayout.Children.Clear();

                // Creates mintPageSize hidden views; LoadData makes visible only those that get a
                // record.
                for (int intRow = 0; intRow < mintPageSize; intRow++)
                {
                    UploadSyncQueueExpanderViewV10 xamUploadSyncQueueExpanderViewV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueExpanderViewV10>(); 
                    xamUploadSyncQueueExpanderViewV10.IsVisible = false;
                    mlstUploadSyncQueueExpanderViewV1s.Add(xamUploadSyncQueueExpanderViewV10);
                    this.xxamUploadSyncQueueRecordsStackLayout.Children.Add(xamUploadSyncQueueExpanderViewV10);
                }
            }
            catch (Exception pex)
            {
                throw new MobileProException("Error loading page UI.", pex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing while hidden stops sync completions from reloading a page that is not
            // on screen.
            if (mblnIsMessageCenterRegistered)
            {
                UnRegisterMessageCenterSubscriptions();
                mblnIsMessageCenterRegistered = false;             
            }
        }

        /// <summary>
        /// Static with a count of one, so sync-triggered reloads from every page instance are
        /// serialized.
        /// </summary>
        private static SemaphoreSlim msysSerializeMessageCentreSemaphoreSlim = new SemaphoreSlim(1, 1);
        private void RegisterMessageCenterSubscriptions()
        {
            // Captured once at registration and compared on every message, so a handler registered
            // under an earlier app instance timestamp can detect that.
            var datMessageCenterRegistrationTimeStamp = MobileProApp.Instance.mdatAppInstantiationTimeStamp;
            // The null source argument accepts the message from any sender of that type.
            MessagingCenter.Subscribe<ServerSyncManager.ServerSyncManagerV10, ServerSyncManager.ServerSyncCompleted>(this, "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED", (sender, pfptServerSyncCompleted) =>
            {
                //Only execute code in this subscriber if this page instance is the same as the one in MobileProApp
                //Else, unsubscribe from the message center
                //This logic will only work if there is only one instance of this page at any moment in time
                if (datMessageCenterRegistrationTimeStamp == MobileProApp.Instance.mdatAppInstantiationTimeStamp)
                {
                    // LoadData updates controls, so the reload is marshalled to the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The static semaphore lets only one sync-triggered reload run at a time,
                        // even across page instances. Release is in a finally, so it runs even if
                        // LoadData throws.
                        await msysSerializeMessageCentreSemaphoreSlim.WaitAsync();
                        try
                        {
                            await LoadDataOrShowError();
                        }
                        finally
                        {
                            msysSerializeMessageCentreSemaphoreSlim.Release();
                        }
                    });
                }
                else
                {
                    // When the timestamps differ, the handler removes its own subscription instead
                    // of reloading.
                    MessagingCenter.Unsubscribe<ServerSyncManager.ServerSyncManagerV10, ServerSyncManager.ServerSyncCompleted>(this, "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED");
                }
            }, null);
        }

        private void UnRegisterMessageCenterSubscriptions()
        {
            MessagingCenter.Unsubscribe<ServerSyncManager.ServerSyncManagerV10, ServerSyncManager.ServerSyncCompleted>(this, "SERVERSYNCMANAGER_MESSAGE__SYNCSTATUS_SERVERSYNCCOMPLETED");
        }

        #endregion

        #region LoadData

        /// <summary>
        /// Shows the busy message when asked, then opens a connection, runs BuildPaging (which may
        /// clamp the page), fetches the page and fills the views. For example, 45 rows on page 3
        /// gives 3 pages, offset 40, five visible views and fifteen hidden ones. The busy message
        /// reads the page values before BuildPaging refreshes them.
        /// </summary>
        public async Task LoadData(bool blnShowLoader = true)
        {
            MobileProSqliteConnectionV10 sqlSQLiteDBConnectionV10 = null;

            try
            {
                if (blnShowLoader) {
                    await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading page " + mintCurrentPageNumber.ToString() + " of " + mintPageCount.ToString());
                }

                //GET refrence to UploadSyncQueue store
                var sysUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
                //Open connexion
                sqlSQLiteDBConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                //Build pagination
                BuildPaging(sqlSQLiteDBConnectionV10, sysUploadSyncQueueStoreV10);

                //Fetch the sync queue records of the current page
                List<UploadSyncQueueModelV10> lstUploadSyncQueueModelV10s = sysUploadSyncQueueStoreV10.FetchAll(sqlSQLiteDBConnectionV10, GetPaginationQueryString());
                // A null result is treated like an empty one here and in the loop below.
                mblnSyncQueueDataAvailable = (lstUploadSyncQueueModelV10s != null && lstUploadSyncQueueModelV10s.Count > 0);

                //Load data
                for (int intRow = 0; intRow < mintPageSize; intRow++)
                {
                    if (lstUploadSyncQueueModelV10s != null && intRow < lstUploadSyncQueueModelV10s.Count)
                    {
                        mlstUploadSyncQueueExpanderViewV1s[intRow].IsVisible = true;
                        // The view receives the open connection, which is only usable until the
                        // finally block disposes it.
                        mlstUploadSyncQueueExpanderViewV1s[intRow].LoadData(this, lstUploadSyncQueueModelV10s[intRow], sqlSQLiteDBConnectionV10);

                        // Any Error row on the current page turns on the Clear Errors menu option.
                        if(lstUploadSyncQueueModelV10s[intRow].menumStatus == UploadSyncQueueStatus.Error)
                        {
                            mblnShowClearErrorMenu = true;
                        }
                    }
                    else
                    {
                        mlstUploadSyncQueueExpanderViewV1s[intRow].IsVisible = false;
                    }
                }

                // Menus
                this.xxamSyncQueueContextMenuImageButton.IsVisible = mblnSyncQueueDataAvailable;

                // Scrollview up
                if (this.xxamUploadSyncQueueScrollView.ScrollY > 0)
                {
                    // Returns to the top without animation, so a new page does not open partway
                    // down.
                    await this.xxamUploadSyncQueueScrollView.ScrollToAsync(0, 0, false);
                }

            }
            catch (Exception ex)
            {
                // LoadPage and LoadDataOrShowError catch this wrapped exception and show it;
                // DoClearSyncQueue's catch shows it too.
                throw new MobileProException("Error trying to load page data.", ex);
            }
            finally
            {
                // Runs on success and failure; the connection variable is still null if opening
                // failed.
                MobileProSqliteConnectionV10.Dispose(sqlSQLiteDBConnectionV10);
                // Dequeues only when it enqueued, keeping the busy indicator's enqueue and dequeue
                // calls balanced.
                if (blnShowLoader) {
                    await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(false);
                }
            }
        }

        private string GetPaginationQueryString()
        {
            // Page 1 gives offset 0; page 3 gives (3 - 1) * 20 = 40, producing " ORDER BY RowID
            // ASC LIMIT 40, 20", SQLite's offset-then-count form.
            int intOffset = (mintCurrentPageNumber - 1) * mintPageSize;
            return String.Format(" ORDER BY RowID ASC LIMIT {0}, {1}", intOffset, mintPageSize);
        }

        #region Pagination

        private void BuildPaging(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, UploadSyncQueueStoreV10 psqlUploadSyncQueueStoreV10)
        {
            try
            {
                mlngTotalRows = psqlUploadSyncQueueStoreV10.FetchTotalNumberOfRows(psqlFPSqliteConnectionV10);
                // Ceiling of rows over page size: 45 rows gives ceil(2.25) = 3, 40 rows gives 2,
                // and 0 rows falls back to 1.
                mintPageCount = (mlngTotalRows > 0) ? Convert.ToInt32(Math.Ceiling(Convert.ToDouble(mlngTotalRows) / Convert.ToDouble(mintPageSize))) : 1;
                // Clamps only downward, for example when rows vanish after a sync and the old page
                // number is now past the end.
                if (mintCurrentPageNumber > mintPageCount) mintCurrentPageNumber = mintPageCount;
                //Build pagination toolbar
                BuildPagingToolbar();
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error trying to build paging.", ex, StatusMessageType.Sqlite);
            }
        }

        private void BuildPagingToolbar()
        {
            xxamCurrentPageLabel.Text = "Page " + mintCurrentPageNumber.ToString() + " of " + mintPageCount.ToString();
            xxamTotalRowsLabel.Text = "Total " + mlngTotalRows.ToString() + " rows";

            // Both Opacity and IsEnabled change, so a hidden button cannot still be tapped.
            if (mintCurrentPageNumber == 1)
            {
                xxamFirstPageButton.Opacity = 0;
                xxamPrevPageButton.Opacity = 0;
                xxamFirstPageButton.IsEnabled = false;
                xxamPrevPageButton.IsEnabled = false;
            }
            else
            {
                xxamFirstPageButton.Opacity = 1;
                xxamPrevPageButton.Opacity = 1;
                xxamFirstPageButton.IsEnabled = true;
                xxamPrevPageButton.IsEnabled = true;
            }

            // With a single page, this and the branch above both hide their buttons, leaving no
            // navigation.
            if (mintCurrentPageNumber == mintPageCount)
            {
                xxamLastPageButton.Opacity = 0;
                xxamNextPageButton.Opacity = 0;
                xxamLastPageButton.IsEnabled = false;
                xxamNextPageButton.IsEnabled = false;
            }
            else
            {
                xxamLastPageButton.Opacity = 1;
                xxamNextPageButton.Opacity = 1;
                xxamLastPageButton.IsEnabled = true;
                xxamNextPageButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// No bounds check here; this relies on Next being disabled on the last page, and
        /// BuildPaging clamps a page above the count.
        /// </summary>
        private async void OnXxamNextPageButton_Clicked(object sender, EventArgs e)
        {
            mintCurrentPageNumber = mintCurrentPageNumber + 1;
            await LoadDataOrShowError();
        }

        private async void OnXxamFirstPageButton_Clicked(object sender, EventArgs e)
        {
            mintCurrentPageNumber = 1;
            await LoadDataOrShowError();
        }

        private async void OnXxamLastPageButton_Clicked(object sender, EventArgs e)
        {
            // Takes the page count from the last load, which BuildPaging may change during this
            // reload.
            mintCurrentPageNumber = mintPageCount;
            await LoadDataOrShowError();
        }

        private async void OnXxamPrevPageButton_Clicked(object sender, EventArgs e)
        {
            mintCurrentPageNumber = mintCurrentPageNumber - 1;
            await LoadDataOrShowError();
        }

        /// <summary>
        /// Loads the current page and shows a failure to the user, so it does not escape the
        /// event handler that asked for the load.
        /// </summary>
        private async Task LoadDataOrShowError()
        {
            try
            {
                await LoadData(true);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to load page data.", ex);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Resets to page 1 without reloading; the new page number shows on the next load, such as
        /// the one the sync-completed subscription runs.
        /// </summary>
        private void DoSyncNow()
        {
            MessagingCenter.Send<Object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateManualSync);
            mintCurrentPageNumber = 1;
        }

        private async void OnXxamSyncQueueContextMenuImageButton_Clicked(object sender, EventArgs e)
        {
            string strAction = string.Empty;

            try
            {
                List<string> lstArray = new List<string> { "Sync Now", "Clear All" };

                // Clear Errors is offered only after a loaded page has contained an Error row.
                if (mblnShowClearErrorMenu)
                {
                    lstArray.Add("Clear Errors");
                }

                // Returns the tapped label, which the switch matches; an unexpected value reaches
                // the default case and does nothing.
                strAction = await this.DisplayActionSheet("Available Actions", "Cancel", null, lstArray.ToArray());

                // Server sync is switched off before either clear action; the finally block turns
                // it on again after a clear, even when the clear throws.
                if (MobileProApp.Instance.ServerSyncEnabled)
                {
                    if (string.Equals(strAction, "Clear All") || string.Equals(strAction, "Clear Errors"))
                    {
                        MobileProApp.Instance.ServerSyncEnabled = false;
                    }
                }

                switch (strAction)
                {
                    case "Cancel":
                        break;
                    case "Sync Now":
                        {
                            DoSyncNow();
                            break;
                        }
                    case "Clear All":
                        {
                            await DoClearSyncQueue();
                            break;
                        }
                    case "Clear Errors":
                        {
                            await DoClearSyncQueue(true);
                            break;
                        }
                    default:
                        break;
                }


            }
            catch (Exception pex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error showing page context menu.", pex);
            }
            finally
            {
                // This check runs after every action, but it only changes the setting when the
                // chosen action was a clear.
                if (!MobileProApp.Instance.ServerSyncEnabled)
                {
                    if (string.Equals(strAction, "Clear All") || string.Equals(strAction, "Clear Errors"))
                    {
                        MobileProApp.Instance.ServerSyncEnabled = true;
                    }
                }
            }


        }

        /// <summary>
        /// Repeats fetch, revert, commit and broadcast, one record per transaction, until
        /// FetchNextRecordToSync returns null, then returns to page 1 and reloads. Declining the
        /// confirmation does nothing. Failures are shown as an error dialog.
        /// </summary>
        private async Task DoClearSyncQueue(bool pblnClearErrorsOnly = false)
        {
            MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            UploadSyncQueueStoreV10 sysUploadSyncQueueStoreV10;
            UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 = null;

            // The returned view instance is not used in this method.
            MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueExpanderViewV10>();

            string strAlertMessage = (pblnClearErrorsOnly == true) ? 
                "Clear records that failed to sync and revert offline changes for those records?" 
                : 
                "Clear all records and revert offline changes for those records?";

            try
            {
                // Returns false when the user declines, and nothing is cleared.
                if (await this.ShowConfirmationDialogue(ErrorSeverity.Warning, strAlertMessage, StatusMessageType.Generic))
                {
                    sysUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
                    // The returned store is discarded.
                    MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                    do
                    {
                        try
                        {
                            sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                            // Asks for Error status when clearing errors only and a null status
                            // otherwise; the loop continues while records keep coming back.
                            sqlUploadSyncQueueModelV10 = sysUploadSyncQueueStoreV10.FetchNextRecordToSync(sqlMobileProSqliteTransactionV10, -1, (pblnClearErrorsOnly ? UploadSyncQueueStatus.Error : (UploadSyncQueueStatus?)null));

                            if (sqlUploadSyncQueueModelV10 != null)
                            {
                                sysUploadSyncQueueStoreV10.RevertChanges(sqlMobileProSqliteTransactionV10, sqlUploadSyncQueueModelV10);
                                // Each record commits on its own, so records reverted before a
                                // failure stay reverted. The update message sent next follows the
                                // commit, so listeners refreshing from the database see the
                                // reverted data.
                                sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                                //Call the following efficient mecanism to refresh the UI if needed
                                MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this,
                                   "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE",
                                   new SqliteStoreSqliteDBDataUpdateEvent(MobileDBSchemaStoreV10.GetEntityFromMobileDBSchemaName(sqlUploadSyncQueueModelV10.mstrMobileDBSchemaName), sqlUploadSyncQueueModelV10.mstrRecordID));
                            }
                        }
                        finally
                        {
                            // Runs after every iteration, including after a commit; an exception
                            // leaves the loop and reaches the outer catch.
                            MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                        }
                    } while (sqlUploadSyncQueueModelV10 != null);

                    // The queue has been cleared or shortened, so the old page may no longer
                    // exist.
                    mintCurrentPageNumber = 1;
                    await LoadData(true);
                }
            }
            catch (Exception pex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to clear sync records.", pex);
            }
        }

        #endregion

    }

    #endregion

}
