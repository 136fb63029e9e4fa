/*
 * Byte-array image contract: resize with quality and extension, save to the gallery, or render a
 * signature report image with text at default font size 54.
 */
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.Core
{
    public interface IImageHelper
    {
        byte[] ResizeImage(byte[] parrImageData, int pintWidth, int pintHeight, double pdblQuality, string pstrImageExtension);
        Task SaveImageToGallery(byte[] parrImageData, string pstrImageTitle = "RalrivelImage");
        byte[] CreateSignatureReportImage(byte[] parrImageData, string pstrImageText, int pintWidth, int pintHeight, int pintFontSize = 54);
    }
}
