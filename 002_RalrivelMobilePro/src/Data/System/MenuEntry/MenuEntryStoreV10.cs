    /*
     * Reads menu entries from the MenuEntry table in SQLite and turns each row into a
     * MenuEntryModelV10. The constructor hands the table name, select text and insert-or-replace
     * text to StaticSqliteStoreV10. FetchMenuEntriesByMenuGroup appends its own WHERE and ORDER BY
     * to the inherited SQLSelectRecord. Each row's type string passes through GetMenuEntryType,
     * and its image passes through GetMenuEntryImage, which keeps only names in a fixed list.
     * GetMenuEntryRecordCount looks up a stored count query in MobileDBSchema and runs it, and
     * GetRootMenuGroup returns the first RootMenuGroup value it reads.
     */
    using System.Collections.Generic;
    using System;
    using System.Data;
    using Microsoft.Data.Sqlite;
    using Ralrivel.MobilePro.Utilities;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;

    namespace Ralrivel.MobilePro.Data.System.MenuEntry
    {
        public class MenuEntryStoreV10 : StaticSqliteStoreV10
        {
            #region Public Constants

            public const string cstrTABLENAME = "MenuEntry";

            /// <summary>
            /// Fallback image name; it is also in mlstMENUENTRYIMAGELIST, so GetMenuEntryImage
            /// returns it unchanged.
            /// </summary>
            public const string mstrDEFAULTMENUENTRYIMAGE = "menu_document.png";

            #endregion

            #region Private Constants

            /// <summary>
            /// The column order matches FieldListIndex, with ID at ordinal 0 and ENTITY at ordinal
            /// 9.
            /// </summary>
            private const string cstrSQLITESELECTRECORD = @"SELECT ID, MENUGROUP, DESCRIPTION, TYPE, TARGET, IMAGE, DISPLAYNAME, DISPLAYORDER, VISIBLE, ENTITY FROM MenuEntry";
            /// <summary>
            /// When a uniqueness conflict occurs, SQLite deletes the conflicting row and inserts
            /// this one, so writing an existing entry replaces it instead of failing.
            /// </summary>
            private const string cstrSQLITEINSERTORREPLACERECORD =
@"
                INSERT OR REPLACE INTO MenuEntry (ID, MENUGROUP, DESCRIPTION, TYPE, TARGET, IMAGE, DISPLAYNAME, DISPLAYORDER, VISIBLE, ENTITY) 
                VALUES (@ID, @MENUGROUP, @DESCRIPTION, @TYPE, @TARGET, @IMAGE, @DISPLAYNAME, @DISPLAYORDER, @VISIBLE, @ENTITY);
            ";

            #endregion

            #region Public Functions
            public MenuEntryStoreV10() : base(cstrTABLENAME, cstrSQLITESELECTRECORD, cstrSQLITEINSERTORREPLACERECORD)
            { }

            //------------------------------------------------------------------------------------
            public MenuEntryType GetMenuEntryType(string pstrMenuEntryType)
            {
                // Enum.IsDefined compares names case-sensitively, so the text is lowercased first.
                // For example, "SubMenu" becomes "submenu" and parses to MenuEntryType.submenu. An
                // unknown name returns undefined instead of throwing, but a null argument throws
                // at ToLowerInvariant.
                if (!Enum.IsDefined(typeof(MenuEntryType), pstrMenuEntryType.ToLowerInvariant()))
                {
                    return MenuEntryType.undefined;
                }
                return (MenuEntryType)Enum.Parse(typeof(MenuEntryType), pstrMenuEntryType.ToLowerInvariant());
            }

            //------------------------------------------------------------------------------------
            public List<MenuEntryModelV10> FetchMenuEntriesByMenuGroup(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrMenuGroup)
            {
                var lstMenuEntryModelList = new List<MenuEntryModelV10>();
                MenuEntryModelV10 modModel = null;
                FieldListIndex? fliFieldListIndex = null;
                // pstrMenuGroup is passed to ExecuteDataReader along with the @MenuGroup
                // placeholder, and the ORDER BY gives the returned list its display order.
                using (var psqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(SQLSelectRecord + " WHERE MENUGROUP = @MenuGroup ORDER BY DisplayOrder", pstrMenuGroup))
                {
                    while (psqlSqliteDataReader.Read())
                    {
                        try
                        {
                            modModel = MobileProVersionFactory.CreateVersionedObject<MenuEntryModelV10>();
                            // fliFieldListIndex is set before each column read, so when a read
                            // throws, it holds the column that failed.
                            modModel.ID = psqlSqliteDataReader.GetGuid((int)(fliFieldListIndex = FieldListIndex.ID));
                            modModel.MenuGroup = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.MenuGroup));
                            modModel.Description = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.Description));
                            modModel.Type = GetMenuEntryType(psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.Type)));
                            modModel.Target = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.Target));
                            // Any image name outside the fixed list is swapped for the default.
                            modModel.Image = GetMenuEntryImage(psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.Image)));
                            modModel.DisplayName = psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.DisplayName));
                            modModel.DisplayOrder = psqlSqliteDataReader.GetInt32((int)(fliFieldListIndex = FieldListIndex.DisplayOrder));
                            // Only the integer 1 counts as visible; 0, 2 or any other value gives
                            // false.
                            modModel.Visible = psqlSqliteDataReader.GetInt32((int)(fliFieldListIndex = FieldListIndex.Visible)) == 1;
                            // ENTITY is the only column checked for null, and a null there becomes
                            // an empty string. The other columns are read directly, and a null in
                            // them is not handled here.
                            modModel.Entity = !psqlSqliteDataReader.CheckIfNull((int)(fliFieldListIndex = FieldListIndex.Entity)) ? psqlSqliteDataReader.GetString((int)(fliFieldListIndex = FieldListIndex.Entity)) : string.Empty;
                            lstMenuEntryModelList.Add(modModel);
                        }
                        catch (Exception e)
                        {
                            // A failure on any row ends the whole fetch, and the rows already read
                            // are discarded. modModel and fliFieldListIndex are not reset between
                            // rows, so if the factory call itself fails, the message shows the
                            // previous row's values, or nulls on the first row.
                            throw new MobileProException(FormatFetchDataExceptionMessage(modModel?.DisplayName, modModel?.ID.ToString(), fliFieldListIndex == null ? null : fliFieldListIndex.ToString(), e), e, StatusMessageType.Generic);
                        }
                    }
                }
                return lstMenuEntryModelList;
            }

            //------------------------------------------------------------------------------------
            public long GetMenuEntryRecordCount(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrMenuEntryId)
            {
                // Stays -1 when MobileDBSchema has no row for the id or when its query text is
                // blank.
                long lngRecordCount = -1;
                try
                {
                    string strQuery;
                    using (var psqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader("SELECT MenuEntrySQLiteRecordCountQuery FROM MobileDBSchema WHERE MenuEntryId = @MenuEntryId", pstrMenuEntryId))
                    {
                        // If several schema rows match, each stored query runs and the last count
                        // wins.
                        while (psqlSqliteDataReader.Read())
                        {
                            strQuery = psqlSqliteDataReader.GetString(0);
                            if (!String.IsNullOrWhiteSpace(strQuery))
                            {
                                // The stored text is run as it is, and its scalar result is taken
                                // as the count.
                                lngRecordCount = psqlFPSqliteConnectionV10.ExecuteScalar<long>(strQuery);
                            }
                        }
                    }
                    return lngRecordCount;
                }
                catch (Exception psqlException)
                {
                    // Any failure, in the lookup or in the stored query, is rewrapped with the
                    // menu id and a Sqlite status.
                    throw new MobileProException("Error trying to get record count for menu id: '" + pstrMenuEntryId + "'", psqlException, StatusMessageType.Sqlite);
                }
            }

            //------------------------------------------------------------------------------------
            public string GetMenuEntryImage(string pstrImage)
            {
                string pstrImageFilePath = String.Empty;
                // The match is exact and case-sensitive. For example, "menu_map.png" is kept, but
                // "Menu_Map.png" or null falls back to the default.
                if (mlstMENUENTRYIMAGELIST.IndexOf(pstrImage) > -1)
                {
                    pstrImageFilePath = pstrImage;
                }
                else
                {
                    pstrImageFilePath = mstrDEFAULTMENUENTRYIMAGE;
                }
                return pstrImageFilePath;
            }
            //------------------------------------------------------------------------------------
            public string GetRootMenuGroup(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
            {
                string strRootMenuGroup = null;
                // DISTINCT can still yield several values, and without ORDER BY their order is not
                // fixed. Only the first row read is used, and null is returned when there are no
                // rows.
                using (SqliteDataReader sqlSqliteDataReader = psqlMobileProSqliteConnectionV10.ExecuteDataReader("select distinct RootMenuGroup from MenuEntry"))
                {
                    if (sqlSqliteDataReader.Read())
                    {
                        strRootMenuGroup = sqlSqliteDataReader.GetString(0);
                    }
                }
                return strRootMenuGroup;
            }
            #endregion

            #region MenuEntryImageList object
            /// <summary>
            /// The image names that GetMenuEntryImage accepts; a new menu image only passes once
            /// its name is listed here.
            /// </summary>
            private static List<string> mlstMENUENTRYIMAGELIST = new List<string>()
            {
                @"menu_gear.png",
                @"menu_agenda.png",
                @"menu_clipboard.png",
                @"menu_briefcase.png",
                @"menu_assign.png",
                @"menu_attachments.png",
                @"menu_document.png",
                @"menu_expenses.png",
                @"menu_map.png",
                @"menu_submenu.png",
                @"menu_external.png"
            };
            #endregion

            #region Private Enums

            /// <summary>
            /// Ordinals follow the select column order. Storing the current value lets error
            /// messages name the column being read.
            /// </summary>
            private enum FieldListIndex
            {
                ID,
                MenuGroup,
                Description,
                Type,
                Target,
                Image,
                DisplayName,
                DisplayOrder,
                Visible,
                Entity
            }

            #endregion
        }
    }
