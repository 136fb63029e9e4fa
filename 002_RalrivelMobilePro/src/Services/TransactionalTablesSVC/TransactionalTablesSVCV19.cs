/*
 * Rewrites the create and update flags on each record node of a queued upload request, using the
 * local row's MOBILEPROISNEW value to decide whether the server should treat the node as a create
 * or an update. Nodes marked for deletion keep their flags as they are. The rewritten XML is
 * stored back only on the passed queue model.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;

namespace Ralrivel.MobilePro.Services.TransactionalTablesSVC
{
    class TransactionalTablesSVCV19 : TransactionalTablesSVCV17
    {
        public TransactionalTablesSVCV19()
        {

        }

        protected override void AddFENREBEXCreateOrUpdateFlag(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, Data.System.UploadSyncQueue.UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            FENREBEXCoreXmlDocument xmlFENREBEXCoreXmlDocument;
            DynamicTableStoreV10 sdyntblStoreV10;
            DynamicTableRecordV10 sdyntblRecordV10;

            xmlFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);

            sdyntblStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

            for (int i = 0; i < xmlFENREBEXCoreXmlDocument.RecordXmlNodeCount(); i++)
            {
                FENREBEXRecordXmlNode xmlRecord = xmlFENREBEXCoreXmlDocument.GetRecordXmlNode(i);

                // GetValueBoolean is reached only when the delete value exists and is non-empty. A
                // node with an empty or false delete value falls through and is classified like
                // any other node.
                if (xmlRecord.ValueExists("FENREBEXDeleteRecord") && !xmlRecord.ValueIsEmpty("FENREBEXDeleteRecord"))
                {
                    if (xmlRecord.GetValueBoolean("FENREBEXDeleteRecord")) continue;
                }

                //It is not a record delete so we have to figure out it it is a create or an update.
                sdyntblRecordV10 = sdyntblStoreV10.Fetch(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, xmlRecord.GetValue(psqlMobileDBSchemaModelV10.mstrIDFieldName));

                // Both old flags are cleared first, so a node whose local row is missing or has no
                // MOBILEPROISNEW column is sent with neither flag.
                xmlRecord.RemoveValue("FENREBEXCreateRecord");
                xmlRecord.RemoveValue("FENREBEXUpdateRecord");

                if (sdyntblRecordV10 != null && sdyntblRecordV10.ContainsKey("MOBILEPROISNEW"))
                {
                    // For example, MOBILEPROISNEW 1 sets FENREBEXCreateRecord to true, while 0 or
                    // any other value sets FENREBEXUpdateRecord to true.
                    if (sdyntblRecordV10["MOBILEPROISNEW"].ValueInt == 1)
                    {
                        xmlRecord.SetValue("FENREBEXCreateRecord", true);
                    }
                    else
                    {
                        xmlRecord.SetValue("FENREBEXUpdateRecord", true);
                    }
                }
            }

            // Only the model field changes here; the queue table itself is not updated by this
            // method.
            psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = xmlFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString();
        }
    }
}
