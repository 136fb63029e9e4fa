/*
 * Classifies an attachment file as an image or a non-image, with None as a third case.
 */
namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView
{
    public enum FileType
    {
        Image,
        NonImage,
        None
    }
}
