using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Device
{
    /// <summary>
    /// Jobs done on an incident task's checklist, with documents, and with Business Central stock, as a person
    /// does them on the device.
    /// </summary>
    [Collection("Device")]
    public class ChecklistJobTests
    {
        private readonly DeviceSession mfptSession;

        public ChecklistJobTests(DeviceSession pfptSession) => mfptSession = pfptSession;

        /// <summary>The seed task's checklist items as the server holds them, by ID.</summary>
        private FENREBEXRecordXmlNode[] ServerChecklistItems()
        {
            var xmlRequest = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
            FENREBEXRecordXmlNode xmlRecord = xmlRequest.AppendRecordXmlNode();
            // The 1900 date asks for every item, however recently the items were last exported.
            xmlRecord.SetValue("LastExportedModifyDate", "1900-01-01T00:00:00.000");
            xmlRecord.SetValue("LastExportedPrimaryKey", "");
            xmlRecord.SetValue("EmployeeCode", "EMP001");
            // Both checklist pages of the seed task, as a quoted, comma-separated list.
            xmlRecord.SetValue("ChecklistPageList", "'CP-2001-1','CP-2001-2'");
            FENREBEXCoreXmlDocument xmlResponse = mfptSession.Server.ExecuteFENREBEXTransfer("RalrivelMobileProReadRalrivelApp-ChecklistItem-InExport",
                DeviceSession.cstrUserID, PublicDES3Crypto.EncryptString(DeviceSession.cstrPassword), xmlRequest);
            // One node per record, in the order the server returned them.
            return Enumerable.Range(0, xmlResponse.RecordXmlNodeCount()).Select(i => xmlResponse.GetRecordXmlNode(i)).ToArray();
        }

        /// <summary>Waits until the server holds what the check looks for; false when it does not in time.</summary>
        private static bool ServerHolds(Func<bool> pfncCheck, int pintSeconds = 60)
        {
            Stopwatch sysStopwatch = Stopwatch.StartNew();
            // The check runs once more after the loop, so a result that turns true during the last
            // sleep still counts. A timeout gives false rather than throwing.
            while (!pfncCheck() && sysStopwatch.Elapsed < TimeSpan.FromSeconds(pintSeconds))
            {
                Thread.Sleep(500);
            }
            return pfncCheck();
        }

        /// <summary>Carries out the command and looks at the screen until the device has shown the text; all that was seen.</summary>
        private string DoUntilShown(string pstrCommand, string pstrShown, int pintSeconds = 15)
        {
            // Screens seen while waiting are appended, not replaced, so text shown only briefly,
            // such as a toast, is still found.
            string strSeen = mfptSession.Do(pstrCommand);
            Stopwatch sysStopwatch = Stopwatch.StartNew();
            while (!strSeen.Contains(pstrShown) && sysStopwatch.Elapsed < TimeSpan.FromSeconds(pintSeconds))
            {
                Thread.Sleep(250);
                strSeen += mfptSession.Device.ShowScreen();
            }
            return strSeen;
        }

        [Fact]
        public void InspectionChecklistIsAnsweredSignedSavedAndUploaded()
        {
            mfptSession.Home();
            mfptSession.Do("tap Field Service");
            mfptSession.Do("tap Incident Tasks");
            mfptSession.WaitFor("\"Annual pump inspection\"");
            mfptSession.Do("tap Annual pump inspection");
            mfptSession.WaitFor("xxamFormFieldButton \"Checklist\"");
            mfptSession.Do("tap Checklist");
            mfptSession.WaitFor("Pump isolated and locked out?");

            mfptSession.Do("tap Yes");
            mfptSession.Do("tap ic_help_outline_48pt.png");
            Assert.Contains("\"Lock the isolator and keep the key.\" (read-only)", mfptSession.WaitFor("xxamNotesExpandedViewCloseButton"));
            mfptSession.Do("tap xxamNotesExpandedViewCloseButton");
            mfptSession.Do("tap ic_note_add_48pt.png");
            mfptSession.Do("type xxamNotesExpandedViewEditor Key handed to site manager");
            mfptSession.Do("tap xxamNotesExpandedViewOKButton");

            mfptSession.Do("tap Pump");
            mfptSession.WaitFor("\"Discharge pressure (bar)\"");
            mfptSession.Do("type Entry#2 4.2");
            // The added reading is a copy of the reading item. On the server its answer is 4.4 and
            // it points back at CI-2001-3.
            mfptSession.Do("tap Add another reading");
            mfptSession.Do("type Entry#3 4.4");
            mfptSession.Do("tap Tap To Sign");
            mfptSession.WaitFor("ChecklistPageSignatureEditorV10");
            // Two strokes separated by ';', each a list of x,y points.
            mfptSession.Do("draw SignaturePadView#2 10,10 40,30 70,12 100,35;20,40 90,40");
            mfptSession.Do("type Entry#5 Dana Marsh");
            mfptSession.Do("tap xxamOKButton");
            mfptSession.WaitFor("xxamExistingSignatureImage");
            mfptSession.Do("tap xxamFloatingSaveButton");

            // Single throws at once, without further waiting, when CI-2001-4 comes back other than
            // exactly once.
            Assert.True(ServerHolds(() =>
            {
                FENREBEXRecordXmlNode[] arrItems = ServerChecklistItems();
                FENREBEXRecordXmlNode fptSignature = arrItems.Single(x => x.GetValue("ID") == "CI-2001-4");
                return arrItems.Any(x => x.GetValue("ID") == "CI-2001-1" && x.GetValue("Value") == "Yes" && x.GetValue("Notes") == "Key handed to site manager")
                    && arrItems.Any(x => x.GetValue("CopiedFromChecklistItemID") == "CI-2001-3" && x.GetValue("Value") == "4.4")
                    && fptSignature.GetValueInteger("DocumentIndex") > 0;
            }), "the answers, the repeated reading and the signature did not reach the server");

            // The sync that the save started ends before the person goes back to the menu.
            ServerHolds(() => !MobileProApp.Instance.ServerSyncThreadInProgress);
            mfptSession.Home();
        }

        [Fact]
        public void IncidentDocumentIsOpenedSharedAndEmailedToANotificationRecipient()
        {
            mfptSession.Home();
            mfptSession.Do("tap Incidents");
            mfptSession.WaitFor("\"1001\"");
            mfptSession.Do("tap 1001");
            mfptSession.WaitFor("\"Documents\"");
            mfptSession.Do("tap Documents");
            mfptSession.WaitFor("\"pump-room-notes.txt\"");
            mfptSession.Do("tap pump-room-notes.txt");
            mfptSession.WaitFor("xxamThumbnailDocumentButton \"Open Document\"");

            // Not on the device yet, the first tap downloads the document from the server; then it opens.
            string strSeen = DoUntilShown("tap Open Document", "[open] pump-room-notes.txt", 5);
            // Tap a second time if the first tap did not open the document within 5 s, this time
            // waiting up to 15 s.
            if (!strSeen.Contains("[open] pump-room-notes.txt"))
            {
                strSeen = DoUntilShown("tap Open Document", "[open] pump-room-notes.txt");
            }
            // The opened file's path is the rest of the line after the marker. The same path must
            // appear in the share and the email.
            string strOpenedFile = strSeen.Substring(strSeen.IndexOf("[open] pump-room-notes.txt: ") + "[open] pump-room-notes.txt: ".Length).Split('\n')[0].Trim();
            Assert.Equal("Pump room: key at the marina office. Isolator on the north wall.", System.IO.File.ReadAllText(strOpenedFile));

            mfptSession.Do("tap mxamEllipsesToolbarItem");
            Assert.Contains("[share] pump-room-notes.txt: " + strOpenedFile, DoUntilShown("answer Share", "[share]"));

            mfptSession.Do("tap mxamEllipsesToolbarItem");
            mfptSession.Do("answer Email Document");
            mfptSession.WaitFor("\"Service Desk\"");
            mfptSession.Do("tap Service Desk");
            // The email is checked only once its attachments line has appeared.
            strSeen = DoUntilShown("tap xxamMultiSelectOKButton", "Attachments: ");
            Assert.Contains("[email] To: servicedesk@ralrivel.example", strSeen);
            Assert.Contains("Attachments: " + strOpenedFile, strSeen);

            mfptSession.Home();
        }

        [Fact]
        public void StockIsTransferredToTheVanOnlineThroughBusinessCentral()
        {
            mfptSession.Home();
            mfptSession.Do("tap Field Service");
            mfptSession.Do("tap Van Stock");
            mfptSession.WaitFor("\"Centrifugal pump 1.5 kW\"");
            mfptSession.Do("tap Centrifugal pump 1.5 kW");
            mfptSession.WaitFor("\"Transfer Stock\"");
            mfptSession.Do("tap Transfer Stock");
            // The van location is filled in already, and MAIN is picked as the source.
            Assert.Contains("Entry xxamFieldValueEntry \"VAN-01\"", mfptSession.WaitFor("page: BCStockLocationTransferPageV19"));

            mfptSession.Do("tap xxamFieldValuePicker");
            mfptSession.Do("answer MAIN");
            mfptSession.Do("type Entry#5 3");
            Assert.Contains("[toast] Successfully transferred 3 items from MAIN to VAN-01.", DoUntilShown("tap xxamFormFieldButton", "[toast]"));
            // Read straight after the toast: the form shows the new quantity at once, before any
            // sync.
            Assert.Contains("Entry xxamFieldValueEntry \"4\"", mfptSession.Device.ShowScreen());

            // the van's row changed with the transfer: the list shows it after a sync
            mfptSession.Do("back");
            mfptSession.Do("back");
            mfptSession.Do("tap flyout");
            mfptSession.Do("tap Sync Now");
            // The list shows the change only after this sync.
            mfptSession.WaitFor("Label xxamFieldTableFieldViewValueLabel \"4\"");

            mfptSession.Home();
        }
    }
}
