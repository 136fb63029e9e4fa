/*
 * Manages attachment files on the device and the images shown for them. GetIconImageSource turns a
 * prefixed reference into an ImageSource. CreateAttachmentFile and UpdateAttachmentFile decode
 * base64 data and pass it to SaveFile, which writes the file, can copy it to the photo gallery
 * and, for image extensions, writes a 50x50 thumbnail beside it. Companion files share the base
 * name with a '_Thumbnail' or '_OV' suffix, and content about to be replaced or deleted is first
 * copied to the '_OV' backup. Resize and size-limit values come from application settings, and
 * several steps call through AttachmentUtilities rather than this instance.
 */
using Ralrivel.MobilePro.Core;
using ServerSyncManager = Ralrivel.MobilePro.Core.ServerSyncManager;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Services.AttachmentSVC;
using Ralrivel.MobilePro.Utilities.ClientProfile;
using Ralrivel.MobilePro.Utilities.SyncLog;
using Ralrivel.MobilePro.Utilities.SysUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Dependencies;

namespace Ralrivel.MobilePro.Utilities.AttachmentUtility
{
    public class AttachmentUtilityV10
    {
        /// <summary>
        /// Prefixes that GetIconImageSource matches, ignoring case; the text after the prefix is a
        /// file path, a bundled resource name or a URI.
        /// </summary>
        private const string cstrAttachmentDefaultValuePrefix = "Attachment/";
        private const string cstrResourcesDefaultValuePrefix = "Resources/";
        private const string cstrWebImageDefaultValuePrefix = "HTTP/";
        private const int cintMaxAttachmentFilzeSizeInMegaBytes = (1024 * 10); // 10GB
        /// <summary>
        /// HResult values that SaveByteArrayAsAttachment turns into the 'Device storage full'
        /// MobileProException.
        /// </summary>
        private const int HR_ERROR_HANDLE_DISK_FULL = -2147024857;
        private const int HR_ERROR_DISK_FULL = -2147024784;

        /// <summary>
        /// Picks an image by prefix. 'Attachment/' gives the file's thumbnail when one exists, a
        /// PDF icon for '.pdf', a generic file icon otherwise, or a sync-problem icon when the file
        /// itself is missing. 'Resources/' gives the remaining text as a file image, so
        /// 'Resources/logo.png' yields 'logo.png'. 'HTTP/' gives a URI source. Null, empty or
        /// unprefixed input returns null.
        /// </summary>
        public ImageSource GetIconImageSource(string strImageName)
        {

            string strAttachmentFileName;
            ImageSource imgImageSource = null;

            if (!string.IsNullOrEmpty(strImageName))
            {
                if (strImageName.StartsWith(cstrAttachmentDefaultValuePrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    strAttachmentFileName = strImageName.Substring(cstrAttachmentDefaultValuePrefix.Length);
                    // Strings convert implicitly to a file ImageSource; this placeholder is what
                    // remains when nothing follows 'Attachment/'.
                    imgImageSource = "ic_last_page_48pt.png";

                    if (!string.IsNullOrEmpty(strAttachmentFileName))
                    {

                        // The remainder is checked as a path exactly as stored, so it must be
                        // absolute or resolve from the current directory.
                        if (File.Exists(strAttachmentFileName))
                        {
                            // SaveFile writes such a thumbnail only for image extensions, so other
                            // files fall through to the icons below.
                            if (File.Exists(AttachmentUtilities.GetThumbnailPath(strAttachmentFileName)))
                            {
                                imgImageSource = ImageSource.FromFile(AttachmentUtilities.GetThumbnailPath(strAttachmentFileName));
                            }
                            else if (string.Equals(Path.GetExtension(strAttachmentFileName), ".pdf", StringComparison.CurrentCultureIgnoreCase))
                            {
                                imgImageSource = "pdf.png";
                            }
                            else
                            {
                                imgImageSource = "ic_insert_drive_file_48pt.png";
                            }
                        }
                        else
                        {
                            imgImageSource = "ic_sync_problem_48pt.png";
                        }
                    }
                }
                else if (strImageName.StartsWith(cstrResourcesDefaultValuePrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    imgImageSource = strImageName.Substring(cstrResourcesDefaultValuePrefix.Length);
                }
                else if (strImageName.StartsWith(cstrWebImageDefaultValuePrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The remainder must be an absolute URI; otherwise the Uri constructor throws
                    // UriFormatException out of this method.
                    imgImageSource = ImageSource.FromUri(new Uri(strImageName.Substring(cstrWebImageDefaultValuePrefix.Length)));
                }
            }
            return imgImageSource;
        }

        /// <summary>
        /// A disk-full error becomes the "Device storage full" message; every other write
        /// failure reaches the caller as it is.
        /// </summary>
        public void SaveByteArrayAsAttachment(byte[] parrAttachmentToSave, string pstrFilePath)
        {
            try
            {
                // WriteAllBytes creates or overwrites the file but not its directory, which is why
                // CreateTemporaryAttachmentFile creates the folder first.
                File.WriteAllBytes(pstrFilePath, parrAttachmentToSave);
            }
            catch (Exception lexException)
            {
                // Check if failure was due to limited disk space
                if (lexException.HResult == HR_ERROR_HANDLE_DISK_FULL || lexException.HResult == HR_ERROR_DISK_FULL)
                {
                    throw new MobileProException("Device storage full", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
                // A bare throw keeps the original exception and stack trace for every
                // non-disk-full failure.
                throw;
            }
        }

        /// <summary>
        /// Lowercases the extension and compares it with six image types, so 'PHOTO.JPG' counts as
        /// an image. A path without an extension gives an empty string and false.
        /// </summary>
        public bool IsImageExtension(string pstrFilePath)
        {
            bool blnIsImage = false;
            string strExtension = Path.GetExtension(pstrFilePath).ToLower();

            if (strExtension == ".jpg" || strExtension == ".png" || strExtension == ".jpeg" || strExtension == ".bmp" || strExtension == ".gif" || strExtension == ".heic")
            {
                blnIsImage = true;
            }

            return blnIsImage;
        }

        /// <summary>
        /// A null array makes the MemoryStream constructor throw ArgumentNullException, a subclass
        /// of ArgumentException, so the result is false; the FromStream lambda itself is never
        /// invoked here.
        /// </summary>
        public bool IsValidImage(byte[] parrImageData)
        {
            try
            {
                using (MemoryStream lmsImageMemoryStream = new MemoryStream(parrImageData))
                {
                    ImageSource.FromStream(() => lmsImageMemoryStream);
                }
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: '/a/photo.jpg' becomes '/a/photo_Thumbnail.jpg'. The parts are joined with '/'
        /// instead of Path.Combine.
        /// </summary>
        public string GetThumbnailPath(string pstrFilePath)
        {
            return (Path.GetDirectoryName(pstrFilePath) + "/" + Path.GetFileNameWithoutExtension(pstrFilePath) + "_Thumbnail" + Path.GetExtension(pstrFilePath));
        }

        /// <summary>
        /// Backup path: '/a/photo.jpg' becomes '/a/photo_OV.jpg', and a thumbnail path gives
        /// '/a/photo_Thumbnail_OV.jpg'.
        /// </summary>
        internal string GetOVFilePath(string pstrFilePath)
        {
            return (Path.GetDirectoryName(pstrFilePath) + "/" + Path.GetFileNameWithoutExtension(pstrFilePath) + "_OV" + Path.GetExtension(pstrFilePath));
        }

        /// <summary>
        /// Returns null instead of throwing when the file does not exist.
        /// </summary>
        public string GetBase64EncodedAttachment(string pstrFilePath)
        {
            string strBase64EncodedAttachment = null;

            if (File.Exists(pstrFilePath))
            {
                strBase64EncodedAttachment = Convert.ToBase64String(File.ReadAllBytes(pstrFilePath));
            }

            return strBase64EncodedAttachment;
        }

        /// <summary>
        /// Resizes with the width, height and quality from the MobilePro.ImageScalingResolution
        /// setting. Unless pblnReturnIfLarger is true, the original bytes are returned when the
        /// result is larger. Example: a 40 KB input that resizes to 55 KB returns the 40 KB input
        /// unchanged.
        /// </summary>
        public byte[] ResizeImageWithAppSetting(byte[] parrImageData, string pstrImageExtension = ".jpeg", bool pblnReturnIfLarger = false, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            byte[] resizedFileData;

            // Parse width, height, and quality from app settings
            GetImageResizeAppSetting(out int width, out int height, out double quality, psqlMobileProSqliteConnectionV10);

            resizedFileData = ResizeImage(parrImageData, width, height, quality, ".jpeg");

            // for some smaller images in jpeg formats, resized file size can potententially exceed original size because of heic conversion  
            if (!pblnReturnIfLarger && resizedFileData.Length > parrImageData.Length)
            {
                resizedFileData = parrImageData;
            }
            return resizedFileData;
        }

        public void GetImageResizeAppSetting(out int pintWidth, out int pintHeight, out double pdblQuality, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            string strSetting = null;
            try
            {
                strSetting = MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.ImageScalingResolution", "1024x768@1", psqlMobileProSqliteConnectionV10);


                int width, height;
                double quality;
                string widthString = string.Empty, heightString = string.Empty, qualityString = string.Empty;

                // Without both separators the three strings stay empty, so int.Parse throws. That
                // failure, like a negative Substring length when '@' comes before 'x', ends in the
                // catch below.
                if (strSetting.Contains("x") && strSetting.Contains("@"))
                {
                    widthString = strSetting.Substring(0, strSetting.IndexOf("x"));
                    heightString = strSetting.Substring(strSetting.IndexOf("x") + 1, strSetting.IndexOf("@") - strSetting.IndexOf("x") - 1);
                    qualityString = strSetting.Substring(strSetting.IndexOf("@") + 1);
                }

                // Any exception, including a null setting, is rethrown below as a
                // MobileProException that shows the value read, when there was one, and the
                // expected format.
                width = int.Parse(widthString);
                height = int.Parse(heightString);
                quality = double.Parse(qualityString, NumberFormatInfo.InvariantInfo);

                pintWidth = width;
                pintHeight = height;
                pdblQuality = quality;
            }
            catch (Exception lexException)
            {
                string lstrErrorMessage = "Error occurred while reading the 'MobilePro.ImageScalingResolution' App Setting. \n";

                if (strSetting != null)
                {
                    lstrErrorMessage += "Value: " + strSetting + " \n";
                }

                lstrErrorMessage += "Ensure Image Scaling Resolution matches the 'WidthxHeight@Quality' format.";

                throw new MobileProException(lstrErrorMessage, lexException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Delegates to the platform IPicturePicker registered with DependencyService and returns
        /// the paths it yields.
        /// </summary>
        public async Task<List<string>> ShowMultiImageSelect()
        {
            IPicturePicker ifptPicturePicker = DependencyService.Get<IPicturePicker>();
            return await ifptPicturePicker.GetMultiPhotoGalleryImagePathsAsync();
        }

        /// <summary>
        /// Returns the first file in the same directory whose name without extension equals the
        /// given one, by case-sensitive ordinal comparison. So 'photo_OV.png' matches a query for
        /// 'photo_OV.jpg', which lets a backup be found after an update changed the extension.
        /// Returns null when none matches. The directory must exist, or EnumerateFiles throws.
        /// </summary>
        public string GetMatchingFileExcludingExtension(string pstrFilePath)
        {
            string directoryPath = Path.GetDirectoryName(pstrFilePath);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(pstrFilePath);
            string matchingFile = null;

            foreach (string file in Directory.EnumerateFiles(directoryPath))
            {
                // Enumeration order is the file system's, so when several files share the base
                // name, which one is returned is not fixed.
                if (Path.GetFileNameWithoutExtension(file).Equals(fileNameWithoutExtension))
                {
                    matchingFile = file;
                    break;
                }
            }

            return matchingFile;
        }
        /// <summary>
        /// Writes the data under a new GUID name that keeps only the extension of pstrFileName. For
        /// example, 'report.pdf' becomes '&lt;temp folder&gt;/&lt;guid&gt;.pdf', so files with the
        /// same name never collide.
        /// </summary>
        public string CreateTemporaryAttachmentFile(byte[] parrFileData, string pstrFileName)
        {
            string strTemporaryAttachmentDirectory = MobileProApp.Instance.mfptClientProfileHelperAPI.GetTemporaryAttachmentsFolderPath();

            string strFilePath = Path.Combine(strTemporaryAttachmentDirectory, Guid.NewGuid().ToString() + Path.GetExtension(pstrFileName));

            if (!Directory.Exists(strTemporaryAttachmentDirectory))
            {
                Directory.CreateDirectory(strTemporaryAttachmentDirectory);
            }

            SaveByteArrayAsAttachment(parrFileData, strFilePath);
            return strFilePath;
        }

        /// <summary>
        /// Size is checked on the decoded byte count, not on the base64 text; invalid base64 throws
        /// FormatException before any check.
        /// </summary>
        public void ValidateAttachmentFileSize(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, string pstrBase64AttachmentData)
        {
            var data = Convert.FromBase64String(pstrBase64AttachmentData);
            ValidateAttachmentFileSize(psqlMobileProSqliteConnectionV10, data);
        }

        /// <summary>
        /// MobilePro.MaxAttachmentSize is in bytes, and 0, blank or the default '0' means no limit.
        /// A file exactly at the limit passes. A non-numeric setting makes Convert.ToInt32 throw.
        /// </summary>
        public void ValidateAttachmentFileSize(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10, byte[] parrAttachmentData)
        {
            int maxFileSize = 0;
            string strMaxAllowedFileSize = MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.MaxAttachmentSize", "0", psqlMobileProSqliteConnectionV10);
            if (!string.IsNullOrWhiteSpace(strMaxAllowedFileSize))
            {
                maxFileSize = Convert.ToInt32(strMaxAllowedFileSize);
            }

            if (maxFileSize > 0 && parrAttachmentData.Length > maxFileSize)
            {
                // Example: a limit of 5242880 and a 6291456-byte file give 'The maximum file size
                // allowed is 5MB. Selected file size is 6MB.'
                var message = $"The maximum file size allowed is {Math.Round(Convert.ToDouble(maxFileSize) / 1048576, 2)}MB. Selected file size is {Math.Round(Convert.ToDouble(parrAttachmentData.Length) / 1048576, 2)}MB.";
                throw new MobileProException(message, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Only the extension of the second argument is used, so '.png' and 'x.png' both act as
        /// '.png'. Example: ('/a/photo.jpg', '.png') gives '/a/photo.png'.
        /// </summary>
        public string SwapFilePathExtension(string pstrSourceFilePath, string pstrTargetFileNameExtension)
        {
            return Path.Combine(Path.GetDirectoryName(pstrSourceFilePath), Path.GetFileNameWithoutExtension(pstrSourceFilePath)) + Path.GetExtension(pstrTargetFileNameExtension);
        }

        /// <summary>
        /// Hands off to the platform IImageHelper only when the width and quality checks below
        /// pass. Otherwise it throws a plain Exception that names width, height and quality.
        /// </summary>
        public byte[] ResizeImage(byte[] parrImageData, int pintWidth, int pintHeight, double pdblQuality, string pstrImageExtension = ".jpeg")
        {
            if (pintWidth > 0 && pintWidth > 0 && pdblQuality > 0.0)
            {
                IImageHelper imageHelper = DependencyService.Get<IImageHelper>();
                return imageHelper.ResizeImage(parrImageData, pintWidth, pintHeight, pdblQuality, pstrImageExtension);
            }
            else
            {
                throw new Exception($"AttachmentUtility.ResizeImage: Invalid image resize settings. Width:{pintWidth}, Height:{pintHeight}, Quality:{pdblQuality}");
            }
        }

        /// <summary>
        /// The method will call AttachmentSVC to sync the specified attachment from the server.
        /// Only accounts for syncing of an attachment from server.
        /// </summary>
        /// <param name="pintDocumentIndex">attachment to be synced</param>
        public void SyncAttachmentFromServer(int pintDocumentIndex)
        {
            MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null;
            try
            {
                AttachmentSVCV10 attachmentSVCHelper = MobileProVersionFactory.CreateVersionedObject<AttachmentSVCV10>();
                var fptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                var syncLog = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                // The sync log records an export of attachment type, addressed to the configured
                // web server URL plus the output document page.
                syncLog.Initialize(SyncDirection.Export, ServerSyncManager.SERVERSYNCTYPE.Attachment, "Attach", "Attachment",
                    "Attachment", MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL + "/KBOutputDocument.aspx", null);
                psqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                DynamicTableRecordV10 record = fptDynamicTableStoreV10.Fetch(psqlMobileProSqliteConnectionV10, "Attachment", pintDocumentIndex);
                // The connection is released before the service call, so no SQLite connection
                // stays open while the attachment syncs; the finally block covers a throw from
                // Fetch.
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
                attachmentSVCHelper.SyncAttachmentFromServer(record, syncLog, true);
                // Sent only after the service call returns without throwing; the 'Attachments'
                // payload tells subscribers which data changed.
                MessagingCenter.Send<Object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE",
                    new SqliteStoreSqliteDBDataUpdateEvent("Attachments"));
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(psqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Deletes the file on the device and thumbnail if exists
        /// </summary>
        public void DeleteAttachmentFile(string pstrCurrentFilePath)
        {
            try
            {
                // The file and then its thumbnail each pass through DeleteFile, which leaves an
                // '_OV' copy of what it removes. Any failure is wrapped with the original as inner
                // exception.
                DeleteFile(pstrCurrentFilePath);
                DeleteFile(GetThumbnailPath(pstrCurrentFilePath));
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to delete attachment file. ", ex);
            }
        }

        /// <summary>
        /// Removes an earlier backup with the same base name, whatever its extension, then moves
        /// this file's bytes to the '_OV' path. The backup therefore holds the content just
        /// deleted. Example: deleting '/a/photo.jpg' removes '/a/photo_OV.png' if present and
        /// writes '/a/photo_OV.jpg'. A missing file is a no-op.
        /// </summary>
        private void DeleteFile(string pstrAbsoluteFilePath)
        {
            if (File.Exists(pstrAbsoluteFilePath))
            {
                string matchingFile = GetMatchingFileExcludingExtension(GetOVFilePath(pstrAbsoluteFilePath));
                if (matchingFile != null)
                {
                    File.Delete(matchingFile);
                }

                // The bytes are read before the delete, because the backup is written from them
                // afterwards.
                byte[] arrFileData = File.ReadAllBytes(pstrAbsoluteFilePath);
                File.Delete(pstrAbsoluteFilePath);
                AttachmentUtilities.SaveByteArrayAsAttachment(arrFileData, AttachmentUtilities.GetOVFilePath(pstrAbsoluteFilePath));
            }
        }

        /// <summary>
        /// Creates a new attachment file on the device
        /// </summary>
        /// <param name="pstrBase64FileData">Base64file data to save as file</param>
        /// <param name="pstrFileExtension">extension and file to create</param>
        /// <param name="pblnSaveToGallery">determines if file will be saved to photo gallery</param>
        /// <returns>path to new file and its base64 thumbnail</returns>
        public async Task<AttachmentFileResult> CreateAttachmentFile(string pstrBase64FileData, string pstrFileExtension, bool pblnSaveToGallery)
        {
            string strBase64Thumbnail = null;
            try
            {
                ClientProfile.ClientProfile mfptClientProfileHelperAPI = MobileProApp.Instance.mfptClientProfileHelperAPI;
                // The extension is appended as given, so it must include its dot, for example
                // '.jpg'.
                string strFilePath = mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(Guid.NewGuid().ToString() + pstrFileExtension);
                var arrThumbnailData = await SaveFile(pstrBase64FileData, strFilePath, pblnSaveToGallery);
                // SaveFile returns null for non-image extensions, so Base64Thumbnail stays null
                // for them.
                if (arrThumbnailData != null)
                {
                    strBase64Thumbnail = Convert.ToBase64String(arrThumbnailData);
                }

                return new AttachmentFileResult() { FilePath = strFilePath, Base64Thumbnail = strBase64Thumbnail };
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Create file on device.", ex);
            }
        }

        /// <summary>
        /// Updates the file on the device
        /// </summary>
        public async Task<AttachmentFileResult> UpdateAttachmentFile(string pstrCurrentFilePath, string pstrBase64FileData, string pstrTargetFileExtension, bool pblnSaveToGallery)
        {
            string strBase64Thumbnail = null;
            try
            {
                // The current file and its thumbnail are moved to "_OV" backups before the new
                // content is written under the same base name. A backup that is already there
                // holds the original from before the first change and is kept.
                bool blnKeepOVFiles = GetMatchingFileExcludingExtension(GetOVFilePath(pstrCurrentFilePath)) != null;
                // When the current file is missing, nothing is backed up and the new content is
                // still written below.
                if (File.Exists(pstrCurrentFilePath))
                {
                    byte[] arrFileData = File.ReadAllBytes(pstrCurrentFilePath);
                    File.Delete(pstrCurrentFilePath);
                    if (!blnKeepOVFiles)
                    {
                        AttachmentUtilities.SaveByteArrayAsAttachment(arrFileData, AttachmentUtilities.GetOVFilePath(pstrCurrentFilePath));
                    }
                }

                // The thumbnail follows the keep-or-back-up choice made from the main file's
                // backup, and its backup is named like 'photo_Thumbnail_OV.jpg'.
                if (File.Exists(AttachmentUtilities.GetThumbnailPath(pstrCurrentFilePath)))
                {
                    string strThumbnailPath = AttachmentUtilities.GetThumbnailPath(pstrCurrentFilePath);
                    byte[] arrFileData = File.ReadAllBytes(strThumbnailPath);
                    File.Delete(strThumbnailPath);
                    if (!blnKeepOVFiles)
                    {
                        AttachmentUtilities.SaveByteArrayAsAttachment(arrFileData, AttachmentUtilities.GetOVFilePath(strThumbnailPath));
                    }
                }

                // Keeps the directory and base name and takes the target extension. For example,
                // 'photo.jpg' updated to '.png' becomes 'photo.png' while its backup stays
                // 'photo_OV.jpg'.
                string strFilePath = Path.Combine(Path.GetDirectoryName(pstrCurrentFilePath), Path.GetFileNameWithoutExtension(pstrCurrentFilePath));
                strFilePath += pstrTargetFileExtension;

                var arrThumbnailData = await SaveFile(pstrBase64FileData, strFilePath, pblnSaveToGallery);

                if (arrThumbnailData != null)
                {
                    strBase64Thumbnail = Convert.ToBase64String(arrThumbnailData);
                }

                return new AttachmentFileResult() { FilePath = strFilePath, Base64Thumbnail = strBase64Thumbnail };
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to update file on device.", ex);
            }
        }

        private async Task<byte[]> SaveFile(string pstrBase64FileData, string pstrFilePath, bool pblnSaveToGallery)
        {
            byte[] arrThumbnailFileData = null;

            // The attachment is written first, so it exists on disk even if the gallery or
            // thumbnail step below fails.
            byte[] arrFileData = Convert.FromBase64String(pstrBase64FileData);

            AttachmentUtilities.SaveByteArrayAsAttachment(arrFileData, pstrFilePath);

            // Save file to Gallery
            var storagePermission = await SysUtilsV10.CheckAndRequestPermissionAsync(new Permissions.Photos());
            // The Photos permission is checked, and requested if needed, before pblnSaveToGallery
            // is consulted.
            if (pblnSaveToGallery && storagePermission == PermissionStatus.Granted)
            {
                try
                {
                    IImageHelper imageHelper = DependencyService.Get<IImageHelper>();
                    await imageHelper.SaveImageToGallery(arrFileData, "RalrivelImage");
                }
                catch (Exception ex)
                {
                    // A gallery failure never fails the save. On iOS it is only logged with a hint
                    // about 'All Photos' access, and elsewhere a warning dialog is shown; the
                    // thumbnail step then runs.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        ErrorLogger.LogError(ErrorSeverity.Warning, "Failed to save image to Photo Gallery. Please make sure you have given access to 'All Photos' under Photos permission in device settings.", StatusMessageType.Generic);
                    }
                    else
                    {
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, "Failed to save image to Photo Gallery.", ex, StatusMessageType.Generic);
                    }
                }
            }

            // Thumbnails are made only for the six extensions IsImageExtension accepts, at 50x50
            // and quality 1.0 in the file's own extension.
            if (AttachmentUtilities.IsImageExtension(pstrFilePath))
            {
                arrThumbnailFileData = AttachmentUtilities.ResizeImage(arrFileData, 50, 50, 1.0, Path.GetExtension(pstrFilePath));
                AttachmentUtilities.SaveByteArrayAsAttachment(arrThumbnailFileData, AttachmentUtilities.GetThumbnailPath(pstrFilePath));
            }

            return arrThumbnailFileData;
        }
    }
}
