using Ralrivel.DataTransferService;
using System;
using System.Text;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.Data.SqliteSchemaUtil
{
	/// <summary>
	/// Helper utility for creating, querying and dropping tables and fields.
	/// </summary>
	internal class SqliteSchemaUtilV10
	{
		#region Constants
		//------------------------------------------------------------------------------------------------------------
		//--- support option for server-stored OriginalValue columns to ship to mobile and support Client Edits to Mobile DB dataset
		public const string cstrORIGINALVALUECOLUMNNAMEPOSTFIX_OV = "_OV";

		#endregion

		#region Methods
		//------------------------------------------------------------------------------------------------------------
		public bool TableExists( MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName )
		{
			// The name comparison uses SQLite's default binary collation, so the match is
			// case-sensitive: 'Orders' does not match 'orders' here, although DropTable's own
			// check does match it.
			const string csELIP_SQLITESQLSELECTTABLECOUNT = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@tablename";

			// The table name is passed as a separate argument for @tablename rather than spliced
			// into the SQL text, and count(*) comes back as a long.
			return ( psqlMobileProSqliteConnectionV10.ExecuteScalar<long>( csELIP_SQLITESQLSELECTTABLECOUNT, pstrTableName ) > 0 );
		}

		//------------------------------------------------------------------------------------------------------------
		public bool ColumnExists( MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName, 
			string pstrColumnName )
		{
			const string csELIP_SQLITESQLSELECTTABLECOLUMNCOUNT = "SELECT COUNT(*) AS CNTREC FROM pragma_table_info(@pstrTableName) WHERE name = @pstrColumnName";

			return ( psqlMobileProSqliteConnectionV10.ExecuteScalar<long>( csELIP_SQLITESQLSELECTTABLECOLUMNCOUNT, pstrTableName, pstrColumnName ) > 0 );
		}

		//------------------------------------------------------------------------------------------------------------
		public bool TableIsEmpty( MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName )
		{
			// A table name can't be bound as a parameter, so it is quoted into the SQL text
			// instead. The method returns true only when the row count is exactly zero.
			return ( psqlMobileProSqliteConnectionV10.ExecuteScalar<long>( "SELECT count(*) FROM " + QuoteSqliteIdentifier( pstrTableName ) ) == 0 );
		}

		//------------------------------------------------------------------------------------------------------------
		public void DropTable( MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrTableName )
		{
			//------------------------------------------------
			try
			{
				// collate nocase makes this check case-insensitive, so a request to drop 'orders'
				// finds a table stored as 'Orders'. A table that doesn't exist is skipped without
				// error.
				if (psqlMobileProSqliteTransactionV10.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type ='table' and name = @tablename collate nocase", pstrTableName) > 0)
				{
					psqlMobileProSqliteTransactionV10.Execute("DROP TABLE " + QuoteSqliteIdentifier(pstrTableName));
				}
			}
			catch (Exception ex)
			{
				// Failures from both the lookup and the DROP are wrapped, with the requested name
				// in the message and the original exception kept as the inner exception.
				throw new MobileProException("Error deleting Sqlite table '" + pstrTableName + "'", ex, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
			}
			//------------------------------------------------
		}


		//------------------------------------------------------------------------------------------------------------
		public bool ViewExists( MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrViewName )
		{
			const string csELIP_SQLITESQLSELECTVIEWCOUNT = "SELECT count(*) FROM sqlite_master WHERE type='view' AND name=@viewname";

			return ( psqlMobileProSqliteConnectionV10.ExecuteScalar<long>( csELIP_SQLITESQLSELECTVIEWCOUNT, pstrViewName ) > 0 );
		}

		//------------------------------------------------------------------------------------------------------------
		public void DropView( MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrViewName )
		{
			//------------------------------------------------
			try
			{
				// Works like DropTable but matches rows of type 'view'. A view that is missing is
				// skipped silently.
				if (psqlMobileProSqliteTransactionV10.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type ='view' and name = @viewname collate nocase", pstrViewName) > 0)
				{
					psqlMobileProSqliteTransactionV10.Execute("DROP view " + QuoteSqliteIdentifier(pstrViewName));
				}
			}
			catch (Exception ex)
			{
				throw new MobileProException("Error deleting Sqlite view '" + pstrViewName + "'", ex, StatusMessageType.Sqlite, MobileProExceptionDisplayType.DEFAULT);
			}
			//------------------------------------------------
		}

		//------------------------------------------------------------------------------------------------------------
		//--- quotes a table or view name for use in SQL text
		private static string QuoteSqliteIdentifier( string pstrIdentifier )
		{
			// Wraps the name in double quotes and doubles any embedded quote, so my"tbl becomes
			// "my""tbl". This keeps the name a single identifier in SQL text.
			return "\"" + ( pstrIdentifier ?? "" ).Replace( "\"", "\"\"" ) + "\"";
		}

		//------------------------------------------------------------------------------------------------------------
		//--- Generate current Create string for table 
		public void GenerateSqlStmtToAddColumnToTable(string pstrColumnName, SqlServerFieldDataType penmSqlServerFieldDataType,
			bool pblnGenerateOriginalValueColumn, StringBuilder psbCreateTableSqlStatement, bool pblnIsLastColumn)
		{
			//-------------------------------------------
			//Generate Field descriptors for Sqlite Create (Table) Statement
			psbCreateTableSqlStatement.Append(pstrColumnName);

			// Only the column definitions are appended here; the surrounding CREATE TABLE text and
			// parentheses are left to the caller. The column name itself goes in unquoted.
			psbCreateTableSqlStatement.Append(" ");

			psbCreateTableSqlStatement.Append(ConvertToSqliteFieldDataType(penmSqlServerFieldDataType));

			// The default is always written as a quoted literal. For an INT column this gives
			// DEFAULT ('0'), which SQLite's INTEGER affinity stores as the number 0.
			psbCreateTableSqlStatement.Append(" COLLATE NOCASE NULL DEFAULT ('" + DefaultColumnValue(penmSqlServerFieldDataType) + "')");

			// Adds a companion column with the same type and the _OV suffix, defaulting to NULL.
			// For example, Qty with INT gives "Qty INTEGER COLLATE NOCASE NULL DEFAULT ('0'),
			// Qty_OV INTEGER COLLATE NOCASE NULL DEFAULT(Null)".
			if (pblnGenerateOriginalValueColumn)
			{
				psbCreateTableSqlStatement.Append(", ");

				psbCreateTableSqlStatement.Append(pstrColumnName);

				psbCreateTableSqlStatement.Append(cstrORIGINALVALUECOLUMNNAMEPOSTFIX_OV);

				psbCreateTableSqlStatement.Append(" ");

				psbCreateTableSqlStatement.Append(ConvertToSqliteFieldDataType(penmSqlServerFieldDataType));

				psbCreateTableSqlStatement.Append(" COLLATE NOCASE NULL DEFAULT(Null)");
			}

			// Each column except the last ends with a comma and a newline, so the caller must pass
			// pblnIsLastColumn as true only on the final column or the statement will end with a
			// trailing comma.
			if (!pblnIsLastColumn)
				psbCreateTableSqlStatement.AppendLine(", ");
			else
				psbCreateTableSqlStatement.AppendLine(" ");
			//-------------------------------------------
		}

		//------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// For reference - https://www.sqlite.org/datatype3.html
		/// </summary>
		public string DefaultColumnValue(SqlServerFieldDataType penmSqlServerFieldDataType)
		{
			// Any type that isn't listed below, such as CHAR or VARBINARY, keeps this empty-string
			// default.
			string strDefaultColumnValue = "";

			switch (penmSqlServerFieldDataType)
			{
				//integer
				case SqlServerFieldDataType.INT:
				case SqlServerFieldDataType.SMALLINT:
				case SqlServerFieldDataType.TINYINT:
				case SqlServerFieldDataType.BIT:
					strDefaultColumnValue = "0";
					break;

				//numeric
				case SqlServerFieldDataType.NUMERIC:
				case SqlServerFieldDataType.DECIMAL:
				case SqlServerFieldDataType.MONEY:
					strDefaultColumnValue = "0.0";
					break;

				//text
				case SqlServerFieldDataType.DATETIME:
				// All three date types share the same minimum date literal constant, which matches
				// their storage as TEXT.
				case SqlServerFieldDataType.SMALLDATETIME:
					strDefaultColumnValue = FENREBEXRecordXmlNode.MIN_SQLDATETIMELITERAL_1900_1_1;
					break;

				case SqlServerFieldDataType.DATE:
					strDefaultColumnValue = FENREBEXRecordXmlNode.MIN_SQLDATETIMELITERAL_1900_1_1;
					break;

				case SqlServerFieldDataType.UNIQUEIDENTIFIER:
					// Written as the empty GUID's string form, in the standard hyphenated format.
					strDefaultColumnValue = Guid.Empty.ToString();
					break;

				case SqlServerFieldDataType.VARCHAR:
				case SqlServerFieldDataType.NVARCHAR:
				case SqlServerFieldDataType.TEXT:
				case SqlServerFieldDataType.IMAGE:
				case SqlServerFieldDataType.TIMESTAMP:
					strDefaultColumnValue = "";
					break;
			}//switch

			return strDefaultColumnValue;
		}

		//------------------------------------------------------------------------------------------------------------
		public static void AddDBColumnToSQLiteDBTable( MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, string pstrTableName, string pstrColumnName, string pstrSQliteAlterTableAddColumnsSQLStatements )
		{
			//--- changing to aggregate all SQL Add Column statements into one 		
			SqliteSchemaUtilV10	lclsSqliteSchemaUtil = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();

			// Only this one column name is checked. If it already exists, the whole statement text
			// is skipped, even when that text adds several columns.
			Boolean	 lblnColumnExists = lclsSqliteSchemaUtil.ColumnExists( psqlMobileProSqliteTransactionV10, pstrTableName, pstrColumnName );
			
			// Running the ALTER only when the column is missing lets this be called repeatedly
			// without SQLite rejecting a duplicate column.
			if ( !lblnColumnExists )
			{
				//Alter Table...
				psqlMobileProSqliteTransactionV10.Execute(pstrSQliteAlterTableAddColumnsSQLStatements);

			}


		}//AddDBColumnToSQLiteDBTable

		//------------------------------------------------------------------------------------------------------------
		public static string GetDefaultColumnValue( SqlServerFieldDataType penmSqlServerFieldDataType )
		{
			// A fresh versioned instance is created on each call, because DefaultColumnValue is an
			// instance method.
			SqliteSchemaUtilV10	lclsSqliteSchemaUtil = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
			return lclsSqliteSchemaUtil.DefaultColumnValue( penmSqlServerFieldDataType );
		}

		//------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// converts text column data into strongly-typed data; returns strongly-typed data
		/// </summary>
		/// <param name="pstrValue"> value to convert</param>
		public object ConvertTextToCSharpType( string pstrValue, SqlServerFieldDataType penmSqlServerFieldDataType )
		{
			object objResult = null;

			switch (penmSqlServerFieldDataType)
			{
				case SqlServerFieldDataType.INT:
				case SqlServerFieldDataType.SMALLINT:
				case SqlServerFieldDataType.TINYINT:
				case SqlServerFieldDataType.BIT:
					// Boolean text is accepted case-insensitively for every integer type, so
					// "true" becomes 1 and "False" becomes 0. A null value throws here, because
					// Equals is called on it.
					if (pstrValue.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
					{
						objResult = 1;
					}
					else if (pstrValue.Equals("FALSE", StringComparison.OrdinalIgnoreCase))
					{
						objResult = 0;
					}
					else
					{
						// Any other text must parse as a 32-bit integer under the server culture.
						// For example, "12" gives 12, while "1.5" or out-of-range text throws.
						objResult = Int32.Parse(pstrValue, FENREBEXRecordXmlNode.csysCurrentServerCultureInfo);
					}
					break;

				//numeric
				case SqlServerFieldDataType.NUMERIC:
				case SqlServerFieldDataType.DECIMAL:
				case SqlServerFieldDataType.MONEY:
					// All three numeric types come back as double, not decimal, and are parsed
					// with the server culture's decimal separator.
					objResult = Double.Parse(pstrValue, FENREBEXRecordXmlNode.csysCurrentServerCultureInfo);
					break;

				//text
				case SqlServerFieldDataType.DATETIME:
				case SqlServerFieldDataType.SMALLDATETIME:
				case SqlServerFieldDataType.DATE:
					// Date text is parsed with the server culture, so the separator and field
					// order follow that culture's rules.
					objResult = global::System.DateTime.Parse(pstrValue, FENREBEXRecordXmlNode.csysCurrentServerCultureInfo);
					break;

				case SqlServerFieldDataType.UNIQUEIDENTIFIER:
				case SqlServerFieldDataType.VARCHAR:
				case SqlServerFieldDataType.NVARCHAR:
				case SqlServerFieldDataType.TEXT:
				case SqlServerFieldDataType.CHAR:
				case SqlServerFieldDataType.IMAGE:
				case SqlServerFieldDataType.TIMESTAMP:
				case SqlServerFieldDataType.VARBINARY:
					// The text is returned as-is, with no conversion of GUID or binary content.
					objResult = pstrValue;
					break;
			}//switch

			// A type that matched no case above returns null.
			return objResult;
		}//ConvertTextToCSharpType

		//------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// returns strongly-typed sqlite db value
		/// convert from Server field type to type applicable for Mobile sqlite database
		/// </summary>
		public SqliteFieldDataType ConvertToSqliteFieldDataType(SqlServerFieldDataType penmSqlServerFieldDataType)
		{
			// TEXT is the fallback, so any type not listed, including CHAR, maps to TEXT.
			SqliteFieldDataType enmSqliteFieldType = SqliteFieldDataType.TEXT;

			switch (penmSqlServerFieldDataType)
			{
				//integer
				case SqlServerFieldDataType.INT:
				case SqlServerFieldDataType.SMALLINT:
				case SqlServerFieldDataType.TINYINT:
				case SqlServerFieldDataType.BIT:
					enmSqliteFieldType = SqliteFieldDataType.INTEGER;
					break;

				//numeric
				case SqlServerFieldDataType.NUMERIC:
				case SqlServerFieldDataType.DECIMAL:
				case SqlServerFieldDataType.MONEY:
					enmSqliteFieldType = SqliteFieldDataType.NUMERIC;
					break;

				//text
				case SqlServerFieldDataType.DATETIME:
				case SqlServerFieldDataType.SMALLDATETIME:
				// The date types fall through to the text group, so dates are stored as TEXT
				// columns.
				case SqlServerFieldDataType.DATE:


				case SqlServerFieldDataType.UNIQUEIDENTIFIER:
				case SqlServerFieldDataType.VARCHAR:
				case SqlServerFieldDataType.NVARCHAR:
				case SqlServerFieldDataType.TEXT:
				case SqlServerFieldDataType.IMAGE:
				case SqlServerFieldDataType.TIMESTAMP:
				case SqlServerFieldDataType.VARBINARY:
					enmSqliteFieldType = SqliteFieldDataType.TEXT;
					break;
			}//switch

			return enmSqliteFieldType;
		}//ConvertToSqliteFieldDataType

		#endregion
	}
}
