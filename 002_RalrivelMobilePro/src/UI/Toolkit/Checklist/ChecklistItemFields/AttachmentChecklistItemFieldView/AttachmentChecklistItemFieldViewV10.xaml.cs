/*
 * Shows one checklist item's attachment, which is either a stored attachment record or a newly
 * picked file, and exposes its state as bindable properties for the XAML. Initialize loads the
 * record that the item's DocumentIndex points to and picks a thumbnail, the full image, a cloud
 * icon or a sync-problem icon, depending on what is on the device. Setting AttachmentDataInfo
 * applies a pick: it writes a temporary file and updates the name, extension, mode and thumbnail.
 * The clear action unlinks everything, and these change paths call OnValueChanged so that HasValue
 * and IsCompleted are recomputed. Tapping the picker opens a viewer page when the file is local,
 * or syncs it from the server and reloads, with RefreshAttachmentData muting DocumentName change
 * events during that reload.
 */
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Pages;
using Ralrivel.MobilePro.UI.Pages.ChecklistPage;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFieldView;
using Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistPageView;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.Utilities;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AttachmentUtility = Ralrivel.MobilePro.Utilities.AttachmentUtility;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttachmentChecklistItemFieldViewV10 : ChecklistItemFieldViewV10
	{
		/// <summary>
		/// The stored attachment record, fetched by the item's DocumentIndex during loading and set
		/// to null by the clear action; HasValue and IsModified treat a non-null value as an
		/// existing attachment.
		/// </summary>
		public DynamicTableRecordV10 mdicAttachmentDynamicTableRecordV10 = null;

		public AttachmentChecklistItemFieldViewV10()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Loading reads mdicDynamicChecklistItemV10, so it runs after base.Initialize; the
		/// optional connection is passed through, and loading disposes only a connection it opened
		/// itself.
		/// </summary>
		public override void Initialize(ChecklistPageV10 pxamChecklistPageV10, ChecklistPageViewV10 pxamParentChecklistPageViewV10, DynamicTableRecordV10 pdicDynamicChecklistItemV10, MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
		{
			base.Initialize(pxamChecklistPageV10, pxamParentChecklistPageViewV10, pdicDynamicChecklistItemV10);

			LoadAttachmentDynamicTableRecordV10(psqlMobileProSqliteConnectionV10);

            // The three commands are created after the attachment state is loaded, so a bound
            // button acts on the current record or picked file.
            XxamAttachmentPickerImageOrButtonClickedCommand = new Command(OnXxamAttachmentPickerImageOrButton_Clicked);
            XxamMultiImageButtonCommand = new Command(OnXxamMultiImageButton_Clicked);
            XxamMultiAttachmentButtonCommand = new Command(OnXxamMultiAttachmentButton_Clicked);

            // Assigns ValueString to itself, which runs its setter again with the current value
            // once the attachment state is in place.
            ValueString = ValueString;
		}

		public override bool IsModified
		{
			get
			{
				// True when the shown name differs from the stored record's DocumentName, when a
				// picked file is still pending in a temporary file, or when the base reports a
				// change; e.g. a stored "report.pdf" still showing "report.pdf" with no temporary
				// file leaves the answer to the base.
				return (mdicAttachmentDynamicTableRecordV10 != null && this.DocumentName != null && !this.DocumentName.Equals(mdicAttachmentDynamicTableRecordV10["DocumentName"].ValueString)) ||
					    this.TemporaryAttachmentFilePath != null ||
					    base.IsModified;
			}
		}

		void OnAttachmentPicker_Focused(object sender, EventArgs e)
		{
			// Forwards focus to the shared entry-focus handler, passing null event arguments.
			OnXxamEntryField_Focused(sender, null);
		}

		/// <summary>
		/// The getter is computed, not stored: a stored record or a pending temporary file counts
		/// as a value; the setter only passes the value to the base, so "HasValue = HasValue"
		/// pushes the computed result into the base.
		/// </summary>
		public override bool HasValue
		{
			get
			{
				return mdicAttachmentDynamicTableRecordV10 != null || TemporaryAttachmentFilePath != null;
			}
			set
			{
				base.HasValue = value;
			}
		}

		/// <summary>
		/// Rebuilds the displayed state from the database; every bindable field is reset first so
		/// values from an earlier pick or record do not survive a reload.
		/// </summary>
		private void LoadAttachmentDynamicTableRecordV10(MobileProSqliteConnectionV10 psqlMobileProSqliteConnectionV10 = null)
		{
			MobileProSqliteConnectionV10 sqlLocalMobileProSqliteConnectionV10 = null;

			try
			{
				this.TemporaryAttachmentFilePath = null;
				this.DocumentName = null;
				this.AttachmentImageSource = null;
				this.DocumentNameExtension = null;
				this.AttachmentFileType = FileType.None;
				this.AttachmentMode = AttachmentUtility.AttachmentMode.None;

				// A null or zero DocumentIndex means no attachment is linked, so the reset state
				// stays and HasValue and IsCompleted are not recomputed here.
				if (this.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt != null && this.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt != 0)
				{
					int intDocumentIndex = (int)this.mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt;

					var xamAttachmentStoreV10 = MobileProVersionFactory.CreateVersionedObject<Ralrivel.MobilePro.Data.Application.Attachment.AttachmentStoreV10>();

					// A connection from the caller is reused; otherwise one is opened here and
					// released in the finally block.
					sqlLocalMobileProSqliteConnectionV10 = psqlMobileProSqliteConnectionV10 ?? MobileProApp.Instance.OpenSqliteConnection();

					mdicAttachmentDynamicTableRecordV10 = xamAttachmentStoreV10.Fetch(sqlLocalMobileProSqliteConnectionV10, "Attachment", intDocumentIndex);

					if (mdicAttachmentDynamicTableRecordV10 != null)
					{
						this.DocumentName = mdicAttachmentDynamicTableRecordV10["DocumentName"].ValueString;

						// A blank name gives FileType.None; otherwise the name's extension, e.g.
						// ".pdf" from "report.pdf", is judged by IsImageExtension to choose Image
						// or NonImage.
						if (string.IsNullOrWhiteSpace(this.DocumentName))
						{
							this.AttachmentFileType = FileType.None;
						}
						else if (AttachmentUtilities.IsImageExtension(Path.GetExtension(this.DocumentName)))
						{
							this.AttachmentFileType = FileType.Image;
						}
						else
						{
							this.AttachmentFileType = FileType.NonImage;
						}

						// The relative MobileProFilePath is turned into an absolute device path
						// only when it is non-blank; a blank path yields "" and so the cloud icon
						// below.
						string strAttachmentAbsoluteFilePath = !string.IsNullOrWhiteSpace(mdicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString) ?
															        MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(mdicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString) : "";

						if (string.IsNullOrWhiteSpace(strAttachmentAbsoluteFilePath))
						{
							// No file on MobilePro device at all.

							// Set it to cloud icon and leave it up to AttachmentFilePickerV10.OnImageOrButton_Tapped() to
							// handle sync popup.
							this.AttachmentImageSource = "ic_cloud_download_48pt.png";
						}
						else
						{
							// Ok, so at least it has file name. This means we might have something.
							this.DocumentNameExtension = Path.GetExtension(strAttachmentAbsoluteFilePath);

							// A known path does not mean the file is present, since it may not
							// have been synced down yet; a missing file gets the sync-problem
							// icon.
							if (File.Exists(strAttachmentAbsoluteFilePath))
							{
								// Yes file exists.
								if (AttachmentUtilities.IsImageExtension(strAttachmentAbsoluteFilePath))
								{
									// Uses the smaller thumbnail when one exists next to the file,
									// and falls back to loading the full image.
									if (File.Exists(AttachmentUtilities.GetThumbnailPath(strAttachmentAbsoluteFilePath)))
									{
										// Thumbnail exists.
										AttachmentImageSource = ImageSource.FromFile(AttachmentUtilities.GetThumbnailPath(strAttachmentAbsoluteFilePath));
									}
									else
									{
										// Use the full file as the image source
										AttachmentImageSource = ImageSource.FromFile(strAttachmentAbsoluteFilePath);
									}
								}
								else
								{
									// File is not an image file -- so no thumbnail
									this.AttachmentImageSource = null;
								}
							}
							else
							{
								// No file exists at all. => We shows the "sync with the server" logo.
								this.AttachmentImageSource = "ic_sync_problem_48pt.png";
							}
						}
					}

					// Pushes the computed HasValue into the base and marks the item completed
					// exactly when it has an attachment.
					this.HasValue = HasValue;
					this.IsCompleted = HasValue;
				}
			}
			finally
			{
				// A connection supplied by the caller stays owned by the caller; only the one
				// opened in this method is disposed.
				if (psqlMobileProSqliteConnectionV10 == null)
				{
					MobileProSqliteConnectionV10.Dispose(sqlLocalMobileProSqliteConnectionV10);
				}
			}
		}

		/// <summary>
		/// Path of the temporary file written from picked data; non-null means a pick that is not
		/// yet stored, and it takes precedence over the stored file when viewing.
		/// </summary>
		public static readonly BindableProperty TemporaryAttachmentFilePathProperty = BindableProperty.Create("TemporaryAttachmentFilePath",
		  typeof(string),
		  typeof(AttachmentChecklistItemFieldViewV10),
		  (object)default(string),
		  BindingMode.OneWay);

		public string TemporaryAttachmentFilePath
		{
			get { return (string)GetValue(TemporaryAttachmentFilePathProperty); }
			set
			{
				SetValue(TemporaryAttachmentFilePathProperty, value);
			}
		}

        /// <summary>
        /// Holds an ImageSource object or an icon file name, which Xamarin.Forms converts from a
        /// string implicitly; null shows no image, as for non-image files.
        /// </summary>
        public static readonly BindableProperty AttachmentImageSourceProperty = BindableProperty.Create("AttachmentImageSource",
		    typeof(ImageSource),
		    typeof(AttachmentChecklistItemFieldViewV10),
            (object)default(ImageSource),
			BindingMode.OneWay);

		public ImageSource AttachmentImageSource
		{
			get { return (ImageSource)GetValue(AttachmentImageSourceProperty); }
			set
			{
				SetValue(AttachmentImageSourceProperty, value);
			}
		}

        /// <summary>
        /// After the base handles the change, HasValue and IsCompleted are recomputed from the
        /// record and temporary file, as during loading.
        /// </summary>
        public override void OnValueChanged(ChecklistItemPropertyChangedEvent e)
		{
			base.OnValueChanged(e);

			this.HasValue = HasValue;
			this.IsCompleted = HasValue;
		}

		public static readonly BindableProperty DocumentNameProperty = BindableProperty.Create("DocumentName",
			typeof(string),
			typeof(AttachmentChecklistItemFieldViewV10),
			(object)default(string),
            BindingMode.OneWay,
			propertyChanged: OnDocumentName_PropertyChanged);

		public string DocumentName
		{
			get { return (string)GetValue(DocumentNameProperty); }
			set
			{
				SetValue(DocumentNameProperty, value);
			}
		}

		/// <summary>
		/// Treats a change to a non-null name as a value change so completion and score are
		/// recomputed; a change to null is ignored, and nothing fires while
		/// FieldValueChangeEventIsDisabled is set, as during RefreshAttachmentData.
		/// </summary>
		static void OnDocumentName_PropertyChanged(BindableObject pxamBindableObject,
		                                           object pobjOldValue,
		                                           object pobjNewValue)
		{
			var xamAttachmentChecklistItemFieldViewV10 = pxamBindableObject as AttachmentChecklistItemFieldViewV10;

			if (xamAttachmentChecklistItemFieldViewV10 != null &&
			    pobjOldValue != pobjNewValue &&
			    pobjNewValue != null &&
			    !xamAttachmentChecklistItemFieldViewV10.FieldValueChangeEventIsDisabled)
			{
				// This is to trigger calculation about IsCompleted, Score.
				xamAttachmentChecklistItemFieldViewV10.OnValueChanged(new ChecklistItemPropertyChangedEvent()
				{
					FieldType = EditableChecklistFieldType.Value,
					NewValue = string.Empty,
					OldValue = string.Empty
				});
			}
		}

        /// <summary>
        /// How the current attachment was obtained, copied from the picked data and reset to None
        /// on load and on a cancelled pick.
        /// </summary>
        public static readonly BindableProperty AttachmentModeProperty = BindableProperty.Create("AttachmentMode",
            typeof(AttachmentUtility.AttachmentMode),
            typeof(AttachmentChecklistItemFieldViewV10),
            null,
            BindingMode.OneWay);

		public AttachmentUtility.AttachmentMode AttachmentMode
        {
            get { return (AttachmentUtility.AttachmentMode)GetValue(AttachmentModeProperty); }
            set
            {
                SetValue(AttachmentModeProperty, value);
            }
        }

		/// <summary>
		/// Extension of the attachment, taken from the absolute path on load or from the picked
		/// file name, e.g. ".jpg" for "photo.jpg".
		/// </summary>
		public static readonly BindableProperty DocumentNameExtensionProperty = BindableProperty.Create("DocumentNameExtension",
			typeof(string),
			typeof(AttachmentChecklistItemFieldViewV10),
			(object)default(string),
            BindingMode.OneWay);

		public string DocumentNameExtension
		{
			get { return (string)GetValue(DocumentNameExtensionProperty); }
			set
			{
				SetValue(DocumentNameExtensionProperty, value);
			}
		}

        /// <summary>
        /// Receives the result of the attachment picker; its change callback applies the pick or
        /// the cancellation to the view.
        /// </summary>
        public static readonly BindableProperty AttachmentDataInfoProperty = BindableProperty.Create("AttachmentDataPickedInfo",
            typeof(AttachmentDataPickedInfo),
            typeof(AttachmentChecklistItemFieldViewV10),
            (object)default(AttachmentDataPickedInfo),
            BindingMode.OneWay,
            propertyChanged: OnAttachmentDataInfo_PropertyChanged);

        public AttachmentDataPickedInfo AttachmentDataInfo
        {
            get { return (AttachmentDataPickedInfo)GetValue(AttachmentDataInfoProperty); }
            set
            {
                SetValue(AttachmentDataInfoProperty, value);
            }
        }

        static void OnAttachmentDataInfo_PropertyChanged(BindableObject pxamBindableObject,
                                                         object pobjOldValue,
                                                         object pobjNewValue)
        {
			// This piece of logic will handle the following cases:
			// 1. When you don't pick any file, new value should get null. pobjNewValue == null
			// 2. When you pick the files. pobjNewValue != null.

			var xamAttachmentChecklistItemFieldViewV10 = pxamBindableObject as AttachmentChecklistItemFieldViewV10;

			// A null new value means the picker was cancelled: the image is cleared, completion is
			// recomputed, the mode goes back to None, and nothing else runs.
			if (xamAttachmentChecklistItemFieldViewV10 != null)
			{
                // Case: Cancel(In case of AttachmentMode.CaptureImage Scenario), close pop-up.
				if (pobjNewValue == null)
				{
                    xamAttachmentChecklistItemFieldViewV10.AttachmentImageSource = null;

                    // This is to trigger calculation about IsCompleted, Score.
                    xamAttachmentChecklistItemFieldViewV10.OnValueChanged(new ChecklistItemPropertyChangedEvent()
                    {
                        FieldType = EditableChecklistFieldType.Value,
                        NewValue = string.Empty,
                        OldValue = string.Empty
                    });
                    
                    xamAttachmentChecklistItemFieldViewV10.AttachmentMode = AttachmentUtility.AttachmentMode.None;

                    return;
				}

				// Case: new file has been picked.
                if (pobjNewValue is AttachmentDataPickedInfo)
                {
                    var xamAttachmentDataPickedInfo = ((AttachmentDataPickedInfo)pobjNewValue);
                    // Setting DocumentName fires its change callback, which already recomputes
                    // completion, before the temporary file exists.
                    xamAttachmentChecklistItemFieldViewV10.DocumentNameExtension = Path.GetExtension(xamAttachmentDataPickedInfo.mstrFileName);

                    xamAttachmentChecklistItemFieldViewV10.DocumentName = xamAttachmentDataPickedInfo.mstrFileName;

                    xamAttachmentChecklistItemFieldViewV10.AttachmentMode = xamAttachmentDataPickedInfo.menmAttachmentMode;

                    // Apply Image based on the type of the file.
                    if (AttachmentUtilities.IsImageExtension(Path.GetExtension(xamAttachmentDataPickedInfo.mstrFileName)))
                    {
                        // Image picks get a 120 by 120 thumbnail made from the picked bytes; the
                        // factory makes a fresh MemoryStream on each call because a consumed
                        // stream cannot be read again.
                        byte[] arrThumbnailFileData = AttachmentUtilities.ResizeImage(xamAttachmentDataPickedInfo.marrFileData, 120, 120, 1.0);
                        xamAttachmentChecklistItemFieldViewV10.AttachmentImageSource = ImageSource.FromStream(() => new MemoryStream(arrThumbnailFileData));
                    }

					// The temporary file is set before the final OnValueChanged so that recomputed
					// HasValue counts the new pick, unlike the earlier callback triggered by
					// DocumentName.
					xamAttachmentChecklistItemFieldViewV10.TemporaryAttachmentFilePath =
					  AttachmentUtilities.CreateTemporaryAttachmentFile(xamAttachmentDataPickedInfo.marrFileData, xamAttachmentDataPickedInfo.mstrFileName);
					

                    // This is to trigger calculation about IsCompleted, Score.
                    xamAttachmentChecklistItemFieldViewV10.OnValueChanged(new ChecklistItemPropertyChangedEvent()
                    {
                        FieldType = EditableChecklistFieldType.Value,
                        NewValue = string.Empty,
                        OldValue = string.Empty
                    });
                }
			}
		}

        /// <summary>
        /// Toggled twice by the clear action, so bindings see two changes while the value ends
        /// where it started.
        /// </summary>
        public static readonly BindableProperty ClearValueSwitchProperty = BindableProperty.Create("ClearValueSwitch",
          typeof(bool),
          typeof(AttachmentChecklistItemFieldViewV10),
          false,
          BindingMode.OneWay);

        public bool ClearValueSwitch
        {
            get { return (bool)GetValue(ClearValueSwitchProperty); }
            set { SetValue(ClearValueSwitchProperty, value); }
        }

        public static readonly BindableProperty AttachmentFileTypeProperty = BindableProperty.Create("AttachmentFileType",
          typeof(FileType),
          typeof(AttachmentChecklistItemFieldViewV10),
          FileType.None,
          BindingMode.OneWay);

        public FileType AttachmentFileType
        {
            get { return (FileType)GetValue(AttachmentFileTypeProperty); }
            set { SetValue(AttachmentFileTypeProperty, value); }
        }

        /// <summary>
        /// Unlinks the item from its attachment and drops the record, name, image and temporary
        /// file, then runs the base clear and recomputes; IsCompleted is forced to false last,
        /// whatever the recomputation gave.
        /// </summary>
        protected override void OnXxamClearResponseLabel_Tapped()
        {
            // The double toggle raises two change notifications on ClearValueSwitch and leaves its
            // value unchanged.
            ClearValueSwitch = !ClearValueSwitch;
            ClearValueSwitch = !ClearValueSwitch;

            mdicDynamicChecklistItemV10["DocumentIndex"].ValueInt = null;

            mdicAttachmentDynamicTableRecordV10 = null;
            // An empty string rather than null, because the DocumentName callback ignores null; ""
            // makes it report a value change unless the name was already "".
            DocumentName = "";
            AttachmentImageSource = null;
            TemporaryAttachmentFilePath = null;

            base.OnXxamClearResponseLabel_Tapped();

            // This is to trigger calculation about IsCompleted, Score.
            this.OnValueChanged(new ChecklistItemPropertyChangedEvent()
            {
                FieldType = EditableChecklistFieldType.Value,
                NewValue = string.Empty,
                OldValue = string.Empty
            });

            this.IsCompleted = false;
        }

		/// <summary>
		///  Commands.
		/// XxamAttachmentPickerImageOrButtonClickedCommand: It is fired whenever the "Img" or "button" on the upper part of AttachmentPicker is clicked.
		/// XxamMultiImageButtonCommand: It is fired whenever XxamChildrenImageButton(MultiImage select button) is clicked.
		/// XxamMultiAttachmentButtonCommand: It is fired whenever XxamChildrenAttachmentButton(MultiAttachment select button) is clicked.
		/// </summary>
		public System.Windows.Input.ICommand XxamAttachmentPickerImageOrButtonClickedCommand { get; set; }
        public System.Windows.Input.ICommand XxamMultiImageButtonCommand { get; set; }
        public System.Windows.Input.ICommand XxamMultiAttachmentButtonCommand { get; set; }

        /// <summary>
        /// Reloads with a connection of its own while DocumentName change events are muted, so the
        /// reload is not reported as an edit.
        /// </summary>
        public void RefreshAttachmentData()
        {
            FieldValueChangeEventIsDisabled = true;

            LoadAttachmentDynamicTableRecordV10();

            FieldValueChangeEventIsDisabled = false;
        }

        /// <summary>
        /// Does nothing when there is neither a stored record nor a pending pick; otherwise the
        /// pending temporary file is preferred over the stored file's absolute path.
        /// </summary>
        public async void OnXxamAttachmentPickerImageOrButton_Clicked()
        {
            // There is either a temporary file or attachment document
            if (mdicAttachmentDynamicTableRecordV10 != null || this.TemporaryAttachmentFilePath != null)
            {
                // Resolves to the temporary path, else the absolute path of the stored
                // MobileProFilePath, else "" when neither is set.
                string strFileAbsolutePath = !string.IsNullOrWhiteSpace(this.TemporaryAttachmentFilePath) ?
                                              this.TemporaryAttachmentFilePath :
                                              !string.IsNullOrWhiteSpace(mdicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString) ?
                                              MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(mdicAttachmentDynamicTableRecordV10["MobileProFilePath"].ValueString) : "";

                // File exists, ready to go view.
                if (!string.IsNullOrWhiteSpace(strFileAbsolutePath) && File.Exists(strFileAbsolutePath))
                {
                    // The viewer page is named by its type name and receives the file path as its
                    // ID and the document name as its title.
                    var xamCenterPageConfigV10 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
                    xamCenterPageConfigV10.Type = CenterPageType.NAVSTACKPAGE;
                    xamCenterPageConfigV10.Document = "Ralrivel.MobilePro.UI.Pages.AttachmentViewerPage.AttachmentViewerPageV10";
                    xamCenterPageConfigV10.ID = strFileAbsolutePath;
                    xamCenterPageConfigV10.Title = this.DocumentName;

                    // Navigation happens through MessagingCenter, so whatever subscribes to this
                    // message loads the page.
                    MessagingCenter.Send<object, CenterPageConfigV10>(this,
                                                                        "MAINDETAILPAGEV1_MESSAGE__LOADPAGE",
                                                                        xamCenterPageConfigV10);
                }
                else
                {
                    // Case where the attachment record exists but its file is not on the device, so sync down from the server.
                    // Case where FilePath exist, but file itself is corrupt.
                    if (string.IsNullOrWhiteSpace(this.TemporaryAttachmentFilePath) && mdicAttachmentDynamicTableRecordV10 != null)
                    {

                        try
                        {
                            // The index comes from the attachment record, and a null value makes
                            // this cast throw, which the catch below reports.
                            int intDocumentIndex = (int)mdicAttachmentDynamicTableRecordV10["DocumentIndex"].ValueInt;

                            // The busy indicator is dequeued in the finally block, so it is
                            // released even when the sync fails.
                            await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Syncing attachment");

                            AttachmentUtilities.SyncAttachmentFromServer(intDocumentIndex);

                            // Reloads after the sync so the record, icon and file type reflect the
                            // downloaded file.
                            this.RefreshAttachmentData();

                        }
                        catch (Exception ex)
                        {
                            // Sync failures are shown as a dialog instead of escaping the async
                            // void handler.
                            ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                                                           "Error occurred syncing attachment'.",
                                                           ex,
                                                           StatusMessageType.Generic);
                        }
                        finally
                        {
                            // Pairs with EnqueuePageIsBusy above so the page's busy state does not
                            // stay set.
                            await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
                        }
                    }
                }

                return;
            }
        }

        /// <summary>
        /// Opens the checklist page's multi-select UI limited to images; being async void, it gives
        /// callers nothing to await, so failures are caught and shown here.
        /// </summary>
        public async void OnXxamMultiImageButton_Clicked()
        {
            try
            {
                await this.mxamChecklistPageV10.DisplayMultiAttachmentSelectUI(this, FileType.Image);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                                           "Failed to select images.",
                                           ex,
                                           StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Same as the image handler, but the multi-select UI is limited to non-image files.
        /// </summary>
        public async void OnXxamMultiAttachmentButton_Clicked()
        {
            try
            {
                await this.mxamChecklistPageV10.DisplayMultiAttachmentSelectUI(this, FileType.NonImage);
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error,
                                           "Failed to select files.",
                                           ex,
                                           StatusMessageType.Generic);
            }
        }
    }
}
