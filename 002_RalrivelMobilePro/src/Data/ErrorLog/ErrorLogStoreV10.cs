/*
 * Keeps application error records in a SQLite table and reads them back as model objects.
 * ErrorLogModelV10 holds one record in public fields. ErrorLogStoreV10 hands the table name and
 * its select and insert-or-replace SQL to StaticSqliteStoreV10. It then fills models from reader
 * rows by column position, writes them with InsertOrReplace, and counts or deletes rows using
 * filters the caller supplies. Severity and type are saved as enum names and parsed back when
 * read, so both directions must keep the same names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Microsoft.Data.Sqlite;

namespace Ralrivel.MobilePro.Data.ErrorLog
{
    #region ErrorLogModelV10

    /// <summary>
    /// One error-log row as plain public fields, filled by FetchAll and written by InsertOrReplace.
    /// </summary>
    public class ErrorLogModelV10
    {
        #region CONSTRUCTOR

        public ErrorLogModelV10() { }

        #endregion

        #region FILE-SCOPED VARIABLES

        public int? mintID;
        /// <summary>
        /// Stays at DateTime.MinValue unless the caller sets it, and InsertOrReplace writes
        /// whatever value it holds.
        /// </summary>
        public DateTime mdatCreateDate = DateTime.MinValue;
        public string mstrErrorMessage = String.Empty;
        public string mstrDetailedMessage = String.Empty;
        public string mstrExceptionMessage = String.Empty;
        public string mstrStackTrace = String.Empty;
        /// <summary>
        /// Persisted as the enum member's name via ToString and restored with Enum.Parse, so
        /// renaming a member breaks reading rows already stored.
        /// </summary>
        public ErrorSeverity menmErrorSeverity;
        public StatusMessageType menmErrorType;
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Passes every message field plus severity, type and create date to ErrorInfo, which
        /// builds the text.
        /// </summary>
        public string ToNicelyFormattedErrorInfo()
        {
            return ErrorInfo.ToNicelyFormattedErrorInfo(
                this.mstrErrorMessage,
                this.mstrDetailedMessage,
                this.mstrExceptionMessage,
                this.mstrStackTrace,
                this.menmErrorSeverity,
                this.menmErrorType,
                this.mdatCreateDate);
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// Table-specific store; the constructor gives the base class the SQL that FetchAll and
    /// InsertOrReplace rely on.
    /// </summary>
    internal class ErrorLogStoreV10 : StaticSqliteStoreV10
    {
        #region CONSTRUCTOR

        /// <remarks>
        /// For consistency throughout the store class files, please always list the fields
        /// in the cstrSQLSelectRecord and to be consistent with their defined order
        /// in both the table and this file. Also, use the ### FieldListIndex enums specified 
        /// directly below.
        /// </remarks>
        public ErrorLogStoreV10() :
            base
            (
                cstrTABLENAME,
                cstrSQLSelectRecord,
                cstrSQLInsertOrReplaceRecord
            )
        {
        }

        #endregion

        #region TYPES

        /// <summary>
        /// Ordinal positions of the columns in cstrSQLSelectRecord; FetchAll reads by these
        /// numbers, so the enum and the SELECT list must change together.
        /// </summary>
        private enum FieldListIndex : int
        {
            ID = 0,
            CreateDate = 1,
            ErrorMessage = 2,
            DetailedMessage = 3,
            ExceptionMessage = 4,
            StackTrace = 5,
            ErrorSeverity = 6,
            ErrorType = 7
        }

        #endregion

        #region CONSTANTS

        public const string cstrTABLENAME = "ErrorLog";
        /// <summary>
        /// A static field rather than a const because the CreateDate default is computed by
        /// SqliteSchemaUtilV10 at type initialization; every other text column defaults to an empty
        /// string.
        /// </summary>
        public static string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE = @"CREATE TABLE " + ErrorLogStoreV10.cstrTABLENAME + @" (
                ID                          INTEGER PRIMARY KEY,
                CreateDate                  STRING  COLLATE NOCASE NOT NULL DEFAULT ('" + SqliteSchemaUtilV10.GetDefaultColumnValue(SqlServerFieldDataType.DATETIME) + @"'),
                ErrorMessage                STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                DetailedMessage             STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                ExceptionMessage            STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                StackTrace                  STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                ErrorSeverity               STRING  COLLATE NOCASE NOT NULL DEFAULT (''),
                ErrorType                   STRING  COLLATE NOCASE NOT NULL DEFAULT ('')
            );";

        /// <summary>
        /// Has no WHERE or ORDER BY; FetchAll appends the caller's clause after a space.
        /// </summary>
        private const string cstrSQLSelectRecord =
            "SELECT ID, CreateDate, ErrorMessage, DetailedMessage, ExceptionMessage, StackTrace, ErrorSeverity, ErrorType " +
            "FROM " + cstrTABLENAME;

        /// <summary>
        /// The parameter list follows the column order, and InsertOrReplace passes its values in
        /// that same order.
        /// </summary>
        private const string cstrSQLInsertOrReplaceRecord =
            "INSERT OR REPLACE INTO " + ErrorLogStoreV10.cstrTABLENAME + " \r\n" +
            "            (ID, CreateDate, ErrorMessage, DetailedMessage, ExceptionMessage, StackTrace, ErrorSeverity, ErrorType) \r\n" +
            "            VALUES  (@ID, @CreateDate, @ErrorMessage, @DetailedMessage, @ExceptionMessage, @StackTrace, @ErrorSeverity, @ErrorType);";

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Appends strWhereClauseAndOrderByQueryString to the select with a single space, so an
        /// empty string returns every row; the parameters are handed unchanged to
        /// ExecuteDataReader.
        /// </summary>
        public List<ErrorLogModelV10> FetchAll(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10,
                                               string strWhereClauseAndOrderByQueryString,
                                               Object[] parrWhereClauseParameters)
        {
            ErrorLogModelV10 pqryErrorLogModelV10 = null;
            List<ErrorLogModelV10> parrResult = new List<ErrorLogModelV10>();
            // Remembers the last column the loop tried to read, so a failure can name the column
            // that caused it.
            FieldListIndex? enmIndex = null;

            using (SqliteDataReader psqlFPSqliteDataReader =
                       psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " " + strWhereClauseAndOrderByQueryString,
                                                                   parrWhereClauseParameters))
            {
                while (psqlFPSqliteDataReader.Read())
                {
                    try
                    {
                        // A new model is created for each row; the catch block reports the model
                        // that was current when the error occurred.
                        pqryErrorLogModelV10 = MobileProVersionFactory.CreateVersionedObject<ErrorLogModelV10>();

                        // Each read assigns enmIndex inside the cast before calling the getter, so
                        // enmIndex already names a column whose read throws.
                        pqryErrorLogModelV10.mintID =
                            psqlFPSqliteDataReader.GetInt32((int)(enmIndex = FieldListIndex.ID));
                        pqryErrorLogModelV10.mdatCreateDate =
                            psqlFPSqliteDataReader.GetDateTime((int)(enmIndex = FieldListIndex.CreateDate));
                        pqryErrorLogModelV10.mstrErrorMessage =
                            psqlFPSqliteDataReader.GetString((int)(enmIndex = FieldListIndex.ErrorMessage));
                        pqryErrorLogModelV10.mstrDetailedMessage =
                            psqlFPSqliteDataReader.GetString((int)(enmIndex = FieldListIndex.DetailedMessage));
                        pqryErrorLogModelV10.mstrExceptionMessage =
                            psqlFPSqliteDataReader.GetString((int)(enmIndex = FieldListIndex.ExceptionMessage));
                        pqryErrorLogModelV10.mstrStackTrace =
                            psqlFPSqliteDataReader.GetString((int)(enmIndex = FieldListIndex.StackTrace));
                        // Enum.Parse throws if the stored text is not a member name, for example
                        // an empty string from the column default; the catch below wraps that
                        // exception.
                        pqryErrorLogModelV10.menmErrorSeverity = (ErrorSeverity)Enum.Parse(typeof(ErrorSeverity), 
                            psqlFPSqliteDataReader.GetString((int)(enmIndex = FieldListIndex.ErrorSeverity)));
                        pqryErrorLogModelV10.menmErrorType = (StatusMessageType)Enum.Parse(typeof(StatusMessageType),
                                     psqlFPSqliteDataReader.GetString((int)(enmIndex = FieldListIndex.ErrorType)));

                        parrResult.Add(pqryErrorLogModelV10);
                    }
                    catch (Exception Ex)
                    {
                        // The first bad row ends the whole fetch, and rows read before it are not
                        // returned. If ID was not read yet, mintID is null and its ToString gives
                        // an empty string.
                        throw new MobileProException(FormatFetchDataExceptionMessage(pqryErrorLogModelV10?.mdatCreateDate.ToString(),
                                                                                     pqryErrorLogModelV10?.mintID.ToString(),
                                                                                     enmIndex?.ToString(),
                                                                                     Ex), Ex);
                    }
                }
            }

            return parrResult;
        }

        public void Delete(MobileProSqliteConnectionV10 psqlFPSqliteTransactionV10, DateTime pdatMinCreateDate, DateTime pdatMaxCreateDate)
        {
            psqlFPSqliteTransactionV10.Execute("DELETE FROM " + cstrTABLENAME + " " +
                                               "WHERE CreateDate >= @MinCreateDate AND CreateDate <= @MaxCreateDate", pdatMinCreateDate, pdatMaxCreateDate);
        }

        /// <summary>
        /// Checks first that the table exists, so calling this before the table is created does
        /// nothing instead of failing.
        /// </summary>
        public void DeleteAll(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10)
        {
            if (MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().TableExists(
                    psqlFPSqliteTransactionV10,
                    cstrTABLENAME))
            {
                psqlFPSqliteTransactionV10.Execute("DELETE FROM " + cstrTABLENAME);
            }
        }

        /// <summary>
        /// Applies the same kind of caller clause as FetchAll to a COUNT(*) and returns the result
        /// as a 64-bit value.
        /// </summary>
        public long GetTotalNumberOfRows(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10,
                                  string strWhereClauseAndOrderByQueryString,
                                  params Object[] parrWhereClauseParameters)
        {
            return psqlFPSqliteConnectionV10.ExecuteScalar<Int64>("SELECT COUNT(*) " +
                                                                  "FROM " + cstrTABLENAME + " " +
                                                                  strWhereClauseAndOrderByQueryString,
                                                                  parrWhereClauseParameters);
        }

        /// <summary>
        /// Returns the int that Execute reports. Enums are written through ToString so that
        /// FetchAll's Enum.Parse can read them back.
        /// </summary>
        public int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10,
                                   ErrorLogModelV10 psqlErrorLogModelV10)
        {
            return psqlFPSqliteTransactionV10.Execute(cstrSQLInsertOrReplaceRecord,
                                                      psqlErrorLogModelV10.mintID,
                                                      psqlErrorLogModelV10.mdatCreateDate,
                                                      psqlErrorLogModelV10.mstrErrorMessage,
                                                      psqlErrorLogModelV10.mstrDetailedMessage,
                                                      psqlErrorLogModelV10.mstrExceptionMessage,
                                                      psqlErrorLogModelV10.mstrStackTrace,
                                                      psqlErrorLogModelV10.menmErrorSeverity.ToString(),
                                                      psqlErrorLogModelV10.menmErrorType.ToString());
        }

        #endregion
    }
}
