/*
 * Extends the upload pipeline inherited from TransactionalTablesSVCV10. It stamps a checklist
 * version date onto queued IncidentTask uploads, widens the check for earlier errored queue
 * entries to records linked through foreign keys, stamps each request document with a stored
 * sequence number and client ID, and advances that sequence after a transfer. The errored-entry
 * check first asks the base class. It then walks foreign-key references upward to referenced
 * parent tables and, failing that, downward to referencing child tables, recursing through the
 * queue entries found at each step. The sequence number is read from the user profile store inside
 * the caller's transaction and copied onto the in-memory profile, and it is incremented only for
 * transfers that take part in sequence validation.
 */
using System;
using System.Collections.Generic;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumnFKReference;
using Ralrivel.MobilePro.Data.System.MProUserProfile;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Services.TransactionalTablesSVC
{
    class TransactionalTablesSVCV17 : TransactionalTablesSVCV10
    {
        public TransactionalTablesSVCV17()
        {

        }

        /// <summary>
        /// Reads ChecklistVersionDate from the local IncidentTask row whose ID is the queue entry's
        /// record ID and writes it into the queued request XML. The reformatted XML is stored back
        /// only on the passed queue model; nothing is written to the database here.
        /// </summary>
        protected override void AddIncidentTaskChecklistVersionDateTimeField(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            FENREBEXCoreXmlDocument xmlUpdateRequestFENREBEXCoreXmlDocument;
            DynamicTableStoreV10 sdyntbDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            DynamicTableRecordV10 sdyntblDynamicTableRecordV10;
            DateTime? dtChecklistVersionDate = null;

            try
            {
                sdyntblDynamicTableRecordV10 = sdyntbDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "IncidentTask", psqlUploadSyncQueueModelV10.mstrRecordID);

                if (sdyntblDynamicTableRecordV10 != null && sdyntblDynamicTableRecordV10.ContainsKey("ChecklistVersionDate")) dtChecklistVersionDate = sdyntblDynamicTableRecordV10["ChecklistVersionDate"].ValueDateTime;

                // If the row is missing, lacks the column, or holds no date, the request XML is
                // left exactly as queued.
                if (dtChecklistVersionDate.HasValue)
                {
                    xmlUpdateRequestFENREBEXCoreXmlDocument = new FENREBEXCoreXmlDocument(psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);

                    for (int i = 0; i < xmlUpdateRequestFENREBEXCoreXmlDocument.RecordXmlNodeCount(); i++)
                    {
                        // Every record node gets the same date. ToUniversalTime treats an
                        // unspecified-kind value as local time, so the value sent is shifted by
                        // the device's UTC offset.
                        xmlUpdateRequestFENREBEXCoreXmlDocument.GetRecordXmlNode(i).SetValue("ChecklistVersionDate", dtChecklistVersionDate.Value.ToUniversalTime());
                    }

                    psqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = xmlUpdateRequestFENREBEXCoreXmlDocument.ToNicelyFormattedXmlString();
                }
            }
            catch (Exception excep)
            {
                // Any failure, including XML parsing, is rethrown as one MobileProException with
                // the original as the inner exception.
                throw new MobileProException("Failed to add Checklist version date to Checklist Item upload record.", excep, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Returns true when an earlier queue entry for this record, or for a record linked to it
        /// by foreign key, is in Error or DeferredError. The checks run in order and stop at the
        /// first hit: the base class, then the parent direction, then the child direction.
        /// </summary>
        protected override bool AssociatedErroredUploadSyncQueueRecordExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            bool blnAssociatedErroredUploadSyncQueueRecordExists = base.AssociatedErroredUploadSyncQueueRecordExists(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10);

            if (!blnAssociatedErroredUploadSyncQueueRecordExists)
            {
                //if we haven't found the issue by checking the parent table, check the child tables that reference us also.
                blnAssociatedErroredUploadSyncQueueRecordExists = AssociatedErroredUploadSyncQueueRecordExistsRecursive(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10, psqlUploadSyncQueueModelV10.mintRowID, true);

                //if we haven't found the issue by checking the parent table,  and we haven't found the issue from the child table, check all associated child tables.
                if (!blnAssociatedErroredUploadSyncQueueRecordExists)
                {
                    // The starting row ID is passed as the cutoff in both passes, so only entries
                    // queued before this one can count.
                    blnAssociatedErroredUploadSyncQueueRecordExists = AssociatedErroredUploadSyncQueueRecordExistsRecursive(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10, psqlUploadSyncQueueModelV10.mintRowID, false);
                }
            }

            return blnAssociatedErroredUploadSyncQueueRecordExists;
        }

        /// <summary>
        /// Follows foreign-key links from one queue entry in a single direction, fixed by
        /// pblnParentCheck. It reports whether any entry reached is errored and older than the
        /// starting entry. pintRowID stays the starting entry's row ID at every level of recursion,
        /// so it is the cutoff for every comparison.
        /// </summary>
        private bool AssociatedErroredUploadSyncQueueRecordExistsRecursive(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, int pintRowID, bool pblnParentCheck)
        {
            MobileDBSchemaColumnFKReferenceStoreV17 sdbschemacolFKRefStoreV17 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnFKReferenceStoreV17>();
            List<MobileDBSchemaColumnFKReferenceModelV17> larrFKRef;
            List<UploadSyncQueueModelV10> larrUploadSyncQueueModelV10;
            DynamicTableRecordV10 sdyntblDynamicTableRecordV10;
            DynamicTableStoreV10 sdyntbDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            bool blnAssociatedErroredUploadSyncQueueRecordExists;

            // Row ID order stands for queue order. On the first call the entry's own row ID equals
            // pintRowID, so the start itself is never reported. For example, a start at row 10
            // with status Error gives false here, while a linked entry at row 7 with DeferredError
            // gives true.
            if (psqlUploadSyncQueueModelV10.mintRowID < pintRowID && (psqlUploadSyncQueueModelV10.menumStatus == UploadSyncQueueStatus.DeferredError || psqlUploadSyncQueueModelV10.menumStatus == UploadSyncQueueStatus.Error))
            {
                blnAssociatedErroredUploadSyncQueueRecordExists = true;
                return blnAssociatedErroredUploadSyncQueueRecordExists;
            }
            else
            {
                blnAssociatedErroredUploadSyncQueueRecordExists = false;
            }

            try
            {
                sdyntblDynamicTableRecordV10 = sdyntbDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, psqlUploadSyncQueueModelV10.mstrRecordID);

                // If the local row no longer exists, no links can be followed and the result stays
                // false.
                if (sdyntblDynamicTableRecordV10 != null)
                {
                    if (pblnParentCheck)
                    {
                        // Parent direction: references in which this table holds the foreign-key
                        // column pointing at another table.
                        larrFKRef = sdbschemacolFKRefStoreV17.FetchByTableName(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName);
                    }
                    else
                    {
                        // Child direction: references in which other tables point at this table.
                        larrFKRef = sdbschemacolFKRefStoreV17.FetchByReferencedTableName(psqlMobileProSqliteConnectionV10, psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName);
                    }

                    foreach (MobileDBSchemaColumnFKReferenceModelV17 sdbschemacolFKRefModelV17 in larrFKRef)
                    {
                        // A link is followed only when this row has the relevant column with a
                        // non-null value. That is the foreign-key column when looking up, and the
                        // referenced column when looking down.
                        if ((pblnParentCheck && sdyntblDynamicTableRecordV10.ContainsKey(sdbschemacolFKRefModelV17.mstrColumnName) && sdyntblDynamicTableRecordV10[sdbschemacolFKRefModelV17.mstrColumnName].Value != null) || (!pblnParentCheck && sdyntblDynamicTableRecordV10.ContainsKey(sdbschemacolFKRefModelV17.mstrReferencedColumnName) && sdyntblDynamicTableRecordV10[sdbschemacolFKRefModelV17.mstrReferencedColumnName].Value != null))
                        {
                            MobileProApp.Instance.GetMobileDBSchemaModelV10(sdbschemacolFKRefModelV17.mstrReferencedTableName, psqlMobileProSqliteConnectionV10);

                            if (pblnParentCheck)
                            {
                                // Finds queue entries in the referenced table whose referenced
                                // column equals this row's foreign-key value.
                                larrUploadSyncQueueModelV10 = FetchAssociatedUploadSyncQueueRecords(psqlMobileProSqliteConnectionV10, sdyntblDynamicTableRecordV10, sdbschemacolFKRefModelV17.mstrReferencedTableName, sdbschemacolFKRefModelV17.mstrReferencedColumnName, sdbschemacolFKRefModelV17.mstrColumnName, pintRowID);
                            }
                            else
                            {
                                // Finds queue entries in the referencing table whose foreign-key
                                // column equals this row's referenced-column value.
                                larrUploadSyncQueueModelV10 = FetchAssociatedUploadSyncQueueRecords(psqlMobileProSqliteConnectionV10, sdyntblDynamicTableRecordV10, sdbschemacolFKRefModelV17.mstrTableName, sdbschemacolFKRefModelV17.mstrColumnName, sdbschemacolFKRefModelV17.mstrReferencedColumnName, pintRowID);
                            }

                            foreach (UploadSyncQueueModelV10 sulsyncqueModelV10 in larrUploadSyncQueueModelV10)
                            {
                                // The recursion keeps the same direction, so a parent search never
                                // turns into a child search partway down.
                                blnAssociatedErroredUploadSyncQueueRecordExists = AssociatedErroredUploadSyncQueueRecordExistsRecursive(psqlMobileProSqliteConnectionV10, sulsyncqueModelV10, pintRowID, pblnParentCheck);

                                if (blnAssociatedErroredUploadSyncQueueRecordExists) break;
                            }

                            // Breaking out of both loops returns true at the first errored entry,
                            // without fetching any further references.
                            if (blnAssociatedErroredUploadSyncQueueRecordExists) break;
                        }
                    }
                }
            }
            catch (Exception excep)
            {
                // The message names the table being walked at the level where the failure
                // happened.
                throw new MobileProException("Failed to calculate if previous associated errored upload sync queue changes exist for " + psqlUploadSyncQueueModelV10.mstrMobileDBSchemaName + " record.", excep, StatusMessageType.Generic);
            }

            return blnAssociatedErroredUploadSyncQueueRecordExists;
        }

        /// <summary>
        /// Looks up queued changes for pstrTableName whose pstrColumnName matches this record's
        /// value in pstrValueColumnName. The record must contain pstrValueColumnName, which the
        /// caller has already checked.
        /// </summary>
        private List<UploadSyncQueueModelV10> FetchAssociatedUploadSyncQueueRecords(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, DynamicTableRecordV10 psqlDynamcTableRecordV10, string pstrTableName, string pstrColumnName, string pstrValueColumnName, int pintRowID)
        {
            UploadSyncQueueStoreV10 suplsynqueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
            MobileDBSchemaModelV10 smobdsysMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrTableName, psqlMobileProSqliteConnectionV10);

            // The schema lookup supplies the target table's ID field name; that name and the
            // pintRowID cutoff are passed straight to the queue store query.
            return suplsynqueStoreV10.FetchAssociatedUploadSyncQueueRecords(psqlMobileProSqliteConnectionV10, pstrTableName, pstrColumnName, smobdsysMobileDBSchemaModelV10.mstrIDFieldName, psqlDynamcTableRecordV10[pstrValueColumnName].Value, pintRowID);
        }

        protected override void SetXmlRequestFENREBEXCoreXmlDocumentAttributes(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FENREBEXCoreXmlDocument pxmlRequestFENREBEXCoreXmlDocument)
        {
            MProUserProfileStoreV17 smprourStoreV17 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV17>();

            // Reads the current sequence number through the caller's transaction and stamps it on
            // the request, then copies it to the cached profile so the cache holds the number just
            // sent.
            pxmlRequestFENREBEXCoreXmlDocument.Sequence = smprourStoreV17.GetFENREBEXSequenceNumber(psqlMobileProSqliteTransactionV10);
            MobileProApp.Instance.MProUserProfileModelV17.mintFENREBEXSequenceNumber = pxmlRequestFENREBEXCoreXmlDocument.Sequence;
            // The client ID is the profile's mobile device record ID, taken from the cached
            // profile rather than the store.
            pxmlRequestFENREBEXCoreXmlDocument.ClientID = MobileProApp.Instance.MProUserProfileModelV17.mstrUserProfileMobileDeviceRecordID;
        }

        protected override void IncrementFENREBEXSequence(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, FENREBEXCoreXmlDocument pxmlRequestFENREBEXCoreXmlDocument, FENREBEXCoreXmlDocument pxmlResponseFENREBEXCoreXmlDocument)
        {
            MProUserProfileStoreV17 smprourStoreV17 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV17>();

            // The response document is not consulted; only the request's transfer name decides
            // whether the stored number advances.
            if (TransferSupportsFENREBEXSequenceValidation(pxmlRequestFENREBEXCoreXmlDocument.TransferName))
            {
                smprourStoreV17.IncrementFENREBEXSequenceNumber(psqlMobileProSqliteTransactionV10);
            }
        }

        /// <summary>
        /// Every transfer takes part in sequence validation except the one named below. For that
        /// transfer, exchanges leave the stored sequence number unchanged.
        /// </summary>
        protected virtual bool TransferSupportsFENREBEXSequenceValidation(string pstrTransferName)
        {
            bool blnTransferSupportsFENREBEXSequenceValidation = true;

            // The transfer name is matched ordinally and case-insensitively.
            if (pstrTransferName.Equals("RalrivelMobileProUpdateRalrivelSys-UserProfile-InImport", StringComparison.OrdinalIgnoreCase))
            {
                blnTransferSupportsFENREBEXSequenceValidation = false;
            }

            return blnTransferSupportsFENREBEXSequenceValidation;
        }
    }
}
