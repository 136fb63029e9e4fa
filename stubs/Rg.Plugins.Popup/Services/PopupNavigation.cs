// Stand-in for Rg.Plugins.Popup's Rg.Plugins.Popup.Services.PopupNavigation (package not served here):
// one app-wide popup stack. A popup is on the stack from its push until its removal has run on the
// device's UI thread (DeviceHub.StandInDevice), where it appears and disappears; the device shows the
// stack above the current page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceHub;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        readonly object mobjLock = new object();
        readonly List<PopupPage> mlstPopupStack = new List<PopupPage>();

        /// <summary>The popup whose back press is being handled, for the flow its OnBackButtonPressed starts:
        /// the first PopAsync of that flow closes that popup, even when the back press has already removed it.</summary>
        internal static readonly AsyncLocal<BackPress> mthdBackPress = new AsyncLocal<BackPress>();

        internal class BackPress
        {
            PopupPage mpopPage;
            internal BackPress(PopupPage ppopPage) { mpopPage = ppopPage; }
            internal PopupPage Take() => Interlocked.Exchange(ref mpopPage, null);
        }

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (mobjLock) return mlstPopupStack.ToList(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (mobjLock)
            {
                if (page == null) throw new InvalidOperationException("Page can not be null");
                if (mlstPopupStack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                mlstPopupStack.Add(page);
            }
            Task tskAppearing = StandInDevice.InvokeOnUIThreadAsync(() =>
            {
                if (IsShown(page)) page.SendAppearing();
                return Task.CompletedTask;
            });
            page.mtskAppearing = tskAppearing;
            return tskAppearing;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage popBackPressed = mthdBackPress.Value?.Take();
            if (popBackPressed != null) return RemoveIfShownAsync(popBackPressed) ?? Task.CompletedTask;
            PopupPage popTop;
            lock (mobjLock)
            {
                if (mlstPopupStack.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                popTop = mlstPopupStack[mlstPopupStack.Count - 1];
            }
            return RemovePageAsync(popTop, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new InvalidOperationException("Page can not be null");
            return RemoveIfShownAsync(page) ?? throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
        }

        internal bool IsShown(PopupPage ppopPage)
        {
            lock (mobjLock) return mlstPopupStack.Contains(ppopPage);
        }

        /// <summary>Removes the popup on the UI thread once its push has run; a removal under way is joined.
        /// Null when the popup is not on the stack.</summary>
        internal Task RemoveIfShownAsync(PopupPage ppopPage)
        {
            TaskCompletionSource<bool> tcsRemoved;
            lock (mobjLock)
            {
                if (!mlstPopupStack.Contains(ppopPage)) return null;
                if (ppopPage.mtskDisappearing != null) return ppopPage.mtskDisappearing;
                tcsRemoved = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                ppopPage.mtskDisappearing = tcsRemoved.Task;
            }
            StandInDevice.InvokeOnUIThreadAsync(async () =>
            {
                try
                {
                    if (ppopPage.mtskAppearing != null) await ppopPage.mtskAppearing;
                    ppopPage.SendDisappearing();
                }
                finally
                {
                    lock (mobjLock)
                    {
                        mlstPopupStack.Remove(ppopPage);
                        ppopPage.mtskAppearing = null;
                        ppopPage.mtskDisappearing = null;
                    }
                    tcsRemoved.TrySetResult(true);
                }
            });
            return tcsRemoved.Task;
        }
    }
}
