/*
 * Fetches one page of table rows from the server transfer named by a V20 table definition and
 * turns each returned record into a DynamicTableRecordV10 for a table view, replacing the
 * inherited version that returns null. TableDefTransferNameExists reports whether a definition
 * carries a usable transfer name. The loader builds a single outbound request record holding sort,
 * paging, link and search values, runs the transfer off the calling thread, then maps the response
 * record by record. Fields with a configured TableField are typed by that TableField, extra tags
 * are typed by their "Datatype" attribute or kept as strings, and the view's paging toolbar is
 * rebuilt from the total count the server reports.
 */
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System.TableDef;
using Ralrivel.MobilePro.Data.System.TableField;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView
{
    /// <summary>
    /// Summary-field visibility is inherited unchanged from V14. This class adds only the
    /// transfer-based loading and its type-mapping helpers.
    /// </summary>
    public class MProTableViewV20 : MProTableViewV14
    {
        /// <summary>
        /// Determine if TransferName field exists
        /// </summary>
        /// <param name="psqlTableDefModelV10"></param>
        /// <returns></returns>
        public override bool TableDefTransferNameExists(TableDefModelV10 psqlTableDefModelV10)
        {
            // True only when the definition is a TableDefModelV20 and its transfer name is not
            // blank. A plain TableDefModelV10 always yields false.
            return psqlTableDefModelV10 is TableDefModelV20 sqlTableDefModelV20 && !string.IsNullOrWhiteSpace(sqlTableDefModelV20.mstrTransferName);
        }

        /// <summary>
        /// Load dynamic records into collection from an FENREBEXTransfer
        /// </summary>
        /// <param name="pxamMProTableView"></param>
        /// <param name="pintCurrentPage"></param>
        /// <param name="pintPageSize"></param>
        /// <param name="pstrSortField"></param>
        /// <param name="pstrSortDirection"></param>
        /// <param name="psqlTableDefModelV10"></param>
        /// <param name="plstTableFieldModelV10s"></param>
        /// <param name="pstrSearchText"></param>
        /// <returns></returns>
        public override async Task<List<DynamicTableRecordV10>> LoadDynamicTableRecordsFromFENREBEXTransfer(MProTableView pxamMProTableView, int pintCurrentPage, int pintPageSize, string pstrSortField, string pstrSortDirection, TableDefModelV10 psqlTableDefModelV10, List<TableFieldModelV10> plstTableFieldModelV10s, string pstrSearchText)
        {
            // The transfer name used in the request and in the error text below exists only on
            // TableDefModelV20, so the definition is read as that type.
            TableDefModelV20 sqlTableDefModelV20 = psqlTableDefModelV10 as TableDefModelV20;
            FENREBEXCoreXmlDocument xmlFENREBEXCoreResponseXmlDocument = null;
            // Stays null when no response document comes back, so the method then returns null
            // instead of an empty list.
            List<DynamicTableRecordV10> lstDynamicTableRecordV10s = null;

            // -1 marks the count as not yet read, so only the first record carrying
            // FENREBEXRecordCount sets it.
            int intTotalRecordCount = -1;

            // Caches each extra tag's Datatype attribute case-insensitively for the whole
            // response. A type found on an earlier record is reused for later records, even when
            // their tag has no attribute.
            Dictionary<string, string> dicFENREBEXFieldDataTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // Only the first host address goes into the request header. An empty array sends
                // an empty string instead.
                System.Net.IPAddress[] ipaddress = SOAPWebServices.GetHostAddress();

                FENREBEXCoreXmlDocument xmlFENREBEXCoreRequestXmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND, sqlTableDefModelV20.mstrTransferName, ipaddress.Length > 0 ? ipaddress[0].ToString() : string.Empty, DateTime.UtcNow, MobileProApp.Instance.msqlMProUserProfileModelV10.mstrUserID);
                // One record node carries every request parameter. For example, page 2 with a page
                // size of 10 sends FENREBEXMaxRecordsPerPage=10 and FENREBEXCurrentPageNumber=2.
                FENREBEXRecordXmlNode xmlFENREBEXRecordXmlNode = xmlFENREBEXCoreRequestXmlDocument.AppendRecordXmlNode();
                xmlFENREBEXRecordXmlNode.SetValue("FENREBEXSortColumn", pstrSortField);
                xmlFENREBEXRecordXmlNode.SetValue("FENREBEXSortDirection", pstrSortDirection);
                xmlFENREBEXRecordXmlNode.SetValue("FENREBEXMaxRecordsPerPage", pintPageSize);
                xmlFENREBEXRecordXmlNode.SetValue("FENREBEXCurrentPageNumber", pintCurrentPage);
                // The link value is sent only when a link field is named. A named link field with
                // a null value still sends FENREBEXLinkField alone.
                if (!string.IsNullOrWhiteSpace(pxamMProTableView.mstrLinkField))
                {
                    xmlFENREBEXRecordXmlNode.SetValue("FENREBEXLinkField", pxamMProTableView.mstrLinkField);
                    if (pxamMProTableView.mobjLinkFieldValue != null)
                    {
                        xmlFENREBEXRecordXmlNode.SetValue("FENREBEXLinkValue", pxamMProTableView.mobjLinkFieldValue);
                    }
                }

                // Also writes the link value under the link field's own name, so the server gets
                // it as an ordinary column value as well. This needs both the name and a non-null
                // value.
                if (!string.IsNullOrWhiteSpace(pxamMProTableView.mstrLinkField) && pxamMProTableView.mobjLinkFieldValue != null)
                {
                    xmlFENREBEXRecordXmlNode.SetValue(pxamMProTableView.mstrLinkField, pxamMProTableView.mobjLinkFieldValue);
                }

                // Blank search text adds nothing. Otherwise, each searchable field gets the text
                // plus a "*" filter operator. For example, "abc" with searchable Name and City
                // sends Name=abc, Name_FENREBEXFilterOperator=*, City=abc and
                // City_FENREBEXFilterOperator=*.
                if (!string.IsNullOrWhiteSpace(pstrSearchText))
                {
                    foreach (TableFieldModelV10 sqlTableFieldModelV10 in plstTableFieldModelV10s)
                    {
                        if(sqlTableFieldModelV10.mblnSearchable)
                        {
                            xmlFENREBEXRecordXmlNode.SetValue(sqlTableFieldModelV10.mstrFieldName, pstrSearchText);
                            xmlFENREBEXRecordXmlNode.SetValue(sqlTableFieldModelV10.mstrFieldName + "_FENREBEXFilterOperator", "*");
                        }
                    }
                }

                // Both transfer calls are synchronous, so they run inside Task.Run. The first call
                // reuses the same request document with a smaller timeout argument, and its
                // response is discarded; only the second call's response is parsed.
                await Task.Run(() =>
                {
                    // Call the WakeUp Task
                    FPDSTWS.ExecuteFENREBEXTransfer("RalrivelMobileProReadMobileProVersionNumber-IntExport", xmlFENREBEXCoreRequestXmlDocument, 4000);

                    // Execute the main request
                    xmlFENREBEXCoreResponseXmlDocument = FPDSTWS.ExecuteFENREBEXTransfer(sqlTableDefModelV20.mstrTransferName, xmlFENREBEXCoreRequestXmlDocument, 100000);
                });

                // With no response document, parsing and the paging toolbar are both skipped.
                if (xmlFENREBEXCoreResponseXmlDocument != null)
                {
                    // This server-side error is thrown here and then wrapped by the catch below,
                    // which adds the transfer name.
                    if (xmlFENREBEXCoreResponseXmlDocument.HasResponseError())
                    {
                        throw new MobileProException("Error returned from the Ralrivel Server. " + xmlFENREBEXCoreResponseXmlDocument.ResponseErrorMessage(), StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }

                    lstDynamicTableRecordV10s = new List<DynamicTableRecordV10>();
                    // Response record nodes map one-to-one, in order, onto records in the result
                    // list.
                    for (int x = 0; x < xmlFENREBEXCoreResponseXmlDocument.RecordXmlNodeCount(); x++)
                    {
                        xmlFENREBEXRecordXmlNode = xmlFENREBEXCoreResponseXmlDocument.GetRecordXmlNode(x);
                        List<string> lstFENREBEXRecordFieldNames = xmlFENREBEXRecordXmlNode.GetAllValueFieldNames();

                        // The total count is taken from the first record that carries a non-null
                        // FENREBEXRecordCount. Later records are not checked.
                        if (intTotalRecordCount == -1)
                        {
                            if (xmlFENREBEXRecordXmlNode.ValueExists("FENREBEXRecordCount") && !xmlFENREBEXRecordXmlNode.ValueIsNull("FENREBEXRecordCount"))
                            {
                                intTotalRecordCount = xmlFENREBEXRecordXmlNode.GetValueInteger("FENREBEXRecordCount");
                            }
                        }

                        // Records and fields come from the versioned factory, so the concrete type
                        // matches the running version.
                        DynamicTableRecordV10 sqlDynamicTableRecordV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableRecordV10>();

                        // First, let's define all fields that have a TableField where the field is defined in the Xml node
                        foreach (TableFieldModelV10 sqlTableFieldModelV10 in plstTableFieldModelV10s)
                        {
                            DynamicTableFieldV10 sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();

                            // The tag is matched case-insensitively so its value is read with the
                            // spelling the server used, while the record key stays the
                            // TableField's own name.
                            string strFieldNameMatch = lstFENREBEXRecordFieldNames.Find((string strMatch) =>
                            {
                                return strMatch.Equals(sqlTableFieldModelV10.mstrFieldName, StringComparison.OrdinalIgnoreCase);
                            });

                            if (xmlFENREBEXRecordXmlNode.ValueExists(strFieldNameMatch) && !xmlFENREBEXRecordXmlNode.ValueIsNull(strFieldNameMatch))
                            {
                                LoadFENREBEXTransferFieldIntoDynamicTableField(sqlTableFieldModelV10.menmDataType, sqlDynamicTableFieldV10, xmlFENREBEXRecordXmlNode, sqlTableFieldModelV10, strFieldNameMatch);
                            }
                            else
                            {
                                // A configured field that is missing or null in the XML is still
                                // added with a null value, so every TableField has an entry in
                                // every record.
                                sqlDynamicTableFieldV10.Value = null;
                            }

                            sqlDynamicTableRecordV10.Add(sqlTableFieldModelV10.mstrFieldName, sqlDynamicTableFieldV10);
                        }

                        // Now, determine if there are additional fields that were returned in the recordset that do not have a matching TableField defined
                        foreach (string strXmlTagName in xmlFENREBEXRecordXmlNode.GetAllValueFieldNames())
                        {
                            if (!sqlDynamicTableRecordV10.ContainsKey(strXmlTagName))
                            {
                                DynamicTableFieldV10 sqlDynamicTableFieldV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();

                                // Null values are stored as null without any type lookup or
                                // caching.
                                if (xmlFENREBEXRecordXmlNode.ValueIsNull(strXmlTagName))
                                {
                                    sqlDynamicTableFieldV10.Value = null;
                                }
                                else if (dicFENREBEXFieldDataTypes.ContainsKey(strXmlTagName) || xmlFENREBEXRecordXmlNode.XmlNode[strXmlTagName].HasAttribute("Datatype"))
                                {
                                    // We have an XML tag that is not defined in the TableField collection, but has a data type attribute.  Let's utilize
                                    // that and assign it to the appropriate Value
                                    if(!dicFENREBEXFieldDataTypes.ContainsKey(strXmlTagName))
                                    {
                                        // Only the first Datatype attribute seen for a tag is
                                        // cached. Later records reuse it even if they carry a
                                        // different attribute.
                                        dicFENREBEXFieldDataTypes.Add(strXmlTagName, xmlFENREBEXRecordXmlNode.XmlNode[strXmlTagName].GetAttribute("Datatype"));
                                    }

                                    // Passes a null TableField, so an error from the loader names
                                    // the XML tag instead.
                                    LoadFENREBEXTransferFieldIntoDynamicTableField(ConvertDotNetDatatypeToRalrivelFieldDataType(dicFENREBEXFieldDataTypes[strXmlTagName]), sqlDynamicTableFieldV10, xmlFENREBEXRecordXmlNode, null, strXmlTagName);
                                }
                                else
                                {
                                    // Since this XML tag does not have a matching TableField definition AND the value does not have a datatype, 
                                    // just assume it's a string
                                    sqlDynamicTableFieldV10.ValueString = xmlFENREBEXRecordXmlNode.GetValue(strXmlTagName);
                                }

                                // The record key is the XML tag name exactly as the server sent
                                // it.
                                sqlDynamicTableRecordV10.Add(strXmlTagName, sqlDynamicTableFieldV10);
                            }
                        }

                        lstDynamicTableRecordV10s.Add(sqlDynamicTableRecordV10);
                    }

                    // Runs once per response, after all records are built. If no record reported
                    // FENREBEXRecordCount, including an empty response, the toolbar receives -1.
                    pxamMProTableView.BuildPagingToolbar(intTotalRecordCount);
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including the server error thrown above, is
                // rethrown with the transfer name and the original exception attached.
                throw new MobileProException("Error executing loading records from FENREBEXTransfer '" + sqlTableDefModelV20.mstrTransferName + "'", ex, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            return lstDynamicTableRecordV10s;
        }

        /// <summary>
        /// Assign value from XML to a DynamicTableField
        /// </summary>
        /// <param name="penumFieldDataType"></param>
        /// <param name="psqlDynamicTableFieldV10"></param>
        /// <param name="pxmlFENREBEXRecordXmlNode"></param>
        /// <param name="psqlTableFieldModelV10"></param>
        /// <param name="pstrFieldName"></param>
        protected void LoadFENREBEXTransferFieldIntoDynamicTableField(FieldDataType penumFieldDataType, DynamicTableFieldV10 psqlDynamicTableFieldV10, FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode, TableFieldModelV10 psqlTableFieldModelV10, string pstrFieldName)
        {
            // Each data type is stored in one value slot. Time, Duration, Integer and Timer go to
            // ValueInt; Money and Number go to ValueDouble; date kinds go to ValueDateTime;
            // text-like kinds and Undefined go to ValueString. Any other type throws.
            switch (penumFieldDataType)
            {
                case FieldDataType.Time:
                case FieldDataType.Duration:
                case FieldDataType.Integer:
                case FieldDataType.Timer:
                    psqlDynamicTableFieldV10.ValueInt = pxmlFENREBEXRecordXmlNode.GetValueInteger(pstrFieldName);
                    return;
                case FieldDataType.Boolean:
                    // Booleans are stored as integers: true becomes 1 and false becomes 0.
                    psqlDynamicTableFieldV10.ValueInt = (pxmlFENREBEXRecordXmlNode.GetValueBoolean(pstrFieldName) == true ? 1 : 0);
                    return;
                case FieldDataType.Money:
                case FieldDataType.Number:
                    psqlDynamicTableFieldV10.ValueDouble = pxmlFENREBEXRecordXmlNode.GetValueDouble(pstrFieldName);
                    return;
                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.MonthYear:
                    // Date values are passed through ToLocalTime, so the stored value is in the
                    // device's local time.
                    psqlDynamicTableFieldV10.ValueDateTime = pxmlFENREBEXRecordXmlNode.GetValueDateTime(pstrFieldName).ToLocalTime();
                    return;
                case FieldDataType.String:
                case FieldDataType.Text:
                case FieldDataType.UCaseString:
                case FieldDataType.Phone:
                case FieldDataType.Guid:
                case FieldDataType.Undefined:
                    psqlDynamicTableFieldV10.ValueString = pxmlFENREBEXRecordXmlNode.GetValue(pstrFieldName);
                    return;
                default:
                    // The message names the TableField when one is given, otherwise the raw tag
                    // name.
                    throw new MobileProException("Unable to determine DataType for " + (psqlTableFieldModelV10 != null ? "TableField '" + psqlTableFieldModelV10.mstrFieldName : pstrFieldName) + "' while retrieving Value", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Maps a .NET type name, compared case-insensitively, to a FieldDataType. Unknown names
        /// stay Undefined, which the loader then reads as a string. For example, "Int32" lowercases
        /// to "int32" and maps to Integer, while "Byte" matches no case and stays Undefined.
        /// </summary>
        protected FieldDataType ConvertDotNetDatatypeToRalrivelFieldDataType(string pstrDotNetDataType)
        {
            FieldDataType enmFieldDataType = FieldDataType.Undefined;

            switch (pstrDotNetDataType.ToLower())
            {
                case "boolean":
                    enmFieldDataType = FieldDataType.Boolean;
                    break;
                case "datetime":
                    enmFieldDataType = FieldDataType.DateTime;
                    break;
                // Decimal, Double and Single all map to Number, so the loader stores them as
                // doubles.
                case "decimal":
                case "double":
                case "single":
                    enmFieldDataType = FieldDataType.Number;
                    break;
                case "char":
                case "string":
                    enmFieldDataType = FieldDataType.String;
                    break;
                // Signed and unsigned integer names all map to Integer, so the loader reads them
                // with GetValueInteger.
                case "int16":
                case "int32":
                case "int64":
                case "uint16":
                case "uint32":
                case "uint64":
                    enmFieldDataType = FieldDataType.Integer;
                    break;
                case "guid":
                    enmFieldDataType = FieldDataType.Guid;
                    break;
            }

            return enmFieldDataType;
        }
    }
}
