using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using System;
using System.Threading.Tasks;
namespace Ralrivel.MobilePro.UI.SystemTables.AttachmentTable
{
    internal class AttachmentTableViewV10 : MProTableView
    {
        #region" Public, Protected, Friend, Protected friend methods..."

        /// <summary>
        /// Loads the table data.
        /// </summary>
        /// <param name="pstrLinkField">The PSTR link field.</param>
        /// <param name="pstrLinkFieldValue">The PSTR link field value.</param>
        /// <returns></returns>
        public override async Task LoadTableData(string pstrLinkField, object pstrLinkFieldValue)
        {
            // The filter is built from the parent form before loading, and the base load gets no
            // link field, so attachments are selected only by CustomFilter.
            GetCustomFilterValue();
            await base.LoadTableData(null, null);
        }

        #endregion" Public, Protected, Friend, Protected friend methods..."

        #region" Private methods..."

        /// <summary>
        /// Gets the custom filter value.
        /// </summary>
        /// <returns></returns>
        private void GetCustomFilterValue()
        {
            if (mxamParentCenterPageV10 != null)
            {
                SystemFormPage zpage = mxamParentCenterPageV10 as SystemFormPage;
                if (zpage != null)
                {
                    // Spaces are removed from the schema entity name, so "Project Task" is matched
                    // as "ProjectTask".
                    CustomFilter = "LinkType = '" + EscapeSqlLiteral(zpage.GetMobileDBSchemaEntity().Replace(" ", "")) + "'";
                    CustomFilter = CustomFilter + " and LinkValue = '" + EscapeSqlLiteral(((SystemFormPage)mxamParentCenterPageV10).mfptCenterPageConfigV10.ID) + "'";
                }
            }
        }

        /// <summary>
        /// Escapes single quotes in a value placed inside a quoted filter literal.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            // Doubling each single quote keeps a value such as O'Neil inside the quoted literal; a
            // null value stays null.
            return Convert.ToString(value)?.Replace("'", "''");
        }

        #endregion" Private methods..."

    }
}
