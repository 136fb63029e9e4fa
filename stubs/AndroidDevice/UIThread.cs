// Stand-in for the Android device's main (UI) thread: one thread that runs, in order, what is posted to it
// (DeviceHub.StandInDevice.UIThreadDispatcher), with a synchronization context so awaits come back to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DeviceHub;

namespace AndroidDevice
{
    public class UIThread
    {
        readonly BlockingCollection<Action> mcolQueue = new BlockingCollection<Action>();
        readonly Thread msysThread;
        int mintBusy;

        /// <summary>Runs on the UI thread after each piece of work (the platform brings the screen up to date).</summary>
        public Action AfterWork { get; set; }
        /// <summary>An exception that escaped a piece of work (on a phone the app would crash).</summary>
        public event Action<Exception> Crashed;

        public UIThread()
        {
            msysThread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            StandInDevice.UIThreadDispatcher = Post;
            StandInDevice.IsUIThread = () => Thread.CurrentThread == msysThread;
            msysThread.Start();
        }

        public void Post(Action pactWork)
        {
            Interlocked.Increment(ref mintBusy);
            mcolQueue.Add(pactWork);
        }

        /// <summary>Runs FUNC on the UI thread and waits for its result.</summary>
        public T Run<T>(Func<T> pfncWork)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() => { try { tcs.SetResult(pfncWork()); } catch (Exception ex) { tcs.SetException(ex); } });
            return tcs.Task.GetAwaiter().GetResult();
        }

        public void Run(Action pactWork) => Run(() => { pactWork(); return true; });

        /// <summary>Waits until the UI thread has had nothing to do for QUIET milliseconds (at most LIMIT).</summary>
        public void WaitIdle(int pintQuietMs = 300, int pintLimitMs = 10000)
        {
            var datLimit = DateTime.UtcNow.AddMilliseconds(pintLimitMs);
            int intQuiet = 0;
            while (intQuiet < pintQuietMs && DateTime.UtcNow < datLimit)
            {
                Thread.Sleep(25);
                intQuiet = Volatile.Read(ref mintBusy) == 0 ? intQuiet + 25 : 0;
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UISynchronizationContext(this));
            foreach (var actWork in mcolQueue.GetConsumingEnumerable())
            {
                try
                {
                    actWork();
                    AfterWork?.Invoke();
                }
                catch (Exception ex) { Crashed?.Invoke(ex); }
                finally { Interlocked.Decrement(ref mintBusy); }
            }
        }

        class UISynchronizationContext : SynchronizationContext
        {
            readonly UIThread mthdUI;
            public UISynchronizationContext(UIThread pthdUI) { mthdUI = pthdUI; }
            public override void Post(SendOrPostCallback d, object state) => mthdUI.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (StandInDevice.IsUIThread()) d(state);
                else mthdUI.Run(() => d(state));
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
