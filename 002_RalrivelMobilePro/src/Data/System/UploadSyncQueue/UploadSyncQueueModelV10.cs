/*
 * Holds one UploadSyncQueue row: which record of which schema table is queued for upload, whether
 * it is new, deleted or a workflow transition, the request XML sent, its status and the last error
 * text. RootErrorMessage hands the stored error to UploadSyncQueueStoreV10 to extract its root
 * part. VerboseErrorMessage builds a readable multi-line report from the fields alone. The create
 * date starts at the minimum SQL date constant, and the status starts at the enum's default value
 * because no initializer is given.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using System;

namespace Ralrivel.MobilePro.Data.System.UploadSyncQueue
{

    ///<summary>
    ///
    /// <para>Class:  UploadSyncQueueModelV10</para>
    ///
    /// <para>Description:  Model for UploadSyncQueue Table.</para>
    ///
    ///</summary>
    public class UploadSyncQueueModelV10
    {

        /// <summary>
        /// RowID
        /// </summary>
        public int mintRowID = -1;

        /// <summary>
        /// RecordID
        /// </summary>
        public String mstrRecordID = String.Empty;

        /// <summary>
        /// MobileDBSchemaName
        /// </summary>
        public String mstrMobileDBSchemaName = String.Empty;

        /// <summary>
        /// CreateDate
        /// </summary>
        public DateTime mdatCreateDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        /// <summary>
        /// IsWorkflowTransition
        /// </summary>
        public Boolean mblnIsWorkflowTransition = false;

        /// <summary>
        /// IsNewRecord
        /// </summary>
        public Boolean mblnIsNewRecord = false;

        /// <summary>
        /// IsDeletedRecord
        /// </summary>
        public Boolean mblnIsDeletedRecord = false;

        /// <summary>
        /// FENREBEXRequestXmlDocument
        /// </summary>
        public String mstrFENREBEXRequestXmlDocument = String.Empty;

        /// <summary>
        /// Status
        /// </summary>
        public UploadSyncQueueStatus menumStatus;

        /// <summary>
        /// ErrorMessage
        /// </summary>
        public String mstrErrorMessage = String.Empty;

        /// <summary>
        /// IsRepeatedErrorMessage
        /// </summary>
        public bool mblnIsRepeatedErrorMessage = false;

        public String RootErrorMessage()
        {
            // A new store is made through the version factory on each call, and the full stored
            // message is its input.
            return
                    MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>().ExtractRootServerSyncErrorMessage(this.mstrErrorMessage);
        }

        public String VerboseErrorMessage()
        {
            UploadSyncQueueStoreV10 psqlUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

            // Each flag prints as Boolean.TrueString or Boolean.FalseString, and the create date
            // uses DateTime's default format for the current culture. The sync error block appears
            // only when the message has non-whitespace text, with trailing whitespace trimmed. The
            // request XML always comes last, inserted as is.
            return
                @"Mobile Pro Upload Sync Record:" +
                "\n\nMobileDBSchema Name: '" + this.mstrMobileDBSchemaName + "'\n" +
                "\nRecord ID: '" + this.mstrRecordID + "'" +
                "\nCreate Date: '" + this.mdatCreateDate.ToString() + "'" +
                "\nIs New Record: '" + (this.mblnIsNewRecord ? Boolean.TrueString : Boolean.FalseString) + "'" +
                "\nIs Workflow Transition: '" + (this.mblnIsWorkflowTransition ? Boolean.TrueString : Boolean.FalseString) + "'" +
                "\nIs Deleted Record: '" + (this.mblnIsDeletedRecord ? Boolean.TrueString : Boolean.FalseString) + @"'" + 
                (!String.IsNullOrWhiteSpace(this.mstrErrorMessage) ? "\n" + 
                "\nSync Error Message:" + this.mstrErrorMessage.TrimEnd() : String.Empty) + 
                "\n\nFENREBEXRequestXmlDocument:\n\n" + this.mstrFENREBEXRequestXmlDocument;
        }
    }
}
