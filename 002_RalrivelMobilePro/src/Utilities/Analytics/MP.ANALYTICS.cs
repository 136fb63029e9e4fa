/*
 * Defines the names of analytics events as string constants. They cover profile, logout, page
 * load, tab, sync summary, menu, report preview and cached-page events. Each value is lowercase
 * text joined by underscores. As C# constants, the values are compiled into any code that refers
 * to them.
 */
namespace Ralrivel.MobilePro.Utilities.Analytics
{
    /// <summary>
    /// Holds only public constants and no instance state.
    /// </summary>
    public class ANALYTICS_EVENTS
    {
        public const string cstrPROFILE_RESET = "profile_reset";

        public const string cstrPROFILE_ADD = "profile_add";

        public const string cstrLOGOUT = "logout";

        public const string cstrFORM_LOAD = "form_load";

        public const string cstrTABLE_LOAD = "table_load";

        public const string cstrCHECKLSIT_LOAD = "checklist_load";

        public const string cstrMAP_LOAD = "map_load";

        public const string cstrCENTER_PAGE_TITLE_TAP = "center_page_title_tap";

        public const string cstrTABLE_TAB_CHANGED = "table_tab_changed";

        public const string cstrSYNC_SUMMARY = "sync_summary";

        public const string cstrATTACHMENT_SYNC_SUMMARY = "attachment_sync_summary";

        public const string cstrCONTEXT_MENU_SHOW = "context_menu_show";

        public const string cstrPREVIEW_REPORT_SHOW = "preview_report_show";

        public const string cstrCACHED_PAGES_REMOVED = "cached_pages_removed";
    }
}
