/*
 * Reads the active tabs of a form from the FormTab table into FormTabModelV10 objects, one object
 * per row. The base store receives the table name and the select and insert-or-replace SQL. The
 * fetch method adds a WHERE and ORDER BY to the base select and reads each column by the ordinal
 * its FieldListIndex member gives. It records which column is being read, so any failure is
 * rethrown naming the tab, its ID and that column. A failed row aborts the whole fetch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;



namespace Ralrivel.MobilePro.Data.System.FormTab
{
    public class FormTabStoreV10 : StaticSqliteStoreV10
    {

        #region Constants
        /// <summary>
        /// Passed to the base store as the table this store works on.
        /// </summary>
        public const string cstrTABLENAME = "FormTab";

        /// <summary>
        /// There is no WHERE clause here, so callers append their own filter to the SQLSelectRecord
        /// value that the base exposes.
        /// </summary>
        private const string cstrSQLITESELECTRECORD =
            "SELECT ID,FormName,TabName,TabOrder,DisplayLabel,Hidden,NumberOfColumns,Column1Width,Column2Width,Column3Width,Column4Width,\r\n" +
            "            Column5Width,Column1Columns,Column2Columns,Column3Columns,Column4Columns,Column5Columns,InitialState,CreateDate,ModifyDate,TabFeatureIsActive,\r\n" +
            "            IsCore,IsActive,IsCustomized FROM FormTab ";

        /// <summary>
        /// The column order matches the SELECT, and each @ parameter sits at its column's position.
        /// A row that clashes on a unique constraint is replaced rather than rejected.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORD =
            "INSERT OR REPLACE INTO FormTab (ID,FormName,TabName,TabOrder,DisplayLabel,Hidden,NumberOfColumns,Column1Width,Column2Width,Column3Width,Column4Width,\r\n" +
            "            Column5Width,Column1Columns,Column2Columns,Column3Columns,Column4Columns,Column5Columns,InitialState,CreateDate,ModifyDate,TabFeatureIsActive,\r\n" +
            "            IsCore,IsActive,IsCustomized) \r\n" +
            "                    VALUES (@ID,@FormName,@TabName,@TabOrder,@DisplayLabel,@Hidden,@NumberOfColumns,@Column1Width,@Column2Width,@Column3Width,@Column4Width,\r\n" +
            "            @Column5Width,@Column1Columns,@Column2Columns,@Column3Columns,@Column4Columns,@Column5Columns,@InitialState,@CreateDate,@ModifyDate,@TabFeatureIsActive,\r\n" +
            "            @IsCore,@IsActive,@IsCustomized);";

        /// <summary>
        /// Enumerated type which corresponds with the ordinal position of the field in the SQLite select record SQL string.
        /// </summary>
        /// <remarks>This enumerated type MUST be alpha-ordered by enumerated value and MUST match properly
        /// against the list of field column names in pstrSQLSelectRecord attribute.</remarks>
        private enum FieldListIndex
        {
            /// <summary>
            /// ID is ordinal 0 and each following member is one more, so IsCustomized is 23, the
            /// last of 24 columns. Values are read by position, so this order must match the SELECT
            /// exactly.
            /// </summary>
            ID,
            FormName,
            TabName,
            TabOrder,
            DisplayLabel,
            Hidden,
            NumberOfColumns,
            Column1Width,
            Column2Width,
            Column3Width,
            Column4Width,
            Column5Width,
            Column1Columns,
            Column2Columns,
            Column3Columns,
            Column4Columns,
            Column5Columns,
            InitialState,
            CreateDate,
            ModifyDate,
            TabFeatureIsActive,
            IsCore,
            IsActive,
            IsCustomized
        }

        #endregion



        #region Constructor

        public FormTabStoreV10()
            : base(cstrTABLENAME, cstrSQLITESELECTRECORD, cstrSQLITEINSERTORREPLACERECORD)
        {

        }

        #endregion




        #region Methods

        /// <summary>
        /// Returns the tabs of one form whose TabFeatureIsActive is 1, in ascending TabOrder.
        /// Hidden and inactive tabs are still included, since only TabFeatureIsActive is filtered.
        /// </summary>
        public List<FormTabModelV10> FetchFormTabsByFormName(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrFormName)
        {
            // When no rows match, this list comes back empty, never null.
            List<FormTabModelV10> psqlFormTabList = new List<FormTabModelV10>();
            FormTabModelV10 psqlFormTabModelV10 = null;
            // Holds the column currently being read. It stays null outside a read so that the
            // error message can leave the column out.
            FieldListIndex? penmCurrentFieldListIndex = null;

            // SQLite gives no set order to tabs that share a TabOrder. The using block disposes
            // the reader even when a row throws.
            using (SqliteDataReader psqlSqliteDataReader = psqlFPSqliteConnectionV10.ExecuteDataReader(
                this.SQLSelectRecord + " WHERE FormName = @FormName AND TabFeatureIsActive=1 ORDER BY TabOrder ASC", pstrFormName))
            {
                while (psqlSqliteDataReader.Read())
                {
                    try
                    {
                        psqlFormTabModelV10 = MobileProVersionFactory.CreateVersionedObject<FormTabModelV10>();
                        // Each read first assigns its column to penmCurrentFieldListIndex and then
                        // casts that to the ordinal, so the catch can tell which column failed.
                        psqlFormTabModelV10.mguidID = psqlSqliteDataReader.GetGuid((int)(penmCurrentFieldListIndex = FieldListIndex.ID));
                        psqlFormTabModelV10.mstrFormName = psqlSqliteDataReader.GetString((int)(penmCurrentFieldListIndex = FieldListIndex.FormName));
                        psqlFormTabModelV10.mstrTabName = psqlSqliteDataReader.GetString((int)(penmCurrentFieldListIndex = FieldListIndex.TabName));
                        psqlFormTabModelV10.mintTabOrder = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.TabOrder));
                        psqlFormTabModelV10.mstrDisplayLabel = psqlSqliteDataReader.GetString((int)(penmCurrentFieldListIndex = FieldListIndex.DisplayLabel));
                        // Only an exact 1 gives true; 0, 2 or any other value gives false.
                        psqlFormTabModelV10.mblnHidden = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Hidden)) == 1 ? true : false;
                        psqlFormTabModelV10.mintNumberOfColumns = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.NumberOfColumns));
                        psqlFormTabModelV10.mintColumn1Width = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column1Width));
                        psqlFormTabModelV10.mintColumn2Width = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column2Width));
                        psqlFormTabModelV10.mintColumn3Width = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column3Width));
                        psqlFormTabModelV10.mintColumn4Width = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column4Width));
                        psqlFormTabModelV10.mintColumn5Width = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column5Width));
                        psqlFormTabModelV10.mintColumn1Columns = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column1Columns));
                        psqlFormTabModelV10.mintColumn2Columns = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column2Columns));
                        psqlFormTabModelV10.mintColumn3Columns = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column3Columns));
                        psqlFormTabModelV10.mintColumn4Columns = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column4Columns));
                        psqlFormTabModelV10.mintColumn5Columns = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.Column5Columns));
                        // Enum.Parse is given ignoreCase true, so "Expanded" and "EXPANDED" both
                        // map to the same member. Text that matches no member throws and ends up
                        // in the catch. A numeric string parses to that number even when no member
                        // has that value.
                        psqlFormTabModelV10.menmInitialState = (ExpandCollapseState)Enum.Parse(typeof(ExpandCollapseState), psqlSqliteDataReader.GetString((int)(penmCurrentFieldListIndex = FieldListIndex.InitialState)).ToUpperInvariant(), true);
                        psqlFormTabModelV10.mdatCreateDate = psqlSqliteDataReader.GetDateTime((int)(penmCurrentFieldListIndex = FieldListIndex.CreateDate));
                        psqlFormTabModelV10.mdatModifyDate = psqlSqliteDataReader.GetDateTime((int)(penmCurrentFieldListIndex = FieldListIndex.ModifyDate));
                        psqlFormTabModelV10.mblnTabFeatureIsActive = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.TabFeatureIsActive)) == 1 ? true : false;
                        psqlFormTabModelV10.mblnIsCore = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.IsCore)) == 1 ? true : false;
                        psqlFormTabModelV10.mblnIsActive = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.IsActive)) == 1 ? true : false;
                        psqlFormTabModelV10.mblnIsCustomized = psqlSqliteDataReader.GetInt32((int)(penmCurrentFieldListIndex = FieldListIndex.IsCustomized)) == 1 ? true : false;
                        // The marker is cleared after the last column, so a failure past this
                        // point is not blamed on IsCustomized.
                        penmCurrentFieldListIndex = null;

                        psqlFormTabList.Add(psqlFormTabModelV10);
                    }
                    catch (Exception psqlEX)
                    {
                        // The model variable keeps the previous row's object until the factory
                        // returns. If creating the object for row 2 throws, the message shows row
                        // 1's tab name and ID, with no column. When the failure happens early in a
                        // row, the name and ID may still be null and Guid.Empty.
                        throw new MobileProException(FormatFetchDataExceptionMessage(psqlFormTabModelV10 != null ? psqlFormTabModelV10.mstrTabName : null,
                            psqlFormTabModelV10 != null ? psqlFormTabModelV10.mguidID.ToString() : null, penmCurrentFieldListIndex.HasValue ?
                            penmCurrentFieldListIndex.ToString() : null, psqlEX), psqlEX, StatusMessageType.Generic);
                    }
                }
            }

            // Rows already read are lost if a later row throws, because the exception leaves
            // before this return.
            return psqlFormTabList;
        }
        #endregion
    }
}
