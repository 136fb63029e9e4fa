/*
 * Extends the version 20 definition with one boolean field.
 */
namespace Ralrivel.MobilePro.Data.System.TableDef
{
    public class TableDefModelV25 : TableDefModelV20
    {
        public bool mblnGroupByDefaultSortField;
    }
}
