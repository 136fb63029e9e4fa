/*
 * Persists the single server configuration row (ID 1) in a client profile's SQLite database and
 * answers version and lock-out questions about it. Creation and upgrade scripts define the table's
 * columns. Readers check for columns added by later upgrades before querying them, so older
 * databases still give answers. Fetch and InsertOrReplace work on a connection or transaction
 * supplied by the caller, while the two client-profile methods open and dispose their own
 * connection. The version checks read the stored app version and compare it, padded by the model
 * class, with the running app's version.
 */
using System;
using System.Data.Common;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Services;
using Ralrivel.MobilePro.Utilities;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Data
{
    internal class RalrivelServerConfigStore : StaticSqliteStoreV10
    {
        #region Data

        // Singleton instance
        public static readonly RalrivelServerConfigStore Instance = new RalrivelServerConfigStore();

        // Constants
        public const string cstrTABLENAME = "RalrivelServerConfig";
        /// <summary>
        /// Each member's ordinal is the column position in cstrSQLITESELECTRECORD, so Fetch casts
        /// it straight to a reader index; reordering either one alone makes Fetch read the wrong
        /// columns.
        /// </summary>
        enum FieldListIndex
        {
            // order of fields in field list must coordinate with index property
            ID, RalrivelWebServerURL, ActiveMobileProVersionNumber, ActiveMobileProAppVersion, IsActiveConfiguration, IsUserLockedOut
        }

        /// <summary>
        /// ID defaults to 1, and every method here reads or writes only ID 1, so the table holds
        /// one configuration row. WITHOUT ROWID makes ID the table's actual key, and the CHECK
        /// constraints reject flags other than 0 or 1 and version numbers below 1.
        /// </summary>
        public const string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE = @"
                CREATE TABLE RalrivelServerConfig (
                    ID                             INTEGER           PRIMARY KEY DEFAULT (1),
                    RalrivelWebServerURL         VARCHAR (500)     COLLATE NOCASE NOT NULL DEFAULT(''),
                    ActiveMobileProVersionNumber   INTEGER           NOT NULL CHECK (ActiveMobileProVersionNumber >= 1) DEFAULT (1),
                    ActiveMobileProAppVersion      VARCHAR (50)      COLLATE NOCASE NOT NULL DEFAULT('000000.000000.000000'),
                    IsActiveConfiguration          INTEGER           NOT NULL CHECK (IsActiveConfiguration = 1 OR IsActiveConfiguration = 0) DEFAULT (1),
                    IsUserLockedOut                INTEGER           NOT NULL CHECK (IsUserLockedOut = 1 OR IsUserLockedOut = 0) DEFAULT (0)
                ) WITHOUT ROWID;
            ";

        /// <summary>
        /// Upgrade script for databases created without the app-version column; both the column
        /// default and the follow-up UPDATE put the uninitialized version on existing rows, so any
        /// real app version compares as newer.
        /// </summary>
        public const string cstrUpgradeRalrivelServerConfigStoreToV1_13_4 = @"alter table RalrivelServerConfig add column
                ActiveMobileProAppVersion    VARCHAR (50)      COLLATE NOCASE NOT NULL DEFAULT('000000.000000.000000');
                UPDATE RalrivelServerConfig set ActiveMobileProAppVersion = '000000.000000.000000';";

        /// <summary>
        /// Adds both flags with the defaults a new row gets, active and not locked out.
        /// AddDBColumnToSQLiteDBTable runs such a script only when the named column is absent,
        /// since SQLite rejects adding a column that already exists.
        /// </summary>
        public const string cstrUpgradeRalrivelServerConfigStoreToV1_15_1 = @"alter table RalrivelServerConfig add column     IsActiveConfiguration           INTEGER           NOT NULL CHECK (IsActiveConfiguration = 1 OR IsActiveConfiguration = 0) DEFAULT (1);
                  update RalrivelServerConfig set IsActiveConfiguration=1;
                  alter table RalrivelServerConfig add column     IsUserLockedOut                 INTEGER           NOT NULL CHECK (IsUserLockedOut = 1 OR IsUserLockedOut = 0) DEFAULT (0);
                  update RalrivelServerConfig set IsUserLockedOut=0;";

        const string cstrSQLITESELECTRECORD = "SELECT ID, RalrivelWebServerURL, ActiveMobileProVersionNumber, ActiveMobileProAppVersion, IsActiveConfiguration, IsUserLockedOut FROM RalrivelServerConfig";
        const string cstrSQLITEINSERTORREPLACERECORD = @"
                INSERT OR REPLACE INTO RalrivelServerConfig (ID, RalrivelWebServerURL, ActiveMobileProVersionNumber, ActiveMobileProAppVersion, IsActiveConfiguration, IsUserLockedOut) 
                VALUES (@ID, @RalrivelWebServerURL, @ActiveMobileProVersionNumber, @ActiveMobileProAppVersion, @IsActiveConfiguration, @IsUserLockedOut);
            ";

        #endregion


        #region Methods

        // -------------------------------------------------
        public RalrivelServerConfigStore()
                            : base(cstrTABLENAME,
                                cstrSQLITESELECTRECORD,
                                cstrSQLITEINSERTORREPLACERECORD)
        {

        }

        // -------------------------------------------------
        public RalrivelServerConfigModel Fetch(MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // Stays null when no row with ID 1 exists, so callers get null rather than an
            // exception for an empty table.
            RalrivelServerConfigModel l_sqlRalrivelServerConfigModel = null;

            // Set to each field just before it is read, so the exception message names the column
            // that failed to convert.
            FieldListIndex? l_enmFieldListIndex = null;

            // Use sequential reading of dataset - we are only expecting one record to return
            using (var l_sqlDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE ID=1"))
            {
                if (l_sqlDataReader.Read())
                {

                    try
                    {
                        l_sqlRalrivelServerConfigModel = new RalrivelServerConfigModel();

                        l_enmFieldListIndex = FieldListIndex.RalrivelWebServerURL;
                        l_sqlRalrivelServerConfigModel.RalrivelWebServerURL = l_sqlDataReader.GetString((int)l_enmFieldListIndex);

                        l_enmFieldListIndex = FieldListIndex.ActiveMobileProVersionNumber;
                        // The stored integer is cast to the enum without a range check; the CHECK
                        // constraint only guarantees it is at least 1.
                        l_sqlRalrivelServerConfigModel.ActiveMobileProVersion = (MobileProVersion)l_sqlDataReader.GetInt32((int)l_enmFieldListIndex);

                        l_enmFieldListIndex = FieldListIndex.ActiveMobileProAppVersion;
                        l_sqlRalrivelServerConfigModel.ActiveMobileProAppVersion = l_sqlDataReader.GetString((int)l_enmFieldListIndex);

                        l_enmFieldListIndex = FieldListIndex.IsActiveConfiguration;
                        // Any stored value other than 1 reads as false; the same rule applies to
                        // IsUserLockedOut below.
                        l_sqlRalrivelServerConfigModel.IsActiveConfiguration = l_sqlDataReader.GetInt32((int)l_enmFieldListIndex) == 1;

                        l_enmFieldListIndex = FieldListIndex.IsUserLockedOut;
                        l_sqlRalrivelServerConfigModel.IsUserLockedOut = l_sqlDataReader.GetInt32((int)l_enmFieldListIndex) == 1;
                    }
                    catch (Exception ex)
                    {
                        // The URL is empty if the failure came before it was read; the original
                        // exception is kept as the inner exception.
                        throw new MobileProException(FormatFetchDataExceptionMessage(l_sqlRalrivelServerConfigModel?.RalrivelWebServerURL, null, l_enmFieldListIndex?.ToString(), ex), ex);
                    }
                }
            }

            return l_sqlRalrivelServerConfigModel;
        }

        // -------------------------------------------------
        public int InsertOrReplace(MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, RalrivelServerConfigModel psqlRalrivelServerConfigModel)
        {
            // The ID is fixed at 1, so INSERT OR REPLACE overwrites the one configuration row
            // instead of adding another. Booleans are written as 1 or 0 to satisfy the CHECK
            // constraints, and the result is whatever the transaction's Execute returns.
            return psqlMobileProSqliteTransactionV10.Execute(cstrSQLITEINSERTORREPLACERECORD,
                    1,
                    psqlRalrivelServerConfigModel.RalrivelWebServerURL,
                    psqlRalrivelServerConfigModel.ActiveMobileProVersion,
                    psqlRalrivelServerConfigModel.ActiveMobileProAppVersion,
                    psqlRalrivelServerConfigModel.IsActiveConfiguration ? 1 : 0,
                    psqlRalrivelServerConfigModel.IsUserLockedOut ? 1 : 0);
        }

        // -------------------------------------------------
        public bool ActiveClientProfileExists(MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            long l_intRecordCount;
            string l_strActiveCientProfileSQL;
            SqliteSchemaUtilV10 l_enmSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();

            // Databases without IsActiveConfiguration, created before the 1.15.1 upgrade script,
            // count any row with ID 1 as active.
            if (l_enmSqliteSchemaUtilV10.ColumnExists(psqlMobileProSqliteConnectionV10, cstrTABLENAME, "IsActiveConfiguration"))
            {
                l_strActiveCientProfileSQL = "SELECT count(*) FROM RalrivelServerConfig WHERE ID=1 and IsActiveConfiguration=1";
            }
            else
            {
                l_strActiveCientProfileSQL = "SELECT count(*) FROM RalrivelServerConfig WHERE ID=1";
            }

            // An uninitialized database counts as having no profile, and the count query is not
            // run.
            l_intRecordCount = psqlMobileProSqliteConnectionV10.IsDatabaseInitialized() ? psqlMobileProSqliteConnectionV10.ExecuteScalar<long>(l_strActiveCientProfileSQL) : 0;

            // Because ID is the key, the count can only be 0 or 1.
            return l_intRecordCount == 1;
        }

        // -------------------------------------------------
        // Adds a column to a MobilePro SQLite DB Table - eventually may want to use something like entity framework for managing this
        //  type model.
        // -------------------------------------------------
        public void AddDBColumnToSQLiteDBTable(MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10,
            string pstrColumnName, string pstrSQliteAlterTableAddColumnsSQLStatements)
        {
            // Only the named column is checked; when a script adds several columns, the others are
            // taken to exist whenever that one does.
            if (!MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().ColumnExists(psqlMobileProSqliteTransactionV10, cstrTABLENAME, pstrColumnName))
            {
                psqlMobileProSqliteTransactionV10.Execute(pstrSQliteAlterTableAddColumnsSQLStatements);
            }
        }

        // -------------------------------------------------
        public string GetActiveMobileProApplicationVersionNumber(MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            SqliteSchemaUtilV10 l_enmSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            string l_strActiveMobileProApplicationVersionNumber = String.Empty;
            // Before the 1.13.4 upgrade this column is missing, and the uninitialized version is
            // returned, so any real app version compares as newer.
            if (l_enmSqliteSchemaUtilV10.ColumnExists(psqlMobileProSqliteConnectionV10, cstrTABLENAME, "ActiveMobileProAppVersion"))
            {
                return psqlMobileProSqliteConnectionV10.ExecuteScalar<string>("SELECT ActiveMobileProAppVersion FROM RalrivelServerConfig WHERE ID=1");
            }
            else
            {
                return RalrivelServerConfigModel.cstrMobileProAppVersion_Uninitialized;
            }
        }

        public bool IsMobileProAppVersionUpgradeRequired(MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // Only the padding method of the app-wide model is used here; its stored fields play
            // no part.
            string l_strActiveMobileProAppVersion = MobileProApp.Instance.msqlRalrivelServerConfigModel.GetComparableActiveMobileProAppVersion(GetActiveMobileProApplicationVersionNumber(psqlMobileProSqliteConnectionV10));
            string l_strAppVersion = MobileProApp.Instance.msqlRalrivelServerConfigModel.GetComparableActiveMobileProAppVersion(DependencyService.Get<IAppVersionProvider>().AppVersion);

            // True when the stored version sorts before the running one. Example: stored
            // "000001.000015.000001" against the app's "1.16.1", padded to "000001.000016.000001",
            // compares negative, so an upgrade is required; equal versions give false.
            return string.Compare(l_strActiveMobileProAppVersion, l_strAppVersion) < 0;
        }

        // -------------------------------------------------
        // In case the cstrTABLENAME database doesn't initialize correctly, this method allows the caller
        // to set an override connection
        // -------------------------------------------------
        public RalrivelServerConfigModel FetchByClientProfileName(string pstrClientProfileName)
        {
            // Declared before the try so the catch and finally blocks can dispose it; it stays
            // null if opening fails.
            var l_sqlMobileProSqliteConnectionV10 = (MobileProSqliteConnection.MobileProSqliteConnectionV10)null;

            RalrivelServerConfigModel l_sqlRalrivelServerConfig = null;

            try
            {
              
                // Open connection
                l_sqlMobileProSqliteConnectionV10 = OpenConnectionByClientProfileName(pstrClientProfileName);
               

                // Read DataSet
                l_sqlRalrivelServerConfig = Fetch(l_sqlMobileProSqliteConnectionV10);

                // Close Connection
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(l_sqlMobileProSqliteConnectionV10);

            }
            catch (Exception ex)
            {
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(l_sqlMobileProSqliteConnectionV10);
                // Wraps any open or read failure with the profile name; a null result from Fetch
                // is returned as is, not thrown.
                throw new MobileProException("Error loading RalrivelServerConfigModel for MobilePro client profile '" + pstrClientProfileName + "'", ex);
            }
            finally
            {
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(l_sqlMobileProSqliteConnectionV10);
            }

            return l_sqlRalrivelServerConfig;
        }

        // -------------------------------------------------
        // In case the cstrTABLENAME database doesn't initialize correctly, this method allows the caller
        // to set an override connection
        // -------------------------------------------------
        public bool FetchIsUserLockedOut(string pstrClientProfileName)
        {
            var l_sqlMobileProSqliteConnectionV10 = (MobileProSqliteConnection.MobileProSqliteConnectionV10)null;

            // The flag is read as a single column rather than through Fetch, so only
            // IsUserLockedOut has to exist; any value other than 1 means not locked out.
            bool l_blnIsUserLockedOut = false;

            try
            {

                // Open connection
                l_sqlMobileProSqliteConnectionV10 = OpenConnectionByClientProfileName(pstrClientProfileName);


                // Read DataSet
                l_blnIsUserLockedOut = l_sqlMobileProSqliteConnectionV10.ExecuteScalar<int>("SELECT IsUserLockedOut FROM RalrivelServerConfig WHERE ID=1") == 1;
           
            }
            catch (Exception ex)
            {
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(l_sqlMobileProSqliteConnectionV10);
                // A failure is wrapped with the profile name rather than reported as not locked
                // out.
                throw new MobileProException("Error fetching RalrivelServerConfig.IsUserLockedOut for MobilePro client profile '" + pstrClientProfileName + "'", ex);
            }
            finally
            {
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(l_sqlMobileProSqliteConnectionV10);
            }

            return l_blnIsUserLockedOut;
        }

        #endregion
    }
}
