using Ralrivel.MobilePro.Core;

namespace Ralrivel.MobilePro.Droid.Dependencies
{
    /// <summary>
    /// The installed app version: the version name of the app's package.
    /// </summary>
    public class AppVersionProvider : IAppVersionProvider
    {
        public string AppVersion
        {
            get
            {
                Android.Content.Context andContext = Android.App.Application.Context;

                return andContext.PackageManager.GetPackageInfo(andContext.PackageName, 0).VersionName;
            }
        }
    }
}
