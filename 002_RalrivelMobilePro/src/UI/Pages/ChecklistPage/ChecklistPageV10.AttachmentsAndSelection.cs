/*
 * Saves the checklist's modified attachment and signature answers into the Attachment table inside
 * a caller-supplied sqlite transaction, handles the close and back buttons, and keeps the
 * overlay's previous/subsequent incomplete-item counters up to date.
 * SaveChecklistAttachmentAndSignatures gathers attachment and signature field views from
 * mdicChecklistItemFieldViewV10s and from the cached modified records of pages in
 * mdicChecklistPageViewV10s. It sends each modified one to ProcessModifiedAttachmentChecklistItem
 * or ProcessModifiedSignatureChecklistItem. Both of those call SaveAttachmentChecklistitemRecord,
 * which writes the file and the Attachment row and links the row to the checklist item through a
 * shared DocumentIndex. The selection handler recounts incomplete items on each tap, and
 * GetUnloadedDirtyChecklistItems builds quoted id lists for a dirty-item query.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application;
using Ralrivel.MobilePro.Data.Application.Attachment;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.System;
using Ralrivel.MobilePro.Data.System.ChecklistItem;
using Ralrivel.MobilePro.Data.System.ChecklistPage;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.BarcodeChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.DateChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.DateTimeChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.TextChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.AttachmentUtility;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AttachmentUtility = Ralrivel.MobilePro.Utilities.AttachmentUtility;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public partial class ChecklistPageV10
    {
        /// <summary>Saves the checklist Attachment and Signatures.</summary>
        /// <param name="psqlMobileProSqliteTransactionV10">
        /// Read-write transaction for sqlite database.
        /// </param>
        /// <param name="plstModifiedAttachmentRecords">
        /// List to be used for storing
        /// modified attachment records.
        /// </param>
        /// <returns>
        /// <c>True</c> if attachment or signatures were saved, <c>False</c> if no
        /// attachment or signatures were modified.
        /// </returns>
        private async Task<bool> SaveChecklistAttachmentAndSignatures(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, List<ChecklistItemFieldViewV10> plstModifiedAttachmentRecords)
        {
            // Holds the item being processed so the catch block can name its step, task and page
            // in the error message; it stays null if the failure happens before the loop reaches
            // any item, which selects the generic message.
            ChecklistItemFieldViewV10 xamCurrentChecklistItemFieldViewV10 = null;
            // Set to true as soon as one item is processed, so the method returns false only when
            // no attachment or signature item was modified.
            bool blnHasModifiedAttachmentOrSignature = false;

            try
            {
                // Gather all attachment and signature items on the page
                List<ChecklistItemFieldViewV10> lstAttachmentAndSignaturesItems = new List<ChecklistItemFieldViewV10>();

                // Step #1: Retrieve all attachment/signature checklist item fields from the loaded page
                foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in this.mdicChecklistItemFieldViewV10s.Values)
                {
                    // Selection is by runtime view type; text, date, barcode and other field views
                    // are ignored here.
                    if (xamChecklistItemFieldViewV10 is AttachmentChecklistItemFieldViewV10 || xamChecklistItemFieldViewV10 is SignatureChecklistItemFieldViewV10)
                    {
                        lstAttachmentAndSignaturesItems.Add(xamChecklistItemFieldViewV10);
                    }
                }

                // Step #2: Retrieve all attachment/signature checklist item fields from pages that are not loaded (but have user input data)
                foreach (ChecklistPageViewV10 xamChecklistPageViewV10 in this.mdicChecklistPageViewV10s.Values)
                {
                    // Pages without cached modified records add nothing; for those that have them,
                    // only the cached attachment and signature views are collected, after all
                    // items from mdicChecklistItemFieldViewV10s.
                    if (xamChecklistPageViewV10.HasCachedModifiedRecords)
                    {
                        foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in xamChecklistPageViewV10.mdicCachedModifiedChecklistItemFieldViewV10s.Values)
                        {
                            if (xamChecklistItemFieldViewV10 is AttachmentChecklistItemFieldViewV10 || xamChecklistItemFieldViewV10 is SignatureChecklistItemFieldViewV10)
                            {
                                lstAttachmentAndSignaturesItems.Add(xamChecklistItemFieldViewV10);
                            }
                        }
                    }
                }

                // Dispatch is by answer format type followed by an 'as' cast, so a view whose
                // format type and runtime type disagree yields null and is skipped without error.
                foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in lstAttachmentAndSignaturesItems)
                {
                    // Updated before any awaited work so that an exception thrown while saving
                    // this item is reported with this item's details.
                    xamCurrentChecklistItemFieldViewV10 = xamChecklistItemFieldViewV10;

                    if (xamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType == ChecklistItemAnswerFormatType.Attachment)
                    {
                        AttachmentChecklistItemFieldViewV10 xamAttachmentChecklistItemFieldViewV10 = xamChecklistItemFieldViewV10 as AttachmentChecklistItemFieldViewV10;
                        // Unmodified attachments are neither written nor added to the caller's
                        // list.
                        if (xamAttachmentChecklistItemFieldViewV10 != null && xamAttachmentChecklistItemFieldViewV10.IsModified)
                        {
                            // The flag and list are only updated after this await finishes, so an
                            // item whose save throws is never reported as saved; the exception
                            // goes straight to the catch block.
                            await ProcessModifiedAttachmentChecklistItem(psqlMobileProSqliteTransactionV10, xamAttachmentChecklistItemFieldViewV10);

                            blnHasModifiedAttachmentOrSignature = true;

                            // The caller's list receives saved items in processing order: items
                            // from mdicChecklistItemFieldViewV10s first, then cached items page by
                            // page.
                            plstModifiedAttachmentRecords.Add((ChecklistItemFieldViewV10)xamAttachmentChecklistItemFieldViewV10);
                        }
                    }
                    else if (xamChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType == ChecklistItemAnswerFormatType.Signature)
                    {
                        SignatureChecklistItemFieldViewV10 xamSignatureChecklistItemFieldViewV10 = xamChecklistItemFieldViewV10 as SignatureChecklistItemFieldViewV10;
                        if (xamSignatureChecklistItemFieldViewV10 != null && xamSignatureChecklistItemFieldViewV10.IsModified)
                        {
                            // Same order of steps as the attachment branch: save first, then flag
                            // and record, so a failing save leaves both untouched.
                            await ProcessModifiedSignatureChecklistItem(psqlMobileProSqliteTransactionV10, xamSignatureChecklistItemFieldViewV10);

                            blnHasModifiedAttachmentOrSignature = true;

                            plstModifiedAttachmentRecords.Add((ChecklistItemFieldViewV10)xamSignatureChecklistItemFieldViewV10);
                        }
                    }
                }

                // Cleared once every item has been processed.
                xamCurrentChecklistItemFieldViewV10 = null;
            }
            catch (Exception envException)
            {
                // Format error message
                string strErrorMessage;

                // With a known item the message reads, for example, "Error occurred while saving
                // Signature checklist item '3 Inspect valve' on page #2 'Exterior'. Please redo or
                // clear this item to continue."
                if (xamCurrentChecklistItemFieldViewV10 != null)
                {
                    strErrorMessage = "Error occurred while saving " + xamCurrentChecklistItemFieldViewV10.menumChecklistItemAnswerFormatType.ToString() + " checklist item '" +
                        xamCurrentChecklistItemFieldViewV10.StepNumber + " " + xamCurrentChecklistItemFieldViewV10.TaskDescription + "' on page #" +
                            $"{xamCurrentChecklistItemFieldViewV10.ParentChecklistPageViewV10.msqlChecklistPageModelV10.mintPageNumber} " +
                            "'" + xamCurrentChecklistItemFieldViewV10.ParentChecklistPageViewV10.msqlChecklistPageModelV10.mstrName + "'. Please redo or clear this item to continue.";
                }
                else
                {
                    // Used when the exception is raised before any item has been taken from the
                    // list.
                    strErrorMessage = "Error occurred while saving checklist Attachment or Signature item.";
                }

                // Every failure, including a MobileProException thrown further down, is rewrapped
                // here with the original kept as the inner exception.
                throw new MobileProException(strErrorMessage, envException, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            return blnHasModifiedAttachmentOrSignature;
        }
        
        /// <summary>Process the modified Attachment.</summary>
        /// <param name="psqlMobileProSqliteTransactionV10">Read-write transaction for sqlite database.</param>
        /// <param name="pxamAttachmentChecklistItemFieldViewV10">Attachment Checklist Item View.</param>
        /// <returns>Task representing the operation.</returns>
        private async Task ProcessModifiedAttachmentChecklistItem(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, AttachmentChecklistItemFieldViewV10 pxamAttachmentChecklistItemFieldViewV10)
        {
            // The name check runs before any file is read or any row is touched, so an invalid
            // name aborts with nothing written; a null DocumentName skips the check.
            if (pxamAttachmentChecklistItemFieldViewV10.DocumentName != null && pxamAttachmentChecklistItemFieldViewV10.DocumentName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                // The message ends with every invalid file-name character appended with no
                // separator; the set comes from System.IO.Path and differs by platform.
                string strInvalidCharacters = "Invalid file name '" + pxamAttachmentChecklistItemFieldViewV10.DocumentName + "' for attachment. File names cannot include any of the following characters ";
                foreach (char enumInvalidFileNameChar in System.IO.Path.GetInvalidFileNameChars())
                {
                    strInvalidCharacters += enumInvalidFileNameChar.ToString();
                }
                // Thrown outside any try block in this method, so it reaches
                // SaveChecklistAttachmentAndSignatures unwrapped and is wrapped there with the
                // item's details.
                throw new MobileProException(strInvalidCharacters, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }

            // A temporary path means new content was captured; the whole file is read and
            // base64-encoded before saving. The gallery flag is true only when the
            // "MobilePro.SaveToPhotoAlbum" setting equals "Yes" (case-insensitive, with "No"
            // passed as the fallback), the mode is Camera and the file type is Image.
            if (pxamAttachmentChecklistItemFieldViewV10.TemporaryAttachmentFilePath != null)
            {
                // --- Capture from a photo or a file

                await SaveAttachmentChecklistitemRecord(psqlMobileProSqliteTransactionV10, pxamAttachmentChecklistItemFieldViewV10.mdicDynamicChecklistItemV10,
                    pxamAttachmentChecklistItemFieldViewV10.DocumentName,
                    Convert.ToBase64String(System.IO.File.ReadAllBytes(pxamAttachmentChecklistItemFieldViewV10.TemporaryAttachmentFilePath)), false,
                    MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.SaveToPhotoAlbum", "No", psqlMobileProSqliteTransactionV10).Equals("Yes", StringComparison.CurrentCultureIgnoreCase)
                    && pxamAttachmentChecklistItemFieldViewV10.AttachmentMode == AttachmentUtility.AttachmentMode.Camera
                    && pxamAttachmentChecklistItemFieldViewV10.AttachmentFileType == FileType.Image);
            }
            // --- Blanked out the attachment field
            else if (pxamAttachmentChecklistItemFieldViewV10.HasValue)
            {
                // No new content but a value still present: a null base64 argument makes
                // SaveAttachmentChecklistitemRecord reload the stored file of the existing record
                // and save it under the current DocumentName. When there is neither a temporary
                // path nor a value, nothing is saved.
                await SaveAttachmentChecklistitemRecord(psqlMobileProSqliteTransactionV10,
                    pxamAttachmentChecklistItemFieldViewV10.mdicDynamicChecklistItemV10,
                    pxamAttachmentChecklistItemFieldViewV10.DocumentName, null, false, false);
            }

            // --- Always clear the temporary base64 attachment value regardless
            pxamAttachmentChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["Value"].ValueString = "";
        }


        /// <summary>Process the modified signature.</summary>
        /// <param name="psqlMobileProSqliteTransactionV10">Read-write transaction for sqlite database.</param>
        /// <param name="pxamSignatureChecklistItemFieldViewV10">Signature Check list item.</param>
        /// <returns>Task representing the operation.</returns>
        private async Task ProcessModifiedSignatureChecklistItem(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10,
            SignatureChecklistItemFieldViewV10 pxamSignatureChecklistItemFieldViewV10)
        {
            // Only the delete branch below uses this store.
            DynamicTableStoreV10 sqlDynamicTableStoreV10 =
                   MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

            // A null result means no new signature is present, which selects the delete branch
            // instead of the save branch.
            string strBase64Image = pxamSignatureChecklistItemFieldViewV10.GetBase64Signature();

            // The file name is SignedName plus ".jpeg", so a signer called "Inspector" is stored
            // as "Inspector.jpeg". Through the default branch of the extension switch in
            // SaveAttachmentChecklistitemRecord, DocumentType becomes "jpeg".
            if (strBase64Image != null)
            {
                // --- Saving a new signature to attachment table
                await this.SaveAttachmentChecklistitemRecord(psqlMobileProSqliteTransactionV10,
                        pxamSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10,
                        pxamSignatureChecklistItemFieldViewV10.SignedName + ".jpeg", strBase64Image, true);
            }
            // --- Delete existing signature from attachment table
            else if (pxamSignatureChecklistItemFieldViewV10.mfptDocumentIndexDynamicTableFieldV10.UnmodifiedValueInt != null)
            {
                // Deletion needs both an original document index and a current index that has been
                // cleared to null; if the index is still set, the existing attachment row is left
                // as it is.
                if (pxamSignatureChecklistItemFieldViewV10.mfptDocumentIndexDynamicTableFieldV10.ValueInt == null)
                {
                    // The row is looked up by the original, unmodified index because the current
                    // one is already null.
                    DynamicTableRecordV10 dicAttachmentDynamicTableRecordV10 =
                        sqlDynamicTableStoreV10.Fetch(psqlMobileProSqliteTransactionV10,
                        "Attachment", pxamSignatureChecklistItemFieldViewV10.mfptDocumentIndexDynamicTableFieldV10.UnmodifiedValueInt);

                    // If no row exists for that index, nothing is deleted and no error is raised.
                    if (dicAttachmentDynamicTableRecordV10 != null)
                    {
                        // The delete is expressed by flagging the record; InsertUpdateDelete then
                        // acts on that flag inside the same transaction.
                        dicAttachmentDynamicTableRecordV10.mblnIsDeleted = true;

                        sqlDynamicTableStoreV10.InsertUpdateDelete(psqlMobileProSqliteTransactionV10, "Attachment",
                            dicAttachmentDynamicTableRecordV10, false);
                    }
                }
            }

            // --- Always clear the temporary base64 signature value
            pxamSignatureChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["Value"].ValueString = "";
        }

        /// <summary>Creates or updates the attachment record linked to a checklist item.</summary>
        /// <param name="psqlMobileProSqliteTransactionV10">Read-write transaction for sqlite database.</param>
        /// <param name="pdicDynamicTableRecordV10">Checklist item record the attachment belongs to.</param>
        /// <param name="pstrDocumentName">Name of the attached document.</param>
        /// <param name="pstrBase64Document">Base64 content of the document, or null to keep the stored file.</param>
        /// <param name="pblnIsSignature">Whether the document is a signature to be turned into a signature report.</param>
        /// <param name="pblnSaveToGallery">Whether the file is also saved to the device gallery.</param>
        /// <returns>Task representing the operation.</returns>
        private async Task SaveAttachmentChecklistitemRecord(MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10, DynamicTableRecordV10 pdicDynamicTableRecordV10,
            string pstrDocumentName, string pstrBase64Document = null, bool pblnIsSignature = false, bool pblnSaveToGallery = false)
        {
            // Starts with empty path and thumbnail, so if neither an update nor a create of the
            // file happens, MobileProFilePath is stored as "" and Thumbnail as "".
            AttachmentFileResult fptAttachmentFileResult = new AttachmentFileResult() { Base64Thumbnail = "", FilePath = "" };
            // Working copy of the content; it is replaced by the signature report image or by the
            // reloaded stored file, while pstrBase64Document keeps the caller's value for the
            // rename test further down.
            string strBase64Document = pstrBase64Document;
            DynamicTableRecordV10 dicAttachmentDynamicTableRecordV10 = null;

            try
            {
                // For signatures, the raw drawing is turned into a report image first, and that
                // image is what gets stored.
                if (pblnIsSignature)
                {
                    // --- Turn the raw signature into a signature report image
                    try
                    {
                        // Null or empty signature data fails here, before any image work is
                        // attempted.
                        if (string.IsNullOrEmpty(pstrBase64Document))
                        {
                            throw new Exception("Signature report cannot be generated with an empty signature.");
                        }

                        // The report size comes from the application's image-resize settings read
                        // within this transaction.
                        AttachmentUtilities.GetImageResizeAppSetting(out int intImageWidth, out int intImageHeight, out double dblImageQuality, psqlMobileProSqliteTransactionV10);

                        // Resolves the platform-specific image helper registered with
                        // Xamarin.Forms DependencyService.
                        IImageHelper xamImageHelper = DependencyService.Get<IImageHelper>();

                        // Caption is the document name without extension, a new line, the short
                        // date, then the time in "hh:mm", which is 12-hour with no AM/PM marker,
                        // so 14:05 shows as "02:05".
                        string strSignatureCaption = System.IO.Path.GetFileNameWithoutExtension(pstrDocumentName) + Environment.NewLine +
                            DateTime.Now.ToString("d") + " " + DateTime.Now.ToString("hh:mm");

                        byte[] bytSignatureReport = xamImageHelper.CreateSignatureReportImage(Convert.FromBase64String(pstrBase64Document),
                            strSignatureCaption, intImageWidth, intImageHeight, 54);

                        // A null image from the helper is treated as a failure, just like an
                        // exception.
                        if (bytSignatureReport == null)
                        {
                            throw new Exception("Failed to generate signature report.");
                        }

                        // From here on the report image, not the raw signature, is the content
                        // written to file and row.
                        strBase64Document = Convert.ToBase64String(bytSignatureReport);
                    }
                    catch (Exception envException)
                    {
                        // Any failure in the signature step, including base64 decoding errors, is
                        // rewrapped under the same message with the cause kept.
                        throw new Exception("Failed to generate signature report.", envException);
                    }
                }

                AttachmentStoreV10 sqlAttachmentStoreV10 = MobileProVersionFactory.CreateVersionedObject<AttachmentStoreV10>();
                DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();

                // Both the current and the original index are read, because the item's index may
                // have been cleared in memory while a row still exists for the original one.
                int? intCurrentDocumentIndex = pdicDynamicTableRecordV10["DocumentIndex"].ValueInt;
                int? intUnmodifiedDocumentIndex = pdicDynamicTableRecordV10["DocumentIndex"].UnmodifiedValueInt;

                // Either index being non-zero selects the update path. For example, current null
                // and unmodified 12 updates row 12; current -3 updates row -3; both null or 0
                // creates a new row.
                if (intCurrentDocumentIndex.GetValueOrDefault() != 0 || intUnmodifiedDocumentIndex.GetValueOrDefault() != 0)
                {
                    // --- Update the existing attachment record
                    try
                    {
                        int? intDocumentIndex;

                        // The current index wins when set; otherwise the original index is used.
                        if (intCurrentDocumentIndex.GetValueOrDefault() != 0)
                        {
                            intDocumentIndex = intCurrentDocumentIndex;
                        }
                        else
                        {
                            intDocumentIndex = intUnmodifiedDocumentIndex;
                            // Restores the original index onto the checklist item so it keeps
                            // pointing at the row being updated.
                            pdicDynamicTableRecordV10["DocumentIndex"].ValueInt = intDocumentIndex;
                        }

                        // May return null when no row exists for the index; that case is handled
                        // after the branch and produces an error.
                        dicAttachmentDynamicTableRecordV10 = sqlAttachmentStoreV10.Fetch(psqlMobileProSqliteTransactionV10, "Attachment", intDocumentIndex);

                        // Rename case: no new content, a name is given and the row exists. The
                        // stored file is read back so it can be rewritten under the new name's
                        // extension.
                        if (pstrBase64Document == null && pstrDocumentName != null && dicAttachmentDynamicTableRecordV10 != null)
                        {
                            // --- Renaming only, reuse the stored file content
                            if (string.IsNullOrWhiteSpace(dicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString))
                            {
                                // A row without a stored file path has no local content to reuse,
                                // so a rename is refused; this exception is itself wrapped by the
                                // catch blocks below.
                                throw new MobileProException("Attachment File Data must be synced before renaming.", StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                            }

                            strBase64Document = AttachmentUtilities.GetBase64EncodedAttachment(
                                MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(dicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString));
                        }

                        // An existing stored file is overwritten in place. Without one, a new file
                        // is created only if there is content; otherwise the empty file result
                        // from the start of the method is kept.
                        if (dicAttachmentDynamicTableRecordV10 != null && !string.IsNullOrWhiteSpace(dicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString))
                        {
                            fptAttachmentFileResult = await AttachmentUtilities.UpdateAttachmentFile(
                                MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(dicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString),
                                strBase64Document, System.IO.Path.GetExtension(pstrDocumentName), pblnSaveToGallery);
                        }
                        else if (!string.IsNullOrWhiteSpace(strBase64Document))
                        {
                            fptAttachmentFileResult = await AttachmentUtilities.CreateAttachmentFile(strBase64Document, System.IO.Path.GetExtension(pstrDocumentName), pblnSaveToGallery);
                        }
                    }
                    catch (Exception envException)
                    {
                        // Failures in the update path are wrapped with this message and then
                        // wrapped again by the outer catch.
                        throw new Exception("Error occured while updating existing attachment record.", envException);
                    }
                }
                else
                {
                    // --- Create a new attachment record
                    try
                    {
                        // The file is written before the row is created, and the row then records
                        // the resulting path.
                        fptAttachmentFileResult = await AttachmentUtilities.CreateAttachmentFile(strBase64Document, System.IO.Path.GetExtension(pstrDocumentName), pblnSaveToGallery);

                        dicAttachmentDynamicTableRecordV10 = sqlAttachmentStoreV10.NewRecord("Attachment", psqlMobileProSqliteTransactionV10);

                        // --- New records get a negative document index below the smallest existing one
                        int? intDocumentIndex = sqlDynamicTableStoreV10.FetchSmallestIntegerPrimaryKey(psqlMobileProSqliteTransactionV10, "Attachment", "DocumentIndex");
                        // New rows get a negative index one below the smallest existing one:
                        // smallest -5 gives -6, smallest -1 gives -2, and a null or non-negative
                        // smallest key gives -1.
                        intDocumentIndex = intDocumentIndex.HasValue && intDocumentIndex.Value <= -1 ? intDocumentIndex.Value - 1 : -1;

                        dicAttachmentDynamicTableRecordV10["DocumentIndex"].ValueInt = intDocumentIndex;
                        // The same index is written to both the attachment row and the checklist
                        // item, which links the two.
                        pdicDynamicTableRecordV10["DocumentIndex"].ValueInt = intDocumentIndex;
                    }
                    catch (Exception envException)
                    {
                        throw new Exception("Error occured while creating new attachment record.", envException);
                    }
                }

                // This is null only when the update path could not fetch the row; every other path
                // reaching here has a record.
                if (dicAttachmentDynamicTableRecordV10 != null)
                {
                    // Only the file name is stored, not its directory; it is turned back into a
                    // full path through GetAttachmentAbsoluteFilePath, as in the rename case.
                    dicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString = System.IO.Path.GetFileName(fptAttachmentFileResult.FilePath);
                    // The base64 content is kept in the row as well as in the file.
                    dicAttachmentDynamicTableRecordV10["Document"].ValueString = strBase64Document;
                    dicAttachmentDynamicTableRecordV10["DocumentName"].ValueString = pstrDocumentName;
                    dicAttachmentDynamicTableRecordV10["LinkType"].ValueString = "ChecklistItem";
                    // LinkType and LinkValue tie the attachment to the checklist item's ID.
                    dicAttachmentDynamicTableRecordV10["LinkValue"].ValueString = pdicDynamicTableRecordV10["ID"].ValueString;

                    // A null thumbnail is stored through Initialize("", null) rather than by
                    // assigning a value.
                    if (fptAttachmentFileResult.Base64Thumbnail != null)
                    {
                        dicAttachmentDynamicTableRecordV10["Thumbnail"].ValueString = fptAttachmentFileResult.Base64Thumbnail;
                    }
                    else
                    {
                        dicAttachmentDynamicTableRecordV10["Thumbnail"].Initialize("", null);
                    }

                    // --- Derive the document type from the file extension
                    string strDocumentExtension = System.IO.Path.GetExtension(pstrDocumentName);
                    // Matching is case-insensitive: "Plan.DOC" gives "doc", ".html", ".mht" and
                    // ".htm" all give "htm", and any other extension is kept without its dot, so
                    // "Photo.PNG" gives "png" and a name without an extension gives "".
                    switch (strDocumentExtension.ToLower())
                    {
                        case ".doc":
                            dicAttachmentDynamicTableRecordV10["DocumentType"].ValueString = "doc";
                            break;
                        case ".ppt":
                            dicAttachmentDynamicTableRecordV10["DocumentType"].ValueString = "ppt";
                            break;
                        case ".html":
                        case ".mht":
                        case ".htm":
                            dicAttachmentDynamicTableRecordV10["DocumentType"].ValueString = "htm";
                            break;
                        default:
                            dicAttachmentDynamicTableRecordV10["DocumentType"].ValueString = strDocumentExtension.ToLower().Replace(".", "");
                            break;
                    }

                    // KBGroup is set only when a user profile exists with non-blank KB access;
                    // otherwise the field keeps whatever the new or fetched record already held.
                    if (MobileProApp.Instance.msqlMProUserProfileModelV10 != null && !string.IsNullOrWhiteSpace(MobileProApp.Instance.msqlMProUserProfileModelV10.mstrKBAccess))
                    {
                        dicAttachmentDynamicTableRecordV10["KBGroup"].ValueString = MobileProApp.Instance.msqlMProUserProfileModelV10.mstrKBAccess;
                    }

                    // The write goes through the caller's transaction, and the early return means
                    // every line after this block deals only with the missing-record case.
                    sqlDynamicTableStoreV10.InsertUpdateDelete(psqlMobileProSqliteTransactionV10, "Attachment", dicAttachmentDynamicTableRecordV10, false);
                    return;
                }

                // A non-zero index means an existing row was expected but not found. For example,
                // index 12 gives "Failed while updating Attachment 12. Original attachment was not
                // found on the device...".
                if (pdicDynamicTableRecordV10["DocumentIndex"].ValueInt.GetValueOrDefault() != 0)
                {
                    throw new MobileProException(string.Format("Failed while updating Attachment {0}. ", pdicDynamicTableRecordV10["DocumentIndex"].ValueInt) +
                        "Original attachment was not found on the device. Ensure you have sufficient KBAccess level to view this attachment.",
                        StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }

                // Any other state with no record ends here.
                throw new Exception("Failed while finding existing attachment record or creating a new attachment record.");
            }
            catch (Exception envException)
            {
                // Every failure in this method, including MobileProException, reaches the caller
                // as a plain Exception with this message and the cause as its inner exception.
                throw new Exception("Failed to save attachment.", envException);
            }
        }


        ///<summary>Respond to the user tapping on the close button.</summary>
        protected void OnXxamFloatingCloseButton_Clicked(object sender, EventArgs e)
        {
            // Alert all relevant views
            MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this);
        }

        /// <summary>
        /// Always returns true, so the platform's own back action never runs; the real handling is
        /// queued on the main thread and happens after this method returns.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // While an overlay is shown with content, back cancels the notes/help editor or the
            // signature editor, whichever is first in the overlay; other overlay content is left
            // alone. With no overlay, back sends the same unload message as the close button.
            Device.BeginInvokeOnMainThread(() =>
            {
                // --- Override real back button actions to force overlay close
                if (this.mblnOverlayShown && this.xxamChecklistOverlayStackLayout.Children.Count > 0)
                {
                    if (this.xxamChecklistOverlayStackLayout.Children[0] is ChecklistPageNotesAndHelpEditorV10)
                    {
                        ((ChecklistPageNotesAndHelpEditorV10)this.xxamChecklistOverlayStackLayout.Children[0]).OnXxamNotesExpandedViewCancelButton_Clicked(null, null);
                    }
                    else if (this.xxamChecklistOverlayStackLayout.Children[0] is ChecklistPageSignatureEditorV10)
                    {
                        ((ChecklistPageSignatureEditorV10)this.xxamChecklistOverlayStackLayout.Children[0]).OnXxamCancelButton_Clicked(null, null);
                    }
                }
                else
                {
                    // Alert all relevant views
                    MessagingCenter.Send<object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE", this);
                }
            });

            // Tells the platform the back press has been handled.
            return true;
        }

        #region Checklist Item Navigation

        /// <summary>
        /// Called when the selection has changed on the checklist page's CollectionView. This occurs
        /// when the user taps on any checklist item label.
        /// </summary>
        /// <param name="pxamSelectedChecklistItemFieldViewV10">Selected checklist item field view.</param>
        /// <param name="psqlMobileProSqliteConnectionV10">sqlite connection.</param>
        public void OnXamChecklistPage_SelectionChanged(ChecklistItemFieldViewV10 pxamSelectedChecklistItemFieldViewV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            // Set to the caller's connection or to one opened here; only a connection opened here
            // is disposed by this method.
            MobileProSqliteConnectionV10 sqlConnection = null;

            try
            {
                // With no loaded items or no selection, nothing is queried and the labels keep
                // their current text.
                if (this.mdicChecklistItemFieldViewV10s.Count > 0 && pxamSelectedChecklistItemFieldViewV10 != null)
                {
                    if (psqlMobileProSqliteConnectionV10 == null)
                    {
                        sqlConnection = MobileProApp.Instance.OpenSqliteConnection();
                    }
                    else
                    {
                        sqlConnection = psqlMobileProSqliteConnectionV10;
                    }

                    // --- Get any item that's incomplete
                    int intIncompleteItems = GetIncompleteItemCount(sqlConnection);

                    // --- Get any required item that's incomplete
                    int intIncompleteRequiredItems = GetIncompleteRequiredItemCount(sqlConnection);

                    // --- Get the index of the previous and next uncompleted items
                    int intPreviousUncompletedItemIndex = intIncompleteItems > 0 ?
                    GetIncompleteItemIndex(sqlConnection, pxamSelectedChecklistItemFieldViewV10.ItemID) : 0;
                    // Position lookups run only when the matching total is positive; otherwise the
                    // previous count is 0.
                    int intPreviousUncompletedRequiredItemIndex = intIncompleteRequiredItems > 0 ?
                        GetRequiredItemIndex(sqlConnection, pxamSelectedChecklistItemFieldViewV10.ItemID) : 0;

                    // A connection opened here is released as soon as the queries finish, before
                    // the labels are updated; the finally block covers the case where a query
                    // throws.
                    if (psqlMobileProSqliteConnectionV10 == null)
                    {
                        MobileProSqliteConnectionV10.Dispose(sqlConnection);
                    }

                    // --- Update the overlay counts
                    this.xxamPreviousCountLabel.Text = "" + intPreviousUncompletedItemIndex;
                    // Previous counts are shown exactly as returned by the position lookups.
                    this.xxamPreviousRequiredCountLabel.Text = "" + intPreviousUncompletedRequiredItemIndex;

                    // --- Must subtract one more from subsequent items count in case the currently
                    // selected item is not completed
                    this.xxamSubsequentCountLabel.Text =
                        intIncompleteItems <= 0 ? "0" :
                            "" + (intIncompleteItems - intPreviousUncompletedItemIndex -
                                    (pxamSelectedChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].ValueInt == 0 && ChecklistItemIsVisible(pxamSelectedChecklistItemFieldViewV10.mdicDynamicChecklistItemV10) == true ?
                                        1 : 0));

                    // Example: 5 incomplete items, 2 of them before the selection, and the
                    // selected item incomplete and visible gives 5 - 2 - 1 = 2 subsequent; if the
                    // selected item were complete it would be 3. The required label applies the
                    // same rule but subtracts the selected item only if it is also marked
                    // IsRequired = 1.
                    this.xxamSubsequentRequiredCountLabel.Text =
                        intIncompleteRequiredItems <= 0 ? "0" :
                            "" + (intIncompleteRequiredItems - intPreviousUncompletedRequiredItemIndex -
                                    (pxamSelectedChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsCompleted"].ValueInt == 0 &&
                                     pxamSelectedChecklistItemFieldViewV10.mdicDynamicChecklistItemV10["IsRequired"].ValueInt == 1 &&
                                     ChecklistItemIsVisible(pxamSelectedChecklistItemFieldViewV10.mdicDynamicChecklistItemV10) == true ?
                                        1 : 0));
                }
            }
            finally
            {
                // Ensures a connection opened here is disposed even when an exception escapes.
                if (psqlMobileProSqliteConnectionV10 == null)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlConnection);
                }
            }
        }
        #endregion

        #region Navigation Helpers

        #region Record Retrieval
        /// <summary>Fetch re Retrieve Checklist Item from DB.</summary>
        /// <param name="psqlMobileProSqliteConnectionV10">Sqlite connection.</param>
        /// <returns>List of checklist datatable record.</returns>
        private List<DynamicTableRecordV10> GetUnloadedDirtyChecklistItems(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // Loaded pages will have actual view items, not cached modified tables. Cached
            // modified tables only exist for unloaded pages
            StringBuilder sbLoadedPageIdsString = new StringBuilder("");
            // Comma-separated list of quoted item ids taken from cached modified records.
            StringBuilder sbCachedItemIdsString = new StringBuilder("");

            // Only assigned inside the try block; any failure there throws, so the return always
            // has a value.
            List<DynamicTableRecordV10> lstDynamicTableRecordV10s;

            // Pages are collected only when mblnItemsLoaded is false; their ids go into
            // sbLoadedPageIdsString as it is named.
            try
            {
                // Loop through all displayed pages
                foreach (ChecklistPageViewV10 xamChecklistPageViewV10 in this.mdicChecklistPageViewV10s.Values)
                {
                    // Only process unloaded pages
                    if (xamChecklistPageViewV10.mblnItemsLoaded == false)
                    {
                        // --- This page was not loaded, so that means it is possibly dirty and its items are stored in
                        //      the 'mdicCachedModifiedChecklistItemFieldViewV10s' variable

                        // --- First things first, collect this unloaded page's id to identify its items later
                        if (sbLoadedPageIdsString.Length > 0)
                        {
                            // A comma is added before every id except the first, so three pages
                            // give 'a','b','c'.
                            sbLoadedPageIdsString.Append(",");
                        }
                        sbLoadedPageIdsString.Append("'");
                        // Single quotes inside an id are doubled, following SQL string-literal
                        // rules, so ab'c becomes 'ab''c'; a null id appends nothing and yields ''.
                        sbLoadedPageIdsString.Append(xamChecklistPageViewV10.msqlChecklistPageModelV10.mstrID?.Replace("'", "''"));
                        sbLoadedPageIdsString.Append("'");

                        // ---  Now check if there is any item data that was cached
                        if (xamChecklistPageViewV10.HasCachedModifiedRecords)
                        {
                            // --- The unloaded page is dirty and has user input data. Now grab all
                            // of the item ids, if they exist
                            foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in xamChecklistPageViewV10.mdicCachedModifiedChecklistItemFieldViewV10s.Values)
                            {
                                // Item ids use the same comma and quoting scheme as the page ids.
                                if (sbCachedItemIdsString.Length > 0)
                                {
                                    sbCachedItemIdsString.Append(",");
                                }
                                sbCachedItemIdsString.Append("'");
                                // ItemID is converted to a string before quoting, so non-string
                                // ids are quoted the same way.
                                sbCachedItemIdsString.Append(Convert.ToString(xamChecklistItemFieldViewV10.ItemID)?.Replace("'", "''"));
                                sbCachedItemIdsString.Append("'");
                            }
                        }
                    }
                }

                // Now fetch dirty checklist items from un-loaded checklist pages
                ChecklistItemStoreV10 sqlChecklistItemStoreV10 = MobileProVersionFactory.CreateVersionedObject<ChecklistItemStoreV10>();
                // Both lists are passed as raw strings; when no page or item qualifies, the
                // matching argument is an empty string.
                lstDynamicTableRecordV10s = sqlChecklistItemStoreV10.FetchDirtyChecklistItems(psqlMobileProSqliteConnectionV10,
                    sbLoadedPageIdsString.ToString(), sbCachedItemIdsString.ToString());
            }
            catch (Exception envException)
            {
                // The inner message is added to the text and the exception is also kept as the
                // inner exception.
                throw new Exception("Failed to load dirty checklist items for upload aggregation. " + envException.Message, envException);
            }

            // Returns whatever records the store found for the collected page and item ids.
            return lstDynamicTableRecordV10s;
        }

        #endregion

        /// <summary>
        /// Moves to the previous uncompleted item.
        /// </summary>
        private async void OnXxamPreviousUncompletedImageButton_Clicked(object sender, EventArgs e)
        {
            await MoveToNextOrPreviousRecord(NavigationType.PreviousUncomplete);
        }

        /// <summary>
        /// Moves to the previous uncompleted required item.
        /// </summary>
        private async void OnXxamPreviousRequiredUncompletedImageButton_Clicked(object sender, EventArgs e)
        {
            await MoveToNextOrPreviousRecord(NavigationType.PreviousUncompleteRequired);
        }

        /// <summary>
        /// Moves to the next uncompleted item.
        /// </summary>
        private async void OnXxamSubsequentUncompletedImageButton_Clicked(object sender, EventArgs e)
        {
            await MoveToNextOrPreviousRecord(NavigationType.NextUncomplete);
        }

        /// <summary>
        /// Moves to the next uncompleted required item; the four button handlers differ only in the
        /// NavigationType passed.
        /// </summary>
        private async void OnXxamSubsequentRequiredUncompletedImageButton_Clicked(object sender, EventArgs e)
        {
            await MoveToNextOrPreviousRecord(NavigationType.NextUncompleteRequired);
        }
    }
}

#endregion
