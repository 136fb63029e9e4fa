/*
 * When a record's ID changes, moves the Advanced Notes attached to it over to the new ID. The move
 * covers both the local NoteDetail table and the upload XML already queued for NoteDetail. All
 * reads and writes run on the caller's transaction, and any failure is rethrown as a single
 * MobileProException.
 */
using System;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumnFKReference;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Services.TransactionalTablesSVC
{
    class TransactionalTablesSVCV21 : TransactionalTablesSVCV19
    {
        public TransactionalTablesSVCV21()
        {

        }

        protected override void UpdateNoteDetailDocumentKey(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrMobileDBSchemaName, object pobjOldIDFieldValue, object pobjNewIDFieldValue)
        {
            Data.SqliteSchemaUtil.SqliteSchemaUtilV10 psqlSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<Data.SqliteSchemaUtil.SqliteSchemaUtilV10>();
            UploadSyncQueueStoreV10 suplsynqueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

            try
            {
                // When NoteDetail does not exist in the local schema, nothing is touched: no table
                // rows and no queue entries.
                if (psqlSchemaUtilV10.TableExists(psqlMobileProSqliteTransactionV10, "NoteDetail"))
                {
                    // Parameter values are listed in the order their placeholders appear: new ID,
                    // table name, old ID. Only notes that point at this table and the old key are
                    // moved.
                    psqlMobileProSqliteTransactionV10.Execute("UPDATE NoteDetail SET DocumentKey = @NewID WHERE DocumentTable = @TableName AND DocumentKey = @OldID", new object[] { pobjNewIDFieldValue, pstrMobileDBSchemaName, pobjOldIDFieldValue });
                    
                    //Because the 'NoteDetail' table is being referenced by the 'UploadSyncQueue' table, we need to
                    //sync our update of the 'NoteDetail' records back to corresponding 'UploadSyncQueue' records.
                    foreach (UploadSyncQueueModelV10 uplsynqueModelV10 in suplsynqueStoreV10.FetchByMobileDBSchemaName(psqlMobileProSqliteTransactionV10, "NoteDetail"))
                    {
                        FENREBEXCoreXmlDocument xmlFENREBEXCoreXmlDocument;

                        try
                        {
                            xmlFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(uplsynqueModelV10.mstrFENREBEXRequestXmlDocument);
                        }
                        catch (Exception excep)
                        {
                            // A queued document that fails to parse aborts the whole update. The
                            // raw XML is attached as detail text so the bad document can be
                            // inspected.
                            throw new MobileProException(excep.Message, "FENREBEX XML that failed to load:\n" + uplsynqueModelV10.mstrFENREBEXRequestXmlDocument, excep, StatusMessageType.Generic);
                        }

                        for (int i = 0; i < xmlFENREBEXCoreXmlDocument.RecordXmlNodeCount(); i++)
                        {
                            FENREBEXRecordXmlNode xmlRecord = xmlFENREBEXCoreXmlDocument.GetRecordXmlNode(i);

                            if (xmlRecord.ValueExists("DocumentTable") && xmlRecord.ValueExists("DocumentKey"))
                            {
                                // The old ID is converted to text before comparing, so an old ID
                                // of 42 matches a DocumentKey of "42". The table name must match
                                // exactly.
                                if (xmlRecord.GetValue("DocumentTable").Equals(pstrMobileDBSchemaName) && Convert.ToString(pobjOldIDFieldValue).Equals(xmlRecord.GetValue("DocumentKey")))
                                {
                                    xmlRecord.SetValue("DocumentKey", pobjNewIDFieldValue);
                                }
                            }
                        }

                        uplsynqueModelV10.mstrFENREBEXRequestXmlDocument = xmlFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString();
                        // Every NoteDetail queue entry is reformatted and saved, including entries
                        // that had no matching node.
                        suplsynqueStoreV10.Update(psqlMobileProSqliteTransactionV10, uplsynqueModelV10);
                    }
                }
            }
            catch (Exception excep)
            {
                // This also wraps the parse error raised above, so that error arrives nested
                // inside this message.
                throw new MobileProException("Error when updating Advanced Notes records with new ID.", excep, StatusMessageType.Generic);
            }
        }
    }
}
