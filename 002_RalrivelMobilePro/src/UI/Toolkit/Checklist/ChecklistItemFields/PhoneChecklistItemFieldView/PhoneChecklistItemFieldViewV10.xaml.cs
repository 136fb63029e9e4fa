/*
 * A Xamarin.Forms checklist field view whose markup is compiled with the assembly; it loads that
 * markup on construction and leaves entry focus handling to the base view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.PhoneChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneChecklistItemFieldViewV10 : Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView.ChecklistItemFieldViewV10
    {
        public PhoneChecklistItemFieldViewV10()
        {
            // Creates the controls declared in the paired XAML, so named elements are unusable
            // before this call.
            InitializeComponent();
        }

        /// <summary>
        /// Only forwards to the base handler, so focus behaves exactly as in the base view.
        /// </summary>
        protected override void OnXxamEntryField_Focused(object sender, FocusEventArgs e)
        {
            base.OnXxamEntryField_Focused(sender, e);
        }
    }
}
