/*
 * Lets the user share the app's log files or its SQLite database by zipping them and passing the
 * zip to the platform share sheet. Both methods raise the base page's busy indicator while
 * compressing. A local flag records whether the indicator is still raised, so the finally block
 * removes it only if compression threw. Any failure is wrapped in MobileProException and rethrown.
 */
using Acr.UserDialogs;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;
using Ralrivel.MobilePro.Utilities;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Constants;


namespace Ralrivel.MobilePro.UI.Pages.AuditLogPage
{
	public partial class AuditLogPageV10 : MobileProBasePageV10
	{
        private async Task ShareMobileProLogs()
        {
            // True only between the enqueue and the dequeue, so the finally block dequeues exactly
            // once when compression throws and never after a normal dequeue.
            bool pageIsBusy = false;
            try
            {
                await this.EnqueuePageIsBusy("Compressing log files");
                pageIsBusy = true;
                string logFileZipPath = this.ZipMobileProLogs();
                pageIsBusy = false;
                // The indicator is removed before the share sheet opens, so it is not left up
                // while the user picks a target.
                await this.DequeuePageIsBusy();

                ShareFileRequest shareFileRequest = new ShareFileRequest();
                shareFileRequest.Title = "Mobile Pro Logs";
                shareFileRequest.File = new ShareFile(logFileZipPath);

                await Xamarin.Essentials.Share.RequestAsync(shareFileRequest);
            }
            catch (Exception e)
            {
                throw new MobileProException("Error sharing Mobile Pro logs", e);
            }
            finally
            {
                if (pageIsBusy)
                {
                    await this.DequeuePageIsBusy();
                }
            }
        }

        private async Task ShareDatabase()
        {
            string password = await (this.DisplayPromptAsync("Share Database", "Please provide a password to be set on shared database file.", "OK", "Cancel", null, -1, null, ""));

            // A null result means the user pressed Cancel, so the method returns quietly without
            // an error.
            if (password is null)
            {
                return;
            }

            // An empty entry is rejected with an alert because the shared file needs a password.
            if (password == "")
            {
                await this.DisplayAlert("Error", "Password cannot be blank.", "OK");
                return;
            }

            bool pageIsBusy = false;
            try
            {
                await this.EnqueuePageIsBusy("Compressing database file");
                pageIsBusy = true;
                // The password is passed to the method that builds the zip that gets shared.
                string databaseZipFile = this.ZipMobileProSqliteDB(password);
                pageIsBusy = false;
                await this.DequeuePageIsBusy();

                ShareFileRequest shareFileRequest = new ShareFileRequest();
                shareFileRequest.Title = "Mobile Pro Database";
                shareFileRequest.File = new ShareFile(databaseZipFile);

                await Xamarin.Essentials.Share.RequestAsync(shareFileRequest);
            }
            catch (Exception e)
            {
                throw new MobileProException("Error sharing database.", e);
            }
            finally
            {
                if (pageIsBusy)
                {
                    await this.DequeuePageIsBusy();
                }
            }
        }

    }

}
