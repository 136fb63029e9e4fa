/*
 * String keys for app-wide messages about loading, logout, server data sync and a custom URL; the
 * sender and the listener must use the same constant.
 */
namespace Ralrivel.MobilePro
{
    public static class MOBILEPROAPP_MESSAGE
    {
        public const string LOADING = "MOBILEPROAPP_MESSAGE__LOADING";

        public const string MOBILEPROAPP_MESSAGE__LOGGEDOUT = "MAINPAGEV1_MESSAGE__LOGGEDOUT"; //trigger the logout of a user

        public const string MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC = "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC";

        public const string MOBILEPROAPP_MESSAGE__CUSTOMURLINVOKED = "MOBILEPROAPP_MESSAGE__MOBILEPROAPP_MESSAGE__CUSTOMURLINVOKED";
    }
}
