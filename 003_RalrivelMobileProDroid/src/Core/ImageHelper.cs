/*
 * Decodes image bytes into Android bitmaps, scales them to fit a box while keeping the aspect
 * ratio, and re-encodes them as JPEG or PNG. It also builds a signature image with red caption
 * lines below it, and writes bitmaps into the device media store. ResizeImage and
 * CreateSignatureReportImage use the same fit-inside calculation: the first fits against the whole
 * box, the second against the box minus the text block. SaveImageToGallery decodes the bytes on a
 * worker thread and passes the bitmap to InsertImage, which creates the media row and streams the
 * JPEG into it. Each method recycles the bitmaps it holds in a finally block, so native pixel
 * memory is freed even when decoding or drawing throws.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Android.Graphics;
using Android.Content;
using Android.Provider;

using Ralrivel.MobilePro.Core;

using Plugin.CurrentActivity;

namespace Ralrivel.MobilePro.Droid.Core
{
    public class ImageHelper : IImageHelper
	{
        /// <summary>
        /// Scales the image to fit within pintWidth x pintHeight without changing its proportions,
        /// then compresses it. pdblQuality is a fraction that is multiplied by 100 to get Android's
        /// 0–100 quality, so 0.8 becomes 80. Any extension other than .png is encoded as JPEG. If
        /// the data cannot be decoded, andOriginalBitmap is null and reading its size throws.
        /// </summary>
        public byte[] ResizeImage (byte[] parrImageData, int pintWidth, int pintHeight, double pdblQuality, string pstrImageExtension = ".jpeg")
        {
            byte[] arrReturn = null;

            BitmapFactory.Options andBitmapFactoryOptions;
            Bitmap andOriginalBitmap = null;
            Bitmap andResizedBitmap = null;

            try
            {
                andBitmapFactoryOptions = new BitmapFactory.Options ();
                andOriginalBitmap =
                    BitmapFactory.DecodeByteArray (parrImageData, 0, parrImageData.Length, andBitmapFactoryOptions);

                float fltWidthRatio = 0;
                float fltHeightRatio = 0;
                float fltRatioMultiplier = 0;
                int intHeight = andOriginalBitmap.Height;
                int intWidth = andOriginalBitmap.Width;

                // Example for a 3000x4000 portrait into 800x1000: the height is first set to 1000
                // and the multiplier is 4, giving width 750; that is within 800, so the result is
                // 750x1000.
                if (intHeight > intWidth)
                {
                    fltHeightRatio = pintHeight;
                    fltRatioMultiplier = (float)intHeight / pintHeight;
                    fltWidthRatio = intWidth / fltRatioMultiplier;

                    // If the height-first fit is still too wide, both sides shrink by the
                    // overshoot so the width lands exactly on pintWidth.
                    if (fltWidthRatio > pintWidth)
                    {
                        fltRatioMultiplier = fltWidthRatio / pintWidth;
                        fltWidthRatio = pintWidth;
                        fltHeightRatio = fltHeightRatio / fltRatioMultiplier;
                    }
                }
                else
                {
                    // Landscape and square images fit the width first. For example, 1000x900 into
                    // 800x600 gives width 800 with multiplier 1.25 and height 720. That exceeds
                    // 600, so a second multiplier of 1.2 gives about 666x600.
                    fltWidthRatio = pintWidth;
                    fltRatioMultiplier = (float)intWidth / pintWidth;
                    fltHeightRatio = intHeight / fltRatioMultiplier;

                    if (fltHeightRatio > pintHeight)
                    {
                        fltRatioMultiplier = fltHeightRatio / pintHeight;
                        fltHeightRatio = pintHeight;
                        fltWidthRatio = fltWidthRatio / fltRatioMultiplier;
                    }
                }

                // The float sizes are truncated, so the result can be a pixel smaller than the
                // exact ratio; passing true turns on filtering for smoother scaling.
                andResizedBitmap = Bitmap.CreateScaledBitmap (andOriginalBitmap, (int)fltWidthRatio,
                    (int)fltHeightRatio, true);

                using (MemoryStream andResizedImageMemoryStream = new MemoryStream ())
                {
                    // PNG is lossless, so the quality value has no effect on that branch.
                    switch (pstrImageExtension.ToLowerInvariant ())
                    {
                        case ".png":
                            andResizedBitmap.Compress (Bitmap.CompressFormat.Png, (int) (100*pdblQuality),
                                andResizedImageMemoryStream);
                            break;

                        case ".jpeg":
                        case ".jpg":
                        default:
                            andResizedBitmap.Compress (Bitmap.CompressFormat.Jpeg, (int) (100*pdblQuality),
                                andResizedImageMemoryStream);
                            break;
                    }

                    // The bytes are copied out before the finally block recycles the bitmaps, so
                    // the returned array stays usable.
                    arrReturn = andResizedImageMemoryStream.ToArray ();
                }
            }
            finally
            {
                // The null checks cover a failure that happens before a bitmap was created, and
                // the IsRecycled checks avoid recycling a bitmap twice.
                if ((andResizedBitmap != null) && (!andResizedBitmap.IsRecycled))
                    andResizedBitmap.Recycle ();

                if ((andOriginalBitmap != null) && (!andOriginalBitmap.IsRecycled))
                    andOriginalBitmap.Recycle ();
            }

            return arrReturn;
        }

        /// <summary>
        /// Decoding and inserting run on a thread-pool task, so the caller's thread is not blocked.
        /// The bitmap is captured from the lambda so that the finally block can recycle it after
        /// the task finishes or throws. Failures inside InsertImage are absorbed there and show up
        /// only as a null URI, which this method does not return.
        /// </summary>
        public async Task SaveImageToGallery (byte[] parrImageData, string pstrImageTitle = "RalrivelImage")
        {
            BitmapFactory.Options andBitmapFactoryOptions;
            Bitmap andImageBitmap = null;

            try
            {
                await Task.Run (() =>
                {
                    andBitmapFactoryOptions = new BitmapFactory.Options ();
                    andImageBitmap =
                        BitmapFactory.DecodeByteArray (parrImageData, 0, parrImageData.Length, andBitmapFactoryOptions);

                    // The content resolver comes from the current activity, so an activity has to
                    // be available when this runs.
                    this.InsertImage (CrossCurrentActivity.Current.Activity.ContentResolver, andImageBitmap,
                        pstrImageTitle, "Image copied from the Ralrivel App.");
                });

            }
            finally
            {
                if ((andImageBitmap != null) && (!andImageBitmap.IsRecycled))
                    andImageBitmap.Recycle ();
            }
        }

        /// <summary>
        /// Builds a pintWidth x pintHeight JPEG on a white background, with the signature image in
        /// the upper area and centred red text lines beneath it, one line per line break in
        /// pstrImageText. If parrImageData is empty, the input array is returned unchanged. Any
        /// failure is rethrown wrapped with a message.
        /// </summary>
        public byte[] CreateSignatureReportImage (byte[] parrImageData, string pstrImageText, int pintWidth, int pintHeight, int pintFontSize = 54)
        {
            byte[] arrReturn = parrImageData;

            Typeface andTypeface;
            Bitmap andOriginalBitmap = null;
            Bitmap andResizedBitmap = null;
            Bitmap andResultBitmap = null;
            Canvas andCanvas;
            Paint andPaint, andTextPaint;
            Rect andTextRectangle;
            Canvas andCanvasImage;

            int fntFont = pintFontSize;
            int fntOffset = 15;
            int intTextHeight;
            int intImageDrawHeight;
            float fltImageRatioWidth;
            float fltImageRatioHeight;
            float fltImageRatioNum;

            // Split with StringSplitOptions.None always returns at least one element, so an empty
            // text still yields one empty line and arrsText is never empty.
            string[] arrsText = pstrImageText.Split (new string[] {"\r\n", "\r", "\n"},
                StringSplitOptions.None);

            try
            {
                if (parrImageData.Length > 0 && arrsText.Length > 0)
                {
                    // Copying to ARGB_8888 with mutable set to true gives an editable bitmap in a
                    // fixed pixel format for the scaling step.
                    andOriginalBitmap = BitmapFactory.DecodeByteArray (parrImageData, 0, parrImageData.Length)
                        .Copy (Bitmap.Config.Argb8888, true);

                    andTypeface = Typeface.Create ("Arial", TypefaceStyle.Bold);
                    andTextPaint = new Paint ();
                    andTextPaint.SetStyle (Paint.Style.Fill);
                    andTextPaint.Color = Color.Red;
                    andTextPaint.SetTypeface (andTypeface);
                    andTextPaint.TextAlign = Paint.Align.Center;
                    andTextPaint.TextSize = fntFont;

                    andTextRectangle = new Rect ();
                    // Only the first line's bounds are measured here, and its height stands in for
                    // every line when the text block is sized.
                    andTextPaint.GetTextBounds (arrsText[0], 0, arrsText[0].Length, andTextRectangle);

                    andResultBitmap = Bitmap.CreateBitmap (pintWidth, pintHeight,
                        Bitmap.Config.Argb8888);
                    andCanvas = new Canvas (andResultBitmap);
                    // The new bitmap starts transparent; this gives a white background wherever
                    // the scaled image does not cover it.
                    andCanvas.DrawColor (Color.White, PorterDuff.Mode.Lighten);

                    andPaint = new Paint ()
                    {
                        AntiAlias = true,
                        FilterBitmap = true,
                        Dither = true,
                    };

                    // The text block height is the line count times the line height, plus a 15
                    // pixel gap between lines. For example, two lines of height 40 give
                    // 40*2+15=95, so a 600-high box leaves 505 pixels for the image.
                    intTextHeight = (andTextRectangle.Height () * arrsText.Length) + ((fntOffset) * (arrsText.Length - 1));
                    intImageDrawHeight = pintHeight - intTextHeight;

                    // This is the same fit-inside logic as ResizeImage, but the height limit is
                    // intImageDrawHeight, so the image never reaches into the text block.
                    if (andOriginalBitmap.Height > andOriginalBitmap.Width)
                    {
                        fltImageRatioHeight = intImageDrawHeight;
                        fltImageRatioNum = andOriginalBitmap.Height / fltImageRatioHeight;
                        fltImageRatioWidth = andOriginalBitmap.Width / fltImageRatioNum;

                        if (fltImageRatioWidth > pintWidth)
                        {
                            fltImageRatioNum = fltImageRatioWidth / pintWidth;
                            fltImageRatioWidth = pintWidth;
                            fltImageRatioHeight = fltImageRatioHeight / fltImageRatioNum;
                        }
                    }
                    else
                    {
                        fltImageRatioWidth = pintWidth;
                        fltImageRatioNum = (float)andOriginalBitmap.Width / pintWidth;
                        fltImageRatioHeight = andOriginalBitmap.Height / fltImageRatioNum;

                        if (fltImageRatioHeight > intImageDrawHeight)
                        {
                            fltImageRatioNum = fltImageRatioHeight / intImageDrawHeight;
                            fltImageRatioHeight = intImageDrawHeight;
                            fltImageRatioWidth = fltImageRatioWidth / fltImageRatioNum;
                        }
                    }

                    andResizedBitmap = Bitmap.CreateScaledBitmap (andOriginalBitmap, (int)fltImageRatioWidth,
                        (int)fltImageRatioHeight, true);

                    // Portrait results are centred horizontally at the top. Others are drawn from
                    // the left edge and centred vertically within the image area.
                    if (andResizedBitmap.Height > andResizedBitmap.Width)
                        andCanvas.DrawBitmap (andResizedBitmap, (int) ((pintWidth - andResizedBitmap.Width) / 2d), 0, andPaint);
                    else
                        andCanvas.DrawBitmap(andResizedBitmap, 0, (int) ((intImageDrawHeight - andResizedBitmap.Height) / 2d), andPaint);

                    andCanvasImage = new Canvas (andResultBitmap);
                    andTextRectangle = new Rect ();
                    andTextPaint.GetTextBounds (arrsText[0], 0, arrsText[0].Length, andTextRectangle);
                    // fntOffset is reused as the distance from the bottom edge to the current
                    // line's baseline. With two lines of height 40 it starts at 55, so the first
                    // baseline is 55 pixels up and the last one sits on the bottom edge.
                    fntOffset = (andTextRectangle.Height () + 15) * (arrsText.Length - 1);

                    foreach (string strTextLine in arrsText)
                    {
                        andTextRectangle = new Rect ();
                        andTextPaint.GetTextBounds (strTextLine, 0, strTextLine.Length, andTextRectangle);
                        // The paint is centre-aligned, so an x of half the line's own width places
                        // the line's left side near the canvas's left edge.
                        andCanvasImage.DrawText (strTextLine, andTextRectangle.Width () / 2, andCanvasImage.Height - fntOffset, andTextPaint);
                        // Each step lowers the next baseline by this line's height plus 15 pixels.
                        fntOffset -= andTextRectangle.Height () + 15;
                    }

                    using (MemoryStream andResizedImageMemoryStream = new MemoryStream ())
                    {
                        // The composite is always JPEG at full quality, whatever the source format
                        // was.
                        andResultBitmap.Compress (Bitmap.CompressFormat.Jpeg, 100, andResizedImageMemoryStream);

                        arrReturn = andResizedImageMemoryStream.ToArray ();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception ("Failed to overlay text onto image.", ex);
            }
            finally
            {
                // The result bitmap can be recycled here because its bytes were already copied
                // into arrReturn.
                if ((andOriginalBitmap != null) && (!andOriginalBitmap.IsRecycled))
                    andOriginalBitmap.Recycle ();

                if ((andResizedBitmap != null) && (!andResizedBitmap.IsRecycled))
                    andResizedBitmap.Recycle ();

                if ((andResultBitmap != null) && (!andResultBitmap.IsRecycled))
                    andResultBitmap.Recycle ();
            }

            return arrReturn;
        }

        /// <summary>
        /// Creates a media store image row with the title, description and JPEG type, then streams
        /// the bitmap into it as JPEG at quality 50. Returns the new content URI as a string.
        /// Returns null when the bitmap is null or any step throws, and in those cases a row that
        /// was created is deleted so no empty entry remains.
        /// </summary>
        public string InsertImage (ContentResolver pandContentResolver, Bitmap pandImageSourceBitmap, string pstrImageTitle, string pstrImageDescription)
        {
            Android.Net.Uri andImageUri = null;
            string strImageUri = null;
            ContentValues andContentValues = new ContentValues ();

            andContentValues.Put (MediaStore.Images.ImageColumns.Title, pstrImageTitle);
            andContentValues.Put (MediaStore.Images.ImageColumns.DisplayName, pstrImageTitle);
            andContentValues.Put (MediaStore.Images.ImageColumns.Description, pstrImageDescription);
            andContentValues.Put (MediaStore.Images.ImageColumns.MimeType, "image/jpeg");
            // Both columns get the same milliseconds-since-1970 value. DateTime subtraction
            // ignores DateTimeKind, so the value is measured on the local clock.
            andContentValues.Put (MediaStore.Images.ImageColumns.DateAdded, (DateTime.Now - new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc)).TotalMilliseconds);
            andContentValues.Put (MediaStore.Images.ImageColumns.DateTaken, (DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);

            try
            {
                andImageUri = pandContentResolver.Insert (MediaStore.Images.Media.ExternalContentUri, andContentValues);

                if (pandImageSourceBitmap != null)
                {
                    using (var imageFileOS = pandContentResolver.OpenOutputStream(andImageUri))
                    {
                        pandImageSourceBitmap.Compress (Bitmap.CompressFormat.Jpeg, 50, imageFileOS);
                    }
                }
                else
                {
                    pandContentResolver.Delete (andImageUri, null, null);
                    andImageUri = null;
                }
            }
            catch
            {
                // Any failure removes the partly created row, so the method returns null instead
                // of throwing.
                if (andImageUri != null)
                {
                    pandContentResolver.Delete (andImageUri, null, null);
                    andImageUri = null;
                }
            }

            if(andImageUri!=null)
                strImageUri = andImageUri.ToString ();

            return strImageUri;
        }
    }
}
