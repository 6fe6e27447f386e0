/*
 * Edits one contract product detail: a reference (a product or a user), a cumulative or
 * non-cumulative scale type, a currency and a table of quantity and price rows. The constructor
 * stores the detail and loads products in the background. On Loaded, the reference type picks
 * product or user mode, each of which fills the reference list asynchronously and then restores
 * the stored selections through LoadData. The routed commands add scale rows and save, and
 * CanIBeSaved both sets the hint text and decides whether saving is enabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using TaldaRio.WPF.UI;
using JB.Threading;
using RENRAFEN.Modules.Billing.Converter;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing.Pages {
    /// <summary>
    /// Interaction logic for QuantityPricePage.xaml
    /// </summary>
    public partial class QuantityPricePage : System.Windows.Controls.Page, INotifyPropertyChanged, ISaveable {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty property name tells listeners that all properties may have changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region ISaveable Members

        /// <summary>
        /// Runs on every CanExecute requery of the save command, so the hint text tracks the table
        /// as rows are added or deleted. Saving needs at least one row, a selected reference and
        /// IsMaxContained to be true; the hint asks for an upper quantity of 0 or empty.
        /// </summary>
        public bool CanIBeSaved() {
            if( Details.ScaleItemsTable.Rows.Count <= 0 )
                tBMessage.Text = "Bitte fügen Sie einen Preis hinzu.";
            else if( !Details.IsMaxContained() )
                tBMessage.Text = "Bitte legen Sie einen Wert bis unendlich fest.\r\nGeben Sie dazu Ziffer '0' oder (nichts) in 'bis Menge' ein.";
            else
                tBMessage.Text = string.Empty;
            return Details.ScaleItemsTable != null
                    && Details.ScaleItemsTable.Rows.Count > 0
                    && listReference != null
                    && listReference.SelectedItem != null
                    && Details.IsMaxContained();
        }

        public void Save() {
            // Focus moves off any field still being edited, so a binding that updates on lost
            // focus pushes its value before the selections are read.
            Keyboard.ClearFocus();
            btnSave.Focus();
            Details.Reference_ID = (Int64)((System.Data.DataRow)listReference.SelectedItem.Data)["ID"];
            Details.IsCumulative = ((ScaleType)cbStaffeltyp.SelectedItem).IsCumulative;
            Details.CurrencyID = ((Internal.Currency)cbWaehrung.SelectedItem).ID;
            // In user mode the product is the TimeRecord product from the background-loaded list;
            // otherwise the product ID equals the selected reference ID.
            Details.Product_ID = ( Details.ReferenceType_ID == StaticTables.ReferenceTypes.TypeUser.ID ) ?
                                    products.TimeRecord.ID :
                                    (Int64)((System.Data.DataRow)listReference.SelectedItem.Data)["ID"];
            ((ContractProductDetails)Details.Row.Table).Save(Details);
        }

        public Int64 Contract_ID {
            get {
                return Details.ContractID;
            }
        }

        public System.Data.DataView ScaleItemsView {
            get {
                return Details.ScaleItemsView;
            }
        }

        #endregion

        /// <summary>
        /// Holds the last ID given to UpdateReference; it stays -1 until then.
        /// </summary>
        Int64 Product_ID = -1;

        private ContractProductDetail Details;
        private Internal.Products products;

        /// <summary>
        /// Ctor
        /// </summary>
        public QuantityPricePage(ContractProductDetail _details, ReferenceType _referenceType = null) {
            Details = _details;
            InitializeComponent();
            // Builds the product list off the UI thread; the second callback stores it in products
            // once it completes.
            Async.Run(
                (s, e) => {
                    e.Result = new Internal.Products(false, false);
                },
                (ss, ee) => {
                    products = ee.Result as Products;
                }
            );
            // The optional type overrides the stored type before Loaded reads it to choose the
            // mode.
            if (_referenceType != null) {
                Details.ReferenceType_ID = _referenceType.ID;
            }
            Loaded += QuantityPricePage_Loaded;
        }

        /// <summary>
        /// set pages mode depending on reference type
        /// </summary>
        void QuantityPricePage_Loaded(object sender, RoutedEventArgs e) {
            // Only the product type selects product mode; any other value, including null, falls
            // through to user mode.
            if (StaticTables.ReferenceTypes.TypeProduct.ID == Details.ReferenceType_ID) {
                ActivateProductMode();
            } else {
                ActivateUserMode();
            }
            UserSecurity.SetUIAccess(this, UserSecurity.UIAccessMode.Disabled, "AllowContractCreateModify");
        }

        void LoadData() {
            // With no items bound, nothing can be selected, so the stored reference, scale type
            // and currency are not restored.
            if (listReference.CurrentItems.Count == 0) return;

            if (Details.Reference_ID != null) {
                UpdateReference((Int64)Details.Reference_ID);
            }
            cbStaffeltyp.SelectedValue = Details.IsCumulative;
            cbWaehrung.SelectedValue = Details.CurrencyID;
        }

        void ActivateProductMode() {
            lblCaption.Content = "Produktauswahl";
            Async.Run(
                (s, e) => {
                    e.Result = new Products(false, false);
                },
                (ss, ee) => {
                    // Binding must finish before LoadData, which searches the bound items for the
                    // stored reference.
                    listReference.BindData((System.Data.DataTable)ee.Result, "Caption");
                    LoadData();
                }
            );
        }

        void ActivateUserMode() {
            lblCaption.Content = "Benutzerauswahl";
            Async.Run(
                (s, e) => {
                    e.Result = new RENRAFEN.tr4lDataTableAdapters.tbl_userTableAdapter().GetData();
                },
                (ss, ee) => {
                    listReference.BindData((System.Data.DataTable)ee.Result, "Caption");
                    LoadData();
                }
            );
        }

        void UpdateReference(Int64 _ID) {
            Product_ID = _ID;
            foreach (SelectionItem item in listReference.CurrentItems) {
                // Both IDs are compared as lowercased strings, and the first match wins. If
                // nothing matches, the previous selection stays.
                if ((item.Data as System.Data.DataRow)["ID"].ToString().ToLower() == _ID.ToString().ToLower()) {
                    listReference.SelectedItem = item;
                    break;
                }
            }
        }

        public void SetReference(Int64 _ID, bool LockMe = false) {
            Details.Reference_ID = _ID;
            // Passing LockMe as true disables the list, so the user cannot pick another reference.
            listReference.IsEnabled = !LockMe;
            UpdateReference(_ID);
        }

        bool AddScaleItemAvailable() {
            if (tbMenge == null ||
                tbWert == null ||
                Details == null)
                return false;
            // Quantity may be empty or a whole number, and price must be a non-empty number parsed
            // in the current culture. For example, "", "12,5" passes under a German culture, while
            // "5", "" fails.
            int tempMenge = 0;
            double tempWert = 0;
            return
                ((string.IsNullOrWhiteSpace(tbMenge.Text) || int.TryParse(tbMenge.Text, out tempMenge))) &&
                (!string.IsNullOrWhiteSpace(tbWert.Text) && double.TryParse(tbWert.Text, out tempWert));
        }

        public static RoutedCommand AddScaleItem = new RoutedCommand();

        public void DisableInternalStorageUI() {
            btnSave.IsEnabled = false;
            btnSave.Visibility = System.Windows.Visibility.Hidden;
        }

        #region Commands

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            Save();
        }

        private void AddScaleItemCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            // Both texts pass through the converters to long values before being appended. The
            // fields are then cleared and focus returns to quantity for the next row.
            Details.AddScaleItem(
                (long)QuantityConverter.Instance.Convert(tbMenge.Text, typeof(long), null, System.Globalization.CultureInfo.CurrentCulture),
                (long)MoneyConverter.Instance.Convert(tbWert.Text, typeof(long), null, System.Globalization.CultureInfo.CurrentCulture));
            tbMenge.Text = string.Empty;
            tbWert.Text = string.Empty;
            tbMenge.Focus();
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = CanIBeSaved();
        }

        private void AddScaleItemCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = AddScaleItemAvailable();
        }

        #endregion

        /// <summary>
        /// Deleting a newly added row removes it from the table; a row that was already loaded is
        /// only marked deleted.
        /// </summary>
        private void btnDropItem_Click(object sender, RoutedEventArgs e) {
            ((sender as Hyperlink).DataContext as System.Data.DataRowView).Row.Delete();
        }

        private void tbWert_KeyUp(object sender, KeyEventArgs e) {
            // Pressing Return in the price field adds the row directly when the input is valid, so
            // the user does not need the command button.
            if (e.Key == Key.Return) {
                if (AddScaleItemAvailable())
                    AddScaleItemCommand_Executed(tbWert, null);
            }
        }
    }
}
