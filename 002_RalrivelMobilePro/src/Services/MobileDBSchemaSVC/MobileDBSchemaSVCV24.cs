/*
 * Extends column loading so that each local column model also receives the name of the table it
 * references, taken from the server's column export node. The public override narrows only the
 * column node and the column model to their V24 types and passes the table node through unchanged.
 * A protected helper then runs the inherited column loading before copying the extra field.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaColumnInExportXmlNode;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SyncLog;

namespace Ralrivel.MobilePro.Services.MobileDBSchemaSVC
{
    internal class MobileDBSchemaSVCV24 : MobileDBSchemaSVCV23
    {
        public MobileDBSchemaSVCV24() : base()
        {
        }

        public override void LoadMobileDBSchemaColumnExportNodeIntoMobileDBSchemaColumnModel(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, FMTReadMobileDBSchemaColumnInExportXmlNodeV10 fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10, MobileDBSchemaColumnModelV10 psqlMobileDBSchemaColumnModelV10)
        {
            // The table node keeps its V10 type; only the column node and model are cast, and
            // either cast throws InvalidCastException for a non-V24 object.
            LoadMobileDBSchemaColumnExportNodeIntoMobileDBSchemaColumnModelV24(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                              (FMTReadMobileDBSchemaColumnInExportXmlNodeV24)fptFMTReadMobileDBSchemaColumnInExportXmlNodeV10,
                                                                              (MobileDBSchemaColumnModelV24)psqlMobileDBSchemaColumnModelV10);
        }

        protected void LoadMobileDBSchemaColumnExportNodeIntoMobileDBSchemaColumnModelV24(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                                          FMTReadMobileDBSchemaColumnInExportXmlNodeV24 fptFMTReadMobileDBSchemaColumnInExportXmlNodeV24,
                                                                                          MobileDBSchemaColumnModelV24 psqlMobileDBSchemaColumnModelV24)
        {
            // Inherited column fields are filled first, then the referenced table is set.
            base.LoadMobileDBSchemaColumnExportNodeIntoMobileDBSchemaColumnModel(pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                                 fptFMTReadMobileDBSchemaColumnInExportXmlNodeV24,
                                                                                 psqlMobileDBSchemaColumnModelV24);
            psqlMobileDBSchemaColumnModelV24.mstrReferencedTable = fptFMTReadMobileDBSchemaColumnInExportXmlNodeV24.ReferencedTable;
        }
    }
}
