/*
 * Round-trip tests for the transfer document: each builds a FENREBEXCoreXmlDocument with records,
 * child transfers or binary data, turns it into text with ToXmlString or OuterXml, parses it back
 * through the string constructor and checks the typed getters. Other tests cover defaults for
 * absent fields, merging records, date formatting under a foreign culture, how error records
 * become one response message, the GZip helpers, and the PublicDES3Crypto class with its own and
 * its default key.
 */
using System;
using System.Globalization;
using Ralrivel.DataTransferService;
using Xunit;

namespace Ralrivel.MobilePro.Tests.TransferLibrary
{
    public class FENREBEXCoreXmlDocumentTests
    {
        [Fact]
        public void DocumentWithRecordsChildTransferAndBinaryDataReadsBackTheSameValues()
        {
            // The milliseconds make the round trip prove sub-second precision, since DateTime
            // equality compares ticks and ignores Kind.
            var datWhen = new DateTime(2026, 3, 4, 5, 6, 7, 890);
            var xmlRequest = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND, "RalrivelMobileProReadMobileDBSchema-InExport", "127.0.0.1", null, "jsmith");
            FENREBEXRecordXmlNode xmlRecord = xmlRequest.AppendRecordXmlNode();
            // The ampersand and angle brackets must be escaped on writing and restored on reading.
            xmlRecord.SetValue("Name", "Smith & <Sons>");
            xmlRecord.SetValue("Count", 42);
            xmlRecord.SetValue("Amount", 1234.5);
            xmlRecord.SetValue("Active", true);
            xmlRecord.SetValue("When", datWhen);
            // A null field stays listed among the field names, yet GetValue on it throws.
            xmlRecord.SetValueNull("Missing");
            FENREBEXRecordXmlNode xmlChildRecord = xmlRecord.AppendFPDSTSChildTransferXmlNode("RalrivelMobileProReadMobileDBSchemaColumn-InExport").AppendRecordXmlNode();
            xmlChildRecord.SetValue("ColumnName", "IncidentID");
            // The bytes include 0 and 255, so the binary encoding must keep the whole byte range.
            xmlRequest.SetFENREBEXBinaryData("photo.jpg", new byte[] { 0, 1, 2, 255 });

            var xmlRead = new FENREBEXCoreXmlDocument(xmlRequest.ToXmlString());

            Assert.Equal("RalrivelMobileProReadMobileDBSchema-InExport", xmlRead.TransferName);
            Assert.Equal("jsmith", xmlRead.GetRalrivelUserId());
            Assert.Equal(1, xmlRead.RecordXmlNodeCount());
            FENREBEXRecordXmlNode xmlReadRecord = xmlRead.GetRecordXmlNode(0);
            Assert.Equal("Smith & <Sons>", xmlReadRecord.GetValue("Name"));
            Assert.Equal(42, xmlReadRecord.GetValueInteger("Count"));
            Assert.Equal(1234.5, xmlReadRecord.GetValueDouble("Amount"));
            Assert.True(xmlReadRecord.GetValueBoolean("Active"));
            Assert.Equal(datWhen, xmlReadRecord.GetValueDateTime("When"));
            Assert.True(xmlReadRecord.ValueIsNull("Missing"));
            // Assert.Throws requires exactly System.Exception; a subclass such as
            // KeyNotFoundException would fail the test.
            Assert.Throws<Exception>(() => xmlReadRecord.GetValue("Missing"));
            // Field names must come back in the order the values were set, the null field
            // included.
            Assert.Equal(new[] { "Name", "Count", "Amount", "Active", "When", "Missing" }, xmlReadRecord.GetAllValueFieldNames());

            FENREBEXChildTransferXmlNode xmlChild = xmlReadRecord.GetFPDSTSChildTransferXmlNode("RalrivelMobileProReadMobileDBSchemaColumn-InExport");
            Assert.Equal(1, xmlChild.RecordXmlNodeCount());
            Assert.Equal("IncidentID", xmlChild.GetRecordXmlNode(0).GetValue("ColumnName"));

            Assert.True(xmlRead.ContainsFENREBEXBinaryData());
            Assert.Equal("photo.jpg", xmlRead.GetFENREBEXBinaryDataFileName());
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, xmlRead.GetFENREBEXBinaryDataBytes());
            Assert.False(xmlRead.HasResponseError());
        }

        [Fact]
        public void MissingFieldIsAnErrorUnlessADefaultIsGiven()
        {
            var xmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.INBOUND, "T");
            FENREBEXRecordXmlNode xmlRecord = xmlDocument.AppendRecordXmlNode();

            Assert.Throws<Exception>(() => xmlRecord.GetValue("Absent"));
            // The overloads with a default return it instead of throwing when the field is absent.
            Assert.Equal(7, xmlRecord.GetValueInteger("Absent", 7));
            Assert.False(xmlRecord.GetValueBoolean("Absent", false));
        }

        [Fact]
        public void AValueMergedIntoANullFieldReplacesTheNull()
        {
            var xmlDocument = new FENREBEXCoreXmlDocument(TransferDirection.OUTBOUND, "T");
            FENREBEXRecordXmlNode xmlTarget = xmlDocument.AppendRecordXmlNode();
            xmlTarget.SetValueNull("Notes");
            FENREBEXRecordXmlNode xmlSource = xmlDocument.AppendRecordXmlNode();
            xmlSource.SetValue("Notes", "Checked");

            // The source's value for Notes must replace the target's null, not be skipped because
            // the field already exists.
            xmlTarget.MergeRecordValues(xmlSource);

            Assert.False(xmlTarget.ValueIsNull("Notes"));
            Assert.Equal("Checked", xmlTarget.GetValue("Notes"));
        }

        [Fact]
        public void ATimeIsWrittenInTheServersFormatAndAUtcTimeKeepsItsInstant()
        {
            FENREBEXRecordXmlNode xmlRecord = new FENREBEXCoreXmlDocument(TransferDirection.INBOUND, "T").AppendRecordXmlNode();
            xmlRecord.SetValue("ModifyDate", "2026-03-04T05:06:07.890Z");

            // Reading the text as a DateTime and writing it back must give the same text, so a UTC
            // value keeps its Z suffix and its milliseconds.
            xmlRecord.SetValue("ModifyDate", xmlRecord.GetValueDateTime("ModifyDate"));

            Assert.Equal("2026-03-04T05:06:07.890Z", xmlRecord.GetValue("ModifyDate"));

            // a phone set to Thai, with its own calendar, writes the same text
            CultureInfo sysPhoneCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                xmlRecord.SetValue("When", new DateTime(2026, 3, 4, 5, 6, 7, 890));
            }
            finally
            {
                // Restoring the culture in finally keeps the Thai culture from leaking into other
                // tests on this thread even if SetValue throws.
                CultureInfo.CurrentCulture = sysPhoneCulture;
            }
            // A DateTime made without a kind is written without the Z suffix, with invariant
            // digits and the Gregorian year.
            Assert.Equal("2026-03-04T05:06:07.890", xmlRecord.GetValue("When"));
        }

        [Fact]
        public void ErrorRecordsAndInvalidFieldsMakeTheResponseMessage()
        {
            var xmlResponse = new FENREBEXCoreXmlDocument(TransferDirection.INBOUND, "RalrivelMobileProReadUserAuthenticationInfo-IntExport");
            xmlResponse.AppendRecordXmlNode().SetValue("Status", "OK");
            // The error record sits beside an ordinary record, and HasResponseError still finds
            // it.
            xmlResponse.AppendErrorRecord("User is locked out");

            var xmlRead = new FENREBEXCoreXmlDocument(xmlResponse.OuterXml);
            Assert.True(xmlRead.HasResponseError());
            // Each error record's message is followed by a newline, which gives the trailing
            // newline here.
            Assert.Equal("User is locked out\n", xmlRead.ResponseErrorMessage());

            // The document is parsed from hand-written XML holding an InvalidRecord with its own
            // error plus an InvalidField error.
            var xmlInvalid = new FENREBEXCoreXmlDocument("<FENREBEX><InboundData><Records><InvalidRecord><Record><ErrorMessage>Record refused</ErrorMessage></Record>"
                + "<InvalidField><ErrorMessage>Subject is required</ErrorMessage></InvalidField></InvalidRecord></Records></InboundData></FENREBEX>");
            Assert.True(xmlInvalid.HasResponseError());
            // Record refused ends with a newline and a blank line comes before the field error,
            // which has no trailing newline.
            Assert.Equal("Record refused\n\nSubject is required", xmlInvalid.ResponseErrorMessage());
        }

        [Fact]
        public void GZipDecompressGivesBackWhatWasCompressed()
        {
            // The 5000 repeated characters make the compressed text shorter, and the umlauts and
            // euro sign check that the text encoding survives the round trip.
            string strText = "<FENREBEX>" + new string('x', 5000) + " äöü €</FENREBEX>";

            string strCompressed = FENREBEXCoreXmlDocument.GZipCompress(strText);

            Assert.True(strCompressed.Length < strText.Length);
            Assert.Equal(strText, FENREBEXCoreXmlDocument.GZipDecompress(strCompressed));
            // ThrowsAny also accepts subclasses of FormatException, which base64 decoding of bad
            // input can raise.
            Assert.ThrowsAny<FormatException>(() => FENREBEXCoreXmlDocument.GZipDecompress("not base64!"));
        }
    }

    public class PublicDES3CryptoTests
    {
        [Fact]
        public void TextEncryptedWithAKeyDecryptsWithTheSameKeyOnly()
        {
            var objCrypto = new PublicDES3Crypto("MobilePro12!");
            string strEncrypted = objCrypto.Encrypt("secret password");

            Assert.NotEqual("secret password", strEncrypted);
            Assert.Equal("secret password", objCrypto.Decrypt(strEncrypted, out bool blnDecrypted));
            Assert.True(blnDecrypted);

            string strWrongKey = new PublicDES3Crypto("OtherKey123$").Decrypt(strEncrypted, out bool blnWrongKeyDecrypted);
            Assert.False(blnWrongKeyDecrypted);
            // With the wrong key, Decrypt reports failure through its flag and returns the input
            // unchanged instead of throwing.
            Assert.Equal(strEncrypted, strWrongKey);
        }

        [Fact]
        public void DefaultKeyEncryptsButDoesNotDecrypt()
        {
            string strEncrypted = PublicDES3Crypto.EncryptString("secret password");

            Assert.NotEqual("secret password", strEncrypted);
            // Encrypting the same text twice gives the same result, so the default-key encryption
            // is deterministic.
            Assert.Equal(strEncrypted, PublicDES3Crypto.EncryptString("secret password"));
            // a stored password that is already encrypted is not encrypted twice
            Assert.Equal(strEncrypted, PublicDES3Crypto.EncryptString(strEncrypted));
            // DecryptString with the default key returns null yet reports success through its
            // flag.
            Assert.Null(PublicDES3Crypto.DecryptString(strEncrypted, out bool blnDecrypted));
            Assert.True(blnDecrypted);
        }
    }
}
