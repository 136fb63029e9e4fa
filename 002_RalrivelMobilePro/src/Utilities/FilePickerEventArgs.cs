/*
 * Event arguments for a file picker: one class carries the picked name and optionally its path,
 * the other an Exception for a cancelled pick.
 */
using System;

namespace Ralrivel.MobilePro.Utilities
{
	public class FilePickerEventArgs : EventArgs
	{
		public string FileName { get; set; } // FileName
		public string FilePath { get; set; }

		public FilePickerEventArgs() { }
		public FilePickerEventArgs(string fileName)
		{
			FileName = fileName;
		}

		public FilePickerEventArgs(string fileName, string filePath) : this(fileName)
		{
			FilePath = filePath;
		}
	}

	public class FilePickerCancelledEventArgs : EventArgs
	{
		public Exception Exception { get; set; }
	}
}
