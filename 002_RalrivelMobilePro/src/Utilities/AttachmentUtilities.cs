/*
 * Exposes attachment operations as static calls. Each call builds a fresh AttachmentUtilityV10
 * through MobileProVersionFactory.CreateVersionedObject, forwards the arguments unchanged, and
 * returns the result or awaits the task. No state is kept between calls, so callers can use any
 * method on its own and in any order. Two permission checks ask the platform for camera or photo
 * access through SysUtilsV10 and turn any answer other than granted into a MobileProException.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Utilities.AttachmentUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.Utilities
{
    /// <summary>
    /// Holds only static members. The versioned object is created on every call rather than cached,
    /// so each call costs one factory creation.
    /// </summary>
    public class AttachmentUtilities
    {
        public static bool IsValidImage(Byte[] parrImageData)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.IsValidImage(parrImageData);
        }

        public static bool IsImageExtension(string pstrFilePath)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.IsImageExtension(pstrFilePath);
        }

        public static void SaveByteArrayAsAttachment(Byte[] parrAttachmentToSave, string pstrFilePath)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            objUtility.SaveByteArrayAsAttachment(parrAttachmentToSave, pstrFilePath);
        }

        public static string GetThumbnailPath(string pstrFilePath)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.GetThumbnailPath(pstrFilePath);
        }

        public static string GetOVFilePath(string pstrFilePath)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.GetOVFilePath(pstrFilePath);
        }

        public static string GetBase64EncodedAttachment(string pstrFilePath)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.GetBase64EncodedAttachment(pstrFilePath);
        }

        /// <summary>
        /// Defaults pass through as written: a .jpeg extension, pblnReturnIfLarger false, and a
        /// null connection, which the versioned helper receives as null.
        /// </summary>
        public static Byte[] ResizeImageWithAppSetting(Byte[] parrImageData, string pstrFileExtension = ".jpeg", bool pblnReturnIfLarger = false, Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.ResizeImageWithAppSetting(parrImageData, pstrFileExtension, pblnReturnIfLarger, psqlMobileProSqliteConnectionV10);
        }

        /// <summary>
        /// Takes width, height and quality explicitly, whereas ResizeImageWithAppSetting takes none
        /// of them and accepts an optional connection instead. Only the extension has a default
        /// here.
        /// </summary>
        public static byte[] ResizeImage(Byte[] parrImageData, int pintWidth, int pintHeight, double pdblQuality, string pstrImageExtension = ".jpeg")
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.ResizeImage(parrImageData, pintWidth, pintHeight, pdblQuality, pstrImageExtension);
        }

        /// <summary>
        /// Synchronous here, so the caller waits until the helper's SyncAttachmentFromServer
        /// returns.
        /// </summary>
        public static void SyncAttachmentFromServer(int pintDocumentIndex)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            objUtility.SyncAttachmentFromServer(pintDocumentIndex);
        }

        public static string GetMatchingFileExcludingExtension(string pstrFilePath)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.GetMatchingFileExcludingExtension(pstrFilePath);
        }

        /// <summary>
        /// Processes pstrFileNameWithExtension and returns a FilePath with the same extension as pstrFileNameWithExtension,
        /// but with the base file name of pstrFilePath
        /// </summary>
        public static string SwapFilePathExtension(string pstrFilePath, string pstrFileNameWithExtension)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.SwapFilePathExtension(pstrFilePath, pstrFileNameWithExtension);
        }

        public static void DeleteAttachmentFile(string pstrCurrentFilePath)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            objUtility.DeleteAttachmentFile(pstrCurrentFilePath);
        }

        /// <summary>
        /// Awaits the helper's task and returns its AttachmentFileResult. Exceptions from the
        /// helper surface when this task is awaited.
        /// </summary>
        public static async Task<AttachmentFileResult> CreateAttachmentFile(string pstrBase64FileData, string pstrFileExtension, bool pblnSaveToGallery)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            AttachmentFileResult objAttachmentFileResult = await objUtility.CreateAttachmentFile(pstrBase64FileData, pstrFileExtension, pblnSaveToGallery);
            return objAttachmentFileResult;
        }

        /// <summary>
        /// Follows the same pattern as CreateAttachmentFile, but starts from an existing path and a
        /// target extension. The four arguments are forwarded in the order received.
        /// </summary>
        public static async Task<AttachmentFileResult> UpdateAttachmentFile(string pstrCurrentFilePath, string pstrBase64FileData, string pstrTargetFileExtension, bool pblnSaveToGallery)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            AttachmentFileResult objAttachmentFileResult = await objUtility.UpdateAttachmentFile(pstrCurrentFilePath, pstrBase64FileData, pstrTargetFileExtension, pblnSaveToGallery);
            return objAttachmentFileResult;
        }

        /// <summary>
        /// The out values are assigned by the versioned helper, so callers get whatever it writes.
        /// This wrapper adds no defaults or validation.
        /// </summary>
        public static void GetImageResizeAppSetting(out int pintWidth, out int pintHeight, out double pdblQuality, Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            objUtility.GetImageResizeAppSetting(out pintWidth, out pintHeight, out pdblQuality, psqlMobileProSqliteConnectionV10);
        }

        public static async Task<List<string>> ShowMultiImageSelect()
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return await objUtility.ShowMultiImageSelect();
        }

        public static string CreateTemporaryAttachmentFile(Byte[] parrFileData, string pstrFileName)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            return objUtility.CreateTemporaryAttachmentFile(parrFileData, pstrFileName);
        }

        /// <summary>
        /// One of two overloads: this one takes raw bytes and the next takes a Base64 string. The
        /// compiler picks by argument type, and both forward the connection first.
        /// </summary>
        public static void ValidateAttachmentFileSize(Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, byte[] parrAttachmentData)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            objUtility.ValidateAttachmentFileSize(psqlMobileProSqliteConnectionV10, parrAttachmentData);
        }

        /// <summary>
        /// Base64 counterpart of the byte-array overload. Any handling of the string happens in the
        /// helper, not here.
        /// </summary>
        public static void ValidateAttachmentFileSize(Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrBase64AttachmentData)
        {
            AttachmentUtilityV10 objUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
            objUtility.ValidateAttachmentFileSize(psqlMobileProSqliteConnectionV10, pstrBase64AttachmentData);
        }

        public static async Task CheckAndRequestCameraPermissionAsync()
        {
            // Asks the platform for camera access through Xamarin.Essentials.Permissions.Camera.
            // The awaited status decides whether the method returns normally.
            var status = await SysUtils.SysUtilsV10
                .CheckAndRequestPermissionAsync(new Xamarin.Essentials.Permissions.Camera());
            // Any status other than Granted, not only Denied, leads to the exception. If the
            // method completes without throwing, access was granted.
            if (status != Xamarin.Essentials.PermissionStatus.Granted)
            {
                throw new MobileProException("Camera Permission is required. Please allow Camera Permission from the device settings page for MobilePro App.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        public static async Task CheckAndRequestPhotoPermissionAsync()
        {
            // Same flow as the camera check, but for the Photos permission. Only the wording of
            // the thrown message differs.
            var status = await SysUtils.SysUtilsV10
                .CheckAndRequestPermissionAsync(new Xamarin.Essentials.Permissions.Photos());
            if (status != Xamarin.Essentials.PermissionStatus.Granted)
            {
                throw new MobileProException("Photos Permission is required. Please allow Photos Permission from the device settings page for MobilePro App.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }
    }
}
