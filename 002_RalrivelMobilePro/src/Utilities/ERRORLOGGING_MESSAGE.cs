/*
 * Message key strings for logging an error, showing an error and showing a status; each value is
 * distinct, so the three can be told apart.
 */
namespace Ralrivel.MobilePro.Utilities
{
    public static class ERRORLOGGING_MESSAGE
    {
        public const string LOGERROR = "ERRORSEVERITY_MESSAGE__LOGERROR";
        public const string SHOWERROR = "ERRORSEVERITY_MESSAGE__SHOWERROR";
        public const string SHOWSTATUS = "ERRORSEVERITY_MESSAGE__SHOWSTATUS";
    }
}
