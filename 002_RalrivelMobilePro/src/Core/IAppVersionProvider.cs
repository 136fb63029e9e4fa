/*
 * Contract exposing the app's version as a read-only string.
 */
namespace Ralrivel.MobilePro.Core
{
    public interface IAppVersionProvider
    {
        string AppVersion { get; }
    }
}
