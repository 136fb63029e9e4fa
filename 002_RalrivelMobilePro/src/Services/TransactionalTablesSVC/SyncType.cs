namespace Ralrivel.MobilePro.Services.TransactionalTablesSVC
{
    //used in Logging and MPSvc
    public enum SyncType
    {
        //Import means from server to app
        Import,
        //AttachmentExport means export exactly the transaction table and the attachment table
        AttachmentExport,
        //LookupExport means the export of an lookup table because lookup is special
        LookupExport,
        //Non Attachment and Non Lookup ie: TransactionExport
        TransactionExport
    }

    /// <summary>
    /// Sync modes for transactional tables.
    /// </summary>
    public enum TransactionalSyncType
    {
        Initial, Differential, Full, InitialExtended, ChildFull, OnDemand
    }
}
