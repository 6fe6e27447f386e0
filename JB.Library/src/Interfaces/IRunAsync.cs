using System.ComponentModel;

namespace JB.Interfaces
{
    /// <summary>
    /// Something that runs a background work item and shows the user that it is waiting for it
    /// (WaitControl, BackgroundTaskControl, WaitDialogAsync). Async.RunAsyncWait hands its work to it.
    /// </summary>
    public interface IRunAsync
    {
        /// <summary>
        /// Runs doWork on a BackgroundWorker (progress and cancellation supported) and calls completed on the
        /// calling thread. Caption and content replace the shown texts when given; blockUi disables the active
        /// window while the work runs.
        /// </summary>
        void RunAsync(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed, object argument = null,
            string caption = null, string content = null, bool blockUi = false);
    }
}
