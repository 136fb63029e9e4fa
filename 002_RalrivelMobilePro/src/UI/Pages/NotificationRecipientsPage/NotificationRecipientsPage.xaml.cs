/*
 * Xamarin.Forms page that reports the result of choosing notification recipients back to the
 * attachment page it was built with. The constructor logs a screen view, keeps that page and makes
 * a versioned NotificationRecipientsPageV10 through the factory. The OK and CANCEL handlers each
 * await the matching call on the attachment page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.SystemPages.AttachmentPage;

namespace Ralrivel.MobilePro.UI.Pages.NotificationRecipientsPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationRecipientsPage : Toolkit.MobileProBasePage.MobileProBasePageV10
    {
        /// <summary>
        /// Receives the outcome; it is set only in the constructor and both handlers depend on it.
        /// </summary>
        public AttachmentPageV10 mxamAttachmentPageV10;
        public NotificationRecipientsPageV10 mxamNotificationRecipientsPageV10;

        #region Initialization

        public NotificationRecipientsPage(AttachmentPageV10 pxamAttachmentPageV10)
        {
            InitializeComponent();

            // The null-conditional call skips logging when no Firebase analytics service is set.
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Notification Recipient");

            this.mxamAttachmentPageV10 = pxamAttachmentPageV10;
            this.mxamNotificationRecipientsPageV10 = MobileProVersionFactory.
                CreateVersionedObject<NotificationRecipientsPageV10>();
        }

        #endregion

        #region Page Lifecycle Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        #endregion

        #region Inherited Methods

        public async Task OnCustomNotificationRecipientsTableOK_Clicked(List<string> plstEmailAddresses)
        {
            // The list is passed through unchanged, even when it is empty.
            await this.mxamAttachmentPageV10.NotificationRecipientsPicked(plstEmailAddresses);
        }

        public async Task OnCustomNotificationRecipientsTableCANCEL_Clicked()
        {
            // Cancelling sends no data.
            await this.mxamAttachmentPageV10.NotificationRecipientsCancelled();
        }

        #endregion
    }
}
