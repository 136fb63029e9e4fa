/*
 * Handles the audit log page's date-range filter and page navigation, and zips error logs or the
 * SQLite database into an export folder. The date-range handlers set or clear
 * mblnDateFilterExists, reset mintCurrentPageNumber to 1 and call LoadData(true), and the paging
 * handlers change mintCurrentPageNumber before the same reload. Every click handler does its work
 * only when MobileProApp.Instance.StartUIEvent() returns true and calls EndUIEvent() in its
 * finally block. The export methods show a busy indicator with EnqueuePageIsBusy and track it in a
 * local pageIsBusy flag, so their finally blocks dequeue it only if the normal path did not. The
 * export and clear methods rethrow failures as MobileProException.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.ErrorLog;
using ICSharpCode.SharpZipLib.Zip;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.AuditLogPage
{
    public partial class AuditLogPageV10 : MobileProBasePageV10
    {
        private async void OnXxamDateRangeClearButton_Clicked(Object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    xxamFromRadDateTimePicker.ClearSelection();
                    xxamToRadDateTimePicker.ClearSelection();

                    xxamDateRangePopup.IsOpen = false;

                    // When no date filter was active, clearing only resets the pickers and closes
                    // the popup, with no reload.
                    if (this.mblnDateFilterExists == true)
                    {
                        // There was a filter on, we need to clear the date filter and reload data.

                        this.mblnDateFilterExists = false;
                        // The filtered set changes, so paging restarts at the first page of the
                        // unfiltered results.
                        this.mintCurrentPageNumber = 1;

                        await base.EnqueuePageIsBusy("Loading...");
                        await LoadData(true);
                    }

                    // The button frame's colour marks the filter state: PrimaryColor when cleared,
                    // AccentColor after OK applies a range.
                    this.xxamDateRangeButtonFrame.BackgroundColor = (Color) Application.Current.Resources["PrimaryColor"];
                }
                catch (Exception exp)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error clearing Date Range.", exp, StatusMessageType.Generic);
                }
                finally
                {
                    // This dequeue runs on every path through the handler, including when no
                    // indicator was enqueued because no reload happened.
                    await base.DequeuePageIsBusy(false);
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private async void OnXxamDateRangeOKButton_Clicked(Object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    this.xxamDateRangePopup.IsOpen = false;

                    // A filter is applied only when both pickers hold a date; if either is null
                    // the popup just closes and the flag and page number stay as they were.
                    if (xxamFromRadDateTimePicker.Date != null)
                    {
                        if (xxamToRadDateTimePicker.Date != null)
                        {
                            // LoadData reads this flag and the page number, so both must be set
                            // before the reload.
                            this.mblnDateFilterExists = true;
                            this.mintCurrentPageNumber = 1;

                            await base.EnqueuePageIsBusy("Loading...");
                            await LoadData(true);

                            this.xxamDateRangeButtonFrame.BackgroundColor = (Color) Application.Current.Resources["AccentColor"];
                        }
                    }
                }
                catch (Exception exp)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error setting Date Range for the Audit Logs.", exp, StatusMessageType.Generic);
                }
                finally
                {
                    await base.DequeuePageIsBusy(false);
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private void OnXxamFromRadDateTimePicker_SelectionChanged(Object sender, EventArgs e)
        {
            if (this.xxamFromRadDateTimePicker.Date != null)
            {
                // Seconds are stripped so the bound falls on a whole minute, e.g. 10:15:42 becomes
                // 10:15:00 via AddSeconds(-42); sub-second parts are not touched, and the Second >
                // 0 guard means a second pass makes no further change.
                if (this.xxamFromRadDateTimePicker.Date.Value.Second > 0)
                {
                    this.xxamFromRadDateTimePicker.Date = this.xxamFromRadDateTimePicker.Date.Value.AddSeconds(-this.xxamFromRadDateTimePicker.Date.Value.Second);
                }
            }

            if (this.xxamToRadDateTimePicker.Date != null)
            {
                // If the new From is later than the current To, To is pulled up to equal From,
                // e.g. From 14:00 and To 09:00 leave both at 14:00.
                if (this.xxamFromRadDateTimePicker.Date != null && this.xxamToRadDateTimePicker.Date != null && this.xxamFromRadDateTimePicker.Date > this.xxamToRadDateTimePicker.Date)
                {
                    this.xxamToRadDateTimePicker.Date = this.xxamFromRadDateTimePicker.Date;
                }
            }

            // To's minimum follows From so a range cannot be picked backwards; when From is
            // cleared, the previous minimum is kept.
            this.xxamToRadDateTimePicker.MinimumDate = this.xxamFromRadDateTimePicker.Date ?? this.xxamToRadDateTimePicker.MinimumDate;
        }

        private void OnXxamToRadDateTimePicker_SelectionChanged(Object sender, EventArgs e)
        {
            if (this.xxamToRadDateTimePicker.Date != null)
            {
                if (this.xxamToRadDateTimePicker.Date.Value.Second > 0)
                {
                    // Same whole-minute rounding as for From; To is not checked against From here
                    // because its MinimumDate already tracks From.
                    this.xxamToRadDateTimePicker.Date = this.xxamToRadDateTimePicker.Date.Value.AddSeconds(-this.xxamToRadDateTimePicker.Date.Value.Second);
                }
            }
        }

        private async void OnXxamNextPageButton_Clicked(Object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // The page number changes before LoadData so the reload fetches the new page.
                    this.mintCurrentPageNumber++;
                    // This handler and the other page buttons reload without enqueuing a busy
                    // indicator, unlike the date-range handlers.
                    await LoadData(true);
                }
                catch (Exception exp)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading.", exp, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private async void OnXxamFirstPageButton_Clicked(Object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    this.mintCurrentPageNumber = 1;
                    await LoadData(true);
                }
                catch (Exception exp)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading.", exp, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private async void OnXxamLastPageButton_Clicked(Object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Jumps to mintPageCount, the page count held by the page.
                    this.mintCurrentPageNumber = this.mintPageCount;
                    await LoadData(true);
                }
                catch (Exception exp)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading.", exp, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        private async void OnXxamPrevPageButton_Clicked(Object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    this.mintCurrentPageNumber--;
                    await LoadData(true);
                }
                catch (Exception exp)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading.", exp, StatusMessageType.Generic);
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        #region iOS plugin functionality

        #region Email Error Logs
        private async Task EmailErrorLogsOniOSDevice()
        {
            ErrorLogV10 fptErrorLogV10;
            String      strTargetFilePath;
            bool        pageIsBusy = false;

            try
            {
                try
                {
                    // The versioned ErrorLogV10 object sends the mail that carries the zipped
                    // logs.
                    fptErrorLogV10 = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();

                    await this.EnqueuePageIsBusy("Compressing log files");
                    pageIsBusy = true;
                    // The logs are zipped into the export folder, and the returned path becomes
                    // the email attachment.
                    strTargetFilePath = ZipMobileProLogs();
                    // The indicator is removed before SendEmail so it does not stay up while the
                    // mail is being composed.
                    pageIsBusy = false;
                    await this.DequeuePageIsBusy(false);

                    // If SendEmail throws, pageIsBusy is already false, so the finally block does
                    // not dequeue a second time.
                    await fptErrorLogV10.SendEmail("See attached error logs", strTargetFilePath);
                }
                catch (Exception exp)
                {
                    // Any failure, including one from zipping, is rethrown with a generic message,
                    // and the finally block still runs.
                    throw new MobileProException("Error Emailing Error Logs.", exp, StatusMessageType.Generic);
                }
            }
            finally
            {
                if (pageIsBusy)
                {
                    await this.DequeuePageIsBusy(false);
                }
            }
        }

        private async Task ClearErrorLogs()
        {
            try
            {
                try
                {
                    await this.EnqueuePageIsBusy("Clearing Error logs");
                    // All error logs are deleted before the page number is reset, so the reload
                    // shows the list from its first page.
                    ErrorLogger.DeleteAllErrorLogs();
                    this.mintCurrentPageNumber = 1;
                    await LoadData(true);
                }
                catch (Exception exp)
                {
                    throw new MobileProException("Error Clearing Error Logs.", exp, StatusMessageType.Generic);
                }
            }
            finally
            {
                // The indicator is dequeued unconditionally here because it is enqueued at the
                // start of the try on the normal path.
                await this.DequeuePageIsBusy(false);
            }
        }

        #endregion

        #region Export Database file

        private String ZipMobileProSqliteDB(String strUserProvidedPassword)
        {
            // The name is the local time to the minute, then "_MobilePro_v", the numeric
            // ActiveMobileProVersion and "_DB.zip.txt"; for version 10 it ends in
            // _MobilePro_v10_DB.zip.txt. On iOS the file goes to the export folder and elsewhere
            // to the active client profile root.
            String strTargetFilePath,
                   strTargetFileName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm") +
                                       "_MobilePro_v" +
                                       ((Int32) MobileProApp.Instance.msqlRalrivelServerConfigModel.
                                                     ActiveMobileProVersion).ToString() +
                                       "_DB.zip.txt",
                   strExportFolderPath = Device.RuntimePlatform == Device.iOS
                                             ? MobileProApp.Instance.mfptClientProfileHelperAPI
                                                           .GetExportFolderPath()
                                             : MobileProApp.Instance.mfptClientProfileHelperAPI
                                                           .GetActiveClientProfileRootPath(),
                   strMobileProDBPassword;

            Data.MobileProSqliteConnection.MobileProSqliteConnectionV10 fptConnectionV10 = null;

            try
            {
                strTargetFilePath = Path.Combine(strExportFolderPath, strTargetFileName);

                FastZip fastZip = new FastZip();

                // A connection is opened only to read the stored zip password, and it is disposed
                // as soon as the value is read.
                fptConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                strMobileProDBPassword = MobileProVersionFactory
                                         .CreateVersionedObject<MProApplicationSettingStoreV10>().
                                         FetchMobileDBZipPassword(fptConnectionV10);
                Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(fptConnectionV10);

                // The archive password is the stored password followed by the user's text, so both
                // are needed to open the file.
                fastZip.Password = strMobileProDBPassword + strUserProvidedPassword;
                // FastZip zips the database folder without recursing into subfolders, taking files
                // whose names match the filter "db3", and writes the archive to strTargetFilePath.
                fastZip.CreateZip(
                    strTargetFilePath,
                    MobileProApp.Instance.mfptClientProfileHelperAPI.GetDatabaseFolderPath(null),
                    false,
                    "db3");
            }
            catch (Exception exp)
            {
                throw new MobileProException("Error zipping MobilePro Sqlite database.", exp, StatusMessageType.Generic);
            }
            finally
            {
                // The finally block disposes the connection as well, covering exceptions thrown
                // after it was opened and before the first dispose.
                Data.MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(fptConnectionV10);
            }

            return strTargetFilePath;
        }

        private async Task ExportDBOniOSDevice()
        {
            String strTargetFilePath,
                   strUserProvidedPassword;
            bool pageIsBusy = false;

            try
            {
                try
                {
                    // DisplayPromptAsync returns null when the user cancels, which skips the
                    // export entirely.
                    strUserProvidedPassword = await base.DisplayPromptAsync("Export Database",
                                                                            "Please provide a password to be set on exported database file.",
                                                                            "OK",
                                                                            "Cancel",
                                                                            null,
                                                                            -1,
                                                                            null);

                    if (strUserProvidedPassword != null)
                    {
                        // An empty entry is refused with an alert; the return still passes through
                        // the finally block, where pageIsBusy is false.
                        if (strUserProvidedPassword == "")
                        {
                            await DisplayAlert("Error", "Password cannot be blank.", "OK");
                            return;
                        }

                        // After the empty-string check this test always passes, so the zip runs
                        // for any non-empty password.
                        if (String.IsNullOrEmpty(strUserProvidedPassword) == false)
                        {
                            await this.EnqueuePageIsBusy("Compressing DB file");
                            pageIsBusy = true;
                            // If zipping throws, pageIsBusy stays true and the finally block
                            // removes the indicator.
                            strTargetFilePath = ZipMobileProSqliteDB(strUserProvidedPassword);
                            pageIsBusy = false;
                            await this.DequeuePageIsBusy(false);

                            await DisplayAlert("Success",
                                               "Your database was successfully exported. You can use the File App and find it under the 'On My Device' section.",
                                               "OK");
                        }
                    }
                }
                catch (Exception exp)
                {
                    throw new MobileProException("Error Exporting Database.", exp, StatusMessageType.Generic);
                }
            }
            finally
            {
                if (pageIsBusy)
                {
                    await this.DequeuePageIsBusy(false);
                }
            }
        }

        #endregion

        #endregion

        #region Android plugin functionality

        #region Share Error Logs
        private String ZipMobileProLogs()
        {
            // strTargetFilePath starts as String.Empty, but every failing path throws, so that
            // value is never returned. The file is named like the database export with a
            // "_Logs.zip.txt" suffix and always goes to the export folder.
            String strTargetFilePath = String.Empty,
                   strTargetFileName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm") +
                                       "_MobilePro_v" +
                                       ((Int32) MobileProApp.Instance.msqlRalrivelServerConfigModel.
                                                     ActiveMobileProVersion).ToString() +
                                       "_Logs.zip.txt",
                   strExportFolderPath = MobileProApp.Instance.mfptClientProfileHelperAPI.GetExportFolderPath();

            try
            {
                strTargetFilePath = Path.Combine(strExportFolderPath, strTargetFileName);
                FastZip fastZip = new FastZip();

                // All files are taken from the top level of the error-log folder, using an empty
                // file filter and no recursion.
                fastZip.CreateZip(
                    strTargetFilePath,
                    MobileProApp.Instance.mfptClientProfileHelperAPI.GetErrorLogFolderPath(),
                    false,
                    "");
            }
            catch (Exception exp)
            {
                // Any zip failure is wrapped in a MobileProException that callers catch and
                // rethrow with their own message.
                throw new MobileProException("Error zipping MobilePro Sqlite database.", exp, StatusMessageType.Generic);
            }

            return strTargetFilePath;
        }

        private async Task ExportErrorLogsOniOSDevice()
        {
            String strTargetFilePath;
            bool pageIsBusy = false;

            try
            {
                await this.EnqueuePageIsBusy("Compressing log files");
                pageIsBusy = true;
                // Zipping happens while the indicator is up; pageIsBusy is cleared only after
                // ZipMobileProLogs returns.
                strTargetFilePath = ZipMobileProLogs();
                pageIsBusy = false;
                await this.DequeuePageIsBusy(false);

                // Only the success message depends on the platform, telling the user which file
                // app and folder hold the archive.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await DisplayAlert("Success", "Error logs were successfully exported. You can use the File App and find it under the 'On My Device' section.", "OK");
                }
                else
                {
                    await DisplayAlert("Success", "Error logs were successfully exported. You can use the File Explorer App and find it under the 'Documents' folder.", "OK");
                }
            }
            catch (Exception exp)
            {
                throw new MobileProException("Error exporting error logs.", exp, StatusMessageType.Generic);
            }
            finally
            {
                // The indicator is also cleared when zipping throws.
                if (pageIsBusy)
                {
                    await this.DequeuePageIsBusy(false);
                }
            }
        }
        #endregion

        #endregion
    }
}
