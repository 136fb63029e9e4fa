/*
 * Read-only view over one MobileDBSchema record from the schema export. It exposes the table-level
 * fields and reaches the column records held in a child transfer named by a private constant.
 * GetColumns and GetPrimaryKeyColumn read those child records into column wrappers. The three
 * virtual Add methods append MobilePro bookkeeping columns to the same child transfer, so a later
 * GetColumns call returns them after the server's columns. Versioned subclasses override the Add
 * methods, call the base first and then append their own columns, so the column list grows in
 * inheritance order.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaColumnInExportXmlNode;
using System;
using System.Collections.Generic;

namespace Ralrivel.MobilePro.MobileProWS.FENREBEXRecordXmlNodes.FMTReadMobileDBSchemaInExportXmlNode
{
    /// <summary>Wrapper for MobileDBSchema records returned from the FMTReadMobileDBSchemaSVCV10 service.</summary>
    public class FMTReadMobileDBSchemaInExportXmlNodeV10 : FENREBEXRecordXmlNode
    {
        /// <summary>
        /// Child transfer name under which the column records sit. V15, V23 and V25 spell the same
        /// text as a literal instead of using this private constant, so changing it here alone
        /// would leave them reading a different child transfer.
        /// </summary>
        private const string cstrRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXTransferName = "RalrivelMobileProReadMobileDBSchemaColumn-InExport";

        public FMTReadMobileDBSchemaInExportXmlNodeV10()
        {
        }

        /// <param name="pxmlFENREBEXRecordXmlNode">The inner XmlNode object for this FENREBEXRecordXmlNode will be the same xmlNode object as the inner Xml node of pxmlFENREBEXRecordXmlNode, not a copy of pxmlFENREBEXRecordXmlNode.XmlNode.</param>
        public FMTReadMobileDBSchemaInExportXmlNodeV10(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
            : base(pxmlFENREBEXRecordXmlNode)
        {
        }

        /// <summary>
        /// Re-aims this wrapper at the XmlNode of an already built record, sharing the node as the
        /// record-taking constructor does. Values read afterwards come from that record.
        /// </summary>
        public void Initialize(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
        {
            base.XmlNode = pxmlFENREBEXRecordXmlNode.XmlNode;
        }

        public string Application
        {
            get
            {
                return GetValue("Application");
            }
        }

        public int DependencyOrder
        {
            get
            {
                return GetValueInteger("DependencyOrder");
            }
        }

        public string Entity
        {
            get
            {
                return GetValue("Entity");
            }
        }

        public string ExportFENREBEXTransferName
        {
            get
            {
                return GetValue("ExportFENREBEXTransferName");
            }
        }

        public Data.SqliteSchemaUtil.SqlServerFieldDataType IDFieldDataType
        {
            get
            {
                // Passes UNIQUEIDENTIFIER as GetValue's fallback, so that name is what Enum.Parse
                // receives when the fallback applies. Any other text must match an
                // SqlServerFieldDataType member name exactly, because this Enum.Parse overload is
                // case-sensitive; otherwise it throws.
                return (Data.SqliteSchemaUtil.SqlServerFieldDataType)Enum.Parse(typeof(Data.SqliteSchemaUtil.SqlServerFieldDataType), GetValue("IDFieldDataType", "UNIQUEIDENTIFIER"));
            }
        }

        public string IDFieldName
        {
            get
            {
                return GetValue("IDFieldName");
            }
        }
        
        public string ImportFENREBEXTransferName
        {
            get
            {
                return GetValue("ImportFENREBEXTransferName");
            }
        }

        public bool IsEditableTable
        {
            get
            {
                return GetValueBoolean("IsEditableTable");
            }
        }

        public bool IsLookupTable
        {
            get
            {
                return GetValueBoolean("IsLookupTable");
            }
        }

        public bool IsMetadataTable
        {
            get
            {
                return GetValueBoolean("IsMetadataTable");
            }
        }

        public DateTime LastSyncDate
        {
            get
            {
                return GetValueDateTime("LastSyncDate");
            }
        }

        public DateTime ModifyDate
        {
            get
            {
                return GetValueDateTime("ModifyDate");
            }
        }

        public string Name
        {
            get
            {
                return GetValue("Name");
            }
        }
        
        public string SQLStatement
        {
            get
            {
                return GetValue("SQLStatement");
            }
        }

        public string SQLTableName
        {
            get
            {
                return GetValue("SQLTableName");
            }
        }

        public MobileDBSchemaType Type
        {
            get
            {
                // Enum.Parse is case-sensitive in this overload and throws when the stored Type
                // text is not a MobileDBSchemaType member name.
                return (MobileDBSchemaType)Enum.Parse(typeof(MobileDBSchemaType), GetValue("Type"));
            }
        }

        public string SQLMobileDBSchemaTableName
        {
            get
            {
                return GetValue("SQLMobileDBSchemaTableName");
            }
        }

        public string MenuEntryId
        {
            get
            {
                return GetValue("MenuEntryId");
            }
        }

        public string MenuEntrySQLiteRecordCountQuery
        {
            get 
            {
                return GetValue("MenuEntrySQLiteRecordCountQuery");
            }
        }
        
        /// <summary>
        /// Returns the first column record whose IsIDField is true. One wrapper is created and
        /// re-initialized on each pass, so the result points at whichever record the loop stopped
        /// on. With records A (not ID), B (ID) and C, it stops on B. When no record is flagged, it
        /// is left on the last record; with zero records, it is returned without Initialize ever
        /// having been called.
        /// </summary>
        public FMTReadMobileDBSchemaColumnInExportXmlNodeV10 GetPrimaryKeyColumn()
        {
            FMTReadMobileDBSchemaColumnInExportXmlNodeV10 xmlFMTReadMobileDBSchemaColumnInExportXmlNode =
                MobileProVersionFactory.CreateVersionedObject<FMTReadMobileDBSchemaColumnInExportXmlNodeV10>();

            FENREBEXChildTransferXmlNode xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode = 
                GetFPDSTSChildTransferXmlNode(cstrRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXTransferName);

            for (int i = 0; i < xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.RecordXmlNodeCount(); i++)
            {
                xmlFMTReadMobileDBSchemaColumnInExportXmlNode.Initialize(xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.GetRecordXmlNode(i));
                if (xmlFMTReadMobileDBSchemaColumnInExportXmlNode.IsIDField)
                {
                    // Stops here so the wrapper keeps the matching record; without the break,
                    // later records would overwrite it.
                    break;
                }
            }
            return xmlFMTReadMobileDBSchemaColumnInExportXmlNode;
        }

        /// <exception cref="Utilities.MobileProException">Thrown when the MobileDBSchema table has no defined columns.</exception>
        public List<FMTReadMobileDBSchemaColumnInExportXmlNodeV10> GetColumns()
        {
            // A fresh wrapper is made for each record, unlike GetPrimaryKeyColumn, so each list
            // entry keeps its own node. The list follows the child transfer's record order,
            // including any columns appended by the Add methods.
            List<FMTReadMobileDBSchemaColumnInExportXmlNodeV10> xmlFMTReadMobileDBSchemaColumnInExportXmlNodeCollection =
                new List<FMTReadMobileDBSchemaColumnInExportXmlNodeV10>();

            // A missing column child transfer is treated as a schema without columns and raises
            // the exception below. A child transfer that exists but holds zero records yields an
            // empty list instead.
            if (FPDSTSChildTransferXmlNodeExists(cstrRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXTransferName))
            {
                FENREBEXChildTransferXmlNode xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
                    GetFPDSTSChildTransferXmlNode(cstrRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXTransferName);

                FMTReadMobileDBSchemaColumnInExportXmlNodeV10 xmlFMTReadMobileDBSchemaColumnInExportXmlNode;

                for (int i = 0; i < xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.RecordXmlNodeCount(); i++)
                {
                    xmlFMTReadMobileDBSchemaColumnInExportXmlNode = MobileProVersionFactory.CreateVersionedObject<FMTReadMobileDBSchemaColumnInExportXmlNodeV10>();
                    xmlFMTReadMobileDBSchemaColumnInExportXmlNode.Initialize(xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.GetRecordXmlNode(i));
                    xmlFMTReadMobileDBSchemaColumnInExportXmlNodeCollection.Add(xmlFMTReadMobileDBSchemaColumnInExportXmlNode);
                }
            }
            else
            {
                // The message names both the MobileDBSchema Name and the server SQL table, so the
                // failing schema can be identified. It is raised with the ServerSync status type
                // and the default display type.
                throw new Utilities.MobileProException("Cannot sync MobileDBSchema table '" + Name +
                    "' with the Ralrivel server DB table '" + SQLTableName + "' because there are no defined columns",
                    Utilities.StatusMessageType.ServerSync, Utilities.MobileProExceptionDisplayType.DEFAULT);
            }
            return xmlFMTReadMobileDBSchemaColumnInExportXmlNodeCollection;
        }

        /// <summary>
        /// Appends bookkeeping column records to the column child transfer. MOBILEPROISUNREAD is
        /// added for every table. When pblnIsEditableTable is true, MOBILEPROISNEW,
        /// MOBILEPROISPENDINGSYNC and MOBILEPROSYNCERROROCCURRED are also added as INT, plus
        /// MOBILEPROSYNCERRORTEXT as TEXT, giving 1 or 5 new records. Nothing here skips records
        /// already present, so a second call adds the same columns again. Every added record has
        /// IsIDField false and an empty ReferencedColumn.
        /// </summary>
        public virtual void AddMobileProTableFields(bool pblnIsEditableTable)
        {
            FENREBEXChildTransferXmlNode xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode = 
                GetFPDSTSChildTransferXmlNode(cstrRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXTransferName);

            // Each appended record gets the same four fields the column wrapper reads. DataType is
            // stored as the enum's name, so the wrapper's Enum.Parse getter accepts it.
            FENREBEXRecordXmlNode xmlMOBILEPROISUNREADRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode = 
                xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
            xmlMOBILEPROISUNREADRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ColumnName", "MOBILEPROISUNREAD");
            xmlMOBILEPROISUNREADRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("DataType", Data.SqliteSchemaUtil.SqlServerFieldDataType.INT.ToString());
            xmlMOBILEPROISUNREADRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("IsIDField", false);
            xmlMOBILEPROISUNREADRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ReferencedColumn", "");

            if (pblnIsEditableTable)
            {
                FENREBEXRecordXmlNode xmlMOBILEPROISNEWRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode =
                   xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
                xmlMOBILEPROISNEWRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ColumnName", "MOBILEPROISNEW");
                xmlMOBILEPROISNEWRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("DataType", Data.SqliteSchemaUtil.SqlServerFieldDataType.INT.ToString());
                xmlMOBILEPROISNEWRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("IsIDField", false);
                xmlMOBILEPROISNEWRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ReferencedColumn", "");

                FENREBEXRecordXmlNode xmlMOBILEPROISPENDINGSYNCRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode =
                   xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
                xmlMOBILEPROISPENDINGSYNCRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ColumnName", "MOBILEPROISPENDINGSYNC");
                xmlMOBILEPROISPENDINGSYNCRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("DataType", Data.SqliteSchemaUtil.SqlServerFieldDataType.INT.ToString());
                xmlMOBILEPROISPENDINGSYNCRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("IsIDField", false);
                xmlMOBILEPROISPENDINGSYNCRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXRecordXmlNode.SetValue("ReferencedColumn", "");

                FENREBEXRecordXmlNode xmlMOBILEPROSYNCERROROCCURREDRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
                   xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
                xmlMOBILEPROSYNCERROROCCURREDRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("ColumnName", "MOBILEPROSYNCERROROCCURRED");
                xmlMOBILEPROSYNCERROROCCURREDRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("DataType", Data.SqliteSchemaUtil.SqlServerFieldDataType.INT.ToString());
                xmlMOBILEPROSYNCERROROCCURREDRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("IsIDField", false);
                xmlMOBILEPROSYNCERROROCCURREDRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("ReferencedColumn", "");

                FENREBEXRecordXmlNode xmlMOBILEPROSYNCERRORTEXTRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode =
                   xmlRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
                xmlMOBILEPROSYNCERRORTEXTRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("ColumnName", "MOBILEPROSYNCERRORTEXT"); 
                xmlMOBILEPROSYNCERRORTEXTRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("DataType", Data.SqliteSchemaUtil.SqlServerFieldDataType.TEXT.ToString());
                xmlMOBILEPROSYNCERRORTEXTRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("IsIDField", false);
                xmlMOBILEPROSYNCERRORTEXTRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXChildTransferXmlNode.SetValue("ReferencedColumn", "");
            }
        }

        /// <summary>
        /// Adds a TEXT column named DependentEntities only when Entity is Form or Table, compared
        /// case-insensitively. For any other entity nothing is appended.
        /// </summary>
        public virtual void AddMobileProMetadataTableFields()
        {
            FENREBEXChildTransferXmlNode xmlFENREBEXChildTransferXmlNode = GetFPDSTSChildTransferXmlNode(cstrRalrivelMobileProReadMobileDBSchemaColumnInExportFENREBEXTransferName);

            if (Entity.Equals("Form", StringComparison.OrdinalIgnoreCase) || Entity.Equals("Table", StringComparison.OrdinalIgnoreCase))
            {
                FENREBEXRecordXmlNode xmlFENREBEXRecordXmlNode = xmlFENREBEXChildTransferXmlNode.AppendRecordXmlNode();
                xmlFENREBEXRecordXmlNode.SetValue("ColumnName", "DependentEntities");
                xmlFENREBEXRecordXmlNode.SetValue("DataType", Data.SqliteSchemaUtil.SqlServerFieldDataType.TEXT.ToString());
                xmlFENREBEXRecordXmlNode.SetValue("IsIDField", false);
                xmlFENREBEXRecordXmlNode.SetValue("ReferencedColumn", "");
            }
        }

        /// <summary>
        /// Empty at this version so that overrides can call it as a base step; V25 appends its
        /// column after this call.
        /// </summary>
        public virtual void AddMobileProLookupTableFields()
        {
            // no additional fields added at this version.
        }
    }
}
