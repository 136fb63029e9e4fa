/*
 * Async contract to get a photo stream from the camera or gallery, or several gallery image paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.Dependencies
{
    public interface IPicturePicker
    {
        Task<Stream> GetCameraImageStreamAsync();
        Task<Stream> GetPhotoGalleryImageStreamAsync();
        Task<List<string>> GetMultiPhotoGalleryImagePathsAsync();
    }
}
