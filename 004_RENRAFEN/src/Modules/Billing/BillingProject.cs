/*
 * Shows one project's billing: time rows in UserRows and product rows in ProductRows, both built
 * from BillingUser controls, with a time subtotal, a product subtotal and a project total. AddUser
 * and AddProduct create a row and subscribe its amount box and tax combo box to calc. calc sums
 * every row's TBBetrag, writes the three totals and raises CalculationChangeEvent. The TextChanged
 * handlers on the totals then collapse the time or product section when its subtotal is not above
 * zero, and collapse the whole control when both subtotals are zero.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RENRAFEN.Modules.Billing
{
    /// <summary>
    /// Interaktionslogik für BillingProject.xaml
    /// </summary>
    public partial class BillingProject : UserControl
    {
        #region Properties
        /// <summary>
        /// Set by BillingTimeControl from the project being billed.
        /// </summary>
        public long ProjectID;
        #endregion

        #region Variables
        /// <summary>
        /// Tabelle Steuersätze
        /// </summary>
        private DataTable SteuerTable;

        #region Waehrung
        /// <summary>
        /// Währung
        /// </summary>
        private string Waehrung = "€";
        #endregion
        #endregion

        #region Events
        public event CalculationChangeDelegate CalculationChangeEvent;
        public delegate void CalculationChangeDelegate(object sender);
        /// <summary>
        /// Raised at the end of each calc, so listeners read totals that are already updated.
        /// </summary>
        public virtual void OnSelectionChange()
        {
            if (CalculationChangeEvent != null)
                CalculationChangeEvent(this);
        }
        #endregion

        #region Init
        /// <summary>
        /// Abrechnungsinfo für ein Projekt mit mehreren Benutzern und Produkten
        /// </summary>
        /// <param name="_Waehrung">Währung</param>
        /// <param name="_SteuerTable">Mehrwertsteuertablle (Ausgangssteuer)</param>
        public BillingProject(string _Waehrung, DataTable _SteuerTable)
        {
            InitializeComponent();

            Waehrung = _Waehrung;
            SteuerTable = _SteuerTable;
        }

        #region AddUser(string _UserName, double _Stundensatz, int _Minutes, long _VatID, long _ProductID)
        /// <summary>
        /// Creates a time row: the hourly rate goes into TBStundensatz and the minutes into
        /// TBMinuten, and the row itself computes rate / 60 × minutes.
        /// </summary>
        public void AddUser(string _UserName, double _Stundensatz, int _Minutes, long _VatID, long _ProductID)
        {
            BillingUser b = new BillingUser(Waehrung, SteuerTable, false);
            b.ProductID = _ProductID;
            // The handlers are attached before any text is set, so the row's later amount updates
            // reach calc.
            b.TBBetrag.TextChanged += new TextChangedEventHandler(TBBetrag_TextChanged);
            b.CBSteuer.SelectionChanged += new SelectionChangedEventHandler(CBSteuer_SelectionChanged);
            
            b.TBName.Text = _UserName;
            // ToString uses the current culture, and Money.GetMoney parses the text back under
            // that same culture.
            b.TBStundensatz.Text = _Stundensatz.ToString();
            b.TBMinuten.Text = _Minutes.ToString();
            b.VatID = _VatID;
            
            this.UserRows.Children.Add(b);
        }

        private void CBSteuer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            calc();
        }
        #endregion

        #region AddProduct
        public void AddProduct(string _ProductName, double _Preis, int _Menge, long _VatID, long _ProductID)
        {
            // Uses the same control as a time row but with IsProduct true, so the rate field holds
            // a unit price and the minutes field a quantity, and the two are multiplied directly.
            BillingUser b = new BillingUser(Waehrung, SteuerTable, true);
            b.ProductID = _ProductID;
            b.TBBetrag.TextChanged += new TextChangedEventHandler(TBBetrag_TextChanged);
            b.CBSteuer.SelectionChanged += new SelectionChangedEventHandler(CBSteuer_SelectionChanged);
            
            b.TBName.Text = _ProductName;
            b.TBStundensatz.Text = _Preis.ToString();
            b.TBMinuten.Text = _Menge.ToString();
            b.VatID = _VatID;
            
            this.ProductRows.Children.Add(b);
        }
        #endregion
        #endregion

        #region Functions
        private void TBBetrag_TextChanged(object sender, TextChangedEventArgs e)
        {
            calc();
        }
        private void TBZeitenBrutto_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d = 0;
            // Unparseable text leaves d at 0 and hides the section, as does a zero or negative
            // subtotal.
            Money.GetMoney(TBZeitenBrutto.Text, Waehrung, out d);
            if (d > 0)
                Zeiten.Visibility = Visibility.Visible;
            else
                Zeiten.Visibility = Visibility.Collapsed;
        }
        private void TBProdukteBrutto_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d = 0;
            Money.GetMoney(TBProdukteBrutto.Text, Waehrung, out d);
            if (d > 0)
                Produkte.Visibility = Visibility.Visible;
            else
                Produkte.Visibility = Visibility.Collapsed;
        }
        private void TBProjektSummeValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            double d = 0;
            // Reads the two subtotals rather than the total itself; calc writes both before the
            // total, so they are current when this runs from calc.
            Money.GetMoney(TBZeitenBrutto.Text, Waehrung, out d);
            
            double d1 = 0;
            Money.GetMoney(TBProdukteBrutto.Text, Waehrung, out d1);

            if(d == 0 && d1 == 0)
                this.Visibility = Visibility.Collapsed;
            else
                this.Visibility = Visibility.Visible;
        }
        private void calc()
        {
            double d = 0;
            double d1 = 0;
            // Each child is cast to BillingUser, so only BillingUser rows may be added to either
            // panel.
            foreach (object item in this.UserRows.Children)
            {
                double u = 0;
                Money.GetMoney(((BillingUser)item).TBBetrag.Text, Waehrung, out u);
                d+= u;
            }
            foreach (object item in this.ProductRows.Children)
            {
                double p = 0;
                Money.GetMoney(((BillingUser)item).TBBetrag.Text, Waehrung, out p);
                d1 += p;
            }
            // The subtotals are set before the total, which lets TBProjektSummeValue_TextChanged
            // see both new values. Example: time rows of 45,00 and 30,00 and one product of 12,50
            // give 75,00, 12,50 and 87,50.
            TBZeitenBrutto.Text = Money.SetMoney(d, Waehrung);
            TBProdukteBrutto.Text = Money.SetMoney(d1, Waehrung);
            TBProjektSummeValue.Text = Money.SetMoney(d + d1, Waehrung);

            OnSelectionChange();
        }
        #endregion
    }
}
