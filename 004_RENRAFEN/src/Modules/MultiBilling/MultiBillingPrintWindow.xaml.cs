/*
 * Shows the MultiPrintData in a print control and re-sizes its document whenever the window size
 * changes. Storing runs BillingStoreManager.Store behind a wait dialog. On success it closes this
 * window and its owner dialog, then refreshes the time record history; on an exception it shows
 * the message and closes only this window. The wait dialog is closed after either path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.Billing.Print;
using RENRAFEN.Modules.MultiBilling.Print;
using RENRAFEN.Modules.Billing;

namespace RENRAFEN.Modules.MultiBilling
{
    /// <summary>
    /// Interaktionslogik für MultiBillingPrintWindow.xaml
    /// </summary>
    public partial class MultiBillingPrintWindow : TR4LWindow
    {
        public MultiBillingPrintWindow(MultiPrintData _PrintData)
        {
            InitializeComponent();
            this.PrintControl.Data = _PrintData;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.PrintControl.SizeDocument();
        }

        private void StoreAndClose_Click(object sender, RoutedEventArgs e)
        {
            WaitDialog wd = new WaitDialog();
            wd.ShowWaitDialog();
            try
            {
                BillingStoreManager.Store(this.PrintControl, wd);
                this.Close();
                this.Owner.Close();
                App.MainWindowInstance.RM.UpdateTimeRecordHistoryRecords();
            }
            catch (Exception exc)
            {
                MessageBox.Show("Es ist ein Fehler aufgetreten.\r\n\r\nFehlerbeschreibung:\r\n\r\n" + exc.Message, "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.Close();
            }
            wd.CloseWaitDialog();
        }
    }
}
