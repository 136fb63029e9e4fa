/*
 * Extends the form store so that each form row also carries a workflow expression column. The
 * select and insert-or-replace SQL are built by appending WorkflowExpression to the shared column
 * and parameter lists and are handed to the base constructor. Reading a row runs the base
 * initializer first and then, only when the model is a FormModelV13, reads the extra column by
 * ordinal. A failed read is rethrown as a MobileProException that names the form, its ID and the
 * column.
 */
using System;
using System.Text;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Data.System.Form
{
    public class FormStoreV13 : FormStoreV10
    {


        #region Constants
        /// <summary>
        /// Both the SELECT and the INSERT are built from this one list, so their column order
        /// always agrees. It is protected so subclasses can extend it the same way.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV13 = " ID, FormName, Application, Width,Title, BaseTable, UpdateTable, IDField, \r\n" +
             "             LinkField, Rows, Align, UpdateExpression, DeleteProcedure, InitialMode, WorkFlowProcessCode, AllowAdd, AllowModify,\r\n" +
             "             AllowDelete, CreateDate, ModifyDate, TitleField, ReportName, MobileObjectType, TimeZoneField,\r\n" +
             "             DefaultFirstRecord, HelpURL, FormFieldLayoutMode, WebResourceUri, Entity,\r\n" +
             "             CodeBehindAssembly, DesignNotes, ApplicationFeatureActiveMode, AllowReminders, ClientType,\r\n" +
             "             FormFeatureIsActive, IsCore, IsActive, IsCustomized, WorkFlowStatusField, SecurityAllowAdd,\r\n" +
             "             SecurityAllowDelete, SecurityAllowModify, SecurityAllowRead, SecurityAllowTabs, SecurityApplySessionFilter, DependentEntities ,WorkflowExpression ";

        private const string cstrSQLITESELECTRECORDV13 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV13 + " FROM " + FormStoreV10.cstrTABLENAME;

        /// <summary>
        /// INSERT pairs columns with VALUES by position, so each parameter must sit at the same
        /// position as its column in the list above.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV13 = " @ID, @FormName, @Application, @Width, @Title, @BaseTable, @UpdateTable, @IDField, \r\n" +
             "             @LinkField, @Rows, @Align, @UpdateExpression, @DeleteProcedure, @InitialMode, @WorkFlowProcessCode, @AllowAdd, @AllowModify,\r\n" +
             "             @AllowDelete, @CreateDate, @ModifyDate, @TitleField, @ReportName, @MobileObjectType, @TimeZoneField,\r\n" +
             "             @DefaultFirstRecord, @HelpURL, @FormFieldLayoutMode, @WebResourceUri, @Entity,\r\n" +
             "             @CodeBehindAssembly, @DesignNotes, @ApplicationFeatureActiveMode, @AllowReminders, @ClientType,\r\n" +
             "             @FormFeatureIsActive, @IsCore, @IsActive, @IsCustomized, @WorkFlowStatusField, @SecurityAllowAdd,\r\n" +
             "             @SecurityAllowDelete, @SecurityAllowModify, @SecurityAllowRead, @SecurityAllowTabs, @SecurityApplySessionFilter, @DependentEntities ,@WorkflowExpression ";

        /// <summary>
        /// With INSERT OR REPLACE, SQLite deletes any row that clashes on a unique constraint and
        /// inserts the new one instead of failing, so saving a form that is already stored
        /// overwrites it.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORDV13 = "INSERT OR REPLACE INTO " + FormStoreV10.cstrTABLENAME + " ( " +
             cstrSQLITESELECTRECORDCOLUMNSV13 + " ) VALUES ( " + cstrSQLITEINSERTORREPLACERECORDPARAMSV13 + " );";



        /// <summary>
        /// Enumerated type which corresponds with the ordinal position of the field in the SQLite select record SQL string.
        /// </summary>
        /// <remarks>This enumerated type MUST be alpha-ordered by enumerated value and MUST match properly
        /// against the list of field column names in pstrSQLSelectRecord attribute.</remarks>
        private enum FieldListIndexV13
        {
            /// <summary>
            /// WorkflowExpression is the 47th column in the select list, which makes its zero-based
            /// ordinal 46. Adding or removing a column before it means this value must change.
            /// </summary>
            WorkflowExpression = 46
        }
  
        #endregion



        #region Constructor

        /// <summary>
        /// The table name resolves to the inherited FormStoreV10 constant; only the SQL strings
        /// differ from the base store.
        /// </summary>
        public FormStoreV13() : base(cstrTABLENAME, cstrSQLITESELECTRECORDV13, cstrSQLITEINSERTORREPLACERECORDV13)
        {
            
        }

        #endregion




        #region Methods
        protected override void InitializeSqlFormModel(FormModelV10 psqlFormModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            // The base fills every V10 field first, so the V13 step only adds to a fully built
            // model.
            base.InitializeSqlFormModel(psqlFormModelV10, psqlSqliteDataReader);

            // Models that are not FormModelV13 skip the extra column, so a plain V10 model still
            // loads with this store.
            if (psqlFormModelV10 is FormModelV13)
            {
                // The cast selects the FormModelV13 overload rather than calling this method
                // again. Because that overload is virtual, subclasses can extend it.
                InitializeSqlFormModel((FormModelV13)psqlFormModelV10, psqlSqliteDataReader);
            }
        }


        /// <summary>
        /// Reads the workflow expression column into the form model.
        /// </summary>
        /// <param name="psqlFormModelV13"></param>
        /// <param name="psqlSqliteDataReader"></param>
        protected virtual void InitializeSqlFormModel(FormModelV13 psqlFormModelV13, SqliteDataReader psqlSqliteDataReader)
        {
            try
            {
                // The ordinal comes from the enum, so it depends on WorkflowExpression staying
                // last in the column list.
                psqlFormModelV13.mstrWorkflowExpression = psqlSqliteDataReader.GetString((int)FieldListIndexV13.WorkflowExpression);

            }
            catch (Exception psqlEX)
            {
                // The model is checked for null before its name and ID are read, and the original
                // exception is kept as the inner exception.
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlFormModelV13 != null ? psqlFormModelV13.mstrFormName : null,
                    psqlFormModelV13 != null ? psqlFormModelV13.mguidID.ToString() : null,
                    FieldListIndexV13.WorkflowExpression.ToString(), psqlEX), psqlEX, StatusMessageType.Generic);
            }
        }

        #endregion
    }
}
