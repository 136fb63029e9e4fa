using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.TextChecklistItemFieldView
{
    /// <summary>
    /// A checklist item answered with free text.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
    {
        public TextChecklistItemFieldViewV10()
        {
            // Builds the controls declared in the XAML; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
