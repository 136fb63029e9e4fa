/*
 * Four ways to jump between incomplete checklist items, forward or back, all or required only.
 */
namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
    public enum NavigationType
    {
        NextUncomplete,
        NextUncompleteRequired,
        PreviousUncomplete,
        PreviousUncompleteRequired
    }
}
