/*
 * Reads the MobileDBSchemaHierarchy table, each of whose rows links a parent schema name to a
 * child schema name. The constructor gives the table name, select and INSERT OR REPLACE statements
 * to StaticSqliteStoreV10. Fetch returns one row by ID.
 * FetchTransactionTableParentDependenciesList reads all rows and groups them by child, producing
 * arrays whose first element is a child name and whose remaining elements are its parents. Both
 * fetches turn rows into models through FetchModelFromDataReader, which reads by the
 * FieldListIndex ordinals and wraps any failure in MobileProException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;

namespace Ralrivel.MobilePro.Data.System.MobileDBSchemaHierarchy
{
	/// <summary>
	/// For managing MobileDBSchemaHierarchy data
	/// </summary>
	internal class MobileDBSchemaHierarchyStoreV10 : StaticSqliteStoreV10
	{
        #region Construction
        /// <summary>
        /// Public, so other code can refer to the table by the same name the base is given.
        /// </summary>
        public const string cstrTABLENAME = "MobileDBSchemaHierarchy";

		/// <summary>
		/// The column order here fixes the FieldListIndex ordinals that FetchModelFromDataReader
		/// reads.
		/// </summary>
		private const string cstrSQLSelectRecord =
		    "SELECT ID, ParentMobileDBSchemaName, ChildMobileDBSchemaName, CreateDate, ModifyDate FROM MobileDBSchemaHierarchy";

	    /// <summary>
	    /// INSERT OR REPLACE removes any existing row that conflicts on a unique or primary key and
	    /// writes the new one. Saving a row twice therefore leaves one row, not two.
	    /// </summary>
	    private const string cstrSQLInsertOrReplaceRecord =
	        "INSERT OR REPLACE INTO MobileDBSchemaHierarchy ( ID, ParentMobileDBSchemaName, ChildMobileDBSchemaName, CreateDate, ModifyDate ) \r\n" +
	        "            VALUES ( @ID, @ParentMobileDBSchemaName, @ChildMobileDBSchemaName, @CreateDate, @ModifyDate);";

        public MobileDBSchemaHierarchyStoreV10()
          : base(cstrTABLENAME, cstrSQLSelectRecord, cstrSQLInsertOrReplaceRecord)
        {
        }
        #endregion

        #region Public Fetch Functions
        /// <summary>
        /// Returns a new <code>MobileDBSchemaHierarchyModelV10</code> retrieved from the MobileProSqliteConnection.
        /// </summary>
        /// <param name="pstrID">String denoting the record to be retrieved from the database.</param>
        public MobileDBSchemaHierarchyModelV10 Fetch(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrID)
        {
            // Stays null when no row has the requested ID.
            MobileDBSchemaHierarchyModelV10 sqlMobileDBSchemaHierarchyModelV10 = null;

            // Repeats the column list of cstrSQLSelectRecord with a filter, so the same ordinals
            // apply. pstrID supplies the @ID value.
            using (SqliteDataReader sqlSqliteDataReader =
                psqlMobileProSqliteConnectionV10.ExecuteDataReader(
                    "SELECT ID, ParentMobileDBSchemaName, ChildMobileDBSchemaName, CreateDate, ModifyDate FROM MobileDBSchemaHierarchy where ID = @ID", pstrID))
            {
                // Only the first matching row is read.
                if (sqlSqliteDataReader.Read())
                {
                    sqlMobileDBSchemaHierarchyModelV10 = FetchModelFromDataReader(sqlSqliteDataReader);
                }
            }
            // Callers must handle a null result for an unknown ID.
            return sqlMobileDBSchemaHierarchyModelV10;
        }

        /// <summary>
        /// Returns one array per distinct child, where element 0 is the child and the rest are its
        /// distinct parents.
        /// </summary>
        public string[][] FetchTransactionTableParentDependenciesList(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // All rows are loaded into memory before grouping, so the reader is closed before the
            // merge begins.
            List<MobileDBSchemaHierarchyModelV10> sqlListMobileDBSchemaHierarchyModelV10 = new List<MobileDBSchemaHierarchyModelV10>();
            List<List<string>> fplParentChildDependencyRecords = new List<List<string>>();
            List<string> fplParentChildDependencyRecord;
            string[][] fptstrParentChildDependencyRecord = null;

            // Both the read and the merge sit inside this try, so a failure in either surfaces as
            // the same wrapped exception.
            try
            {
                using (SqliteDataReader sqlSqliteDataReader =
                    psqlMobileProSqliteConnectionV10.ExecuteDataReader(
                        cstrSQLSelectRecord))
                {
                    while (sqlSqliteDataReader.Read())
                    {
                        sqlListMobileDBSchemaHierarchyModelV10.Add(FetchModelFromDataReader(sqlSqliteDataReader));
                    }
                }

                // This process will combine parents of child tables into a single parent dependency record. E.g. Workflow and WorkflowTask into a single record, 
                // [WorkflowTask, Workflow] is going to get merged with a record like [WorkflowTask, WorkflowToolPart]
                foreach (MobileDBSchemaHierarchyModelV10 sqlMobileDBSchemaHierarchyModelV10 in sqlListMobileDBSchemaHierarchyModelV10)
                {
                    // A linear search that matches element 0 against the child name, ignoring case
                    // under the current culture. Rows are grouped in the order the reader returns
                    // them.
                    fplParentChildDependencyRecord = fplParentChildDependencyRecords.Find(
                            delegate (List<string> lstParentChildDependencyRecord)
                            {
                                // Every record is created with at least two entries, so the Count
                                // check never fails for records built here.
                                return lstParentChildDependencyRecord .Count > 0 && lstParentChildDependencyRecord[0].Equals(
                                         sqlMobileDBSchemaHierarchyModelV10.mstrChildMobileDBSchemaName, StringComparison.CurrentCultureIgnoreCase);
                            }
                       );

                    // If no matching result, add a new parent-list
                    // If there is a matching result, add a new parent, if it doesn't exist
                    if (fplParentChildDependencyRecord == null)
                    {
                        // First row seen for this child. For example, parent Workflow with child
                        // WorkflowTask starts the record [WorkflowTask, Workflow].
                        fplParentChildDependencyRecord = new List<string>();
                        fplParentChildDependencyRecord.Add(sqlMobileDBSchemaHierarchyModelV10.mstrChildMobileDBSchemaName);
                        fplParentChildDependencyRecord.Add(sqlMobileDBSchemaHierarchyModelV10.mstrParentMobileDBSchemaName);

                        fplParentChildDependencyRecords.Add(fplParentChildDependencyRecord);
                    }
                    else if (!fplParentChildDependencyRecord.Contains(sqlMobileDBSchemaHierarchyModelV10.mstrParentMobileDBSchemaName))
                    {
                        // Contains compares with case sensitivity, unlike the child lookup. Rows
                        // (Workflow, WorkflowTask), (WorkflowToolPart, WorkflowTask) and
                        // (Workflow, WorkflowTask) give [WorkflowTask, Workflow,
                        // WorkflowToolPart], but a parent written as "workflow" would be added as
                        // a separate entry.
                        fplParentChildDependencyRecord.Add(sqlMobileDBSchemaHierarchyModelV10.mstrParentMobileDBSchemaName);
                    }
                }
                // An empty table gives a zero-length array rather than null.
                fptstrParentChildDependencyRecord = new string[fplParentChildDependencyRecords.Count][];
                for (int intParentChildDependencyIndex = 0; intParentChildDependencyIndex < fplParentChildDependencyRecords.Count; intParentChildDependencyIndex++)
                {
                    // ToArray copies each list into a new array, so the working lists are not
                    // exposed to callers.
                    fptstrParentChildDependencyRecord[intParentChildDependencyIndex] = fplParentChildDependencyRecords[intParentChildDependencyIndex] .ToArray();
                }

            }
            catch (Exception sqlException)
            {
                // Uses a fixed message plus the inner message. Row-level failures from
                // FetchModelFromDataReader are wrapped a second time.
                throw new MobileProException(
                    "Failed to build Transactional Parent Dependency list.",
                    sqlException.Message,
                    sqlException,
                    StatusMessageType.Generic,
                    MobileProExceptionDisplayType.DEFAULT);
            }
            // Reached only when the try completes, so the returned array is never null.
            return fptstrParentChildDependencyRecord;
        }
        #endregion

        #region Protected Fetch Functions
        /// <summary>
        /// Expects the reader to be on a row whose columns follow cstrSQLSelectRecord's order.
        /// </summary>
        public MobileDBSchemaHierarchyModelV10 FetchModelFromDataReader(SqliteDataReader psqlSqliteDataReader)
        {
            MobileDBSchemaHierarchyModelV10 sqlMobileDBSchemaHierarchyModelV10 = null;
            // Tracks the column being read so that the error message can name it.
            FieldListIndex? enmFieldListIndex = null;

            try
            {
                // The model is created through MobileProVersionFactory instead of with new.
                sqlMobileDBSchemaHierarchyModelV10 = MobileProVersionFactory .CreateVersionedObject<MobileDBSchemaHierarchyModelV10>();

                sqlMobileDBSchemaHierarchyModelV10.mstrID = psqlSqliteDataReader .GetString((int)(enmFieldListIndex = FieldListIndex.ID).Value);
                sqlMobileDBSchemaHierarchyModelV10.mstrParentMobileDBSchemaName = psqlSqliteDataReader .GetString((int)(enmFieldListIndex = FieldListIndex.ParentMobileDBSchemaName).Value);
                sqlMobileDBSchemaHierarchyModelV10.mstrChildMobileDBSchemaName = psqlSqliteDataReader .GetString((int)(enmFieldListIndex = FieldListIndex.ChildMobileDBSchemaName).Value);
                // The dates are stored in SQLite and converted by GetDateTime. A value that cannot
                // be converted throws, and the exception is caught below.
                sqlMobileDBSchemaHierarchyModelV10.mdatCreateDate = psqlSqliteDataReader .GetDateTime((int)(enmFieldListIndex = FieldListIndex.CreateDate).Value);
                sqlMobileDBSchemaHierarchyModelV10.mdatModifyDate = psqlSqliteDataReader .GetDateTime((int)(enmFieldListIndex = FieldListIndex.ModifyDate).Value);

            }
            catch (Exception sqlException)
            {
                // Reports the parent name and ID read so far. A failure at CreateDate has both
                // values filled and names the field "CreateDate", while a failure at ID leaves
                // both null.
                throw new MobileProException(
                    FormatFetchDataExceptionMessage(sqlMobileDBSchemaHierarchyModelV10?.mstrParentMobileDBSchemaName, 
                                                                                              sqlMobileDBSchemaHierarchyModelV10?.mstrID,
                                                                                              enmFieldListIndex.HasValue ? enmFieldListIndex.ToString() : null, 
                                                                                              sqlException),
                    sqlException,
                    StatusMessageType.Generic,
                    MobileProExceptionDisplayType.DEFAULT);
            }

            return sqlMobileDBSchemaHierarchyModelV10;
        }

        /// <summary>
        /// Zero-based reader ordinals matching the select column order.
        /// </summary>
        private enum FieldListIndex
        {
            ID = 0,
            ParentMobileDBSchemaName = 1,
            ChildMobileDBSchemaName = 2,
            CreateDate = 3,
            ModifyDate = 4
        }
        #endregion Protected Fetch Functions
    }
}
