/*
 * Reads the field definitions of one table from the TableField SQLite table and turns each row
 * into a TableFieldModelV10. The constructor passes this table's name, its SELECT text and its
 * INSERT OR REPLACE text to StaticSqliteStoreV10. The fetch method adds a WHERE and an ORDER BY
 * clause to SQLSelectRecord, then maps each row's columns by position using the private
 * FieldListIndex enum. That enum must stay in the same order as the SELECT column list. If mapping
 * a row fails, the error is rethrown as a MobileProException naming the field, the row ID and the
 * column being read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Data.System.Field;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities;

using static Ralrivel.MobilePro.Core.MobileProVersionFactory;

namespace Ralrivel.MobilePro.Data.System.TableField
{
    public class TableFieldStoreV10 : StaticSqliteStoreV10
    {
        #region Constants

        /// <summary>
        /// Public table name, handed to the base store by the constructor.
        /// </summary>
        public const string cstrTABLENAME = "TableField";

        /// <summary>
        /// Ends at FROM TableField with no clause, so the fetch method can add its WHERE and ORDER
        /// BY directly. The position of each of the 47 columns here is the ordinal that
        /// FieldListIndex relies on.
        /// </summary>
        private const string cstrSQLITESELECTRECORD =
@"
                SELECT ID, TABLENAME, FIELDNAME, COLUMNHEADING, COL, WIDTH, CONTROLTYPE, BINDINGTYPE, DATATYPE, ALIGNMENT, DETAILFORM, 
                LINKFIELD, JOINTABLE, 
                JOINALIAS, JOINFIELDNAME, SEARCHABLE, CALCULATETOTAL, DEPENDENTONFIELD, DEFAULTVALUE, READONLYADD, READONLYMODIFY, HIDDEN, DisplayInNavigationView, 
                REQUIRED, PROTECTEXPRESSION, 
                VALIDATEEXPRESSION, LOOKUPTABLE, LOOKUPLINKFIELD, SELECTLIST, SEARCHSELECTLIST, ONCHANGE, ONCLICK, 
                CREATEDATE, MODIFYDATE, TOOLTIP, ENABLESELECTLISTQUICKADD, 
                NEWRECORDFORM, HASDEPENDENCY, UDFTABLECOLUMNFIELD, 
                FIELDFEATUREISACTIVE, ISCORE, ISACTIVE, ISCUSTOMIZED, LabelIcon, SECURITYALLOWREAD, SECURITYALLOWMODIFY, 
                SECURITYUSERGROUP
                FROM TableField
            ";
        /// <summary>
        /// In SQLite, INSERT OR REPLACE deletes any existing row whose key would conflict and
        /// inserts the new values in its place. Each placeholder is named after its column, so the
        /// two lists must keep the same order as each other.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORD =
@"
                INSERT OR REPLACE INTO TableField (ID, TABLENAME, FIELDNAME, COLUMNHEADING, COL, WIDTH, CONTROLTYPE, BINDINGTYPE, DATATYPE, ALIGNMENT, DETAILFORM, 
                LINKFIELD, JOINTABLE, 
                JOINALIAS, JOINFIELDNAME, SEARCHABLE, CALCULATETOTAL, DEPENDENTONFIELD, DEFAULTVALUE, READONLYADD, READONLYMODIFY, HIDDEN, DisplayInNavigationView, 
                REQUIRED, PROTECTEXPRESSION, 
                VALIDATEEXPRESSION, LOOKUPTABLE, LOOKUPLINKFIELD, SELECTLIST, SEARCHSELECTLIST, ONCHANGE, ONCLICK, 
                CREATEDATE, MODIFYDATE, TOOLTIP, ENABLESELECTLISTQUICKADD, 
                NEWRECORDFORM, HASDEPENDENCY, UDFTABLECOLUMNFIELD, 
                FIELDFEATUREISACTIVE, ISCORE, ISACTIVE, ISCUSTOMIZED, LabelIcon, SECURITYALLOWREAD, SECURITYALLOWMODIFY, 
                SECURITYUSERGROUP) 
                VALUES (@ID, @TABLENAME, @FIELDNAME, @COLUMNHEADING, @COL, @WIDTH, @CONTROLTYPE, @BINDINGTYPE, @DATATYPE, @ALIGNMENT, @DETAILFORM, 
                @LINKFIELD, @JOINTABLE, 
                @JOINALIAS, @JOINFIELDNAME, @SEARCHABLE, @CALCULATETOTAL, @DEPENDENTONFIELD, @DEFAULTVALUE, @READONLYADD, @READONLYMODIFY, @HIDDEN, @DisplayInNavigationView, 
                @REQUIRED, @PROTECTEXPRESSION, 
                @VALIDATEEXPRESSION, @LOOKUPTABLE, @LOOKUPLINKFIELD, @SELECTLIST, @SEARCHSELECTLIST, @ONCHANGE, @ONCLICK, 
                @CREATEDATE, @MODIFYDATE, @TOOLTIP, @ENABLESELECTLISTQUICKADD, 
                @NEWRECORDFORM, @HASDEPENDENCY, @UDFTABLECOLUMNFIELD, 
                @FIELDFEATUREISACTIVE, @ISCORE, @ISACTIVE, @ISCUSTOMIZED, @LabelIcon, @SECURITYALLOWREAD, @SECURITYALLOWMODIFY, 
                @SECURITYUSERGROUP);
            ";

        #endregion

        #region Constructors

        /// <summary>
        /// Supplies the three fixed texts above to the base store; this class holds no other state.
        /// </summary>
        public TableFieldStoreV10()
            : base(TableFieldStoreV10.cstrTABLENAME, TableFieldStoreV10.cstrSQLITESELECTRECORD,
                TableFieldStoreV10.cstrSQLITEINSERTORREPLACERECORD)
        { }

        #endregion

        #region enums

        /// <summary>
        /// Each value is the zero-based position of a column in the SELECT text. Moving a column
        /// shifts every read after it. For example, a new column placed before COL would make Col =
        /// 4 read WIDTH instead. The member names also appear in error messages through ToString.
        /// </summary>
        private enum FieldListIndex
        {
            ID = 0,
            TableName = 1,
            FieldName = 2,
            ColumnHeading = 3,
            Col = 4,
            Width = 5,
            ControlType = 6,
            BindingType = 7,
            DataType = 8,
            Alignment = 9,
            DetailForm = 10,
            LinkField = 11,
            JoinTable = 12,
            JoinAlias = 13,
            JoinFieldName = 14,
            Searchable = 15,
            CalculateTotal = 16,
            DependentOnField = 17,
            DefaultValue = 18,
            ReadOnlyAdd = 19,
            ReadOnlyModify = 20,
            Hidden = 21,
            DisplayInNavigationView = 22,
            Required = 23,
            ProtectExpression = 24,
            ValidateExpression = 25,
            LookUpTable = 26,
            LookUpLinkField = 27,
            SelectList = 28,
            SearchSelectList = 29,
            OnChange = 30,
            OnClick = 31,
            CreateDate = 32,
            ModifyDate = 33,
            Tooltip = 34,
            EnableSelectListQuickAdd = 35,
            NewRecordForm = 36,
            HasDependency = 37,
            UDFTableColumnField = 38,
            FieldFeatureIsActive = 39,
            IsCore = 40,
            IsActive = 41,
            IsCustomized = 42,
            LabelIcon = 43,
            SecurityAllowRead = 44,
            SecurityAllowModify = 45,
            SecurityUserGroup = 46,
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns every TableField row whose TableName equals pstrTableName, ordered by Col. The
        /// result is an empty list when nothing matches. The connection is used only to run the
        /// query.
        /// </summary>
        public List<TableFieldModelV10> FetchTableFieldsByTableName(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10,
            string pstrTableName)
        {
            // The table name is passed as a separate argument for the @TableName placeholder
            // instead of being joined into the SQL text. ORDER BY Col returns the fields in
            // column-position order.
            var sqldrReader = psqlFPSqliteConnectionV10.ExecuteDataReader(
                SQLSelectRecord + " WHERE TableName = @TableName ORDER BY Col", pstrTableName);

            var lstTableFields = new List<TableFieldModelV10>();
            // Declared outside the loop so the catch block can report the last object and column
            // it worked on.
            TableFieldModelV10 tfmIterator = null;
            FieldListIndex? fliIndex = null;

            // Disposes the reader on both a normal exit and a rethrown exception.
            using (sqldrReader)
            {
                while (sqldrReader.Read())
                {
                    try
                    {
                        // A new object is created for each row, so no values carry over from the
                        // previous row.
                        tfmIterator = CreateVersionedObject<TableFieldModelV10>();

                        // Every read first assigns fliIndex, so when a read throws, fliIndex names
                        // the exact column that failed.
                        tfmIterator.mguidID = sqldrReader.GetGuid((int) (fliIndex = FieldListIndex.ID));
                        tfmIterator.mstrTableName = sqldrReader.GetString((int) (fliIndex = FieldListIndex.TableName));
                        tfmIterator.mstrFieldName = sqldrReader.GetString((int) (fliIndex = FieldListIndex.FieldName));
                        tfmIterator.mstrColumnHeading = sqldrReader.GetString((int) (fliIndex = FieldListIndex.ColumnHeading));
                        tfmIterator.mintCol = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.Col));
                        tfmIterator.mintWidth = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.Width));
                        // Enum.Parse with ignoreCase set to true accepts text in any letter case.
                        // Text that matches no enum member throws, which the catch below turns
                        // into a MobileProException.
                        tfmIterator.menmControlType = (FieldControlType) Enum.Parse(
                            typeof(FieldControlType), sqldrReader.GetString((int) (fliIndex = FieldListIndex.ControlType)),
                            true);
                        tfmIterator.menmBindingType = (FieldBindingType) Enum.Parse(
                            typeof(FieldBindingType), sqldrReader.GetString((int) (fliIndex = FieldListIndex.BindingType)),
                            true);
                        tfmIterator.menmDataType = (Utilities.SysUtils.FieldDataType) Enum.Parse(
                            typeof(Utilities.SysUtils.FieldDataType), sqldrReader.GetString((int) (fliIndex = FieldListIndex.DataType)), true);
                        tfmIterator.menmAlignment = (FieldAlignment) Enum.Parse(
                            typeof(FieldAlignment), sqldrReader.GetString((int) (fliIndex = FieldListIndex.Alignment)), true);
                        // DetailForm, LookUpTable and UDFTableColumnField are the only string
                        // columns checked for NULL. When NULL, each becomes an empty string.
                        tfmIterator.mstrDetailForm = !sqldrReader.CheckIfNull((int) (fliIndex = FieldListIndex.DetailForm))
                            ? sqldrReader.GetString((int) (fliIndex = FieldListIndex.DetailForm))
                            : "";
                        tfmIterator.mstrLinkField = sqldrReader.GetString((int) (fliIndex = FieldListIndex.LinkField));
                        tfmIterator.mstrJoinTable = sqldrReader.GetString((int) (fliIndex = FieldListIndex.JoinTable));
                        tfmIterator.mstrJoinAlias = sqldrReader.GetString((int) (fliIndex = FieldListIndex.JoinAlias));
                        tfmIterator.mstrJoinFieldName = sqldrReader.GetString((int) (fliIndex = FieldListIndex.JoinFieldName));

                        // Flags are stored as integers, and only exactly 1 counts as true. For
                        // example, 0, 2 and -1 all give false.
                        tfmIterator.mblnSearchable =
                            sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.Searchable)) == 1 ? true : false;
                        tfmIterator.mblnCalculateTotal = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.CalculateTotal)) ==
                                                         1
                            ? true
                            : false;

                        // Read without a NULL check, like the other string columns apart from the
                        // three guarded ones.
                        tfmIterator.mstrDependentOnField = sqldrReader.GetString((int) (fliIndex = FieldListIndex.DependentOnField));
                        tfmIterator.mstrDefaultValue = sqldrReader.GetString((int) (fliIndex = FieldListIndex.DefaultValue));
                        tfmIterator.mblnReadOnlyAdd =
                            sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.ReadOnlyAdd)) == 1 ? true : false;
                        tfmIterator.mblnReadOnlyModify =
                            sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.ReadOnlyModify)) == 1 ? true : false;
                        tfmIterator.mblnHidden = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.Hidden)) == 1 ? true : false;
                        tfmIterator.mblnDisplayInNavigationView = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.DisplayInNavigationView)) == 1 ? true : false;
                        tfmIterator.mblnRequired =
                            sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.Required)) == 1 ? true : false;

                        tfmIterator.mstrProtectExpression = sqldrReader.GetString((int) (fliIndex = FieldListIndex.ProtectExpression));
                        tfmIterator.mstrValidateExpression = sqldrReader.GetString((int) (fliIndex = FieldListIndex.ValidateExpression));

                        tfmIterator.mstrLookUpTable = !sqldrReader.CheckIfNull((int) (fliIndex = FieldListIndex.LookUpTable))
                            ? sqldrReader.GetString((int) (fliIndex = FieldListIndex.LookUpTable))
                            : "";

                        tfmIterator.mstrLookUpLinkField = sqldrReader.GetString((int) (fliIndex = FieldListIndex.LookUpLinkField));
                        tfmIterator.mstrSelectList = sqldrReader.GetString((int) (fliIndex = FieldListIndex.SelectList));
                        tfmIterator.mstrSearchSelectList = sqldrReader.GetString((int) (fliIndex = FieldListIndex.SearchSelectList));

                        tfmIterator.mstrOnChange = sqldrReader.GetString((int) (fliIndex = FieldListIndex.OnChange));
                        tfmIterator.mstrOnClick = sqldrReader.GetString((int) (fliIndex = FieldListIndex.OnClick));
                        // Both dates are read with GetDateTime, so the stored value must be
                        // something the reader can convert to a DateTime.
                        tfmIterator.mdatCreateDate = sqldrReader.GetDateTime((int) (fliIndex = FieldListIndex.CreateDate));

                        tfmIterator.mdatModifyDate = sqldrReader.GetDateTime((int) (fliIndex = FieldListIndex.ModifyDate));
                        tfmIterator.mstrTooltip = sqldrReader.GetString((int) (fliIndex = FieldListIndex.Tooltip));
                        tfmIterator.mblnEnableSelectListQuickAdd = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.EnableSelectListQuickAdd)) == 1 ? true : false;

                        tfmIterator.mstrNewRecordForm = sqldrReader.GetString((int) (fliIndex = FieldListIndex.NewRecordForm));
                        tfmIterator.mblnHasDependency =
                            sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.HasDependency)) == 1 ? true : false;
                        // Uses string.Empty rather than "", which is the same value as the other
                        // two NULL fallbacks.
                        tfmIterator.mstrUDFTableColumnField = !sqldrReader.CheckIfNull((int) (fliIndex = FieldListIndex.UDFTableColumnField))
                            ? sqldrReader.GetString((int) (fliIndex = FieldListIndex.UDFTableColumnField))
                            : string.Empty;

                        tfmIterator.mblnFieldFeatureIsActive = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.FieldFeatureIsActive)) == 1 ? true : false;
                        tfmIterator.mblnIsCore = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.IsCore)) == 1 ? true : false;
                        tfmIterator.mblnIsActive = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.IsActive)) == 1 ? true : false;
                        tfmIterator.mblnIsCustomized = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.IsCustomized)) == 1 ? true : false;
                        // LabelIcon is read at ordinal 43 even though the SELECT text spells it in
                        // mixed case. Ordinals depend only on position, not on how the name is
                        // written.
                        tfmIterator.mstrLabelIcon = sqldrReader.GetString((int) (fliIndex = FieldListIndex.LabelIcon));
                        tfmIterator.mblnSecurityAllowRead = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.SecurityAllowRead)) == 1 ? true : false;
                        tfmIterator.mblnSecurityAllowModify = sqldrReader.GetInt32((int) (fliIndex = FieldListIndex.SecurityAllowModify)) == 1 ? true : false;
                        tfmIterator.mstrSecurityUserGroup = sqldrReader.GetString((int) (fliIndex = FieldListIndex.SecurityUserGroup));

                        // Added only after all 47 columns have been read, so a row that fails
                        // partway never enters the list.
                        lstTableFields.Add(tfmIterator);
                    }
                    catch (Exception ex)
                    {
                        // Fields not yet read still hold their initial values. For example, a
                        // failure at ColumnHeading reports the FieldName and ID already read,
                        // along with "ColumnHeading". The null-conditional operators cover a
                        // failure before any object exists. The original exception is kept as the
                        // inner exception.
                        throw new MobileProException(FormatFetchDataExceptionMessage(tfmIterator?.mstrFieldName, tfmIterator?.mguidID.ToString(), fliIndex?.ToString(), ex), ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }
                }
            }

            // Rows are returned in the order the query produced, which is ascending Col.
            return lstTableFields;
        }

        #endregion
    }
}
