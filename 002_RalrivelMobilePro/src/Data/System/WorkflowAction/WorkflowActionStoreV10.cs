/*
 * Reads workflow action rows from the SQLite WorkFlowActions table and turns each row into a
 * WorkflowActionModelV10 built through MobileProVersionFactory. Each fetch method appends a WHERE
 * clause, and sometimes an ORDER BY DisplaySequence, to the base store's SQLSelectRecord, runs it
 * through the caller's MobileProSqliteConnectionV10, and hands every row read to
 * InitializeSqlWorkflowActionModel. That method reads columns by ordinal, so the column list in
 * the SQL constants and the FieldListIndex enum must keep the same order. Single-record fetches
 * return null when no row matches, and list fetches return an empty list. The multi-source fetch
 * also asks WorkflowActionSourceStatusStoreV10 for the source statuses of flagged actions and
 * expands each such action into one model per status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System;

using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.WorkflowActionSourceStatus;

using Microsoft.Data.Sqlite;

namespace Ralrivel.MobilePro.Data.System.WorkflowAction
{
    /// <summary>
    /// Represents the store for the Work Flow Action store V10. This class inherits
    /// from the static store since it's values are read-only on the mobile device.
    /// </summary>
    public class WorkflowActionStoreV10 : StaticSqliteStoreV10
    {
        /// <summary>
        /// Table name shared by the select and insert-or-replace statements below and passed to the
        /// base store by the default constructor.
        /// </summary>
        public const string cstrTABLENAME = "WorkFlowActions";
        #region Protected Fields
        /// <summary>
        /// Select record columns for WorkFlowActionStore V10.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV10 = " WorkFlowActionID, WorkFlowProcessCode, ActionName, DisplayText, ActionType, StatusCode, NextStatusCode, ValidateFunctionName, ActionSubName, Password, \r\n                " +
                "RequireCertificate, TransitionForm, BatchTable, CreateDate, ModifyDate, AllowTableTransition, TableTransitionForm, MobileEnabled, DisplaySequence, Description, \r\n                " +
                "Enabled, ImageName, FPMobileAction, ChecklistEnabled, WorkflowFENREBEXTransferName, RevertToPreviousStatus, MultiSourceWorkflowAction, ProcessMultipleMaxRecords, \r\n                " +
                "ReasonCodeFieldName, NotesFieldName, SecurityAllowModify, SecurityAllowDelete, IsCore, IsActive, IsCustomized ";
        /// <summary>
        /// Select record for WorkFlowActionStore V10.
        /// </summary>
        private const string cstrSQLITESELECTRECORDV10 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV10 + " FROM " + cstrTABLENAME;
        /// <summary>
        /// Insert or replace SQLite command parameters for the WorkFlowAction store V10.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV10 = " @WorkFlowActionID, @WorkFlowProcessCode, @ActionName, @DisplayText, @ActionType, @StatusCode, \r\n                " +
                "@NextStatusCode, @ValidateFunctionName, @ActionSubName, @Password, @RequireCertificate, @TransitionForm, @BatchTable, @CreateDate, @ModifyDate, @AllowTableTransition, \r\n                " +
                "@TableTransitionForm, @MobileEnabled, @DisplaySequence, @Description, @Enabled, @ImageName, @FPMobileAction, @ChecklistEnabled, @WorkflowFENREBEXTransferName, \r\n                " +
                "@RevertToPreviousStatus, @MultiSourceWorkflowAction, @ProcessMultipleMaxRecords, @ReasonCodeFieldName, @NotesFieldName, @SecurityAllowModify, @SecurityAllowDelete, @IsCore, @IsActive, @IsCustomized ";
        /// <summary>
        /// Insert or replace SQLite command for the WorkFlowAction store V10.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV10 = "INSERT OR REPLACE INTO " + cstrTABLENAME + " (" + cstrSQLITESELECTRECORDCOLUMNSV10 + ") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV10 + ");";
        #endregion
        #region Constructor
        /// <summary>
        /// Default constructor that initializes the store with the parameters it needs
        /// to get data from the SQLite database.
        /// </summary>
        public WorkflowActionStoreV10() : base(cstrTABLENAME, cstrSQLITESELECTRECORDV10, cstrSQLITEINSERTORREPLACERECORDV10)
        {
            // Do Nothing
        }
        /// <summary>
        /// Lets a derived store supply its own table name and SQL. Every fetch here still appends
        /// its WHERE clause to SQLSelectRecord and reads columns by FieldListIndex ordinal, so a
        /// substituted select must return the same 35 columns in the same order.
        /// </summary>
        public WorkflowActionStoreV10(string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base (pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord)
        {
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Gets the associated record with the given WorkflowActionID.
        /// </summary>
        /// <param name="psqlFPSqliteConnectionV10">Instance of the mobile professional SQLite connection that provides 
        /// an interface for the mobile application to communicate with the SQLite database.</param>
        /// <param name="pstrWorkflowActionID">Parameter that is necessary for SQLite command. WorkflowActionID is the 
        /// unique identifier for a WorkFlowAction object.</param>
        /// <returns><see cref="WorkflowActionModelV10"/> object instance of the action data store associated with 
        /// unique identifier given.</returns>
        public WorkflowActionModelV10 Fetch(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrWorkflowActionID)
        {
            // Stays null when no row matches, and the caller receives that null.
            WorkflowActionModelV10 psqlWorkflowActionModelV10 = null;

            // The ID value is handed to ExecuteDataReader after the SQL, matching the single
            // @WorkFlowActionID placeholder. The using block disposes the reader before the method
            // returns.
            using (SqliteDataReader psqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord +
                    " WHERE WorkFlowActionID = @WorkFlowActionID",
                    pstrWorkflowActionID))
            {
                // Only the first row is read. If more than one row carried the same ID, the rest
                // would be ignored.
                if (psqlSqliteDataReader.Read())
                {
                    // The model is created through the version factory instead of with new, and it
                    // is filled only after a row is known to exist.
                    psqlWorkflowActionModelV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionModelV10>();
                    this.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);
                }
            }

            // Returns either a fully populated model or null. A failure while reading a column
            // never reaches this line, because the initializer throws a MobileProException.
            return psqlWorkflowActionModelV10;
        }
        /// <summary>
        /// Gets all action instances with the given WorkflowProcessCode.
        /// </summary>
        /// <param name="psqlFPSqliteConnectionV10">Instance of the mobile professional SQLite connection that provides 
        /// an interface for the mobile application to communicate with the SQLite database.</param>
        /// <param name="pstrWorkflowProcessCode">Parameter that is necessary for SQLite command. WorkflowProcessCode is the 
        /// unique identifier for the workflow.</param>
        /// <returns>List of <see cref="WorkflowActionModelV10"/> object instances of workflow actions linked to the given 
        /// WorkflowProcessCode.</returns>
        public List<WorkflowActionModelV10> FetchByProcessCode(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrWorkflowProcessCode)
        {
            // Starts empty, so a process code with no actions yields an empty list, not null.
            List<WorkflowActionModelV10> psqlWorkflowActionModelV10List = new List<WorkflowActionModelV10>();
            WorkflowActionModelV10 psqlWorkflowActionModelV10;

            // DisplaySequence ASC makes the list order the display order. Rows with equal
            // DisplaySequence come back in whatever order SQLite returns them.
            using (SqliteDataReader psqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord +
                        " WHERE WorkFlowProcessCode = @WorkFlowProcessCode ORDER BY DisplaySequence ASC",
                        pstrWorkflowProcessCode))
            {
                // Each row gets its own model instance, so the list never holds the same object
                // twice.
                while (psqlSqliteDataReader.Read())
                {
                    psqlWorkflowActionModelV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionModelV10>();
                    this.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);

                    psqlWorkflowActionModelV10List.Add(psqlWorkflowActionModelV10);
                }
            }

            // Ownership of the list passes to the caller. The reader is already disposed at this
            // point.
            return psqlWorkflowActionModelV10List;
        }
        /// <summary>
        /// Returns the actions of type StatusExit whose StatusCode equals the given status for the
        /// given process, in DisplaySequence order, or an empty list when none match.
        /// </summary>
        public List<WorkflowActionModelV10> FetchStatusExitActions(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrWorkflowProcessCode, string pstrStatusCode)
        {
            List<WorkflowActionModelV10> psqlWorkflowActionModelV10List = new List<WorkflowActionModelV10>();
            WorkflowActionModelV10 psqlWorkflowActionModelV10;

            // The three values follow the order of the placeholders: process code, then the
            // StatusExit action type, then the status code, which is compared against the
            // StatusCode column.
            using (SqliteDataReader psqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord +
                        " WHERE WorkFlowProcessCode = @WorkFlowProcessCode and ActionType = @WorkflowActionType and StatusCode = @StatusCode ORDER BY DisplaySequence ASC",
                        pstrWorkflowProcessCode, WorkflowActionType.StatusExit, pstrStatusCode))
            {
                while (psqlSqliteDataReader.Read())
                {
                    psqlWorkflowActionModelV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionModelV10>();
                    this.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);

                    psqlWorkflowActionModelV10List.Add(psqlWorkflowActionModelV10);
                }
            }

            return psqlWorkflowActionModelV10List;
        }
        /// <summary>
        /// Returns the actions of type StatusEnter whose NextStatusCode equals the given status for
        /// the given process, in DisplaySequence order, or an empty list when none match.
        /// </summary>
        public List<WorkflowActionModelV10> FetchStatusEnterActions(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrWorkflowProcessCode, string pstrNextStatusCode)
        {
            List<WorkflowActionModelV10> psqlWorkflowActionModelV10List = new List<WorkflowActionModelV10>();
            WorkflowActionModelV10 psqlWorkflowActionModelV10;

            // The SQL reuses the @StatusCode placeholder name, but here it is compared with the
            // NextStatusCode column, so the value passed is the status being entered.
            using (SqliteDataReader psqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord +
                        " WHERE WorkFlowProcessCode = @WorkFlowProcessCode and ActionType = @WorkflowActionType and NextStatusCode = @StatusCode ORDER BY DisplaySequence ASC",
                        pstrWorkflowProcessCode, WorkflowActionType.StatusEnter, pstrNextStatusCode))
            {
                while (psqlSqliteDataReader.Read())
                {
                    psqlWorkflowActionModelV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionModelV10>();
                    this.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);

                    psqlWorkflowActionModelV10List.Add(psqlWorkflowActionModelV10);
                }
            }

            return psqlWorkflowActionModelV10List;
        }
        /// <summary>
        /// Works like FetchByProcessCode, except that any action flagged MultiSourceWorkflowAction
        /// is replaced in the result by one model for each of its source statuses. For example, a
        /// flagged action with three source status rows adds three models that differ only in
        /// StatusCode and the two security flags. A flagged action with no source status rows adds
        /// nothing.
        /// </summary>
        public List<WorkflowActionModelV10> FetchByProcessCodeIncludingMultiSource(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrWorkflowProcessCode)
        {
            List<WorkflowActionModelV10> psqlWorkflowActionModelV10List = new List<WorkflowActionModelV10>();
            WorkflowActionModelV10 psqlWorkflowActionModelV10 = default;
            // Created once, before the loop, and reused for every flagged action found while
            // reading.
            WorkflowActionSourceStatusStoreV10 psqlWorkflowActionSourceStatusStoreV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionSourceStatusStoreV10>();

            // Same query as FetchByProcessCode. Expanded entries keep the DisplaySequence position
            // of their parent action, in the order FetchByAction returns them.
            using (SqliteDataReader psqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord +
                        " WHERE WorkFlowProcessCode = @WorkFlowProcessCode ORDER BY DisplaySequence ASC",
                        pstrWorkflowProcessCode))
            {
                while (psqlSqliteDataReader.Read())
                {
                    psqlWorkflowActionModelV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionModelV10>();
                    this.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);

                    // The flag is only known after the row has been parsed into the model, so the
                    // model built just above serves as the lookup key and as the plain result for
                    // non-flagged rows.
                    if (psqlWorkflowActionModelV10.mblnMultiSourceWorkflowAction)
                    {
                        // Looks up the source statuses by the action's process code and action
                        // name taken from the parsed row, not by its WorkFlowActionID.
                        List<WorkflowActionSourceStatusModelV10> WorkflowActionSourceStatusModelV10List = psqlWorkflowActionSourceStatusStoreV10.FetchByAction(psqlFPSqliteConnectionV10, psqlWorkflowActionModelV10.mstrWorkFlowProcessCode, psqlWorkflowActionModelV10.mstrActionName);
                        foreach (WorkflowActionSourceStatusModelV10 WorkflowActionSourceStatusModelV10 in WorkflowActionSourceStatusModelV10List)
                        {
                            // A fresh model is built for each source status and filled again from
                            // the same current reader row. If one instance were reused, every list
                            // entry would point to it and show the last status written.
                            psqlWorkflowActionModelV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionModelV10>();
                            this.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);

                            //Replacing the WorkflowStatusCode with the single StatusCode that the MultiSourceWorkflowAction is being run against.
                            psqlWorkflowActionModelV10.mstrStatusCode = WorkflowActionSourceStatusModelV10.mstrStatusCode;
                            // The security flags read from the action row are overwritten with the
                            // values from the source status row, so permissions follow the
                            // specific status this entry is run against.
                            psqlWorkflowActionModelV10.mblnSecurityAllowModify = WorkflowActionSourceStatusModelV10.mblnSecurityAllowModify;
                            psqlWorkflowActionModelV10.mblnSecurityAllowDelete = WorkflowActionSourceStatusModelV10.mblnSecurityAllowDelete;

                            psqlWorkflowActionModelV10List.Add(psqlWorkflowActionModelV10);
                        }
                    }
                    else
                    {
                        // Non-multi-source actions are added unchanged, with the values read
                        // straight from the row.
                        psqlWorkflowActionModelV10List.Add(psqlWorkflowActionModelV10);
                    }
                }
            }

            return psqlWorkflowActionModelV10List;
        }
        /// <summary>
        /// Gets the associated record with the given WorkflowProcessCode and ActionName.
        /// </summary>
        /// <param name="psqlFPSqliteConnectionV10">Instance of the mobile professional SQLite connection that provides 
        /// an interface for the mobile application to communicate with the SQLite database.</param>
        /// <param name="pstrWorkflowProcessCode">SQLite command parameter for workflow process code.</param>
        /// <param name="pstrWorkflowActionName">SQLite command parameter for the workflow action name.</param>
        /// <returns><see cref="WorkflowActionModelV10"/> object instance associated with given  
        /// WorkflowProcessCode and ActionName.</returns>
        public WorkflowActionModelV10 FetchByProcessCodeAndActionName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrWorkflowProcessCode, string pstrWorkflowActionName)
        {
            // Stays null when no action matches the process code and action name pair.
            WorkflowActionModelV10 psqlWorkflowActionModelV10 = null;

            // The two values follow the placeholder order: process code first, then action name.
            // Only the first matching row is read.
            using (SqliteDataReader psqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord +
                    " WHERE WorkFlowProcessCode = @WorkflowProcessCode and ActionName = @ActionName",
                    pstrWorkflowProcessCode, pstrWorkflowActionName))
            {
                if (psqlSqliteDataReader.Read())
                {
                    psqlWorkflowActionModelV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionModelV10>();
                    this.InitializeSqlWorkflowActionModel(psqlSqliteDataReader, psqlWorkflowActionModelV10);
                }
            }

            return psqlWorkflowActionModelV10;
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Parses out the data from the Micorosoft.Data.Data.SQLite object and
        /// initializes an instance of WorkflowActionModelV10.
        /// </summary>
        /// <param name="psqlSqliteDataReader">Reads records from the SQLite database that were queried
        /// using the current select record SQLite command and all required SQLite command parameters.</param>
        /// <param name="psqlWorkflowActionModelV10">SQLite data store model instance of the workflow action table.
        /// This object is being initialized with the parsed out result of Microsoft.Data.Data.SQLite.SQLiteDataReader.</param>
        protected virtual void InitializeSqlWorkflowActionModel(SqliteDataReader psqlSqliteDataReader, WorkflowActionModelV10 psqlWorkflowActionModelV10)
        {
            // Records which column is being read. Each read assigns its FieldListIndex here first,
            // so the catch block can name the column that failed. It stays null only if the
            // exception comes before the first assignment.
            FieldListIndex? enmFieldListIndex = default;
            try
            {
                // Columns are read in FieldListIndex order, and the enum value cast to int is the
                // ordinal, e.g. WorkFlowActionID is 0 and IsCustomized is 34. Values written to
                // the model before a failure stay on it, and the catch uses them for its message.
                psqlWorkflowActionModelV10.mstrWorkFlowActionID = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.WorkFlowActionID));
                psqlWorkflowActionModelV10.mstrWorkFlowProcessCode = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.WorkFlowProcessCode));
                psqlWorkflowActionModelV10.mstrActionName = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.ActionName));
                psqlWorkflowActionModelV10.mstrDisplayText = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.DisplayText));
                // The stored text must exactly match a WorkflowActionType member name or a numeric
                // value. Otherwise Enum.Parse throws, and the error is reported against
                // ActionType.
                psqlWorkflowActionModelV10.menmActionType = (WorkflowActionType)Enum.Parse(typeof(WorkflowActionType), psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.ActionType)));
                // Nullable text columns guarded by CheckIfNull become string.Empty instead of
                // null. The same pattern applies to NextStatusCode, ValidateFunctionName,
                // ActionSubName, Password, TransitionForm, BatchTable, TableTransitionForm,
                // FPMobileAction and WorkflowFENREBEXTransferName.
                psqlWorkflowActionModelV10.mstrStatusCode = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.StatusCode)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.StatusCode)) : string.Empty);
                psqlWorkflowActionModelV10.mstrNextStatusCode = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.NextStatusCode)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.NextStatusCode)) : string.Empty);
                psqlWorkflowActionModelV10.mstrValidateFunctionName = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.ValidateFunctionName)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.ValidateFunctionName)) : string.Empty);
                psqlWorkflowActionModelV10.mstrActionSubName = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.ActionSubName)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.ActionSubName)) : string.Empty);
                psqlWorkflowActionModelV10.mstrPassword = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.Password)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.Password)) : string.Empty);
                // Integer flags become true only when the value is exactly 1. A stored 0, 2 or -1
                // all read as false. Every boolean below uses the same rule.
                psqlWorkflowActionModelV10.mblnRequireCertificate = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.RequireCertificate)) == 1 ? true : false);
                psqlWorkflowActionModelV10.mstrTransitionForm = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.TransitionForm)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.TransitionForm)) : string.Empty);
                psqlWorkflowActionModelV10.mstrBatchTable = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.BatchTable)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.BatchTable)) : string.Empty);
                // Both dates are read with GetDateTime and no null guard. Any exception this read
                // raises is wrapped by the catch and reported against CreateDate or ModifyDate.
                psqlWorkflowActionModelV10.mdatCreateDate = psqlSqliteDataReader.GetDateTime((int)(enmFieldListIndex = FieldListIndex.CreateDate));
                psqlWorkflowActionModelV10.mdatModifyDate = psqlSqliteDataReader.GetDateTime((int)(enmFieldListIndex = FieldListIndex.ModifyDate));
                psqlWorkflowActionModelV10.mblnAllowTableTransition = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.AllowTableTransition)) == 1 ? true : false);
                psqlWorkflowActionModelV10.mstrTableTransitionForm = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.TableTransitionForm)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.TableTransitionForm)) : string.Empty);
                psqlWorkflowActionModelV10.mblnMobileEnabled = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.MobileEnabled)) == 1 ? true : false);
                // Read without a null guard. Fetches with ORDER BY sort their results by this
                // value.
                psqlWorkflowActionModelV10.mintDisplaySequence = psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.DisplaySequence));
                // Description, ImageName, ReasonCodeFieldName and NotesFieldName are read with
                // plain GetString and no CheckIfNull, unlike the guarded text columns. Any
                // exception from those reads is wrapped by the catch below.
                psqlWorkflowActionModelV10.mstrDescription = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.Description));
                psqlWorkflowActionModelV10.mblnEnabled = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.Enabled)) == 1 ? true : false);
                psqlWorkflowActionModelV10.mstrImageName = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.ImageName));
                psqlWorkflowActionModelV10.mstrFPMobileAction = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.FPMobileAction)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.FPMobileAction)) : string.Empty);
                psqlWorkflowActionModelV10.mblnChecklistEnabled = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.ChecklistEnabled)) == 1 ? true : false);
                psqlWorkflowActionModelV10.mstrWorkflowFENREBEXTransferName = (!psqlSqliteDataReader.CheckIfNull((int)(enmFieldListIndex = FieldListIndex.WorkflowFENREBEXTransferName)) ? psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.WorkflowFENREBEXTransferName)) : string.Empty);
                psqlWorkflowActionModelV10.mblnRevertToPreviousStatus = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.RevertToPreviousStatus)) == 1 ? true : false);
                // FetchByProcessCodeIncludingMultiSource checks this flag to decide whether to
                // expand the action into one model per source status.
                psqlWorkflowActionModelV10.mblnMultiSourceWorkflowAction = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.MultiSourceWorkflowAction)) == 1 ? true : false);
                // Copied as stored, with no range check, so zero or negative values reach the
                // model unchanged.
                psqlWorkflowActionModelV10.mintProcessMultipleMaxRecords = psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.ProcessMultipleMaxRecords));
                psqlWorkflowActionModelV10.mstrReasonCodeFieldName = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.ReasonCodeFieldName));
                psqlWorkflowActionModelV10.mstrNotesFieldName = psqlSqliteDataReader.GetString((int)(enmFieldListIndex = FieldListIndex.NotesFieldName));
                // In FetchByProcessCodeIncludingMultiSource, the expanded entries overwrite these
                // two flags with values from the source status rows.
                psqlWorkflowActionModelV10.mblnSecurityAllowModify = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.SecurityAllowModify)) == 1 ? true : false);
                psqlWorkflowActionModelV10.mblnSecurityAllowDelete = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.SecurityAllowDelete)) == 1 ? true : false);
                psqlWorkflowActionModelV10.mblnIsCore = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.IsCore)) == 1 ? true : false);
                psqlWorkflowActionModelV10.mblnIsActive = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.IsActive)) == 1 ? true : false);
                psqlWorkflowActionModelV10.mblnIsCustomized = (psqlSqliteDataReader.GetInt32((int)(enmFieldListIndex = FieldListIndex.IsCustomized)) == 1 ? true : false);
            }
            catch (Exception curEx)
            {
                // Wraps any read or parse failure in a MobileProException, keeping the original as
                // the inner exception. The message is built from whatever action name and ID were
                // already set, plus the enum name of the failing column; the null-conditional
                // operators allow a null model or a failure before any column was set.
                throw new MobileProException(this.FormatFetchDataExceptionMessage(psqlWorkflowActionModelV10?.mstrActionName, psqlWorkflowActionModelV10?.mstrWorkFlowActionID, enmFieldListIndex?.ToString(), curEx), curEx, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }
        #endregion
        #region Protected Enumerations
        /// <summary>        
        /// The field list index indicates the parsing position with in the SQLite select command.
        /// </summary>
        protected enum FieldListIndex
        {
            /// <summary>
            /// Members take their default values from 0 upward, and each value is used directly as
            /// a reader ordinal. Their order must match the column order in
            /// cstrSQLITESELECTRECORDCOLUMNSV10, and a column added to that list must also be added
            /// here at the same position.
            /// </summary>
            WorkFlowActionID,
            WorkFlowProcessCode,
            ActionName,
            DisplayText,
            ActionType,
            StatusCode,
            NextStatusCode,
            ValidateFunctionName,
            ActionSubName,
            Password,
            RequireCertificate,
            TransitionForm,
            BatchTable,
            CreateDate,
            ModifyDate,
            AllowTableTransition,
            TableTransitionForm,
            MobileEnabled,
            DisplaySequence,
            Description,
            Enabled,
            ImageName,
            FPMobileAction,
            ChecklistEnabled,
            WorkflowFENREBEXTransferName,
            RevertToPreviousStatus,
            /// <summary>
            /// Ordinal 26, the flag that FetchByProcessCodeIncludingMultiSource reads from the
            /// parsed model to decide whether to expand the row.
            /// </summary>
            MultiSourceWorkflowAction,
            ProcessMultipleMaxRecords,
            ReasonCodeFieldName,
            NotesFieldName,
            SecurityAllowModify,
            SecurityAllowDelete,
            IsCore,
            IsActive,
            /// <summary>
            /// Last of the 35 members, matching the 35 columns in the select list. The
            /// insert-or-replace statement uses the same column list, so its parameter list must
            /// keep this order too.
            /// </summary>
            IsCustomized,
        }
        #endregion
    }
}
