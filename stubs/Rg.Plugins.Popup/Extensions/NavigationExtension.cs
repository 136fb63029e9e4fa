// Stand-in for Rg.Plugins.Popup's Rg.Plugins.Popup.Extensions namespace (package not served here). The
// files only import it (no PushPopupAsync/PopPopupAsync is called), so it holds one internal type.
namespace Rg.Plugins.Popup.Extensions
{
    internal static class NavigationExtension
    {
    }
}
