/*
 * Drives the app's side-menu administration jobs through a text-driven device session and checks
 * what each screen shows. Do sends one command and returns the screen text, WaitFor returns the
 * screen once the given text appears, and Home returns the main menu's text. All tests in the
 * Device collection share one session, so profiles, settings and records one test leaves behind
 * are what the next one sees; most tests therefore end with a "back". ImportOnTheServer changes
 * server records directly, and SyncUntilMenuMatches waits for the device's menu counts to follow.
 */
using System.IO;
using System.Text.RegularExpressions;
using DeviceHub;
using Ralrivel.DataTransferService;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Device
{
    /// <summary>
    /// The jobs reached from the side menu that look after the app itself: the audit log, client
    /// profiles, app settings, recently opened pages and the information pages.
    /// </summary>
    [Collection("Device")]
    public class AdminJobTests
    {
        /// <summary>
        /// xUnit hands in the Device collection's session; the same app, server and device state
        /// serve every test here.
        /// </summary>
        private readonly DeviceSession mfptSession;

        public AdminJobTests(DeviceSession pfptSession) => mfptSession = pfptSession;

        /// <summary>Opens the side menu from the main menu and taps one of its entries.</summary>
        private string OpenSideMenuEntry(string pstrEntry)
        {
            // Going Home first means the side menu opens from the main menu, wherever the previous
            // step left the app. The screen returned is the one after the entry is tapped.
            mfptSession.Home();
            mfptSession.Do("tap flyout");
            return mfptSession.Do("tap " + pstrEntry);
        }

        [Fact]
        public void AuditLogSharesAPasswordZippedDatabaseAndClearsTheLogs()
        {
            OpenSideMenuEntry("Audit Log");
            mfptSession.WaitFor("page: AuditLogPageV23");

            // The first attempt presses OK without typing a password, which must raise the
            // blank-password alert. That alert is then dismissed.
            mfptSession.Do("tap xxamErrorLogContextMenuImageButton");
            mfptSession.Do("answer Share Database");
            mfptSession.Do("answer OK");
            mfptSession.WaitFor("[alert] Error: Password cannot be blank.  buttons: OK");
            mfptSession.Do("answer OK");

            mfptSession.Do("tap xxamErrorLogContextMenuImageButton");
            mfptSession.Do("answer Share Database");
            // The password is typed into the dialog before OK; the share then names the zipped
            // database file.
            mfptSession.Do("type dialog secret1");
            string strScreen = mfptSession.Do("answer OK");

            // Captures a path with no spaces that ends in _DB.zip.txt from the share line. The
            // screen is passed as the assertion message so a failure shows what appeared.
            Match mtcShared = Regex.Match(strScreen, @"\[share\] Mobile Pro Database: (\S+_DB\.zip\.txt)");
            Assert.True(mtcShared.Success, strScreen);
            // The shared file must really exist on disk, not only be named on screen.
            Assert.True(File.Exists(mtcShared.Groups[1].Value));

            mfptSession.Do("tap xxamErrorLogContextMenuImageButton");
            mfptSession.Do("answer Clear Logs");
            // After Clear Logs, the row count label must read zero.
            mfptSession.WaitFor("Label xxamTotalRowsLabel \"Total 0 rows\"");
            mfptSession.Do("back");
        }

        /// <summary>Changes a record on the server the way another user of it would: one record through the table's import transfer.</summary>
        private FENREBEXRecordXmlNode ImportOnTheServer(string pstrTransferName, params (string Name, string Value)[] parrFields)
        {
            // Builds a single-record OUTBOUND request and sets each given field on that record by
            // name.
            var xmlRequest = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
            FENREBEXRecordXmlNode xmlRecord = xmlRequest.AppendRecordXmlNode();
            foreach (var (strName, strValue) in parrFields)
            {
                xmlRecord.SetValue(strName, strValue);
            }
            // The password is encrypted with PublicDES3Crypto before the transfer runs. The first
            // record of the reply is returned so the caller can read values the server set, such
            // as a new ID.
            return mfptSession.Server.ExecuteFENREBEXTransfer(pstrTransferName, DeviceSession.cstrUserID, PublicDES3Crypto.EncryptString(DeviceSession.cstrPassword), xmlRequest).GetRecordXmlNode(0);
        }

        /// <summary>Syncs now (again while a sync already running swallows the request) until the main menu matches the pattern: its record counts follow each sync.</summary>
        private void SyncUntilMenuMatches(string pstrPattern)
        {
            // Starting from an empty screen makes the first round always request a sync, because
            // the patterns used need menu text to match.
            string strScreen = "";
            // At most 6 sync requests are made; a round is skipped once the pattern has matched.
            for (int intRound = 0; intRound < 6 && !Regex.IsMatch(strScreen, pstrPattern); intRound++)
            {
                OpenSideMenuEntry("Sync Now");
                // Each round polls the main menu up to 30 times, 500 ms apart. That is about 15
                // seconds per round and about 90 seconds of sleeping in the worst case.
                for (int i = 0; i < 30 && !Regex.IsMatch(strScreen = mfptSession.Home(), pstrPattern); i++)
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
            // If nothing matched, the assertion reports the last screen read.
            Assert.Matches(pstrPattern, strScreen);
        }

        [Fact]
        public void ARecordDeletedOnTheServerIsListedUnderDeletedRecords()
        {
            const string cstrIncidentImport = "RalrivelMobileProUpdateRalrivelApp-Incident-InImport";
            // counted before the office adds its incident, which a first sign-in would already bring
            string strIncidentsCount = "Label xxamMenuEntryItemLabel \"Incidents\"\\s+\\S+ xxamMenuEntryItemRecordsCountFrame\\s+Label xxamMenuEntryItemRecordsCountLabel \"{0}\"";
            // The {0} slot is filled with a capture group to read the current count, and later
            // with exact numbers to wait for a change.
            int intIncidents = int.Parse(Regex.Match(mfptSession.Home(), string.Format(strIncidentsCount, "(\\d+)")).Groups[1].Value);
            // ID -1 together with FENREBEXCreateRecord asks the server to create the incident; the
            // reply's ID is the new record's.
            string strID = ImportOnTheServer(cstrIncidentImport, ("ID", "-1"), ("IncidentNumber", "9901"), ("CompanyName", "Portside Marina"), ("EmployeeCode", "EMP001"),
                ("FENREBEXCreateRecord", "true")).GetValue("ID");
            // With 4 incidents counted before, for example, this waits until the menu shows 5.
            SyncUntilMenuMatches(string.Format(strIncidentsCount, intIncidents + 1));

            // The same ID with FENREBEXDeleteRecord removes the record on the server.
            ImportOnTheServer(cstrIncidentImport, ("ID", strID), ("FENREBEXDeleteRecord", "True"));
            // The count must drop back to the first reading.
            SyncUntilMenuMatches(string.Format(strIncidentsCount, intIncidents));

            OpenSideMenuEntry("Audit Log");
            mfptSession.WaitFor("page: AuditLogPageV23");
            // The severity picker is set to deleted records, where the removed incident must be
            // listed by its ID.
            mfptSession.Do("tap xxamErrorSeverityPicker");
            mfptSession.Do("answer Deleted Records (Blue)");
            mfptSession.WaitFor("xxamExpanderViewTitleLabel \"Incident " + strID + "\"");
            mfptSession.Do("back");
        }

        /// <summary>Taps "add profile" on My Profile, with the permission asked granted; waits for the login page.</summary>
        private void OpenLoginPageToAddAProfile()
        {
            OpenSideMenuEntry("My Profile");
            mfptSession.WaitFor("page: MyProfilePageV10");
            mfptSession.Do("tap xxamAddProfileImageButton");
            // The tap asks for a permission, and this device input answers it with "granted" so
            // the login page can open.
            StandInDevice.SendInput("permission", "granted");
            mfptSession.WaitFor("page: LoginPage");
        }

        [Fact]
        public void AProfileIsAddedSwitchedFromAndDeleted()
        {
            OpenLoginPageToAddAProfile();
            // Cancel goes back to the last profile's menu
            mfptSession.Do("tap xxamCancelButton");
            mfptSession.WaitFor("page: MenuPageV10", 60);

            OpenLoginPageToAddAProfile();
            // Points the new profile at this session's server.
            mfptSession.Do("type xxamRalrivelServerURLEntry " + mfptSession.Server.ServerURL);
            // the seed user's profile is on the device, but a wrong password still goes to the server, which refuses it
            mfptSession.Do("type xxamUserIDEntry " + DeviceSession.cstrUserID);
            mfptSession.Do("type xxamUserPasswordEntry not-the-password");
            mfptSession.Do("tap xxamLoginButton");
            // The failed sign-in shows its error, which must be dismissed before the next attempt.
            mfptSession.WaitFor("Label xxamErrorMessageLabel \"Incorrect username or password\"");
            mfptSession.Do("tap xxamErrorOKButton");
            // A second seed user signs in. The agree step must be accepted before that user's menu
            // appears.
            mfptSession.Do("type xxamUserIDEntry tech2");
            mfptSession.Do("type xxamUserPasswordEntry tech2123");
            mfptSession.Do("tap xxamLoginButton");
            mfptSession.WaitFor("xxamAgreeButton");
            mfptSession.Do("tap xxamAgreeButton");
            mfptSession.WaitFor("page: MenuPageV10", 90);

            // The screen returned lists the profiles on the device.
            string strScreen = OpenSideMenuEntry("My Profile");
            Assert.Contains("xxamClientProfileUserIDLabel \"tech2\"", strScreen);

            // the first profile is the seed user's: tapping it makes it the active one again
            mfptSession.Do("tap " + DeviceSession.cstrUserID);
            mfptSession.WaitFor("page: MenuPageV10", 60);
            strScreen = OpenSideMenuEntry("My Profile");
            // The selected-profile mark must come before tech2's entry, so the first profile is
            // the active one.
            Assert.True(strScreen.IndexOf("xxamSelectedProfileImage") < strScreen.IndexOf("\"tech2\""), strScreen);

            // Deletes the second profile. The check below expects tech2's entry to be gone once
            // the deletion is confirmed.
            mfptSession.Do("tap xxamDeleteProfileImageButton#2");
            mfptSession.WaitFor("Delete client profile including all local data.");
            mfptSession.Do("tap xxamErrorOKButton");
            Assert.DoesNotContain("\"tech2\"", mfptSession.WaitFor("page: MyProfilePageV10"));
            mfptSession.Do("back");
        }

        [Fact]
        public void AChangedSettingIsSavedAfterItsWarning()
        {
            // Opening Settings must show the locked terms setting as read-only text.
            OpenSideMenuEntry("Settings");
            // a locked text setting shows its text
            Assert.Contains("Label xxamReadOnlyAppSettingLabel \"Ralrivel MobilePro terms and conditions.", mfptSession.WaitFor("page: ApplicationSettingsPageV10"));
            mfptSession.Do("type xxamAppSettingPicker Verbose");
            // Closing after a change to Verbose brings up a warning, and Continue saves the
            // change.
            string strScreen = mfptSession.Do("tap xxamSettingsCloseButton");
            Assert.Contains("Verbose error logging should only be used while troubleshooting", strScreen);
            mfptSession.Do("answer Continue");

            OpenSideMenuEntry("Settings");
            // Reopening shows Verbose was kept. The level is then set back to Info so later tests
            // run with it.
            Assert.Contains("Picker xxamAppSettingPicker \"Verbose\"", mfptSession.WaitFor("page: ApplicationSettingsPageV10"));
            mfptSession.Do("type xxamAppSettingPicker Info");
            mfptSession.Do("tap xxamSettingsCloseButton");
            mfptSession.WaitFor("page: MenuPageV10");
        }

        [Fact]
        public void ARecentlyOpenedTableIsOpenedAgainFromTheActivityList()
        {
            mfptSession.Home();
            // Opening Appointments adds it to the recent-pages list that the activity page shows.
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor("page: SystemTablePageV10 \"Appointments\"");
            mfptSession.Do("tap xxamMenuPageTitleBarFrame");
            mfptSession.Do("tap xxamActivityPageTitleBarFrame");

            string strScreen = mfptSession.WaitFor("page: NavHistoryPageV10");
            Assert.Contains("Label xxamHistoryItemTitleLabel \"Appointments\"", strScreen);
            // Tapping the history entry must reopen the same table page.
            mfptSession.Do("tap xxamHistoryItemTitleLabel");
            mfptSession.WaitFor("page: SystemTablePageV10 \"Appointments\"");

            // the cached pages list, behind a double tap on the version in the side menu
            mfptSession.Do("tap flyout");
            // The cached pages list must include the appointments table's document.
            strScreen = mfptSession.Do("tap xxamMenuRalrivelMobileProVersionInfoLabel");
            Assert.Contains("Label xxamDocumentName \"TABLE_MPRO_APPOINTMENTS\"", strScreen);
            mfptSession.Do("back");
        }

        [Fact]
        public void AboutTermsAndPrivacyShowTheirInformation()
        {
            // The About page must show the compatibility version. Tapping its phone number and
            // mail address must start the matching device actions.
            string strScreen = OpenSideMenuEntry("About");
            Assert.Contains("Label xxamCompatVersionLabel \"Compatibility v25\"", strScreen);
            Assert.Contains("[uri] tel:555-010-0100", mfptSession.Do("tap 555-010-0100"));
            Assert.Contains("[email] To: sales@mobile-vendor.example", mfptSession.Do("tap sales@mobile-vendor.example"));
            Assert.Contains("Label xxamReleaseNotesContent \"Ralrivel MobilePro release 1.23.0", mfptSession.Do("tap xxamReleaseNotesImageButton"));
            // A second tap on the release notes button closes the notes again.
            mfptSession.Do("tap xxamReleaseNotesImageButton");

            strScreen = OpenSideMenuEntry("Terms and Conditions");
            Assert.Contains("Label xxamTnCLabel \"Ralrivel MobilePro terms and conditions.", strScreen);

            // The privacy policy entry opens a link directly instead of showing a page.
            Assert.Contains("[uri] https://vendor.example/privacy-policy", OpenSideMenuEntry("Privacy Policy"));
        }
    }
}
