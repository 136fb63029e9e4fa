using Ralrivel.MobilePro.UI.Pages.CenterPage;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
    public partial class SystemFormPage : CenterPageV10
    {
    }
}
