/*
 * Extends the V17 authentication response view with RalrivelVersion, read with an empty-string
 * fallback.
 */
using Ralrivel.DataTransferService;

namespace Ralrivel.MobilePro.Services.UserAuthenticationSVC.FMTReadUserAuthenticationInfoIntExpXmlNode
{
    public class FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV19 : FMTReadUserAuthenticationInfoIntExpResponseXmlNodeV17
    {
        public string RalrivelVersion
        {
            get
            {
                // Empty when an older server omits RalrivelVersion.
                return GetValue("RalrivelVersion", string.Empty);
            }
        }
    }
}
