/*
 * Manages the signature overlay, the queue of pending on-demand lookup records, and navigation to
 * new-record and select-list quick-add forms for this form page. The signature pad is shown in a
 * shared overlay stack layout and gets the target field view attached; its OK handler writes the
 * collected strokes, stream and name back to that field, while both OK and Cancel clear and hide
 * the overlay. Pending lookup records live in mdicPendingOnDemandLookupRecords, keyed by form
 * field name, and are added only after several checks against the local SQLite schema and data.
 * Quick-add works in two steps: OpenSelecListQuickAddForm remembers the originating select field
 * and sends a load message, and OnChildSelectListQuickAddFormClosed later uses that remembered
 * field to refresh its items and value. UI-triggered work is bracketed by StartUIEvent and
 * EndUIEvent, so it is skipped when StartUIEvent returns false.
 */
using Acr.UserDialogs;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.Data;
using Ralrivel.MobilePro.Data.MobileProSqliteConnection;
using Ralrivel.MobilePro.Data.System.MobileDBSchema;
using Ralrivel.MobilePro.Data.SqliteSchemaUtil;
using Ralrivel.MobilePro.Data.DynamicTable;
using Ralrivel.MobilePro.UI.Pages.CenterPage;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using Ralrivel.MobilePro.UI.Toolkit.MobileProSignaturePad;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.FormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SelectFormFieldView;
using Ralrivel.MobilePro.UI.Toolkit.SystemForm.FormFields.SignatureFormFieldView;
using Ralrivel.MobilePro.Utilities;
using Rg.Plugins.Popup.Extensions;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.SystemFormPage
{
	public partial class SystemFormPage : CenterPageV10
	{
        //opens up a signature pad to collect user sign on screen
        public async Task ShowSignaturePad(SignatureData pfptSignatureData, FormFieldViewV10 pfptSignatureFormFieldViewV10)
        {
            // Any failure is rethrown as a MobileProException whose text is "Failed to show
            // signature pad. " followed by the inner exception's message.
            try
            {
                // When StartUIEvent returns false nothing is shown. EndUIEvent sits in the inner
                // finally, so it runs only after a successful StartUIEvent and the pair stays
                // balanced.
                if (MobileProApp.Instance.StartUIEvent())
                {
                    try
                    {
                        // The overlay container is shared with other views, so it is emptied first
                        // and the pad becomes its only child.
                        xxamSystemFormOverlayStackLayout.Children.Clear();

                        xxamOverlayTitleLabel.Text = "Signature";

                        // With the close button hidden, the pad can only be dismissed through its
                        // own OK or Cancel events, and both of those clear the overlay.
                        xxamOverlayCloseImageButton.IsVisible = false;

                        MobileProSignaturePadV10 xamSignatureView = MobileProVersionFactory.CreateVersionedObject<MobileProSignaturePadV10>();
                        xxamSystemFormOverlayStackLayout.Children.Add(xamSignatureView);

                        await ToggleOverlayVisibility(true);

                        xamSignatureView.InitializeSignature(pfptSignatureData);

                        // A new pad is created on every call, so these subscriptions attach to a
                        // fresh instance and are not stacked on an old one.
                        xamSignatureView.OkButtonClickedEvent += OnXxamSignatureViewOkButton_Clicked;
                        xamSignatureView.CancelButtonClickedEvent += OnXxamSignatureViewCancelButton_Clicked;

                        // The OK handler receives only the pad as sender, so the target field view
                        // is stored on the pad to tell that handler which field to update.
                        xamSignatureView.mfptSignatureFormFieldViewV10 = pfptSignatureFormFieldViewV10;
                    }
                    finally
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
            catch (Exception exception)
            {
                throw new MobileProException("Failed to show signature pad. " + exception.Message, exception, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
        }

        //called when user press on the Ok button on the signature pad and user sign is collected
        public async void OnXxamSignatureViewOkButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Same guard as when showing the pad: if StartUIEvent returns false, the click is
                // ignored and the overlay stays open.
                if (MobileProApp.Instance.StartUIEvent())
                {
                    try
                    {
                        // If the sender is not a signature pad, nothing is saved, but the overlay
                        // is still cleared and hidden below.
                        MobileProSignaturePadV10 xamSignatureView = sender as MobileProSignaturePadV10;
                        if (xamSignatureView != null)
                        {
                            SignatureData fptSignatureData = new SignatureData()
                            {
                                SignatureStream = await xamSignatureView.GetSignatureStream(),
                                Strokes = xamSignatureView.GetStrokes(),
                                SignedName = xamSignatureView.GetSignedNamed()
                            };

                            // Only a SignatureFormFieldViewV10 receives the data; any other
                            // attached view type is passed over without error.
                            SignatureFormFieldViewV10 xamSignatureFormFieldView = xamSignatureView.mfptSignatureFormFieldViewV10 as SignatureFormFieldViewV10;
                            if (xamSignatureFormFieldView != null)
                            {
                                xamSignatureFormFieldView.UpdateSignatureData(fptSignatureData);
                            }
                        }

                        //close window after done
                        xxamSystemFormOverlayStackLayout.Children.Clear();

                        await ToggleOverlayVisibility(false);
                    }
                    finally
                    {
                        MobileProApp.Instance.EndUIEvent();
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred when closing signature pad." , exception, StatusMessageType.Generic);
            }
        }

        //called when user press on cancel after drawing the signature on the pad
        public async void OnXxamSignatureViewCancelButton_Clicked(object sender, EventArgs e)
        {
            // Unlike OK, Cancel has no StartUIEvent guard, so it always closes the overlay.
            // Because nothing is written to the field, the drawn strokes are discarded.
            try
            {
                //close window after done
                xxamSystemFormOverlayStackLayout.Children.Clear();

                await ToggleOverlayVisibility(false);
            }
            catch (Exception exception)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Error occurred while cancelling signature.", exception, StatusMessageType.Generic);
            }
        }

        //override in some system forms where the save button is not displayed even though there are changes
        protected virtual Boolean IsSaveButtonVisible()
        {
            // By default the save button is shown exactly when the page has unsaved changes.
            return IsModified;
        }

        /// <summary>
        /// Recomputes both floating buttons from current state. For example, on iOS with no changes
        /// the save button is hidden and the close button shown; after a change, save is shown
        /// (unless overridden) and close is hidden. On Android the close button is always hidden.
        /// </summary>
        protected void RefreshSaveOrCloseButtonVisibility()
        {
            xxamFloatingSaveButtonFrame.IsVisible = IsSaveButtonVisible();

            //show close button for iOS only when not modified
            //iOS does not have a hardware back button
            //Can not do the same for Android, where it has a hardware back button that automatically goes back to previous window that has unsaved changes
            xxamFloatingCloseButtonFrame.IsVisible = Device.RuntimePlatform == Device.iOS && !IsModified;
        }

        //adds a new record with the center page path
        private async Task AddNewRecordContextMenu()
        {
            // The new config clears ID and uses ADD mode, while the title, document, and link
            // field and value are copied from the current page config, so the new record opens in
            // the same form with the same parent link.
            CenterPageConfigV10 fptNewRecordCenterPageConfigV10 = MobileProVersionFactory.CreateVersionedObject<CenterPageConfigV10>();
            try
            {
                fptNewRecordCenterPageConfigV10.ID = null;
                fptNewRecordCenterPageConfigV10.Title = mfptCenterPageConfigV10.Title; //preserve original title after add new record event configured from parent form. changeable from BeforeFormInitialize
                fptNewRecordCenterPageConfigV10.Type = CenterPageType.FORM;
                fptNewRecordCenterPageConfigV10.Document = mfptCenterPageConfigV10.Document;
                fptNewRecordCenterPageConfigV10.Mode = MODE.ADD;

                fptNewRecordCenterPageConfigV10.LinkField = mfptCenterPageConfigV10.LinkField;
                fptNewRecordCenterPageConfigV10.LinkValue = mfptCenterPageConfigV10.LinkValue;

                //*NOTE* important to remove then load!! because of load sequence
                MessagingCenter.Send<Object, CenterPageV10>(this, "MAINDETAILPAGEV1_MESSAGE__UNLOADPAGENOCHECK", this);
                // A 50 ms pause separates the unload message from the load message that follows.
                await Task.Delay(50);
                MessagingCenter.Send<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptNewRecordCenterPageConfigV10);
            }
            catch (Exception exception)
            {
                ErrorLogger.ShowErrorDialogue(ErrorSeverity.Error, "Failed to Add new record from Form.", exception, StatusMessageType.Generic);
            }
        }

        /// <summary>
        /// Entries are keyed by field name, so each field holds at most one pending record. The old
        /// entry is removed first, which means a lookup that fails any check below leaves the field
        /// with no pending record.
        /// </summary>
        public void AddPendingOnDemandRecord(FormFieldViewV10 pxamFormFieldViewV10, DynamicTableRecordV10 pdicTableRowDynamicTableRecordV10, String pstrEntity)
        {
            MobileProSqliteConnectionV10 fptMobileProSqliteConnectionV10 = null;
            try
            {
                if (mdicPendingOnDemandLookupRecords.ContainsKey(pxamFormFieldViewV10.mstrFieldName))
                {
                    mdicPendingOnDemandLookupRecords.Remove(pxamFormFieldViewV10.mstrFieldName);
                }

                MobileDBSchemaStoreV10 fptMobileDBSchemaStore = MobileProVersionFactory.CreateVersionedObject<MobileDBSchemaStoreV10>();
                SqliteSchemaUtilV10 fptSqliteSchemaUtilV10 = MobileProVersionFactory.CreateVersionedObject<SqliteSchemaUtilV10>();
                DynamicTableStoreV10 fptDynamicTableStoreV10 = MobileProVersionFactory.CreateVersionedObject<DynamicTableStoreV10>();
                // The connection is released by the static Dispose helper in the finally block.
                fptMobileProSqliteConnectionV10 = MobileProApp.Instance.OpenSqliteConnection();
                String strMobileDBSchemaName = fptMobileDBSchemaStore.GetMobileDBSchemaNameFromEntity(fptMobileProSqliteConnectionV10, pstrEntity);
                if (!String.IsNullOrWhiteSpace(strMobileDBSchemaName))
                {
                    MobileDBSchemaModelV10 fptMobileDBSchemaModelV10 = fptMobileDBSchemaStore.Fetch(fptMobileProSqliteConnectionV10, strMobileDBSchemaName);
                    // The record must carry the schema's ID field, because that value is looked up
                    // in the local table below.
                    if (fptMobileDBSchemaModelV10 != null && pdicTableRowDynamicTableRecordV10.ContainsKey(fptMobileDBSchemaModelV10.mstrIDFieldName))
                    {
                        if (fptSqliteSchemaUtilV10.TableExists(fptMobileProSqliteConnectionV10, fptMobileDBSchemaModelV10.mstrName))
                        {
                            // Only records missing from the local table are queued. If the
                            // record's ID is already stored locally, the field ends up with no
                            // pending entry.
                            if (!fptDynamicTableStoreV10.FetchRecordExists(fptMobileProSqliteConnectionV10, strMobileDBSchemaName, pdicTableRowDynamicTableRecordV10[fptMobileDBSchemaModelV10.mstrIDFieldName].Value))
                            {
                                PendingOnDemandRecordData fptPendingOnDemandRecordData = new PendingOnDemandRecordData()
                                {
                                    PendingDynamicTableRecordV10 = pdicTableRowDynamicTableRecordV10,
                                    MobileDBSchemaName = strMobileDBSchemaName
                                };
                                mdicPendingOnDemandLookupRecords.Add(pxamFormFieldViewV10.mstrFieldName, fptPendingOnDemandRecordData);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                MobileProSqliteConnectionV10.Dispose(fptMobileProSqliteConnectionV10);

                // The failure is rethrown as a MobileProException with a fixed message that wraps
                // the original exception.
                throw new MobileProException("Error occurred when adding Online record to On Demand sync queue.", exception, StatusMessageType.Generic, MobileProExceptionDisplayType.DEFAULT);
            }
            finally
            {
                MobileProSqliteConnectionV10.Dispose(fptMobileProSqliteConnectionV10);
            }
        }

        /// <summary>
        /// Does nothing when the field has no pending entry.
        /// </summary>
        public void RemovePendingOnDemandRecord(FormFieldViewV10 pxamFormFieldViewV10)
        {
            if (mdicPendingOnDemandLookupRecords.ContainsKey(pxamFormFieldViewV10.mstrFieldName))
            {
                mdicPendingOnDemandLookupRecords.Remove(pxamFormFieldViewV10.mstrFieldName);
            }
        }

        /// <summary>
        /// Returns null when the named field has no pending record.
        /// </summary>
        public DynamicTableRecordV10 GetPendingOnDemandRecord(String pstrFieldName)
        {
            DynamicTableRecordV10 fptDynamicTableRecordV10 = null;
            if (mdicPendingOnDemandLookupRecords.ContainsKey(pstrFieldName))
            {
                fptDynamicTableRecordV10 = mdicPendingOnDemandLookupRecords[pstrFieldName].PendingDynamicTableRecordV10;
            }
            return fptDynamicTableRecordV10;
        }

        private void OnHistoryIcon_Tapped(object sender, EventArgs e)
        {
            // Tapping the history icon only shows a bottom toast, raised with Error severity.
            MobileProApp.Instance.ToastControlV10.ShowToast(new StatusInfo("This is a history record.", ErrorSeverity.Error, StatusMessageType.Generic), ToastPosition.Bottom);
        }

        //quick add from select form field
        private SelectFormFieldViewV10 mxamSelectListQuickAddFormFieldV10 { get; set; }
        /// <summary>
        /// LinkField and LinkValue are filled only for SELECT_5_PARAM_FILTERED lists, the value
        /// coming from the compared form field's ValueString. For any other list type they are an
        /// empty string and null.
        /// </summary>
        public void OpenSelecListQuickAddForm(SelectFormFieldViewV10 pxamSelectFormFieldViewV10)
        {
            CenterPageConfigV10 fptCenterPageConfigV10 = new CenterPageConfigV10()
            {
                ID = null,
                Type = CenterPageType.FORM,
                Document = pxamSelectFormFieldViewV10.msqlFormFieldModelV10.mstrNewRecordForm,
                LinkField = (pxamSelectFormFieldViewV10.menumSELECT_LIST_TYPE == SELECT_LIST_TYPE.SELECT_5_PARAM_FILTERED ? pxamSelectFormFieldViewV10.mstrFormFieldToCompare : String.Empty),
                LinkValue = (pxamSelectFormFieldViewV10.menumSELECT_LIST_TYPE == SELECT_LIST_TYPE.SELECT_5_PARAM_FILTERED ? GetFormFieldView(pxamSelectFormFieldViewV10.mstrFormFieldToCompare).ValueString : null),
                Mode = MODE.SELECTLISTQUICKADD
            };
            // Only one quick-add field is remembered at a time; a second call before the child
            // form closes overwrites the first.
            mxamSelectListQuickAddFormFieldV10 = pxamSelectFormFieldViewV10;
            MessagingCenter.Send<Object, CenterPageConfigV10>(this, "MAINDETAILPAGEV1_MESSAGE__LOADPAGE", fptCenterPageConfigV10);
        }
        /// <summary>
        /// pstrReturnValue is the value returned by the closed quick-add form; a blank value takes
        /// the reset branch below.
        /// </summary>
        public async Task OnChildSelectListQuickAddFormClosed(String pstrReturnValue)
        {
            FormFieldViewEventArgsV10 fptFormFieldViewEventArgsV10 = MobileProVersionFactory.CreateVersionedObject<FormFieldViewEventArgsV10>();
            if (mxamSelectListQuickAddFormFieldV10 != null)
            {
                // Picker items are reloaded before the value is set, so a record just added by the
                // child form can be selected.
                mxamSelectListQuickAddFormFieldV10.LoadPickerItemsData(null, true);

                // For example, with an old value "12" and a returned "57", the field is set to
                // "57" and FormFieldValueChanged receives the old value and "57", as a user edit
                // would.
                if (!String.IsNullOrWhiteSpace(pstrReturnValue))
                {
                    Object ooOldValue = mxamSelectListQuickAddFormFieldV10.Value;
                    mxamSelectListQuickAddFormFieldV10.ValueString = pstrReturnValue;
                    fptFormFieldViewEventArgsV10.Initialize(ooOldValue, pstrReturnValue);
                    FormFieldValueChanged(mxamSelectListQuickAddFormFieldV10, fptFormFieldViewEventArgsV10);
                }
                else
                {
                    //handle reset mechanics. select in code behind if it exists
                    mxamSelectListQuickAddFormFieldV10.ValueString = mxamSelectListQuickAddFormFieldV10.ValueString;
                }
            }
            // The remembered field is cleared in every case, then the whole page is refreshed with
            // "*".
            mxamSelectListQuickAddFormFieldV10 = null;
            await RefreshPage("*", true, false);
        }
    }
}
