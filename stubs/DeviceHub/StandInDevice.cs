// Stand-in: the device's side that the stand-ins of this folder share (not a package). It holds what
// the device shows beside the page (toasts, launched URIs, shared files, notifications, dialogs), the
// inputs the person gives the device (a file to pick, a barcode to scan, a location, a push, a
// permission answer), and the device's UI thread. stubs/AndroidDevice prints and feeds it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DeviceHub
{
    /// <summary>Something the device shows beside the page: KIND is toast, uri, share, email, sms, notification, log ...</summary>
    public class ShownItem
    {
        public string Kind { get; set; }
        public string Text { get; set; }
        public override string ToString() => $"[{Kind}] {Text}";
    }

    /// <summary>A dialog the device shows and waits on: the person taps one of its buttons, or types into it.</summary>
    public class DeviceDialog
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public IList<string> Buttons { get; set; } = new List<string>();
        public string Text { get; set; }
        internal TaskCompletionSource<string> Answer { get; } = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        public Task<string> Result => Answer.Task;
    }

    public static class StandInDevice
    {
        static readonly object mobjLock = new object();
        static readonly List<ShownItem> mlstShown = new List<ShownItem>();
        static readonly List<DeviceDialog> mlstDialogs = new List<DeviceDialog>();
        static readonly Dictionary<string, Queue<string>> mdicInputs = new Dictionary<string, Queue<string>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, List<TaskCompletionSource<string>>> mdicWaiting = new Dictionary<string, List<TaskCompletionSource<string>>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, string> mdicLastInputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The app's package name on the device (Xamarin.Android's default: the app assembly's name in lower case).</summary>
        public static string AppPackageName { get; set; } = "ralrivel.mobilepro.droid";

        /// <summary>The device's folder for the app's data (files, cache, kept settings): DEVICE_DATA_DIR, else a folder in the temp dir.</summary>
        public static string DataDirectory { get; set; } = Environment.GetEnvironmentVariable("DEVICE_DATA_DIR") is string lstrDir && lstrDir.Length > 0
            ? lstrDir : Path.Combine(Path.GetTempPath(), "standin-device");

        /// <summary>Runs an action on the device's UI thread; the device program sets it (inline until then).</summary>
        public static Action<Action> UIThreadDispatcher { get; set; } = a => a();
        /// <summary>True on the device's UI thread; the device program sets it.</summary>
        public static Func<bool> IsUIThread { get; set; } = () => true;

        /// <summary>Raised when something is shown, a dialog opens, or the person sends an input.</summary>
        public static event Action<ShownItem> ItemShown;
        public static event Action<DeviceDialog> DialogOpened;
        /// <summary>Inputs that stand-ins listen for as events (a location, a push notification): kind, value.</summary>
        public static event Action<string, string> InputSent;

        public static void BeginInvokeOnUIThread(Action pactAction) => UIThreadDispatcher(pactAction);

        public static Task InvokeOnUIThreadAsync(Func<Task> pfncAction)
        {
            if (IsUIThread()) return pfncAction();
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            UIThreadDispatcher(async () => { try { await pfncAction(); tcs.SetResult(true); } catch (Exception ex) { tcs.SetException(ex); } });
            return tcs.Task;
        }

        public static void Show(string pstrKind, string pstrText)
        {
            var item = new ShownItem { Kind = pstrKind, Text = pstrText };
            lock (mobjLock) mlstShown.Add(item);
            ItemShown?.Invoke(item);
        }

        /// <summary>What has been shown since the last TakeShown.</summary>
        public static IList<ShownItem> TakeShown()
        {
            lock (mobjLock) { var lst = mlstShown.ToList(); mlstShown.Clear(); return lst; }
        }

        public static IList<ShownItem> PeekShown() { lock (mobjLock) return mlstShown.ToList(); }

        /// <summary>Opens a dialog and waits for the person's answer (the button tapped, or the text typed then a button).</summary>
        public static Task<string> Ask(string pstrKind, string pstrTitle, string pstrMessage, params string[] parrButtons)
        {
            var dlg = new DeviceDialog { Kind = pstrKind, Title = pstrTitle, Message = pstrMessage, Buttons = parrButtons.Where(b => !string.IsNullOrEmpty(b)).ToList() };
            lock (mobjLock) mlstDialogs.Add(dlg);
            DialogOpened?.Invoke(dlg);
            return dlg.Result;
        }

        public static IList<DeviceDialog> OpenDialogs { get { lock (mobjLock) return mlstDialogs.ToList(); } }

        /// <summary>The person answers the top dialog; false when none is open.</summary>
        public static bool AnswerDialog(string pstrAnswer, DeviceDialog pdlgDialog = null)
        {
            lock (mobjLock)
            {
                pdlgDialog = pdlgDialog ?? mlstDialogs.LastOrDefault();
                if (pdlgDialog == null) return false;
                mlstDialogs.Remove(pdlgDialog);
            }
            pdlgDialog.Answer.TrySetResult(pstrAnswer);
            return true;
        }

        /// <summary>Closes a dialog without an answer (it is dismissed by the app).</summary>
        public static void CloseDialog(DeviceDialog pdlgDialog)
        {
            lock (mobjLock) mlstDialogs.Remove(pdlgDialog);
            pdlgDialog.Answer.TrySetResult(null);
        }

        /// <summary>The person gives the device an input of a kind (file, scan, permission, location, push ...).
        /// A stand-in waiting for that kind takes it; otherwise it is kept for the next request; listeners of InputSent hear it.</summary>
        public static void SendInput(string pstrKind, string pstrValue)
        {
            TaskCompletionSource<string> waiter = null;
            lock (mobjLock)
            {
                mdicLastInputs[pstrKind] = pstrValue;
                if (mdicWaiting.TryGetValue(pstrKind, out var lst) && lst.Count > 0) { waiter = lst[0]; lst.RemoveAt(0); }
                else if (InputSent == null || IsQueuedKind(pstrKind) || !mhstEventKinds.Contains(pstrKind))
                {
                    if (!mdicInputs.TryGetValue(pstrKind, out var q)) mdicInputs[pstrKind] = q = new Queue<string>();
                    q.Enqueue(pstrValue);
                }
            }
            waiter?.TrySetResult(pstrValue);
            InputSent?.Invoke(pstrKind, pstrValue);
        }

        static readonly HashSet<string> mhstQueuedKinds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Kinds that stand-ins take by request (RequestInput), so they are kept until asked for.</summary>
        public static void RegisterRequestedKind(string pstrKind) { lock (mobjLock) mhstQueuedKinds.Add(pstrKind); }
        static bool IsQueuedKind(string pstrKind) => mhstQueuedKinds.Contains(pstrKind);
        static readonly HashSet<string> mhstEventKinds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Kinds that stand-ins only hear as events (a location, a push): those are not kept for a later request
        /// unless a stand-in also asks for them; every other input is kept until asked for.</summary>
        public static void RegisterEventKind(string pstrKind) { lock (mobjLock) mhstEventKinds.Add(pstrKind); }

        /// <summary>A stand-in asks the device for an input: a kept one is returned at once, else it waits until the
        /// person sends one (null when the person cancels with an input of that kind holding "cancel").</summary>
        public static Task<string> RequestInput(string pstrKind, string pstrPrompt)
        {
            lock (mobjLock)
            {
                mhstQueuedKinds.Add(pstrKind);
                if (mdicInputs.TryGetValue(pstrKind, out var q) && q.Count > 0) return Task.FromResult(Cancelled(q.Dequeue()));
                var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (!mdicWaiting.TryGetValue(pstrKind, out var lst)) mdicWaiting[pstrKind] = lst = new List<TaskCompletionSource<string>>();
                lst.Add(tcs);
                Show("waiting", $"{pstrKind}: {pstrPrompt}");
                return tcs.Task.ContinueWith(t => Cancelled(t.Result));
            }
        }

        /// <summary>A kept input of a kind, without waiting (null when none is kept).</summary>
        public static string TryTakeInput(string pstrKind)
        {
            lock (mobjLock)
                return mdicInputs.TryGetValue(pstrKind, out var q) && q.Count > 0 ? Cancelled(q.Dequeue()) : null;
        }

        /// <summary>The last input of a kind the person gave the device, taken or not (a location, a setting); null when none.</summary>
        public static string LastInput(string pstrKind)
        {
            lock (mobjLock) return mdicLastInputs.TryGetValue(pstrKind, out var lstrValue) ? Cancelled(lstrValue) : null;
        }

        static string Cancelled(string pstrValue) => string.Equals(pstrValue, "cancel", StringComparison.OrdinalIgnoreCase) ? null : pstrValue;

        /// <summary>Forgets every shown item, dialog and input (a new device).</summary>
        public static void Reset()
        {
            lock (mobjLock) { mlstShown.Clear(); mlstDialogs.Clear(); mdicInputs.Clear(); mdicWaiting.Clear(); mdicLastInputs.Clear(); }
        }
    }
}
