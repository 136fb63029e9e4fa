/*
 * Extends the version 10 table definition with one extra string field.
 */
namespace Ralrivel.MobilePro.Data.System.TableDef
{
    public class TableDefModelV20 : TableDefModelV10
    {
        public string mstrTransferName;
    }
}
