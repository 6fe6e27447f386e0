/*
 * Drives an invoice editor control: a letterhead preview, text boxes that show a grey placeholder
 * word while empty, a product and time creator, and a payment-terms sentence whose <<Tag>>
 * placeholders are filled from tax, bank, payment and discount values. Construction loads the VAT,
 * product and package tables from SQL Server and hands them, with the currency symbol, to the
 * ProductCreator sub-controls. On the first Loaded event the sentences for the "Rechnung" document
 * type are bound to a combobox, and a default sentence is saved when none exist. Edits to the
 * payment and discount boxes go through setNewData, then calcSkonto, then calcFloskel. The gross
 * total, the combobox and the public bank and tax properties also lead into calcFloskel, which
 * rebuilds the sentence from the selected template. BillDate, the day counts, the discount
 * fraction and the p-prefixed strings are the shared state that GetValue reads during
 * substitution.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.Data;
using RENRAFEN.Properties;
using RENRAFEN.TR4LControls;

namespace RENRAFEN.Modules.Billing
{
    /// <summary>
    /// Interaktionslogik für DocumentCreator.xaml
    /// </summary>
    public partial class DocumentCreator : UserControl
    {
        private string waehrung = "€";
        /// <summary>
        /// The setter passes the symbol to TimeControl, ProductControl and ProductCreator so all
        /// amounts use one currency. Writing the waehrung field directly skips that.
        /// </summary>
        public string Waehrung
        {
            get { return waehrung; }
            set
            {
                waehrung = value;
                this.ProductCreator.TimeControl.Waehrung = value;
                this.ProductCreator.ProductControl.Waehrung = value;
                this.ProductCreator.Waehrung = value;
            }
        }
        private PrintLayoutRecord layout = null;
        /// <summary>
        /// The setter reads the font and the letterhead from the assigned record, so null must not
        /// be assigned. Every assignment reloads the letterhead preview.
        /// </summary>
        public PrintLayoutRecord Layout
        {
            get { return this.layout; }
            set
            {
                this.layout = value;

                //Die Schriftart setzen
                this.FontFamily = this.layout.Font;

                // This must run after this.layout is stored, because loadDocument reads
                // Layout.Letterhead.
                this.loadLetterHead();
            }
        }

        public List<long> RecordIDs = new List<long>();

        public long Client_ID = -1;

        public long Currency_ID = -1;

        /// <summary>
        /// Both the payment target and the discount date are BillDate plus a whole number of days.
        /// </summary>
        public DateTime BillDate = DateTime.MinValue;

        /// <summary>
        /// A fraction, not a percent: 0.02 means 2 %. Zero means no discount, and calcSkonto then
        /// clears every discount output.
        /// </summary>
        public double SSkontoProzent = 0;

        /// <summary>
        /// Number of days from BillDate to the discount date. setNewData sets it, and calcSkonto
        /// resets it to 0 when there is no discount percentage.
        /// </summary>
        public int SSkontoTage = 0;

        /// <summary>
        /// Number of days from BillDate to the payment target, turned back into a date by
        /// calcFloskel.
        /// </summary>
        public int SZahlTage = 0;

        /// <summary>
        /// Grey marks a box that shows its placeholder word, and black marks real input.
        /// </summary>
        private System.Windows.Media.SolidColorBrush EmptyTBColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);

        private System.Windows.Media.SolidColorBrush FilledTBColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

        /// <summary>
        /// init replaces this table, and the same instance is then handed to both sub-controls.
        /// </summary>
        public DataTable SteuerTable = new DataTable();
        public DataTable ProductTable = new DataTable();
        public DataTable ProductPackageTable = new DataTable();

        /// <summary>
        /// Public field: writing it directly skips the viewer visibility change that the
        /// LetterHeadOnlyFirstSite property makes.
        /// </summary>
        public bool letterHeadOnlyFirstSite = true;

        public bool Faltmarken = true;

        public bool PrintSiteNumbers = true;

        public bool IgnoreFirstSite = true;

        public DocumentCreator()
        {
            // Must come before init, which writes into text boxes and sub-controls that the XAML
            // creates.
            InitializeComponent();

            this.init();

            // Sentence loading is deferred to Loaded and unsubscribes itself there.
            this.Loaded += this.DocumentCreator_Loaded;

            // Every change to the gross total recalculates the discount amount and refreshes the
            // sentence.
            this.ProductCreator.TBGesamtBetragBrutto.TextChanged += this.TBGesamtBetragBrutto_TextChanged;
        }

        private void TBGesamtBetragBrutto_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.calcSkonto();
        }

        private void init()
        {
            // Resets the values first. Setting the text properties to empty puts each box's
            // placeholder word in place.
            this.initDocumentCreatorValues();
            
            try
            {
                // getDataTable throws when the connection or the query fails, and the catch then
                // builds a one-row fallback table.
                this.SteuerTable = getDataTable("SELECT * FROM tbl_vat;" ,Properties.Settings.Default.tr4lConnectionString);
            }
            catch
            {
                MessageBox.Show("Die Tabelle für die Steuersätze konnte nicht geladen werden, es wird stattdessen ein Standardwert verwendet.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.SteuerTable = new DataTable();
                // The fallback keeps the ID, Caption and Value columns, and its single row leaves
                // ID unset.
                this.SteuerTable.Columns.Add("ID", typeof(Int64));
                this.SteuerTable.Columns.Add("Caption", typeof(string));
                this.SteuerTable.Columns.Add("Value", typeof(float));
                DataRow row = this.SteuerTable.NewRow();
                row["Caption"] = "19 % MwSt.";
                // The value is assigned as a float, so the stored value does not depend on the
                // current culture.
                row["Value"] = 0.19f;
                this.SteuerTable.Rows.Add(row);
            }
            // A display column is added whichever source filled the table. For example, a Value of
            // 0.19 gives "19 %", and a Value that does not parse stays 0 and shows "0 %".
            this.SteuerTable.Columns.Add("PercentigeCaption");
            foreach (DataRow row in this.SteuerTable.Rows)
            {
                double value = 0;
                double.TryParse(row["Value"].ToString(), out value);
                row["PercentigeCaption"] = (value * 100).ToString() + " %";
            }

            try
            { 
                // The product table loads before the package table. If only the second query
                // fails, ProductTable is filled and ProductPackageTable keeps the empty table from
                // its initializer.
                this.ProductTable = getDataTable("SELECT * FROM tbl_product ORDER BY Caption ASC;", Properties.Settings.Default.tr4lConnectionString);
                this.ProductPackageTable = getDataTable("SELECT * FROM tbl_productPackage ORDER BY Caption ASC;", Properties.Settings.Default.tr4lConnectionString);
            }
            catch
            {
                MessageBox.Show("Die Tabelle für die Produkte konnte nicht geladen werden.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // The sub-controls receive references to these DataTable instances, so they and this
            // control work on the same rows.
            this.ProductCreator.TimeControl.Waehrung = this.Waehrung;
            this.ProductCreator.TimeControl.SteuerTable = this.SteuerTable;
            this.ProductCreator.ProductControl.Waehrung = this.Waehrung;
            this.ProductCreator.ProductControl.SteuerTable = this.SteuerTable;
            this.ProductCreator.ProductControl.ProductTable = this.ProductTable;
            this.ProductCreator.ProductControl.ProductPackageTable = this.ProductPackageTable;
            this.ProductCreator.Waehrung = this.Waehrung;
        }

        private void DocumentCreator_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the control re-enters a visual tree, so
            // unsubscribing makes this run only once per instance.
            this.Loaded -= this.DocumentCreator_Loaded;

            // Without a document type captioned "Rechnung" no sentences are loaded.
            DataRow[] rechnung = new tbl_documetType(true).FindByColumn<string>("Caption", "Rechnung");
            if (rechnung.Length == 0)
                return;
            DataRow row = rechnung[0];
            // Only sentences of the first "Rechnung" row are read, sorted by caption.
            DataTable sentences = Query.ToDataTable("SELECT * FROM tbl_sentence WHERE DocumentTyp_ID = " + row.Field<Int64>("ID").ToString() + " ORDER BY Caption ASC",null);
            if (sentences.Rows.Count > 0)
            {
                // The combobox binds to the view, and changing its selection rebuilds the sentence
                // through calcFloskel.
                this.CBFloskel.ItemsSource = sentences.DefaultView;
                return;
            }

            // With no stored sentence, a default using ten of the TagNames placeholders is saved
            // for this document type.
            Sentences defaulttable = new Sentences();
            string standard = "Zahlungsbedingungen:\r\n\r\nBrutto-Rechnungsbetrag fällig am: <<Zahlungsziel>>\r\nRechnungbetrag abzügl. <<SkontoProzent>> Skonto am <<SkontoDatum>>: <<SkontoBetrag>>.\r\n\r\nSteuernummer: <<SteuerNr>>\r\nUSt-ID-Nr: <<UStIDNr>>\r\n\r\nBankverbingung:\r\n\r\nBankname: <<BankName>>\r\nBLZ: <<BLZ>>\r\nKontonummer: <<KontoNr>>\r\nIBAN: <<IBAN>>";
            DataRow newRow = defaulttable.NewRow();
            newRow["Caption"] = "Default";
            newRow["Sentence"] = standard;
            // The type ID is written in its text form.
            newRow["DocumentTyp_ID"] = row.Field<Int64>("ID").ToString();
            defaulttable.Rows.Add(newRow);
            defaulttable.Save();

            // Running the handler again reads the saved default back through the same query, so
            // the combobox is bound to the stored row. The null argument is harmless because e is
            // not read.
            this.DocumentCreator_Loaded(this, null);
        }

        public bool LetterHeadOnlyFirstSite
        {
            get { return letterHeadOnlyFirstSite; }
            set
            {
                this.letterHeadOnlyFirstSite = value;
                // The viewer is shown only while the letterhead is limited to the first page.
                this.xpsviewer.Visibility = (value ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        public XpsDocument Briefkopf
        {
            // Each read calls loadDocument again instead of returning the document the viewer
            // currently shows.
            get { return this.loadDocument(); }
            set
            {
                this.xpsviewer.Document = value;
            }
        }

        public string SenderAdresse
        {
            get
            {
                // Blank text, whitespace or the placeholder word all read as an empty string, so
                // callers never receive the placeholder. The other text properties follow the same
                // rule with their own words.
                if (string.IsNullOrEmpty(this.TBAdrSender.Text) || string.IsNullOrWhiteSpace(this.TBAdrSender.Text) || object.Equals(this.TBAdrSender.Text, "Absender"))
                    return string.Empty;
                else
                    return this.TBAdrSender.Text;
            }
            set
            {
                // The inverse of the getter: an empty or whitespace value shows the placeholder,
                // so writing an empty value and reading it back yields an empty string.
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || object.Equals(value, "Absender"))
                    this.TBAdrSender.Text = "Absender";
                else
                    this.TBAdrSender.Text = value;
            }
        }

        public string EmpfaengerAdresse
        {
            get
            {
                if (string.IsNullOrEmpty(this.TBAdrEmpf.Text) || string.IsNullOrWhiteSpace(this.TBAdrEmpf.Text) || object.Equals(this.TBAdrEmpf.Text,"Empfänger"))
                    return string.Empty;
                else
                    return this.TBAdrEmpf.Text;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || object.Equals(value, "Empfänger"))
                    this.TBAdrEmpf.Text = "Empfänger";
                else
                    this.TBAdrEmpf.Text = value;
            }
        }

        public string Datum
        {
            get
            {
                if (string.IsNullOrEmpty(this.TBDatum.Text) || string.IsNullOrWhiteSpace(this.TBDatum.Text) || object.Equals(this.TBDatum.Text,"Datum"))
                    return string.Empty;
                else
                    return this.TBDatum.Text;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || object.Equals(value, "Datum"))
                    this.TBDatum.Text = "Datum";
                else
                    this.TBDatum.Text = value;
            }
        }

        public string KundenNr
        {
            get
            {
                if (string.IsNullOrEmpty(this.TBKundenNr.Text) || string.IsNullOrWhiteSpace(this.TBKundenNr.Text) || object.Equals(this.TBKundenNr.Text,"Kundennummer"))
                    return string.Empty;
                else
                    return this.TBKundenNr.Text;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || object.Equals(value, "Kundennummer"))
                    this.TBKundenNr.Text = "Kundennummer";
                else
                    this.TBKundenNr.Text = value;
            }
        }

        public string RechnungsNr
        {
            get
            {
                if (string.IsNullOrEmpty(this.TBRechnungsNr.Text) || string.IsNullOrWhiteSpace(this.TBRechnungsNr.Text) || object.Equals(this.TBRechnungsNr.Text,"Rechnungsnummer"))
                    return string.Empty;
                else
                    return this.TBRechnungsNr.Text;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || object.Equals(value, "Rechnungsnummer"))
                    this.TBRechnungsNr.Text = "Rechnungsnummer";
                else
                    this.TBRechnungsNr.Text = value;
            }
        }

        public string Zeitraum
        {
            get
            {
                if (string.IsNullOrEmpty(this.TBAbrZeitraum.Text) || string.IsNullOrWhiteSpace(this.TBAbrZeitraum.Text) || object.Equals(this.TBAbrZeitraum.Text,"Leistungszeitraum"))
                    return string.Empty;
                else
                    return this.TBAbrZeitraum.Text;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || object.Equals(value, "Leistungszeitraum"))
                    this.TBAbrZeitraum.Text = "Leistungszeitraum";
                else
                    this.TBAbrZeitraum.Text = value;
            }
        }

        public string Floskel
        {
            get
            {
                // calcFloskel reads this getter inside its replace loop, so each tag is replaced
                // in the text left by the previous replacement.
                if (string.IsNullOrEmpty(this.TBFloskel.Text) || string.IsNullOrWhiteSpace(this.TBFloskel.Text) || object.Equals(this.TBFloskel.Text,"Floskel"))
                    return string.Empty;
                else
                    return this.TBFloskel.Text;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value) || object.Equals(value, "Floskel"))
                    this.TBFloskel.Text = "Floskel";
                else
                    this.TBFloskel.Text = value;
            }
        }

        private static DataTable getDataTable(string _queryString, string _connectionString)
        {
            // Opens a new connection per call. CloseConnection closes it together with the reader,
            // and the using block also disposes it if Load throws.
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                DataTable table = new DataTable();
                conn.Open();
                SqlCommand command = new SqlCommand(_queryString, conn);
                SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                table.Load(reader);
                reader.Close();
                return table;
            }
        }

        private void loadLetterHead()
        {
            // Without a distinct first page the viewer is cleared, even when a letterhead exists.
            if (!this.layout.FirstPageDifferent)
            {
                this.Briefkopf = null;
                return;
            }
            

            // Null comes back when the layout has no letterhead, and the viewer is then cleared.
            XpsDocument doc = this.loadDocument();
            if (doc != null)
            {
                this.Briefkopf = doc;
            }
            else
                this.Briefkopf = null;
        }

        private XpsDocument loadDocument()
        {
            // Reads the Layout property, so a layout must be assigned before Briefkopf is read.
            if (this.Layout.Letterhead == null)
                return null;

            c.SetXpsDoc(this.Layout.Letterhead);

            return c.XpsDocument;
        }

        public void ClearData()
        {
            // Resets all entry values and empties the time and product lists of the
            // ProductCreator.
            this.initDocumentCreatorValues();
            this.ProductCreator.ClearTime();
            this.ProductCreator.ClearProducts();
        }

        private void TBAdrSender_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The comparison is exact, so only the exact placeholder word turns grey. The other
            // TextChanged handlers repeat this with their own words.
            if (object.Equals(((TextBox)sender).Text,"Absender"))
            {
                ((TextBox)sender).Foreground = this.EmptyTBColor;
                return;
            }
            ((TextBox)sender).Foreground = this.FilledTBColor;
        }

        private void TBAdrEmpf_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (object.Equals(((TextBox)sender).Text,"Empfänger"))
            {
                ((TextBox)sender).Foreground = this.EmptyTBColor;
                return;
            }
            ((TextBox)sender).Foreground = this.FilledTBColor;
        }

        private void TBDatum_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (object.Equals(((TextBox)sender).Text,"Datum"))
            {
                ((TextBox)sender).Foreground = this.EmptyTBColor;
                return;
            }
            ((TextBox)sender).Foreground = this.FilledTBColor;
        }

        private void TBRechnungsNr_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (object.Equals(((TextBox)sender).Text,"Rechnungsnummer"))
            {
                ((TextBox)sender).Foreground = this.EmptyTBColor;
                return;
            }
            ((TextBox)sender).Foreground = this.FilledTBColor;
        }

        private void TBAbrZeitraum_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (object.Equals(((TextBox)sender).Text,"Leistungszeitraum"))
            {
                ((TextBox)sender).Foreground = this.EmptyTBColor;
                return;
            }
            ((TextBox)sender).Foreground = this.FilledTBColor;
        }

        private void TBFloskel_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (object.Equals(((TextBox)sender).Text,"Floskel"))
            {
                ((TextBox)sender).Foreground = this.EmptyTBColor;
                return;
            }
            ((TextBox)sender).Foreground = this.FilledTBColor;
        }

        private void TBKundenNr_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (object.Equals(((TextBox)sender).Text,"Kundennummer"))
            {
                ((TextBox)sender).Foreground = this.EmptyTBColor;
                return;
            }
            ((TextBox)sender).Foreground = this.FilledTBColor;
        }

        private void TBKundenNr_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Only the first click into an unfocused box is intercepted. A placeholder is selected
            // whole so that typing replaces it, and marking the event handled stops the click from
            // placing the caret and dropping that selection. Later clicks pass through normally.
            if (!tb.IsKeyboardFocusWithin)
            {
                if (object.Equals(tb.Text,"Kundennummer"))
                    tb.SelectAll();

                e.Handled = true;
                tb.Focus();
            }
        }

        private void TBAdrSender_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (!tb.IsKeyboardFocusWithin)
            {
                if (object.Equals(tb.Text,"Absender"))
                    tb.SelectAll();

                e.Handled = true;
                tb.Focus();
            }
        }

        private void TBAdrEmpf_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (!tb.IsKeyboardFocusWithin)
            {
                if (object.Equals(tb.Text,"Empfänger"))
                    tb.SelectAll();

                e.Handled = true;
                tb.Focus();
            }
        }

        private void TBDatum_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (!tb.IsKeyboardFocusWithin)
            {
                if (object.Equals(tb.Text,"Datum"))
                    tb.SelectAll();

                e.Handled = true;
                tb.Focus();
            }
        }

        private void TBRechnungsNr_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (!tb.IsKeyboardFocusWithin)
            {
                if (object.Equals(tb.Text,"Rechnungsnummer"))
                    tb.SelectAll();

                e.Handled = true;
                tb.Focus();
            }
        }

        private void TBAbrZeitraum_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (!tb.IsKeyboardFocusWithin)
            {
                if (object.Equals(tb.Text,"Leistungszeitraum"))
                    tb.SelectAll();

                e.Handled = true;
                tb.Focus();
            }
        }

        private void TBFloskel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (!tb.IsKeyboardFocusWithin)
            {
                if (object.Equals(tb.Text,"Floskel"))
                    tb.SelectAll();

                e.Handled = true;
                tb.Focus();
            }
        }

        private void CBFloskel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking another template rebuilds the sentence from scratch.
            this.calcFloskel();
        }

        private void calcSkonto()
        {
            // init and early text changes happen before Loaded, and nothing is calculated until
            // the control is loaded.
            if (!this.IsLoaded)
                return;

            // No percentage means no discount. The day count is cleared too, so a discount date
            // entered without a percentage is dropped.
            if (this.SSkontoProzent == 0)
            {
                this.SSkontoTage = 0;
                this.pSkontoBetrag = string.Empty;
                this.pSkontoDatum = string.Empty;
                this.pSkontoProzent = string.Empty;
                this.TBSkonto.Text = string.Empty;
                this.TBScontoDatum.Text = string.Empty;
            }
            else
            {
                double baseBetrag = 0;
                Money.GetMoney(this.ProductCreator.TBGesamtBetragBrutto.Text, this.Waehrung, out baseBetrag);
                // Amount after discount. For example, a gross of 119.00 with SSkontoProzent 0.02
                // gives 119 − 2.38 = 116.62, the percent text becomes "2 %", and the date is
                // BillDate plus SSkontoTage.
                double val = baseBetrag - (baseBetrag * this.SSkontoProzent);
                this.pSkontoProzent = (this.SSkontoProzent * 100).ToString() + " %";
                this.pSkontoDatum = this.BillDate.AddDays(this.SSkontoTage).ToShortDateString();
                this.pSkontoBetrag = Money.SetMoney(val, this.Waehrung);
                this.TBSkonto.Text = this.pSkontoProzent;
                this.TBScontoDatum.Text = this.pSkontoDatum;
            }
            // Runs in both branches so the sentence shows the cleared or the new discount values.
            this.calcFloskel();
        }

        private enum TagNames
        {
            SteuerNr,
            UStIDNr,
            Zahlungsziel,
            SkontoProzent,
            SkontoDatum,
            SkontoBetrag,
            BankName,
            BLZ,
            IBAN,
            BIC,
            KontoInhaber,
            KontoNr,
            Firma
        }

        private const string openTag = "<<";
        private const string closeTag = ">>";

        /// <summary>
        /// Builds the placeholder from the member name, for example TagNames.IBAN becomes
        /// "&lt;&lt;IBAN&gt;&gt;". Renaming a member therefore changes which placeholder in stored
        /// sentences is matched.
        /// </summary>
        private string Tag(TagNames _TagName)
        {
            return openTag + Enum.GetName(typeof(TagNames), _TagName) + closeTag;
        }

        private void calcFloskel()
        {
            // The selected template is the starting point each time, so earlier substitutions and
            // manual edits in TBFloskel are discarded. With no selection the box shows its
            // placeholder.
            this.Floskel = (this.CBFloskel.SelectedValue != null ? this.CBFloskel.SelectedValue.ToString() : string.Empty);
            // The payment target is BillDate plus SZahlTage, for example 14 days later, written as
            // a short date in the current culture. It also overwrites the text in TBZahlungsziel.
            this.pZahlungsziel = this.BillDate.AddDays(this.SZahlTage).ToShortDateString();

            this.TBZahlungsziel.Text = this.pZahlungsziel;

            // Tags are replaced in enum order. A tag whose value was never set becomes empty text,
            // because every p-prefixed field starts as an empty string.
            foreach (TagNames T in Enum.GetValues(typeof(TagNames)))
            {
                this.Floskel = Floskel.Replace(this.Tag(T), this.GetValue(T));
            }
        }

        /// <summary>
        /// Maps each tag to its backing field. The default branch is not reached by any current
        /// member.
        /// </summary>
        private string GetValue(TagNames _Tag)
        {
            switch (_Tag)
            {
                case TagNames.Firma: return this.pFirmenname;
                case TagNames.KontoInhaber: return this.pKontoinhaber;
                case TagNames.BIC: return this.pBIC;
                case TagNames.SteuerNr: return this.pSteuerNr;
                case TagNames.UStIDNr: return this.pUStIDNr;
                case TagNames.Zahlungsziel: return this.pZahlungsziel;
                case TagNames.SkontoProzent: return this.pSkontoProzent;
                case TagNames.SkontoDatum: return this.pSkontoDatum;
                case TagNames.SkontoBetrag: return this.pSkontoBetrag;
                case TagNames.BankName: return this.pBankName;
                case TagNames.BLZ: return this.pBLZ;
                case TagNames.IBAN: return this.pIBAN;
                case TagNames.KontoNr: return this.pKontoNr;
                default: return string.Empty;
            }
        }

        private string pFirmenname = string.Empty;
        /// <summary>
        /// Like the other public bank and tax properties, each assignment rebuilds the sentence at
        /// once through calcFloskel.
        /// </summary>
        public string Firmenname
        {
            get { return this.pFirmenname; }
            set
            {
                this.pFirmenname = value;
                this.calcFloskel();
            }
        }

        private string pKontoinhaber = string.Empty;
        public string Kontoinhaber
        {
            get { return this.pKontoinhaber; }
            set
            {
                this.pKontoinhaber = value;
                this.calcFloskel();
            }
        }

        private string pBIC = string.Empty;
        public string BIC
        {
            get { return this.pBIC; }
            set
            {
                this.pBIC = value;
                this.calcFloskel();
            }
        }

        private string pSteuerNr = string.Empty;
        public string SteuerNummer
        {
            get { return this.pSteuerNr; }
            set
            {
                this.pSteuerNr = value;
                this.calcFloskel();
            }
        }

        private string pUStIDNr = string.Empty;
        public string UStIDNummer
        {
            get { return this.pUStIDNr; }
            set
            {
                this.pUStIDNr = value;
                this.calcFloskel();
            }
        }

        /// <summary>
        /// These four values are computed rather than set from outside: calcFloskel writes the
        /// payment target and calcSkonto writes the three discount strings.
        /// </summary>
        private string pZahlungsziel = string.Empty;

        private string pSkontoProzent = string.Empty;

        private string pSkontoDatum = string.Empty;

        private string pSkontoBetrag = string.Empty;

        private string pBankName = string.Empty;
        public string BankName
        {
            get { return this.pBankName; }
            set
            {
                this.pBankName = value;
                this.calcFloskel();
            }
        }

        private string pBLZ = string.Empty;
        public string BLZ
        {
            get { return this.pBLZ; }
            set
            {
                this.pBLZ = value;
                this.calcFloskel();
            }
        }

        private string pIBAN = string.Empty;
        public string IBAN
        {
            get { return this.pIBAN; }
            set
            {
                this.pIBAN = value;
                this.calcFloskel();
            }
        }

        private string pKontoNr = string.Empty;
        public string KontoNummer
        {
            get { return this.pKontoNr; }
            set
            {
                this.pKontoNr = value;
                this.calcFloskel();
            }
        }

        /// <summary>
        /// Writes the backing fields directly rather than through the properties, so calcFloskel
        /// does not run once per field. Firmenname, Kontoinhaber and BIC are not reset here.
        /// </summary>
        private void initDocumentCreatorValues()
        {
            this.pSteuerNr = string.Empty;
            this.pUStIDNr = string.Empty;
            this.pBankName = string.Empty;
            this.pBLZ = string.Empty;
            this.pIBAN = string.Empty;
            this.pKontoNr = string.Empty;
            this.pZahlungsziel = string.Empty;
            this.pSkontoProzent = string.Empty;
            this.pSkontoDatum = string.Empty;
            this.pSkontoBetrag = string.Empty;
            this.SSkontoProzent = 0;
            this.SSkontoTage = 0;
            this.SZahlTage = 0;
            // These setters turn empty values into the placeholder words and trigger the grey
            // colouring.
            this.SenderAdresse = string.Empty;
            this.EmpfaengerAdresse = string.Empty;
            this.Datum = string.Empty;
            this.KundenNr = string.Empty;
            this.RechnungsNr = string.Empty;
            this.Zeitraum = string.Empty;
            this.Floskel = string.Empty;
        }

        XpsContainer c = new XpsContainer();

        private void TBZahlungsziel_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Enter or leaving the box commits the payment and discount entries. The
            // discount boxes below do the same.
            if (e.Key == Key.Return)
            {
                this.setNewData();
            }
        }

        private void TBZahlungsziel_LostFocus(object sender, RoutedEventArgs e)
        {
            this.setNewData();
        }

        private void TBSkonto_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.setNewData();
            }
        }

        private void TBSkonto_LostFocus(object sender, RoutedEventArgs e)
        {
            this.setNewData();
        }

        private void TBScontoDatum_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.setNewData();
            }
        }

        private void TBScontoDatum_LostFocus(object sender, RoutedEventArgs e)
        {
            this.setNewData();
        }

        private void setNewData()
        {
            DateTime dateZahl;
            // For example, a target 14 days after BillDate gives SZahlTage 14. TimeSpan.Days
            // counts whole days and drops any fraction. Text that does not parse turns red and
            // keeps the previous day count.
            if (DateTime.TryParse(this.TBZahlungsziel.Text,out dateZahl))
            {
                TimeSpan diff = dateZahl - this.BillDate;
                this.SZahlTage = diff.Days;
                this.TBZahlungsziel.Foreground = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                this.TBZahlungsziel.Foreground = new SolidColorBrush(Colors.Red);
            }

            // An empty discount date means 0 days, which puts the discount date on BillDate.
            if (string.IsNullOrEmpty(this.TBScontoDatum.Text))
            {
                this.SSkontoTage = 0;
                this.TBScontoDatum.Foreground = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                DateTime dateSkonto;
                if (DateTime.TryParse(this.TBScontoDatum.Text, out dateSkonto))
                {
                    TimeSpan diff = dateSkonto - this.BillDate;
                    this.SSkontoTage = diff.Days;
                    this.TBScontoDatum.Foreground = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    this.TBScontoDatum.Foreground = new SolidColorBrush(Colors.Red);
                }
            }

            // An empty percentage means no discount, and calcSkonto then clears the discount
            // outputs.
            if (string.IsNullOrEmpty(this.TBSkonto.Text))
            {
                this.SSkontoProzent = 0;
                this.TBSkonto.Foreground = new SolidColorBrush(Colors.Gray);
            }
            else
            {
                double proz;
                if (Money.GetMoney(this.TBSkonto.Text, "%", out proz))
                {
                    // A parsed 2 becomes SSkontoProzent 0.02, and the box is rewritten by
                    // Money.SetMoney with the "%" unit. Text that does not parse turns red and
                    // keeps the previous fraction.
                    this.SSkontoProzent = proz / 100;
                    this.TBSkonto.Text = Money.SetMoney(proz, "%");
                    this.TBSkonto.Foreground = new SolidColorBrush(Colors.Gray);
                }
                else
                {
                    this.TBSkonto.Foreground = new SolidColorBrush(Colors.Red);
                }
            }

            // Recalculates the discount from the new values. Through calcFloskel this also
            // rewrites TBZahlungsziel from SZahlTage and refreshes the sentence.
            this.calcSkonto();
        }
    }
}
