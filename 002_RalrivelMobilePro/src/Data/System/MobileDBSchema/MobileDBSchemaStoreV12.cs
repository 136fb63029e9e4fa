using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    /// <summary>
    /// This version add SQLite Menu Entry List Version 12 functionality where the 
    /// field menu entry ids field alllows > 15 IDs separated by newlines
    /// </summary>
    internal class MobileDBSchemaStoreV12 : MobileDBSchemaStoreV11
    {
        #region Public Methods

        public MobileDBSchemaStoreV12() : base() { }

        /// <summary>
        /// allows a subclass to have either the same or different tablename from the parent as well
        /// as the "all columns select statement" and "insert statment"
        /// </summary>
        /// <param name="pstrSqliteTableName"></param>
        /// <param name="pstrSqliteSelectRecord"></param>
        /// <param name="pstrSqliteInsertOrReplaceRecord"></param>        
        public MobileDBSchemaStoreV12(string pstrSqliteTableName,
            string pstrSqliteSelectRecord, string pstrSqliteInsertOrReplaceRecord) : base(pstrSqliteTableName,
            pstrSqliteSelectRecord, pstrSqliteInsertOrReplaceRecord)
        { }

        #endregion Public Methods


        #region Protected Virtual

        /// <summary>
        /// Overrides the inherited line-break rule so that long lists of primary-key IDs are split
        /// across lines.
        /// </summary>
        protected override void InsertLineBreak(StringBuilder psbListOfPKIDsStringBuilder, Int32 pintIDCount)
        {
            // A newline is added when the count is a multiple of 15, for example 15 or 30. A count
            // of 0 also passes this test and adds a newline.
            if (pintIDCount % 15 == 0)
            {
                psbListOfPKIDsStringBuilder.Append("\n");
            }
        }

        #endregion Protected Virtual
    }
}
