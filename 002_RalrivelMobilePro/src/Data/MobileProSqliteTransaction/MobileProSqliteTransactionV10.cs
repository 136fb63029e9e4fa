using Microsoft.Data.Sqlite;
using System;
using System.Threading;
using Ralrivel.MobilePro.Utilities;
using System.Data.Common;

namespace Ralrivel.MobilePro.Data.MobileProSqliteTransaction
{
	//--- new MobileProSqliteTransaction with SQLite commands wrapped with semaphore-lock
	public class MobileProSqliteTransactionV10 : MobileProSqliteConnection.MobileProSqliteConnectionV10
	{
		#region Constants
		//--------------------------------------	
		private const int cintTransactionWaitTimeoutMilliseconds = 10000;
		/// <summary>
		/// Kept for reference; nothing in this class reads it.
		/// </summary>
		private const int cintBeginSqliteTransactionWaitMilliseconds = 200;  //--- not used since changing MobileProException message accordingly
		private const int cintNoActiveSqliteTransaction = -1;
		//--------------------------------------	

		#endregion

		#region Members
		//--------------------------------------	
		private static volatile int mintActiveSqliteTransactionOwnerThreadID = cintNoActiveSqliteTransaction;  // -1 indicates no active transaction

		//--------------------------------------	
		public SqliteTransaction msqlSqliteTransaction;

		private static volatile SemaphoreSlim msysSemaphoreSlim = new SemaphoreSlim( 1, 1 );
		//--------------------------------------	
		#endregion

		#region Properties
		//------------------------------------------------------------------------------------------------------------
		/// <summary>
		/// returns TRUE if transaction is active and executing on current thread
		/// </summary>
		public bool IsTransactionActiveAndOnCurrentThread { get { return ( msqlSqliteTransaction != null && Environment.CurrentManagedThreadId == mintActiveSqliteTransactionOwnerThreadID ); } }
		#endregion

		#region Constructors
		//------------------------------------------------------------------------------------------------------------
		public MobileProSqliteTransactionV10() : base()
		{
		}
		#endregion

		#region Methods

		public override void Open(string pstrDataSourceSqliteDBFilePathAndName, bool pblnAllowConcurrentConnectionPerThread = false )
		{
			base.Open( pstrDataSourceSqliteDBFilePathAndName, pblnAllowConcurrentConnectionPerThread );
		}

		#region SqliteDBTransaction methods
		//------------------------------------------------------------------------------------------------------------
		public void BeginSqliteTransaction( global::System.Data.IsolationLevel penmIsolationLevel = global::System.Data.IsolationLevel.ReadCommitted )
		{
			VerifySqliteConnection();

			if ( mintActiveSqliteTransactionOwnerThreadID == Environment.CurrentManagedThreadId )
			{
				throw new Exception( $"Attempted to {nameof( MobileProSqliteTransactionV10 )}.{nameof( BeginSqliteTransaction )}() on a thread already having an active Sqlite transaction. Deadlock condition could result." );
			}

			//--- waits if SqliteTransaction exists from another thread
			msysSemaphoreSlim.Wait();

			//--- second check in case deadlock was broken and another sqlite transaction was already created on this thread
			if ( IsTransactionActiveAndOnCurrentThread )
			{
				throw new MobileProException( "Error attempting to start a second Sqlite DB Transaction on a single thread. Only one sqlite transaction or connnection per thread is supported at a time.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT );
			}

			// The owner thread is recorded only after the semaphore is held, so only one thread
			// can own it at a time.
			mintActiveSqliteTransactionOwnerThreadID = Environment.CurrentManagedThreadId;

			try
			{
				// If BeginTransaction throws, the semaphore is released below so other threads are
				// not blocked.
				msqlSqliteTransaction	= msqlSQLiteConnection.BeginTransaction( penmIsolationLevel );
			}
			catch ( Exception ex )
			{
				mintActiveSqliteTransactionOwnerThreadID = cintNoActiveSqliteTransaction;
				msysSemaphoreSlim.Release();
				
				// A "locked" message is reported as a timeout caused by another open connection or
				// transaction.
				if ( ex.Message.Contains( "is locked" ) )
				{
					throw new MobileProException( "Timeout occurred starting Sqlite DB Transaction due to existing active database connection or transaction on the same thread.", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT );
				}

				throw new MobileProException( "Error starting Sqlite DB Transaction", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT );
			}
		}

		//------------------------------------------------------------------------------------------------------------
		public void CommitSqliteTransaction()
		{
			VerifySqliteTransaction();
			// Commit, then dispose of the transaction and connection, before the owner is cleared
			// and the semaphore released; the release must stay last.
			msqlSqliteTransaction.Commit();
			msqlSqliteTransaction.Dispose();
			msqlSqliteTransaction	= null;

			Dispose();

			mintActiveSqliteTransactionOwnerThreadID = cintNoActiveSqliteTransaction; 

			msysSemaphoreSlim.Release();
		}

		//------------------------------------------------------------------------------------------------------------
		public void RollbackAndDisposeTransaction()
		{
			//--- Rolls back and disposes of the SqliteDBTransaction object
			//--- if the TransactionObject is already disposed, doesn't do anything.
			if ( IsTransactionActiveAndOnCurrentThread )
			{
				//--- transaction exists with active connection on this thread
				try
				{
					msqlSqliteTransaction.Rollback();
				}
				finally
				{
					// The owner is cleared before the semaphore is released so a waiting thread never
					// finds a stale owner.
					mintActiveSqliteTransactionOwnerThreadID = cintNoActiveSqliteTransaction;
					try
					{
						msqlSqliteTransaction.Dispose();
						msqlSqliteTransaction	= null;

						Dispose();
					}
					finally
					{
						msysSemaphoreSlim.Release();
					}
				}
			}
			else if ( msqlSqliteTransaction != null )
			{
				//--- assert TRANSACTION exists where connection does NOT exist (from another thread) 

				msqlSqliteTransaction.Dispose();
				// Here the calling thread does not own the semaphore, so only local objects are
				// freed.
				msqlSqliteTransaction	= null;

				Dispose();

				//--- DO NOT RELEASE SEMAPHORE - release should only occur on a thread owning the transaction
			}
		}

		//--------------------------------------------------------
		public static void RollbackAndDisposeTransaction( MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 )
		{
			// Null is allowed so cleanup code can call this without checking first.
			if ( psqlMobileProSqliteTransactionV10 != null )
				psqlMobileProSqliteTransactionV10.RollbackAndDisposeTransaction();
		}
		#endregion

		#region Protected methods
		//------------------------------------------------------------------------------------------------------------
		protected override SqliteCommand CreateSqliteCommand( string pstrSQLiteQuery )
		{
			// Every command is bound to the current transaction, which may be null when no
			// transaction is active.
			return new SqliteCommand( pstrSQLiteQuery, msqlSQLiteConnection, msqlSqliteTransaction );
		}

		//------------------------------------------------------------------------------------------------------------
		protected void VerifySqliteTransaction()
		{
			VerifySqliteConnection();

			if ( !IsTransactionActiveAndOnCurrentThread )
			{
				// The connection is disposed before throwing, so this object cannot be used again
				// after misuse.
				if ( !mblnIsDisposed )
					Dispose();

				if( Environment.CurrentManagedThreadId != mintActiveSqliteTransactionOwnerThreadID )
				{
					throw new Exception( "Attempted to access the Sqlite database using MobileProSqliteTransactionV10 with a transaction started on another thread" );
				}
				//--- throws exception: Overall framework design is for a Transaction to be created at the level in which an event takes place or that you are invoking to use Sqlite db, Then pass that transaction down to the methods handling that event...
				throw new Exception( "Attempted to access the Sqlite database using MobileProSqliteTransactionV10 with no active Sqlite transaction" );
			}
		}
		#endregion

		#region Protected and Overriden Methods
		//------------------------------------------------------------------------------------------------------------
		protected override void Dispose( bool pblnDisposing )
		{
			if ( !mblnIsDisposed )
			{
				if ( pblnDisposing )
				{
					// A transaction owned by another thread is not touched here; that thread must
					// roll it back or commit it.
					bool lblnReleaseSemaphore = false;
					if ( IsTransactionActiveAndOnCurrentThread )
					{
						msqlSqliteTransaction.Dispose();
						msqlSqliteTransaction	= null;
						lblnReleaseSemaphore = true;
					}

					//--- dispose of connection which you started
					base.Dispose( pblnDisposing );

					if ( lblnReleaseSemaphore )
					{
						mintActiveSqliteTransactionOwnerThreadID = cintNoActiveSqliteTransaction;
						msysSemaphoreSlim.Release();
					}
				}
			}
		}

		#endregion
		#endregion Methods
	}
}
