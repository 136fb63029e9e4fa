/*
 * Describes one master page menu entry as a title, an icon source and an ID, each publicly
 * settable.
 */
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Pages.MainMasterPage
{
    public class MasterPageItem
    {
        public string Title { get; set; }

        public string IconSource { get; set; }

        public string ID { get; set; }
    }
}
