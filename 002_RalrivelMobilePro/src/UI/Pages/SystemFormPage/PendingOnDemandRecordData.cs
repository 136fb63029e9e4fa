/*
 * Pairs a pending dynamic table record with a mobile database schema name so both travel as one
 * value.
 */
using Ralrivel.MobilePro.Data.DynamicTable;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    public struct PendingOnDemandRecordData
    {
        public DynamicTableRecordV10 PendingDynamicTableRecordV10;
        public string MobileDBSchemaName;
    }
}
