/*
 * Shows one upload sync queue entry as an expandable row. LoadData fills the labels from the queue
 * model and from a form title looked up over the caller's connection, and it must run before any
 * handler, since every handler reads the model and page it stores. Two flags track which text
 * fills the shared details row, the error message or the request XML, and turning one on clears
 * the other. From the row, the user can open the record's default form, revert the queued change
 * and reload the parent page, or copy or email the model's verbose error text.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.Form;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.MobileProSqliteTransaction;
using Ralrivel.MobilePro.UI.Pages.MainPage;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.System.UploadSyncQueue;
using Ralrivel.MobilePro.Utilities.ErrorLog;

namespace Ralrivel.MobilePro.UI.Pages.UploadSyncQueuePage
{
    public partial class UploadSyncQueueExpanderViewV10 : ContentView
    {
        /// <summary>
        /// Parent page; after a revert its page number is reset and its data reloaded.
        /// </summary>
        private UploadSyncQueuePageV10 mxamUploadSyncQueuePageV10 = null;
        private UploadSyncQueueModelV10 msqlUploadSyncQueueModelV10 = null;

        /// <summary>
        /// At most one of these two flags is left true, because each toggle handler clears the
        /// other flag after flipping its own.
        /// </summary>
        private bool mblnErrorVisible = false;
        private bool mblnFENREBEXDataVisible = false;

        public UploadSyncQueueExpanderViewV10()
        {
            InitializeComponent();
        }

        public void LoadData(UploadSyncQueuePageV10 pxamUploadSyncQueuePageV10, 
			UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10)
        {
            // The title lookup uses the caller's connection, which this method neither opens nor
            // disposes, so the caller owns its lifetime.
            FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();

            mxamUploadSyncQueuePageV10 = pxamUploadSyncQueuePageV10;
            msqlUploadSyncQueueModelV10 = psqlUploadSyncQueueModelV10;

            // Only Error and DeferredError entries get the error-details toggle; any other status
            // hides it.
            if (psqlUploadSyncQueueModelV10.menumStatus == UploadSyncQueueStatus.Error ||
                psqlUploadSyncQueueModelV10.menumStatus == UploadSyncQueueStatus.DeferredError)
            {
                xxamExpanderViewToggleErrorDetailsButton.IsVisible = true;
            }
            else
            {
                xxamExpanderViewToggleErrorDetailsButton.IsVisible = false;
            }

            String strDocumentTitle = sqlFormStoreV10.FetchDefaultFormTitleForMobileDBSchemaRecord(psqlMobileProSqliteConnectionV10,
                msqlUploadSyncQueueModelV10.mstrMobileDBSchemaName, msqlUploadSyncQueueModelV10.mstrRecordID);

            xxamExpanderViewRowIDLabel.Text = msqlUploadSyncQueueModelV10.mintRowID.ToString();
            xxamExpanderViewTitleLabel.Text = strDocumentTitle;
            // The subtitle has two lines: the formatted creation date and the model's root error
            // message.
            xxamExpanderViewSubTitleLabel.Text = SysUtilsV10.FormatValue(msqlUploadSyncQueueModelV10.mdatCreateDate, FieldDataType.DateTime) + 
				"\n" + msqlUploadSyncQueueModelV10.RootErrorMessage();

            // Every load starts with the details row collapsed and its container hidden, the same
            // result as setting DetailsRowVisible to false.
            xxamUploadSyncQueueExpanderViewGrid.RowDefinitions[2].Height = 0;
            xxamErrorDetailsContainerStackLayout.IsVisible = false;
        }

        public async void OnXxamExpanderViewRevertChangesButton_Clicked(object sender, EventArgs e)
        {
            // If StartUIEvent returns false, the click is ignored; otherwise EndUIEvent in the
            // finally block pairs with it even when the dialog or reload throws.
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    Boolean blnConfirmed = await MobileProApp.Instance.ConfirmationPage.ShowConfirmation(ErrorSeverity.Warning, "Cancel upload and revert local changes?", "", null, StatusMessageType.Generic, false);

                    if (blnConfirmed)
                    {
                        // RevertChanges catches its own exceptions and shows a dialogue, so the
                        // log entry and reload below still run after a failed revert.
                        RevertChanges(msqlUploadSyncQueueModelV10);
                        ErrorLogger.LogError(ErrorSeverity.Error,
                            msqlUploadSyncQueueModelV10.mstrMobileDBSchemaName + " upload sync queue change for record " + msqlUploadSyncQueueModelV10.mstrRecordID + " was manually reverted by the user.",
                            StatusMessageType.Generic, null);
                        // Paging goes back to the first page before the parent reloads, so the
                        // list is rebuilt from its start.
                        mxamUploadSyncQueuePageV10.mintCurrentPageNumber = 1;
                        await mxamUploadSyncQueuePageV10.LoadData(true);
                    }
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        public void OxamExpanderViewToggleFPDTSXMLButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // The body label text is replaced only when turning on; turning off just
                    // collapses the row and leaves the old text in the label.
                    mblnFENREBEXDataVisible = !mblnFENREBEXDataVisible;
                    // For example, a 12,000-character request shows its first 5,000 characters,
                    // and a 300-character one shows in full.
                    if (mblnFENREBEXDataVisible == true)
                    {
                        //Some error log entries contain MASSIVE xml data. Attempting to display them all causes crashes.
                        xxamExpanderViewBodyLabel.Text = msqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument.Substring(0, Math.Min(msqlUploadSyncQueueModelV10.mstrFENREBEXRequestXmlDocument.Length, 5000));
                    }

                    DetailsRowVisible = mblnFENREBEXDataVisible;
                    // Showing the request XML takes the row out of error mode, so the next
                    // error-toggle click turns error display on.
                    mblnErrorVisible = false;
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }

        }

        public void OnXxamExpanderViewToggleErrorDetailsButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Mirrors the XML toggle, but the error message is shown in full with no
                    // length cap.
                    mblnErrorVisible = !mblnErrorVisible;
                    if (mblnErrorVisible == true)
                    {
                        xxamExpanderViewBodyLabel.Text = msqlUploadSyncQueueModelV10.mstrErrorMessage;
                    }

                    DetailsRowVisible = mblnErrorVisible;
                    // Clears XML mode so the next XML-toggle click shows the XML again.
                    mblnFENREBEXDataVisible = false;
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Visibility is read from the height of grid row 2: zero means collapsed. GridLength.Auto
        /// has a nonzero Value, so it reads as visible.
        /// </summary>
        public bool DetailsRowVisible
        {
            get
            {
                return xxamUploadSyncQueueExpanderViewGrid.RowDefinitions[2].Height.Value != 0;
            }
            set
            {
                // Height and container visibility are always set together so the row and its
                // contents stay in step.
                xxamUploadSyncQueueExpanderViewGrid.RowDefinitions[2].Height = value == false ? 0 : GridLength.Auto;
                xxamErrorDetailsContainerStackLayout.IsVisible = value;
            }
        }

        /// <summary>
        /// Opens the record's default form only when the entry has a schema name and a record ID
        /// and is not a deleted record. The form name comes from the schema's default form, and if
        /// none is found nothing happens. The config opens the record as a form in default mode as
        /// the root page. The current detail page is popped before the load message is sent. Any
        /// exception is shown as an error dialogue and not rethrown.
        /// </summary>
        public async Task LoadAssociatedSystemFormCenterPage()
        {
            try
            {
                if (String.IsNullOrWhiteSpace(msqlUploadSyncQueueModelV10.mstrMobileDBSchemaName) == false &&
                    String.IsNullOrWhiteSpace(msqlUploadSyncQueueModelV10.mstrRecordID) == false &&
                    msqlUploadSyncQueueModelV10.mblnIsDeletedRecord == false)
                {
                    //try to fetch from DB
                    String strDocument = "";
                    // A separate connection is opened here and disposed by the using block before
                    // any navigation starts.
                    using (MobileProSqliteConnectionV10 psqlSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection())
                    {
                        FormStoreV10 sqlFormStoreV10 = MobileProVersionFactory.CreateVersionedObject<FormStoreV10>();
                        strDocument = sqlFormStoreV10.FetchDefaultMobileDBSchemaFormName(psqlSqliteConnectionV10, msqlUploadSyncQueueModelV10.mstrMobileDBSchemaName);
                    }

                    if (String.IsNullOrWhiteSpace(strDocument) == false)
                    {
                        CenterPageConfigV10 fptCenterPageConfigV10 = new CenterPageConfigV10();
                        fptCenterPageConfigV10.Document = strDocument;
                        fptCenterPageConfigV10.ID = msqlUploadSyncQueueModelV10.mstrRecordID;
                        fptCenterPageConfigV10.Mode = MODE.DEFAULT;
                        fptCenterPageConfigV10.Type = CenterPageType.FORM;
                        fptCenterPageConfigV10.LoadAs = LOADAS.ROOTPAGE;

                        //Reset UI to top level
                        await ((MainPageV10)MobileProApp.Instance.MainPage).Detail.Navigation.PopAsync();

                        //Reset UI to Front Page.
                        MessagingCenter.Send<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptCenterPageConfigV10);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to load errored record.", e, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// The title-tap handler wraps navigation in the same UI-event guard as the other buttons;
        /// errors are handled inside LoadAssociatedSystemFormCenterPage.
        /// </summary>
        public async void OnXxamExpanderViewTitleGrid_Tapped(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    await LoadAssociatedSystemFormCenterPage();
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Runs the store's revert inside a SQLite transaction and commits it. After the commit, it
        /// broadcasts a data-update event for the record's entity and ID so that views showing that
        /// record can refresh. Failures roll back, show a dialogue and are not rethrown. The
        /// finally block releases the transaction on every path.
        /// </summary>
        public void RevertChanges(UploadSyncQueueModelV10 psqlUploadSyncQueueModelV10)
        {
            MobileProSqliteTransactionV10 psqlMobileProSqliteTransactionV10 = null;
            try
            {
                UploadSyncQueueStoreV10 psqlUploadSyncQueueStoreV10 = MobileProVersionFactory.CreateVersionedObject<UploadSyncQueueStoreV10>();

                psqlMobileProSqliteTransactionV10 = MobileProApp.Instance.BeginSqliteTransaction();

                // The model passed in is reverted, but the broadcast below uses the stored model's
                // schema name and record ID.
                psqlUploadSyncQueueStoreV10.RevertChanges(psqlMobileProSqliteTransactionV10, psqlUploadSyncQueueModelV10);

                psqlMobileProSqliteTransactionV10.CommitSqliteTransaction();

                //Update the gridview with SQLStore event
                MessagingCenter.Send<Object, SqliteStoreSqliteDBDataUpdateEvent>(this, "SQLITESTORE_MESSAGE__SQLITEDBDATAUPDATE", new SqliteStoreSqliteDBDataUpdateEvent(MobileDBSchemaStoreV10.GetEntityFromMobileDBSchemaName(msqlUploadSyncQueueModelV10.mstrMobileDBSchemaName), msqlUploadSyncQueueModelV10.mstrRecordID));

            }
            catch (Exception e)
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to clear errored sync records.", e, StatusMessageType.Generic);
            }
            finally
            {
                MobileProSqliteTransactionV10.RollbackAndDisposeTransaction(psqlMobileProSqliteTransactionV10);
            }
        }

        public async void OnXxamCopyToClipboardButton_Clicked(object sender, EventArgs args)
        {
            // Unlike the other handlers, this one also runs while another UI event is already in
            // progress. It ends the UI event only if it started one itself, so it never ends an
            // event owned by its caller.
            Boolean blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress == true || MobileProApp.Instance.StartUIEvent() == true)
            {
                try
                {
                    ErrorLogV10 psqlErrorLogV10 = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();

                    // The clipboard gets the model's verbose error text, not the row's truncated
                    // body text.
                    await SysUtilsV10.CopyToClipboard(msqlUploadSyncQueueModelV10.VerboseErrorMessage());

                    // The status message confirms the copy and is shown only if the copy did not
                    // throw.
                    MobileProApp.Instance.MainMobileProBasePage.ShowStatusMessage("Upload sync details copied to clipboard", ErrorSeverity.Error, StatusMessageType.Generic);
                }
                catch (Exception e)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error copying upload sync details to the clipboard", e, StatusMessageType.Generic);
                }
                finally
                {
                    if (blnUIEventInProgress == false)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
        }

        public async void OnXxamEmailButton_Clicked(object sender, EventArgs args)
        {
            // Uses the same guard as the clipboard handler: it runs inside an existing UI event,
            // or starts and later ends its own.
            Boolean blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            if (blnUIEventInProgress == true || MobileProApp.Instance.StartUIEvent() == true)
            {
                try
                {
                    ErrorLogV10 psqlErrorLogV10 = MobileProVersionFactory.CreateVersionedObject<ErrorLogV10>();

                    // The verbose error text is emailed through the error log's SendEmail with a
                    // null second argument; failures go to an error dialogue.
                    await psqlErrorLogV10.SendEmail(msqlUploadSyncQueueModelV10.VerboseErrorMessage(), null);
                }
                catch (Exception e)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error emailing error logs.", e, StatusMessageType.Generic);
                }
                finally
                {
                    if (blnUIEventInProgress == false)
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
        }
    }
}
