using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;

namespace Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode
{
    public class FMTReadMobileDBSchemaInExportXmlNodeV21 : FMTReadMobileDBSchemaInExportXmlNodeV15
    {
        public FMTReadMobileDBSchemaInExportXmlNodeV21()
            : base()
        {
        }

        /// <param name="pxmlFENREBEXRecordXmlNode">The inner XmlNode object for this FENREBEXRecordXmlNode will be the same xmlNode object as the inner Xml node of pxmlFENREBEXRecordXmlNode, not a copy of pxmlFENREBEXRecordXmlNode.XmlNode.</param>
        public FMTReadMobileDBSchemaInExportXmlNodeV21(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
            : base(pxmlFENREBEXRecordXmlNode)
        {
        }

        /// <summary>
        /// Boolean flags read from fields added at this version of the schema record.
        /// </summary>
        public bool IsReferenced
        {
            get
            {
                return GetValueBoolean("IsReferenced");
            }
        }

        public bool IsRequired
        {
            get
            {
                return GetValueBoolean("IsRequired");
            }
        }

        public bool IsActive
        {
            get
            {
                return GetValueBoolean("IsActive");
            }
        }
    }
}
