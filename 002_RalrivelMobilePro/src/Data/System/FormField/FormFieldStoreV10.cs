/*
 * Reads and writes form field definitions kept in the SQLite FormField table. The class gives
 * StaticSqliteStoreV10 a table name and two SQL statements through its constructor: a SELECT of 67
 * columns, and an INSERT OR REPLACE with one named parameter per column. FetchFormFieldsByFormName
 * runs that select with a form name filter. For each returned row it gets a new FormFieldModelV10
 * from the version factory and hands it, with the reader, to InitializeSqlFormFieldModel, which
 * copies each column into the model by ordinal position. FieldListIndexV10 supplies those
 * ordinals, so the enum, the column list and the parameter list have to stay in the same order.
 */
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using System.Collections.Generic;
using System.Text;
using Ralrivel.MobilePro.Utilities;
using System.Data;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.Field;
using Microsoft.Data.Sqlite;

namespace Ralrivel.MobilePro.Data.System.FormField
{
	/// <summary>
	/// Store for FormField rows, built on StaticSqliteStoreV10. Derived stores can reuse the row
	/// mapping by overriding InitializeSqlFormFieldModel or by passing their own statements to the
	/// three-argument constructor.
	/// </summary>
	public class FormFieldStoreV10 : StaticSqliteStoreV10
	{
		#region Fields

		/// <summary>
		/// Zero-based column ordinals into the result of the select statement. Each member's
		/// position must equal its column's position in cstrSQLITESELECTRECORDCOLUMNSV10. For
		/// example, LabelWidth is the 17th member, so it is 16, and the 17th column in the list is
		/// LabelWidth. Inserting a column in the middle of the list without inserting the member at
		/// the same spot shifts every later read onto the wrong column.
		/// </summary>
		protected enum FieldListIndexV10
		{
			/// <summary>
			/// The explicit 0 starts the count, and every later member takes the previous value
			/// plus one; SecurityHasDependencies ends at 66.
			/// </summary>
			ID = 0,
			FormName,
			TabName,
			FieldName,
			ControlType,
			BindingType,
			JoinTable,
			JoinAlias,
			JoinFieldName,
			DependentOnField,
			TabOrder,
			Row,
			Col,
			Width,
			Height,
			Label,
			LabelWidth,
			DataType,
			Alignment,
			DefaultValue,
			Hidden,
			ReadOnlyAdd,
			ReadOnlyModify,
			Required,
			ProtectExpression,
			ValidateExpression,
			LookUpTable,
			LookUpLinkField,
			LookupReturnField,
			DetailForm,
			IDField,
			LinkField,
			SelectList,
			OnChange,
			OnClick,
			CreateDate,
			ModifyDate,
			MaxLength,
			AutoPostBack,
			HasDependency,
			RelativeFormSectionID,
			RelativeRow,
			RelativeColumn,
			RelativeColumnSpan,
			VisibleInSummary,
			RelativeDisplayRegion,
			RelativeHeaderRow,
			RelativeHeaderColumn,
			RelativeHeaderColumnSpan,
			FieldFeatureIsActive,
			IsCore,
			IsCustomized,
			IsActive,
			LookUpFormField,
			RelativeFormTabID,
			Tooltip,
			DesignNotes,
			EnableSelectListQuickAdd,
			NewRecordForm,
			EnableServerSideFiltering,
			QuickAddBaseTable,
			AbbreviatedLabel,
			LabelIcon,
			SecurityAllowRead,
			SecurityAllowModify,
			SecurityUserGroup,
			SecurityHasDependencies
		}

		/// <summary>
		/// Used to build both statements below and passed to the base by the parameterless
		/// constructor.
		/// </summary>
		public const string cstrTABLENAME = "FormField";

		//queries
		protected const string cstrSQLITESELECTRECORDCOLUMNSV10 = @" ID,FormName,TabName,FieldName,ControlType,BindingType,JoinTable,JoinAlias,JoinFieldName,DependentOnField,
            TabOrder,Row,Col,Width,Height,Label,LabelWidth,DataType,Alignment,DefaultValue,Hidden,ReadOnlyAdd,ReadOnlyModify,Required,
            ProtectExpression,ValidateExpression,LookUpTable,LookUpLinkField,LookupReturnField,DetailForm,IDField,LinkField,SelectList,
            OnChange,OnClick,CreateDate,ModifyDate,MaxLength,AutoPostBack,HasDependency,RelativeFormSectionID,RelativeRow,RelativeColumn,RelativeColumnSpan,
            VisibleInSummary,RelativeDisplayRegion,RelativeHeaderRow,RelativeHeaderColumn,RelativeHeaderColumnSpan,FieldFeatureIsActive,IsCore,
            IsCustomized,IsActive,LookUpFormField,RelativeFormTabID,Tooltip,DesignNotes,EnableSelectListQuickAdd,NewRecordForm,EnableServerSideFiltering,
            QuickAddBaseTable,AbbreviatedLabel,LabelIcon,SecurityAllowRead,SecurityAllowModify,SecurityUserGroup,SecurityHasDependencies ";

		/// <summary>
		/// Has no WHERE clause, so FetchFormFieldsByFormName can append its own filter. Without a
		/// filter the statement returns every row in the table.
		/// </summary>
		private const string cstrSQLITESELECTRECORDV10 = @"SELECT " + cstrSQLITESELECTRECORDCOLUMNSV10 + @" FROM " + cstrTABLENAME;

		/// <summary>
		/// The parameter names and their order match the column list one for one. The insert
		/// statement below pairs columns with values by position, so the two lists must also have
		/// the same count.
		/// </summary>
		protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV10 = @" @ID, @FormName, @TabName, @FieldName, @ControlType, @BindingType, @JoinTable, @JoinAlias, @JoinFieldName, @DependentOnField,
            @TabOrder, @Row, @Col, @Width, @Height, @Label, @LabelWidth, @DataType, @Alignment, @DefaultValue, @Hidden, @ReadOnlyAdd, @ReadOnlyModify, @Required,
            @ProtectExpression, @ValidateExpression, @LookUpTable, @LookUpLinkField, @LookupReturnField, @DetailForm, @IDField, @LinkField, @SelectList,
            @OnChange, @OnClick, @CreateDate, @ModifyDate, @MaxLength, @AutoPostBack, @HasDependency, @RelativeFormSectionID, @RelativeRow, @RelativeColumn, @RelativeColumnSpan,
            @VisibleInSummary,@RelativeDisplayRegion,@RelativeHeaderRow,@RelativeHeaderColumn,@RelativeHeaderColumnSpan,@FieldFeatureIsActive,@IsCore,
            @IsCustomized,@IsActive,@LookUpFormField,@RelativeFormTabID,@Tooltip,@DesignNotes,@EnableSelectListQuickAdd,@NewRecordForm,@EnableServerSideFiltering,
            @QuickAddBaseTable,@AbbreviatedLabel,@LabelIcon,@SecurityAllowRead,@SecurityAllowModify,@SecurityUserGroup,@SecurityHasDependencies ";

		/// <summary>
		/// In SQLite, INSERT OR REPLACE removes any existing row that clashes with the new one on a
		/// unique or primary key, then inserts the new row. Saving a record whose ID already exists
		/// therefore replaces the old row rather than failing.
		/// </summary>
		private const string cstrSQLITEINSERTORREPLACERECORDV10 = @"INSERT OR REPLACE INTO " + cstrTABLENAME + @" (" + cstrSQLITESELECTRECORDCOLUMNSV10 + @") VALUES (" + cstrSQLITEINSERTORREPLACERECORDPARAMSV10 + @");";

		#endregion

		#region Construction

		/// <summary>
		/// Binds the store to the FormField table and to the statements built from the constants
		/// above.
		/// </summary>
		public FormFieldStoreV10() : base(cstrTABLENAME, cstrSQLITESELECTRECORDV10, cstrSQLITEINSERTORREPLACERECORDV10)
		{

		}

		/// <summary>
		/// Lets a derived store supply a different table and statements. FetchFormFieldsByFormName
		/// appends a WHERE clause to whatever select is given here, and rows are still read with
		/// FieldListIndexV10 ordinals. A replacement select must therefore accept an appended WHERE
		/// clause and return these columns first, in this order.
		/// </summary>
		public FormFieldStoreV10(String pstrTableName, string pstrSQLiteSelectStatement, String pstrSQLiteInsertOrReplaceStatement) : base(pstrTableName, pstrSQLiteSelectStatement, pstrSQLiteInsertOrReplaceStatement)
		{

		}

		#endregion

		#region Oth Sql

		/// <summary>
		/// Fetches the form fields by form name.
		/// </summary>
		/// <returns>The form fields by form name.</returns>
		/// <param name="psqlFPSqliteConnectionV10">Psql fp sqlite connection v10.</param>
		/// <param name="pstrFormName">Pstr form form.</param>
		public List<FormFieldModelV10> FetchFormFieldsByFormName(MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrFormName)
		{
			// If no row matches, the method returns this list empty rather than null.
			List<FormFieldModelV10> lstReturn = new List<FormFieldModelV10>();

			// The query filters on both the form name and FieldFeatureIsActive=1, so rows with any
			// other flag value are left out. pstrFormName is handed to ExecuteDataReader together
			// with the query text that names @FormName. The using block disposes the reader even
			// when mapping a row throws.
			using (var dr = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE FormName = @FormName AND FieldFeatureIsActive=1", pstrFormName))
			{
				// Each Read moves to the next matching row; the loop ends when the reader has no
				// more rows.
				while (dr.Read())
				{
					// Each row gets its own model object from the version factory, so no instance
					// is shared between list entries.
					var submissionFormModel = MobileProVersionFactory.CreateVersionedObject<FormFieldModelV10>();
					// The method is virtual, so a derived store's override decides how the row is
					// mapped.
					InitializeSqlFormFieldModel(submissionFormModel, dr);
					lstReturn.Add(submissionFormModel);
				}
			}

			// Entries appear in the order the reader returned the rows; the query has no ORDER BY.
			return lstReturn;
		}

		/// <summary>
		/// Initializes the sql form field model.
		/// </summary>
		/// <param name="psqlFormFieldModelV10">Psql form field model v10.</param>
		/// <param name="psqlSqliteDataReader">Psql sqlite data reader.</param>
		protected virtual void InitializeSqlFormFieldModel(FormFieldModelV10 psqlFormFieldModelV10, SqliteDataReader psqlSqliteDataReader)
		{
			// Records which column is being read. Each read below assigns the member inside its
			// own index expression before the reader call runs. If that call throws, the catch
			// block can report the column it failed on.
			FieldListIndexV10? nullabletFieldListIndex = null;

			try
			{
				// ID and FormName are read without a null check, so the code assumes these columns
				// always hold values.
				psqlFormFieldModelV10.mguidID = psqlSqliteDataReader.GetGuid((int)(nullabletFieldListIndex = FieldListIndexV10.ID).Value);
				psqlFormFieldModelV10.mstrFormName = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.FormName).Value);
				// TabName may be NULL and maps to string.Empty. Only TabName, LookUpTable,
				// DetailForm, RelativeFormSectionID and RelativeFormTabID get this check; the
				// other columns are read directly.
				psqlFormFieldModelV10.mstrTabName = psqlSqliteDataReader.CheckIfNull((int)(nullabletFieldListIndex = FieldListIndexV10.TabName).Value) ? string.Empty : psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.TabName).Value);
				psqlFormFieldModelV10.mstrFieldName = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.FieldName).Value);
				// These four enums are stored as their names and parsed with ignoreCase set to
				// true, so a name in any letter case matches its member. Text that names no member
				// makes Enum.Parse throw, and the catch block wraps that error.
				psqlFormFieldModelV10.menmControlType = (FieldControlType)Enum.Parse(typeof(FieldControlType), psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.ControlType).Value), true);
				psqlFormFieldModelV10.menmBindingType = (FieldBindingType)Enum.Parse(typeof(FieldBindingType), psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.BindingType).Value), true);
				psqlFormFieldModelV10.mstrJoinTable = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.JoinTable).Value);
				psqlFormFieldModelV10.mstrJoinAlias = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.JoinAlias).Value);
				psqlFormFieldModelV10.mstrJoinFieldName = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.JoinFieldName).Value);
				psqlFormFieldModelV10.mstrDependentOnField = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.DependentOnField).Value);
				// Layout integers are copied as stored; no range check is made here.
				psqlFormFieldModelV10.mintTabOrder = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.TabOrder).Value);
				psqlFormFieldModelV10.mintRow = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.Row).Value);
				psqlFormFieldModelV10.mintCol = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.Col).Value);
				psqlFormFieldModelV10.mintWidth = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.Width).Value);
				psqlFormFieldModelV10.mintHeight = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.Height).Value);
				psqlFormFieldModelV10.mstrLabel = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.Label).Value);
				psqlFormFieldModelV10.mintLabelWidth = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.LabelWidth).Value);
				psqlFormFieldModelV10.menmDataType = (FieldDataType)Enum.Parse(typeof(FieldDataType), psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.DataType).Value), true);
				psqlFormFieldModelV10.menmAlignment = (FieldAlignment)Enum.Parse(typeof(FieldAlignment), psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.Alignment).Value), true);
				psqlFormFieldModelV10.mstrDefaultValue = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.DefaultValue).Value);
				// Flags are stored as integers, and only the exact value 1 becomes true; 0, 2 or
				// -1 all become false. The same test is used for every boolean column below.
				psqlFormFieldModelV10.mblnHidden = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.Hidden).Value) == 1 ? true : false;
				psqlFormFieldModelV10.mblnReadOnlyAdd = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.ReadOnlyAdd).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mblnReadOnlyModify = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.ReadOnlyModify).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mblnRequired = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.Required).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mstrProtectExpression = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.ProtectExpression).Value);
				psqlFormFieldModelV10.mstrValidateExpression = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.ValidateExpression).Value);
				psqlFormFieldModelV10.mstrLookUpTable = psqlSqliteDataReader.CheckIfNull((int)(nullabletFieldListIndex = FieldListIndexV10.LookUpTable).Value) ? string.Empty : psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.LookUpTable).Value);
				psqlFormFieldModelV10.mstrLookUpLinkField = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.LookUpLinkField).Value);
				psqlFormFieldModelV10.mstrLookupReturnField = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.LookupReturnField).Value);
				psqlFormFieldModelV10.mstrDetailForm = psqlSqliteDataReader.CheckIfNull((int)(nullabletFieldListIndex = FieldListIndexV10.DetailForm).Value) ? string.Empty : psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.DetailForm).Value);
				psqlFormFieldModelV10.mstrIDField = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.IDField).Value);
				psqlFormFieldModelV10.mstrLinkField = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.LinkField).Value);
				psqlFormFieldModelV10.mstrSelectList = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.SelectList).Value);
				psqlFormFieldModelV10.mstrOnChange = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.OnChange).Value);
				psqlFormFieldModelV10.mstrOnClick = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.OnClick).Value);
				// CreateDate and ModifyDate are read as DateTime values, so the reader must be
				// able to interpret the stored column value as a date.
				psqlFormFieldModelV10.mdatCreateDate = psqlSqliteDataReader.GetDateTime((int)(nullabletFieldListIndex = FieldListIndexV10.CreateDate).Value);
				psqlFormFieldModelV10.mdatModifyDate = psqlSqliteDataReader.GetDateTime((int)(nullabletFieldListIndex = FieldListIndexV10.ModifyDate).Value);
				psqlFormFieldModelV10.mintMaxLength = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.MaxLength).Value);
				psqlFormFieldModelV10.mblnAutoPostBack = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.AutoPostBack).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mblnHasDependency = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.HasDependency).Value) == 1 ? true : false; ;
				// A NULL section ID becomes Guid.Empty, so code reading the model tests for
				// Guid.Empty rather than for null.
				psqlFormFieldModelV10.mguidRelativeFormSectionID = psqlSqliteDataReader.CheckIfNull((int)FieldListIndexV10.RelativeFormSectionID) ? Guid.Empty : psqlSqliteDataReader.GetGuid((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeFormSectionID).Value);
				psqlFormFieldModelV10.mintRelativeRow = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeRow).Value);
				psqlFormFieldModelV10.mintRelativeColumn = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeColumn).Value);
				psqlFormFieldModelV10.mintRelativeColumnSpan = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeColumnSpan).Value);
				psqlFormFieldModelV10.mblnVisibleInSummary = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.VisibleInSummary).Value) == 1 ? true : false; ;
				// Unlike the four enums parsed above, the display region is stored as an integer
				// and cast. An integer with no named member still casts without an error.
				psqlFormFieldModelV10.menmRelativeDisplayRegion = (RelativeDisplayRegion)psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeDisplayRegion).Value);
				psqlFormFieldModelV10.mintRelativeHeaderRow = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeHeaderRow).Value);
				psqlFormFieldModelV10.mintRelativeHeaderColumn = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeHeaderColumn).Value);
				psqlFormFieldModelV10.mintRelativeHeaderColumnSpan = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeHeaderColumnSpan).Value);
				psqlFormFieldModelV10.mblnFieldFeatureIsActive = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.FieldFeatureIsActive).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mblnIsCore = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.IsCore).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mblnIsCustomized = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.IsCustomized).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mblnIsActive = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.IsActive).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mstrLookUpFormField = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.LookUpFormField).Value);
				// A NULL tab ID also becomes Guid.Empty.
				psqlFormFieldModelV10.mguidRelativeFormTabID = psqlSqliteDataReader.CheckIfNull((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeFormTabID).Value) ? Guid.Empty : psqlSqliteDataReader.GetGuid((int)(nullabletFieldListIndex = FieldListIndexV10.RelativeFormTabID).Value);
				psqlFormFieldModelV10.mstrTooltip = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.Tooltip).Value);
				psqlFormFieldModelV10.mstrDesignNotes = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.DesignNotes).Value);
				psqlFormFieldModelV10.mblnEnableSelectListQuickAdd = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.EnableSelectListQuickAdd).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mstrNewRecordForm = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.NewRecordForm).Value);
				psqlFormFieldModelV10.mblnEnableServerSideFiltering = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.EnableServerSideFiltering).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mstrQuickAddBaseTable = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.QuickAddBaseTable).Value);
				// From here the reads do not follow the enum's order. AbbreviatedLabel and
				// LabelIcon are read last although their ordinals come before the security
				// columns. Reading by ordinal makes the order of these statements irrelevant.
				psqlFormFieldModelV10.mblnSecurityAllowRead = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.SecurityAllowRead).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mblnSecurityAllowModify = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.SecurityAllowModify).Value) == 1 ? true : false; ;
				psqlFormFieldModelV10.mstrSecurityUserGroup = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.SecurityUserGroup).Value);
				psqlFormFieldModelV10.mblnSecurityHasDependencies = psqlSqliteDataReader.GetInt32((int)(nullabletFieldListIndex = FieldListIndexV10.SecurityHasDependencies).Value) == 1 ? true : false; ;
				// Label text columns are read with GetString and no null check.
				psqlFormFieldModelV10.mstrAbbreviatedLabel = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.AbbreviatedLabel).Value);
				psqlFormFieldModelV10.mstrLabelIcon = psqlSqliteDataReader.GetString((int)(nullabletFieldListIndex = FieldListIndexV10.LabelIcon).Value);
			}
			catch (Exception psqlException)
			{
				// Wraps any read failure in a MobileProException. The message is built from the
				// field name and ID already copied into the model, plus the column in
				// nullabletFieldListIndex, whose ToString gives the member name, such as
				// "ControlType". The original exception is kept as the inner exception. The
				// null-conditional access yields null for the name and ID when no model was
				// passed.
				throw new MobileProException(FormatFetchDataExceptionMessage(psqlFormFieldModelV10?.mstrFieldName, psqlFormFieldModelV10?.mguidID.ToString(), nullabletFieldListIndex.HasValue ? nullabletFieldListIndex.ToString() : null, psqlException), psqlException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}
		}

		#endregion
	}
}
