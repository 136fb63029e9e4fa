using System.Net;

namespace Ralrivel.MobilePro.Utilities
{
    /// <summary>
    /// Network facts of this device.
    /// </summary>
    public class SOAPWebServices
    {
        /// <summary>
        /// The IP addresses of this machine; empty when it has none.
        /// </summary>
        public static IPAddress[] GetHostAddress()
        {
            return Dns.GetHostAddresses(Dns.GetHostName());
        }
    }
}
