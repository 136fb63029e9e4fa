/*
 * A reusable view that collects a signed-by name and a drawn signature, then passes an OK or
 * Cancel click to whoever subscribed. InitializeSignature preloads the name and strokes from saved
 * SignatureData. The getters expose the typed name, the raw strokes and a PNG image stream. Hosts
 * attach handlers to the two public delegate fields and read those values once OK fires.
 */
using Ralrivel.MobilePro.UI.Toolkit.MobileProNavStackPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;

namespace Ralrivel.MobilePro.UI.Toolkit.MobileProSignaturePad
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobileProSignaturePadV10 : ContentView
    {
        /// <summary>
        /// A plain delegate field rather than an event; it is raised only after the OK checks pass,
        /// with this view as sender.
        /// </summary>
        public EventHandler OkButtonClickedEvent;

        /// <summary>
        /// Raised on every Cancel click, with no checks.
        /// </summary>
        public EventHandler CancelButtonClickedEvent;

        /***** 
         * Extensions
         *****/
        public FormFieldViewV10 mfptSignatureFormFieldViewV10 { get; set; }

        /***** 
         * Constructor
         *****/
        public MobileProSignaturePadV10()
        {
            InitializeComponent();
        }

        /***** 
         * Public Methods
         *****/
        public string GetSignedNamed()
        {
            return xxamSignatureNameEntry.Text;
        }

        /// <summary>
        /// These strokes can be stored in SignatureData and passed back later through
        /// InitializeSignature.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> GetStrokes()
        {
            return xxamSignatureEntrySignaturePad.Strokes;
        }

        public async Task<Stream> GetSignatureStream()
        {
            // Renders a PNG with black strokes on a white background; both trailing flags are
            // passed as true.
            Stream luStream = await xxamSignatureEntrySignaturePad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, Color.Black, Color.White, true, true);

            return luStream;
        }

        /***** 
         * Button Clicks
         *****/
        void OnXxamCancelButton_Clicked(object sender, EventArgs e)
        {
            CancelButtonClickedEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Warns only when exactly one of the image and the name is present; when both are present
        /// or both are missing, OK is raised.
        /// </summary>
        async void OnXxamOKButton_Clicked(object sender, EventArgs e)
        {
            // Validate Signature Fields
            if (await GetSignatureStream() != null 
                && string.IsNullOrWhiteSpace(GetSignedNamed()))
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, "Please Enter Signed By Name.", StatusMessageType.Generic);
            }
            else if(await GetSignatureStream() == null
                && !string.IsNullOrWhiteSpace(GetSignedNamed()))
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, "Please Enter a signature.", StatusMessageType.Generic);
            }
            else
            {
                OkButtonClickedEvent?.Invoke(this, e);
            }
        }

        public void InitializeSignature(SignatureData pfptSignatureData)
        {
            // A null name keeps whatever text the entry already holds.
            if(pfptSignatureData.SignedName != null)
            {
                xxamSignatureNameEntry.Text = pfptSignatureData.SignedName;
            }

            if (pfptSignatureData.Strokes != null)
            {
                xxamSignatureEntrySignaturePad.Strokes = pfptSignatureData.Strokes;
            }
            else
            {
                // Null strokes clear the pad so that an earlier drawing does not carry over,
                // unlike the name.
                xxamSignatureEntrySignaturePad.Clear();
            }
        }
    }
}
