/*
 * Page modes with explicit numbers; 3 and 5 are unused, so the values are not contiguous.
 */
namespace Ralrivel.MobilePro.UI.Pages
{
    public enum MODE
    {
        INQUIRE = 0,
        ADD,
        MODIFY = 2,
        TRANSITION = 4,
        DEFAULT = 6,
        /// <summary>
        /// TABLEROW and SELECTLISTQUICKADD follow DEFAULT, so they take 7 and 8.
        /// </summary>
        TABLEROW,
        SELECTLISTQUICKADD
    }
}
