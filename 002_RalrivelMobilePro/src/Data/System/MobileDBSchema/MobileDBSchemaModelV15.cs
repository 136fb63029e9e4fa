/*
 * Extends the V11 model with an export-history transfer name plus a history last-sync date and ID.
 */
using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    public class MobileDBSchemaModelV15: MobileDBSchemaModelV11
    {
        public String mstrExportHistoryFENREBEXTransferName;
        public DateTime mdatHistoryLastSyncDate;
        public String mstrHistoryLastSyncID;
    }
}
