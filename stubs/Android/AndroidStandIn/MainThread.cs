// Stands in for Android's main-thread Looper: one queue of actions that the phone program pumps from its own
// thread. Handler posts, Activity.RunOnUiThread, Device.BeginInvokeOnMainThread, timers and the main thread's
// SynchronizationContext (so that awaits resume on the main thread) all go through it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidStandIn
{
    internal static class MainThread
    {
        private static readonly object Sync = new object();
        private static readonly List<(long Due, Action Action)> Items = new List<(long, Action)>();
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static int _threadId = -1;

        public static bool IsMainThread => Environment.CurrentManagedThreadId == _threadId;

        /// <summary>Makes the calling thread the main thread: the first caller, or any caller with
        /// <paramref name="move"/>; other threads that drive the phone throw.</summary>
        public static void Attach(bool move = false)
        {
            if (move || _threadId == -1)
            {
                _threadId = Environment.CurrentManagedThreadId;
            }
            else if (!IsMainThread)
            {
                throw new InvalidOperationException("Another thread is the stand-in's main thread; drive the phone from that one.");
            }

            if (!(SynchronizationContext.Current is LooperContext))
            {
                SynchronizationContext.SetSynchronizationContext(new LooperContext());
            }
        }

        public static void Clear()
        {
            lock (Sync)
            {
                Items.Clear();
            }
        }

        /// <summary>Queues the action after everything due at the same time or earlier.</summary>
        public static void Post(Action action, TimeSpan delay = default)
        {
            lock (Sync)
            {
                var due = Clock.ElapsedMilliseconds + (long)delay.TotalMilliseconds;
                var index = Items.FindIndex(i => i.Due > due);
                Items.Insert(index < 0 ? Items.Count : index, (due, action));
                Monitor.PulseAll(Sync);
            }
        }

        /// <summary>Runs every action that is due, including those posted meanwhile. An action that throws ends the
        /// run with that exception, as an uncaught exception on Android's main thread would end the app.</summary>
        public static int RunPending()
        {
            Attach();
            var count = 0;

            for (var action = TakeDue(); action != null; action = TakeDue())
            {
                count++;
                action();
            }

            return count;
        }

        /// <summary>Pumps, sleeping until the next action is due, until <paramref name="done"/> holds or time is up.</summary>
        public static bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            var deadline = Clock.ElapsedMilliseconds + (long)timeout.TotalMilliseconds;

            while (true)
            {
                RunPending();

                if (done())
                {
                    return true;
                }

                lock (Sync)
                {
                    var now = Clock.ElapsedMilliseconds;

                    if (now >= deadline)
                    {
                        return false;
                    }

                    var next = Items.Count > 0 ? Items[0].Due : long.MaxValue;
                    Monitor.Wait(Sync, (int)Math.Max(0, Math.Min(Math.Min(next, deadline) - now, 50)));
                }
            }
        }

        private static Action TakeDue()
        {
            lock (Sync)
            {
                if (Items.Count == 0 || Items[0].Due > Clock.ElapsedMilliseconds)
                {
                    return null;
                }

                var action = Items[0].Action;
                Items.RemoveAt(0);
                return action;
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }

                using (var done = new ManualResetEventSlim())
                {
                    MainThread.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }
        }
    }
}
