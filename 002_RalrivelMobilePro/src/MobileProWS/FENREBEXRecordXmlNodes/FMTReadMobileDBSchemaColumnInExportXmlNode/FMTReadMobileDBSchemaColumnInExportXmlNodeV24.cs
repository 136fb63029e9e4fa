/*
 * Adds ReferencedTable to the V10 column view. Reading it passes an empty string as GetValue's
 * fallback, while the inherited fields keep their V10 reads.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaColumnInExportXmlNode
{
    public class FMTReadMobileDBSchemaColumnInExportXmlNodeV24 : FMTReadMobileDBSchemaColumnInExportXmlNodeV10
    {
        public FMTReadMobileDBSchemaColumnInExportXmlNodeV24()
            : base()
        {
        }

        public string ReferencedTable
        {
            get
            {
                return GetValue("ReferencedTable", "");
            }
            set
            {
                SetValue("ReferencedTable", value);
            }
        }
    }
}
