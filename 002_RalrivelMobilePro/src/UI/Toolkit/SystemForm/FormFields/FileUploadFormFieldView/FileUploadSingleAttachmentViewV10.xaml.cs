/*
 * Displays a single attachment as an editable file name, an extension label, and either an image
 * thumbnail or a document button, with an optional close button. It re-raises clicks and file-name
 * edits with itself as the sender, so the code that hosts several of these views can tell which
 * one the user touched. With an image thumbnail, the container's height follows the thumbnail's
 * height.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FileUploadFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileUploadSingleAttachmentViewV10 : ContentView
    {
        /// <summary>
        /// Receives both this view and the entry that raised the change, so the handler knows which
        /// attachment's name was edited.
        /// </summary>
        public delegate void FileNameEntryTextChangedDelegate(FileUploadSingleAttachmentViewV10 view, object sender, TextChangedEventArgs e);
        public FileNameEntryTextChangedDelegate FileNameEntryTextChanged;
        public event EventHandler<EventArgs> ThumbnailClicked;
        public event EventHandler<EventArgs> CloseButtonClicked;
        public AttachmentDataPickedInfo mAttachmentDataPickedInfo;

        public string FileName
        {
            get => xxamAttachmentFileNameEntry.Text;
            set => xxamAttachmentFileNameEntry.Text = value;
        }

        public string FileExtension
        {
            get => xxamAttachmentFileExtensionLabel.Text;
            set => xxamAttachmentFileExtensionLabel.Text = value;
        }

        /// <summary>
        /// Write-only: the thumbnail image is only ever set from outside.
        /// </summary>
        public ImageSource Source
        {
            set => xxamThumbnailImageButton.Source = value;
        }

        public FileUploadSingleAttachmentViewV10()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows either the image button or the document button, never both. Only this constructor
        /// subscribes to the thumbnail's size changes.
        /// </summary>
        public FileUploadSingleAttachmentViewV10(bool pblnIsImage, bool pblnShowCloseButton = false)
        {
            InitializeComponent();
            xxamThumbnailImageButton.IsVisible = pblnIsImage;
            xxamThumbnailImageButton.SizeChanged += XxamThumbnailImageButton_SizeChanged;
            xxamThumbnailDocumentButton.IsVisible = !pblnIsImage;
            xxamAttachmentCloseButton.IsVisible = pblnShowCloseButton;
        }

        void XxamThumbnailImageButton_SizeChanged(object sender, EventArgs e)
        {
            var lthumbnailImageButton = sender as CustomMobileProImageButton.CustomMobileProImageButton;

            // Adds 15 to the thumbnail height, plus 40 when the height is 1 or less (for example,
            // before layout). So 200 gives 215, and 0 gives 55.
            xxamViewContainerAbsoluteLayout.HeightRequest = lthumbnailImageButton.Height + (lthumbnailImageButton.Height > 1 ? 0 : 40) + 15;
        }

        public Entry FileNameEntry => xxamAttachmentFileNameEntry;
        public Label FileExtensionLabel => xxamAttachmentFileExtensionLabel;
        public CustomMobileProImageButton.CustomMobileProImageButton ThumbnailImageButton => xxamThumbnailImageButton;
        public Button OpenDocumentButton => xxamThumbnailDocumentButton;
        /// <summary>
        /// Forwards the click with this view as the sender instead of the inner button.
        /// </summary>
        void OnXxamAttachmentCloseButton_Clicked(object sender, EventArgs e)
        {
            CloseButtonClicked?.Invoke(this, e);
        }

        void OnXxamAttachmentFileNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            FileNameEntryTextChanged?.Invoke(this, sender, e);
        }

        void OnXxamThumbnailButton_Clicked(object sender, EventArgs e)
        {
            ThumbnailClicked?.Invoke(this, e);
        }
    }
}
