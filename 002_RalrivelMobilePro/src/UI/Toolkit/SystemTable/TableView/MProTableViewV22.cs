using Ralrivel.MobilePro.Data.System.TableDef;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    /// <summary>
    /// Takes the page size from the table definition instead of the fixed 10.
    /// </summary>
    public class MProTableViewV22 : MProTableViewV20
    {
        /// <summary>
        /// Executes any logic associated with determining what the page size should be.  In V22, we read the default
        /// setting from Rows
        /// </summary>
        /// <param name="psqlTableDefModelV10"></param>
        /// <returns></returns>
        public override int GetTablePageSize(TableDefModelV10 psqlTableDefModelV10)
        {
            // Returned as stored, so zero or negative Rows values reach the caller unchanged.
            return psqlTableDefModelV10.mintRows;
        }
    }
}
