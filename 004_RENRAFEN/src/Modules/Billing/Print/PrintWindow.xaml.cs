/*
 * Shows a print preview of a bill and lets the user store it. The constructor passes the document,
 * heading and reference to the print control PC, appends the heading to the window title and tints
 * the icon. The store handler runs BillingStoreManager.Store with a wait dialog, closes the window
 * in both the success and the error path, and closes the dialog afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RENRAFEN.Modules.Billing.Print
{
    using RENRAFEN.Modules.Billing;
    using RENRAFEN.Modules.Billing.Print.Processing;
    using RENRAFEN.Modules.AdditionContent.Pages;
    using JB.Data;
    using JB.GUI.WPF;
    

    /// <summary>
    /// Interaction logic for PrintWindow.xaml
    /// </summary>
    public partial class PrintWindow : TR4LClientWindow
    {
        /// <summary>
        /// The page that opened this preview (the _OwnerWindow argument).
        /// </summary>
        public BillPage OwnerPage;
        
        public PrintWindow(DocumentCreator _Document, 
            string _Head, string _Reference, Color _Color, BillPage _OwnerWindow)
        {
            InitializeComponent();
            OwnerPage   = _OwnerWindow;
            PC.Data     = _Document;
            PC.Heading  = _Head;
            PC.Reference  = _Reference;
            Title       = Title + ": " + _Head;
            UpdateIconColor(_Color);
        }
        
        private void StoreAndClose_Click(object sender, RoutedEventArgs e)
        {
            WaitDialog w = new WaitDialog();
            w.ShowWaitDialog();
            try
            {
                // The wait dialog is passed to the store call, so the call can report progress on
                // it. The window is closed before the main window's time record history is
                // reloaded.
                BillingStoreManager.Store(PC, w);
                Close();
                App.MainWindowInstance.RM.UpdateTimeRecordHistoryRecords();
            }
            catch (Exception _Ex)
            {
                MessageBox.Show("Es ist ein Fehler aufgetreten.\r\n\r\nFehlerbeschreibung:\r\n" + 
                    _Ex.Message,
                    "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // After an error the window still closes. Execution then falls through to close
                // the wait dialog, as it does in the success path.
                Close();
            }
            w.CloseWaitDialog();
        }
    }
}
