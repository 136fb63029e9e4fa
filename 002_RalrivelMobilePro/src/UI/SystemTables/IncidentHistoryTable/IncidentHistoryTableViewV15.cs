/*
 * Shows an incident's history table, filtered to other incidents, and can start a one-time
 * background sync of historical work orders. LoadTableData drives the flow: it checks the page,
 * applies the filter, loads rows through the base table, then decides whether to sync. A sync
 * needs a positive "MobilePro.HistoryRecordCount" setting, a zero sync-complete flag on the form
 * and loaded data. PerformManualHistorySync runs the sync on a worker task under a busy indicator
 * and then broadcasts a data-update message. The virtual helpers pick the page, filter and key
 * values, and subclasses override them for other page layouts.
 */
using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Services.TransactionalHistorySVC;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Xamarin.Forms;
using Ralrivel.MobilePro.Data;
using Xamarin.Forms.Internals;

namespace Ralrivel.MobilePro.UI.SystemTables.IncidentHistoryTable
{
    class IncidentHistoryTableViewV15 : MProTableView
    {
        /// <summary>
        /// Guards against starting a second sync while LoadTableData is inside its sync block, and
        /// is reset in the finally block.
        /// </summary>
        private bool mblnHistorySyncInProgress = false;

        public override async Task LoadTableData(string pstrLinkField, object pstrLinkFieldValue)
        {
            // Only the table-as-form-field mode is handled; in any other mode the method does
            // nothing, not even the base load.
            if (menmTableMode == TABLEMODE.TABLEFORMFIELD)
            {
                // The parent must be a SystemFormPage that IsCorrectPage accepts, otherwise
                // nothing is loaded.
                if (this.mxamParentCenterPageV10 is SystemFormPage xamParentSystemFormPage && IsCorrectPage(xamParentSystemFormPage))
                {

                    // Enforce filter for the current incident.
                    SetCustomFilter(xamParentSystemFormPage);

                    // Populate the Current History Grid
                    await base.LoadTableData(pstrLinkField, pstrLinkFieldValue);

                    try
                    {
                        // Passing null as the default lets a missing setting be told apart from
                        // one that is present, so the integer read below only happens when the key
                        // exists.
                        var strNumHistoryFromSettings = MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.HistoryRecordCount", null);
                        if (strNumHistoryFromSettings != null)
                        {
                            int intNumHistoryFromSettings = MobileProApp.Instance.FetchApplicationSettingValueInt("MobilePro.HistoryRecordCount");
                            // A value such as 5 enables the sync path, while 0 or a negative value
                            // skips it.
                            if (intNumHistoryFromSettings > 0)
                            {
                                // Determine if Historical Incident data needs to be fetched
                                if (NeedHistorySyncForCurrentStatus(xamParentSystemFormPage))
                                {
                                    // Reflects whether the base load reported loaded data; with no
                                    // loaded data no sync is started.
                                    if (mblnDataLoaded)
                                    {
                                        if (!mblnHistorySyncInProgress)
                                        {
                                            mblnHistorySyncInProgress = true;

                                            var fptTransactionalHistorySVC = MobileProVersionFactory.CreateVersionedObject<TransactionalHistorySVCV15>();
                                            var taskCancellationToken = MobileProApp.Instance.msysCancellationTokenSource.Token;

                                            // The sync runs on its own task and is not awaited
                                            // here, so LoadTableData can return before the sync
                                            // finishes.
                                            PerformManualHistorySync();

                                            // Do not trigger sync more than once per Incident Screen shown
                                            xamParentSystemFormPage.DynamicTableFieldRecordV10["MOBILEPROISHISTORYSYNCCOMPLETE"].Initialize(1, 1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception eException)
                    {
                        // Any failure while reading settings or starting the sync is wrapped with
                        // this message and rethrown to the caller.
                        throw new Exception("Failed to sync Historical Work order data.", eException);
                    }
                    finally
                    {
                        mblnHistorySyncInProgress = false;
                    }
                }
            }
        }

        /// <summary>
        /// A sync is needed while the form's MOBILEPROISHISTORYSYNCCOMPLETE field reads 0;
        /// LoadTableData sets that field to 1 after it starts a sync.
        /// </summary>
        protected virtual bool NeedHistorySyncForCurrentStatus(SystemFormPage xamParentSystemFormPage)
        {
            return xamParentSystemFormPage.GetFormFieldView("MOBILEPROISHISTORYSYNCCOMPLETE").ValueInt == 0;
        }

        /// <summary>
        /// Takes the address, line and incident values from the parent form and hands them to the
        /// versioned history service on a worker task.
        /// </summary>
        protected virtual void PerformManualHistorySync()
        {
            TransactionalHistorySVCV15 fptTransactionalHistorySVC = MobileProVersionFactory.CreateVersionedObject<TransactionalHistorySVCV15>();
            var taskCancellationToken = MobileProApp.Instance.msysCancellationTokenSource.Token;

            if (this.mxamParentCenterPageV10 is SystemFormPage xamParentSystemFormPage)
            {
                // Because the cancellation token is passed to Task.Run, the work never starts if
                // the app token is already cancelled.
                Task.Run(async () =>
                {
                    try
                    {
                        // The busy popup is UI, so it has to be queued on the main thread before
                        // the sync call runs.
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Syncing Historical Work Orders");
                        });

                        // This is a synchronous call on the worker thread, and its three key
                        // values come from the overridable helpers.
                        fptTransactionalHistorySVC.PerformInitialHistorySync(taskCancellationToken, xamParentSystemFormPage.GetFormFieldView("AddressID").ValueString, GetLineIdValue(xamParentSystemFormPage), GetIncidentNumberValue(xamParentSystemFormPage));

                        // Update "App Table" (Local Table Only) with any new Sync Queue records to upload
                        // This will trigger an update of the Sync Queue badge component, which will indicate more pending sync transactions to upload
                        MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(
                            this,
                            "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE",
                            new SqliteStoreSqliteDBDataUpdateEvent(
                                this.msqlTableDefModelV10.mstrEntity
                            )
                        );
                    }
                    finally
                    {
                        // The indicator is dequeued in finally, so it is removed even when the
                        // sync throws, matching the single enqueue above.
                        await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
                        });
                    }

                }, taskCancellationToken); // Task
            }
        }

        /// <summary>
        /// A form counts as an incident page when it has an IncidentNumber field.
        /// </summary>
        protected virtual bool IsCorrectPage(SystemFormPage pxamSystemFormPage)
        {
            return pxamSystemFormPage.FormFieldExists("IncidentNumber");
        }

        protected virtual string GetLineIdValue(SystemFormPage pxamSystemFormPage)
        {
            return pxamSystemFormPage.GetFormFieldView("EquipmentLineID").ValueString;
        }

        protected virtual string GetIncidentNumberValue(SystemFormPage pxamSystemFormPage)
        {
            // Reads the field as an integer and then turns it into text, so 1234 becomes "1234".
            return pxamSystemFormPage.GetFormFieldView("IncidentNumber").ValueInt.ToString();
        }

        protected virtual void SetCustomFilter(SystemFormPage pxamSystemFormPage)
        {
            // With incident 1234 this gives "IncidentNumber <> 1234", so the current incident is
            // left out of its own history.
            this.CustomFilter = string.Format(
                "IncidentNumber <> {0}",
                pxamSystemFormPage.GetFormFieldView("IncidentNumber").ValueInt);
        }
    }
}
