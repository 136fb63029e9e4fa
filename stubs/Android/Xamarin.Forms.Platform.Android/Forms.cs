// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init and its platform services: main-thread dispatch onto
// the device's UI thread (DeviceHub.StandInDevice), timers, the animation ticker, named sizes, the screen,
// the application store, and the alert, action sheet and prompt dialogs of pages, shown on the device.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using DeviceHub;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object mobjSubscriber = new object();

        public static bool IsInitialized { get; private set; }

        public static void Init(Context pandActivity, Bundle pandBundle)
        {
            Device.PlatformServices = new AndroidPlatformServices(pandActivity);
            Device.Info = new AndroidDeviceInfo();
            // Always Phone here; Xamarin.Forms on Android picks Tablet on large screens.
            Device.SetIdiom(TargetIdiom.Phone);
            // Always left to right here; Android takes it from the device's layout direction.
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Registrar.RegisterAll(new[] { typeof(HandlerAttribute) });
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();

            if (!IsInitialized)
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(mobjSubscriber, Page.AlertSignalName, async (page, args) =>
                    args.SetResult(await StandInDevice.Ask("alert", args.Title, args.Message, args.Accept, args.Cancel) == args.Accept && args.Accept != null));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(mobjSubscriber, Page.ActionSheetSignalName, async (page, args) =>
                    args.SetResult(await StandInDevice.Ask("actionsheet", args.Title, null, new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel }).ToArray())));
                MessagingCenter.Subscribe<Page, PromptArguments>(mobjSubscriber, Page.PromptSignalName, async (page, args) =>
                {
                    DeviceDialog dlgPrompt = null;
                    void Opened(DeviceDialog pdlgDialog) => dlgPrompt = pdlgDialog;
                    StandInDevice.DialogOpened += Opened;
                    var tskAnswer = StandInDevice.Ask("prompt", args.Title, args.Message, args.Accept, args.Cancel);
                    StandInDevice.DialogOpened -= Opened;
                    dlgPrompt.Text = args.InitialValue;
                    args.SetResult(await tskAnswer == args.Accept ? dlgPrompt.Text : null);
                });
            }
            IsInitialized = true;
        }
    }

    /// <summary>The device's text styles (Device.Styles), in Android's text sizes.</summary>
    class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary
        {
            [Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title),
            [Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle),
            [Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body),
            [Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption),
            [Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium),
            [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small),
        };

        static Style LabelStyle(NamedSize penmSize) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(penmSize, typeof(Label)) } } };
    }

    /// <summary>The screen of the device: a 1080 x 1920 pixel phone at 2.625 pixels per unit.</summary>
    class AndroidDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed size in this stub; Android reports the device's real display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
        public override double ScalingFactor => 2.625;
    }

    class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient msysHttpClient = new HttpClient();
        readonly Context mandActivity;

        public AndroidPlatformServices(Context pandActivity) { mandActivity = pandActivity; }

        public bool IsInvokeRequired => !StandInDevice.IsUIThread();
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here; on Android it follows the device's dark theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action pactAction) => StandInDevice.BeginInvokeOnUIThread(pactAction);
        public Ticker CreateTicker() => new AndroidTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string pstrInput) => GetMD5Hash(pstrInput);

        public string GetMD5Hash(string pstrInput)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(pstrInput)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's text sizes in units; entry fields are larger by default.</summary>
        public double GetNamedSize(NamedSize penmSize, Type psysTargetElementType, bool pblnUseOldSizes)
        {
            switch (penmSize)
            {
                case NamedSize.Default:
                    return typeof(Entry).IsAssignableFrom(psysTargetElementType) || typeof(Editor).IsAssignableFrom(psysTargetElementType) || typeof(SearchBar).IsAssignableFrom(psysTargetElementType) ? 18 : 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: throw new ArgumentOutOfRangeException(nameof(penmSize));
            }
        }

        public Color GetNamedColor(string pstrName) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri psysUri, CancellationToken psysCancellationToken)
        {
            var msg = await msysHttpClient.GetAsync(psysUri, psysCancellationToken).ConfigureAwait(false);
            return msg.IsSuccessStatusCode ? await msg.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorageFile();

        /// <summary>
        /// Only shows the URI; Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri psysUri) => StandInDevice.Show("uri", psysUri.ToString());

        /// <summary>Calls CALLBACK on the UI thread every INTERVAL while it returns true.</summary>
        public void StartTimer(TimeSpan psysInterval, Func<bool> pfncCallback)
        {
            Timer sysTimer = null;
            sysTimer = new Timer(_ => StandInDevice.BeginInvokeOnUIThread(() =>
            {
                if (pfncCallback()) sysTimer.Change(psysInterval, Timeout.InfiniteTimeSpan);
                else sysTimer.Dispose();
            }), null, psysInterval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => (mandActivity as Android.App.Activity)?.Finish();

        /// <summary>The size of an element's native view; the device draws no native views, so it takes no room.</summary>
        public SizeRequest GetNativeSize(VisualElement pxamView, double pdblWidthConstraint, double pdblHeightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>Drives animations: signals every 16 ms on the UI thread while enabled.</summary>
    class AndroidTicker : Ticker
    {
        Timer msysTimer;

        protected override void EnableTimer() =>
            msysTimer = new Timer(_ => StandInDevice.BeginInvokeOnUIThread(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            msysTimer?.Dispose();
            msysTimer = null;
        }
    }

    /// <summary>The app's private files (Application.Properties), in the device's app-data folder.</summary>
    class AppStorageFile : IIsolatedStorageFile
    {
        static string Folder => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".isolated-storage")).FullName;

        public Task CreateDirectoryAsync(string pstrPath) => Task.FromResult(Directory.CreateDirectory(Path.Combine(Folder, pstrPath)));
        public Task<bool> GetDirectoryExistsAsync(string pstrPath) => Task.FromResult(Directory.Exists(Path.Combine(Folder, pstrPath)));
        public Task<bool> GetFileExistsAsync(string pstrPath) => Task.FromResult(File.Exists(Path.Combine(Folder, pstrPath)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string pstrPath) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(Folder, pstrPath))));
        public Task<Stream> OpenFileAsync(string pstrPath, FileMode penmMode, FileAccess penmAccess) => Task.FromResult<Stream>(new FileStream(Path.Combine(Folder, pstrPath), penmMode, penmAccess));
        public Task<Stream> OpenFileAsync(string pstrPath, FileMode penmMode, FileAccess penmAccess, FileShare penmShare) => Task.FromResult<Stream>(new FileStream(Path.Combine(Folder, pstrPath), penmMode, penmAccess, penmShare));
    }
}
