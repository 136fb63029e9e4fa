/*
 * Reasons a record was deleted; V23 logs MobileDBSchemaDeleteStatement deletions.
 */
namespace Ralrivel.MobilePro.Data.DeletedRecordLog
{
    public enum RecordDeletionType
    {
        ServerSideDelete, MobileDBSchemaDeleteStatement, DeletedByMobileProUser
    }
}
