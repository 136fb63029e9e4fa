/*
 * Keeps application settings in a SQLite table keyed case-insensitively by SettingKey, and maps
 * both table rows and data-transfer XML records into MProApplicationSettingModelV10 objects. Reads
 * either load whole models through LoadDataModelFromDataReader or pull one value through
 * FetchApplicationSettingValue. Writes go through InsertOrReplace, which MergeAppSettings calls
 * after comparing the incoming setting with the stored row. The base class returns fixed values
 * for several settings, and subclasses V12, V13, V15 and V17 override some of them to read the
 * table, so the subclass that is instantiated decides where those values come from.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Core;
using Ralrivel.DataTransferService;

namespace Ralrivel.MobilePro.Data.Application.MProApplicationSetting
{
    public class MProApplicationSettingStoreV10 : StaticSqliteStoreV10
    {
        #region Sqlite SQL Queries

        public const string cstrTABLENAME = "MProApplicationSetting";
        /// <summary>
        /// Creates the table and also a view named ApplicationSetting over it. NOCASE on SettingKey
        /// makes the primary key and every WHERE SettingKey lookup case-insensitive, which matches
        /// the OrdinalIgnoreCase dictionaries built below. WITHOUT ROWID stores the rows clustered
        /// on that key.
        /// </summary>
        public const string cstrSQLITEINITIALIZETABLE_MOBILEVERSIONONE =
            @"CREATE TABLE " + cstrTABLENAME + @" (
                SettingKey          VARCHAR (50)  COLLATE NOCASE PRIMARY KEY,
                Value               VARCHAR (200) COLLATE NOCASE NOT NULL DEFAULT (''),  
                DataType            VARCHAR (10) COLLATE NOCASE NOT NULL DEFAULT (''),
                Comments            TEXT COLLATE NOCASE NOT NULL DEFAULT (''),
                SelectList          VARCHAR (255) COLLATE NOCASE NOT NULL DEFAULT (''),
                IsLocked            BIT NOT NULL DEFAULT ('0'),
                DisplayOrder        SMALLINT NOT NULL DEFAULT ('0'),
                TextValue           TEXT COLLATE NOCASE NOT NULL DEFAULT (''),
                Label               VARCHAR(50) COLLATE NOCASE NOT NULL DEFAULT ('')) WITHOUT ROWID;" +
            "CREATE VIEW ApplicationSetting AS SELECT * FROM MProApplicationSetting;";

        /// <summary>
        /// Ends at the table name with no WHERE, ORDER BY or semicolon, so clauses can be appended
        /// after it.
        /// </summary>
        private const string cstrSQLITESELECTRECORD =
            "SELECT SettingKey, Value, DataType, Comments, SelectList, IsLocked, DisplayOrder, TextValue, Label FROM " + cstrTABLENAME;

       /// <summary>
       /// INSERT OR REPLACE removes any row with the same SettingKey, compared case-insensitively,
       /// and inserts this one, so one statement both adds and updates. InsertOrReplace passes its
       /// values in this same column order.
       /// </summary>
       private const string cstrSQLITEINSERTORREPLACERECORD = @"
                INSERT OR REPLACE INTO " + cstrTABLENAME + @" (SettingKey, Value, DataType, Comments, SelectList, IsLocked, DisplayOrder, TextValue, Label) 
                VALUES (@SettingKey, @Value, @DataType, @Comments, @SelectList, @IsLocked, @DisplayOrder, @TextValue, @Label);
            ";

        #endregion

        #region Application Settings Placeholders

        /// <summary>
        /// Setting keys as compile-time constants; the readonly strings below are instance fields,
        /// reachable only through a store object.
        /// </summary>
        public const string cstrEnableCalendarApplicationSetting = "MobilePro.EnableCalendar";
        public const string cstrCalendarNameApplicationSetting = "MobilePro.CalendarName";
        public const string cstrCalendarReminderOffsetInMinsApplicationSetting = "MobilePro.CalendarReminderOffsetInMins";

        public readonly string cstrAttachmentSyncApplicationSetting = "MobilePro.AttachmentSyncLevel";
        public readonly string cstrAttachmentSyncLevelOnDemandValue = "On Demand";
        public readonly string cstrAttachmentSyncLevelWifiOnlyValue = "Wifi Only";
        public readonly string cstrAttachmentSyncLevelAlwaysValue = "Always";


        public readonly string cstrProjectSyncLevelApplicationSetting = "MobilePro.ProjectSyncLevel";
        public readonly string cstrProjectSyncLevelMyProjectsValue = @"My Projects";



        #endregion


        #region Database Access Methods

        public MProApplicationSettingStoreV10() : base(
            cstrTABLENAME,
            cstrSQLITESELECTRECORD,
            cstrSQLITEINSERTORREPLACERECORD) { }

        #endregion

        #region Fetch From Database Methods

        /// <summary>
        /// Returns the first matching row by DisplayOrder, or null if none. A null or empty key
        /// adds no WHERE, so the result is then the setting with the lowest DisplayOrder in the
        /// table. Single quotes are doubled for the SQL literal: key A'B becomes 'A''B'.
        /// </summary>
        public MProApplicationSettingModelV10 Fetch(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrSettingKey = "")
        {
            string strQuery = SQLSelectRecord;
            strQuery += string.IsNullOrEmpty(pstrSettingKey) ? string.Empty : " WHERE SettingKey = '" + pstrSettingKey.Replace("'", "''") + "'";
            strQuery += " ORDER BY DisplayOrder ASC";

            MProApplicationSettingModelV10 pqlLocalMobileAppVersionModelV10 = null;
            Dictionary<string, int> dictColumnOrdinals;
            using (SqliteDataReader psqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(strQuery))
            {
                // Read is called only once, so at most one row is loaded, and ordinals are taken
                // only when a row exists.
                if (psqlSqliteDataReader.Read())
                {
                    dictColumnOrdinals = psqlSqliteDataReader.GetCaseInsensitiveColumnOrdinals();
                    pqlLocalMobileAppVersionModelV10 = LoadDataModelFromDataReader(psqlSqliteDataReader, dictColumnOrdinals);
                }
            }
            return pqlLocalMobileAppVersionModelV10;
        }
        /// <summary>
        /// Returns null, not an empty dictionary, when the table has no rows, so callers must check
        /// for null. Keys compare OrdinalIgnoreCase, which is consistent with the NOCASE primary
        /// key, so Add cannot meet a duplicate read from this table.
        /// </summary>
        public Dictionary<string, MProApplicationSettingModelV10> FetchAll(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            string strQuery = SQLSelectRecord;
            strQuery += " ORDER BY DisplayOrder ASC";

            MProApplicationSettingModelV10 psqlApplicationSettingModelV10;
            Dictionary<string, MProApplicationSettingModelV10> dictApplicationSettingsV10 = null;
            Dictionary<string, int> dictColumnOrdinals;

            using (SqliteDataReader psqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(strQuery))
            {
                dictColumnOrdinals = psqlSqliteDataReader.GetCaseInsensitiveColumnOrdinals();
                if (psqlSqliteDataReader.HasRows)
                {
                    dictApplicationSettingsV10 = new Dictionary<string, MProApplicationSettingModelV10>(StringComparer.OrdinalIgnoreCase);
                    while (psqlSqliteDataReader.Read())
                    {
                        psqlApplicationSettingModelV10 = LoadDataModelFromDataReader(psqlSqliteDataReader, dictColumnOrdinals);
                        dictApplicationSettingsV10.Add(psqlApplicationSettingModelV10.mstrSettingKey, psqlApplicationSettingModelV10);
                    }
                }
            }
            return dictApplicationSettingsV10;
        }

        /// <summary>
        /// Maps the current reader row to a new model. strColumn is assigned inside each indexer,
        /// so if a lookup, read or parse fails, the message names the column being read. Failures
        /// are rethrown as MobileProException with the inner exception kept, and the key and value
        /// are passed along once they have been read.
        /// </summary>
        private MProApplicationSettingModelV10 LoadDataModelFromDataReader(
            SqliteDataReader psqlSqliteDataReader, Dictionary<string, int> pdictColumnOrdinals)
        {
            MProApplicationSettingModelV10 psqlApplicationSettingModelV10 = null;
            string strColumn = null;
            try
            {
                psqlApplicationSettingModelV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingModelV10>();
                psqlApplicationSettingModelV10.mstrSettingKey = psqlSqliteDataReader.GetString(pdictColumnOrdinals[strColumn = "SettingKey"]);
                psqlApplicationSettingModelV10.mstrValue = psqlSqliteDataReader.GetString(pdictColumnOrdinals[strColumn = "Value"]);
                // Value is read a second time so that mstrOriginalValue starts equal to mstrValue.
                psqlApplicationSettingModelV10.mstrOriginalValue = psqlSqliteDataReader.GetString(pdictColumnOrdinals[strColumn = "Value"]);
                // Enum.Parse accepts the stored text as an enum name or a number; text matching
                // neither throws, and the error is reported against the DataType column.
                psqlApplicationSettingModelV10.menmDataType = (ApplicationSettingDataType)Enum.Parse(typeof(ApplicationSettingDataType), psqlSqliteDataReader.GetString(pdictColumnOrdinals[strColumn = "DataType"]));
                psqlApplicationSettingModelV10.mstrComments = psqlSqliteDataReader.GetString(pdictColumnOrdinals[strColumn = "Comments"]);
                psqlApplicationSettingModelV10.mstrSelectList = psqlSqliteDataReader.GetString(pdictColumnOrdinals[strColumn = "SelectList"]);
                psqlApplicationSettingModelV10.mblnIsLocked = psqlSqliteDataReader.GetBoolean(pdictColumnOrdinals[strColumn = "IsLocked"]);
                psqlApplicationSettingModelV10.mintDisplayOrder = psqlSqliteDataReader.GetInt32(pdictColumnOrdinals[strColumn = "DisplayOrder"]);
                psqlApplicationSettingModelV10.mstrTextValue = psqlSqliteDataReader.GetString(pdictColumnOrdinals[strColumn = "TextValue"]);
                psqlApplicationSettingModelV10.mstrLabel = psqlSqliteDataReader.GetString(pdictColumnOrdinals[strColumn = "Label"]);
            }
            catch (Exception ex)
            {
                throw new MobileProException(FormatFetchDataExceptionMessage(psqlApplicationSettingModelV10?.mstrSettingKey, psqlApplicationSettingModelV10?.mstrValue, strColumn, ex),
                    ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            return psqlApplicationSettingModelV10;
        }




        #endregion

        #region Database Insert Methods

        /// <summary>
        /// Returns whatever Execute returns for the statement; mstrOriginalValue is not among the
        /// fields saved.
        /// </summary>
        public int InsertOrReplace(MobileProSqliteTransactionV10 psqlFPSqliteTransactionV10, MProApplicationSettingModelV10 psqlApplicationSettingModelV10)
        {
            return psqlFPSqliteTransactionV10.Execute(this.SQLInsertOrReplaceRecord,
                psqlApplicationSettingModelV10.mstrSettingKey,
                psqlApplicationSettingModelV10.mstrValue,
                psqlApplicationSettingModelV10.menmDataType,
                psqlApplicationSettingModelV10.mstrComments,
                psqlApplicationSettingModelV10.mstrSelectList,
                psqlApplicationSettingModelV10.mblnIsLocked,
                psqlApplicationSettingModelV10.mintDisplayOrder,
                psqlApplicationSettingModelV10.mstrTextValue,
                psqlApplicationSettingModelV10.mstrLabel);
        }

        /// <summary>
        /// Merges an incoming setting with the stored one inside the caller's transaction. A new
        /// key is inserted as given. For an existing key, a locked incoming setting or one with a
        /// negative DisplayOrder replaces the row whole; otherwise the stored Value is kept and
        /// only the descriptive fields come from the incoming setting. Example: stored Value 30 and
        /// incoming Value 60 with IsLocked false and DisplayOrder 5 leave 30 in the table.
        /// </summary>
        public void MergeAppSettings(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, MProApplicationSettingModelV10 psqlApplicationSettingModelV10)
        {
            MProApplicationSettingModelV10 psqlExistingApplicationSettingModelV10 = Fetch(psqlMobileProSqliteTransactionV10, psqlApplicationSettingModelV10.mstrSettingKey);
            if (psqlExistingApplicationSettingModelV10 != null)
            {
                if (psqlApplicationSettingModelV10.mblnIsLocked || psqlApplicationSettingModelV10.mintDisplayOrder < 0)
                {
                    // The fetched row is dropped, and the incoming model, including its Value, is
                    // written.
                    psqlExistingApplicationSettingModelV10 = psqlApplicationSettingModelV10;
                }
                else
                {
                    // Value is not copied here, so the stored Value survives the merge.
                    psqlExistingApplicationSettingModelV10.menmDataType = psqlApplicationSettingModelV10.menmDataType;
                    psqlExistingApplicationSettingModelV10.mstrComments = psqlApplicationSettingModelV10.mstrComments;
                    psqlExistingApplicationSettingModelV10.mstrSelectList = psqlApplicationSettingModelV10.mstrSelectList;
                    psqlExistingApplicationSettingModelV10.mblnIsLocked = psqlApplicationSettingModelV10.mblnIsLocked;
                    psqlExistingApplicationSettingModelV10.mintDisplayOrder = psqlApplicationSettingModelV10.mintDisplayOrder;
                    psqlExistingApplicationSettingModelV10.mstrTextValue = psqlApplicationSettingModelV10.mstrTextValue;
                    psqlExistingApplicationSettingModelV10.mstrLabel = psqlApplicationSettingModelV10.mstrLabel;
                }
                InsertOrReplace(psqlMobileProSqliteTransactionV10, psqlExistingApplicationSettingModelV10);
            }
            else
            {
                InsertOrReplace(psqlMobileProSqliteTransactionV10, psqlApplicationSettingModelV10);
            }
        }


        #endregion

        #region Other Methods
        /// <summary>
        /// The &amp;&amp; short-circuits: when the table does not exist, the COUNT query never runs
        /// and the method returns false instead of failing on the missing table.
        /// </summary>
        public bool ApplicationSettingExists(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrSettingKey)
        {
            bool blnReturn = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>().TableExists(psqlFPSqliteConnectionV10, cstrTABLENAME)
                && psqlFPSqliteConnectionV10.ExecuteScalar<int>("SELECT COUNT(*) FROM " + cstrTABLENAME + " WHERE SettingKey = '" + pstrSettingKey?.Replace("'", "''") + "'") > 0;
            return blnReturn;
        }

        /// <summary>
        /// Every value comes back as text, and a missing key throws. Callers that allow a missing
        /// key check ApplicationSettingExists first or use the overload that takes a default.
        /// </summary>
        public string FetchApplicationSettingValue(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrSettingKey)
        {
            // Without a default value, a missing setting is turned into an exception.
            string strReturn = FetchApplicationSettingValue(psqlFPSqliteConnectionV10, pstrSettingKey, null);
            if (strReturn == null)
            {
                throw new Exception("Application setting '" + pstrSettingKey + "' not found in local Sqlite database.");
            }
            return strReturn;
        }

        /// <summary>
        /// Reads the TextValue column for rows whose DataType column holds '4', and the Value
        /// column for all other rows.
        /// </summary>
        public string FetchApplicationSettingValue(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrSettingKey, string pstrDefaultValue)
        {
            string strReturn = psqlFPSqliteConnectionV10.ExecuteScalar<string>(
                "SELECT CASE WHEN DataType = '4' THEN TextValue ELSE Value END FROM " + cstrTABLENAME + " WHERE SettingKey = '" + pstrSettingKey?.Replace("'", "''") + "'");
            // ExecuteScalar returns null when no row matches; pstrDefaultValue is returned then.
            return strReturn ?? pstrDefaultValue;
        }

        /// <summary>
        /// Returns true only when the stored text is exactly "1"; any other text gives false, and a
        /// missing key throws.
        /// </summary>
        public bool FetchApplicationSettingValueBoolean(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrSettingKey)
        {
            return FetchApplicationSettingValue(psqlFPSqliteConnectionV10, pstrSettingKey) == "1";
        }

        /// <summary>
        /// int.Parse throws FormatException on empty or non-numeric text and OverflowException
        /// beyond the int range; a missing key throws before parsing.
        /// </summary>
        public int FetchApplicationSettingValueInt(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrSettingKey)
        {
            return int.Parse(FetchApplicationSettingValue(psqlFPSqliteConnectionV10, pstrSettingKey));
        }

        /// <summary>
        /// Returns local midnight today minus MobilePro.KeepHistoryInDays, with the setting capped
        /// at pintMaximumHistoryInDays. Example: a setting of 30 gives today minus 30 days; a
        /// setting of 20000 with the default cap gives today minus 10000 days.
        /// </summary>
        public DateTime FetchKeepHistoryInDaysSetting(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, int pintMaximumHistoryInDays = 10000)
        {
            // UtcNow is converted to local time and then cut to Date, which gives the local
            // calendar day at midnight.
            DateTime dtLocalToday = DateTime.UtcNow.ToLocalTime().Date;
            return dtLocalToday.AddDays(-1 * Math.Min(FetchApplicationSettingValueInt(psqlFPSqliteConnectionV10, "MobilePro.KeepHistoryInDays"), pintMaximumHistoryInDays));
        }

        /// <summary>
        /// Returns the local midnight that closes the sync-ahead window: MobilePro.SyncAheadInDays
        /// plus one day, with negative settings treated as 0. Example: a setting of 7 on a Monday
        /// gives midnight at the start of the next week's Tuesday; a setting of -3 gives tomorrow
        /// at midnight.
        /// </summary>
        public DateTime FetchSyncAheadInDaysSetting(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            DateTime dtLocalToday = DateTime.UtcNow.ToLocalTime().Date;
            return dtLocalToday.AddDays(Math.Max(FetchApplicationSettingValueInt(psqlFPSqliteConnectionV10, "MobilePro.SyncAheadInDays"), 0) + 1);
        }

        /// <summary>
        /// Builds a model from one transfer XML record. The second argument of each getter is the
        /// fallback: Comments and SelectList fall back to empty, IsLocked to false and DisplayOrder
        /// to 0, while the key, Value, TextValue and Label fall back to null. A record without
        /// DataType passes null to Enum.Parse, which throws.
        /// </summary>
        public MProApplicationSettingModelV10 LoadModelFromFENREBEXRecordXmlNode(FENREBEXRecordXmlNode pfptFENREBEXRecordXmlNode)
        {
            MProApplicationSettingModelV10 psqlApplicationSettingModelV10 = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingModelV10>();
            psqlApplicationSettingModelV10.mstrSettingKey = pfptFENREBEXRecordXmlNode.GetValue("SettingKey", null);
            psqlApplicationSettingModelV10.mstrValue = pfptFENREBEXRecordXmlNode.GetValue("Value", null);
            psqlApplicationSettingModelV10.mstrOriginalValue = pfptFENREBEXRecordXmlNode.GetValue("Value", null);
            psqlApplicationSettingModelV10.menmDataType = (ApplicationSettingDataType)Enum.Parse(typeof(ApplicationSettingDataType), pfptFENREBEXRecordXmlNode.GetValue("DataType", null));
            psqlApplicationSettingModelV10.mstrComments = pfptFENREBEXRecordXmlNode.GetValue("Comments", string.Empty);
            psqlApplicationSettingModelV10.mstrSelectList = pfptFENREBEXRecordXmlNode.GetValue("SelectList", string.Empty);
            psqlApplicationSettingModelV10.mblnIsLocked = pfptFENREBEXRecordXmlNode.GetValueBoolean("IsLocked", false);
            psqlApplicationSettingModelV10.mintDisplayOrder = pfptFENREBEXRecordXmlNode.GetValueInteger("DisplayOrder", 0);
            psqlApplicationSettingModelV10.mstrTextValue = pfptFENREBEXRecordXmlNode.GetValue("TextValue", null);
            psqlApplicationSettingModelV10.mstrLabel = pfptFENREBEXRecordXmlNode.GetValue("Label", null);
            return psqlApplicationSettingModelV10;
        }

        /// <summary>
        /// Returns null when the node holds no records. Otherwise keys compare case-insensitively,
        /// so two records whose keys differ only in case make Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, MProApplicationSettingModelV10> FetchAllFromFENREBEXChildTransferXMLNode(FENREBEXChildTransferXmlNode pfptApplicationSettingsFENREBEXChildTransferXmlNode)
        {
            Dictionary<string, MProApplicationSettingModelV10> dictApplicationSettingsModelsV10 = null;

            if (pfptApplicationSettingsFENREBEXChildTransferXmlNode.RecordXmlNodeCount() > 0)
            {
                dictApplicationSettingsModelsV10 = new Dictionary<string, MProApplicationSettingModelV10>(StringComparer.OrdinalIgnoreCase);
                FENREBEXRecordXmlNode pfptFENREBEXRecordXmlNode;
                MProApplicationSettingModelV10 psqlApplicationSettingModelV10;
                for (int intRow = 0; intRow < pfptApplicationSettingsFENREBEXChildTransferXmlNode.RecordXmlNodeCount(); intRow++)
                {
                    pfptFENREBEXRecordXmlNode = pfptApplicationSettingsFENREBEXChildTransferXmlNode.GetRecordXmlNode(intRow);
                    psqlApplicationSettingModelV10 = LoadModelFromFENREBEXRecordXmlNode(pfptFENREBEXRecordXmlNode);
                    dictApplicationSettingsModelsV10.Add(psqlApplicationSettingModelV10.mstrSettingKey, psqlApplicationSettingModelV10);
                }
            }
            return dictApplicationSettingsModelsV10;
        }

        /// <summary>
        /// Base version returns a fixed address; MProApplicationSettingStoreV12 overrides it to
        /// read MobilePro.SupportEmailAddress from the table.
        /// </summary>
        public virtual string FetchSupportEmailAddress(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            return "support@helpdesk.example";
        }

        /// <summary>
        /// Base version returns a fixed value; MProApplicationSettingStoreV13 overrides it to read
        /// MobilePro.MobileDBZipPassword.
        /// </summary>
        public virtual string FetchMobileDBZipPassword(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            return @"";
        }

        /// <summary>
        /// Base version returns a fixed value; MProApplicationSettingStoreV15 overrides it to read
        /// MobilePro.GPSTrackingEnabled.
        /// </summary>
        public virtual string FetchGPSTrackingEnabledAppSetting(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            return @"";
        }

        /// <summary>
        /// Base version always answers "Yes"; MProApplicationSettingStoreV17 overrides it to read
        /// MobilePro.StartServerSyncOnSave.
        /// </summary>
        public virtual string FetchStartServerSyncOnSave(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            return "Yes";
        }

        /// <summary>
        /// MProApplicationSettingStoreV17 overrides both minimum-version lookups and still returns
        /// empty when the key is absent.
        /// </summary>
        public virtual string FetchMobileProMinAppVersion(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            return string.Empty;
        }

        public virtual string FetchMobileProMinAppVersionDeadline(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10)
        {
            return string.Empty;
        }

        #endregion

        #region Upgrade Methods

        /// <summary>
        /// Renames the old ApplicationSetting table to the current table name and recreates
        /// ApplicationSetting as a view over it, so SQL that still names ApplicationSetting reads
        /// the same rows. The rename must run first because the view cannot take a name the table
        /// still holds. The difference in case between MproApplicationSetting and
        /// MProApplicationSetting does not matter, since SQLite matches table names
        /// case-insensitively.
        /// </summary>
        internal void UpgradeMproApplicationSettingStoreToV1_22_0(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10)
        {
            psqlMobileProSqliteTransactionV10.Execute("ALTER TABLE ApplicationSetting RENAME TO MproApplicationSetting;");
            psqlMobileProSqliteTransactionV10.Execute("CREATE VIEW ApplicationSetting AS SELECT * FROM MProApplicationSetting;");
        }

        #endregion

    }

    /// <summary>
    /// Changes only the support address lookup. A missing MobilePro.SupportEmailAddress throws,
    /// because the overload without a default is used.
    /// </summary>
    public class MProApplicationSettingStoreV12 : MProApplicationSettingStoreV10
    {
        public MProApplicationSettingStoreV12() : base() { }
        public override string FetchSupportEmailAddress(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10, "MobilePro.SupportEmailAddress");
        }

    }
    public class MProApplicationSettingStoreV13 : MProApplicationSettingStoreV12
    {
        public MProApplicationSettingStoreV13() : base() { }

        public override string FetchMobileDBZipPassword(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10, "MobilePro.MobileDBZipPassword");
        }
    }

    /// <summary>
    /// Declared without public, so this class is internal to its assembly; V17 below is too.
    /// </summary>
    class MProApplicationSettingStoreV15 : MProApplicationSettingStoreV13
    {
        public MProApplicationSettingStoreV15() : base() { }
        public override string FetchGPSTrackingEnabledAppSetting(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10, "MobilePro.GPSTrackingEnabled");
        }
    }

    class MProApplicationSettingStoreV17 : MProApplicationSettingStoreV15
    {
        public MProApplicationSettingStoreV17() : base() { }
        public override string FetchStartServerSyncOnSave(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            return FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10,
                "MobilePro.StartServerSyncOnSave");
        }
        /// <summary>
        /// Checks for the key first, so an absent key returns empty instead of the exception from
        /// FetchApplicationSettingValue. The check also returns false when the table itself does
        /// not exist.
        /// </summary>
        public override string FetchMobileProMinAppVersion(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            string strReturn = string.Empty;
            if (ApplicationSettingExists(psqlMobileProSqliteConnectionV10, "MobilePro.MinAppVersion"))
            {
                strReturn = FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10,
                    "MobilePro.MinAppVersion");
            }
            return strReturn;
        }
        /// <summary>
        /// Follows the same pattern as FetchMobileProMinAppVersion, for the deadline key.
        /// </summary>
        public override string FetchMobileProMinAppVersionDeadline(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            string strReturn = string.Empty;
            if (ApplicationSettingExists(psqlMobileProSqliteConnectionV10, "MobilePro.MinAppVersionDeadline"))
            {
                strReturn = FetchApplicationSettingValue(psqlMobileProSqliteConnectionV10,
                    "MobilePro.MinAppVersionDeadline");
            }
            return strReturn;
        }
    }
}
