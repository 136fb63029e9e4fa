/*
 * Handles the OK and Cancel buttons of a multi-select recipients table and passes the outcome to a
 * NotificationRecipientsPage host. OK collects the UserEmail value of each selected record and
 * hands the list to the page inside a guarded UI event. Cancel simply forwards the click. If the
 * host is some other page, neither button does anything.
 */
using System;
using System.Collections.Generic;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.UI.Pages.NotificationRecipientsPage;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.SystemTables.NotificationRecipientsTable
{
    public class NotificationRecipientsTableV18 : MProTableView
    {
        /// <summary>
        /// The handler is async void, so the page's cancel handler is awaited here but its
        /// completion is not visible to whoever raised the click.
        /// </summary>
        public async override void OnXxamMultiSelectCancelButton_Clicked(object sender, EventArgs e)
        {
            if (this.mxamCustomPageV10 is NotificationRecipientsPage)
            {
                await ((NotificationRecipientsPage)this.mxamCustomPageV10).OnCustomNotificationRecipientsTableCANCEL_Clicked();
            }
        }

        public async override void OnXxamMultiSelectOKButton_Clicked(object sender, EventArgs e)
        {
            var lstSelectedEmailAddresses = new List<string>();

            // When StartUIEvent returns false the click is ignored, and EndUIEvent is only called
            // for events that were started.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    if (this.mdicMultiSelectedDynamicTableRecordV10s.Count > 0)
                    {
                        foreach (var recordPair in mdicMultiSelectedDynamicTableRecordV10s)
                        {
                            // Records with no value or a null UserEmail are skipped, so the list
                            // can be shorter than the selection and can be empty.
                            if (recordPair.Value != null &&
                                recordPair.Value["UserEmail"] != null &&
                                recordPair.Value["UserEmail"].Value != null)
                            {
                                lstSelectedEmailAddresses.Add(recordPair.Value["UserEmail"].Value.ToString());
                            }
                        }
                    }

                    if (this.mxamCustomPageV10 is NotificationRecipientsPage)
                    {
                        await ((NotificationRecipientsPage)this.mxamCustomPageV10).OnCustomNotificationRecipientsTableOK_Clicked(lstSelectedEmailAddresses);
                    }
                }
                catch (Exception eException)
                {
                    // Errors are shown to the user in a dialog instead of being rethrown from the
                    // async void handler.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error sending selected email addresses back to NotificationRecipientsPage.", eException);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
    }
}
