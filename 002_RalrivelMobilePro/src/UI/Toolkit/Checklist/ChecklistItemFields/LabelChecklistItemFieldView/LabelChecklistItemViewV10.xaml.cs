/*
 * Code-behind for a compiled-XAML checklist label view; it only loads its markup on top of the
 * shared base view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.LabelChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelChecklistItemViewV10 : Checklist.ChecklistItemFieldView.ChecklistItemFieldViewV10
    {
        public LabelChecklistItemViewV10()
        {
            // Builds the controls declared in the paired XAML; without this call the view shows
            // none of its markup.
            InitializeComponent();
        }
    }
}
