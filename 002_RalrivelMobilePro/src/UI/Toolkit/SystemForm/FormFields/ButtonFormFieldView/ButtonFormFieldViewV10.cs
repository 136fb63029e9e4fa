/*
 * A button-style form field that shows the field's label, on Android optionally with an icon, and
 * turns taps into field-value changes. Clicks pass through the app's UI-event guard, so a tap is
 * dropped while the guard refuses to start a new event. OnButtonClicked runs the OnClick action if
 * one is set, otherwise opens the DetailForm, and shows any exception in an error dialog.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.AttachmentUtility;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.ButtonFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonFormFieldViewV10 : FormFieldViewV10
    {
        public ButtonFormFieldViewV10()
        {
            InitializeComponent();
            // The handler is attached once per instance here, not in Initialize, so calling
            // Initialize again does not add duplicate handlers.
            xxamFormFieldButton.Clicked += OnXxamFormFieldButton_Clicked;
        }

        public override void Initialize(SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
        {
            // Base setup must run first so the view is bound to the page and model before the
            // button is populated.
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);
            xxamFormFieldButton.Text = psqlFormFieldModelV10.mstrLabel;
            if (!string.IsNullOrEmpty(psqlFormFieldModelV10.mstrLabelIcon) && Device.RuntimePlatform == Device.Android)
            {
                var attachmentUtility = MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>();
                ImageSource imageSource = attachmentUtility.GetIconImageSource(psqlFormFieldModelV10.mstrLabelIcon);

                // If no image source comes back, the button keeps its text-only look and default
                // padding.
                if (imageSource != null)
                {
                    xxamFormFieldButton.ImageSource = imageSource;
                    xxamFormFieldButton.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 16, 16, 16) : new Thickness(8, 0, 16, 0);
                }
            }
        }

        private void OnXxamFormFieldButton_Clicked(object sender, EventArgs args)
        {
            // If StartUIEvent returns false, the tap does nothing.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    FieldValueChanged();
                }
                finally
                {
                    // In the finally block, the UI event is ended even when FieldValueChanged
                    // throws, so the guard is not left held.
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        public override bool IsReadOnly
        {
            set => base.IsReadOnly = value;
        }

        public void OnButtonClicked()
        {
            try
            {
                // OnClick takes precedence: a DetailForm is opened only when OnClick is null,
                // empty or whitespace, and neither runs when both are blank.
                if (!string.IsNullOrWhiteSpace(OnClick))
                {
                    ExecuteOnClick();
                }
                else if (!string.IsNullOrWhiteSpace(DetailForm))
                {
                    LoadDetailFormPage();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either branch are reported to the user here and are not rethrown
                // to the caller.
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while running Button Click event.", ex, StatusMessageType.Generic);
            }
        }
    }
}
