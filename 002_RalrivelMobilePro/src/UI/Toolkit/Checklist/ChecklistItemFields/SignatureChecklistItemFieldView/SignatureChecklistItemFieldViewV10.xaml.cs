using System;
using System.IO;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.SignatureChecklistItemFieldView
{
    /// <summary>
    /// A checklist item answered with a signature. The signature is drawn in the checklist page's
    /// overlay; the signed image is kept until the page saves it as an Attachment record, whose
    /// index the item's DocumentIndex holds.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignatureChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
    {
        /// <summary>
        /// Null whenever no stored signature is linked or the fetch found none.
        /// </summary>
        public DynamicTableRecordV10 mdicAttachmentDynamicTableRecordV10 = null;

        /// <summary>
        /// The signature drawn since the last save; its image is empty when none was drawn.
        /// </summary>
        private SignatureData mfptSignatureData;
        private byte[] marrSignatureImageData;

        public static readonly BindableProperty SignedNameProperty = BindableProperty.Create(nameof(SignedName), typeof(string), typeof(SignatureChecklistItemFieldViewV10), null, BindingMode.OneWay);
        public static readonly BindableProperty ExistingSignatureImageSourceProperty = BindableProperty.Create(nameof(ExistingSignatureImageSource), typeof(ImageSource), typeof(SignatureChecklistItemFieldViewV10), null, BindingMode.OneWay);
        public static readonly BindableProperty ClearValueSwitchProperty = BindableProperty.Create(nameof(ClearValueSwitch), typeof(bool), typeof(SignatureChecklistItemFieldViewV10), false, BindingMode.OneWay);

        public SignatureChecklistItemFieldViewV10()
        {
            InitializeComponent();

            // Commands run on the bound view rather than on this instance, and the cast throws if
            // the bound view is another kind of field view.
            XxamSignatureImageSourceClickedCommand = new Command(() => ((SignatureChecklistItemFieldViewV10)BoundChecklistItemFieldViewV10).OnXxamSignatureImageSource_Clicked());
            XxamEditableSignatureImageClickedCommand = new Command(() => ((SignatureChecklistItemFieldViewV10)BoundChecklistItemFieldViewV10).OnXxamEditableSignatureImage_Clicked());
        }

        public string SignedName
        {
            get { return (string)GetValue(SignedNameProperty); }
            set { SetValue(SignedNameProperty, value); }
        }

        public ImageSource ExistingSignatureImageSource
        {
            get { return (ImageSource)GetValue(ExistingSignatureImageSourceProperty); }
            set { SetValue(ExistingSignatureImageSourceProperty, value); }
        }

        public bool ClearValueSwitch
        {
            get { return (bool)GetValue(ClearValueSwitchProperty); }
            set { SetValue(ClearValueSwitchProperty, value); }
        }

        public ICommand XxamSignatureImageSourceClickedCommand { get; set; }
        public ICommand XxamEditableSignatureImageClickedCommand { get; set; }

        public DynamicTableFieldV10 mfptDocumentIndexDynamicTableFieldV10
        {
            get { return mdicDynamicChecklistItemV10["DocumentIndex"]; }
        }

        public override void Initialize(ChecklistPageV10 pxamChecklistPageV10, ChecklistPageViewV10 pxamParentChecklistPageViewV10, DynamicTableRecordV10 pdicDynamicChecklistItemV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            // The connection is not passed to the base; only the signature load uses it.
            base.Initialize(pxamChecklistPageV10, pxamParentChecklistPageViewV10, pdicDynamicChecklistItemV10);

            LoadSignature(psqlMobileProSqliteConnectionV10);
        }

        public override bool IsModified
        {
            // True while a drawn signature is waiting to be saved, even if nothing else changed.
            get { return marrSignatureImageData != null || base.IsModified; }
        }

        public override bool HasValue
        {
            // Derived from the stored record or a drawn image, never from the value set; the
            // setter only feeds the base.
            get { return mdicAttachmentDynamicTableRecordV10 != null || marrSignatureImageData != null; }
            set { base.HasValue = value; }
        }

        /// <summary>
        /// The drawn signature as base64, or null when none was drawn since the last save.
        /// </summary>
        public string GetBase64Signature()
        {
            return marrSignatureImageData != null ? Convert.ToBase64String(marrSignatureImageData) : null;
        }

        /// <summary>
        /// Takes the signature from the overlay. Data without an image (the overlay was
        /// cancelled) brings back the stored signature.
        /// </summary>
        public void UpdateSignatureData(SignatureData pfptSignatureData)
        {
            mfptSignatureData = pfptSignatureData;

            // A null or empty stream counts as cancelled, not as an empty signature.
            if (pfptSignatureData.SignatureStream != null && pfptSignatureData.SignatureStream.Length > 0)
            {
                using (MemoryStream sysMemoryStream = new MemoryStream())
                {
                    // Rewinds the stream because the overlay may leave its position at the end,
                    // which would copy zero bytes.
                    pfptSignatureData.SignatureStream.Position = 0;
                    pfptSignatureData.SignatureStream.CopyTo(sysMemoryStream);
                    marrSignatureImageData = sysMemoryStream.ToArray();
                }

                // A local copy is captured so the image keeps these bytes after the field is
                // reset, and each call to the factory gives a new stream, so the image can be read
                // more than once.
                byte[] arrSignatureImageData = marrSignatureImageData;
                SignedName = pfptSignatureData.SignedName;
                ExistingSignatureImageSource = ImageSource.FromStream(() => new MemoryStream(arrSignatureImageData));
            }
            else
            {
                marrSignatureImageData = null;
                LoadSignature();
            }

            // This is to trigger calculation about IsCompleted, Score.
            OnValueChanged(new ChecklistItemPropertyChangedEvent()
            {
                FieldType = EditableChecklistFieldType.Value,
                NewValue = string.Empty,
                OldValue = string.Empty
            });
        }

        public override void OnValueChanged(ChecklistItemPropertyChangedEvent e)
        {
            base.OnValueChanged(e);

            // Writes the derived value back through the setter so the base state matches it.
            this.HasValue = HasValue;
            this.IsCompleted = HasValue;
        }

        public void RefreshAttachmentData()
        {
            // Value-change events stay off while the field is reset and the stored signature is
            // reloaded.
            FieldValueChangeEventIsDisabled = true;

            marrSignatureImageData = null;
            // A fresh SignatureData makes the next overlay start blank.
            mfptSignatureData = new SignatureData();
            LoadSignature();

            FieldValueChangeEventIsDisabled = false;
        }

        /// <summary>
        /// Shows the stored signature: the image file when it is on the device, else the sync icon.
        /// </summary>
        private void LoadSignature(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
        {
            MobileProSqliteConnectionV10 sqlLocalMobileProSqliteConnectionV10 = null;

            try
            {
                mdicAttachmentDynamicTableRecordV10 = null;
                ExistingSignatureImageSource = null;
                SignedName = null;

                // A null or 0 DocumentIndex means no stored signature, so no connection is opened.
                if (mfptDocumentIndexDynamicTableFieldV10.ValueInt != null && mfptDocumentIndexDynamicTableFieldV10.ValueInt != 0)
                {
                    var xamAttachmentStoreV10 = MobileProVersionFactory.CreateVersionedObject<Ralrivel.MobilePro.Data.Application.Attachment.AttachmentStoreV10>();

                    // Uses the caller's connection if one is given; the finally block disposes
                    // only a connection opened here.
                    sqlLocalMobileProSqliteConnectionV10 = psqlMobileProSqliteConnectionV10 ?? MobileProApp.Instance.OpenSqliteConnection();

                    mdicAttachmentDynamicTableRecordV10 = xamAttachmentStoreV10.Fetch(sqlLocalMobileProSqliteConnectionV10, "Attachment", (int)mfptDocumentIndexDynamicTableFieldV10.ValueInt);

                    if (mdicAttachmentDynamicTableRecordV10 != null)
                    {
                        // For example, a DocumentName of "signature.png" shows as "signature".
                        SignedName = Path.GetFileNameWithoutExtension(mdicAttachmentDynamicTableRecordV10["DocumentName"].ValueString);

                        // A missing file shows the sync icon, and a tap on it starts the sync.
                        ExistingSignatureImageSource = SignatureFileIsOnDevice() ?
                                                       ImageSource.FromFile(SignatureFilePath()) :
                                                       (ImageSource)"ic_sync_problem_48pt.png";
                    }
                }

                this.HasValue = HasValue;
                this.IsCompleted = HasValue;
            }
            finally
            {
                if (psqlMobileProSqliteConnectionV10 == null)
                {
                    MobileProSqliteConnectionV10.Dispose(sqlLocalMobileProSqliteConnectionV10);
                }
            }
        }

        private string SignatureFilePath()
        {
            // Returns an empty path when the record has no MobileProFilePath, which the file check
            // treats as not on the device.
            return !string.IsNullOrWhiteSpace(mdicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString) ?
                   MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(mdicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString) : "";
        }

        private bool SignatureFileIsOnDevice()
        {
            return !string.IsNullOrWhiteSpace(SignatureFilePath()) && File.Exists(SignatureFilePath());
        }

        protected override void OnXxamClearResponseLabel_Tapped()
        {
            // Flipped twice so the pad clears while the stored value ends where it started.
            ClearValueSwitch = !ClearValueSwitch;
            ClearValueSwitch = !ClearValueSwitch;

            // Unlinking the index lets the save delete the stored signature.
            mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt = null;

            // Also drops the drawn image, so HasValue and IsModified no longer count it.
            mdicAttachmentDynamicTableRecordV10 = null;
            marrSignatureImageData = null;
            mfptSignatureData = new SignatureData();
            ExistingSignatureImageSource = null;
            SignedName = null;

            base.OnXxamClearResponseLabel_Tapped();

            // Set after the base call, so the item always ends up not completed.
            this.IsCompleted = false;
        }

        private void OnXxamSignatureField_Focused(object sender, EventArgs e)
        {
            SetSelectedItemFromTemplatedView();
        }

        /// <summary>
        /// Opens the checklist page's signature overlay with the signature drawn so far.
        /// </summary>
        private async void OnXxamEditableSignatureImage_Clicked()
        {
            try
            {
                SetSelectedItemFromTemplatedView();
                // Passes the signature drawn so far so the overlay can start from it.
                await mxamChecklistPageV10.ShowSignatureOverlay(mfptSignatureData, this);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to open signature.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// A stored signature whose file is not on the device is synced from the server.
        /// </summary>
        private async void OnXxamSignatureImageSource_Clicked()
        {
            // Syncs only when a stored record exists, no newly drawn signature is pending, and its
            // file is missing; any other tap opens the overlay.
            if (mdicAttachmentDynamicTableRecordV10 != null && marrSignatureImageData == null && !SignatureFileIsOnDevice())
            {
                try
                {
                    await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Syncing attachment");

                    AttachmentUtilities.SyncAttachmentFromServer((int)mdicAttachmentDynamicTableRecordV10["DocumentIndex"].ValueInt);

                    // Reloading after the sync lets the file image replace the sync icon.
                    this.RefreshAttachmentData();
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred syncing attachment'.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    // Dequeued in finally so the busy state is released even when the sync fails.
                    await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
                }
            }
            else
            {
                OnXxamEditableSignatureImage_Clicked();
            }
        }
    }
}
