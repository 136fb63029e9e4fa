/*
 * Wraps one Microsoft.Data.Sqlite connection for the app: Open builds a read-write-create
 * connection to a database file and keeps it in a shared field that every later call uses.
 * Execute, ExecuteScalar and ExecuteDataReader each build a command on that connection and bind
 * values by position against the @names found in the SQL text. DateTime values are stored as
 * formatted UTC strings, and ExecuteScalar turns them back into DateTime when reading. Most
 * failures come back as MobileProException, and the error details include the SQL with parameter
 * values filled in where that is possible. Dispose closes the connection while holding an app-wide
 * lock, and after that any further operation throws.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Utilities;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace Ralrivel.MobilePro.Data.MobileProSqliteConnection
{
    public class MobileProSqliteConnectionV10 : IDisposable
    {
        /// <summary>
        /// Shared short message for every wrapped database error; the detail text passed next to it
        /// carries the failing query.
        /// </summary>
        protected const string cstrSqliteDatabaseErrorMessage = "Sqlite database error";

        /// <summary>
        /// Stays null until Open runs, and is set back to null by Dispose(true); every command this
        /// class creates is bound to it.
        /// </summary>
        public SqliteConnection msqlSQLiteConnection;
        /// <summary>
        /// Set only by Dispose(bool). Once it is true, CreateSqliteConnection and
        /// VerifySqliteConnection throw.
        /// </summary>
        protected bool mblnIsDisposed = false;

        public MobileProSqliteConnectionV10()
        {

        }

        /// <summary>
        /// The finalizer path does not touch the managed connection; it only marks the instance as
        /// disposed.
        /// </summary>
        ~MobileProSqliteConnectionV10()
        {
            this.Dispose(false);
        }

        private string BuildStackTraceForDebugging(string pstrCallStack)
        {
            return (GetType().Name + "\nThread:" + Environment.CurrentManagedThreadId.ToString() + "\n" + pstrCallStack.Replace("MobileProApp.OpenSqliteConnection()\n", string.Empty).
                Replace("MobileProSqliteConnectionV10.Open()\n", string.Empty).
                Replace("MobileProSqliteConnectionV10.Dispose()\n", string.Empty).
                Replace("MobileProSqliteTransactionV10.Open()\n", string.Empty).
                Replace("MobileProApp.BeginSqliteTransaction()\n", string.Empty).
                Replace("MobileProSqliteTransactionV10.RollbackAndDisposeTransaction()\n", string.Empty).
                Replace("MobileProSqliteTransactionV10.CommitSqliteTransaction()\n", string.Empty));
        }

        public virtual void Open(string pstrDataSourceSqliteDBFilePathAndName, bool pblnAllowConcurrentConnectionPerThread = false)
        {
            // CreateSqliteConnection already opened and closed the connection once to check the
            // file, so it is opened again here and stays open for the following calls.
            msqlSQLiteConnection = CreateSqliteConnection(pstrDataSourceSqliteDBFilePathAndName);
            msqlSQLiteConnection.Open();
        }

        /// <summary>
        /// The database counts as initialized once the RalrivelServerConfig table exists.
        /// </summary>
        public bool IsDatabaseInitialized()
        {
            return MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().TableExists(this, "RalrivelServerConfig");
        }

        public virtual int Execute(string pstrSQLiteQuery, List<Object> plstSqliteParameterValues)
        {
            // ToArray creates a new array, so when AddParameters writes formatted DateTime strings
            // back, the caller's list is not changed.
            return this.Execute(pstrSQLiteQuery, plstSqliteParameterValues.ToArray());
        }

        public virtual int Execute(string pstrSQLiteQuery, params object[] parrSqliteParameterOrValue)
        {
            SqliteCommand padoSqliteCommand = null;

            // Runs before the try block, so a disposed or closed connection raises its plain
            // exception without the MobileProException wrapping below.
            VerifySqliteConnection();

            try
            {
                padoSqliteCommand = CreateSqliteCommand(pstrSQLiteQuery);
                AddParameters(padoSqliteCommand, parrSqliteParameterOrValue);
                return padoSqliteCommand.ExecuteNonQuery();
            }
            catch (Exception exception)
            {
                // SQLite error code 13 is reported as a user-facing storage message, with no query
                // detail attached.
                if (exception is SqliteException && ((SqliteException)exception).SqliteErrorCode == 13)
                {
                    throw new MobileProException(
                        "Device storage full",
                        StatusMessageType.Generic,
                        MobileProExceptionDisplayType.DEFAULT);
                }

                // With no values the raw command text is shown; otherwise the placeholders are
                // filled in, for readability only.
                throw new MobileProException(
                    cstrSqliteDatabaseErrorMessage,
                    string.Format("Error executing '{0}'",
                        parrSqliteParameterOrValue.Length == 0 ? padoSqliteCommand.CommandText : GenerateSqlQueryWithEmbeddedParameterValues(padoSqliteCommand, parrSqliteParameterOrValue)),
                    exception,
                    StatusMessageType.Sqlite,
                    MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Runs a command the caller has already prepared and checks the scalar result against T. A
        /// null or DBNull result is allowed only for DateTime?, int?, double?, long? and string. A
        /// string result is parsed when T is DateTime or DateTime?, and an Int64 result is narrowed
        /// when T is int or int?. Any other pairing must match the runtime type exactly, or it
        /// throws.
        /// </summary>
        public virtual T ExecuteScalar<T>(SqliteCommand psqlSqliteCommand)
        {
            object resultObj;

            try
            {
                VerifySqliteConnection();
                resultObj = psqlSqliteCommand.ExecuteScalar();
            }
            catch (Exception ex)
            {
                if (ex is SqliteException && ((SqliteException)ex).SqliteErrorCode == 13)
                {
                    throw new MobileProException(
                        "Device storage full",
                        StatusMessageType.Generic,
                        MobileProExceptionDisplayType.DEFAULT);
                }

                throw new MobileProException(
                    cstrSqliteDatabaseErrorMessage,
                    string.Format("Error executing '{0}'", psqlSqliteCommand.CommandText),
                    ex,
                    StatusMessageType.Sqlite,
                    MobileProExceptionDisplayType.DEFAULT);
            }

            // For example, T = int with a DBNull result throws, while T = int? returns null.
            if (resultObj == null || resultObj == DBNull.Value)
            {
                //Handle special case for DbNull return result
                if (typeof(T) == typeof(DateTime?) ||
                    typeof(T) == typeof(int?) ||
                    typeof(T) == typeof(double?) ||
                    typeof(T) == typeof(long?) ||
                    typeof(T) == typeof(string))
                {
                    resultObj = null;
                }
                else
                {
                    throw new Exception($"Sqlite ExecuteScalar<T>() error. C# type <{typeof(T).Name}> does not support NULL value returned from query '{psqlSqliteCommand.CommandText}'");
                }
            }
            else if ((typeof(T) == typeof(DateTime) || typeof(T) == typeof(DateTime?)) && resultObj.GetType() == typeof(string))
            {
                //Convert DateTime string into C# DateTime object
                resultObj = ((string)resultObj).Equals(FENREBEXRecordXmlNode.MIN_UTCSQLDATETIMELITERAL_1900_1_1) ? FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1 : DateTime.Parse((string)resultObj);
            }
            else if ((typeof(T) == typeof(int) || typeof(T) == typeof(int?)) && resultObj.GetType() == typeof(Int64))
            {
                //int and Int64 are handled specially here since an out of range value would lose data when converted.
                if ((Int64)resultObj > Int32.MaxValue || (Int64)resultObj < Int32.MinValue)
                {
                    throw new Exception($"Sqlite ExecuteScalar error. Failed to convert returned long value '{((Int64)resultObj).ToString()}' to an integer form query '{psqlSqliteCommand.CommandText}'");
                }
                else
                {
                    resultObj = Convert.ToInt32(resultObj);
                }
            }
            else if ((typeof(T) == typeof(int?) && resultObj.GetType() != typeof(int))
                 || (typeof(T) == typeof(double?) && resultObj.GetType() != typeof(double))
                 || (typeof(T) == typeof(DateTime?) && resultObj.GetType() != typeof(string))
                 || (typeof(T) != typeof(int?) && typeof(T) != typeof(double?) && typeof(T) != typeof(DateTime?)
                        && typeof(T) != resultObj.GetType()))
            {
                throw new Exception($"Sqlite ExecuteScalar error. C# type <T> of type '{typeof(T).Name}' does not match return type '{resultObj.GetType().Name}' from query '{psqlSqliteCommand.CommandText}'");
            }

            return (T)(resultObj == DBNull.Value ? null : resultObj);
        }

        /// <summary>
        /// Any exception, including a MobileProException already raised by the command overload, is
        /// wrapped again so the message shows the query with its parameter values filled in.
        /// </summary>
        public T ExecuteScalar<T>(string pstrSQLiteQuery, params object[] parrSqliteParameterOrValue)
        {
            T result;
            SqliteCommand padoSqliteCommand = null;
            try
            {
                padoSqliteCommand = CreateSqliteCommand(pstrSQLiteQuery);
                AddParameters(padoSqliteCommand, parrSqliteParameterOrValue);

                result = ExecuteScalar<T>(padoSqliteCommand);
            }
            catch (Exception exception)
            {
                throw new MobileProException(
                    cstrSqliteDatabaseErrorMessage,
                    string.Format("Error executing '{0}'", GenerateSqlQueryWithEmbeddedParameterValues(padoSqliteCommand, parrSqliteParameterOrValue)),
                    exception,
                    StatusMessageType.Sqlite,
                    MobileProExceptionDisplayType.DEFAULT);
            }
            return result;
        }

        /// <summary>
        /// The returned reader is left open for the caller, and it depends on this connection
        /// staying open while it is read.
        /// </summary>
        public virtual SqliteDataReader ExecuteDataReader(string pstrSQLiteQuery, params object[] parrSqliteParameterOrValue)
        {
            SqliteCommand padoSqliteCommand = null;

            VerifySqliteConnection();

            try
            {
                padoSqliteCommand = CreateSqliteCommand(pstrSQLiteQuery);
                AddParameters(padoSqliteCommand, parrSqliteParameterOrValue);
                return padoSqliteCommand.ExecuteReader();
            }
            catch (Exception exception)
            {
                throw new MobileProException(
                    cstrSqliteDatabaseErrorMessage,
                    string.Format("Error executing '{0}'", GenerateSqlQueryWithEmbeddedParameterValues(padoSqliteCommand, parrSqliteParameterOrValue)),
                    exception,
                    StatusMessageType.Sqlite,
                    MobileProExceptionDisplayType.DEFAULT);
            }
        }

        protected void AddParameters(SqliteCommand padoSqliteCommand, params object[] parrSqliteParameterOrValue)
        {
            // The lookbehind skips "@" that follows a word character, such as text inside an
            // e-mail address.
            MatchCollection sqliteParameterNameCollection = Regex.Matches(padoSqliteCommand.CommandText, "(?<!\\w)@\\w+");

            if (parrSqliteParameterOrValue != null && parrSqliteParameterOrValue.Length > 0 && sqliteParameterNameCollection.Count > 0)
            {
                // The match count must equal the value count exactly. A name used twice therefore
                // has to be passed twice, in the same order.
                if (sqliteParameterNameCollection.Count == parrSqliteParameterOrValue.Length)
                {
                    for (int i = 0; i < sqliteParameterNameCollection.Count; i++)
                    {
                        if (parrSqliteParameterOrValue[i] is SqliteParameter)
                        {
                            // Use Parameter object to manually create parameters if there are any issues that some ADO.Net Data clients may have with parameters.
                            // This will manually create the SQLiteParameter name and value using above Parameter object
                            SqliteParameter padoDBParameter = (SqliteParameter)parrSqliteParameterOrValue[i];

                            // Verify this parameter is in proper order within SQLite query.
                            if (!string.IsNullOrWhiteSpace(padoDBParameter.ParameterName) && !padoDBParameter.ParameterName.Equals(sqliteParameterNameCollection[i].Value, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new Exception($"Mismatched Sqlite parameter detected in DatabaseManager.AddParameters() while processing SQL Query '{padoSqliteCommand.CommandText}'. Expected '{sqliteParameterNameCollection[i].Value}' but found '{padoDBParameter.ParameterName}' instead.");
                            }

                            // Parameter name must be part of the query and start off with "@" chracter or else it is invalid.
                            padoDBParameter.ParameterName = sqliteParameterNameCollection[i].Value;

                            // DateTime values inside SqliteParameter objects get the same string
                            // formatting as plain values, so both kinds are stored alike.
                            if (padoDBParameter.Value != null && padoDBParameter.Value.GetType() == typeof(DateTime))
                                padoDBParameter.Value = FormatDateTimeForSqliteDB((DateTime)padoDBParameter.Value);

                            padoSqliteCommand.Parameters.Add(parrSqliteParameterOrValue[i]);
                        }
                        else
                        {
                            // The formatted string is written back into the argument array itself,
                            // replacing the original DateTime.
                            if (parrSqliteParameterOrValue[i] != null && parrSqliteParameterOrValue[i].GetType() == typeof(DateTime))
                                parrSqliteParameterOrValue[i] = FormatDateTimeForSqliteDB((DateTime)parrSqliteParameterOrValue[i]);

                            // A null value is bound as DBNull.Value.
                            padoSqliteCommand.Parameters.AddWithValue(sqliteParameterNameCollection[i].Value, parrSqliteParameterOrValue[i] ?? DBNull.Value);
                        }
                    }
                }
                else
                {
                    throw new Exception(
                        $"{sqliteParameterNameCollection.Count > parrSqliteParameterOrValue.Length} missing parameters detected in DatabaseManager.AddParameters() while processing SQL Query '{padoSqliteCommand.CommandText}'");
                }
            }
        }

        /// <summary>
        /// The two sentinel dates map to fixed literals. Any other value is converted to UTC and
        /// then formatted, so a local time and the same moment in UTC store the same text.
        /// </summary>
        private string FormatDateTimeForSqliteDB(DateTime pdatDataTime)
        {
            string strFormattedDateTime;
            if (pdatDataTime == FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1)
            {
                strFormattedDateTime = FENREBEXRecordXmlNode.MIN_UTCSQLDATETIMELITERAL_1900_1_1;
            }
            else if (pdatDataTime == FENREBEXRecordXmlNode.MAX_SQLDATETIME_9999_12_31)
            {
                strFormattedDateTime = FENREBEXRecordXmlNode.MAX_UTCSQLDATETIMELITERAL_9999_12_31;
            }
            else
            {
                strFormattedDateTime = FENREBEXRecordXmlNode.FormatFENREBEXDateTime(pdatDataTime.ToUniversalTime());
            }
            return strFormattedDateTime;
        }

        /// <summary>
        /// Builds a readable SQL string for error messages only; the result is never executed. If
        /// anything goes wrong, including a count mismatch, the raw command text is returned
        /// instead, so building an error message cannot raise a new exception.
        /// </summary>
        protected string GenerateSqlQueryWithEmbeddedParameterValues(SqliteCommand padoSqliteCommand, params object[] parrSqliteParameterOrValue)
        {
            MatchCollection sqliteParameterNameCollection;
            int intIndex;
            string strSqliteQuery = "";

            // When there is no command, the result is an empty string.
            if (padoSqliteCommand != null && parrSqliteParameterOrValue != null)
            {
                sqliteParameterNameCollection = Regex.Matches(padoSqliteCommand.CommandText, "(?<!\\w)@\\w+");
                strSqliteQuery = padoSqliteCommand.CommandText;

                try
                {
                    if (sqliteParameterNameCollection.Count == parrSqliteParameterOrValue.Length &&
                        sqliteParameterNameCollection.Count > 0)
                    {
                        for (intIndex = 0; intIndex < sqliteParameterNameCollection.Count; intIndex++)
                        {
                            // A null value leaves its placeholder unchanged in the output.
                            if (parrSqliteParameterOrValue[intIndex] != null && sqliteParameterNameCollection[intIndex] != null)
                            {
                                if (parrSqliteParameterOrValue[intIndex] is SqliteParameter)
                                {
                                    // For SqliteParameter arguments the inner Value is shown.
                                    // After AddParameters has run, a DateTime has already been
                                    // replaced by its formatted string.
                                    strSqliteQuery = ReplaceParameter(strSqliteQuery, sqliteParameterNameCollection[intIndex].Value, ((SqliteParameter)parrSqliteParameterOrValue[intIndex]).Value);
                                }
                                else
                                {
                                    strSqliteQuery = ReplaceParameter(strSqliteQuery, sqliteParameterNameCollection[intIndex].Value, parrSqliteParameterOrValue[intIndex]);
                                }
                            }
                        }
                    }
                    else
                    {
                        // This exception is caught just below and only leads to the raw-text
                        // fallback.
                        throw new Exception(
                            $"{sqliteParameterNameCollection.Count > parrSqliteParameterOrValue.Length} missing parameters detected in DatabaseManager.AddParameters() while processing SQL Query '{strSqliteQuery}'");
                    }
                }
                catch
                {
                    strSqliteQuery = padoSqliteCommand.CommandText;
                }
            }
            return strSqliteQuery;
        }

        private string ReplaceParameter(string pstrpadoSqliteCommand, string pstrParameterName, object pobjParameterValue)
        {
            string strResult = pstrpadoSqliteCommand;
            if (pobjParameterValue is string)
            {
                // Single quotes inside the value are doubled so the string still reads as one SQL
                // literal.
                strResult = strResult.Replace(pstrParameterName + ",", "'" + ((string)pobjParameterValue).Replace("'", "''") + "',");
                strResult = strResult.Replace(pstrParameterName + ")", "'" + ((string)pobjParameterValue).Replace("'", "''") + "')");
            }
            else if (pobjParameterValue == null)
            {
                strResult = strResult.Replace(pstrParameterName + ",", "NULL,");
                strResult = strResult.Replace(pstrParameterName + ")", "NULL)");
            }
            else
            {
                strResult = strResult.Replace(pstrParameterName + ",", pobjParameterValue.ToString() + ",");
                strResult = strResult.Replace(pstrParameterName + ")", pobjParameterValue.ToString() + ")");
            }

            return strResult;
        }

        /// <summary>
        /// Virtual, so derived classes can change how commands are created. The base version binds
        /// each command to the shared connection field.
        /// </summary>
        protected virtual SqliteCommand CreateSqliteCommand(string pstrSQLiteQuery)
        {
            return new SqliteCommand(pstrSQLiteQuery, msqlSQLiteConnection);
        }

        /// <summary>
        /// Clears the Microsoft.Data.Sqlite connection pools for the whole process, not only for
        /// this instance.
        /// </summary>
        public static void ClearAllPools()
        {
            SqliteConnection.ClearAllPools();
        }

        /// <summary>
        /// Returns a connection that has been checked but is closed. Open opens it again right
        /// after this returns.
        /// </summary>
        private SqliteConnection CreateSqliteConnection(string pstrDataSourceSqliteDBFilePathAndName)
        {
            SqliteConnection baseSqliteConnection;
            SqliteConnectionStringBuilder baseSqliteConnectionStringBuilder = new SqliteConnectionStringBuilder();

            VerifyIsNotDisposed();
            baseSqliteConnectionStringBuilder.DataSource = pstrDataSourceSqliteDBFilePathAndName;
            // ReadWriteCreate creates the database file if it does not exist yet.
            baseSqliteConnectionStringBuilder.Cache = SqliteCacheMode.Default;
            baseSqliteConnectionStringBuilder.Mode = SqliteOpenMode.ReadWriteCreate;

            try
            {
                baseSqliteConnection = new SqliteConnection(baseSqliteConnectionStringBuilder.ToString());
                // Opening and closing once here tests the file and path, so the caller gets a
                // clear "creating or opening" error instead of a failure on the first query.
                baseSqliteConnection.Open();
                baseSqliteConnection.Close();
            }
            catch (Exception exception)
            {
                
                throw new MobileProException(
                    "Error creating or opening existing local Sqlite database.",
                    string.Format("Database file: '{0}'", baseSqliteConnectionStringBuilder.ToString()),
                    exception,
                    StatusMessageType.Generic,
                    MobileProExceptionDisplayType.DEFAULT);
            }

            return baseSqliteConnection;
        }

        protected void VerifyIsNotDisposed()
        {
            if (mblnIsDisposed)
            {
                throw new Exception("Attempted operation on disposed ");
            }
        }

        /// <summary>
        /// Called before commands run. A closed connection is treated the same way as a disposed
        /// one and throws.
        /// </summary>
        protected virtual void VerifySqliteConnection()
        {
            VerifyIsNotDisposed();

            if (msqlSQLiteConnection.State == ConnectionState.Closed)
            {
                throw new Exception("Attempted operation on disposed DatabaseManager");
            }
        }

        /// <summary>
        /// Static helper that accepts null, so callers can dispose without checking first.
        /// </summary>
        public static void Dispose(MobileProSqliteConnectionV10 psqlFPSqliteConnection)
        {
            if (psqlFPSqliteConnection != null)
            {
                psqlFPSqliteConnection.Dispose();
            }
        }

        public void Dispose()
        {
            // This lock is shared through MobileProApp.Instance, so disposing waits for, and
            // blocks, other code that locks the same object.
            lock (MobileProApp.Instance.mobjMobileDBSchemaSyncLock)
            {
                if (!mblnIsDisposed)
                {
                    // If Open never set a connection, nothing is done and the instance is not
                    // marked disposed, so Open can still be called on it later.
                    if (msqlSQLiteConnection != null)
                    {
                        this.Dispose(true);
                        GC.SuppressFinalize(this);
                    }
                }
            }
        }

        protected virtual void Dispose(bool pblnDisposing)
        {
            if (!this.mblnIsDisposed)
            {
                if (pblnDisposing)
                {
                    if (msqlSQLiteConnection != null)
                    {
                        // Close is skipped when the state is Closed or Broken; Dispose runs in
                        // every case.
                        if (msqlSQLiteConnection.State != ConnectionState.Closed && msqlSQLiteConnection.State != ConnectionState.Broken)
                            msqlSQLiteConnection.Close();

                        msqlSQLiteConnection.Dispose();
                        msqlSQLiteConnection = null;
                    }
                }
                // Set whether disposal came from Dispose() or from the finalizer, so a second call
                // does nothing.
                mblnIsDisposed = true;
            }
        }
    }
}
