using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using JB.GUI.WPF.Dialogs;
using JB.Interfaces;

namespace JB.Threading
{
    /// <summary>
    /// Runs work on a BackgroundWorker. The completed handler runs on the thread that started the work
    /// (the UI thread in the programs), through the SynchronizationContext the BackgroundWorker captures.
    /// </summary>
    public static class Async
    {
        /// <summary>
        /// Starts doWork with the argument. The worker reports progress and supports cancellation
        /// (sender is the BackgroundWorker). blockUi disables the active window until completed has been called.
        /// </summary>
        public static BackgroundWorker Run(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed,
            object argument = null, bool blockUi = false, ProgressChangedEventHandler progressChanged = null)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            Action unblock = blockUi ? BlockActiveWindow() : null;
            worker.DoWork += doWork;
            if (progressChanged != null)
                worker.ProgressChanged += progressChanged;
            worker.RunWorkerCompleted += (s, e) =>
            {
                worker.Dispose();
                if (unblock != null)
                    unblock();
                if (completed != null)
                    completed(s, e);
            };
            worker.RunWorkerAsync(argument);
            return worker;
        }

        /// <summary>
        /// Runs the work through the given wait control, which shows caption and content while it runs.
        /// Without a wait control a WaitDialogAsync shows the caption; without caption nothing is shown.
        /// </summary>
        public static void RunAsyncWait(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed,
            object argument = null, string caption = null, string content = null, IRunAsync waitControl = null,
            bool blockUi = true)
        {
            if (waitControl == null && caption == null)
                Run(doWork, completed, argument, blockUi);
            else
                (waitControl ?? NewWaitDialog()).RunAsync(doWork, completed, argument, caption, content, blockUi);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IRunAsync NewWaitDialog()
        {
            return new WaitDialogAsync { Owner = ActiveWindow(), IsCancelEnabled = false };
        }

        private static readonly Dictionary<object, int> blocked = new Dictionary<object, int>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Action BlockActiveWindow()
        {
            Window window = ActiveWindow();
            if (window == null)
                return null;
            int count;
            blocked.TryGetValue(window, out count);
            blocked[window] = count + 1;
            window.IsEnabled = false;
            return () =>
            {
                if (--blocked[window] > 0)
                    return;
                blocked.Remove(window);
                window.IsEnabled = true;
            };
        }

        private static Window ActiveWindow()
        {
            if (Application.Current == null)
                return null;
            Window main = Application.Current.MainWindow;
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                ?? (main != null && main.IsVisible ? main : null);
        }
    }
}
