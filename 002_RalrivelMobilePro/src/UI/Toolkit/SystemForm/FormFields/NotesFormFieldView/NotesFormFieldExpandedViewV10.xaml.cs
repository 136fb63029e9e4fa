/*
 * Shows a notes value in an expanded editor that is either editable or read-only. Initialize must
 * be called after construction: it fills both editors with the same text, shows one layout, and
 * routes the OK and Cancel clicks to the owning notes field view. On short screens the editable
 * layout gets a delayed editor height change. A shared flag stops the editor's size-changed
 * handler from running while that height is set; otherwise, on iOS, the handler briefly pads the
 * text and then restores it.
 */
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.NotesFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesFormFieldExpandedViewV10 : ContentView
    {
        #region " Private Data Members "

        /// <summary>
        /// Set false only while Initialize changes the editor height, so the size-changed handler
        /// skips that change.
        /// </summary>
        private bool mblnSizeChangedEventEnabled = true;

        private FormFieldViewV10 mxamNotesFormFieldViewV10;

        #endregion  //  " Private Data Members "

        #region " Constructors "

        public NotesFormFieldExpandedViewV10()
        {
            InitializeComponent();
        }

        #endregion  //  " Constructors "

        #region " Public Members "

        public void Initialize(string pstrInitialNoteFieldValue, FormFieldViewV10 pxamNotesFormFieldViewV10, bool pblnIsReadonly = false)
        {
            // Read-only wins if either the owner or the caller asks for it, e.g. owner false and
            // argument true gives true.
            bool blnIsReadonlyCalculated = pxamNotesFormFieldViewV10.IsReadOnly || pblnIsReadonly;

            mxamNotesFormFieldViewV10 = pxamNotesFormFieldViewV10;

            //  Set the InitialNoteFieldValue now.
            xxamNotesExpandedViewEditor.Text = pstrInitialNoteFieldValue;
            xxamReadonlyNotesExpandedViewEditor.Text = pstrInitialNoteFieldValue;

            //  Configure the visibility of the child elements to match that of our readonly status
            xxamNotesExpandedViewStackLayout.IsVisible = !blnIsReadonlyCalculated;
            xxamReadonlyNotesExpandedViewStackLayout.IsVisible = blnIsReadonlyCalculated;

            //  If we are readonly, then hide the cancel button and push OK to the end
            xxamNotesExpandedViewCancelButton.IsVisible = !blnIsReadonlyCalculated;
            xxamNotesExpandedViewOKButton.HorizontalOptions = (blnIsReadonlyCalculated) ? LayoutOptions.EndAndExpand : LayoutOptions.Start;

            // Only these two owner types get the click handlers; any other owner leaves the
            // buttons unwired here. Each call subscribes again, so a second Initialize makes the
            // owner's handler run twice per click.
            var xamNotesFormFieldViewV10 = pxamNotesFormFieldViewV10 as NotesFormFieldViewV10;
            if (xamNotesFormFieldViewV10 != null)
            {
                xxamNotesExpandedViewOKButton.Clicked += xamNotesFormFieldViewV10.OnXxamNotesExpandedViewOKButton_Clicked;
                xxamNotesExpandedViewCancelButton.Clicked += xamNotesFormFieldViewV10.OnXxamNotesExpandedViewCancelButton_Clicked;
            }
            else
            {
                var xamAdvancedNotesFormFieldViewV10 = pxamNotesFormFieldViewV10 as FormFields.AdvancedNotesFormFieldView.AdvancedNotesFormFieldViewV10;
                if (xamAdvancedNotesFormFieldViewV10 != null)
                {
                    xxamNotesExpandedViewOKButton.Clicked += xamAdvancedNotesFormFieldViewV10.OnXxamNotesExpandedViewOKButton_Clicked;
                    xxamNotesExpandedViewCancelButton.Clicked += xamAdvancedNotesFormFieldViewV10.OnXxamNotesExpandedViewCancelButton_Clicked;
                }
            }

            if (xxamNotesExpandedViewStackLayout.IsVisible == true)
            {
                // Queued on the main thread and delayed 100 ms so the view has been laid out;
                // Height is -1 before layout. A height of 500 gives the editor 160, while 700
                // leaves it unchanged.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);

                    if (this.Height > -1 && this.Height <= 560)
                    {
                        mblnSizeChangedEventEnabled = false;
                        xxamNotesExpandedViewEditor.HeightRequest = 160;
                        mblnSizeChangedEventEnabled = true;
                    }
                });
            }
        }

        #endregion  //  " Public Members "

        #region " Private Members "

        /// <summary>
        /// The handler is async void, so the catch below is the only place its errors are handled.
        /// </summary>
        async void OnXxamNotesExpandedViewEditor_SizeChanged(object sender, EventArgs e)
        {
            if (mblnSizeChangedEventEnabled)
            {
                try
                {
                    string strCurrentEditorText = xxamNotesExpandedViewEditor.Text;

                    if (Device.RuntimePlatform == "iOS" && !xxamNotesExpandedViewEditor.IsReadOnly)
                    {
                        // Appends two blank-space lines and then puts back the saved text after
                        // 200 ms, so the text ends as it started.
                        xxamNotesExpandedViewEditor.Text = strCurrentEditorText + "\n" + " " + "\n" + " ";
                        await Task.Delay(200);
                        xxamNotesExpandedViewEditor.Text = strCurrentEditorText;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure shows an error dialogue instead of escaping the handler.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred setting Notes field text.", ex, StatusMessageType.Generic);
                }
            }
        }

        #endregion  //  " Private Members "
    }
}
