/*
 * Plain mutable holder for two strings, a display label and a menu group.
 */
namespace Ralrivel.MobilePro.UI.Pages.MenuPage
{
    public class MenuBreadCrumbItem
    {
        public MenuBreadCrumbItem()
        {
        }

        public string DisplayLabel { get; set; }
        public string MenuGroup { get; set; }
    }
}
