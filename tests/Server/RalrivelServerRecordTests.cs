using System;
using System.Linq;
using System.Net;
using Ralrivel.DataTransferService;
using RalrivelServer;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Server
{
    /// <summary>
    /// Records both ways, history, live tables, stock transfer and documents.
    /// </summary>
    public partial class RalrivelServerTests
    {
        private const string cstrAppointmentExport = "RalrivelMobileProReadRalrivelApp-Timesheetdetail-InExport";
        private const string cstrAppointmentImport = "RalrivelMobileProUpdateRalrivelApp-Timesheetdetail-InImport";

        private static string[] Values(FENREBEXCoreXmlDocument pxmlResponse, string pstrFieldName)
        {
            return Enumerable.Range(0, pxmlResponse.RecordXmlNodeCount()).Select(i => pxmlResponse.GetRecordXmlNode(i).GetValue(pstrFieldName)).ToArray();
        }

        private FENREBEXCoreXmlDocument ExportAppointments(string pstrIncludeRecordsToBeDeleted = "False")
        {
            return Transfer(cstrAppointmentExport, Request(("LastExportedModifyDate", cstrMinimumDate), ("LastExportedPrimaryKey", "0"), ("EmployeeCode", "EMP001"),
                ("SyncFromDate", DateTime.UtcNow.AddDays(-30).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")), ("SyncUpToDate", DateTime.UtcNow.AddDays(14).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
                ("IncludeRecordsToBeDeleted", pstrIncludeRecordsToBeDeleted)));
        }

        [Fact]
        public void TransactionalExportAnswersTheEmployeesRowsInTheWindowAndTheChildrenOfTheParentsSent()
        {
            FENREBEXCoreXmlDocument xmlAppointments = ExportAppointments();

            Assert.True(xmlAppointments.IsLastPageToProcess);
            Assert.Equal(new[] { "3001", "3002", "3003" }, Values(xmlAppointments, "ID").OrderBy(s => s));
            Assert.False(xmlAppointments.GetRecordXmlNode(0).ValueExists("MobileProRecordIsDeleted") && xmlAppointments.GetRecordXmlNode(0).GetValueBoolean("MobileProRecordIsDeleted"));

            FENREBEXCoreXmlDocument xmlItems = Transfer("RalrivelMobileProReadRalrivelApp-ChecklistItem-InExport",
                Request(("LastExportedModifyDate", cstrMinimumDate), ("LastExportedPrimaryKey", ""), ("EmployeeCode", "EMP001"), ("ChecklistPageList", "'CP-2001-2'")));
            Assert.Equal(new[] { "CI-2001-3", "CI-2001-4" }, Values(xmlItems, "ID"));

            FENREBEXCoreXmlDocument xmlNoParents = Transfer("RalrivelMobileProReadRalrivelApp-IncidentTask-InExport",
                Request(("LastExportedModifyDate", cstrMinimumDate), ("LastExportedPrimaryKey", "0"), ("EmployeeCode", "EMP001"), ("IncidentList", "")));
            Assert.Equal(0, xmlNoParents.RecordXmlNodeCount());
        }

        [Fact]
        public void NewRecordGetsItsServerIDAndAnEditIsExportedAgain()
        {
            var xmlNew = Request(("ID", "-1"), ("Subject", "Valve check"), ("EmployeeCode", "EMP001"), ("FENREBEXCreateRecord", "true"),
                ("StartDateTime", DateTime.UtcNow.ToString("yyyy-MM-ddT15:00:00.000Z")), ("EndDateTime", DateTime.UtcNow.ToString("yyyy-MM-ddT16:00:00.000Z")));
            xmlNew.Sequence = 7;
            FENREBEXRecordXmlNode xmlCreated = Transfer(cstrAppointmentImport, xmlNew).GetRecordXmlNode(0);

            Assert.Equal("Success", xmlCreated.GetValue("Status"));
            Assert.True(xmlCreated.GetValueInteger("ID") > 3004);
            Assert.Equal(7, xmlCreated.GetValueInteger("FENREBEXMobileProServerSequenceNumber"));
            // the edit must come at a later modify date (milliseconds) than the new record
            System.Threading.Thread.Sleep(20);

            Assert.Equal("Success", Transfer(cstrAppointmentImport, Request(("ID", "3002"), ("Subject", "Chiller repair, second compressor"))).GetRecordXmlNode(0).GetValue("Status"));
            FENREBEXCoreXmlDocument xmlAppointments = ExportAppointments();
            Assert.Contains("Valve check", Values(xmlAppointments, "Subject"));
            Assert.Contains("Chiller repair, second compressor", Values(xmlAppointments, "Subject"));
            Assert.Equal("3002", Values(xmlAppointments, "ID").Last());
        }

        [Fact]
        public void RecordBreakingARequiredFieldIsRefusedAndLeftUnchanged()
        {
            FENREBEXRecordXmlNode xmlResponse = Transfer(cstrAppointmentImport, Request(("ID", "3001"), ("Subject", ""), ("FullAddress", "Elsewhere"))).GetRecordXmlNode(0);

            Assert.Equal("Error", xmlResponse.GetValue("Status"));
            Assert.Equal("'Subject' is required.", xmlResponse.GetValue("ErrorMessage"));
            Assert.Contains("12 Harbour Road, Portside", Values(ExportAppointments(), "FullAddress"));
        }

        [Fact]
        public void WorkflowActionMovesTheStatusOnlyFromItsSourceStatus()
        {
            var xmlComplete = Request(("ID", "3001"), ("Status", "Completed"), ("FENREBEXWorkflowProcessCode", "APPOINTMENT"), ("FENREBEXWorkflowProcessAction", "Complete"));

            Assert.Equal("Success", Transfer(cstrAppointmentImport, xmlComplete).GetRecordXmlNode(0).GetValue("Status"));
            Assert.Equal("Completed", ExportAppointments().GetRecordXmlNode(2).GetValue("Status"));
            Assert.Contains("cannot be applied to a record in status 'Completed'", Transfer(cstrAppointmentImport, xmlComplete).GetRecordXmlNode(0).GetValue("ErrorMessage"));
        }

        [Fact]
        public void DeletedRecordIsExportedFlaggedOnlyWhenDeletedRecordsAreAskedFor()
        {
            Assert.Equal("Success", Transfer(cstrAppointmentImport, Request(("ID", "3003"), ("FENREBEXDeleteRecord", "True"))).GetRecordXmlNode(0).GetValue("Status"));

            Assert.DoesNotContain("3003", Values(ExportAppointments(), "ID"));
            FENREBEXCoreXmlDocument xmlWithDeleted = ExportAppointments("True");
            FENREBEXRecordXmlNode xmlDeleted = Enumerable.Range(0, xmlWithDeleted.RecordXmlNodeCount()).Select(xmlWithDeleted.GetRecordXmlNode).Single(x => x.GetValue("ID") == "3003");
            Assert.True(xmlDeleted.GetValueBoolean("MobileProRecordIsDeleted"));
        }

        [Fact]
        public void UploadedAttachmentIsServedToASignedInSessionOnly()
        {
            FENREBEXRecordXmlNode xmlCreated = Transfer("RalrivelMobileProUpdateRalrivelApp-Attachment-InImport",
                Request(("DocumentIndex", "-1"), ("LinkType", "Incident"), ("LinkValue", "1001"), ("DocumentName", "photo.jpg"), ("Document", Convert.ToBase64String(new byte[] { 1, 2, 3 })))).GetRecordXmlNode(0);
            Assert.Equal("Success", xmlCreated.GetValue("Status"));
            string strToken = Transfer(TransferHandlers.cstrReadUserAuthenticationInfoTransferName, AuthenticationRequest("tech", "tech123")).GetRecordXmlNode(0).GetValue("SessionInfoToken");
            string strDocumentURL = mfptServer.ServerURL + "/KBOutputDocument.aspx?documentindex=" + xmlCreated.GetValue("DocumentIndex") + "&Download=true&Thumbnail=0&sessioninfotoken=";

            Assert.Equal(new byte[] { 1, 2, 3 }, mhttpClient.GetByteArrayAsync(strDocumentURL + Uri.EscapeDataString(strToken)).Result);
            Assert.Equal(HttpStatusCode.Forbidden, mhttpClient.GetAsync(strDocumentURL + Guid.NewGuid()).Result.StatusCode);
        }

        [Fact]
        public void InitialIncidentHistoryAnswersTheClosedIncidentsAtTheAddressesSent()
        {
            FENREBEXCoreXmlDocument xmlHistory = Transfer("RalrivelMobileProReadRalrivelApp-InitialIncidentHistory-InExport",
                Request(("AddressIDList", "2"), ("LineIDList", ""), ("IncidentNumberList", "1001"), ("LastExportedCreateDate", cstrMinimumDate),
                    ("LastExportedPrimaryKey", "0"), ("HistoryRecordCount", "5"), ("SQLTableName", "Incident")));

            Assert.Equal(new[] { "902" }, Values(xmlHistory, "IncidentNumber"));
            Assert.Equal("902", xmlHistory.GetRecordXmlNode(0).GetValue("MobileProRecordID"));
        }

        [Fact]
        public void LiveTableIsSearchedSortedAndPagedWithTheRecordCount()
        {
            FENREBEXCoreXmlDocument xmlPage = Transfer("RalrivelMobileProReadRalrivelApp-PartsCatalog-LiveExport",
                Request(("FENREBEXSortColumn", "UnitPrice"), ("FENREBEXSortDirection", "DESC"), ("FENREBEXMaxRecordsPerPage", "10"), ("FENREBEXCurrentPageNumber", "1"),
                    ("Description", "filter"), ("Description_FENREBEXFilterOperator", "*"), ("BCItemNumber", "filter"), ("BCItemNumber_FENREBEXFilterOperator", "*")));

            Assert.Equal(new[] { "FILTER-20" }, Values(xmlPage, "BCItemNumber"));
            Assert.Equal(1, xmlPage.GetRecordXmlNode(0).GetValueInteger("FENREBEXRecordCount"));
            xmlPage = Transfer("RalrivelMobileProReadRalrivelApp-PartsCatalog-LiveExport",
                Request(("FENREBEXSortColumn", "UnitPrice"), ("FENREBEXSortDirection", "DESC"), ("FENREBEXMaxRecordsPerPage", "1"), ("FENREBEXCurrentPageNumber", "2")));
            Assert.Equal(new[] { "SEAL-7" }, Values(xmlPage, "BCItemNumber"));
            Assert.Equal(3, xmlPage.GetRecordXmlNode(0).GetValueInteger("FENREBEXRecordCount"));
        }

        [Fact]
        public void StockTransferMovesTheQuantityAndRefusesMoreThanTheSourceHolds()
        {
            FENREBEXCoreXmlDocument Move(string pstrQuantity) => Transfer(TransferHandlers.cstrBusinessCentralInventoryTransferName,
                Request(("QuantityToBeTransferred", pstrQuantity), ("TransferFromLocation", "MAIN"), ("TransferToLocation", "VAN-01"), ("BCItemNumber", "PUMP-100"), ("Description", "Centrifugal pump")));

            Assert.Equal(3, Move("2").GetRecordXmlNode(0).GetValueInteger("NewAvailableQuantity"));
            Assert.Contains("holds 10", Move("11").ResponseErrorMessage());
        }
    }
}
