// Stand-in for Rg.Plugins.Popup's Rg.Plugins.Popup.Popup (package not served here): what the platform
// sends to the popup stack. The device calls it for its back button and for a tap on a popup's background.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        static PopupNavigationImpl Navigation => (PopupNavigationImpl)PopupNavigation.Instance;

        /// <summary>The back button: goes to the top popup's OnBackButtonPressed; when that returns false the
        /// popup is removed. With no popup shown, pactBackPressedHandler (the page's own back) runs and the
        /// result is false. Call it on the device's UI thread.</summary>
        public static bool SendBackPressed(Action pactBackPressedHandler = null)
        {
            PopupPage popTop = Navigation.PopupStack.LastOrDefault();
            if (popTop == null)
            {
                pactBackPressedHandler?.Invoke();
                return false;
            }
            bool blnHandled;
            PopupNavigationImpl.BackPress fptPrevious = PopupNavigationImpl.mthdBackPress.Value;
            PopupNavigationImpl.mthdBackPress.Value = new PopupNavigationImpl.BackPress(popTop);
            try
            {
                blnHandled = popTop.SendBackButtonPressed();
            }
            finally
            {
                PopupNavigationImpl.mthdBackPress.Value = fptPrevious;
            }
            if (!blnHandled) Navigation.RemoveIfShownAsync(popTop);
            return true;
        }

        /// <summary>A tap on the dimmed background of the top popup: removes it when CloseWhenBackgroundIsClicked.
        /// False when no popup is shown.</summary>
        public static bool SendBackgroundClicked()
        {
            PopupPage popTop = Navigation.PopupStack.LastOrDefault();
            if (popTop == null) return false;
            if (popTop.CloseWhenBackgroundIsClicked) Navigation.RemoveIfShownAsync(popTop);
            return true;
        }
    }
}
