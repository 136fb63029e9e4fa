/*
 * Adds RecordDescriptionTextSqlStatement to the V21 schema view. It also extends the table-field
 * chain so that Customer Equipment tables, like Incident tables in V15, receive
 * MOBILEPROISHISTORYSYNCCOMPLETE.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;

namespace Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode
{
    public class FMTReadMobileDBSchemaInExportXmlNodeV23 : FMTReadMobileDBSchemaInExportXmlNodeV21
    {
        public FMTReadMobileDBSchemaInExportXmlNodeV23()
            : base()
        {
        }

        /// <param name="pxmlFENREBEXRecordXmlNode">The inner XmlNode object for this FENREBEXRecordXmlNode will be the same xmlNode object as the inner Xml node of pxmlFENREBEXRecordXmlNode, not a copy of pxmlFENREBEXRecordXmlNode.XmlNode.</param>
        public FMTReadMobileDBSchemaInExportXmlNodeV23(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
            : base(pxmlFENREBEXRecordXmlNode)
        {
        }

        public string RecordDescriptionTextSqlStatement
        {
            get
            {
                return GetValue("RecordDescriptionTextSqlStatement");
            }
        }

        /// <summary>
        /// Runs the V15 and V10 steps through base, then appends MOBILEPROISHISTORYSYNCCOMPLETE as
        /// INT when Entity is Customer Equipment, ignoring case. V15 adds the same column only for
        /// Incident, and an entity cannot equal both texts, so a table gets that column at most
        /// once.
        /// </summary>
        public override void AddMobileProTableFields(bool pblnIsEditableTable)
        {
            FENREBEXChildTransferXmlNode xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
                GetFPDSTSChildTransferXmlNode("RalrivelMobileProReadMobileDBSchemaColumn-InExport");

            base.AddMobileProTableFields(pblnIsEditableTable);

            // The match needs the space between the two words; CustomerEquipment would not match.
            if (Entity.Equals("Customer Equipment", System.StringComparison.OrdinalIgnoreCase))
            {
                FENREBEXRecordXmlNode xmlMOBILEPROISHISTORYSYNCCOMPLETERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode =
                    xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();

                xmlMOBILEPROISHISTORYSYNCCOMPLETERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ColumnName", "MOBILEPROISHISTORYSYNCCOMPLETE");
                xmlMOBILEPROISHISTORYSYNCCOMPLETERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("DataType", SqlServerFieldDataType.INT.ToString());
                xmlMOBILEPROISHISTORYSYNCCOMPLETERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("IsIDField", false);
                xmlMOBILEPROISHISTORYSYNCCOMPLETERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ReferencedColumn", "");
            }
        }
    }
}
