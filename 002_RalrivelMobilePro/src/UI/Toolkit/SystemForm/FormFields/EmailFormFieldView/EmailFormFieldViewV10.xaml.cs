/*
 * Keeps a semicolon-separated list of email addresses in the field's value entry and shows each
 * address as an animated list entry view, keyed by a fresh GUID. Addresses arrive three ways:
 * typed into the email entry and added on unfocus or by the add button, picked as records in a
 * multi-select lookup table shown in the page overlay, or parsed from the text when the display
 * value is set. Two dictionaries share the GUID keys: one maps each GUID to its list entry view,
 * the other maps lookup-picked GUIDs to their records. Every add or remove rebuilds the value
 * string from the view dictionary and reports it through FieldValueChanged. mblnPopulateEmailList
 * is cleared around each such report, so that if the report sets the display value, the list just
 * edited is not torn down and rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data.System.FormField;
using Ralrivel.MobilePro.UI.Pages.SystemFormPage;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.LabelFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemTable.TableView;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.Utilities.SysUtils;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.EmailFormFieldView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmailFormFieldViewV10 : Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView.FormFieldViewV10
	{
        /// <summary>
        /// Stops two adds from overlapping: both the unfocus handler and the add button set it for
        /// the whole awaited add, and a trigger that arrives while it is true is ignored.
        /// </summary>
        private bool mblnEmailAddInProgress = false;
        /// <summary>
        /// Records picked in the multi-select lookup, keyed by the same GUID as their list entry
        /// view; they are copied into the table view's selection when the lookup opens, and
        /// hand-typed addresses never appear here.
        /// </summary>
        public Dictionary<string, DynamicTableRecordV10> mdicMultiSelectedLookupDynamicTableRecordV10s = new Dictionary<string, DynamicTableRecordV10>();
        /// <summary>
        /// Every list entry view currently in the stack layout, keyed by its GUID; the value string
        /// is rebuilt by iterating this dictionary.
        /// </summary>
        public Dictionary<string, EmailListEntryViewV10> mdicEmailListEntryViewV10s = new Dictionary<string, EmailListEntryViewV10>();
        /// <summary>
        /// While true, setting DisplayValueString rebuilds the list views from the entry text; this
        /// class clears it only around reports of its own edits.
        /// </summary>
        private bool mblnPopulateEmailList = true;

		public EmailFormFieldViewV10 ()
		{
			InitializeComponent ();

            // Leaving the email entry adds whatever was typed, so an address is kept even if the
            // add button is never pressed.
            xxamEmailEntry.Unfocused += OnXxamEmailEntry_Unfocused;
        }

		public override void Initialize(SystemFormPage pxamSystemFormPage, FormFieldModelV10 psqlFormFieldModelV10)
		{
            base.Initialize(pxamSystemFormPage, psqlFormFieldModelV10);

            xxamLookupFieldBrowseButton.Clicked += OnXxamLookupFieldBrowseButton_Clicked;
            xxamFieldValueEntry.Keyboard = Keyboard.Email;
        }

        /// <summary>
        /// Browse button visibility follows one of three cases: a field with a parent lookup form
        /// field copies that parent's read-only state; otherwise the button is hidden when
        /// read-only and shown when editable with a lookup table set; when editable with no lookup
        /// table, its visibility is left as it was.
        /// </summary>
        public override bool IsReadOnly
        {
            set
            {
                base.IsReadOnly = value;

                if (!string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpFormField))
                {
                    xxamLookupFieldBrowseButton.IsVisible = (!ActiveSystemFormPageV10.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpFormField).IsReadOnly);
                }
                else
                { 
                    if (this.IsReadOnly)
                    {
                        xxamLookupFieldBrowseButton.IsVisible = false;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(msqlFormFieldModelV10.mstrLookUpTable))
                        {
                            xxamLookupFieldBrowseButton.IsVisible = true;
                        }
                    }   
                }
                
                // The add button and typing entry are hidden together, so a read-only field shows
                // its list but offers no way to type a new address.
                xxamAddEmailButton.IsVisible = (!IsReadOnly);
                xxamEmailEntry.IsVisible = (!IsReadOnly);
            }
        }

        protected override string DisplayValueString
        {
            set
            {
                // Field value change events stay disabled while the entry text and the list are
                // rebuilt from the incoming value, and are re-enabled afterwards.
                this.FieldValueChangeEventIsDisabled = true;

                xxamFieldValueEntry.Text = ((value != null) ? SysUtilsV10.FormatValue(value, msqlFormFieldModelV10.menmDataType) : string.Empty);

                // Skipped when this class reported the change itself, because its views already
                // match the new value.
                if (mblnPopulateEmailList)
                    this.PopulateEmailList();

                this.FieldValueChangeEventIsDisabled = false;
            }
            get
            {
                // Returns null instead of an empty string only when the value is null and the text
                // is empty; a null value with text "a@x" still returns "a@x".
                return ((this.IsValueNull() == false) || (string.IsNullOrEmpty(xxamFieldValueEntry.Text) == false)) ? xxamFieldValueEntry.Text : null;
            }
        }

        /// <summary>
        /// Async void event handler, so exceptions are caught here and shown as an error dialog;
        /// the guard is reset in finally even after a failure.
        /// </summary>
        private async void OnXxamEmailEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (mblnEmailAddInProgress == false)
            {
                try
                {
                    mblnEmailAddInProgress = true;
                    await this.AddEmailListEntryView();
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to add new email address.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    mblnEmailAddInProgress = false;
                }
            }
        }

        /// <summary>
        /// Unlike the unfocus path, this also requires StartUIEvent to return true and releases it
        /// with EndUIEvent in finally, so a press does nothing while that call refuses a new UI
        /// event.
        /// </summary>
        private async void OnXxamAddEmailButton_Clicked(object sender, EventArgs e)
        {
            if ((mblnEmailAddInProgress == false) && (MobileProApp.Instance.StartUIEvent()))
            {
                try
                {
                    mblnEmailAddInProgress = true;
                    await this.AddEmailListEntryView();
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to add new email address.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    mblnEmailAddInProgress = false;
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        /// <summary>
        /// Adds the typed address as a new list entry view and appends it to the value string;
        /// blank or whitespace-only text does nothing. The view starts shifted left by the layout's
        /// width and springs into place, after a short delay and a scroll that brings it into view.
        /// </summary>
        private async Task AddEmailListEntryView()
        {
            string strFieldValue;
            string strEmailAddress = xxamEmailEntry.Text;

            //Check if there's an email address to add
            if (string.IsNullOrWhiteSpace(strEmailAddress) == false)
            {
                // A fresh GUID per view lets the same address be listed twice without clashing
                // keys.
                string strEmailAddressGuid = Guid.NewGuid().ToString();

                EmailListEntryViewV10 xamEmailListEntryViewV10 = MobileProVersionFactory.CreateVersionedObject<EmailListEntryViewV10>();
                xamEmailListEntryViewV10.Initialize(strEmailAddress, strEmailAddressGuid, this);
                xamEmailListEntryViewV10.TranslationX = -xxamEmailListStackLayout.Width;

                xxamEmailListStackLayout.Children.Add(xamEmailListEntryViewV10);

                await Task.Delay(100);

                await xxamEmailListScrollLayout.ScrollToAsync(xamEmailListEntryViewV10, Xamarin.Forms.ScrollToPosition.End, false);

                await xamEmailListEntryViewV10.TranslateTo(0, 0, 500, Easing.SpringOut);

                // Registered only after the animations finish; until then RemoveEmailListEntryView
                // finds no key for this view and does nothing.
                mdicEmailListEntryViewV10s.Add(strEmailAddressGuid, xamEmailListEntryViewV10);

                //Add to value field text
                strFieldValue = xxamFieldValueEntry.Text;
                // Joins with ";" only when needed: empty value gives "b@y", "a@x" gives "a@x;b@y",
                // and "a@x;" gives "a@x;b@y".
                if (string.IsNullOrWhiteSpace(strFieldValue))
                {
                    strFieldValue = strEmailAddress;
                }
                else
                {
                    if (strFieldValue.EndsWith(";") == false)
                        strFieldValue = strFieldValue + ";" + strEmailAddress;
                    else
                        strFieldValue += strEmailAddress;
                }

                //Clear Entry
                xxamEmailEntry.Text = "";
                // Prevents the list just extended from being cleared and rebuilt if the report
                // sets the display value; restored straight after.
                mblnPopulateEmailList = false;
                this.FieldValueChanged(this.Value, strFieldValue);
                mblnPopulateEmailList = true;
            }
        }

        /// <summary>
        /// Removes one view, drops its lookup record so the next lookup opening no longer shows it
        /// checked, slides it out, and rebuilds the value from the views that remain. A view whose
        /// GUID is not registered is ignored; failures are shown as a dialog naming the address.
        /// </summary>
        public async void RemoveEmailListEntryView(EmailListEntryViewV10 pxamEmailListEntryViewV10)
        {
            string strFieldValue = string.Empty;
            string strEmailAddressGuid = pxamEmailListEntryViewV10.mstrEmailEntryGuid;
 
            try
            {
                if (mdicEmailListEntryViewV10s.ContainsKey(strEmailAddressGuid))
                {
                    if (mdicMultiSelectedLookupDynamicTableRecordV10s.ContainsKey(strEmailAddressGuid))
                    {
                        mdicMultiSelectedLookupDynamicTableRecordV10s.Remove(strEmailAddressGuid);
                    }

                    // Unregistered before the slide-out is awaited, so a second remove of the same
                    // view during the animation finds no key and returns.
                    mdicEmailListEntryViewV10s.Remove(strEmailAddressGuid);
                    await pxamEmailListEntryViewV10.TranslateTo(-xxamEmailListStackLayout.Width, 0, 500, Easing.SpringOut);
                    xxamEmailListStackLayout.Children.Remove(pxamEmailListEntryViewV10);

                    //Update value field text
                    foreach (KeyValuePair<string, EmailListEntryViewV10> kvp in mdicEmailListEntryViewV10s)
                    {
                        // Adds ";" only between parts: views "a@x" and "b@y" give "a@x;b@y", and
                        // an address already ending in ";" gets no extra separator.
                        strFieldValue = strFieldValue + ((string.IsNullOrWhiteSpace(strFieldValue) || (strFieldValue.EndsWith(";"))) ? "" : ";") + kvp.Value.mstrEmailAddress;
                    }

                    mblnPopulateEmailList = false;
                    this.FieldValueChanged(this.Value, strFieldValue);
                    mblnPopulateEmailList = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error trying to remove email address '" + pxamEmailListEntryViewV10.mstrEmailAddress + "'.", ex, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the value text, clearing both dictionaries and all child
        /// views and giving each address a new GUID. For "a@x;;b@y;" the split yields "a@x", "",
        /// "b@y" and "", and only the two non-blank parts become views. Clearing the lookup
        /// dictionary means earlier lookup picks are no longer pre-checked when the lookup reopens.
        /// </summary>
        internal void PopulateEmailList()
        {
            List<string> strEmailAddresses = new List<string>();
            EmailListEntryViewV10 xamEmailListEntryViewV10 = null;
            string strEmailAddressGuid;

            //Initialize everything
            mdicMultiSelectedLookupDynamicTableRecordV10s.Clear();
            mdicEmailListEntryViewV10s.Clear();

            if (string.IsNullOrWhiteSpace(xxamFieldValueEntry.Text) == false)
            {
                // Split items are not trimmed, so " b@y" keeps its leading space; only wholly
                // blank items are skipped below.
                strEmailAddresses = xxamFieldValueEntry.Text.Split(';').ToList();
            }

            xxamEmailListStackLayout.Children.Clear();

            for (int intCtrl = 0; intCtrl < strEmailAddresses.Count; intCtrl++)
            {
                if (string.IsNullOrWhiteSpace(strEmailAddresses[intCtrl]) == false)
                {
                    strEmailAddressGuid = Guid.NewGuid().ToString();

                    xamEmailListEntryViewV10 = MobileProVersionFactory.CreateVersionedObject<EmailListEntryViewV10>();

                    xamEmailListEntryViewV10.Initialize(strEmailAddresses[intCtrl], strEmailAddressGuid, this);
                    xxamEmailListStackLayout.Children.Add(xamEmailListEntryViewV10);
                    mdicEmailListEntryViewV10s.Add(strEmailAddressGuid, xamEmailListEntryViewV10);
                }
            }
        }

        /// <summary>
        /// Brings the list in line with the selection returned by the multi-select lookup. Views
        /// for previously picked GUIDs missing from the new selection are removed; each new GUID
        /// without a view gets one built from the lookup return field. Afterwards the lookup
        /// dictionary equals the incoming selection, the value string is rebuilt and the overlay is
        /// hidden.
        /// </summary>
        public async Task SetEmailFormFieldValue(Dictionary<string, DynamicTableRecordV10> pdicMultiSelectedDynamicTableRecordV10s)
        {
            string strFieldValue = string.Empty;
            EmailListEntryViewV10 xamEmailListEntryViewV10 = null;
            string strEmailAddress;

            List<string> strNewGuids = pdicMultiSelectedDynamicTableRecordV10s.Keys.ToList();
            // Only GUIDs that came from an earlier lookup can be deleted here; hand-typed
            // addresses have no lookup record and survive.
            List<string> strDeleteGuids = mdicMultiSelectedLookupDynamicTableRecordV10s.Keys.Except(strNewGuids).ToList();

            try
            {
                //Remove 
                foreach (string strDeleteGuid in strDeleteGuids)
                {
                    if (mdicEmailListEntryViewV10s.ContainsKey(strDeleteGuid))
                    {
                        xxamEmailListStackLayout.Children.Remove(mdicEmailListEntryViewV10s[strDeleteGuid]);
                        mdicEmailListEntryViewV10s.Remove(strDeleteGuid);
                    }
                }

                //match dictionary to the email entry views
                mdicMultiSelectedLookupDynamicTableRecordV10s.Clear();

                //Add new email addresses
                foreach (KeyValuePair<string, DynamicTableRecordV10> kvp in pdicMultiSelectedDynamicTableRecordV10s)
                {
                    if (mdicEmailListEntryViewV10s.ContainsKey(kvp.Key) == false)
                    {
                        // A record whose return field value is null gets no view but is still
                        // added to the lookup dictionary below, so it stays checked next time.
                        if (kvp.Value[msqlFormFieldModelV10.mstrLookupReturnField].Value != null)
                        {
                            strEmailAddress = kvp.Value[msqlFormFieldModelV10.mstrLookupReturnField].Value.ToString();
                            xamEmailListEntryViewV10 = MobileProVersionFactory.CreateVersionedObject<EmailListEntryViewV10>();
                            xamEmailListEntryViewV10.Initialize(strEmailAddress, kvp.Key, this);
                            xxamEmailListStackLayout.Children.Add(xamEmailListEntryViewV10);
                            mdicEmailListEntryViewV10s.Add(kvp.Key, xamEmailListEntryViewV10);
                        }
                    }

                    mdicMultiSelectedLookupDynamicTableRecordV10s.Add(kvp.Key, kvp.Value);
                }

                // Holds the last view created in the loop, so the scroll goes to the newest
                // addition; with no additions there is no scroll.
                if (xamEmailListEntryViewV10 != null)
                {
                    await Task.Delay(10);
                    await xxamEmailListScrollLayout.ScrollToAsync(xamEmailListEntryViewV10, Xamarin.Forms.ScrollToPosition.End, false);
                }

                //Update value field text
                foreach (KeyValuePair<string, EmailListEntryViewV10> kvp in mdicEmailListEntryViewV10s)
                {
                    strFieldValue = strFieldValue + ((string.IsNullOrWhiteSpace(strFieldValue) || (strFieldValue.EndsWith(";"))) ? "" : ";") + kvp.Value.mstrEmailAddress;
                }

                mblnPopulateEmailList = false;
                this.FieldValueChanged(this.Value, strFieldValue);
                mblnPopulateEmailList = true;

                // The overlay is hidden on both success and failure; on failure the exception is
                // passed on to the caller after hiding it.
                await ActiveSystemFormPageV10.ToggleOverlayVisibility(false);
            }
            catch (Exception ex)
            {
                await ActiveSystemFormPageV10.ToggleOverlayVisibility(false);
                throw ex;
            }

        }

        /// <summary>
        /// Closes the overlay without touching the list or the lookup dictionary, so the previous
        /// picks stay as they were.
        /// </summary>
        public async Task OnXxamMultiSelectLookupTableCancelButton_Tapped()
        {
            await ActiveSystemFormPageV10.ToggleOverlayVisibility(false);
        }

        /// <summary>
        /// Opens the multi-select lookup for this field. The table comes from this field's own
        /// lookup table and link field, or failing that from the parent lookup form field's table
        /// and link field; if neither gives a table, nothing is shown. The browse button is swapped
        /// for an activity indicator while loading and restored in finally, and the UI event
        /// started here is ended there.
        /// </summary>
        protected override async void OnXxamLookupFieldBrowseButton_Clicked(object sender, EventArgs e)
        {
            StackLayout xamSystemFormOverlayStackLayout = ActiveSystemFormPageV10.FindByName<StackLayout>("xxamSystemFormOverlayStackLayout");
            Label xamSystemFormOverlayTitleLabel = ActiveSystemFormPageV10.FindByName<Label>("xxamOverlayTitleLabel");

            string strLookupTable = string.Empty;
            FormFieldViewV10 xamLookupLinkFormFieldViewV10 = null;

            CustomMobileProImageButton.CustomMobileProImageButton xamLookupFieldBrowseButton = this.FindByName<CustomMobileProImageButton.CustomMobileProImageButton>("xxamLookupFieldBrowseButton");
            ActivityIndicator xamLookupFieldActivityIndicator = this.FindByName<ActivityIndicator>("xxamLookupFieldActivityIndicator");

            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
                    //Get lookup table
                    if (string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpTable) == false)
                    {
                        //Form field has lookup table set
                        strLookupTable = msqlFormFieldModelV10.mstrLookUpTable;

                        //Check for linked field
                        if (string.IsNullOrWhiteSpace(msqlFormFieldModelV10.mstrLookUpLinkField) == false)
                            xamLookupLinkFormFieldViewV10 = mxamSystemFormPage.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpLinkField);
                    }
                    else
                    {
                        //Form field doesn't have lookup table set, check if the parent lookup field does
                        FormFieldViewV10 xamParentLookupFormFieldViewV10 = mxamSystemFormPage.GetFormFieldView(msqlFormFieldModelV10.mstrLookUpFormField);

                        // Each level is checked for null before reading the parent's lookup table,
                        // since the parent field view or its model may be absent.
                        if ((xamParentLookupFormFieldViewV10 != null) && (xamParentLookupFormFieldViewV10.msqlFormFieldModelV10 != null) && (string.IsNullOrWhiteSpace(xamParentLookupFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpTable) == false))
                        {
                            strLookupTable = xamParentLookupFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpTable;

                            //Check for linked field
                            if (string.IsNullOrWhiteSpace(xamParentLookupFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField) == false)
                                xamLookupLinkFormFieldViewV10 = mxamSystemFormPage.GetFormFieldView(xamParentLookupFormFieldViewV10.msqlFormFieldModelV10.mstrLookUpLinkField);
                        }
                    }

                    if (string.IsNullOrEmpty(strLookupTable) == false)
                    {
                        if ((xamLookupFieldBrowseButton != null) && (xamLookupFieldActivityIndicator != null))
                        {
                            xamLookupFieldBrowseButton.IsVisible = false;
                            xamLookupFieldActivityIndicator.IsVisible = true;
                        }

                        // A short pause after swapping in the activity indicator, before the table
                        // loading starts.
                        await Task.Delay(50);

                        // Reuses the table view left in the overlay if it shows the same table and
                        // was loaded for multi-select (only loading shows its OK bar and check
                        // boxes), which avoids reloading its definition. It is still reset to this
                        // field and to this page, because another field may have used it last.
                        if ((xamSystemFormOverlayStackLayout.Children.Count > 0) && (xamSystemFormOverlayStackLayout.Children[0] is MProTableView) && ((xamSystemFormOverlayStackLayout.Children[0] as MProTableView).mstrTableName == strLookupTable) && ((xamSystemFormOverlayStackLayout.Children[0] as MProTableView).menmRowSelectionMode == ROWSELECTIONMODE.MULTI))
                        {
                            //Check if MProTableView is still in the layout from the last time opened
                            this.mxamMProTableView = xamSystemFormOverlayStackLayout.Children[0] as MProTableView;
                            this.mxamMProTableView.mxamFormFieldViewV10 = this;
                            this.mxamMProTableView.mxamParentCenterPageV10 = mxamSystemFormPage;
                        }
                        else
                        {
                            //Create a new instance of the table display view and set table
                            this.mxamMProTableView = new MProTableView();
                            this.mxamMProTableView.mxamParentCenterPageV10 = mxamSystemFormPage;
                            // A fresh table view is loaded in lookup-form-field mode with
                            // multi-row selection, then becomes the overlay's only child,
                            // replacing whatever was there.
                            await this.mxamMProTableView.LoadTable(this, strLookupTable, false, TABLEMODE.LOOKUPFORMFIELD, ROWSELECTIONMODE.MULTI);

                            xamSystemFormOverlayStackLayout.Children.Clear();
                            xamSystemFormOverlayStackLayout.Children.Add(mxamMProTableView);
                        }

                        // The data flag is reset and the table's selection replaced with this
                        // field's current picks, so a reused view shows this field's records
                        // rather than those of whichever field used it last.
                        this.mxamMProTableView.mblnDataLoaded = false;
                        this.mxamMProTableView.mdicMultiSelectedDynamicTableRecordV10s.Clear();

                        foreach (KeyValuePair<string, DynamicTableRecordV10> kvp in mdicMultiSelectedLookupDynamicTableRecordV10s)
                        {
                            this.mxamMProTableView.mdicMultiSelectedDynamicTableRecordV10s.Add(kvp.Key, kvp.Value);
                        }

                        if (xamLookupLinkFormFieldViewV10 != null)
                        {
                            // With a link field, the table data load receives the linked field's
                            // name and current value; otherwise it receives null.
                            await this.mxamMProTableView.LoadTableData(xamLookupLinkFormFieldViewV10.mstrFieldName, xamLookupLinkFormFieldViewV10.Value);
                        }
                        else
                        {
                            await this.mxamMProTableView.LoadTableData(null);
                        }

                        // The overlay title is taken from the loaded table definition.
                        xamSystemFormOverlayTitleLabel.Text = this.mxamMProTableView.msqlTableDefModelV10.mstrTitle;

                        await ActiveSystemFormPageV10.ToggleOverlayVisibility(true);

                        await Task.Delay(50);

                        // After the overlay is shown and a short pause, focus moves to the table's
                        // search entry.
                        this.mxamMProTableView.FindByName<Entry>("xxamTableSearchEntry").Focus();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error loading '" + strLookupTable + "' table data.", ex, StatusMessageType.Generic);
                }
                finally
                {
                    // Restores the browse button whether loading succeeded, failed or found no
                    // table.
                    if ((xamLookupFieldBrowseButton != null) && (xamLookupFieldActivityIndicator != null))
                    {
                        xamLookupFieldBrowseButton.IsVisible = true;
                        xamLookupFieldActivityIndicator.IsVisible = false;
                    }

                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }
    }
}
