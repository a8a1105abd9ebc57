// Stand-in for Mono.Android (Android.OS.Looper, Handler): the app's one UI thread. Posted actions run in
// order on that thread, delayed ones when their time comes; `await` on the UI thread comes back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed partial class Looper : Java.Lang.Object
    {
        static readonly object creation = new object();
        static Looper mainLooper;

        public static Looper MainLooper
        {
            get
            {
                lock (creation)
                    return mainLooper ??= new Looper();
            }
        }

        sealed class Message
        {
            public long Due;
            public Action Action;
            public object Token;
        }

        readonly List<Message> queue = new List<Message>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly List<Exception> crashes = new List<Exception>();
        readonly Thread thread;
        long clockOffset;
        bool running;
        int pendingOperations;

        Looper()
        {
            outsideThreads = BusyPoolThreads();
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
            outsideThreads = BusyPoolThreads();
        }

        internal bool IsCurrentThread => System.Threading.Thread.CurrentThread == thread;

        /// <summary>Milliseconds on the UI clock (real time plus any time the device skipped ahead).</summary>
        internal long Now => clock.ElapsedMilliseconds + Interlocked.Read(ref clockOffset);

        internal void Post(Action action, long delayMillis = 0, object token = null)
        {
            lock (queue)
            {
                var message = new Message { Due = Now + Math.Max(0, delayMillis), Action = action, Token = token };
                var index = queue.FindIndex(m => m.Due > message.Due);
                queue.Insert(index < 0 ? queue.Count : index, message);
                Monitor.PulseAll(queue);
            }
        }

        internal void Remove(Action action, object token = null)
        {
            lock (queue)
                queue.RemoveAll(m => (action != null && m.Action == action) || (token != null && m.Token == token));
        }

        /// <summary>Drops every queued action.</summary>
        internal void Clear()
        {
            lock (queue)
                queue.Clear();
            outsideThreads = BusyPoolThreads();
        }

        // pool threads busy before the app starts (a test runner's, a server's): not the app's background work
        int outsideThreads;

        static int BusyPoolThreads()
        {
            ThreadPool.GetAvailableThreads(out var available, out _);
            ThreadPool.GetMaxThreads(out var maximum, out _);
            return maximum - available;
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            while (true)
            {
                Message next;
                lock (queue)
                {
                    while (queue.Count == 0 || queue[0].Due > Now)
                        Monitor.Wait(queue, queue.Count == 0 ? 1000 : (int)Math.Clamp(queue[0].Due - Now, 1, 1000));
                    next = queue[0];
                    queue.RemoveAt(0);
                    running = true;
                }
                try
                {
                    next.Action();
                }
                catch (Exception exception)
                {
                    lock (crashes)
                        crashes.Add(exception);
                    Console.Error.WriteLine("[UI thread] unhandled exception: " + exception);
                }
                finally
                {
                    lock (queue)
                    {
                        running = false;
                        Monitor.PulseAll(queue);
                    }
                }
            }
        }

        internal void OperationStarted() => Interlocked.Increment(ref pendingOperations);
        internal void OperationCompleted() => Interlocked.Decrement(ref pendingOperations);

        /// <summary>Moves the UI clock forward so that delayed actions (timers, PostDelayed) fall due sooner.</summary>
        internal void AdvanceClock(TimeSpan span)
        {
            Interlocked.Add(ref clockOffset, (long)span.TotalMilliseconds);
            lock (queue)
                Monitor.PulseAll(queue);
        }

        /// <summary>Exceptions the UI thread did not catch since the last call (an app crash on a phone).</summary>
        internal List<Exception> TakeCrashes()
        {
            lock (crashes)
            {
                var list = new List<Exception>(crashes);
                crashes.Clear();
                return list;
            }
        }

        bool Busy(long horizonMillis, int ownPoolThreads)
        {
            lock (queue)
            {
                if (running || (queue.Count > 0 && queue[0].Due <= Now + horizonMillis))
                    return true;
            }
            if (Volatile.Read(ref pendingOperations) > 0)
                return true;
            return BusyPoolThreads() > Math.Max(ownPoolThreads, outsideThreads);
        }

        /// <summary>
        /// Waits until the UI thread has nothing to run within <paramref name="horizon"/>, no `async void` started on it is
        /// pending and no background work is running, steadily for a short while. False when <paramref name="timeout"/> ran out.
        /// </summary>
        internal bool WaitUntilIdle(TimeSpan horizon, TimeSpan timeout)
        {
            if (IsCurrentThread)
                throw new InvalidOperationException("The UI thread cannot wait for itself to be idle.");
            var own = System.Threading.Thread.CurrentThread.IsThreadPoolThread ? 1 : 0;
            var deadline = Stopwatch.StartNew();
            var quiet = 0;
            while (quiet < 6)
            {
                if (deadline.Elapsed > timeout)
                    return false;
                quiet = Busy((long)horizon.TotalMilliseconds, own) ? 0 : quiet + 1;
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>The UI thread's synchronization context: continuations are posted to the looper.</summary>
    sealed class UiSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;

        public UiSynchronizationContext(Looper looper) { this.looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            looper.Post(() =>
            {
                try { d(state); }
                catch (Exception exception) { error = exception; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                throw error;
        }

        public override void OperationStarted() => looper.OperationStarted();
        public override void OperationCompleted() => looper.OperationCompleted();
        public override SynchronizationContext CreateCopy() => this;
    }

    public partial class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper; }

        public bool Post(Action action)
        {
            looper.Post(action);
            return true;
        }
    }
}
