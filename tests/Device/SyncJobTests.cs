using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using DeviceHub;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Device
{
    /// <summary>
    /// Signing in and out, the first sync, syncing on demand and the upload queue, as a
    /// person does them on the device. A test that signs out signs the seed user in again before it ends.
    /// </summary>
    [Collection("Device")]
    public class SyncJobTests
    {
        /// <summary>
        /// The server import used to change appointments as the office would, outside the device.
        /// </summary>
        private const string cstrAppointmentImport = "RalrivelMobileProUpdateRalrivelApp-Timesheetdetail-InImport";
        private const string cstrFollowUpSubject = "Chiller follow-up at Eastfield Dairy";

        private readonly DeviceSession mfptSession;

        public SyncJobTests(DeviceSession pfptSession) => mfptSession = pfptSession;

        #region Helpers
        /// <summary>Logout from the main menu, agreed to; returns the login page.</summary>
        private string LogOut()
        {
            mfptSession.Home();
            mfptSession.Do("tap flyout");
            mfptSession.Do("tap Logout");
            mfptSession.WaitFor("All local data will be deleted.");
            mfptSession.Do("tap xxamErrorOKButton");
            return mfptSession.WaitFor("page: LoginPage");
        }

        /// <summary>Types the server, user and password on the login page and taps Login; returns the screen after.</summary>
        private string TypeSignIn(string pstrUserID, string pstrPassword)
        {
            // A grant is queued before signing in, so a permission prompt raised during sign-in is
            // answered.
            StandInDevice.SendInput("permission", "granted");
            mfptSession.Do("type xxamRalrivelServerURLEntry " + mfptSession.Server.ServerURL);
            mfptSession.Do("type xxamUserIDEntry " + pstrUserID);
            mfptSession.Do("type xxamUserPasswordEntry " + pstrPassword);
            return mfptSession.Do("tap xxamLoginButton");
        }

        /// <summary>Signs the seed user in and agrees to the terms; returns the menu after the first sync.</summary>
        private string SignInAgain()
        {
            TypeSignIn(DeviceSession.cstrUserID, DeviceSession.cstrPassword);
            mfptSession.WaitFor("xxamAgreeButton");
            mfptSession.Do("tap xxamAgreeButton");
            // The first sync after sign-in downloads all records, so the menu is given up to 90
            // seconds.
            return mfptSession.WaitFor("page: MenuPageV10", 90);
        }

        private static FENREBEXCoreXmlDocument Request(params (string, string)[] parrFields)
        {
            FENREBEXCoreXmlDocument xmlRequest = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
            FENREBEXRecordXmlNode xmlRecord = xmlRequest.AppendRecordXmlNode();
            foreach ((string strName, string strValue) in parrFields)
            {
                xmlRecord.SetValue(strName, strValue);
            }
            return xmlRequest;
        }

        /// <summary>
        /// The password is passed encrypted with PublicDES3Crypto, as every server transfer in
        /// these tests does.
        /// </summary>
        private FENREBEXCoreXmlDocument ServerTransfer(string pstrTransferName, FENREBEXCoreXmlDocument pxmlRequest) =>
            mfptSession.Server.ExecuteFENREBEXTransfer(pstrTransferName, DeviceSession.cstrUserID, PublicDES3Crypto.EncryptString(DeviceSession.cstrPassword), pxmlRequest);

        /// <summary>Opens the record's text field, types the text and saves the form.</summary>
        private void EditTextFieldAndSave(string pstrValueShown, string pstrNewValue)
        {
            mfptSession.Do("tap " + pstrValueShown);
            mfptSession.WaitFor("xxamNotesExpandedViewEditor");
            mfptSession.Do("type xxamNotesExpandedViewEditor " + pstrNewValue);
            mfptSession.Do("tap xxamNotesExpandedViewOKButton");
            // The save button is waited for because the form is saved only once the editor has
            // closed.
            mfptSession.WaitFor("xxamFloatingSaveButton");
            mfptSession.Do("tap xxamFloatingSaveButton");
        }

        private string SyncNow()
        {
            mfptSession.Do("tap flyout");
            // Returns the screen right after the tap. The sync may still be running, so callers
            // wait for its result.
            return mfptSession.Do("tap Sync Now");
        }
        #endregion

        [Fact]
        public void SignInShowsTheAppsMessageForAWrongPasswordAndALockedOutUser()
        {
            LogOut();

            TypeSignIn(DeviceSession.cstrUserID, "not-the-password");
            mfptSession.WaitFor("Label xxamErrorMessageLabel \"Incorrect username or password\"");
            mfptSession.Do("tap xxamErrorOKButton");

            // The seed data holds a user "locked" that the server reports as locked out.
            TypeSignIn("locked", "locked123");
            string strScreen = mfptSession.WaitFor("is locked out");
            Assert.Contains("User 'locked' is locked out of Ralrivel Mobile Pro. Please contact your system administrator.", strScreen);
            mfptSession.Do("tap xxamErrorOKButton");

            // The seed user is signed in again so the tests that follow find the shared session
            // signed in.
            Assert.Contains("page: MenuPageV10", SignInAgain());
        }

        [Fact]
        public void FirstSignInShowsTheTermsAndSettingsThenSyncsTheSeededRecordsWithoutAnError()
        {
            LogOut();

            TypeSignIn(DeviceSession.cstrUserID, DeviceSession.cstrPassword);
            string strTerms = mfptSession.WaitFor("xxamAgreeButton");
            Assert.Contains("Ralrivel MobilePro terms and conditions.", strTerms);
            Assert.Contains("Entry xxamAppSettingEntry \"15\"", strTerms);
            mfptSession.Do("tap xxamAgreeButton");

            mfptSession.WaitFor("page: MenuPageV10", 90);
            // the menu counts the three appointments the first sync brought, once it has written them (one count after another)
            const string cstrAppointmentsCounted = "\"Appointments\"\\s+CustomFrameV10 xxamMenuEntryItemRecordsCountFrame\\s+Label xxamMenuEntryItemRecordsCountLabel \"3\"";
            // The count label is matched by a pattern, so the screen is polled until the pattern
            // holds or 30 seconds pass.
            string strMenu = mfptSession.Device.ShowScreen();
            for (Stopwatch sysStopwatch = Stopwatch.StartNew(); !Regex.IsMatch(strMenu, cstrAppointmentsCounted) && sysStopwatch.Elapsed.TotalSeconds < 30; strMenu = mfptSession.Device.ShowScreen())
            {
                Thread.Sleep(250);
            }
            Assert.Matches(cstrAppointmentsCounted, strMenu);
            Assert.DoesNotContain("ErrorPageV10", strMenu);

            mfptSession.Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor(cstrFollowUpSubject);
        }

        [Fact]
        public void SyncNowBringsTheOfficesChangeToTheDevice()
        {
            const string cstrOfficeSubject = "Chiller follow-up, bring the pressure gauges";
            mfptSession.Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor(cstrFollowUpSubject);
            try
            {
                // The server answers each imported record with its own Status, and "Success" means
                // the change was taken.
                Assert.Equal("Success", ServerTransfer(cstrAppointmentImport, Request(("ID", "3003"), ("Subject", cstrOfficeSubject))).GetRecordXmlNode(0).GetValue("Status"));
                SyncNow();
                mfptSession.WaitFor(cstrOfficeSubject);
            }
            finally
            {
                // The subject is restored and synced even if the test fails, since other tests
                // wait for the original subject.
                ServerTransfer(cstrAppointmentImport, Request(("ID", "3003"), ("Subject", cstrFollowUpSubject)));
                SyncNow();
                mfptSession.WaitFor(cstrFollowUpSubject);
                mfptSession.Home();
            }
        }

        [Fact]
        public void ChangeTheServerRefusesShowsInTheUploadQueueWithTheServersMessageAndCanBeReverted()
        {
            mfptSession.Home();
            mfptSession.Do("tap Field Service");
            mfptSession.Do("tap Incident Tasks");
            mfptSession.WaitFor("Compressor replacement");
            mfptSession.Do("tap Compressor replacement");
            mfptSession.WaitFor("Label xxamFieldLabel \"Technician\"");
            // Saving without a Technician makes the server refuse the upload, and the queue then
            // shows the server's message.
            EditTextFieldAndSave("Compressor replacement", "Compressor replacement, both units");

            mfptSession.Do("tap flyout");
            mfptSession.Do("tap Unsynced Changes");
            string strQueue = mfptSession.WaitFor("'Technician' is required.");
            Assert.Contains("Label xxamExpanderViewTitleLabel \"Incident Task 'Compressor replacement, both units'\"", strQueue);
            Assert.Contains("Error returned from the Ralrivel Web Server. 'Technician' is required.", strQueue);

            mfptSession.Do("tap xxamSyncQueueContextMenuImageButton");
            // Retrying from the queue hits the same refusal, so the change stays queued as one
            // row.
            mfptSession.Do("tap Sync Now");
            mfptSession.WaitFor("Label xxamTotalRowsLabel \"Total 1 rows\"");

            mfptSession.Do("tap Revert");
            mfptSession.WaitFor("Cancel upload and revert local changes?");
            mfptSession.Do("tap xxamErrorOKButton");
            mfptSession.WaitFor("Label xxamTotalRowsLabel \"Total 0 rows\"");
            using (MobileProSqliteConnectionV10 sqlConnection = MobileProApp.Instance.OpenSqliteConnection())
            {
                // Revert must restore the local record, read straight from SQLite, not only clear
                // the queue.
                Assert.Equal("Compressor replacement", sqlConnection.ExecuteScalar<string>("SELECT Description FROM IncidentTask WHERE ID = 2002"));
            }
            mfptSession.Home();
        }

        [Fact]
        public void LogoutDeletesTheLocalDataAndReturnsToTheLoginPage()
        {
            mfptSession.Home();
            string strClientProfilesFolder = Path.Combine(StandInDevice.DataDirectory, ".local", "share", "ClientProfiles");
            // While signed in, the device holds at least one client profile folder. Logout must
            // remove every one.
            Assert.NotEmpty(Directory.GetDirectories(strClientProfilesFolder));

            Assert.Contains("Button xxamLoginButton \"Login\"", LogOut());
            Assert.Empty(Directory.GetDirectories(strClientProfilesFolder));

            SignInAgain();
        }
    }
}
