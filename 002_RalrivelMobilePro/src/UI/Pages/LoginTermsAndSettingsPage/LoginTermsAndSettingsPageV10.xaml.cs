/*
 * Shows a popup at login with the server's terms and conditions and editable application settings,
 * and reports whether the user accepted. ShowLoginTermsAndSettingsPage first loads the settings
 * from the login result into a dictionary keyed by setting key, then builds the field views. It
 * then pushes the popup only when there are terms or fields; otherwise it returns true at once.
 * Agree copies field values back into the models and writes them into the login result's XML
 * before completing with true. Decline or the back button resets the application and completes
 * with false.
 */
namespace Ralrivel.MobilePro.UI.Pages.LoginTermsAndSettingsPage
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using Ralrivel.DataTransferService;
	using Ralrivel.MobilePro.Core;
	using Ralrivel.MobilePro.Data.Application.MProApplicationSetting;
	using Ralrivel.MobilePro.UI.Pages.ApplicationSettingsPage;
	using Ralrivel.MobilePro.Utilities;

	using Rg.Plugins.Popup.Pages;
	using Rg.Plugins.Popup.Services;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginTermsAndSettingsPageV10 : PopupPage
    {
		/// <summary>
		/// Null or whitespace means the terms section is collapsed and the buttons read
		/// Continue/Cancel.
		/// </summary>
		private string mstrTermsAndConditions;
        private Dictionary<string,MProApplicationSettingModelV10> mdictApplicationSettingModels;
		private ApplicationSettingFieldViewContainerV10 mfptApplicationSettingsFieldViewContainerV10;
		private RalrivelServerAuthenticateUserResultV10 mfptRalrivelServerLoginResult;
		/// <summary>
		/// Created in ShowLoginTermsAndSettingsPage and completed only by the Agree or Decline
		/// handlers.
		/// </summary>
		private TaskCompletionSource<bool> mTaskCompletionSource;

        public LoginTermsAndSettingsPageV10()
        {
            InitializeComponent();
			// A tap outside the popup must not dismiss it, because only the buttons or back
			// complete the pending result.
			CloseWhenBackgroundIsClicked = false;
        }

		public async Task LoadPage(RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerLoginResult)
		{
			mfptRalrivelServerLoginResult = pfptRalrivelServerLoginResult;

			// Parsing runs on a worker thread; LoadUI runs only after the await, so it sees the
			// dictionary and terms already filled in.
			await Task.Run(() => LoadData(pfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.ApplicationSettingsFENREBEXChildTransferXmlNode()));
			LoadUI();
		}

		private void LoadData(FENREBEXChildTransferXmlNode pfptChildTransferXmlNode)
		{
			MProApplicationSettingStoreV10 lfptSettingStore = MobileProVersionFactory.CreateVersionedObject<MProApplicationSettingStoreV10>();
			mdictApplicationSettingModels = lfptSettingStore.FetchAllFromFENREBEXChildTransferXMLNode(pfptChildTransferXmlNode);

            // Must follow the dictionary assignment, since GetTermsAndConditions reads it.
            mstrTermsAndConditions = GetTermsAndConditions();
        }

		private void LoadUI()
		{
			// Set Terms And Conditions (if they are available)
			if (string.IsNullOrWhiteSpace(mstrTermsAndConditions))
			{
				HideTermsAndConditions();
			}
			else
			{
				// Set Terms And Conditions
				xxamTermsAndConditions.Text = mstrTermsAndConditions;
				// Opens the terms section initially: terms row Star, advanced row 42. The handler
				// is async void and is not awaited.
				OnXxamTnCTitleStackLayout_Tapped(null, null);
			}

			mfptApplicationSettingsFieldViewContainerV10 = MobileProVersionFactory.CreateVersionedObject<ApplicationSettingFieldViewContainerV10>();
			mfptApplicationSettingsFieldViewContainerV10.LoadFields(mdictApplicationSettingModels, false);
			xxamAdvancedOptionsScrollView.Content = mfptApplicationSettingsFieldViewContainerV10;
		}

		private async void OnXxamAgreeButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
					// Runs before the Verbose check so the check sees the user's edited severity.
					GetApplicationSettingsFromUI();

					// True when the key is absent or its trimmed value is not Verbose, ignoring
					// case. For example, " verbose " trims to "verbose", which matches, so the
					// warning appears.
					bool lblnResult = !mdictApplicationSettingModels.ContainsKey("MobilePro.ErrorLoggingErrorSeverity") || 
									 !mdictApplicationSettingModels["MobilePro.ErrorLoggingErrorSeverity"].mstrValue.Trim().Equals(ErrorSeverity.Verbose.ToString(), StringComparison.OrdinalIgnoreCase);
					if (!lblnResult)
					{
						// Cancel returns false, so nothing is saved and the popup stays open.
						lblnResult = await DisplayAlert("Warning!", "Verbose error logging should only be used while troubleshooting as it consumes significant phone storage capacity", "Continue", "Cancel");
					}

					if (lblnResult)
					{
						// Written before popping so the caller's login result already carries the
						// edits when the task completes.
						UpdateApplicationSettingsXML();

						await PopupNavigation.Instance.PopAsync(true);
						mTaskCompletionSource.SetResult(true);
					}
                }
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            OnXxamDeclineButton_Clicked(this, null);
            // Returning true suppresses the default back handling; the decline path closes the
            // popup instead.
            return true;
        }

		private async void OnXxamDeclineButton_Clicked(object sender, EventArgs e)
        {
            if (MobileProApp.Instance.StartUIEvent())
            {
                try
                {
					await PopupNavigation.Instance.PopAsync(true);

                    // Reset the application after declining settings
                    MobileProApp.Instance.ApplicationReset(true, true, true);

                    mTaskCompletionSource.SetResult(false);
				}
                finally
                {
                    MobileProApp.Instance.EndUIEvent();
                }
            }
        }

		public string GetTermsAndConditions()
		{
			string lstrTermsAndConditions = null;
            if (mdictApplicationSettingModels.ContainsKey("MobilePro.TermsAndConditions"))
            {
                // Uses mstrTextValue, not mstrValue; returns null when the key is absent, which
                // LoadUI treats as no terms.
                lstrTermsAndConditions = mdictApplicationSettingModels["MobilePro.TermsAndConditions"].mstrTextValue;
            }
			return lstrTermsAndConditions;
		}

		void GetApplicationSettingsFromUI()
		{
			foreach(KeyValuePair<string, MProApplicationSettingModelV10> lfptApplicationSetting in mdictApplicationSettingModels)
			{
				// Only settings that have a field view are refreshed; the others keep the values
				// loaded from XML.
				if (mfptApplicationSettingsFieldViewContainerV10.mdictApplicationSettingFields.ContainsKey(lfptApplicationSetting.Key))
				{
					mfptApplicationSettingsFieldViewContainerV10.mdictApplicationSettingFields[lfptApplicationSetting.Key].GetFieldValues(lfptApplicationSetting.Value);
				}
			}
		}

		private void UpdateApplicationSettingsXML()
		{
			/* Update login XML with any edits made to login settings */
			if (mfptRalrivelServerLoginResult != null)
			{
				FENREBEXChildTransferXmlNode lfptChildTransferXmlNode = mfptRalrivelServerLoginResult.mfptFMTReadUserAuthenticationInfoIntExpResponseXmlNodeV10.ApplicationSettingsFENREBEXChildTransferXmlNode();

				// Matches each record to its model by its SettingKey and overwrites the record's
				// Value with the model's current mstrValue.
				for (int lintIndex = 0; lintIndex < lfptChildTransferXmlNode.RecordXmlNodeCount(); lintIndex++)
				{
					FENREBEXRecordXmlNode lfptRecordXmlNode = lfptChildTransferXmlNode.GetRecordXmlNode(lintIndex);
					MProApplicationSettingModelV10 lfptApplicationSetting = mdictApplicationSettingModels[lfptRecordXmlNode.GetValue("SettingKey", null)];
					
					if (lfptApplicationSetting != null)
					{
						lfptRecordXmlNode.SetValue("Value", lfptApplicationSetting.mstrValue);
					}
				}
			}
		}

		public async Task<bool> ShowLoginTermsAndSettingsPage(RalrivelServerAuthenticateUserResultV10 pfptRalrivelServerAuthenticateUserResult)
		{
			await LoadPage(pfptRalrivelServerAuthenticateUserResult);

			mTaskCompletionSource = new TaskCompletionSource<bool>();

			//Only display the page if Terms and Conditions or application settings are present
			if (!string.IsNullOrWhiteSpace(mstrTermsAndConditions) || mfptApplicationSettingsFieldViewContainerV10.mdictApplicationSettingFields.Count > 0)
			{
				await PopupNavigation.Instance.PushAsync(this, true);
			}
			else
			{
				mTaskCompletionSource.SetResult(true);
			}

			// Completes when Agree (true) or Decline/back (false) calls SetResult.
			return await mTaskCompletionSource.Task;
		}

		private async void OnXxamTnCTitleStackLayout_Tapped(object sender, EventArgs e)
		{
			if(MobileProApp.Instance.StartUIEvent())
			{
				try
				{
					await xxamAdvancedOptionsTitleToggleImage.RotateTo(90.0, 100);
					await xxamTnCTitleToggleImage.RotateTo(-90.0, 100);

					// Row 2 collapses to a 42-unit title bar while row 0 takes the remaining
					// space; the toggle images rotate to show which section is open.
					xxamInnerGrid.RowDefinitions[2].Height = new GridLength(42);
					xxamInnerGrid.RowDefinitions[0].Height = GridLength.Star;
				}
				finally
				{
					MobileProApp.Instance.EndUIEvent();
				}
			}
		}

		private async void OnXxamAdvancedOptionsTitleStackLayout_Tapped(object sender, EventArgs e)
		{
			if (MobileProApp.Instance.StartUIEvent())
			{
				try
				{
					// If there are Terms and Conditions, allow the advanced options to expand
					if (!string.IsNullOrWhiteSpace(mstrTermsAndConditions))
					{
						await xxamAdvancedOptionsTitleToggleImage.RotateTo(-90.0, 100);
						await xxamTnCTitleToggleImage.RotateTo(90.0, 100);

						xxamInnerGrid.RowDefinitions[0].Height = new GridLength(42);
						xxamInnerGrid.RowDefinitions[2].Height = GridLength.Star;
					}
				}
				finally
				{
					MobileProApp.Instance.EndUIEvent();
				}
			}
		}

		private void HideTermsAndConditions()
		{
			// Rows 0 and 1 drop to zero height, leaving the settings in row 2 to fill the popup.
			xxamInnerGrid.RowDefinitions[0].Height = new GridLength(0);
			xxamInnerGrid.RowDefinitions[1].Height = new GridLength(0);

			xxamAgreeButton.Text = "Continue";
			xxamDeclineButton.Text = "Cancel";

			// Hidden because the advanced section cannot be collapsed when it is the only one.
			xxamAdvancedOptionsTitleToggleImage.IsVisible = false;
			xxamInnerGrid.RowDefinitions[2].Height = GridLength.Star;
		}
	}
}
