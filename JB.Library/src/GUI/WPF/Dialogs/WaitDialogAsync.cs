using System.ComponentModel;
using System.Windows;
using JB.GUI.WPF.Controls;
using JB.Interfaces;

namespace JB.GUI.WPF.Dialogs
{
    /// <summary>
    /// Wait window: shows itself (over its Owner) while the work started through RunAsync runs and closes
    /// before the completed handler is called. One window serves one run.
    /// </summary>
    public class WaitDialogAsync : Window, IRunAsync
    {
        private readonly WaitPanel panel = new WaitPanel();

        public WaitDialogAsync()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            Title = panel.Caption;
            base.Content = panel;
            Closing += (s, e) =>
            {
                // While the work runs, closing the window asks for cancellation (if allowed) instead.
                if (!panel.IsRunning)
                    return;
                e.Cancel = true;
                if (IsCancelEnabled)
                    panel.Cancel();
            };
        }

        public string Caption { get { return panel.Caption; } set { panel.Caption = value; Title = value; } }

        public new string Content { get { return panel.Text; } set { panel.Text = value; } }

        public bool IsCancelEnabled { get { return panel.IsCancelEnabled; } set { panel.IsCancelEnabled = value; } }

        public void RunAsync(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed, object argument = null,
            string caption = null, string content = null, bool blockUi = false)
        {
            if (caption != null)
                Title = caption;
            panel.Run(doWork, completed, argument, caption, content, blockUi, Show, Close);
        }
    }
}
