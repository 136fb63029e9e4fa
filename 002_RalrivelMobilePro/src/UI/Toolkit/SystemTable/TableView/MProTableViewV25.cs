using Ralrivel.MobilePro.Data.System.TableDef;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    /// <summary>
    /// Enables grouping only for definitions that carry the V25 setting.
    /// </summary>
    public class MProTableViewV25 : MProTableViewV22
    {
        /// <summary>
        /// Determine if table grouping is enabled
        /// </summary>
        /// <param name="psqlTableDefModelV10"></param>
        /// <returns></returns>
        public override bool IsTableGroupingEnabled(TableDefModelV10 psqlTableDefModelV10)
        {
            // Older definition models fail the type test and keep grouping off.
            return psqlTableDefModelV10 is TableDefModelV25 sqlTableDefModelV25 && sqlTableDefModelV25.mblnGroupByDefaultSortField;
        }
    }
}
