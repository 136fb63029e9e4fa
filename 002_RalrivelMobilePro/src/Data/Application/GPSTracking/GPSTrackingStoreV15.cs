/*
 * Stores GPS tracking data in SQLite and queues it for upload. Each position becomes a
 * MobileGPSActivity row whose key comes from the overridable GetRecordPrimaryKey. If the last
 * upload queue entry for that table is still small, the row's fields are also appended as a record
 * node to that entry's request XML. When no entry exists or the last one is too large, the row
 * takes the plain insert path instead. Alongside this, the store sets the current user's tracking
 * status in UserProfile, checks that both tracking tables exist, and purges old activity rows that
 * no longer await sync.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrivel.MobilePro.Data.Application.GPSTracking
{
    internal class GPSTrackingStoreV15 : DynamicTableStoreV10
    {
        /// <summary>
        /// Table names shared with the subclass and used in the SQL and record calls below.
        /// </summary>
        public const string cstrMobileGPSActivityTable = "MobileGPSActivity";
        public const string cstrShiftHoursTable = "ShiftHours";
        public const string cstrUserProfileTable = "UserProfile";

        public GPSTrackingStoreV15() : base() { }

        /// <summary>
        /// This update the userprofile table's FPMobileGPSTrackingStatus to given pstrFPMobileGPSTrackingStatus parameter.
        /// </summary>
        /// <param name="psqlMobileProSqliteTransactionV10"></param>
        public void UpdateUserProfileGPSTrackingStatus(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrFPMobileGPSTrackingStatus)
        {
            //UserProfile dtabtle record to use.
            DynamicTableRecordV10 dtrUserProfile = new DynamicTableRecordV10();

            // Only the signed-in user's UserProfile row is fetched. If that row is missing,
            // nothing is written and no error is raised.
            try
            {
                dtrUserProfile = Fetch(psqlMobileProSqliteTransactionV10, GPSTrackingStoreV24.cstrUserProfileTable, MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID);

                if (dtrUserProfile != null)
                {
                    dtrUserProfile["FPMobileGPSTrackingStatus"].ValueString = pstrFPMobileGPSTrackingStatus;

                    InsertUpdateDelete(psqlMobileProSqliteTransactionV10, cstrUserProfileTable, dtrUserProfile, false);
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a MobileProException tagged as an SQLite error, with
                // the original kept as the inner exception.
                throw new MobileProException("Error trying to update GPSTracking Status in UserProfile Table.", e, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// This method checks if 2 GPS tracking tables (MobileGPSActivity, ShiftHours) are exists or not, and return true if both tables exists otherwise false.
        /// </summary>
        public bool GPSTrackingTablesExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // An uninitialized database counts as zero tables. The result is true only when both
            // MobileGPSActivity and ShiftHours are present, so one table alone gives false.
            return (psqlMobileProSqliteConnectionV10.IsDatabaseInitialized() ? psqlMobileProSqliteConnectionV10.ExecuteScalar<long>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND (name = 'MobileGPSActivity' or name = 'ShiftHours')") : 0) == 2;
        }

        /// <summary>
        /// This method delete MobileGPSActivity record which transaction date is less and equals to 'pdatMaxActivityDate' parameter
        /// and flag for MOBILEPROISPENDINGSYNC is 0.
        /// </summary>
        /// <param name="psqlFPSqliteTransactionV10"></param>
        /// <param name="pdatMaxActivityDate"></param>
        /// <returns></returns>
        public int Delete(MobileProSqliteConnectionV10 psqlFPSqliteTransactionV10, DateTime pdatMaxActivityDate)
        {
            // Deletes rows dated on or before the given date but keeps any still pending sync, so
            // unsent positions stay in the table. Returns what Execute reports.
            return psqlFPSqliteTransactionV10.Execute("DELETE FROM MobileGPSActivity WHERE ActivityDate <= @pdatMaxActivityDate AND MOBILEPROISPENDINGSYNC = 0", pdatMaxActivityDate);
        }

        public void InsertUpdateGPSActivityUpboundSyncQueueRecord(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, Position pgeoPosition)
        {
            UploadSyncQueueStoreV10 sqlUploadSyncQueueTable = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

            //pdtrMobileGPSActivityRecord dynamic table record
            DynamicTableRecordV10 dtrMobileGPSActivityRecord;
            //List of UploadSyncQueueModelV10
            List<UploadSyncQueueModelV10> lstUploadSyncQueueModelV10s = new List<UploadSyncQueueModelV10>();
            //sqlUploadSyncQueueModelV10 to load single model entity
            UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueModelV10>();
            //fenrebexRequestDocument to convert sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument to FENREBEXCoreXmlDocument.
            FENREBEXCoreXmlDocument fenrebexRequestDocument = null;

            // Every step shares the caller's transaction, and any exception is wrapped in the
            // catch below.
            try
            {
                //New instance of MobileGPSActivity dynamic table record
                dtrMobileGPSActivityRecord = NewRecord(cstrMobileGPSActivityTable, psqlMobileProSqliteTransactionV10);

                //MobileTouch Index is used for Sql Server table's primary key.
                int? nintMTRecord = GetRecordPrimaryKey(psqlMobileProSqliteTransactionV10);

                // The key comes from the virtual GetRecordPrimaryKey, so a subclass decides how
                // new keys are numbered.
                dtrMobileGPSActivityRecord["record"].ValueInt = nintMTRecord;
                // The timestamp is stored in local time. When it is copied into the queue XML
                // below, DateTime values are turned back to UTC.
                dtrMobileGPSActivityRecord["ActivityDate"].ValueDateTime = pgeoPosition.Timestamp.DateTime.ToLocalTime();
                dtrMobileGPSActivityRecord["EmployeeCode"].ValueString = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrEmployeeCode;
                dtrMobileGPSActivityRecord["UserID"].ValueString = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID;
                // Device ID and activity type are stored empty, and battery level and charging
                // state are stored as zero.
                dtrMobileGPSActivityRecord["DeviceID"].ValueString = "";
                dtrMobileGPSActivityRecord["ActivityType"].ValueString = "";
                dtrMobileGPSActivityRecord["Latitude"].ValueDouble = pgeoPosition.Latitude;
                dtrMobileGPSActivityRecord["Longitude"].ValueDouble = pgeoPosition.Longitude;
                dtrMobileGPSActivityRecord["Accuracy"].ValueDouble = pgeoPosition.Accuracy;
                dtrMobileGPSActivityRecord["Speed"].ValueDouble = pgeoPosition.Speed;
                dtrMobileGPSActivityRecord["Altitude"].ValueDouble = pgeoPosition.Altitude;
                dtrMobileGPSActivityRecord["BatteryLevel"].ValueString = "0";
                dtrMobileGPSActivityRecord["BatteryIsCharging"].ValueInt = 0;

                //Fetching (MobileGPSActivity) related upbound sync queue table's record.
                lstUploadSyncQueueModelV10s = sqlUploadSyncQueueTable.FetchByMobileDBSchemaName(psqlMobileProSqliteTransactionV10, GPSTrackingStoreV15.cstrMobileGPSActivityTable);

                //If no FENREBEXRequestXmlDocument exists in upbound sync queue then insert new.
                if (lstUploadSyncQueueModelV10s.Count == 0)
                {
                    InsertUpdateDelete(psqlMobileProSqliteTransactionV10, cstrMobileGPSActivityTable, dtrMobileGPSActivityRecord);
                }
                else
                {
                    //Getting the last record (XMLDocument)
                    sqlUploadSyncQueueModelV10 = lstUploadSyncQueueModelV10s.LastOrDefault();

                    fenrebexRequestDocument = new FENREBEXCoreXmlDocument(sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);

                    //If XMLDocument's innerxml size is greater than 38000 then create new XML record.
                    if (fenrebexRequestDocument.InnerXml.Length > 38000)
                    {
                        InsertUpdateDelete(psqlMobileProSqliteTransactionV10, cstrMobileGPSActivityTable, dtrMobileGPSActivityRecord);
                    }
                    else //else append record to last XML record
                    {
                        FENREBEXRecordXmlNode currentRecordXmlNode = fenrebexRequestDocument.AppendRecordXmlNode();

                        //Adding of dynamic table record dictionary into FENREBEXRecordXmlNode.
                        foreach (KeyValuePair<string, DynamicTableFieldV10> keyValuePair in dtrMobileGPSActivityRecord)
                        {
                            // Columns whose names start with MobilePro, ignoring case, and the
                            // ModifyDate column are left out of the uploaded record.
                            if (!(keyValuePair.Key.StartsWith("MobilePro", StringComparison.OrdinalIgnoreCase))
                                && !(keyValuePair.Key.Equals("ModifyDate", StringComparison.OrdinalIgnoreCase)))
                            {
                                // Each value is written in one of four forms. Nulls are written as
                                // null, and DateTime values are converted to UTC. BIT columns
                                // become the strings true or false, where only a ValueInt of 1
                                // gives true. Anything else is written as its raw value.
                                if (keyValuePair.Value.IsValueNull())
                                {
                                    currentRecordXmlNode.SetValueNull(keyValuePair.Key);
                                }
                                else if (keyValuePair.Value.Value.GetType() == typeof(DateTime) || keyValuePair.Value.Value.GetType() == typeof(DateTime?))
                                {
                                    currentRecordXmlNode.SetValue(keyValuePair.Key, ((DateTime)keyValuePair.Value.Value).ToUniversalTime());
                                }
                                else if ((keyValuePair.Value.msqlMobileDBSchemaColumnModelV10 != null) && (keyValuePair.Value.msqlMobileDBSchemaColumnModelV10.menmDataType == SqlServerFieldDataType.BIT))
                                {
                                    currentRecordXmlNode.SetValue(keyValuePair.Key, keyValuePair.Value.ValueInt == 1 ? "true" : "false");
                                }
                                else
                                {
                                    currentRecordXmlNode.SetValue(keyValuePair.Key, keyValuePair.Value.Value);
                                }
                            }
                        }

                        // The amended XML is serialized back into the queue model. The GPS row is
                        // then stored with true as the fourth argument, unlike the
                        // default-argument inserts above, and the queue entry is updated, both in
                        // the same transaction.
                        sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = fenrebexRequestDocument.AsNicelyFormattedXmlString();

                        //Storing GPS record
                        InsertUpdateDelete(psqlMobileProSqliteTransactionV10, cstrMobileGPSActivityTable, dtrMobileGPSActivityRecord, true);

                        sqlUploadSyncQueueTable.Update(psqlMobileProSqliteTransactionV10, sqlUploadSyncQueueModelV10);
                    }
                }
            }
            catch (Exception e)
            {
                throw new MobileProException("Error creating upbound record for GPSTracking.", e, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Plus binds tighter than ??, so an empty table, where the largest key is null, yields 1,
        /// and a largest key of 41 yields 42.
        /// </summary>
        protected virtual int? GetRecordPrimaryKey(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            return FetchLargestIntegerPrimaryKey(psqlMobileProSqliteTransactionV10, cstrMobileGPSActivityTable, "record") + 1 ?? 1;
        }
    }
}
