/*
 * Whether a schema entry is a table or a view.
 */
namespace Ralrivel.MobilePro.Data.System.MobileDBSchema
{
    public enum MobileDBSchemaType
    {
        TABLE, VIEW
    }
}
