/*
 * Picks the row template for each checklist item from its answer format type, mapping every listed
 * type to its own template property. The templates are assigned from outside, usually in XAML. An
 * item that is not a ChecklistItemFieldViewV10, or that has a format type with no case here, falls
 * back to the label template. A template property that has not been assigned returns null, and the
 * list control gets that null back.
 */
using Xamarin.Forms;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.Data.System.ChecklistItem;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemDataTemplateSelector
{
    public class ChecklistItemDataTemplateSelectorV10 : Xamarin.Forms.DataTemplateSelector
    {
        /// <summary>
        /// Each property holds the template for one answer format and stays null until it is
        /// assigned.
        /// </summary>
        public DataTemplate TextChecklistItemTemplate { get; set; }
        public DataTemplate LabelChecklistItemTemplate { get; set; }
        public DataTemplate NumberChecklistItemTemplate { get; set; }
        public DataTemplate SmartFieldChecklistItemTemplate { get; set; }
        public DataTemplate AttachmentChecklistItemTemplate { get; set; }
        public DataTemplate BarcodeChecklistItemTemplate { get; set; }
        public DataTemplate DateChecklistItemTemplate { get; set; }
        public DataTemplate DateTimeChecklistItemTemplate { get; set; }
        public DataTemplate NotesChecklistItemTemplate { get; set; }
        public DataTemplate PhoneChecklistItemTemplate { get; set; }
        public DataTemplate RadioChecklistItemTemplate { get; set; }
        public DataTemplate SelectListChecklistItemTemplate { get; set; }
        public DataTemplate SignatureChecklistItemTemplate { get; set; }

        /// <summary>
        /// Called by the list control for each bound item, and the answer decides how that row is
        /// built.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ChecklistItemFieldViewV10)
            {
                // For example, an item whose format type is Signature gets
                // SignatureChecklistItemTemplate, and one whose type is Date gets
                // DateChecklistItemTemplate.
                switch (((ChecklistItemFieldViewV10)item).menumChecklistItemAnswerFormatType)
                {
                    case ChecklistItemAnswerFormatType.Label:
                        return LabelChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Text:
                        return TextChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Number:
                        return NumberChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.SmartField:
                        return SmartFieldChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Attachment:
                        return AttachmentChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Barcode:
                        return BarcodeChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Date:
                        return DateChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.DateTime:
                        return DateTimeChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Notes:
                        return NotesChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Phone:
                        return PhoneChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Radio:
                        return RadioChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.SelectList:
                        return SelectListChecklistItemTemplate;
                    case ChecklistItemAnswerFormatType.Signature:
                        return SignatureChecklistItemTemplate;
                    // Any format value without its own case is shown as a read-only label row
                    // rather than left without a template.
                    default:
                        return LabelChecklistItemTemplate;
                }
            }
            // Items of any other type also get the label template, so the method always returns
            // LabelChecklistItemTemplate here.
            return LabelChecklistItemTemplate;
        }
    }
}
