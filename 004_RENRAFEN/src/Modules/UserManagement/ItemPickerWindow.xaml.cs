using System;
using System.Windows;
using System.Data;
using System.ComponentModel;
using TaldaRio.WPF.UI;
using System.Collections.ObjectModel;
using JB.Threading;

namespace RENRAFEN.Modules.UserManagement
{
    /// <summary>
    /// WANRING because
    /// i dont want to break apart the method, the caller does nothing with selected items
    /// its actions are done once the caller closes the dialog
    /// and to fetching the items is one time operation in this instance
    /// because of this is it :
    /// 
    /// the caller will initialize all his objects he needs to manipulate
    /// and all these objects will be diposed while the caller instance is closed
    /// 
    /// there forms to create async operations on there own!
    /// </summary>
    public partial class ItemPickerWindow : Window
    {
        /// <summary>
        /// Delegate für das Füllen des Fensters.
        /// </summary>
        /// <returns></returns>
        public delegate DataTable ItemPickerLoadDataAsync(params long[] dropIds);

        /// <summary>
        /// Both are kept until SourceInitialized, where they are handed to the worker through
        /// AsyncParams rather than read from these fields.
        /// </summary>
        ItemPickerLoadDataAsync FetchData;
        long[] DropIds;

        /// <summary>
        /// Holt sich das Ergebnis.
        /// </summary>
        public ObservableCollection<SelectionItem> SelectedItems {
            get
            {
                // Returns null, not an empty collection, when the control or its selection is
                // missing, so callers must check for null.
                if (itemsControl == null || itemsControl.SelectedItems == null) return null;
                return itemsControl.SelectedItems;
            }
        }
        
        /// <summary>
        /// Konstruktor mit Benutzervorgabe des Datensatz Delegate.
        /// </summary>
        /// <param name="fetchData">Delegate für den Datensatz.</param>
        public ItemPickerWindow(ItemPickerLoadDataAsync fetchData, long[] dropIds){
            FetchData = fetchData;
            DropIds = dropIds;
            InitializeComponent();

            // Loading waits for SourceInitialized, so the window has its native handle before the
            // fetch starts and before the completion handler can show a MessageBox or close it.
            this.SourceInitialized += new EventHandler(ItemPickerWindow_SourceInitialized);
        }

        void ItemPickerWindow_SourceInitialized(object sender, EventArgs e)
        {
            DoWorkEventHandler Fetch = delegate(object ss, DoWorkEventArgs ee)
            {
                // The worker reads only its argument, never the window's fields.
                var Argument = ee.Argument as AsyncParams;
                ee.Result = Argument.Delegate(Argument.dropIds);
            };

            Async.RunAsyncWait(Fetch, delegate(object sss, RunWorkerCompletedEventArgs eee)
            {
                // The delegate must return a DataTable; any other result makes the cast null and
                // this line throws. ToTable builds a new table from the rows the default view
                // exposes.
                DataTable dt = (eee.Result as DataTable).DefaultView.ToTable();
                // An empty table means nothing is left to pick, so the dialog ends with
                // DialogResult false, as with Cancel, and nothing is bound.
                if (dt.Rows.Count == 0)
                {
                    MessageBox.Show("Es stehen keine Elemente zur Auswahl zur Verfügung.\r\nSie haben bereits alle gewählt oder es sind keine vorhanden.", "Hinweis",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    this.DialogResult = false;
                    Close();
                    return;
                }
                // Items are labelled from the "Caption" column, so the delegate's table must
                // contain it.
                itemsControl.BindData(dt, "Caption");
            },
            // es muss in diese sltamer art gemacht werden, weil ich den Fetch Thread auf UI zugreifen lassen muss zum kopieren
            new AsyncParams() { Delegate = FetchData, dropIds = DropIds },
            null, null, waitControl, false);
        }

        /// <summary>
        /// Dialog bestätigen.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Dialog abbrechen.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// asyncParameter
        /// </summary>
        internal class AsyncParams {
            public ItemPickerLoadDataAsync Delegate;
            public long[] dropIds;
        }
    }
}
