/*
 * Typed view over one column record of a MobileDBSchema export. Each property reads or writes a
 * named field of the wrapped XML record through the base class's GetValue and SetValue. DataType
 * is converted between its enum and its text form, and IsIDField is read as a boolean.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;

namespace Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaColumnInExportXmlNode
{
    public class FMTReadMobileDBSchemaColumnInExportXmlNodeV10 : FENREBEXRecordXmlNode
    {
        public FMTReadMobileDBSchemaColumnInExportXmlNodeV10()
        {
        }

        /// <summary>
        /// Points this wrapper at the XmlNode of another record rather than copying it, so setters
        /// change that record. One instance can be re-aimed at successive records, which is how
        /// GetPrimaryKeyColumn uses it.
        /// </summary>
        public void Initialize(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
        {
            base.XmlNode = pxmlFENREBEXRecordXmlNode.XmlNode;
        }

        public string ColumnName
        {
            get
            {
                return GetValue("ColumnName");
            }
            set
            {
                SetValue("ColumnName", value);
            }
        }

        public SqlServerFieldDataType DataType
        {
            get
            {
                // Enum.Parse with this overload is case-sensitive and throws when the stored text
                // is not an SqlServerFieldDataType member name. The setter stores
                // value.ToString(), so values written through this class read back.
                return (SqlServerFieldDataType)System.Enum.Parse(typeof(SqlServerFieldDataType), GetValue("DataType"));
            }

            set
            {
                SetValue("DataType", value.ToString());
            }
        }

        public bool IsIDField
        {
            get
            {
                return GetValueBoolean("IsIDField");
            }
            set
            {
                SetValue("IsIDField", value);
            }
        }

        public string ReferencedColumn
        {
            get
            {
                return GetValue("ReferencedColumn");
            }
            set
            {
                SetValue("ReferencedColumn", value);
            }
        }
    }
}
