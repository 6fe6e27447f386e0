/*
 * Shows a base-contract entry plus one entry per client, each paired with a matching contract row,
 * and opens a client's contract sublist in the frame when its button is clicked. Update clears the
 * list and starts two independent Async.Run loads, one for Contracts and one for Clients. Each
 * completion stores its table and calls UpdateCompleted, which builds the items only once both
 * fields are set. The clicked button is kept in CurrentHighlight so its styling can be undone on
 * the next click.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for ContractsOverview.xaml
    /// </summary>
    public partial class ContractsOverview : Page
    {
        Contracts contracts;
        Clients clients;

        public ContractsOverview()
        {
            InitializeComponent();
            this.Loaded += ContractsOverview_Loaded;
        }

        void ContractsOverview_Loaded(object sender, RoutedEventArgs e)
        {
            Update();
        }

        ObservableCollection<ContractItem> contractItems = new ObservableCollection<ContractItem>();

        Button CurrentHighlight = null;

        public void Update()
        {
            // Forgetting the old highlight stops a click after a reload from restyling a button of
            // the previous list.
            CurrentHighlight = null;
            contractItems.Clear();

            // Both fields are nulled so UpdateCompleted waits for the new pair of loads instead of
            // combining a fresh table with an old one.
            contracts = null;
            clients = null;

            JB.Threading.Async.Run(
            (ss, ee) =>
            {
                ee.Result = new Contracts();
            },
            (sss, eee) =>
            {
                contracts = (Contracts)eee.Result;
                UpdateCompleted();
            });

            JB.Threading.Async.Run(
            (ss, ee) =>
            {
                ee.Result = new Clients();
            },
            (sss, eee) =>
            {
                clients = (Clients)eee.Result;
                UpdateCompleted();
            });
        }

        void UpdateCompleted()
        {
            // Whichever load finishes first returns here; the second, in either order, gets past
            // this check and builds the list.
            if (contracts == null || clients == null)
                return;
            contractItems.Clear();

            // Rows without a client are dropped, which also keeps Field<long>("Client_ID") below
            // from meeting DBNull. Because ValidFrom is sorted ascending, the first match per
            // client has the earliest ValidFrom: of two contracts with ValidFrom A < B, A is
            // chosen.
            System.Data.DataView contractsView = new System.Data.DataView(contracts, "Client_ID IS NOT NULL", "Client_ID, ValidFrom ASC", System.Data.DataViewRowState.CurrentRows);

            // Erste Zeile ist immer der Basisvertrag
            contractItems.Add(new ContractItem()
            {
                Caption = "Basisvertrag",
                IsBaseContract = true,
                IsContainingContracts = true,
                Row = null,
                ClientID = null,
            });

            // ContractItems auflisten
            foreach (System.Data.DataRow rClient in clients.Rows)
            {
                ContractItem contractItem = new ContractItem()
                {
                    Caption = rClient.Field<string>("Caption"),
                    IsBaseContract = false,
                    Row = null,
                    ClientID = rClient.Field<long>("ID"),
                };

                // Gültigen Vertrag für diesen Kunden aus der Vertragsliste suchen
                foreach (System.Data.DataRowView rContractView in contractsView)
                {
                    var rContract = rContractView.Row;
                    if (rContract.Field<long>("Client_ID") == rClient.Field<long>("ID"))
                    {
                        contractItem.Row = rContract;
                        contractItem.IsContainingContracts = true;
                        break;
                    }
                }

                contractItems.Add(contractItem);
            }

            // The same collection is refilled on every update, so the DataContext is set only the
            // first time; later changes reach the view through the ObservableCollection's change
            // notifications.
            if (items.DataContext == null)
                items.DataContext = contractItems;

        }


        // Ein Clientitem wurde angeklickt => Büttons plus Contractliste für den CLient laden
        private void btnItem_Click(object sender, RoutedEventArgs e)
        {
            Button btnItem = (Button)sender;
            var clientItem = (btnItem.DataContext as ContractItem);
            // For the base contract entry ClientID is null, so the sublist receives null.
            frame.Navigate(new ContractsOverViewSublist(clientItem.ClientID));

            // Hightlight entfernen
            if (this.CurrentHighlight != null)
            {
                this.CurrentHighlight.Background = new SolidColorBrush(Colors.Transparent);
                this.CurrentHighlight.BorderBrush = new SolidColorBrush(Colors.Transparent);
                this.CurrentHighlight.Margin = new Thickness(0, 0, 0, 3);
                this.CurrentHighlight.BorderThickness = new Thickness(1, 1, 1, 1);
            }

            // Highlight hinzufügen
            this.CurrentHighlight = btnItem;
            this.CurrentHighlight.Background = SystemColors.ControlBrush;
            this.CurrentHighlight.BorderBrush = SystemColors.ControlDarkBrush;
            // Removing the right border and pulling the right margin out by 5 lets the selected
            // button reach past its column; the maximum Z index then draws it above its
            // neighbours.
            this.CurrentHighlight.BorderThickness = new Thickness(1, 1, 0, 1);

            this.CurrentHighlight.Margin = new Thickness(0, 0, -5, 3);

            Panel.SetZIndex(this.CurrentHighlight, int.MaxValue);
        }


        /// <summary>
        /// Bound to each list button. Row holds the matched contract and stays null for the base
        /// entry and for clients without a contract, whose IsContainingContracts stays false.
        /// </summary>
        internal class ContractItem
        {
            public ContractItem()
            {
            }

            public System.Data.DataRow Row { get; set; }
            public string Caption { get; set; }
            public bool IsBaseContract { get; set; }
            public bool IsContainingContracts { get; set; }
            public long? ClientID { get; set; }
        }
    }
}
