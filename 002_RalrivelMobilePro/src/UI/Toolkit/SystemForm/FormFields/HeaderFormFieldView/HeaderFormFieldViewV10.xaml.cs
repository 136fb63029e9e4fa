/*
 * Header view that shows a field's caption and value text in two labels looked up by name from its
 * XAML. Initialize takes the caption from a form field model and leaves the value blank until
 * ValueString sets it, while initalize sets both texts directly.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralrivel.MobilePro.Data.System.FormField;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.HeaderFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderFormFieldViewV10 : ContentView
    {
        public HeaderFormFieldViewV10()
        {
            InitializeComponent();
        }

        public void Initialize(FormFieldModelV10 psqlFormFieldModelV10)
        {
            // The abbreviated label wins unless it is null, empty or whitespace only; an
            // abbreviated label of "  " shows mstrLabel instead.
            this.FindByName<Label>("xxamHeaderFormFieldLabel").Text = string.IsNullOrWhiteSpace(psqlFormFieldModelV10.mstrAbbreviatedLabel) ? psqlFormFieldModelV10.mstrLabel : psqlFormFieldModelV10.mstrAbbreviatedLabel;
            // Starts with an empty value, so any text shown before comes only from a later
            // ValueString set.
            this.FindByName<Label>("xxamHeaderFormFieldValueLabel").Text = string.Empty; 
        }

        public void initalize(string pstrLabel, string pstrValue)
        {
            this.FindByName<Label>("xxamHeaderFormFieldLabel").Text = pstrLabel;
            this.FindByName<Label>("xxamHeaderFormFieldValueLabel").Text = pstrValue;
        }

        /// <summary>
        /// Write-only; null is shown as an empty label rather than being passed through.
        /// </summary>
        public string ValueString { set { this.FindByName<Label>("xxamHeaderFormFieldValueLabel").Text = value ?? string.Empty; } }
    }
}
