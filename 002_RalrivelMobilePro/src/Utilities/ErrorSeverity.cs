/*
 * Severity levels from Error at 0 to Verbose at 3; ShowStatusMessage uses Info when no severity is
 * given.
 */
namespace Ralrivel.MobilePro.Utilities 
{
    public enum ErrorSeverity
    {

        Error = 0,
        Warning = 1,
        Info = 2,
        Verbose = 3
    
    }
}
