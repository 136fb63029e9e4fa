using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceHub;
using RalrivelServer;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Device
{
    /// <summary>
    /// Every test that drives the app shares one device and one server, in this collection: the app is
    /// one process-wide instance (Application.Current, MessagingCenter), as on a phone.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection : ICollectionFixture<DeviceSession>
    {
    }

    /// <summary>
    /// The app started the way Android starts it (MainActivity on the stand-in device) against the server
    /// stand-in on this machine. The screen seen at start is kept; SignIn takes the seed user through the
    /// terms popup and the first sync to the menu once, for the tests that work inside the app.
    /// </summary>
    public class DeviceSession : IDisposable
    {
        public const string cstrUserID = "tech";
        public const string cstrPassword = "tech123";

        public RalrivelServerHost Server { get; }
        public AndroidDevice.Device Device { get; } = new AndroidDevice.Device();
        public string StartScreen { get; }
        public bool SignedIn { get; private set; }
        private bool mblnLocationDisclosureWaitedOut;

        public DeviceSession()
        {
            var tcpFreePort = new TcpListener(IPAddress.Loopback, 0);
            tcpFreePort.Start();
            int intPort = ((IPEndPoint)tcpFreePort.LocalEndpoint).Port;
            tcpFreePort.Stop();
            Server = new RalrivelServerHost(intPort, Path.Combine(AppContext.BaseDirectory, "seed.sql"));
            Server.Start();

            AndroidDevice.Device.UseStorage(Path.Combine(Path.GetTempPath(), "device-test-" + Guid.NewGuid().ToString("N")));
            Assert.True(Device.Start(out string strMessage), strMessage);
            StandInDevice.SendInput("permission", "granted");
            StartScreen = WaitFor("page: LoginPage");
        }

        /// <summary>Signs in as the seed user and agrees to the terms, once; returns the screen on the menu.</summary>
        public string SignIn()
        {
            if (!SignedIn)
            {
                StandInDevice.SendInput("permission", "granted");
                Do("type xxamRalrivelServerURLEntry " + Server.ServerURL);
                Do("type xxamUserIDEntry " + cstrUserID);
                Do("type xxamUserPasswordEntry " + cstrPassword);
                Do("tap xxamLoginButton");
                WaitFor("xxamAgreeButton");
                Do("tap xxamAgreeButton");
                WaitFor("page: MenuPageV10", 90);
                SignedIn = true;
            }
            return Device.ShowScreen();
        }

        /// <summary>
        /// Signs in if needed, then goes back to the main menu's first level with no popup or dialog open, closed top
        /// first as a person closes them: the location disclosure by its OK (back does not close it), error popups by
        /// theirs; returns that screen. The disclosure comes about 5 s after the first main page loads, until it is
        /// acknowledged once on the device, so the first Home waits it out.
        /// </summary>
        public string Home()
        {
            SignIn();
            for (Stopwatch sysStopwatch = Stopwatch.StartNew(); !mblnLocationDisclosureWaitedOut && !Device.ShowScreen().Contains("\nGPSTrackingDisclosurePageV10\n") && sysStopwatch.Elapsed < TimeSpan.FromSeconds(10);)
            {
                Thread.Sleep(250);
            }
            mblnLocationDisclosureWaitedOut = true;
            string strScreen = Device.ShowScreen();
            for (int i = 0; i < 10 && (!strScreen.Contains("page: MenuPageV10") || strScreen.Contains("--- popups ---") || StandInDevice.OpenDialogs.Count > 0); i++)
            {
                strScreen = StandInDevice.OpenDialogs.Count == 0 && strScreen.LastIndexOf("\nGPSTrackingDisclosurePageV10\n") > strScreen.LastIndexOf("\nErrorPageV10\n") ? Do("tap OK")
                    : strScreen.Contains("xxamErrorOKButton") ? Do("tap xxamErrorOKButton") : Do("back");
            }
            if (strScreen.Contains("Label Main \"Home\" (tappable)") && strScreen.Contains("xxamMenuBreadCrumbStackLayout") && !strScreen.Contains("Label xxamMenuEntryItemLabel \"Appointments\""))
            {
                strScreen = Do("tap Home");
            }
            return strScreen;
        }

        /// <summary>Carries out one device command (tap, type, back, answer, an input ...) and returns the screen after it.</summary>
        public string Do(string pstrCommand) => Device.Execute(pstrCommand);

        /// <summary>Waits until the screen shows the text; the test fails with the last screen when it does not in time.</summary>
        public string WaitFor(string pstrText, int pintSeconds = 30)
        {
            string strScreen = Device.ShowScreen();
            Stopwatch sysStopwatch = Stopwatch.StartNew();
            while (!strScreen.Contains(pstrText) && sysStopwatch.Elapsed < TimeSpan.FromSeconds(pintSeconds))
            {
                Thread.Sleep(250);
                strScreen = Device.ShowScreen();
            }
            Assert.True(strScreen.Contains(pstrText), $"'{pstrText}' not on the screen:{Environment.NewLine}{strScreen}");
            return strScreen;
        }

        public void Dispose() => Server.Dispose();
    }
}
