using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Xunit;

namespace Ralrivel.MobilePro.Tests.App
{
    /// <summary>
    /// A server column's text value as the metadata sync hands it to SQLite, and a stored value as
    /// the form and table fields show it.
    /// </summary>
    public class ValueConversionTests
    {
        [Fact]
        public void ACharColumnKeepsItsText()
        {
            Assert.Equal("A1", new SqliteSchemaUtilV10().ConvertTextToCSharpType("A1", SqlServerFieldDataType.CHAR));
        }

        [Fact]
        public void AStoredTextValueIsShownInItsFieldsFormat()
        {
            Assert.Equal("555-1234", SysUtilsV10.FormatValue((object)"5551234", FieldDataType.Phone));
        }
    }
}
