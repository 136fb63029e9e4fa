/*
 * Lets the user pick several images or files and spreads them over an attachment checklist item
 * and new repeated copies of it, skipping files over a configured size limit and reporting them
 * afterwards. It also unloads a checklist page view's item views and sorts checklist items by
 * template flag and then by dotted step number. CompareStepNumber supplies the step ordering used
 * by the sort.
 */
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using System;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public partial class ChecklistPageV10 : CenterPageV10
    {
        #region Multi Attachments Select UI

        /// <summary>
        /// The first valid file fills the passed-in view. Each later valid file fills a new
        /// repeated item created from the previous one, so the views form a chain from the
        /// original. Oversized files use no view.
        /// </summary>
        public async System.Threading.Tasks.Task DisplayMultiAttachmentSelectUI(UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.AttachmentChecklistItemFieldViewV10 pxamAttachmentChecklistItemFieldViewV10, UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.FileType penumFileType)
        {
            List<string> lstImageFilePaths = null;
            IEnumerable<FileResult> lstResult = null;
            string strFileName = null;
            bool blnIsFirstImage = true;
            UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.AttachmentChecklistItemFieldViewV10 xamRepeatedAttachmentChecklistItemFieldViewV10 = null;
            Byte[] marrFileData;
            int intInvalidAttachmentCount = 0;
            int intMaxFileSize = 0;
            int intFirstInvalidFileSize = 0;

            try
            {
                // Images come back as paths from AttachmentUtilities; other files come from
                // FilePicker and are mapped to their FullPath. If nothing is picked,
                // lstImageFilePaths stays null and no item is touched.
                if (penumFileType == UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.FileType.Image)
                {
                    lstImageFilePaths = await AttachmentUtilities.ShowMultiImageSelect();
                }
                else
                {
                    lstResult = await FilePicker.PickMultipleAsync();
                    if (lstResult != null && lstResult.Count() > 0)
                    {
                        lstImageFilePaths = new List<string>();
                        foreach (FileResult xamFileResult in lstResult)
                        {
                            lstImageFilePaths.Add(xamFileResult.FullPath);
                        }
                    }
                }

                if (lstImageFilePaths != null)
                {
                    // The setting is read as text with a default of "0". Zero or a negative value
                    // turns the limit off, because the check below requires intMaxFileSize > 0. A
                    // non-integer value makes int.Parse throw, which is wrapped at the catch.
                    intMaxFileSize = int.Parse(MobileProApp.Instance.FetchApplicationSettingValue("MobilePro.MaxAttachmentSize", "0", null));
                    foreach (string strImageFilePath in lstImageFilePaths)
                    {
                        // The whole file is read into memory before its size is compared, and the
                        // same bytes are then stored on the view.
                        marrFileData = System.IO.File.ReadAllBytes(strImageFilePath);
                        if (marrFileData != null && intMaxFileSize > 0 && marrFileData.Length > intMaxFileSize)
                        {
                            // Only the size of the first rejected file is kept, because the
                            // single-file message is the only one that shows a file size.
                            intInvalidAttachmentCount++;
                            if (intInvalidAttachmentCount == 1)
                            {
                                intFirstInvalidFileSize = marrFileData.Length;
                            }
                            continue;
                        }

                        // blnIsFirstImage is cleared only by a file that passes the size check. If
                        // the first pick is rejected, the next valid file still goes into the
                        // original view.
                        if (blnIsFirstImage)
                        {
                            xamRepeatedAttachmentChecklistItemFieldViewV10 = pxamAttachmentChecklistItemFieldViewV10;
                            blnIsFirstImage = false;
                        }
                        else
                        {
                            // AddRepeatableChecklistItem's return value is used as the key into
                            // mdicChecklistItemFieldViewV10s, and the result is cast back to the
                            // attachment view type.
                            xamRepeatedAttachmentChecklistItemFieldViewV10 = (UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.AttachmentChecklistItemFieldViewV10)mdicChecklistItemFieldViewV10s[AddRepeatableChecklistItem(xamRepeatedAttachmentChecklistItemFieldViewV10, xamRepeatedAttachmentChecklistItemFieldViewV10.ParentChecklistPageViewV10)];
                        }

                        //For newly captured image, the file name will be a random guid + .jpg. We will then replace the file name with something that the user can relate
                        if (Guid.TryParse(System.IO.Path.GetFileNameWithoutExtension(strImageFilePath), out _))
                            strFileName = penumFileType == UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.FileType.Image ? "NewPicture.jpg" : "NewFile" + System.IO.Path.GetExtension(strImageFilePath);
                        else
                            strFileName = System.IO.Path.GetFileName(strImageFilePath);

                        xamRepeatedAttachmentChecklistItemFieldViewV10.AttachmentDataInfo = new UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.AttachmentDataPickedInfo()
                        {
                            marrFileData = marrFileData,
                            mstrFileName = strFileName,
                            menmAttachmentMode = Utilities.AttachmentUtility.AttachmentMode.FilePicker
                        };

                        // The file type is set again after the data is assigned, from the
                        // extension of the view's DocumentName. A file picked through the
                        // non-image path can therefore still be marked as an image.
                        if (AttachmentUtilities.IsImageExtension(System.IO.Path.GetExtension(xamRepeatedAttachmentChecklistItemFieldViewV10.DocumentName)))
                        {
                            xamRepeatedAttachmentChecklistItemFieldViewV10.AttachmentFileType =
                                UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.FileType.Image;
                        }
                        else
                        {
                            xamRepeatedAttachmentChecklistItemFieldViewV10.AttachmentFileType =
                                UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView.FileType.NonImage;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Views that were filled before the failure keep their data, because nothing here
                // undoes them.
                throw new Exception("Failed when processing multi image select.", exc);
            }

            // Sizes are shown in MB rounded to two places. For example, a limit of 5242880 bytes
            // shows as 5 and a 7340032-byte file as 7. The branch depends on how many paths were
            // picked, not on how many were rejected. One rejected file out of two picks therefore
            // gives the warning with a count.
            if (intInvalidAttachmentCount > 0)
            {
                if (lstImageFilePaths != null && lstImageFilePaths.Count == 1)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, String.Format("The maximum file size allowed is {0}MB. Selected file size is {1}MB.", Math.Round(Convert.ToDouble(intMaxFileSize) / (1024.0 * 1024.0), 2), Math.Round(Convert.ToDouble(intFirstInvalidFileSize) / (1024.0 * 1024.0), 2)), StatusMessageType.Generic);
                }
                else
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, String.Format("{0} of the attachments you chose exceeded the Max Attachment Size limit. The remaining has been attached successfully.\nThe maximum file size allowed is {1}MB.", intInvalidAttachmentCount, Math.Round(Convert.ToDouble(intMaxFileSize) / (1024.0 * 1024.0), 2)), StatusMessageType.Generic);
                }
            }
        }
        #endregion

        /// <summary>
        /// The item views are deleted while the page view itself stays. Any failure becomes a
        /// MobileProException that tells the user to reopen the checklist.
        /// </summary>
        private void UnloadChecklistPageView(UI.Toolkit.Checklist.ChecklistPageView.ChecklistPageViewV10 pxamChecklistPageViewV10)
        {
            try
            {
                // A snapshot is taken so the loop does not depend on any change that clearing or
                // deleting makes to the page's own list.
                List<ChecklistItemFieldViewV10> lstChecklistItemFieldViewV10s = new List<ChecklistItemFieldViewV10>(pxamChecklistPageViewV10.mlstChecklistItemFieldViewV10s);

                pxamChecklistPageViewV10.ClearVisibleItems();

                // Modified items are cached before the deletes, while their views still exist.
                pxamChecklistPageViewV10.CacheModifiedChecklistItems();

                foreach (ChecklistItemFieldViewV10 xamChecklistItemFieldViewV10 in lstChecklistItemFieldViewV10s)
                {
                    DeleteChecklistItem(xamChecklistItemFieldViewV10, true);
                }

                // The page is flagged as having no loaded items once all of its views are deleted.
                pxamChecklistPageViewV10.mblnItemsLoaded = false;
            }
            catch (Exception exc)
            {
                throw new MobileProException("Failed while removing previous checklist page from memory. Close and re-open this checklist to proceed.", exc, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        #region UI

        /// <summary>
        /// The list is sorted in place.
        /// </summary>
        private void SortChecklistItemList(List<ChecklistItemFieldViewV10> plstChecklistItemFieldViewV10s)
        {
            plstChecklistItemFieldViewV10s.Sort(delegate (ChecklistItemFieldViewV10 xamFirstItem, ChecklistItemFieldViewV10 xamSecondItem)
            {
                // bool.CompareTo orders false before true, so items with IsTemplateItem false come
                // first. Step numbers only decide the order within the same template flag.
                int c = xamFirstItem.IsTemplateItem.CompareTo(xamSecondItem.IsTemplateItem);
                if (c == 0)
                {
                    c = CompareStepNumber(xamFirstItem.StepNumber, xamSecondItem.StepNumber);
                }
                return c;
            });
        }

        /// <summary>
        /// Returns 0 only for identical strings; otherwise the result is 1 or -1 and never 0. Each
        /// dot-separated segment must parse as an int, or int.Parse throws.
        /// </summary>
        public int CompareStepNumber(string strStepNumberA, string strStepNumberB)
        {
            int returnIntValue;
            bool blnIsBiggerThanB = true;
            if (strStepNumberA.Equals(strStepNumberB))
            {
                returnIntValue = 0;
            }
            else
            {
                // Segments are compared as numbers, not text. For example, "1.2" against "1.10"
                // compares 1 with 1 and then 2 with 10, so the result is -1.
                string[] marrStepDigitsStepA = strStepNumberA.Split('.');
                string[] marrStepDigitsStepB = strStepNumberB.Split('.');
                for (int i = 0; i < marrStepDigitsStepA.Length; i++)
                {
                    // When B runs out of segments first, the default of true stands. For example,
                    // "1.2.1" against "1.2" matches for two segments, stops at the third, and
                    // returns 1.
                    if (marrStepDigitsStepB.Length <= i)
                    {
                        break; //If the length of stepNumB is shorter than A, it won't be larger.
                    }
                    int firstDigitInA = int.Parse(marrStepDigitsStepA[i]);
                    int firstDigitInB = int.Parse(marrStepDigitsStepB[i]);
                    if (firstDigitInA > firstDigitInB)
                    {
                        blnIsBiggerThanB = true;
                        break;
                    }
                    else if (firstDigitInB > firstDigitInA)
                    {
                        blnIsBiggerThanB = false;
                        break;
                    }
                    else
                    {
                        // When A's last segment has matched and B still has more, A is the shorter
                        // prefix and counts as smaller. For example, "1.2" against "1.2.1" returns
                        // -1.
                        if (i + 1 == marrStepDigitsStepA.Length && i + 1 < marrStepDigitsStepB.Length)
                        {
                            //if A and B have the same starting digits to the Lengthwise of the shorter String
                            //And length of A == characters preceding the . + 1 (last character of the step Number), then B is longer and A smaller
                            blnIsBiggerThanB = false;
                            break;
                        }
                    }
                }

                if (blnIsBiggerThanB)
                {
                    returnIntValue = 1;
                }
                else
                {
                    returnIntValue = -1;
                }
            }

            return returnIntValue;
        }
        #endregion
    }
}
