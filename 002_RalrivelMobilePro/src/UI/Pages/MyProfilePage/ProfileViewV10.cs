/*
 * Shows one client profile's page URL, resource and user ID in three labels, and reports taps back
 * to its owner. A tap on the card, the delete button or the reset button raises a matching event
 * that carries this view, so a parent can tell which card was used. IsActiveClientProfile drives
 * the selected look: the check image, the accent border and the reset button.
 */
using Ralrivel.MobilePro.UI.Toolkit.CustomFrame;
using Ralrivel.MobilePro.UI.Toolkit.CustomLabel;
using Ralrivel.MobilePro.UI.Toolkit.CustomMobileProImageButton;
using System;
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.MyProfilePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileViewV10 : ContentView
    {
        #region Events

        /// <summary>
        /// Each event passes the sending view itself, so one handler can serve many cards.
        /// </summary>
        public event Action<ProfileViewV10> ActiveClientProfileSelected;
        public event Action<ProfileViewV10> DeleteClientProfile;
        public event Action<ProfileViewV10> ResetClientProfile;

        #endregion

        #region Constructors

        public ProfileViewV10()
        {
            InitializeComponent();
            // The labels start empty, so a card shows no text until its properties are set.
            xxamClientProfilePageURLLabel.Text = string.Empty;
            xxamClientProfileResourceLabel.Text = string.Empty;
            xxamClientProfileUserIDLabel.Text = string.Empty;
        }

        #endregion

        #region Public Properties

        public bool IsActiveClientProfile
        {
            // The selected image's visibility is the only stored state for the active flag.
            get => xxamSelectedProfileImage.IsVisible;
            set
            {
                xxamSelectedProfileImage.IsVisible = value;
                if (value)
                {
                    // The type is fully qualified because System.Drawing also defines Color.
                    // Setting false hides only the image; the border and the reset button keep
                    // their current state.
                    xxamProfileViewFrame.BorderColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["AccentColor"];
                    xxamResetProfileImageButton.IsVisible = true;
                }
            }
        }

        public string ClientProfilePageURL
        {
            get => xxamClientProfilePageURLLabel.Text;
            set => xxamClientProfilePageURLLabel.Text = value;
        }

        public string ClientProfileResource
        {
            get => xxamClientProfileResourceLabel.Text;
            set => xxamClientProfileResourceLabel.Text = value;
        }

        public string ClientProfileUserID
        {
            get => xxamClientProfileUserIDLabel.Text;
            set => xxamClientProfileUserIDLabel.Text = value;
        }

        #endregion

        #region Public Members

        /// <summary>
        /// This is a plain field and is not tied to any label.
        /// </summary>
        public string mstrClientProfile = string.Empty;

        #endregion

        #region Event Handlers

        private void OnClientProfileStackLayout_Tapped(object sender, EventArgs args)
        {            
            // Subscribers receive this card, so they can tell which profile was tapped.
            ActiveClientProfileSelected.Invoke(this);
        }

        private void OnXxamDeleteProfileImageButton_Clicked(object sender, EventArgs e)
        {
            DeleteClientProfile.Invoke(this);
        }

        private void OnXxamResetProfileImageButton_Clicked(object sender, EventArgs e)
        {
            ResetClientProfile.Invoke(this);
        }

        #endregion
    }
}
