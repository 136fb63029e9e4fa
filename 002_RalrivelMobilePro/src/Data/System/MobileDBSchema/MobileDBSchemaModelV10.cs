/*
 * Holds one schema entry's settings as plain public fields: names, SQL text, table flags, transfer
 * names and sync-tracking IDs, dates and parent-ID lists. Every DateTime field here starts at
 * FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1 rather than default(DateTime).
 * mblnIsChildFullSyncComplete starts as true; the other Boolean fields start false. Later versions
 * extend the class by inheritance, and V25 overrides the display name.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using System;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    public class MobileDBSchemaModelV10
    {
        /// <summary>
        /// Strips every space from mstrEntity, for example "Work Order" becomes "WorkOrder".
        /// Returns null when mstrEntity is null.
        /// </summary>
        public String AttachmentLinkType { get { return mstrEntity?.Replace(" ", ""); } }
        /// <summary>
        /// Returns mstrEntity unchanged here; it is virtual so that subclasses can supply another
        /// display name.
        /// </summary>
        public virtual String UserFriendyMobileDBSchemaName { get { return mstrEntity; } }
        public String mstrApplication;
        public long mlngDependencyOrder;
        public String mstrEntity;
        public String mstrExportFENREBEXTransferName;
        public SqlServerFieldDataType menmIDFieldDataType; 
        public String mstrIDFieldName;
        public String mstrImportFENREBEXTransferName;
        public Boolean mblnIsEditableTable;
        public Boolean mblnIsLookupTable;
        public Boolean mblnIsMetadataTable;
        public Boolean mblnIsDifferentialSyncComplete; 
        public Boolean mblnIsFullSyncComplete; 
        public String mstrLastFullSyncID;
        public String mstrLastSyncID;
        public Boolean mblnIsInitialSyncComplete;
        public Boolean mblnIsInitialExtendedSyncComplete;
        public String mstrLastInitialExtendedSyncID;      
        public String mstrName;
        public String mstrSQLStatement;
        public String mstrSQLTableName;
        public MobileDBSchemaType menmType;
        public String mstrSQLMobileDBSchemaTableName;
        public String mstrMenuEntryId;
        public String mstrMenuEntrySQLiteRecordCountQuery;
        public String mstrDefaultFormName;
        public String mstrInitialSyncParentIDsList;
        public String mstrInitialExtendedSyncParentIDsList;
        public String mstrFullSyncParentIDsList;
        public String mstrDifferentialSyncParentIDsList;
        public DateTime mdatDifferentialSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatDifferentialSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatLastFullSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatFullSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatFullSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatLastSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatInitialSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatInitialSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatLastInitialExtendedSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatInitialExtendedSyncFromDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatInitialExtendedSyncUpToDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public DateTime mdatModifyDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        /// <summary>
        /// Starts as true, unlike the other Boolean flags in this class.
        /// </summary>
        public Boolean mblnIsChildFullSyncComplete = true;
        public String mstrLastChildFullSyncID;
        public DateTime mdatLastChildFullSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
        public String mstrChildFullSyncParentIDsList;
    };
}
