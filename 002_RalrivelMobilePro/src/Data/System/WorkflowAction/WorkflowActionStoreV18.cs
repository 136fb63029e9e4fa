/*
 * Extends the V16 workflow action store with two more columns, ReportName and EmailTemplate,
 * appended after WorkflowUpdateExpression. The constructor passes the longer SELECT and INSERT OR
 * REPLACE statements down the chain, so a single statement pair covers all 38 columns. Reading a
 * row runs in layers: the V16 override fills the V10 fields and WorkflowUpdateExpression, then
 * this override reads the two new columns, but only for a WorkflowActionModelV18. The V16 step
 * still runs for a V18 model only if that model is also a WorkflowActionModelV16.
 */
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;

namespace Ralrivel.MobilePro.Data.System.WorkflowAction {
    /// <summary>
    /// WorkflowActionStore Version 18 support
    /// </summary>
    public class WorkflowActionStoreV18 : WorkflowActionStoreV16 {

        #region CONSTANT STRING

        /// <summary>
        /// ReportName is the 37th name and EmailTemplate the 38th, giving the zero-based indexes 36
        /// and 37 in FieldListIndexV18. The first 36 names keep their V16 order, which the
        /// inherited index of 35 still depends on.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV18 = " WorkFlowActionID, WorkFlowProcessCode, ActionName, DisplayText, ActionType, StatusCode, NextStatusCode, ValidateFunctionName, ActionSubName, Password, \r\n                " +
                "RequireCertificate, TransitionForm, BatchTable, CreateDate, ModifyDate, AllowTableTransition, TableTransitionForm, MobileEnabled, DisplaySequence, Description, \r\n                " +
                "Enabled, ImageName, FPMobileAction, ChecklistEnabled, WorkflowFENREBEXTransferName, RevertToPreviousStatus, MultiSourceWorkflowAction, ProcessMultipleMaxRecords, \r\n                " +
                "ReasonCodeFieldName, NotesFieldName, SecurityAllowModify, SecurityAllowDelete, IsCore, IsActive, IsCustomized , WorkflowUpdateExpression , ReportName, EmailTemplate";
        /// <summary>
        /// Like the V16 query, this reads every row of the table.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV18 = @"SELECT " + cstrSQLITESELECTRECORDCOLUMNSV18 + @" FROM " + cstrTABLENAME;

        /// <summary>
        /// The two new parameters are appended in the same place as the two new columns, keeping
        /// the parameter list and the column list aligned one to one.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV18 = " @WorkFlowActionID, @WorkFlowProcessCode, @ActionName, @DisplayText, @ActionType, @StatusCode, \r\n                " +
                                                                "@NextStatusCode, @ValidateFunctionName, @ActionSubName, @Password, @RequireCertificate, @TransitionForm, @BatchTable, @CreateDate, @ModifyDate, @AllowTableTransition, \r\n                " +
                                                                "@TableTransitionForm, @MobileEnabled, @DisplaySequence, @Description, @Enabled, @ImageName, @FPMobileAction, @ChecklistEnabled, @WorkflowFENREBEXTransferName, \r\n                " +
                                                                "@RevertToPreviousStatus, @MultiSourceWorkflowAction, @ProcessMultipleMaxRecords, @ReasonCodeFieldName, @NotesFieldName, @SecurityAllowModify, @SecurityAllowDelete, @IsCore, @IsActive, @IsCustomized , @WorkflowUpdateExpression , @ReportName, @EmailTemplate";
        /// <summary>
        /// This statement replaces any row that conflicts on a unique constraint, which is how an
        /// existing action gets updated.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV18 = @"INSERT OR REPLACE INTO " + cstrTABLENAME + @" ( " + cstrSQLITESELECTRECORDCOLUMNSV18 + @") VALUES (" +
                                                                cstrSQLITEINSERTORREPLACERECORDPARAMSV18 +                @");";

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Default constructor
        /// </summary>
        public WorkflowActionStoreV18() : base(@"WorkFlowActions", cstrSQLITESELECTRECORDV18, cstrSQLITEINSERTORREPLACERECORDV18) { }

        /// <summary>
        /// Constructor with table name
        /// </summary>
        /// <param name="pstrSqliteTableName">Name of sqlite table</param>
        public WorkflowActionStoreV18(string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base(pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord) { }

        #endregion

        #region OVERRIDE METHODS

        /// <summary>
        /// Initialize a workflow action model from sqlite reader (wrapper)
        /// </summary>
        /// <param name="psqlSqliteDataReader">Sqlite reader</param>
        /// <param name="psqlWorkflowActionModelV10">Workflow action model to fill</param>
        protected override void InitializeSqlWorkflowActionModel(SqliteDataReader psqlSqliteDataReader, WorkflowActionModelV10 psqlWorkflowActionModelV10) {
            // The base call runs the V16 override, which fills the V10 fields and, for a V16
            // model, the update expression, before the two V18 columns are read.
            base.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);
            // The pattern variable has the static type WorkflowActionModelV18, which picks the V18
            // overload below and avoids recursing into this method.
            if (psqlWorkflowActionModelV10 is WorkflowActionModelV18 wrwActionModelV18) {
                InitializeSqlWorkflowActionModel(psqlSqliteDataReader, wrwActionModelV18);
            }
        }

        /// <summary>
        /// Initialize a workflow action model from sqlite reader
        /// </summary>
        /// <param name="psqlSqliteDataReader">Sqlite reader</param>
        /// <param name="psqlWorkflowActionModelV10">Workflow action model to fill</param>
        protected virtual void InitializeSqlWorkflowActionModel(SqliteDataReader psqlSqliteDataReader, WorkflowActionModelV18 psqlWorkflowActionModelV10) {
            // Each read below first records the column it is about to read, so the catch can
            // report that column.
            FieldListIndexV18? enmFieldListIndexV18 = null;
            try {
                enmFieldListIndexV18 = FieldListIndexV18.ReportName;
                // Index 36 must match ReportName's position in cstrSQLITESELECTRECORDCOLUMNSV18.
                psqlWorkflowActionModelV10.mstrReportName = psqlSqliteDataReader.GetString((int)enmFieldListIndexV18);

                enmFieldListIndexV18 = FieldListIndexV18.EmailTemplate;
                // EmailTemplate is read as a 32-bit integer from index 37, so stored values
                // outside that type cause the read to fail and the catch to rethrow.
                psqlWorkflowActionModelV10.mintEmailTemplate = psqlSqliteDataReader.GetInt32((int)enmFieldListIndexV18);
            }
            catch (Exception excException) {
                // Same wrapping as V16, but the column name comes from enmFieldListIndexV18, so it tells
                // the ReportName failure apart from the EmailTemplate one.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlWorkflowActionModelV10?.mstrActionName, psqlWorkflowActionModelV10?.mstrWorkFlowActionID, enmFieldListIndexV18?.ToString(), excException), excException,
                                                StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        #endregion

        #region NESTED ENUM

        /// <summary>
        /// Enum to hold fieldlist selected from Action list V1.8
        /// </summary>
        protected enum FieldListIndexV18 {
            /// <summary>
            /// Both values are zero-based positions in the V18 select list and follow on from the
            /// V16 index of 35.
            /// </summary>
            ReportName = 36,
            EmailTemplate = 37,
        }

        #endregion
    }
}
