using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using Plugin.CurrentActivity;
using Ralrivel.MobilePro.Dependencies;

namespace Ralrivel.MobilePro.Droid.Dependencies
{
    /// <summary>
    /// Takes a picture with the camera or picks pictures from the gallery through an activity
    /// started for its result; MainActivity hands the result back.
    /// </summary>
    public class PicturePickerImplementation : IPicturePicker
    {
        /// <summary>
        /// Sent with every pick so that its result can be told apart from other activity results.
        /// </summary>
        public const int cintPickImageRequestCode = 1000;

        public async Task<Stream> GetCameraImageStreamAsync()
        {
            Intent andResultIntent = await this.StartPickImageActivity(new Intent(MediaStore.ActionImageCapture));

            // A null result intent means no picture, and the caller gets null instead of a stream.
            return andResultIntent == null ? null : CrossCurrentActivity.Current.Activity.ContentResolver.OpenInputStream(andResultIntent.Data);
        }

        public async Task<Stream> GetPhotoGalleryImageStreamAsync()
        {
            Intent andIntent = new Intent(Intent.ActionGetContent);
            andIntent.SetType("image/*");

            Intent andResultIntent = await this.StartPickImageActivity(andIntent);

            return andResultIntent == null ? null : CrossCurrentActivity.Current.Activity.ContentResolver.OpenInputStream(andResultIntent.Data);
        }

        /// <summary>
        /// Copies each picked picture into the cache folder under its display name and returns the
        /// copies' paths; null when the pick is cancelled.
        /// </summary>
        public async Task<List<string>> GetMultiPhotoGalleryImagePathsAsync()
        {
            List<string> lstImagePaths = null;
            Intent andIntent = new Intent(Intent.ActionGetContent);
            andIntent.SetType("image/*");
            andIntent.PutExtra(Intent.ExtraAllowMultiple, true);

            Intent andResultIntent = await this.StartPickImageActivity(andIntent);

            if (andResultIntent != null)
            {
                ContentResolver andContentResolver = CrossCurrentActivity.Current.Activity.ContentResolver;
                lstImagePaths = new List<string>();

                // With multiple selection allowed, each picked picture's URI is read from
                // ClipData.
                for (int i = 0; i < andResultIntent.ClipData.ItemCount; i++)
                {
                    Android.Net.Uri andImageUri = andResultIntent.ClipData.GetItemAt(i).Uri;
                    string strDisplayName;

                    using (Android.Database.ICursor andCursor = andContentResolver.Query(andImageUri, new string[] { MediaStore.Images.ImageColumns.DisplayName }, null, null, null))
                    {
                        // Falls back to the URI's last path segment when the query returns no row.
                        strDisplayName = andCursor.MoveToNext() ? andCursor.GetString(0) : andImageUri.LastPathSegment;
                    }

                    // File.Create overwrites, so two pictures with the same display name leave one
                    // file whose path is listed twice.
                    string strImagePath = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, strDisplayName);

                    using (Stream sysImageStream = andContentResolver.OpenInputStream(andImageUri))
                    using (FileStream sysFileStream = File.Create(strImagePath))
                    {
                        sysImageStream.CopyTo(sysFileStream);
                    }

                    lstImagePaths.Add(strImagePath);
                }
            }

            return lstImagePaths;
        }

        /// <summary>
        /// Returns the bitmap turned clockwise by the given degrees.
        /// </summary>
        public static Bitmap RotateImageBitmap(Bitmap pandBitmap, int pintDegrees)
        {
            Matrix andMatrix = new Matrix();
            andMatrix.PostRotate(pintDegrees);

            // The result takes the rotated bounds, so a 400 x 300 bitmap turned 90 degrees comes
            // back 300 x 400; true smooths the resampling.
            return Bitmap.CreateBitmap(pandBitmap, 0, 0, pandBitmap.Width, pandBitmap.Height, andMatrix, true);
        }

        private Task<Intent> StartPickImageActivity(Intent pandIntent)
        {
            // Throws InvalidCastException when the current activity is not MainActivity.
            MainActivity andMainActivity = (MainActivity)CrossCurrentActivity.Current.Activity;

            // Each call replaces the pending completion source, so an earlier unfinished pick can
            // no longer be reached through MainActivity.
            andMainActivity.mtcsPickImageResult = new TaskCompletionSource<Intent>();
            andMainActivity.StartActivityForResult(pandIntent, cintPickImageRequestCode);

            return andMainActivity.mtcsPickImageResult.Task;
        }
    }
}
