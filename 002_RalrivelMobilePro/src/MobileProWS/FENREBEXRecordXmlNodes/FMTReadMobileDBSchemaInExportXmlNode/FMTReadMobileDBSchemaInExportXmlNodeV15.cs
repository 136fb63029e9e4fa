/*
 * Extends the V11 schema view with ExportHistoryFENREBEXTransferName and widens
 * AddMobileProTableFields to add history columns after the V10 ones. The override fetches the
 * column child transfer by a literal name that matches V10's constant. It then lets the base
 * append its columns and appends its own, so GetColumns lists the V10 columns first.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;

namespace Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode
{
    public class FMTReadMobileDBSchemaInExportXmlNodeV15 : FMTReadMobileDBSchemaInExportXmlNodeV11
    {
        public FMTReadMobileDBSchemaInExportXmlNodeV15()
            : base()
        {
        }

        /// <param name="pxmlFENREBEXRecordXmlNode">The inner XmlNode object for this FENREBEXRecordXmlNode will be the same xmlNode object as the inner Xml node of pxmlFENREBEXRecordXmlNode, not a copy of pxmlFENREBEXRecordXmlNode.XmlNode.</param>
        public FMTReadMobileDBSchemaInExportXmlNodeV15(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
            : base(pxmlFENREBEXRecordXmlNode)
        {
        }

        public string ExportHistoryFENREBEXTransferName
        {
            get
            {
                return GetValue("ExportHistoryFENREBEXTransferName");
            }
        }      

        /// <summary>
        /// Appends MOBILEPROISHISTORY (INT) for every table regardless of pblnIsEditableTable.
        /// MOBILEPROISHISTORYSYNCCOMPLETE (INT) is added only when Entity is Incident, ignoring
        /// case. For a non-editable Incident table, the appended columns are MOBILEPROISUNREAD,
        /// MOBILEPROISHISTORY and MOBILEPROISHISTORYSYNCCOMPLETE.
        /// </summary>
        public override void AddMobileProTableFields(bool pblnIsEditableTable)
        {
            // Looked up before the base call. The base looks up the same child transfer by name
            // and appends to it before this method appends its own records.
            FENREBEXChildTransferXmlNode xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
                GetFPDSTSChildTransferXmlNode("RalrivelMobileProReadMobileDBSchemaColumn-InExport");

            // The base runs first, so the V10 columns precede the history columns in the child
            // transfer.
            base.AddMobileProTableFields(pblnIsEditableTable);

            FENREBEXRecordXmlNode xmlMOBILEPROISHISTORYRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode =
                xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
            xmlMOBILEPROISHISTORYRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ColumnName", "MOBILEPROISHISTORY");
            xmlMOBILEPROISHISTORYRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("DataType", SqlServerFieldDataType.INT.ToString());
            xmlMOBILEPROISHISTORYRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("IsIDField", false);
            xmlMOBILEPROISHISTORYRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ReferencedColumn", "");

            // Incident is matched by its exact text ignoring case; an entity name with extra
            // characters or spaces does not match.
            if (Entity.Equals("Incident", System.StringComparison.OrdinalIgnoreCase))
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
