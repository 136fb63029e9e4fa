using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode
{
    public class FMTReadMobileDBSchemaInExportXmlNodeV11 : FMTReadMobileDBSchemaInExportXmlNodeV10
    {
        private const string cstrRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXTransferName = "RalrivelMobileProReadMobileDBSchemaColumn-InExport";

        public FMTReadMobileDBSchemaInExportXmlNodeV11()
            : base()
        {
        }

        /// <param name="pxmlFENREBEXRecordXmlNode">The inner XmlNode object for this FENREBEXRecordXmlNode will be the same xmlNode object as the inner Xml node of pxmlFENREBEXRecordXmlNode, not a copy of pxmlFENREBEXRecordXmlNode.XmlNode.</param>
        public FMTReadMobileDBSchemaInExportXmlNodeV11(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
            : base(pxmlFENREBEXRecordXmlNode)
        {
        }

        /// <summary>
        /// Read only from records that carry this field, which is added at this version of the
        /// node.
        /// </summary>
        public string SQLiteRecordDeleteStatement
        {
            get
            {
                return GetValue("SQLiteRecordDeleteStatement");
            }
        }
    }
}
