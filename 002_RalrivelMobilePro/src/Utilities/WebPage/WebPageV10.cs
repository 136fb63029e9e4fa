using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Ralrivel.MobilePro.Utilities.WebPage
{
    /// <summary>
    /// Opens a web page (an About page link or a menu entry of type web page) in the device's
    /// browser.
    /// </summary>
    public class WebPageV10
    {
        /// <summary>
        /// A link without a scheme (www.example.com) is taken as http.
        /// </summary>
        public string FormatWebPageURL(string pstrURL)
        {
            string strURL = pstrURL.Trim();

            if (!strURL.Contains("://"))
            {
                strURL = "http://" + strURL;
            }

            return strURL;
        }

        /// <summary>
        /// Wraps every failure in a MobileProException, so callers catch a single exception type.
        /// </summary>
        public async Task OpenWebPageAsync(string pstrURL)
        {
            try
            {
                await Launcher.OpenAsync(pstrURL);
            }
            catch (Exception ex)
            {
                throw new MobileProException("Unable to open web page " + pstrURL + ".", ex, StatusMessageType.Generic);
            }
        }
    }
}
