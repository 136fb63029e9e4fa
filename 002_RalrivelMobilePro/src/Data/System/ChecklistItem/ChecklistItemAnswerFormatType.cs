/*
 * Answer input kinds for a checklist item, plus an Undefined member.
 */
namespace Ralrivel.MobilePro.Data.System.ChecklistItem
{
    public enum ChecklistItemAnswerFormatType
    {
        SmartField, SmartAnswer, Attachment, Barcode, Date, DateTime, Label, Notes, Number, Phone, Radio, SelectList, Signature, Text, Undefined
    }
}
