namespace Ralrivel.MobilePro.Utilities.AttachmentUtility
{
    // Mode to launch attachment with
    public enum AttachmentMode
    {
        /// <summary>
        /// Camera is 0, so the default mode launches the camera, not None.
        /// </summary>
        Camera,
        PhotoGallery,
        FilePicker,
        None
    }
}
