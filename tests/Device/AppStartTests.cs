using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DeviceHub;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Device
{
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }

    /// <summary>
    /// The app started the way Android starts it: the launcher activity (MainActivity) on the
    /// stand-in device.
    /// </summary>
    [Collection("Device")]
    public class AppStartTests
    {
        [Fact]
        public void MainActivityStartsTheAppOnTheLoginPage()
        {
            AndroidDevice.Device.UseStorage(Path.Combine(Path.GetTempPath(), "device-test-" + Guid.NewGuid().ToString("N")));
            AndroidDevice.Device devAndroid = new AndroidDevice.Device();

            Assert.True(devAndroid.Start(out string strMessage), strMessage);
            StandInDevice.SendInput("permission", "granted");

            string strScreen = devAndroid.ShowScreen();
            Stopwatch sysStopwatch = Stopwatch.StartNew();
            while (!strScreen.Contains("page: LoginPage") && sysStopwatch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(250);
                strScreen = devAndroid.ShowScreen();
            }

            Assert.Contains("page: LoginPage", strScreen);
            Assert.Contains("Entry xxamRalrivelServerURLEntry", strScreen);
            Assert.Contains("Button xxamLoginButton \"Login\"", strScreen);
        }
    }
}
