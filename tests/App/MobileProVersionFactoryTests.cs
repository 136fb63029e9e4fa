using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Services.MobileDBSchemaSVC;
using Ralrivel.MobilePro.Utilities;
using Xunit;

namespace Ralrivel.MobilePro.Tests.App
{
    /// <summary>
    /// The versioned class the factory builds for a server's MobileProVersion
    /// (MobileDBSchemaSVC has V10, V11, V15, V21, V23, V24 and V25).
    /// </summary>
    public class MobileProVersionFactoryTests
    {
        [Fact]
        public void HighestVersionNotAboveTheServersIsBuilt()
        {
            Assert.IsType<MobileDBSchemaSVCV21>(MobileProVersionFactory.CreateVersionedObject(typeof(MobileDBSchemaSVCV10), MobileProVersion.TWENTYTWO));
            Assert.IsType<MobileDBSchemaSVCV23>(MobileProVersionFactory.CreateVersionedObject(typeof(MobileDBSchemaSVCV10), MobileProVersion.TWENTYTHREE));
        }

        [Fact]
        public void RequestedVersionAboveTheServersIsRefused()
        {
            Assert.Throws<MobileProException>(() => MobileProVersionFactory.CreateVersionedObject(typeof(MobileDBSchemaSVCV15), MobileProVersion.TWELVE));
        }
    }
}
