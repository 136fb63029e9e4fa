/*
 * Loads FormSection rows from SQLite into FormSectionModelV10 objects. The constructor hands the
 * table name, the SELECT text and the INSERT OR REPLACE text to StaticSqliteStoreV10.
 * FetchFormSectionsByFormName appends a filter and sort to the base's SQLSelectRecord, reads each
 * row by column ordinal using FieldListIndex, and wraps any per-row failure with the ordinal it
 * was reading. The column order in cstrSQLITESELECTRECORD and the member order of FieldListIndex
 * must match exactly, or values land in the wrong fields.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.FormTab;
using System;
using System.Collections.Generic;
using System.Data;

namespace Ralrivel.MobilePro.Data.System.FormSection
{
    public class FormSectionStoreV10 : StaticSqliteStoreV10
    {
        public const string cstrTABLENAME = "FormSection";
        /// <summary>
        /// Column positions here are the reader ordinals: ID is 0 and IsCustomized is 19. The
        /// trailing space lets a WHERE clause be appended directly.
        /// </summary>
        private const string cstrSQLITESELECTRECORD = @"SELECT ID,FormName,FormTabID,TabColumn,DisplayOrder,ShowTitle,Title,ColumnSpan,Hidden,NumberOfColumns,CreateDate,ModifyDate,Collapsible,
            InitialState,MaximumWidth,LabelWidth,SectionFeatureIsActive,IsCore,IsActive,IsCustomized FROM FormSection ";
        /// <summary>
        /// INSERT OR REPLACE deletes any existing row that conflicts on a unique or primary key and
        /// inserts the new one, so saving a section twice does not raise a constraint error.
        /// </summary>
        private const string cstrSQLITEINSERTORREPLACERECORD = @"INSERT OR REPLACE INTO FormSection (ID,FormName,FormTabID,TabColumn,DisplayOrder,ShowTitle,Title,ColumnSpan,Hidden,NumberOfColumns,CreateDate,ModifyDate,Collapsible,
            InitialState,MaximumWidth,LabelWidth,SectionFeatureIsActive,IsCore,IsActive,IsCustomized) 
            VALUES (@ID,@FormName,@FormTabID,@TabColumn,@DisplayOrder,@ShowTitle,@Title,@ColumnSpan,@Hidden,@NumberOfColumns,@CreateDate,@ModifyDate,@Collapsible,
            @InitialState,@MaximumWidth,@LabelWidth,@SectionFeatureIsActive,@IsCore,@IsActive,@IsCustomized);";

        /// <summary>
        /// Returns the active sections of one form, ordered by DisplayOrder, or an empty list when
        /// none match. A bad row throws MobileProException, and rows already read are discarded.
        /// </summary>
        public List<FormSectionModelV10> FetchFormSectionsByFormName(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrFormName)
        {
            List<FormSectionModelV10> alstModels = new List<FormSectionModelV10>();
            FormSectionModelV10 stoModel = null;
            // Each read assigns the ordinal here inside the cast, so on failure this holds the
            // column that was being read. It is not reset between rows, but every row starts by
            // assigning ID.
            FieldListIndex? pintLastReadIndex = null;
            using (IDataReader sqlDataReader =
            psqlFPSqliteConnectionV10.ExecuteDataReader(this.SQLSelectRecord
            + " WHERE FormName = @FormName AND SectionFeatureIsActive=1 ORDER BY DisplayOrder ASC"
            , pstrFormName))
            {
                while (sqlDataReader.Read())
                {
                    try
                    {
                        // A new model is created per row before any read, so a failure mid-row
                        // reports that row's partly filled model rather than the previous one.
                        stoModel = MobileProVersionFactory.CreateVersionedObject<FormSectionModelV10>();
                        // Reads need not follow ordinal order: Hidden (ordinal 8) is read near the
                        // end.
                        stoModel.mguidID = sqlDataReader.GetGuid((int)(pintLastReadIndex = FieldListIndex.ID));
                        stoModel.mstrFormName = sqlDataReader.GetString((int)(pintLastReadIndex = FieldListIndex.FormName));
                        stoModel.mguidFormTabID = sqlDataReader.GetGuid((int)(pintLastReadIndex = FieldListIndex.FormTabID));
                        stoModel.mintTabColumn = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.TabColumn));
                        stoModel.mintDisplayOrder = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.DisplayOrder));
                        // Only exactly 1 maps to true, so 0, 2 or -1 all give false.
                        stoModel.mblnShowTitle = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.ShowTitle)) == 1;
                        stoModel.mstrTitle = sqlDataReader.GetString((int)(pintLastReadIndex = FieldListIndex.Title));
                        stoModel.mintColumnSpan = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.ColumnSpan));
                        stoModel.mintNumberOfColumns = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.NumberOfColumns));
                        stoModel.mdatCreateDate = sqlDataReader.GetDateTime((int)(pintLastReadIndex = FieldListIndex.CreateDate));
                        stoModel.mdatModifyDate = sqlDataReader.GetDateTime((int)(pintLastReadIndex = FieldListIndex.ModifyDate));
                        stoModel.mblnCollapsible = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.Collapsible)) == 1 ? true : false;
                        // The text is uppercased and then parsed with ignoreCase true, so any
                        // casing of a member name matches. Empty or unknown text throws
                        // ArgumentException, which the catch below wraps.
                        stoModel.menmInitialState = (ExpandCollapseState)Enum.Parse(typeof(ExpandCollapseState), sqlDataReader.GetString((int)(pintLastReadIndex = FieldListIndex.InitialState)).ToUpperInvariant(), true);
                        stoModel.mintMaximumWidth = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.MaximumWidth));
                        stoModel.mintLabelWidth = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.LabelWidth));
                        stoModel.mblnSectionFeatureIsActive = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.SectionFeatureIsActive)) == 1 ? true : false;
                        stoModel.mblnIsCore = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.IsCore)) == 1 ? true : false;
                        stoModel.mblnIsActive = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.IsActive)) == 1 ? true : false;
                        stoModel.mblnHidden = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.Hidden)) == 1 ? true : false;
                        stoModel.mblnIsCustomized = sqlDataReader.GetInt32((int)(pintLastReadIndex = FieldListIndex.IsCustomized)) == 1 ? true : false;
                        alstModels.Add(stoModel);
                    }
                    catch (Exception ex)
                    {
                        // The message carries FormTabID and ID from the current model, which keep
                        // default values if their reads had not yet succeeded. The index prints as
                        // the enum member name, for example "InitialState".
                        throw new Utilities.MobileProException(this.FormatFetchDataExceptionMessage(stoModel?.mguidFormTabID.ToString(), stoModel?.mguidID.ToString(), pintLastReadIndex.HasValue ? pintLastReadIndex.ToString() : null, ex), ex);
                    }
                }
            }
            return alstModels;
        }
        /// <summary>
        /// Member values 0 to 19 are the SELECT column ordinals. Inserting or reordering a member
        /// without changing the SELECT shifts every later read.
        /// </summary>
        private enum FieldListIndex
        {
            ID, FormName, FormTabID, TabColumn, DisplayOrder, ShowTitle, Title,
            ColumnSpan, Hidden, NumberOfColumns, CreateDate, ModifyDate, Collapsible,
            InitialState, MaximumWidth, LabelWidth, SectionFeatureIsActive, IsCore, IsActive, IsCustomized
        }
        /// <summary>
        /// No extra state. The base receives everything this store needs.
        /// </summary>
        public FormSectionStoreV10()
            : base(cstrTABLENAME, FormSectionStoreV10.cstrSQLITESELECTRECORD, FormSectionStoreV10.cstrSQLITEINSERTORREPLACERECORD)
        {
        }
    }
}
