/*
 * Extends the dynamic table store so that each record deleted through DeleteRecord is first logged
 * in DeletedRecordLog, inside the same transaction, before the base class removes it.
 */
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Core;
using System;


namespace Ralrivel.MobilePro.Data.DynamicTable
{
    public class DynamicTableStoreV23 : DynamicTableStoreV10
    {
        public DynamicTableStoreV23() : base()
        {
        }

        public override void DeleteRecord(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, String pstrMobileDBSchemaTableName, Object pobjIDValue)
        {
            MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteTransactionV10);
            DeletedRecordLogStoreV23 psqlDeletedRecordLogStoreV23 = MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogStoreV23>();
            // Logging runs before the base delete so the record is still present for its
            // description lookup; a record with no description is deleted without any log entry.
            psqlDeletedRecordLogStoreV23.InsertIfRecordExists(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10, pobjIDValue, RecordDeletionType.DeletedByMobileProUser);

            base.DeleteRecord(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaTableName, pobjIDValue);
        }
    }
}
