using Ralrivel.MobilePro.Tests.Device;
using Xunit;

namespace Ralrivel.MobilePro.Tests.UI
{
    /// <summary>
    /// A menu entry of type web page, tapped on the device.
    /// </summary>
    [Collection("Device")]
    public class WebPageMenuEntryTests
    {
        private readonly DeviceSession mfptSession;

        /// <summary>
        /// The "Device" collection supplies one shared session, so these tests run one after
        /// another on the same device.
        /// </summary>
        public WebPageMenuEntryTests(DeviceSession pfptSession)
        {
            mfptSession = pfptSession;
        }

        [Fact]
        public void WebPageEntryOpensItsAddressInTheBrowser()
        {
            // Returning home first makes the menu tap independent of where the previous test left
            // the screen.
            mfptSession.Home();

            string strScreen = mfptSession.Do("tap Support Website");

            Assert.Contains("[uri] https://support.ralrivel.example/mobilepro", strScreen);
        }
    }
}
