// Stand-in for Telerik UI for Xamarin's Telerik.XamarinForms.PdfViewer.RadPdfViewer (package not served
// here): holds the PDF document it was given (its bytes) and shows that it holds it.
using Xamarin.Forms;

namespace Telerik.XamarinForms.PdfViewer
{
    public class RadPdfViewer : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(byte[]), typeof(RadPdfViewer), null, propertyChanged: OnSourceChanged);

        /// <summary>The PDF document shown.</summary>
        public byte[] Source { get => (byte[])GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        readonly Label mxamDocumentLabel;

        public RadPdfViewer()
        {
            mxamDocumentLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            Content = mxamDocumentLabel;
        }

        static void OnSourceChanged(BindableObject pobjViewer, object pobjOld, object pobjNew)
        {
            var arrDocument = (byte[])pobjNew;
            ((RadPdfViewer)pobjViewer).mxamDocumentLabel.Text = arrDocument == null ? string.Empty : $"PDF document, {arrDocument.Length} bytes";
        }
    }
}
