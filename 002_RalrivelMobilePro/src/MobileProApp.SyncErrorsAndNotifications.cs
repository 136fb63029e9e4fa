/*
 * Handles what the user sees after background work: upload sync failures from the server sync
 * manager, minimum app version rules, memory pressure, and Firebase push notifications for
 * workflow escalations. An upload error is turned into a readable message built from the queued
 * item and a local description of the record, logged, and then shown either as a plain error or as
 * a confirmation that can open the sync queue or the failing record. Escalation notifications
 * request an immediate manual sync. Tapping one opens the record's default form, or, if the record
 * is not stored locally yet, parks it in two app fields that CheckForQueuedRecordsToBeOpened later
 * consumes. Database reads use short-lived SQLite connections that are disposed before any dialog
 * is awaited.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro
{
    using Data;
    using Data.DynamicTable;
    using Data.MobileProSqliteConnection;
    using Data.System.Form;
    using Data.System.MProUserProfile;
    using Data.System.UploadSyncQueue;
    using Data.SqliteSchemaUtil;
    using Dependencies;
    using System.Collections.Generic;
    using UI.Toolkit.ConfirmationPage;
    using UI.Pages.UploadSyncQueuePage;
    using UI.Toolkit.ErrorPage;
    using UI.Toolkit.ToastControl;
    using Utilities;
    using Utilities.SyncLog;
    using Core;
    using UI.Pages;

    public partial class MobileProApp : Application
    {
        #region Server Sync Functions

        /// <summary>
        /// Reports a failed upload sync queue item. It builds a message from the item's error text
        /// and the record description, decides from the local record, the latest sync type and the
        /// repeat flag whether to bother the user, then picks a plain error dialog or a
        /// confirmation offering the upload sync queue page.
        /// </summary>
        private async Task OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_NOTIFYUSERUPLOADSYNCERROR(UploadSyncQueueErrorEvent pfptUploadSyncQueueErrorEvent)
        {
            // Declared outside the try so the finally block can dispose whatever connection was
            // opened, even when an exception is thrown partway through.
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            try
            {
                UploadSyncQueueModelV10 sqlUploadSyncQueueModelV10 = pfptUploadSyncQueueErrorEvent.msqlUploadSyncQueueModelV10;
                SyncLogV10 syncDetailsLog = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                sqlMobileProSqliteConnectionV10 = Instance.OpenSqliteConnection();
                FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                // The record description is read now, while the connection is open, because every
                // message below embeds it.
                string recordDescription = ErrorLogger.GetRecordDescription(sqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, sqlUploadSyncQueueModelV10.mstrRecordID, sqlMobileProSqliteConnectionV10);
                string strErrorMessage;
                // Server-side errors carry a fixed prefix; the prefix is stripped from the root
                // message so the user sees only the server's own text after a custom lead-in.
                if (sqlUploadSyncQueueModelV10.mstrErrorMessage.StartsWith("Error returned from the Ralrivel Web Server. "))
                {
                    strErrorMessage = "Error returned from server while trying to upload changes for " + recordDescription + ".\n\n" + sqlUploadSyncQueueModelV10.RootErrorMessage().Replace("Error returned from the Ralrivel Web Server. ", "");
                }
                else
                {
                    // Non-server failures get a shorter headline. The root message is appended
                    // only when it has content.
                    strErrorMessage = "Upbound Sync failed for " + recordDescription;
                    if (!String.IsNullOrEmpty(sqlUploadSyncQueueModelV10.RootErrorMessage()))
                    {
                        strErrorMessage += "\n" + sqlUploadSyncQueueModelV10.RootErrorMessage();
                    }
                    else
                    {
                        // With no root message to show, the request XML of the queued item is
                        // appended to the detail text instead. That detail is what gets logged and
                        // shown as the second part of the dialogs below.
                        sqlUploadSyncQueueModelV10.mstrErrorMessage = sqlUploadSyncQueueModelV10.mstrErrorMessage + "\n" + sqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument;
                    }
                }
                DynamicTableStoreV10 DynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                SqliteSchemaUtilV10 SqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
                // Loads the local record so the code can tell whether it still exists. The ID text
                // is first converted to the C# type of the schema's ID field, so a numeric key is
                // looked up as a number and not as a string.
                DynamicTableRecordV10 DynamicTableRecordV10 = DynamicTableStoreV10.Fetch(sqlMobileProSqliteConnectionV10, sqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, SqliteSchemaUtilV10.ConvertTextToCSharpType(sqlUploadSyncQueueModelV10.mstrRecordID, GetMobileDBSchemaModelV10(sqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, sqlMobileProSqliteConnectionV10).menmIDFieldDataType));
                // Closed before any dialog is awaited, so no connection stays open while the user
                // reads a message.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                // The user is told when any one of three things holds: the local record is gone,
                // the latest sync was an immediate manual one, or this is the first occurrence of
                // the error. Example: the record exists, the sync was a background one and the
                // error has been seen before, so all three tests fail and nothing is logged or
                // shown.
                if ((DynamicTableRecordV10 == null || (menmLatestSERVERDATASYNCTYPE != null && menmLatestSERVERDATASYNCTYPE.Value == SERVERDATASYNCTYPE.ImmediateManualSync) || pfptUploadSyncQueueErrorEvent.mblnIsRepeatedError == false))
                {
                    ErrorLogger.LogError(ErrorSeverity.Error, strErrorMessage, sqlUploadSyncQueueModelV10.mstrErrorMessage, StatusMessageType.ServerSync);
                    // By operator precedence this is two alternatives. Either the current center
                    // page is showing this very record, or the detail navigation page is already
                    // on the upload sync queue page. In both cases offering to open the queue
                    // would be pointless.
                    if (MobileProMainPageV10 != null && MobileProMainPageV10.GetCurrentCenterPage() != null && MobileProMainPageV10.GetCurrentCenterPage().mfptCenterPageConfigV10.ID == sqlUploadSyncQueueModelV10.mstrRecordID || MobileProMainPageV10 != null && ((FlyoutPage)MobileProMainPageV10).Detail is NavigationPage && (((NavigationPage)((FlyoutPage)MobileProMainPageV10).Detail)).CurrentPage is UploadSyncQueuePageV10)
                    {
                        // Returning here skips the "View unsynced changes?" prompt below.
                        await ErrorPage.ShowErrorDialogue(ErrorSeverity.Error, strErrorMessage, sqlUploadSyncQueueModelV10.mstrErrorMessage, StatusMessageType.ServerSync);
                        return;
                    }

                    // Appended only after the plain-dialog branch, so the question appears only in
                    // the confirmation.
                    strErrorMessage += "\n\nView unsynced changes?";
                    if (await ConfirmationPage.ShowConfirmation(ErrorSeverity.Error, strErrorMessage, sqlUploadSyncQueueModelV10.mstrErrorMessage, null, StatusMessageType.ServerSync))
                    {
                        if (MobileProMainPageV10 != null)
                        {
                            // Navigates only when the user confirmed and the main page exists; a
                            // declined confirmation just ends the handler.
                            await MobileProMainPageV10.ShowUploadSyncQueuePage();
                        }
                    }
                }
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Reports an upload error for a deferred item. The error is always logged first. Then
        /// either a confirmation offering to open the failing record in its default form is shown,
        /// or a plain error dialog when the record is already on screen or no longer exists on the
        /// server.
        /// </summary>
        private async Task OnSERVERSYNCMANAGER_MESSAGE_SYNCSTATUS_NOTIFYUSERUPLOADSYNCDEFERREDERROR(UploadSyncQueueErrorEvent pfptUploadSyncErrorEvent)
        {
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            try
            {
                FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                // Logged before anything else, so the error is recorded even if building the
                // description or showing a dialog fails later.
                ErrorLogger.LogError(ErrorSeverity.Error, pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrErrorMessage, pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrErrorMessage, StatusMessageType.ServerSync);
                sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();
                string recordDescription = ErrorLogger.GetRecordDescription(pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrRecordID, sqlMobileProSqliteConnectionV10);
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                string strErrorMessage;
                // A server reply saying the update found no record means the record was deleted on
                // the server. The match ignores case and can occur anywhere in the message. Such a
                // record cannot be opened, so only an error is shown for it.
                bool recordWasDeleted = pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrErrorMessage.IndexOf("Update action failed to find record to update.", StringComparison.OrdinalIgnoreCase) >= 0;
                if (recordWasDeleted)
                {
                    strErrorMessage = "Error returned from server while trying to upload changes for " + recordDescription + " record.\n\nUpdate action failed to find record to update.";
                }
                else
                if (pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrErrorMessage.StartsWith("Error returned from the Ralrivel Web Server. "))
                {
                    // Same prefix stripping as in the non-deferred handler, but the message here
                    // says "record" after the description.
                    strErrorMessage = "Error returned from server while trying to upload changes for " + recordDescription + " record.\n\n" + pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.RootErrorMessage().Replace("Error returned from the Ralrivel Web Server. ", "");
                }
                else
                {
                    strErrorMessage = "Upbound Sync failed for " + recordDescription;
                    if (!String.IsNullOrEmpty(pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.RootErrorMessage()))
                    {
                        strErrorMessage += "\n" + pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.RootErrorMessage();
                    }
                }

                // The confirmation path is taken unless the user is already looking at this
                // record's center page outside the upload sync queue page. While the queue page is
                // current, the last clause sends the user here even if the IDs match, because
                // opening the record is still useful from there.
                if (MobileProMainPageV10 == null || MobileProMainPageV10.GetCurrentCenterPage() == null || MobileProMainPageV10.GetCurrentCenterPage().mfptCenterPageConfigV10.ID != pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrRecordID || ((FlyoutPage)MobileProMainPageV10).Detail is NavigationPage && (((NavigationPage)((FlyoutPage)MobileProMainPageV10).Detail)).CurrentPage is UploadSyncQueuePageV10)
                {
                    if (!recordWasDeleted)
                    {
                        // A declined "View record?" ends the handler without navigating.
                        if (!await ConfirmationPage.ShowConfirmation(ErrorSeverity.Error, strErrorMessage + "\n\nView record?", pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrErrorMessage))
                        {
                            return;
                        }

                        // Open the record
                        string formName;
                        // ChecklistItem records have no form of their own in this flow; they are
                        // opened through the default IncidentTask form. The comparison ignores
                        // case.
                        if (pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrMobileDBSchemaName.Equals("ChecklistItem", StringComparison.OrdinalIgnoreCase))
                        {
                            sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();
                            formName = sqlFormStoreV10.FetchDefaultMobileDBSchemaFormName(sqlMobileProSqliteConnectionV10, "IncidentTask");
                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                        }
                        else
                        {
                            sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();
                            formName = sqlFormStoreV10.FetchDefaultMobileDBSchemaFormName(sqlMobileProSqliteConnectionV10, pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrMobileDBSchemaName);
                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                        }

                        // No default form means there is nothing to open, so the handler ends
                        // quietly after the confirmation.
                        if (string.IsNullOrWhiteSpace(formName))
                            return;

                        // The record is loaded as a root page in default mode, keyed by the queued
                        // record ID and using the default form name found above.
                        var fptLoaderPageModelV10 = new CenterPageConfigV10
                        {
                            Document = formName,
                            ID = pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrRecordID,
                            Mode = MODE.DEFAULT,
                            Type = CenterPageType.FORM,
                            LoadAs = LOADAS.ROOTPAGE
                        };

                        // If a page has been pushed onto the navigation stack, close it before loading the record
                        if (((FlyoutPage)MobileProMainPageV10).Detail is NavigationPage && ((NavigationPage)(((FlyoutPage)MobileProMainPageV10).Detail)).Navigation.NavigationStack.Count > 1)
                        {
                            // Pops only one page. With a stack deeper than two, the pages below
                            // the top one stay in place.
                            await ((NavigationPage)(((FlyoutPage)MobileProMainPageV10).Detail)).Navigation.PopAsync();
                        }

                        await MobileProMainPageV10.mxamMainDetailTabbedPageV10.LoadPage(fptLoaderPageModelV10);
                    }
                    else
                    {
                        // Deleted records get an error dialog only, with no offer to open them.
                        await ErrorPage.ShowErrorDialogue(ErrorSeverity.Error, strErrorMessage, pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrErrorMessage, StatusMessageType.ServerSync);
                        return;
                    }
                }
                else
                {
                    // The user is already viewing this record, so only the error is shown.
                    await ErrorPage.ShowErrorDialogue(ErrorSeverity.Error, strErrorMessage, pfptUploadSyncErrorEvent.msqlUploadSyncQueueModelV10.mstrErrorMessage, StatusMessageType.ServerSync);
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failure while building or showing the message is itself reported, so the
                // handler never throws into its caller.
                await ErrorPage.ShowErrorDialogue(ErrorSeverity.Error, "Error while showing sync error message", ex, StatusMessageType.ServerSync);
            }
            finally
            {
                // Covers the exception paths; on the normal path each connection was already
                // disposed right after use.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        #endregion

        #region App Upgrade/Maintenance Rules

        /// <summary>
        /// True only when the configured minimum version is above the running app's version and the
        /// stored last reminder date is not today, so this check asks for at most one warning per
        /// calendar day. Any failure, such as a malformed version string, is rethrown as a
        /// MobileProException that names the setting.
        /// </summary>
        private bool IsMinAppVersionUpgradeWarningRequired(MobileProSqliteConnectionV10 psqlFPSqliteConnectionV10, string pstrMinAppVersionAppSetting)
        {
            bool blnMinAppVersionUpgradeWarningRequired = false;
            MProUserProfileStoreV10 sqlMProUserProfileStoreV10 = MobileProVersionFactory.CreateVersionedObject<MProUserProfileStoreV10>();
            try
            {
                if (IsVersionGreaterThanCurrentAppVersion(pstrMinAppVersionAppSetting))
                {
                    // Only the date parts are compared, so a reminder earlier today suppresses the
                    // warning even if it was hours ago.
                    if (sqlMProUserProfileStoreV10.GetMinAppVersionDeadlineLastReminderDate(psqlFPSqliteConnectionV10).Date != DateTime.Today)
                    {
                        blnMinAppVersionUpgradeWarningRequired = true;
                    }
                }
                return blnMinAppVersionUpgradeWarningRequired;
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error determining whether App Upgrade warning should be shown. Check App Setting MobilePro.MinAppVersion.", ex);
            }
        }

        /// <summary>
        /// Decides whether the upgrade is mandatory. Without a deadline, any newer minimum version
        /// makes it required at once. With one, it is required only after the deadline day has
        /// fully passed and the minimum version is still newer than the app.
        /// </summary>
        public bool IsMinAppVersionUpgradeRequired(string pstrMinAppVersionAppSetting, string pstrMinAppVersionDeadlineAppSetting)
        {
            DateTime dtmNow;
            DateTime dtmMinAppVersionDeadline;
            DateTime dtmMinAppVersionDeadlineTemp;
            bool blnMinAppVersionUpgradeRequired = false;
            try
            {
                // A null or empty deadline skips date parsing entirely.
                if (String.IsNullOrEmpty(pstrMinAppVersionDeadlineAppSetting))
                {
                    blnMinAppVersionUpgradeRequired = IsVersionGreaterThanCurrentAppVersion(pstrMinAppVersionAppSetting);
                }
                else
                {
                    dtmNow = DateTime.Now;
                    // DateTime.Parse uses the current culture, so the setting must be in a format
                    // that culture accepts, otherwise the exception is wrapped below.
                    dtmMinAppVersionDeadlineTemp = DateTime.Parse(pstrMinAppVersionDeadlineAppSetting);
                    dtmMinAppVersionDeadlineTemp = dtmMinAppVersionDeadlineTemp.AddDays(1);
                    // Moves the deadline to the last tick of its day. Example: a deadline parsed
                    // as midnight at the start of day D becomes D plus one day minus one tick,
                    // which is 23:59:59.9999999 on D, so the whole of day D is still allowed.
                    dtmMinAppVersionDeadline = dtmMinAppVersionDeadlineTemp.AddTicks(-1);
                    // Both conditions must hold; a passed deadline alone does not force an upgrade
                    // when the app already meets the minimum version.
                    if (IsVersionGreaterThanCurrentAppVersion(pstrMinAppVersionAppSetting) && dtmNow > dtmMinAppVersionDeadline)
                    {
                        blnMinAppVersionUpgradeRequired = true;
                    }
                }
                return blnMinAppVersionUpgradeRequired;
            }
            catch (Exception ex)
            {
                throw new MobileProException("Error determining whether App Upgrade is required. Check App Settings MobilePro.MinAppVersionDeadline and MobilePro.MinAppVersion", ex);
            }
        }

        /// <summary>
        /// Compares version strings numerically using System.Version, component by component, so
        /// "1.10" is greater than "1.9". A null or empty input returns false without reading the
        /// app version. A malformed string makes the Version constructor throw, and the public
        /// callers wrap that exception.
        /// </summary>
        private bool IsVersionGreaterThanCurrentAppVersion(string pstrVersion)
        {
            Version objCurrentAppVersion;
            Version objVersion;
            bool blnVersionGreaterThanCurrentAppVersion = false;

            if (!String.IsNullOrEmpty(pstrVersion))
            {
                objCurrentAppVersion = new Version(DependencyService.Get<IAppVersionProvider>().AppVersion);
                objVersion = new Version(pstrVersion);
                // An absent component compares as lower than zero, so "1.2.0" counts as greater
                // than "1.2".
                blnVersionGreaterThanCurrentAppVersion = objVersion.CompareTo(objCurrentAppVersion) > 0;
            }
            return blnVersionGreaterThanCurrentAppVersion;
        }
        #endregion

        #region Misc Functions

        /// <summary>
        /// Estimates how much memory can still be used, taking 80% of the platform maximum as the
        /// ceiling. Example: a maximum of 1000 with 500 used gives 800 - 500 = 300, while 900 used
        /// gives -100, which is clamped to 0. Units are whatever the IUtilities implementation
        /// reports.
        /// </summary>
        public long GetAvailableMemory()
        {
            long returnValue = 0;

            try
            {
                returnValue = (long)(DependencyService.Get<IUtilities>().GetMaxAvailableMemory() * 0.8 - DependencyService.Get<IUtilities>().GetTotalMemoryUsed());
                if (returnValue < 0)
                    returnValue = 0;
            }
            catch
            {
                returnValue = 0;
            }

            return returnValue;

        }

        #endregion

        /// <summary>
        /// Responds to a low-memory signal by lowering how many tabbed pages the main detail page
        /// keeps.
        /// </summary>
        public void ReceiveMemoryWarning(object sender, EventArgs e)
        {
            // The work is posted to the main thread because it changes UI pages, and the sender
            // may raise the event on any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (MobileProMainPageV10 != null && MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null)
                    {
                        MobileProMainPageV10.mxamMainDetailTabbedPageV10.ReduceiOSNoOfMaxTabbedPagesAllowed();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, since this runs as a queued
                    // main-thread action with no caller to catch them.
                    ErrorLogger.LogError(ErrorSeverity.Error, "Failed to reduce number of cached pages after Low Memory Warning.", ex);
                }
            });
        }


        /// <summary>
        /// Handles a Firebase push that arrives while the app is running. Only the "wf_escalation"
        /// type is acted on: Android shows a local notification and, once the main tabbed page
        /// exists, an immediate manual sync is requested so the escalated data is downloaded.
        /// </summary>
        private void PushNotification_OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
            try
            {
                if (e.Data != null && e.Data.ContainsKey("push_notification_type") && e.Data["push_notification_type"].ToString().Equals("wf_escalation"))
                {
                    string title = "";
                    string body = "";

                    var dicData = e.Data;
                    // Android payloads carry plain title and body keys, while other platforms nest
                    // them under the aps alert keys. A missing key makes the indexer throw, and
                    // the catch below logs it.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        title = dicData["title"].ToString();
                        body = dicData["body"].ToString();
                    }
                    else
                    {
                        title = dicData["aps.alert.title"].ToString();
                        body = dicData["aps.alert.body"].ToString();
                    }

                    // The local notification is raised only on Android, and only when a title is
                    // present.
                    if (Device.RuntimePlatform == Device.Android && !String.IsNullOrEmpty(title))
                    {
                        DependencyService.Get<ILocalNotificationManager>().ShowLocalNotification(dicData);
                    }
                    if (MobileProMainPageV10 != null && MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null)
                    {
                        // The sync is requested by message, not called directly, so the handler
                        // does not depend on the sync code; the immediate manual type also affects
                        // how upload errors are shown later.
                        MessagingCenter.Send<object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateManualSync);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.LogError(ErrorSeverity.Error, "Error while processing push notification.", ex);
            }
        }

        /// <summary>
        /// Handles a tap on an escalation notification. It opens the referenced record's default
        /// form, or, when the record is not stored locally yet, remembers it, tells the user, and
        /// starts a sync so CheckForQueuedRecordsToBeOpened can open it afterwards. Being async
        /// void, it handles its own exceptions.
        /// </summary>
        private async void PushNotification_OnNotificationOpened(object source, FirebasePushNotificationResponseEventArgs e)
        {
            DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
            CenterPageConfigV10 fptLoaderPageModelV10 = new CenterPageConfigV10();
            IDictionary<string, object> dicPayload = e.Data;
            string strRecordLoadErrorDescription = null;
            try
            {
                if (MobileProMainPageV10 == null)
                {
                    // A single two-second wait gives the main page one chance to be created; if it
                    // is still null afterwards, the tap is ignored.
                    await Task.Delay(2000);
                }
                if (MobileProMainPageV10 != null && MobileProMainPageV10.mxamMainDetailTabbedPageV10 != null && dicPayload != null && dicPayload.ContainsKey("push_notification_type") && dicPayload["push_notification_type"].ToString().Equals("wf_escalation"))
                {
                    // The app badge is cleared only for escalation notifications that are actually
                    // processed.
                    DependencyService.Get<IUtilities>().ClearAppBadgeNumber();
                    string strMDSchema = dicPayload["base_table"].ToString();
                    string strPrimaryKeyValue = dicPayload["primary_key_value"].ToString();
                    // This fallback of schema and key is what an error message shows if the
                    // friendlier description cannot be read from the database.
                    strRecordLoadErrorDescription = strMDSchema + " - " + strPrimaryKeyValue;
                    if (!string.IsNullOrEmpty(strMDSchema) && !string.IsNullOrEmpty(strPrimaryKeyValue))
                    {
                        sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();
                        strRecordLoadErrorDescription = ErrorLogger.GetRecordDescription(strMDSchema, strPrimaryKeyValue, sqlMobileProSqliteConnectionV10);
                        bool blnRecordExists = sqlDynamicTableStoreV10.FetchRecordExists(sqlMobileProSqliteConnectionV10, strMDSchema, strPrimaryKeyValue);
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                        // The existence check is done before looking up a form, so a missing
                        // record goes to the queue path instead of opening an empty form.
                        if (blnRecordExists)
                        {
                            FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                            sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();
                            string strFormName = sqlFormStoreV10.FetchDefaultMobileDBSchemaFormName(sqlMobileProSqliteConnectionV10, strMDSchema);
                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                            fptLoaderPageModelV10.Title = strMDSchema;
                            fptLoaderPageModelV10.Document = strFormName;
                            fptLoaderPageModelV10.ID = strPrimaryKeyValue;
                            fptLoaderPageModelV10.Type = CenterPageType.FORM;
                            fptLoaderPageModelV10.LoadAs = LOADAS.ROOTPAGE;
                            // The page is loaded by message to the main detail page, in the same
                            // root-page form used by the sync error handler.
                            MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptLoaderPageModelV10);
                        }
                        else
                        {
                            // Record is not stored locally yet; queue it to be opened once the sync is complete
                            mstrQueuedPNRecordMDSchemaName = strMDSchema;
                            // These two fields are the only link to the later reopening; a newer
                            // tap before the sync finishes overwrites them, so only the latest
                            // record is remembered.
                            mstrQueuedPNRecordPrimaryKeyValue = strPrimaryKeyValue;
                            // The toast uses error severity even though it reports a deferral and
                            // not a failure.
                            ToastControlV10.ShowToast(new StatusInfo(strRecordLoadErrorDescription + " will be opened once the sync is complete.", ErrorSeverity.Error, StatusMessageType.Generic), ToastPosition.Bottom);
                            MessagingCenter.Send<object, SERVERDATASYNCTYPE>(this, "MOBILEPROAPP_MESSAGE__PERFORMRALRIVELSERVERDATASYNC", SERVERDATASYNCTYPE.ImmediateManualSync);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Disposes at once so the connection is not held open while the error dialog is
                // showing.
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to open " + strRecordLoadErrorDescription + ".", ex);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// If the user tapped on a push notification and received a response, and the record could not be found (due to the record not being downloaded in the latest sync), once the sync is complet, we check whether the record was downloaded, and load it if it was.
        /// </summary>
        private void CheckForQueuedRecordsToBeOpened()
        {
            // Runs only when a record was parked by the notification tap handler; otherwise it
            // does nothing.
            if (!string.IsNullOrEmpty(mstrQueuedPNRecordMDSchemaName) && !string.IsNullOrEmpty(mstrQueuedPNRecordMDSchemaName))
            {
                MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;

                // Copied into locals so the fields can be cleared before any database work.
                string strMDSchemaName = mstrQueuedPNRecordMDSchemaName;
                string strPrimaryKeyValue = mstrQueuedPNRecordPrimaryKeyValue;
                string strRecordLoadErrorDescription = String.Empty;

                try
                {
                    DynamicTableStoreV10 sqlDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                    string strFormName;
                    var fptLoaderPageModelV10 = new CenterPageConfigV10();
                    // Clearing the fields first means a second call that starts during this one
                    // finds nothing and cannot open the same record twice.
                    mstrQueuedPNRecordMDSchemaName = "";
                    mstrQueuedPNRecordPrimaryKeyValue = "";

                    //Check if record was queried. It might have been a record that was deleted/downloaded in a previous sync.
                    sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();
                    // The record may still be missing after the sync, for example if the sync did
                    // not download it.
                    bool blnRecordExists = sqlDynamicTableStoreV10.FetchRecordExists(sqlMobileProSqliteConnectionV10, strMDSchemaName, strPrimaryKeyValue);
                    strRecordLoadErrorDescription = ErrorLogger.GetRecordDescription(strMDSchemaName, strPrimaryKeyValue, sqlMobileProSqliteConnectionV10);
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    if (blnRecordExists)
                    {
                        FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                        sqlMobileProSqliteConnectionV10 = OpenSqliteConnection();
                        strFormName = sqlFormStoreV10.FetchDefaultMobileDBSchemaFormName(sqlMobileProSqliteConnectionV10, strMDSchemaName);
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                        fptLoaderPageModelV10.Title = strMDSchemaName;
                        fptLoaderPageModelV10.Document = strFormName;
                        fptLoaderPageModelV10.ID = strPrimaryKeyValue;
                        fptLoaderPageModelV10.Type = CenterPageType.FORM;
                        fptLoaderPageModelV10.LoadAs = LOADAS.ROOTPAGE;
                        // Opened through the same load-page message and root-page settings as the
                        // direct notification path.
                        MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptLoaderPageModelV10);
                    }
                    else
                    {
                        // A missing record produces a warning asking the user to re-sync, not an
                        // error.
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Warning, "Unable to open " + strRecordLoadErrorDescription + " as it was not downloaded in the last sync. Please try re-syncing and if the issue persists, contact support.");
                    }
                }
                catch (Exception ex)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                    // The description may still be empty here if the failure happened before it
                    // was read.
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to open deferred record " + strRecordLoadErrorDescription + ".", ex);
                }
                finally
                {
                    // Cleared again in every outcome, so a failed attempt is never retried
                    // automatically.
                    mstrQueuedPNRecordMDSchemaName = "";
                    mstrQueuedPNRecordPrimaryKeyValue = "";
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                }
            }
        }
    }
}
