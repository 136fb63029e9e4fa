// Stand-in: the Ralrivel web server's per-table transfers (not a package): the export, import and history
// transfers each MobileDBSchema row names, a table def's live transfer, the incident history and the
// Business Central stock transfer, all answered from the server's database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;
using Ralrivel.DataTransferService;

namespace RalrivelServer
{
    public partial class TransferHandlers
    {
        #region Schema tables
        /// <summary>
        /// One MobileDBSchema row and the columns of the server table it names.
        /// </summary>
        private class SchemaTable
        {
            public string mstrName;
            public string mstrSQLTableName;
            public string mstrIDFieldName;
            public string mstrIDFieldDataType;
            public string mstrEntity;
            public string mstrSyncDateFieldName;
            public Dictionary<string, string> mdicColumnTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            public bool IsIntegerID => mstrIDFieldDataType == "INT" || mstrIDFieldDataType == "SMALLINT" || mstrIDFieldDataType == "TINYINT";
        }

        /// <summary>
        /// The schema row whose given transfer column holds the name, or null.
        /// </summary>
        private SchemaTable FetchSchemaTable(string pstrTransferColumnName, string pstrValue)
        {
            SchemaTable fptSchemaTable = null;

            using (SqliteDataReader sqlSchemaReader = ExecuteReader("SELECT Name, SQLTableName, IDFieldName, IDFieldDataType, Entity, SyncDateFieldName FROM MobileDBSchema WHERE [" + pstrTransferColumnName + "] = @Value AND @Value <> ''", pstrValue))
            {
                if (sqlSchemaReader.Read())
                {
                    fptSchemaTable = new SchemaTable
                    {
                        mstrName = sqlSchemaReader.GetString(0),
                        mstrSQLTableName = sqlSchemaReader.GetString(1),
                        mstrIDFieldName = sqlSchemaReader.GetString(2),
                        mstrIDFieldDataType = sqlSchemaReader.GetString(3),
                        mstrEntity = sqlSchemaReader.GetString(4),
                        mstrSyncDateFieldName = sqlSchemaReader.GetString(5)
                    };
                }
            }

            if (fptSchemaTable != null)
            {
                LoadColumnTypes(fptSchemaTable.mstrSQLTableName, fptSchemaTable.mdicColumnTypes);
            }

            return fptSchemaTable;
        }

        private void LoadColumnTypes(string pstrSQLTableName, Dictionary<string, string> pdicColumnTypes)
        {
            using (SqliteDataReader sqlColumnReader = ExecuteReader("SELECT name, upper(type) FROM pragma_table_info(@Table)", pstrSQLTableName))
            {
                while (sqlColumnReader.Read())
                {
                    pdicColumnTypes[sqlColumnReader.GetString(0)] = sqlColumnReader.GetString(1);
                }
            }
        }

        /// <summary>
        /// A transfer named by a MobileDBSchema row (export, history export or import) or by a table
        /// def (live table); any other name is refused as the server refuses an inactive transfer.
        /// </summary>
        private void ExecuteTableTransfer(string pstrTransferName, FENREBEXCoreXmlDocument pxmlRequestXmlDocument, FENREBEXCoreXmlDocument pxmlResponseXmlDocument)
        {
            SchemaTable fptSchemaTable;
            object objLiveTable = ExecuteScalar("SELECT BaseTable FROM TableDef WHERE TransferName = @TransferName AND @TransferName <> ''", pstrTransferName);

            if ((fptSchemaTable = FetchSchemaTable("ExportFENREBEXTransferName", pstrTransferName)) != null)
            {
                ExportTablePage(fptSchemaTable, pxmlRequestXmlDocument.GetRecordXmlNode(0), pxmlResponseXmlDocument, false);
            }
            else if ((fptSchemaTable = FetchSchemaTable("ExportHistoryFENREBEXTransferName", pstrTransferName)) != null)
            {
                ExportTablePage(fptSchemaTable, pxmlRequestXmlDocument.GetRecordXmlNode(0), pxmlResponseXmlDocument, true);
            }
            else if ((fptSchemaTable = FetchSchemaTable("ImportFENREBEXTransferName", pstrTransferName)) != null)
            {
                ImportRecords(fptSchemaTable, pxmlRequestXmlDocument, pxmlResponseXmlDocument);
            }
            else if (objLiveTable != null)
            {
                LiveTablePage(objLiveTable.ToString(), pxmlRequestXmlDocument.GetRecordXmlNode(0), pxmlResponseXmlDocument);
            }
            else
            {
                pxmlResponseXmlDocument.AppendErrorRecord("Cannot find Active FENREBEX Transfer '" + pstrTransferName + "'");
            }
        }
        #endregion

        #region Exports
        /// <summary>
        /// One page of a table's rows after (LastExportedModifyDate, LastExportedPrimaryKey): the
        /// on-demand keys when sent (PrimaryKeys), else the rows whose column or parent is in each
        /// &lt;Column&gt;List/&lt;Parent&gt;List sent, else the employee's rows, within
        /// SyncFromDate/SyncUpToDate on the table's sync date field; deleted rows only when
        /// IncludeRecordsToBeDeleted. A history export answers the closed rows (Status 'Closed' or
        /// 'Completed').
        /// </summary>
        private void ExportTablePage(SchemaTable pfptSchemaTable, FENREBEXRecordXmlNode pfptRequestRecord, FENREBEXCoreXmlDocument pxmlResponseXmlDocument, bool pblnIsHistory)
        {
            List<string> lstConditions = new List<string>();
            List<object> lstValues = new List<object>();
            string strIDColumn = "[" + pfptSchemaTable.mstrIDFieldName + "]";
            string strLastExportedPrimaryKey = pfptRequestRecord.GetValue("LastExportedPrimaryKey", string.Empty);

            lstConditions.Add("(ModifyDate > @Date OR (ModifyDate = @Date AND " + strIDColumn + " > @Key))");
            lstValues.Add(NormalizeDateTime(pfptRequestRecord.GetValue("LastExportedModifyDate", FENREBEXRecordXmlNode.MIN_SQLDATETIMELITERAL_1900_1_1)));
            lstValues.Add(pfptSchemaTable.IsIntegerID ? (object)(long.TryParse(strLastExportedPrimaryKey, out long lngKey) ? lngKey : long.MinValue) : strLastExportedPrimaryKey);

            string strPrimaryKeys = pfptRequestRecord.GetValue("PrimaryKeys", string.Empty);
            if (strPrimaryKeys.Length > 0)
            {
                lstConditions.Add(InCondition(strIDColumn, strPrimaryKeys, lstValues));
            }
            else
            {
                List<string> lstListConditions = new List<string>();
                foreach (string strFieldName in pfptRequestRecord.GetAllValueFieldNames().Where(strName => strName.EndsWith("List", StringComparison.Ordinal)))
                {
                    string strListName = strFieldName.Substring(0, strFieldName.Length - "List".Length);
                    object objColumn = pfptSchemaTable.mdicColumnTypes.ContainsKey(strListName) ? strListName :
                        ExecuteScalar("SELECT f.\"from\" FROM pragma_foreign_key_list(@Table) f JOIN MobileDBSchema s ON s.SQLTableName = f.\"table\" AND s.Name = @Parent", pfptSchemaTable.mstrSQLTableName, strListName);
                    if (objColumn != null)
                    {
                        lstListConditions.Add(InCondition("[" + objColumn + "]", pfptRequestRecord.GetValue(strFieldName), lstValues));
                    }
                }
                // The rows of the parents the device holds; a history export asks for the past rows
                // of any of the addresses, lines or numbers it sends.
                if (lstListConditions.Count > 0)
                {
                    lstConditions.Add("(" + string.Join(pblnIsHistory ? " OR " : " AND ", lstListConditions) + ")");
                }
                bool blnParentListSent = lstListConditions.Count > 0;

                // Projects and their tasks: every one at the project sync level "All Projects", else the employee's.
                if (blnParentListSent == false && pfptSchemaTable.mdicColumnTypes.ContainsKey("EmployeeCode") && pfptRequestRecord.GetValue("EmployeeCode", string.Empty).Length > 0
                    && pfptRequestRecord.GetValue("ProjectSyncLevel", string.Empty) != "All Projects")
                {
                    lstConditions.Add("EmployeeCode = @EmployeeCode");
                    lstValues.Add(pfptRequestRecord.GetValue("EmployeeCode"));
                }

                if (pfptSchemaTable.mstrSyncDateFieldName.Length > 0 && pfptRequestRecord.ValueExists("SyncFromDate") && pfptRequestRecord.ValueExists("SyncUpToDate"))
                {
                    lstConditions.Add("[" + pfptSchemaTable.mstrSyncDateFieldName + "] >= @SyncFromDate AND [" + pfptSchemaTable.mstrSyncDateFieldName + "] <= @SyncUpToDate");
                    lstValues.Add(NormalizeDateTime(pfptRequestRecord.GetValue("SyncFromDate")));
                    lstValues.Add(NormalizeDateTime(pfptRequestRecord.GetValue("SyncUpToDate")));
                }
            }

            if (pfptSchemaTable.mdicColumnTypes.ContainsKey("MobileProRecordIsDeleted") && pfptRequestRecord.GetValueBoolean("IncludeRecordsToBeDeleted", false) == false)
            {
                lstConditions.Add("MobileProRecordIsDeleted = 0");
            }

            if (pblnIsHistory && pfptSchemaTable.mdicColumnTypes.ContainsKey("Status"))
            {
                lstConditions.Add("Status IN ('Closed', 'Completed')");
            }

            int intRowCount = 0;
            using (SqliteDataReader sqlRowReader = ExecuteReader("SELECT * FROM [" + pfptSchemaTable.mstrSQLTableName + "] WHERE " + string.Join(" AND ", lstConditions) +
                " ORDER BY ModifyDate, " + strIDColumn + " LIMIT " + (cintExportPageSize + 1), lstValues.ToArray()))
            {
                while (sqlRowReader.Read() && intRowCount < cintExportPageSize)
                {
                    AppendRow(pxmlResponseXmlDocument.AppendRecordXmlNode(), sqlRowReader);
                    intRowCount++;
                }

                // A row left over means there is at least one more page.
                pxmlResponseXmlDocument.IsLastPageToProcess = intRowCount < cintExportPageSize || sqlRowReader.Read() == false;
            }
        }

        /// <summary>
        /// COLUMN IN (...) over a comma-separated list the app sends (values may be quoted); an empty
        /// list matches nothing.
        /// </summary>
        private static string InCondition(string pstrColumn, string pstrCommaSeparatedValues, List<object> plstValues)
        {
            string[] arrValues = pstrCommaSeparatedValues.Split(',').Select(strValue => strValue.Trim().Trim('\'')).Where(strValue => strValue.Length > 0).ToArray();
            if (arrValues.Length == 0)
            {
                return "0 = 1";
            }

            List<string> lstParameterNames = new List<string>();
            foreach (string strValue in arrValues)
            {
                lstParameterNames.Add("@In" + plstValues.Count);
                plstValues.Add(long.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long lngValue) ? (object)lngValue : strValue);
            }
            return pstrColumn + " IN (" + string.Join(", ", lstParameterNames) + ")";
        }

        /// <summary>
        /// The closed incidents at the addresses and with the incident numbers sent, the newest
        /// HistoryRecordCount per address, paged by (CreateDate, ID) and marked with the
        /// MobileProRecordDate/MobileProRecordID the app pages by.
        /// </summary>
        private void ExportIncidentHistoryPage(FENREBEXRecordXmlNode pfptRequestRecord, FENREBEXCoreXmlDocument pxmlResponseXmlDocument)
        {
            List<object> lstValues = new List<object>
            {
                NormalizeDateTime(pfptRequestRecord.GetValue("LastExportedCreateDate", FENREBEXRecordXmlNode.MIN_SQLDATETIMELITERAL_1900_1_1)),
                long.TryParse(pfptRequestRecord.GetValue("LastExportedPrimaryKey", "0"), out long lngKey) ? lngKey : 0L
            };
            string strAddressCondition = InCondition("AddressID", pfptRequestRecord.GetValue("AddressIDList", string.Empty), lstValues);
            string strIncidentNumberCondition = InCondition("IncidentNumber", pfptRequestRecord.GetValue("IncidentNumberList", string.Empty), lstValues);
            lstValues.Add(pfptRequestRecord.GetValueInteger("HistoryRecordCount", 5));

            int intRowCount = 0;
            using (SqliteDataReader sqlRowReader = ExecuteReader(
                "SELECT * FROM (SELECT i.*, i.CreateDate AS MobileProRecordDate, i.ID AS MobileProRecordID, " +
                "row_number() OVER (PARTITION BY i.AddressID ORDER BY i.CreateDate DESC) AS AddressRank FROM Incident i " +
                "WHERE i.Status = 'Closed' AND (i.CreateDate > @Date OR (i.CreateDate = @Date AND i.ID > @Key)) AND (" + strAddressCondition + " OR " + strIncidentNumberCondition + ")) " +
                "WHERE AddressRank <= @HistoryRecordCount ORDER BY CreateDate, ID LIMIT " + (cintExportPageSize + 1), lstValues.ToArray()))
            {
                while (sqlRowReader.Read() && intRowCount < cintExportPageSize)
                {
                    AppendRow(pxmlResponseXmlDocument.AppendRecordXmlNode(), sqlRowReader);
                    intRowCount++;
                }
                pxmlResponseXmlDocument.IsLastPageToProcess = intRowCount < cintExportPageSize || sqlRowReader.Read() == false;
            }
        }

        /// <summary>
        /// One page of a live table (a table def's TransferName): the rows matching the link field and
        /// the search fields (FIELD_FENREBEXFilterOperator "*" = contains), sorted and paged as asked,
        /// with the matching row count on each row.
        /// </summary>
        private void LiveTablePage(string pstrSQLTableName, FENREBEXRecordXmlNode pfptRequestRecord, FENREBEXCoreXmlDocument pxmlResponseXmlDocument)
        {
            Dictionary<string, string> dicColumnTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            LoadColumnTypes(pstrSQLTableName, dicColumnTypes);

            List<string> lstConditions = new List<string> { "1 = 1" };
            List<string> lstSearches = new List<string>();
            List<object> lstValues = new List<object>();
            string strLinkField = pfptRequestRecord.GetValue("FENREBEXLinkField", string.Empty);
            if (dicColumnTypes.ContainsKey(strLinkField) && pfptRequestRecord.ValueExists("FENREBEXLinkValue"))
            {
                lstConditions.Add("[" + strLinkField + "] = @Link");
                lstValues.Add(pfptRequestRecord.GetValue("FENREBEXLinkValue"));
            }
            foreach (string strFieldName in pfptRequestRecord.GetAllValueFieldNames().Where(strName => strName.EndsWith("_FENREBEXFilterOperator", StringComparison.Ordinal)))
            {
                string strColumn = strFieldName.Substring(0, strFieldName.Length - "_FENREBEXFilterOperator".Length);
                if (dicColumnTypes.ContainsKey(strColumn))
                {
                    lstSearches.Add("[" + strColumn + "] LIKE @Search" + lstValues.Count);
                    lstValues.Add("%" + pfptRequestRecord.GetValue(strColumn, string.Empty) + "%");
                }
            }
            if (lstSearches.Count > 0)
            {
                // The app sends the one search text for every searchable field: any of them matching is a match.
                lstConditions.Add("(" + string.Join(" OR ", lstSearches) + ")");
            }

            string strWhere = " WHERE " + string.Join(" AND ", lstConditions);
            long lngRecordCount = Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM [" + pstrSQLTableName + "]" + strWhere, lstValues.ToArray()));
            string strSortColumn = pfptRequestRecord.GetValue("FENREBEXSortColumn", string.Empty);
            string strOrderBy = dicColumnTypes.ContainsKey(strSortColumn) ? " ORDER BY [" + strSortColumn + "] " + (pfptRequestRecord.GetValue("FENREBEXSortDirection", "ASC").Equals("DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC") : string.Empty;
            int intPageSize = pfptRequestRecord.GetValueInteger("FENREBEXMaxRecordsPerPage", cintExportPageSize);
            int intPageNumber = Math.Max(pfptRequestRecord.GetValueInteger("FENREBEXCurrentPageNumber", 1), 1);

            using (SqliteDataReader sqlRowReader = ExecuteReader("SELECT * FROM [" + pstrSQLTableName + "]" + strWhere + strOrderBy +
                " LIMIT " + intPageSize + " OFFSET " + ((intPageNumber - 1) * intPageSize), lstValues.ToArray()))
            {
                while (sqlRowReader.Read())
                {
                    FENREBEXRecordXmlNode fptRecord = pxmlResponseXmlDocument.AppendRecordXmlNode();
                    AppendRow(fptRecord, sqlRowReader);
                    fptRecord.SetValue("FENREBEXRecordCount", lngRecordCount.ToString(CultureInfo.InvariantCulture));
                }
            }
            pxmlResponseXmlDocument.IsLastPageToProcess = true;
        }

        /// <summary>
        /// Moves the quantity of the item from one location to the other, refusing more than the
        /// source holds, sets the van stock rows of both locations to their new quantity (synced
        /// next) and answers the target location's new quantity.
        /// </summary>
        private void TransferInventory(FENREBEXRecordXmlNode pfptRequestRecord, FENREBEXRecordXmlNode pfptResponseRecord)
        {
            string strItemNumber = pfptRequestRecord.GetValue("BCItemNumber");
            int intQuantity = pfptRequestRecord.GetValueInteger("QuantityToBeTransferred");
            long lngAvailable = Convert.ToInt64(ExecuteScalar("SELECT coalesce(sum(Quantity), 0) FROM ItemLocationQuantity WHERE BCItemNumber = @Item AND Location = @Location",
                strItemNumber, pfptRequestRecord.GetValue("TransferFromLocation")));

            if (intQuantity <= 0 || intQuantity > lngAvailable)
            {
                pfptResponseRecord.SetValue("Status", "Error");
                pfptResponseRecord.SetValue("ErrorMessage", "Cannot transfer " + intQuantity + " of item '" + strItemNumber + "': location '" + pfptRequestRecord.GetValue("TransferFromLocation") + "' holds " + lngAvailable + ".");
                return;
            }

            ExecuteNonQuery("UPDATE ItemLocationQuantity SET Quantity = Quantity - @Quantity WHERE BCItemNumber = @Item AND Location = @Location", intQuantity, strItemNumber, pfptRequestRecord.GetValue("TransferFromLocation"));
            ExecuteNonQuery("INSERT OR IGNORE INTO ItemLocationQuantity (BCItemNumber, Location, Quantity) VALUES (@Item, @Location, 0)", strItemNumber, pfptRequestRecord.GetValue("TransferToLocation"));
            ExecuteNonQuery("UPDATE ItemLocationQuantity SET Quantity = Quantity + @Quantity WHERE BCItemNumber = @Item AND Location = @Location", intQuantity, strItemNumber, pfptRequestRecord.GetValue("TransferToLocation"));
            ExecuteNonQuery("UPDATE VanStock SET Quantity = (SELECT Quantity FROM ItemLocationQuantity WHERE BCItemNumber = @Item AND Location = StockLocation), ModifyDate = @ModifyDate WHERE ItemERPRecordID = @Item AND StockLocation IN (@From, @To)",
                strItemNumber, NowText(), pfptRequestRecord.GetValue("TransferFromLocation"), pfptRequestRecord.GetValue("TransferToLocation"));

            pfptResponseRecord.SetValue("Status", "Success");
            pfptResponseRecord.SetValue("ErrorMessage", string.Empty);
            pfptResponseRecord.SetValue("NewAvailableQuantity", Convert.ToString(ExecuteScalar("SELECT Quantity FROM ItemLocationQuantity WHERE BCItemNumber = @Item AND Location = @Location",
                strItemNumber, pfptRequestRecord.GetValue("TransferToLocation")), CultureInfo.InvariantCulture));
        }
        #endregion

        #region Imports
        /// <summary>
        /// Applies each uploaded record in its own savepoint: delete (FENREBEXDeleteRecord), insert
        /// with a new server ID, or update; then the workflow action, the attached document and
        /// signatures, and the required fields of the forms on the table. A record that breaks a rule
        /// is rolled back and answered with Status Error and the message.
        /// </summary>
        private void ImportRecords(SchemaTable pfptSchemaTable, FENREBEXCoreXmlDocument pxmlRequestXmlDocument, FENREBEXCoreXmlDocument pxmlResponseXmlDocument)
        {
            for (int intRecord = 0; intRecord < pxmlRequestXmlDocument.RecordXmlNodeCount(); intRecord++)
            {
                FENREBEXRecordXmlNode fptRequestRecord = pxmlRequestXmlDocument.GetRecordXmlNode(intRecord);
                FENREBEXRecordXmlNode fptResponseRecord = pxmlResponseXmlDocument.AppendRecordXmlNode();
                object objID = null;

                ExecuteNonQuery("SAVEPOINT ImportRecord");
                try
                {
                    objID = ImportRecord(pfptSchemaTable, fptRequestRecord);
                    ExecuteNonQuery("RELEASE ImportRecord");
                    fptResponseRecord.SetValue("Status", "Success");
                    fptResponseRecord.SetValue("ErrorMessage", string.Empty);
                }
                catch (Exception ex)
                {
                    ExecuteNonQuery("ROLLBACK TO ImportRecord");
                    ExecuteNonQuery("RELEASE ImportRecord");
                    fptResponseRecord.SetValue("Status", "Error");
                    fptResponseRecord.SetValue("ErrorMessage", ex.Message);
                }

                fptResponseRecord.SetValue(pfptSchemaTable.mstrIDFieldName, Convert.ToString(objID ?? fptRequestRecord.GetValue(pfptSchemaTable.mstrIDFieldName, string.Empty), CultureInfo.InvariantCulture));
                if (pfptSchemaTable.mdicColumnTypes.ContainsKey("IncidentTaskID") && objID != null)
                {
                    // A checklist item answers its task's checklist version, which the app keeps on the task.
                    fptResponseRecord.SetValue("ChecklistVersionDate", Convert.ToString(ExecuteScalar("SELECT t.ChecklistVersionDate FROM IncidentTask t JOIN [" + pfptSchemaTable.mstrSQLTableName + "] r ON r.IncidentTaskID = t.ID WHERE r.[" + pfptSchemaTable.mstrIDFieldName + "] = @ID", objID), CultureInfo.InvariantCulture));
                }
            }

            if (pxmlResponseXmlDocument.RecordXmlNodeCount() > 0 && pxmlRequestXmlDocument.Sequence >= 0)
            {
                // The sequence the device sent is the one the server has now seen from that device.
                ExecuteNonQuery("UPDATE UserProfileMobileDevice SET LastSequence = @Sequence WHERE ID = @ClientID", pxmlRequestXmlDocument.Sequence, pxmlRequestXmlDocument.ClientID);
                pxmlResponseXmlDocument.GetRecordXmlNode(0).SetValue("FENREBEXMobileProServerSequenceNumber", pxmlRequestXmlDocument.Sequence);
            }
        }

        /// <returns>the record's server ID</returns>
        private object ImportRecord(SchemaTable pfptSchemaTable, FENREBEXRecordXmlNode pfptRequestRecord)
        {
            string strTable = "[" + pfptSchemaTable.mstrSQLTableName + "]";
            string strIDColumn = "[" + pfptSchemaTable.mstrIDFieldName + "]";
            object objID = ConvertValue(pfptRequestRecord.GetValue(pfptSchemaTable.mstrIDFieldName), pfptSchemaTable.mstrIDFieldDataType);
            bool blnExists = Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM " + strTable + " WHERE " + strIDColumn + " = @ID", objID)) > 0;

            if (pfptRequestRecord.GetValueBoolean("FENREBEXDeleteRecord", false))
            {
                if (pfptSchemaTable.mdicColumnTypes.ContainsKey("MobileProRecordIsDeleted"))
                {
                    ExecuteNonQuery("UPDATE " + strTable + " SET MobileProRecordIsDeleted = 1, ModifyDate = @ModifyDate WHERE " + strIDColumn + " = @ID", NowText(), objID);
                }
                else
                {
                    ExecuteNonQuery("DELETE FROM " + strTable + " WHERE " + strIDColumn + " = @ID", objID);
                }
                return objID;
            }

            if (blnExists == false)
            {
                if (pfptSchemaTable.IsIntegerID)
                {
                    // A new record comes with the device's temporary ID; the server gives the next one.
                    objID = Convert.ToInt64(ExecuteScalar("SELECT coalesce(max(" + strIDColumn + "), 0) + 1 FROM " + strTable));
                }
                ExecuteNonQuery("INSERT INTO " + strTable + " (" + strIDColumn + ", ModifyDate) VALUES (@ID, @ModifyDate)", objID, NowText());
            }

            // The action is checked against the status the server holds, and then owns the status
            // field: the status the device shows after the action is not taken from the record.
            string strWorkflowStatusField = string.Empty;
            if (pfptRequestRecord.ValueExists("FENREBEXWorkflowProcessCode") && pfptRequestRecord.ValueExists("FENREBEXWorkflowProcessAction"))
            {
                strWorkflowStatusField = ApplyWorkflowAction(strTable, strIDColumn, objID, pfptRequestRecord.GetValue("FENREBEXWorkflowProcessCode"), pfptRequestRecord.GetValue("FENREBEXWorkflowProcessAction"));
            }

            foreach (string strFieldName in pfptRequestRecord.GetAllValueFieldNames())
            {
                if (pfptSchemaTable.mdicColumnTypes.ContainsKey(strFieldName) && strFieldName.Equals(pfptSchemaTable.mstrIDFieldName, StringComparison.OrdinalIgnoreCase) == false &&
                    strFieldName.Equals(strWorkflowStatusField, StringComparison.OrdinalIgnoreCase) == false &&
                    strFieldName.Equals("ModifyDate", StringComparison.OrdinalIgnoreCase) == false && strFieldName.StartsWith("MobilePro", StringComparison.OrdinalIgnoreCase) == false)
                {
                    object objValue = pfptRequestRecord.ValueIsNull(strFieldName) ? null : ConvertValue(pfptRequestRecord.GetValue(strFieldName), pfptSchemaTable.mdicColumnTypes[strFieldName]);
                    if ((strFieldName == "Document" || strFieldName == "Thumbnail") && string.IsNullOrEmpty(objValue as string) == false)
                    {
                        // The document and its thumbnail are kept apart, for KBOutputDocument.aspx; the row keeps no copy.
                        StoreDocument(objID, strFieldName == "Document" ? "Content" : "Thumbnail", Convert.FromBase64String(objValue.ToString()));
                        objValue = string.Empty;
                    }
                    ExecuteNonQuery("UPDATE " + strTable + " SET [" + strFieldName + "] = @Value WHERE " + strIDColumn + " = @ID", objValue, objID);
                }
                else if (strFieldName.StartsWith("Signature_", StringComparison.Ordinal) && strFieldName.EndsWith("_Base64Image", StringComparison.Ordinal) && pfptRequestRecord.ValueIsEmpty(strFieldName) == false)
                {
                    StoreSignature(pfptSchemaTable, objID, strFieldName.Substring("Signature_".Length, strFieldName.Length - "Signature_".Length - "_Base64Image".Length), pfptRequestRecord.GetValue(strFieldName));
                }
            }

            CheckRequiredFields(pfptSchemaTable, objID);
            ExecuteNonQuery("UPDATE " + strTable + " SET ModifyDate = @ModifyDate WHERE " + strIDColumn + " = @ID", NowText(), objID);
            return objID;
        }

        /// <summary>
        /// Sets the record's status to the action's next status, when the action may start from the
        /// record's current status.
        /// </summary>
        /// <returns>the status field of the workflow process</returns>
        private string ApplyWorkflowAction(string pstrTable, string pstrIDColumn, object pobjID, string pstrWorkflowProcessCode, string pstrActionName)
        {
            string strStatusField = Convert.ToString(ExecuteScalar("SELECT StatusField FROM WorkflowProcess WHERE WorkFlowProcessCode = @Code", pstrWorkflowProcessCode));
            object objNextStatus = ExecuteScalar("SELECT NextStatusCode FROM WorkFlowActions WHERE WorkFlowProcessCode = @Code AND ActionName = @Action", pstrWorkflowProcessCode, pstrActionName);
            if (string.IsNullOrEmpty(strStatusField) || objNextStatus == null)
            {
                throw new Exception("Workflow action '" + pstrActionName + "' of process '" + pstrWorkflowProcessCode + "' does not exist.");
            }

            string strStatus = Convert.ToString(ExecuteScalar("SELECT [" + strStatusField + "] FROM " + pstrTable + " WHERE " + pstrIDColumn + " = @ID", pobjID));
            if (Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM WorkflowActionSourceStatus WHERE WorkFlowProcessCode = @Code AND ActionName = @Action AND StatusCode = @Status", pstrWorkflowProcessCode, pstrActionName, strStatus)) == 0)
            {
                throw new Exception("Workflow action '" + pstrActionName + "' cannot be applied to a record in status '" + strStatus + "'.");
            }

            ExecuteNonQuery("UPDATE " + pstrTable + " SET [" + strStatusField + "] = @Status WHERE " + pstrIDColumn + " = @ID", objNextStatus, pobjID);
            return strStatusField;
        }

        /// <summary>
        /// Every data field a form on this table marks Required must hold a value.
        /// </summary>
        private void CheckRequiredFields(SchemaTable pfptSchemaTable, object pobjID)
        {
            using (SqliteDataReader sqlFieldReader = ExecuteReader("SELECT DISTINCT ff.FieldName, ff.Label FROM FormField ff JOIN Form f ON f.FormName = ff.FormName " +
                "WHERE f.UpdateTable = @Table AND ff.Required = 1 AND ff.BindingType = 'Data'", pfptSchemaTable.mstrName))
            {
                while (sqlFieldReader.Read())
                {
                    if (pfptSchemaTable.mdicColumnTypes.ContainsKey(sqlFieldReader.GetString(0)) &&
                        string.IsNullOrWhiteSpace(Convert.ToString(ExecuteScalar("SELECT [" + sqlFieldReader.GetString(0) + "] FROM [" + pfptSchemaTable.mstrSQLTableName + "] WHERE [" + pfptSchemaTable.mstrIDFieldName + "] = @ID", pobjID), CultureInfo.InvariantCulture)))
                    {
                        throw new Exception("'" + sqlFieldReader.GetString(1) + "' is required.");
                    }
                }
            }
        }

        private void StoreDocument(object pobjDocumentIndex, string pstrColumnName, byte[] parrContent)
        {
            ExecuteNonQuery("INSERT OR IGNORE INTO AttachmentDocument (DocumentIndex, Content) VALUES (@DocumentIndex, x'')", pobjDocumentIndex);
            ExecuteNonQuery("UPDATE AttachmentDocument SET [" + pstrColumnName + "] = @Content WHERE DocumentIndex = @DocumentIndex", parrContent, pobjDocumentIndex);
        }

        /// <summary>
        /// A signature becomes an attachment of the record, named after its field.
        /// </summary>
        private void StoreSignature(SchemaTable pfptSchemaTable, object pobjID, string pstrFieldName, string pstrBase64Image)
        {
            long lngDocumentIndex = Convert.ToInt64(ExecuteScalar("SELECT coalesce(max(DocumentIndex), 0) + 1 FROM Attachment"));
            ExecuteNonQuery("INSERT INTO Attachment (DocumentIndex, LinkType, LinkValue, DocumentName, DocumentType, Description, ModifyDate) VALUES (@DocumentIndex, @LinkType, @LinkValue, @DocumentName, 'image/png', @Description, @ModifyDate)",
                lngDocumentIndex, pfptSchemaTable.mstrEntity.Replace(" ", string.Empty), Convert.ToString(pobjID, CultureInfo.InvariantCulture), "Signature_" + pstrFieldName + ".png", "Signature " + pstrFieldName, NowText());
            StoreDocument(lngDocumentIndex, "Content", Convert.FromBase64String(pstrBase64Image));
        }

        /// <summary>
        /// The app's field text as the server column keeps it: dates as FENREBEX UTC text, booleans
        /// and integers as numbers.
        /// </summary>
        private static object ConvertValue(string pstrValue, string pstrColumnType)
        {
            switch (pstrColumnType)
            {
                case "DATETIME":
                case "SMALLDATETIME":
                case "DATE":
                    return pstrValue.Length == 0 ? null : NormalizeDateTime(pstrValue);
                case "INT":
                case "SMALLINT":
                case "TINYINT":
                case "BIT":
                    if (FENREBEXRecordXmlNode.TryUnformatFENREBEXBool(pstrValue, out bool blnValue) && pstrValue != "1" && pstrValue != "0")
                    {
                        return blnValue ? 1L : 0L;
                    }
                    return long.TryParse(pstrValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long lngValue) ? (object)lngValue : null;
                case "DECIMAL":
                case "NUMERIC":
                case "MONEY":
                    return double.TryParse(pstrValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double dblValue) ? (object)dblValue : null;
                default:
                    return pstrValue;
            }
        }
        #endregion

        #region Documents
        /// <summary>
        /// The stored document (or its thumbnail, when one is stored) for KBOutputDocument.aspx; null
        /// when the session token is not one the server gave at sign-in or the document is not stored.
        /// </summary>
        public byte[] ReadDocument(int pintDocumentIndex, string pstrSessionInfoToken, bool pblnThumbnail)
        {
            if (Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM UserSession WHERE SessionInfoToken = @Token", pstrSessionInfoToken ?? string.Empty)) == 0)
            {
                return null;
            }

            return ExecuteScalar("SELECT " + (pblnThumbnail ? "coalesce(Thumbnail, Content)" : "Content") + " FROM AttachmentDocument WHERE DocumentIndex = @DocumentIndex", pintDocumentIndex) as byte[];
        }
        #endregion
    }
}
