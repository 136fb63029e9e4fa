/*
 * Shows a single attachment file: Initialize turns the configured ID into an absolute path and a
 * display name, then LoadUI picks how to present it. Image files open in a Telerik image editor
 * with a transforms toolbar, and PDFs render in a Telerik PDF viewer except on Android. Any other
 * file, and a PDF on Android, is handed to the platform launcher. mstrFilePath and
 * mstrDocumentName are set by Initialize and read by every later step, so Initialize must run
 * before loading or sharing.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.UI.Toolkit.MobileProNavStackPage;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.Utilities.AttachmentUtility;
using System;
using System.IO;
using System.Threading.Tasks;
using Telerik.XamarinForms.ImageEditor;
using Telerik.XamarinForms.PdfViewer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.AttachmentViewerPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentViewerPageV10 : MobileProNavStackPageV10
    {
        /// <summary>
        /// Absolute path of the attachment; it stays null until Initialize runs.
        /// </summary>
        private string mstrFilePath;
        /// <summary>
        /// Header text, taken from the config Title when that is not blank, otherwise the file name
        /// part of mstrFilePath.
        /// </summary>
        private string mstrDocumentName = String.Empty;

        public AttachmentViewerPageV10()
        {
            InitializeComponent();

            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Attachment Viewer");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public override bool Initialize(CenterPageConfigV10 pfptCenterPageConfigV10)
        {
            // An ID that already starts with the attachments root (GetAttachmentAbsoluteFilePath
            // of an empty name) or with the temporary attachments folder is used as a full path.
            // Any other ID, such as a bare file name, is resolved against the attachments folder.
            if (pfptCenterPageConfigV10.ID.StartsWith(MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath("")) || pfptCenterPageConfigV10.ID.StartsWith(MobileProApp.Instance.mfptClientProfileHelperAPI.GetTemporaryAttachmentsFolderPath()))
            {
                mstrFilePath = pfptCenterPageConfigV10.ID;
            }   
            else
            {
                mstrFilePath = MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(pfptCenterPageConfigV10.ID);
            }

            if (!String.IsNullOrWhiteSpace(pfptCenterPageConfigV10.Title))
            {
                mstrDocumentName = pfptCenterPageConfigV10.Title;
            }
            else
            {
                mstrDocumentName = Path.GetFileName(mstrFilePath);
            }


            // Only a blank path throws. A path to a missing file still goes to LoadUI, and each
            // viewer handles that case itself.
            if (!String.IsNullOrWhiteSpace(mstrFilePath))
            {
                return LoadUI();
            }
            else
            {
                throw new Exception("No file was found.");
            }
        }

        private bool LoadUI()
        {
            bool returnValue = true;

            string strFileExtension = Path.GetExtension(mstrFilePath);

            // The image check runs first, so an extension the attachment utility counts as an
            // image never reaches the PDF branch. The PDF comparison is lower-cased, so ".PDF"
            // also matches.
            if (MobileProVersionFactory.CreateVersionedObject<AttachmentUtilityV10>().IsImageExtension(mstrFilePath))
            {
                LoadImageViewerUI();
            }
            else if (strFileExtension.ToLowerInvariant() == ".pdf")
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    OpenFileWithExternalApp();
                    // false means nothing was rendered on this page. OpenFileWithExternalApp is
                    // async void and is not awaited, so the launch may still be pending, or may
                    // fail, after this returns.
                    returnValue = false;
                }
                else
                {
                    LoadPDFViewerUI();
                }
            }
            else
            {
                OpenFileWithExternalApp();
                returnValue = false;
            }

            return returnValue;
        }

        private void LoadImageViewerUI()
        {
            ImageSource pxamSource;
            if (File.Exists(mstrFilePath))
            {
                pxamSource = ImageSource.FromFile(mstrFilePath);
            }
            else
            {
                // A missing file shows the bundled attach-file icon instead, through the implicit
                // string-to-ImageSource conversion.
                pxamSource = "ic_attach_file_black_48pt.png";
            }
            
            // Load editor
            RadImageEditor pxamImageEditor = new RadImageEditor()
            {
                Source = pxamSource,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Create Toolbar
            var pxamToolbar = new RadImageEditorToolbar() { ImageEditor = pxamImageEditor, VerticalOptions = LayoutOptions.End, AutoGenerateItems = false };
            // AutoGenerateItems is false on the toolbar, so the transforms item added below is its
            // only entry; that item generates its own sub-items.
            var pxamToolbarItems = pxamToolbar.Items;

            // Add Transform Toolbar
            pxamToolbarItems.Add(new TransformsToolbarItem()
            {
                AutoGenerateItems = true
            });

            // Add editor to controls
            xxamContentWindow.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto },
            };
            // The star row lets the editor take all spare height, while the auto row below is
            // sized to fit the toolbar.
            xxamContentWindow.Children.Add(pxamImageEditor, 0, 0);
            xxamContentWindow.Children.Add(pxamToolbar, 0, 1);
            xxamDocumentHeader.Text = mstrDocumentName;
        }

        private void LoadPDFViewerUI()
        {
            if (File.Exists(mstrFilePath))
            {
                // The whole file is read into memory and passed as bytes. This read sits outside
                // the try, so only errors while building or adding the viewer become the "Failed
                // to Load" header.
                byte[] msgPDF = File.ReadAllBytes(mstrFilePath);
                try
                {
                    RadPdfViewer radPdfViewer = new RadPdfViewer()
                    {
                        Source = msgPDF,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    // No row or column is given, so the viewer goes into the grid's first cell.
                    xxamContentWindow.Children.Add(radPdfViewer);
                    xxamDocumentHeader.Text = mstrDocumentName;
                }
                catch (Exception)
                {
                    xxamDocumentHeader.Text = "Failed to Load";
                }
            }
            else
            {
                xxamDocumentHeader.Text = "File Not Found";
            }

            
        }
        /// <summary>
        /// The rectangle is used only on iOS tablets, where it anchors the share popover; elsewhere
        /// Empty is passed. A missing file shows an error dialog instead of throwing.
        /// </summary>
        public static async Task OpenSharePrompt(string pstrDocumentName, string pstrFilePath, System.Drawing.Rectangle psysRectangle)
        {
            if(File.Exists(pstrFilePath))
            {
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = pstrDocumentName,
                    File = new ShareFile(pstrFilePath),
                    PresentationSourceBounds = DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet
                    ? psysRectangle
                    : System.Drawing.Rectangle.Empty
                });
            }
            else
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, pstrDocumentName + " not found on device.", StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// With no button to anchor to, iOS tablets get a zero-size point at (50, 50) and other
        /// platforms get Empty, before calling the overload above.
        /// </summary>
        public static async Task OpenSharePrompt(string pstrDocumentName, string pstrFilePath)
        {
            System.Drawing.Rectangle pxamBounds;
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Tablet) { pxamBounds = new System.Drawing.Rectangle(50, 50, 0, 0); }
            else { pxamBounds = System.Drawing.Rectangle.Empty; }
            await OpenSharePrompt(pstrDocumentName, pstrFilePath, pxamBounds);
        }


        /// <summary>
        /// Nothing happens when the file is absent. Any launcher exception, such as having no app
        /// for the file type, becomes an error dialog and never reaches the caller.
        /// </summary>
        private async void OpenFileWithExternalApp()
        {
            try
            {
                if(File.Exists(mstrFilePath))
                {
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(mstrFilePath),
                        Title = mstrDocumentName
            
                    });
                }
            }
            catch (Exception eAny)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to find default app for " + mstrDocumentName,
                                            eAny,
                                            StatusMessageType.Generic);
            }
        }

        private async Task<bool> CanFileBeOpenedWithExternalApp()
        {
            return await Launcher.CanOpenAsync(mstrFilePath);
        }

        private async void OnXxamShareButton_Clicked(object sender, EventArgs args)
        {
            // Take UI lock if required                
            bool blnUIEventInProgress = MobileProApp.Instance.UIEventInProgress;
            // If a UI event is already running, the handler goes ahead without taking the lock.
            // Otherwise it must win StartUIEvent, and when that returns false the tap is ignored.
            if (blnUIEventInProgress || MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    // Get the bounds of the button on the screen
                    Rectangle pxamAbsoluteBounds = GetAbsoluteBounds((View)sender);

                    System.Drawing.Rectangle pxamPresentationSourceBounds;
                    // The double bounds are truncated to int, so an X of 12.7 becomes 12.
                    pxamPresentationSourceBounds = new System.Drawing.Rectangle((int)pxamAbsoluteBounds.X, (int)pxamAbsoluteBounds.Y, (int)pxamAbsoluteBounds.Width, (int)pxamAbsoluteBounds.Height);
                    await OpenSharePrompt(mstrDocumentName, mstrFilePath, pxamPresentationSourceBounds);
                }
                catch (Exception eAny)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to share attachment " + mstrDocumentName + ".",
                                            eAny, StatusMessageType.Generic);
                }
                finally
                {
                    // Release the UI event lock
                    if (!blnUIEventInProgress)
                    {
                        // Only a handler that took the lock releases it, so a lock held by an
                        // outer event stays in place.
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Finds a view's position by walking up the Parent chain and adding each View ancestor's X
        /// and Y, plus a margin value, to the element's own. Ancestors that are not Views add
        /// nothing, and the width and height are the element's own. For example, a button at (10,
        /// 5) inside a layout at (0, 100), both with zero margins, gives (10, 105).
        /// </summary>
        public static Rectangle GetAbsoluteBounds(View pxamElement)
        {
            Element pxamCurrent = pxamElement;
            Double dblAbsoluteX = pxamElement.X + pxamElement.Margin.Top;
            Double dblAbsoluteY = pxamElement.Y + pxamElement.Margin.Left;
            while (pxamCurrent.Parent != null)
            {
                pxamCurrent = pxamCurrent.Parent;
                if (pxamCurrent is View)
                {
                    View pxamCurrentView = pxamCurrent as View;
                    dblAbsoluteX += pxamCurrentView.X + pxamCurrentView.Margin.Top;
                    dblAbsoluteY += pxamCurrentView.Y + pxamCurrentView.Margin.Left;
                }
            }
            return new Rectangle(dblAbsoluteX, dblAbsoluteY, pxamElement.Width, pxamElement.Height);
        }
    }

}
