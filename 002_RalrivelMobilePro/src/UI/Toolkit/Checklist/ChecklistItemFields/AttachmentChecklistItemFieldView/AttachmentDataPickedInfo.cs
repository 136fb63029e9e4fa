/*
 * Bundles a picked attachment's raw bytes and file name with the mode, such as Camera or
 * FilePicker, that produced it.
 */
using Ralrivel.MobilePro.Utilities.AttachmentUtility;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView
{
    public struct AttachmentDataPickedInfo
    {
        public byte[] marrFileData;
        public string mstrFileName;
        public AttachmentMode menmAttachmentMode;
    }
}
