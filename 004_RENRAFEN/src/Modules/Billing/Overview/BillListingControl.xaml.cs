/*
 * Lists bills in a WPF control, optionally limited to one client, and lets the user filter, sort,
 * view and cancel the checked bills. Filter radio buttons and column sort buttons each store a
 * query fragment and call UpdateList, which disables the control and runs DoWork in the
 * background; RunWorkerCompleted then fills DocList with one BillItemControl per row and
 * re-enables it. Clicking a row either toggles its checkbox or asks BillListingHelper for the
 * bill's Uri, which is shown in Browser when one is set and otherwise in a new ZoomBrowserWindow.
 * Cancelling deletes a bill's tbl_recordTable rows, flags it as canceled and reloads the list.
 */
namespace RENRAFEN.Modules.Billing.Overview {
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Windows;	
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Threading;

    using JB.Threading;

    using RENRAFEN.Modules.Data;
    using RENRAFEN.Modules.AdditionContent;

    using DALVALIA.Licensing;

    /// <summary>
    /// Interaction logic for BillListingControl.xaml
    /// </summary>
    public partial class BillListingControl : UserControl {
        /// <summary>
        /// Used by both mouse handlers to fetch a bill's Uri, reporting back through
        /// BillLoadingCompleted_Handler.
        /// </summary>
        private BillListingHelper billLoader = new BillListingHelper();

        /// <summary>
        /// When set, UpdateList puts a B.Client_ID condition ahead of the filter clause.
        /// </summary>
        public long? ClientID { get; set; }
        /// <summary>
        /// When null, navigation opens separate windows, and a left click toggles the row's
        /// checkbox instead of showing the bill.
        /// </summary>
        public IBrowse Browser { get; set; }
        /// <summary>
        /// Set only at the end of the Loaded handler, so the update command stays disabled until
        /// the default filter and sort have been applied.
        /// </summary>
        private Boolean isLoaded;
        /// <summary>
        /// Holds "Column Direction" for DataView.Sort; it stays empty until the Loaded handler
        /// applies the default sort.
        /// </summary>
        private string SortString = "";
        /// <summary>
        /// Copied from the checked filter radio button's Tag and inserted after the joins in
        /// DoWork's query.
        /// </summary>
        private string WHEREClause = "";
        /// <summary>
        /// The button whose Tag holds the current sort direction; the previous button's Tag is
        /// cleared when the sort column changes.
        /// </summary>
        private Button LastSortButton;

        /// <summary>
        /// Without the AllowViewBills right, the Loaded handler is never attached, so the list is
        /// never loaded and isLoaded stays false.
        /// </summary>
        public BillListingControl() {
            this.InitializeComponent();
            UserSecurity.SetUIAccess(this, UserSecurity.UIAccessMode.Disabled, "AllowViewBills");
            if (!UserSecurity.HasAccess("AllowViewBills"))
                return;
            this.Loaded += new RoutedEventHandler(this.BillListingControl_Loaded);
        }

        /// <summary>
        /// Same steps as the parameterless constructor, but ClientID is stored before the UI is
        /// built.
        /// </summary>
        public BillListingControl(long? clientID = null) {
            this.ClientID = clientID;
            this.InitializeComponent();
            UserSecurity.SetUIAccess(this, UserSecurity.UIAccessMode.Disabled, "AllowViewBills");
            if (!UserSecurity.HasAccess("AllowViewBills"))
                return;
            this.Loaded += new RoutedEventHandler(this.BillListingControl_Loaded);
        }
        
        /// <summary>
        /// Detaches itself so that a later Loaded event does not reset the filter and the sort a
        /// second time.
        /// </summary>
        void BillListingControl_Loaded(object sender, RoutedEventArgs e) {
            this.Loaded -= new RoutedEventHandler(this.BillListingControl_Loaded);

            // Set Default Filter to [ALLE]
            rbtnDefault.IsChecked = true;

            // Set Default Sort to DateBill [DESC]
            this.btnToggleColumnSorting_Click(btnDateBill, null);

            // isLoaded is set only after the default sort has started its reload.
            isLoaded = true;
        }

        public static RoutedCommand CancelBillCommand = new RoutedCommand();
        public static RoutedCommand ViewBillCommand = new RoutedCommand();
        public static RoutedCommand UpdateListCommand = new RoutedCommand();

        private void UpdateListCommandExecuted(Object sender, ExecutedRoutedEventArgs e) {
            this.UpdateList();
        }

        /// <summary>
        /// Without a Browser, every call opens a new ZoomBrowserWindow.
        /// </summary>
        private void Navigate(Uri Uri) {
            if(Browser != null) {
                Browser.Navigate(Uri);
            } else {
                ZoomBrowserWindow wnd = new ZoomBrowserWindow(Uri);
                wnd.Show();
            }
        }

        /// <summary>
        /// Without a Browser, "about:blank" is skipped, so clearing the view does not open an empty
        /// window.
        /// </summary>
        private void Navigate(String Uri) {
            if(Browser != null) {
                Browser.Navigate(Uri);
            } else {
                if(Uri != "about:blank") {
                    ZoomBrowserWindow wnd = new ZoomBrowserWindow(Uri);
                    wnd.Show();
                }
            }
        }
            
        /// <summary>
        /// The control stays disabled until RunWorkerCompleted runs; args[0] carries the WHERE text
        /// and args[1] the sort expression.
        /// </summary>
        private void UpdateList() {
            this.IsEnabled = false;
            this.Navigate("about:blank");
            DocList.Items.Clear();

            string[] args = new string[2];
            // Every "WHERE" in the filter becomes "AND": a Tag of "WHERE B.IsCanceled = 0" with
            // ClientID 5 yields "WHERE B.Client_ID=5 AND B.IsCanceled = 0".
            if(this.ClientID.HasValue)
                args[0] = string.Format("WHERE B.Client_ID={0} {1}", this.ClientID.Value, this.WHEREClause.Replace("WHERE", "AND"));
            else
                args[0] = this.WHEREClause;
            args[1] = this.SortString;

            // Runs DoWork with args in the background, shows the wait text in waitControl, and
            // then calls RunWorkerCompleted.
            Async.RunAsyncWait(this.DoWork, this.RunWorkerCompleted, args, "Bitte warten Sie...", "... während die Rechnungsdaten geladen werden.", this.waitControl, false);
        }

        /// <summary>
        /// Each position adds Quantity*Amount/100 rounded to two decimals to the bill total, so 3 ×
        /// 1250 gives 37.50; because the joins are inner joins, a bill without positions does not
        /// appear.
        /// </summary>
        private void DoWork(Object sender, DoWorkEventArgs e) {
            string[] args = e.Argument as string[];
            DataTable dt = Query.ToDataTable("SELECT B.ID AS 'ID',\r\n" +
                                  "B.BillNr AS 'BillNr',\r\n" +
                                  "B.DateBill AS DateBill,\r\n" +
                                  "B.IsCanceled AS IsCanceled,\r\n" +
                                  "W.Symbol AS Waehrung,\r\n" +
                                  "SUM(ROUND(BP.Quantity * BP.Amount/100,2)) AS 'Value',\r\n" +
                                  "M.Caption AS Caption,\r\n" +
                                  "M.ClientIdentifier AS 'KundenNr',\r\n" +
                                  "M.Color AS 'Color'\r\n" +
                           "FROM tbl_bill B INNER JOIN tbl_clients M ON M.ID = B.Client_ID INNER JOIN tbl_billPosition BP ON BP.Bill_ID = B.ID INNER JOIN tbl_currency W ON W.ID = B.Currency_ID " + args[0] + " GROUP BY B.ID, B.BillNr, B.DateBill, B.IsCanceled, W.Symbol, M.Caption, M.ClientIdentifier, M.Color\r\n" +
                           "ORDER BY B.DateBill DESC;", null);
            // An empty sort keeps the SQL's newest-first order; ToTable copies the rows in view
            // order, so the UI receives them already sorted.
            dt.DefaultView.Sort = args[1];
            e.Result = dt.DefaultView.ToTable();
        }
        
        /// <summary>
        /// On error the list stays empty, since UpdateList already cleared it; otherwise the
        /// alternate flag flips before each add, so rows get true, false, true and so on.
        /// </summary>
        private void RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e) {
            if(e.Error != null) {
                this.IsEnabled = true;
                MessageBox.Show(e.Error.Message);
                return;
            }
            DataTable dtBills = e.Result as DataTable;
            DocList.Items.Clear();
            bool alternate = false;
            foreach(DataRow drBill in dtBills.Rows) {
                alternate = !alternate;
                DocList.Items.Add(new BillItemControl(drBill, alternate));
            }
            this.IsEnabled = true;
        }

        /// <summary>
        /// A null Uri clears the viewer instead of navigating.
        /// </summary>
        private void BillLoadingCompleted_Handler(Uri Uri) {
            if(Uri == null)
                this.Navigate("about:blank");
            else
                this.Navigate(Uri);
            this.IsEnabled = true;
        }

        /// <summary>
        /// Clicking the same button switches between DESC and ASC, and a new button starts at DESC;
        /// the button name without "btn" gives the column, so btnDateBill yields "DateBill DESC",
        /// then "DateBill ASC" on the next click.
        /// </summary>
        private void btnToggleColumnSorting_Click(object sender, RoutedEventArgs e) {
            if(!(sender is Button))
                return;
            Button btnSortColumn = sender as Button;
            if(this.LastSortButton == btnSortColumn) {
                if(btnSortColumn.Tag is string && (btnSortColumn.Tag as string) == "DESC") {
                    btnSortColumn.Tag = btnSortColumn.Tag = "ASC";
                } else {
                    btnSortColumn.Tag = btnSortColumn.Tag = "DESC";
                }
            } else {
                if(this.LastSortButton != null)
                    this.LastSortButton.Tag = null;
                btnSortColumn.Tag = "DESC";
                this.LastSortButton = btnSortColumn;
            }
            this.SortString = string.Format("{0} {1}", btnSortColumn.Name.Replace("btn", ""), btnSortColumn.Tag as string);
            this.UpdateList();
        }

        /// <summary>
        /// A Tag that is not a string clears the filter, so all bills are loaded.
        /// </summary>
        private void rbtn_FilterChanged(object sender, RoutedEventArgs e) {
            if(!(sender is RadioButton))
                return;
            RadioButton rbtn = sender as RadioButton;
            if(rbtn == null)
                return;
            this.WHEREClause = (rbtn.Tag is string) ? rbtn.Tag as string : string.Empty;
            this.UpdateList();
        }

        /// <summary>
        /// CanExecute becomes true once at least one item is checked; otherwise it keeps its
        /// default of false.
        /// </summary>
        private void ViewBillCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            if(DocList == null)
                return;
            foreach(var item in DocList.Items) {
                if((item as BillItemControl).IsChecked) {
                    e.CanExecute = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Opens a separate CreditWindow for each checked bill.
        /// </summary>
        private void ViewBillCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
            if(!UserSecurity.HasAccessToAnyOrShoutDenied("AllowSingleBill"))
                return;
            foreach(var item in DocList.Items) {
                if(((BillItemControl) item).IsChecked) {
                    CreditWindow wBill = new CreditWindow(((BillItemControl)item).BillID);
                    wBill.Show();
                }
            }
        }
        
        /// <summary>
        /// Same rule as the view command: enabled once any item is checked.
        /// </summary>
        private void CancelBillCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            if(DocList == null)
                return;
            foreach(var item in DocList.Items) {
                if(((BillItemControl) item).IsChecked) {
                    e.CanExecute = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, cancels each checked bill, and then reloads the list once.
        /// </summary>
        private void CancelBillCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e) {
            if(!UserSecurity.HasAccessToAnyOrShoutDenied("AllowCancelBills"))
                return;
            if(MessageBox.Show("Sind Sie sicher, dass sie die ausgewählten Rechnungen stornieren möchten?" +
                               "\r\nDieser Vorgang kann nicht rückgängig gemacht werden." +
                               "\r\nDie Rechnungsnummer wird wieder frei gegeben und die erfassten Zeiten können neu abgerechnet werden.", 
                               "Achtung, Sie sind im Begriff Rechnungen zu stornieren", 
                               MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
                return;
            foreach(var item in DocList.Items) {
                if(((BillItemControl)item).IsChecked)
                    this.CancelBill(((BillItemControl)item).BillID);
            }
            this.UpdateList();
        }

        /// <summary>
        /// Opens a new connection per bill, deletes the bill's record rows first, and then sets
        /// IsCanceled on the bill itself.
        /// </summary>
        private void CancelBill(long _BillID) {
            using(SqlConnection myConnection = new SqlConnection(Properties.Settings.Default.tr4lConnectionString)) {
                myConnection.Open();

                SqlCommand cmd = new SqlCommand("DELETE FROM tbl_recordTable WHERE Bill_ID = " + _BillID.ToString() + ";", myConnection);
                cmd.ExecuteNonQuery();

                cmd = new SqlCommand("UPDATE tbl_bill SET IsCanceled = 'true' WHERE ID = " + _BillID.ToString() + ";", myConnection);
                cmd.ExecuteNonQuery();

                myConnection.Close();
            }
        }
        
        /// <summary>
        /// Acts only when there is no Browser; the loaded bill then opens in a ZoomBrowserWindow
        /// through Navigate.
        /// </summary>
        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if(Browser != null)
                return;
            BillItemControl biCtrl = (sender as ListBoxItem).Content as BillItemControl;
            billLoader.GetBillUri(biCtrl.BillID, this.BillLoadingCompleted_Handler, this.waitControl);
        }

        /// <summary>
        /// The sender's Content is expected to be a BillItemControl; with a Browser set, a single
        /// click already shows the bill.
        /// </summary>
        private void ListBoxItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            BillItemControl biCtrl = (sender as ListBoxItem).Content as BillItemControl;
            if(Browser == null) {
                biCtrl.CBCheck.IsChecked = !biCtrl.CBCheck.IsChecked;
            } else {
                billLoader.GetBillUri(biCtrl.BillID, this.BillLoadingCompleted_Handler, this.waitControl);
            }
        }
        
        /// <summary>
        /// The refresh command stays disabled until the Loaded handler has finished.
        /// </summary>
        private void UpdateListeCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = isLoaded;
        }
    }
}
