using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    /// <summary>
    /// Struct that houses the relevant properties regarding signature data from the signature box.
    /// </summary>
    public struct SignatureData
    {
        /// <summary>
        /// As a struct, copies share this same Stream instance, so reading it through one copy
        /// advances the position for all of them.
        /// </summary>
        public Stream SignatureStream;
        public string SignedName;
        /// <summary>
        /// Each inner sequence is one stroke made of its points in order.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes;
    }
}
