/*
 * A notes form field that shows its text in a label and edits it in an expanded view placed in the
 * system form page's overlay. Tapping the label builds a new expanded view seeded with the label
 * text, puts it in the page's overlay stack and shows the overlay. OK copies the editor text back
 * into the label and may raise a value change; Cancel only hides the overlay. The shared
 * expanded-view field links these steps, so OK relies on a tap having created that view first.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.Utilities;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.NotesFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotesFormFieldViewV10 : FormFields.FormFieldView.FormFieldViewV10
    {
        /// <summary>
        /// Holds the expanded view from the most recent tap; it stays null until the first tap.
        /// </summary>
        private NotesFormFieldExpandedViewV10 mxamNotesFormFieldExpandedViewV10 = null;

        public NotesFormFieldViewV10()
        {
            InitializeComponent();
        }

        public override void Initialize(SystemFormPage pxamSystemFormPage, Data.System.FormField.FormFieldModelV10 psqlFormFieldModelV10)
        {
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);

            xxamLabelFormFieldViewV10.Label = psqlFormFieldModelV10.mstrLabel;
        }

        protected override string DisplayValueString
        {
            get
            {
                return xxamFormFieldValueLabel.Text;
            }
            set
            {
                // While the flag is set, OnXxamFormFieldValueLabel_Completed raises nothing, so
                // programmatic updates are not reported as user edits. Clearing it afterwards lets
                // later OK clicks raise changes again.
                this.FieldValueChangeEventIsDisabled = true;
                xxamFormFieldValueLabel.Text = value;
                this.FieldValueChangeEventIsDisabled = false;
            }
        }

        private void OnXxamFormFieldValueLabel_Completed()
        {
            // A change is raised only when the field is editable, notifications are not
            // suppressed, and the label text differs from ValueString. For example, pressing OK
            // with unchanged text raises nothing.
            if (!IsReadOnly
            && !this.FieldValueChangeEventIsDisabled
            && DisplayValueString != this.ValueString)
            {
                FieldValueChanged(this.Value, xxamFormFieldValueLabel.Text);
            }
        }

        public override bool IsReadOnly
        {
            set
            {
                base.IsReadOnly = value;

                // Reads the value back through the base getter, so the colours follow what the
                // base actually stores.
                if (IsReadOnly)
                {
                    xxamFieldReadonlyValueFrame.BackgroundColor = (Color)Application.Current.Resources["BGColorLight"];
                    xxamFieldReadonlyValueFrame.BorderColor = Color.Transparent;
                }
                else
                {
                    xxamFieldReadonlyValueFrame.BackgroundColor = Color.White;
                    xxamFieldReadonlyValueFrame.BorderColor = Color.FromHex("#8c8c8c");
                }
            }
        }

        public async void OnXxamNotesExpandedViewOKButton_Clicked(object sender, EventArgs e)
        {
            if (!IsReadOnly)
            {
                // Looks up the editor inside the expanded view created by the latest tap.
                var xxamNotesExpandedViewEditor = mxamNotesFormFieldExpandedViewV10.FindByName<Editor>("xxamNotesExpandedViewEditor");

                if (xxamNotesExpandedViewEditor != null)
                {
                    xxamFormFieldValueLabel.Text = xxamNotesExpandedViewEditor.Text;
                    OnXxamFormFieldValueLabel_Completed();
                }
            }

            // The overlay is hidden even when the field is read-only, so OK also works as a close
            // button.
            await ActiveSystemFormPageV10.ToggleOverlayVisibility(false);
        }

        public async void OnXxamNotesExpandedViewCancelButton_Clicked(object sender, EventArgs e)
        {
            await ActiveSystemFormPageV10.ToggleOverlayVisibility(false);
        }

        async void OnXxamFieldValueLabel_Tapped(object sender, EventArgs e)
        {
            // The handler runs only when StartUIEvent returns true. After that, the finally block
            // always calls EndUIEvent, even when loading throws.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    var xxamSystemFormOverlayStackLayout = ActiveSystemFormPageV10.FindByName<StackLayout>("xxamSystemFormOverlayStackLayout");
                    var xamSystemFormOverlayTitleLabel = ActiveSystemFormPageV10.FindByName<Label>("xxamOverlayTitleLabel");

                    // A new expanded view is created on every tap and replaces the previous one,
                    // both in the field and in the overlay.
                    mxamNotesFormFieldExpandedViewV10 = MobileProVersionFactory.CreateVersionedObject<NotesFormFieldExpandedViewV10>();
                    mxamNotesFormFieldExpandedViewV10.Initialize(this.xxamFormFieldValueLabel.Text, this, false);

                    // Add the notes view.
                    xxamSystemFormOverlayStackLayout.Children.Clear();
                    xxamSystemFormOverlayStackLayout.Children.Add(mxamNotesFormFieldExpandedViewV10);

                    // Show the overlay
                    var xxamNotesExpandedViewEditor = mxamNotesFormFieldExpandedViewV10.FindByName<Editor>("xxamNotesExpandedViewEditor");
                    var xxamNotesExpandedViewOKButton = mxamNotesFormFieldExpandedViewV10.FindByName<Button>("xxamNotesExpandedViewOKButton");
                    await ActiveSystemFormPageV10.ToggleOverlayVisibility(true);

                    xamSystemFormOverlayTitleLabel.Text = msqlFormFieldModelV10.mstrLabel;
                    xxamNotesExpandedViewOKButton.Focus();
                }
                catch (Exception pEx)
                {
                    // Any failure in building or showing the overlay is shown as an error dialog
                    // rather than escaping this async void handler.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error Loading Notes Viewer", pEx, StatusMessageType.Generic);
                }
                finally { MobileProApp.Instance.EndUIEvent(); }
            }
        }
    }
}
