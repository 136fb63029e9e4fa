/*
 * Returns an attachment's file path together with a thumbnail encoded as Base64 text.
 */
namespace Ralrivel.MobilePro.Utilities.AttachmentUtility
{
    public struct AttachmentFileResult
    {
        public string FilePath;
        public string Base64Thumbnail;
    }
}
