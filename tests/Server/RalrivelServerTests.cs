using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Ralrivel.DataTransferService;
using Ralrivel.MobilePro.Utilities;
using RalrivelServer;
using Xunit;

namespace Ralrivel.MobilePro.Tests.Server
{
    /// <summary>
    /// Runs alone: the HTTP calls of a running server would upset the timing that the FPDSTWS timeout test relies on.
    /// </summary>
    [CollectionDefinition(nameof(RalrivelServerTests), DisableParallelization = true)]
    public class RalrivelServerTestsCollection
    {
    }

    /// <summary>
    /// The server stand-in answers each transfer the app's FPDSTWS sends over HTTP, from its seeded database.
    /// </summary>
    [Collection(nameof(RalrivelServerTests))]
    public partial class RalrivelServerTests : IDisposable
    {
        private const string cstrMinimumDate = "1900-01-01T00:00:00.000";
        private readonly RalrivelServerHost mfptServer;
        private readonly HttpClient mhttpClient = new HttpClient();

        public RalrivelServerTests()
        {
            var tcpFreePort = new TcpListener(IPAddress.Loopback, 0);
            tcpFreePort.Start();
            int intPort = ((IPEndPoint)tcpFreePort.LocalEndpoint).Port;
            tcpFreePort.Stop();

            mfptServer = new RalrivelServerHost(intPort, Path.Combine(AppContext.BaseDirectory, "seed.sql"));
            mfptServer.Start();
        }

        public void Dispose()
        {
            mhttpClient.Dispose();
            mfptServer.Dispose();
        }

        /// <summary>Runs the transfer through the app's own client, FPDSTWS, as a sign-in does (password DES3-encrypted).</summary>
        private FENREBEXCoreXmlDocument Transfer(string pstrTransferName, FENREBEXCoreXmlDocument pxmlRequest, string pstrUserID = "tech", string pstrPassword = null)
        {
            return FPDSTWS.ExecuteFENREBEXTransfer(mfptServer.ServerURL, pstrTransferName, pxmlRequest, pstrUserID, pstrPassword ?? PublicDES3Crypto.EncryptString("tech123"), 10000, false);
        }

        private static FENREBEXCoreXmlDocument Request(params (string Name, string Value)[] parrFields)
        {
            var xmlRequest = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND);
            FENREBEXRecordXmlNode xmlRecord = xmlRequest.AppendRecordXmlNode();
            foreach (var (strName, strValue) in parrFields)
            {
                xmlRecord.SetValue(strName, strValue);
            }
            return xmlRequest;
        }

        private static FENREBEXCoreXmlDocument AuthenticationRequest(string pstrUserID, string pstrPassword, string pstrLastUserAuthenticationDate = cstrMinimumDate)
        {
            return Request(("UserID", pstrUserID), ("Password", PublicDES3Crypto.EncryptString(pstrPassword)),
                ("LastSyncMinMetadataModifyDate", cstrMinimumDate), ("LastSyncMinMobileDBSchemaModifyDate", cstrMinimumDate),
                ("LastUserAuthenticationDate", pstrLastUserAuthenticationDate), ("BackgroundServerSync", "False"), ("AppInstallDate", "2026-12-01T08:00:00.000Z"));
        }

        [Fact]
        public void VersionNumberIsTheSeededMobileProVersion()
        {
            FENREBEXCoreXmlDocument xmlResponse = Transfer(TransferHandlers.cstrReadMobileProVersionNumberTransferName, Request());

            Assert.False(xmlResponse.HasResponseError());
            Assert.Equal(25, xmlResponse.GetRecordXmlNode(0).GetValueInteger("MobileProVersion"));
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheMessageTheAppLooksFor()
        {
            FENREBEXCoreXmlDocument xmlResponse = Transfer(TransferHandlers.cstrReadMobileProVersionNumberTransferName, Request(), "tech", PublicDES3Crypto.EncryptString("wrong"));

            Assert.True(xmlResponse.HasResponseError());
            Assert.Contains("Credentials not valid", xmlResponse.ResponseErrorMessage());
        }

        [Fact]
        public void SignInAnswersTheProfileASessionAndTheSettingsOnlyWhenChangedSinceTheLastSignIn()
        {
            FENREBEXRecordXmlNode xmlFirst = Transfer(TransferHandlers.cstrReadUserAuthenticationInfoTransferName, AuthenticationRequest("tech", "tech123")).GetRecordXmlNode(0);

            Assert.Equal("Success", xmlFirst.GetValue("Status"));
            Assert.Equal("EMP001", xmlFirst.GetValue("EmployeeCode"));
            Assert.False(xmlFirst.GetValueBoolean("LockOutUser"));
            Assert.True(xmlFirst.GetValueBoolean("MobileDBSchemaSyncRequired"));
            Assert.True(xmlFirst.GetValueBoolean("MetadataSyncRequired"));
            Assert.True(Guid.TryParse(xmlFirst.GetValue("SessionInfoToken"), out _));
            FENREBEXChildTransferXmlNode xmlSettings = xmlFirst.GetFPDSTSChildTransferXmlNode(TransferHandlers.cstrReadMobileProApplicationSettingsInfoTransferName);
            FENREBEXRecordXmlNode xmlTerms = Enumerable.Range(0, xmlSettings.RecordXmlNodeCount()).Select(xmlSettings.GetRecordXmlNode)
                .Single(xmlSetting => xmlSetting.GetValue("SettingKey") == "MobilePro.TermsAndConditions");
            Assert.StartsWith("Ralrivel MobilePro terms and conditions", xmlTerms.GetValue("TextValue"));

            FENREBEXRecordXmlNode xmlSecond = Transfer(TransferHandlers.cstrReadUserAuthenticationInfoTransferName,
                AuthenticationRequest("tech", "tech123", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"))).GetRecordXmlNode(0);

            Assert.Equal("Success", xmlSecond.GetValue("Status"));
            Assert.False(xmlSecond.FPDSTSChildTransferXmlNodeExists(TransferHandlers.cstrReadMobileProApplicationSettingsInfoTransferName));
            Assert.Equal(xmlFirst.GetValue("UserProfileMobileDeviceRecordID"), xmlSecond.GetValue("UserProfileMobileDeviceRecordID"));
            Assert.NotEqual(xmlFirst.GetValue("SessionInfoToken"), xmlSecond.GetValue("SessionInfoToken"));
        }

        [Fact]
        public void LockedOutUserGetsAnErrorStatusWithTheLockOutFlag()
        {
            FENREBEXRecordXmlNode xmlRecord = Transfer(TransferHandlers.cstrReadUserAuthenticationInfoTransferName,
                AuthenticationRequest("locked", "locked123"), "locked", PublicDES3Crypto.EncryptString("locked123")).GetRecordXmlNode(0);

            Assert.Equal("Error", xmlRecord.GetValue("Status"));
            Assert.True(xmlRecord.GetValueBoolean("LockOutUser"));
            Assert.Contains("locked out", xmlRecord.GetValue("ErrorMessage"));
            Assert.False(xmlRecord.ValueExists("SessionInfoToken"));
        }

        [Fact]
        public void TermsAndConditionsAgreementIsRecorded()
        {
            FENREBEXCoreXmlDocument xmlResponse = Transfer(TransferHandlers.cstrCreateUserTermsAndConditionsAgreementTransferName,
                Request(("UserID", "tech"), ("AcceptanceDateTime", "2026-12-14T07:00:00.000Z")));

            Assert.False(xmlResponse.HasResponseError());
            Assert.Equal("Success", xmlResponse.GetRecordXmlNode(0).GetValue("Status"));
        }

        [Fact]
        public void SchemaExportNamesEveryTableWithItsColumnsOnlyWhenModifiedAfterTheDateSent()
        {
            FENREBEXCoreXmlDocument xmlResponse = Transfer(TransferHandlers.cstrReadMobileDBSchemaTransferName,
                Request(("LastExportedModifyDate", cstrMinimumDate), ("LastExportedName", "")));

            Assert.True(xmlResponse.IsLastPageToProcess);
            FENREBEXRecordXmlNode xmlForm = Enumerable.Range(0, xmlResponse.RecordXmlNodeCount()).Select(xmlResponse.GetRecordXmlNode).Single(xmlSchema => xmlSchema.GetValue("Name") == "Form");
            Assert.True(xmlForm.GetValueBoolean("IsMetadataTable"));
            FENREBEXChildTransferXmlNode xmlColumns = xmlForm.GetFPDSTSChildTransferXmlNode(TransferHandlers.cstrReadMobileDBSchemaColumnTransferName);
            var lstColumnNames = Enumerable.Range(0, xmlColumns.RecordXmlNodeCount()).Select(i => xmlColumns.GetRecordXmlNode(i).GetValue("ColumnName")).ToList();
            Assert.Equal("ID", lstColumnNames[0]);
            Assert.True(xmlColumns.GetRecordXmlNode(0).GetValueBoolean("IsIDField"));
            Assert.Contains("WorkFlowProcessCode", lstColumnNames);
            Assert.DoesNotContain("DependentEntities", lstColumnNames);

            FENREBEXRecordXmlNode xmlTask = Enumerable.Range(0, xmlResponse.RecordXmlNodeCount()).Select(xmlResponse.GetRecordXmlNode).Single(xmlSchema => xmlSchema.GetValue("Name") == "IncidentTask");
            FENREBEXChildTransferXmlNode xmlTaskColumns = xmlTask.GetFPDSTSChildTransferXmlNode(TransferHandlers.cstrReadMobileDBSchemaColumnTransferName);
            FENREBEXRecordXmlNode xmlIncidentID = Enumerable.Range(0, xmlTaskColumns.RecordXmlNodeCount()).Select(xmlTaskColumns.GetRecordXmlNode).Single(xmlColumn => xmlColumn.GetValue("ColumnName") == "IncidentID");
            Assert.Equal("Incident", xmlIncidentID.GetValue("ReferencedTable"));

            Assert.Equal(0, Transfer(TransferHandlers.cstrReadMobileDBSchemaTransferName,
                Request(("LastExportedModifyDate", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")), ("LastExportedName", ""))).RecordXmlNodeCount());
        }

        [Fact]
        public void MetadataExportNamedByTheSchemaPagesAfterTheLastExportedDateAndKey()
        {
            FENREBEXCoreXmlDocument xmlAll = Transfer("RalrivelMobileProReadRalrivelSys-MenuEntry-InExport",
                Request(("MobileDBSchemaName", "MenuEntry"), ("SQLTableName", "MenuEntry"), ("PrimaryKeyFieldName", "ID"),
                    ("LastExportedModifyDate", cstrMinimumDate), ("LastExportedPrimaryKey", Guid.Empty.ToString()), ("IncludeRecordsToBeDeleted", "False")));

            Assert.True(xmlAll.IsLastPageToProcess);
            Assert.NotNull(xmlAll.UTCTimeStamp);
            var lstNames = Enumerable.Range(0, xmlAll.RecordXmlNodeCount()).Select(i => xmlAll.GetRecordXmlNode(i).GetValue("DisplayName")).ToList();
            Assert.Contains("Field Service", lstNames);
            Assert.DoesNotContain("New Appointment", lstNames);

            FENREBEXRecordXmlNode xmlThird = xmlAll.GetRecordXmlNode(2);
            FENREBEXCoreXmlDocument xmlRest = Transfer("RalrivelMobileProReadRalrivelSys-MenuEntry-InExport",
                Request(("LastExportedModifyDate", xmlThird.GetValue("ModifyDate")), ("LastExportedPrimaryKey", xmlThird.GetValue("ID"))));
            Assert.Equal(lstNames.Skip(3), Enumerable.Range(0, xmlRest.RecordXmlNodeCount()).Select(i => xmlRest.GetRecordXmlNode(i).GetValue("DisplayName")));

            FENREBEXCoreXmlDocument xmlForms = Transfer("RalrivelMobileProReadRalrivelSys-Form-InExport",
                Request(("LastExportedModifyDate", cstrMinimumDate), ("LastExportedPrimaryKey", Guid.Empty.ToString())));
            Assert.True(xmlForms.GetRecordXmlNode(0).ValueExists("DependentEntities"));
        }

        [Fact]
        public void UnknownTransferIsRefusedAsTheServerRefusesAnInactiveTransfer()
        {
            FENREBEXCoreXmlDocument xmlResponse = Transfer("RalrivelMobileProReadNothing-InExport", Request());

            Assert.Contains("Cannot find Active FENREBEX Transfer 'RalrivelMobileProReadNothing-InExport'", xmlResponse.ResponseErrorMessage());
        }
    }
}
