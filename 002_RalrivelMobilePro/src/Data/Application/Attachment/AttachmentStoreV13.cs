/*
 * Upgrades stored attachment data in one pass. Every Attachment row is loaded, each non-blank
 * MobileProFilePath is cut down to its file name, and the whole list is written back through the
 * caller's transaction. Any failure is rethrown as a general exception that keeps the original as
 * its inner exception.
 */
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralrivel.MobilePro.Data.Application.Attachment
{
    internal class AttachmentStoreV13 : AttachmentStoreV10
    {
        public AttachmentStoreV13() : base() { }

        public void UpgradeMobileProAttachmentDataToV1_13_4(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            try
            {
                string strMobileProFilePath;
                string strUpdatedMobileProFilePath;

                List<DynamicTableRecordV10> dtrAttachments = FetchMultiple(psqlMobileProSqliteTransactionV10, "Attachment", null, null, null, null);

                foreach (DynamicTableRecordV10 dtrAttachment in dtrAttachments)
                {
                    strMobileProFilePath = dtrAttachment["MobileProFilePath"].ValueString;

                    if (!string.IsNullOrWhiteSpace(strMobileProFilePath))
                    {
                        // Only the file name remains, so folder/sub/photo.jpg becomes photo.jpg.
                        // Blank paths are written back unchanged.
                        strUpdatedMobileProFilePath = Path.GetFileName(strMobileProFilePath);

                        dtrAttachment["MobileProFilePath"].ValueString = strUpdatedMobileProFilePath;
                    }
                }

                InsertUpdateDelete(psqlMobileProSqliteTransactionV10, "Attachment", dtrAttachments, true, null, false, null);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to upgrade existing app data after app update. " + e.Message, e);
            }

        }
    }
}
