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
            xmlRecord.SetValue("LastExportedModifyDate", "1900-01-01T00:00:00.000");
            xmlRecord.SetValue("LastExportedPrimaryKey", "");
            xmlRecord.SetValue("EmployeeCode", "EMP001");
            xmlRecord.SetValue("ChecklistPageList", "'CP-2001-1','CP-2001-2'");
            FENREBEXCoreXmlDocument xmlResponse = mfptSession.Server.ExecuteFENREBEXTransfer("RalrivelMobileProReadRalrivelApp-ChecklistItem-InExport",
                DeviceSession.cstrUserID, PublicDES3Crypto.EncryptString(DeviceSession.cstrPassword), xmlRequest);
            return Enumerable.Range(0, xmlResponse.RecordXmlNodeCount()).Select(i => xmlResponse.GetRecordXmlNode(i)).ToArray();
        }

        /// <summary>Waits until the server holds what the check looks for; false when it does not in time.</summary>
        private static bool ServerHolds(Func<bool> pfncCheck, int pintSeconds = 60)
        {
            Stopwatch sysStopwatch = Stopwatch.StartNew();
            while (!pfncCheck() && sysStopwatch.Elapsed < TimeSpan.FromSeconds(pintSeconds))
            {
                Thread.Sleep(500);
            }
            return pfncCheck();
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
            mfptSession.Do("tap Add another reading");
            mfptSession.Do("type Entry#3 4.4");
            mfptSession.Do("tap Tap To Sign");
            mfptSession.WaitFor("ChecklistPageSignatureEditorV10");
            mfptSession.Do("draw SignaturePadView#2 10,10 40,30 70,12 100,35;20,40 90,40");
            mfptSession.Do("type Entry#5 Dana Marsh");
            mfptSession.Do("tap xxamOKButton");
            mfptSession.WaitFor("xxamExistingSignatureImage");
            mfptSession.Do("tap xxamFloatingSaveButton");

            Assert.True(ServerHolds(() =>
            {
                FENREBEXRecordXmlNode[] arrItems = ServerChecklistItems();
                FENREBEXRecordXmlNode fptSignature = arrItems.Single(x => x.GetValue("ID") == "CI-2001-4");
                return arrItems.Any(x => x.GetValue("ID") == "CI-2001-1" && x.GetValue("Value") == "Yes" && x.GetValue("Notes") == "Key handed to site manager")
                    && arrItems.Any(x => x.GetValue("CopiedFromChecklistItemID") == "CI-2001-3" && x.GetValue("Value") == "4.4")
                    && fptSignature.GetValueInteger("DocumentIndex") > 0;
            }), "the answers, the repeated reading and the signature did not reach the server");

            mfptSession.Do("back");
            mfptSession.Home();
        }
    }
}
