/*
 * Presents a system-form field for attaching files from the file picker, the camera or the photo
 * gallery, and shows each attachment as a FileUploadSingleAttachmentViewV10 in a stack layout. In
 * add mode several attachments can be collected, each with a close button. In any other mode the
 * field works on one attachment: it starts as an empty placeholder, which a new pick replaces or,
 * for the camera, updates in place. The views are kept in mlstSingleAttachmentViewList and in the
 * layout's children in the same order. The first view feeds the Document and DocumentName dynamic
 * table fields through OnValueChanged, while FillDynamicTableFieldWithIndex writes any chosen view
 * into a record. The MobileProFilePath field drives the preview of a stored file, and a thumbnail
 * tap opens the attachment viewer page or syncs the file from the server.
 */
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.AttachmentViewerPage;
using Xamarin.Essentials;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Dependencies;
using AttachmentUtility = Ralrivel.MobilePro.Utilities.AttachmentUtility;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FileUploadFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileUploadFormFieldViewV10 : FormFieldViewV10
    {
        //Properties
        public List<FileUploadSingleAttachmentViewV10> mlstSingleAttachmentViewList = new List<FileUploadSingleAttachmentViewV10>();
        /// <summary>
        /// File name given to camera pictures, to every gallery picture taken outside add mode, and
        /// to GUID-named images. It is also the value written to the field itself in OnValueChanged
        /// and the value passed to FieldValueChanged when Value is null.
        /// </summary>
        private const String cstrDefaultImageFileName = "NewPicture.jpg";
        /// <summary>
        /// While false, OnXxamFileUploadEntry_TextChanged ignores entry edits, so file names
        /// written by code do not rebuild the picked info. Every place that clears it sets it back
        /// to true; the pick handlers do so in their finally blocks.
        /// </summary>
        private bool mblnFireTextChangedEvents = true;
        /// <summary>
        /// Source of the most recent attachment (FilePicker, Camera or PhotoGallery);
        /// ClearFieldValue sets it back to None.
        /// </summary>
        public AttachmentUtility.AttachmentMode menumAttachmentMode = AttachmentUtility.AttachmentMode.None;
        /// <summary>
        /// Extension set by the last pick. It is the single picked file's extension, ".jpg" for
        /// camera pictures, or the last view's extension after a gallery pick.
        /// </summary>
        public String mstrOriginalFileExtension;

        #region dynamic table
        /// <summary>
        /// Receives the first attachment's file name. Together with the Document field it must be
        /// assigned before IsHidden can return false.
        /// </summary>
        private DynamicTableFieldV10 msqlDocumentNameDynamicTableFieldV10;
        #endregion

        public DynamicTableFieldV10 DocumentNameDynamicTableFieldV10
        {
            get { return msqlDocumentNameDynamicTableFieldV10; }
            // Outside add mode the setter shows the stored name in the first view, split into name
            // and extension; for example "Report.pdf" puts "Report" in the entry and ".pdf" in the
            // label. Text-changed handling is off meanwhile, so this entry update does not rewrite
            // the view's attachment info.
            set
            {
                msqlDocumentNameDynamicTableFieldV10 = value;

                mblnFireTextChangedEvents = false;
                // Reads ActiveSystemFormPageV10, so Initialize must have run first. Outside add
                // mode Initialize has already placed a placeholder view at index 0 for this to
                // fill.
                if (ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode != Ralrivel.MobilePro.UI.Pages.MODE.ADD && xxamAttachmentViewStackLayout.Children.Count > 0)
                {
                    //FileName
                    FileUploadSingleAttachmentViewV10 xamFileUploadSingleAttachmentView = xxamAttachmentViewStackLayout.Children[0] as FileUploadSingleAttachmentViewV10;
                    xamFileUploadSingleAttachmentView.FileNameEntry.Text = Path.GetFileNameWithoutExtension(value.ValueString);
                    //File extension
                    xamFileUploadSingleAttachmentView.FileExtensionLabel.Text = Path.GetExtension(value.ValueString);
                }
                mblnFireTextChangedEvents = true;
                // Clearing the hidden flag only shows the field once the Document field is set as
                // well, because the IsHidden getter checks both fields.
                this.IsHidden = false;
            }
        }

        #region dynamic table
        /// <summary>
        /// Receives the first attachment's bytes as a Base64 string.
        /// </summary>
        private DynamicTableFieldV10 msqlDocumentDynamicTableFieldV10;
        #endregion

        public DynamicTableFieldV10 DocumentDynamicTableFieldV10
        {
            get { return msqlDocumentDynamicTableFieldV10; }
            set
            {
                msqlDocumentDynamicTableFieldV10 = value;
                // Same rule as the DocumentName setter: the field stays hidden until DocumentName
                // is assigned too.
                this.IsHidden = false;
            }
        }

        /// <summary>
        /// Writes the attachment at pintIndex into a record: its bytes go into Document as Base64
        /// and its file name into DocumentName, and this field's two field objects are reused on
        /// every call. It returns false and leaves the record untouched when the index is out of
        /// range or the view holds no bytes, as the placeholder does. For any index except 0 the
        /// record's DocumentIndex is lowered by one; for example, 10 becomes 9 for index 1.
        /// </summary>
        public bool FillDynamicTableFieldWithIndex(Int32 pintIndex, DynamicTableRecordV10 pftpDynamicTableFieldRecordV10)
        {
            bool blnFieldWasFilled = false;

            if (pintIndex >= 0 && pintIndex < this.mlstSingleAttachmentViewList.Count &&
                this.mlstSingleAttachmentViewList[pintIndex].mAttachmentDataPickedInfo.marrFileData != null)
            {
                //Document|DocumentName
                DocumentDynamicTableFieldV10.ValueString = Convert.ToBase64String(this.mlstSingleAttachmentViewList[pintIndex].mAttachmentDataPickedInfo.marrFileData);
                pftpDynamicTableFieldRecordV10["Document"] = DocumentDynamicTableFieldV10;
                msqlDocumentNameDynamicTableFieldV10.ValueString = this.mlstSingleAttachmentViewList[pintIndex].mAttachmentDataPickedInfo.mstrFileName;
                pftpDynamicTableFieldRecordV10["DocumentName"] = msqlDocumentNameDynamicTableFieldV10;

                //For every attachment after the first one, decrement DocumentIndex by 1.
                if (pintIndex != 0)
                {
                    pftpDynamicTableFieldRecordV10["DocumentIndex"].ValueInt = pftpDynamicTableFieldRecordV10["DocumentIndex"].ValueInt - 1;
                }

                blnFieldWasFilled = true;
            }

            return blnFieldWasFilled;
        }

        /// <summary>
        /// Adds an empty placeholder view (no bytes, no name, mode None, treated as an image) only
        /// when no view exists, so repeated calls never stack placeholders. Initialize and
        /// ClearFieldValue call it outside add mode, both without a close button.
        /// </summary>
        private void LoadInitialAttachmentUI(bool pblnShowCloseButton)
        {
            if (mlstSingleAttachmentViewList.Count == 0)
            {
                //Create and attach Document & Document Name as a single attachment
                AttachmentDataPickedInfo attachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                    marrFileData = null, mstrFileName = null, menmAttachmentMode = AttachmentUtility.AttachmentMode.None
                };
                AddSingleAttachmentView(attachmentDataPickedInfo, true, pblnShowCloseButton);
            }
        }

        #region dynamic table
        /// <summary>
        /// Holds the relative path of a stored attachment file; a change to it refreshes the first
        /// view's preview.
        /// </summary>
        private DynamicTableFieldV10 msqlMobileProFilePathDynamicTableFieldV10;
        #endregion
        public DynamicTableFieldV10 MobileProFilePathDynamicTableFieldV10
        {
            get { return msqlMobileProFilePathDynamicTableFieldV10; }
            set
            {
                //Every time the FilePath value changes, it means there's a chance that a new file has been attached.
                if (msqlMobileProFilePathDynamicTableFieldV10 == null || (msqlMobileProFilePathDynamicTableFieldV10.ValueString != value.ValueString))
                {
                    // The previewer runs before the new field is stored. Reassigning a field with
                    // the same path leaves the preview as it is.
                    this.UpdateFilePreviewer(value.ValueString);
                }
                msqlMobileProFilePathDynamicTableFieldV10 = value;
            }
        }

        #region dynamic table
        private DynamicTableRecordV10 mfptTempDynamicTableRecordV10;
        #endregion
        /// <summary>
        /// Lazily created record with a MobileProFilePath and a DocumentName field. It only fills
        /// the parameters of the attachment viewer page when an attachment held in memory is
        /// opened.
        /// </summary>
        public DynamicTableRecordV10 TempDynamicTableRecordV10
        {
            get {
                    // Created on first read, so later reads return the same record and the
                    // temporary file path it holds can be deleted before a new one is written.
                    if (mfptTempDynamicTableRecordV10 == null)
                    {
                        mfptTempDynamicTableRecordV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableRecordV10>();

                        //Temporary mobilepro file path dynamic table field to be used by AttachmentViewerPage
                        mfptTempDynamicTableRecordV10["MobileProFilePath"] = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                        mfptTempDynamicTableRecordV10["DocumentName"] = MobileProVersionFactory.CreateVersionedObject<DynamicTableFieldV10>();
                    }

                    return mfptTempDynamicTableRecordV10;
            }
            set { mfptTempDynamicTableRecordV10 = value; }
        }

        /// <summary>
        /// Updates the first view for a stored file. A blank path becomes "", for which File.Exists
        /// is false. An existing image is shown as a thumbnail loaded from disk, and any other
        /// existing file shows the open-document button instead. A missing file outside add mode
        /// shows the cloud download icon on the thumbnail button; in add mode a missing file leaves
        /// the view unchanged.
        /// </summary>
        private void UpdateFilePreviewer(String pstrFilePath)
        {
            //Get absolute AttachmentUtility.AttachmentRootPath path based on the modified pstrFilePath
            String strAbsReceivedAttachmentPath = !String.IsNullOrWhiteSpace(pstrFilePath) ? MobileProApp.Instance.mfptClientProfileHelperAPI.
                                                  GetAttachmentAbsoluteFilePath(pstrFilePath) : "";

            FileUploadSingleAttachmentViewV10 xxamFileUploadSingleAttachmentV10 = null;
            #region Get single attachment view from layout
            // Only the first child is previewed. If it is not a FileUploadSingleAttachmentViewV10,
            // the cast gives null and nothing changes.
            if (this.xxamAttachmentViewStackLayout.Children.Count > 0)
            {
                xxamFileUploadSingleAttachmentV10 = this.xxamAttachmentViewStackLayout.Children[0] as FileUploadSingleAttachmentViewV10;
            }
            #endregion
            if (xxamFileUploadSingleAttachmentV10 != null)
            {
                if (File.Exists(strAbsReceivedAttachmentPath))
                {
                    if (AttachmentUtilities.IsImageExtension(strAbsReceivedAttachmentPath))
                    {
                        xxamFileUploadSingleAttachmentV10.ThumbnailImageButton.IsVisible = true;
                        xxamFileUploadSingleAttachmentV10.OpenDocumentButton.IsVisible = false;
                        xxamFileUploadSingleAttachmentV10.Source = ImageSource.FromFile(strAbsReceivedAttachmentPath);
                    }
                    else
                    {
                        xxamFileUploadSingleAttachmentV10.ThumbnailImageButton.IsVisible = false;
                        xxamFileUploadSingleAttachmentV10.OpenDocumentButton.IsVisible = true;
                        xxamFileUploadSingleAttachmentV10.Source = null;
                    }
                }
                #region only if view mode, display cloud download icon
                else if (ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode != Ralrivel.MobilePro.UI.Pages.MODE.ADD)
                {
                    xxamFileUploadSingleAttachmentV10.ThumbnailImageButton.IsVisible = true;
                    xxamFileUploadSingleAttachmentV10.OpenDocumentButton.IsVisible = false;
                    xxamFileUploadSingleAttachmentV10.Source = "ic_cloud_download_48pt.png";
                }
                #endregion
            }
        }

        /// <summary>
        /// This property overrides the base do allow value conversion from a string for this file upload form field.
        /// </summary>
        /// <value>The display value.</value>
        protected override object DisplayValue
        {
            get
            {
                return base.DisplayValue;
            }
            set
            {
                // A null value first removes every attachment and resets the related fields
                // through ClearFieldValue, and only then is passed to the base.
                if (value == null)
                {
                    this.ClearFieldValue();
                }
                base.DisplayValue = value;
            }
        }
        //Constructor
        public FileUploadFormFieldViewV10()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Calls the base first, then copies the label from the model. Outside add mode a
        /// placeholder view without a close button is created, so later DocumentName and
        /// MobileProFilePath assignments find a view at index 0.
        /// </summary>
        public override void Initialize(Ralrivel.MobilePro.UI.Pages.SystemFormPage.SystemFormPage pxamSystemFormPage, Data.System.FormField.FormFieldModelV10 psqlFormFieldModelV10)
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
            xxamFilePickerLabel.Label = psqlFormFieldModelV10.mstrLabel;

            if (ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode != Ralrivel.MobilePro.UI.Pages.MODE.ADD)
            {
                LoadInitialAttachmentUI(false);
            }
        }

        /// <summary>
        /// Set the read only property of the form field
        /// </summary>
        /// <value><c>true</c> if is read only; otherwise, <c>false</c>.</value>
        public override bool IsReadOnly
        {
            set
            {
                // Hides both upload buttons while read-only. Of the attachment views, only the
                // first one's file-name entry is locked, with its text colour taken from the
                // ReadOnlyColor or DefaultTextColor application resource.
                base.IsReadOnly = value;
                xxamFileUploadButton.IsVisible = !this.IsReadOnly;
                xxamImageUploadButton.IsVisible = !this.IsReadOnly;
                //Enable/Disable editing on the file name entry field of the first attachment
                if (xxamAttachmentViewStackLayout.Children.Count > 0)
                {
                    FileUploadSingleAttachmentViewV10 xamFileUploadSingleAttachmentView = xxamAttachmentViewStackLayout.Children[0] as FileUploadSingleAttachmentViewV10;
                    xamFileUploadSingleAttachmentView.FileNameEntry.IsReadOnly = this.IsReadOnly;
                    xamFileUploadSingleAttachmentView.FileNameEntry.TextColor = IsReadOnly ? (Color)Application.Current.Resources["ReadOnlyColor"] : (Color)Application.Current.Resources["DefaultTextColor"];
                }
            }
        }
        public override bool IsHidden
        {
            // Hidden whenever the base says so or either the Document or DocumentName field is
            // still unassigned, so assigning only one of them keeps the field hidden.
            get { return base.IsHidden || msqlDocumentDynamicTableFieldV10 == null || msqlDocumentNameDynamicTableFieldV10 == null; }
            set { base.IsHidden = value; }
        }
        /// <summary>
        /// Handles the file button. In add mode several files can be picked, and each one within
        /// the size limit becomes a new view with a close button. Otherwise, only when exactly one
        /// view exists, one picked file replaces it after size validation and, for images,
        /// resizing.
        /// </summary>
        private async void OnXxamFileUploadButton_Clicked(object sender, EventArgs e)
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            byte[] arrFileData = null;
            AttachmentDataPickedInfo attachmentDataPickedInfo;
            List<AttachmentDataPickedInfo> lstArrAttachmentDataList = new List<AttachmentDataPickedInfo>();
            bool blnIsAnythingAddedOrUpdated = false;
            // Decides whether new views get a close button; only the add-mode path sets it.
            bool blnIsAddMode = false;

            try
            {
                if (!this.IsReadOnly)
                {
                    // Off for the whole pick so the names set on new views are not treated as user
                    // edits; finally turns it back on even when picking fails.
                    this.mblnFireTextChangedEvents = false;

                    if (this.ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode == Ralrivel.MobilePro.UI.Pages.MODE.ADD)
                    {
                        #region add mode
                        IEnumerable<FileResult> result = await FilePicker.PickMultipleAsync(null);
                        List<String> lstImageFilePaths = null;
                        // A cancelled or empty pick leaves lstImageFilePaths null, and then
                        // nothing is added.
                        if (result != null && result.Count() > 0) {
                            lstImageFilePaths = new List<string>();
                            foreach(var fileResult in result) {
                                lstImageFilePaths.Add(fileResult.FullPath);
                            }
                        }

                        if (lstImageFilePaths != null)
                        {
                            AttachmentDataPickedInfo tmpAttachmentDataPickedInfo;
                            String strFileName;

                            // Limit in bytes from the MobilePro.MaxAttachmentSize setting; the
                            // default "0", or any value up to 0, turns the size check off. A
                            // non-numeric setting makes Int32.Parse throw, and the catch below
                            // shows that as a picking error.
                            int intMaxFileSize = Int32.Parse(MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.MaxAttachmentSize", "0"));
                            int intInvalidAttachmentCount = 0;
                            int intFirstInvalidFileSize = 0;

                            foreach (var strFilePath in lstImageFilePaths) {
                                arrFileData = System.IO.File.ReadAllBytes(strFilePath);

                                // An oversized file is skipped instead of aborting the pick, and
                                // only the first one's size is kept for the message. For example,
                                // with a limit of 3145728 bytes, a 4718592-byte file is skipped
                                // and reported as 4.5MB against a 3MB limit.
                                if (arrFileData != null && intMaxFileSize > 0 && arrFileData.Length > intMaxFileSize)
                                {
                                    intInvalidAttachmentCount++;
                                    if (intInvalidAttachmentCount == 1)
                                    {
                                        intFirstInvalidFileSize = arrFileData.Length;
                                    }
                                    continue;
                                }
                                
                                // A file whose base name parses as a GUID gets a generic name:
                                // NewPicture.jpg for images, otherwise "NewFile" plus the original
                                // extension, so a GUID-named .pdf becomes NewFile.pdf. Other files
                                // keep their own name and extension.
                                if (Guid.TryParse(Path.GetFileNameWithoutExtension(strFilePath), out var guid))
                                {
                                    strFileName = AttachmentUtilities.IsImageExtension(strFilePath) ? cstrDefaultImageFileName : "NewFile" + Path.GetExtension(strFilePath);
                                }
                                else
                                {
                                    strFileName = Path.GetFileName(strFilePath);
                                }

                                tmpAttachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                                    marrFileData = arrFileData, mstrFileName = strFileName, menmAttachmentMode = AttachmentUtility.AttachmentMode.FilePicker
                                };

                                lstArrAttachmentDataList.Add(tmpAttachmentDataPickedInfo);

                                blnIsAnythingAddedOrUpdated = true;
                                // Set only for accepted files, so if every file was too large
                                // nothing is added and no value change is raised.
                                blnIsAddMode = true;
                            }

                            // A single oversized pick gets an error showing both sizes in MB
                            // (bytes / 1048576, rounded to two places). With several picks, a
                            // warning gives how many were skipped and says the rest were attached.
                            if (intInvalidAttachmentCount > 0) {
                                if (lstImageFilePaths != null && lstImageFilePaths.Count == 1) {
                                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                                                                      String.Format("The maximum file size allowed is {0}MB. Selected file size is {1}MB.",
                                                                      Math.Round(Convert.ToDouble(intMaxFileSize) / 1048576, 2), Math.Round(Convert.ToDouble(intFirstInvalidFileSize) / 1048576, 2)),
                                                                      StatusMessageType.Generic);
                                }
                                else
                                {
                                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning,
                                                                      String.Format("{0} of the attachments you chose exceeded the Max Attachment Size limit. The remaining has been attached successfully.\n" +
                                                                                    "The maximum file size allowed is {1}MB.",
                                                                                    intInvalidAttachmentCount, Math.Round(Convert.ToDouble(intMaxFileSize) / 1048576, 2)),
                                                                      StatusMessageType.Generic);
                                }
                            }
                        }
                        #endregion
                    }
                    else if (this.mlstSingleAttachmentViewList.Count == 1 && this.xxamAttachmentViewStackLayout.Children.Count == 1)
                    {
                        #region edit mode, only one attachment
                        FileData xamFilePickerFileData = null;
                        // Outside add mode with exactly one view, only one file can be picked, and
                        // a null result (cancel) changes nothing.
                        FileResult xfrFileResult = await FilePicker.PickAsync(null);

                        if (xfrFileResult != null)
                        {
                            // Wraps the pick result in FileData. Its stream factory blocks on
                            // OpenReadAsync until the stream is open, and DataArray is read from
                            // it below.
                            xamFilePickerFileData = new FileData(
                                                        xfrFileResult.FullPath,
                                                        xfrFileResult.FileName,
                                                        () => Task.Run<Stream>(async () => await xfrFileResult.OpenReadAsync()).Result,
                                                        null
                                                    );
                        }

                        if (xamFilePickerFileData != null)
                        {
                            arrFileData = xamFilePickerFileData.DataArray;

                            sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                            // Images are size-checked on the picked bytes and then resized using
                            // the app setting; other files are only size-checked. Both checks run
                            // before the existing view is removed, so if one throws, the catch
                            // shows the error and the old attachment stays.
                            if (AttachmentUtilities.IsImageExtension(xamFilePickerFileData.FileName))
                            {
                                //Validate and resize image
                                AttachmentUtilities.ValidateAttachmentFileSize(sqlMobileProSqliteConnectionV10, arrFileData);
                                arrFileData = AttachmentUtilities.ResizeImageWithAppSetting(arrFileData, Path.GetExtension(xamFilePickerFileData.FileName), false, sqlMobileProSqliteConnectionV10);
                                attachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                                    marrFileData = arrFileData, mstrFileName = xamFilePickerFileData.FileName,
                                    menmAttachmentMode = AttachmentUtility.AttachmentMode.FilePicker
                                };
                            }
                            else
                            {
                                AttachmentUtilities.ValidateAttachmentFileSize(sqlMobileProSqliteConnectionV10, arrFileData);
                                // A non-image name without an extension gets ".unknown" appended;
                                // for example "notes" becomes "notes.unknown". This lets a later
                                // thumbnail tap pass the extension check in
                                // OnXxamUploadThumbnailImageButton_Clicked.
                                attachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                                    marrFileData = arrFileData, 
                                    mstrFileName = !String.IsNullOrEmpty(Path.GetExtension(xamFilePickerFileData.FileName)) ? xamFilePickerFileData.FileName :
                                                    xamFilePickerFileData.FileName + ".unknown", 
                                    menmAttachmentMode = AttachmentUtility.AttachmentMode.FilePicker
                                };
                            }

                            lstArrAttachmentDataList.Add(attachmentDataPickedInfo);

                            blnIsAnythingAddedOrUpdated = true;

                            //Remove existing view when the single picked file's edited
                            this.mlstSingleAttachmentViewList.RemoveAt(0);
                            // List and layout are trimmed at the same index to keep them parallel.
                            // The new view is appended below, so it lands at index 0 again.
                            this.xxamAttachmentViewStackLayout.Children.RemoveAt(0);

                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                        }
                        #endregion
                    }

                    if (blnIsAnythingAddedOrUpdated)
                    {
                        foreach (AttachmentDataPickedInfo tmpAttachmentDataPickedInfo in lstArrAttachmentDataList)
                        {
                            // Close buttons appear only on views added in add mode; the image flag
                            // comes from the name's extension.
                            AddSingleAttachmentView(tmpAttachmentDataPickedInfo, AttachmentUtilities.IsImageExtension(tmpAttachmentDataPickedInfo.mstrFileName), blnIsAddMode);
                        }

                        //Set DocumentName value for the first singleattachment 
                        if (Value == null)
                        {
                            // With no value yet, the default image name becomes the new value.
                            // Otherwise the current string with a space appended is passed, so the
                            // new value always differs from Value.
                            FieldValueChanged(Value, cstrDefaultImageFileName);
                        }
                        else
                        {
                            FieldValueChanged(Value, ValueString + " ");
                        }

                        // The original extension is recorded only when the field now holds exactly
                        // one view.
                        if (this.mlstSingleAttachmentViewList.Count == 1)
                        {
                            this.mstrOriginalFileExtension = Path.GetExtension(this.mlstSingleAttachmentViewList[this.mlstSingleAttachmentViewList.Count - 1].mAttachmentDataPickedInfo.mstrFileName);
                        }

                        this.menumAttachmentMode = AttachmentUtility.AttachmentMode.FilePicker;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from picking, reading, resizing or validation ends up in this
                // dialogue; finally still restores the text-changed flag.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while picking file.", ex, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                this.mblnFireTextChangedEvents = true;
            }
        }

        /// <summary>
        /// Takes one picture after the camera permission check, resizes it as JPEG, validates its
        /// size and names it NewPicture.jpg. In add mode it appends a new view with a close button;
        /// with exactly one view outside add mode it updates that view in place. StartUIEvent gates
        /// the whole handler, and EndUIEvent runs in finally only when the gate was passed.
        /// </summary>
        private async void OnXxamCameraButton_Clicked(object sender, EventArgs e)
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            byte[] arrFileData = null;

            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    if (!this.IsReadOnly)
                    {
                        this.mblnFireTextChangedEvents = false;

                        await AttachmentUtilities.CheckAndRequestCameraPermissionAsync();
                        var myStream = await DependencyService.Get<IPicturePicker>(DependencyFetchTarget.GlobalInstance).GetCameraImageStreamAsync();

                        if (myStream != null)
                        {
                            MemoryStream memoryStream = new MemoryStream();
                            myStream.CopyTo(memoryStream);

                            //Compres the image to reduce the size for later validation
                            arrFileData = AttachmentUtilities.ResizeImageWithAppSetting(memoryStream.ToArray(), ".jpeg");

                            //Validate the Max Attachment Size
                            sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                            // Resizing happens before validation, so the limit is checked against
                            // the resized bytes, not the captured ones.
                            AttachmentUtilities.ValidateAttachmentFileSize(sqlMobileProSqliteConnectionV10, arrFileData);
                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                            AttachmentDataPickedInfo attachmentDataPickedInfo;
                            if (ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode == Ralrivel.MobilePro.UI.Pages.MODE.ADD)
                            {
                                attachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                                    marrFileData = arrFileData, mstrFileName = cstrDefaultImageFileName, 
                                    menmAttachmentMode = AttachmentUtility.AttachmentMode.Camera
                                };

                                AddSingleAttachmentView(attachmentDataPickedInfo, true, true);
                            }
                            else if (mlstSingleAttachmentViewList.Count == 1)
                            {
                                // The existing view object is kept and its preview, name,
                                // extension and info are overwritten, so the handlers already
                                // wired to it stay attached.
                                FileUploadSingleAttachmentViewV10 xxamFileUploadSingleAttachmentV10 = mlstSingleAttachmentViewList[0];

                                xxamFileUploadSingleAttachmentV10.ThumbnailImageButton.IsVisible = true;
                                xxamFileUploadSingleAttachmentV10.OpenDocumentButton.IsVisible = false;
                                // The factory creates a new MemoryStream over the bytes on each
                                // call, so the image source can be loaded more than once.
                                xxamFileUploadSingleAttachmentV10.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(arrFileData));
                                // Set while the text-changed flag is off, so the entry update does
                                // not rebuild the view's info.
                                xxamFileUploadSingleAttachmentV10.FileName = System.IO.Path.GetFileNameWithoutExtension(cstrDefaultImageFileName);
                                xxamFileUploadSingleAttachmentV10.FileExtension = Path.GetExtension(cstrDefaultImageFileName);
                                xxamFileUploadSingleAttachmentV10.FileExtensionLabel.IsEnabled = true;

                                attachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                                    marrFileData = arrFileData, mstrFileName = cstrDefaultImageFileName, 
                                    menmAttachmentMode = AttachmentUtility.AttachmentMode.Camera
                                };

                                // The view's info is replaced last; OnValueChanged and
                                // FillDynamicTableFieldWithIndex read the bytes and name from it.
                                xxamFileUploadSingleAttachmentV10.mAttachmentDataPickedInfo = attachmentDataPickedInfo;
                            }

                            //Set DocumentName value
                            if (Value == null)
                            {
                                FieldValueChanged(Value, cstrDefaultImageFileName);
                            }
                            else
                            {
                                FieldValueChanged(Value, ValueString + " ");
                            }
                            // These lines and the value change above also run outside add mode
                            // when the view count is not one, even though no view was changed
                            // then.
                            this.mstrOriginalFileExtension = Path.GetExtension(cstrDefaultImageFileName);
                            this.menumAttachmentMode = AttachmentUtility.AttachmentMode.Camera;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while taking picture.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    this.mblnFireTextChangedEvents = true;
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Handles the gallery button after the photo permission check. In add mode several images
        /// can be chosen; each is read from disk, resized as JPEG and added as a view with a close
        /// button. Outside add mode with exactly one view, one gallery image is resized,
        /// size-checked, named NewPicture.jpg and replaces that view.
        /// </summary>
        private async void OnXxamPhotoGalleryUploadButton_Clicked(object sender, EventArgs e)
        {
            Stream myStream = null;
            MemoryStream memoryStream;
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            List<string> lstImageFilePaths = null;
            List<AttachmentDataPickedInfo> lstArrImagesList = new List<AttachmentDataPickedInfo>();
            bool blnIsAnythingAddedOrUpdated = false;
            bool blnIsAddMode = false;

            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    if (!this.IsReadOnly)
                    {
                        // If the permission request throws, the catch shows the error and finally
                        // still resets the flag and ends the UI event.
                        await AttachmentUtilities.CheckAndRequestPhotoPermissionAsync();

                        this.mblnFireTextChangedEvents = false;

                        if (this.ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode == Ralrivel.MobilePro.UI.Pages.MODE.ADD)
                        {
                            lstImageFilePaths = await AttachmentUtilities.ShowMultiImageSelect();
                            if (lstImageFilePaths != null)
                            {
                                #region
                                byte[] arrFileData;
                                String strFileName;

                                int intMaxFileSize = 0;
                                int intInvalidAttachmentCount = 0;
                                int intFirstInvalidFileSize = 0;

                                foreach (var strFilePath in lstImageFilePaths)
                                {
                                    arrFileData = System.IO.File.ReadAllBytes(strFilePath);

                                    if (arrFileData != null && intMaxFileSize > 0 && arrFileData.Length > intMaxFileSize)
                                    {
                                        intInvalidAttachmentCount++;
                                        if (intInvalidAttachmentCount == 1)
                                        {
                                            intFirstInvalidFileSize = arrFileData.Length;
                                        }
                                        continue;
                                    }
                                    // Unlike the file button, a GUID-named file here always gets
                                    // NewPicture.jpg whatever its extension; other files keep
                                    // their own name.
                                    if (Guid.TryParse(Path.GetFileNameWithoutExtension(strFilePath), out var guid))
                                    {
                                        strFileName = cstrDefaultImageFileName;
                                    }
                                    else
                                    {
                                        strFileName = Path.GetFileName(strFilePath);
                                    }
                                    // Resized after the size check, so only the bytes read from
                                    // disk are compared with the limit.
                                    arrFileData = AttachmentUtilities.ResizeImageWithAppSetting(arrFileData, ".jpeg");

                                    AttachmentDataPickedInfo tmpAttachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                                        marrFileData = arrFileData, mstrFileName = strFileName,
                                        menmAttachmentMode = AttachmentUtility.AttachmentMode.PhotoGallery
                                    };

                                    lstArrImagesList.Add(tmpAttachmentDataPickedInfo);

                                    blnIsAnythingAddedOrUpdated = true;
                                    blnIsAddMode = true;
                                }

                                // Same messages as the file button, except that a single oversized
                                // image is reported as a warning rather than an error.
                                if (intInvalidAttachmentCount > 0) {
                                    if (lstImageFilePaths.Count == 1)
                                    {
                                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning,
                                                                          String.Format("The maximum file size allowed is {0}MB. Selected file size is {1}MB.",
                                                                           Math.Round(Convert.ToDouble(intMaxFileSize) / 1048576, 2), Math.Round(Convert.ToDouble(intFirstInvalidFileSize) / 1048576, 2)),
                                                                           StatusMessageType.Generic);
                                    } else {
                                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning,
                                                                          String.Format("{0} of the attachments you chose exceeded the Max Attachment Size limit. The remaining has been attached successfully.\n" +
                                                                                        "The maximum file size allowed is {1}MB.",
                                                                                        intInvalidAttachmentCount, Math.Round(Convert.ToDouble(intMaxFileSize) / 1048576, 2)),
                                                                          StatusMessageType.Generic);
                                    }
                                }
                                
                                #endregion
                            }
                        }
                        else if (this.mlstSingleAttachmentViewList.Count == 1 && this.xxamAttachmentViewStackLayout.Children.Count == 1)
                        {
                            // Gets one image stream from the platform picker; null (cancelled)
                            // changes nothing.
                            myStream = await DependencyService.Get<IPicturePicker>(DependencyFetchTarget.GlobalInstance).GetPhotoGalleryImageStreamAsync();
                            if (myStream != null)
                            {
                                //We do not use "using" here because we want the System.IO.MemoryStream to reset after being read and reused.
                                memoryStream = new MemoryStream();
                                myStream.CopyTo(memoryStream);

                                byte[] arrFileData;
                                //Compres the image to reduce the size for later validation
                                arrFileData = AttachmentUtilities.ResizeImageWithAppSetting(memoryStream.ToArray(), ".jpeg");

                                //Validate the Max Attachment Size
                                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                                AttachmentUtilities.ValidateAttachmentFileSize(sqlMobileProSqliteConnectionV10, arrFileData);
                                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                                AttachmentDataPickedInfo tmpAttachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                                    marrFileData = arrFileData, mstrFileName = cstrDefaultImageFileName, 
                                    menmAttachmentMode = AttachmentUtility.AttachmentMode.PhotoGallery
                                };

                                // Removed only after resizing and validation have succeeded,
                                // keeping list and layout at the same indices; the new view is
                                // appended and becomes index 0.
                                mlstSingleAttachmentViewList.RemoveAt(0);
                                this.xxamAttachmentViewStackLayout.Children.RemoveAt(0);

                                lstArrImagesList.Add(tmpAttachmentDataPickedInfo);
                                blnIsAnythingAddedOrUpdated = true;
                            }
                        }
                        if (blnIsAnythingAddedOrUpdated)
                        {
                            foreach (AttachmentDataPickedInfo tmpAttachmentDataPickedInfo in lstArrImagesList)
                            {
                                // Every gallery view is created as an image, with close buttons
                                // only in add mode.
                                AddSingleAttachmentView(tmpAttachmentDataPickedInfo, true, blnIsAddMode);
                            }

                            //Set DocumentName value for the first singleattachment 
                            if (Value == null)
                            {
                                FieldValueChanged(Value, cstrDefaultImageFileName);
                            }
                            else
                            {
                                FieldValueChanged(Value, ValueString + " ");
                            }

                            if (this.mlstSingleAttachmentViewList.Count > 0)
                            {
                                // Takes the extension of the last view in the list, which is the
                                // last image added.
                                this.mstrOriginalFileExtension = Path.GetExtension(this.mlstSingleAttachmentViewList[this.mlstSingleAttachmentViewList.Count - 1].mAttachmentDataPickedInfo.mstrFileName);
                            }
                            this.menumAttachmentMode = AttachmentUtility.AttachmentMode.PhotoGallery;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while picking picture.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    this.mblnFireTextChangedEvents = true;
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        #region Single Attachment View
        #region Event Handlers
        /// <summary>
        /// Creates a view for one picked attachment and appends it to the layout and to
        /// mlstSingleAttachmentViewList in the same step. This keeps list item i and layout child i
        /// as the same view, which the handlers and OnValueChanged rely on. A null byte array gives
        /// no preview source, and the name is split for the view; for example "scan.png" becomes
        /// "scan" and ".png".
        /// </summary>
        private void AddSingleAttachmentView(AttachmentDataPickedInfo pfptAttachmentDataPickedInfo, bool pblnIsImage, Boolean pblnShowCloseButton = false)
        {
            FileUploadSingleAttachmentViewV10 xxamFileUploadSingleAttachmentView = new FileUploadSingleAttachmentViewV10(pblnIsImage, pblnShowCloseButton)
            {
                mAttachmentDataPickedInfo = pfptAttachmentDataPickedInfo,
                Source = pfptAttachmentDataPickedInfo.marrFileData == null ? null : ImageSource.FromStream(() => new System.IO.MemoryStream(pfptAttachmentDataPickedInfo.marrFileData)),
                FileName = System.IO.Path.GetFileNameWithoutExtension(pfptAttachmentDataPickedInfo.mstrFileName),
                FileExtension = Path.GetExtension(pfptAttachmentDataPickedInfo.mstrFileName),
            };

            // Close, name-edit and thumbnail events of every view are routed back to this field.
            xxamFileUploadSingleAttachmentView.CloseButtonClicked += OnAttachmentCloseButton_Clicked;
            xxamFileUploadSingleAttachmentView.FileNameEntryTextChanged += OnXxamFileUploadEntry_TextChanged;
            xxamFileUploadSingleAttachmentView.ThumbnailClicked += OnXxamUploadThumbnailImageButton_Clicked;

            this.xxamAttachmentViewStackLayout.Children.Add(xxamFileUploadSingleAttachmentView);
            this.mlstSingleAttachmentViewList.Add(xxamFileUploadSingleAttachmentView);
        }
        /// <summary>
        /// Removes the tapped view from both collections. When none is left, the Document and
        /// DocumentName values are cleared, but the field objects stay assigned, so IsHidden does
        /// not become true from this.
        /// </summary>
        private void OnAttachmentCloseButton_Clicked(object sender, EventArgs e)
        {
            this.xxamAttachmentViewStackLayout.Children.Remove(sender as FileUploadSingleAttachmentViewV10);
            this.mlstSingleAttachmentViewList.Remove(sender as FileUploadSingleAttachmentViewV10);

            if (this.xxamAttachmentViewStackLayout.Children.Count == 0)
            {
                this.msqlDocumentDynamicTableFieldV10.ValueString = null;
                this.msqlDocumentNameDynamicTableFieldV10.ValueString = null;
            }
        }
        /// <summary>
        /// Handles an edit to a view's file-name entry, ignored while read-only or while
        /// mblnFireTextChangedEvents is off. The view's info is replaced by a new object with the
        /// same bytes and mode and a name built from the entry text plus the view's extension; for
        /// example "Invoice" and ".pdf" give "Invoice.pdf". A value change is then raised, as in
        /// the pick handlers.
        /// </summary>
        private void OnXxamFileUploadEntry_TextChanged(FileUploadSingleAttachmentViewV10 pfptFileUploadSingleAttachmentViewV10, object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                // When StartUIEvent returns false the edit is ignored, and EndUIEvent is only
                // called after it returned true.
                if (MobileProApp.Instance.StartUIEvent())
                {
                    try
                    {
                        if (!this.IsReadOnly && this.mblnFireTextChangedEvents)
                        {
                            pfptFileUploadSingleAttachmentViewV10.mAttachmentDataPickedInfo = new AttachmentDataPickedInfo() {
                                                                                                  marrFileData = pfptFileUploadSingleAttachmentViewV10.mAttachmentDataPickedInfo.marrFileData,
                                                                                                  mstrFileName = ((Entry)sender).Text + pfptFileUploadSingleAttachmentViewV10.FileExtension,
                                                                                                  menmAttachmentMode = pfptFileUploadSingleAttachmentViewV10.mAttachmentDataPickedInfo.menmAttachmentMode
                                                                                              };

                            //Set DocumentName value
                            if (Value == null)
                            {
                                FieldValueChanged(Value, cstrDefaultImageFileName);
                            }
                            else
                            {
                                FieldValueChanged(Value, ValueString + " ");
                            }
                        }
                    }
                    finally
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while updating is shown as a dialogue instead of leaving the event
                // handler.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to update attachment file name.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Copies the first view into the dynamic table fields: its bytes as Base64 into Document
        /// (only when it has bytes) and its name into DocumentName. Later views are written only
        /// through FillDynamicTableFieldWithIndex.
        /// </summary>
        public void OnValueChanged()
        {
            //We only need to update the dynamic table field info for the first attachment
            if (this.msqlDocumentDynamicTableFieldV10 != null && this.mlstSingleAttachmentViewList.Count > 0 &&
                this.mlstSingleAttachmentViewList[0].mAttachmentDataPickedInfo.marrFileData != null)
            {
                this.msqlDocumentDynamicTableFieldV10.ValueString = Convert.ToBase64String(this.mlstSingleAttachmentViewList[0].mAttachmentDataPickedInfo.marrFileData);
            }

            if (this.msqlDocumentNameDynamicTableFieldV10 != null && this.mlstSingleAttachmentViewList.Count > 0)
            {
                this.msqlDocumentNameDynamicTableFieldV10.ValueString = this.mlstSingleAttachmentViewList[0].mAttachmentDataPickedInfo.mstrFileName;
            }

            // The field's own value is set to the default image name and marked to be neither
            // saved to SQLite nor synced; the attachment data lives in the Document and
            // DocumentName fields.
            this.DynamicTableFieldV10.Value = FileUploadFormFieldViewV10.cstrDefaultImageFileName;
            this.DynamicTableFieldV10.mblnSaveToSqliteDB = false;
            this.DynamicTableFieldV10.mblnSyncToRalrivel = false;
        }

        /// <summary>
        /// Removes every view from both collections with text-changed handling off. Outside add
        /// mode it then puts the empty placeholder back, so the setters and previewer still find a
        /// view at index 0. Document and MobileProFilePath are reinitialized with empty strings,
        /// the mode returns to None, and the field's value is set to null and committed.
        /// </summary>
        public void ClearFieldValue()
        {
            this.mblnFireTextChangedEvents = false;
            this.mlstSingleAttachmentViewList.Clear();
            this.xxamAttachmentViewStackLayout.Children.Clear();

            if (ActiveSystemFormPageV10.mfptCenterPageConfigV10.Mode != Ralrivel.MobilePro.UI.Pages.MODE.ADD)
            {
                LoadInitialAttachmentUI(false);
            }

            if (this.DocumentDynamicTableFieldV10 != null) { this.DocumentDynamicTableFieldV10.Initialize("", ""); }
            if (this.msqlMobileProFilePathDynamicTableFieldV10 != null) { this.msqlMobileProFilePathDynamicTableFieldV10.Initialize("", ""); }
            this.menumAttachmentMode = AttachmentUtility.AttachmentMode.None;
            this.DynamicTableFieldV10.Value = null;
            this.DynamicTableFieldV10.CommitModifiedValue();
            this.mblnFireTextChangedEvents = true;
        }
        /// <summary>
        /// Linear search by reference. Returns -1 when the view is not in the list, including when
        /// the sender's cast produced null.
        /// </summary>
        private Int32 GetIndexOfSingleAttachmentView(FileUploadSingleAttachmentViewV10 pfptSingleAttachmentView)
        {
            Int32 intAttchmentViewIndex = -1;

            for (Int32 i = 0; i < this.mlstSingleAttachmentViewList.Count; i++)
            {
                if (pfptSingleAttachmentView == this.mlstSingleAttachmentViewList[i])
                {
                    intAttchmentViewIndex = i;
                    break;
                }
            }

            return intAttchmentViewIndex;
        }

        /// <summary>
        /// Opens the tapped attachment. A first view without bytes stands for a stored attachment.
        /// If no local path is known but the record has a DocumentIndex, the file is synced from
        /// the server under a busy indicator; otherwise the viewer page opens with the record's own
        /// MobileProFilePath and DocumentName. A view with bytes is written to a temporary file and
        /// opened through TempDynamicTableRecordV10, and an index of -1 does nothing.
        /// </summary>
        private async void OnXxamUploadThumbnailImageButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (MobileProApp.Instance.StartUIEvent())
                {
                    try
                    {
                        Int32 intAttachmentIndex = GetIndexOfSingleAttachmentView(sender as FileUploadSingleAttachmentViewV10);

                        if (intAttachmentIndex == 0 && this.mlstSingleAttachmentViewList[intAttachmentIndex].mAttachmentDataPickedInfo.marrFileData == null)
                        {
                            // The sync branch needs a blank local path plus the record, its
                            // DocumentIndex key and a non-null index; if any of these is missing,
                            // the viewer page is loaded instead.
                            if (String.IsNullOrWhiteSpace(msqlMobileProFilePathDynamicTableFieldV10.ValueString) && 
                                this.ActiveSystemFormPageV10.DynamicTableFieldRecordV10 != null && this.ActiveSystemFormPageV10.DynamicTableFieldRecordV10.ContainsKey("DocumentIndex") && 
                                this.ActiveSystemFormPageV10.DynamicTableFieldRecordV10["DocumentIndex"].ValueInt != null)
                            {
                                try
                                {
                                    // A sync error gets its own dialogue and does not reach the
                                    // outer catch, and the busy indicator is dequeued in finally
                                    // either way.
                                    await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Syncing attachment");
                                    int? documentIndex = this.ActiveSystemFormPageV10.DynamicTableFieldRecordV10["DocumentIndex"].ValueInt;
                                    AttachmentUtilities.SyncAttachmentFromServer(documentIndex.Value);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred syncing attachment'.", ex, StatusMessageType.Generic);
                                }
                                finally
                                {
                                    await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
                                }
                            }
                            else
                            {
                                #region When attachment is not yet saved to server, route to Attachment UI page to display thumbnail
                                // ReplaceParameters fills [MobileProFilePath] and [DocumentName]
                                // in the command from the page's record; the resulting config goes
                                // to the main detail page over MessagingCenter.
                                CenterPageConfigV10 fptCenterPageConfigV10 = this.ActiveSystemFormPageV10.InitializeCenterPageConfigFromOnClick(
                                    this.ActiveSystemFormPageV10.ReplaceParameters(
                                    "LoadPage(Type:NAVSTACKPAGE,Document:Ralrivel.MobilePro.UI.Pages.AttachmentViewerPage.AttachmentViewerPageV10,ID:[MobileProFilePath],TITLE:[DocumentName])",
                                    this.ActiveSystemFormPageV10.DynamicTableFieldRecordV10));
                                MessagingCenter.Send<Object, CenterPageConfigV10>(this.ActiveSystemFormPageV10,
                                    "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptCenterPageConfigV10);
                                #endregion
                            }
                        }
                        else if (intAttachmentIndex >= 0)
                        {
                            String strFileExtension = Path.GetExtension(this.mlstSingleAttachmentViewList[intAttachmentIndex].mAttachmentDataPickedInfo.mstrFileName);

                            // Opening needs a record with a MobileProFilePath key and an
                            // attachment name that has an extension; otherwise the tap does
                            // nothing.
                            if (this.ActiveSystemFormPageV10.DynamicTableFieldRecordV10 != null &&
                                this.ActiveSystemFormPageV10.DynamicTableFieldRecordV10.ContainsKey("MobileProFilePath") && !String.IsNullOrEmpty(strFileExtension))
                            {
                                // The previous temporary file is deleted first, so repeated taps
                                // do not leave earlier temporary copies behind.
                                if (!String.IsNullOrEmpty(this.TempDynamicTableRecordV10["MobileProFilePath"].ValueString))
                                {
                                    File.Delete(this.TempDynamicTableRecordV10["MobileProFilePath"].ValueString);
                                }
                                String strMobileProFilePath = AttachmentUtilities.CreateTemporaryAttachmentFile(
                                    this.mlstSingleAttachmentViewList[intAttachmentIndex].mAttachmentDataPickedInfo.marrFileData,
                                    strFileExtension);

                                this.TempDynamicTableRecordV10["MobileProFilePath"].ValueString = strMobileProFilePath;
                                // The viewer title comes from the page record's DocumentName, not
                                // from the tapped attachment's own name.
                                this.TempDynamicTableRecordV10["DocumentName"].ValueString = this.ActiveSystemFormPageV10.DynamicTableFieldRecordV10["DocumentName"].ValueString;

                                //Route to Attachment UI page
                                CenterPageConfigV10 fptCenterPageConfigV10 = this.ActiveSystemFormPageV10.InitializeCenterPageConfigFromOnClick(
                                    this.ActiveSystemFormPageV10.ReplaceParameters("LoadPage(Type:NAVSTACKPAGE,Document:Ralrivel.MobilePro.UI.Pages.AttachmentViewerPage.AttachmentViewerPageV10,ID:[MobileProFilePath],TITLE:[DocumentName])", this.TempDynamicTableRecordV10));
                                MessagingCenter.Send<Object, CenterPageConfigV10>(this.ActiveSystemFormPageV10, 
                                    "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptCenterPageConfigV10);
                            }
                        }
                    }
                    finally
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing record field, is shown here instead of
                // leaving the event handler.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to load attachment.", ex, StatusMessageType.Generic);
            }
        }
        #endregion
        #endregion
    }
}
