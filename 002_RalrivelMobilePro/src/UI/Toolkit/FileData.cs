using System;
using System.IO;

namespace Ralrivel.MobilePro.UI.Toolkit
{
    /// <summary>
    /// A file picked on the device: its path, its name and its content, read when first asked for.
    /// </summary>
    public class FileData
    {
        private readonly Func<Stream> mfncStreamGetter;
        private readonly Action<bool> mfncDispose;
        private byte[] marrDataArray;

        public FileData(string pstrFilePath, string pstrFileName, Func<Stream> pfncStreamGetter, Action<bool> pfncDispose)
        {
            FilePath = pstrFilePath;
            FileName = pstrFileName;
            mfncStreamGetter = pfncStreamGetter;
            mfncDispose = pfncDispose;
        }

        public string FilePath { get; }

        public string FileName { get; }

        /// <summary>
        /// The file's bytes; the stream is read once and then closed.
        /// </summary>
        public byte[] DataArray
        {
            get
            {
                if (marrDataArray == null)
                {
                    using (Stream sysStream = mfncStreamGetter())
                    using (MemoryStream sysMemoryStream = new MemoryStream())
                    {
                        sysStream.CopyTo(sysMemoryStream);
                        marrDataArray = sysMemoryStream.ToArray();
                    }
                    mfncDispose?.Invoke(true);
                }
                return marrDataArray;
            }
        }
    }
}
