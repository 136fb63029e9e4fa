/*
 * Incident history table view that starts a manual history sync and decides whether the parent
 * record still needs one. PerformManualHistorySync marks a pending history sync for the parent
 * form's address and line ID. It then broadcasts a request for an immediate manual server sync.
 * NeedHistorySyncForCurrentStatus reads the parent record's stored sync flag from the database
 * through its own connection.
 */
using System;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Services.TransactionalHistorySVC;
using Ralrivel.MobilePro.UI;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.SystemTables.IncidentHistoryTable
{
    internal class IncidentHistoryTableViewV25 : IncidentHistoryTableViewV23
    {
        protected override void PerformManualHistorySync()
        {
            var trans = MobileProVersionFactory.CreateVersionedObject<TransactionalHistorySVCV25>();
            var lintCancelToken = MobileProApp.Instance.msysCancellationTokenSource.Token;
            SystemFormPage xamParentSystemFormPage = mxamParentCenterPageV10 as SystemFormPage;
            if (xamParentSystemFormPage != null)
            {
                // The pending sync is marked only when the parent is a SystemFormPage. The sync
                // request below is sent in either case.
                trans.SetPendingHistorySync(xamParentSystemFormPage.GetFormFieldView("AddressID").ValueString, GetLineIdValue(xamParentSystemFormPage));
            }
            MessagingCenter.Send((object)this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateManualSync);
        }

        protected override bool NeedHistorySyncForCurrentStatus(SystemFormPage xamParentSystemFormPage)
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            try
            {
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                // Fetches the parent's row from its base table by RecordID and reads the
                // MOBILEPROISHISTORYSYNCCOMPLETE column as an integer.
                var isHistoryComplete = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>()
                                            .Fetch(sqlMobileProSqliteConnectionV10,
                                                   xamParentSystemFormPage.msqlFormModelV10.mstrBaseTable,
                                                   xamParentSystemFormPage.RecordID)["MOBILEPROISHISTORYSYNCCOMPLETE"].ValueInt;

                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                // A flag of 0 or 2 returns true; any other value, such as 1, returns false.
                return isHistoryComplete == 0 || isHistoryComplete == 2;
            }
            catch (Exception ex)
            {
                // Any failure, including opening the connection or fetching the row, is rethrown
                // with the original exception as the inner exception.
                throw new Exception("Failed to get HistorySyncStatus from database.", ex);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }
    }
}
