/*
 * Wraps one XML element as a record of named fields, reading and writing each field's text, its
 * xsi:nil null mark and any nested child transfer elements. Typed setters turn values into en-US
 * text and all end in SetValue(string), which XML-escapes the text. Typed getters go through
 * GetValue, which handles missing fields, defaults and nil marks, then parse the text back with
 * the same culture. Element children are split into child transfers and plain value fields by
 * FENREBEXChildTransferXmlNode.IsFENREBEXChildTransferXmlNode. Fields are found with the XmlNode
 * string indexer, so of several children sharing a name only the first is ever read, changed or
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml;
namespace Ralrivel.DataTransferService
{


    public class FENREBEXRecordXmlNode
    {
        /// <summary>
        /// Custom DateTime format; 'T' is not a format specifier, so it is written as a literal
        /// character.
        /// </summary>
        public const String cstrFENREBEXDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";
        /// <summary>
        /// Used for DateTimeKind.Utc values; the trailing Z is a literal, so 1900-01-01 UTC formats
        /// as "1900-01-01T00:00:00.000Z", which matches the UTC minimum literal below.
        /// </summary>
        public const String cstrFPDTSUTCDateTimeFormat = cstrFENREBEXDateTimeFormat + "Z";

        private static readonly DateTime mdatMinSQLDATETIME19000101 = new DateTime(1900, 1, 1, 0, 0, 0);
        private static readonly String mstrMinSQLDATETIME19000101 = "1900-01-01T00:00:00.000";

        private static readonly DateTime mdatMaxSQLDATETIME99991231 = new DateTime(9999, 12, 31, 23, 59, 59);
        /// <summary>
        /// Matches the DateTime above formatted with cstrFENREBEXDateTimeFormat; the milliseconds
        /// are zero because the DateTime has none.
        /// </summary>
        private static readonly String mstrMaxSQLDATETIME99991231 = "9999-12-31T23:59:59.000";

        public static DateTime MIN_SQLDATETIME_1900_1_1 => mdatMinSQLDATETIME19000101;
        public static DateTime MAX_SQLDATETIME_9999_12_31 => mdatMaxSQLDATETIME99991231;

        public static String MIN_SQLDATETIMELITERAL_1900_1_1 => mstrMinSQLDATETIME19000101;
        public static String MAX_SQLDATETIMELITERAL_9999_12_31 => mstrMaxSQLDATETIME99991231;

        private static readonly DateTime mdatMinUTCSQLDATETIME19000101 = System.DateTime.SpecifyKind(new DateTime(1900, 1, 1, 0, 0, 0), DateTimeKind.Utc);
        private static readonly String mstrMinUTCSQLDATETIME19000101 = "1900-01-01T00:00:00.000Z";
        public static DateTime MIN_UTCSQLDATETIME_1900_1_1 => mdatMinUTCSQLDATETIME19000101;

        public static String MIN_UTCSQLDATETIMELITERAL_1900_1_1 => mstrMinUTCSQLDATETIME19000101;

        private static readonly DateTime mdatMaxUTCSQLDATETIME99991231 = System.DateTime.SpecifyKind(new DateTime(9999, 12, 31, 23, 59, 59), DateTimeKind.Utc);
        private static readonly String mstrMaxUTCSQLDATETIME99991231 = "9999-12-31T23:59:59.000Z";

        public static DateTime MAX_UTCSQLDATETIME_9999_12_31 => mdatMaxUTCSQLDATETIME99991231;

        public static String MAX_UTCSQLDATETIMELITERAL_9999_12_31 => mstrMaxUTCSQLDATETIME99991231;


        /// <summary>
        /// Public, static and writable, so one assignment changes number and date text for every
        /// record; en-US fixes the decimal point as '.', so 0.5 written as a double becomes
        /// "0.500000000" on any machine.
        /// </summary>
        public static CultureInfo csysCurrentServerCultureInfo = new CultureInfo("en-US");

        /// <summary>
        /// Every member below reads or changes this one element; most of them dereference it
        /// without a null check.
        /// </summary>
        private XmlNode mxmlXmlNode;

        // XmlNode
        public XmlNode XmlNode
        {
            get => mxmlXmlNode;
            protected set => mxmlXmlNode = value;
        }


        public FENREBEXRecordXmlNode()
        {
            // Leaves the record with no element; the setter is protected, so only a subclass can
            // attach one afterwards.
            XmlNode = null;
        }

        public FENREBEXRecordXmlNode(XmlNode pxmlXmlNode)
        {
            XmlNode = pxmlXmlNode;
        }

        public FENREBEXRecordXmlNode(FENREBEXRecordXmlNode pxmlFENREBEXRecordXmlNode)
        {
            // Shares the other wrapper's element by reference, so changes through either wrapper
            // show in both.
            XmlNode = pxmlFENREBEXRecordXmlNode.XmlNode;
        }

        // ** Child Transfer

        public FENREBEXChildTransferXmlNode GetFPDSTSChildTransferXmlNode(String pstrChildFENREBEXTransferName)
        {
            // Returns null instead of throwing, so callers can test for an absent child transfer.
            if (FPDSTSChildTransferXmlNodeExists(pstrChildFENREBEXTransferName) == false)
            {
                return null;
            }

            return new FENREBEXChildTransferXmlNode(XmlNode[pstrChildFENREBEXTransferName]);
        }

        public bool FPDSTSChildTransferXmlNodeExists(String pstrChildFENREBEXTransferName)
        {
            return XmlNode[pstrChildFENREBEXTransferName] != null;
        }

        public FENREBEXChildTransferXmlNode AppendFPDSTSChildTransferXmlNode(String pstrChildFENREBEXTransferName)
        {
            return new FENREBEXChildTransferXmlNode(this, pstrChildFENREBEXTransferName);
        }

        /// <summary>
        /// Removes only the first child element with this name.
        /// </summary>
        public void DeleteFPDSTSChildTransferXmlNode(String pstrChildFENREBEXTransferName)
        {
            XmlNode.RemoveChild(XmlNode[pstrChildFENREBEXTransferName]);
        }

        // Get a list the child transfers (not the values)
        public List<String> GetAllChildTransferNodeNames()
        {
            List<String> lstChildTransferNodeNames = new List<string>();

            // GetChildElements yields only element children, so text and comment nodes are never
            // checked.
            foreach (XmlNode xmlChildXmlNode in GetChildElements(XmlNode))
            {
                if (FENREBEXChildTransferXmlNode.IsFENREBEXChildTransferXmlNode(xmlChildXmlNode) == true)
                {
                    lstChildTransferNodeNames.Add(xmlChildXmlNode.Name);
                }
            }

            return lstChildTransferNodeNames;
        }

        public List<FENREBEXChildTransferXmlNode> GetFPDSTSChildTransferXmlNodes()
        {
            List<FENREBEXChildTransferXmlNode> FENREBEXChildTransferXmlNodeList = new List<FENREBEXChildTransferXmlNode>();

            // Unlike GetAllChildTransferNodeNames, this walks every child node, text and comments
            // included, and leaves it to IsFENREBEXChildTransferXmlNode to pick out the transfers.
            foreach (XmlNode xmlXmlNode in XmlNode.ChildNodes)
            {
                if (FENREBEXChildTransferXmlNode.IsFENREBEXChildTransferXmlNode(xmlXmlNode) == true)
                {
                    FENREBEXChildTransferXmlNodeList.Add(new FENREBEXChildTransferXmlNode(xmlXmlNode));
                }
            }

            return FENREBEXChildTransferXmlNodeList;
        }

        public static bool HasChildElements(XmlNode pxmlXmlNode)
        {
            return GetChildElements(pxmlXmlNode).Count > 0;
        }

        public static List<XmlNode> GetChildElements(XmlNode pxmlXmlNode)
        {
            return pxmlXmlNode.SelectNodes("./*").OfType<XmlElement>().ToList<XmlNode>();
        }

        public bool IsFENREBEXChildTransferXmlNode(XmlNode pxmlXmlNode)
        {
            return FENREBEXChildTransferXmlNode.IsFENREBEXChildTransferXmlNode(pxmlXmlNode);
        }
        public String ResponseErrorMessage()
        {
            String strErrorMessage = String.Empty;
            String astrErrorMessage = String.Empty;

            // The ValueExists check runs first, so ValueIsEmpty, which throws on a missing field,
            // is never reached for an absent ErrorMessage.
            strErrorMessage += ValueExists("ErrorMessage") == true && ValueIsEmpty("ErrorMessage") == false ? GetValue("ErrorMessage") + "\n" : String.Empty;

            if (String.IsNullOrEmpty(astrErrorMessage) == false)
            {
                strErrorMessage += "\n" + astrErrorMessage;
            }

            // Appends each child transfer's own message after this record's, giving this record's
            // error first and then its children's in document order.
            foreach (FENREBEXChildTransferXmlNode fptChildTransferXmlNode in GetFPDSTSChildTransferXmlNodes())
            {
                strErrorMessage += fptChildTransferXmlNode.ResponseErrorMessage();
            }

            return strErrorMessage;
        }
        // ** Record Field Values

        public List<String> GetAllValueFieldNames()
        {
            List<String> lstValueFieldNames = new List<String>();

            foreach (XmlNode xmlChildXmlNode in GetChildElements(XmlNode))
            {
                // The complement of GetAllChildTransferNodeNames: between them every element child
                // is listed exactly once, either as a transfer or as a value field.
                if (FENREBEXChildTransferXmlNode.IsFENREBEXChildTransferXmlNode(xmlChildXmlNode) == false)
                {
                    lstValueFieldNames.Add(xmlChildXmlNode.Name);
                }
            }

            return lstValueFieldNames;
        }

        public bool ValueExists(String pstrFieldName)
        {
            return XmlNode[pstrFieldName] != null;
        }


        public void RemoveValue(string pstrFieldName)
        {
            // Does nothing when the field is absent, so removing twice is harmless.
            if (XmlNode[pstrFieldName] != null)
                XmlNode[pstrFieldName].ParentNode.RemoveChild(XmlNode[pstrFieldName]);
        }

        public bool ValueIsEmpty(String pstrFieldName)
        {
            bool blnValueIsEmpty = false;
            String strValue = String.Empty;

            // An element that is present but has no text counts as empty; a missing one throws,
            // because ValueIsEmpty treats the field as mandatory.
            if (XmlNode[pstrFieldName] != null)
            {
                if (String.IsNullOrEmpty(XmlNode[pstrFieldName].InnerText) == true)
                {
                    blnValueIsEmpty = true;
                }
            }
            else
            {
                // The transfer name is added to the message only when the owning document, taken
                // as a FENREBEXCoreXmlDocument, has a non-empty TransferName.
                throw new Exception("Mandatory field '" + pstrFieldName + "' was not found" + (String.IsNullOrEmpty(((FENREBEXCoreXmlDocument)XmlNode.OwnerDocument).TransferName) == false ? " in FENREBEX Transfer '" + ((FENREBEXCoreXmlDocument)XmlNode.OwnerDocument).TransferName + "' record." : String.Empty));
            }
            return blnValueIsEmpty;
        }

        public bool ValueIsNull(String pstrFieldName)
        {
            bool ValueIsNull = false;

            // A missing field reports not-null, which lets GetValue fall through to its default
            // value.
            if (XmlNode[pstrFieldName] != null)
            {
                if (XmlNode[pstrFieldName].HasAttribute("xsi:nil") == true)
                {
                    // The attribute is found by its prefixed name "xsi:nil"; Convert.ToBoolean
                    // accepts "true" or "false" in any case and throws on other text, such as "1".
                    ValueIsNull = XmlNode[pstrFieldName].Attributes["xsi:nil"].Value != null ? Convert.ToBoolean(XmlNode[pstrFieldName].Attributes["xsi:nil"].Value) : false;
                }
            }

            return ValueIsNull;
        }

        public static string FormatFENREBEXDateTime(DateTime pdatDateTime)
        {
            // Only DateTimeKind.Utc gets the Z suffix; Local and Unspecified values are written
            // without any zone marker.
            if (pdatDateTime.Kind == DateTimeKind.Utc)
            {
                return pdatDateTime.ToString(cstrFPDTSUTCDateTimeFormat, csysCurrentServerCultureInfo);
            }
            else
            {
                return pdatDateTime.ToString(cstrFENREBEXDateTimeFormat, csysCurrentServerCultureInfo);
            }
        }

        public static string FormatFENREBEXBool(bool pblnValue)
        {
            if (pblnValue == false)
            {
                return "0";
            }
            return "1";
        }


        public static bool UnformatFENREBEXBool(string pstrValue)
        {
            bool blnReturnValue;
            // Wraps the Try form so a bad value throws with the list of accepted spellings.
            if (TryUnformatFENREBEXBool(pstrValue, out blnReturnValue) == false)
            {
                throw new Exception($"'{pstrValue}' is not a valid boolean. Only '1', '0', 'true', 'false' are supported.");
            }
            return blnReturnValue;

        }

        public static bool TryUnformatFENREBEXBool(string pstrValue, out bool pblnReturnValue)
        {
            bool blnReturnValue = false;
            // "1" and "0" are checked first because Boolean.TryParse rejects them; any other text,
            // such as "True" or " false ", is left to Boolean.TryParse, which ignores case and
            // surrounding white space.
            if (pstrValue == "1")
            {
                pblnReturnValue = true;
                blnReturnValue = true;
            }
            else if (pstrValue == "0")
            {
                pblnReturnValue = false;
                blnReturnValue = true;
            }
            else
            {
                blnReturnValue = Boolean.TryParse(pstrValue, out pblnReturnValue);
            }

            return blnReturnValue;
        }

        public void SetValueNull(String pstrFieldName, bool pblnFieldIsNull = true)
        {
            if (XmlNode[pstrFieldName] == null)
            {
                // An absent field is created empty, so the nil mark below always has an element to
                // go on.
                FENREBEXXmlHelper.CreateXmlDocumentChildXmlNode(XmlNode.OwnerDocument, XmlNode, pstrFieldName, string.Empty,"", false);
            }
            else if (string.IsNullOrWhiteSpace(XmlNode[pstrFieldName].InnerXml) == false)
            {
                // Existing content is cleared even when pblnFieldIsNull is false, so clearing the
                // nil mark also empties the field.
                XmlNode[pstrFieldName].InnerXml = String.Empty;
            }

            if (pblnFieldIsNull == true)
            {
                if (XmlNode[pstrFieldName].HasAttribute("xsi:nil") == false)
                {
                    // The attribute is created in the XML Schema instance namespace with the xsi
                    // prefix, which is the name ValueIsNull and the removal below look for.
                    XmlAttribute xmlXmlAttribute = XmlNode[pstrFieldName].OwnerDocument.CreateAttribute("xsi", "nil", "http://www.w3.org/2001/XMLSchema-instance");
                    XmlNode[pstrFieldName].Attributes.Append(xmlXmlAttribute);
                }
                // Written as lowercase "true", which Convert.ToBoolean in ValueIsNull reads back
                // as true.
                XmlNode[pstrFieldName].Attributes["xsi:nil"].Value = Boolean.TrueString.ToLower();
            }
            else
            {
                if (XmlNode[pstrFieldName].HasAttribute("xsi:nil") == true)
                {
                    XmlNode[pstrFieldName].RemoveAttribute("xsi:nil");
                }
            }
        }

        /// <summary>
        /// A Kind of Utc is written with a trailing Z, which GetValueDateTime turns back into a UTC
        /// value.
        /// </summary>
        public void SetValue(string pstrFieldName, DateTime pstrValue) => SetValue(pstrFieldName, FormatFENREBEXDateTime(pstrValue));
        public void SetValue(string pstrFieldName, Int32 pintValue) => SetValue(pstrFieldName, pintValue.ToString(csysCurrentServerCultureInfo));
        /// <summary>
        /// "F9" fixes nine decimals, so 1.5 is stored as "1.500000000"; digits beyond the ninth
        /// place are rounded away.
        /// </summary>
        public void SetValue(string pstrFieldName, double pdblValue) => SetValue(pstrFieldName, pdblValue.ToString("F9", csysCurrentServerCultureInfo));
        /// <summary>
        /// bool.ToString gives "True" or "False", not the "1"/"0" of FormatFENREBEXBool;
        /// GetValueBoolean reads either form.
        /// </summary>
        public void SetValue(string pstrFieldName, bool pblnValue) => SetValue(pstrFieldName, pblnValue.ToString(csysCurrentServerCultureInfo));
        public void SetValue(string pstrFieldName, float pfltValue) => SetValue(pstrFieldName, pfltValue.ToString(csysCurrentServerCultureInfo));
        /// <summary>
        /// DBNull is stored as an empty string, not as an xsi:nil field; any other object is stored
        /// as its ToString text.
        /// </summary>
        public void SetValue(string pstrFieldName, object pobjStringOrDBNull) => SetValue(pstrFieldName, pobjStringOrDBNull != System.DBNull.Value ? pobjStringOrDBNull.ToString() : string.Empty);


        public void SetValue(String pstrFieldName, String pstrValue)
        {
            if (XmlNode[pstrFieldName] == null)
            {
                // The value is escaped before it becomes element content, so "a<b" is stored as
                // the text "a&lt;b" and never parsed as markup.
                FENREBEXXmlHelper.CreateXmlDocumentChildXmlNode(XmlNode.OwnerDocument, XmlNode, pstrFieldName, SecurityElement.Escape(pstrValue),"",true);
            }
            else
            {
                // A field marked nil cannot take a value until the mark is cleared with
                // SetValueNull(name, false).
                if (ValueIsNull(pstrFieldName) == false)
                {
                    XmlNode[pstrFieldName].InnerXml = SecurityElement.Escape(pstrValue);
                }
                else
                {
                    throw new Exception("Cannot set the value for a null field.");
                }
            }
        }

        public DateTime GetValueDataTime(string pstrFieldName, DateTime? pdatDefaultValue = null)
        {
           // Same as GetValueDateTime; kept as a second name for the same call.
           return GetValueDateTime(pstrFieldName, pdatDefaultValue);
        }

        public DateTime GetValueDateTime(string pstrFieldName, DateTime? pdatDefaultValue = null)
        {
            DateTime dteValue;

            // A default is formatted the same way stored dates are, so it goes through the same
            // parsing as a real field value.
            string strFieldValue = GetValue(pstrFieldName, pdatDefaultValue.HasValue ? FormatFENREBEXDateTime(pdatDefaultValue.Value) : null);

            // A trailing z or Z makes the parsed value UTC with Kind Utc; without it,
            // DateTimeStyles.None leaves a zone-less text such as "1900-01-01T00:00:00.000" with
            // Kind Unspecified.
            var dateTimeStyles = strFieldValue.Trim().ToLower().EndsWith("z") ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.None;
            // An empty field fails TryParse and throws, so an empty date text is an error here,
            // not a default.
            if (DateTime.TryParse(strFieldValue, csysCurrentServerCultureInfo, dateTimeStyles, out dteValue) == false)
            {
                throw new Exception(FormatInvalidFieldValueErrorMessage("DateTime", strFieldValue, pstrFieldName));
            }

            return dteValue;
        }

        private string FormatInvalidFieldValueErrorMessage(string pstrFieldType, string pstrValue, string pstrFieldName)
        {
            return "Error parsing " + pstrFieldType + " value '" + pstrValue + "' from FENREBEX field '" + pstrFieldName + "'.";
        }


        public int GetValueInteger(string pstrFieldName, int? pintDefaultValue = null)
        {
            int intValue;

            // The default is formatted and then parsed like stored text, so
            // GetValueInteger("Count", 5) on a record without Count returns 5.
            string strFieldValue = GetValue(pstrFieldName, pintDefaultValue.HasValue ? pintDefaultValue.Value.ToString() : null);

            if (int.TryParse(strFieldValue, System.Globalization.NumberStyles.Integer, csysCurrentServerCultureInfo, out intValue) == false)
            {
                throw new Exception(FormatInvalidFieldValueErrorMessage("integer", strFieldValue, pstrFieldName));
            }

            return intValue;
        }

        public double GetValueDouble(string pstrFieldName, double? pdblDefaultValue = null)
        {
            double dblValue;

            string strFieldValue = GetValue(pstrFieldName, pdblDefaultValue.HasValue ? pdblDefaultValue.Value.ToString(csysCurrentServerCultureInfo) : null);

            // NumberStyles.Float accepts a sign, a decimal point and an exponent but no thousands
            // separators, so "1,000.5" throws.
            if (double.TryParse(strFieldValue, System.Globalization.NumberStyles.Float, csysCurrentServerCultureInfo, out dblValue) == false)
            {
                throw new Exception(FormatInvalidFieldValueErrorMessage("double", strFieldValue, pstrFieldName));
            }

            return dblValue;
        }

        public bool GetValueBoolean(string pstrFieldName, bool? pblnDefaultValue = null)
        {
            bool blnValue;

            // The default is written as "1" or "0", which TryUnformatFENREBEXBool always accepts.
            string strFieldValue = GetValue(pstrFieldName, pblnDefaultValue.HasValue ? FormatFENREBEXBool(pblnDefaultValue.Value) : null);

            if (TryUnformatFENREBEXBool(strFieldValue, out blnValue) == false)
            {
                throw new Exception(FormatInvalidFieldValueErrorMessage("boolean", strFieldValue, pstrFieldName));
            }


            return blnValue;
        }

        public float GetValueFloat(string pstrFieldName, float? pfltDefaultValue = null)
        {
            float fltValue;

            string strFieldValue = GetValue(pstrFieldName, pfltDefaultValue.HasValue ? pfltDefaultValue.Value.ToString(csysCurrentServerCultureInfo) : null);

            // Same en-US text and style as GetValueDouble, but parsed at float precision.
            if (float.TryParse(strFieldValue, System.Globalization.NumberStyles.Float, csysCurrentServerCultureInfo, out fltValue) == false)
            {
                throw new Exception(FormatInvalidFieldValueErrorMessage("float", strFieldValue, pstrFieldName));
            }
            return fltValue;
        }


        public String GetValue(String pstrFieldName, string pstrDefaultValue = null)
        {
            String strFieldValue = string.Empty;
            String strFENREBEXTransferName = string.Empty;
       

            // The checks run in order: a missing field with no default throws, a nil field throws
            // even when a default is given, a missing field with a default returns the default,
            // and anything else returns the field's text.
            if (XmlNode[pstrFieldName] == null && pstrDefaultValue == null)
            {
                throw new Exception("Mandatory field '" + pstrFieldName + "' was not found in FENREBEX Record XmlNode" + (String.IsNullOrEmpty(((FENREBEXCoreXmlDocument)XmlNode.OwnerDocument).TransferName) == false ? " in FENREBEX Transfer '" + ((FENREBEXCoreXmlDocument)XmlNode.OwnerDocument).TransferName + "' record" : String.Empty));
            }
            else if (ValueIsNull(pstrFieldName) == true)
            {
                // ValueIsNull is false for a missing field, so this branch is only taken for a
                // field that is present and marked nil.
                throw new Exception("Cannot get the value for field '" + pstrFieldName + "' which is null (xsi:nil=true).");
            }
            else
            {
                if (XmlNode[pstrFieldName] == null && pstrDefaultValue != null)
                {
                    strFieldValue = pstrDefaultValue;
                }
                else
                {
                    // SecurityElement.Text undoes the escaping that SetValue applied, so "a&lt;b"
                    // comes back as "a<b".
                    strFieldValue = new SecurityElement(pstrFieldName, XmlNode[pstrFieldName].InnerXml).Text;
                }
            }

            return strFieldValue;
        }

        public void MergeRecordValues(FENREBEXRecordXmlNode pfptFENREBEXRecordXmlNode)
        {
            // Only value fields are copied; child transfer elements of the source are skipped, and
            // fields that exist only in this record are left as they are.
            foreach (string name in pfptFENREBEXRecordXmlNode.GetAllValueFieldNames())
            {
                // A leaf field is copied through the value and nil calls so escaping and nil
                // handling stay the same as for any single field.
                if (FENREBEXRecordXmlNode.HasChildElements(pfptFENREBEXRecordXmlNode.XmlNode[name]) == false)
                {
                    if(pfptFENREBEXRecordXmlNode.ValueIsNull(name))
                    {
                        // SetValueNull creates the target field when it is absent and empties it,
                        // so the copy ends as an empty nil element.
                        SetValueNull(name);
                    }
                    else
                    {
                        // SetValue refuses a field that is null here, so the null mark goes first.
                        SetValueNull(name, false);
                        SetValue(name, pfptFENREBEXRecordXmlNode.GetValue(name));
                    }
                }
                else
                {
                    // A field with element children is copied as raw markup, so its structure is
                    // kept but attributes on the field element itself are not copied.
                    if (XmlNode[name] == null)
                    {
                        FENREBEXXmlHelper.CreateXmlDocumentChildXmlNode(XmlNode.OwnerDocument, XmlNode, name, "", "", true);
                    }

                    // Replaces any content the target field had with the source field's content.
                    XmlNode[name].InnerXml = pfptFENREBEXRecordXmlNode.XmlNode[name].InnerXml;
                }
            }
        }
    }
}
