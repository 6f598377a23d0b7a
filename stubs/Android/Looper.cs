// Stand-in for Android's UI thread (android.os.Looper): one thread that runs posted work in order and
// counts the async void handlers still running, so the device knows when the UI is idle.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly Thread thread = Thread.CurrentThread;
        int operations;
        bool quit;
        DateTime lastWork = DateTime.UtcNow;

        Looper()
        {
        }

        public static Looper MainLooper { get; private set; }

        /// <summary>Called on the UI thread when nothing is queued, with the count of async void handlers
        /// still running and how long the queue has been empty; true when it did something.</summary>
        public Func<int, TimeSpan, bool> IdleHandler { get; set; }

        /// <summary>Called on the UI thread after each piece of posted work.</summary>
        public Action AfterWork { get; set; }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public static Looper Prepare()
        {
            MainLooper = new Looper();
            SetSynchronizationContext(MainLooper);
            return MainLooper;
        }

        public void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public void Quit() => quit = true;

        public void Loop()
        {
            while (!quit)
            {
                Action next = null;
                lock (queue)
                {
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                }
                if (next != null)
                {
                    Run(next);
                    Run(AfterWork);
                    lastWork = DateTime.UtcNow;
                    continue;
                }
                bool acted = false;
                Run(() => acted = IdleHandler != null && IdleHandler(Volatile.Read(ref operations), DateTime.UtcNow - lastWork));
                if (acted)
                {
                    lastWork = DateTime.UtcNow;
                    continue;
                }
                lock (queue)
                {
                    if (queue.Count == 0 && !quit)
                        Monitor.Wait(queue, 50);
                }
            }
        }

        /// <summary>An exception that reaches the UI thread stops the app, as on a phone.</summary>
        void Run(Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Console.WriteLine("!! the app has stopped: " + e);
                System.Environment.Exit(1);
            }
        }
    }
}
