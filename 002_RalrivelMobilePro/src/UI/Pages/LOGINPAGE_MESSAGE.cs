/*
 * Holds a constant login page message key; its prefix keeps it apart from other message keys.
 */
namespace Ralrivel.MobilePro.UI.Pages
{
    public static class LOGINPAGE_MESSAGE
    {
        public const string LOGGEDIN = "LOGINPAGE_MESSAGE__LOGGEDIN";
    }
}
