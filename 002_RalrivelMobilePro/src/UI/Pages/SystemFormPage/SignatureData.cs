using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    /// <summary>
    /// Struct that houses the relevant properties regarding signature data from the signature box.
    /// </summary>
    public struct SignatureData
    {
        /// <summary>
        /// Copies of the struct share this Stream instance, so its position is shared as well.
        /// </summary>
        public Stream SignatureStream;
        public string SignedName;
        public IEnumerable<IEnumerable<Point>> Strokes;
    }
}
