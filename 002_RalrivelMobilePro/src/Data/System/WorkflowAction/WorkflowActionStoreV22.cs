/*
 * Reads and writes WorkFlowActions SQLite rows, extending the V18 store with a Geocode column. The
 * constructor hands the base class SELECT and INSERT OR REPLACE statements built from one shared
 * column list. On read, the base fills the earlier fields, then Geocode is read into the model,
 * but only when that model is a WorkflowActionModelV22.
 */
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;

namespace Ralrivel.MobilePro.Data.System.WorkflowAction
{
    public class WorkflowActionStoreV22 : WorkflowActionStoreV18
    {
        #region constants

        /// <summary>
        /// Column order is the contract: reader indexes such as FieldListIndexV22.Geocode are
        /// zero-based positions in this list, and the INSERT pairs each column with the parameter
        /// at the same position.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV22 =
            " WorkFlowActionID, WorkFlowProcessCode, ActionName, DisplayText, ActionType, StatusCode, NextStatusCode, ValidateFunctionName, ActionSubName, Password, \r\n" +
            "                RequireCertificate, TransitionForm, BatchTable, CreateDate, ModifyDate, AllowTableTransition, TableTransitionForm, MobileEnabled, DisplaySequence, Description, \r\n" +
            "                Enabled, ImageName, FPMobileAction, ChecklistEnabled, WorkflowFENREBEXTransferName, RevertToPreviousStatus, MultiSourceWorkflowAction, ProcessMultipleMaxRecords, \r\n" +
            "                ReasonCodeFieldName, NotesFieldName, SecurityAllowModify, SecurityAllowDelete, IsCore, IsActive, IsCustomized , WorkflowUpdateExpression , ReportName, EmailTemplate, Geocode";

        private const string cstrSQLITESELECTRECORDV22 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV22 + " FROM WorkFlowActions";

        /// <summary>
        /// This list must keep the same order and count as the column list, 39 entries, because
        /// VALUES binds by position.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV22 =
            " @WorkFlowActionID, @WorkFlowProcessCode, @ActionName, @DisplayText, @ActionType, @StatusCode, \r\n" +
            "                @NextStatusCode, @ValidateFunctionName, @ActionSubName, @Password, @RequireCertificate, @TransitionForm, @BatchTable, @CreateDate, @ModifyDate, @AllowTableTransition, \r\n" +
            "                @TableTransitionForm, @MobileEnabled, @DisplaySequence, @Description, @Enabled, @ImageName, @FPMobileAction, @ChecklistEnabled, @WorkflowFENREBEXTransferName, \r\n" +
            "                @RevertToPreviousStatus, @MultiSourceWorkflowAction, @ProcessMultipleMaxRecords, @ReasonCodeFieldName, @NotesFieldName, @SecurityAllowModify, @SecurityAllowDelete, @IsCore, @IsActive, @IsCustomized , @WorkflowUpdateExpression , @ReportName, @EmailTemplate, @Geocode";

        /// <summary>
        /// INSERT OR REPLACE means saving a row whose unique key already exists overwrites that row
        /// instead of failing.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV22 =
            "INSERT OR REPLACE INTO WorkFlowActions (" + cstrSQLITESELECTRECORDCOLUMNSV22 + @") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV22 + ");";

        #endregion constants

        #region Constructors

        public WorkflowActionStoreV22() : base("WorkFlowActions", cstrSQLITESELECTRECORDV22, cstrSQLITEINSERTORREPLACERECORDV22)
        {

        }

        #endregion Constructors

        #region Enums

        protected enum FieldListIndexV22 : int
        {
            /// <summary>
            /// Zero-based position of Geocode, the 39th and last column in the select list.
            /// </summary>
            Geocode = 38

        };

        #endregion Enums

        #region Methods

        #region Store Access/Modify Methods

        protected override void InitializeSqlWorkflowActionModel(SqliteDataReader psqlSqliteDataReader, WorkflowActionModelV10 psqlWorkflowActionModelV10)
        {
            base.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);

            // A model of an older type skips Geocode. The typed variable also makes the call below
            // pick the V22 overload instead of recursing into this override.
            WorkflowActionModelV22 psqlWorkflowActionModelV22 = psqlWorkflowActionModelV10 as WorkflowActionModelV22;
            if (psqlWorkflowActionModelV22 != null)
                InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV22);
        }

        protected virtual void InitializeSqlWorkflowActionModel(SqliteDataReader psqlSqliteDataReader, WorkflowActionModelV22 psqlWorkflowActionModelV10)
        {
            try
            {
                // Only a stored 1 maps to true; 0 or any other integer reads as false.
                psqlWorkflowActionModelV10.mblnGeocode = ((((global::System.Data.Common.DbDataReader)psqlSqliteDataReader).GetInt32((int)FieldListIndexV22.Geocode)) == 1);

            }
            catch (Exception genericException)
            {
                // Any read failure is wrapped with the action name, action ID and field name. The
                // null-conditional access keeps message building from throwing again when the
                // model is null.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlWorkflowActionModelV10?.mstrActionName, psqlWorkflowActionModelV10?.mstrWorkFlowActionID, FieldListIndexV22.Geocode.ToString(), genericException),
                genericException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);

            }
           
        }

        #endregion Store Access/Modify Methods

        #endregion Methods
    }
}
