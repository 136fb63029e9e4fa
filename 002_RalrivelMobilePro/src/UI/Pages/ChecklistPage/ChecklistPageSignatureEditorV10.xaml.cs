/*
 * A Xamarin.Forms view for editing a checklist field's signature. Initialize loads the given
 * SignatureData's strokes and signed name into the pad and name entry, and stores the field view
 * and page to report back to. Cancel hands the originally supplied data back to the field view. OK
 * builds new data from the pad's strokes, a trimmed PNG image stream and the typed name, then
 * passes it on. Both close the page overlay, so Initialize must run before either button is used.
 */
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.TextChecklistItemFieldView;
using Ralrivel.MobilePro.Utilities;
using SignaturePad.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChecklistPageSignatureEditorV10 : ContentView
    {

        /// <summary>
        /// The object passed to Initialize; cancel hands this same instance back so the field
        /// reverts to it.
        /// </summary>
        private SignatureData mfptSignatureData;
        private SignatureChecklistItemFieldViewV10 mxamSignatureChecklistItemFieldViewV10 { get; set; }
        private ChecklistPageV10 mxamChecklistPageV10 { get; set; }

        public ChecklistPageSignatureEditorV10()
        {
            InitializeComponent();
        }

        public void Initialize(SignatureData pfptSignatureData, SignatureChecklistItemFieldViewV10 pxamSignatureChecklistItemFieldViewV10, ChecklistPageV10 pxamChecklistPageV10)
        {
            this.mfptSignatureData = pfptSignatureData;

            // Strokes are assigned only when present, so a null Strokes leaves the pad's current
            // strokes in place.
            if (mfptSignatureData.Strokes != null)
            {

                this.xxamSignatureEntrySignaturePad.Strokes = mfptSignatureData.Strokes;

            }

            this.xxamSignatureNameEntry.Text = mfptSignatureData.SignedName;

            this.mxamSignatureChecklistItemFieldViewV10 = pxamSignatureChecklistItemFieldViewV10;
            this.mxamChecklistPageV10 = pxamChecklistPageV10;

        }

        /// <summary>
        /// Optional parameters let this be called directly in code, not only as a click handler.
        /// </summary>
        public async void OnXxamCancelButton_Clicked(object sender = null, EventArgs e = null)
        {

            try
            {

               
                mxamSignatureChecklistItemFieldViewV10.UpdateSignatureData(mfptSignatureData); //set data back to the original data
                await mxamChecklistPageV10.ToggleOverlayVisibility(false, OverlayContent.Notes);

            }
            catch (Exception pfptException)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while cancelling signature.", pfptException, StatusMessageType.Generic);

            }



        }


        private async void OnXxamOKButton_Clicked(object sender, EventArgs e)
        {

            try
            {
                try
                {

                    // The body runs only when StartUIEvent returns true; the finally still calls
                    // EndUIEvent on every path, including the early returns and a false result.
                    if (MobileProApp.Instance.StartUIEvent())
                    {

                        // The name is checked before the image is rendered, so a blank or
                        // whitespace name stops here and the field keeps its earlier data.
                        if (string.IsNullOrWhiteSpace(xxamSignatureNameEntry.Text))
                        {

                            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, "Please Enter Signed By Name.", StatusMessageType.Generic);
                            return;
                        }

                        var pfptGetData = new SignatureData
                        {
                            Strokes = xxamSignatureEntrySignaturePad.Strokes,
                            SignatureStream = await xxamSignatureEntrySignaturePad.GetImageStreamAsync(SignatureImageFormat.Png, Color.Black, Color.White, trimCanvas: true, resize: true),
                            SignedName = xxamSignatureNameEntry.Text
                        };
                        

                        // A null or zero-length PNG stream counts as no signature; the overlay
                        // stays open.
                        if (pfptGetData.SignatureStream == null || pfptGetData.SignatureStream.Length == 0)
                        {
                            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, "Please Enter a signature.", StatusMessageType.Generic);
                            return;
                        }


                        mxamSignatureChecklistItemFieldViewV10.UpdateSignatureData(pfptGetData);
                        await mxamChecklistPageV10.ToggleOverlayVisibility(false, OverlayContent.Notes);

                    }

                }
                finally
                {

                    MobileProApp.Instance.EndUIEvent();

                }

            }
            catch (Exception pfptException)
            {
                // Exceptions from rendering, updating or closing the overlay land here, after
                // EndUIEvent has already run.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while updating signature.", pfptException, StatusMessageType.Generic);

            }

        }

    }
}
