/*
 * Represents one billing line: either time (rate per hour times minutes) or a product (price times
 * quantity), with a tax choice from SteuerTable. On load, the tax combo box is bound and the row
 * matching VatID is selected. CalcValue then parses the inputs, writes the amount to TBBetrag,
 * reformats the rate, and fills USt with the tax label, value and rate. CalcValue runs on Return
 * in either text box, on losing focus and on a tax change, and it does nothing before load or
 * while IsValid fails. BillingProject listens to TBBetrag and CBSteuer to update its totals.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RENRAFEN.Modules.Billing
{
    /// <summary>
    /// Interaktionslogik für BillingUser.xaml
    /// </summary>
    public partial class BillingUser : UserControl
    {
        #region Properties
        public long ProductID;
        #endregion

        #region Variables
        /// <summary>
        /// Tabelle Steuersätze
        /// </summary>
        private DataTable SteuerTable;

        /// <summary>
        /// Währung
        /// </summary>
        private string Waehrung = "€";

        /// <summary>
        /// USt ID
        /// </summary>
        public long VatID = -1;

        /// <summary>
        /// Ergebnis USt
        /// </summary>
        public UStItem USt = new UStItem();

        /// <summary>
        /// Ist kein Benutzer sondern Produkt
        /// </summary>
        private bool IsProduct;
        #endregion

        #region InitializeComponent
        /// <summary>
        /// Ein Datensatz für die Bechnung, Benutzer oder Produkt
        /// </summary>
        public BillingUser(string _Waehrung, DataTable _SteuerTable, bool _IsProduct = false)
        {
            InitializeComponent();

            this.Waehrung = _Waehrung;
            this.SteuerTable = _SteuerTable;
            this.IsProduct = _IsProduct;

            this.Loaded += new RoutedEventHandler(BillingUser_Loaded);
        }

        private void BillingUser_Loaded(object sender, RoutedEventArgs e)
        {
            // SteuerTable must be set, and its ID column must hold Int64 values, because each
            // row's ID is unboxed to long. Selecting the first matching row raises
            // SelectionChanged, which reaches the calc that BillingProject subscribed.
            CBSteuer.ItemsSource = SteuerTable.DefaultView;
            foreach (DataRowView row in CBSteuer.Items)
            {
                if ((long)row.Row["ID"]== VatID)
                {
                    CBSteuer.SelectedItem = row;
                    break;
                }
            }
        }
        #endregion

        #region Functions
        public void CalcValue()
        {
            if (!this.IsLoaded)
                return;

            if (!IsValid())
                return;

            // Auslesen
            double stundensatz;
            Money.GetMoney(TBStundensatz.Text, Waehrung, out stundensatz);
            long minuten;
            Int64.TryParse(TBMinuten.Text, out minuten);
            double steuer = 0;
            // If parsing fails, steuer stays 0, which gives a tax value of 0.
            double.TryParse(CBSteuer.SelectedValue.ToString(), out steuer);
            
            // Bei Produkt wird der Preis direkt mit der Menge multipliziert
            double d;
            // Time example: 90 per hour for 30 minutes gives 90 / 60 × 30 = 45. Product example:
            // 2.50 × 4 = 10.
            if (!this.IsProduct)
                d = stundensatz / 60D * minuten;
            else
                d = stundensatz * minuten;
   
            this.USt.Percentige = ((DataRowView)(CBSteuer.SelectedItem)).Row["Caption"].ToString();
            // The tax value is the parsed rate times the unrounded amount; sortValue keeps the
            // rate itself.
            this.USt.Value = steuer * d;
            this.USt.sortValue = steuer;

            // Writing TBBetrag raises its TextChanged, which the container uses to recompute its
            // totals. The rate is also rewritten in money form; for example, '90' becomes '90,00
            // €' under a German culture.
            TBStundensatz.Text = Money.SetMoney(stundensatz, Waehrung);
            TBBetrag.Text = Money.SetMoney(d, Waehrung);
        }
        private bool IsValid()
        {
            // These combo box checks return before the text boxes are coloured, so the colours
            // change only once a tax row is selected.
            if(CBSteuer != null && CBSteuer.Items.Count < 1)
                return false;

            if (CBSteuer != null && (CBSteuer.SelectedItem == null || CBSteuer.SelectedValue == null))
                return false;

            // Inhalt der TextBoxen prüfen
            #region Stundensatz
            double stundensatz = double.MinValue;
            bool stundensatzOk = Money.GetMoney(TBStundensatz.Text, Waehrung, out stundensatz);
            if (stundensatzOk)
            {
                this.TBStundensatz.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            else
            {
                this.TBStundensatz.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            #endregion

            #region Minuten
            long minuten = -1;
            bool minutenOk = Int64.TryParse(TBMinuten.Text, out minuten);
            if (minutenOk)
            {
                this.TBMinuten.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            else
            {
                this.TBMinuten.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }
            #endregion

            // Gültigkeit prüfen
            if (stundensatzOk && minutenOk && stundensatz != double.MinValue && minuten > -1)
            {
                return true;
            }
            else 
                return false;
        }
        #endregion

        #region Events
        private void TBStundensatz_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return triggers a calculation; other keys are passed over.
            if (e.Key == Key.Return)
                CalcValue();
            else
                return;
        }

        private void TBMinuten_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                CalcValue();
            else
                return;
        }

        private void TBStundensatz_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcValue();
        }

        private void TBMinuten_LostFocus(object sender, RoutedEventArgs e)
        {
            CalcValue();
        }

        private void CBSteuer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CalcValue();
        }
        #endregion
    }
}
