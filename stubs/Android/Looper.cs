// Stand-in of Android's main (UI) thread: one thread that runs posted work in order, with a
// SynchronizationContext so that awaits made on it come back to it, as on the phone.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public sealed class Looper
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper { get; } = new Looper();

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        public void Post(Action action) => _queue.Add(action);

        /// <summary>
        /// Runs the function on this thread and completes with its result (or its failure).
        /// </summary>
        public Task<T> Invoke<T>(Func<T> function)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));

            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // On the phone an exception that reaches the UI thread ends the app; here it is
                    // shown and the loop goes on, so a run can report it.
                    Console.WriteLine("[crash] " + ex);
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                    d(state);
                else
                    _looper.Invoke(() => { d(state); return true; }).GetAwaiter().GetResult();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// The saved state handed to an activity; nothing is saved here.
    /// </summary>
    public class Bundle
    {
    }
}
