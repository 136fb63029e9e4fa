/*
 * A filter popup for the map page that edits two picker indexes, record type and time frame.
 * Initialize copies the map page's stored indexes into the pickers, and Apply writes back any that
 * differ. After writing back, Apply closes the popup and refreshes the map page's filter toolbar
 * icon. When at least one index changed, Apply shows a busy indicator, clears the map page's
 * loaded flag and awaits LoadMapData.
 */
using Acr.UserDialogs;
using Ralrivel.MobilePro.Utilities;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.MapPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterPopupPageV10 : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set only by Initialize, so Initialize must run before the apply button is clicked,
        /// because the apply handler reads and writes this page's fields.
        /// </summary>
        private MapPageV10 mxamMapPageV10;

        public FilterPopupPageV10()
        {
            InitializeComponent();
        }

        public void Initialize(MapPageV10 pxamMapPageV10)
        {
            try
            {
                mxamMapPageV10 = pxamMapPageV10;

                xxamRecordTypePicker.SelectedIndex = mxamMapPageV10.mintFilterRecordTypeIndex;
                xxamTimeFramePicker.SelectedIndex = mxamMapPageV10.mintFilterTimeFrameIndex;

                // Record type index 1 hides the appointment time-frame selector, and any other
                // index shows it.
                xxamApptTimeFrameSelectorStackLayout.IsVisible =
                    xxamRecordTypePicker.SelectedIndex != 1 ? true : false;

            }
            catch (Exception ex)
            {
                throw new MobileProException("Error initializing Filter Page", ex);
            }
        }

        public async void XxamFilterPopupCancelButton_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        public async void XxamFilterPopupApplyButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                bool blnFiltersChanged = false;

                // Each picker whose index differs from the stored value is copied back and flags a
                // change; for example, stored time frame 0 and picker 2 leave the stored value at
                // 2 and the flag set.
                if (mxamMapPageV10.mintFilterTimeFrameIndex != xxamTimeFramePicker.SelectedIndex)
                {
                    blnFiltersChanged = true;
                    mxamMapPageV10.mintFilterTimeFrameIndex = xxamTimeFramePicker.SelectedIndex;
                }

                if (mxamMapPageV10.mintFilterRecordTypeIndex != xxamRecordTypePicker.SelectedIndex)
                {
                    blnFiltersChanged = true;
                    mxamMapPageV10.mintFilterRecordTypeIndex = xxamRecordTypePicker.SelectedIndex;
                }

                // The popup closes and the toolbar icon is refreshed even when nothing changed.
                await PopupNavigation.Instance.PopAsync();

                mxamMapPageV10.SetFilterToolBarIcon();

                if (blnFiltersChanged)
                {
                    await MobileProApp.Instance.MainMobileProBasePage.EnqueuePageIsBusy("Loading Map View...");

                    mxamMapPageV10.mblnDataLoaded = false;

                    await mxamMapPageV10.LoadMapData();
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.ShowErrorDialogue(
                ErrorSeverity.Error,
                "Error filtering records.",
                ex);
            }
            finally
            {
                // Runs on every path through the handler, including errors and when no filter
                // changed.
                await MobileProApp.Instance.MainMobileProBasePage.DequeuePageIsBusy();
            }
        }

        private void XxamRecordTypePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Applies the same index-1 rule as Initialize each time the user picks another record
            // type.
            xxamApptTimeFrameSelectorStackLayout.IsVisible = xxamRecordTypePicker.SelectedIndex != 1 ? true : false;
        }
    }
}
