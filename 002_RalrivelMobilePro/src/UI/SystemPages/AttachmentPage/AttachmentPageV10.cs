/*
 * Drives an attachment form: it picks, names, stores, shares, emails and deletes a document file
 * that sits alongside its database record. Loading binds the page's Document, DocumentName and
 * MobileProFilePath field objects into every file-upload view and, in add mode, fills link and
 * knowledge-base defaults. Saving first makes sure the file name has an extension. It then writes
 * the file through AttachmentUtilities, stores the file's bare name, thumbnail and type in the
 * record, and passes the record to the base save. When several files are picked in add mode, each
 * is inserted as its own row inside one SQLite transaction instead. The record's MobileProFilePath
 * holds only a file name, which sharing, emailing and deleting turn back into an absolute path
 * through the client profile helper.
 */
namespace Ralrivel.MobilePro.UI.SystemPages.AttachmentPage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Ralrivel.MobilePro.Core;
    using Ralrivel.MobilePro.Data;
    using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
    using Ralrivel.MobilePro.Data.DynamicTable;
    using Ralrivel.MobilePro.UI.Pages;
    using Ralrivel.MobilePro.UI.Pages.AttachmentViewerPage;
    using Ralrivel.MobilePro.UI.Pages.CenterPage;
    using Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage;
    using Ralrivel.MobilePro.UI.Pages.NotificationRecipientsPage;
    using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FileUploadFormFieldView;
    using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
    using Ralrivel.MobilePro.Utilities;
    using Ralrivel.MobilePro.Utilities.Email;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using SysUtils = Ralrivel.MobilePro.Utilities.SysUtils;
    using SqliteSchemaUtil = Ralrivel.MobilePro.Data.SqliteSchemaUtil;
    using MobileProSqliteTransaction = Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
    using MobileProSqliteConnection = Ralrivel.MobilePro.Data.MobileProSqliteConnection;
    using AttachmentUtility = Ralrivel.MobilePro.Utilities.AttachmentUtility;

    public class AttachmentPageV10 : SystemFormPage
    {
        /// <summary>
        /// Set once in the constructor. It is true only when the NotificationRecipient table exists
        /// and has at least one row, and it decides whether the "Email Document" menu item is
        /// offered.
        /// </summary>
        private readonly bool mblnEnableCustomEmailFeature;

        public AttachmentPageV10()
        {
            MobileProSqliteConnection.MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            try
            {
                // The connection is opened only for this check and is disposed in the finally
                // block even if a schema query throws.
                sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                SqliteSchemaUtil.SqliteSchemaUtilV10 sqlSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtil.SqliteSchemaUtilV10>();
                this.mblnEnableCustomEmailFeature = sqlSqliteSchemaUtilV10.TableExists(sqlMobileProSqliteConnectionV10, "NotificationRecipient") && !sqlSqliteSchemaUtilV10.TableIsEmpty(sqlMobileProSqliteConnectionV10, "NotificationRecipient");
            }
            finally
            {
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        public override List<ContextMenuItem> GetContextMenuItems()
        {
            // The base items are gathered first, but the base return value is not used. The list
            // returned below is the shared CenterPageV10.mlstContextMenuItems after the two
            // conditional additions.
            base.GetContextMenuItems();

            if (this.mblnEnableCustomEmailFeature)
            {
                AddToContextMenuList(new ContextMenuItem("Email Document"));
            }

            // Share needs a stored file, so it is offered only for records that already exist, not
            // while adding.
            if (this.mfptCenterPageConfigV10.Mode != MODE.ADD)
            {
                AddToContextMenuList(new ContextMenuItem("Share"));
            }

            return CenterPageV10.mlstContextMenuItems;
        }

        /// <summary>
        /// Makes sure DocumentName ends in a file extension and holds no invalid file-name
        /// characters, either changing the field value in place or throwing. The extension comes
        /// from the first file-upload view's original extension, or else from the field's
        /// unmodified value; for example, the name "Site photo" with unmodified value "old.jpg"
        /// becomes "Site photo.jpg". Any failure in that part, including the no-extension
        /// exception, is rethrown wrapped as "Failed to calculate document extension for file."
        /// with the original as the inner exception.
        /// </summary>
        private void CalculateDocumentName()
        {
            FormFieldViewV10 xamDocumentName = GetFormFieldView("DocumentName");
            FileUploadFormFieldViewV10 xamFileUploadFormFieldView = null;

            try
            {
                // Path.HasExtension is false for a trailing dot, so "report." also enters here,
                // and TrimEnd below drops that dot before an extension is appended.
                if (!Path.HasExtension(xamDocumentName.ValueString))
                {
                    // Only the first file-upload view on the form is consulted.
                    foreach (FormFieldViewV10 xamFormFieldView in this.mdicFormFieldViewV10s.Values)
                    {
                        if (xamFormFieldView is FileUploadFormFieldViewV10)
                        {
                            xamFileUploadFormFieldView = (FileUploadFormFieldViewV10)xamFormFieldView;
                            break;
                        }
                    }

                    // If there is no upload view, or neither source yields an extension, the
                    // no-extension exception below is thrown.
                    if (xamFileUploadFormFieldView != null && !string.IsNullOrWhiteSpace(xamFileUploadFormFieldView.mstrOriginalFileExtension))
                    {
                        xamDocumentName.ValueString = xamDocumentName.ValueString.TrimEnd('.') + xamFileUploadFormFieldView.mstrOriginalFileExtension;
                    }
                    else if (xamFileUploadFormFieldView != null && !string.IsNullOrWhiteSpace(xamDocumentName.UnmodifiedValueString) && Path.HasExtension(xamDocumentName.UnmodifiedValueString))
                    {
                        xamDocumentName.ValueString = xamDocumentName.ValueString.TrimEnd('.') + Path.GetExtension(xamDocumentName.UnmodifiedValueString);
                    }
                    else
                    {
                        throw new MobileProException("No Extension found for document name " + xamDocumentName.ValueString, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                    }
                }
            }
            catch (Exception e)
            {
                throw new MobileProException("Failed to calculate document extension for file.", e, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            // This check runs outside the try, so its message reaches the user unwrapped. For
            // "a/b.txt" the message lists "/", because each invalid character found in the name is
            // appended once, in the order the platform returns them.
            if (xamDocumentName.ValueString.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                string strError = "Invalid file name '" + xamDocumentName.ValueString + "' for attachment. File names cannot include ";

                foreach (char chrInvalid in Path.GetInvalidFileNameChars())
                {
                    if (xamDocumentName.ValueString.Contains(chrInvalid))
                    {
                        strError += chrInvalid;
                    }
                }

                strError += " characters.";

                throw new MobileProException(strError, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Share and Email Document are handled entirely here and never reach the base handler;
        /// every other action goes to the base.
        /// </summary>
        public override async Task ContextMenuSelected(string pstrAction)
        {
            if (pstrAction.Equals("Share"))
            {
                await ShareDocument();
            }
            else if (pstrAction.Equals("Email Document"))
            {
                await EmailDocument();
            }
            else
            {
                switch (pstrAction)
                {
                    // Leaving or reverting the form discards any files chosen in the upload views
                    // before the base handles the action.
                    case "Cancel Changes":
                    case "Close Form":
                    case "Revert Offline Changes":
                        this.ClearFilePickerFields();
                        break;
                }

                await base.ContextMenuSelected(pstrAction);
            }
        }

        /// <summary>
        /// The base removes the record first. The stored file is then deleted using the absolute
        /// path built from the record's bare file name, and only when the record has a
        /// MobileProFilePath field.
        /// </summary>
        protected override void DeleteRecord()
        {
            base.DeleteRecord();

            if (DynamicTableFieldRecordV10.ContainsKey("MobileProFilePath"))
            {
                AttachmentUtilities.DeleteAttachmentFile(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(DynamicTableFieldRecordV10["MobileProFilePath"].ValueString));
            }
        }

        /// <summary>
        /// Opens the share prompt with the document name and the file's absolute path. Errors are
        /// shown in a dialog naming the document, or an empty name if the record has no
        /// DocumentName field, instead of propagating.
        /// </summary>
        private async Task ShareDocument()
        {
            try
            {
                if (DynamicTableFieldRecordV10.ContainsKey("MobileProFilePath"))
                {
                    await AttachmentViewerPageV10.OpenSharePrompt(DynamicTableFieldRecordV10["DocumentName"].ValueString, MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(DynamicTableFieldRecordV10["MobileProFilePath"].ValueString));
                }
            }
            catch (Exception e)
            {
                string strFileName = DynamicTableFieldRecordV10.ContainsKey("DocumentName") ? DynamicTableFieldRecordV10["DocumentName"].ValueString : string.Empty;
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to share attachment " + strFileName + ".", e, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Rebinds the attachment fields after the base load. When a transaction is passed in, it
        /// serves as the connection and is left open; a connection this method opens itself is
        /// disposed both right after the fetch and in the finally block.
        /// </summary>
        public override async Task LoadPageData(CenterPageConfigV10 pfptCenterPageConfigV10, string pstrSqliteDBTableName = "*", bool pblnLoadDataImmediately = true, bool pblnLoadDataIntoModifiedFormFields = true, MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            MobileProSqliteConnection.MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            try
            {
                await base.LoadPageData(pfptCenterPageConfigV10, pstrSqliteDBTableName, pblnLoadDataImmediately, pblnLoadDataIntoModifiedFormFields, psqlMobileProSqliteTransactionV10);

                DynamicTableRecordV10 xamAttachment;

                // These four field views are used below without null checks, so the form must
                // define them.
                FormFieldViewV10 xamAttachmentThumbnail = GetFormFieldView("Thumbnail");

                FormFieldViewV10 xamAttachmentMobileProFilePath = GetFormFieldView("MobileProFilePath");
                FormFieldViewV10 xamAttachmentDocumentName = GetFormFieldView("DocumentName");
                FormFieldViewV10 xamAttachmentDocument = GetFormFieldView("Document");

                if (xamAttachmentThumbnail.DynamicTableFieldV10 != null)
                {
                    // The thumbnail field is kept out of the base SQLite save;
                    // UpdateFilePickerFields writes Thumbnail into the record directly.
                    xamAttachmentThumbnail.DynamicTableFieldV10.mblnSaveToSqliteDB = false;
                }

                List<FormFieldViewV10> lstAttachmentFormFieldViewV10s = this.mdicFormFieldViewV10s.Values.Where(fptFileUploadFormFieldView => fptFileUploadFormFieldView is FileUploadFormFieldViewV10).ToList();

                // For an existing record the Attachment row is read again by DocumentIndex,
                // because its file path may have changed in the background since the form's data
                // was loaded.
                if (this.mfptCenterPageConfigV10.Mode != MODE.ADD)
                {
                    DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                    sqlMobileProSqliteConnectionV10 = psqlMobileProSqliteTransactionV10 ?? MobileProApp.Instance.OpenSqliteConnection();

                    xamAttachment = sqlDynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV10, "Attachment", DynamicTableFieldRecordV10["DocumentIndex"].ValueInt);

                    if (psqlMobileProSqliteTransactionV10 == null)
                    {
                        MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    }

                    // A null fetch result leaves the form as it is; otherwise both the record
                    // field and the view's binding are replaced with the fetched field.
                    if (xamAttachment != null && xamAttachment["MobileProFilePath"].ValueString != xamAttachmentMobileProFilePath.ValueString)
                    {
                        //if there was an update to the mobile file path in the background, do an update to the attachment form
                        this.DynamicTableFieldRecordV10["MobileProFilePath"] = xamAttachment["MobileProFilePath"];
                        xamAttachmentMobileProFilePath.DynamicTableFieldV10 = this.DynamicTableFieldRecordV10["MobileProFilePath"];
                    }
                }

                // Each upload view gets references to the page's DocumentName, Document and
                // MobileProFilePath field objects, so the views and the page work on the same
                // three fields.
                foreach (FormFieldViewV10 xamFormFieldView in lstAttachmentFormFieldViewV10s)
                {
                    FileUploadFormFieldViewV10 xamFileUploadFormFieldViewV10 = xamFormFieldView as FileUploadFormFieldViewV10;

                    xamFileUploadFormFieldViewV10.DocumentNameDynamicTableFieldV10 = xamAttachmentDocumentName.DynamicTableFieldV10;
                    xamFileUploadFormFieldViewV10.DocumentDynamicTableFieldV10 = xamAttachmentDocument.DynamicTableFieldV10;
                    xamFileUploadFormFieldViewV10.MobileProFilePathDynamicTableFieldV10 = xamAttachmentMobileProFilePath.DynamicTableFieldV10;
                }

                // These defaults apply only to new attachments.
                if (this.mfptCenterPageConfigV10.Mode == MODE.ADD)
                {
                    this.LoadAttachmentLinkTypeAndValue();
                    this.LoadDefaultKBGroup();
                }
            }
            finally
            {
                if (psqlMobileProSqliteTransactionV10 == null)
                {
                    MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                }
            }
        }

        /// <summary>
        /// Fills KBGroup from the user profile's KB access only when a profile exists, its value is
        /// not blank and the field is still empty, so a value already on the form is kept.
        /// </summary>
        private void LoadDefaultKBGroup()
        {
            FormFieldViewV10 xamKBGroup = GetFormFieldView("KBGroup");

            if (MobileProApp.Instance.msqlMProUserProfileModelV10 != null && !string.IsNullOrWhiteSpace(MobileProApp.Instance.msqlMProUserProfileModelV10.mstrKBAccess) && string.IsNullOrWhiteSpace(xamKBGroup.ValueString))
            {
                xamKBGroup.ValueString = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrKBAccess;
            }
        }

        /// <summary>
        /// The link type is the parent form's schema entity with spaces removed, so "Work Order"
        /// becomes "WorkOrder"; the link value comes from the page config. Each step is skipped
        /// when its source is missing, and any exception is rewrapped with a generic link message.
        /// </summary>
        private void LoadAttachmentLinkTypeAndValue()
        {
            try
            {
                SystemFormPage xamSystemFormPage;

                FormFieldViewV10 xamLinkType = GetFormFieldView("LinkType");
                FormFieldViewV10 xamLinkValue = GetFormFieldView("LinkValue");

                if (this.mxamParentCenterPageV10 != null && this.mxamParentCenterPageV10 is SystemFormPage)
                {
                    xamSystemFormPage = this.mxamParentCenterPageV10 as SystemFormPage;
                    xamLinkType.ValueString = xamSystemFormPage.GetMobileDBSchemaEntity().Replace(" ", "");
                }

                if (this.mfptCenterPageConfigV10 != null && this.mfptCenterPageConfigV10.LinkValue != null)
                {
                    xamLinkValue.ValueString = this.mfptCenterPageConfigV10.LinkValue;
                }
            }
            catch (Exception e)
            {
                throw new MobileProException("Failed to calculate Link Type or Link Value.", e, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        /// <summary>
        /// Resets every file-upload view. It runs after a single-file save and when the form is
        /// cancelled, closed or reverted.
        /// </summary>
        private void ClearFilePickerFields()
        {
            foreach (FormFieldViewV10 xamFormFieldView in this.mdicFormFieldViewV10s.Values)
            {
                if (xamFormFieldView is FileUploadFormFieldViewV10)
                {
                    ((FileUploadFormFieldViewV10)xamFormFieldView).ClearFieldValue();
                }
            }
        }

        /// <summary>
        /// Writes the Document field's content to a file and stores the result in the record as
        /// Thumbnail, MobileProFilePath and DocumentType. The optional transaction is used only to
        /// read the photo album setting.
        /// </summary>
        private async Task UpdateFilePickerFields(MobileProSqliteTransaction.MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null)
        {
            // The setting defaults to "No"; "Yes" in any letter case turns it on.
            bool blnSaveToPhotoAlbum = MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.SaveToPhotoAlbum", "No", psqlMobileProSqliteTransactionV10).Equals("Yes", StringComparison.CurrentCultureIgnoreCase);

            // True if any upload view on the form is in Camera mode. Files go to the photo album
            // only when this and the setting are both true.
            bool blnIsCameraAttachment = this.mdicFormFieldViewV10s.Values.Where(fptFilePickerFieldViewV10 => fptFilePickerFieldViewV10 is FileUploadFormFieldViewV10 && ((FileUploadFormFieldViewV10)fptFilePickerFieldViewV10).menumAttachmentMode == AttachmentUtility.AttachmentMode.Camera).Count() > 0;

            AttachmentUtility.AttachmentFileResult sqlAttachmentMetadata;
            FileUploadFormFieldViewV10 xamFileUploadFormFieldViewV10 = null;

            if (this.mfptCenterPageConfigV10.Mode == MODE.ADD)
            {
                // A new record gets a new file with the extension taken from DocumentName, while
                // an existing record overwrites the file at its current absolute path.
                sqlAttachmentMetadata = await AttachmentUtilities.CreateAttachmentFile(DynamicTableFieldRecordV10["Document"].ValueString, Path.GetExtension(DynamicTableFieldRecordV10["DocumentName"].ValueString), blnSaveToPhotoAlbum && blnIsCameraAttachment);

                //Look for any existing attachments of the same form that were stored in the temp directory. If they are found, delete them.
                xamFileUploadFormFieldViewV10 = this.mdicFormFieldViewV10s.Values.Where(fptFilePickerFieldViewV10 => fptFilePickerFieldViewV10 is FileUploadFormFieldViewV10).FirstOrDefault() as FileUploadFormFieldViewV10;

                // Only the first upload view's temp record is checked for a leftover file.
                if (xamFileUploadFormFieldViewV10 != null && !string.IsNullOrEmpty(xamFileUploadFormFieldViewV10.TempDynamicTableRecordV10["MobileProFilePath"].ValueString))
                {
                    File.Delete(xamFileUploadFormFieldViewV10.TempDynamicTableRecordV10["MobileProFilePath"].ValueString);
                }
            }
            else
            {
                sqlAttachmentMetadata = await AttachmentUtilities.UpdateAttachmentFile(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(DynamicTableFieldRecordV10["MobileProFilePath"].ValueString), DynamicTableFieldRecordV10["Document"].ValueString, Path.GetExtension(DynamicTableFieldRecordV10["DocumentName"].ValueString), blnSaveToPhotoAlbum && blnIsCameraAttachment);
            }

            // A missing thumbnail is stored as an empty string, so an earlier thumbnail is not
            // kept.
            if (sqlAttachmentMetadata.Base64Thumbnail != null)
            {
                this.DynamicTableFieldRecordV10["Thumbnail"].ValueString = sqlAttachmentMetadata.Base64Thumbnail;
            }
            else
            {
                this.DynamicTableFieldRecordV10["Thumbnail"].ValueString = "";
            }

            // Only the file name is kept: a result path ending in "/Attachments/abc.jpg" stores
            // "abc.jpg", and callers rebuild the full path with GetAttachmentAbsoluteFilePath.
            this.DynamicTableFieldRecordV10["MobileProFilePath"].ValueString = Path.GetFileName(sqlAttachmentMetadata.FilePath);

            string strExtenstion = Path.GetExtension(DynamicTableFieldRecordV10["DocumentName"].ValueString);

            // Maps extension to type: ".DOC" gives "doc", and ".html" or ".mht" give "htm". Any
            // other extension is lowercased and loses its dot, so ".docx" gives "docx", and a name
            // with no extension gives an empty type.
            switch (strExtenstion.ToLower())
            {
                case ".doc":
                    this.DynamicTableFieldRecordV10["DocumentType"].ValueString = "doc";
                    break;
                case ".ppt":
                    this.DynamicTableFieldRecordV10["DocumentType"].ValueString = "ppt";
                    break;
                case ".mht":
                case ".htm":
                case ".html":
                    this.DynamicTableFieldRecordV10["DocumentType"].ValueString = "htm";
                    break;
                default:
                    this.DynamicTableFieldRecordV10["DocumentType"].ValueString = strExtenstion.ToLower().Replace(".", "");
                    break;
            }
        }

        /// <summary>
        /// The save logic runs once for each file-upload view on the form. In add mode with more
        /// than one picked file, it inserts one row per file in a single transaction. Otherwise it
        /// validates, writes a single file and sends the record through the base save.
        /// </summary>
        protected override async Task SavePageData()
        {
            MobileProSqliteTransaction.MobileProSqliteTransactionV10 sqlMobileProSqliteTransactionV10 = null;
            MobileProSqliteConnection.MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

            foreach (FormFieldViewV10 xamFormFieldView in this.mdicFormFieldViewV10s.Values)
            {
                if (xamFormFieldView is FileUploadFormFieldViewV10)
                {
                    FileUploadFormFieldViewV10 xamFileUploadFormFieldViewV10 = (FileUploadFormFieldViewV10)xamFormFieldView;

                    if (this.mfptCenterPageConfigV10.Mode == MODE.ADD && xamFileUploadFormFieldViewV10.mlstSingleAttachmentViewList.Count > 1)
                    {
                        try
                        {
                            DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                            // Set once before the loop, so every row inserted in this batch
                            // carries the same ModifyDate.
                            this.DynamicTableFieldRecordV10["ModifyDate"].ValueDateTime = SysUtils.SysUtilsV10.DateTimeNowHoursMinutesSecondsMilliseconds;

                            sqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                            // The same record object is refilled for each index, and a row is
                            // written only when FillDynamicTableFieldWithIndex returns true, so
                            // three picked files yield at most three rows.
                            for (int intIndex = 0; intIndex < xamFileUploadFormFieldViewV10.mlstSingleAttachmentViewList.Count; intIndex++)
                            {
                                //for add mode with multiple attachemnts there are multiple unique fields that must be filled in each iteration. call FillDynamicTableFieldWithIndex for the multi attach field.
                                if (xamFileUploadFormFieldViewV10.FillDynamicTableFieldWithIndex(intIndex, this.DynamicTableFieldRecordV10))
                                {
                                    // Each file is created before its row is inserted, so the row
                                    // holds that file's name, thumbnail and type.
                                    await UpdateFilePickerFields(sqlMobileProSqliteTransactionV10);

                                    sqlDynamicTableStoreV10.InsertUpdateDelete(sqlMobileProSqliteTransactionV10, this.msqlFormModelV10.mstrUpdateTable, this.DynamicTableFieldRecordV10, false);
                                }
                            }

                            // After the commit, the page is unloaded without a change check and a
                            // data update event is sent for this entity and record ID.
                            sqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                            MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                            MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent(this.msqlFormModelV10.mstrEntity, this.RecordID));

                            sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                            // A server sync is requested only when the stored
                            // StartServerSyncOnSave value equals "yes", ignoring letter case.
                            string strStartServerSyncOnSave = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>().FetchStartServerSyncOnSave(sqlMobileProSqliteConnectionV10);
                            if (string.Equals(strStartServerSyncOnSave, "yes", StringComparison.OrdinalIgnoreCase))
                            {
                                MessagingCenter.Send<object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateBackgroundSync);
                            }
                            MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(sqlMobileProSqliteTransactionV10);
                            MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                        }
                    }
                    else
                    {
                        // DocumentName is validated only when there is document content to save.
                        if (!string.IsNullOrWhiteSpace(this.DynamicTableFieldRecordV10["Document"].ValueString))
                        {
                            //Taking some liberties in assuming the document name should have a file extension at this point, but this will accommodate edge cases where no suitable extension can be derived initially (for example image drawn from disk on Android)
                            this.CalculateDocumentName();
                        }

                        if (!string.IsNullOrWhiteSpace(this.DynamicTableFieldRecordV10["Document"].ValueString) && !string.IsNullOrWhiteSpace(this.DynamicTableFieldRecordV10["DocumentName"].ValueString))
                        {
                            // The file must be written first so that the base save stores the new
                            // path, thumbnail and type.
                            await UpdateFilePickerFields();

                            await base.SavePageData();

                            this.ClearFilePickerFields();
                        }
                        else if (!string.IsNullOrWhiteSpace(this.DynamicTableFieldRecordV10["Document"].ValueString) && !string.IsNullOrWhiteSpace(this.DynamicTableFieldRecordV10["DocumentName"].ValueString) || this.mfptCenterPageConfigV10.Mode == MODE.ADD)
                        {
                            if (string.IsNullOrWhiteSpace(this.DynamicTableFieldRecordV10["Document"].ValueString))
                            {
                                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Please add an attachment before saving.", StatusMessageType.DataEntryValidation);
                            }
                            else
                            {
                                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Please specify a file name before saving.", StatusMessageType.DataEntryValidation);
                            }
                        }
                        else
                        {
                            await base.SavePageData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the recipient picker, passing this page to it. Failures are shown in a dialog
        /// rather than thrown.
        /// </summary>
        private async Task EmailDocument()
        {
            try
            {
                NotificationRecipientsPage sqlNotificationRecipientsPage = new NotificationRecipientsPage(this);

                await sqlNotificationRecipientsPage.mxamNotificationRecipientsPageV10.Initialize(sqlNotificationRecipientsPage);

                await Navigation.PushAsync(sqlNotificationRecipientsPage);
            }
            catch (Exception e)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error initializing NotificationRecipients Page.", e, StatusMessageType.Sqlite);
            }
        }

        /// <summary>
        /// Pops only when the top of the navigation stack is the recipient page, so any other page
        /// on top is left in place.
        /// </summary>
        public async Task NotificationRecipientsCancelled()
        {
            if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1] is NotificationRecipientsPage)
            {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Returns to this page, then composes an email to the chosen addresses through EmailV10.
        /// The stored file is attached when the record has a MobileProFilePath field.
        /// </summary>
        public async Task NotificationRecipientsPicked(List<string> plstEmailAddresses)
        {
            if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 1] is NotificationRecipientsPage)
            {
                await Navigation.PopAsync();
            }

            EmailMessage xamEmailMessage = new EmailMessage();
            EmailV10 sqlEmail = MobileProVersionFactory.CreateVersionedObject<EmailV10>();

            xamEmailMessage.To = plstEmailAddresses;

            if (DynamicTableFieldRecordV10.ContainsKey("MobileProFilePath"))
            {
                string strAttachmentPath = MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(DynamicTableFieldRecordV10["MobileProFilePath"].ValueString);
                xamEmailMessage.Attachments.Add(new EmailAttachment(strAttachmentPath));
            }

            await sqlEmail.ComposeEmailAsync(xamEmailMessage);
        }
    }
}
