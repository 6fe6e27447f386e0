/*
 * Hosts an ISaveable page in a Frame as a modal editor with its own Save command. WasCanceled
 * starts true and is cleared only on the Save path, so closing the window any other way reports a
 * cancellation through GetWasCancelled. The content is navigated to when the window handle is
 * created, after its internal storage UI is disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENRAFEN.Modules.Billing.Internal;
using TaldaRio.WPF.UI;
using System.Windows.Controls.Primitives;

namespace RENRAFEN.Modules.Billing.Dialogs
{
    /// <summary>
    /// Interaction logic for FrameWindow.xaml
    /// </summary>
    public partial class FrameWindow : Window, IWasCancelled
    {
        /// <summary>
        /// Set only by this class: true from the constructor, false in SaveCommand_Executed.
        /// </summary>
        public bool WasCanceled { get; internal set; }

        public bool GetWasCancelled() { return this.WasCanceled; }

        public ISaveable FrameContent { get; internal set; }

        public FrameWindow(ISaveable _FrameContent)
        {
            this.InitializeComponent();

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            this.FrameContent = _FrameContent;

            // Assume a cancel so that every close except a successful Save reports true.
            this.WasCanceled = true;

            this.SourceInitialized += new EventHandler(FrameWindow_SourceInitialized);
        }

        private void FrameWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Called before Navigate, so the page is already in this state when the Frame first
            // shows it.
            this.FrameContent.DisableInternalStorageUI();
            this.Frame.Navigate(this.FrameContent);
        }
        
        private void SaveCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The hosted content decides whether Save is enabled, and WPF queries this again as
            // commands are re-evaluated.
            e.CanExecute = this.FrameContent != null && this.FrameContent.CanIBeSaved();
        }

        private void SaveCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The flag is cleared before Save runs; Close is reached only if Save returns without
            // throwing.
            this.WasCanceled = false;
            this.FrameContent.Save();
            this.Close();
        }
    }
}
