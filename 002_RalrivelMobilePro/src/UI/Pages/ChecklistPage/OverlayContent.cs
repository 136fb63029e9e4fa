/*
 * The three things a checklist page overlay can show: notes, a signature, or help.
 */
namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public enum OverlayContent
    {
        Notes,
        Signature,
        Help
    }
}
