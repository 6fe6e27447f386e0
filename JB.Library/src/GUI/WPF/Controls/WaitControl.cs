using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JB.Interfaces;

namespace JB.GUI.WPF.Controls
{
    /// <summary>
    /// Overlay that covers its place in the layout with a wait box (caption, text, progress bar, cancel
    /// button) while work started through RunAsync runs. Hidden otherwise.
    /// </summary>
    public class WaitControl : UserControl, IRunAsync
    {
        private readonly WaitPanel panel = new WaitPanel
        {
            Background = Brushes.White,
            BorderBrush = Brushes.Gray,
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsCancelEnabled = false
        };

        public WaitControl()
        {
            Panel.SetZIndex(this, 100);
            Visibility = Visibility.Collapsed;
            base.Content = new Grid { Background = new SolidColorBrush(Color.FromArgb(0xB0, 0xFF, 0xFF, 0xFF)), Children = { panel } };
        }

        /// <summary>Heading of the wait box.</summary>
        public string Caption { get { return panel.Caption; } set { panel.Caption = value; } }

        /// <summary>Text of the wait box (replaces the control's content property: the box stays).</summary>
        public new string Content { get { return panel.Text; } set { panel.Text = value; } }

        /// <summary>Shows the cancel button, which sets CancellationPending on the running work.</summary>
        public bool IsCancelEnabled { get { return panel.IsCancelEnabled; } set { panel.IsCancelEnabled = value; } }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        public void RunAsync(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed, object argument = null,
            string caption = null, string content = null, bool blockUi = false)
        {
            panel.Run(doWork, completed, argument, caption, content, blockUi, Show, Hide);
        }
    }
}
