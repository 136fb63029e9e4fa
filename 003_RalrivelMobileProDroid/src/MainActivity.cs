using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Dependencies;
using Ralrivel.MobilePro.Droid.Core;
using Ralrivel.MobilePro.Droid.Dependencies;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralrivel.MobilePro.Droid
{
    /// <summary>
    /// The activity Android starts when the app is opened: it sets up Xamarin.Forms, registers the
    /// Android implementations of the app's platform services and loads MobileProApp.
    /// </summary>
    [Activity(Label = "MobilePro", MainLauncher = true, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "fpmobilepro")]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Completed with the result intent of a picture pick (null when cancelled).
        /// </summary>
        internal TaskCompletionSource<Intent> mtcsPickImageResult;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);

            DependencyService.Register<IFileHelper, FileHelper>();
            DependencyService.Register<IImageHelper, ImageHelper>();
            DependencyService.Register<ICalendarIntegrationManager, CalendarIntegrationManager>();
            DependencyService.Register<IFirebaseAnalyticsService, FirebaseAnalyticsService>();
            DependencyService.Register<IAppVersionProvider, AppVersionProvider>();
            DependencyService.Register<IUtilities, AndroidUtilities>();
            DependencyService.Register<ILocalNotificationManager, LocalNotificationManager>();
            DependencyService.Register<IPicturePicker, PicturePickerImplementation>();
            DependencyService.Register<IGeolocationBackgroundService, GeolocationBackgroundService>();

            LoadApplication(new MobileProApp());
        }

        /// <summary>
        /// A fpmobilepro:// link opened while the app runs (a calendar event's link, the PaySimple
        /// app's reply) goes to the app, which opens what it names.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            if (intent?.Data != null)
            {
                MessagingCenter.Send<object, string>(this, MOBILEPROAPP_MESSAGE.MOBILEPROAPP_MESSAGE__CUSTOMURLINVOKED, intent.DataString);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == PicturePickerImplementation.cintPickImageRequestCode)
            {
                mtcsPickImageResult?.TrySetResult(resultCode == Result.Ok ? data : null);
            }
        }
    }
}
