/*
 * Shows a status banner that slides in from below a page and hides itself after two seconds. The
 * constructor parks the view 40 units down. DisplayStatusMessage fills the label and slides the
 * view up, then a one-shot timer slides it back and hides it, but only if the active client
 * profile counter has not changed in the meantime. GetInstanceForPage finds the banner inside a
 * page's content by name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BasePageStatusMessageContentView : ContentView
    {
        public BasePageStatusMessageContentView()
        {
            InitializeComponent();

            // A duration of 0 moves the view to its hidden offset at once, so the first message
            // has a 40-unit slide upward to animate.
            this.TranslateTo(0.0, 40.0, 0);
        }       

        public void DisplayStatusMessage(Utilities.StatusInfo pfptStatusInfo)
        {
            // retrieves current global session count at time the client profile was set so to later determine if profile has changed and if so cancel update message.
            int intActiveClientProfileCounterAtTimerStart = MobileProApp.Instance.mintActiveClientProfileCounter;

            ((this.Content).FindByName("xxamStatusMessageLabel") as Label).Text = pfptStatusInfo.mstrStatusMessage;
            ((this.Content).FindByName("xxamStatusMessageLabel") as Label).IsVisible = true;

            this.IsVisible = true;
            // This is not awaited, so the two-second timer starts while the 200 ms slide-in is
            // still running.
            this.TranslateTo(0, 0, 200, Easing.SpringIn);

            Device.StartTimer(TimeSpan.FromMilliseconds(2000), () =>
            {
                // If the counter differs, the hide step is skipped and the banner stays where it
                // was shown.
                if (intActiveClientProfileCounterAtTimerStart == MobileProApp.Instance.mintActiveClientProfileCounter)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.TranslateTo(0, 40, 200, Easing.SpringOut);

                        // This runs only after the slide-out animation finishes, so the view stays
                        // visible while it moves down.
                        this.IsVisible = false;
                    });
                }

                // Returning false stops Device.StartTimer from repeating, so each message gets
                // exactly one hide check.
                return false;
            });
        }

        public static BasePageStatusMessageContentView GetInstanceForPage(View pxamPageContentView)
        {
            // The "as" cast gives null when no element has this name or the element is another
            // type.
            return ((pxamPageContentView).FindByName("xxamStatusMessageContentView") as BasePageStatusMessageContentView);
        }
    }
}
