/*
 * Sort direction: UNDEFINED for no set order, then ascending and descending.
 */
namespace Ralrivel.MobilePro.Data.System.TableDef
{
    public enum SortOrder
    {
        UNDEFINED, ASC, DESC
    }
}
