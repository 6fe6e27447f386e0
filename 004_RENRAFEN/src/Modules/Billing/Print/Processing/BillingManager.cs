/*
 * Lays out a bill on fixed-size print pages for a PrintControl. PaintBill stores the document,
 * control and layout in fields and derives the content area from the control's page size and
 * margins. Print then places the header data, each visible project's time and product rows, the
 * separate product list and the totals, one page at a time. AddElement and NewPage handle the
 * paging: a full page goes to the control through AddPage, a new one is started, and the nested
 * PageCounter keeps the page numbers current. When a table row breaks to a new page, the row
 * before it shows a subtotal and the moved row shows a carry-forward of the same running total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using RENRAFEN.TR4LControls;

namespace RENRAFEN.Modules.Billing.Print.Processing
{
    using Tools = JB.GUI.WPF.Helper;
    using RENRAFEN.Modules.Billing.Print.Processing.PrintItems;

    public class BillingManager
    {
        /// <summary>
        /// These are the captions for the two halves of a page break. The moved row on the new page
        /// shows the carry-forward text at its top. The last row on the full page shows the
        /// subtotal text at its bottom.
        /// </summary>
        const string ZwischenSummeOben = "Übertrag";
        const string ZwischenSummeUnten = "Zwischensumme";

        /// <summary>
        /// Numbers the pages as they are created. It keeps every page-number TextBlock it has been
        /// given, so the "of N" total on all earlier pages can be rewritten each time a page is
        /// added.
        /// </summary>
        class PageCounter
        {
            private bool beginAtPage2;

            List<TextBlock> TBPages = new List<TextBlock>();

            public PageCounter(bool _BeginAtPage2)
            {
                this.beginAtPage2 = _BeginAtPage2;
            }

            /// <summary>
            /// Registers the new page's number block and then renumbers every registered block.
            /// With beginAtPage2 and three blocks registered, i starts at 1 and the blocks read
            /// "Seite 2 von 4", "Seite 3 von 4" and "Seite 4 von 4", because the first page is
            /// counted but not given a number.
            /// </summary>
            public void AddPageCount(PrintPage _Page)
            {
                int i = (beginAtPage2 ? 1 : 0);
                TBPages.Add(_Page.TBPageCount);

                foreach (TextBlock t in TBPages)
                {
                    i++;
                    t.Text = "Seite " + i.ToString() + " von " + (beginAtPage2 ? (TBPages.Count + 1).ToString() : TBPages.Count.ToString());
                }
            }
        }

        /// <summary>
        /// A new counter is created on each PaintBill call. NewPage fills it in the order in which
        /// pages are created.
        /// </summary>
        PageCounter pageCounter;

        /// <summary>
        /// The margins passed to every new PrintPage. InitSizes sets them from the control.
        /// </summary>
        Thickness Rand;
        /// <summary>
        /// The printable area: the page size minus the margins on both sides in each direction.
        /// PaintBill rejects the layout when either dimension is below 400.
        /// </summary>
        Size ContentSize;

        DocumentCreator document;
        PrintControl control;
        PrintLayoutRecord Layout;
        

        /// <summary>
        /// Entry point. It must run before any paging helper, because these helpers read the
        /// document, control, Layout, the sizes and pageCounter from the fields set here.
        /// </summary>
        public void PaintBill(DocumentCreator _Document, PrintControl _Control)
        {
            document = _Document;
            control = _Control;
            Layout = _Document.Layout;
            pageCounter = new PageCounter(Layout.PaintSiteNumbersBeginnPageTwo);

            InitSizes(control);
            // With a content area under 400 in either direction, the message is shown and nothing
            // is laid out. An example is a page 500 wide with left and right margins of 60 each,
            // which leaves 380.
            if (ContentSize.Width < 400 || ContentSize.Height < 400)
            {
                MessageBox.Show("Die Rechnung passt nicht auf das Papier, bitte Papiergröße bzw. Rand ändern",
                    "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            Print();
        }
        
        /// <summary>
        /// Fills pages in document order. Each AddElement call can return a different page than it
        /// received, so page is always reassigned. Every page is handed to the control before the
        /// next one is started. The last page is handed over explicitly at the end.
        /// </summary>
        private void Print()
        {
            try
            {
                // The first page is created here, so NewPage treats it as the first page. It can
                // become the letter page and can be left out of the page numbering.
                PrintPage page = NewPage();
                page.SetAddress(document.SenderAdresse, document.EmpfaengerAdresse);
                page = AddElement(page, new TextBlock() { Text = document.Datum, HorizontalAlignment = HorizontalAlignment.Right });
                // The customer number line is left out entirely when the number is empty. The
                // other header lines are always added.
                if (!string.IsNullOrEmpty(document.KundenNr))
                    page = AddElement(page, new TextBlock() { Text = document.KundenNr, HorizontalAlignment = HorizontalAlignment.Right });
                page = AddElement(page, new TextBlock() { Text = document.TBRechnungsNrBez.Text + document.RechnungsNr, HorizontalAlignment = HorizontalAlignment.Right });
                page = AddElement(page, new TextBlock() { Text = document.Zeitraum, FontWeight = FontWeights.Bold });

                // Projects hidden in the UI are skipped. A visible project prints a time table, a
                // product table, or both, each only when it has rows and its section is visible.
                // The project total is printed after them.
                foreach (BillingProject P in document.ProductCreator.TimeControl.ProjectRows.Children)
                {
                    if (P.Visibility == Visibility.Visible)
                    { 
                        // The time table needs at least one user row, because the first row is
                        // read by index and placed with the headers.
                        if (P.UserRows.Children.Count > 0 &&
                            P.Zeiten.Visibility == Visibility.Visible)
                        {
                            Item endroot;
                            double betrag = 0;

                            // The project head, the column head and the first row are placed as
                            // one block. If the block does not fit, AddElement moves it whole to a
                            // new page, so the headings are never left alone at the bottom of a
                            // page.
                            StackPanel s = new StackPanel();
                            s.Children.Add(new ProjectHead() { Caption = P.TBCaption.Text, Description = P.TBDescription.Text });
                            s.Children.Add(new InnerHead() { Bearbeiter = P.TBBearbeiter.Text, Minuten = P.TBMinuten.Text, Stundensatz = P.TBStundensatz.Text, USt = P.TBUSt.Text, Betrag = P.TBBetrag.Text });
                            BillingUser userRow0 = (BillingUser)P.UserRows.Children[0];
                            // The row is placed in its subtotal form and switched back to a plain
                            // row only after it has been accepted. Any fit check therefore
                            // includes room for the subtotal line that a later page break may
                            // switch on again.
                            Item root = new Item()
                            {
                                Bearbeiter = userRow0.TBName.Text,
                                Minuten = userRow0.TBMinuten.Text,
                                Stundensatz = userRow0.TBStundensatz.Text,
                                USt = userRow0.CBSteuer.Text,
                                Betrag = userRow0.TBBetrag.Text,
                                ZwischensummeUnten = true
                            };
                            s.Children.Add(root);

                            double userTitleBetrag = 0;
                            // betrag is the running total of the rows already placed in this
                            // table. It is parsed from the amount text with the document currency.
                            Money.GetMoney(userRow0.TBBetrag.Text, document.Waehrung, out userTitleBetrag);
                            betrag += userTitleBetrag;

                            page = AddElement(page, s);
                            root.ZwischensummeUnten = false;
                            endroot = root;

                            // The first row was placed with the headers and is skipped here. Each
                            // further row is offered to the current page directly, so an overflow
                            // can be handled with a subtotal instead of the plain page break in
                            // AddElement.
                            foreach (BillingUser U in P.UserRows.Children)
                            {
                                if (U != P.UserRows.Children[0])
                                {

                                    Item child = new Item()
                                    {
                                        Bearbeiter = U.TBName.Text,
                                        Minuten = U.TBMinuten.Text,
                                        Stundensatz = U.TBStundensatz.Text,
                                        USt = U.CBSteuer.Text,
                                        Betrag = U.TBBetrag.Text,
                                        ZwischensummeUnten = true
                                    };
                                    // The row is accepted: the subtotal form it was measured in is
                                    // dropped.
                                    if (page.AddElement(child))
                                    {
                                        child.ZwischensummeUnten = false;
                                    }
                                    else
                                        if (U == P.UserRows.Children[1])
                                        {
                                            root.ZwischensummeUnten = true;
                                            root.ZwischensummeText = ZwischenSummeUnten;
                                            root.Zwischensumme = Money.SetMoney(betrag, document.Waehrung);

                                            // The full page is handed over. The rejected row opens
                                            // the new page with a carry-forward line showing the
                                            // same total. For example, rows of 10 and 20 followed
                                            // by one that does not fit give "Zwischensumme 30" at
                                            // the bottom and "Übertrag 30" at the top of the next
                                            // page.
                                            AddPage(page);
                                            page = NewPage();
                                            child.ZwischensummeUnten = false;
                                            child.ZwischensummeOben = true;
                                            child.ZwischensummeText = ZwischenSummeOben;
                                            child.Zwischensumme = Money.SetMoney(betrag, document.Waehrung);
                                            page.AddElement(child);
                                        }
                                        else
                                        {
                                            // A later row does not fit. endroot, the last row
                                            // placed on the full page, closes the page with the
                                            // subtotal, and its top line is cleared.
                                            endroot.Zwischensumme = Money.SetMoney(betrag, document.Waehrung);
                                            endroot.ZwischensummeUnten = true;
                                            endroot.ZwischensummeText = ZwischenSummeUnten;
                                            endroot.ZwischensummeOben = false;
                                            AddPage(page);
                                            page = NewPage();
                                            child.Zwischensumme = Money.SetMoney(betrag, document.Waehrung);
                                            child.ZwischensummeOben = true;
                                            child.ZwischensummeText = ZwischenSummeOben;
                                            child.ZwischensummeUnten = false;
                                            page.AddElement(child);
                                        }

                                    // The row's own amount is added only after any subtotal or
                                    // carry-forward was set. Those lines therefore always show the
                                    // total of the rows before it.
                                    double userBetrag = 0;
                                    Money.GetMoney(U.TBBetrag.Text, document.Waehrung, out userBetrag);
                                    betrag += userBetrag;

                                    // The previous row is tracked so that a later overflow knows
                                    // which row on the old page receives the subtotal.
                                    endroot = child;
                                }
                            }
                            // Closes the time table with its caption and gross amount. It goes
                            // through AddElement, so it may start a new page of its own.
                            page = AddElement(page, new ItemFeet() { Caption = P.TBZeitenText.Text, Betrag = P.TBZeitenBrutto.Text });
                        }
                        // The product table of a project follows the same paging scheme as the
                        // time table above, with the product column captions.
                        if (P.ProductRows.Children.Count > 0 &&
                            P.Produkte.Visibility == System.Windows.Visibility.Visible)
                        {
                            Item endroot;
                            double betrag = 0;

                            StackPanel s = new StackPanel();

                            // The project head is printed here only when the time table was not,
                            // which uses the negated conditions of the time table. It therefore
                            // appears exactly once per project.
                            if (P.UserRows.Children.Count < 1 ||
                                P.Zeiten.Visibility != System.Windows.Visibility.Visible)
                            {
                                s.Children.Add(new ProjectHead() { Caption = P.TBCaption.Text, Description = P.TBDescription.Text });
                            }

                            // The product column captions are placed in the column head, in the
                            // slots the time table uses for its own columns.
                            InnerHead ih = new InnerHead() { Bearbeiter = P.TBProdukt.Text, Minuten = P.TBMenge.Text, Stundensatz = P.TBPreis.Text, USt = P.TBUSt2.Text, Betrag = P.TBBetrag2.Text };
                            s.Children.Add(ih);
                            BillingUser userRow0 = (BillingUser)P.ProductRows.Children[0];
                            Item root = new Item()
                            {
                                Bearbeiter = userRow0.TBName.Text,
                                Minuten = userRow0.TBMinuten.Text,
                                Stundensatz = userRow0.TBStundensatz.Text,
                                USt = userRow0.CBSteuer.Text,
                                Betrag = userRow0.TBBetrag.Text,
                                ZwischensummeUnten = true
                            };
                            s.Children.Add(root);

                            double userTitleBetrag = 0;
                            Money.GetMoney(userRow0.TBBetrag.Text, document.Waehrung, out userTitleBetrag);
                            betrag += userTitleBetrag;

                            page = AddElement(page, s);
                            root.ZwischensummeUnten = false;
                            // When the block is the only element on its page, it opened that page,
                            // and the column head gets a top border.
                            if (page.Elements.Children.Count == 1) ih.HasTopBorder = true;
                            endroot = root;

                            // The rows after the first are placed in the same way as in the time
                            // table. The last row is also measured with its top line switched on
                            // before it is accepted.
                            foreach (BillingUser U in P.ProductRows.Children)
                            {
                                if (U != P.ProductRows.Children[0])
                                {
                                    Item child = new Item()
                                    {
                                        Bearbeiter = U.TBName.Text,
                                        Minuten = U.TBMinuten.Text,
                                        Stundensatz = U.TBStundensatz.Text,
                                        USt = U.CBSteuer.Text,
                                        Betrag = U.TBBetrag.Text,
                                        ZwischensummeUnten = true,
                                        ZwischensummeOben = (U == P.ProductRows.Children[P.ProductRows.Children.Count - 1]) // wenn nur das letzte Produt einen ZwischensummeOben = true (immer nötig!)
                                    };
                                    // The row fits, so both subtotal forms it was measured with
                                    // are cleared.
                                    if (page.AddElement(child))
                                    {
                                        child.ZwischensummeUnten = false;
                                        child.ZwischensummeOben = false;
                                    }
                                    else
                                        if (U == P.ProductRows.Children[1])
                                        {
                                            root.ZwischensummeUnten = true;
                                            root.ZwischensummeText = ZwischenSummeUnten;
                                            root.Zwischensumme = Money.SetMoney(betrag, document.Waehrung);

                                            AddPage(page);
                                            page = NewPage();
                                            child.ZwischensummeUnten = false;
                                            child.ZwischensummeOben = true;
                                            child.ZwischensummeText = ZwischenSummeOben;
                                            child.Zwischensumme = Money.SetMoney(betrag, document.Waehrung);
                                            page.AddElement(child);
                                        }
                                        else
                                        {
                                            endroot.Zwischensumme = Money.SetMoney(betrag, document.Waehrung);
                                            endroot.ZwischensummeUnten = true;
                                            endroot.ZwischensummeText = ZwischenSummeUnten;
                                            endroot.ZwischensummeOben = false;
                                            AddPage(page);
                                            page = NewPage();
                                            child.Zwischensumme = Money.SetMoney(betrag, document.Waehrung);
                                            child.ZwischensummeOben = true;
                                            child.ZwischensummeText = ZwischenSummeOben;
                                            child.ZwischensummeUnten = false;
                                            page.AddElement(child);
                                        }

                                    double userBetrag = 0;
                                    Money.GetMoney(U.TBBetrag.Text, document.Waehrung, out userBetrag);
                                    betrag += userBetrag;

                                    endroot = child;
                                }
                            }
                            // Closes the product table with its caption and gross amount.
                            page = AddElement(page, new ItemFeet() { Caption = P.TBProdukteText.Text, Betrag = P.TBProdukteBrutto.Text });
                        }

                        // The project total follows each visible project, even one with neither
                        // table printed.
                        page = AddElement(page, new ProjectFeet() {
                            Caption = P.TBProjektsumme.Text,
                            Betrag = P.TBProjektSummeValue.Text
                        });
                    }
                }

                #region ProductControl
                // A separate product list uses the Product row type, with its own text and value
                // properties for the top and bottom lines. Unlike the project tables, it repeats
                // its column head on every page it continues onto.
                if (document.ProductCreator.ProductControl.Produkts.Children.Count > 0)
                {
                    double betrag = 0;
                    Product endroot;
                    StackPanel s = new StackPanel();
                    s.Children.Add(new ProductHead() { 
                        Column1 = document.ProductCreator.ProductControl.Column1.Text,
                        Column2 = document.ProductCreator.ProductControl.Column2.Text,
                        Column3 = document.ProductCreator.ProductControl.Column3.Text,
                        Column4 = document.ProductCreator.ProductControl.Column4.Text,
                        Column5 = document.ProductCreator.ProductControl.Column5.Text
                    });

                    // The first product is placed together with the column head, in the same way
                    // as the first row of a project table.
                    BillingProductItem productRow0 = (BillingProductItem)document.ProductCreator.ProductControl.Produkts.Children[0];
                    Product root = new Product()
                    {
                        Beschreibung = productRow0.TBDescription.Text,
                        Produktname = productRow0.ssisPTyp.SelectedItem.Text,
                        Menge = productRow0.ITBMenge.Text + " " + productRow0.TBEinheiten.Text,
                        Preis = productRow0.TBPreis.Text,
                        USt = productRow0.CBMwSt.Text,
                        Betrag = productRow0.TBSummeNetto.Text,
                        ZwischensummeUnten = true
                    };
                    // Runs before the running total is read. When the product has sub-items,
                    // calcKumItems rewrites the source row's net sum, and the total below then
                    // uses the recalculated value.
                    calcKumItems(productRow0, root);
                    s.Children.Add(root);

                    page = AddElement(page, s);
                    root.ZwischensummeUnten = false;

                    double userTitleBetrag = 0;
                    Money.GetMoney(productRow0.TBSummeNetto.Text, document.Waehrung, out userTitleBetrag);
                    betrag += userTitleBetrag;

                    endroot = root;
                    foreach (BillingProductItem U in document.ProductCreator.ProductControl.Produkts.Children)
                    {
                        // The first product is already placed. When it is the only one, it also
                        // carries the list's footer caption and value at its bottom.
                        if (U == document.ProductCreator.ProductControl.Produkts.Children[0])
                        {
                            if (document.ProductCreator.ProductControl.Produkts.Children.Count == 1)
                            {
                                root.ZwischensummeUntenValue = document.ProductCreator.ProductControl.TBFeetValue.Text;
                                root.ZwischensummeUnten = true;
                                root.ZwischensummeUntenText = document.ProductCreator.ProductControl.TBFeetCaption.Text;

                            }
                        }
                        else
                        {
                            // Each further product is placed with its bottom line switched on and
                            // is checked for sub-items before it is offered to the page.
                            Product child = new Product()
                            {
                                Beschreibung = U.TBDescription.Text,
                                Produktname = U.ssisPTyp.SelectedItem.Text,
                                Menge = U.ITBMenge.Text + " " + U.TBEinheiten.Text,
                                Preis = U.TBPreis.Text,
                                USt = U.CBMwSt.Text,
                                Betrag = U.TBSummeNetto.Text,
                                ZwischensummeUnten = true
                            };
                            calcKumItems(U, child);
                            // The product fits, so it goes back to a plain row.
                            if (page.AddElement(child))
                            {
                                child.ZwischensummeUnten = false;
                                child.ZwischensummeOben = false;
                            }
                            else
                                if (U == document.ProductCreator.ProductControl.Produkts.Children[1])
                                {
                                    root.ZwischensummeUnten = true;
                                    root.ZwischensummeUntenText = ZwischenSummeUnten;
                                    root.ZwischensummeUntenValue = Money.SetMoney(betrag, document.Waehrung);
                                    AddPage(page);

                                    page = NewPage();
                                    // The new page starts with the column head again before the
                                    // carried product. The carry-forward row is added directly
                                    // after it.
                                    page.AddElement(new ProductHead()
                                    {
                                        Column1 = document.ProductCreator.ProductControl.Column1.Text,
                                        Column2 = document.ProductCreator.ProductControl.Column2.Text,
                                        Column3 = document.ProductCreator.ProductControl.Column3.Text,
                                        Column4 = document.ProductCreator.ProductControl.Column4.Text,
                                        Column5 = document.ProductCreator.ProductControl.Column5.Text
                                    });

                                    child.ZwischensummeUnten = false;
                                    child.ZwischensummeOben = true;
                                    child.ZwischensummeObenText = ZwischenSummeOben;
                                    child.ZwischensummeObenValue = Money.SetMoney(betrag, document.Waehrung);
                                    page.AddElement(child);
                                }
                                else
                                {
                                    // endroot on the full page receives the subtotal before the
                                    // page is handed over.
                                    endroot.ZwischensummeUntenValue = Money.SetMoney(betrag, document.Waehrung);
                                    endroot.ZwischensummeUnten = true;
                                    endroot.ZwischensummeUntenText = ZwischenSummeUnten;
                                    endroot.ZwischensummeOben = false;
                                    AddPage(page);
                                    page = NewPage();
                                    page.AddElement(new ProductHead()
                                    {
                                        Column1 = document.ProductCreator.ProductControl.Column1.Text,
                                        Column2 = document.ProductCreator.ProductControl.Column2.Text,
                                        Column3 = document.ProductCreator.ProductControl.Column3.Text,
                                        Column4 = document.ProductCreator.ProductControl.Column4.Text,
                                        Column5 = document.ProductCreator.ProductControl.Column5.Text
                                    });
                                    child.ZwischensummeObenValue = Money.SetMoney(betrag, document.Waehrung);
                                    child.ZwischensummeOben = true;
                                    child.ZwischensummeObenText = ZwischenSummeOben;
                                    child.ZwischensummeUnten = false;
                                    page.AddElement(child);
                                }

                            // The product's net sum is added after any break handling, so the
                            // subtotal and the carry-forward exclude it.
                            double userBetrag = 0;
                            Money.GetMoney(U.TBSummeNetto.Text, document.Waehrung, out userBetrag);
                            betrag += userBetrag;
                            endroot = child;

                            // The last product carries the list footer at its bottom. This
                            // replaces any subtotal text set for it earlier.
                            if (U == document.ProductCreator.ProductControl.Produkts.Children[document.ProductCreator.ProductControl.Produkts.Children.Count - 1])
                            {
                                child.ZwischensummeUntenValue = document.ProductCreator.ProductControl.TBFeetValue.Text;
                                child.ZwischensummeUnten = true;
                                child.ZwischensummeUntenText = document.ProductCreator.ProductControl.TBFeetCaption.Text;

                            }

                        }
                    }
                }
                #endregion

                // The totals block is placed as one unit, so the net total, the VAT lines and the
                // gross total stay together.
                page = AddElement(page, getValues());
                // The closing text wraps within the content width and has a small top margin.
                page = AddElement(page, new TextBlock() { Text = document.Floskel, Margin = new Thickness(0, 14, 0, 0), TextWrapping = TextWrapping.Wrap });
                // The final page is never handed over by a page break, so it is added here.
                AddPage(page);
            }
            catch (Exception Ex)
            {
                // Any error during layout, including the "does not fit" exception from AddElement,
                // shows its message. The control's pages are then cleared, so no half-built bill
                // is left in the preview.
                MessageBox.Show(Ex.Message);
                control.ClearPages();
            }
        }

        /// <summary>
        /// Copies a product's cumulative sub-items into its print row. When there are sub-items,
        /// the row's own name, quantity, price, VAT and amount are hidden. The sub-item sums, for
        /// example 12.50 and 7.50, are totalled to 20.00 and written back into the source row's net
        /// sum field.
        /// </summary>
        private void calcKumItems(BillingProductItem _from, Product _to)
        {
            if (_from.KumItems.Children.Count > 0)
            {
                _to.TBName.Visibility = Visibility.Collapsed;
                _to.TBMenge.Visibility = Visibility.Collapsed;
                _to.TBBetrag.Visibility = Visibility.Collapsed;
                _to.TBUSt.Visibility = Visibility.Collapsed;
                _to.TBPreis.Visibility = Visibility.Collapsed;

                double betrag = 0;
                foreach (ProductKumItem PK in _from.KumItems.Children)
                {
                    _to.KumItems.Children.Add(new ProductKumItem()
                    {
                        Caption = PK.Caption,
                        StringMenge = PK.StringMenge,
                        Preis = PK.Preis,
                        Summe = PK.Summe,
                        StringUSt = PK.StringUSt,
                        PaintLayout = true
                    });

                    double itemBetrag = 0;
                    Money.GetMoney(PK.Summe, document.Waehrung, out itemBetrag);
                    betrag += itemBetrag;
                }
                // This writes to the source row, a side effect on the input control. Callers read
                // that field again afterwards.
                _from.TBSummeNetto.Text = Money.SetMoney(betrag, document.Waehrung);
            }
            // An empty or whitespace-only description is hidden, whether or not there are
            // sub-items.
            if (string.IsNullOrWhiteSpace(_to.TBBeschreibung.Text))
                _to.TBBeschreibung.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds the totals block: the net total in bold, one line for each entry in the VAT list,
        /// and then the gross total, bold and underlined.
        /// </summary>
        private StackPanel getValues()
        {
            StackPanel s = new StackPanel() { };
            s.Children.Add(new BillingValue()
            {
                Text = document.ProductCreator.TBGesamtBetragBez.Text,
                Value = document.ProductCreator.TBGesamtBetrag.Text,
                Margin = new Thickness(0, 22, 0, 0),
                Bold = true
            });
            foreach (BillingPercentiges U in document.ProductCreator.UStPercentiges.Children)
                s.Children.Add(new BillingValue()
                {
                    Text = U.TBCaption.Text,
                    Value = U.TBValue.Text
                }
                );

            s.Children.Add(new BillingValue()
            {
                Text = document.ProductCreator.TBGesamtBetragBruttoBez.Text,
                Value = document.ProductCreator.TBGesamtBetragBrutto.Text,
                UnderLine = true,
                Bold = true
            });

            return s;
        }

        /// <summary>
        /// Places an element on the given page or on a new one. It returns the page that was used,
        /// which callers must continue with. If the element does not fit, the full page is handed
        /// to the control first.
        /// </summary>
        private PrintPage AddElement(PrintPage _Page, UIElement _Element)
        {
            if (_Page.AddElement(_Element))
            {
                return _Page;
            }
            else
            {

                // The full page must be handed over before NewPage runs, so that pages reach the
                // control in order.
                AddPage(_Page);

                PrintPage p = NewPage();
                if (p.AddElement(_Element))
                {
                    return p;
                }
                else
                {
                    // Even an empty page cannot hold the element. The exception ends Print, which
                    // clears all pages.
                    throw new Exception("Ein oder mehrere Elemente passen nicht auf die Rechnung," +
                        " bitte ändern Sie die Papiergröße oder die Randeinstellungen.");
                }
            }
        }

        /// <summary>
        /// Creates a page with the current margins and content size. Only the first page created
        /// can become the letter page. When numbering starts at page two, the first page is not
        /// registered with the counter; that is the offset PageCounter accounts for.
        /// </summary>
        private PrintPage NewPage()
        {
            PrintPage page = new PrintPage(Rand, ContentSize, Layout);
            if (isFirstPage)
            {
                if (Layout.FirstPageDifferent)
                {
                    page.IsLetterPage = true;
                }
                if (Layout.PaintSiteNumbers)
                    if (!Layout.PaintSiteNumbersBeginnPageTwo)
                        pageCounter.AddPageCount(page);
            }
            else
            {
                if (Layout.PaintSiteNumbers)
                    pageCounter.AddPageCount(page);
            }
            // Cleared after the first call, so every later page is registered for numbering when
            // numbering is on.
            isFirstPage = false;
            // Fold marks are drawn on every page when the layout asks for them.
            if (Layout.PaintFoldMarks)
                page.PaintFaltmarken();
            return page;
        }

        /// <summary>
        /// The control collects pages in the order of these calls.
        /// </summary>
        private void AddPage(PrintPage _Page)
        {
            control.AddPage(_Page);
        }

        /// <summary>
        /// Reads the margins from the control and subtracts them from its page size. For example, a
        /// page 794 wide with margins of 76 and 57 leaves a content width of 661.
        /// </summary>
        private void InitSizes(PrintControl _Control)
        {
            Rand = new Thickness(_Control.get_margin_Left_size(), _Control.get_margin_Top_size(),
                _Control.get_margin_Right_size(), _Control.get_marginBottom_size());

            Size pgsize = _Control.getPageSize();

            ContentSize.Width = pgsize.Width - (_Control.get_margin_Left_size() + _Control.get_margin_Right_size());
            ContentSize.Height = pgsize.Height - (_Control.get_margin_Top_size() + _Control.get_marginBottom_size());
        }

        /// <summary>
        /// True until NewPage has created the first page.
        /// </summary>
        bool isFirstPage = true;
    }
}
