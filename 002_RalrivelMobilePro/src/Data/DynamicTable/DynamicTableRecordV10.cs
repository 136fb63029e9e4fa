using System;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Data.DynamicTable
{
    /// <summary>
    /// One record of a server-defined (MobileDBSchema) table: its fields by column name, names
    /// compared without case, as DynamicTableStoreV10 reads them from SQLite or the forms and sync
    /// services build them.
    /// </summary>
    public class DynamicTableRecordV10 : Dictionary<String, DynamicTableFieldV10>
    {
        /// <summary>
        /// Name of the MobileDBSchema table the record belongs to.
        /// </summary>
        public String mstrMobileDBSchemaName = String.Empty;

        /// <summary>
        /// Set when the record is to be deleted; InsertUpdateDelete then deletes it instead of
        /// writing it, and queues the delete for the server.
        /// </summary>
        public Boolean mblnIsDeleted = false;

        public DynamicTableRecordV10() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
