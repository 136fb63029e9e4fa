using Xunit;

namespace Ralrivel.MobilePro.Tests.Device
{
    /// <summary>
    /// The app started the way Android starts it: the launcher activity (MainActivity) on the
    /// stand-in device.
    /// </summary>
    [Collection("Device")]
    public class AppStartTests
    {
        private readonly DeviceSession mfptSession;

        public AppStartTests(DeviceSession pfptSession) => mfptSession = pfptSession;

        [Fact]
        public void MainActivityStartsTheAppOnTheLoginPage()
        {
            Assert.Contains("page: LoginPage", mfptSession.StartScreen);
            Assert.Contains("Entry xxamRalrivelServerURLEntry", mfptSession.StartScreen);
            Assert.Contains("Button xxamLoginButton \"Login\"", mfptSession.StartScreen);
        }
    }
}
