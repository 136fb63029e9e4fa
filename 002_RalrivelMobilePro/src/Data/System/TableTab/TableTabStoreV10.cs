/*
 * Reads tab definitions for one object from the SQLite Tab table. The constructor hands the table
 * name, the column list and the insert-or-replace statement to StaticSqliteStoreV10.
 * FetchTableTabsByTableName adds a filter to the base class's select text, walks the reader row by
 * row, and copies each column into a TableTabModelV10 using the ordinal held in FieldListIndex.
 * Any failed column read stops the fetch and is rethrown as a MobileProException that names the
 * tab, its id and the column being read.
 */
namespace Ralrivel.MobilePro.Data.System.TableTab
{
    using global::System;
    using global::System.Collections.Generic;
    using Microsoft.Data.Sqlite;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Utilities;


    /// <summary>
    /// Store object for Table Tab
    /// </summary>
    public class TableTabStoreV10 : StaticSqliteStoreV10
    {
        #region Constants

        /// <summary>
        /// Table name
        /// </summary>
        public const string cstrTABLENAME = "Tab";

        /// <summary>
        /// Fetch SQL statement
        /// </summary>
        private const string cstrSQLITESELECTRECORD =
@"SELECT ID, ObjectName, TabName, Query, ApplySessionFilter, DisplayLabel, CreateDate, ModifyDate, Hidden, TabOrder, CodeBehindAssembly, IsActive, IsCore, IsCustomized FROM Tab ";

        /// <summary>
        /// Insert statement
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORD =
@"INSERT OR REPLACE INTO Tab (ID, ObjectName, TabName, Query, ApplySessionFilter, DisplayLabel, CreateDate, ModifyDate, Hidden, TabOrder, CodeBehindAssembly, IsActive, IsCore, IsCustomized) 
                    VALUES (@ID, @ObjectName, @TabName, @Query, @ApplySessionFilter, @DisplayLabel, @CreateDate, @ModifyDate, @Hidden, @TabOrder, @CodeBehindAssembly, @IsActive, @IsCore, @IsCustomized);";

        #endregion Constants

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public TableTabStoreV10() : base(TableTabStoreV10.cstrTABLENAME, TableTabStoreV10.cstrSQLITESELECTRECORD, TableTabStoreV10.cstrSQLITEINSERTORREPLACERECORD)
        { }
        #endregion Constructors


        #region Public Methods

        /// <summary>
        /// Fetch all the TableTabs based on the passed in table name
        /// </summary>
        /// <param name="psqlFPSqliteConnectionV10">Mobile Pro SQLite Connection</param>
        /// <param name="pstrTableName">Query for table name query request.</param>
        /// <returns>List of Table Tab Models</returns>
        public List<TableTabModelV10> FetchTableTabsByTableName(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrTableName)
        {
            // The list is created before the query runs, so a name that matches no visible, active
            // tab with a query yields an empty list rather than null.
            List<TableTabModelV10> lstTableTabV10 = new List<TableTabModelV10>();
            // This variable and enumFieldListIndex are declared outside the try so the catch block
            // can still reach the model being filled and the column last attempted.
            TableTabModelV10 TableTabModelV10 = null;
            FieldListIndex? enumFieldListIndex = null;

            // Only tabs for the given object name that are not hidden, are active and have a
            // non-empty query are returned, sorted by TabOrder ascending. In SQLite a NULL Query
            // also fails the != '' test, so those rows drop out too. pstrTableName is passed along
            // with the statement that refers to @TableName. The using block disposes the reader
            // even when a row throws.
            using (SqliteDataReader sqlFPSqliteDataReaderV10 = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE ObjectName = @TableName AND Hidden=0 AND IsActive=1 AND Query != '' ORDER BY TabOrder ASC", pstrTableName))
            {
                while (sqlFPSqliteDataReaderV10.Read())
                {
                    try
                    {
                        TableTabModelV10 = MobileProVersionFactory.CreateVersionedObject<TableTabModelV10>();

                        // Each read first stores its FieldListIndex member in enumFieldListIndex
                        // and then casts it to the column ordinal. If, say, the DisplayLabel read
                        // fails, the error message reports DisplayLabel as the column.
                        TableTabModelV10.mguidID = sqlFPSqliteDataReaderV10.GetGuid((int)(enumFieldListIndex = FieldListIndex.ID));
                        TableTabModelV10.mstrObjectName = sqlFPSqliteDataReaderV10.GetString((int)(enumFieldListIndex = FieldListIndex.ObjectName));
                        TableTabModelV10.mstrTabName = sqlFPSqliteDataReaderV10.GetString((int)(enumFieldListIndex = FieldListIndex.TabName));
                        TableTabModelV10.mstrQuery = sqlFPSqliteDataReaderV10.GetString((int)(enumFieldListIndex = FieldListIndex.Query));
                        // Integer flags become true only when the stored value is exactly 1, so 0,
                        // 2 or -1 all give false.
                        TableTabModelV10.mblnApplySessionFilter = sqlFPSqliteDataReaderV10.GetInt32((int)(enumFieldListIndex = FieldListIndex.ApplySessionFilter)) == 1;
                        TableTabModelV10.mstrDisplayLabel = sqlFPSqliteDataReaderV10.GetString((int)(enumFieldListIndex = FieldListIndex.DisplayLabel));
                        TableTabModelV10.mdatCreateDate = sqlFPSqliteDataReaderV10.GetDateTime((int)(enumFieldListIndex = FieldListIndex.CreateDate));
                        TableTabModelV10.mdatModifyDate = sqlFPSqliteDataReaderV10.GetDateTime((int)(enumFieldListIndex = FieldListIndex.ModifyDate));
                        // Because of the WHERE clause (Hidden=0, IsActive=1), every model returned
                        // here has mblnHidden false and mblnIsActive true.
                        TableTabModelV10.mblnHidden = sqlFPSqliteDataReaderV10.GetInt32((int)(enumFieldListIndex = FieldListIndex.Hidden)) == 1;
                        TableTabModelV10.mintTabOrder = sqlFPSqliteDataReaderV10.GetInt32((int)(enumFieldListIndex = FieldListIndex.TabOrder));
                        TableTabModelV10.mstrCodeBehindAssembly = sqlFPSqliteDataReaderV10.GetString((int)(enumFieldListIndex = FieldListIndex.CodeBehindAssembly));
                        TableTabModelV10.mblnIsActive = sqlFPSqliteDataReaderV10.GetInt32((int)(enumFieldListIndex = FieldListIndex.IsActive)) == 1;
                        TableTabModelV10.mblnIsCore = sqlFPSqliteDataReaderV10.GetInt32((int)(enumFieldListIndex = FieldListIndex.IsCore)) == 1;
                        TableTabModelV10.mblnIsCustomized = sqlFPSqliteDataReaderV10.GetInt32((int)(enumFieldListIndex = FieldListIndex.IsCustomized)) == 1;
                        lstTableTabV10.Add(TableTabModelV10);
                    }
                    catch (Exception ex)
                    {
                        // The caught exception is kept as the inner exception. Throwing leaves the
                        // method, so rows already read are dropped and the caller gets no partial
                        // list.
                        throw new MobileProException(FormatFetchDataExceptionMessage(TableTabModelV10?.mstrTabName?.ToString(), TableTabModelV10?.mguidID.ToString(), enumFieldListIndex?.ToString(), ex), ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }
                }
            }

            // Rows were added in the order the reader returned them, so the list keeps the
            // TabOrder sort.
            return lstTableTabV10;
        }
        #endregion Public Methods


        #region Field List
        /// <summary>
        /// Enumeration for datareader
        /// </summary>
        private enum FieldListIndex
        {
            /// <summary>
            /// ID = 0 makes each member's value its zero-based position in cstrSQLITESELECTRECORD,
            /// for example TabOrder is 9 and IsCustomized is 13. Adding or reordering a select
            /// column without matching this enum shifts every later read.
            /// </summary>
            ID = 0,
            ObjectName,
            TabName,
            Query,
            ApplySessionFilter,
            DisplayLabel,
            CreateDate,
            ModifyDate,
            Hidden,
            TabOrder,
            CodeBehindAssembly,
            IsActive,
            IsCore,
            IsCustomized
        }
        #endregion  Field List
    }
}
