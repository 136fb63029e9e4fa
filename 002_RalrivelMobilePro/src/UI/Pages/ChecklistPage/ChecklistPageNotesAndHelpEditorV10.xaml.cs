using Ralrivel.MobilePro.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.Utilities;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.Data.Application.Attachment;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;

namespace Ralrivel.MobilePro.UI.Pages.ChecklistPage
{
	/// <summary>
	/// Page class that will act as a xaml editor for editing checklist notes and viewing help documents.
	/// </summary>
	/// <seealso cref="Xamarin.Forms.ContentView" />
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChecklistPageNotesAndHelpEditorV10 : ContentView
	{
		/// <summary>
		/// Value indicating whether the control is fully initialized.
		/// </summary>
		private bool mblnIsInitialized;

		/// <summary>
		/// The original note string.
		/// </summary>
		private string mstrOriginalValue;

		/// <summary>
		/// The checklist page v10.
		/// </summary>
		private ChecklistPageV10 mxamChecklistPageV10 { get; set; }

		/// <summary>
		/// The checklist item field view v10.
		/// </summary>
		private ChecklistItemFieldViewV10 mxamChecklistItemFieldViewV10 { get; set; }

		/// <summary>
		/// -1 means there is no help document; Initialize shows the help button only when the index
		/// is greater than -1.
		/// </summary>
		private int mintHelpDocumentIndex = -1;

		/// <summary>
		/// Constructor for the page.
		/// </summary>
		public ChecklistPageNotesAndHelpEditorV10()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Method that initializes and styles the editor.
		/// </summary>
		/// <param name="pstrValue">The original string.</param>
		/// <param name="pblnIsEditable">Value indicating whether string is editable.</param>
		/// <param name="pintHelpDocument">The help document attachment index</param>
		/// <param name="pstrModifiedDate">The note last modified date.</param>
		/// <param name="pxamChecklistItemFieldViewV10">The <see cref="ChecklistItemFieldViewV10"/>.</param>
		/// <param name="pxamChecklistPageV10">The <see cref="ChecklistPageV10"/>.</param>
		public void Initialize(string pstrValue, bool pblnIsEditable, int pintHelpDocument = -1, string pstrModifiedDate = "", ChecklistItemFieldViewV10 pxamChecklistItemFieldViewV10 = null, ChecklistPageV10 pxamChecklistPageV10 = null)
		{
			// The value is kept so that Cancel can restore it on the item view, undoing any edits
			// made in the editor.
			mstrOriginalValue = pstrValue;
			mintHelpDocumentIndex = pintHelpDocument;
			mxamChecklistItemFieldViewV10 = pxamChecklistItemFieldViewV10;
			mxamChecklistPageV10 = pxamChecklistPageV10;
			if (pblnIsEditable)
			{
				xxamNotesExpandedViewCancelButton.IsVisible = true;
				xxamNotesExpandedViewOKButton.IsVisible = true;
				xxamNotesExpandedViewCloseButton.IsVisible = false;
				xxamNotesExpandedViewEditor.IsReadOnly = false;
			}
			else
			{
				xxamNotesExpandedViewCancelButton.IsVisible = false;
				xxamNotesExpandedViewOKButton.IsVisible = false;
				xxamNotesExpandedViewCloseButton.IsVisible = true;
				xxamNotesExpandedViewEditor.IsReadOnly = true;
			}

			if (mintHelpDocumentIndex > -1)
			{
				xxamNotesExpandedViewHelpDocumentButton.IsVisible = true;
			}
			else
			{
				xxamNotesExpandedViewHelpDocumentButton.IsVisible = false;
			}

			if (string.IsNullOrEmpty(pstrModifiedDate))
			{
				xxamModifiedDateLabel.IsVisible = false;
			}
			else
			{
				xxamModifiedDateLabel.IsVisible = true;
				xxamModifiedDateLabel.Text = "Last Modified Date: " + pstrModifiedDate;
			}

			// The height check is posted to the main thread and delayed by 100 ms so the view has
			// a chance to be measured first. A short view (at most 560 units tall) gets a 160-unit
			// editor instead of the 200-unit default from the XAML.
			Device.BeginInvokeOnMainThread(async () =>
			{
				await Task.Delay(100);
				if (Height > -1 && Height <= 560)
				{
					xxamNotesExpandedViewEditor.HeightRequest = 160;
				}
			});
			// The flag is set before the text is assigned, so a size change raised by the new text
			// finds the control initialized and stops retrying.
			mblnIsInitialized = true;
			xxamNotesExpandedViewEditor.Text = pstrValue;
		}

		public async void OnXxamNotesExpandedViewCancelButton_Clicked(object sender = null, EventArgs e = null)
		{
			try
			{
				try
				{
					// StartUIEvent must return true for the click to be handled. EndUIEvent runs
					// in every case, including when StartUIEvent returned false.
					if (MobileProApp.Instance.StartUIEvent())
					{
						// The buttons only act when both the page and the item view were passed to
						// Initialize; otherwise the click does nothing and the overlay stays open.
						if (mxamChecklistPageV10 != null && mxamChecklistItemFieldViewV10 != null)
						{
							// Clearing the flag first means a SizeChanged event that fires while
							// the overlay is closing skips the iOS text refresh.
							mblnIsInitialized = false;
							// restore its original value.
							mxamChecklistItemFieldViewV10.UpdateNoteValue(mstrOriginalValue);
							await mxamChecklistPageV10.ToggleOverlayVisibility(false, OverlayContent.Notes);
						}
					}
				}
				finally
				{
					MobileProApp.Instance.EndUIEvent();
				}
			}
			catch (Exception exc)
			{
				ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while cancelling notes.", exc, StatusMessageType.Generic);
			}
		}

		/// <summary>
		/// Body of the method that gets triggered when the close button is clicked.
		/// </summary>
		/// <param name="pobjSender">the object from which this event is triggered.</param>
		/// <param name="pobjEventArgs">the event arguments</param>
		private async void OnXxamNotesExpandedViewCloseButton_Clicked(object pobjSender, EventArgs pobjEventArgs)
		{
			try
			{
				try
				{
					if (MobileProApp.Instance.StartUIEvent())
					{
						if (mxamChecklistItemFieldViewV10 != null && mxamChecklistPageV10 != null)
						{
							mblnIsInitialized = false;
							await mxamChecklistPageV10.ToggleOverlayVisibility(false, OverlayContent.Notes);
						}
					}
				}
				finally
				{
					MobileProApp.Instance.EndUIEvent();
				}
			}
			catch (Exception exc)
			{
				ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while closing notes.", exc, StatusMessageType.Generic);
			}
		}

		/// <summary>
		/// Body of the method that gets triggered when the ok button is clicked.
		/// </summary>
		/// <param name="pobjSender">the object from which this event is triggered.</param>
		/// <param name="pobjEventArgs">the event arguments</param>
		private async void OnXxamNotesExpandedViewOKButton_Clicked(object pobjSender, EventArgs pobjEventArgs)
		{
			try
			{
				try
				{
					if (MobileProApp.Instance.StartUIEvent())
					{
						if (mxamChecklistItemFieldViewV10 != null && mxamChecklistPageV10 != null)
						{
							mblnIsInitialized = false;
							mxamChecklistItemFieldViewV10.UpdateNoteValue(xxamNotesExpandedViewEditor.Text);
							await mxamChecklistPageV10.ToggleOverlayVisibility(false, OverlayContent.Notes);
						}
					}
				}
				finally
				{
					MobileProApp.Instance.EndUIEvent();
				}
			}
			catch (Exception exc)
			{
				ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while updating notes.", exc, StatusMessageType.Generic);
			}
		}

		/// <summary>
		/// Body of the method that gets triggered when the content of the editor is updated.
		/// </summary>
		/// <param name="pobjSender">the object from which this event is triggered.</param>
		/// <param name="pobjEventArgs">the event arguments</param>
		private async void OnXxamNotesExpandedViewEditor_SizeChanged(object pobjSender, EventArgs pobjEventArgs)
		{
			// The retry loop waits at most 3 × 200 ms (600 ms) for Initialize to finish; if the
			// flag is still false after that, the iOS text refresh below is skipped.
			for (int intRetryCount = 0; !mblnIsInitialized && intRetryCount < 3; intRetryCount++)
			{
				await Task.Delay(200);
			}

			if (Device.RuntimePlatform == Device.iOS && mblnIsInitialized)
			{
				// On iOS, the editor's text is briefly padded with extra line breaks and then
				// restored after 200 ms, so the editor re-lays out its content at the new size.
				// The user's text is left unchanged.
				string strOriginalText = xxamNotesExpandedViewEditor.Text;
				xxamNotesExpandedViewEditor.Text = strOriginalText + "\n \n ";
				await Task.Delay(200);
				xxamNotesExpandedViewEditor.Text = strOriginalText;
			}
		}

		/// <summary>
		/// Body of the method that gets triggered when the show help document button is clicked.
		/// </summary>
		/// <param name="pobjSender">the object from which this event is triggered.</param>
		/// <param name="pobjEventArgs">the event arguments</param>
		private async void OnXxamNotesExpandedViewHelpDocumentButton_Clicked(object pobjSender, EventArgs pobjEventArgs)
		{
			MobileProSqliteConnectionV10 objMobileProSqliteConnectionV10 = null;
			bool blnShowAttachment = false;

			try
			{
				AttachmentStoreV10 objAttachmentStoreV10 = MobileProVersionFactory.CreateVersionedObject<AttachmentStoreV10>();

				objMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
				var objAttachmentDynamicTableRecordV10 = objAttachmentStoreV10.Fetch(objMobileProSqliteConnectionV10, "Attachment", mintHelpDocumentIndex);
				// The connection is disposed before the confirmation dialog is awaited, so it is
				// not held open while the user decides.
				MobileProSqliteConnectionV10.Dispose(objMobileProSqliteConnectionV10);

				if (objAttachmentDynamicTableRecordV10 != null)
				{
					// If there is no attachment file on mobile pro, ask the user to download
					if (string.IsNullOrWhiteSpace(objAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString))
					{
						var blnDownloadResult = await MobileProApp.Instance.ConfirmationPage.ShowConfirmation(ErrorSeverity.Info, "Attachment has not been synced to device. Download now?");
						if (blnDownloadResult)
						{
							try
							{
								await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Syncing attachment");
								AttachmentUtilities.SyncAttachmentFromServer(mintHelpDocumentIndex);
								// After the sync, the record is fetched again so that
								// MobileProFilePath holds the path of the downloaded file rather
								// than the stale empty value.
								objMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
								objAttachmentDynamicTableRecordV10 = objAttachmentStoreV10.Fetch(objMobileProSqliteConnectionV10, "Attachment", mintHelpDocumentIndex);
								MobileProSqliteConnectionV10.Dispose(objMobileProSqliteConnectionV10);
								// This is reached only when the sync and re-fetch did not throw.
								// On failure the error is shown and the viewer is not opened.
								blnShowAttachment = true;
							}
							catch (Exception exc)
							{
								// The same connection variable may be disposed here, in the outer
								// catch and in the outer finally. Every path passes it to the
								// static Dispose, including when it is still null.
								MobileProSqliteConnectionV10.Dispose(objMobileProSqliteConnectionV10);
								ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred syncing attachment'.", exc, StatusMessageType.Generic);
							}
							finally
							{
								await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
							}
						}
					}
					// if Attachment is on mobile pro, display it and don't show the download confirmation.
					else
					{
						blnShowAttachment = true;
					}

					if (blnShowAttachment)
					{
						CenterPageConfigV10 objCenterPageConfigV10 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
						objCenterPageConfigV10.Type = CenterPageType.NAVSTACKPAGE;
						objCenterPageConfigV10.Document = "Ralrivel.MobilePro.UI.Pages.AttachmentViewerPage.AttachmentViewerPageV10";
						// The viewer page receives the local file path as its ID and the document
						// name as its title.
						objCenterPageConfigV10.ID = objAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString;
						objCenterPageConfigV10.Title = objAttachmentDynamicTableRecordV10["DocumentName"].ValueString;
						// The main detail page opens the viewer from this message. The message
						// name and the page type string must match what its subscriber expects.
						MessagingCenter.Send<object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", objCenterPageConfigV10);
					}
				}
				else
				{
					// Throwing here sends a missing record to the shared catch, which shows the
					// "Failed to show help document" dialog.
					throw new Exception("Help Document Attachment was not found.");
				}
			}
			catch (Exception objException)
			{
				MobileProSqliteConnectionV10.Dispose(objMobileProSqliteConnectionV10);
				ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to show help document.", objException, StatusMessageType.Generic);
			}
			finally
			{
				MobileProSqliteConnectionV10.Dispose(objMobileProSqliteConnectionV10);
			}
		}
	}
}
