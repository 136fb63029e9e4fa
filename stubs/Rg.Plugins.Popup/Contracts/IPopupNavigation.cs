// Stand-in for Rg.Plugins.Popup's Rg.Plugins.Popup.Contracts.IPopupNavigation (package not served here):
// the app-wide popup stack the files push to and pop from.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>The popups shown, bottom first; a snapshot.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        /// <summary>Shows the page above everything; completes once it has appeared.</summary>
        Task PushAsync(PopupPage page, bool animate = true);

        /// <summary>Removes the top popup; completes once it has disappeared.</summary>
        Task PopAsync(bool animate = true);

        /// <summary>Removes that popup wherever it is in the stack.</summary>
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}
