/*
 * Extends schema loading so that, after the inherited fields are copied from a server export node
 * into a local schema model, the model also receives the SQLite record delete statement. The
 * public override narrows both arguments to their V11 types and passes them to a private helper,
 * which runs the base loading first and then sets the extra field.
 */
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
    internal class MobileDBSchemaSVCV11 : MobileDBSchemaSVCV10
    {
        public MobileDBSchemaSVCV11() : base()
        {
        }

        public override void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            // Both casts throw InvalidCastException if the caller passes a node or model that is
            // not of the V11 type or a type derived from it.
            LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV11((FMTReadMobileDBSchemaInExportXmlNodeV11)pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                   (MobileDBSchemaModelV11)psqlMobileDBSchemaModelV10);
        }

        private void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV11(FMTReadMobileDBSchemaInExportXmlNodeV11 pxmlFMTReadMobileDBSchemaInExportXmlNodeV11,
                                                                            MobileDBSchemaModelV11 psqlMobileDBSchemaModelV11)
        {
            // Base loading runs first, so the inherited fields are filled before the delete
            // statement is added.
            base.LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(pxmlFMTReadMobileDBSchemaInExportXmlNodeV11, psqlMobileDBSchemaModelV11);
            psqlMobileDBSchemaModelV11.mstrSQLiteRecordDeleteStatement = pxmlFMTReadMobileDBSchemaInExportXmlNodeV11.SQLiteRecordDeleteStatement;
        }
    }
}
