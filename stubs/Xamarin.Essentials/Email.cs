// Stand-in for Xamarin.Essentials (device side): a composed e-mail or SMS, a number to dial and copied text are shown
// on the stand-in device's screen, as its mail, messages, dialer and clipboard show them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DeviceHub;

namespace Xamarin.Essentials
{
    public static class Email
    {
        /// <summary>Opens the device's mail composer with the message.</summary>
        public static Task ComposeAsync(EmailMessage pxamMessage)
        {
            StandInDevice.Show("email", $"To: {string.Join(", ", pxamMessage.To ?? new List<string>())}\nSubject: {pxamMessage.Subject}\n"
                + $"Attachments: {string.Join(", ", pxamMessage.Attachments?.Select(a => a.FullPath) ?? Enumerable.Empty<string>())}\n\n{pxamMessage.Body}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Sms
    {
        /// <summary>Opens an SMS draft on the device.</summary>
        public static Task ComposeAsync(SmsMessage pxamMessage)
        {
            StandInDevice.Show("sms", $"To: {string.Join(", ", pxamMessage.Recipients)}\n{pxamMessage.Body}");
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string pstrBody, IEnumerable<string> penmRecipients)
        {
            Body = pstrBody;
            Recipients = penmRecipients?.Where(r => !string.IsNullOrWhiteSpace(r)).ToList() ?? new List<string>();
        }

        public string Body { get; set; }
        public List<string> Recipients { get; set; }
    }

    public static class PhoneDialer
    {
        /// <summary>Opens the device's dialer with the number; a null or empty number throws ArgumentNullException.</summary>
        public static void Open(string pstrNumber)
        {
            if (string.IsNullOrWhiteSpace(pstrNumber)) throw new ArgumentNullException(nameof(pstrNumber));
            StandInDevice.Show("uri", "tel:" + pstrNumber);
        }
    }

    public static class Clipboard
    {
        /// <summary>Puts the text on the device's clipboard.</summary>
        public static Task SetTextAsync(string pstrText)
        {
            StandInDevice.Show("clipboard", pstrText);
            return Task.CompletedTask;
        }
    }

    /// <summary>Thrown where the device lacks a feature.</summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
