/*
 * Serializes an XmlDocument to an indented string through an XmlTextWriter on a StringWriter;
 * ToNicelyFormattedXmlString only delegates to AsNicelyFormattedXmlString.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;

namespace Ralrivel.DataTransferService
{
    public static class Extensions
    {
        [SuppressMessage("", "SP2600")]
        public static string ToNicelyFormattedXmlString(this XmlDocument pxmlXmlDocument) => AsNicelyFormattedXmlString(pxmlXmlDocument);

        public static string AsNicelyFormattedXmlString(this XmlDocument pxmlXmlDocument)
        {
            using (var sw = new StringWriter())
            {
                using (var xw = new XmlTextWriter(sw))
                {
                    // Indentation 1 with a tab IndentChar puts one tab per nesting level before
                    // each element.
                    xw.Formatting = Formatting.Indented;
                    xw.Indentation = 1;
                    xw.IndentChar = '\t';

                    pxmlXmlDocument.WriteTo(xw);
                    return sw.ToString();
                }
            }
        }
    }
}
