/*
 * Stores and reads rows of the DeletedRecordLog SQLite table, one row for each record deleted from
 * another table, keyed by that table's name and the record's ID as text. The base store receives
 * the table name and the select and insert-or-replace statements. FetchAll appends a caller's
 * where clause to the select and maps each row by FieldListIndex into a DeletedRecordLogModelV23,
 * and Fetch narrows that to one table and ID. InsertIfRecordExists is the entry point for logging:
 * it looks up a description of the record, skips the insert when none is found or the pair is
 * already logged, and otherwise writes through InsertOrReplace. The deletion type is written as
 * its enum name and parsed back on read.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.Data.DeletedRecordLog
{
    ///<summary>
    ///
    /// <para>Class:  DeletedRecordLogStoreV23</para>
    ///
    /// <para>Description:  Data Store for the DeletedRecordLog Table</para>
    ///
    ///</summary>
    internal class DeletedRecordLogStoreV23 : StaticSqliteStoreV10
    {
        /// <summary>
        /// Table Name for this Store
        /// </summary>
        public const String cstrTABLENAME = "DeletedRecordLog";

        /// <summary>
        /// INITIALIZE TABLE SCHEMA
        /// </summary>
        public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONTWENTYTHREE =
                    @"CREATE TABLE DeletedRecordLog (
                ID                          INTEGER PRIMARY KEY,
                CreateDate                  STRING  COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                DeletedRecordID             STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                RecordDescription           STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                RecordDeletionType          STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                DeletedTable                STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                DeletedEntity               STRING  COLLATE NOCASE NOT NULL DEFAULT ('')
            );";

        /// <summary>
        /// SELECT STATEMENT FIELD LIST
        /// </summary>
        private const String cstrSQLSelectRecord = @"SELECT ID, CreateDate, DeletedRecordID, RecordDescription, RecordDeletionType, DeletedTable, DeletedEntity FROM DeletedRecordLog";

        /// <summary>
        /// SQL INSERT OR REPLACE STATEMENT
        /// </summary>
        private const String cstrSQLInsertOrReplaceRecord =
            @"INSERT OR REPLACE INTO DeletedRecordLog 
            (ID, CreateDate, DeletedRecordID, RecordDescription, RecordDeletionType, DeletedTable, DeletedEntity) 
            VALUES  (@ID, @CreateDate, @DeletedRecordID, @RecordDescription, @RecordDeletionType, @DeletedTable, @DeletedEntity);";

        /// <summary>
        /// Column positions within the SELECT statement field list
        /// </summary>
        private enum FieldListIndex : int
        {
            /// <summary>
            /// Each value is the zero-based column position in cstrSQLSelectRecord, so the two must
            /// change together; a column added to the select needs a matching member here and a
            /// matching read in FetchAll.
            /// </summary>
            ID = 0,
            CreateDate = 1,
            DeletedRecordID = 2,
            RecordDescription = 3,
            RecordDeletionType = 4,
            DeletedTable = 5,
            DeletedEntity = 6,
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DeletedRecordLogStoreV23() : 
                        
            base(   
                    cstrTABLENAME,
                    cstrSQLSelectRecord,
                    cstrSQLInsertOrReplaceRecord
            )
        {
        }


        /// <summary>
        /// Fetch a Single 'DeletedRecordLogModelV23' Model from 'DeletedRecordLog' Table by 'DeletedTable' and 'DeletedRecordID'
        /// </summary>
        /// <param name="psqlFPSqliteConnectionV10">FPSqliteConnectionV10</param>
        /// <param name="pstrMobileDBSchemaTableName">MobileDBSchemaTableName</param>
        /// <param name="pobjDeletedRecordID">DeletedRecord ID</param>
        /// <returns>DeletedRecordLogModelV23</returns>
        public DeletedRecordLogModelV23 Fetch(
                                                MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, 
                                                String pstrMobileDBSchemaTableName, 
                                                Object pobjDeletedRecordID
                                            )
        {
            // Parameter values are passed in the order their placeholders appear here: the table
            // name for @DeletedTable, then the record ID for @DeletedRecordID.
            String strWhereClauseAndOrderByQueryString = "where DeletedTable = @DeletedTable AND DeletedRecordID = @DeletedRecordID";
            List<DeletedRecordLogModelV23> carrpsqlDeletedRecordLogModelV23 = this.FetchAll(psqlFPSqliteConnectionV10, strWhereClauseAndOrderByQueryString, pstrMobileDBSchemaTableName, pobjDeletedRecordID);

            // No match and more than one match both give null, so a caller can't tell a missing
            // entry from a duplicated one by the result alone.
            if (carrpsqlDeletedRecordLogModelV23.Count != 1)
            {
                return null;
            }

            return carrpsqlDeletedRecordLogModelV23[0];
        }


        /// <summary>
        /// Fetch ALL 'DeletedRecordLogModelV23' Models from 'DeletedRecordLog' Table
        /// </summary>
        /// <param name="psqlFPSqliteConnectionV10">FPSqliteConnectionV10</param>
        /// <param name="strWhereClauseAndOrderByQueryString">Where Clause and/or Order By Query String</param>
        /// <param name="parrWhereClauseParameters">Where Clause Parameters</param>
        /// <returns>Array List of DeletedRecordLogModelV23's</returns>
        public List<DeletedRecordLogModelV23> FetchAll(
                                                        MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, 
                                                        String strWhereClauseAndOrderByQueryString = null, 
                                                        params Object[] parrWhereClauseParameters
                                                      )
        {
            // Declared outside the loop so the catch block can report on the model that was being
            // filled when a read failed.
            DeletedRecordLogModelV23 psqlDeletedRecordLogModelV23 = null;
            List<DeletedRecordLogModelV23> carrpsqlDeletedRecordLogModelV23
                = new List<DeletedRecordLogModelV23>();


            // Set to each column's position just before that column is read, so when a read or
            // parse throws, the exception message names the column that failed.
            FieldListIndex? enumFieldPositionInDatabaseQuery = null;

            // The query is the select text, a space and the caller's clause; with the default null
            // clause only the space is appended. The using block disposes the reader after the
            // last row or when an exception leaves the loop.
            using (
                    Microsoft.Data.Sqlite.SqliteDataReader psqlDeletedRecordLogResultsdt = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " " + strWhereClauseAndOrderByQueryString, parrWhereClauseParameters)
                  )
            {
                while (psqlDeletedRecordLogResultsdt.Read())
                {
                    try
                    {
                        // A fresh model for each row, made through the version factory; every
                        // default it starts with is overwritten by the reads below.
                        psqlDeletedRecordLogModelV23 = MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogModelV23>();

                        // ID is the table's INTEGER PRIMARY KEY, which SQLite never leaves null,
                        // so GetInt32 has a value for each stored row.
                        psqlDeletedRecordLogModelV23.mintID = psqlDeletedRecordLogResultsdt.GetInt32((int)(enumFieldPositionInDatabaseQuery = FieldListIndex.ID));
                        psqlDeletedRecordLogModelV23.mdatCreateDate = psqlDeletedRecordLogResultsdt.GetDateTime((int)(enumFieldPositionInDatabaseQuery = FieldListIndex.CreateDate));
                        psqlDeletedRecordLogModelV23.mstrDeletedRecordID = psqlDeletedRecordLogResultsdt.GetString((int)(enumFieldPositionInDatabaseQuery = FieldListIndex.DeletedRecordID));
                        psqlDeletedRecordLogModelV23.mstrRecordDescription = psqlDeletedRecordLogResultsdt.GetString((int)(enumFieldPositionInDatabaseQuery = FieldListIndex.RecordDescription));
                        // The stored text must be a member name of RecordDeletionType, which is
                        // how InsertOrReplace writes it; Enum.Parse throws for any other text, and
                        // the catch below turns that into a MobileProException.
                        psqlDeletedRecordLogModelV23.menmRecordDeletionType = (RecordDeletionType)Enum.Parse(typeof(RecordDeletionType), psqlDeletedRecordLogResultsdt.GetString((int)(enumFieldPositionInDatabaseQuery = FieldListIndex.RecordDeletionType)));
                        psqlDeletedRecordLogModelV23.mstrDeletedTable = psqlDeletedRecordLogResultsdt.GetString((int)(enumFieldPositionInDatabaseQuery = FieldListIndex.DeletedTable));
                        psqlDeletedRecordLogModelV23.mstrDeletedEntity = psqlDeletedRecordLogResultsdt.GetString((int)(enumFieldPositionInDatabaseQuery = FieldListIndex.DeletedEntity));

                        carrpsqlDeletedRecordLogModelV23.Add(psqlDeletedRecordLogModelV23);
                    }
                    catch (Exception e)
                    {
                        // Any failure while reading a row stops the whole fetch: the rows read so
                        // far are discarded, and the message carries the model's CreateDate and ID
                        // plus the last column position tried, with the original exception kept as
                        // the inner exception.
                        throw new MobileProException(FormatFetchDataExceptionMessage((psqlDeletedRecordLogModelV23 == null) ? null : psqlDeletedRecordLogModelV23.mdatCreateDate.ToString(), (psqlDeletedRecordLogModelV23 == null) ? null : psqlDeletedRecordLogModelV23.mintID.ToString(),
                                           (enumFieldPositionInDatabaseQuery.HasValue ? enumFieldPositionInDatabaseQuery.ToString() : null), e),
                                e, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }
                }
            }

            // Empty when no row matches; never null.
            return carrpsqlDeletedRecordLogModelV23;
        }

        /// <summary>
        /// Delete all records between the specified datetimes
        /// </summary>
        /// <param name="psqlFPSqliteTransactionV10">DB Connection Object</param>
        /// <param name="pdatMinCreateDate">Earliest CreateDate to delete</param>
        /// <param name="pdatMaxCreateDate">Latest CreateDate to delete</param>
        public void Delete(
                            MobileProSqliteConnectionV10 psqlFPSqliteTransactionV10, 
                            DateTime pdatMinCreateDate, 
                            DateTime pdatMaxCreateDate
                          )
        {
            // Both bounds are inclusive, so rows created exactly at either DateTime are removed as
            // well.
            psqlFPSqliteTransactionV10.Execute(@"DELETE FROM DeletedRecordLog WHERE CreateDate >= @MinCreateDate AND CreateDate <= @MaxCreateDate", pdatMinCreateDate, pdatMaxCreateDate);
        }

        /// <summary>
        /// DELETE ALL RECORDS FROM THE TABLE
        /// </summary>
        /// <param name="psqlFPSqliteTransactionV10">DB Transaction Object</param>
        public void DeleteAll(
                                MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10
                             )
        {
            // The existence check lets this run against a database where the table hasn't been
            // created yet, without the DELETE failing.
            if (MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().TableExists(psqlFPSqliteTransactionV10, cstrTABLENAME))
            {
                psqlFPSqliteTransactionV10.Execute(@"DELETE FROM DeletedRecordLog");
            }
        }

        /// <summary>
        /// Function to get the total number of rows in a table
        /// </summary>
        /// <param name="psqlFPSqliteConnectionV10">DB Connection Object</param>
        /// <param name="strWhereClauseAndOrderByQueryString">This should contain the WHERE clause and/or ORDER by as well</param>
        /// <param name="parrWhereClauseParameters">This will be parameters which were substituted within the 'strWhereClauseAndOrderByQueryString'</param>
        /// <returns>long</returns>
        public long GetTotalNumberOfRows(
                                        MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10,
                                        String strWhereClauseAndOrderByQueryString = null,
                                        params Object[] parrWhereClauseParameters
                                    )
        {
            // The clause is appended with no space in between, so a caller's clause must begin
            // with one, as the clause in InsertIfRecordExists does; a null clause counts every
            // row.
            return
                    psqlFPSqliteConnectionV10
                        .ExecuteScalar<
                                        long
                                      >
                                ("SELECT COUNT(*) FROM DeletedRecordLog" + strWhereClauseAndOrderByQueryString, parrWhereClauseParameters);
        }


        /// <summary>
        /// Insert or Replace 'DeletedRecordLog Data'
        /// </summary>
        /// <param name="psqlFPSqliteTransactionV10">FPSqliteTransactionV10</param>
        /// <param name="psqlDeletedRecordLogModelV23">DeletedRecordLogModelV23 Data</param>
        /// <returns>INT</returns>
        public int InsertOrReplace(
                                   MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10,
                                   DeletedRecordLogModelV23 psqlDeletedRecordLogModelV23
                                  )
        {
            // Values follow the column order of cstrSQLInsertOrReplaceRecord. ID is the INTEGER
            // PRIMARY KEY, so a row with an equal ID is replaced rather than added again; the
            // deletion type goes in as its name so FetchAll can parse it back.
            return psqlFPSqliteTransactionV10.Execute(
                SQLInsertOrReplaceRecord,
                psqlDeletedRecordLogModelV23.mintID,
                psqlDeletedRecordLogModelV23.mdatCreateDate,
                psqlDeletedRecordLogModelV23.mstrDeletedRecordID,
                psqlDeletedRecordLogModelV23.mstrRecordDescription,
                psqlDeletedRecordLogModelV23.menmRecordDeletionType.ToString(),
                psqlDeletedRecordLogModelV23.mstrDeletedTable,
                psqlDeletedRecordLogModelV23.mstrDeletedEntity
            );
        }

        /// <summary>
        /// Function to check to see if a deletion has been logged for a record, if it has not been logged, then add it to the log
        /// </summary>
        /// <param name="psqlMobileProSqliteTransactionV10">DB Connection Object</param>
        /// <param name="psqlMobileDBSchemaModelV10">Mobile DB Schema of the Table to delete from</param>
        /// <param name="objIDOfRecordToDelete">ID of the Record to be deleted</param>
        /// <param name="penmRecordDeletionType">Type of the record deletion to log</param>
        /// <returns>INT</returns>
        public int InsertIfRecordExists(
                                            MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, 
                                            MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10, 
                                            Object objIDOfRecordToDelete,
                                            RecordDeletionType penmRecordDeletionType
                                        )
        {
            // The stores and the model come from the version factory, and the insert at the end
            // goes through this new store instance rather than through this one.
            DeletedRecordLogStoreV23 psqlDeletedRecordLogStoreV23 = MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogStoreV23>();
            MobileDBSchemaStoreV23 psqlMobileDBSchemaStoreV23 = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV23>();
            DeletedRecordLogModelV23 psqlDeletedRecordLogModelV23 = MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogModelV23>();

            // Stays 0 when nothing is logged, and that 0 is what the caller gets back in that
            // case.
            int i = 0;
            
            // A description of the record about to be deleted, looked up by its schema table name
            // and ID; a null or empty result means no log entry is written.
            String strRecordDescription = psqlMobileDBSchemaStoreV23.FetchRecordDescriptionText(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10.mstrName, objIDOfRecordToDelete);

            // The count keeps one entry per table and record ID. Deleting ID 42 from a table twice
            // logs it on the first call; the second call finds a count of 1 and returns 0.
            // Arguments follow the placeholder order, ID then table name.
            if (!String.IsNullOrEmpty(strRecordDescription) && this.GetTotalNumberOfRows(psqlMobileProSqliteTransactionV10, " where DeletedRecordID = @DeletedRecordID and DeletedTable = @DeletedTable", objIDOfRecordToDelete, psqlMobileDBSchemaModelV10.mstrName) == 0)
            {
                // CreateDate and the null ID keep the model's defaults, so the entry is stamped
                // with the UTC time at which the model was created.
                psqlDeletedRecordLogModelV23.menmRecordDeletionType = penmRecordDeletionType;
                // Stored as its ToString text to match the text DeletedRecordID column that Fetch
                // and the count above compare against.
                psqlDeletedRecordLogModelV23.mstrDeletedRecordID = objIDOfRecordToDelete.ToString();
                psqlDeletedRecordLogModelV23.mstrRecordDescription = strRecordDescription;
                // The schema name is the same value that Fetch and the count above use as
                // DeletedTable.
                psqlDeletedRecordLogModelV23.mstrDeletedTable = psqlMobileDBSchemaModelV10.mstrName;
                psqlDeletedRecordLogModelV23.mstrDeletedEntity = psqlMobileDBSchemaModelV10.mstrEntity;

                i = psqlDeletedRecordLogStoreV23.InsertOrReplace(psqlMobileProSqliteTransactionV10, psqlDeletedRecordLogModelV23);
            }

            return i;
        }
    }
}
