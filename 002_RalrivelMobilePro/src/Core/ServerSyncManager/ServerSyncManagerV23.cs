/*
 * Fills in the per-row hook called by ServerSyncManagerV11's delete-statement processing. Every
 * row removed that way is passed to DeletedRecordLogStoreV23.InsertIfRecordExists, marked as
 * RecordDeletionType.MobileDBSchemaDeleteStatement.
 */
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.FormTab;
using Ralrivel.MobilePro.Data.System.MenuEntry;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.TableDef;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Services.TransactionalHistorySVC;
using Ralrivel.MobilePro.Utilities;
using MobileProSqliteTransactionV10 = Ralrivel.MobilePro.Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10;

namespace Ralrivel.MobilePro.Core.ServerSyncManager
{
    internal class ServerSyncManagerV23 : ServerSyncManagerV15
    {
        /// <summary>
        /// Uses the caller's transaction, so a log entry is committed or rolled back together with
        /// the deletion it describes; the store decides whether an entry is written.
        /// </summary>
        public override void InsertDeletedRecordLogIfRecordExists(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, object objIDOfRecordToDelete)
        {
            //this is a check if the table is historical and then will log this table's record to be deleted
            MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogStoreV23>().InsertIfRecordExists(
                psqlMobileProSqliteTransactionV10,
                psqlMobileDBSchemaModelV10,
                objIDOfRecordToDelete,
                RecordDeletionType.MobileDBSchemaDeleteStatement);
        }
    }
}
