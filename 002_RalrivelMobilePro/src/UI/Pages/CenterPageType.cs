/*
 * Lists the kinds of content a center page can hold; UNDEFINED is zero, the default.
 */
namespace Ralrivel.MobilePro.UI.Pages
{
    public enum CenterPageType
    {
        UNDEFINED,
        WEBPAGE,
        FORM,
        TABLE,
        NAVSTACKPAGE,
        CHECKLIST,
        EXTERNALAPP,
        MAP
    }
}
