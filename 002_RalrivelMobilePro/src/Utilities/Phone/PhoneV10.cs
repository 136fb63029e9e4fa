/*
 * Wraps the Xamarin.Essentials phone dialer and SMS composer. Every failure is rethrown as a
 * MobileProException with a short message, the original exception as inner exception, and
 * StatusMessageType.Generic. The catch clauses run most specific first, so a null number and an
 * unsupported device each get their own message, and anything else falls to the generic one.
 */
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;

namespace Ralrivel.MobilePro.Utilities.Phone
{
    class PhoneV10
    {
        public void OpenPhoneDialer(string pstrPhoneNumber)
        {             
            try {                               
                PhoneDialer.Open(pstrPhoneNumber);
            }
            catch (ArgumentNullException e) {
                throw new MobileProException($"Invalid Phone number provided", e, StatusMessageType.Generic);
            }
            catch (FeatureNotSupportedException e) {
                throw new MobileProException($"Phone Dialer is not supported on this device", e, StatusMessageType.Generic);
            }
            catch (Exception e) {
                throw new MobileProException($"Unable to open Phone Dialer.", e, StatusMessageType.Generic);
            }
        }

        public async Task SendSms(string pstrRecipient, string pstrMessageText = "")
        {            
            try {
                // Sms.ComposeAsync opens the device's message composer prefilled with this text
                // and the single recipient, and the user still sends it. The default argument
                // leaves the body empty.
                await Sms.ComposeAsync(new SmsMessage(pstrMessageText, new[] { pstrRecipient }));
            }
            catch (FeatureNotSupportedException e) {
                throw new MobileProException($"SMS is not supported on this device.", e, StatusMessageType.Generic);
            }
            catch (Exception e) {
                throw new MobileProException($"Unable to send SMS.", e, StatusMessageType.Generic);
            }
        }
    }
}
