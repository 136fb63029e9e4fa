namespace Ralrivel.MobilePro.Data.Application.TransactionalHistory
{
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Data.System.MobileDBSchema;
    using global::System.Text;

    /// <summary>
    /// Database interaction class for Transactional History v25
    /// Version Number - v230, v232, v239, v243
    /// Version Note - Version v230, Edits
    /// Version Note - Version v239, Equipment fix
    /// Version Note - Version v243, Lines exmpt
    /// </summary>
    internal class TransactionalHistoryStoreV25 : TransactionalHistoryStoreV23 {

        /// <summary>
        /// Fetch the Customer Addresses.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">database connection</param>
        /// <param name="penmHistorySyncStatus">History Sync status to filter on</param>
        /// <returns>a single string of the Customer Address IDs</returns>
        public string FetchCustomerAddressIDsWithStatus(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, HISTORYSYNCSTATUS penmHistorySyncStatus)
        {
            StringBuilder sbdlstCustomerAddressIDs = new StringBuilder();

            // The same status column and enum number filter both tables. UNION then removes any
            // address found in both.
            using (Microsoft.Data.Sqlite.SqliteDataReader sqlrdrAddressIDs = psqlMobileProSqliteConnectionV10.ExecuteDataReader(string.Format("select distinct AddressID from Incident where {0} = {1}", cstrEditableIncidentTableFieldName_MobileProIsHistorySyncComplete, (int)penmHistorySyncStatus) + 
            " union" + 
            string.Format(" select distinct AddressID from CompanyEquipment where {0} = {1}", cstrEditableIncidentTableFieldName_MobileProIsHistorySyncComplete, (int)penmHistorySyncStatus)))
            {
                while (sqlrdrAddressIDs.Read())
                {
                    if (sbdlstCustomerAddressIDs.Length > 0)
                        sbdlstCustomerAddressIDs.Append(",");
                    // A NULL AddressID adds an empty entry between commas.
                    sbdlstCustomerAddressIDs.Append(sqlrdrAddressIDs.GetValue(0));
                }
            }

            return sbdlstCustomerAddressIDs.ToString();
        }

        /// <summary>
        /// Fetch the Company Equpiment ID list. Forms the list by fetching pages.
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">database connection</param>
        /// <param name="penmHistorySyncStatus">History Sync status to filter on</param>
        /// <returns>a single string of the Company Equipment ID list</returns>
        public string FetchCompanyEquipmentIDListWithStatus(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, HISTORYSYNCSTATUS penmHistorySyncStatus) {
            // The ID column of CompanyEquipment is read from the schema at run time rather than
            // fixed in the SQL.
            MobileDBSchemaStoreV10 sqlMobileDBSchemaStore = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();

            StringBuilder sbdlstCompanyEquipmentIDs = new StringBuilder();
            MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = sqlMobileDBSchemaStore.Fetch(psqlMobileProSqliteConnectionV10, "CompanyEquipment");

            // Unlike the paged fetch, there is no MobileProIsHistory filter here. Only the sync
            // status is tested.
            using (Microsoft.Data.Sqlite.SqliteDataReader sqlrdrCompanyEquipmentIDs = psqlMobileProSqliteConnectionV10.ExecuteDataReader(string.Format("select {0} from CompanyEquipment where {1} = {2}", sqlMobileDBSchemaModelV10.mstrIDFieldName, cstrEditableIncidentTableFieldName_MobileProIsHistorySyncComplete, (int)penmHistorySyncStatus))) {
                while (sqlrdrCompanyEquipmentIDs.Read()) {
                    if (sbdlstCompanyEquipmentIDs.Length > 0)
                        sbdlstCompanyEquipmentIDs.Append(",");
                    // GetString needs a text ID column. A NULL ID throws.
                    sbdlstCompanyEquipmentIDs.Append(sqlrdrCompanyEquipmentIDs.GetString(0));
                }
            }

            return sbdlstCompanyEquipmentIDs.ToString();
        }
    }
}
