// Part of the stand-in for the Android host: its UI thread.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Headless
{
    /// <summary>Single-threaded message loop + SynchronizationContext: the headless "UI thread".</summary>
    public sealed class MainThreadDispatcher : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback cb, object state)> _queue = new Queue<(SendOrPostCallback, object)>();
        int _threadId = -1;

        public bool IsMainThread => Environment.CurrentManagedThreadId == _threadId;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue) { _queue.Enqueue((d, state)); Monitor.Pulse(_queue); }
        }

        public void Post(Action action) => Post(_ => action(), null);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ => { try { d(state); tcs.SetResult(true); } catch (Exception e) { tcs.SetException(e); } }, null);
            tcs.Task.GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Makes the calling thread the main thread and pumps until the task returned by <paramref name="main"/> completes.
        /// Exceptions thrown by queued work (e.g. async void handlers) propagate out of Run, like an unhandled UI-thread exception.</summary>
        public void Run(Func<Task> main)
        {
            _threadId = Environment.CurrentManagedThreadId;
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                Task task = null;
                Post(_ => task = main(), null);
                while (true)
                {
                    (SendOrPostCallback cb, object state) item;
                    lock (_queue)
                    {
                        while (_queue.Count == 0 && !(task?.IsCompleted ?? false))
                            Monitor.Wait(_queue, 50);   // timed: Task completion does not pulse us
                        if (_queue.Count == 0) break;   // task done and queue drained
                        item = _queue.Dequeue();
                    }
                    item.cb(item.state);
                }
                task.GetAwaiter().GetResult();
            }
            finally { SetSynchronizationContext(previous); }
        }
    }
}
