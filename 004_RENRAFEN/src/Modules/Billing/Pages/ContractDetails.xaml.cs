/*
 * Shows one contract: its header page in the left frame, and a list of its price-tier entries
 * (products and users) that open a quantity price editor. Update clears the list, nulls three
 * cached tables and starts three background loads. Each completion calls UpdateCompleted, which
 * does nothing until all three tables are present, then filters the tier rows by contract ID and
 * fills the bound collection. Adding an entry needs permission and a saved contract, and the
 * editor's save command starts a fresh Update. Inside a ClientData window, pages open across the
 * whole window frame inside a GoBackPage instead of in the right frame.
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
    /// Interaction logic for ContractDetails.xaml
    /// </summary>
    public partial class ContractDetails : Page
    {
        #region Members
        private Internal.Contract contract;
        private Internal.ContractType type;
        /// <summary>
        /// These three tables stay null until their background load finishes. UpdateCompleted
        /// builds the list only once all three are non-null.
        /// </summary>
        private Internal.ContractProductDetails cpd;
        private Internal.Products products;
        private tr4lData.tbl_userDataTable users;

        /// <summary>
        /// The button currently drawn as selected. It is reset to the plain style when another item
        /// is clicked.
        /// </summary>
        private Button CurrentHighlight;
        #endregion

        #region Properties
        /// <summary>
        /// Handed to the ContractPage when this page loads, so callers must set it before the
        /// Loaded event fires.
        /// </summary>
        public long? ClientID { get; set; }
        /// <summary>
        /// Bound once as the list's DataContext. Because it is observable, later Clear and Add
        /// calls show in the list without rebinding.
        /// </summary>
        private ObservableCollection<ContractItem> contractItems = new ObservableCollection<ContractItem>();
        #endregion

        #region Initialization
        /// <summary>
        /// One list entry: a tier row from the contract product details, plus the caption of the
        /// product or user it refers to. Sorting compares captions with string.CompareTo, so the
        /// order is culture-sensitive. Comparing with anything that is not a ContractItem throws
        /// ArgumentException.
        /// </summary>
        internal class ContractItem : IComparable
        {
            public ContractItem() { }
            public System.Data.DataRow Row { get; set; }
            public string Caption { get; set; }
            public bool IsProduct { get; set; }
            public long? ContractProductDetailsID { get; set; }

            public int CompareTo(object obj)
            {
                if (obj is ContractItem)
                {
                    ContractItem other = (ContractItem)obj;
                    return this.Caption.CompareTo(other.Caption);
                }
                else
                    throw new ArgumentException("object is not a Contract item");
            }
        }

        /// <summary>
        /// The type is optional and is passed to ContractPage unchanged, so an existing contract
        /// opened without one passes null through.
        /// </summary>
        public ContractDetails(Internal.Contract _Contract, Internal.ContractType _Type = null)
        {
            contract = _Contract;
            type = _Type;
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(ContractDetails_Loaded);
        }
        
        /// <summary>
        /// Exposed so a host can subscribe to the header page's save command.
        /// ContractsOverViewSublist does this in its own Loaded handler. That handler is attached
        /// after this page's handler, so it runs later and finds Page already set.
        /// </summary>
        public ContractPage Page { get; internal set; } 
        private void ContractDetails_Loaded(object sender, RoutedEventArgs e)
        {
            // A new ContractPage is created on every Loaded event, so each time this page is shown
            // it gets a fresh header page and a reload.
            Page = new Pages.ContractPage(contract, type) { ClientID = this.ClientID };
            this.leftFrame.Navigate(Page);
            this.Update();
        }

        #region Data Management
        public void Update()
        {
            // Clearing and nulling first empties the list and keeps UpdateCompleted blocked until
            // all three new loads have completed.
            contractItems.Clear();
            cpd = null;
            products = null;
            users = null;

            #region Lade Produktpreisstaffeln
            // The three loads run independently and may finish in any order. Each completion
            // stores the Result set by its work delegate and then tries UpdateCompleted.
            Async.Run((ss, ee) =>
            {
                ee.Result = new Internal.ContractProductDetails();
            },
            (sss, eee) =>
            {
                this.cpd = (eee.Result as Internal.ContractProductDetails);
                this.UpdateCompleted();
            });
            #endregion
            #region Lade Produktliste
            Async.Run((ss, ee) =>
            {
                ee.Result = new Internal.Products(false);
            },
            (sss, eee) =>
            {
                this.products = (eee.Result as Internal.Products);
                this.UpdateCompleted();
            });
            #endregion
            #region Lade Benutzerliste
            Async.Run((ss, ee) =>
            {
                ee.Result = new RENRAFEN.tr4lDataTableAdapters.tbl_userTableAdapter().GetData();
            },
            (sss, eee) =>
            {
                this.users = (eee.Result as tr4lData.tbl_userDataTable);
                this.UpdateCompleted();
            });
            #endregion
        }

        private void UpdateCompleted()
        {
            // Only the completion that finds all three tables present gets past this guard;
            // earlier ones return without touching the list.
            if (cpd == null || users == null || products == null) return;
            contractItems.Clear();

            // Keeps only the current rows of this contract. For example, contract.ID 17 gives the
            // filter "Contract_ID = 17", and deleted rows are left out.
            DataView results = new DataView(cpd, string.Format("Contract_ID = {0}", contract.ID), "", DataViewRowState.CurrentRows);
            List<ContractItem> userItems = new List<ContractItem>(),
                               prods = new List<ContractItem>();

            foreach (DataRowView drv in results)
            {
                Internal.ContractProductDetail row = cpd.GetContractProductDetail(drv.Row);
                // Rows that refer to a product take their caption from the product list. Every
                // other reference type is treated as a user and looked up in the user table. Both
                // lookups read Reference_ID.Value, so each tier row needs a reference.
                if(row.ReferenceType_ID == StaticTables.ReferenceTypes.TypeProduct.ID)
                    prods.Add(new ContractItem()
                    {
                        ContractProductDetailsID = row.ID,
                        IsProduct = true,
                        Row = row.Row,
                        Caption = products.FindByID(row.Reference_ID.Value).Field<string>("Caption")
                    });
                else
                    userItems.Add(new ContractItem()
                    {
                        ContractProductDetailsID = row.ID,
                        IsProduct = false,
                        Row = row.Row,
                        Caption = this.users.FindByID(row.Reference_ID.Value).Caption
                    });
            }

            // Products come first, then users, each group sorted by caption. For example, products
            // Zeta and Alpha with user Bob give the order Alpha, Zeta, Bob.
            userItems.Sort();
            prods.Sort();
            foreach (ContractItem item in prods)
                contractItems.Add(item);
            foreach (ContractItem item in userItems)
                contractItems.Add(item);
            
            //add contract items to datacontext
            if (items.DataContext == null)
                items.DataContext = contractItems; 
        }
        #endregion
        #endregion

        #region Interaction
        private void btnItem_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (sender as Button);
            var parent = (btn.DataContext as ContractItem);

            // Opens the tier editor for the clicked row, then moves the highlight.
            Navigate(new QuantityPricePage(this.cpd.GetContractProductDetail(parent.Row)));

            // Restores the previously selected button to the normal transparent style with a full
            // border.
            if (this.CurrentHighlight != null)
            {
                this.CurrentHighlight.Background = new SolidColorBrush(Colors.Transparent);
                this.CurrentHighlight.BorderBrush = new SolidColorBrush(Colors.Transparent);
                this.CurrentHighlight.Margin = new Thickness(0.0, 0.0, 0.0, 3.0);
                this.CurrentHighlight.BorderThickness = new Thickness(1, 1, 1, 1);
            }

            CurrentHighlight = btn;
            this.CurrentHighlight.Background = SystemColors.WindowBrush;
            this.CurrentHighlight.BorderBrush = SystemColors.ControlDarkBrush;
            // The selected button loses its right border and gets a negative right margin, so it
            // reaches four units past its slot. The maximum Z-index keeps it drawn above
            // neighbouring buttons.
            this.CurrentHighlight.BorderThickness = new Thickness(1, 1, 0, 1);
            this.CurrentHighlight.Margin = new Thickness(0.0, 0.0, -4.0, 3.0);
            Panel.SetZIndex(this.CurrentHighlight, Int32.MaxValue);
        }
        #endregion
        #region Menu
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Requires the AllowContractDelete permission before the confirmation dialog is shown.
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowContractDelete")) return;

            ContractItem data = ((sender as MenuItem).DataContext as ContractItem);

            if (MessageBox.Show("Dieser Vorgang kann nicht rückgängig gemacht werden. Möchten Sie wirklich diesen Vertrag und alle untergeordneten Staffeln entfernen?", "Bestätigung erforderlich", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // The entry is removed locally and the right frame is cleared before the stored row is
            // deleted. Update then reloads the list from the stored data.
            this.contractItems.Remove(data);
            rightFrame.Navigate(new BlankPage());
            this.NavigationService.RemoveBackEntry();
            Internal.ContractProductDetail.Delete(data.ContractProductDetailsID.Value);
            this.Update();
        }
        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowContractCreateModify")) return;

            // A contract whose ID is zero or less has not been saved yet, so new tier rows could
            // not point to it. The message asks the user to save first.
            if(contract.ID <= 0){
                MessageBox.Show("Bitte Speicher Sie zuerst den neuen Vertrag.", "Nicht möglich", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Creates the details table in the background. On completion it builds a new tier row
            // for this contract and opens the editor preset to the user reference type.
            // waitControl is passed to the async helper for the duration of the call.
            Async.RunAsyncWait((ss, ee) =>
                ee.Result = new Internal.ContractProductDetails()
                , (sss, eee) =>
                {
                    QuantityPricePage pag = 
                        new QuantityPricePage((eee.Result as Internal.ContractProductDetails).NewContractProductDetail(this.contract.ID), 
                            StaticTables.ReferenceTypes.TypeUser);
                    // Page_Loaded wires the editor's save command once the editor has loaded, so
                    // saving refreshes this list.
                    pag.Loaded += this.Page_Loaded;
                    this.Navigate(pag);
                }
                , waitControl: this.waitControl);
        }

        private void btnAddProduct_Click(object sender, RoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowContractCreateModify")) return;

            if (contract.ID <= 0)
            {
                MessageBox.Show("Bitte Speicher Sie zuerst den neuen Vertrag.", "Nicht möglich", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Same flow as adding a user, except the new row is preset to the product reference
            // type.
            Async.RunAsyncWait((ss, ee) =>
                ee.Result = new Internal.ContractProductDetails()
                , (sss, eee) =>
                {
                    QuantityPricePage pag =
                        new QuantityPricePage((eee.Result as Internal.ContractProductDetails).NewContractProductDetail(this.contract.ID),
                            StaticTables.ReferenceTypes.TypeProduct);
                    pag.Loaded += this.Page_Loaded;
                    this.Navigate(pag);
                }
                , waitControl: this.waitControl);
        }
        #endregion

        #region Events
        /// <summary>
        /// Subscribes to the editor's save command. The matching handler removes itself on the
        /// first save.
        /// </summary>
        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as QuantityPricePage).SaveCommand.Executed += SaveCommand_Executed;
        }

        /// <summary>
        /// Unsubscribing detaches the handler after the first save. The list then reloads to
        /// include the saved entry.
        /// </summary>
        void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            (sender as QuantityPricePage).SaveCommand.Executed -= this.SaveCommand_Executed;
            this.Update();
        }
        #endregion

        #region Navigation
        private void Navigate(object GoTo)
        {
            // Inside a ClientData window, the target replaces the whole window frame, wrapped in a
            // GoBackPage whose back button returns to the current frame content. Anywhere else, it
            // opens in the right frame.
            if(Window.GetWindow(this) is ClientData)
            {
                var win = Window.GetWindow(this) as ClientData;
                win.frame.Navigate(new GoBackPage(GoTo, win.frame.Content));
            }
            else
                rightFrame.Navigate(GoTo);
        }
        #endregion
    }
}
