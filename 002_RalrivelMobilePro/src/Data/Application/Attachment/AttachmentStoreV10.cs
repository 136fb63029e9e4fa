/*
 * Queries and updates the Attachment table. It picks attachments still waiting to be downloaded,
 * in DocumentIndex order, and rewrites the LinkValue of attachments that belong to one record. It
 * also converts between a MobileDBSchema table name and the link type stored on attachments, which
 * is that schema row's Entity with its spaces removed.
 */
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Data.Application.Attachment
{
    public class AttachmentStoreV10 : DynamicTableStoreV10
    {
        public AttachmentStoreV10() { }

        public DynamicTableRecordV10 FetchAttachmentToDownload(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV1, out bool pblnIsLastAttachmentToDownload)
        {
            // Two rows are fetched only to learn whether more remain. No rows gives null and
            // false, one row gives that row and true, and two rows give the first row and false.
            List<DynamicTableRecordV10> lstDynamicTableRecordV10s = FetchAttachmentsToDownload(psqlMobileProSqliteConnectionV1, 2);

            pblnIsLastAttachmentToDownload = lstDynamicTableRecordV10s.Count == 1;

            return lstDynamicTableRecordV10s.Count > 0 ? lstDynamicTableRecordV10s[0] : null;
        }

        public List<DynamicTableRecordV10> FetchAttachmentsToDownload(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, int pintAttachmentsToFetch)
        {
            // Only attachments that are not downloaded, have no sync error and were not newly
            // created on the device qualify. The count is bound into the LIMIT clause.
            return FetchMultiple(psqlMobileProSqliteConnectionV10, "Attachment", null, "MobileProIsDownloaded = 0 and MOBILEPROSYNCERROROCCURRED = 0 and MOBILEPROISNEW = 0", new object[] { pintAttachmentsToFetch }, "DocumentIndex asc limit @pintAttachmentsToFetch");
        }

        public virtual int GetDocumentIndexOfLastUnsignedReport(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrLinkValue)
        {
            // The base version reports -1, meaning no unsigned report is known.
            return -1;
        }

        public int UpdateLinkValue(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrMobileDBSchemaName, string pstrOldLinkValue, string pstrNewLinkValue)
        {
            // The link type is looked up first because attachments are matched on link type as
            // well as old value. A record of another type that shares the same value is left
            // alone.
            string strLinkType = ConvertMobileDBSchemaNameToLinkType(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaName);

            string strSQL = @"UPDATE " + "Attachment" + " Set LinkValue = @NewLinkValue where LinkValue = @OldLinkValue and LinkType = @LinkType";

            return psqlMobileProSqliteTransactionV10.Execute(strSQL, pstrNewLinkValue, pstrOldLinkValue, strLinkType);
        }

        public string ConvertLinkTypeToMobileDBSchemaName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrLinkType)
        {
            // Reverses the method below, limited to schema rows of type TABLE; an Entity of Work
            // Order matches the link type WorkOrder.
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT Name FROM " + "MobileDBSchema" + " WHERE REPLACE(Entity,' ','') = @LinkType AND TYPE = 'TABLE'", pstrLinkType);
        }

        public string ConvertMobileDBSchemaNameToLinkType(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName)
        {
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT REPLACE(Entity,' ','') FROM " + "MobileDBSchema" + " WHERE Name = @Name", pstrMobileDBSchemaName);
        }
    }
}
