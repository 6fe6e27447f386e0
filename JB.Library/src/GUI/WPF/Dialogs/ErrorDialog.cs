using System;
using System.Windows;
using System.Windows.Threading;

namespace JB.GUI.WPF.Dialogs
{
    /// <summary>
    /// Shows the exceptions left unhandled on the dispatcher of the given window in an error box over that
    /// window, and keeps the program running. Stops when the window is closed.
    /// </summary>
    public class ErrorDialog
    {
        private readonly Window owner;

        public ErrorDialog(Window owner)
        {
            this.owner = owner;
            owner.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            owner.Closed += (s, e) => owner.Dispatcher.UnhandledException -= Dispatcher_UnhandledException;
        }

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            Show(owner.IsVisible ? owner : null, e.Exception);
        }

        internal static void Show(Window owner, Exception exception)
        {
            string text = "Es ist ein unerwarteter Fehler aufgetreten:\r\n\r\n" + exception.Message
                + "\r\n\r\nDetails:\r\n" + exception;
            if (owner != null)
                MessageBox.Show(owner, text, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
            else
                MessageBox.Show(text, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Shows every exception left unhandled on the application's dispatcher in an error box over the active
    /// window and keeps the program running. Create it once, in the App constructor.
    /// </summary>
    public class ErrorDialogExecuter
    {
        public ErrorDialogExecuter()
        {
            Application.Current.DispatcherUnhandledException += (s, e) =>
            {
                e.Handled = true;
                Window active = null;
                foreach (Window w in Application.Current.Windows)
                    if (w.IsActive)
                        active = w;
                ErrorDialog.Show(active, e.Exception);
            };
        }
    }
}
