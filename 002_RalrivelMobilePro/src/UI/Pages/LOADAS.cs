/*
 * Ways a page can be loaded; CHILD is set to zero, so it is the default.
 */
namespace Ralrivel.MobilePro.UI.Pages
{
    public enum LOADAS
    {
        CHILD = 0,
        ROOTPAGE,
        REPLACECURRENTPAGE
    }
}
