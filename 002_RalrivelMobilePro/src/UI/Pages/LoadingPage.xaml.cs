using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Ralrivel.MobilePro.Core;
using Ralrivel.MobilePro.UI.Toolkit.MobileProBasePage;

namespace Ralrivel.MobilePro.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : MobileProBasePageV10 
    {
        public const string cstrDefaultLoadingMessage = "Loading...";

        public LoadingPage()
        {
            InitializeComponent();

            xxamRalrivelMobileProVersionInfoLabel.Text = RalrivelMobileProVersionInfo();
            // Sets the status text from the constant so code and markup share one default.
            xxamLoadingStatusLabel.Text = cstrDefaultLoadingMessage;


        }


        /// <summary>
        /// Builds "Ralrivel MobilePro Release version: " followed by the provider's AppVersion; the
        /// "version: " part is made first and the release prefix is put in front of it. Needs an
        /// IAppVersionProvider registered with DependencyService before the page is built.
        /// </summary>
        public static string RalrivelMobileProVersionInfo()
        {
            IAppVersionProvider AppVersionProvider = DependencyService.Get<IAppVersionProvider>();

            string sVersion = "version: " + AppVersionProvider.AppVersion;

            sVersion = "Ralrivel MobilePro Release " + sVersion;
            return sVersion;
        }

        /// <summary>
        /// Replaces the whole status line; callers pass the full text to show.
        /// </summary>
        public void SetLoadingStatusLabel(string pstrStatusDisplayText)
        {
            
            xxamLoadingStatusLabel.Text = pstrStatusDisplayText;
        }

    }




    // ********************************************************
    // LoginPageLoginResult
    //

    public class LoginPageLoginResult
    {
        /// <summary>
        /// Server's login reply; stays null until assigned.
        /// </summary>
        public RalrivelServerAuthenticateUserResultV10 mfptRalrivelServerLoginResult; //-- V10

        public string mstrRalrivelServerURL = String.Empty;
        public string mstrUserID = String.Empty;
        public string mstrUserPassword = String.Empty;
    }
}
