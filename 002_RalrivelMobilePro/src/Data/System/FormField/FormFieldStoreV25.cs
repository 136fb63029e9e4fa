/*
 * Extends the version-10 form-field store with a version-25 mapping of the FormField table that
 * adds the SecurityAllowQuickAdd column, the sixty-eighth column in both its SELECT and INSERT OR
 * REPLACE statements. The default constructor hands these statements to the base store. When a row
 * is read, the overridden initializer first lets the base hierarchy fill the older members. Then,
 * only for a FormFieldModelV25 instance, it reads the extra column by its fixed position.
 */
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;

namespace Ralrivel.MobilePro.Data.System.FormField
{
    public class FormFieldStoreV25 : FormFieldStoreV10
    {
        #region "---- Constants ----"

        /// <summary>
        /// The column order here fixes the ordinal positions read through the index enums, so
        /// inserting or reordering a column shifts every later index, e.g. SecurityAllowQuickAdd
        /// would no longer be at 67.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV25 = " ID,FormName,TabName,FieldName,ControlType,BindingType,JoinTable,JoinAlias,JoinFieldName,DependentOnField,\r\n" +
            "            TabOrder,Row,Col,Width,Height,Label,LabelWidth,DataType,Alignment,DefaultValue,Hidden,ReadOnlyAdd,ReadOnlyModify,Required,\r\n" +
            "            ProtectExpression,ValidateExpression,LookUpTable,LookUpLinkField,LookupReturnField,DetailForm,IDField,LinkField,SelectList,\r\n" +
            "            OnChange,OnClick,CreateDate,ModifyDate,MaxLength,AutoPostBack,HasDependency,RelativeFormSectionID,RelativeRow,RelativeColumn,RelativeColumnSpan,\r\n" +
            "            VisibleInSummary,RelativeDisplayRegion,RelativeHeaderRow,RelativeHeaderColumn,RelativeHeaderColumnSpan,FieldFeatureIsActive,IsCore,\r\n" +
            "            IsCustomized,IsActive,LookUpFormField,RelativeFormTabID,Tooltip,DesignNotes,EnableSelectListQuickAdd,NewRecordForm,EnableServerSideFiltering,\r\n" +
            "            QuickAddBaseTable,AbbreviatedLabel,LabelIcon,SecurityAllowRead,SecurityAllowModify,SecurityUserGroup,SecurityHasDependencies ,SecurityAllowQuickAdd ";

        private const string cstrSQLITESELECTRECORDV25 = "SELECT " + cstrSQLITESELECTRECORDCOLUMNSV25 + " FROM " + cstrTABLENAME;

        /// <summary>
        /// Parameters follow the column list one for one, so a column added above needs a matching
        /// parameter at the same position here.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV25 = " @ID, @FormName, @TabName, @FieldName, @ControlType, @BindingType, @JoinTable, @JoinAlias, @JoinFieldName, @DependentOnField,\r\n" +
            "            @TabOrder, @Row, @Col, @Width, @Height, @Label, @LabelWidth, @DataType, @Alignment, @DefaultValue, @Hidden, @ReadOnlyAdd, @ReadOnlyModify, @Required,\r\n" +
            "            @ProtectExpression, @ValidateExpression, @LookUpTable, @LookUpLinkField, @LookupReturnField, @DetailForm, @IDField, @LinkField, @SelectList,\r\n" +
            "            @OnChange, @OnClick, @CreateDate, @ModifyDate, @MaxLength, @AutoPostBack, @HasDependency, @RelativeFormSectionID, @RelativeRow, @RelativeColumn, @RelativeColumnSpan,\r\n" +
            "            @VisibleInSummary,@RelativeDisplayRegion,@RelativeHeaderRow,@RelativeHeaderColumn,@RelativeHeaderColumnSpan,@FieldFeatureIsActive,@IsCore,\r\n" +
            "            @IsCustomized,@IsActive,@LookUpFormField,@RelativeFormTabID,@Tooltip,@DesignNotes,@EnableSelectListQuickAdd,@NewRecordForm,@EnableServerSideFiltering,\r\n" +
            "            @QuickAddBaseTable,@AbbreviatedLabel,@LabelIcon,@SecurityAllowRead,@SecurityAllowModify,@SecurityUserGroup,@SecurityHasDependencies ,@SecurityAllowQuickAdd ";

        private const string cstrSQLITEINSERTORREPLACERECORDV25 = "INSERT OR REPLACE INTO FormField (" + cstrSQLITESELECTRECORDCOLUMNSV25 + ") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV25 + ");";

        #endregion
        #region "----  Enums ----"

        /// <summary>
        /// Counting from ID at 0, the 68 selected columns end with SecurityAllowQuickAdd at ordinal
        /// 67.
        /// </summary>
        protected enum FieldListIndexV25 : int
        {
            SecurityAllowQuickAdd = 67
        }

        #endregion
        #region "----  Constructors ----"

        /// <summary>
        /// Builds the store over the version-25 statements, so reads and writes include the
        /// SecurityAllowQuickAdd column.
        /// </summary>
        public FormFieldStoreV25() : 
                base(cstrTABLENAME, cstrSQLITESELECTRECORDV25 , cstrSQLITEINSERTORREPLACERECORDV25)
        {
        }

        // Backwards compatability constructor.
        // Backwards compatibility is for the derived classes that use this constructor.
        public FormFieldStoreV25(string pstrTableName, string pstrSQLiteSelectStatement, 
            string pstrSQLiteInsertOrReplaceStatement) :
              base(pstrTableName, pstrSQLiteSelectStatement, pstrSQLiteInsertOrReplaceStatement)
        {
        }
        #endregion

        #region "-----Overridden Methods(with accompanying overloads)-----"

        /// <summary>
        /// The base call runs first so all earlier-version members are set before the version-25
        /// member is added.
        /// </summary>
        protected override void InitializeSqlFormFieldModel(FormFieldModelV10 psqlFormFieldModelV10, SqliteDataReader psqlSqliteDataReader)
        {
            //---------------------------------------------------
            // Just go back up the heirarchy.

            base.InitializeSqlFormFieldModel(psqlFormFieldModelV10, psqlSqliteDataReader);

            //---------------------------------------------------
            FormFieldModelV25 sqlFormFieldModelV25;

            // Access Implmentation Specific Members.
            if (psqlFormFieldModelV10 is FormFieldModelV25)
            {
                // The cast gives the argument the static type FormFieldModelV25, so the next call
                // binds to the version-25 overload instead of recursing into this method.
                sqlFormFieldModelV25 = (FormFieldModelV25)psqlFormFieldModelV10;
                InitializeSqlFormFieldModel(sqlFormFieldModelV25, psqlSqliteDataReader);
            }
        } //-- InitializeSqlFormFieldModel


        /// <summary>
        /// Overridable so a later store version can extend the version-25 reading in the same way.
        /// </summary>
        protected virtual void InitializeSqlFormFieldModel(FormFieldModelV25 psqlFormFieldModelV25, SqliteDataReader psqlSqliteDataReader)
        {
            try
            {
                // Stored as an integer flag: 1 gives true and any other value gives false.
                psqlFormFieldModelV25.mblnSecurityAllowQuickAdd = (1 == psqlSqliteDataReader.GetInt32((int)FormFieldStoreV25.FieldListIndexV25.SecurityAllowQuickAdd));
            }
            catch (Exception ex)
            {
                // Any read failure is wrapped with the field name, record ID and column name for
                // the message, and the original exception is kept as the inner exception.
                throw new MobileProException(this.FormatFetchDataExceptionMessage(psqlFormFieldModelV25?.mstrFieldName, psqlFormFieldModelV25?.mguidID.ToString(), FormFieldStoreV25.FieldListIndexV25.SecurityAllowQuickAdd.ToString(), (ex)), ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

        } //-- InitializeSqlFormFieldModel

        #endregion
    }
}
