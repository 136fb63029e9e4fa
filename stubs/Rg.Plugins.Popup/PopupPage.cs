// Stand-in for Rg.Plugins.Popup's Rg.Plugins.Popup.Pages.PopupPage (package not served here): a
// ContentPage shown above the current page and the other popups while it is on PopupNavigation's stack.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        /// <summary>True: a tap on the dimmed background removes the popup.</summary>
        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>The push that shows the page, and the removal under way (null when none).</summary>
        internal Task mtskAppearing;
        internal Task mtskDisappearing;
    }
}
