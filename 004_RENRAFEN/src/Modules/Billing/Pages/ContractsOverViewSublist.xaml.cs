/*
 * Lists contracts either at base level or for one client, and opens a ContractDetails page for a
 * selected or new contract. Without a ClientID, only contracts with no client and no project are
 * shown, and only the base-contract button is enabled. With a ClientID, the client's own contracts
 * are listed before its project contracts. Update clears the list and starts three background
 * loads, and UpdateCompleted builds the items only after all three tables are present. New
 * contract pages are hooked so that saving their header page runs Update again, and navigation
 * goes through a GoBackPage when this page sits in a ClientData window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using JB.Threading;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for ContractsOverViewSublist.xaml
    /// </summary>
    public partial class ContractsOverViewSublist : Page
    {
        #region Properties
        /// <summary>
        /// Null selects base-contract mode. A value limits both the list and the create buttons to
        /// that client.
        /// </summary>
        public long? ClientID { get; set; }
        private ObservableCollection<ContractItem> contractItems = new ObservableCollection<ContractItem>();
        #endregion
        #region Members
        /// <summary>
        /// Null until loaded. Besides gating UpdateCompleted, a null contracts table makes the
        /// create buttons do nothing.
        /// </summary>
        private Internal.Contracts contracts;
        private Internal.Clients clients;
        private Internal.Projects projects;
        private Button CurrentHighlight;
        #endregion

        #region Initialization
        /// <summary>
        /// Display entry for one contract row. IsBaseContract and IsProjectContract record which
        /// filter produced it, and Description already carries its display label.
        /// </summary>
        internal class ContractItem
        {
            public ContractItem() { }
            public System.Data.DataRow Row { get; set; }
            public string Caption { get; set; }
            public string Description { get; set; }
            public bool IsBaseContract { get; set; }
            public bool IsProjectContract { get; set; }
            public bool IsContainingContracts { get; set; }
            public long? ContractID { get; set; }
        }

        public ContractsOverViewSublist(long? _ClientID)
        {
            this.ClientID = _ClientID;
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(ContractsOverview_Loaded);
        }

        private void ContractsOverview_Loaded(object sender, RoutedEventArgs e)
        {
            // The enable states are derived from ClientID on each load: null enables only Basis,
            // while a value enables Client and Project.
            this.btnBasis.IsEnabled = !this.ClientID.HasValue;
            this.btnClient.IsEnabled = !this.btnBasis.IsEnabled;
            this.btnProject.IsEnabled = this.btnClient.IsEnabled;
            this.Update();
        }
        #endregion

        #region Data Management
        public void Update()
        {
            // The highlighted button belongs to the old item list, so it is forgotten before the
            // list is rebuilt.
            CurrentHighlight = null;
            contractItems.Clear();
            this.contracts = null;
            this.clients = null;
            this.projects = null;

            #region Lade Projekte
            // Three independent loads. Each completion stores its table and tries UpdateCompleted,
            // which goes ahead only once all three are set.
            Async.Run((ss, ee) =>
            {
                ee.Result = new Internal.Projects();
            },
            (sss, eee) =>
            {
                this.projects = (eee.Result as Internal.Projects);
                this.UpdateCompleted();
            });
            #endregion
            #region Lade Verträge
            Async.Run((ss, ee) =>
            {
                ee.Result = new Internal.Contracts();
            },
            (sss, eee) =>
            {
                this.contracts = (eee.Result as Internal.Contracts);
                this.UpdateCompleted();
            });
            #endregion
            #region Lade Kunden
            Async.Run((ss, ee) =>
            {
                ee.Result = new Internal.Clients();
            },
            (sss, eee) =>
            {
                this.clients = (eee.Result as Internal.Clients);
                this.UpdateCompleted();
            });
            #endregion
        }

        private void UpdateCompleted()
        {
            // Earlier completions return here. The list is rebuilt only when contracts, clients
            // and projects are all loaded.
            if (this.contracts == null || this.clients == null || this.projects == null) return;
            contractItems.Clear();

            if (!ClientID.HasValue)
            {
                // Base contracts have neither a client nor a project. Rows are sorted by Caption,
                // then by ValidFrom.
                DataView results = new DataView(contracts, "Project_ID IS NULL AND Client_ID IS NULL", "Caption, ValidFrom ASC", DataViewRowState.CurrentRows);
                // A blank or whitespace description becomes null. Any other text gets a label line
                // in front: for example, Monthly becomes "Beschreibung:", then a CRLF, then
                // Monthly.
                foreach (DataRowView drv in results)
                    contractItems.Add(new ContractItem()
                    {
                        Caption = drv.Row.Field<string>("Caption"),
                        Description = (string.IsNullOrWhiteSpace(drv.Row.Field<string>("Description"))) ? null : "Beschreibung: \r\n" + drv.Row.Field<string>("Description"),
                        ContractID = drv.Row.Field<long>("ID"),
                        IsBaseContract = true,
                        IsProjectContract = false,
                        Row = drv.Row
                    });
            }
            else
            {
                // ClientID always has a value in this branch, so an ID of 42 yields "Client_ID =
                // 42 AND Project_ID IS NULL". The second view selects the same client's contracts
                // that belong to a project.
                DataView results = new DataView(contracts, string.Format("Client_ID = {0} AND Project_ID IS NULL", this.ClientID), "Caption, ValidFrom ASC", DataViewRowState.CurrentRows);
                DataView results2 = new DataView(contracts, string.Format("Client_ID = {0} AND Project_ID IS NOT NULL", ClientID), "Caption, ValidFrom ASC", DataViewRowState.CurrentRows);
                foreach (DataRowView drv in results)
                    contractItems.Add(new ContractItem()
                    {
                        Caption = drv.Row.Field<string>("Caption"),
                        Description = (string.IsNullOrWhiteSpace(drv.Row.Field<string>("Description"))) ? null : "Beschreibung: \r\n" + drv.Row.Field<string>("Description"),
                        ContractID = drv.Row.Field<long>("ID"),
                        IsBaseContract = false,
                        IsProjectContract = false,
                        Row = drv.Row
                    });
                // Project contracts are added after all client-level contracts, so the list shows
                // the two groups in that order, each sorted by Caption and ValidFrom.
                foreach (DataRowView drv in results2)
                    contractItems.Add(new ContractItem()
                    {
                        Caption = drv.Row.Field<string>("Caption"),
                        Description = (string.IsNullOrWhiteSpace(drv.Row.Field<string>("Description"))) ? null : "Beschreibung: \r\n" + drv.Row.Field<string>("Description"),
                        ContractID = drv.Row.Field<long>("ID"),
                        IsBaseContract = false,
                        IsProjectContract = true,
                        Row = drv.Row
                    });
            }
            
            //add contract items to datacontext
            if (items.DataContext == null)
                items.DataContext = contractItems; 
        }
        #endregion

        #region Button-Interaction
        /// <summary>
        /// Runs after ContractDetails has handled its own Loaded event, which it subscribed to in
        /// its constructor, so its Page property is already set. Saving the header page then
        /// refreshes this list.
        /// </summary>
        private void cd_Loaded(object sender, RoutedEventArgs e)
        {
            ((ContractDetails)sender).Page.saveCommand.Executed += saveCommand_Executed;
        }

        void saveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //Update contracts
            this.Update();
        }

        private void btnBasis_Click(object sender, RoutedEventArgs e)
        {
            // NewContract needs the loaded contracts table, so clicks made before the load
            // finishes are ignored.
            if (contracts == null) return;
            ContractDetails det = new ContractDetails(contracts.NewContract(), StaticTables.ContractTypes.BaseContract);
            det.Loaded += cd_Loaded;
            this.Navigate(det);
        }
        
        private void btnClient_Click(object sender, RoutedEventArgs e)
        {
            if (contracts == null) return;
            ContractDetails det = new ContractDetails(contracts.NewContract(), StaticTables.ContractTypes.ClientContract);
            // The client ID must be set before navigation, because ContractDetails hands it to its
            // header page when it loads.
            det.ClientID = this.ClientID;
            det.Loaded += cd_Loaded;
            this.Navigate(det);
        }
        
        private void btnProject_Click(object sender, RoutedEventArgs e)
        {
            if (contracts == null) return;
            ContractDetails det = new ContractDetails(contracts.NewContract(), StaticTables.ContractTypes.ProjectContract);
            det.ClientID = this.ClientID;
            det.Loaded += cd_Loaded;
            this.Navigate(det);
        }

        #region Navigation
        /// <summary>
        /// Same rule as in ContractDetails: inside a ClientData window the target is wrapped in a
        /// GoBackPage across the window frame; elsewhere it opens in this page's own frame.
        /// </summary>
        private void Navigate(object GoTo)
        {
            if (Window.GetWindow(this) is ClientData)
            {
                var win = Window.GetWindow(this) as ClientData;
                win.frame.Navigate(new GoBackPage(GoTo, win.frame.Content));
            }
            else
                frame.Navigate(GoTo);
        }
        #endregion

        private void btnItemClick(object sender, RoutedEventArgs e)
        {
            Button btn = (sender as Button);
            var parent = (btn.DataContext as ContractItem);

            // Existing contracts open with no contract type and no ClientID, and no save hook is
            // attached here, unlike for new contracts.
            this.Navigate(new ContractDetails(contracts.GetContract(parent.Row)));

            if (this.CurrentHighlight != null)
            {
                this.CurrentHighlight.Background = new SolidColorBrush(Colors.Transparent);
                this.CurrentHighlight.BorderBrush = new SolidColorBrush(Colors.Transparent);
                this.CurrentHighlight.Margin = new Thickness(0.0, 0.0, 0.0, 3.0);
                this.CurrentHighlight.BorderThickness = new Thickness(1, 1, 1, 1);
            }

            CurrentHighlight = btn;
            // Same highlight scheme as in ContractDetails, but with a lighter background and a
            // five-unit overhang.
            this.CurrentHighlight.Background = SystemColors.ControlLightBrush;
            this.CurrentHighlight.BorderBrush = SystemColors.ControlDarkBrush;
            this.CurrentHighlight.BorderThickness = new Thickness(1, 1, 0, 1);
            this.CurrentHighlight.Margin = new Thickness(0.0, 0.0, -5.0, 3.0);
            Panel.SetZIndex(this.CurrentHighlight, Int32.MaxValue);
        }
        #endregion

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Requires the AllowContractDelete permission, then a Yes/No confirmation. Answering
            // No leaves everything unchanged.
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowContractDelete")) return;

            ContractItem data = ((sender as MenuItem).DataContext as ContractItem);

            if (MessageBox.Show("Dieser Vorgang kann nicht rückgängig gemacht werden. Möchten Sie wirklich diesen Vertrag und alle untergeordneten Staffeln entfernen?", "Bestätigung erforderlich", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // The item is removed and the detail frame cleared first. The list is not reloaded
            // afterwards, so this local removal is what the user sees.
            this.contractItems.Remove(data);
            frame.Navigate(new BlankPage());
            this.NavigationService.RemoveBackEntry();
            // Deletes through the Contract object for the item's row.
            contracts.GetContract(data.Row).Delete();
        }
    }
}
