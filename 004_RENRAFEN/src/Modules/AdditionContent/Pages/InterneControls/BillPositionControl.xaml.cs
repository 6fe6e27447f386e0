/*
 * Shows the positions of one bill as BillPositionItem rows and keeps net, per-rate VAT and gross
 * totals in its footer. Setting BillID loads the bill's currency symbol and positions from the
 * database and builds one item per row, and Calc then totals them. Items call Calc again when one
 * of their fields changes or when they are removed. The totals are therefore recomputed from the
 * items' displayed price text and their USt entries, not from the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.AdditionContent.Pages.InterneControls
{
    public partial class BillPositionControl : UserControl
    {
        public BillPositionControl()
        {
            InitializeComponent();
        }

        #region private fields

        /// <summary>
        /// Die ID einer Rechnung.
        /// </summary>
        private long billID = -1;

        /// <summary>
        /// Symbol der Währung
        /// </summary>
        public string currency = "€";

        #endregion

        #region events

        /// <summary>
        /// Recomputes all totals when the current item of the bound collection changes.
        /// </summary>
        void Items_CurrentChanged(object sender, System.EventArgs e)
        {
            Calc();
        }


        #endregion

        #region public properties

        /// <summary>
        /// Die ID der anzuzeigenden Rechnung, mit all ihren Positionen
        /// </summary>
        public long BillID
        {
            get
            {
                return billID;
            }

            set
            {
                billID = value;
                // Assigning any value, even the same ID, rebuilds the whole list from the
                // database.
                ShowBillPositions();
            }
        }

        #endregion

        #region private methods

        private void ShowBillPositions()
        {
            // Old rows are removed first, so switching to -1 leaves the panel empty.
            SPBillPositions.Children.Clear();

            if (BillID == -1)
            {
                Head.Visibility = System.Windows.Visibility.Collapsed;
                Feet.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            Head.Visibility = System.Windows.Visibility.Visible;
            Feet.Visibility = System.Windows.Visibility.Visible;

            // The symbol is found through the bill's Currency_ID; if the lookup yields no row,
            // currency keeps the symbol of the previous bill or the initial €.
            var dtNeedCurrency = Query.ToDataTable("SELECT Symbol FROM tbl_currency WHERE ID = (SELECT Currency_ID FROM tbl_bill WHERE ID = " + BillID.ToString() + ")", null);
            if (dtNeedCurrency != null && dtNeedCurrency.Rows.Count > 0)
                currency = dtNeedCurrency.Rows[0].Field<string>("Symbol");

            // The project is left-joined so positions without a project are still listed, while a
            // position appears only if its product and VAT rows exist.
            var dt = Query.ToDataTable(@"SELECT 
                p.Caption AS ProjectName, 
                p.Reference AS Reference, 
                pr.Caption AS ProductName,
                bP.Product_ID AS Product_ID, 
                bP.Quantity AS Quantity, 
                bP.Amount AS Amount,
                v.Value AS VAT
                FROM tbl_billPosition bP 
                LEFT JOIN tbl_projects p ON bP.Project_ID = p.ID 
                INNER JOIN tbl_product pr ON bP.Product_ID = pr.ID 
                INNER JOIN tbl_vat v ON bP.VAT_ID = v.ID
                WHERE Bill_ID =" + BillID.ToString(), null);

            foreach (DataRow row in dt.Rows)
            {
                var billPositionItem = new BillPositionItem();

                // The reference is appended as "Caption (Reference)" only when it is neither NULL
                // nor empty.
                billPositionItem.TBProject.Text = row.Field<string>("ProjectName") + (row["Reference"] != DBNull.Value && !String.IsNullOrEmpty(row.Field<string>("Reference")) ? " (" + row.Field<string>("Reference") + ")" : String.Empty);
                billPositionItem.TBProduct.Text = row.Field<string>("ProductName");
                // Product 1 is handled as a time product: its stored quantity is shown multiplied
                // by 60, e.g. 1.5 becomes 90, and BillPositionItem divides by 60 again when it
                // recalculates.
                if (row.Field<long>("Product_ID") == 1)
                {
                    billPositionItem.IsTimeProduct = true;
                    billPositionItem.TBQuantity.Text = (row.Field<double>("Quantity") * 60).ToString();
                }
                else
                {
                    billPositionItem.TBQuantity.Text = row.Field<double>("Quantity").ToString();
                }
                // Amount is stored in hundredths, so 1250 is shown as 12.50 with the currency
                // symbol.
                billPositionItem.TBAmount.Text = Money.SetMoney((row.Field<long>("Amount") / 100d), currency);
                // VAT is stored as a fraction and shown as a percentage, e.g. 0.19 becomes "19 %";
                // this text is also the grouping key in Calc.
                billPositionItem.TBVAT.Text = ((row.Field<double>("VAT") * 100)).ToString() + " %";

                // The line price uses the stored quantity, not the displayed one: 2 × 1250 / 100 =
                // 25.00, and with VAT 0.19 the USt value is 4.75.
                var price = (row.Field<double>("Quantity") * (row.Field<long>("Amount") / 100d));
                billPositionItem.TBAPrice.Text = Money.SetMoney(price, currency);
                billPositionItem.USt.Value = price * row.Field<double>("VAT");
                billPositionItem.USt.Percentige = billPositionItem.TBVAT.Text;
                billPositionItem.USt.sortValue = row.Field<double>("VAT");

                SPBillPositions.Children.Add(billPositionItem);
            }

            // If the bill has no positions, Calc collapses the header and footer that were just
            // made visible.
            Calc();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Every child of SPBillPositions must be a BillPositionItem, because both loops below cast
        /// each child to that type.
        /// </summary>
        public void Calc()
        {
            if (SPBillPositions.Children.Count > 0)
            {
                double total = 0.0d;

                foreach (BillPositionItem item in SPBillPositions.Children)
                {
                    double amount = 0.0d;
                    // The net total is read back from each item's formatted price text, so it
                    // matches what the rows display.
                    Money.GetMoney(item.TBAPrice.Text, currency, out amount);
                    total += amount;
                }

                TBValue.Text = Money.SetMoney(total, currency);

                Head.Visibility = System.Windows.Visibility.Visible;
                Feet.Visibility = System.Windows.Visibility.Visible;
                VATGrid.Visibility = System.Windows.Visibility.Visible;

                var USts = new List<UStItem>();
                foreach (BillPositionItem item in SPBillPositions.Children)
                {
                    USts.Add(item.USt);
                }
                var _USts = new List<UStItem>();
                // Groups the items' VAT entries by their percentage text and sums their values;
                // the first item of each rate supplies the group's sortValue, e.g. two "19 %"
                // items of 4.75 and 1.90 form one entry of 6.65.
                foreach (var item in USts)
                {
                    UStItem tempSt = null;
                    foreach (var _item in _USts)
                    {
                        if (_item.Percentige == item.Percentige)
                        {
                            tempSt = _item;
                            break;
                        }
                    }
                    if (tempSt == null)
                    {
                        tempSt = new UStItem();
                        tempSt.Percentige = item.Percentige;
                        tempSt.Value = 0;
                        tempSt.sortValue = item.sortValue;
                        _USts.Add(tempSt);
                    }
                    tempSt.Value += item.Value;
                }
                // Rates are listed from lowest to highest.
                _USts = _USts.OrderBy(o => o.sortValue).ToList();

                // The VAT rows are rebuilt on every call, so removed or changed positions leave no
                // stale rows.
                SPVATItems.Children.Clear();

                foreach (var item in _USts)
                {
                    BillingPercentiges ui = new BillingPercentiges();
                    ui.TBCaption.Text = "Zzgl. " + item.Percentige + " USt:";
                    ui.TBValue.Text = Money.SetMoney(item.Value, currency);
                    SPVATItems.Children.Add(ui);
                }

                // Gross is net plus every grouped VAT value, e.g. 31.65 net with 6.65 VAT gives
                // 38.30.
                var totalbrutto = total;
                foreach (var item in _USts)
                {
                    totalbrutto += item.Value;
                }

                TBBetragNettoValue.Text = Money.SetMoney(total, currency);
                TBBetragBruttoValue.Text = Money.SetMoney(totalbrutto, currency);
            }
            else
            {
                // With no positions left the whole summary is hidden; the rows in SPVATItems are
                // not cleared here.
                Head.Visibility = System.Windows.Visibility.Collapsed;
                Feet.Visibility = System.Windows.Visibility.Collapsed;
                VATGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion
    }
}
