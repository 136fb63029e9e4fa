namespace Ralrivel.MobilePro.Data.Application.NoteDetail
{
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data.DynamicTable;
    using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using Ralrivel.MobilePro.Utilities;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text;

    /// <summary>
    /// Database interaction class for Note Detail V21.
    /// Version Number - 215 to 300
    /// Version Note - Version 215, initial creation of NoteDetailStoreV21.
    /// </summary>
    public class NoteDetailStoreV21 : DynamicTableStoreV10
    {
        /// <summary>
        /// Fetch a Note Detail by Table Name and Link Value
        /// </summary>
        /// <param name="psqlMobileProSqliteConnectionV10">database connection</param>
        /// <param name="pstrTableName">the Table that the new Note was attached to.</param>
        /// <param name="pstrLinkValue">the ID field value of the saved record.</param>
        /// <param name="pstrFieldName">the Field the Note was attached to</param>
        /// <returns>the Note Detail</returns>
        public DynamicTableRecordV10 FetchByTableNameAndLinkValue(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrTableName, string pstrLinkValue, string pstrFieldName)
        {
            // The result stays null when no note matches, so callers must check for null.
            DynamicTableRecordV10 sqltblNoteDetailModel = null;
            // All three values are bound as parameters, in the same order as the placeholders in
            // the WHERE clause.
            List<DynamicTableRecordV10> lstTables = FetchMultiple(psqlMobileProSqliteConnectionV10, "NoteDetail", null, "DocumentTable = @DocumentTable and DocumentKey = @DocumentKey and DocumentField = @DocumentField", new object[] { pstrTableName, pstrLinkValue, pstrFieldName }, null);

            // At most one pending note may exist for each table, key and field. Returning either
            // of two matches would pick one without any rule, so more than one is treated as an
            // error.
            if (lstTables.Count > 1)
            {
                throw new MobileProException("Error occurred loading Advanced Notes data. Multiple pending notes found. Please sync and try again.",
                    StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            else if (lstTables.Count == 1)
            {
                sqltblNoteDetailModel = lstTables[0];
            }

            return sqltblNoteDetailModel;
        }
    }
}
