/*
 * A modal busy popup that stacks its messages, so nested operations can each show their own text.
 * EnqueuePageIsBusy shows the popup and records a message, and DequeuePageIsBusy moves to the next
 * queued message or closes the popup once the queue is empty. Each enqueue needs a matching
 * dequeue: after Enqueue("A") and Enqueue("B"), the first dequeue shows "B" and the second one
 * closes the popup. Touch on the background and the back button cannot close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralrivel.MobilePro.UI.Toolkit.ActivityIndicatorPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityIndicatorPageV10 : PopupPage
    {
        private bool mblnActivityIndicatorShowing = false;
        /// <summary>
        /// Holds only the messages waiting behind the one on screen; the shown message is not kept
        /// in this queue.
        /// </summary>
        private Queue<string> msysBusyIndicatorMessageStringsQueue = new Queue<string>();
        public ActivityIndicatorPageV10()
        {
            InitializeComponent();
            this.CloseWhenBackgroundIsClicked = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Disable Back Button while showing.  Busy Indicator
            return true;
        }

        public async Task EnqueuePageIsBusy(string pstrBusyIndicatorMessage = "")
        {
            // Only the first message goes straight onto the label; a later one is queued, so the
            // label keeps its current text until a dequeue.
            if (msysBusyIndicatorMessageStringsQueue.Count == 0 && !mblnActivityIndicatorShowing)
            {
                xxamActivityIndicatorLabel.Text = pstrBusyIndicatorMessage;
            }
            else
            {
                msysBusyIndicatorMessageStringsQueue.Enqueue(pstrBusyIndicatorMessage);
            }

            if (!mblnActivityIndicatorShowing)
            {
                mblnActivityIndicatorShowing = true;
                // The popup is pushed only once per showing, no matter how many messages are
                // enqueued.
                await PopupNavigation.Instance.PushAsync(this, true);
            }
        }

        public async Task DequeuePageIsBusy(bool pblnDequeueAll = false)
        {
            // Passing true for pblnDequeueAll skips any queued messages and closes the popup at
            // once.
            if (msysBusyIndicatorMessageStringsQueue.Count > 0 && !pblnDequeueAll)
            {
                xxamActivityIndicatorLabel.Text = msysBusyIndicatorMessageStringsQueue.Dequeue();
            }
            else
            {
                msysBusyIndicatorMessageStringsQueue.Clear();
                if (mblnActivityIndicatorShowing)
                {
                    // The page is only removed if some popup is on the stack, but the showing flag
                    // is cleared either way.
                    if (PopupNavigation.Instance.PopupStack.Any())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(this, true);
                    }
                    mblnActivityIndicatorShowing = false;
                }
            }
        }
    }
}
