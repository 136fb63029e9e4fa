/*
 * Extends the table-name base with stored select and insert-or-replace SQL text, and adds a helper
 * that opens a connection to a named client profile's database file. The helper looks for
 * RalrivelMobilePro.db3 in the folder that the client profile API reports, opens it only if the
 * file exists, and turns any failure into a MobileProException after disposing whatever connection
 * was made.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using System;
using System.IO;

namespace Ralrivel.MobilePro.Data
{
	public class StaticSqliteStoreV10 : SqliteStoreV10
	{
		#region Properties
		//------------------------------------------------------------------------------------------------------------
		public string	SQLSelectRecord { get; protected set; }
		public string	SQLInsertOrReplaceRecord { get; protected set; }

		#endregion

		#region Constructors
		//------------------------------------------------------------------------------------------------------------
		public StaticSqliteStoreV10( string pstrSqliteTableName, string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord ) : base( pstrSqliteTableName )
		{
			// Both SQL strings are stored as given, and subclasses may replace them through the
			// protected setters.
			SQLSelectRecord			= pstrSqliteSelectRecord;
			SQLInsertOrReplaceRecord	= pstrSqliteInsertOrReplaceRecord;
		}

		#endregion

		#region Methods
		#region Connections and Transactions
		//------------------------------------------------------------------------------------------------------------
		//--- BEGIN for DescriptiveValuesSqliteStore.cs and StatusProgressSqliteStore.cs which were in separate projects prior to migrating into one "Core" project
		//--- OpenConnectionByClientProfileName new method is for use with StaticSqliteStore classes when ActiveClientProfile is used.
		protected MobileProSqliteConnection.MobileProSqliteConnectionV10 OpenConnectionByClientProfileName( string pstrClientProfileName )
		{
			MobileProSqliteConnection.MobileProSqliteConnectionV10	lclsConnection		= null;

			String	strSqliteConnectionDataSource = Path.Combine
					( 
					MobileProApp.Instance.mfptClientProfileHelperAPI.GetDatabaseFolderPath( pstrClientProfileName ),
					"RalrivelMobilePro.db3"
					);

			try
			{
				// A missing file is treated as an error rather than opened. The not-found
				// exception is thrown inside the try, so it reaches the caller wrapped as the
				// inner exception of the profile error below.
				if ( File.Exists( strSqliteConnectionDataSource ) )
				{
					lclsConnection	= MobileProVersionFactory.CreateVersionedObject<MobileProSqliteConnection.MobileProSqliteConnectionV10>();
					lclsConnection.Open( strSqliteConnectionDataSource );
				}
				else
					throw new MobileProException( "DB file '" + strSqliteConnectionDataSource + $"' not found", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}
			catch (Exception ex)
			{
				// When the file was missing or the factory failed, lclsConnection is still null at
				// this point; the same static helper is called in every failure case.
				MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose( lclsConnection );
				throw new MobileProException( "Error opening connection to Sqlite database for MobilePro client profile '" + pstrClientProfileName + "'", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
			}

			// The caller owns the open connection that is returned and must dispose it.
			return lclsConnection;
		}

		#endregion
		//--- END for DescriptiveValuesSqliteStore.cs and StatusProgressSqliteStore.cs which were in separate projects prior to migrating into one "Core" project
		#endregion
	}
}
