using System;
using System.Collections.Generic;

using Microsoft.Data.Sqlite;

namespace Ralrivel.MobilePro
{
    /// <summary>
    /// Extends the SQLite ADO implementation so that it behaves more like the SQL/CE ADO implementation.
    /// </summary>  
    public static class SQLiteExtensionMethods
    {
        /// <summary>
        /// Build a case-insensitive dictionary to look up columns in the current SQLite row.
        /// </summary>
        /// 
        /// <param name="psqlSqliteDataReader">The data reader to extract the columns from.</param>
        /// 
        /// <returns>The case-insensitive dictionary of SQLite columns.</returns>
        public static Dictionary<String, Int32> GetCaseInsensitiveColumnOrdinals(this SqliteDataReader psqlSqliteDataReader)
        {
            Dictionary<String, Int32> dicColumnOrdinals;
            String strColumnName;

            // OrdinalIgnoreCase makes "UserID" and "userid" resolve to the same ordinal, matching
            // SQL/CE lookups.
            dicColumnOrdinals = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);
            for (Int32 intIndex = 0; intIndex < psqlSqliteDataReader.FieldCount; intIndex++)
            {
                strColumnName = psqlSqliteDataReader.GetName(intIndex);
                // When names repeat, for example in a join, the first column keeps the name. A
                // second Add would throw on the duplicate key.
                if (!dicColumnOrdinals.ContainsKey(strColumnName))
                {
                    dicColumnOrdinals.Add(strColumnName, intIndex);
                }// if (!dicColumnOrdinals.ContainsKey(strColumnName))
            }// for(Int32 intIndex = 0; intIndex < psqlSqliteDataReader.FieldCount; intIndex++)

            return dicColumnOrdinals;
        }// public static Dictionary<String, Int32> GetCaseInsensitiveColumnOrdinals(this SqliteDataReader psqlSqliteDataReader)

        /// <summary>
        /// Check to see if a CE-style field value is really an SQLite null value.
        /// </summary>
        /// 
        /// <param name="psqlSqliteDataReader">The SQLite data reader to test values on.</param>
        /// <param name="pstrFieldName">The field name to test.</param>
        /// 
        /// <returns>True if the field is an SQLite null value, false otherwise.</returns>
        public static Boolean CheckIfNull(this SqliteDataReader psqlSqliteDataReader, String pstrFieldName)
        {
            // The name is resolved through GetOrdinal first, so an unknown field name fails
            // instead of returning false. SQLite NULL is exposed as DBNull.
            return psqlSqliteDataReader[psqlSqliteDataReader.GetOrdinal(pstrFieldName)].GetType() == typeof(DBNull);
        }//public static Boolean CheckIfNull(this SqliteDataReader psqlSqliteDataReader, String pstrFieldName)

        /// <summary>
        /// Check to see if a CE-style field value is really an SQLite null value.
        /// </summary>
        /// 
        /// <param name="psqlSqliteDataReader">The SQLite data reader to test values on.</param>
        /// <param name="pintColumnOrdinal">The column ordinal to test.</param>
        /// 
        /// <returns>True if the field is an SQLite null value, false otherwise.</returns>
        public static Boolean CheckIfNull(this SqliteDataReader psqlSqliteDataReader, Int32 pintColumnOrdinal)
        {
            // The ordinal must be between 0 and FieldCount minus 1, for example from
            // GetCaseInsensitiveColumnOrdinals.
            return psqlSqliteDataReader[pintColumnOrdinal].GetType() == typeof(DBNull);
        }//public static Boolean CheckIfNull(this SqliteDataReader psqlSqliteDataReader, Int32 pintColumnOrdinal)
    }
}
