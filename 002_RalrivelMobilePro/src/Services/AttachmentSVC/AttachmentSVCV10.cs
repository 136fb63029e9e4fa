/*
 * Downloads attachment files from the web server into the client profile's attachment folder and
 * records each download in SQLite. SyncAllAttachmentDataFromServer first checks the attachment
 * sync setting and the network to decide whether to run. It then repeatedly asks the attachment
 * store for the next record to download and passes each one to SyncAttachmentFromServer. That
 * method fetches the file, and for images also a thumbnail, through
 * DownloadAttachmentViaKBOutputASPXPage. It writes the files beside any existing OV copies and
 * updates the record in its own transaction. All requests in a run share one sync log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.Application.Attachment;
using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.SyncLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core.ServerSyncManager;
using MobileProSqliteConnection = Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using MobileProSqliteTransaction = Ralrivel.MobilePro.Data.MobileProSqliteTransaction;

namespace Ralrivel.MobilePro.Services.AttachmentSVC
{
    internal class AttachmentSVCV10
    {
        // -------------------------------------------------
        public void SyncAllAttachmentDataFromServer(CancellationToken psysCancellationToken)
        {
            MobileProSqliteTransaction.MobileProSqliteTransactionV10 l_sqlTran = null;
            MobileProSqliteConnection.MobileProSqliteConnectionV10 l_sqlConn = null;
            DynamicTableRecordV10 l_dicAttachmentRecordToDownload;
            AttachmentStoreV10 l_sqlAttachmentStore = MobileProVersionFactory.CreateVersionedObject<AttachmentStoreV10>();
            string l_strAttachmentSyncApplicationSettingValue;
            bool l_blnAttachmentSyncLevelIsTurnedOn = false;
            bool l_blnOneOrMoreAttachmentsSynced = false;

            MProApplicationSettingStoreV10 l_sqlMProApplicationSettingStore = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
            try
            {
                // Note that if a setting isn't defined, it'll return the value passed in - in this case it is cstrAttachmentSyncLevelOnDemandValue
                l_strAttachmentSyncApplicationSettingValue = MobileProApp.Instance.FetchApplicationSettingValue(l_sqlMProApplicationSettingStore.cstrAttachmentSyncApplicationSetting, l_sqlMProApplicationSettingStore.cstrAttachmentSyncLevelOnDemandValue);

                // Only the always and Wi-Fi-only values turn syncing on; the on-demand default and
                // any unknown value leave it off, so the method returns without contacting the
                // server. The comparison ignores case.
                if (l_strAttachmentSyncApplicationSettingValue.Equals(l_sqlMProApplicationSettingStore.cstrAttachmentSyncLevelAlwaysValue, System.StringComparison.OrdinalIgnoreCase))
                {
                    l_blnAttachmentSyncLevelIsTurnedOn = true;
                }
                else if (l_strAttachmentSyncApplicationSettingValue.Equals(l_sqlMProApplicationSettingStore.cstrAttachmentSyncLevelWifiOnlyValue, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Wi-Fi has to be only one of the active profiles, so a device on both Wi-Fi
                    // and cellular still syncs.
                    if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                    {
                        l_blnAttachmentSyncLevelIsTurnedOn = true;
                    }
                }

                if (l_blnAttachmentSyncLevelIsTurnedOn)
                {
                    // init synclog
                    SyncLogV10 l_ftpSyncLogV10 = MobileProVersionFactory.CreateVersionedObject<SyncLogV10>();
                    // One log object is shared by every download in this run; its URL is the
                    // download page on the configured server.
                    l_ftpSyncLogV10.Initialize(SyncDirection.Export, SERVERSYNCTYPE.Attachment, "Attach", "Attachment", "Attachment",
                            MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL + "/KBOutputDocument.aspx");
                    do
                    {
                        // open connection
                        l_sqlConn = MobileProApp.Instance.OpenSqliteConnection();

                        // get attachment data
                        l_dicAttachmentRecordToDownload = l_sqlAttachmentStore.FetchAttachmentToDownload(l_sqlConn, out var l_blnIsThisLastAttachmentToDownload);
                        MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(l_sqlConn);

                        if (l_dicAttachmentRecordToDownload != null)
                        {
                            // An exception here leaves the loop and ends the run; records already
                            // saved stay saved because each one commits its own transaction.
                            SyncAttachmentFromServer(l_dicAttachmentRecordToDownload, l_ftpSyncLogV10, l_blnIsThisLastAttachmentToDownload);
                            l_blnOneOrMoreAttachmentsSynced = true;
                        }
                    }
                    while (l_dicAttachmentRecordToDownload != null && !psysCancellationToken.IsCancellationRequested);

                    // The refresh message is sent only when at least one record was processed, not
                    // for an empty run.
                    if (l_blnOneOrMoreAttachmentsSynced)
                    {
                        // fire event to update any open attachment tabs in the app to refresh data from sqlite & update its UI
                        MessagingCenter.Send<object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent("Attachments"));
                    }
                }
            }
            finally
            {
                // ensure cleanup if error
                MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(l_sqlTran);
                MobileProSqliteConnection.MobileProSqliteConnectionV10.Dispose(l_sqlConn);
            }
        }
        // -------------------------------------------------
        public void SyncAttachmentFromServer(DynamicTableRecordV10 pdicAttachmentRecordModel, SyncLogV10 pfptSyncLogV10, bool pblnIsLastAttachmentToDownload)
        {
            var l_ServerAttachmentByteArray = new byte[] { };
            string l_strDownloadErrorText = null;
            string l_strAttachmentAbsoluteFilePath = null;

            MobileProSqliteTransaction.MobileProSqliteTransactionV10 l_sqlTran = null;
            AttachmentStoreV10 l_sqlAttachmentStore = MobileProVersionFactory.CreateVersionedObject<AttachmentStoreV10>();
            DynamicTableStoreV10 l_sqlDynamicTableStore = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
            // Set to false once an OV copy is found, so a later failure does not delete files that
            // sit beside it.
            bool l_blnDeleteAttachmentOnException = true;

            try
            {
                // A record that already has a local path is being downloaded again; its old file
                // and thumbnail are removed first unless an OV copy exists.
                if (pdicAttachmentRecordModel["MobileProFilePath"].ValueString != null && !string.IsNullOrWhiteSpace(pdicAttachmentRecordModel["MobileProFilePath"].ValueString))
                {
                    // ---------------------------------------------------------
                    // Delete previously downloaded file
                    // ---------------------------------------------------------
                    string filePathRelativeToClientAttachmentDir = pdicAttachmentRecordModel["MobileProFilePath"].ValueString;
                    string absoluteFilePathForAttachment = MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(filePathRelativeToClientAttachmentDir);
                    string absoluteFilePathForOVAttachment = AttachmentUtilities.GetOVFilePath(absoluteFilePathForAttachment);
                    string absoluteFilePathForTNAttachment = AttachmentUtilities.GetThumbnailPath(absoluteFilePathForAttachment);


                    // When an OV file exists, the current file and thumbnail stay in place and the
                    // new download is written to the OV path further down; the thumbnail follows
                    // the same rule.
                    if (!File.Exists(absoluteFilePathForOVAttachment))
                    {
                        if (File.Exists(absoluteFilePathForAttachment))
                        {
                            File.Delete(absoluteFilePathForAttachment);

                            if (File.Exists(absoluteFilePathForTNAttachment))
                            {
                                File.Delete(absoluteFilePathForTNAttachment);
                            }
                        }
                    }
                    else
                    {
                        // OV files available so don't delete on exception.
                        l_blnDeleteAttachmentOnException = false;
                    }
                }

                // ---------------------------------------------------------
                // Download Original Attachment
                // ---------------------------------------------------------
                l_ServerAttachmentByteArray = DownloadAttachmentViaKBOutputASPXPage(pdicAttachmentRecordModel["DocumentIndex"].ValueInt.Value,
                    pfptSyncLogV10, false, pblnIsLastAttachmentToDownload && !AttachmentUtilities.IsImageExtension(pdicAttachmentRecordModel["DocumentName"].ValueString));

                // ---------------------------------------------------------
                // Save Original Attachment
                // ---------------------------------------------------------
                if (string.IsNullOrWhiteSpace(pdicAttachmentRecordModel["MobileProFilePath"].ValueString))
                {
                    // A record with no local path gets a new unique file name that keeps the
                    // document's extension, for example a GUID followed by .pdf for report.pdf.
                    pdicAttachmentRecordModel["MobileProFilePath"].ValueString = Guid.NewGuid().ToString() + Path.GetExtension(pdicAttachmentRecordModel["DocumentName"].ValueString);
                }

                // From here on the absolute path is known, so a failure can remove the partly
                // written file.
                l_strAttachmentAbsoluteFilePath = MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(pdicAttachmentRecordModel["MobileProFilePath"].ValueString);

                if (File.Exists(AttachmentUtilities.GetOVFilePath(l_strAttachmentAbsoluteFilePath)))
                {
                    AttachmentUtilities.SaveByteArrayAsAttachment(l_ServerAttachmentByteArray, AttachmentUtilities.GetOVFilePath(l_strAttachmentAbsoluteFilePath));
                }
                else
                {
                    AttachmentUtilities.SaveByteArrayAsAttachment(l_ServerAttachmentByteArray, l_strAttachmentAbsoluteFilePath);
                }

                // ---------------------------------------------------------
                // Download / Save Thumbnail Attachment - if image
                // ---------------------------------------------------------
                if (AttachmentUtilities.IsImageExtension(pdicAttachmentRecordModel["DocumentName"].ValueString))
                {
                    // For images this thumbnail request carries the last-record flag, which is why
                    // the original request above receives it only for non-images; either way, only
                    // the final request of the run is flagged.
                    l_ServerAttachmentByteArray = DownloadAttachmentViaKBOutputASPXPage(pdicAttachmentRecordModel["DocumentIndex"].ValueInt.Value,
                        pfptSyncLogV10, true, pblnIsLastAttachmentToDownload);

                    if (File.Exists(AttachmentUtilities.GetOVFilePath(l_strAttachmentAbsoluteFilePath)))
                    {
                        // ---------------------------------------------------------
                        // Save OV Thumbnail
                        // ---------------------------------------------------------
                        AttachmentUtilities.SaveByteArrayAsAttachment(l_ServerAttachmentByteArray,
                            AttachmentUtilities.GetOVFilePath(AttachmentUtilities.GetThumbnailPath(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(pdicAttachmentRecordModel["MobileProFilePath"].ValueString))));
                    }
                    else
                    {
                        AttachmentUtilities.SaveByteArrayAsAttachment(l_ServerAttachmentByteArray,
                            AttachmentUtilities.GetThumbnailPath(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(pdicAttachmentRecordModel["MobileProFilePath"].ValueString)));
                    }
                }

                // ---------------------------------------------------------
                // Update SQLite
                // ---------------------------------------------------------
                if (string.IsNullOrWhiteSpace(l_strDownloadErrorText))
                {
                    // Marked as downloaded before the transaction so the flag is saved together
                    // with the new file path.
                    pdicAttachmentRecordModel["MobileProIsDownloaded"].ValueInt = 1;
                }
                else
                {
                    // set record to have error occurred
                    pdicAttachmentRecordModel["MobileProSyncErrorOccurred"].ValueInt = 1;

                    // save the error text
                    pdicAttachmentRecordModel["MobileProSyncErrorText"].ValueString = l_strDownloadErrorText;
                }

                // The transaction opens only after all files are written, so it is never held open
                // during a network transfer.
                l_sqlTran = MobileProApp.Instance.BeginSqliteTransaction();

                // Finally, check exists if it wasnt deleted
                if (l_sqlDynamicTableStore.FetchRecordExists(l_sqlTran, "Attachment",
                        pdicAttachmentRecordModel["DocumentIndex"].Value))
                {
                    // Writes only if the Attachment row with this DocumentIndex still exists, so a
                    // record deleted during the download is not brought back.
                    l_sqlAttachmentStore.InsertUpdateDelete(l_sqlTran, "Attachment", pdicAttachmentRecordModel, true);
                }

                l_sqlTran.CommitSqliteTransaction();

            }
            catch (Exception ex)
            {
                // Any uncommitted change to the record is rolled back before the file cleanup.
                MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(l_sqlTran);

                // Cleanup is skipped when an OV copy exists or when the failure came before the
                // path was set; only the plain file and the plain thumbnail are removed.
                if (l_blnDeleteAttachmentOnException && l_strAttachmentAbsoluteFilePath != null)
                {
                    // Delete anything that might have been partially downloaded
                    if (File.Exists(l_strAttachmentAbsoluteFilePath))
                    {
                        File.Delete(l_strAttachmentAbsoluteFilePath);
                    }

                    if (File.Exists(AttachmentUtilities.GetThumbnailPath(l_strAttachmentAbsoluteFilePath)))
                    {
                        File.Delete(AttachmentUtilities.GetThumbnailPath(l_strAttachmentAbsoluteFilePath));
                    }
                }
                // The DocumentIndex and the inner message go into the new exception, which then
                // stops the caller's loop.
                throw new MobileProException("Failed to sync attachment record '" + pdicAttachmentRecordModel["DocumentIndex"].ValueInt + "'. " + ex.Message, ex);
            }
            finally
            {
                MobileProSqliteTransaction.MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(l_sqlTran);
            }
        }

        // -------------------------------------------------
        // Download attachment via KBOutput.aspx
        // -------------------------------------------------
        private static byte[] DownloadAttachmentViaKBOutputASPXPage(int pintDocumentIndex, SyncLogV10 pfptSyncLogV10, bool pblnDownloadThumbnail, bool pblnIsLastAttachmentToDownload)
        {
            byte[] l_bytAttachmentData = null;
            // The server receives Thumbnail=1 for the thumbnail and 0 for the original file.
            string l_strThumbnailString = pblnDownloadThumbnail ? "1" : "0";

            // Only the session token is URL-escaped; the base URL comes from the server
            // configuration, and the document index is an integer.
            var theUri = new Uri(string.Format("{0}/KBOutputDocument.aspx?documentindex={1}&Download=true&sessioninfotoken=",
                MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL, pintDocumentIndex
                )
                + Uri.EscapeDataString(MobileProApp.Instance.msqlMProUserProfileModelV10.mstrSessionInfoToken) + "&Thumbnail=" + l_strThumbnailString);
            // the session token is masked in the sync log
            string l_strLoggedUri = string.Format("{0}/KBOutputDocument.aspx?documentindex={1}&Download=true&sessioninfotoken=",
                MobileProApp.Instance.msqlRalrivelServerConfigModel.RalrivelWebServerURL, pintDocumentIndex
                )
                + "***&Thumbnail=" + l_strThumbnailString;
            // GetResponse throws a WebException for an error status or a network failure, and that
            // exception reaches the catch in SyncAttachmentFromServer.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(theUri);
            req.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,image/webp,image/apng,*/*;q=0.8,application/signed-exchange;v=b3";
            req.Method = "GET";
            req.UserAgent = "mobile";
            // The request is logged before it is sent, so a failed request still appears in the
            // log.
            pfptSyncLogV10.LogAttachmentRequest(l_strLoggedUri);
            using (WebResponse l_webResponse = req.GetResponse())
            {
                using (Stream l_responseStream = l_webResponse.GetResponseStream())
                {
                    using (MemoryStream x_bytAttachmentStream = new MemoryStream())
                    {
                        // The whole response is buffered in memory before returning, so memory use
                        // grows with attachment size; the logged byte count is the buffered
                        // length.
                        l_responseStream.CopyTo(x_bytAttachmentStream);
                        l_bytAttachmentData = x_bytAttachmentStream.ToArray();
                        pfptSyncLogV10.AttachmentRequestCompleted((int)x_bytAttachmentStream.Length);
                        pfptSyncLogV10.LogAttachmentExportSyncInfo(l_strLoggedUri, pblnIsLastAttachmentToDownload);
                    }
                }
            }

            // An empty response yields an empty array rather than null.
            return l_bytAttachmentData;
        }
    }
}
