/*
 * Tab states numbered from 1: COLLAPSED is 1, EXPANDED is 2.
 */
namespace Ralrivel.MobilePro.Data.System.FormTab
{
    public enum ExpandCollapseState
    {
        COLLAPSED = 1, EXPANDED = 2
    }
}
