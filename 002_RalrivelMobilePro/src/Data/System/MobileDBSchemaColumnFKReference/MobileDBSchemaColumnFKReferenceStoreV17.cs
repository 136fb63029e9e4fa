    /*
     * Reads foreign-key reference rows from the MobileDBSchemaColumnFKReference table in SQLite;
     * each row pairs a table and column with a referenced table and column. Fetch looks up one row
     * by ID. FetchByTableName and FetchByReferencedTableName collect the rows on either side of
     * the reference. All three pass each row to FetchModelFromDataReader, which maps the columns
     * by ordinal into a MobileDBSchemaColumnFKReferenceModelV17. The constructor hands the table
     * name, select text and insert-or-replace text to StaticSqliteStoreV10.
     */
    using System.Collections.Generic;
    using System;
    using System.Data;
    using Microsoft.Data.Sqlite;
    using Ralrivel.MobilePro.Utilities;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;

    namespace Ralrivel.MobilePro.Data.System.MobileDBSchemaColumnFKReference
    {
        internal class MobileDBSchemaColumnFKReferenceStoreV17 : StaticSqliteStoreV10
        {
            #region Public Constants

            public const string cstrTABLENAME = "MobileDBSchemaColumnFKReference";

            #endregion

            #region Private Constants

            /// <summary>
            /// The fetch methods use this text directly and read by FieldListIndex ordinals, so a
            /// column moved here without the same change in the enum misreads fields.
            /// </summary>
            private const string cstrSQLSelectRecord = "SELECT ID, TableName, ColumnName, ReferencedTableName, ReferencedColumnName, CreateDate, ModifyDate FROM MobileDBSchemaColumnFKReference";

            /// <summary>
            /// On a uniqueness conflict, SQLite replaces the existing row instead of failing the
            /// insert.
            /// </summary>
            private const string cstrSQLInsertOrReplaceRecord =
@"INSERT OR REPLACE INTO MobileDBSchemaColumnFKReference ( ID, TableName, ColumnName, ReferencedTableName, ReferencedColumnName, CreateDate, ModifyDate ) 
            VALUES ( @ID, @TableName, @ColumnName, @ReferencedTableName, @ReferencedColumnName, @CreateDate, @ModifyDate);";

            #endregion

            #region Constructor

            public MobileDBSchemaColumnFKReferenceStoreV17() : base(cstrTABLENAME, cstrSQLSelectRecord, cstrSQLInsertOrReplaceRecord) { }

            #endregion

            #region Public Functions

            public MobileDBSchemaColumnFKReferenceModelV17 Fetch(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrID)
            {
                MobileDBSchemaColumnFKReferenceModelV17 modModel = null;
                // Returns null when no row has the ID; if several rows do, only the first one read
                // is mapped.
                using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(cstrSQLSelectRecord + " where ID = @ID", pstrID))
                {
                    if (sqlSqliteDataReader.Read())
                    {
                        modModel = FetchModelFromDataReader(sqlSqliteDataReader);
                    }
                }
                return modModel;
            }

            //---------------------------------------------------------
            public MobileDBSchemaColumnFKReferenceModelV17 FetchModelFromDataReader(SqliteDataReader psqlSqliteDataReader)
            {
                // The caller must already have moved the reader onto a row with Read. This method
                // never advances the reader, so the list fetchers loop over Read themselves.
                MobileDBSchemaColumnFKReferenceModelV17 modModel = null;
                FieldListIndex? fliFieldListIndex = null;
                try
                {
                    modModel = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaColumnFKReferenceModelV17>();
                    // ID is read as text here, and no column is null-checked, so a null in any
                    // column surfaces through the catch below.
                    modModel.mstrID = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.ID));
                    modModel.mstrTableName = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.TableName));
                    modModel.mstrColumnName = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.ColumnName));
                    modModel.mstrReferencedTableName = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.ReferencedTableName));
                    modModel.mstrReferencedColumnName = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.ReferencedColumnName));
                    // A stored value that GetDateTime cannot turn into a date fails here, and the
                    // error names CreateDate or ModifyDate.
                    modModel.mdatCreateDate = psqlSqliteDataReader.GetDateTime((int)(fliFieldListIndex = FieldListIndex.CreateDate));
                    modModel.mdatModifyDate = psqlSqliteDataReader.GetDateTime((int)(fliFieldListIndex = FieldListIndex.ModifyDate));
                }
                catch (Exception e)
                {
                    // The message carries the column name and ID read so far, plus the last column
                    // attempted. All three are null if the factory call fails.
                    throw new MobileProException(FormatFetchDataExceptionMessage(modModel?.mstrColumnName, modModel?.mstrID, fliFieldListIndex == null ? null : fliFieldListIndex.ToString(), e), e, StatusMessageType.Generic);
                }
                return modModel;
            }

            //---------------------------------------------------------
            public List<MobileDBSchemaColumnFKReferenceModelV17> FetchByTableName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName)
            {
                var lstModelList = new List<MobileDBSchemaColumnFKReferenceModelV17>();
                // Matches rows on the referencing side; an empty list, not null, comes back when
                // nothing matches.
                using (var psqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(cstrSQLSelectRecord + " where TableName = @TableName", pstrTableName))
                {
                    while (psqlSqliteDataReader.Read())
                    {
                        // A bad row throws out of the loop, so no partial list is returned.
                        lstModelList.Add(FetchModelFromDataReader(psqlSqliteDataReader));
                    }
                }
                return lstModelList;
            }

            //---------------------------------------------------------
            public List<MobileDBSchemaColumnFKReferenceModelV17> FetchByReferencedTableName(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName)
            {
                var lstModelList = new List<MobileDBSchemaColumnFKReferenceModelV17>();
                // Uses the same @TableName placeholder as FetchByTableName but matches the
                // referenced side, for example every row whose reference points at pstrTableName.
                using (var psqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader(cstrSQLSelectRecord + " where ReferencedTableName = @TableName", pstrTableName))
                {
                    while (psqlSqliteDataReader.Read())
                    {
                        lstModelList.Add(FetchModelFromDataReader(psqlSqliteDataReader));
                    }
                }
                return lstModelList;
            }

            #endregion

            #region Private Enums
            /// <summary>
            /// Ordinals 0 through 6 in select order. The nullable copy kept in
            /// FetchModelFromDataReader names the column that failed.
            /// </summary>
            private enum FieldListIndex
            {
                ID,
                TableName,
                ColumnName,
                ReferencedTableName,
                ReferencedColumnName,
                CreateDate,
                ModifyDate
            }
            #endregion
        }
    }
