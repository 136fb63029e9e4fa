/*
 * Reads and maintains rows of the SQLite TableDef table, turning each row into a TableDefModelV10.
 * The column list, the parameter list and the FieldListIndexV10 enum share one order, so each enum
 * value is also the reader ordinal for its column. The constructors pass the table name and the
 * composed SELECT and INSERT OR REPLACE statements to StaticSqliteStoreV10.
 * FetchTableDefByTableName runs the SELECT filtered by table name and hands the open reader to the
 * overridable InitializeSqlTableDefModel. The remaining methods add the DependentEntities column
 * during an upgrade, blank it for all rows, or recompute it for one table inside a caller's
 * transaction.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;
using System.Linq;

using static Ralrivel.MobilePro.SQLiteExtensionMethods;

namespace Ralrivel.MobilePro.Data.System.TableDef
{
    public class TableDefStoreV10 : StaticSqliteStoreV10
    {
        #region Constants
        //
        // Constants
        //
        public const string cstrTABLENAME = "TableDef";
        /// <summary>
        /// Each member's numeric value is the zero-based position of its column in
        /// cstrSQLITESELECTRECORDCOLUMNSV10, so TableName is 0, ID is 1 and DependentEntities is
        /// 45. Inserting or reordering a member without the same change to both the column list and
        /// the parameter list makes InitializeSqlTableDefModel read the wrong column.
        /// </summary>
        protected enum FieldListIndexV10
        {
            TableName,
            ID,
            IDField,
            Title,
            BaseTable,
            UpdateTable,
            DefaultSortField,
            DefaultSortOrder,
            Rows,
            Align,
            LinkField,
            DefaultFilter,
            DefaultTab,
            FirstTabLabel,
            Searchable,
            NewRecordForm,
            UpdateExpression,
            DeleteProcedure,
            LabelField,
            WorkFlowProcessCode,
            AllowAdd,
            AllowModify,
            AllowDelete,
            CreateDate,
            ModifyDate,
            AdvancedSearchForm,
            SecondarySortField,
            RefreshInterval,
            TimeZoneField,
            WebResourceUri,
            Entity,
            CodeBehindAssembly,
            ClientType,
            ApplicationFeatureActiveMode,
            TableFeatureIsActive,
            IsCore,
            IsActive,
            IsCustomized,
            WorkFlowStatusField,
            SecurityAllowAdd,
            SecurityAllowDelete,
            SecurityAllowModify,
            SecurityAllowRead,
            SecurityAllowTabs,
            SecurityApplySessionFilter,
            DependentEntities
        }

        /// <summary>
        /// Shared by the SELECT and by the column list of the INSERT, so its 46 names fix both the
        /// read ordinals and the order in which parameters are paired with columns.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV10 = @"
                TABLENAME, ID, IDFIELD, TITLE, BASETABLE, UPDATETABLE, DEFAULTSORTFIELD, DEFAULTSORTORDER, ROWS, ALIGN, LINKFIELD, DEFAULTFILTER, DEFAULTTAB, 
                FIRSTTABLABEL, SEARCHABLE, NEWRECORDFORM, UPDATEEXPRESSION, DELETEPROCEDURE, LABELFIELD, WORKFLOWPROCESSCODE, ALLOWADD, ALLOWMODIFY, ALLOWDELETE, 
                CREATEDATE, MODIFYDATE, ADVANCEDSEARCHFORM, SECONDARYSORTFIELD, REFRESHINTERVAL, TIMEZONEFIELD,  WEBRESOURCEURI, ENTITY, CODEBEHINDASSEMBLY, 
                CLIENTTYPE, APPLICATIONFEATUREACTIVEMODE, TABLEFEATUREISACTIVE, ISCORE, ISACTIVE, ISCUSTOMIZED, WORKFLOWSTATUSFIELD, SECURITYALLOWADD, 
                SECURITYALLOWDELETE, SECURITYALLOWMODIFY, SECURITYALLOWREAD, SECURITYALLOWTABS, SECURITYAPPLYSESSIONFILTER, DependentEntities
            ";

        /// <summary>
        /// Paired by position with cstrSQLITESELECTRECORDCOLUMNSV10 in the INSERT, so both lists
        /// must keep the same count, 46, and the same order.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV10 = @"
                @TABLENAME, @ID, @IDFIELD, @TITLE, @BASETABLE, @UPDATETABLE, @DEFAULTSORTFIELD, @DEFAULTSORTORDER, @ROWS, @ALIGN, @LINKFIELD, @DEFAULTFILTER, 
                @DEFAULTTAB, @FIRSTTABLABEL, @SEARCHABLE, @NEWRECORDFORM, @UPDATEEXPRESSION, @DELETEPROCEDURE, @LABELFIELD, @WORKFLOWPROCESSCODE, @ALLOWADD, @ALLOWMODIFY, @ALLOWDELETE,
                @CREATEDATE, @MODIFYDATE,  @ADVANCEDSEARCHFORM, @SECONDARYSORTFIELD, @REFRESHINTERVAL, @TIMEZONEFIELD,  @WEBRESOURCEURI, @ENTITY, @CODEBEHINDASSEMBLY, 
                @CLIENTTYPE, @APPLICATIONFEATUREACTIVEMODE, @TABLEFEATUREISACTIVE, @ISCORE, @ISACTIVE, @ISCUSTOMIZED, @WORKFLOWSTATUSFIELD, @SECURITYALLOWADD, 
                @SECURITYALLOWDELETE, @SECURITYALLOWMODIFY, @SECURITYALLOWREAD, @SECURITYALLOWTABS, @SECURITYAPPLYSESSIONFILTER, @DependentEntities
            ";

        // SQLite DML SELECT/INSERTORREPLACE statements   
        private const string cstrSQLITESELECTRECORDV10 = @"SELECT " + cstrSQLITESELECTRECORDCOLUMNSV10 + @" FROM TableDef";

        /// <summary>
        /// With INSERT OR REPLACE, SQLite deletes any existing row that conflicts on a uniqueness
        /// constraint and inserts the new one, so saving a definition that already exists
        /// overwrites every column.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV10 =
           @"INSERT OR REPLACE INTO TableDef (" + cstrSQLITESELECTRECORDCOLUMNSV10 +
            @") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV10 + @");";

        /// <summary>
        /// Creates a store instance.
        /// </summary>
        public TableDefStoreV10() : base(cstrTABLENAME, cstrSQLITESELECTRECORDV10, cstrSQLITEINSERTORREPLACERECORDV10)
        {
        }

        /// <summary>
        /// Lets a subclass supply its own table name and statements. InitializeSqlTableDefModel
        /// still reads by FieldListIndexV10 ordinals, so a replacement SELECT must return these 46
        /// columns first and in this order.
        /// </summary>
        public TableDefStoreV10(string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base(pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord)
        {
        }

        #endregion

        #region MobilePro Specific Store Methods
        //
        // MobilePro Specific Store Methods
        //

        public TableDefModelV10 FetchTableDefByTableName(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrTableName)
        {
            // Remains null when no row matches, so an unknown table name yields null instead of an
            // exception.
            TableDefModelV10 psqlTableDefModelV10 = null;

            // pstrTableName is passed with the @TableName placeholder. The using block disposes
            // the reader even when the model initialization throws.
            using (SqliteDataReader sqlFPSqliteDataReaderV10 = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE TableName = @TableName", pstrTableName))
            {
                // Only the first row is read; any further rows with the same name are ignored.
                if (sqlFPSqliteDataReaderV10.Read())
                {
                    psqlTableDefModelV10 = MobileProVersionFactory.CreateVersionedObject<TableDefModelV10>();
                    InitializeSqlTableDefModel(psqlTableDefModelV10, sqlFPSqliteDataReaderV10);
                }
            }

            return psqlTableDefModelV10;
        }


        /// <summary>
        /// Fills the model from the reader's current row by ordinal. Every read assigns
        /// eStoreColumn inside its index expression, so when a getter throws, eStoreColumn holds
        /// the column that failed. For example, an Align value that matches no Alignment member
        /// throws with eStoreColumn set to Align, and the catch names that column in its message.
        /// </summary>
        protected virtual void InitializeSqlTableDefModel(TableDefModelV10 psqlTableDefModelV10, SqliteDataReader sqlSqliteDataReader)
        {
            FieldListIndexV10? eStoreColumn = default(FieldListIndexV10?);

            try
            {
                // Columns read with plain GetString must not be NULL; Microsoft.Data.Sqlite throws
                // on a NULL value, and the catch below wraps that error.
                psqlTableDefModelV10.mstrTableName = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.TableName).Value);
                psqlTableDefModelV10.mguidID = sqlSqliteDataReader.GetGuid((int)(eStoreColumn = FieldListIndexV10.ID).Value);
                psqlTableDefModelV10.mstrIDField = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.IDField).Value);
                psqlTableDefModelV10.mstrTitle = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.Title).Value).Trim();
                psqlTableDefModelV10.mstrBaseTable = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.BaseTable).Value); // base table is deprecated
                psqlTableDefModelV10.mstrUpdateTable = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.UpdateTable).Value).Trim();

                // Runs after Trim, so a whitespace-only value such as "   " counts as empty and
                // takes the untrimmed BaseTable value. If BaseTable is also empty, the update
                // table stays empty.
                if (string.IsNullOrWhiteSpace(psqlTableDefModelV10.mstrUpdateTable))
                {
                    psqlTableDefModelV10.mstrUpdateTable = psqlTableDefModelV10.mstrBaseTable; // ensure updatetable property is never empty, legacy code considered updatetable enpty as equal to basetable property
                }

                psqlTableDefModelV10.mstrDefaultSortField = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.DefaultSortField).Value);
                // An exactly empty string falls back to SortOrder.ASC. Any other text is parsed
                // case-insensitively, so "asc" gives SortOrder.ASC. A whitespace-only value is not
                // treated as empty and reaches Enum.Parse, which throws when no member matches.
                psqlTableDefModelV10.menmDefaultSortOrder = (sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.DefaultSortOrder).Value) != "") ? (SortOrder)Enum.Parse(typeof(SortOrder), sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.DefaultSortOrder).Value), true) : SortOrder.ASC;
                psqlTableDefModelV10.mintRows = (int)sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.Rows).Value);
                // Align has no fallback for an empty value: an empty or unknown string makes
                // Enum.Parse throw, and the whole fetch fails with Align reported.
                psqlTableDefModelV10.menmAlign = (Alignment)Enum.Parse(typeof(Alignment), sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.Align).Value), true);
                psqlTableDefModelV10.mstrLinkField = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.LinkField).Value);
                psqlTableDefModelV10.mstrDefaultFilter = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.DefaultFilter).Value).Trim();
                psqlTableDefModelV10.mintDefaultTab = (int)sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.DefaultTab).Value);
                psqlTableDefModelV10.mstrFirstTabLabel = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.FirstTabLabel).Value);
                // Integer flags map to true only when the stored value is exactly 1; 0, 2 and -1
                // all become false. The same rule applies to every flag below.
                psqlTableDefModelV10.mblnSearchable = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.Searchable).Value) == 1 ? true : false;
                psqlTableDefModelV10.mstrNewRecordForm = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.NewRecordForm).Value).Trim();
                psqlTableDefModelV10.mstrUpdateExpression = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.UpdateExpression).Value);
                psqlTableDefModelV10.mstrDeleteProcedure = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.DeleteProcedure).Value);
                psqlTableDefModelV10.mstrLabelField = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.LabelField).Value);
                // The CheckIfNull guard turns a NULL into string.Empty instead of letting
                // GetString throw. Of these columns, only WorkFlowProcessCode and
                // WorkFlowStatusField are guarded this way.
                psqlTableDefModelV10.mstrWorkFlowProcessCode = sqlSqliteDataReader.CheckIfNull((int)(eStoreColumn = FieldListIndexV10.WorkFlowProcessCode).Value) == false ? sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.WorkFlowProcessCode).Value) : string.Empty;
                psqlTableDefModelV10.mblnAllowAdd = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.AllowAdd).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnAllowModify = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.AllowModify).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnAllowDelete = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.AllowDelete).Value) == 1 ? true : false;
                // Both dates go through the reader's GetDateTime conversion; a stored value it
                // cannot convert fails the fetch with CreateDate or ModifyDate reported.
                psqlTableDefModelV10.mdatCreateDate = sqlSqliteDataReader.GetDateTime((int)(eStoreColumn = FieldListIndexV10.CreateDate).Value);
                psqlTableDefModelV10.mdatModifyDate = sqlSqliteDataReader.GetDateTime((int)(eStoreColumn = FieldListIndexV10.ModifyDate).Value);
                psqlTableDefModelV10.mstrAdvancedSearchForm = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.AdvancedSearchForm).Value);
                psqlTableDefModelV10.mstrSecondarySortField = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.SecondarySortField).Value);
                psqlTableDefModelV10.mintRefreshInterval = (int)sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.RefreshInterval).Value);
                psqlTableDefModelV10.mintTimeZoneField = (int)sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.TimeZoneField).Value);
                psqlTableDefModelV10.mstrWebResourceUri = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.WebResourceUri).Value);
                psqlTableDefModelV10.mstrEntity = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.Entity).Value);
                psqlTableDefModelV10.mstrCodeBehindAssembly = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.CodeBehindAssembly).Value);
                psqlTableDefModelV10.mstrClientType = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.ClientType).Value);
                psqlTableDefModelV10.mstrApplicationFeatureActiveMode = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.ApplicationFeatureActiveMode).Value);
                psqlTableDefModelV10.mblnTableFeatureIsActive = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.TableFeatureIsActive).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnIsCore = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.IsCore).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnIsActive = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.IsActive).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnIsCustomized = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.IsCustomized).Value) == 1 ? true : false;
                // Same NULL-to-empty guard as WorkFlowProcessCode.
                psqlTableDefModelV10.mstrWorkFlowStatusField = sqlSqliteDataReader.CheckIfNull((int)(eStoreColumn = FieldListIndexV10.WorkFlowStatusField).Value) == false ? sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.WorkFlowStatusField).Value) : string.Empty; ;
                psqlTableDefModelV10.mblnSecurityAllowAdd = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.SecurityAllowAdd).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnSecurityAllowDelete = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.SecurityAllowDelete).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnSecurityAllowModify = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.SecurityAllowModify).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnSecurityAllowRead = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.SecurityAllowRead).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnSecurityAllowTabs = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.SecurityAllowTabs).Value) == 1 ? true : false;
                psqlTableDefModelV10.mblnSecurityApplySessionFilter = sqlSqliteDataReader.GetInt32((int)(eStoreColumn = FieldListIndexV10.SecurityApplySessionFilter).Value) == 1 ? true : false;
                // DependentEntities is the last ordinal, 45; its column only exists after
                // UpgradeMproTableDefStoreToV1_23_0 has run.
                psqlTableDefModelV10.mstrDependentEntities = sqlSqliteDataReader.GetString((int)(eStoreColumn = FieldListIndexV10.DependentEntities).Value);
            }
            catch (Exception plistException)
            {
                // Model fields assigned before the failure identify the row in the message, and
                // the null-conditional reads keep the message from throwing again if no model was
                // passed in. The original exception is kept as the inner exception.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlTableDefModelV10?.mstrTableName, psqlTableDefModelV10?.mguidID.ToString(), eStoreColumn.HasValue ? eStoreColumn.ToString() : null, plistException), plistException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Opens and disposes its own connection from MobileProApp.Instance instead of using a
        /// caller's connection or transaction. The empty starting value is replaced by whatever
        /// ExecuteScalar returns.
        /// </summary>
        public string GetCodeBehindAssembly(string pstrTableName)
        {
            string strAssemblyName = "";
            const string cstrQUERY = "select CodeBehindAssembly from TableDef where TableName = @TableName";

            using (var sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection())
            {
                strAssemblyName = sqlMobileProSqliteConnectionV10.ExecuteScalar<string>(cstrQUERY, pstrTableName);
            }
            return strAssemblyName;
        }

        /// <summary>
        /// Gets the parent-child dependency list for the model's mstrEntity from
        /// MobileDBSchemaStoreV10. It writes the list into the model first, then into the TableDef
        /// row whose TableName matches the model, inside the caller's transaction. If the UPDATE
        /// throws, the model already holds the new value while the row does not.
        /// </summary>
        public void UpdateDependentEntities(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, ref TableDefModelV10 psqlTableDefModelV10)
        {
            MobileDBSchemaStoreV10 sqlMobileDBSchemaStoreV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();

            psqlTableDefModelV10.mstrDependentEntities = sqlMobileDBSchemaStoreV10.GetParentChildDependencyList(psqlMobileProSqliteTransactionV10, psqlTableDefModelV10.mstrEntity);

            // The values are passed in the order their placeholders appear in the statement:
            // DependentEntities first, then TableName. A name with no matching row updates nothing
            // and raises no error here.
            psqlMobileProSqliteTransactionV10.Execute("Update TableDef set DependentEntities = @DependentEntities where TableName = @TableName", psqlTableDefModelV10.mstrDependentEntities, psqlTableDefModelV10.mstrTableName);
        }

        /// <summary>
        /// NOT NULL with a default of '' gives every existing row an empty string, so unguarded
        /// GetString reads of this column succeed. SQLite rejects adding a column that already
        /// exists, so this must run once per database. Until it runs, the default SELECT and INSERT
        /// name a missing column and fail.
        /// </summary>
        public void UpgradeMproTableDefStoreToV1_23_0(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            // Add column DependentEntities with a default value of ''
            psqlMobileProSqliteTransactionV10.Execute($"ALTER TABLE TableDef ADD DependentEntities STRING COLLATE NOCASE NOT NULL DEFAULT ('')");            
        }

        /// <summary>
        /// Has no WHERE clause, so one statement blanks DependentEntities on every row. A row gets
        /// a value again when UpdateDependentEntities runs for its table.
        /// </summary>
        public void ClearDependentEntitiesField(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            psqlMobileProSqliteTransactionV10.Execute($"UPDATE TableDef SET DependentEntities = '';");
        }
        #endregion
    }

}
