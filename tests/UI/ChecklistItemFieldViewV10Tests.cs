using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Xunit;

namespace Ralrivel.MobilePro.Tests.UI
{
    /// <summary>
    /// A checklist item as the checklist page builds it from its ChecklistItem record.
    /// </summary>
    public class ChecklistItemFieldViewV10Tests
    {
        /// <summary>
        /// Builds a record holding every field the view reads: text fields empty, flag fields 0,
        /// and the answer format set to Text.
        /// </summary>
        private static DynamicTableRecordV10 ChecklistItem(string pstrID, int pintStepNumber)
        {
            DynamicTableRecordV10 dicChecklistItem = new DynamicTableRecordV10();
            foreach (string strFieldName in new[] { "ID", "ChecklistPageID", "ParentChecklistItemID", "TaskDescription", "CategoryCode", "Notes", "RepeatLabel", "HelpText", "ModifyDate", "CopiedFromChecklistItemID", "Value" })
            {
                dicChecklistItem.Add(strFieldName, new DynamicTableFieldV10());
                dicChecklistItem[strFieldName].Initialize("", "");
            }
            foreach (string strFieldName in new[] { "IsCompleted", "IsRequired", "IsDeliverable", "IsRejected", "IsRepeatable", "HelpDocumentIndex" })
            {
                dicChecklistItem.Add(strFieldName, new DynamicTableFieldV10());
                dicChecklistItem[strFieldName].Initialize(0, 0);
            }
            dicChecklistItem.Add("StepNumber", new DynamicTableFieldV10());
            dicChecklistItem["StepNumber"].Initialize(pintStepNumber, pintStepNumber);
            dicChecklistItem.Add("AnswerFormat", new DynamicTableFieldV10());
            dicChecklistItem["AnswerFormat"].Initialize("Text", "Text");
            // ID was already initialized empty in the first loop; this call replaces that value.
            dicChecklistItem["ID"].Initialize(pstrID, pstrID);
            return dicChecklistItem;
        }

        [Fact]
        public void ItemIsNumberedUnderItsParent()
        {
            ChecklistItemFieldViewV10 xamParent = new ChecklistItemFieldViewV10();
            // The first two arguments can be null when only numbering is tested.
            xamParent.Initialize(null, null, ChecklistItem("P", 2));
            ChecklistItemFieldViewV10 xamChild = new ChecklistItemFieldViewV10();
            xamChild.Initialize(null, null, ChecklistItem("C", 3));

            // Assigning the parent after Initialize still renumbers the child: parent step 2 and
            // own step 3 give "2.3".
            xamChild.ParentChecklistItemFieldViewV10 = xamParent;
            Assert.Equal("2.3", xamChild.StepNumber);
        }
    }
}
