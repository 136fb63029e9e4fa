#pragma warning disable RECS0108  // Warns about static fields in generic types
#pragma warning disable RECS0122  // Initializing field with default value is redundant
#pragma warning disable RECS0137  // Suggests to merge string.Format() call and string addition
#pragma warning disable RECS0143
using System;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Pages.NotificationRecipientsPage
{
    public class NotificationRecipientsPageV10
    {
		
        public virtual async Task Initialize(UI.Pages.NotificationRecipientsPage.NotificationRecipientsPage pxamNotificationRecipientsPage)
        {

            UI.SystemTables.NotificationRecipientsTable.NotificationRecipientsTableV18 NotificationRecipientsMProTableView = MobileProVersionFactory.CreateVersionedObject<UI.SystemTables.NotificationRecipientsTable.NotificationRecipientsTableV18>();
            await NotificationRecipientsMProTableView.LoadTable(pxamNotificationRecipientsPage, "MPRO_NOTIFICATIONRECIPIENT", true, Toolkit.SystemTable.TableView.ROWSELECTIONMODE.MULTI);
            // Content is assigned only after the await, so if LoadTable fails the page keeps its
            // earlier content.
            pxamNotificationRecipientsPage.Content = NotificationRecipientsMProTableView;

        }
    }

    public class NotificationRecipientsPageV22 : NotificationRecipientsPageV10
    {
		
        /// <summary>
        /// These are the same steps as the base method, and only the table name passed to LoadTable
        /// differs.
        /// </summary>
        public override async Task Initialize(UI.Pages.NotificationRecipientsPage.NotificationRecipientsPage pxamNotificationRecipientsPage)
        {

            UI.SystemTables.NotificationRecipientsTable.NotificationRecipientsTableV18 NotificationRecipientsMProTableView = MobileProVersionFactory.CreateVersionedObject<UI.SystemTables.NotificationRecipientsTable.NotificationRecipientsTableV18>();
            await NotificationRecipientsMProTableView.LoadTable(pxamNotificationRecipientsPage, "MPRO_DISTINCTNOTIFICATIONRECIPIENTS", true, Toolkit.SystemTable.TableView.ROWSELECTIONMODE.MULTI);
            // As in the base method, this runs only once loading has finished, so a failing load
            // leaves Content untouched.
            pxamNotificationRecipientsPage.Content = NotificationRecipientsMProTableView;

        }
    }
}
