/*
 * Shows the release notes in a popup: the constructor logs a screen view, reads an embedded text
 * resource into the content element, and the close button handler removes the popup from the
 * Rg.Plugins.Popup navigation stack.
 */
using System;
using System.IO;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Pages.ReleaseNotesPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReleaseNotesPageV10 : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Constructors

        public ReleaseNotesPageV10()
        {
            InitializeComponent();

            // The ?. skips logging when the analytics service is null.
            MobileProApp.Instance.AnalyticsV10.mfptFirebaseAnalyticsService?.LogScreenView("Release Notes");
            // Tapping the background leaves the popup open, so it is dismissed through the close
            // button handler.
            CloseWhenBackgroundIsClicked = false;

            // Load release notes
            var assembly = GetType().GetTypeInfo().Assembly;
            // The name must match the embedded resource name exactly, including namespace and
            // folder path.
            Stream stream = assembly.GetManifestResourceStream("Ralrivel.MobilePro.Assets.ReleaseNotes.txt");
            using (var reader = new StreamReader(stream))
            {
                // For example, "-- Fixed login" is shown as "• Fixed login".
                xxamReleaseNotesContent.Text = reader.ReadToEnd().Replace("--", "•"); // replace placeholder with proper bullet symbol unicode
            }
        }

        #endregion // Constructors

        #region Overridden Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        #endregion // Overridden Methods

        public async void OnXxamCloseReleaseNotesButton_Clicked(object sender, EventArgs e)
        {
            // Pops the topmost popup, which is this page when it was the last one pushed.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
