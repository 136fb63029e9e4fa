using System;
using System.Diagnostics;
using System.Threading;
using DeviceHub;
using Ralrivel.DataTransferService;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Device
{
    /// <summary>
    /// The jobs around business records: the server-defined menu, finding records in lists (offline and
    /// online), editing a record through its form, and moving it through its workflow.
    /// </summary>
    [Collection("Device")]
    public class RecordJobTests
    {
        private readonly DeviceSession mfptSession;

        public RecordJobTests(DeviceSession pfptSession) => mfptSession = pfptSession;

        /// <summary>A field of the Timesheetdetail record whose key field holds the key value, as the server holds it, once it equals the expected value or the time is up.</summary>
        private string ServerAppointmentValue(string pstrKeyField, string pstrKeyValue, string pstrFieldName, string pstrExpected)
        {
            string strValue;
            Stopwatch sysStopwatch = Stopwatch.StartNew();
            do
            {
                // Reset on every read, so a row deleted since the previous read yields null rather
                // than a stale value.
                strValue = null;
                FENREBEXCoreXmlDocument xmlRequest = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
                xmlRequest.AppendRecordXmlNode().SetValue("SQLTableName", "Timesheetdetail");
                FENREBEXCoreXmlDocument xmlResponse = mfptSession.Server.ExecuteFENREBEXTransfer("RalrivelMobileProReadRalrivelApp-Timesheetdetail-InExport", DeviceSession.cstrUserID, PublicDES3Crypto.EncryptString(DeviceSession.cstrPassword), xmlRequest);
                for (int intRecord = 0; intRecord < xmlResponse.RecordXmlNodeCount(); intRecord++)
                {
                    if (xmlResponse.GetRecordXmlNode(intRecord).GetValue(pstrKeyField) == pstrKeyValue) strValue = xmlResponse.GetRecordXmlNode(intRecord).GetValue(pstrFieldName);
                }
                // Sleeps only when the value differs, so a match returns at once. An expected null
                // waits until no row carries the key value.
                if (strValue != pstrExpected) Thread.Sleep(250);
            }
            while (strValue != pstrExpected && sysStopwatch.Elapsed < TimeSpan.FromSeconds(30));
            return strValue;
        }

        [Fact]
        public void MenuShowsGroupsCountsSubmenusAndTodaysAppointmentsOnTheMiniMap()
        {
            string strScreen = mfptSession.Home();

            Assert.Contains("Label xxamMenuEntryItemLabel \"Appointments\"", strScreen);
            Assert.Contains("Label xxamMenuEntryItemRecordsCountLabel", strScreen);
            Assert.Contains("CustomMapPinV10 \"Portside Marina / 12 Harbour Road, Portside\" (marker)", strScreen);
            // Parts Catalog is listed only inside the Field Service group, not on the top menu.
            Assert.DoesNotContain("Label xxamMenuEntryItemLabel \"Parts Catalog\"", strScreen);
            // the main tabbed page's renderer hides its tab strip
            Assert.DoesNotContain("\n  Tab \"", strScreen);

            strScreen = mfptSession.Do("tap Field Service");
            Assert.Contains("Label FieldService \"Field Service\" (tappable)", strScreen);
            Assert.Contains("Label xxamMenuEntryItemLabel \"Parts Catalog\"", strScreen);
            Assert.DoesNotContain("Label xxamMenuEntryItemLabel \"Appointments\"", strScreen);

            Assert.Contains("Label xxamMenuEntryItemLabel \"Appointments\"", mfptSession.Do("tap Home"));
        }

        [Fact]
        public void AppointmentsListIsSearchedSortedAndNarrowedByItsTab()
        {
            mfptSession.Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor("page: SystemTablePageV10 \"Appointments\"");
            mfptSession.WaitFor("\"Pump inspection at Portside Marina\"");

            mfptSession.Do("type xxamTableSearchEntry Chiller");
            mfptSession.Do("tap xxamTableSearchButton");
            // "Chiller" matches two of the appointments, so the Portside pump inspection must drop
            // out.
            string strScreen = mfptSession.WaitFor("Total 2 rows");
            Assert.DoesNotContain("\"Pump inspection at Portside Marina\"", strScreen);

            mfptSession.Do("tap xxamTableSortByColumnButton");
            Assert.Contains("RadPopup trkFieldListPopup", mfptSession.Do("show"));
            strScreen = mfptSession.Do("tap Subject");
            // Sorted by subject, "Chiller follow-up" comes before "Chiller repair" because 'f'
            // sorts before 'r'.
            Assert.True(strScreen.IndexOf("\"Chiller follow-up at Eastfield Dairy\"") < strScreen.IndexOf("\"Chiller repair at Eastfield Dairy\""), strScreen);

            mfptSession.Do("tap xxamTableSearchClearButton");
            mfptSession.Do("tap xxamTableTabPicker");
            mfptSession.Do("answer Today");
            mfptSession.WaitFor("Picker xxamTableTabPicker \"Today\"");
            strScreen = mfptSession.WaitFor("\"Pump inspection at Portside Marina\"");
            Assert.DoesNotContain("\"Chiller follow-up at Eastfield Dairy\"", strScreen);
            // Only the label's start is compared, so whatever follows the date is not checked.
            Assert.Contains("xxamDateTimeTableFieldValueLabel \"" + DateTime.Today.ToString("MM/dd/yyyy"), strScreen);

            // The list keeps its tab and order when opened again: back to all appointments by start.
            mfptSession.Do("tap xxamTableTabPicker");
            mfptSession.Do("answer All");
            mfptSession.Do("tap xxamTableSortByColumnButton");
            mfptSession.Do("tap Start");
            mfptSession.WaitFor("\"Chiller follow-up at Eastfield Dairy\"");
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void OnlinePartsCatalogPagesOnTheServerAndFindsAScannedBarcode()
        {
            mfptSession.Home();
            mfptSession.Do("tap Field Service");
            mfptSession.Do("tap Parts Catalog");
            // The online catalog is paged on the server. The seal kit is on page 2 and must not
            // show on page 1.
            string strScreen = mfptSession.WaitFor("Page 1 of 2");
            Assert.Contains("\"Centrifugal pump 1.5 kW\"", strScreen);
            Assert.DoesNotContain("\"Mechanical seal kit\"", strScreen);

            mfptSession.Do("tap xxamNextPageButton");
            mfptSession.WaitFor("\"Mechanical seal kit\"");

            // The scanned value is queued before the barcode button is tapped, so the scanner
            // returns it.
            StandInDevice.SendInput("scan", "FILTER-20");
            mfptSession.Do("tap xxamTableSearchBarcodeButton");
            // The camera is allowed when the app asks; an older request (location) may be answered first.
            for (int i = 0; i < 4 && !mfptSession.Do("wait 1").Contains("Entry xxamTableSearchEntry \"FILTER-20\""); i++)
            {
                mfptSession.Do("permission granted");
            }
            strScreen = mfptSession.WaitFor("Total 1 rows");
            Assert.Contains("\"Inlet filter 20 micron\"", strScreen);

            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void AppointmentEditedInItsFormIsSavedAndUploadedToTheServer()
        {
            mfptSession.Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor("\"Chiller follow-up at Eastfield Dairy\"");
            // opening the form logs its screen view to analytics, which the device shows
            const string cstrScreenViewLogged = "[log] analytics event screen_view {screen_name=System Form - Appointment}";
            // The logged event can appear in the tap's own output or only after it, so both are
            // accepted.
            if (!mfptSession.Do("tap Chiller follow-up at Eastfield Dairy").Contains(cstrScreenViewLogged)) mfptSession.WaitFor(cstrScreenViewLogged);
            mfptSession.WaitFor("page: SystemFormPage \"Appointment - Chiller follow-up at Eastfield Dairy\"");

            mfptSession.Do("tap 480 Mill Lane, Eastfield");
            mfptSession.Do("type xxamNotesExpandedViewEditor Gate B, 480 Mill Lane, Eastfield");
            mfptSession.Do("tap xxamNotesExpandedViewOKButton");
            mfptSession.Do("tap xxamFloatingSaveButton");
            mfptSession.WaitFor("Label xxamFormFieldValueLabel \"Gate B, 480 Mill Lane, Eastfield\"");

            // 3003 is the key of the Chiller follow-up appointment. The edited address must reach
            // the server's FullAddress field.
            Assert.Equal("Gate B, 480 Mill Lane, Eastfield", ServerAppointmentValue("ID", "3003", "FullAddress", "Gate B, 480 Mill Lane, Eastfield"));
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void NewAppointmentAddedFromTheListReachesTheServerAndLeavesItWhenDeleted()
        {
            mfptSession.Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor("page: SystemTablePageV10 \"Appointments\"");
            mfptSession.Do("tap ic_add_48pt.png");
            mfptSession.WaitFor("page: SystemFormPage \"New - Appointment\"");

            mfptSession.Do("tap xxamFormFieldValueLabel");
            mfptSession.Do("type xxamNotesExpandedViewEditor Filter swap at the depot");
            mfptSession.Do("tap xxamNotesExpandedViewOKButton");
            // The suffix "#2" addresses the second date and time pickers, which take the end of
            // the appointment: 10:00 to 11:30 on the same day.
            mfptSession.Do("type xxamCustomNullableDatePickerV10 12/16/2026");
            mfptSession.Do("type xxamCustomNullableTimePickerV10 10:00");
            mfptSession.Do("type xxamCustomNullableDatePickerV10#2 12/16/2026");
            mfptSession.Do("type xxamCustomNullableTimePickerV10#2 11:30");
            mfptSession.Do("tap xxamFloatingSaveButton");
            mfptSession.WaitFor("page: SystemFormPage \"Appointment - Filter swap at the depot\"");
            // it starts at the workflow's first status and is the user's, so the employee's download brings it back
            Assert.Contains("Label xxamWorkflowActionButtonLabel \"Complete\"", mfptSession.WaitFor("Label xxamFormFieldValueLabel \"Scheduled\""));

            // The new record's key is not known to the test, so server rows are matched by
            // subject.
            Assert.Equal("Filter swap at the depot", ServerAppointmentValue("Subject", "Filter swap at the depot", "Subject", "Filter swap at the depot"));
            Assert.Equal("EMP001", ServerAppointmentValue("Subject", "Filter swap at the depot", "EmployeeCode", "EMP001"));
            Assert.Equal("Scheduled", ServerAppointmentValue("Subject", "Filter swap at the depot", "Status", "Scheduled"));

            mfptSession.Do("tap mxamEllipsesToolbarItem");
            mfptSession.Do("answer Delete Appointment");
            mfptSession.WaitFor("Are you sure you want to delete this record?");
            mfptSession.Do("tap xxamErrorOKButton");
            mfptSession.WaitFor("page: SystemTablePageV10 \"Appointments\"");

            // Waits until no server row has this subject, which proves the delete was uploaded.
            Assert.Null(ServerAppointmentValue("Subject", "Filter swap at the depot", "Subject", null));
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void SelectFieldIsChosenInItsDialogAndALongPressCopiesAReadOnlyValue()
        {
            mfptSession.Home();
            mfptSession.Do("tap Incidents");
            mfptSession.WaitFor("\"1002\"");
            mfptSession.Do("tap 1002");
            mfptSession.WaitFor("CustomSelectPickerV10 xxamFieldValuePicker \"In Progress\"");
            mfptSession.Do("tap xxamFieldValuePicker");
            mfptSession.WaitFor("[list]   buttons: Open | In Progress | Closed | Cancel");
            mfptSession.Do("answer Open");
            mfptSession.Do("tap xxamFloatingSaveButton");
            // Leaving and reopening the incident proves the new status was saved, not just shown
            // in the picker.
            mfptSession.Do("back");
            mfptSession.WaitFor("page: SystemTablePageV10 \"Incidents\"");
            mfptSession.Do("tap 1002");
            mfptSession.WaitFor("CustomSelectPickerV10 xxamFieldValuePicker \"Open\"");

            mfptSession.Home();
            mfptSession.Do("tap Field Service");
            mfptSession.Do("tap Van Stock");
            mfptSession.WaitFor("\"Centrifugal pump 1.5 kW\"");
            mfptSession.Do("tap Centrifugal pump 1.5 kW");
            mfptSession.WaitFor("CustomLabelV10 xxamFormFieldReadonlyValueLabel \"PUMP-100\"");
            string strScreen = mfptSession.Do("longpress PUMP-100");
            Assert.Contains("[clipboard] PUMP-100", strScreen);
            Assert.Contains("[toast] Text copied to clipboard.", strScreen);
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void IncidentFormListsTheCustomersEarlierWorkOrdersPulledFromTheServer()
        {
            mfptSession.Home();
            mfptSession.Do("tap Incidents");
            mfptSession.WaitFor("\"1002\"");
            mfptSession.Do("tap 1002");
            mfptSession.WaitFor("page: SystemFormPage \"Incident - 1002\"");

            string strScreen = mfptSession.WaitFor("Label xxamFieldTableFieldViewValueLabel \"902\"");
            Assert.DoesNotContain("Label xxamFieldTableFieldViewValueLabel \"901\"", strScreen);
            mfptSession.Do("tap 902");
            mfptSession.WaitFor("page: SystemFormPage \"Incident - 902\"");

            // the history row, now on the device, is neither counted in the menu nor listed
            Assert.Matches("\"Incidents\"\\s+\\S+ xxamMenuEntryItemRecordsCountFrame\\s+Label xxamMenuEntryItemRecordsCountLabel \"3\"", mfptSession.Home());
            mfptSession.Do("tap Incidents");
            // The pulled history row (902) is in the local data yet not among the three listed
            // incidents.
            Assert.DoesNotContain("\"902\"", mfptSession.WaitFor("Total 3 rows"));
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }

        [Fact]
        public void CompleteWorkflowButtonMovesTheAppointmentToCompletedOnTheServer()
        {
            mfptSession.Home();
            mfptSession.Do("tap Appointments");
            mfptSession.WaitFor("\"Chiller follow-up at Eastfield Dairy\"");
            mfptSession.Do("tap Chiller follow-up at Eastfield Dairy");
            mfptSession.WaitFor("Label xxamWorkflowActionButtonLabel \"Complete\"");

            mfptSession.Do("tap Complete");
            mfptSession.WaitFor("Confirm Complete");
            mfptSession.Do("tap xxamErrorOKButton");
            string strScreen = mfptSession.WaitFor("Label xxamFormFieldValueLabel \"Completed\"");
            // Once the appointment is Completed, its Complete workflow button is gone.
            Assert.DoesNotContain("Label xxamWorkflowActionButtonLabel \"Complete\"", strScreen);

            Assert.Equal("Completed", ServerAppointmentValue("ID", "3003", "Status", "Completed"));
            Assert.Contains("page: MenuPageV10", mfptSession.Home());
        }
    }
}
