/*
 * Reads and writes rows of schema-described tables in the local SQLite database as records that
 * map column names to typed field objects, and queues saved changes for upload as FENREBEX XML.
 * Most methods look up the table's schema model and column list through MobileProApp.Instance,
 * build SQL text around the table and ID column names, and run it on the connection or transaction
 * they are given. Reads map each column by its declared SQL Server data type and, for editable
 * tables, pair it with a "<column>_OV" column holding the original value. InsertUpdateDelete
 * fetches the stored copy of each record to choose insert, update or delete, writes it, then turns
 * changed fields into XML and inserts upload queue entries in the same transaction. The revert and
 * check methods reuse Fetch to restore original values or to compare an in-memory record with the
 * stored one before saving.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Pages.UploadSyncQueuePage;
using Ralrivel.DataTransferService;
using System.Net;
using Microsoft.Data.Sqlite;
using Xamarin.Forms;
using Ralrivel.MobilePro.Services.MobileDBSchemaSVC;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Data.DynamicTable
{
	/// <summary>
	/// Declares no fields of its own; each method works on the connection or transaction it is
	/// given and looks schema metadata up through MobileProApp.Instance where it needs it.
	/// </summary>
	public class DynamicTableStoreV10 : SqliteStoreV10
	{
		#region "Constants"

		/// <summary>
		/// Bookkeeping column names shared by the methods below. New records get IsUnread 1 and, on
		/// editable tables, IsNew 1 with the pending sync and error flags cleared.
		/// InsertUpdateDelete sets pending sync to 1 on every save that is not suppressed, and
		/// IsNew decides which insert or update consistency check applies.
		/// </summary>
		public const string cstrEditableTableFieldName_MobileProIsUnread = "MOBILEPROISUNREAD";
		public const string cstrEditableTableFieldName_MobileProIsNew = "MOBILEPROISNEW";
		public const string cstrEditableTableFieldName_MobileProIsPendingSync = "MOBILEPROISPENDINGSYNC";
		public const string cstrEditableTableFieldName_MobileProSyncErrorOccurred = "MOBILEPROSYNCERROROCCURRED";
		public const string cstrEditableTableFieldName_MobileProSyncErrorText = "MOBILEPROSYNCERRORTEXT";
		public const string cstrEditableTableFieldName_MobileProIsHistory = "MOBILEPROISHISTORY";

		public const string cstrEditableIncidentTableFieldName_MobileProIsHistorySyncComplete = "MOBILEPROISHISTORYSYNCCOMPLETE";
		public const string cstrTableFieldName_MobileProOnDemandSyncDateTime = "MOBILEPROONDEMANDSYNCDATETIME";

		#endregion

		#region "Constructors/Destructors"

		public DynamicTableStoreV10() : base(String.Empty)
		{
			
		}

		#endregion

		#region "Public Methods"

		public Boolean IsPendingSync(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, object pobjIDValue)
		{
			Boolean blnPendingSync = false;
			if (psqlMobileDBSchemaModelV10.mblnIsEditableTable == true)
			{
				global::System.Text.StringBuilder comStringBuilder;

				comStringBuilder = new global::System.Text.StringBuilder();
				comStringBuilder.Append("SELECT COALESCE((SELECT ");
				comStringBuilder.Append(cstrEditableTableFieldName_MobileProIsPendingSync);
				comStringBuilder.Append(" FROM ");
				comStringBuilder.Append(psqlMobileDBSchemaModelV10.mstrName);
				comStringBuilder.Append(" WHERE ");
				comStringBuilder.Append(psqlMobileDBSchemaModelV10.mstrIDFieldName);
				comStringBuilder.Append(" = @VALUE), 0)");

				blnPendingSync = psqlMobileProSqliteConnectionV10.ExecuteScalar<int>(comStringBuilder.ToString(), pobjIDValue) == 1;
			}

			return blnPendingSync;
		}

		/// <summary>
		/// Chooses a typed lookup from the schema's declared ID data type. The casts unbox, so
		/// pobjIDValue must hold exactly the matching boxed type: Int32 for INT, SMALLINT, TINYINT
		/// and BIT; Double for NUMERIC, DECIMAL and MONEY; DateTime for the date types; and String
		/// for the remaining listed types, including UNIQUEIDENTIFIER. A boxed Int64 for an INT ID,
		/// for example, throws InvalidCastException. A data type outside the switch leaves the
		/// result null.
		/// </summary>
		public DynamicTableRecordV10 Fetch(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrMobileDBSchemaTableName, object pobjIDValue)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);
			DynamicTableRecordV10 oneRecordDynamicTableFieldV10s = null;
			List<DynamicTableRecordV10> lstOneRecordDynamicTableFieldV10s;

			switch (sqlMobileDBSchemaModelV10.menmIDFieldDataType)
			{
				case SqlServerFieldDataType.INT:
				case SqlServerFieldDataType.SMALLINT:
				case SqlServerFieldDataType.TINYINT:
				case SqlServerFieldDataType.BIT:
					oneRecordDynamicTableFieldV10s = this.Fetch(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaTableName, (Int32)pobjIDValue);
					break;

				case SqlServerFieldDataType.NUMERIC:
				case SqlServerFieldDataType.DECIMAL:
				case SqlServerFieldDataType.MONEY:
					// Numeric and date IDs have no typed overload, so they go straight to
					// FetchMultiple with an "<ID>=@Value" filter and keep the first row, or null
					// when none matched.
					lstOneRecordDynamicTableFieldV10s = this.FetchMultiple(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaTableName, null, sqlMobileDBSchemaModelV10.mstrIDFieldName + "=@Value", new object[] { (Double)pobjIDValue }, null);
					oneRecordDynamicTableFieldV10s = lstOneRecordDynamicTableFieldV10s.Count > 0 ? lstOneRecordDynamicTableFieldV10s[0] : null;
					break;

				case SqlServerFieldDataType.DATETIME:
				case SqlServerFieldDataType.SMALLDATETIME:
				case SqlServerFieldDataType.DATE:
					lstOneRecordDynamicTableFieldV10s = this.FetchMultiple(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaTableName, null, sqlMobileDBSchemaModelV10.mstrIDFieldName + "=@Value", new object[] { (DateTime)pobjIDValue }, null);
					oneRecordDynamicTableFieldV10s = lstOneRecordDynamicTableFieldV10s.Count > 0 ? lstOneRecordDynamicTableFieldV10s[0] : null;
					break;


				case SqlServerFieldDataType.UNIQUEIDENTIFIER:
				case SqlServerFieldDataType.VARCHAR:
				case SqlServerFieldDataType.NVARCHAR:
				case SqlServerFieldDataType.TEXT:
				case SqlServerFieldDataType.IMAGE:
				case SqlServerFieldDataType.TIMESTAMP:
				case SqlServerFieldDataType.VARBINARY:
					oneRecordDynamicTableFieldV10s = this.Fetch(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaTableName, (String)pobjIDValue);
					break;
			}

			return oneRecordDynamicTableFieldV10s;
		}

		public DynamicTableRecordV10 Fetch(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaTableName, Guid pguidIDValue)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);
			List<DynamicTableRecordV10> lstOneRecordDynamicTableFieldV10s = this.FetchMultiple(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaTableName, null, sqlMobileDBSchemaModelV10.mstrIDFieldName + "=@Value", new object[] { pguidIDValue }, null);

			if (lstOneRecordDynamicTableFieldV10s.Count > 0)
			{
				return lstOneRecordDynamicTableFieldV10s[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same lookup for integer IDs. The object overload also routes INT, SMALLINT, TINYINT and
		/// BIT IDs here.
		/// </summary>
		public DynamicTableRecordV10 Fetch(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaTableName, Int32 pintIDValue)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);
			List<DynamicTableRecordV10> lstOneRecordDynamicTableFieldV10s = this.FetchMultiple(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaTableName, null, sqlMobileDBSchemaModelV10.mstrIDFieldName + "=@Value", new object[] { pintIDValue }, null);

			if (lstOneRecordDynamicTableFieldV10s.Count > 0)
			{
				return lstOneRecordDynamicTableFieldV10s[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same lookup for string IDs. The object overload routes UNIQUEIDENTIFIER, character and
		/// binary ID types here, so those IDs are passed as string parameters.
		/// </summary>
		public DynamicTableRecordV10 Fetch(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaTableName, String pstrIDValue)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);
			List<DynamicTableRecordV10> lstOneRecordDynamicTableFieldV10s = this.FetchMultiple(psqlMobileProSqliteConnectionV10, pstrMobileDBSchemaTableName, null, sqlMobileDBSchemaModelV10.mstrIDFieldName + "=@Value", new object[] { pstrIDValue }, null);

			if (lstOneRecordDynamicTableFieldV10s.Count > 0)
			{
				return lstOneRecordDynamicTableFieldV10s[0];
			}
			else
			{
				return null;
			}
		}

		public List<DynamicTableRecordV10> FetchMultiple(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaTableName, List<String> plstFieldNames = null, String pstrFilterClause = null, object[] parrFilterClauseParameters = null, String pstrOrderByClause = null)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10;
			global::System.Text.StringBuilder comStringBuilder = new global::System.Text.StringBuilder();
			List<DynamicTableRecordV10> lstDynamicTableRecordV10;

			try
			{
				sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);

				comStringBuilder.Append("select ");
				if (plstFieldNames != null)
				{
					foreach (String pstrFieldName in plstFieldNames)
					{
						comStringBuilder.Append(pstrFieldName);
						comStringBuilder.Append(", ");
					}

					// Drops the ", " left after the last field name.
					comStringBuilder.Remove(comStringBuilder.Length - 2, 2);
				}
				else
				{
					comStringBuilder.Append(" * ");
				}

				comStringBuilder.Append(" from ");
				comStringBuilder.Append(pstrMobileDBSchemaTableName);

				if (!String.IsNullOrWhiteSpace(pstrFilterClause))
				{
					comStringBuilder.Append(" where ");
					comStringBuilder.Append(pstrFilterClause);
				}

				if (!String.IsNullOrWhiteSpace(pstrOrderByClause))
				{
					comStringBuilder.Append(" order by ");
					comStringBuilder.Append(pstrOrderByClause);
				}

				// With an explicit field list, only the selected columns become fields. An "_OV"
				// column is paired only if it was selected too, because the mapping below skips
				// schema columns that are absent from the reader.
				lstDynamicTableRecordV10 = this.FetchMultipleDynamicTableFieldsFromDataReader(psqlMobileProSqliteConnectionV10, sqlMobileDBSchemaModelV10, parrFilterClauseParameters, comStringBuilder.ToString());
			}
			catch (Exception exc)
			{
				throw new MobileProException(("Error trying to fetch multiple Dynamic Table Records."), exc, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
			}

			return lstDynamicTableRecordV10;
		}

		/// <summary>
		/// Runs the query once and turns each row into a record, in reader order. The column list
		/// comes from the schema. The name-to-ordinal map is read once from the reader and reused
		/// for every row. The using block disposes the reader even when mapping throws.
		/// </summary>
		private List<DynamicTableRecordV10> FetchMultipleDynamicTableFieldsFromDataReader(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, object[] parrFilterClauseParameters, String pstrSqlQuery)
		{
			List<DynamicTableRecordV10> lstOneRecordDynamicTableFieldV10s = new List<DynamicTableRecordV10>();

			List<MobileDBSchemaColumnModelV10> lstMobileDBSchemaColumnModelV10 = MobileProApp.Instance.GetMobileDBSchemaColumnModelV10List(psqlMobileDBSchemaModelV10.mstrName, psqlMobileProSqliteConnectionV10);

			Dictionary<String, Int32> dictColumnOrdinals;

			using (var reader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(pstrSqlQuery, parrFilterClauseParameters))
			{
				dictColumnOrdinals = reader.GetCaseInsensitiveColumnOrdinals();

				while (reader.Read())
				{
					lstOneRecordDynamicTableFieldV10s.Add(CreateDynamicTableFieldsFromDataReader(reader, dictColumnOrdinals, lstMobileDBSchemaColumnModelV10, psqlMobileDBSchemaModelV10));
				}
			}


			return lstOneRecordDynamicTableFieldV10s;
		}

		/// <summary>
		/// For each schema column found in the result, pairs its ordinal with the ordinal of
		/// "&lt;column&gt;_OV". The OV ordinal is looked up only for editable tables; it is -1
		/// otherwise or when that column is absent. Example: Status at ordinal 3 and Status_OV at 4
		/// on an editable table give (3, 4); on a non-editable table they give (3, -1). Schema
		/// columns absent from the result add no key, so callers must check ContainsKey for columns
		/// they did not select.
		/// </summary>
		private DynamicTableRecordV10 CreateDynamicTableFieldsFromDataReader(SqliteDataReader psqlSqliteDataReader, Dictionary<String, Int32> pdictColumnOrdinals, List<MobileDBSchemaColumnModelV10> plstMobileDBSchemaColumnModelV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
		{
			DynamicTableRecordV10 oneRecordDynamicTableFieldV10s = MobileProVersionFactory.CreateVersionedObject<DynamicTableRecordV10>();

			Int32 intColumnEditValue = -1;
			Int32 intColumnOriginalValue = -1;

			oneRecordDynamicTableFieldV10s.mstrMobileDBSchemaName = psqlMobileDBSchemaModelV10.mstrName;

			foreach (MobileDBSchemaColumnModelV10 sqlMobileDBSchemaColumnModelV10 in plstMobileDBSchemaColumnModelV10)
			{
				if (pdictColumnOrdinals.ContainsKey(sqlMobileDBSchemaColumnModelV10.mstrColumnName))
				{
					intColumnEditValue = pdictColumnOrdinals[sqlMobileDBSchemaColumnModelV10.mstrColumnName];
					intColumnOriginalValue = psqlMobileDBSchemaModelV10.mblnIsEditableTable == true ? (pdictColumnOrdinals.ContainsKey(sqlMobileDBSchemaColumnModelV10.mstrColumnName + "_OV") ? pdictColumnOrdinals[sqlMobileDBSchemaColumnModelV10.mstrColumnName + "_OV"] : -1) : -1;

					oneRecordDynamicTableFieldV10s.Add(sqlMobileDBSchemaColumnModelV10.mstrColumnName, FetchDynamicTableFieldFromDataReader(psqlSqliteDataReader, sqlMobileDBSchemaColumnModelV10, psqlMobileDBSchemaModelV10, intColumnEditValue, intColumnOriginalValue));
				}
			}

			return oneRecordDynamicTableFieldV10s;
		}

		/// <summary>
		/// Initializes the field with (current value, original value), each NULL becoming null.
		/// When no OV column exists (index -1), the original is read from the current column, so
		/// both start equal and the field reads as unchanged. Each data-type group uses its own
		/// typed getter. A data type outside the switch leaves the field with only its column model
		/// set.
		/// </summary>
		private DynamicTableFieldV10 FetchDynamicTableFieldFromDataReader(SqliteDataReader psqlSqliteDataReader, MobileDBSchemaColumnModelV10 psqlMobileDBSchemaColumnModelV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, Int32 pintColumnIndex, Int32 pintOVColumnIndex)
		{
			DynamicTableFieldV10 oneRecordDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();

			oneRecordDynamicTableFieldV10.msqlMobileDBSchemaColumnModelV10 = psqlMobileDBSchemaColumnModelV10;

			Int32 intColumnOVIndex = pintOVColumnIndex;

			switch (psqlMobileDBSchemaColumnModelV10.menmDataType)
			{
				case SqlServerFieldDataType.INT:
				case SqlServerFieldDataType.SMALLINT:
				case SqlServerFieldDataType.TINYINT:
				case SqlServerFieldDataType.BIT:
					oneRecordDynamicTableFieldV10.Initialize(SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, pintColumnIndex) == false ? new Nullable<Int32>(psqlSqliteDataReader.GetInt32(pintColumnIndex)) : (Int32?)null, intColumnOVIndex > -1 ? (SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, intColumnOVIndex) == false ? new Nullable<Int32>(psqlSqliteDataReader.GetInt32(intColumnOVIndex)) : (Int32?)null) : (SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, pintColumnIndex) == false ? new Nullable<Int32>(psqlSqliteDataReader.GetInt32(pintColumnIndex)) : (Int32?)null));
					break;

				case SqlServerFieldDataType.NUMERIC:
				case SqlServerFieldDataType.DECIMAL:
				case SqlServerFieldDataType.MONEY:
					oneRecordDynamicTableFieldV10.Initialize(SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, pintColumnIndex) == false ? new Nullable<Double>(psqlSqliteDataReader.GetDouble(pintColumnIndex)) : (Double?)null, intColumnOVIndex > -1 ? (SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, intColumnOVIndex) == false ? new Nullable<Double>(psqlSqliteDataReader.GetDouble(intColumnOVIndex)) : (Double?)null) : (SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, pintColumnIndex) == false ? new Nullable<Double>(psqlSqliteDataReader.GetDouble(pintColumnIndex)) : (Double?)null));
					break;

				case SqlServerFieldDataType.DATETIME:
				case SqlServerFieldDataType.SMALLDATETIME:
				case SqlServerFieldDataType.DATE:
					oneRecordDynamicTableFieldV10.Initialize(SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, pintColumnIndex) == false ? new Nullable<DateTime>(psqlSqliteDataReader.GetDateTime(pintColumnIndex)) : null, intColumnOVIndex > -1 ? (SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, intColumnOVIndex) == false ? new Nullable<DateTime>(psqlSqliteDataReader.GetDateTime(intColumnOVIndex)) : null) : (SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, pintColumnIndex) == false ? new Nullable<DateTime>(psqlSqliteDataReader.GetDateTime(pintColumnIndex)) : null));
					break;

				case SqlServerFieldDataType.UNIQUEIDENTIFIER:
				case SqlServerFieldDataType.VARCHAR:
				case SqlServerFieldDataType.NVARCHAR:
				case SqlServerFieldDataType.TEXT:
				case SqlServerFieldDataType.IMAGE:
				case SqlServerFieldDataType.TIMESTAMP:
				case SqlServerFieldDataType.VARBINARY:
					oneRecordDynamicTableFieldV10.Initialize((SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, pintColumnIndex) ? null : psqlSqliteDataReader.GetString(pintColumnIndex)), intColumnOVIndex > -1 ? (SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, intColumnOVIndex) ? null : psqlSqliteDataReader.GetString(intColumnOVIndex)) : (SQLiteExtensionMethods.CheckIfNull(psqlSqliteDataReader, pintColumnIndex) ? null : psqlSqliteDataReader.GetString(pintColumnIndex)));
					break;
			}

			return oneRecordDynamicTableFieldV10;
		}

		/// <summary>
		/// Builds an unsaved record with one empty field per schema column, keyed by column name;
		/// only the schema lookups touch the database. IsUnread is set to 1 for every table, so the
		/// schema must contain that column. Editable tables also get IsNew 1, pending sync 0, no
		/// sync error and empty error text. IsNew 1 is what lets InsertUpdateDelete accept the
		/// record as an insert. Failures are wrapped in a MobileProException.
		/// </summary>
		public DynamicTableRecordV10 NewRecord(String pstrMobileDBSchemaTableName, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10;
			List<MobileDBSchemaColumnModelV10> lstMobileDBSchemaColumnModelV10;

			DynamicTableRecordV10 newrecRecordDynamicTableFieldV1s;
			DynamicTableFieldV10 newfldDynamicTableFieldV10;

			try
			{
				sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);

				lstMobileDBSchemaColumnModelV10 = MobileProApp.Instance.GetMobileDBSchemaColumnModelV10List(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);
				newrecRecordDynamicTableFieldV1s = MobileProVersionFactory.CreateVersionedObject<DynamicTableRecordV10>();

				foreach (MobileDBSchemaColumnModelV10 sqlMobileDBSchemaColumnModelV10 in lstMobileDBSchemaColumnModelV10)
				{
					newfldDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
					newfldDynamicTableFieldV10.msqlMobileDBSchemaColumnModelV10 = sqlMobileDBSchemaColumnModelV10;
					newrecRecordDynamicTableFieldV1s.Add(sqlMobileDBSchemaColumnModelV10.mstrColumnName, newfldDynamicTableFieldV10);
				}

				newrecRecordDynamicTableFieldV1s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsUnread].ValueInt = 1;
				if (sqlMobileDBSchemaModelV10.mblnIsEditableTable == true)
				{
					newrecRecordDynamicTableFieldV1s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt = 1;
					newrecRecordDynamicTableFieldV1s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsPendingSync].ValueInt = 0;
					newrecRecordDynamicTableFieldV1s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProSyncErrorOccurred].ValueInt = 0;
					newrecRecordDynamicTableFieldV1s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProSyncErrorText].ValueString = String.Empty;
				}
			}
			catch (Exception exc)
			{
				throw new MobileProException(("Error trying to create new Dynamic Table Record."), exc, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
			}

			return newrecRecordDynamicTableFieldV1s;
		}

		/// <summary>
		/// Used to save to db + queueup for upload to ralrivel
		/// </summary>
		/// <param name="psqlMobileProSqliteTransactionV10"></param>
		/// <param name="pstrMobileDBSchemaTableName"></param>
		/// <param name="pdicOneRecordDynamicTableFieldV10s"></param>
		/// <param name="pblnSupressUpboundSync"></param>
		/// <param name="pstrUpboundWorkflowProcessCode"></param>
		/// <param name="pblnUpdateOVValues"></param>
		/// <returns></returns>
		public Int32 InsertUpdateDelete(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, String pstrMobileDBSchemaTableName, DynamicTableRecordV10 pdicOneRecordDynamicTableFieldV10s, Boolean pblnSupressUpboundSync = false, String pstrUpboundWorkflowProcessCode = null, Boolean pblnUpdateOVValues = false)
		{
			// The single-record form never aggregates and passes no aggregate ID, so the record
			// gets its own upload queue entry when it has data to send.
			return this.InsertUpdateDelete(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaTableName, new List<DynamicTableRecordV10>() { pdicOneRecordDynamicTableFieldV10s }, pblnSupressUpboundSync, pstrUpboundWorkflowProcessCode, false, null, pblnUpdateOVValues);
		}

		/// <summary>
		/// Saves each record in the list inside the given transaction and, unless sync is
		/// suppressed, queues upload XML afterwards. For each record the stored copy is fetched by
		/// ID: an existing row is updated or deleted, and a missing row is inserted, or skipped if
		/// the record is marked deleted. Any exception, including the consistency checks below, is
		/// rethrown wrapped with the table name. The return value is the row count of the last
		/// insert or update executed. Deletes do not change it, so a list of only deleted records
		/// returns 0.
		/// </summary>
		public Int32 InsertUpdateDelete(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, String pstrMobileDBSchemaTableName, List<DynamicTableRecordV10> plstDynamicTableRecordV10s, Boolean pblnSupressUpboundSync = false, String pstrUpboundWorkflowProcessCode = null, Boolean pblnAggregateUpboundSyncQueueRecords = false, object pobjAggregateRecordIDForUpload = null, Boolean pblnUpdateOVValues = false)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10;
			// Case-insensitive, so record keys match schema columns regardless of case. Record
			// fields not found in this dictionary are never written to SQLite.
			Dictionary<String, MobileDBSchemaColumnModelV10> dictMobileDBSchemaColumnModelV10 = new Dictionary<String, MobileDBSchemaColumnModelV10>(StringComparer.OrdinalIgnoreCase);
			DynamicTableRecordV10 dicExistingRecordDynamicTableFieldV10s;

			global::System.Text.StringBuilder comSqlStringBuilder;
			global::System.Text.StringBuilder comValuesStringBuilder;
			List<Object> lstSqlParameters;
			Int32 intRowsAffected = 0;
			UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10;
			IPAddress[] parrIPAddresses;

			FENREBEXCoreXmlDocument doc = null;
			FENREBEXRecordXmlNode record;
			UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10;
			Boolean blnHasData = false;

			try
			{
				sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteTransactionV10);

				foreach(MobileDBSchemaColumnModelV10 sqlMobileDBSchemaColumnModelV10 in MobileProApp.Instance.GetMobileDBSchemaColumnModelV10List(pstrMobileDBSchemaTableName, psqlMobileProSqliteTransactionV10))
				{
					dictMobileDBSchemaColumnModelV10.Add(sqlMobileDBSchemaColumnModelV10.mstrColumnName, sqlMobileDBSchemaColumnModelV10);
				}

				foreach (DynamicTableRecordV10 recRecordDynamicTableFieldV10s in plstDynamicTableRecordV10s)
				{
					comSqlStringBuilder = new global::System.Text.StringBuilder();
					comValuesStringBuilder = new global::System.Text.StringBuilder();
					lstSqlParameters = new List<Object>();

					// Clearing every field's sync flag changes the caller's record objects, and
					// the flags stay false after the call returns.
					if (pblnSupressUpboundSync)
					{
						foreach (DynamicTableFieldV10 fldDynamicTableFieldV10 in recRecordDynamicTableFieldV10s.Values)
						{
							fldDynamicTableFieldV10.mblnSyncToRalrivel = false;
						}
					}

					// The stored copy decides between insert, update and delete, and supplies the
					// original values kept on update. The ID goes through the object Fetch
					// overload, so it must hold the boxed type that matches the ID column's data
					// type.
					dicExistingRecordDynamicTableFieldV10s = this.Fetch(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaTableName, recRecordDynamicTableFieldV10s[sqlMobileDBSchemaModelV10.mstrIDFieldName].Value);

					// These consistency checks run only for records not marked deleted that have
					// an IsNew field. IsNew 1 with a stored row whose IsNew is not 1 means the
					// record already exists as a synced row, and the insert is refused. A stored
					// row with IsNew 1 is accepted and becomes an update. IsNew 0 with no stored
					// row is refused as an update of a missing record.
					if (recRecordDynamicTableFieldV10s.mblnIsDeleted == false)
					{
						if (dicExistingRecordDynamicTableFieldV10s != null && recRecordDynamicTableFieldV10s.ContainsKey(DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew))
						{
							if (recRecordDynamicTableFieldV10s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt == 1)
							{
								if (dicExistingRecordDynamicTableFieldV10s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt != 1)
								{
									throw new MobileProException("Attempting to insert a new record into Sqlite table '" + pstrMobileDBSchemaTableName + "' but matching record with ID='" + recRecordDynamicTableFieldV10s[sqlMobileDBSchemaModelV10.mstrIDFieldName].Value?.ToString() + "' already exists.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
								}
							}
						}

						if (dicExistingRecordDynamicTableFieldV10s == null && recRecordDynamicTableFieldV10s.ContainsKey(DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew))
						{
							if (recRecordDynamicTableFieldV10s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt == 0)
							{
								throw new MobileProException("Attempting to update a record in the Sqlite table '" + pstrMobileDBSchemaTableName + "' but no existing matching record with ID='" + recRecordDynamicTableFieldV10s[sqlMobileDBSchemaModelV10.mstrIDFieldName].Value?.ToString() + "' was found.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
							}
						}
					}

					// Set before the SQL is built, so the pending flag is written in the same
					// statement. Suppressed saves leave the caller's value as it is.
					if (recRecordDynamicTableFieldV10s.ContainsKey(DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsPendingSync) && pblnSupressUpboundSync == false)
					{
						recRecordDynamicTableFieldV10s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsPendingSync].ValueInt = 1;
					}

					if (dicExistingRecordDynamicTableFieldV10s != null)
					{
						if (recRecordDynamicTableFieldV10s.mblnIsDeleted == false)
						{
							// The SET list takes every schema field except the ID whose
							// mblnSaveToSqliteDB is true. Each such field not prefixed "MobilePro"
							// also writes its "_OV" column. Example: stored Status "Open" with
							// Status_OV "Open" and caller value "Closed" produce an update that
							// sets Status to "Closed" and Status_OV to "Open".
							global::System.Text.StringBuilder comBuilder = new global::System.Text.StringBuilder();
							comBuilder.Append("update ");
							comBuilder.AppendLine(pstrMobileDBSchemaTableName);
							comBuilder.AppendLine(" set ");


							foreach (String strField in recRecordDynamicTableFieldV10s.Keys)
							{
								if (sqlMobileDBSchemaModelV10.mstrIDFieldName.Equals(strField, StringComparison.OrdinalIgnoreCase) == false &&
									recRecordDynamicTableFieldV10s[strField].mblnSaveToSqliteDB == true && dictMobileDBSchemaColumnModelV10.ContainsKey(strField))
								{
									comBuilder.Append(strField);
									comBuilder.Append(" = @");
									comBuilder.Append(strField);
									comBuilder.Append(", ");
									// Parameters are appended in the same order as their
									// placeholders, ending with the ID for the WHERE clause. The
									// list and the SQL text must stay in step if the list is bound
									// by position.
									lstSqlParameters.Add(recRecordDynamicTableFieldV10s[strField].Value);

									if (strField.StartsWith("MobilePro", StringComparison.OrdinalIgnoreCase) == false)
									{
										// Without pblnUpdateOVValues, the stored original
										// overwrites the in-memory one before it is written, so an
										// update leaves the OV column as stored; this also changes
										// the caller's field object. With the flag set, the
										// caller's originals are written instead.
										if (pblnUpdateOVValues == false)
										{
											recRecordDynamicTableFieldV10s[strField].OriginalValue = dicExistingRecordDynamicTableFieldV10s[strField].OriginalValue;
										}

										comBuilder.Append(strField);
										comBuilder.Append("_OV");
										comBuilder.Append(" = @");
										comBuilder.Append(strField);
										comBuilder.Append("_OV");
										comBuilder.Append(", ");
										lstSqlParameters.Add(recRecordDynamicTableFieldV10s[strField].OriginalValue);
									}
								}
							}

							// Strips the ", " after the last assignment before the WHERE clause.
							comBuilder.Remove(comBuilder.Length - 2, 2);
							comBuilder.Append(" where ");
							comBuilder.Append(sqlMobileDBSchemaModelV10.mstrIDFieldName);
							comBuilder.Append(" = @");
							comBuilder.Append(sqlMobileDBSchemaModelV10.mstrIDFieldName);
							lstSqlParameters.Add(recRecordDynamicTableFieldV10s[sqlMobileDBSchemaModelV10.mstrIDFieldName].Value);

							 intRowsAffected = psqlMobileProSqliteTransactionV10.Execute(comBuilder.ToString(), lstSqlParameters);
						}
						else
						{
							// Deletion happens only when a stored row exists. A deleted record
							// with no stored row writes nothing here but can still be queued
							// below.
							this.DeleteRecord(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaTableName, recRecordDynamicTableFieldV10s[sqlMobileDBSchemaModelV10.mstrIDFieldName].Value);
						}
					}
					else
					{
						if (recRecordDynamicTableFieldV10s.mblnIsDeleted == false)
						{
							// Column and value lists are built in parallel, and a comma is added
							// to both once the values list is non-empty. Unlike the update, the ID
							// is included. Non-prefixed, non-ID fields also insert their "_OV"
							// column with the original value. Example: keys ID, Name and
							// MOBILEPROISNEW give "(ID,Name,Name_OV,MOBILEPROISNEW) VALUES
							// (@ID,@Name,@Name_OV,@MOBILEPROISNEW)", with the parameters in that
							// order.
							comSqlStringBuilder.Append("INSERT INTO ");
							comSqlStringBuilder.AppendLine(pstrMobileDBSchemaTableName);
							comSqlStringBuilder.AppendLine(" (");

							foreach (String strField in recRecordDynamicTableFieldV10s.Keys)
							{
								if (recRecordDynamicTableFieldV10s[strField].mblnSaveToSqliteDB == true && dictMobileDBSchemaColumnModelV10.ContainsKey(strField))
								{
									if (comValuesStringBuilder.Length > 0)
									{
										comSqlStringBuilder.Append(",");
										comValuesStringBuilder.Append(",");
									}

									comSqlStringBuilder.Append(strField);

									comValuesStringBuilder.Append("@");
									comValuesStringBuilder.Append(strField);

									lstSqlParameters.Add(recRecordDynamicTableFieldV10s[strField].Value);

									if (strField.StartsWith("MobilePro", StringComparison.OrdinalIgnoreCase) == false &&
										sqlMobileDBSchemaModelV10.mstrIDFieldName.Equals(strField, StringComparison.OrdinalIgnoreCase) == false)
									{
										lstSqlParameters.Add(recRecordDynamicTableFieldV10s[strField].OriginalValue);
										comSqlStringBuilder.Append(",");
										comSqlStringBuilder.Append(strField);
										comSqlStringBuilder.Append("_OV");

										comValuesStringBuilder.Append(",");
										comValuesStringBuilder.Append("@");
										comValuesStringBuilder.Append(strField);
										comValuesStringBuilder.Append("_OV");
									}
								}
							}

							comSqlStringBuilder.AppendLine(") VALUES (");
							comSqlStringBuilder.Append(comValuesStringBuilder.ToString());
							comSqlStringBuilder.AppendLine(")");

							 intRowsAffected = psqlMobileProSqliteTransactionV10.Execute(comSqlStringBuilder.ToString(), lstSqlParameters);
						}
					}
				}

				// Queueing runs after every record's SQL and uses the same transaction as the
				// writes.
				if (pblnSupressUpboundSync == false)
				{
					sqlUploadSyncQueueModelV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueModelV10>();
					sqlUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

					// A table with no import transfer name cannot be saved without suppression.
					// The throw below happens after the rows were already written in the
					// transaction.
					if (String.IsNullOrEmpty(sqlMobileDBSchemaModelV10.mstrImportFENREBEXTransferName) == false)
					{

						foreach (DynamicTableRecordV10 recRecordDynamicTableFieldV10s in plstDynamicTableRecordV10s)
						{
							if (pblnAggregateUpboundSyncQueueRecords == false)
							{
								blnHasData = false;
							}

							// Non-deleted records always get a record node. A deleted record gets
							// one only when its IsNew is not 1, so deleting a row that was never
							// uploaded sends nothing. Deleted records must therefore carry an
							// IsNew field.
							if (recRecordDynamicTableFieldV10s.mblnIsDeleted == false || recRecordDynamicTableFieldV10s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt != 1)
							{
								// Without aggregation each record gets a fresh document. With
								// aggregation, the first qualifying record creates one document
								// that collects a node for each record. The header carries the
								// transfer name, the first host address (or empty when there is
								// none), the current UTC time and the signed-in user ID.
								if ((pblnAggregateUpboundSyncQueueRecords == false || doc == null))
								{
									parrIPAddresses = SOAPWebServices.GetHostAddress();
									doc = new FENREBEXCoreXmlDocument(TransferDirection.INBOUND, sqlMobileDBSchemaModelV10.mstrImportFENREBEXTransferName,
											parrIPAddresses.Length > 0 ? parrIPAddresses[0].ToString() : String.Empty,
											DateTime.UtcNow, MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID);
								}

								record = doc.AppendRecordXmlNode();

								if (recRecordDynamicTableFieldV10s.mblnIsDeleted == true)
								{
									record.SetValue("FENREBEXDeleteRecord", Boolean.TrueString);
									blnHasData = true;
								}

								foreach (KeyValuePair<String, DynamicTableFieldV10> fldDynamicTableFieldV10 in recRecordDynamicTableFieldV10s)
								{
									try
									{
										// The ID is written to every node whether or not it
										// changed. It does not set blnHasData, so a record whose
										// only value is its ID is not queued on its own.
										if (sqlMobileDBSchemaModelV10.mstrIDFieldName.Equals(fldDynamicTableFieldV10.Key, StringComparison.OrdinalIgnoreCase))
										{
											record.SetValue(fldDynamicTableFieldV10.Key, fldDynamicTableFieldV10.Value.Value);
										}
										else if (recRecordDynamicTableFieldV10s.mblnIsDeleted == true ||
											(fldDynamicTableFieldV10.Key.StartsWith("MobilePro", StringComparison.OrdinalIgnoreCase) == false &&
											fldDynamicTableFieldV10.Key.Equals("ModifyDate", StringComparison.OrdinalIgnoreCase) == false &&
											recRecordDynamicTableFieldV10s[fldDynamicTableFieldV10.Key].mblnSyncToRalrivel == true &&
											(fldDynamicTableFieldV10.Value.IsDirty() == true || fldDynamicTableFieldV10.Value.IsModified() == true)))
										{
											// Fields reach this point either because the record is
											// deleted, which sends all fields, or because the
											// field is not "MobilePro"-prefixed, is not
											// ModifyDate, has its sync flag set, and is dirty or
											// modified. A null value sets the null marker. A
											// DateTime is sent as UTC, except the
											// FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1
											// value, which is kept as is. BIT becomes "true" when
											// ValueInt is 1 and "false" otherwise. Any other value
											// uses the typed accessor chosen by the column's data
											// type.
											if (fldDynamicTableFieldV10.Value.IsValueNull() == true)
											{
												record.SetValueNull(fldDynamicTableFieldV10.Key, true);
											}
											else if (fldDynamicTableFieldV10.Value.Value.GetType() == typeof(DateTime) || fldDynamicTableFieldV10.Value.Value.GetType() == typeof(DateTime?))
											{
												record.SetValue(fldDynamicTableFieldV10.Key, ((DateTime)fldDynamicTableFieldV10.Value.Value).Equals(FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1) ? (DateTime)fldDynamicTableFieldV10.Value.Value : ((DateTime)fldDynamicTableFieldV10.Value.Value).ToUniversalTime());
											}
											else if (fldDynamicTableFieldV10.Value.msqlMobileDBSchemaColumnModelV10 != null && fldDynamicTableFieldV10.Value.msqlMobileDBSchemaColumnModelV10.menmDataType == SqlServerFieldDataType.BIT)
											{
												record.SetValue(fldDynamicTableFieldV10.Key, fldDynamicTableFieldV10.Value.ValueInt == 1 ? "true" : "false");
											}
											else if (fldDynamicTableFieldV10.Value.msqlMobileDBSchemaColumnModelV10 == null || fldDynamicTableFieldV10.Value.Value == null)
											{
												record.SetValue(fldDynamicTableFieldV10.Key, fldDynamicTableFieldV10.Value.Value);
											}
											else
											{
												switch (fldDynamicTableFieldV10.Value.msqlMobileDBSchemaColumnModelV10.menmDataType)
												{
													case SqlServerFieldDataType.INT:
													case SqlServerFieldDataType.SMALLINT:
													case SqlServerFieldDataType.TINYINT:
													case SqlServerFieldDataType.BIT:
														// A Nullable .Value throws when the typed accessor
														// yields null. That error is caught below and
														// reported with the field's values.
														record.SetValue(fldDynamicTableFieldV10.Key, fldDynamicTableFieldV10.Value.ValueInt.Value);
														break;

													case SqlServerFieldDataType.NUMERIC:
													case SqlServerFieldDataType.DECIMAL:
													case SqlServerFieldDataType.MONEY:
														record.SetValue(fldDynamicTableFieldV10.Key, fldDynamicTableFieldV10.Value.ValueDouble.Value);
														break;

													case SqlServerFieldDataType.DATETIME:
													case SqlServerFieldDataType.SMALLDATETIME:
													case SqlServerFieldDataType.DATE:
														record.SetValue(fldDynamicTableFieldV10.Key, fldDynamicTableFieldV10.Value.ValueDateTime.Value);
														break;

													case SqlServerFieldDataType.UNIQUEIDENTIFIER:
													case SqlServerFieldDataType.VARCHAR:
													case SqlServerFieldDataType.NVARCHAR:
													case SqlServerFieldDataType.TEXT:
													case SqlServerFieldDataType.IMAGE:
													case SqlServerFieldDataType.TIMESTAMP:
													case SqlServerFieldDataType.VARBINARY:
														record.SetValue(fldDynamicTableFieldV10.Key, fldDynamicTableFieldV10.Value.ValueString);
														break;

													default:
														record.SetValue(fldDynamicTableFieldV10.Key, fldDynamicTableFieldV10.Value.Value);
														break;
												}
											}

											blnHasData = true;
										}
									}
									catch (Exception ex)
									{
										// Reports the field name plus its current, unmodified and
										// original values with their runtime types, and keeps the
										// underlying exception as inner. The outer catch wraps
										// this again with the table name.
										throw new MobileProException("Error occurred processing field " + fldDynamicTableFieldV10.Key + "\n" +
																	  String.Format("Value: {0} ({1})\n", fldDynamicTableFieldV10.Value.Value, fldDynamicTableFieldV10.Value.Value!=null?fldDynamicTableFieldV10.Value.Value.GetType().ToString():"") +
																	  String.Format("Unmodified Value: {0} ({1})\n", fldDynamicTableFieldV10.Value.UnmodifiedValue, fldDynamicTableFieldV10.Value.UnmodifiedValue != null ? fldDynamicTableFieldV10.Value.UnmodifiedValue.GetType().ToString() : "") +
																	  String.Format("Original Value: {0} ({1})", fldDynamicTableFieldV10.Value.OriginalValue, fldDynamicTableFieldV10.Value.OriginalValue != null ? fldDynamicTableFieldV10.Value.OriginalValue.GetType().ToString() : ""),
																	  ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
									}
								}

								// The workflow code is added only to non-deleted nodes and only
								// when a code was supplied.
								if (String.IsNullOrWhiteSpace(pstrUpboundWorkflowProcessCode) == false && recRecordDynamicTableFieldV10s.mblnIsDeleted == false)
								{
									record.SetValue("FENREBEXWorkflowProcessCode", pstrUpboundWorkflowProcessCode);
								}
							}

							// Without aggregation blnHasData is reset for each record, so only
							// records that produced data themselves are queued.
							if (blnHasData == true)
							{
								// With aggregation, the shared document is queued once, when the
								// last record of the list is processed, under
								// pobjAggregateRecordIDForUpload, which must then be non-null.
								// blnHasData carries over between records, so data from any
								// earlier record is enough to queue it.
								if ((pblnAggregateUpboundSyncQueueRecords == false || plstDynamicTableRecordV10s.IndexOf(recRecordDynamicTableFieldV10s) + 1 == plstDynamicTableRecordV10s.Count))
								{
									// The same queue model object is reused for every insert, and
									// each of its fields is assigned before each Insert.
									sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument = doc.ToNicelyFormattedXmlString();
									sqlUploadSyncQueueModelV10.mstrMobileDBSchemaName = sqlMobileDBSchemaModelV10.mstrName;
									sqlUploadSyncQueueModelV10.mdatCreateDate = DateTime.Now;
									// Only a single-record save whose record contains a
									// "FENREBEXWorkflowProcessAction" key counts as a workflow
									// transition.
									sqlUploadSyncQueueModelV10.mblnIsWorkflowTransition = plstDynamicTableRecordV10s.Count == 1 && recRecordDynamicTableFieldV10s.ContainsKey("FENREBEXWorkflowProcessAction");

									// Non-transition saves first delete queued upbound events for
									// the same table and record ID, so the new entry replaces
									// them. Transition entries are added alongside earlier ones.
									if (sqlUploadSyncQueueModelV10.mblnIsWorkflowTransition == false)
									{
										sqlUploadSyncQueueStoreV10.DeleteUpboundSyncEventsForRecord(psqlMobileProSqliteTransactionV10, sqlMobileDBSchemaModelV10.mstrName, pblnAggregateUpboundSyncQueueRecords ? pobjAggregateRecordIDForUpload.ToString() : recRecordDynamicTableFieldV10s[sqlMobileDBSchemaModelV10.mstrIDFieldName].Value.ToString(), true, false);
									}

									sqlUploadSyncQueueModelV10.mstrRecordID = pblnAggregateUpboundSyncQueueRecords ? pobjAggregateRecordIDForUpload.ToString() : recRecordDynamicTableFieldV10s[sqlMobileDBSchemaModelV10.mstrIDFieldName].Value.ToString();
									// The expression has the form (A || B) && B, where B means
									// this record's IsNew is 1, so the result equals B. For
									// example, a two-record list where only the first record is
									// new gives true for the first and false for the second. When
									// the list has more than one record, Find also reads each
									// record's IsNew field.
									sqlUploadSyncQueueModelV10.mblnIsNewRecord = (plstDynamicTableRecordV10s.Count > 1 && plstDynamicTableRecordV10s.Find(dicDynamicTableFieldV10s => dicDynamicTableFieldV10s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt == 1) != null || recRecordDynamicTableFieldV10s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt == 1) && recRecordDynamicTableFieldV10s[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt == 1;
									sqlUploadSyncQueueModelV10.mblnIsDeletedRecord = recRecordDynamicTableFieldV10s.mblnIsDeleted;

									sqlUploadSyncQueueStoreV10.Insert(psqlMobileProSqliteTransactionV10, sqlUploadSyncQueueModelV10);
								}
							}
						}
					}
					else
					{
						throw new MobileProException("Attempting to save '" + sqlMobileDBSchemaModelV10.mstrName + "' which does not have an associated Import FENREBEX Transfer defined in the MobileDBSchema metadata", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
					}
				}
			}
			catch (Exception exc)
			{
				// Everything above, including the consistency checks and the missing transfer
				// name, reaches callers as this wrapper with the original as inner exception.
				throw new MobileProException("Error saving data to the Sqlite table '" + pstrMobileDBSchemaTableName + "'", exc, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}

			return intRowsAffected;
		}

		/// <summary>
		/// Reads the row's modifydate column, which the table must have. No matching row, or a NULL
		/// value, gives null. If several rows share the ID, the last one read wins.
		/// </summary>
		public DateTime? FetchRecordModifyDate(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaTableName, String pobjIDValue)
		{
			MobileDBSchemaModelV10 sqlMobilDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);

			String strSql = "Select modifydate from " + pstrMobileDBSchemaTableName + " where " + sqlMobilDBSchemaModelV10.mstrIDFieldName + " = @ID";

			DateTime? dtModifyDate = null;

			using(var reader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(strSql, pobjIDValue))
			{
				while (reader.Read())
				{
					dtModifyDate = (SQLiteExtensionMethods.CheckIfNull(reader, 0) == false ? new Nullable<DateTime>(reader.GetDateTime(0)) : null);
				}
			}

			return dtModifyDate;
		}


		public Int32 MobileProSyncErrorExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaTableName, object pobjIDValue)
		{
			MobileDBSchemaModelV10 sqlMobilDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);

			String strSql = "Select count(*) from " + pstrMobileDBSchemaTableName + " where " + sqlMobilDBSchemaModelV10.mstrIDFieldName + " = @ID AND MOBILEPROSYNCERROROCCURRED = " + (1);

			if(psqlMobileProSqliteConnectionV10.ExecuteScalar<Int64>(strSql, pobjIDValue) == 1)
			{
				return 1;
			}
			else
			{
				return 0;
			}			
		}

		/// <summary>
		/// True only for a count of exactly 1. Zero rows and duplicate IDs both give false.
		/// </summary>
		public Boolean FetchRecordExists(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaTableName, object pobjIDValue)
		{
			MobileDBSchemaModelV10 sqlMobilDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteConnectionV10);

			String strSql = "Select count(*) from " + pstrMobileDBSchemaTableName + " where " + sqlMobilDBSchemaModelV10.mstrIDFieldName + " = @ID";

			return (psqlMobileProSqliteConnectionV10.ExecuteScalar<Int64>(strSql, pobjIDValue) == 1);
		}

		/// <summary>
		/// Deletes every row with the given ID. The schema lookup here passes null instead of the
		/// transaction, and the statement runs through ExecuteScalar with the result discarded. The
		/// method is virtual, and InsertUpdateDelete and RevertRecordToOriginalValues call it
		/// through this, so an override changes their deletes too.
		/// </summary>
		public virtual void DeleteRecord(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, String pstrMobileDBSchemaTableName, Object pobjIDValue)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, null);

			String strSql = "Delete from " + pstrMobileDBSchemaTableName + " where " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " = @ID";

			psqlMobileProSqliteTransactionV10.ExecuteScalar<Int32?>(strSql, pobjIDValue);
		}
		
		/// <summary>
		/// Clears the unread flag directly with SQL. Unlike a save through InsertUpdateDelete, it
		/// does not set pending sync or queue an upload.
		/// </summary>
		public void UpdateRecordIsRead(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, String pstrMobileDBSchemaTableName, Object pobjIDValue)
		{
			MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10(pstrMobileDBSchemaTableName, psqlMobileProSqliteTransactionV10);

			String strSql = "update " + pstrMobileDBSchemaTableName + " set " + cstrEditableTableFieldName_MobileProIsUnread + "= 0 where " + sqlMobileDBSchemaModelV10.mstrIDFieldName + " = @ID";

			psqlMobileProSqliteTransactionV10.Execute(strSql, pobjIDValue);
		}

		/// <summary>
		/// Undoes local edits of one record. A missing record does nothing, and its queued events
		/// are left in place. Attachment files are restored first because that can change the
		/// MobileProFilePath field that is saved next. A record with IsNew 0 has each field reset
		/// to its original and its pending and error flags cleared, then is saved with sync
		/// suppressed, so pending stays 0 and no upload is queued. Any other IsNew value deletes
		/// the row. Finally the record's queued upbound events are deleted.
		/// </summary>
		public void RevertRecordToOriginalValues(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, String pstrMobileDBSchemaTableName, Object pobjIDValue)
		{
			DynamicTableRecordV10 dicDynamicTableRecordV10;
			try
			{
				dicDynamicTableRecordV10 = this.Fetch(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaTableName, pobjIDValue);

				if (dicDynamicTableRecordV10 != null)
				{
					if (dicDynamicTableRecordV10.ContainsKey("MobileProFilePath") == true)
					{
						this.RevertAttachmentFileData(dicDynamicTableRecordV10);
					}

					if (dicDynamicTableRecordV10[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt == 0)
					{
						foreach (KeyValuePair<String, DynamicTableFieldV10> dicColumn in dicDynamicTableRecordV10)
						{
							// Passing the original as both value and original makes every field
							// read as unchanged, and the later update keeps the OV columns as
							// stored.
							dicColumn.Value.Initialize(dicColumn.Value.OriginalValue, dicColumn.Value.OriginalValue);
						}

						dicDynamicTableRecordV10[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsPendingSync].ValueInt = 0;
						dicDynamicTableRecordV10[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProSyncErrorOccurred].ValueInt = 0;
						dicDynamicTableRecordV10[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProSyncErrorText].ValueString = String.Empty;

						this.InsertUpdateDelete(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaTableName, dicDynamicTableRecordV10, true, null, false);
					}
					else
					{
						this.DeleteRecord(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaTableName, pobjIDValue);
					}

					UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
					sqlUploadSyncQueueStoreV10.DeleteUpboundSyncEventsForRecord(psqlMobileProSqliteTransactionV10, pstrMobileDBSchemaTableName, pobjIDValue.ToString(), false, false);
				}
			}
			catch (Exception exc)
			{
				throw new MobileProException("Error Revert Record '" + pobjIDValue.ToString() + "' in table '" + pstrMobileDBSchemaTableName + "' To Original Values", exc, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}
		}

		/// <summary>
		/// Restores a record's attachment files to their originals; the record itself is saved by
		/// the caller. The current file is deleted. The OV copy is read into memory, deleted, and
		/// its bytes saved at the current path with the OV file's extension. The thumbnail goes
		/// through the same steps.
		/// </summary>
		private void RevertAttachmentFileData(DynamicTableRecordV10 pdicOneRecordDynamicTableFieldV1s)
		{
			String strOVFilePath;
			String strAbsoluteFilePath = MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(pdicOneRecordDynamicTableFieldV1s["MobileProFilePath"].ValueString);

			if (global::System.IO.File.Exists(strAbsoluteFilePath) == true)
			{
				global::System.IO.File.Delete(strAbsoluteFilePath);
			}

			strOVFilePath = AttachmentUtilities.GetMatchingFileExcludingExtension(AttachmentUtilities.GetOVFilePath(strAbsoluteFilePath));
			if (strOVFilePath != null && global::System.IO.File.Exists(strOVFilePath) == true)
			{
				Byte[] image = global::System.IO.File.ReadAllBytes(strOVFilePath);
				global::System.IO.File.Delete(strOVFilePath);

				AttachmentUtilities.SaveByteArrayAsAttachment(image, AttachmentUtilities.SwapFilePathExtension(strAbsoluteFilePath, strOVFilePath));
			}

			if (global::System.IO.File.Exists(AttachmentUtilities.GetThumbnailPath(strAbsoluteFilePath)) == true)
			{
				global::System.IO.File.Delete(AttachmentUtilities.GetThumbnailPath(strAbsoluteFilePath));
			}

			strOVFilePath = AttachmentUtilities.GetMatchingFileExcludingExtension(AttachmentUtilities.GetOVFilePath(AttachmentUtilities.GetThumbnailPath(strAbsoluteFilePath)));
			if (strOVFilePath != null && global::System.IO.File.Exists(strOVFilePath) == true)
			{
				Byte[] image = global::System.IO.File.ReadAllBytes(strOVFilePath);
				global::System.IO.File.Delete(strOVFilePath);

				AttachmentUtilities.SaveByteArrayAsAttachment(image, AttachmentUtilities.SwapFilePathExtension(AttachmentUtilities.GetThumbnailPath(strAbsoluteFilePath), strOVFilePath));
			}

			// After the restore, the file that GetMatchingFileExcludingExtension finds can have a
			// different extension than the stored path, so the field takes that extension. Only
			// the file name is stored, not the absolute path, and it is set as both value and
			// original. If no file matches, the field is left unchanged.
			strOVFilePath = AttachmentUtilities.GetMatchingFileExcludingExtension(strAbsoluteFilePath);
			if (strOVFilePath != null)
			{
				pdicOneRecordDynamicTableFieldV1s["MobileProFilePath"].Initialize(AttachmentUtilities.SwapFilePathExtension(global::System.IO.Path.GetFileName(strAbsoluteFilePath), strOVFilePath), AttachmentUtilities.SwapFilePathExtension(global::System.IO.Path.GetFileName(strAbsoluteFilePath), strOVFilePath));
			}
		}

		/// <summary>
		/// MIN over an empty table returns NULL, which gives null. Table and column names are
		/// inserted into the SQL as given.
		/// </summary>
		public Int32? FetchSmallestIntegerPrimaryKey(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaName, String pstrPrimaryKeyColumnName)
		{
			return psqlMobileProSqliteConnectionV10.ExecuteScalar<Int32?>("select min(" + pstrPrimaryKeyColumnName + ") from " + pstrMobileDBSchemaName);
		}

		/// <summary>
		/// Same as the smallest-key lookup but with MAX; for example, IDs 3, 7 and 12 give 12.
		/// </summary>
		public Int32? FetchLargestIntegerPrimaryKey(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, String pstrMobileDBSchemaName, String pstrPrimaryKeyColumnName)
		{
			return psqlMobileProSqliteConnectionV10.ExecuteScalar<Int32?>("select max(" + pstrPrimaryKeyColumnName + ") from " + pstrMobileDBSchemaName);
		}

		/// <summary>
		/// Sets the column to the new value on every row that holds the old one. Single quotes are
		/// stripped from both names before they are inserted into the SQL. The values are passed
		/// new first, then old, matching the placeholder order. No schema lookup, pending flag
		/// change or upload queueing takes place.
		/// </summary>
		public void UpdateForeignKeyValue(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, String pstrMobileDBSchemaName, String pstrMobileDBSchemaColumnName, Object pobjOldIDValue, Object pobjNewIDValue)
		{
			String strSql = "UPDATE " + pstrMobileDBSchemaName.Replace("'", "") + " set " + pstrMobileDBSchemaColumnName.Replace("'", "") + " = @NewIDValue where " + pstrMobileDBSchemaColumnName.Replace("'", "") + " = @OldIDValue";
			psqlMobileProSqliteTransactionV10.Execute(strSql, pobjNewIDValue, pobjOldIDValue);
		}

		/// <summary>
		/// Commits, in memory only, the fields that report a modification; nothing is written to
		/// SQLite.
		/// </summary>
		public void CommitModifiedValues(DynamicTableRecordV10 pdicDynamicTableFieldV10s)
		{
			foreach (DynamicTableFieldV10 fldDynamicTableFieldV10 in pdicDynamicTableFieldV10s.Values)
			{
				if (fldDynamicTableFieldV10.IsModified() == true)
				{
					fldDynamicTableFieldV10.CommitModifiedValue();
				}
			}
		}
		
		/// <summary>
		/// Undoes the queued checklist item changes for one incident task. Queued Attachment
		/// entries are read once up front, and the ChecklistItem entries are those queued under the
		/// task ID. Each record node with an ID is undone: a node marked FENREBEXDeleteRecord is
		/// copied into a one-node document and passed to the schema service's pulled-data import,
		/// and any other node reverts that checklist item to its original values. Nodes with a
		/// non-zero DocumentIndex also revert and delete the queued attachments linked to that
		/// item. Each checklist queue entry is deleted once its nodes are handled.
		/// </summary>
		public void RevertChecklistItems(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, String pstrIncidentTaskID)
		{
			try
			{
				UploadSyncQueueStoreV10 sqlUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();
				List<UploadSyncQueueModelV10> lstAttachments;
				List<UploadSyncQueueModelV10> lstPendingChecklistItems;

				FENREBEXCoreXmlDocument fenrebexCoreXmlDocument, fenrebexCoreXmlDocument2, fenrebexCoreXmlDocument3;
				FENREBEXRecordXmlNode fenrebexRecordXmlNode, fenrebexRecordXmlNode2;
				MobileDBSchemaSVCV10 sqlMobileDBSchemaSVCV10 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaSVCV10>();
				MobileDBSchemaModelV10 sqlMobileDBSchemaModelV10 = MobileProApp.Instance.GetMobileDBSchemaModelV10("ChecklistItem", psqlMobileProSqliteTransactionV10);
				List<MobileDBSchemaColumnModelV10> lstMobileDBSchemaColumnModelV10 = MobileProApp.Instance.GetMobileDBSchemaColumnModelV10List("ChecklistItem", psqlMobileProSqliteTransactionV10);

				UploadSyncQueueExpanderViewV10 comExpander = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueExpanderViewV10>();

				lstAttachments = sqlUploadSyncQueueStoreV10.FetchByMobileDBSchemaName(psqlMobileProSqliteTransactionV10, "Attachment");
				lstPendingChecklistItems = sqlUploadSyncQueueStoreV10.FetchByMobileDBSchemaNameAndRecord(psqlMobileProSqliteTransactionV10, "ChecklistItem", pstrIncidentTaskID);

				foreach (UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 in lstPendingChecklistItems)
				{
					fenrebexCoreXmlDocument = new FENREBEXCoreXmlDocument(sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument);
					for (Int32 i = 0; i < fenrebexCoreXmlDocument.RecordXmlNodeCount(); i++)
					{
						fenrebexRecordXmlNode = fenrebexCoreXmlDocument.GetRecordXmlNode(i);
						if (fenrebexRecordXmlNode.ValueExists("ID") == true)
						{
							if (fenrebexRecordXmlNode.ValueExists("FENREBEXDeleteRecord") == true && fenrebexRecordXmlNode.GetValueBoolean("FENREBEXDeleteRecord") == true)
							{
								fenrebexCoreXmlDocument3 = new FENREBEXCoreXmlDocument();
								fenrebexCoreXmlDocument3.AppendRecordXmlNode().MergeRecordValues(fenrebexRecordXmlNode);

								DateTime datFENREBEXTransferDataModifiedDate;
								String strFENREBEXLastSyncValue;
								// The import method takes the transaction by ref and returns
								// modified-date and last-sync values through out parameters, which
								// are not used here.
								sqlMobileDBSchemaSVCV10.InsertReplaceDeletePulledExportFENREBEXTransferDataStdFENREBEXXmlFormat(default(global::System.Threading.CancellationToken), ref psqlMobileProSqliteTransactionV10, sqlMobileDBSchemaModelV10, lstMobileDBSchemaColumnModelV10, fenrebexCoreXmlDocument3, out datFENREBEXTransferDataModifiedDate, out strFENREBEXLastSyncValue);
							}
							else
							{
								this.RevertRecordToOriginalValues(psqlMobileProSqliteTransactionV10, "ChecklistItem", fenrebexRecordXmlNode.GetValue("ID"));
							}
							
							if (fenrebexRecordXmlNode.ValueExists("DocumentIndex") == true && fenrebexRecordXmlNode.GetValueInteger("DocumentIndex") != 0)
							{
								foreach (UploadSyncQueueModelV10 sqlAttachmentQueueModelV10 in lstAttachments)
								{
									fenrebexCoreXmlDocument2 = new FENREBEXCoreXmlDocument(sqlAttachmentQueueModelV10.mstrFENREBEXRequestXmlDocument);
									if (fenrebexCoreXmlDocument2.RecordXmlNodeCount() > 0)
									{
										fenrebexRecordXmlNode2 = fenrebexCoreXmlDocument2.GetRecordXmlNode(0);
										// An attachment entry matches when its first node's
										// LinkType is "ChecklistItem", ignoring case, and its
										// LinkValue equals the item's ID exactly.
										if (fenrebexRecordXmlNode2.ValueExists("LinkType") == true &&
											fenrebexRecordXmlNode2.GetValue("LinkType").Equals("ChecklistItem", StringComparison.OrdinalIgnoreCase) == true &&
											fenrebexRecordXmlNode2.ValueExists("LinkValue") == true &&
											fenrebexRecordXmlNode2.GetValue("LinkValue").Equals(fenrebexRecordXmlNode.GetValue("ID")) == true)
										{
											sqlUploadSyncQueueStoreV10.RevertChanges(psqlMobileProSqliteTransactionV10, sqlAttachmentQueueModelV10);
											sqlUploadSyncQueueStoreV10.Delete(psqlMobileProSqliteTransactionV10, sqlAttachmentQueueModelV10.mintRowID);
										}
									}
								}
							}
						}
					}

					sqlUploadSyncQueueStoreV10.Delete(psqlMobileProSqliteTransactionV10, sqlUploadSyncQueueModelV10.mintRowID);
				}
			}
			catch (Exception exc)
			{
				// Failures are rethrown as a plain Exception whose message carries the task ID and
				// the inner message.
				throw new Exception("Failed to revert checklist items for Incident Task " + pstrIncidentTaskID + ". " + exc.Message, exc);
			}
		}

		/// <summary>
		/// Decides whether the stored record differs from the in-memory copy in ways that matter
		/// for saving, and throws instead of returning when the stored record is missing. Only
		/// stored fields not prefixed "MOBILEPRO" that the in-memory record also has are compared.
		/// The result is true when their originals differ, or when the in-memory field is dirty but
		/// the stored one is not. It is also true when the in-memory IsNew is 1 while the stored
		/// IsNew is not. The loop stops at the first difference.
		/// </summary>
		public Boolean SyncedDataHasChanged(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, DynamicTableRecordV10 psqlInMemoryDynamicTableRecordV10, String pstrTableName, String pstrRecordID)
		{
			Boolean blnSyncedDataHasChanged = false;

			DynamicTableRecordV10 psqlMobileDBSchemaModelV10  = this.Fetch(psqlMobileProSqliteConnection, pstrTableName, pstrRecordID);
			if (psqlMobileDBSchemaModelV10 != null)
			{
				foreach(KeyValuePair<String, DynamicTableFieldV10> kvInMemoryDynamicTableFieldV10 in psqlMobileDBSchemaModelV10)
				{
					if (kvInMemoryDynamicTableFieldV10.Key.StartsWith("MOBILEPRO", StringComparison.OrdinalIgnoreCase) == false && psqlInMemoryDynamicTableRecordV10.ContainsKey(kvInMemoryDynamicTableFieldV10.Key) == true)
					{
						// Two null originals count as equal. A null in-memory original with a
						// non-null stored one counts as a change. Otherwise Equals compares the
						// boxed values, so the types must match as well: for example, Int32 1 and
						// Double 1.0 differ.
						if (psqlInMemoryDynamicTableRecordV10[kvInMemoryDynamicTableFieldV10.Key].OriginalValue != null || kvInMemoryDynamicTableFieldV10.Value.OriginalValue != null)
						{
							if (psqlInMemoryDynamicTableRecordV10[kvInMemoryDynamicTableFieldV10.Key].OriginalValue == null && kvInMemoryDynamicTableFieldV10.Value.OriginalValue != null)
							{
								blnSyncedDataHasChanged = true;
								break;
							}
							else if (psqlInMemoryDynamicTableRecordV10[kvInMemoryDynamicTableFieldV10.Key].OriginalValue.Equals(kvInMemoryDynamicTableFieldV10.Value.OriginalValue) == false)
							{
								blnSyncedDataHasChanged = true;
								break;
							}
						}
					}

					if (kvInMemoryDynamicTableFieldV10.Key.StartsWith("MOBILEPRO", StringComparison.OrdinalIgnoreCase) == false && psqlInMemoryDynamicTableRecordV10.ContainsKey(kvInMemoryDynamicTableFieldV10.Key) == true)
					{
						if (psqlInMemoryDynamicTableRecordV10[kvInMemoryDynamicTableFieldV10.Key].IsDirty() == true && kvInMemoryDynamicTableFieldV10.Value.IsDirty() == false)
						{
							blnSyncedDataHasChanged = true;
							break;
						}
					}

					// The key is matched to the uppercase constant with case-sensitive ordinal
					// equality.
					if (kvInMemoryDynamicTableFieldV10.Key.Equals(DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew) == true && psqlInMemoryDynamicTableRecordV10.ContainsKey(DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew) == true)
					{
						if (psqlInMemoryDynamicTableRecordV10[DynamicTableStoreV10.cstrEditableTableFieldName_MobileProIsNew].ValueInt == 1 && kvInMemoryDynamicTableFieldV10.Value.ValueInt != 1)
						{
							blnSyncedDataHasChanged = true;
							break;
						}
					}
				}
			}
			else
			{
				throw new MobileProException("Record was modified by the background sync. Review data and press Save again.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}

			return blnSyncedDataHasChanged;
		}

		/// <summary>
		/// Returns an empty string when the transition form is still valid, and otherwise the
		/// reason text. The stored original of the field is compared with the status the form
		/// opened with, ignoring case under the current culture; a missing field or a null original
		/// passes. Example: initial "Assigned" and stored original "Closed" give "the status has
		/// changed from 'Assigned' to 'Closed' on the server." A missing record yields a message
		/// that includes ErrorLogger's description of the record.
		/// </summary>
		public String TransitionFormStillValid(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, String pstrTableName, String pstrRecordID, String pstrFieldName, String pstrInitialStatus)
		{
			String strErrorDescription = String.Empty;

			DynamicTableRecordV10 psqlMobileDBSchemaModelV10 = this.Fetch(psqlMobileProSqliteConnection, pstrTableName, pstrRecordID);
			if (psqlMobileDBSchemaModelV10 != null)
			{
				if (psqlMobileDBSchemaModelV10.ContainsKey(pstrFieldName) == true &&
					psqlMobileDBSchemaModelV10[pstrFieldName].OriginalValueString != null &&
					psqlMobileDBSchemaModelV10[pstrFieldName].OriginalValueString.Equals(pstrInitialStatus, StringComparison.CurrentCultureIgnoreCase) == false)
				{
					strErrorDescription = "the status has changed from '" + pstrInitialStatus + "' to '" + psqlMobileDBSchemaModelV10[pstrFieldName].OriginalValueString + "' on the server.";
				}
			}
			else
			{
				strErrorDescription = "the record does not exist. " + ErrorLogger.GetRecordDescription(pstrTableName, pstrRecordID, psqlMobileProSqliteConnection);
			}

			return strErrorDescription;
		}

		/// <summary>
		/// True when the stored Status original differs from the in-memory Status unmodified value,
		/// compared as strings with ordinal, case-sensitive equality. A missing record, a Status
		/// field absent from either record, or a null stored original gives false.
		/// </summary>
		public Boolean CurrentStatusChangeIsInvalid(MobileProSqliteConnectionV10 psqlMobileProSqliteConnection, DynamicTableRecordV10 psqlInMemoryDynamicTableRecordV10, String pstrTableName, String pstrRecordID)
		{
			Boolean blnInvalid = false;

			DynamicTableRecordV10 psqlMobileDBSchemaModelV10 = this.Fetch(psqlMobileProSqliteConnection, pstrTableName, pstrRecordID);
			if (psqlMobileDBSchemaModelV10 != null)
			{
				if (psqlMobileDBSchemaModelV10.ContainsKey("Status") == true && psqlInMemoryDynamicTableRecordV10.ContainsKey("Status") == true)
				{
					if (psqlMobileDBSchemaModelV10["Status"].OriginalValue != null)
					{
						blnInvalid = psqlMobileDBSchemaModelV10["Status"].OriginalValueString != psqlInMemoryDynamicTableRecordV10["Status"].UnmodifiedValueString;
					}
				}
			}

			return blnInvalid;
		}

		#endregion
	}
}
