/*
 * Shows a caption and an indeterminate progress bar while one or more work items run through
 * Async.Run. It hides itself when the count of running items falls back to zero. Each call
 * replaces the caption and tooltip, so the texts of the most recent call are the ones shown.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using JB.Interfaces;
using JB.Threading;

namespace JB.GUI.WPF.Controls
{
    /// <summary>
    /// Small busy indicator (running bar and caption) for work that runs while the user carries on.
    /// Visible only while work started through RunAsync runs.
    /// </summary>
    public class BackgroundTaskControl : UserControl, IRunAsync
    {
        private readonly TextBlock caption = new TextBlock { Margin = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
        /// <summary>
        /// Counts work items that have started but not yet completed. It is changed without
        /// locking; the IRunAsync contract has completed run on the calling thread.
        /// </summary>
        private int running;

        public BackgroundTaskControl()
        {
            Visibility = Visibility.Collapsed;
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Bottom;
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = { caption, new ProgressBar { Width = 80, Height = 12, IsIndeterminate = true, VerticalAlignment = VerticalAlignment.Center } }
            };
        }

        public void RunAsync(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed, object argument = null,
            string caption = null, string content = null, bool blockUi = false)
        {
            this.caption.Text = caption ?? "";
            ToolTip = content;
            running++;
            Visibility = Visibility.Visible;
            Async.Run(doWork, (s, e) =>
            {
                // Example: two runs started back to back raise running to 2. The first completion
                // lowers it to 1 and the control stays visible. The second lowers it to 0 and
                // collapses the control before that run's completed handler is called.
                if (--running == 0)
                    Visibility = Visibility.Collapsed;
                if (completed != null)
                    completed(s, e);
            }, argument, blockUi);
        }
    }
}
