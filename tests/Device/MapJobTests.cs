using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Device
{
    /// <summary>
    /// The jobs around the map and the device: today's work on the map, external actions, GPS tracking,
    /// the device calendar, and records opened from a push notification or a link.
    /// </summary>
    [Collection("Device")]
    public class MapJobTests
    {
        private readonly DeviceSession mfptSession;

        /// <summary>
        /// xUnit injects one DeviceSession that every class in the "Device" collection shares, and
        /// those tests never run in parallel. So each test starts with Home() and ends by asserting
        /// the menu page, which leaves the next test a known starting screen.
        /// </summary>
        public MapJobTests(DeviceSession pfptSession) => mfptSession = pfptSession;

        [Fact]
        public void MapShowsTodaysAppointmentsFiltersToWorkOrdersAndHandsOffToTheMapsApp()
        {
            mfptSession.Home();
            mfptSession.Do("tap mxamCustomMapV10");
            mfptSession.WaitFor("page: MapPageV10");
            // The two pin asserts below read this one screen, so it is taken only once text ending
            // in "of 2" is shown.
            string strScreen = mfptSession.WaitFor("of 2\"");

            Assert.Contains("CustomMapPinV10 \"Portside Marina / 12 Harbour Road, Portside\" (marker)", strScreen);
            Assert.Contains("CustomMapPinV10 \"Eastfield Dairy / 480 Mill Lane, Eastfield\" (marker)", strScreen);

            // Directions on the first appointment hand its address to the maps app. The address is
            // lower-cased and escaped: "12 Harbour Road, Portside" becomes
            // "12%20harbour%20road%2C%20portside".
            strScreen = mfptSession.Do("tap outline_directions_white_48pt.png");
            Assert.Contains("[uri] geo:0,0?q=12%20harbour%20road%2C%20portside", strScreen);

            mfptSession.Do("tap mxamMapPageToolbarItem");
            mfptSession.Do("tap xxamRecordTypePicker");
            mfptSession.Do("tap Work Orders Only");
            mfptSession.Do("tap xxamFilterPopupApplyButton");
            // With the Work Orders Only filter applied, each pin's label gains its work order
            // number, for example "1001 - Portside Marina / ...". The unprefixed label must then
            // be gone.
            strScreen = mfptSession.WaitFor("\"1001 - Portside Marina / 12 Harbour Road, Portside\" (marker)");

            Assert.Contains("\"1002 - Eastfield Dairy / 480 Mill Lane, Eastfield\" (marker)", strScreen);
            Assert.DoesNotContain("\"Portside Marina / 12 Harbour Road, Portside\" (marker)", strScreen);
            Assert.Contains("W/O", strScreen);
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void IncidentButtonsCallTextEmailAndRoute()
        {
            mfptSession.Home();
            mfptSession.Do("tap Incidents");
            mfptSession.WaitFor("\"1001\"");
            mfptSession.Do("tap 1001");
            mfptSession.WaitFor("page: SystemFormPage \"Incident - 1001\"");

            // Each button's output is checked only for the part shown, so anything after it (such
            // as further query text) is not compared.
            Assert.Contains("[uri] tel:+44 20 7946 0101", mfptSession.Do("tap Call"));
            Assert.Contains("[sms] To: +44 20 7946 0101", mfptSession.Do("tap Text"));
            Assert.Contains("[email] To: office@portside.example\nSubject: Incident 1001", mfptSession.Do("tap Email"));
            Assert.Contains("[uri] https://www.google.com/maps/dir/?api=1&destination=12%20harbour%20road", mfptSession.Do("tap Directions"));
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void InvoicePaymentTakenInThePaySimpleAppIsRecordedOnTheServer()
        {
            mfptSession.Home();
            mfptSession.Do("tap Incidents");
            mfptSession.WaitFor("\"1001\"");
            mfptSession.Do("tap 1001");
            mfptSession.WaitFor("\"Invoices\"");
            mfptSession.Do("tap Invoices");
            mfptSession.WaitFor("\"INV-4001\"");
            mfptSession.Do("tap INV-4001");
            mfptSession.WaitFor("Entry xxamFieldValueEntry \"250.00\"");

            // Before the PaySimple app is registered on the device, Take Payment emits no
            // paysimple-v1 link and shows an error dialog, which must be closed before the next
            // tap.
            Assert.DoesNotContain("paysimple-v1://", mfptSession.Do("tap Take Payment"));
            mfptSession.WaitFor("Unable to Open PaySimple AppConnect to complete payment.");
            mfptSession.Do("tap xxamErrorOKButton");

            // PaySimple installed on the device, the payment of the invoice's balance is handed to it
            mfptSession.Do("app paysimple-v1");
            // Captures the data query value up to the first whitespace and unescapes it into JSON.
            // If no link is emitted, the group is empty and the asserts below fail.
            string strPayment = Uri.UnescapeDataString(Regex.Match(mfptSession.Do("tap Take Payment"), @"\[uri\] paysimple-v1://make-payment/\?data=(\S+)").Groups[1].Value);
            // The invoice's 250.00 balance is sent as "250". The invoice number INV-4001 is sent
            // as purchase order number "4001".
            Assert.Contains("\"Total\":\"250\"", strPayment);
            Assert.Contains("\"PurchaseOrderNumber\":\"4001\"", strPayment);

            // PaySimple's replies come back as links; only an authorized one records the payment
            PaySimpleReplies("{\"Status\":\"Failed\",\"PurchaseOrderNumber\":\"4001\"}", "The Payment failed to go through.");
            PaySimpleReplies("{\"Status\":\"Cancelled\",\"PurchaseOrderNumber\":\"4001\"}", "The Payment was cancelled.");
            string strScreen = PaySimpleReplies("{\"Status\":\"Authorized\",\"PurchaseOrderNumber\":\"4001\",\"AmountPaid\":250.0,\"PaymentId\":9001,\"AccountId\":77," +
                "\"PaymentType\":\"CreditCard\",\"PaymentSubType\":\"Visa\",\"LastFour\":\"4242\"}", "The Payment went through successfully.");
            // After the authorized 250 payment, the invoice balance reads 250.00 - 250 = 0.
            Assert.Contains("CustomLabelV10 xxamFormFieldReadonlyValueLabel \"0\"", strScreen);

            // Each payment row becomes "invoice amount status". Exactly one row is expected, so
            // the Failed and Cancelled replies must have recorded nothing on the server.
            string[] arrPayments = ServerRowsUntil("RalrivelMobileProReadRalrivelApp-PaymentTransaction-InExport",
                xmlPayment => xmlPayment.GetValue("InvoiceNumber") + " " + xmlPayment.GetValue("TransactionAmount") + " " + xmlPayment.GetValue("TransactionStatus"), arr => arr.Length > 0);
            Assert.Equal(new[] { "INV-4001 250 Authorized" }, arrPayments);
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        /// <summary>The server's rows of an export, as the technician's device asks for them, each made into text; read again until the check holds or 30 seconds pass.</summary>
        private string[] ServerRowsUntil(string pstrExportTransferName, Func<FENREBEXRecordXmlNode, string> pfncRowText, Func<string[], bool> pfncDone)
        {
            // Starts empty, so the check runs before any read. A check that holds for no rows
            // returns at once without asking the server.
            string[] arrRows = new string[0];
            // The sleep runs after every read, before the check and the 30-second limit are tested
            // again. When time runs out, the last rows read are returned as they are, and the
            // caller's asserts show them.
            for (Stopwatch sysStopwatch = Stopwatch.StartNew(); !pfncDone(arrRows) && sysStopwatch.Elapsed.TotalSeconds < 30; Thread.Sleep(250))
            {
                var xmlRequest = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
                FENREBEXRecordXmlNode xmlRecord = xmlRequest.AppendRecordXmlNode();
                // A modify date far in the past makes the export start before every row rather
                // than after the last one exported.
                xmlRecord.SetValue("LastExportedModifyDate", "1900-01-01T00:00:00.000");
                xmlRecord.SetValue("LastExportedPrimaryKey", "");
                // Rows are asked for as the seed user's employee, so only that employee's rows
                // come back.
                xmlRecord.SetValue("EmployeeCode", "EMP001");
                FENREBEXCoreXmlDocument xmlRows = mfptSession.Server.ExecuteFENREBEXTransfer(pstrExportTransferName,
                    DeviceSession.cstrUserID, PublicDES3Crypto.EncryptString(DeviceSession.cstrPassword), xmlRequest);
                arrRows = Enumerable.Range(0, xmlRows.RecordXmlNodeCount()).Select(i => pfncRowText(xmlRows.GetRecordXmlNode(i))).ToArray();
            }
            return arrRows;
        }

        /// <summary>PaySimple hands its reply to the app as a link; returns the screen with the app's message, then closes it.</summary>
        private string PaySimpleReplies(string pstrReply, string pstrMessage)
        {
            // The reply JSON is escaped into the link's data value. The app's message, not the
            // link, decides what is asserted.
            mfptSession.Do("link fpmobilepro://paymentcomplete?data=" + Uri.EscapeDataString(pstrReply));
            string strScreen = mfptSession.WaitFor("\"" + pstrMessage + "\"");
            // The dialog is closed so the next reply's message is not read from this one's screen.
            mfptSession.Do("tap xxamErrorOKButton");
            return strScreen;
        }

        [Fact]
        public void PushNotificationAndAppointmentLinkOpenTheirRecords()
        {
            mfptSession.Home();
            // The appointment key in the link path opens that appointment's form directly.
            mfptSession.Do("link fpmobilepro://loadappointment/3002");
            mfptSession.WaitFor("page: SystemFormPage \"Appointment - Chiller repair at Eastfield Dairy\"");
            mfptSession.Home();

            // base_table and primary_key_value pick the record the opened notification shows, here
            // Incident 1002.
            mfptSession.Do("push-opened {\"push_notification_type\":\"wf_escalation\",\"base_table\":\"Incident\",\"primary_key_value\":\"1002\",\"title\":\"Escalated\",\"body\":\"Incident 1002 escalated\"}");
            mfptSession.WaitFor("page: SystemFormPage \"Incident - 1002\"");
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void GPSTrackingSwitchedOnUploadsTheDevicesLocationsToTheServer()
        {
            mfptSession.Home();
            // what the disclosure asks for: location allowed all the time, in the device's settings
            mfptSession.Do("settings LocationAlways granted");
            mfptSession.Do("tap flyout");
            mfptSession.Do("tap GPS Tracking");
            mfptSession.WaitFor("page: GPSTrackingPageV15");
            mfptSession.Do("tap xxamGPSTrackingSettingSwitch");
            mfptSession.WaitFor("\"GPS Tracking Active.\"");

            // Two positions are fed to the device while tracking is on. They reach the server only
            // through the sync below.
            mfptSession.Do("location 51.5072,-0.1276,5");
            mfptSession.Do("location 51.5155,-0.0922,5");
            mfptSession.Do("tap flyout");
            mfptSession.Do("tap Sync Now");

            // Done once the later position's latitude is on the server. The values are compared as
            // the server's text, so "51.5155" must match its format exactly.
            string[] arrLatitudes = ServerRowsUntil("RalrivelMobileProReadRalrivelApp-MobileGPSActivity-InExport", xmlActivity => xmlActivity.GetValue("Latitude"), arr => arr.Contains("51.5155"));
            Assert.Contains("51.5072", arrLatitudes);
            Assert.Contains("51.5155", arrLatitudes);

            // Tracking is switched off again so it does not stay on for the other tests in the
            // shared session.
            mfptSession.Home();
            mfptSession.Do("tap flyout");
            mfptSession.Do("tap GPS Tracking");
            mfptSession.WaitFor("page: GPSTrackingPageV15");
            mfptSession.Do("tap xxamGPSTrackingSettingSwitch");
            mfptSession.WaitFor("\"GPS Tracking Inactive.\"");
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void CalendarIntegrationCopiesTheAppointmentsIntoTheDeviceCalendar()
        {
            mfptSession.Home();
            // the calendar made on the device, and read access granted in its settings
            mfptSession.Do("calendar Ralrivel MobilePro");
            mfptSession.Do("settings CalendarWrite granted");
            mfptSession.Do("settings CalendarRead granted");
            mfptSession.Do("tap flyout");
            mfptSession.Do("tap Settings");
            mfptSession.WaitFor("\"Copy appointments to the calendar\"");
            mfptSession.Do("tap xxamAppSettingPicker#4");
            mfptSession.Do("tap Yes");
            mfptSession.Do("tap xxamSettingsCloseButton");
            mfptSession.Home();

            mfptSession.Do("tap flyout");
            mfptSession.Do("tap Calendar Integration");
            mfptSession.WaitFor("\"Calendar Integration Active.\"");
            mfptSession.Do("tap xxamManuallySyncCalendarButton");
            mfptSession.WaitFor("Calendar Sync complete.");
            mfptSession.Do("tap xxamErrorOKButton");

            string strScreen = mfptSession.Do("events");
            Assert.Contains("[calendar] " + System.DateTime.Today.ToString("yyyy-MM-dd") + " 09:00 [WO# 1001] Portside Marina #|#3001 fpmobilepro://loadappointment/3001", strScreen);
            // Only the title, key and link are checked for the second appointment, not its date or
            // time.
            Assert.Contains("[WO# 1002] Eastfield Dairy #|#3003 fpmobilepro://loadappointment/3003", strScreen);
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }
    }
}
