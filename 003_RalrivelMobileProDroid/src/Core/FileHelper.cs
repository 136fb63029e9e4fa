/*
 * Returns two app storage paths for this Android app: the local application data folder, and an
 * Exports folder under the personal folder that is created if it does not exist.
 */
using System;
using System.IO;
using Environment = System.Environment;

using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Droid.Core
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalApplicationDataPath()
        {
            return Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData);
        }

        public string GetExportFolderPath()
        {
            string strAppFolder = Environment.GetFolderPath (Environment.SpecialFolder.Personal);

            // Exports sits under the Personal folder and is created on the first call, so callers
            // can write files into the returned path at once.
            strAppFolder = Path.Combine (strAppFolder, "Exports");

            if (!Directory.Exists (strAppFolder))
            {
                Directory.CreateDirectory (strAppFolder);
            }

            return strAppFolder;
        }
    }
}
