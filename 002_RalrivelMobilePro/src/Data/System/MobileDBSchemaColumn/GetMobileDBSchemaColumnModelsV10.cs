/*
 * Plain data holders for one column of a mobile database schema: its schema and column names, SQL
 * Server field type and whether it is the ID field; the V24 subclass adds a referenced table.
 */
namespace Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn
{
    public class MobileDBSchemaColumnModelV10
    {
        public string mstrMobileDBSchemaName;
        public string mstrColumnName;

        public SqliteSchemaUtil.SqlServerFieldDataType menmDataType;
        public bool mblnIsIDField;



        public string MobileDBSchemaNameColumnName
        {
            get
            {
                // Joins the two names with a hyphen, so "Orders" and "Total" give "Orders-Total";
                // a null part concatenates as empty.
                return mstrMobileDBSchemaName + "-" + mstrColumnName;
            }
        }

        #region "Referenced Value columns"

        public string mstrReferencedColumn = string.Empty;


        #endregion
    }

    public class MobileDBSchemaColumnModelV24 : MobileDBSchemaColumnModelV10
    {
       public string mstrReferencedTable;
    }
}
