/*
 * Shows a table field as an image, chosen by the prefix of the value assigned to
 * DisplayValueString: an attachment on the device, a named bundled resource (or a hidden image),
 * or a remote image loaded by URI. For an attachment, the resolved path is stored only when the
 * file exists. A tap then syncs a missing attachment from the server when the parent row has a
 * "DocumentIndex" field, or sends a load-page message when the field has an OnClick setting. After
 * sending that message the tap leaves the UI event lock held, and the page-loaded subscription
 * registered in the constructor releases it. mblnLoadingPage is the state these two paths share.
 */
using System;
using System.IO;

using Ralrivel.MobilePro.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralrivel.MobilePro.UI.Pages;
using System.Runtime.ExceptionServices;
using Xamarin.Forms.Internals;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFields.ImageTableFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageTableFieldViewV10 : Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableFieldView.TableFieldViewV10
    {
        /// <summary>
        /// Prefixes are matched case-insensitively at the start of the value. The text after the
        /// prefix is the attachment file name, the resource image name, or the URI.
        /// </summary>
        private const string    cstrAttachmentDefaultValuePrefix    =   "Attachment/";
        private const string    cstrResourcesDefaultValuePrefix     =   "Resources/";
        private const string    cstrWebImageDefaultValuePrefix      =   "HTTP/";

        /// <summary>
        /// Resource name that hides the image instead of loading one. Unlike the prefixes, it is
        /// compared exactly and case-sensitively.
        /// </summary>
        private const string    cstrHideImageTableFieldImageName                =   "HIDDENIMAGE";

        /// <summary>
        /// Absolute path of a locally present attachment. It is null when the attachment name is
        /// empty or the file is missing, and the tap handler reads that as a cue to sync. Only the
        /// attachment branch assigns it, so other prefixes leave the previous value in place.
        /// </summary>
        private string                          mstrImageFilePath;
        /// <summary>
        /// True from a tap that requested a new page until that instance handles the page-loaded
        /// message. While it is true, the UI event lock stays held.
        /// </summary>
        private bool                            mblnLoadingPage;

        /// <summary>
        /// Subscribing here means every instance listens for page-loaded messages from the moment
        /// it is built.
        /// </summary>
        public ImageTableFieldViewV10 ()
        {
            // Build the user interface defined in the XAML
            InitializeComponent();

            // Register any pertinent message center subscriptions
            RegisterMessageCenterSubscriptions();
        }

        /// <summary>
        /// The getter returns the resolved path, not the raw value. For example, after setting
        /// "Attachment/a.jpg", it returns the helper's absolute path for a.jpg, or null if that
        /// file is absent.
        /// </summary>
        protected override string DisplayValueString
        {
            get
            {
                return mstrImageFilePath;
            }

            // Visibility is turned on first so that a view previously hidden by HIDDENIMAGE shows
            // again. A value with none of the three prefixes changes nothing except that
            // visibility.
            set
            {
                // Set the ImageSource property
                this.xxamImageTableFieldViewImage.IsVisible     =   true;
                // Because the match ignores case, "attachment/x.pdf" also takes this branch and
                // yields "x.pdf" as the file name.
                if   (value.StartsWith(value: cstrAttachmentDefaultValuePrefix, comparisonType: StringComparison.CurrentCultureIgnoreCase))
                {
                    // In this instance the image is an attachment stored on the device
                    string  strImageFilePath    =   value.Substring(cstrAttachmentDefaultValuePrefix.Length);

                    // A bare "Attachment/" shows the download icon and clears the path, so a tap
                    // takes the sync route.
                    if   (string.IsNullOrEmpty(value: strImageFilePath))
                    {
                        this.xxamImageTableFieldViewImage.Source   =   "ic_cloud_download_48pt.png";
                        this.mstrImageFilePath                      =   null;
                    }
                    else 
                    {
                        // The relative name is turned into an absolute path by the client profile
                        // helper before any existence check.
                        strImageFilePath    =   MobileProApp.Instance.mfptClientProfileHelperAPI.GetAttachmentAbsoluteFilePath(pstrFileName: strImageFilePath);
                        // Icons are tried in order: the thumbnail if one exists, then the PDF icon
                        // for a ".pdf" extension, then a generic file icon. In each case the path
                        // is stored so taps can use it.
                        if   (File.Exists(path: strImageFilePath))
                        {
                            // Is a thumbnail image available
                            if   (File.Exists(AttachmentUtilities.GetThumbnailPath(pstrFilePath: strImageFilePath)))
                            {
                                this.xxamImageTableFieldViewImage.Source   =   ImageSource.FromFile(file: AttachmentUtilities.GetThumbnailPath(pstrFilePath: strImageFilePath));
                            }
                            else if   (string.Equals(a: Path.GetExtension(strImageFilePath), b: ".pdf", comparisonType: StringComparison.CurrentCultureIgnoreCase))
                            {
                                this.xxamImageTableFieldViewImage.Source   =   "pdf.png";
                            }
                            else
                            {
                                this.xxamImageTableFieldViewImage.Source   =   "ic_insert_drive_file_48pt.png";
                            }
                            this.mstrImageFilePath                          =   strImageFilePath;
                        }
                        else
                        {
                            // The attachment is named but absent on the device, so the
                            // sync-problem icon is shown and the path is cleared, which sends a
                            // tap down the sync route.
                            this.xxamImageTableFieldViewImage.Source   =   "ic_sync_problem_48pt.png";
                            this.mstrImageFilePath                      =   null;
                        }
                    }
                }
                else if (value.StartsWith(value: cstrResourcesDefaultValuePrefix, comparisonType: StringComparison.CurrentCultureIgnoreCase))
                {
                    // In this instance the URL of the image is found in a resource archive embedded with the deployment
                    string strImageName    =    value.Substring(startIndex: cstrResourcesDefaultValuePrefix.Length);
                    if   (strImageName == cstrHideImageTableFieldImageName)
                    {
                        // Hide the image and change the label style to default i.e. TableFieldLabelStyle
                        this.xxamImageTableFieldViewImage.IsVisible     =   false;
                        // The label is looked up by name inside the label view. The null check
                        // covers the case where no such label is found.
                        Label   lbxxamTableFieldViewLabel   =   this.xxamTableLabelViewV10.FindByName<Label>(name: "xxamTableFieldViewLabel");
                        if   (lbxxamTableFieldViewLabel != null)
                        {
                            // Switching to the plain style and removing every gesture recognizer
                            // stops a hidden-image field from behaving as a link.
                            lbxxamTableFieldViewLabel.Style                 =   Application.Current.Resources["TableFieldLabelStyle"] as Style;
                            lbxxamTableFieldViewLabel.GestureRecognizers.Clear();
                        }
                    }
                    else
                    { 
                        // The resource name is assigned directly, so it is converted implicitly to
                        // a file-based image source.
                        this.xxamImageTableFieldViewImage.Source   =   strImageName;
                        Label lbxxamTableFieldViewLabel =   this.xxamTableLabelViewV10.FindByName<Label>(name: "xxamTableFieldViewLabel");
                        // A recognizer is added only when the label has none, so setting the value
                        // repeatedly does not stack handlers. It is also added only when the field
                        // has an OnClick setting, in which case the label takes the link style.
                        if   (lbxxamTableFieldViewLabel != null && lbxxamTableFieldViewLabel.GestureRecognizers.Count == 0 && !string.IsNullOrEmpty(this.msqlTableFieldModelV10.mstrOnClick))
                        {
                            var tapGestureRecognizer    =   new TapGestureRecognizer();
                            tapGestureRecognizer.Tapped    +=  OnXxamFieldTableFieldViewValueLabel_GestureTap;
                            lbxxamTableFieldViewLabel.GestureRecognizers.Add(tapGestureRecognizer);
                            lbxxamTableFieldViewLabel.Style                 =   Application.Current.Resources["TableFieldLinkLabelStyle"] as Style;
                        }
                    }
                }
                else if (value.StartsWith(value: cstrWebImageDefaultValuePrefix, comparisonType: StringComparison.CurrentCultureIgnoreCase))
                {
                    // In this instance the URL of the image is found remotely via HTTP or HTTPS
                    this.xxamImageTableFieldViewImage.Source   =   ImageSource.FromUri(uri: new Uri(value.Substring(startIndex: cstrWebImageDefaultValuePrefix.Length)));
                }
            }
        }

        #region Destructors

        /// <summary>
        /// Unsubscribes when the garbage collector finalizes the instance. Stale instances are also
        /// dropped by the timestamp check inside the callback.
        /// </summary>
        ~ImageTableFieldViewV10()
        {
            //Unregister any pertinent message center subscriptions
            UnRegisterMessageCenterSubscriptions();
        }

        #endregion Destructors

        #region Message centre subscription methods

        /// <summary>
        /// The app instantiation timestamp is captured at registration. The callback compares it
        /// with the current one to tell whether this subscription belongs to the current app
        /// object.
        /// </summary>
        private void RegisterMessageCenterSubscriptions()
        {
            // Register to receive messages on a new center page having finished loading
            DateTime?   datMessageCenterRegistrationTimeStamp   =   MobileProApp.Instance.mdatAppInstantiationTimeStamp;
            // Sender type is object, matching the Send call in the tap handler that passes this
            // view with a CenterPageConfigV10.
            MessagingCenter.Subscribe<object, CenterPageConfigV10>(subscriber:      this,
                                                                   message:         "MAINDETAILPAGEV1_MESSAGE__PAGELOADED",
                                                                   callback:        (sender, pfptCenterPageConfigV1) =>
                                                                                    {
                                                                                        // Only process the message if thus instance isn't stale by ensuring that the MobileProApp object which allows access to these
                                                                                        // message centre subscriptions wasn't instantiated after this instances registration.  This is the result of the fact that these
                                                                                        // page controls can be reinstantiated, however, when they are they are registered in the messaging centre multiple times
                                                                                        // doing the same thing
                                                                                        
                                                                                        if   (datMessageCenterRegistrationTimeStamp == (MobileProApp.Instance.mdatAppInstantiationTimeStamp))
                                                                                        {
                                                                                            // The flag check and EndUIEvent are marshalled onto
                                                                                            // the main thread.
                                                                                            Device.BeginInvokeOnMainThread
                                                                                           (
                                                                                                () =>
                                                                                                {
                                                                                                    // Only the instance whose tap started the page load
                                                                                                    // releases the lock; every other subscribed instance
                                                                                                    // does nothing. Resetting the flag stops a later
                                                                                                    // page-loaded message from ending the UI event a
                                                                                                    // second time.
                                                                                                    if (mblnLoadingPage)
                                                                                                    {
                                                                                                        MobileProApp.Instance.EndUIEvent();
                                                                                                        mblnLoadingPage = false;
                                                                                                    }
                                                                                                }
                                                                                            );
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // We want to unsubscribe from the notification 
                                                                                            MessagingCenter.Unsubscribe<object, CenterPageConfigV10>(subscriber:      this, message:   "MAINDETAILPAGEV1_MESSAGE__PAGELOADED");
                                                                                        }
                                                                                    }
                                                                );
        }

        /// <summary>
        /// Public so an owner can unsubscribe explicitly. It uses the same message name as the
        /// registration.
        /// </summary>
        public void UnRegisterMessageCenterSubscriptions()
        {
            MessagingCenter.Unsubscribe<object, CenterPageConfigV10>(subscriber:      this, message:   "MAINDETAILPAGEV1_MESSAGE__PAGELOADED");
        }

        #endregion Messages
       
        /// <summary>
        /// When StartUIEvent returns false the tap does nothing at all. Otherwise it takes either
        /// the sync route or the OnClick route.
        /// </summary>
        public async void OnXxamImageTableFieldViewImage_GestureTap (object sender, EventArgs e)
        {
          
                // Get an exclusive lock for UI events
                if (MobileProApp.Instance.StartUIEvent())
                {
                    // The outer try guarantees the lock is released in finally, unless a page load
                    // is pending.
                    try
                    {
                        // The sync route needs an empty stored path plus a parent row whose field
                        // dictionary holds a non-null "DocumentIndex" view. Each check guards the
                        // next against a null reference.
                        if (string.IsNullOrWhiteSpace(value: this.mstrImageFilePath) && this.mxamParentTableRowViewV10 != null && this.mxamParentTableRowViewV10.mdicTableFieldViewV10s != null && this.mxamParentTableRowViewV10.mdicTableFieldViewV10s.ContainsKey(key: "DocumentIndex") && this.mxamParentTableRowViewV10.mdicTableFieldViewV10s["DocumentIndex"] != null)
                        {
                            // This image is a remote attachment that is not currently synced sync this one attachment
                            try
                            {
                                // Enqueuing the busy indicator inside this inner try means the
                                // finally below dequeues it even when enqueueing or syncing
                                // throws.
                                try
                                {
                                    await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy(pstrActivityMessage: "Syncing attachment");

                                    // If ValueInt is null, the Value access below throws
                                    // InvalidOperationException, which the catch reports in an
                                    // error dialogue.
                                    int?    intRecordId =   this.mxamParentTableRowViewV10.mdicTableFieldViewV10s["DocumentIndex"].DynamicTableFieldV10.ValueInt;
                                    AttachmentUtilities.SyncAttachmentFromServer(pintDocumentIndex: intRecordId.Value);
                                }
                                catch   (Exception ex)
                                {
                                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred syncing attachment'.", ex, StatusMessageType.Generic);
                                }
                            }
                            finally
                            {
                                await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy(pblnDequeueAll: false);
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(value: this.msqlTableFieldModelV10.mstrOnClick))
                        {
                            // Replace any parameters used in the OnClick string with the values for this row
                            string              strCenterPageConfig     =   this.mxamParentTableView.mxamParentCenterPageV10.ReplaceParameters(pstrParameter: this.msqlTableFieldModelV10.mstrOnClick, pdictRecordData: this.mxamParentTableRowViewV10.mdicDynamicTableRecordV10);
                            // The OnClick text, with its parameters already replaced by this row's
                            // record data, is parsed into the page configuration sent below.
                            CenterPageConfigV10 fptCenterPageConfigV10  =   this.mxamParentTableView.mxamParentCenterPageV10.InitializeCenterPageConfigFromOnClick(pstrOnClickMetadata: strCenterPageConfig);

                            // Fire a message to the MainDetailPage instance telling it to load a new center page with the specified config settings
                            MessagingCenter.Send<Object, CenterPageConfigV10>(sender: this, message: "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", args: fptCenterPageConfigV10);

                            // The flag is set only after Send returns. That keeps the finally from
                            // ending the UI event, leaving the page-loaded subscription to end it
                            // instead.
                            this.mblnLoadingPage    =   true;        // This prevents the headers from be unlocked prematurely on the new page
                        }
                    }
                    catch   (Exception ex)
                    {
                        // Errors from either route are shown here. If the flag is still false,
                        // finally then releases the lock.
                        ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error displaying image/attachement", ex, StatusMessageType.Generic);
                    }
                    finally
                    {
                        // If the flag is still true from an earlier tap whose page-loaded message
                        // never arrived, this tap leaves the lock held as well.
                        if   (!this.mblnLoadingPage)
                        {
                            // Restore full interface
                            MobileProApp.Instance.EndUIEvent();
                        }
                    }
                }
        }
    }
}
