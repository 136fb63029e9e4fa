/*
 * Syncs pending on-demand lookup records one by one on a background thread while the app shows a
 * busy indicator. Each record's schema is looked up by name, and its ID comes from the field that
 * schema names as the ID field. Errors are wrapped in a MobileProException, and the busy indicator
 * is removed whether the sync succeeds or fails.
 */
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.Threading;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Services.TransactionalTablesSVC;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    internal class SystemFormPageV25 : SystemFormPageV23
    {
        public override async Task SyncOnDemandRecords(Dictionary<string, PendingOnDemandRecordData> mdicPendingOnDemandLookupRecords)
        {
            TransactionalTablesSVCV10 fptTransactionalTablesSVCV10 = MobileProVersionFactory.CreateVersionedObject<TransactionalTablesSVCV10>();
            // The app-wide token is passed both to Task.Run and to each sync call. If it is
            // already cancelled when Task.Run starts, the awaited task ends cancelled and that
            // exception is wrapped below.
            CancellationToken sysCancellationToken = MobileProApp.Instance.msysCancellationTokenSource.Token;

            try
            {
                // The busy indicator is queued before any work starts so the user sees progress;
                // the finally block is what removes it.
                await MobileProApp.Instance.ActivityIndicatorPage.EnqueuePageIsBusy("Syncing Online Lookup Data...");

                // The loop runs off the calling thread so the UI stays responsive during the sync
                // calls.
                await Task.Run(() =>
                {
                    foreach (PendingOnDemandRecordData fptPendingOnDemandRecordData in mdicPendingOnDemandLookupRecords.Values)
                    {
                        var sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(fptPendingOnDemandRecordData.MobileDBSchemaName);
                        // The record's ID is read from the column named by the schema's
                        // mstrIDFieldName and converted to a string before being passed to the
                        // sync service.
                        fptTransactionalTablesSVCV10.SyncOnDemandRecords(sysCancellationToken, sqlMobileDBSchemaModelV10, Convert.ToString(fptPendingOnDemandRecordData.PendingDynamicTableRecordV10[sqlMobileDBSchemaModelV10.mstrIDFieldName].Value));
                    }
                }, sysCancellationToken);
            }
            catch (Exception e)
            {
                throw new MobileProException("Error occurred while syncing On Demand records.", e, StatusMessageType.Generic);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the busy indicator queued
                // above is always dequeued.
                await MobileProApp.Instance.ActivityIndicatorPage.DequeuePageIsBusy(false);
            }
        }
    }
}
