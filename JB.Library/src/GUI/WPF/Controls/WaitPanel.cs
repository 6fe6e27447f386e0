using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JB.Threading;

namespace JB.GUI.WPF.Controls
{
    /// <summary>
    /// The box WaitControl and WaitDialogAsync show: caption, text, progress bar and a cancel button.
    /// It runs the work items and knows while any of them is running.
    /// </summary>
    internal class WaitPanel : Border
    {
        private readonly TextBlock caption = new TextBlock { FontWeight = FontWeights.Bold, FontSize = 14, Margin = new Thickness(0, 0, 0, 6), TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock content = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        private readonly ProgressBar progress = new ProgressBar { Height = 16, IsIndeterminate = true };
        private readonly Button cancel = new Button { Content = "Abbrechen", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
        private readonly List<BackgroundWorker> workers = new List<BackgroundWorker>();

        public WaitPanel()
        {
            caption.Text = "Bitte warten...";
            Padding = new Thickness(16);
            MinWidth = 300;
            MaxWidth = 450;
            cancel.Click += (s, e) => Cancel();
            Child = new StackPanel { Children = { caption, content, progress, cancel } };
        }

        public string Caption { get { return caption.Text; } set { caption.Text = value; } }
        public string Text { get { return content.Text; } set { content.Text = value; } }

        public bool IsCancelEnabled
        {
            get { return cancel.Visibility == Visibility.Visible; }
            set { cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsRunning { get { return workers.Count > 0; } }

        /// <summary>Asks every running worker to stop (it sees CancellationPending).</summary>
        public void Cancel()
        {
            foreach (BackgroundWorker w in workers)
                w.CancelAsync();
        }

        /// <summary>
        /// Runs the work; started is called once it runs (after the window was blocked), finished after the
        /// last running work item ended and before its completed handler runs.
        /// </summary>
        public void Run(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed, object argument,
            string caption, string content, bool blockUi, Action started, Action finished)
        {
            if (caption != null)
                Caption = caption;
            if (content != null)
                Text = content;
            progress.IsIndeterminate = true;
            BackgroundWorker worker = null;
            worker = Async.Run(doWork, (s, e) =>
            {
                workers.Remove(worker);
                if (workers.Count == 0)
                    finished();
                if (completed != null)
                    completed(s, e);
            }, argument, blockUi, (s, e) =>
            {
                progress.IsIndeterminate = false;
                progress.Value = e.ProgressPercentage;
            });
            workers.Add(worker);
            started();
        }
    }
}
