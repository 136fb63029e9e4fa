namespace Ralrivel.MobilePro.Data.Application.TransactionalHistory {
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text;

    /// <summary>
    /// Database interaction class for Transactional History v23
    /// Version Number - v205, v227
    /// Version Note - Version v215, Edits for v23.3
    /// Version Note - Version v227, Refactoring of view source
    /// </summary>
    internal class TransactionalHistoryStoreV23 : TransactionalHistoryStoreV15 {
        /// <summary>
        /// Update the Company Equipment's "MobileProIsHistory" flag to complete (1). This flag is set when we sync the History marked Equipment to determine if we have synced the Company Equipment locally.
        /// </summary>
        /// <param name="psqlMobileProSqliteTransactionV10">Mobile Profosqlite transaction</param>
        /// <param name="pstrAddressIDList">Address ID list for the Equipments to update the flag</param>
        /// <param name="pstrLineIDList">Line ID list for the Equipments to update the flag</param>
        /// <param name="penmHistorySyncStatus">history sync status enum</param>
        /// <returns>the number of records affected</returns>
        public override int UpdateCompanyEquipmentIsHistorySyncCompletedFlag(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrAddressIDList, string pstrLineIDList, HISTORYSYNCSTATUS penmHistorySyncStatus) {
            StringBuilder sbdAddressIDList = new StringBuilder();
            StringBuilder sbdLineIDList = new StringBuilder();
            // -1 means no update ran because both lists were blank. 0 means the update ran but
            // matched no rows.
            int intRecordsAffected = -1;
            string strIDWhereClause = "";

            // At least one list must hold an ID. Otherwise the statement would end in a bare
            // WHERE.
            if (!string.IsNullOrWhiteSpace(pstrAddressIDList) || !string.IsNullOrWhiteSpace(pstrLineIDList)) {
                if (!string.IsNullOrWhiteSpace(pstrAddressIDList)) {
                    foreach (string strAddressID in pstrAddressIDList.Split(',')) {
                        if (sbdAddressIDList.Length > 0)
                            sbdAddressIDList.Append(',');
                        // Each ID is wrapped in single quotes, with embedded quotes doubled, so
                        // for example a'b becomes 'a''b'.
                        sbdAddressIDList.Append("'" + strAddressID.Replace("'", "''") + "'");
                    }

                    if (sbdAddressIDList.Length > 0)
                        strIDWhereClause = " AddressID in (" + sbdAddressIDList.ToString() + ") ";
                }

                if (!string.IsNullOrWhiteSpace(pstrLineIDList)) {
                    foreach (string strLineID in pstrLineIDList.Split(',')) {
                        if (sbdLineIDList.Length > 0)
                            sbdLineIDList.Append(',');
                        sbdLineIDList.Append("'" + strLineID.Replace("'", "''") + "'");
                    }

                    if (sbdLineIDList.Length > 0) {
                        if (strIDWhereClause.Length > 0)
                            strIDWhereClause += " or ";
                        // Equipment rows are matched on LineID, while incidents use
                        // EquipmentLineID. The two are joined with OR.
                        strIDWhereClause += "LineID in (" + sbdLineIDList.ToString() + ")";
                    }
                }

                // The status column name is the one defined for incidents. It is used for the
                // CompanyEquipment table as well, so both tables must have that column.
                intRecordsAffected = psqlMobileProSqliteTransactionV10.Execute(string.Format("update CompanyEquipment set {0} = {1} where ", cstrEditableIncidentTableFieldName_MobileProIsHistorySyncComplete, (int)penmHistorySyncStatus) + strIDWhereClause);
            }

            return intRecordsAffected;
        }
    }
}
