/*
 * Hosts a list of BillingProductItem rows and keeps their combined net total. AddProduct creates a
 * row, copies the shared tables, currency, start time and client ID into it, and hooks its
 * CalculationEvent and tax combo box to Calc. Calc sums the rows and stores the result in
 * GesamtBetrag, which raises GesamtBetragChangeEvent. It then shows the total in TBFeetValue and
 * raises AddProductEvent. The shared fields must be set before AddProduct, because each row
 * receives only the values present at that moment.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.Billing.Print.Processing;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing
{
	/// <summary>
	/// Interaction logic for BillingProductControl.xaml
	/// </summary>
	public partial class BillingProductControl : UserControl
	{
		#region Properties
		/// <summary>
		/// Stays -1 until a caller assigns it, and is copied as it is into every row created
		/// afterwards.
		/// </summary>
		public long ClientID = -1;
		/// <summary>
		/// Wenn vom Timer geladen, soll das hier gesetzt werden.
		/// </summary>
		public DateTime StartTime = DateTime.MinValue;
		#endregion
        #region Variables
        /// <summary>
        /// These four values are handed to each new row when it is created, so they must be
        /// assigned before AddProduct; Waehrung is also the symbol that Calc strips and appends.
        /// </summary>
        public DataTable SteuerTable;
        public string Waehrung;
        public DataTable ProductTable;
        public DataTable ProductPackageTable;
        #endregion
        #region Events
        public event AddProductDelegate AddProductEvent;

        public delegate void AddProductDelegate(object sender);

        public virtual void onAddProductChange()
        {
            if (AddProductEvent != null)
                AddProductEvent(this);
        }

        
        public event GesamtBetragChangeDelegate GesamtBetragChangeEvent;
        public delegate void GesamtBetragChangeDelegate(object sender);

        public virtual void onGesamtBetragChange()
        {
            if (GesamtBetragChangeEvent != null)
                GesamtBetragChangeEvent(this);
        }
        #endregion
        #region GesamtBetrag
        private double gesamtBetrag;

        /// <summary>
        /// Every assignment raises GesamtBetragChangeEvent, even when the value does not change.
        /// </summary>
        public double GesamtBetrag
        {
            get 
            { 
                return gesamtBetrag; 
            }
            set
            {
                gesamtBetrag = value;
                onGesamtBetragChange();
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Enthält mehrere Produkt-Datensätze
        /// </summary>
        public BillingProductControl()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Adds an empty row and runs no calculation, unlike the overload below, so the total stays
        /// as it was until the row raises CalculationEvent or its tax selection changes.
        /// </summary>
        public void AddProduct()
         {
             BillingProductItem p = new BillingProductItem();
             p.CalculationEvent += new BillingProductItem.CalculationDelegate(Product_CalculationEvent);
             p.CBMwSt.SelectionChanged += new SelectionChangedEventHandler(CBMwSt_SelectionChanged);
            p.theParent = this;
            p.SteuerTable = this.SteuerTable;
            p.Waehrung = this.Waehrung;
            p.ProductTable = this.ProductTable;
            p.ProductPackageTable = ProductPackageTable;
            p.StartTime = this.StartTime;
            p.ClientID = this.ClientID;
            this.Produkts.Children.Add(p);
            onAddProductChange();
        }

        private void CBMwSt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Calc();
        }

        private void TBBetrag_TextChanged(object sender, TextChangedEventArgs e)
        {
            Calc();
        }

        /// <summary>
        /// Adds a prefilled row: the quantity as text, the price formatted by Money.SetMoney in
        /// this control's currency, the product ID and the VAT ID.
        /// </summary>
        public void AddProduct(long _ProductID, int _Anzahl, double _Preis, long _MwStID)
        {
            BillingProductItem p = new BillingProductItem();
            p.CalculationEvent += new BillingProductItem.CalculationDelegate(Product_CalculationEvent);
            p.CBMwSt.SelectionChanged += new SelectionChangedEventHandler(CBMwSt_SelectionChanged);
            p.theParent = this;
            p.SteuerTable = this.SteuerTable;
            p.Waehrung = this.Waehrung;
            p.ProductTable = this.ProductTable;
            p.ProductPackageTable = ProductPackageTable;
            p.ITBMenge.Text = _Anzahl.ToString();
            p.TBPreis.Text = Money.SetMoney(_Preis, Waehrung);
            p.SP_ID = _ProductID;
            p.SM_ID = _MwStID;
            p.StartTime = this.StartTime;
            p.ClientID = this.ClientID;

            this.Produkts.Children.Add(p);
            // The handlers are wired before DoCalc, so any CalculationEvent it raises reaches
            // Calc; the item is already in Produkts, so that Calc includes it.
            p.DoCalc();

            onAddProductChange();
        }
        #endregion
        #region Events
        private void Product_CalculationEvent(object sender)
        {
            Calc();
        }
        private void BtnAddProduct_Click(object sender, RoutedEventArgs e)
        {
            AddProduct();
        }
        /// <summary>
        /// Every child of Produkts must be a BillingProductItem, since the loop casts each one.
        /// </summary>
        public void Calc()
        {
            double d = 0;
            foreach (BillingProductItem row in this.Produkts.Children)
            {
                // A row without KumItems children contributes its TBSummeNetto; a row with them
                // contributes the sum of those items' TBSumme instead. Text that fails to parse
                // adds 0, because TryParse leaves the out value at 0. Example: one row of 10,00 €
                // plus a row with items of 3,00 € and 4,50 € gives 17.5.
                if (row.KumItems.Children.Count < 1)
                {
                    double p1 = 0;
                    Money.GetMoney(row.TBSummeNetto.Text, this.Waehrung, out p1);
                    d += p1;
                }
                else
                {
                    foreach (ProductKumItem item in row.KumItems.Children)
                    {
                        double p = 0;
                        Money.GetMoney(item.TBSumme.Text, this.Waehrung, out p);
                        d += p;
                    }
                }
                    
            }
            GesamtBetrag = d;
            this.TBFeetValue.Text = Money.SetMoney(GesamtBetrag, this.Waehrung);
            // The header and footer grids are collapsed when there are no rows and shown
            // otherwise.
            if (this.Produkts.Children.Count < 1)
                ProductHeadGrid.Visibility = Visibility.Collapsed;
            else
                ProductHeadGrid.Visibility = Visibility.Visible;
            if (this.Produkts.Children.Count < 1)
                ProductFeetGrid.Visibility = Visibility.Collapsed;
            else
                ProductFeetGrid.Visibility = Visibility.Visible;

            // AddProductEvent is also raised after every recalculation, so its subscribers hear
            // about total changes, not only about added rows.
            onAddProductChange();
        }
        #endregion
	}
}
