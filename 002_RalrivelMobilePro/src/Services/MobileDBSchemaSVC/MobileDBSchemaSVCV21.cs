/*
 * Adds server-driven enabling and disabling of schema objects to the schema service. A record
 * counts as enabled when the server marks it active and also either referenced or required.
 * DisableMobileDBSchemaRecords uses that test to drop disabled views and tables from the local
 * SQLite database and to update their schema records, all inside the caller's transaction. Loading
 * a node into a model also copies the three flags, so the stored model keeps the values the test
 * was based on.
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
    internal class MobileDBSchemaSVCV21 : MobileDBSchemaSVCV15
    {
        public MobileDBSchemaSVCV21() : base()
        {
        }

        protected override bool IsRecordEnabled(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10)
        {
            // Node types older than V21 carry no flags and are always treated as enabled.
            bool blnIsRecordEnabled = true;

            if (pxmlFMTReadMobileDBSchemaInExportXmlNodeV10 is FMTReadMobileDBSchemaInExportXmlNodeV21 pxmlFMTReadMobileDBSchemaInExportXmlNodeV21)
            {
                // Example: active and required but not referenced gives true; inactive gives false
                // whatever the other two flags say; active with neither flag gives false.
                blnIsRecordEnabled = pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.IsActive && (pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.IsReferenced ||
                                                                                               pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.IsRequired);
            }

            return blnIsRecordEnabled;

        }

        /// <summary>
        /// Drops and records every disabled view and table listed in the server document, within
        /// the given transaction.
        /// </summary>
        protected override void DisableMobileDBSchemaRecords(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10,
                                                             FENREBEXCoreXmlDocument pxmlMobileDBSchemaFENREBEXXmlDocument)
        {
            FENREBEXRecordXmlNode fptRecordXmlNode;
            SqliteSchemaUtilV10 psqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
            // One node wrapper is created and re-initialized on each record instead of being
            // allocated per record.
            FMTReadMobileDBSchemaInExportXmlNodeV21 pxmlFMTReadMobileDBSchemaInExportXmlNodeV21 = 
                MobileProVersionFactory.CreateVersionedObject<FMTReadMobileDBSchemaInExportXmlNodeV21>();

            // Views are handled in a full pass before any table, so every disabled view is dropped
            // before the first disabled table; records of other types and enabled records are left
            // alone.
            for (int i = 0; i < pxmlMobileDBSchemaFENREBEXXmlDocument.RecordXmlNodeCount(); i++)
            {
                fptRecordXmlNode = pxmlMobileDBSchemaFENREBEXXmlDocument.GetRecordXmlNode(i);
                pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.Initialize(fptRecordXmlNode);
                if (pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.Type == MobileDBSchemaType.VIEW && !IsRecordEnabled(pxmlFMTReadMobileDBSchemaInExportXmlNodeV21))
                {
                    psqlSqliteSchemaUtilV10.DropView(psqlMobileProSqliteTransactionV10, pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.Name);
                    // The schema record is updated or inserted from the same node right after the
                    // drop.
                    UpdateOrInsertMobileDBSchemaModelsV10(psqlMobileProSqliteTransactionV10, pxmlFMTReadMobileDBSchemaInExportXmlNodeV21);
                }
            }

            // A second pass over the same records, this time for tables only.
            for (int i = 0; i < pxmlMobileDBSchemaFENREBEXXmlDocument.RecordXmlNodeCount(); i++)
            {
                fptRecordXmlNode = pxmlMobileDBSchemaFENREBEXXmlDocument.GetRecordXmlNode(i);
                pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.Initialize(fptRecordXmlNode);
                if (pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.Type == MobileDBSchemaType.TABLE && !IsRecordEnabled(pxmlFMTReadMobileDBSchemaInExportXmlNodeV21))
                {
                    psqlSqliteSchemaUtilV10.DropTable(psqlMobileProSqliteTransactionV10, pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.Name);
                    UpdateOrInsertMobileDBSchemaModelsV10(psqlMobileProSqliteTransactionV10, pxmlFMTReadMobileDBSchemaInExportXmlNodeV21);
                }
            }
        }

        public override void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            // Narrows both arguments to their V21 types; other types cause an
            // InvalidCastException.
            LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV21((FMTReadMobileDBSchemaInExportXmlNodeV21)pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                   (MobileDBSchemaModelV21)psqlMobileDBSchemaModelV10);
        }

        /// <summary>
        /// Protected so later versions can call it; the base call reaches the V15 override first,
        /// then the three flags used by IsRecordEnabled are copied onto the model.
        /// </summary>
        protected void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV21(FMTReadMobileDBSchemaInExportXmlNodeV21 pxmlFMTReadMobileDBSchemaInExportXmlNodeV21,
                                                                              MobileDBSchemaModelV21 psqlMobileDBSchemaModelV21)
        {
            base.LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(pxmlFMTReadMobileDBSchemaInExportXmlNodeV21, psqlMobileDBSchemaModelV21);
            psqlMobileDBSchemaModelV21.mblnIsActive = pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.IsActive;
            psqlMobileDBSchemaModelV21.mblnIsReferenced = pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.IsReferenced;
            psqlMobileDBSchemaModelV21.mblnIsRequired = pxmlFMTReadMobileDBSchemaInExportXmlNodeV21.IsRequired;
        }
    }

}
