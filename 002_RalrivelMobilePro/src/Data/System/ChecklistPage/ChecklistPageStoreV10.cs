/*
 * Reads ChecklistPage rows over a supplied SQLite connection and maps each row into a
 * ChecklistPageModelV10. The select and insert-or-replace SQL are passed to the
 * StaticSqliteStoreV10 base. Both fetch methods append a WHERE clause to the shared select and
 * pass each row to LoadModelFromSqlDataReader, which reads columns by ordinal. Those ordinals come
 * from the FieldListIndex enum, so the order of its members must match the column order in the
 * select text.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Core;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.Utilities;
using System.Data;

namespace Ralrivel.MobilePro.Data.System.ChecklistPage
{
    internal class ChecklistPageStoreV10 : StaticSqliteStoreV10
    {
        public const string cstrTABLENAME = "ChecklistPage";

        /// <summary>
        /// The trailing space lets a WHERE clause be appended directly.
        /// </summary>
        private const string cstrSQLITESELECTRECORD = "SELECT ID, IncidentTaskID, PageNumber, Name, CreateDate, ModifyDate FROM ChecklistPage ";

        /// <summary>
        /// INSERT OR REPLACE overwrites a row that conflicts on a unique key instead of failing.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORD = "INSERT OR REPLACE INTO ChecklistPage (ID, IncidentTaskID, PageNumber, Name, CreateDate, ModifyDate) \r\n                    VALUES (@ID, @IncidentTaskID, @PageNumber, @Name, @CreateDate, @ModifyDate);";

        public ChecklistPageStoreV10() : base("ChecklistPage", "SELECT ID, IncidentTaskID, PageNumber, Name, CreateDate, ModifyDate FROM ChecklistPage ", "INSERT OR REPLACE INTO ChecklistPage (ID, IncidentTaskID, PageNumber, Name, CreateDate, ModifyDate) \r\n                    VALUES (@ID, @IncidentTaskID, @PageNumber, @Name, @CreateDate, @ModifyDate);")
        {
        }

        public ChecklistPageModelV10 FetchByID(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrChecklistPageID)
        {
            ChecklistPageModelV10 result = null;
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader("SELECT ID, IncidentTaskID, PageNumber, Name, CreateDate, ModifyDate FROM ChecklistPage " + " where ID = @ID", new object[]
            {
                pstrChecklistPageID
            }))
            {
                // Only the first row is read; an unknown ID returns null.
                if (sqlSqliteDataReader.Read())
                {
                    result = this.LoadModelFromSqlDataReader(sqlSqliteDataReader);
                }
            }
            return result;
        }

        public List<ChecklistPageModelV10> FetchByIncidentTaskID(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrIncidentTaskID)
        {
            List<ChecklistPageModelV10> list = new List<ChecklistPageModelV10>();
            // Pages come back in ascending PageNumber order; a task without pages gives an empty
            // list rather than null.
            using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader("SELECT ID, IncidentTaskID, PageNumber, Name, CreateDate, ModifyDate FROM ChecklistPage " + " where IncidentTaskID = @IncidentTaskID ORDER BY PageNumber ASC", new object[]
            {
                pstrIncidentTaskID
            }))
            {
                while (sqlSqliteDataReader.Read())
                {
                    list.Add(this.LoadModelFromSqlDataReader(sqlSqliteDataReader));
                }
            }
            return list;
        }

        public ChecklistPageModelV10 LoadModelFromSqlDataReader(SqliteDataReader psqlSqliteDataReader)
        {
            ChecklistPageModelV10 result = null;
            // Records which column is being read, so that a failure can name it.
            ChecklistPageStoreV10.FieldListIndex? fieldListIndex = null;
            try
            {
                result = MobileProVersionFactory.CreateVersionedObject<ChecklistPageModelV10>();
                // Each read first stores the enum member in fieldListIndex and then casts it to
                // the column ordinal; for example, PageNumber is ordinal 2, so if GetInt32 throws
                // there, the error reports PageNumber.
                result.mstrID = psqlSqliteDataReader.GetString((int)(fieldListIndex = FieldListIndex.ID).Value);
                result.mstrIncidentTaskID = psqlSqliteDataReader.GetString((int)(fieldListIndex = FieldListIndex.IncidentTaskID).Value);
                result.mintPageNumber = psqlSqliteDataReader.GetInt32((int)(fieldListIndex = FieldListIndex.PageNumber).Value);
                result.mstrName = psqlSqliteDataReader.GetString((int)(fieldListIndex = FieldListIndex.Name).Value);
                result.mdtCreateDate = psqlSqliteDataReader.GetDateTime((int)(fieldListIndex = FieldListIndex.CreateDate).Value);
                result.mdtModifyDate = psqlSqliteDataReader.GetDateTime((int)(fieldListIndex = FieldListIndex.ModifyDate).Value);
            }
            catch (Exception ex)
            {
                // Wraps any read error in MobileProException, including the page name and ID read
                // so far and the field that was reached; a failure while reading ID reports null
                // for both.
                throw new MobileProException(FormatFetchDataExceptionMessage((result != null) ? result.mstrName : null, (result != null) ? result.mstrID : null, fieldListIndex.HasValue ? fieldListIndex.ToString() : null, ex), ex);
            }
            return result;
        }

        /// <summary>
        /// Members must stay in the same order as the select columns, because their values 0 to 5
        /// are used as the reader ordinals.
        /// </summary>
        private enum FieldListIndex
        {
            ID,
            IncidentTaskID,
            PageNumber,
            Name,
            CreateDate,
            ModifyDate
        }
    }
}
