using System;
using System.Diagnostics;
using System.Globalization;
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
    /// Signing in and out, the first sync, syncing on demand and after a save, and the upload queue, as a
    /// person does them on the device. A test that signs out signs the seed user in again before it ends.
    /// </summary>
    [Collection("Device")]
    public class SyncJobTests
    {
        private const string cstrAppointmentExport = "RalrivelMobileProReadRalrivelApp-Timesheetdetail-InExport";
        private const string cstrAppointmentImport = "RalrivelMobileProUpdateRalrivelApp-Timesheetdetail-InImport";
        private const string cstrFollowUpSubject = "Chiller follow-up at Eastfield Dairy";

        private readonly DeviceSession mfptSession;

        public SyncJobTests(DeviceSession pfptSession) => mfptSession = pfptSession;

        #region Helpers
        /// <summary>
        /// The session's Home, after agreeing to the location disclosure the first main page shows (a
        /// popup that the back key does not close).
        /// </summary>
        private string Home()
        {
            mfptSession.SignIn();
            if (mfptSession.Do("show").Contains("--- popups ---" + Environment.NewLine + "GPSTrackingDisclosurePageV10"))
            {
                mfptSession.Do("tap OK");
            }
            return mfptSession.Home();
        }

        /// <summary>Logout from the main menu, agreed to; returns the login page.</summary>
        private string LogOut()
        {
            Home();
            mfptSession.Do("tap flyout");
            mfptSession.Do("tap Logout");
            mfptSession.WaitFor("All local data will be deleted.");
            mfptSession.Do("tap xxamErrorOKButton");
            return mfptSession.WaitFor("page: LoginPage");
        }

        /// <summary>Types the server, user and password on the login page and taps Login; returns the screen after.</summary>
        private string TypeSignIn(string pstrUserID, string pstrPassword)
        {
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

        private FENREBEXCoreXmlDocument ServerTransfer(string pstrTransferName, FENREBEXCoreXmlDocument pxmlRequest) =>
            mfptSession.Server.ExecuteFENREBEXTransfer(pstrTransferName, DeviceSession.cstrUserID, PublicDES3Crypto.EncryptString(DeviceSession.cstrPassword), pxmlRequest);

        /// <summary>The appointment's subject in the server's database.</summary>
        private string ServerSubject(string pstrID) =>
            ServerTransfer(cstrAppointmentExport, Request(("LastExportedModifyDate", "1900-01-01T00:00:00.000"), ("LastExportedPrimaryKey", "0"), ("PrimaryKeys", pstrID)))
                .GetRecordXmlNode(0).GetValue("Subject");

        /// <summary>The ID the server gave the appointment with the subject, or null.</summary>
        private string ServerAppointmentID(string pstrSubject)
        {
            FENREBEXCoreXmlDocument xmlAppointments = ServerTransfer(cstrAppointmentExport, Request(("LastExportedModifyDate", "1900-01-01T00:00:00.000"), ("LastExportedPrimaryKey", "0")));
            for (int intRecord = 0; intRecord < xmlAppointments.RecordXmlNodeCount(); intRecord++)
            {
                if (xmlAppointments.GetRecordXmlNode(intRecord).GetValue("Subject") == pstrSubject)
                {
                    return xmlAppointments.GetRecordXmlNode(intRecord).GetValue("ID");
                }
            }
            return null;
        }

        /// <summary>The appointments with the subject in the device's database.</summary>
        private static long DeviceAppointmentCount(string pstrSubject)
        {
            using (MobileProSqliteConnectionV10 sqlConnection = MobileProApp.Instance.OpenSqliteConnection())
            {
                return sqlConnection.ExecuteScalar<long>("SELECT COUNT(*) FROM Timesheetdetail WHERE Subject = @Subject", pstrSubject);
            }
        }

        /// <summary>Waits until the server's database holds the subject (the device syncs on its own after a save).</summary>
        private void WaitForServerSubject(string pstrID, string pstrSubject)
        {
            Stopwatch sysStopwatch = Stopwatch.StartNew();
            while (ServerSubject(pstrID) != pstrSubject && sysStopwatch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(250);
            }
            Assert.Equal(pstrSubject, ServerSubject(pstrID));
        }

        /// <summary>Opens the record's text field, types the text and saves the form.</summary>
        private void EditTextFieldAndSave(string pstrValueShown, string pstrNewValue)
        {
            mfptSession.Do("tap " + pstrValueShown);
            mfptSession.WaitFor("xxamNotesExpandedViewEditor");
            mfptSession.Do("type xxamNotesExpandedViewEditor " + pstrNewValue);
            mfptSession.Do("tap xxamNotesExpandedViewOKButton");
            mfptSession.WaitFor("xxamFloatingSaveButton");
            mfptSession.Do("tap xxamFloatingSaveButton");
        }

        private string SyncNow()
        {
            mfptSession.Do("tap flyout");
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

            TypeSignIn("locked", "locked123");
            string strScreen = mfptSession.WaitFor("is locked out");
            Assert.Contains("User 'locked' is locked out of Ralrivel Mobile Pro. Please contact your system administrator.", strScreen);
            mfptSession.Do("tap xxamErrorOKButton");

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
            // the menu's record counts come once the first sync has written the records
            string strMenu = mfptSession.WaitFor("Label xxamMenuEntryItemRecordsCountLabel \"3\"");
            Assert.DoesNotContain("ErrorPageV10", strMenu);
            // the menu counts the three appointments the first sync brought
            Assert.Matches("\"Appointments\"\\s+CustomFrameV10 xxamMenuEntryItemRecordsCountFrame\\s+Label xxamMenuEntryItemRecordsCountLabel \"3\"", strMenu);

            Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor(cstrFollowUpSubject);
        }

        [Fact]
        public void SyncNowBringsTheOfficesChangeToTheDevice()
        {
            const string cstrOfficeSubject = "Chiller follow-up, bring the pressure gauges";
            Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor(cstrFollowUpSubject);
            try
            {
                Assert.Equal("Success", ServerTransfer(cstrAppointmentImport, Request(("ID", "3003"), ("Subject", cstrOfficeSubject))).GetRecordXmlNode(0).GetValue("Status"));
                SyncNow();
                mfptSession.WaitFor(cstrOfficeSubject);
            }
            finally
            {
                ServerTransfer(cstrAppointmentImport, Request(("ID", "3003"), ("Subject", cstrFollowUpSubject)));
                SyncNow();
                mfptSession.WaitFor(cstrFollowUpSubject);
                Home();
            }
        }

        [Fact]
        public void RecordSavedOnTheDeviceIsInTheServersDatabaseAfterTheSync()
        {
            const string cstrDeviceSubject = "Chiller follow-up, second compressor";
            Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor(cstrFollowUpSubject);
            mfptSession.Do("tap " + cstrFollowUpSubject);
            mfptSession.WaitFor("Label xxamFieldLabel \"Subject *\"");
            try
            {
                EditTextFieldAndSave(cstrFollowUpSubject, cstrDeviceSubject);
                WaitForServerSubject("3003", cstrDeviceSubject);
            }
            finally
            {
                mfptSession.WaitFor("Label xxamFormFieldValueLabel \"" + cstrDeviceSubject + "\"");
                EditTextFieldAndSave(cstrDeviceSubject, cstrFollowUpSubject);
                WaitForServerSubject("3003", cstrFollowUpSubject);
                Home();
            }
        }

        [Fact]
        public void NewRecordSavedOnTheDeviceGetsItsServerID()
        {
            const string cstrNewSubject = "Valve check at Portside Marina";
            string strDay = DateTime.Today.AddDays(2).ToString("d", CultureInfo.CurrentCulture);
            Home();
            mfptSession.Do("tap Appointments");
            mfptSession.Do("tap ic_add_48pt.png");
            string strForm = mfptSession.WaitFor("Label xxamFieldLabel \"End *\"");
            string strToday = Regex.Match(strForm, "CustomNullableDatePickerV10 xxamCustomNullableDatePickerV10 \"([^\"]*)\"").Groups[1].Value;
            string strServerID = null;
            try
            {
                mfptSession.Do("tap xxamFormFieldValueLabel");
                mfptSession.WaitFor("xxamNotesExpandedViewEditor");
                mfptSession.Do("type xxamNotesExpandedViewEditor " + cstrNewSubject);
                mfptSession.Do("tap xxamNotesExpandedViewOKButton");
                // the start's pickers come first; then the end's, found by what they show
                mfptSession.Do("type xxamCustomNullableTimePickerV10 10:00");
                mfptSession.Do("type xxamCustomNullableDatePickerV10 " + strDay);
                mfptSession.Do("type 00:00 11:00");
                mfptSession.Do("type " + strToday + " " + strDay);
                mfptSession.Do("tap xxamFloatingSaveButton");

                Stopwatch sysStopwatch = Stopwatch.StartNew();
                while ((strServerID = ServerAppointmentID(cstrNewSubject)) == null && sysStopwatch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(250);
                }
                Assert.True(int.Parse(strServerID) > 3004);
                using (MobileProSqliteConnectionV10 sqlConnection = MobileProApp.Instance.OpenSqliteConnection())
                {
                    Assert.Equal(int.Parse(strServerID), sqlConnection.ExecuteScalar<long>("SELECT ID FROM Timesheetdetail WHERE Subject = @Subject", cstrNewSubject));
                }
            }
            finally
            {
                if (strServerID != null)
                {
                    // the office gives it to the technician and deletes it, so the device's next sync takes it away
                    ServerTransfer(cstrAppointmentImport, Request(("ID", strServerID), ("EmployeeCode", "EMP001")));
                    ServerTransfer(cstrAppointmentImport, Request(("ID", strServerID), ("FENREBEXDeleteRecord", "true")));
                }
                Home();
                SyncNow();
                Home();
                for (Stopwatch sysStopwatch = Stopwatch.StartNew(); DeviceAppointmentCount(cstrNewSubject) > 0 && sysStopwatch.Elapsed < TimeSpan.FromSeconds(30);)
                {
                    Thread.Sleep(250);
                }
            }
        }

        [Fact]
        public void ChangeTheServerRefusesShowsInTheUploadQueueWithTheServersMessageAndCanBeReverted()
        {
            Home();
            mfptSession.Do("tap Field Service");
            mfptSession.Do("tap Incident Tasks");
            mfptSession.WaitFor("Compressor replacement");
            mfptSession.Do("tap Compressor replacement");
            mfptSession.WaitFor("Label xxamFieldLabel \"Technician\"");
            EditTextFieldAndSave("Compressor replacement", "Compressor replacement, both units");

            mfptSession.Do("tap flyout");
            mfptSession.Do("tap Unsynced Changes");
            string strQueue = mfptSession.WaitFor("'Technician' is required.");
            Assert.Contains("Label xxamExpanderViewTitleLabel \"Incident Task 'Compressor replacement, both units'\"", strQueue);
            Assert.Contains("Error returned from the Ralrivel Web Server. 'Technician' is required.", strQueue);

            mfptSession.Do("tap xxamSyncQueueContextMenuImageButton");
            mfptSession.Do("tap Sync Now");
            mfptSession.WaitFor("Label xxamTotalRowsLabel \"Total 1 rows\"");

            mfptSession.Do("tap Revert");
            mfptSession.WaitFor("Cancel upload and revert local changes?");
            mfptSession.Do("tap xxamErrorOKButton");
            mfptSession.WaitFor("Label xxamTotalRowsLabel \"Total 0 rows\"");
            using (MobileProSqliteConnectionV10 sqlConnection = MobileProApp.Instance.OpenSqliteConnection())
            {
                Assert.Equal("Compressor replacement", sqlConnection.ExecuteScalar<string>("SELECT Description FROM IncidentTask WHERE ID = 2002"));
            }
            Home();
        }

        [Fact]
        public void LogoutDeletesTheLocalDataAndReturnsToTheLoginPage()
        {
            Home();
            string strClientProfilesFolder = Path.Combine(StandInDevice.DataDirectory, ".local", "share", "ClientProfiles");
            Assert.NotEmpty(Directory.GetDirectories(strClientProfilesFolder));

            Assert.Contains("Button xxamLoginButton \"Login\"", LogOut());
            Assert.Empty(Directory.GetDirectories(strClientProfilesFolder));

            SignInAgain();
        }
    }
}
