/*
 * Reads workflow process rows from the local SQLite database into WorkflowProcessModelV10 objects.
 * The constructor hands the table name and the select and insert-or-replace SQL to the base store.
 * The two fetch methods append a WHERE clause to the base store's SQLSelectRecord, pass the lookup
 * value as the only parameter, and map only the first row through LoadModelFromDataReader. The
 * mapper reads columns by position through the FieldListIndex enum, so the enum order must match
 * the select column list. Both fetches return null when nothing matches.
 */
using System;
using System.Text;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;

namespace Ralrivel.MobilePro.Data.System.WorkflowProcess
{
    public class WorkflowProcessStoreV10 : StaticSqliteStoreV10
    {
        public WorkflowProcessStoreV10() : base(cstrTABLENAME, cstrSQLITESELECTRECORD, cstrSQLITEINSERTORREPLACERECORD) { }

        public WorkflowProcessModelV10 Fetch(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrWorkflowProcessCode)
        {
            WorkflowProcessModelV10 retWorkflowProcessModel = null;
            using (SqliteDataReader dtrReader = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE WorkFlowProcessCode = @WorkFlowProcessCode",
                                                         new Object[] { pstrWorkflowProcessCode }))
            {
                if (dtrReader.Read())
                    retWorkflowProcessModel = LoadModelFromDataReader(dtrReader);
            }

            return retWorkflowProcessModel;
        }

        /// <summary>
        /// BaseTable is filtered with LIMIT 1 because several processes may name the same base
        /// table; with no ORDER BY, the row that comes back in that case is not fixed.
        /// </summary>
        public WorkflowProcessModelV10 FetchByBaseTable(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrBaseTable)
        {
            WorkflowProcessModelV10 retWorkflowProcessModel = null;
            using (SqliteDataReader dtrReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE BaseTable = @BaseTable LIMIT 1",
                                                        new Object[] { pstrBaseTable }))
            {
                if (dtrReader.Read())
                    retWorkflowProcessModel = LoadModelFromDataReader(dtrReader);
            }

            return retWorkflowProcessModel;
        }

        /// <summary>
        /// Reads all sixteen columns of the current row by position, so it relies on the select
        /// text listing the columns in FieldListIndex order.
        /// </summary>
        private WorkflowProcessModelV10 LoadModelFromDataReader(SqliteDataReader psqlSqliteDataReader)
        {
            WorkflowProcessModelV10 retWorkflowProcessModel = null;
            // Nullable and updated before each read, so a failure message can name the column
            // being read; it stays null if creating the model itself fails.
            FieldListIndex? enmFieldListIndex = null;
            try
            {
                // The model comes from the version factory rather than from new, so the returned
                // object may be whatever type that factory builds for this request.
                retWorkflowProcessModel = MobileProVersionFactory.CreateVersionedObject<WorkflowProcessModelV10>();
                enmFieldListIndex = FieldListIndex.WorkFlowProcessCode;
                retWorkflowProcessModel.mstrWorkFlowProcessCode = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.Description;
                retWorkflowProcessModel.mstrDescription = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.Application;
                retWorkflowProcessModel.mstrApplication = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.BaseTable;
                retWorkflowProcessModel.mstrBaseTable = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.Entity;
                retWorkflowProcessModel.mstrEntity = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.IDField;
                retWorkflowProcessModel.mstrIDField = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.StatusField;
                retWorkflowProcessModel.mstrStatusField = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.Script;
                retWorkflowProcessModel.mstrScript = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.MobileScript;
                retWorkflowProcessModel.mstrMobileScript = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.AsyncBusinessObjectCodeBehindAssembly;
                retWorkflowProcessModel.mstrAsyncBusinessObjectCodeBehindAssembly = psqlSqliteDataReader.GetString((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.CreateDate;
                retWorkflowProcessModel.mdatCreateDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.ModifyDate;
                retWorkflowProcessModel.mdatModifyDate = psqlSqliteDataReader.GetDateTime((int)enmFieldListIndex);
                enmFieldListIndex = FieldListIndex.WorkflowProcessFeatureIsActive;
                // Only the value 1 becomes true; 0 and any other integer, such as 2 or -1, become
                // false.
                retWorkflowProcessModel.mblnWorkflowProcessFeatureIsActive = psqlSqliteDataReader.GetInt32((int)enmFieldListIndex) == 1 ? true : false;
                enmFieldListIndex = FieldListIndex.IsCore;
                retWorkflowProcessModel.mblnIsCore = psqlSqliteDataReader.GetInt32((int)enmFieldListIndex) == 1 ? true : false;
                enmFieldListIndex = FieldListIndex.IsActive;
                retWorkflowProcessModel.mblnIsActive = psqlSqliteDataReader.GetInt32((int)enmFieldListIndex) == 1 ? true : false;
                enmFieldListIndex = FieldListIndex.IsCustomized;
                retWorkflowProcessModel.mblnIsCustomized = psqlSqliteDataReader.GetInt32((int)enmFieldListIndex) == 1 ? true : false;
            }
            catch (Exception ex)
            {
                // Wraps any failure, keeping the original as the inner exception; the process code
                // in the message is null if the failure came before the model or its code was set.
                throw new MobileProException(FormatFetchDataExceptionMessage(retWorkflowProcessModel?.mstrWorkFlowProcessCode, null, enmFieldListIndex?.ToString(), ex), ex,
                    StatusMessageType.Generic);
            }

            return retWorkflowProcessModel;
        }

        /// <summary>
        /// Implicit values 0 to 15 are the column positions in the select text; for example,
        /// BaseTable is 3, the fourth column, and IsCustomized is 15, the last.
        /// </summary>
        enum FieldListIndex
        {
            WorkFlowProcessCode,
            Description,
            Application,
            BaseTable,
            Entity,
            IDField,
            StatusField,
            Script,
            MobileScript,
            AsyncBusinessObjectCodeBehindAssembly,
            CreateDate,
            ModifyDate,
            WorkflowProcessFeatureIsActive,
            IsCore,
            IsActive,
            IsCustomized
        }

        /// <summary>
        /// Public so other code can refer to the table name; it is also passed to the base store by
        /// the constructor.
        /// </summary>
        public const string cstrTABLENAME = "WorkflowProcess";

        /// <summary>
        /// Column order here defines the positions that FieldListIndex and LoadModelFromDataReader
        /// depend on; reordering one without the others maps values to the wrong fields.
        /// </summary>
        private const string cstrSQLITESELECTRECORD = @"
                select WorkFlowProcessCode, Description, Application, BaseTable, Entity, IDField, StatusField, Script, MobileScript, 
                AsyncBusinessObjectCodeBehindAssembly, CreateDate, ModifyDate, WorkflowProcessFeatureIsActive, IsCore, IsActive, IsCustomized from WorkflowProcess
            ";

        /// <summary>
        /// Insert or replace overwrites an existing row that conflicts on a unique constraint
        /// instead of failing; the sixteen named parameters follow the same column order as the
        /// select.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORD = @"
                insert or replace into WorkflowProcess (WorkFlowProcessCode, Description, Application, BaseTable, Entity, IDField, StatusField, Script, MobileScript, 
                AsyncBusinessObjectCodeBehindAssembly, CreateDate, ModifyDate, WorkflowProcessFeatureIsActive, IsCore, IsActive, IsCustomized) values (@WorkFlowProcessCode, @Description, @Application, 
                @BaseTable, @Entity, @IDField, @StatusField, @Script, @MobileScript, @AsyncBusinessObjectCodeBehindAssembly, @CreateDate, @ModifyDate, @WorkflowProcessFeatureIsActive, @IsCore, @IsActive, @IsCustomized);
            ";
    }
}
