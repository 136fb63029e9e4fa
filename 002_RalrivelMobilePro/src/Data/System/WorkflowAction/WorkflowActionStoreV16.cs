/*
 * Loads and saves workflow action rows whose column list ends with WorkflowUpdateExpression,
 * extending the V10 store by one column. The default constructor hands the V10 base this class's
 * own SELECT and INSERT OR REPLACE statements, so both carry the longer column list. When a row is
 * read, the override lets the base fill the earlier fields first, then reads the extra column by
 * its fixed position, but only when the model is a WorkflowActionModelV16. The column order in the
 * select list and the index in FieldListIndexV16 must stay in step.
 */
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;

namespace Ralrivel.MobilePro.Data.System.WorkflowAction {
    /// <summary>
    /// WorkflowActionStore Version 16 support
    /// </summary>
    public class WorkflowActionStoreV16 : WorkflowActionStoreV10 {

        #region CONSTANT STRING

        /// <summary>
        /// Columns are read back by position, not by name, so this order is part of the contract.
        /// WorkflowUpdateExpression is the 36th name here, which makes it zero-based index 35 in
        /// FieldListIndexV16. Inserting or reordering a name shifts every later index.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV16 = " WorkFlowActionID, WorkFlowProcessCode, ActionName, DisplayText, ActionType, StatusCode, NextStatusCode, ValidateFunctionName, ActionSubName, Password, \r\n                " +
                "RequireCertificate, TransitionForm, BatchTable, CreateDate, ModifyDate, AllowTableTransition, TableTransitionForm, MobileEnabled, DisplaySequence, Description, \r\n                " +
                "Enabled, ImageName, FPMobileAction, ChecklistEnabled, WorkflowFENREBEXTransferName, RevertToPreviousStatus, MultiSourceWorkflowAction, ProcessMultipleMaxRecords, \r\n                " +
                "ReasonCodeFieldName, NotesFieldName, SecurityAllowModify, SecurityAllowDelete, IsCore, IsActive, IsCustomized , WorkflowUpdateExpression ";
        /// <summary>
        /// The statement selects every row, with no WHERE clause, using the table name constant
        /// inherited from the base.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV16 = @"SELECT " + cstrSQLITESELECTRECORDCOLUMNSV16 + @" FROM " + cstrTABLENAME;

        /// <summary>
        /// This list names one parameter per column, in the same order as the column list above, so
        /// both lists must change together.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV16 = " @WorkFlowActionID, @WorkFlowProcessCode, @ActionName, @DisplayText, @ActionType, @StatusCode, \r\n                " +
                                                                "@NextStatusCode, @ValidateFunctionName, @ActionSubName, @Password, @RequireCertificate, @TransitionForm, @BatchTable, @CreateDate, @ModifyDate, @AllowTableTransition, \r\n                " +
                                                                "@TableTransitionForm, @MobileEnabled, @DisplaySequence, @Description, @Enabled, @ImageName, @FPMobileAction, @ChecklistEnabled, @WorkflowFENREBEXTransferName, \r\n                " +
                                                                "@RevertToPreviousStatus, @MultiSourceWorkflowAction, @ProcessMultipleMaxRecords, @ReasonCodeFieldName, @NotesFieldName, @SecurityAllowModify, @SecurityAllowDelete, @IsCore, @IsActive, @IsCustomized , @WorkflowUpdateExpression ";
        /// <summary>
        /// When a new row conflicts with an existing one on a unique constraint, SQLite deletes the
        /// old row and writes the new one, so a single statement handles both insert and update.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV16 = @"INSERT OR REPLACE INTO " + cstrTABLENAME + @" ( " + cstrSQLITESELECTRECORDCOLUMNSV16 + @") VALUES (" +
                                                                cstrSQLITEINSERTORREPLACERECORDPARAMSV16 + @");";

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Default constructor
        /// </summary>
        public WorkflowActionStoreV16() : base(@"WorkFlowActions", cstrSQLITESELECTRECORDV16, cstrSQLITEINSERTORREPLACERECORDV16) { }

        /// <summary>
        /// Constructor with table name
        /// </summary>
        /// <param name="pstrSqliteTableName">Name of sqlite table</param>
        public WorkflowActionStoreV16(string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base(pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord) { }

        #endregion

        #region OVERRIDE METHODS

        /// <summary>
        /// Initialize a workflow action model from sqlite reader (wrapper)
        /// </summary>
        /// <param name="psqlSqliteDataReader">Sqlite reader</param>
        /// <param name="psqlWorkflowActionModelV10">Workflow action model to fill</param>
        protected override void InitializeSqlWorkflowActionModel(SqliteDataReader psqlSqliteDataReader, WorkflowActionModelV10 psqlWorkflowActionModelV10) {
            // The base fills the V10 fields first, so the action name and ID are already set when
            // the catch below formats its message.
            base.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);
            // A plain V10 model skips the extra column. The typed pattern variable makes the call
            // below pick the overload that takes WorkflowActionModelV16, not this method again.
            if (psqlWorkflowActionModelV10 is WorkflowActionModelV16 wrwActionModelV16) {
                InitializeSqlWorkflowActionModel(psqlSqliteDataReader, wrwActionModelV16);
            }
        }

        /// <summary>
        /// Initialize a workflow action model from sqlite reader
        /// </summary>
        /// <param name="psqlSqliteDataReader">Sqlite reader</param>
        /// <param name="psqlWorkflowActionModelV10">Workflow action model to fill</param>
        protected virtual void InitializeSqlWorkflowActionModel(SqliteDataReader psqlSqliteDataReader, WorkflowActionModelV16 psqlWorkflowActionModelV10) {
            try {
                // Index 35 must match WorkflowUpdateExpression's position in
                // cstrSQLITESELECTRECORDCOLUMNSV16.
                psqlWorkflowActionModelV10.mstrWorkflowUpdateExpression = psqlSqliteDataReader.GetString((int)FieldListIndexV16.WorkflowUpdateExpression);
            }
            catch (Exception excException) {
                // Any read failure is rethrown as a MobileProException that names the action, its
                // ID and the column, with the original exception kept as the inner one. The
                // null-conditional operators let the message still be built if the model is null.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlWorkflowActionModelV10?.mstrActionName, psqlWorkflowActionModelV10?.mstrWorkFlowActionID, (FieldListIndexV16.WorkflowUpdateExpression).ToString(), excException), excException,
                                                StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        #endregion

        #region NESTED ENUM

        /// <summary>
        /// Enum to hold fieldlist selected from Action list V1.6
        /// </summary>
        protected enum FieldListIndexV16 {
            /// <summary>
            /// The value equals this column's zero-based position in the V16 select list.
            /// </summary>
            WorkflowUpdateExpression = 35,
        }

        #endregion
    }
}
