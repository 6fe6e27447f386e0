/*
 * Shows a client picker filled from StaticTables.Clients and, on Save, copies the chosen row's ID
 * and Caption into public properties. Setting DialogResult then ends the modal dialog, so callers
 * read ID and Caption after ShowDialog returns true.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing.Dialogs
{
    /// <summary>
    /// Interaction logic for ClientSelection.xaml
    /// </summary>
    public partial class ClientSelection : Window
    {
        public ClientSelection()
        {
            InitializeComponent();

            this.SourceInitialized += new EventHandler(ClientSelection_SourceInitialized);
        }

        private void ClientSelection_SourceInitialized(object sender, EventArgs e)
        {
            // Runs once the window handle exists, after InitializeComponent has created the list,
            // and passes the column names Caption and Color to the list.
            this.list.BindData(StaticTables.Clients, "Caption", "Color");
        }

        public long ID { get; internal set; }

        public string Caption { get; internal set; }

        private void SaveCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Save stays disabled until a row is selected, and also while the list itself is null.
            e.CanExecute = this.list != null && this.list.SelectedItem != null;
        }

        private void SaveCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Both casts require the selected item's Data to be a DataRow with a long ID and a
            // string Caption; any other type throws InvalidCastException.
            this.ID = (long)((DataRow)this.list.SelectedItem.Data)["ID"];
            this.Caption = (string)((DataRow)this.list.SelectedItem.Data)["Caption"];

            // On a window opened with ShowDialog, this closes it and makes ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
