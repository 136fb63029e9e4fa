/*
 * Exposes the app version string from a platform IAppVersionProvider, resolved once through the
 * Xamarin DependencyService in the static constructor, and splits it into numeric parts for a
 * zero-padded release text.
 */
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Core
{


    public static class MobileProAppVersion
    {
        static IAppVersionProvider miAppVersionProvider;

        static MobileProAppVersion()
        {
            miAppVersionProvider = DependencyService.Get<IAppVersionProvider>();
        }

        public static string AppVersion { get { return miAppVersionProvider.AppVersion; } }
        /// <summary>
        /// Each part parses AppVersion again, so the string needs at least three dot-separated
        /// integer parts. For example, "2.5.13" gives 2, 5 and 13 and the release text
        /// "002.005.013".
        /// </summary>
        public static int MobileProAppVersionNumber { get { return int.Parse(AppVersion.Split('.')[0]); } }
        public static int MobileProAppNumber { get { return int.Parse(AppVersion.Split('.')[1]); } }
        public static int MobileProAppBuildNumber { get { return int.Parse(AppVersion.Split('.')[2]); } }

        public static string MobileProAppReleaseNumberText
        {
            get
            {
                return string.Format("{0:D3}.{1:D3}.{2:D3}", MobileProAppVersionNumber, MobileProAppNumber, MobileProAppBuildNumber);
            }
        }

    }
}
