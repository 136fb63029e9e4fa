/*
 * Extends schema loading with history sync settings: the export-history transfer name is copied
 * from the server node, and the model's history bookmark is reset each time a node is loaded. The
 * base call reaches the V11 override, so older fields are filled before these are set.
 */
using System;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Acr.UserDialogs;
using Microsoft.Data.Sqlite;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities.SyncLog;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaColumnInExportXmlNode;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core.ServerSyncManager;

namespace Ralrivel.MobilePro.Services.MobileDBSchemaSVC
{
    internal class MobileDBSchemaSVCV15 : MobileDBSchemaSVCV11
    {
        public MobileDBSchemaSVCV15() : base()
        {
        }

        public override void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            // Narrows both arguments to their V15 types; a node or model of another type causes an
            // InvalidCastException.
            LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV15((FMTReadMobileDBSchemaInExportXmlNodeV15)pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                   (MobileDBSchemaModelV15)psqlMobileDBSchemaModelV10);
        }

        private void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV15(FMTReadMobileDBSchemaInExportXmlNodeV15 pxmlFMTReadMobileDBSchemaInExportXmlNodeV15,
                                                                            MobileDBSchemaModelV15 psqlMobileDBSchemaModelV15)
        {
            base.LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(pxmlFMTReadMobileDBSchemaInExportXmlNodeV15, psqlMobileDBSchemaModelV15);
            psqlMobileDBSchemaModelV15.mstrExportHistoryFENREBEXTransferName = pxmlFMTReadMobileDBSchemaInExportXmlNodeV15.ExportHistoryFENREBEXTransferName;
            // The comparison ignores case, so any casing of Incident matches. An Incident table's
            // history bookmark starts at the current local time, while every other entity starts
            // at the minimum SQL date constant.
            if (psqlMobileDBSchemaModelV15.mstrEntity.Equals("Incident", StringComparison.OrdinalIgnoreCase))
            {
                psqlMobileDBSchemaModelV15.mdatHistoryLastSyncDate = DateTime.Now;
            }
            else
            {
                psqlMobileDBSchemaModelV15.mdatHistoryLastSyncDate = FENREBEXRecordXmlNode.MIN_SQLDATETIME_1900_1_1;
            }
            // The history key starts at the default column value for the ID field's data type, so
            // its form matches that key type.
            psqlMobileDBSchemaModelV15.mstrHistoryLastSyncID = SqliteSchemaUtilV10.GetDefaultColumnValue(pxmlFMTReadMobileDBSchemaInExportXmlNodeV15.IDFieldDataType);
        }
    }
}
