/*
 * Shows a GPS-tracking disclosure popup that the user can't dismiss by tapping the background or
 * pressing Android back, so it closes only through its buttons. The OK handler saves an
 * acknowledgment flag in secure storage, on Android only, then pops the popup. The settings
 * handler saves the same flag on every platform and opens system settings, leaving the popup open.
 */
using System;
using Acr.UserDialogs;
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.Barcode;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PopupPage = Rg.Plugins.Popup.Pages.PopupPage;
using Size = Xamarin.Forms.Size;

namespace Ralrivel.MobilePro.UI.Pages.GPSTrackingDisclosurePage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GPSTrackingDisclosurePageV10 : PopupPage
	{
		public GPSTrackingDisclosurePageV10()
		{
			InitializeComponent();

            
			// The null-conditional skips logging when the analytics service is absent.
			MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("GPS Tracking Disclosure");
            
			//  do not hide popup on background click
            CloseWhenBackgroundIsClicked=false;
		}
		
		#region respond to some page life cycle events

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}
		
		//  https://github.com/rotorgames/Rg.Plugins.Popup/blob/master/Rg.Plugins.Popup/Pages/PopupPage.android.cs
		//  If platform is android, do not not allow user to navigate popup
		protected override bool OnBackButtonPressed()
		{
			//  do not close popup on back button
			return true;
		}
		#endregion
		
		#region   handle button clicked events

		//  callback when OK button is clicked
		private async void OnXxamCloseDisclosurePageButton_Clicked(object sender, EventArgs e)
		{
			// On other platforms the flag is never written here, so the popup just closes.
			if (Device.RuntimePlatform == "Android")
			{
				//  remember acknowledgment
				await SecureStorage.SetAsync("MPRO_GPS_DISCLOSURE_ACKNOWLEDGED_KEY", "yes");
			}
			// Pops whatever popup is topmost on the global popup stack, which is assumed to be
			// this page.
			await PopupNavigation.Instance.PopAsync(true);
		}
        
		private async void OnXxamOpenAppSettingsButton_Clicked(object sender, EventArgs e)
		{
			// Awaited before leaving the app, so the flag is saved first.
			await SecureStorage.SetAsync("MPRO_GPS_DISCLOSURE_ACKNOWLEDGED_KEY", "yes");
			
			// The popup is not popped, so it is still showing when the user returns.
			AppInfo.ShowSettingsUI();
		}
		#endregion
	}
}
