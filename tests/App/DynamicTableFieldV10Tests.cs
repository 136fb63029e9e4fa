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
        public void EditMakesFieldModifiedAndDirtyUntilCommittedOrReinitialized()
        {
            DynamicTableFieldV10 fldStatus = new DynamicTableFieldV10();
            fldStatus.Initialize("Open", "Open");
            Assert.False(fldStatus.IsModified());
            Assert.False(fldStatus.IsDirty());

            fldStatus.ValueString = "OnSite";
            Assert.True(fldStatus.IsModified());
            Assert.True(fldStatus.IsDirty());
            Assert.Equal("Open", fldStatus.UnmodifiedValueString);

            // A saved but not yet uploaded change: no longer modified, still dirty.
            fldStatus.CommitModifiedValue();
            Assert.False(fldStatus.IsModified());
            Assert.True(fldStatus.IsDirty());

            // The server's answer becomes both the value and the original value.
            fldStatus.Initialize(fldStatus.Value, fldStatus.Value);
            Assert.False(fldStatus.IsDirty());
        }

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
