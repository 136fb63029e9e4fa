/*
 * Replaces the empty address-sync hook with a server fetch. The fetch runs on a background task
 * under the app-wide cancellation token and shows a busy indicator while it runs. On the UI
 * thread, the fetched Address is then registered as a pending on-demand record and set into
 * AddressID, which re-enters the page's change cascade.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Services.TransactionalTablesSVC;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.SystemPages.IncidentPage
{
    class IncidentPageV25 : IncidentPageV24
    {
        public IncidentPageV25() : base()
        {

        }

        override protected void SyncAddressRecordFromRalrivelServer(string pstrAddressID)
        {
            TransactionalTablesSVCV10 fptTransactionalTablesSVCV10 = MobileProVersionFactory.CreateVersionedObject<TransactionalTablesSVCV10>();
            // Passing the token to Task.Run only keeps the task from starting if cancellation was
            // already requested.
            System.Threading.CancellationToken token = MobileProApp.Instance.msysCancellationTokenSource.Token;
            FormFieldViewV10 fptAddressIDFormFieldViewV10 = GetFormFieldView("AddressID");

            DynamicTableRecordV10 sqlDynamicTableRecordV10 = null;

            // Not awaited: the caller returns at once, and the address arrives later.
            Task.Run(async () =>
            {
                try
                {
                    await MobileProApp.Instance.ActivityIndicatorPage.EnqueuePageIsBusy("Syncing Company Address Data...");

                    sqlDynamicTableRecordV10 = fptTransactionalTablesSVCV10.SyncOnDemandRecordFromServer("Address", pstrAddressID);

                    if (sqlDynamicTableRecordV10 != null)
                    {
                        // Field changes and the cascade are run on the main thread because they
                        // update the UI.
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            AddPendingOnDemandRecord(fptAddressIDFormFieldViewV10, sqlDynamicTableRecordV10, "Address");
                            fptAddressIDFormFieldViewV10.Value = sqlDynamicTableRecordV10["AddressID"].Value;
                            this.FormFieldValueChanged(fptAddressIDFormFieldViewV10, null);
                        });
                    }
                }
                finally
                {
                    // In finally, so the busy indicator is dequeued even when the server fetch
                    // throws.
                    await MobileProApp.Instance.ActivityIndicatorPage.DequeuePageIsBusy(false);
                }
            }, token);
        }
    }
}
