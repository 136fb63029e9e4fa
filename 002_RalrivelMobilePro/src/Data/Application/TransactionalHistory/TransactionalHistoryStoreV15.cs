namespace Ralrivel.MobilePro.Data.Application.TransactionalHistory
{
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.DynamicTable;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using Ralrivel.MobilePro.Data.System.MobileDBSchema;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text;

    /// <summary>
    /// Database interaction class for Transactional History v15
    /// Version Number - 176, 177
    /// Version Note - Version 177, Tail fix
    /// </summary>
    internal class TransactionalHistoryStoreV15 : DynamicTableStoreV10
    {
        /// <summary>
        /// Enum for the history syncing status
        /// </summary>
        public enum HISTORYSYNCSTATUS
        {
            /// <summary>
            /// Target record not synced
            /// </summary>
            NotSynced,
            /// <summary>
            /// Target record already synced
            /// </summary>
            Synced,
            /// <summary>
            /// Target record hasn't been synced yet, but requested from a history request
            /// </summary>
            PendingSync
        }

        /// <summary>
        /// Fetch the Customer Addresses.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">database connection</param>
        /// <returns>a single string of the Customer Address IDs</returns>
        public string FetchCustomerAddressIDs(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // The result is a comma-joined list such as "12,15,40", or an empty string when no row
            // is found.
            StringBuilder sbdlstCustomerAddressIDs = new StringBuilder();

            // UNION drops duplicates across both tables, so an address used by an incident and by
            // equipment appears once. The DISTINCT keywords add nothing beyond that.
            using (Microsoft.Data.Sqlite.SqliteDataReader sqlrdrAddressIDs = psqlMobileProSqliteConnectionV10.ExecuteDataReader("select distinct AddressID from Incident\r\n" +
"union\r\n" +
"select distinct AddressID from CompanyEquipment"))
            {
                while (sqlrdrAddressIDs.Read())
                {
                    // A comma goes in only after the first value, so the list never starts or ends
                    // with one.
                    if (sbdlstCustomerAddressIDs.Length > 0)
                        sbdlstCustomerAddressIDs.Append(",");
                    // GetValue copes with any column type, and the value is written as text by
                    // StringBuilder.Append(object). A NULL AddressID comes back as DBNull and adds
                    // an empty entry.
                    sbdlstCustomerAddressIDs.Append(sqlrdrAddressIDs.GetValue(0));
                }
            }

            return sbdlstCustomerAddressIDs.ToString();
        }

        /// <summary>
        /// Fetch the Company Equpiment ID list. Forms the list by fetching pages.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">database connection</param>
        /// <returns>a single string of the Company Equipment ID list</returns>
        public string FetchCompanyEquipmentIDList(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // A record count of -1 with offset 0 is passed on, so the whole table is fetched as
            // one page. SQLite reads a negative LIMIT as no limit.
            return MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>().
                FetchPageOfParentRecordIDs(psqlMobileProSqliteConnectionV10, "CompanyEquipment", -1, 0);
        }

        /// <summary>
        /// Fetch the a single page of Parent Record IDs. Parent Record IDs will only return IDs of records that are History, @MobileProIsHistory = 1.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">database connection</param>
        /// <param name="psqlMobileDBSchemaModelV10">MobileDBSchemaModel</param>
        /// <param name="pintRecordCount">number of records to fetch</param>
        /// <param name="pintOffset">number of records to offset</param>
        /// <returns>a comma separated list of the records</returns>
        public string FetchPageOfHistoryParentRecordIDs(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, int pintRecordCount, int pintOffset)
        {
            // The ID field and table name come from the schema model, so callers don't repeat
            // them.
            return FetchPageOfHistoryParentRecordIDs(psqlMobileProSqliteConnectionV10, psqlMobileDBSchemaModelV10.mstrIDFieldName, psqlMobileDBSchemaModelV10.mstrName, pintRecordCount, pintOffset);
        }

        /// <summary>
        /// Fetch the a single page of Parent Record IDs. Parent Record IDs will only return IDs of records that are History, @MobileProIsHistory = 1.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">database connection</param>
        /// <param name="pstrFieldName">the name of the field to fetch</param>
        /// <param name="pstrTableName">the name of the table to fetch the parent record ids from.</param>
        /// <param name="pintRecordCount">number of records to fetch</param>
        /// <param name="pintOffset">number of records to offset</param>
        /// <returns>a comma separated list of the records</returns>
        public string FetchPageOfHistoryParentRecordIDs(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrFieldName, string pstrTableName, int pintRecordCount, int pintOffset)
        {
            StringBuilder sbdlstRecords = new StringBuilder();

            // The field and table names are formatted straight into the SQL, so they must be real
            // identifiers from the schema. Only rows with MobileProIsHistory = 1 are returned.
            // Without an ORDER BY, the row order between pages is not fixed.
            using (Microsoft.Data.Sqlite.SqliteDataReader sqlrdrRecords = psqlMobileProSqliteConnectionV10.ExecuteDataReader(string.Format("select distinct {0} from {1} where MobileProIsHistory = 1 limit {2} offset {3}", pstrFieldName, pstrTableName, pintRecordCount, pintOffset)))
            {
                while (sqlrdrRecords.Read())
                {
                    if (sbdlstRecords.Length > 0)
                        sbdlstRecords.Append(",");
                    // GetString needs text IDs. A NULL value would throw here.
                    sbdlstRecords.Append(sqlrdrRecords.GetString(0));
                }
            }

            return sbdlstRecords.ToString();
        }

        /// <summary>
        /// Fetch the Work Order Line #.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">database connection</param>
        /// <returns>a single string of Work Order Line #</returns>
        public string FetchIncidentNumberList(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            StringBuilder sbdlstIncidentLines = new StringBuilder();

            // Only rows with MobileProIsHistory = 0 are listed, which are the live incidents.
            using (Microsoft.Data.Sqlite.SqliteDataReader sqlrdrIncidentLines = psqlMobileProSqliteConnectionV10.ExecuteDataReader("select IncidentNumber from Incident where MobileProIsHistory = 0"))
            {
                while (sqlrdrIncidentLines.Read())
                {
                    if (sbdlstIncidentLines.Length > 0)
                        sbdlstIncidentLines.Append(",");
                    sbdlstIncidentLines.Append(sqlrdrIncidentLines.GetValue(0));
                }
            }

            return sbdlstIncidentLines.ToString();
        }

        /// <summary>
        /// Update the Incidents "MobileProIsHistory" flag to complete (1). This flag is set when we sync the History marked Incidents to determine if we have synced the Incidents locally.
        /// </summary>
        /// <param name="psqlMobileProSqliteTransactionV10">Mobile Profosqlite transaction</param>
        /// <param name="pstrAddressIDList">Address ID list for the Incidents to update the flag</param>
        /// <param name="pstrLineIDList">Line ID list for the Incidents to update the flag</param>
        /// <param name="penmHistorySyncStatus">history sync status enum</param>
        /// <returns>the number of records affected</returns>
        public int UpdateIncidentIsHistorySyncCompletedFlag(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrAddressIDList, string pstrLineIDList, HISTORYSYNCSTATUS penmHistorySyncStatus)
        {
            StringBuilder sbdAddressIDList = new StringBuilder();
            StringBuilder sbdLineIDList = new StringBuilder();
            // -1 is returned when both lists are blank and no update runs. The caller can tell
            // this apart from 0 rows matched.
            int intRecordsAffected = -1;
            string strIDWhereClause = "";

            // If this guard were removed, an empty WHERE clause would reach the SQL and the
            // statement would fail.
            if (!string.IsNullOrWhiteSpace(pstrAddressIDList) || !string.IsNullOrWhiteSpace(pstrLineIDList))
            {
                if (!string.IsNullOrWhiteSpace(pstrAddressIDList))
                {
                    foreach (string strAddressID in pstrAddressIDList.Split(','))
                    {
                        if (sbdAddressIDList.Length > 0)
                            sbdAddressIDList.Append(',');
                        // Each ID is quoted as an SQL literal, with single quotes doubled. For
                        // example, O'Hara becomes 'O''Hara'. Entries are not trimmed, so "1, 2"
                        // matches " 2" with its leading space.
                        sbdAddressIDList.Append("'" + strAddressID.Replace("'", "''") + "'");
                    }

                    if (sbdAddressIDList.Length > 0)
                        strIDWhereClause = " AddressID in (" + sbdAddressIDList.ToString() + ") ";
                }

                if (!string.IsNullOrWhiteSpace(pstrLineIDList))
                {
                    foreach (string strLineID in pstrLineIDList.Split(','))
                    {
                        if (sbdLineIDList.Length > 0)
                            sbdLineIDList.Append(',');
                        sbdLineIDList.Append("'" + strLineID.Replace("'", "''") + "'");
                    }

                    if (sbdLineIDList.Length > 0)
                    {
                        // The two lists are joined with OR, so a row matching either an address or
                        // a line gets the new status.
                        if (strIDWhereClause.Length > 0)
                            strIDWhereClause += " or ";
                        strIDWhereClause += "EquipmentLineID in (" + sbdLineIDList.ToString() + ")";
                    }
                }

                // The enum is stored as its number: NotSynced 0, Synced 1, PendingSync 2.
                // Reordering the enum would change what the stored values mean.
                intRecordsAffected = psqlMobileProSqliteTransactionV10.Execute(string.Format("update Incident set {0} = {1} where ", cstrEditableIncidentTableFieldName_MobileProIsHistorySyncComplete, (int)penmHistorySyncStatus) + strIDWhereClause);
            }

            return intRecordsAffected;
        }

        /// <summary>
        /// Update the Company Equipment's "MobileProIsHistory" flag to complete (1). This flag is set when we sync the History marked Equipment to determine if we have synced the Company Equipment locally.
        /// </summary>
        /// <param name="psqlMobileProSqliteTransactionV10">Mobile Profosqlite transaction</param>
        /// <param name="pstrAddressIDList">Address ID list for the Equipments to update the flag</param>
        /// <param name="pstrLineIDList">Line ID list for the Equipments to update the flag</param>
        /// <param name="penmHistorySyncStatus">history sync status enum</param>
        /// <returns>the number of records affected</returns>
        public virtual int UpdateCompanyEquipmentIsHistorySyncCompletedFlag(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrAddressIDList, string pstrLineIDList, HISTORYSYNCSTATUS penmHistorySyncStatus)
        {
            // This version makes no change and reports 0 rows. TransactionalHistoryStoreV23
            // overrides it.
            return 0;
        }
    }
}
