/*
 * Static helpers that build and read XmlDocument trees. The Create methods make an element in the
 * given namespace with CreateNode and append it to the document or to a parent, returning the node
 * when callers may nest more under it. The Get methods run an XPath through SelectSingleNode.
 */
using System.Xml;

namespace Ralrivel.DataTransferService
{
    public static class FENREBEXXmlHelper
    {
        public static void CreateXmlDocumentChildXmlNode(XmlDocument pxmlXmlDocument, XmlNode pxmlParentXmlNode, string pstrXmlNodeName, string pstrXmlNodeValue, string pstrQualifyingNameSpace = "", bool pblnIsEscaped = false)
        {
            XmlNode xmlChildXmlNode = pxmlXmlDocument.CreateNode(XmlNodeType.Element, pstrXmlNodeName, pstrQualifyingNameSpace);

            // Escaped values are parsed as markup, so "<a/>" becomes a child element and malformed
            // markup throws XmlException; otherwise InnerText stores it as text, written out as
            // "&lt;a/&gt;".
            if (pblnIsEscaped)
            {
                xmlChildXmlNode.InnerXml = pstrXmlNodeValue;
            }
            else
            {
                xmlChildXmlNode.InnerText = pstrXmlNodeValue;
            }

            pxmlParentXmlNode.AppendChild(xmlChildXmlNode);
        }

        public static XmlNode CreateXmlDocumentMainXmlNode(XmlDocument pxmlXmlDocument, string pstrXmlNodeName, string pstrQualifyingNameSpace = "")
        {
            XmlNode xmlSubXmlNode = pxmlXmlDocument.CreateNode(XmlNodeType.Element, pstrXmlNodeName, pstrQualifyingNameSpace);

            // A document holds one root element, so a second call on the same document throws.
            pxmlXmlDocument.AppendChild(xmlSubXmlNode);

            return xmlSubXmlNode;
        }

        public static XmlNode CreateXmlDocumentSubXmlNode(XmlDocument pxmlXmlDocument, XmlNode pxmlParentXmlNode, string pstrXmlNodeName, string pstrQualifyingNameSpace = "")
        {
            XmlNode xmlSubXmlNode = pxmlXmlDocument.CreateNode(XmlNodeType.Element, pstrXmlNodeName, pstrQualifyingNameSpace);

            pxmlParentXmlNode.AppendChild(xmlSubXmlNode);

            return xmlSubXmlNode;
        }

        public static string GetXmlNodeValueUsingXPath(XmlDocument pxmlXmlDocument, string pstrXPath)
        {
            string strXmlNodeValue = null;

            XmlNode xmlXmlNode = pxmlXmlDocument.SelectSingleNode(pstrXPath);

            if (xmlXmlNode != null)
            {
                // Returns null when nothing matches, an empty string for whitespace-only content,
                // otherwise the inner markup with entities still escaped.
                strXmlNodeValue = string.IsNullOrWhiteSpace(xmlXmlNode.InnerXml) == false ? xmlXmlNode.InnerXml : string.Empty;
            }

            return strXmlNodeValue;
        }

        public static XmlNode GetXmlNodeUsingXPath(XmlDocument pxmlXmlDocument, string pstrXPath)
        {
            return pxmlXmlDocument.SelectSingleNode(pstrXPath);
        }
    }
}
