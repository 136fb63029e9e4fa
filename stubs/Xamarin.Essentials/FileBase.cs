// Stand-in for Xamarin.Essentials (device side): files on the stand-in device, the file picker (the picked file is the
// path the person gives as a "file" input; several are separated by |; cancel gives null) and the app's folders.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeviceHub;

namespace Xamarin.Essentials
{
    /// <summary>A file on the device, by its full path.</summary>
    public class FileBase
    {
        public FileBase(string pstrFullPath) => FullPath = pstrFullPath;

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string pstrFullPath) : base(pstrFullPath) { }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string pstrFullPath) : base(pstrFullPath) { }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string pstrFullPath) : base(pstrFullPath) { }
    }

    public class EmailAttachment : FileBase
    {
        public EmailAttachment(string pstrFullPath) : base(pstrFullPath) { }
    }

    public class PickOptions
    {
    }

    public static class FilePicker
    {
        /// <summary>The file the person picks on the device; null when cancelled.</summary>
        public static async Task<FileResult> PickAsync(PickOptions pxamOptions = null)
            => (await PickFilesAsync("Pick a file (its path)"))?.FirstOrDefault();

        /// <summary>The files the person picks on the device; null when cancelled.</summary>
        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions pxamOptions = null)
            => PickFilesAsync("Pick files (their paths, separated by |)");

        static async Task<IEnumerable<FileResult>> PickFilesAsync(string pstrPrompt)
        {
            string lstrPaths = await StandInDevice.RequestInput("file", pstrPrompt);
            if (string.IsNullOrWhiteSpace(lstrPaths)) return null;
            return lstrPaths.Split('|').Select(p => p.Trim()).Where(p => p.Length > 0).Select(p => new FileResult(p)).ToList();
        }
    }

    public static class FileSystem
    {
        /// <summary>The app's cache folder on the device.</summary>
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(StandInDevice.DataDirectory, "cache")).FullName;
    }
}
