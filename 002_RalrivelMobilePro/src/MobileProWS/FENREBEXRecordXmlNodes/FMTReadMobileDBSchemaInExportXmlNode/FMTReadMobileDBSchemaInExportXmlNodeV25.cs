/*
 * Adds EntityAlias to the V23 schema view and appends a MOBILEPROONDEMANDSYNCDATETIME column of
 * type DATETIME to both ordinary tables and lookup tables. It is the first version in this chain
 * to add anything to lookup tables. Both overrides call the base first, so the new column lands
 * after every column that earlier versions append.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;

namespace Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode
{
    public class FMTReadMobileDBSchemaInExportXmlNodeV25 : FMTReadMobileDBSchemaInExportXmlNodeV23
    {
        public string EntityAlias
        {
            get
            {
                return GetValue("EntityAlias");
            }
        }

        public FMTReadMobileDBSchemaInExportXmlNodeV25()
            : base()
        {
        }

        /// <param name="pxmlFENREBEXRecordXmlNode">The inner XmlNode object for this FENREBEXRecordXmlNode will be the same xmlNode object as the inner Xml node of pxmlFENREBEXRecordXmlNode, not a copy of pxmlFENREBEXRecordXmlNode.XmlNode.</param>
        public FMTReadMobileDBSchemaInExportXmlNodeV25(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
            : base(pxmlFENREBEXRecordXmlNode)
        {
        }

        /// <summary>
        /// Applies to every table after the V23 chain. For an editable Incident table, the appended
        /// records are MOBILEPROISUNREAD, MOBILEPROISNEW, MOBILEPROISPENDINGSYNC,
        /// MOBILEPROSYNCERROROCCURRED, MOBILEPROSYNCERRORTEXT, MOBILEPROISHISTORY,
        /// MOBILEPROISHISTORYSYNCCOMPLETE and MOBILEPROONDEMANDSYNCDATETIME, eight in all. A
        /// non-editable table of another entity gets three: MOBILEPROISUNREAD, MOBILEPROISHISTORY
        /// and MOBILEPROONDEMANDSYNCDATETIME.
        /// </summary>
        public override void AddMobileProTableFields(bool pblnIsEditableTable)
        {
            FENREBEXChildTransferXmlNode xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
                GetFPDSTSChildTransferXmlNode("RalrivelMobileProReadMobileDBSchemaColumn-InExport");

            base.AddMobileProTableFields(pblnIsEditableTable);

            FENREBEXRecordXmlNode xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
               xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
            xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("ColumnName", "MOBILEPROONDEMANDSYNCDATETIME");
            // Stored as the DATETIME enum name, unlike the INT and TEXT columns that the earlier
            // versions add.
            xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("DataType", SqlServerFieldDataType.DATETIME.ToString());
            xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("IsIDField", false);
            xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("ReferencedColumn", "");
        }

        /// <summary>
        /// The base lookup step appends nothing, so among these classes
        /// MOBILEPROONDEMANDSYNCDATETIME is the only column added to a lookup table.
        /// </summary>
        public override void AddMobileProLookupTableFields()
        {
            FENREBEXChildTransferXmlNode xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
                GetFPDSTSChildTransferXmlNode("RalrivelMobileProReadMobileDBSchemaColumn-InExport");

            base.AddMobileProLookupTableFields();

            FENREBEXRecordXmlNode xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
                           xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
            xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("ColumnName", "MOBILEPROONDEMANDSYNCDATETIME");
            xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("DataType", SqlServerFieldDataType.DATETIME.ToString());
            xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("IsIDField", false);
            xmlMOBILEPROONDEMANDSYNCDATETIMERalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("ReferencedColumn", "");
        }
    }
}
