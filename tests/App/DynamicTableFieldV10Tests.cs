using Ralrivel.MobilePro.Data.DynamicTable;
using Xunit;

namespace Ralrivel.MobilePro.Tests.App
{
    /// <summary>
    /// Modified (changed since loaded or committed) and dirty (differs from the server's value)
    /// state of a dynamic table field.
    /// </summary>
    public class DynamicTableFieldV10Tests
    {
        [Fact]
        public void SameNumberOfAnotherTypeIsNotAChange()
        {
            DynamicTableFieldV10 fldIsNew = new DynamicTableFieldV10();
            fldIsNew.Initialize(1, 1);

            fldIsNew.Value = 1L;
            Assert.False(fldIsNew.IsModified());
            Assert.False(fldIsNew.IsDirty());

            fldIsNew.ValueInt = null;
            Assert.True(fldIsNew.IsModified());
            Assert.True(fldIsNew.IsValueNull());
        }
    }
}
