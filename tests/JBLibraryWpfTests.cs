/*
 * Runs Async.Run under a queueing SynchronizationContext that the test thread pumps, as a UI
 * dispatcher would. The tests check that work runs on another thread, that progress and completion
 * run on the pumping thread, and that cancellation and exceptions reach the completed handler.
 * RunOnContext installs the context, starts the worker, lets the caller act on it, pumps until the
 * completed handler has run, and restores the previous context.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using JB.Threading;
using Xunit;

namespace telriNo.Tests
{
    // Async as the WPF parts use it, run without WPF.
    public class JBLibraryWpfTests
    {
        /// <summary>A UI-thread stand-in: posts are queued and run on the thread that pumps them.</summary>
        private class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Thread-safe, so workers can post from their threads while the test thread takes
            /// items.
            /// </summary>
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state) { queue.Add(() => d(state)); }

            public void PumpUntil(Func<bool> done)
            {
                Action item;
                // done is checked before each wait. The 30-second timeout ends pumping when
                // nothing more arrives, and the caller then gets a null result instead of hanging.
                while (!done() && queue.TryTake(out item, 30000))
                    item();
            }
        }

        private static RunWorkerCompletedEventArgs RunOnContext(DoWorkEventHandler doWork, object argument,
            Action<ProgressChangedEventArgs> progress, Action<BackgroundWorker> started, out int completedThread)
        {
            QueueContext context = new QueueContext();
            // Saved so the finally can restore it, even when the worker or an assertion throws.
            SynchronizationContext before = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                RunWorkerCompletedEventArgs result = null;
                int thread = 0;
                // The completed handler records its thread and args. The progress handler is only
                // wrapped when the caller gives one.
                BackgroundWorker worker = Async.Run(doWork, (s, e) => { thread = Thread.CurrentThread.ManagedThreadId; result = e; },
                    argument, false, progress == null ? null : new ProgressChangedEventHandler((s, e) => progress(e)));
                // Called after Run has returned and before pumping, so started can act on a
                // running worker.
                if (started != null)
                    started(worker);
                context.PumpUntil(() => result != null);
                completedThread = thread;
                return result;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(before);
            }
        }

        [Fact]
        public void Async_Run_WorksInBackgroundAndCompletesOnCallersThreadWithProgress()
        {
            int workThread = 0, progressThread = 0, completedThread;
            RunWorkerCompletedEventArgs e = RunOnContext((s, a) =>
            {
                workThread = Thread.CurrentThread.ManagedThreadId;
                ((BackgroundWorker)s).ReportProgress(50);
                // The argument is a boxed long, so it is unboxed as long: 21 * 2 = 42.
                a.Result = (long)a.Argument * 2;
            }, 21L, p => { Assert.Equal(50, p.ProgressPercentage); progressThread = Thread.CurrentThread.ManagedThreadId; }, null, out completedThread);

            Assert.Equal(42L, e.Result);
            // Completion and progress must run on the thread that pumped the context, and the work
            // elsewhere.
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, completedThread);
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, progressThread);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, workThread);
        }

        [Fact]
        public void Async_Run_CancelAndErrorReachCompleted()
        {
            int thread;
            ManualResetEvent cancelled = new ManualResetEvent(false);
            RunWorkerCompletedEventArgs e = RunOnContext((s, a) =>
            {
                // The work blocks until started has called CancelAsync and set the event, so
                // CancellationPending is already true when read. The five-second timeout bounds
                // the wait.
                cancelled.WaitOne(5000);
                a.Cancel = ((BackgroundWorker)s).CancellationPending;
            }, null, null, w => { w.CancelAsync(); cancelled.Set(); }, out thread);
            Assert.True(e.Cancelled);

            // An exception thrown in the work is expected in e.Error rather than escaping the
            // worker thread.
            e = RunOnContext((s, a) => { throw new InvalidOperationException("kaputt"); }, null, null, null, out thread);
            Assert.Equal("kaputt", e.Error.Message);
        }
    }
}
