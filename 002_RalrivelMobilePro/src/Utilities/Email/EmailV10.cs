/*
 * Opens the device's email composer with a prepared message through Xamarin.Essentials, and wraps
 * any failure in a MobileProException with a readable message.
 */
using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.Utilities.Email {
    class EmailV10 {

        public async Task ComposeEmailAsync(EmailMessage psysEmailMessage) {

                // The specific catch must stay before the general one, or unsupported devices
                // would get the generic message.
                try {
                    await Xamarin.Essentials.Email.ComposeAsync(psysEmailMessage);
                }
                catch (FeatureNotSupportedException fEx) {
                    throw new MobileProException("Email is not supported on this device",fEx,StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
                catch (Exception ex) {
                    // Any other error is wrapped here, and the original exception is kept as the
                    // inner exception.
                    throw new MobileProException("Unable to compose email.",
                        ex,
                        StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
                }
        }
    }
}
