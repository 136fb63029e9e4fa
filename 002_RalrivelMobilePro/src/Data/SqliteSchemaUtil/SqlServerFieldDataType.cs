/*
 * SQL Server column types, named after their type keywords, such as NVARCHAR or UNIQUEIDENTIFIER.
 */
namespace Ralrivel.MobilePro.Data.SqliteSchemaUtil
{
    public enum SqlServerFieldDataType
    {
        INT, SMALLINT, TINYINT, BIT, NUMERIC, DECIMAL, MONEY,
        DATETIME, SMALLDATETIME, DATE, UNIQUEIDENTIFIER, VARCHAR,
        NVARCHAR, TEXT, CHAR, IMAGE, TIMESTAMP, VARBINARY
    }
}
