/*
 * Overrides the unsigned-report lookup with queries on the Attachment rows for one link value
 * whose DocumentName contains Unsigned.pdf.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;

namespace Ralrivel.MobilePro.Data.Application.Attachment
{
    internal class AttachmentStoreV22 : AttachmentStoreV13
    {
        public AttachmentStoreV22() : base() { }

        public override int GetDocumentIndexOfLastUnsignedReport(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrLinkValue)
        {
            int lastDocumentIndex = -1;
            string lastDocumentIndexQuery = @"Select DocumentIndex from Attachment where LinkValue = @LinkValue and DocumentName like '%Unsigned.pdf%' order by DocumentIndex Desc Limit 1";

            // query to check if unsigned document exists for linkValue
            string unsignedReportsCountQuery = @"Select Count(*) from Attachment where LinkValue = @LinkValue and DocumentName like '%Unsigned.pdf%' order by DocumentIndex Desc Limit 1";
            // The count query runs first so that -1 stays the result when no unsigned report
            // exists. Otherwise the highest matching DocumentIndex is returned; for example,
            // indexes 3 and 7 give 7.
            if (psqlMobileProSqliteConnectionV10.ExecuteScalar<int>(unsignedReportsCountQuery, pstrLinkValue) > 0)
            {
                lastDocumentIndex = psqlMobileProSqliteConnectionV10.ExecuteScalar<int>(lastDocumentIndexQuery, pstrLinkValue);
            }

            return lastDocumentIndex;
        }
    }
}
