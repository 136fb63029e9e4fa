/*
 * Reads, writes and filters rows of the SQLite MobileDBSchema table at schema version 21, which
 * adds the IsReferenced, IsRequired and IsActive flags to the columns handled by
 * MobileDBSchemaStoreV15. Reads select a fixed column list and map each row into a
 * MobileDBSchemaModelV21. The base mapping fills the inherited fields and this class then reads
 * the three new flags by position. Writes build a positional parameter list in the same column
 * order and run INSERT OR REPLACE inside a caller's transaction. Lookup, transactional and
 * sync-status queries only consider rows flagged active and either referenced or required, and
 * helper routines drop views or tables together with their schema rows.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
	internal class MobileDBSchemaStoreV21 : MobileDBSchemaStoreV15
    {
        /// <summary>
        /// Projection for all 52 columns, with positions 0 to 51 in this order; the three flags
        /// last occupy positions 49 to 51, which FieldListIndexV21 relies on.
        /// </summary>
        protected const string cstrSQLITESELECTRECORDCOLUMNSV21 = " Application, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,\r\n " +
		"           IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, \r\n " +
		"           IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, \r\n " +
		"           FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, \r\n " +
		"           LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, \r\n " +
		"           SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, \r\n " +
		"           InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList " +
        ", SQLiteRecordDeleteStatement " +
        ", ExportHistoryFENREBEXTransferName, HistoryLastSyncDate, HistoryLastSyncID " +
		", IsReferenced, IsRequired, IsActive ";

        /// <summary>
        /// Named placeholders in exactly the column order of the insert statement, so a parameter
        /// list built in that order lines up column for column.
        /// </summary>
        protected const string cstrSQLITEINSERTORREPLACERECORDPARAMSV21 = " @Application, @DependencyOrder, @Entity, @ExportFENREBEXTransferName, @IDFieldDataType,\r\n " +
		"           @IDFieldName, @ImportFENREBEXTransferName, @IsEditableTable, @IsLookupTable, @IsMetadataTable, \r\n " +
        "           @IsDifferentialSyncComplete, @DifferentialSyncFromDate, @DifferentialSyncUpToDate, @IsFullSyncComplete, @LastFullSyncID, @LastFullSyncDate, @FullSyncFromDate, \r\n " +
        "           @FullSyncUpToDate, @LastSyncID, @LastSyncDate, @IsInitialSyncComplete, @InitialSyncFromDate, @InitialSyncUpToDate, @IsInitialExtendedSyncComplete, \r\n " +
        "           @LastInitialExtendedSyncID, @LastInitialExtendedSyncDate, @InitialExtendedSyncFromDate, @InitialExtendedSyncUpToDate, @ModifyDate, @Name, \r\n " +
        "           @SQLStatement, @SQLTableName, @Type, @SQLMobileDBSchemaTableName, @MenuEntryId, @MenuEntrySQLiteRecordCountQuery, @InitialSyncParentIDsList, @FullSyncParentIDsList, @DifferentialSyncParentIDsList, @InitialExtendedSyncParentIDsList, @DefaultFormName, \r\n " +
        "           @IsChildFullSyncComplete, @LastChildFullSyncID, @LastChildFullSyncDate, @ChildFullSyncParentIDsList " +
        ", @SQLiteRecordDeleteStatement " +
        ", @ExportHistoryFENREBEXTransferName, @HistoryLastSyncDate, @HistoryLastSyncID " +
		", @IsReferenced, @IsRequired, @IsActive ";

		/// <summary>
		/// Full SELECT over the same 52 columns; callers append their own WHERE or ORDER BY text
		/// directly after the table name.
		/// </summary>
		private const string cstrSQLITESELECTRECORDV21 = "SELECT " +
		" Application, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,\r\n " +
		"           IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, \r\n " +
		"           IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, \r\n " +
		"           FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, \r\n " +
		"           LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, \r\n " +
		"           SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, \r\n " +
		"           InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList " +
		", SQLiteRecordDeleteStatement " +
		", ExportHistoryFENREBEXTransferName, HistoryLastSyncDate, HistoryLastSyncID " +", IsReferenced, IsRequired, IsActive " +" FROM MobileDBSchema";

		/// <summary>
		/// Upserts a whole row, so every column, including the three V21 flags, must be supplied on
		/// each call.
		/// </summary>
		private const string cstrSQLITEINSERTORREPLACERECORDV21 = "INSERT OR REPLACE INTO MobileDBSchema ( Application, DependencyOrder, Entity, ExportFENREBEXTransferName, IDFieldDataType,\r\n " +
		"           IDFieldName, ImportFENREBEXTransferName, IsEditableTable, IsLookupTable, IsMetadataTable, \r\n " +
		"           IsDifferentialSyncComplete, DifferentialSyncFromDate, DifferentialSyncUpToDate, IsFullSyncComplete, LastFullSyncID, LastFullSyncDate, FullSyncFromDate, \r\n " +
		"           FullSyncUpToDate, LastSyncID, LastSyncDate, IsInitialSyncComplete, InitialSyncFromDate, InitialSyncUpToDate, IsInitialExtendedSyncComplete, \r\n " +
		"           LastInitialExtendedSyncID, LastInitialExtendedSyncDate, InitialExtendedSyncFromDate, InitialExtendedSyncUpToDate, ModifyDate, Name, \r\n " +
		"           SQLStatement, SQLTableName, Type, SQLMobileDBSchemaTableName, MenuEntryId, MenuEntrySQLiteRecordCountQuery, InitialSyncParentIDsList, FullSyncParentIDsList, DifferentialSyncParentIDsList, \r\n " +
		"           InitialExtendedSyncParentIDsList, DefaultFormName, IsChildFullSyncComplete, LastChildFullSyncID, LastChildFullSyncDate, ChildFullSyncParentIDsList " +
		", SQLiteRecordDeleteStatement " +
		", ExportHistoryFENREBEXTransferName, HistoryLastSyncDate, HistoryLastSyncID " +
		", IsReferenced, IsRequired, IsActive " +
		") VALUES ("+ cstrSQLITEINSERTORREPLACERECORDPARAMSV21 + ");";

        /// <summary>
        /// Migration script that adds each flag with a default of 0 and then sets it to 1 on every
        /// row already present. Existing rows therefore stay visible to the filtered queries below,
        /// while a later insert that omits a flag gets 0.
        /// </summary>
        public static string cstrSQLITEALTERTABLE_MOBILEVERSIONTWENTYONE = "ALTER TABLE MobileDBSchema ADD IsReferenced INTEGER NOT NULL DEFAULT (0);\r\n" +
            "UPDATE MobileDBSchema set IsReferenced = 1;\r\n" +
            "ALTER TABLE MobileDBSchema ADD IsRequired INTEGER NOT NULL DEFAULT (0);\r\n" +
            "UPDATE MobileDBSchema set IsRequired = 1;\r\n" +
            "ALTER TABLE MobileDBSchema ADD IsActive INTEGER NOT NULL DEFAULT (0);\r\n" +
            "UPDATE MobileDBSchema set IsActive = 1;";


        /// <summary>
        /// Binds this store to the MobileDBSchema table with the V21 select and upsert statements.
        /// </summary>
        public MobileDBSchemaStoreV21() : base("MobileDBSchema", cstrSQLITESELECTRECORDV21, cstrSQLITEINSERTORREPLACERECORDV21)
        {

        }

        /// <summary>
        /// Lets a derived store supply its own table name and statements while reusing the V21
        /// mapping and queries.
        /// </summary>
        public MobileDBSchemaStoreV21(string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base(pstrSqliteTableName, pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord)
		{

		}


		/// <summary>
		/// Caller must pass a MobileDBSchemaModelV21 and a reader positioned on a row produced by
		/// the V21 select, since the flags are read by fixed column index.
		/// </summary>
		public override void InitializeSqlMobileDBSchemaModel(MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, SqliteDataReader psqlSqliteDataReader)
		{
            // The cast sits outside the try, so a model of the wrong type fails with an
            // InvalidCastException rather than a MobileProException.
            MobileDBSchemaModelV21 sqlMobileDBSchemaModelV21 = (MobileDBSchemaModelV21)psqlMobileDBSchemaModelV10;
            base.InitializeSqlMobileDBSchemaModel(psqlMobileDBSchemaModelV10, psqlSqliteDataReader);

            // Records which flag is being read, so an error message can name the column that
            // failed.
            FieldListIndexV21? enmFieldListIndexV21 = null;
            try {
				// The enum value is assigned inside the index expression before GetBoolean runs,
				// so a failing read leaves enmFieldListIndexV21 pointing at that column, for
				// example IsRequired at index 50.
				sqlMobileDBSchemaModelV21.mblnIsReferenced = psqlSqliteDataReader.GetBoolean((int)(enmFieldListIndexV21 = FieldListIndexV21.IsReferenced));
				sqlMobileDBSchemaModelV21.mblnIsRequired = psqlSqliteDataReader.GetBoolean((int)(enmFieldListIndexV21 = FieldListIndexV21.IsRequired));
				sqlMobileDBSchemaModelV21.mblnIsActive = psqlSqliteDataReader.GetBoolean((int)(enmFieldListIndexV21 = FieldListIndexV21.IsActive));

			}
			catch (global::System.Exception ex) {
				// Wraps any read failure with the schema name, the row Name and the failing column
				// name (or an empty string when none was set) while keeping the original exception
				// as inner exception.
				throw new MobileProException(FormatFetchDataExceptionMessage(sqlMobileDBSchemaModelV21?.UserFriendyMobileDBSchemaName, sqlMobileDBSchemaModelV21?.mstrName, enmFieldListIndexV21.HasValue? enmFieldListIndexV21.ToString():string.Empty, ex), ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}
		}

        /// <summary>
        /// Casts to the V21 model and delegates; a model of an older version causes an
        /// InvalidCastException.
        /// </summary>
        public override int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
		{
			return InsertOrReplaceV21(psqlFPSqliteTransactionV10, (MobileDBSchemaModelV21)psqlMobileDBSchemaModelV10);
		}


		/// <summary>
		/// Builds the parameter list by appending the three flags after everything the V15 list
		/// adds, matching the last three placeholders of the V21 insert.
		/// </summary>
		protected void IntializeInsertOrReplaceParametersListV21(MobileDBSchemaModelV21 psqlMobileDBSchemaModelV21, List<object> lstInsertOrReplaceParameters)
		{
            IntializeInsertOrReplaceParametersListV15(psqlMobileDBSchemaModelV21, lstInsertOrReplaceParameters);

            lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV21.mblnIsReferenced);
			lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV21.mblnIsRequired);
			lstInsertOrReplaceParameters.Add(psqlMobileDBSchemaModelV21.mblnIsActive);
		}

		/// <summary>
		/// Returns whatever the transaction's Execute reports for the upsert built from
		/// SQLInsertOrReplaceRecord.
		/// </summary>
		private int InsertOrReplaceV21(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MobileDBSchemaModelV21 psqlMobileDBSchemaModelV21)
		{
			List<object> lstInsertOrReplaceParameters = new List<object>();
			IntializeInsertOrReplaceParametersListV21(psqlMobileDBSchemaModelV21, lstInsertOrReplaceParameters);

			return psqlFPSqliteTransactionV10.Execute(SQLInsertOrReplaceRecord, lstInsertOrReplaceParameters);
        }

        /// <summary>
        /// Returns lookup tables that have an export transfer name, are referenced or required, and
        /// are active. No ORDER BY is given, so the row order is whatever SQLite yields.
        /// </summary>
        public override List<MobileDBSchemaModelV10> FetchAllLookupTables(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            List<MobileDBSchemaModelV10> lstMobileDBSchemaModel = new List<MobileDBSchemaModelV10>();
            MobileDBSchemaModelV21 sqlMobileDBSchemaModelV21;
			// A NULL ExportFENREBEXTransferName also fails the <> comparison in SQL, so such rows
			// are excluded along with empty ones.
			string cstrSQLMOBILEDBSCHEMAWHERELOOKUPTABLES = " WHERE " + 
                "IsLookupTable=1" +
                " AND ExportFENREBEXTransferName <> ''" +
				" and (IsReferenced = 1 or IsRequired = 1)" +
				" AND IsActive = 1";

			using SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + cstrSQLMOBILEDBSCHEMAWHERELOOKUPTABLES);

			// Each row gets a fresh versioned model, so no model instance is shared between list
			// entries.
			while (sqlSqliteDataReader.Read())
			{
				sqlMobileDBSchemaModelV21 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV21>();

                InitializeSqlMobileDBSchemaModel(sqlMobileDBSchemaModelV21, sqlSqliteDataReader);
				lstMobileDBSchemaModel.Add(sqlMobileDBSchemaModelV21);
            }

			return lstMobileDBSchemaModel;
        }

        /// <summary>
        /// Returns eligible non-lookup, non-metadata tables sorted by DependencyOrder ascending, so
        /// callers processing the list in order handle lower DependencyOrder values first.
        /// </summary>
        public override List<MobileDBSchemaModelV10> FetchAllTransactionalTables(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            List<MobileDBSchemaModelV10> lstMobileDBSchemaModel = new List<MobileDBSchemaModelV10>();
            MobileDBSchemaModelV21 sqlMobileDBSchemaModelV21;
            string cstrSQLMOBILEDBSCHEMAWHERETRANSACTIONALTABLES = " WHERE " + "IsLookupTable = 0" +
                " AND IsMetadataTable = 0" +
                " AND ExportFENREBEXTransferName <> ''" +
				" AND (IsReferenced = 1 or IsRequired = 1)" +
				" AND IsActive = 1" +
                " ORDER BY DependencyOrder ASC";

            using SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + cstrSQLMOBILEDBSCHEMAWHERETRANSACTIONALTABLES);

            // The reader is disposed when the method returns, after all rows have been
            // materialized into the list.
            while (sqlSqliteDataReader.Read())
            {
                sqlMobileDBSchemaModelV21 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaModelV21>();

                InitializeSqlMobileDBSchemaModel(sqlMobileDBSchemaModelV21, sqlSqliteDataReader);
                lstMobileDBSchemaModel.Add(sqlMobileDBSchemaModelV21);
            }

            return lstMobileDBSchemaModel;
        }

		/// <summary>
		/// True when at least one eligible transactional table still has
		/// IsInitialExtendedSyncComplete = 0. With no eligible rows the count is 0 and the result
		/// is false.
		/// </summary>
		public override bool FetchInitialExtendedSyncRequired(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
		{
            string cstrSQLMOBILEDBSCHEMAWHEREINITIALEXTENDEDSYNCREQUIRED = "SELECT COUNT(*) FROM MobileDBSchema" +
                " WHERE IsInitialExtendedSyncComplete = 0" +
                " AND IsLookupTable = 0" +
                " AND IsMetadataTable = 0" +
                " AND ExportFENREBEXTransferName <> ''" +
				" AND (IsReferenced = 1 or IsRequired = 1)" +
				" AND IsActive = 1";

            return psqlMobileProSqliteConnectionV10.ExecuteScalar<long>(cstrSQLMOBILEDBSCHEMAWHEREINITIALEXTENDEDSYNCREQUIRED) > 0;
		}

        /// <summary>
        /// Returns false when the MobileDBSchema table does not exist yet. Otherwise returns true
        /// only when no eligible transactional row still has IsInitialSyncComplete = 0, which
        /// includes the case of zero eligible rows.
        /// </summary>
        public override bool IsInitialTransactionalTableSyncComplete(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            bool blnIsInitialTransactionalTableSyncComplete = false;

            // Checks sqlite_master first so the count query below is never run against a database
            // that lacks the table.
            if (psqlFPSqliteConnectionV10.ExecuteScalar<long>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'MobileDBSchema';") > 0)
            {
                string cstrSQLMOBILEDBSCHEMAWHEREINITIALTRANSACTIONALTABLESYNCINCOMPLETE = "SELECT COUNT(*) FROM MobileDBSchema" +
                   " WHERE IsInitialSyncComplete = 0" +
                   " AND IsLookupTable = 0" +
                   " AND IsMetadataTable = 0" +
                   " AND ExportFENREBEXTransferName <> ''" +
					" AND (IsReferenced = 1 or IsRequired = 1)" +
					" AND IsActive = 1";

                blnIsInitialTransactionalTableSyncComplete = psqlFPSqliteConnectionV10.ExecuteScalar<long>(cstrSQLMOBILEDBSCHEMAWHEREINITIALTRANSACTIONALTABLESYNCINCOMPLETE) == 0;
            }
            return blnIsInitialTransactionalTableSyncComplete;
        }

		/// <summary>
		/// Finds view rows whose Entity has no TABLE row that is referenced or required, then drops
		/// each view and deletes its schema row. The IsActive flag of the table row is not
		/// considered here.
		/// </summary>
		public override void DropInvalidSQLiteViews(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
		{
			SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
			List<string> lstViewNames = new List<string>();

			// One view name is excluded by name from the removal even when its entity has no
			// qualifying table.
			using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteTransactionV10.ExecuteDataReader(
				"SELECT Name FROM MobileDBSchema m where m.Type = 'VIEW' and not exists\r\n" +
				"(select 1 from MobileDBSchema m1 where m1.Type = 'TABLE' and m1.Entity = m.Entity and (m1.IsReferenced = 1 or m1.IsRequired = 1))\r\n" +
				"and m.Name <> 'v_ExpenseItems';"))
			{
				while (sqlSqliteDataReader.Read())
				{
					// Names are collected first so the drop and delete statements run only after
					// this reader over MobileDBSchema has been disposed.
					lstViewNames.Add(Convert.ToString(sqlSqliteDataReader[0]));
				}
			}

			foreach (var viewName in lstViewNames)
			{
				// Drops the SQLite view and then removes its MobileDBSchema row by Name, both
				// within the caller's transaction.
				sqlSqliteSchemaUtilV10.DropView(psqlMobileProSqliteTransactionV10, viewName);
				psqlMobileProSqliteTransactionV10.Execute("DELETE FROM MobileDBSchema WHERE Name = @Name", new object[] { viewName });
			}
		}


		/// <summary>
		/// Removes every view and table recorded for the two entities passed as parameters, plus
		/// their schema rows. Any failure is rethrown as a MobileProException with a fixed message.
		/// </summary>
		public static void RemoveIncidentItemAndProjectItemMobileDBSchemaRecords(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
		{
			var lstNameAndTypes = new List<Tuple<string,string>>();

			try
			{
				// ORDER BY Type desc sorts 'VIEW' before 'TABLE', so views are dropped before the
				// tables they may select from.
				using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteTransactionV10.ExecuteDataReader(
					"select Name,Type from MobileDBSchema where (Entity = @IncidentItemEntity or Entity = @ProjectItemEntity) ORDER BY Type desc", 
					new object[] {"Incident Items", "Project Items"}))
				{
					// Pairs are buffered before any drop so that no statement modifies
					// MobileDBSchema while this reader is open.
					while (sqlSqliteDataReader.Read())
					{
						lstNameAndTypes.Add(Tuple.Create(sqlSqliteDataReader.GetString(0), sqlSqliteDataReader.GetString(1)));
					}
				}

				foreach (var nameAndType in lstNameAndTypes)
				{
					RemoveMobileDBSchemaRecordAndDropTableOrViews(psqlMobileProSqliteTransactionV10, nameAndType);
				}
			}
			catch (global::System.Exception ex)
			{
				throw new MobileProException("Failed to remove IncidentItem and ProjectItem Mobile DB Schema records.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}
		}

		/// <summary>
		/// Item1 is the object name and Item2 its type. Only VIEW and TABLE are handled, compared
		/// without regard to case; a row of any other type is left untouched.
		/// </summary>
		private static void RemoveMobileDBSchemaRecordAndDropTableOrViews(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, Tuple<string, string> ptplMobileDBSchemaNameAndType)
		{
			SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();

            // A view is dropped with DropView and its schema row is then deleted by Name.
            if (ptplMobileDBSchemaNameAndType.Item2.Equals(MobileDBSchemaType.VIEW.ToString(), global::System.StringComparison.OrdinalIgnoreCase))
            {
				sqlSqliteSchemaUtilV10.DropView(psqlMobileProSqliteTransactionV10, ptplMobileDBSchemaNameAndType.Item1);
				psqlMobileProSqliteTransactionV10.Execute("DELETE FROM MobileDBSchema WHERE Name = @Name", new object[] { ptplMobileDBSchemaNameAndType.Item1 });
            }
            else if (ptplMobileDBSchemaNameAndType.Item2.Equals(MobileDBSchemaType.TABLE.ToString(), global::System.StringComparison.OrdinalIgnoreCase))
            {
				// A table is dropped with DropTable, followed by the same schema row delete.
				sqlSqliteSchemaUtilV10.DropTable(psqlMobileProSqliteTransactionV10, ptplMobileDBSchemaNameAndType.Item1);
				psqlMobileProSqliteTransactionV10.Execute("DELETE FROM MobileDBSchema WHERE Name = @Name", new object[] { ptplMobileDBSchemaNameAndType.Item1 });
			}
		}


        /// <summary>
        /// Zero-based reader column positions of the V21 flags; V15's columns occupy 0 to 48, so
        /// these must change if the select list changes.
        /// </summary>
        protected enum FieldListIndexV21
        {
			IsReferenced = 49,
			IsRequired = 50,
			IsActive = 51
		}


	}
}
