/*
 * Extends schema loading with an on-demand sync bookmark and an entity alias. Each time a server
 * node is loaded into a model, the on-demand bookmark is reset: the date to the minimum SQL date
 * constant and the key to the default value for the ID field's data type. The alias is copied from
 * the node.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaColumnInExportXmlNode;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SyncLog;

namespace Ralrivel.MobilePro.Services.MobileDBSchemaSVC
{
    internal class MobileDBSchemaSVCV25 : MobileDBSchemaSVCV24
    {
        public MobileDBSchemaSVCV25() : base()
        {
        }

        public override void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            // Narrows both arguments to their V25 types; other types cause an
            // InvalidCastException.
            LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV25((FMTReadMobileDBSchemaInExportXmlNodeV25)pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                   (MobileDBSchemaModelV25)psqlMobileDBSchemaModelV10);
        }

        private void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV25(FMTReadMobileDBSchemaInExportXmlNodeV25 pxmlFMTReadMobileDBSchemaInExportXmlNodeV25,
                                                                            MobileDBSchemaModelV25 psqlMobileDBSchemaModelV25)
        {
            // The base call reaches the V23 override, so every older field is set before the
            // on-demand values.
            base.LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(pxmlFMTReadMobileDBSchemaInExportXmlNodeV25, psqlMobileDBSchemaModelV25);
            psqlMobileDBSchemaModelV25.mdatLastOnDemandSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            psqlMobileDBSchemaModelV25.mstrLastOnDemandSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(pxmlFMTReadMobileDBSchemaInExportXmlNodeV25.IDFieldDataType);
            psqlMobileDBSchemaModelV25.mstrEntityAlias = pxmlFMTReadMobileDBSchemaInExportXmlNodeV25.EntityAlias;
        }
    }

}
