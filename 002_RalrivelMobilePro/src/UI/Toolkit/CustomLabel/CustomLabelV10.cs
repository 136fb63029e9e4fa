/*
 * A Label that copies its own text on a long press. The constructor attaches a LongPressEffectV10
 * whose LongPressAction calls On_LongPressed, which copies the sender's Text to the clipboard and
 * shows a status message through the app's main page.
 */
using System;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomLabel
{
    public class CustomLabelV10 : Label
    {
        public CustomLabelV10() : base()
        {
            LongPressEffectV10 loLongPressEffectV10 = new LongPressEffectV10();
            loLongPressEffectV10.LongPressAction += On_LongPressed;
            this.Effects.Add(loLongPressEffectV10);
        }

        public async void On_LongPressed(object sender, EventArgs args)
        {
            // Only a CustomLabelV10 sender triggers the copy; any other sender is ignored.
            if (sender is CustomLabelV10)
            {
                await Clipboard.SetTextAsync((sender as CustomLabelV10).Text);
                MobileProApp.Instance.MainMobileProBasePage.ShowStatusMessage("Text copied to clipboard.", ErrorSeverity.Error, StatusMessageType.Generic);
            }
        }
    }
}
