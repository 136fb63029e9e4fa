/*
 * Lets a user attach one file to a checklist item from the device file picker, the camera or the
 * photo gallery, or hands the request to bound commands when multi-select is on. Each picker
 * handler reads the chosen bytes, resizes image bytes, checks them against a size limit through a
 * SQLite connection, then publishes the result through AttachmentDataInfo and AttachmentFileType.
 * It then copies DocumentName into the name entry and extension label. AttachmentFileType decides
 * which of the thumbnail layout, document button and upload grid are visible, and
 * AttachmentImageSource and ClearValueSwitch adjust the same elements from outside. The
 * mblnOnChangeEventsDisabled flag and the TextChanged unhook and rehook stop DocumentName and the
 * entry text from rewriting each other.
 */
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.Utilities;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AttachmentUtility = Ralrivel.MobilePro.Utilities.AttachmentUtility;

namespace Ralrivel.MobilePro.UI.Toolkit.Checklist.ChecklistItemFields.AttachmentChecklistItemFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentFilePickerV10 : ContentView
    {
        /// <summary>
        /// Two-way file type whose change callback runs SetAttachmentFileType, so either the picker
        /// handlers or a bound model can switch the layout; the default None hides everything.
        /// </summary>
        public static readonly BindableProperty AttachmentFileTypeProperty = BindableProperty.Create(nameof(AttachmentFileType), typeof(FileType), typeof(AttachmentFilePickerV10), defaultValue: FileType.None, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnAttachmentFileTypeProperty_Changed);
        /// <summary>
        /// Two-way holder for the bytes, file name and attachment mode of the last single pick; it
        /// has no change callback, so setting it only pushes data out through the binding.
        /// </summary>
        public static readonly BindableProperty AttachmentDataInfoProperty = BindableProperty.Create(nameof(AttachmentDataInfo), typeof(AttachmentDataPickedInfo), typeof(AttachmentFilePickerV10), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);
        /// <summary>
        /// Full file name including its extension; a change is split into entry text and extension
        /// label unless mblnOnChangeEventsDisabled is set at that moment.
        /// </summary>
        public static readonly BindableProperty DocumentNameProperty = BindableProperty.Create(nameof(DocumentName), typeof(string), typeof(AttachmentFilePickerV10), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnDocumentNameProperty_Changed);
        /// <summary>
        /// Read at click time by the file and gallery handlers to choose between picking one item
        /// here and executing a bound multi-select command instead.
        /// </summary>
        public static readonly BindableProperty MultiFileSelectEnabledProperty = BindableProperty.Create(nameof(MultiFileSelectEnabled), typeof(bool), typeof(AttachmentFilePickerV10), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: null);
        /// <summary>
        /// The command properties here and on the next two lines are one-way from the binding; each
        /// is run only when non-null and CanExecute(null) is true, always with a null parameter.
        /// </summary>
        public static readonly BindableProperty MultiImageButtonSelectedCommandProperty = BindableProperty.Create(nameof(MultiImageButtonSelectedCommand), typeof(System.Windows.Input.ICommand), typeof(AttachmentFilePickerV10), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty MultiAttachmentButtonSelectedCommandProperty = BindableProperty.Create(nameof(MultiAttachmentButtonSelectedCommand), typeof(System.Windows.Input.ICommand), typeof(AttachmentFilePickerV10), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty ImageOrButtonClickedCommandProperty = BindableProperty.Create(nameof(ImageOrButtonClickedCommand), typeof(System.Windows.Input.ICommand), typeof(AttachmentFilePickerV10), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty AttachmentImageSourceProperty = BindableProperty.Create(nameof(AttachmentImageSource), typeof(ImageSource), typeof(AttachmentFilePickerV10), defaultValue: null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnAttachmentImageSourceProperty_Changed);
        /// <summary>
        /// Works as a trigger: the callback ignores the value, and a bindable property raises its
        /// callback only when the value differs, so a caller must flip the value each time it wants
        /// the display cleared.
        /// </summary>
        public static readonly BindableProperty ClearValueSwitchProperty = BindableProperty.Create(nameof(ClearValueSwitch), typeof(Boolean), typeof(AttachmentFilePickerV10), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnClearValueSwitchProperty_Changed);

        /// <summary>
        /// While true, OnDocumentNameProperty_Changed leaves the entry and label alone; it is set
        /// during the TextChanged write-back and while a picker handler publishes data, and reset
        /// in each handler's finally block.
        /// </summary>
        private bool mblnOnChangeEventsDisabled;

        public AttachmentFilePickerV10()
		{
			// InitializeComponent creates the named XAML elements that every callback and handler
			// below dereferences, so none of them can work before it runs.
			InitializeComponent();
        }

        private static void OnAttachmentFileTypeProperty_Changed(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
        {
            // The as-cast gives null for any other bindable type, and the is-check guards the
            // unboxing, so a mismatched sender or value is ignored.
            AttachmentFilePickerV10 attachmentPicker = pxamBindableObject as AttachmentFilePickerV10;
            
            //Check if the attachment file type is being changed
            if (attachmentPicker != null && pobjNewValue is FileType)
            {
                var attachmentType = (FileType)pobjNewValue;
                attachmentPicker.SetAttachmentFileType(attachmentType);
            }
        }


        /// <summary>
        /// Maps each file type to one visibility set: Image shows the thumbnail layout, NonImage
        /// shows the document button, both show the upload grid, and any other value, None
        /// included, hides all three.
        /// </summary>
        private void SetAttachmentFileType(FileType penmFileType)
        {
            //Check if we are setting this to image file type
            if (penmFileType == FileType.Image)
            {
                //Set the image into thumbnail visible mode
                xxamUploadThumbnailDocumentButton.IsVisible = false;
                XxamAttachmentThumbnailStackLayout.IsVisible = true;
                xxamFileUploadGrid.IsVisible = true;
            }
            //Check if we are setting this to non image file type
            else if (penmFileType == FileType.NonImage)
            {
                XxamAttachmentThumbnailStackLayout.IsVisible = false;
                xxamUploadThumbnailDocumentButton.IsVisible = true;
                xxamFileUploadGrid.IsVisible = true;
            }
            //else we are updating to no file picked
            else
            {
                // Reached for None, which OnClearValueSwitchProperty_Changed and the default value
                // both produce.
                xxamUploadThumbnailDocumentButton.IsVisible = false;
                XxamAttachmentThumbnailStackLayout.IsVisible = false;
                xxamFileUploadGrid.IsVisible = false;
            }
        }

        //Define the event delegate to transfer events to the binded view
        public event EventHandler<EventArgs> AttachmentFilePickerFocused;



        /// <summary>
        /// Setting the value it already holds does not rerun the visibility callback, which is why
        /// the clear callback also hides the elements directly.
        /// </summary>
        public FileType AttachmentFileType
        {
            get
            {
                return (FileType)GetValue(AttachmentFileTypeProperty);
            }
            set
            {
                SetValue(AttachmentFileTypeProperty, value);
            }
        }

        public AttachmentDataPickedInfo AttachmentDataInfo
        {
            get
            {
                return (AttachmentDataPickedInfo)GetValue(AttachmentDataInfoProperty);
            }
            set
            {
                SetValue(AttachmentDataInfoProperty, value);
            }
        }

        public string DocumentName
        {
            get
            {
                return (string)GetValue(DocumentNameProperty);
            }
            set
            {
                SetValue(DocumentNameProperty, value);
            }
        }

        /// <summary>
        /// The getter unboxes to bool, so the bound value must be a real bool by the time a click
        /// reads it.
        /// </summary>
        public bool MultiFileSelectEnabled
        {
            get
            {
                return (bool) GetValue(MultiFileSelectEnabledProperty);
            }
            set
            {
                SetValue(MultiFileSelectEnabledProperty, value);
            }
        }

        public System.Windows.Input.ICommand MultiImageButtonSelectedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(MultiImageButtonSelectedCommandProperty); }
            set { SetValue(MultiImageButtonSelectedCommandProperty, value); }
        }

        public System.Windows.Input.ICommand MultiAttachmentButtonSelectedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(MultiAttachmentButtonSelectedCommandProperty); }
            set { SetValue(MultiAttachmentButtonSelectedCommandProperty, value); }
        }

        public System.Windows.Input.ICommand ImageOrButtonClickedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ImageOrButtonClickedCommandProperty); }
            set { SetValue(ImageOrButtonClickedCommandProperty, value); }
        }

        /// <summary>
        /// Example: newValue "report.pdf" puts ".pdf" in the label and "report" in the entry.
        /// Removing the TextChanged handler before writing Text keeps
        /// OnXxamDocumentNameEntry_TextChanged from writing DocumentName straight back. Removing
        /// and then adding leaves exactly one subscription, even on the first call, because
        /// removing a handler that is not attached does nothing.
        /// </summary>
        private static void OnDocumentNameProperty_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            AttachmentFilePickerV10 attachmentPicker = bindable as AttachmentFilePickerV10;

            //Check if change events are enabled
            if(attachmentPicker != null && !attachmentPicker.mblnOnChangeEventsDisabled)
            { 
                //Unhook the on change event for document name
                attachmentPicker.xxamFileUploadEntry.TextChanged -= attachmentPicker.OnXxamDocumentNameEntry_TextChanged;
                
                //Set the data for the upload document
                attachmentPicker.xxamFileUploadExtensionLabel.Text = Path.GetExtension((string)newValue);
                // Both Path helpers return null for a null name, so clearing DocumentName empties
                // the entry and the label.
                attachmentPicker.xxamFileUploadEntry.Text = Path.GetFileNameWithoutExtension((string)newValue);
                
                //Hook up the on change event for document name
                attachmentPicker.xxamFileUploadEntry.TextChanged += attachmentPicker.OnXxamDocumentNameEntry_TextChanged;

            }
        }

        public ImageSource AttachmentImageSource
        {
            get
            {
                return (ImageSource)GetValue(AttachmentImageSourceProperty);
            }
            set
            {
                SetValue(AttachmentImageSourceProperty, value);
            }
        }

        private static void OnAttachmentImageSourceProperty_Changed(BindableObject pxamBindableObject, object pobjOldValue, object pobjNewValue)
        {
            AttachmentFilePickerV10 attachmentPicker = pxamBindableObject as AttachmentFilePickerV10;

            // Compares by reference with the button's current source, so passing the same
            // ImageSource instance again does nothing.
            if (attachmentPicker != null && attachmentPicker.xxamAttachmentThumbnailImageButton.Source != pobjNewValue)
            {
                attachmentPicker.xxamAttachmentThumbnailImageButton.Source = (ImageSource)pobjNewValue;

                //If an image source is applied and the attachment is not an image, show the thumbnail
                if(pobjNewValue != null && attachmentPicker.AttachmentFileType == FileType.NonImage)
                {
                    // A non-image attachment that receives a preview image shows it in the
                    // thumbnail layout instead of the generic document button; upload grid
                    // visibility stays as SetAttachmentFileType left it.
                    attachmentPicker.xxamUploadThumbnailDocumentButton.IsVisible = false;
                    attachmentPicker.XxamAttachmentThumbnailStackLayout.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the full name from the edited base name and the unchanged extension: typing
        /// "invoice" with ".pdf" in the label sets DocumentName to "invoice.pdf". Raising the flag
        /// around the write stops the property callback from rewriting the entry mid-typing and
        /// firing this handler again.
        /// </summary>
        private void OnXxamDocumentNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Write the document name
            mblnOnChangeEventsDisabled = true;
            DocumentName = xxamFileUploadEntry.Text + xxamFileUploadExtensionLabel.Text;
            mblnOnChangeEventsDisabled = false;
        }

        /// <summary>
        /// Single-pick path: open the system file picker, wrap the result, check the size, publish
        /// the data and type, then fill the name fields. The multi-select path only runs a bound
        /// command. Either way the work sits between StartUIEvent and EndUIEvent.
        /// </summary>
        private async void OnXxamFileUploadButton_Clicked(object sender, EventArgs e)
        {
            //Start the UI event
            if (MobileProApp.Instance.StartUIEvent())
            {
                // Both locals sit outside the try so the catch and finally blocks can reach the
                // connection; it stays null when a failure or cancel comes before it is opened.
                FileResult xfrFileResult = null;
                MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
                // A null picker result skips everything and leaves the current attachment
                // untouched. The FileData stream factory blocks on OpenReadAsync through Task.Run
                // so it can return a Stream synchronously. Non-image names are kept as picked, but
                // a name with no extension gets ".unknown" appended, so "notes" becomes
                // "notes.unknown".
                try
                {
                    //Check if multi file select is enabled
                    if (MultiFileSelectEnabled)
                    {
                        //Fire the multiselect command
                        if(MultiAttachmentButtonSelectedCommand != null && MultiAttachmentButtonSelectedCommand.CanExecute(null))
                        {
                            // The multi-select path never touches AttachmentDataInfo,
                            // AttachmentFileType or the name fields; the bound command owns that
                            // work.
                            MultiAttachmentButtonSelectedCommand.Execute(null);
                        }
                    }
                    else
                    {
                        //Create the picker file data
                        FileData xamFilePickerFileData = null;

                        //Launch the file picker
                        xfrFileResult = await FilePicker.PickAsync();

                        //Check if we got a file result
                        if (xfrFileResult != null)
                        {
                            //Wrap the file result
                            xamFilePickerFileData = new FileData(xfrFileResult.FullPath, xfrFileResult.FileName, () => Task.Run(async () => await xfrFileResult.OpenReadAsync()).Result, null);
                        }

                        //Check if we have a file
                        if (xamFilePickerFileData != null)
                        {
                            //Read the file data from the uri
                            var marrFileData = xamFilePickerFileData.DataArray;

                            //Get the attachment size limit
                            sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                            //Disable on change events
                            mblnOnChangeEventsDisabled = true;

                            //Check if this is an image extension
                            if (AttachmentUtilities.IsImageExtension(xamFilePickerFileData.FileName))
                            {
                                //Resize the image
                                marrFileData = AttachmentUtilities.ResizeImageWithAppSetting(marrFileData, Path.GetExtension(xamFilePickerFileData.FileName), false, sqlMobileProSqliteConnectionV10);

                                //Validate the image file and size
                                AttachmentUtilities.ValidateAttachmentFileSize(sqlMobileProSqliteConnectionV10, marrFileData);

                                // In the image branch, resizing runs before validation so the size
                                // limit applies to the resized bytes. The ".jpg" test ignores
                                // case: "scan.PNG" becomes "scan.jpg", "scan.jpeg" becomes
                                // "scan.jpg", and "scan.JPG" is kept.
                                string strJpegFileName;
                                //Check if path is already jpg format
                                if (!Path.GetExtension(xamFilePickerFileData.FileName).Equals(".jpg", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // ChangeExtension replaces only the last extension, so
                                    // "a.b.png" becomes "a.b.jpg".
                                    strJpegFileName = Path.ChangeExtension(xamFilePickerFileData.FileName, ".jpg");

                                }
                                else
                                {
                                    // The picked name is kept as is, including its extension
                                    // casing such as ".JPG".
                                    strJpegFileName = xamFilePickerFileData.FileName;
                                }

                                //Create the file picked object
                                AttachmentDataInfo = new AttachmentDataPickedInfo()
                                {
                                    marrFileData = marrFileData,
                                    mstrFileName = strJpegFileName,
                                    menmAttachmentMode = AttachmentUtility.AttachmentMode.FilePicker
                                };

                                //Set as image attachment file type
                                AttachmentFileType = FileType.Image;
                            }
                            else
                            {
                                //Validate the file size
                                AttachmentUtilities.ValidateAttachmentFileSize(sqlMobileProSqliteConnectionV10, marrFileData);

                                //Create the file picked object
                                AttachmentDataInfo = new AttachmentDataPickedInfo()
                                {
                                    marrFileData = marrFileData,
                                    mstrFileName = !string.IsNullOrEmpty(Path.GetExtension(xamFilePickerFileData.FileName)) ? xamFilePickerFileData.FileName : xamFilePickerFileData.FileName + ".unknown",
                                    menmAttachmentMode = AttachmentUtility.AttachmentMode.FilePicker
                                };

                                //Set as files attachment file type
                                AttachmentFileType = FileType.NonImage;
                            }

                            //Close the connection
                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);
                            
                            //Set the data for the upload document - Must be done else need to run events twice to update the text 
                            xxamFileUploadExtensionLabel.Text = Path.GetExtension(DocumentName);
                            // The label is written before the entry, so that if the entry's
                            // TextChanged handler is attached, the DocumentName it rebuilds joins
                            // the new base name with the new extension rather than the old one.
                            xxamFileUploadEntry.Text = Path.GetFileNameWithoutExtension(DocumentName);

                            // Cleared here for the success path; the finally block clears it again
                            // for a cancel or an exception.
                            mblnOnChangeEventsDisabled = false;
                        }
                    }
                }
                catch (Exception xamException)
                {
                    //Close the connection
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    //log error
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while picking file.", xamException);
                }
                finally
                {
                    // The finally block runs after a success, a cancel or an exception, so
                    // EndUIEvent always pairs with a StartUIEvent that returned true; the dispose
                    // helper is reached with null when no connection was opened.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    //Enable change events
                    mblnOnChangeEventsDisabled = false;

                    //End the UI event
                    MobileProApp.Instance.EndUIEvent();
                }
            }

            // This sits outside the StartUIEvent check, so the focused event fires even when the
            // UI event was refused, and only after the picker await finishes.
            AttachmentFilePickerFocused?.Invoke(this, e);
        }

        /// <summary>
        /// Camera path: request permission, get a stream from the IPicturePicker dependency, copy
        /// it to memory, resize with a ".jpeg" hint, validate the size, then publish under the
        /// fixed name "NewPicture.jpg" in Camera mode. The connection is opened only after resizing
        /// because this resize overload takes no connection.
        /// </summary>
        private async void OnXxamCameraButton_Clicked(object sender, EventArgs e)
        {
            //Start the UI event
            if (MobileProApp.Instance.StartUIEvent())
            {
                // Declared outside the try so the catch and finally blocks can dispose it; it
                // stays null if the permission request or the capture fails first.
                MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
                // A null stream skips the whole block, leaving the current attachment and the flag
                // unchanged.
                try
                {
                    //Check and request camera permission
                    await AttachmentUtilities.CheckAndRequestCameraPermissionAsync();

                    //Await taking the camera photo
                    Stream xamCameraStream = await Xamarin.Forms.DependencyService.Get<Dependencies.IPicturePicker>().GetCameraImageStreamAsync();

                    //Check if we got the camera stream
                    if (xamCameraStream != null)
                    {
                        //Disable on change events
                        mblnOnChangeEventsDisabled = true;

                        //Get the data as array from the stream
                        MemoryStream xamMemoryStream = new MemoryStream();
                        // CopyTo reads from the stream's current position to its end into the
                        // memory stream.
                        xamCameraStream.CopyTo(xamMemoryStream);
                        // ToArray returns a new array holding the whole written length,
                        // independent of the memory stream's position.
                        var arrData = xamMemoryStream.ToArray();

                        //Resize the image
                        arrData = AttachmentUtilities.ResizeImageWithAppSetting(arrData, ".jpeg");

                        //Get the attachment size limit
                        sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                        //Validate the image file and size
                        AttachmentUtilities.ValidateAttachmentFileSize(sqlMobileProSqliteConnectionV10, arrData);

                        //Close the connection
                        MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                        //Create the file picked object
                        AttachmentDataInfo = new AttachmentDataPickedInfo()
                        {
                            marrFileData = arrData,
                            mstrFileName = "NewPicture.jpg",
                            menmAttachmentMode = AttachmentUtility.AttachmentMode.Camera
                        };

                        //Set the camera as image attachment file type
                        AttachmentFileType = FileType.Image;

                        // Same order as the file picker: the extension label first, so a
                        // TextChanged rebuild of DocumentName uses the new extension.
                        xxamFileUploadExtensionLabel.Text = Path.GetExtension(DocumentName);
                        xxamFileUploadEntry.Text = Path.GetFileNameWithoutExtension(DocumentName);

                        // Cleared here on success; the finally block covers the paths where an
                        // exception skipped this line.
                        mblnOnChangeEventsDisabled = false;
                    }
                }
                catch (Exception e1)
                {
                    //Close the connection
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    //log error
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while picking picture.", e1);
                }
                finally
                {
                    // Runs on every path out of the try, with null when the size check was never
                    // reached.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    //Enable change events
                    mblnOnChangeEventsDisabled = false;

                    //End the UI event
                    MobileProApp.Instance.EndUIEvent();
                }
            }

            // Raised whether or not StartUIEvent allowed the capture, and after any camera await
            // completes.
            AttachmentFilePickerFocused?.Invoke(this, e);
        }

        /// <summary>
        /// Gallery path: it mirrors the camera path with GetPhotoGalleryImageStreamAsync and
        /// PhotoGallery mode, but it honours MultiFileSelectEnabled like the file picker.
        /// </summary>
        private async void OnXxamPhotoGalleryUploadButton_Clicked(object sender, EventArgs e)
        {
            //Start the UI event
            if (MobileProApp.Instance.StartUIEvent())
            {
                // Stays null unless a stream arrives and is resized, so the dispose calls below
                // may see null.
                MobileProSqliteConnectionV10 sqlMobileProSqliteConnectionV10 = null;
                try
                {
                    // Permission is requested before the multi-select check, so the bound
                    // multi-image command also runs only after this await completes.
                    await AttachmentUtilities.CheckAndRequestPhotoPermissionAsync();

                    //check if we are selecting multiple images
                    if (MultiFileSelectEnabled)
                    {
                        //Fire the multiselect command
                        if (MultiImageButtonSelectedCommand != null && MultiImageButtonSelectedCommand.CanExecute(null))
                        {
                            // As with files, the multi-select path publishes nothing here; the
                            // bound command handles selection.
                            MultiImageButtonSelectedCommand.Execute(null);
                        }
                    }
                    else
                    {
                        //Disable on change events
                        mblnOnChangeEventsDisabled = true;

                        //Await picking the gallery photo
                        Stream xamImageStream = await Xamarin.Forms.DependencyService.Get<Dependencies.IPicturePicker>().GetPhotoGalleryImageStreamAsync();

                        //Check if we got the image stream
                        if (xamImageStream != null)
                        {
                            //Get the data as array from the stream
                            MemoryStream xamMemoryStream = new MemoryStream();
                            // Copies from the stream's current position; the bytes are then
                            // resized with a ".jpeg" hint before size validation.
                            xamImageStream.CopyTo(xamMemoryStream);
                            // A new array holding everything copied, which becomes the attachment
                            // payload after resizing.
                            var arrData = xamMemoryStream.ToArray();

                            //Resize the image
                            arrData = AttachmentUtilities.ResizeImageWithAppSetting(arrData, ".jpeg");

                            //Get the attachment size limit
                            sqlMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();

                            //Validate the image file and size
                            AttachmentUtilities.ValidateAttachmentFileSize(sqlMobileProSqliteConnectionV10, arrData);

                            //Close the connection
                            MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                            //Create the file picked object
                            AttachmentDataInfo = new AttachmentDataPickedInfo()
                            {
                                marrFileData = arrData,
                                mstrFileName = "NewPicture.jpg",
                                menmAttachmentMode = AttachmentUtility.AttachmentMode.PhotoGallery
                            };

                            //Set the gallery photo as image attachment file type
                            AttachmentFileType = FileType.Image;

                            // The flag was raised before the await on the picker, so DocumentName
                            // changes during publishing do not touch the entry; the fields are
                            // filled here, label first.
                            xxamFileUploadExtensionLabel.Text = Path.GetExtension(DocumentName);
                            xxamFileUploadEntry.Text = Path.GetFileNameWithoutExtension(DocumentName);

                            // Cleared on success; a null stream leaves the flag raised until the
                            // finally block resets it.
                            mblnOnChangeEventsDisabled = false;
                        }
                    }
                }
                catch (Exception e1)
                {
                    //Close the connection
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    //log error
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while picking picture.", e1);
                }
                finally
                {
                    // Reached after success, a null stream, a multi-select run or an exception, so
                    // EndUIEvent below stays paired with StartUIEvent.
                    MobileProSqliteConnectionV10.Dispose(sqlMobileProSqliteConnectionV10);

                    //Enable change events
                    mblnOnChangeEventsDisabled = false;

                    //End the UI event
                    MobileProApp.Instance.EndUIEvent();
                }
            }

            // Fires after any gallery or permission await, even when StartUIEvent refused the
            // event.
            AttachmentFilePickerFocused?.Invoke(this, e);
        }

        /// <summary>
        /// The getter unboxes to bool; only a change of value matters, not whether it is true or
        /// false.
        /// </summary>
        public bool ClearValueSwitch
        {
            get
            {
                return (bool)GetValue(ClearValueSwitchProperty);
            }
            set
            {
                SetValue(ClearValueSwitchProperty, value);
            }
        }

        /// <summary>
        /// Hides the three elements directly because, when AttachmentFileType is already None,
        /// setting None again would not rerun SetAttachmentFileType. Only visibility and the file
        /// type are reset; AttachmentDataInfo and DocumentName keep their values.
        /// </summary>
        private static void OnClearValueSwitchProperty_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            AttachmentFilePickerV10 attachmentPicker = bindable as AttachmentFilePickerV10;

            if(attachmentPicker != null)
            {
                //Hide all attachment elements
                attachmentPicker.xxamUploadThumbnailDocumentButton.IsVisible = false;
                attachmentPicker.XxamAttachmentThumbnailStackLayout.IsVisible = false;
                attachmentPicker.xxamFileUploadGrid.IsVisible = false;

                attachmentPicker.AttachmentFileType = FileType.None;
            }
        }

        /// <summary>
        /// Forwards a tap on the thumbnail image or the document button to the bound command with a
        /// null parameter, and does nothing when no command is bound or it cannot run.
        /// </summary>
        private void OnXxamImageOrButton_Clicked(object sender, EventArgs e)
        {
            if (ImageOrButtonClickedCommand != null && ImageOrButtonClickedCommand.CanExecute(null))
            {
                ImageOrButtonClickedCommand.Execute(null);
            }
        }

        /// <summary>
        /// Focusing the name entry raises the same event as the picker handlers, with the
        /// FocusEventArgs passed through as its arguments.
        /// </summary>
        private void OnXxamFileUploadEntry_Focused(object sender, FocusEventArgs e)
        {
            AttachmentFilePickerFocused?.Invoke(this, e);
        }
    }
}
