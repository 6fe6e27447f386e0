/*
 * A WPF user control for one product line of a bill. Choosing a product looks up its price scales
 * through MultiTable.Find, keyed by product, StartTime and ClientID. A cumulative scale is split
 * into ProductKumItem rows inside KumItems and the line's own price, VAT, units and sum fields are
 * hidden. Any other scale writes a single tier price into TBPreis, and calc turns quantity × price
 * into the net sum and the VAT in USt. Each recalculation raises CalculationEvent for the owner.
 * SteuerTable, Waehrung, ProductTable, ProductPackageTable and theParent must be set before the
 * control loads, because the Loaded handlers and the remove button read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using JB;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.Billing.Print.Processing;

namespace RENRAFEN.Modules.Billing
{
    public partial class BillingProductItem : UserControl
    {
        /// <summary>
        /// Signature of CalculationEvent; the sender is the item whose figures changed.
        /// </summary>
        public delegate void CalculationDelegate(object sender);

        /// <summary>
        /// VAT rows, read by the columns ID, Caption, Value and PercentigeCaption; CBMwSt is bound
        /// to its default view when it loads.
        /// </summary>
        public DataTable SteuerTable;
        /// <summary>
        /// Currency passed to Money.GetMoney and Money.SetMoney for every parse and format of an
        /// amount.
        /// </summary>
        public string Waehrung;

        public DataTable ProductTable;
        public DataTable ProductPackageTable;
        public BillingProductControl theParent;

        public long SP_ID = 1;
        /// <summary>
        /// ID of the VAT row that is preselected when CBMwSt loads.
        /// </summary>
        public long SM_ID = 1;
        /// <summary>
        /// VAT of the non-cumulative line; it is zeroed when no price scale is found.
        /// </summary>
        public UStItem USt = new UStItem();
        private MultiContractDetailScales MultiTable = new MultiContractDetailScales();
        /// <summary>
        /// StartTime and ClientID pick the price scale that is valid for that date and client in
        /// calcValues.
        /// </summary>
        public DateTime StartTime = DateTime.MinValue;
        public long ClientID = -1;
        
        public BillingProductItem()
        {
            InitializeComponent();
            CBMwSt.Loaded += new RoutedEventHandler(CBMwSt_Loaded);
            ssisPTyp.Loaded += new RoutedEventHandler(SsisPTyp_Loaded);
            CBMwSt.SelectionChanged += new SelectionChangedEventHandler(CBMwSt_SelectionChanged);

            this.TBSummeNetto.TextChanged += new System.Windows.Controls.TextChangedEventHandler(TBSummeNetto_TextChanged);
        }

        void SsisPTyp_Loaded(object sender, RoutedEventArgs e)
        {
            ssisPTyp.BindData(ProductTable, "Caption", "");
            // The selection handler is attached only after the product list has been bound.
            ssisPTyp.SelectedItemChanged += new RoutedEventHandler(SsisPTyp_SelectedItemChanged); 
        }

        void SsisPTyp_SelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // calcProduct comes first so that the price and units come from the new product's
            // scale before its VAT row is selected.
            calcProduct();
            selectVat();
            OnCalculationChange();
        }

        private void TBSummeNetto_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This also fires when calc writes the sum itself, so one recalculation can notify
            // listeners more than once.
            OnCalculationChange();
        }

        private void CBMwSt_Loaded(object sender, RoutedEventArgs e)
        {
            CBMwSt.DataContext = SteuerTable.DefaultView;
            
            foreach (var item in SteuerTable.DefaultView)
            {
                if (item is DataRowView)
                {
                    DataRowView row = (item as DataRowView);

                    // The cast needs the ID column to hold Int64 values.
                    if ((long)row.Row["ID"] == SM_ID)
                    {
                        this.Dispatcher.Invoke(new Action(delegate()
                        {
                            CBMwSt.SelectedItem = row;
                        }));

                        break;
                    }
                }
            }

            DoCalc();
        }

        /// <summary>
        /// Parent must be a StackPanel; the owner is then told to refresh its product list and its
        /// totals.
        /// </summary>
        private void BtnEntfernen_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as StackPanel).Children.Remove(this);

            theParent.onAddProductChange();
            theParent.Calc();

        }

        private void ITBMenge_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The tier price depends on the quantity, so the scale lookup runs again before the
            // sum is recalculated.
            calcProduct();
            DoCalc();
        }

        private void TBPreis_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // calc rewrites TBPreis, so the price is taken only on Return or when focus is lost,
            // not on each keystroke.
            if (e.Key == Key.Return)
            {
                DoCalc();
            }
        }

        private void TBPreis_LostFocus(object sender, RoutedEventArgs e)
        {
            DoCalc(); 
        }

        /// <summary>
        /// Invalid means not yet loaded, a quantity that is not an int, or a price Money.GetMoney
        /// can't parse.
        /// </summary>
        private bool isValid()
        {
            if (!this.IsLoaded)
            {
                return false;
            }

            int m;

            if (!int.TryParse(ITBMenge.Text, out m))
            {
                return false;
            }

            double preis;

            if (!Money.GetMoney(TBPreis.Text, Waehrung, out preis))
            {
                return false;
            }
            
            return true;
        }

        public void DoCalc()
        {
            if (!isValid())
            {
                // Listeners are still notified, while the old sum text stays in place.
                OnCalculationChange();
                return;
            }

            calc();
        }

        private void calc()
        {
            // With no VAT selection the net sum is shown as zero.
            if (CBMwSt.ItemsSource == null || CBMwSt.SelectedItem == null)
            {
                TBSummeNetto.Text = Money.SetMoney(0, Waehrung);

                OnCalculationChange();
                return;
            }

            int m;
            
            int.TryParse(ITBMenge.Text, out m);
            
            double preis;

            Money.GetMoney(TBPreis.Text, Waehrung, out preis);

            double summe = m * preis;

            double percentige;
            // The selected value is used as a multiplier. For example, quantity 3 and price 12.50
            // with a value of 0.19 give a sum of 37.5 and a VAT of 7.125. If the value can't be
            // parsed, the VAT becomes 0.
            double.TryParse(CBMwSt.SelectedValue.ToString(), out percentige);

            USt.Percentige = (CBMwSt.SelectedItem as DataRowView).Row["Caption"].ToString();
            USt.Value = summe * percentige;
            USt.sortValue = percentige;
            // Writing the parsed values back normalizes the input, so quantity "03" becomes "3"
            // and the price is shown in the currency format.
            ITBMenge.Text = m.ToString();
            TBPreis.Text = Money.SetMoney(preis, Waehrung);
            TBSummeNetto.Text = Money.SetMoney(summe, Waehrung);
            
            OnCalculationChange();
        }

        public event CalculationDelegate CalculationEvent;

        public void OnCalculationChange()
        {
            if (CalculationEvent != null)
            {
                CalculationEvent(this);
            }
        }

        /// <summary>
        /// Picks the VAT row whose ID equals the product's VAT_ID. If none matches, the selection
        /// is left as it is; a change fires CBMwSt_SelectionChanged and with it DoCalc.
        /// </summary>
        private void selectVat()
        {
            if (ssisPTyp == null || CBMwSt == null || ssisPTyp.SelectedItem == null || CBMwSt.Items.Count < 1)
            {
                return;
            }

            // Items of ssisPTyp carry ProductTable rows in Data.
            long vatID = (long)((System.Data.DataRow)ssisPTyp.SelectedItem.Data)["VAT_ID"];

            foreach (DataRowView item in CBMwSt.Items)
            {
                if ((long)item.Row["ID"] == vatID)
                {
                    CBMwSt.SelectedItem = item;
                    return;
                }
            }
        }

        private void calcProduct()
        {
            if (ssisPTyp == null || ssisPTyp.SelectedItem == null || !ssisPTyp.IsLoaded)
            {
                return;
            }

            long menge;
            // A quantity that can't be parsed counts as 0.
            long.TryParse(ITBMenge.Text, out menge);

            DataRow productRow = (DataRow)ssisPTyp.SelectedItem.Data;

            TBEinheiten.Text = getQuantityString(menge, productRow.Field<long>("ID"));
            TBDescription.Text = productRow["Description"] != DBNull.Value ? productRow["Description"].ToString() : string.Empty;

            calcValues(productRow.Field<long>("ID"), menge);
        }

        /// <summary>
        /// For a product without a package (ProductPackage_ID null becomes -1) the result is "n x
        /// ", e.g. "5 x ". With a matching package it is the singular label for quantity 1 and the
        /// plural label otherwise. If a package ID has no row, the result is empty.
        /// </summary>
        private string getQuantityString(long _Menge, long _ProductID)
        {
            string einheiten = string.Empty;

            DataRow productRow = (DataRow)ssisPTyp.SelectedItem.Data;
            
            long packageID = productRow["ProductPackage_ID"] != DBNull.Value ? (long)productRow["ProductPackage_ID"] : -1;

            if (packageID < 0)
            {
                einheiten = _Menge.ToString() + " x ";
            }

            foreach (DataRow row in ProductPackageTable.Rows)
            {
                if (row["ID"] == DBNull.Value)
                {
                    continue;
                }

                if ((long)row["ID"] == packageID)
                {
                    string field = _Menge == 1 ? "SingularQuantity" : "PluralQuantity";

                    einheiten = row[field].ToString();

                    break;
                }
            }

            return einheiten;
        }

        private void CBMwSt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes before the control is loaded are ignored.
            if (!this.IsLoaded)
            {
                return;
            }

            DoCalc();
        }

        private void X_Click(object sender, RoutedEventArgs e)
        {
            TBDescription.Text = string.Empty;
        }

        /// <summary>
        /// There are three cases. With no scale, the price is cleared and the VAT and sum are
        /// zeroed. With a cumulative scale, one ProductKumItem is built per tier. Otherwise one
        /// tier price is chosen for the whole quantity.
        /// </summary>
        private void calcValues(long _ProductID, long _Menge)
        {
            KumItems.Children.Clear();

            List<DataRow> foundRows;

            foundRows = MultiTable.Find(_ProductID, StartTime, ClientID, false, null, null);
            if (foundRows == null || foundRows.Count < 1)
            {
                TBPreis.Text = string.Empty;
                USt.Value = 0;
                TBSummeNetto.Text = Money.SetMoney(0, Waehrung);
                return;
            }
            else if((bool?)foundRows[0]["cdIsCumulative"] == true)
            {
                ControlsEnabled(false);

                foreach (var row in foundRows)
                {
                    // Stops once the quantity has been used up by earlier tiers.
                    if (_Menge < 1)
                    {
                        break;
                    }

                    ProductKumItem cum = new ProductKumItem();

                    cum.TBCaption.Text = row["pCaption"].ToString();

                    double summe = 0;

                    // Each tier takes up to cdsQuantityTo units of what remains. With tiers 10 and
                    // 20 and a quantity of 25, the first row takes 10, the second takes the
                    // remaining 15, and the loop then ends.
                    if ((long)row["cdsQuantityTo"] <= _Menge)
                    {
                        cum.Menge = (long)row["cdsQuantityTo"];
                        cum.TBMenge.Text = ((long)row["cdsQuantityTo"]).ToString() + " " + getQuantityString((long)row["cdsQuantityTo"], _ProductID);
                        // cdsAmount is in hundredths, so 250 means 2.50 per unit.
                        summe = (((long)row["cdsAmount"] / 100.0) * (long)row["cdsQuantityTo"]);
                        cum.TBSumme.Text = Money.SetMoney(summe, Waehrung);
                    }
                    else
                    {
                        cum.Menge = _Menge;
                        cum.TBMenge.Text = _Menge.ToString() + " " + getQuantityString(_Menge, _ProductID);
                        summe = (((long)row["cdsAmount"] / 100.0) * _Menge);
                        cum.TBSumme.Text = Money.SetMoney(summe, Waehrung);
                    }

                    cum.TBPreis.Text = Money.SetMoney(((long)row["cdsAmount"] / 100.0), Waehrung);

                    // The tier's VAT comes from the SteuerTable row matching the product's
                    // pVAT_ID; its Value is the multiplier.
                    foreach (DataRow usrow in SteuerTable.Rows)
                    {
                        if ((long)usrow["ID"] == (long)row["pVAT_ID"])
                        {
                            cum.TBUSt.Text = usrow["PercentigeCaption"].ToString();

                            double percentige = Convert.ToDouble(usrow["Value"].ToString());
                            cum.USt.Percentige = usrow["Caption"].ToString();
                            cum.USt.Value = (summe * percentige);
                            cum.USt.sortValue = percentige;
                            cum.VAT_ID = (long)usrow["ID"];
                            break;
                        }
                    }

                    // The full tier size is subtracted even when only part of it was used, so the
                    // remainder drops to zero or below and the next pass breaks.
                    _Menge -= (long)row["cdsQuantityTo"];
                    KumItems.Children.Add(cum);
                }
            }
            else
            {
                ControlsEnabled(true);

                double preis = 0;

                // A single scale row sets the price directly and recalculates the sum.
                if (foundRows.Count == 1)
                {
                    preis = ((long)foundRows[0]["cdsAmount"] / 100.00);
                    TBPreis.Text = Money.SetMoney(preis, Waehrung);
                    DoCalc();
                    return;
                }
                else
                {
                    // Takes the price of the first tier whose upper bound is at least the
                    // quantity. Past the last bound, the last tier's price stays. With bounds 10
                    // and 50 and amounts 300 and 250, a quantity of 20 gives 2.50.
                    foreach (var row in foundRows)
                    {
                        preis = ((long)row["cdsAmount"] / 100.00);

                        if ((long)row["cdsQuantityTo"] >= _Menge)
                        {
                            break;
                        }
                    }

                    TBPreis.Text = Money.SetMoney(preis, Waehrung);
                }
            }

            DoCalc();
        }

        /// <summary>
        /// Changes visibility rather than IsEnabled; Collapsed fields also give up their layout
        /// space.
        /// </summary>
        private void ControlsEnabled(bool _Value)
        {
            CBMwSt.Visibility = _Value ? Visibility.Visible : Visibility.Collapsed;
            TBEinheiten.Visibility = _Value ? Visibility.Visible : Visibility.Collapsed;
            TBPreis.Visibility = _Value ? Visibility.Visible : Visibility.Collapsed;
            TBSummeNetto.Visibility = _Value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
