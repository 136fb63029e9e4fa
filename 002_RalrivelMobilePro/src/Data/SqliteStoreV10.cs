/*
 * Holds small types shared by the SQLite data layer. An abstract base keeps a table name and
 * builds fetch-error messages from it, and three event objects carry data between the sync and
 * update code. The update event holds an entity name and an optional record ID, the key-swap event
 * collects old and new primary keys in parallel lists, and the upload error event records the
 * app's active client profile counter at the moment it is created.
 */
using Ralrivel.DataTransferService;
using System;

namespace Ralrivel.MobilePro.Data
{
	//--- SqliteStoreV10 
	public abstract class SqliteStoreV10
	{
		#region Properties
		//------------------------------------------------------------------------------------------------------------
		public string		SQLTableName { get; protected set; }

		#endregion

		#region Constructors
		//------------------------------------------------------------------------------------------------------------
		public SqliteStoreV10( string pstrSqliteTableName )
		{
			SQLTableName		= pstrSqliteTableName;				
		}
		#endregion

		#region Methods
		//------------------------------------------------------------------------------------------------------------
		protected string FormatFetchDataExceptionMessage
		(
			string pstrDataRecordName, 
			string pstrDataRecordID, 
			string pstrNameofLastFieldRetrievedFromSqliteDataReader, 
			Exception ex
		)
		{
			// Example: with table 'Customer', a null name, ID "42" and column "Phone", the message
			// is: Sqlite error fetching 'Customer' record ID='42'. Error loading column 'Phone'.
			String	strExceptionMsg = "Sqlite error fetching '" + SQLTableName + "' record";

			// A null name leaves out the name part, but an empty name is shown as '(blank)'.
			if( pstrDataRecordName != null )
				strExceptionMsg += " '" + ( string.IsNullOrEmpty( pstrDataRecordName ) ?	"(blank)" : pstrDataRecordName ) + "'";

			// The ID is added only when the name is null or empty, so a record with a real name is
			// never identified by its ID as well.
			if( string.IsNullOrEmpty( pstrDataRecordName ) && 
				!string.IsNullOrEmpty( pstrDataRecordID ) )
				strExceptionMsg += " ID='" + pstrDataRecordID + "'";

			if (!string.IsNullOrEmpty(pstrNameofLastFieldRetrievedFromSqliteDataReader))
				strExceptionMsg += ". Error loading column '" + pstrNameofLastFieldRetrievedFromSqliteDataReader + "'.";

			return strExceptionMsg;
		}

		#endregion
	}


	//--- SqliteStoreSqliteDBDataUpdateEvent
	public class SqliteStoreSqliteDBDataUpdateEvent
	{
		#region Members
		//------------------------------------------------------------------------------------------------------------
		public string	mstrEntity;
		/// <summary>
		/// This stays null for an update of the whole entity; it holds a boxed string or int when
		/// one record changed.
		/// </summary>
		private	object	mobjUpdatedRecordID;

		#endregion

		#region Constructors
		//------------------------------------------------------------------------------------------------------------
		public SqliteStoreSqliteDBDataUpdateEvent( string pstrEntity )
		{
			mstrEntity = pstrEntity;
		}
		//------------------------------------------------------------------------------------------------------------
		public bool IsSingleRecordUpdate { get { return ( mobjUpdatedRecordID == null ? false : true ); } }

		//------------------------------------------------------------------------------------------------------------
		public SqliteStoreSqliteDBDataUpdateEvent( string pstrEntity, 
			object pobjUpdatedRecordID )
		{
			mobjUpdatedRecordID	= pobjUpdatedRecordID;
			mstrEntity = pstrEntity;
		}

		//------------------------------------------------------------------------------------------------------------
		public string UpdatedRecordIDString { get { return (string) mobjUpdatedRecordID; } }

		//------------------------------------------------------------------------------------------------------------
		public int UpdatedRecordIDInt { get { return (int) mobjUpdatedRecordID; } }

		#endregion
	}


	//--- ServerSyncRecordPrimaryKeySwappedEvent
	//--- support swapping Primary Keys (ID fields) during client sync without reliance on Mongo _PROTOServerVersion_
	//--- statefully maintain built-up list of records where the ID (i.e., Primary key) changed for Apply in SqliteDBConnection.SyncUpdateStagedRecordIDs() 
	//--- changing a Primary Key occurs when the staged record is an INSERT during client sync
	public class ServerSyncRecordPrimaryKeySwappedEvent
	{
		#region Properties
		//------------------------------------------------------------------------------------------------------------
		public global::System.Collections.Generic.List<string> SQLTableNames { get; protected set; }
		#endregion

		#region Members
		//------------------------------------------------------------------------------------------------------------
		public global::System.Collections.Generic.List<object> mlstOldIDValues;
		/// <summary>
		/// Index i in each of the four lists describes the same changed record, so the lists stay
		/// aligned only if entries are added through AppendIDChangedRecord.
		/// </summary>
		public global::System.Collections.Generic.List<object> mlstNewIDValues;
		public global::System.Collections.Generic.List<string> mlstIDFieldColumnNames;
		#endregion

		#region Constructors
		//------------------------------------------------------------------------------------------------------------
		public ServerSyncRecordPrimaryKeySwappedEvent()
		{
			mlstOldIDValues			= new global::System.Collections.Generic.List<object>();
			mlstNewIDValues			= new global::System.Collections.Generic.List<object>();
			SQLTableNames			= new global::System.Collections.Generic.List<string>();
			mlstIDFieldColumnNames	= new global::System.Collections.Generic.List<string>();
		}
		#endregion

		#region Methods
		//------------------------------------------------------------------------------------------------------------
		public void AppendIDChangedRecord( string pstrTableName, string pstrIDFieldName, object pobjOldIDValue, object pobjNewIDValue )
		{
			// Appends one entry to each list in turn, keeping the shared index in step. Duplicate
			// entries are not checked.
			mlstOldIDValues.Add( pobjOldIDValue );
			mlstNewIDValues.Add( pobjNewIDValue );
			SQLTableNames.Add( pstrTableName );
			mlstIDFieldColumnNames.Add( pstrIDFieldName );
		}

		#endregion
	}


	//--- from SqliteDBConnection.cs's SqliteDBConnectionV9
	//------------------------------------------------------------------------------------------------------------
	public class UploadSyncQueueErrorEvent
	{
		#region Members
		//------------------------------------------------------------------------------------------------------------
		public System.UploadSyncQueue.UploadSyncQueueModelV10 msqlUploadSyncQueueModelV10;
		public bool mblnIsRepeatedError;
		/// <summary>
		/// The counter is read once, at construction, so a handler can compare it with the current
		/// value to tell whether the active client profile changed since the error was raised.
		/// </summary>
		public int	mintActiveClientProfileCounterAtEvent;
		#endregion

		#region Constructors
		//------------------------------------------------------------------------------------------------------------
		public UploadSyncQueueErrorEvent( System.UploadSyncQueue.UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, 
			bool pblnIsRepeatedError )
		{
			mblnIsRepeatedError				= pblnIsRepeatedError;
			msqlUploadSyncQueueModelV10		= psqlUploadSyncQueueModelV10;
			mintActiveClientProfileCounterAtEvent = MobileProApp.Instance.mintActiveClientProfileCounter;
		}

		#endregion
	}

}
