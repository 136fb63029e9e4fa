/*
 * A Frame that, on iOS, turns off the built-in shadow and sets a corner radius of 4, and on other
 * platforms keeps the built-in shadow.
 */
using Xamarin.Forms;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomFrame
{
    public class CustomFrameV10 : Frame
    {
        public bool HasCustomShadow { get; set; } = true;

        public CustomFrameV10() : base()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                HasShadow = false;
                CornerRadius = 4;
            }
            else
            {
                HasShadow = true;
            }
        }
    }
}
