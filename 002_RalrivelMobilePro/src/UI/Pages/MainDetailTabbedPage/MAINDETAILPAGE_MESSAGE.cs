/*
 * Holds string keys that name messages for loading, unloading and setting the current page of the
 * main detail tabbed page. The values are plain literals, so sender and receiver match only when
 * both use the same constant.
 */
namespace Ralrivel.MobilePro.UI.Pages.MainDetailTabbedPage
{
    public class MAINDETAILPAGE_MESSAGE
    {
        #region MAINDETAILPAGE Constants

        //LOADPAGE message to load a current page
        public const string LOADPAGE = "MAINDETAILPAGEV1_MESSAGE__LOADPAGE";

        public const string PAGELOADED = "MAINDETAILPAGEV1_MESSAGE__PAGELOADED";



        public const string UNLOADPAGE = "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGE";

        public const string UNLOADPAGENOCHECK = "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK";





        public const string SETCURRENTPAGE = "MAINDETAILPAGEV1_MESSAGE__SETCURRENTPAGE";




        /// <summary>
        /// The value ends in PAGEADDED, not CENTERPAGEADDED, so refer to this constant rather than
        /// rebuilding the string from its name.
        /// </summary>
        public const string CENTERPAGEADDED = "MAINDETAILPAGEV1_MESSAGE__PAGEADDED";

        /// <summary>
        /// Same as above: the value ends in PAGEREMOVED.
        /// </summary>
        public const string CENTERPAGEREMOVED = "MAINDETAILPAGEV1_MESSAGE__PAGEREMOVED";




        public const string SETMENUPAGEASCURRENTPAGE = "MAINDETAILPAGEV1_MESSAGE__SETMENUPAGEASCURRENTPAGE";

        public const string SETCENTERPAGEASCURRENTPAGE = "MAINDETAILPAGEV1_MESSAGE__SETCENTERPAGEASCURRENTPAGE";

        public const string SETHISTORYPAGEASCURRENTPAGE = "MAINDETAILPAGEV1_MESSAGE__SETHISTORYPAGEASCURRENTPAGE";


        public const string SUBSCRIBETOPREVIEWREPORT = "MAINDETAILPAGEV10_MESSAGE__SUBSCRIBETOPREVIEWREPORT";
        #endregion
    }
}
