/*
 * Reads workflow action source status rows from the SQLite WorkflowActionSourceStatus table. The
 * constructor passes the table name, the select statement and the insert-or-replace statement to
 * StaticSqliteStoreV10. FetchByAction adds a filter on process code and action name to the base
 * select text. It hands each reader row to LoadDataModelFromDataReader, which copies the columns
 * into a WorkflowActionSourceStatusModelV10 by FieldListIndex ordinal. A failed column read is
 * rethrown as a MobileProException that names the status code, the id and the column.
 */
namespace Ralrivel.MobilePro.Data.System.WorkflowActionSourceStatus
{
    using global::System;
    using global::System.Collections.Generic;
    using Microsoft.Data.Sqlite;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Utilities;

    /// <summary>
    /// Store object for WorkflowActionSourceStatus
    /// </summary>
    internal class WorkflowActionSourceStatusStoreV10 : StaticSqliteStoreV10
    {
        #region Constants

        /// <summary>
        /// Table mame
        /// </summary>
        public const string cstrTABLENAME = "WorkflowActionSourceStatus";

        /// <summary>
        /// Fetch SQL statement
        /// </summary>
        private const string cstrSQLITESELECTRECORD =
@"
                select ID, WorkFlowProcessCode, ActionName, StatusCode, CreateDate, ModifyDate, IsCore, IsActive, IsCustomized, SecurityAllowRead, SecurityAllowModify, SecurityAllowDelete from WorkflowActionSourceStatus
            ";

        /// <summary>
        /// Insert statement
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORD =
@"
                insert or replace into WorkflowActionSourceStatus (ID, WorkFlowProcessCode, ActionName, StatusCode, CreateDate, ModifyDate, IsCore, IsActive, IsCustomized, SecurityAllowRead, SecurityAllowModify, SecurityAllowDelete) 
                values (@ID, @WorkFlowProcessCode, @ActionName, @StatusCode, @CreateDate, @ModifyDate, @IsCore, @IsActive, @IsCustomized, @SecurityAllowRead, @SecurityAllowModify, @SecurityAllowDelete);
            ";

        #endregion Constants

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public WorkflowActionSourceStatusStoreV10() : base(WorkflowActionSourceStatusStoreV10.cstrTABLENAME, WorkflowActionSourceStatusStoreV10.cstrSQLITESELECTRECORD, WorkflowActionSourceStatusStoreV10.cstrSQLITEINSERTORREPLACERECORD)
        { }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Fetch record for by Workflow process and action
        /// </summary>
        /// <param name="psqlFPSqliteConnectionV10">Sqlite connection</param>
        /// <param name="pstrWorkflowProcessCode">Workflow process code</param>
        /// <param name="pstrActionName">Action name</param>
        /// <returns>List of WorkflowActionSourceStatus model</returns>
        public List<WorkflowActionSourceStatusModelV10> FetchByAction(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrWorkflowProcessCode, string pstrActionName)
        {
            // The list is created before the query runs, so a process and action pair with no rows
            // yields an empty list rather than null.
            List<WorkflowActionSourceStatusModelV10> lstrecordV10 = new List<WorkflowActionSourceStatusModelV10>();

            // A row is returned only when both the process code and the action name match. The two
            // arguments follow the statement in the same order as @WorkFlowProcessCode and
            // @ActionName appear in it. The query has no ORDER BY, so it does not fix the order of
            // the list.
            using (SqliteDataReader sqlFPSqliteDataReaderV10 = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE WorkFlowProcessCode = @WorkFlowProcessCode and ActionName = @ActionName", pstrWorkflowProcessCode, pstrActionName))
            {
                while (sqlFPSqliteDataReaderV10.Read())
                {
                    // LoadDataModelFromDataReader only reads the row the reader is already on and
                    // never calls Read, so this loop alone advances the reader.
                    lstrecordV10.Add(LoadDataModelFromDataReader(sqlFPSqliteDataReaderV10));
                }
            }

            return lstrecordV10;
        }

        /// <summary>
        /// Load data model from data reader
        /// </summary>
        /// <param name="sqlSqliteDataReader">Sqlite data reader</param>
        /// <returns>WorkflowActionSourceStatus model</returns>
        private WorkflowActionSourceStatusModelV10 LoadDataModelFromDataReader(SqliteDataReader sqlSqliteDataReader)
        {
            // Both locals start as null, so if the factory call itself fails, the null-conditional
            // operators in the catch pass null for the status code and id.
            WorkflowActionSourceStatusModelV10 WorkflowActionSourceStatusModelV10 = null;
            // The column in progress is stored here before each cast to an ordinal. A failure on
            // StatusCode, for instance, is reported with StatusCode as the column.
            FieldListIndex? enumFieldListIndex = null;
            try
            {
                WorkflowActionSourceStatusModelV10 = MobileProVersionFactory.CreateVersionedObject<WorkflowActionSourceStatusModelV10>();

                // ID is read as text with GetString and kept in mstrID. The error message also
                // uses this value.
                WorkflowActionSourceStatusModelV10.mstrID = sqlSqliteDataReader.GetString((int)(enumFieldListIndex = FieldListIndex.ID));
                WorkflowActionSourceStatusModelV10.mstrWorkFlowProcessCode = sqlSqliteDataReader.GetString((int)(enumFieldListIndex = FieldListIndex.WorkFlowProcessCode));
                WorkflowActionSourceStatusModelV10.mstrActionName = sqlSqliteDataReader.GetString((int)(enumFieldListIndex = FieldListIndex.ActionName));
                WorkflowActionSourceStatusModelV10.mstrStatusCode = sqlSqliteDataReader.GetString((int)(enumFieldListIndex = FieldListIndex.StatusCode));
                WorkflowActionSourceStatusModelV10.mdatCreateDate = sqlSqliteDataReader.GetDateTime((int)(enumFieldListIndex = FieldListIndex.CreateDate));
                WorkflowActionSourceStatusModelV10.mdatModifyDate = sqlSqliteDataReader.GetDateTime((int)(enumFieldListIndex = FieldListIndex.ModifyDate));
                // Flags are true only when the stored integer is exactly 1, so any other value
                // gives false.
                WorkflowActionSourceStatusModelV10.mblnIsCore = sqlSqliteDataReader.GetInt32((int)(enumFieldListIndex = FieldListIndex.IsCore)) == 1;
                WorkflowActionSourceStatusModelV10.mblnIsActive = sqlSqliteDataReader.GetInt32((int)(enumFieldListIndex = FieldListIndex.IsActive)) == 1;
                WorkflowActionSourceStatusModelV10.mblnIsCustomized = sqlSqliteDataReader.GetInt32((int)(enumFieldListIndex = FieldListIndex.IsCustomized)) == 1;
                // The security flags are assigned in the reverse of their column order. Each read
                // uses its own named ordinal, so the order of assignment does not change which
                // column ends up in which field.
                WorkflowActionSourceStatusModelV10.mblnSecurityAllowDelete = sqlSqliteDataReader.GetInt32((int)(enumFieldListIndex = FieldListIndex.SecurityAllowDelete)) == 1;
                WorkflowActionSourceStatusModelV10.mblnSecurityAllowModify = sqlSqliteDataReader.GetInt32((int)(enumFieldListIndex = FieldListIndex.SecurityAllowModify)) == 1;
                WorkflowActionSourceStatusModelV10.mblnSecurityAllowRead = sqlSqliteDataReader.GetInt32((int)(enumFieldListIndex = FieldListIndex.SecurityAllowRead)) == 1;
            }
            catch (Exception ex)
            {
                // The caught exception is kept as the inner exception. The new exception escapes
                // FetchByAction's loop, the using block there disposes the reader, and no partial
                // list is returned.
                throw new MobileProException(FormatFetchDataExceptionMessage(WorkflowActionSourceStatusModelV10?.mstrStatusCode?.ToString(), WorkflowActionSourceStatusModelV10?.mstrID?.ToString(), enumFieldListIndex?.ToString(), ex), ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            // The model is returned only after every one of the twelve columns has been read
            // without error.
            return WorkflowActionSourceStatusModelV10;
        }
        #endregion Public Methods

        #region Field List
        /// <summary>
        /// Enumeration to be use in DataReader
        /// </summary>
        private enum FieldListIndex
        {
            /// <summary>
            /// ID = 0 makes each member's value its zero-based position in cstrSQLITESELECTRECORD,
            /// so SecurityAllowRead is 9 and SecurityAllowDelete is 11. Changing the select column
            /// order without matching this enum shifts every later read.
            /// </summary>
            ID = 0,
            WorkFlowProcessCode,
            ActionName,
            StatusCode,
            CreateDate,
            ModifyDate,
            IsCore,
            IsActive,
            IsCustomized,
            SecurityAllowRead,
            SecurityAllowModify,
            SecurityAllowDelete
        }
        #endregion  Field List

    }


}
