/*
 * Adds a deletion log and record description SQL to the schema service. A delete through
 * pregenerated SQL now converts the text ID to a typed value and goes through the same path as a
 * standard-format delete. That path first hands the record to DeletedRecordLogStoreV23, then runs
 * the inherited delete, all in the same transaction. Loading a node into a model also copies the
 * record description text SQL statement.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DeletedRecordLog;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.System.MobileDBSchemaColumn;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaColumnInExportXmlNode;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode;

namespace Ralrivel.MobilePro.Services.MobileDBSchemaSVC
{
    internal class MobileDBSchemaSVCV23 : MobileDBSchemaSVCV21
    {
        public MobileDBSchemaSVCV23() : base()
        {
        }

        public override void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(FMTReadMobileDBSchemaInExportXmlNodeV10 pxmlFMTReadMobileDBSchemaInExportXmlNodeV10, MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10)
        {
            // Narrows both arguments to their V23 types; other types cause an
            // InvalidCastException.
            LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV23((FMTReadMobileDBSchemaInExportXmlNodeV23)pxmlFMTReadMobileDBSchemaInExportXmlNodeV10,
                                                                   (MobileDBSchemaModelV23)psqlMobileDBSchemaModelV10);
        }

        private void LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModelV23(FMTReadMobileDBSchemaInExportXmlNodeV23 pxmlFMTReadMobileDBSchemaInExportXmlNodeV23,
                                                                            MobileDBSchemaModelV23 psqlMobileDBSchemaModelV23)
        {
            // The base call reaches the V21 override, so all older fields and flags are set first.
            base.LoadMobileDBSchemaExportNodeIntoMobileDBSchemaModel(pxmlFMTReadMobileDBSchemaInExportXmlNodeV23, psqlMobileDBSchemaModelV23);
            psqlMobileDBSchemaModelV23.mstrRecordDescriptionTextSqlStatement = pxmlFMTReadMobileDBSchemaInExportXmlNodeV23.RecordDescriptionTextSqlStatement;
        }

        protected override bool DeletePregeneratedSQLRecordFromSqliteDB(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10,
                                                                        MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10,
                                                                        string pstrIDOfRecordToDelete)
        {
            // The ID arrives as text and is converted using the model's ID field data type, so the
            // standard delete receives a value of the key's C# type.
            object objIDOfRecordToDelete = MobileProVersionFactory.CreateVersionedObject<Data.SqliteSchemaUtil.SqliteSchemaUtilV10>().ConvertTextToCSharpType(pstrIDOfRecordToDelete, psqlMobileDBSchemaModelV10.menmIDFieldDataType);
            // This is a virtual call, so the override below, or any later one, runs, and the
            // deletion is logged on this path too.
            return DeleteStdFENREBEXXmlFormatRecordFromSqliteDB(psqlMobileProSqliteTransactionV10, psqlMobileDBSchemaModelV10, objIDOfRecordToDelete);
        }

        protected override bool DeleteStdFENREBEXXmlFormatRecordFromSqliteDB(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10,
                                                                          MobileDBSchemaModelV10 psqlMobileDBSchemaModelV10,
                                                                          object objIDOfRecordToDelete)
        {
            // Runs before the inherited delete, while the row is still in the table, with a
            // deletion type marking it as removed by a schema delete statement.
            MobileProVersionFactory.CreateVersionedObject<DeletedRecordLogStoreV23>().InsertIfRecordExists(psqlMobileProSqliteTransactionV10,
                                                                                                           psqlMobileDBSchemaModelV10,
                                                                                                           objIDOfRecordToDelete,
                                                                                                           RecordDeletionType.MobileDBSchemaDeleteStatement);
            // Returns the inherited delete's result unchanged.
            return base.DeleteStdFENREBEXXmlFormatRecordFromSqliteDB(psqlMobileProSqliteTransactionV10,
                                                                  psqlMobileDBSchemaModelV10,
                                                                  objIDOfRecordToDelete);
        }
    }
}
