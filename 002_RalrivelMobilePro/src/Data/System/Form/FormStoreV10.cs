/*
 * Reads and maintains rows of the SQLite Form table, where each row describes one form. The string
 * constants build a 46-column list, a SELECT and an INSERT OR REPLACE. These column positions must
 * stay in the same order as FieldListIndexV10, because InitializeSqlFormModel reads every column
 * by ordinal. FetchFormByFormName runs the base select filtered by name and passes the first row
 * to InitializeSqlFormModel. FetchDefaultFormTitleForMobileDBSchemaRecord first picks a form for a
 * table through FetchDefaultMobileDBSchemaFormName, loads it, and then builds a display title for
 * one record. The remaining members read single columns by form name, or change the
 * DependentEntities column inside a transaction supplied by the caller.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Microsoft.Data.Sqlite;
using System;
using System.Text;

namespace Ralrivel.MobilePro.Data.System.Form
{
    /// <summary>
    /// Store for the Form table. It gives the base class the table name and the SQL texts, and adds
    /// form-specific lookups on top of the base SQLSelectRecord.
    /// </summary>
    public class FormStoreV10 : StaticSqliteStoreV10
    {
        #region "Constants"
        /// <summary>
        /// The hand-written queries further down spell the table as Form instead of using this
        /// constant, so a rename has to touch both.
        /// </summary>
        public const string cstrTABLENAME = "Form";

        /// <summary>
        /// Column ordinals for the select. ID is 0, so FormName is 1 and DependentEntities is 45.
        /// Adding, removing or reordering a column in cstrSQLITESELECTRECORDCOLUMNSV10 without
        /// matching it here would make InitializeSqlFormModel read the wrong column.
        /// </summary>
        protected enum FieldListIndexV10
        {
            ID = 0,
            FormName,
            Application,
            Width,
            Title,
            BaseTable,
            UpdateTable,
            IDField,
            LinkField,
            Rows,
            Align,
            UpdateExpression,
            DeleteProcedure,
            InitialMode,
            WorkFlowProcessCode,
            AllowAdd,
            AllowModify,
            AllowDelete,
            CreateDate,
            ModifyDate,
            TitleField,
            ReportName,
            MobileObjectType,
            TimeZoneField,
            DefaultFirstRecord,
            HelpURL,
            FormFieldLayoutMode,
            WebResourceUri,
            Entity,
            CodeBehindAssembly,
            DesignNotes,
            ApplicationFeatureActiveMode,
            AllowReminders,
            ClientType,
            FormFeatureIsActive,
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
        /// A single column list is shared by the SELECT and the INSERT. Because of that, a row read
        /// back lines up with the enum, and an inserted row lines up with the parameter list below.
        /// </summary>
        protected const string
            cstrSQLITESELECTRECORDCOLUMNSV10 = @" ID, FormName, Application, Width,Title, BaseTable, UpdateTable, IDField, 
             LinkField, Rows, Align, UpdateExpression, DeleteProcedure, InitialMode, WorkFlowProcessCode, AllowAdd, AllowModify,
             AllowDelete, CreateDate, ModifyDate, TitleField, ReportName, MobileObjectType, TimeZoneField,
             DefaultFirstRecord, HelpURL, FormFieldLayoutMode, WebResourceUri, Entity,
             CodeBehindAssembly, DesignNotes, ApplicationFeatureActiveMode, AllowReminders, ClientType,
             FormFeatureIsActive, IsCore, IsActive, IsCustomized, WorkFlowStatusField, SecurityAllowAdd,
             SecurityAllowDelete, SecurityAllowModify, SecurityAllowRead, SecurityAllowTabs, SecurityApplySessionFilter, DependentEntities ";

        /// <summary>
        /// There is no WHERE clause. Callers such as FetchFormByFormName append their own filter to
        /// this text.
        /// </summary>
        private const string
            cstrSQLITESELECTRECORDV10 = @"SELECT " +
            cstrSQLITESELECTRECORDCOLUMNSV10 +
           " FROM " + cstrTABLENAME;

        /// <summary>
        /// Parameter placeholders, one per column and in the same order as the column list, so the
        /// INSERT pairs each value with its column by position.
        /// </summary>
        protected const string
            cstrSQLITEINSERTORREPLACERECORDPARAMSV10 = @" @ID, @FormName, @Application, @Width, @Title, @BaseTable, @UpdateTable, @IDField, 
             @LinkField, @Rows, @Align, @UpdateExpression, @DeleteProcedure, @InitialMode, @WorkFlowProcessCode, @AllowAdd, @AllowModify,
             @AllowDelete, @CreateDate, @ModifyDate, @TitleField, @ReportName, @MobileObjectType, @TimeZoneField,
             @DefaultFirstRecord, @HelpURL, @FormFieldLayoutMode, @WebResourceUri, @Entity,
             @CodeBehindAssembly, @DesignNotes, @ApplicationFeatureActiveMode, @AllowReminders, @ClientType,
             @FormFeatureIsActive, @IsCore, @IsActive, @IsCustomized, @WorkFlowStatusField, @SecurityAllowAdd,
             @SecurityAllowDelete, @SecurityAllowModify, @SecurityAllowRead, @SecurityAllowTabs, @SecurityApplySessionFilter, @DependentEntities ";

        /// <summary>
        /// In SQLite, INSERT OR REPLACE deletes a row that clashes on a unique or primary key and
        /// inserts the new one. Saving an existing form therefore overwrites it instead of failing.
        /// </summary>
        private const string
            cstrSQLITEINSERTORREPLACERECORDV10 = @"INSERT OR REPLACE INTO " + cstrTABLENAME +
            @" ( " + cstrSQLITESELECTRECORDCOLUMNSV10 + @" ) VALUES (" +
                           cstrSQLITEINSERTORREPLACERECORDPARAMSV10 +
                           @" );";

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Default store, wired to the Form table and the SQL built above.
        /// </summary>
        public FormStoreV10() : base(cstrTABLENAME, cstrSQLITESELECTRECORDV10, cstrSQLITEINSERTORREPLACERECORDV10) { }

        /// <summary>
        /// Lets a derived store supply other table and SQL text. Unless InitializeSqlFormModel is
        /// overridden, that select must still return its columns in FieldListIndexV10 order.
        /// </summary>
        public FormStoreV10(string pstrSqliteTableName
            , string pstrSqliteSelectRecord
            , string pstrSqliteInsertOrReplaceRecord)
            : base(pstrSqliteTableName
                 , pstrSqliteSelectRecord
                 , pstrSqliteInsertOrReplaceRecord) { }

        /// <summary>
        /// Returns null when no row has the given name. If several rows share the name, only the
        /// first one the reader returns is used.
        /// </summary>
        public FormModelV10 FetchFormByFormName(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrFormName)
        {
            FormModelV10 formModelV10 = null;

            // The form name is passed as the value for the @FormName placeholder appended to the
            // base select.
            using (SqliteDataReader sqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(this.SQLSelectRecord + " WHERE FormName = @FormName"
                    , pstrFormName))
            {
                if (sqlSqliteDataReader.Read())
                {
                    // The model comes from the version factory rather than a direct constructor
                    // call, and it is only created once a row exists.
                    formModelV10 = MobileProVersionFactory.CreateVersionedObject<FormModelV10>();

                    // Fills the new model from the row the reader is positioned on.
                    InitializeSqlFormModel(formModelV10, sqlSqliteDataReader);
                }
            }

            return formModelV10;
        }

        #endregion


        #region "Protected and Private Methods"

        /// <summary>
        /// Copies one reader row into the model by ordinal. Each read first stores its enum value
        /// in sqlFieldListIndex, so if a cast or read throws, the catch can report which column was
        /// being read.
        /// </summary>
        protected virtual void InitializeSqlFormModel(FormModelV10 sqlFormModelV10, SqliteDataReader sqlSqliteDataReader)
        {
            // Stays null until the first read. An error raised before any column is reached
            // therefore reports no column.
            FieldListIndexV10? sqlFieldListIndex = null;

            try
            {
                // The assignment inside the cast sets sqlFieldListIndex to ID before the read
                // runs. Every line below uses the same pattern.
                sqlFormModelV10.mguidID = sqlSqliteDataReader.GetGuid((int)(sqlFieldListIndex = FieldListIndexV10.ID));
                sqlFormModelV10.mstrFormName = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.FormName));
                sqlFormModelV10.mstrApplication = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.Application));
                sqlFormModelV10.mintWidth = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.Width));
                sqlFormModelV10.mstrTitle = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.Title));
                sqlFormModelV10.mstrBaseTable = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.BaseTable));
                sqlFormModelV10.mstrUpdateTable = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.UpdateTable));

                // An empty UpdateTable falls back to BaseTable. For example, BaseTable "Customer"
                // with UpdateTable "" leaves the model writing to "Customer".
                if (string.IsNullOrEmpty(sqlFormModelV10.mstrUpdateTable))
                {
                    sqlFormModelV10.mstrUpdateTable = sqlFormModelV10.mstrBaseTable;
                }

                sqlFormModelV10.mstrIDField = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.IDField));
                sqlFormModelV10.mstrLinkField = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.LinkField));
                sqlFormModelV10.mintRows = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.Rows));
                sqlFormModelV10.mstrAlign = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.Align));
                sqlFormModelV10.mstrUpdateExpression = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.UpdateExpression));
                sqlFormModelV10.mstrDeleteProcedure = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.DeleteProcedure));
                sqlFormModelV10.mstrInitialMode = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.InitialMode));
                // Of all the columns, only WorkFlowProcessCode is checked for NULL first. When
                // CheckIfNull reports NULL, the model gets an empty string instead of a read.
                sqlFormModelV10.mstrWorkFlowProcessCode = sqlSqliteDataReader.CheckIfNull((int)(sqlFieldListIndex = FieldListIndexV10.WorkFlowProcessCode)) ? string.Empty : sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.WorkFlowProcessCode));
                // Flags are stored as integers. Only exactly 1 means true, so 0, 2 or -1 all read
                // as false. The same rule applies to every flag below.
                sqlFormModelV10.mblnAllowAdd = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.AllowAdd)) == 1 ? true : false;
                sqlFormModelV10.mblnAllowModify = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.AllowModify)) == 1 ? true : false;
                sqlFormModelV10.mblnAllowDelete = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.AllowDelete)) == 1 ? true : false;
                // The reader converts the stored value to DateTime here. A value it cannot convert
                // throws and ends up in the catch.
                sqlFormModelV10.mdatCreateDate = sqlSqliteDataReader.GetDateTime((int)(sqlFieldListIndex = FieldListIndexV10.CreateDate));
                sqlFormModelV10.mdatModifyDate = sqlSqliteDataReader.GetDateTime((int)(sqlFieldListIndex = FieldListIndexV10.ModifyDate));
                sqlFormModelV10.mstrTitleField = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.TitleField));
                sqlFormModelV10.mstrReportName = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.ReportName));
                sqlFormModelV10.mintMobileObjectType = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.MobileObjectType));
                sqlFormModelV10.mstrTimeZoneField = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.TimeZoneField));
                sqlFormModelV10.mblnDefaultFirstRecord = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.DefaultFirstRecord)) == 1 ? true : false;
                sqlFormModelV10.mstrHelpURL = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.HelpURL));
                sqlFormModelV10.mintFormFieldLayoutMode = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.FormFieldLayoutMode));
                sqlFormModelV10.mstrWebResourceUri = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.WebResourceUri));
                sqlFormModelV10.mstrEntity = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.Entity));
                sqlFormModelV10.mstrCodeBehindAssembly = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.CodeBehindAssembly));
                sqlFormModelV10.mstrDesignNotes = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.DesignNotes));
                sqlFormModelV10.mstrApplicationFeatureActiveMode = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.ApplicationFeatureActiveMode));
                sqlFormModelV10.mblnAllowReminders = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.AllowReminders)) == 1 ? true : false;
                sqlFormModelV10.mstrClientType = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.ClientType));
                sqlFormModelV10.mblnFormFeatureIsActive = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.FormFeatureIsActive)) == 1 ? true : false;
                sqlFormModelV10.mblnIsCore = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.IsCore)) == 1 ? true : false;
                sqlFormModelV10.mblnIsActive = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.IsActive)) == 1 ? true : false;
                sqlFormModelV10.mblnIsCustomized = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.IsCustomized)) == 1 ? true : false;
                sqlFormModelV10.mstrWorkFlowStatusField = sqlSqliteDataReader.GetString((int)(sqlFieldListIndex = FieldListIndexV10.WorkFlowStatusField));
                sqlFormModelV10.mblnSecurityAllowAdd = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.SecurityAllowAdd)) == 1 ? true : false;
                sqlFormModelV10.mblnSecurityAllowDelete = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.SecurityAllowDelete)) == 1 ? true : false;
                sqlFormModelV10.mblnSecurityAllowModify = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.SecurityAllowModify)) == 1 ? true : false;
                sqlFormModelV10.mblnSecurityAllowRead = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.SecurityAllowRead)) == 1 ? true : false;
                sqlFormModelV10.mblnSecurityAllowTabs = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.SecurityAllowTabs)) == 1 ? true : false;
                sqlFormModelV10.mblnSecurityApplySessionFilter = sqlSqliteDataReader.GetInt32((int)(sqlFieldListIndex = FieldListIndexV10.SecurityApplySessionFilter)) == 1 ? true : false;
                sqlFormModelV10.mstrDependentEntities = sqlSqliteDataReader.GetString((int)(FieldListIndexV10.DependentEntities));

            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a MobileProException. Its message is built by
                // FormatFetchDataExceptionMessage from the form name and ID read so far, plus the
                // enum name of the column being read, for example "Width". The original exception
                // is kept as the inner exception.
                throw new Utilities.MobileProException(
                    FormatFetchDataExceptionMessage(sqlFormModelV10?.mstrFormName
                                                , sqlFormModelV10?.mguidID.ToString()
                                                , sqlFieldListIndex.HasValue ?
                                                    sqlFieldListIndex.ToString() : null, ex),
                    ex,
                    Utilities.StatusMessageType.Generic,
                    Utilities.MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Returns only the CodeBehindAssembly text of the named form, without loading the rest of
        /// the row.
        /// </summary>
        public string FetchCodeBehindAssembly(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrFormName)
        {
            string sqlCodeBehindSql = @"select CodeBehindAssembly from Form where FormName = @FormName";

            // ExecuteScalar returns the first column of the first matching row, with the form name
            // bound to @FormName.
            return psqlFPSqliteConnectionV10.ExecuteScalar<string>(sqlCodeBehindSql, pstrFormName);
        }

        /// <summary>
        /// Single-column lookup of the form's Title, matched on FormName in the same way as
        /// FetchCodeBehindAssembly.
        /// </summary>
        public string FetchFormTitle(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrFormName)
        {
            return psqlFPSqliteConnectionV10.ExecuteScalar<string>(@"select Title from Form where FormName = @FormName", pstrFormName);
        }

        /// <summary>
        /// Picks a form for a table in two steps. It first looks for a form whose UpdateTable is
        /// the given table and whose name also appears as a DetailForm in TableField. Failing that,
        /// it takes any form with that UpdateTable. Neither query has an ORDER BY, so with several
        /// candidates, which one LIMIT 1 returns is not defined by the query.
        /// </summary>
        public string FetchDefaultMobileDBSchemaFormName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName)
        {
            //find the form associated with this table that has all the fields
            string mstrDefaultFormName = psqlMobileProSqliteConnectionV10.ExecuteScalar<string>(@"select f.FormName from form f
join TableField tf on f.formname = tf.DetailForm
where f.UpdateTable = @MobileDBSchemaName
limit 1", pstrMobileDBSchemaName);

            // A null, empty or whitespace-only result from the first query triggers the broader
            // second query.
            if (string.IsNullOrWhiteSpace(mstrDefaultFormName))
            {
                mstrDefaultFormName = psqlMobileProSqliteConnectionV10.ExecuteScalar<string>(@"select FormName from Form
where UpdateTable = @MobileDBSchemaName
limit 1", pstrMobileDBSchemaName);
            }

            // Can still be null or empty when no form has this table as its UpdateTable.
            // FetchDefaultFormTitleForMobileDBSchemaRecord checks for that.
            return mstrDefaultFormName;
        }

        /// <summary>
        /// Builds a title from the form title, an optional quoted link-field value followed by "
        /// -", and then a quoted title-field value. For example, Title "Order", link value "Acme"
        /// and title value "Big sale" give "Order 'Acme' - 'Big sale'".
        /// </summary>
        public string FetchDefaultFormTitleForMobileDBSchemaRecord(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaName, string mstrRecordID)
        {
            //find the form associated with this table
            string mstrDefaultFormTitle = string.Empty;
            string mstrFieldValue;
            string mstrLinkFieldDisplay;

            // This call finds the form whose Title, LinkField, IDField and TitleField drive the
            // rest of the method.
            string mstrDefaultFormName = FetchDefaultMobileDBSchemaFormName(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaName);

            // With no form name, the method skips straight to the table-name fallback at the end.
            if (string.IsNullOrEmpty(mstrDefaultFormName) == false)
            {
                //fetch the form model
                FormModelV10 mqlFormModelV10 = this.FetchFormByFormName(psqlMobileProSqliteConnectionV10, mstrDefaultFormName);

                // The form can be missing if it was removed between the two lookups. A null model
                // also leads to the fallback.
                if (mqlFormModelV10 != null)
                {
                    //if successful, initialize the DefaultFormTitle to the title defined on the form.
                    mstrDefaultFormTitle = mqlFormModelV10.mstrTitle;

                    string strSqlSelectRecord;

                    //if there is a linkfiled, attempt to get the value of the field of the record from the mobile table,
                    //append the value of the linkfield to the Defaultformtitle variable.
                    if (string.IsNullOrEmpty(mqlFormModelV10.mstrLinkField) == false)
                    {
                        // The field and table names are joined into the SQL as identifiers, and
                        // only the record ID is a bound parameter. The "is not null" condition
                        // means a NULL value returns no row, and nothing is appended.
                        strSqlSelectRecord = @"select " + mqlFormModelV10.mstrLinkField + @" from "
                           + pstrMobileDBSchemaName + @" where " + mqlFormModelV10.mstrIDField + @"=@RecordID"
                           + " and " + mqlFormModelV10.mstrLinkField + " is not null";

                        using (Microsoft.Data.Sqlite.SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(strSqlSelectRecord, mstrRecordID))
                        {
                            if (sqlSqliteDataReader.Read())
                            {
                                // GetString(0) is safe to call here because the query already
                                // excluded NULL values of this column.
                                mstrLinkFieldDisplay = sqlSqliteDataReader.GetString(0);

                                // A space, the quoted value and a trailing " -" separate the link
                                // value from the title part appended next.
                                mstrDefaultFormTitle = mstrDefaultFormTitle + @" '" + mstrLinkFieldDisplay + @"' -";
                            }
                        }
                    }

                    //if there is a titlefield, attempt to get the value of the field of the record from the mobile table,
                    //append the value of the titlefield to the Defaultformtitle variable.
                    if (string.IsNullOrEmpty(mqlFormModelV10.mstrTitleField) == false)
                    {
                        // Same query shape as the link field, but for TitleField. When TitleField
                        // is empty, the else branch instead appends the record ID in quotes with a
                        // leading space when it is not a GUID, or just '' when it is. For example,
                        // ID "42" gives "Order ' 42'".
                        strSqlSelectRecord = @"select " + mqlFormModelV10.mstrTitleField + @" from "
                           + pstrMobileDBSchemaName + @" where " + mqlFormModelV10.mstrIDField + @"=@RecordID"
                           + " and " + mqlFormModelV10.mstrTitleField + " is not null";

                        using (Microsoft.Data.Sqlite.SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(strSqlSelectRecord, mstrRecordID))
                        {
                            if (sqlSqliteDataReader.Read())
                            {
                                mstrFieldValue = sqlSqliteDataReader.GetString(0);

                                // Text that parses as a date is reformatted with FormatValue as a
                                // DateTime. Any other text is appended unchanged.
                                if (DateTime.TryParse(mstrFieldValue, out DateTime dtTemp))
                                {
                                    mstrFieldValue = Ralrivel.MobilePro.Utilities.SysUtils.SysUtilsV10.FormatValue(dtTemp, Utilities.SysUtils.FieldDataType.DateTime);
                                }

                                // Nothing is appended when the record has no row or its title
                                // value is NULL.
                                mstrDefaultFormTitle = mstrDefaultFormTitle + @" '" + mstrFieldValue + @"'";
                            }
                        }
                    }
                    else
                    {
                        // if no titlefield, then just use the form title plus record id
                        mstrDefaultFormTitle = mstrDefaultFormTitle + @" '" + (Guid.TryParse(mstrRecordID, out Guid dummy) == false ? @" " + mstrRecordID : string.Empty) + @"'";
                    }
                }
            }

            // Applies when no form was found, or when the form title was empty and no field value
            // was appended. For example, table "Customer" with record ID "42" gives "Customer 42",
            // and with a GUID record ID gives just "Customer".
            if (string.IsNullOrEmpty(mstrDefaultFormTitle))
            {
                // if still nothing, just use the table name plus record id
                mstrDefaultFormTitle = pstrMobileDBSchemaName + (Guid.TryParse(mstrRecordID, out Guid dummyGuid) == false ? @" " + mstrRecordID : string.Empty);
            }

            return mstrDefaultFormTitle;
        }

        /// <summary>
        /// Returns the workflow process code for the named form. SQLite matches column names
        /// without regard to case, so WorkflowProcessCode finds WorkFlowProcessCode.
        /// </summary>
        public string FetchWorkflowProcessCode(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrFormName)
        {
            return psqlMobileProSqliteConnectionV10.ExecuteScalar<string>(@"select WorkflowProcessCode from Form where FormName = @FormName", pstrFormName);
        }

        /// <summary>
        /// Recomputes the form's dependency list from its Entity, stores the list on the caller's
        /// model, and writes it to the Form row with that FormName inside the given transaction.
        /// </summary>
        public void UpdateDependentEntities(Ralrivel.MobilePro.Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, ref FormModelV10 psqlFormModelV10)
        {
            // The schema store is created through the version factory, the same way models are,
            // rather than with a direct constructor call.
            Ralrivel.MobilePro.Data.System.MobileDBSchema.MobileDBSchemaStoreV10 psqlMobileDBSchemaStoreV10 = Ralrivel.MobilePro.Core.MobileProVersionFactory.CreateVersionedObject<Data.System.MobileDBSchema.MobileDBSchemaStoreV10>();

            // The list comes from the schema store's parent-child dependencies for this entity,
            // read within the same transaction.
            psqlFormModelV10.mstrDependentEntities = psqlMobileDBSchemaStoreV10.GetParentChildDependencyList(psqlMobileProSqliteTransactionV10, psqlFormModelV10.mstrEntity);

            // Values bind in order: the list goes to @DependentEntities and the form name to
            // @FormName.
            psqlMobileProSqliteTransactionV10.Execute(@"Update Form set DependentEntities = @DependentEntities where FormName = @FormName", psqlFormModelV10.mstrDependentEntities, psqlFormModelV10.mstrFormName);
        }

        /// <summary>
        /// Adds the DependentEntities column. NOT NULL with a default of '' gives every existing
        /// row an empty string, which lets InitializeSqlFormModel read the column with GetString.
        /// SQLite rejects adding a column that already exists, so this runs only against a table
        /// that lacks it.
        /// </summary>
        public void UpgradeMproFormStoreToV1_23_0(Ralrivel.MobilePro.Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)

        {
            psqlMobileProSqliteTransactionV10.Execute(@"ALTER TABLE Form ADD DependentEntities STRING COLLATE NOCASE NOT NULL DEFAULT ('')");
        }

        /// <summary>
        /// Resets DependentEntities to an empty string on every row, because the statement has no
        /// WHERE clause.
        /// </summary>
        public void ClearDependentEntitiesField(Ralrivel.MobilePro.Data.MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            psqlMobileProSqliteTransactionV10.Execute(@"UPDATE Form SET DependentEntities = '';");
        }


        #endregion
    }
}
