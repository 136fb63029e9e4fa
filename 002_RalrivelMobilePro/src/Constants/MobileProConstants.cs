/*
 * Holds the default file name of the image used for attachments.
 */
namespace Ralrivel.MobilePro.Constants
{
    public class MobileProConstants
    {
        public const string DefaultAttachmentImage = "ic_attach_file_black_48pt.png";
    }
}
