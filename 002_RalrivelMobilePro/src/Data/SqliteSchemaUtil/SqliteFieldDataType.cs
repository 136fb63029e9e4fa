/*
 * The five SQLite column type affinity names.
 */
namespace Ralrivel.MobilePro.Data.SqliteSchemaUtil
{
    public enum SqliteFieldDataType
    {        
        TEXT, NUMERIC, INTEGER, REAL, BLOB
    }
}
