/*
 * Lays out one printed bill per client of a multi-bill job onto pages of a PrintControl, starting
 * a new page whenever an element does not fit. PaintBills reads margins and page size and rejects
 * content areas that are too small. It then loads field settings, gets one document number per
 * client and builds the Bill list, which CalcContent renders bill by bill through PaintBill.
 * PaintBill adds header lines, per-project minute and product tables with carried subtotals at
 * page breaks, project sums and the net/VAT/gross footer, handing full pages to the control.
 * NewPage, AddElement and the nested PageCounter share isFirstPage and pageCounter, which must be
 * reset before each bill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRAFEN.TR4LControls;
using RENRAFEN.Modules.Billing.Print.Processing;
using RENRAFEN.Modules.Settings.Central;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.AdditionContent.Pages;
using System.Windows.Controls;
using System.Windows;
using JB.Collections.Reporting;
using RENRAFEN.Modules.Billing.Print.Processing.PrintItems;


namespace RENRAFEN.Modules.MultiBilling.Print {
    public class MultiBillingManager {
        #region Felder

        /// <summary>
        /// Currency symbol passed to every Money.SetMoney call; PaintBills overwrites it with
        /// _Data.Currency.
        /// </summary>
        private string Waehrung = "€";

        /// <summary>
        /// Label for the subtotal carried over above the first row of a new page.
        /// </summary>
        private const string ZwischenSummeOben = "Übertrag";
        /// <summary>
        /// Label for the subtotal shown below the last row of a page that is being closed.
        /// </summary>
        private const string ZwischenSummeUnten = "Zwischensumme";

        /// <summary>
        /// One VATs instance handed to every Bill built in PaintBills, so all bills of a run share
        /// it.
        /// </summary>
        private VATs VATS = new VATs(false);

        /// <summary>
        /// Passed alongside VATS into each Bill constructor; shared by all bills of a run.
        /// </summary>
        private Products p = new Products(false, false);

        //grundlegende Einstellungen für die Druckeinstellungen
        private PrintLayoutRecord Layout;
        /// <summary>
        /// Receives every finished page; on a painting error ClearPages removes all of them,
        /// including pages of earlier bills.
        /// </summary>
        private PrintControl Control;
        private Thickness Rand;
        /// <summary>
        /// Page size minus margins, set in initSizes; NewPage gives it to every PrintPage.
        /// </summary>
        private Size ContentSize;

        /// <summary>
        /// Filled by PaintBills with one Bill per client, in client order.
        /// </summary>
        public List<Bill> Bills;

        /// <summary>
        /// Replaced before each bill, so "Seite x von y" restarts for every bill.
        /// </summary>
        PageCounter pageCounter;

        /// <summary>
        /// True until NewPage creates a bill's first page; controls the letter-page flag and
        /// first-page numbering.
        /// </summary>
        private bool isFirstPage = true;

        #endregion

        #region Konstruktor / Methoden

        public void PaintBills(MultiPrintData _Data, PrintControl _Control) {
            Layout = _Data.Layout;
            Control = _Control;
            Waehrung = _Data.Currency;

            initSizes(Control);

            // An example of rejection: a page 595 wide with 100 left and 100 right margin leaves
            // 395, so no bill is built and the user is told to change paper or margins.
            if (ContentSize.Width < 400 || ContentSize.Height < 400) {
                MessageBox.Show("Die Rechnung passt nicht auf das Papier, bitte Papiergröße bzw. Rand ändern", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            CentralSettings cSettings = new CentralSettings();
            // Field definitions are stored as XML under the "fields" key; null or empty XML falls
            // back to an empty FieldRecords instead of deserializing.
            String FieldsXML = cSettings["fields"];

            FieldRecords _Fields = null;
            if (!String.IsNullOrEmpty(FieldsXML))
            {
                _Fields = DALVALIA.Licensing.Xml.SerializeFromString<FieldRecords>(FieldsXML);
            }
            else
            {
                _Fields = new FieldRecords();     
            }

            // Numbers are fetched for all clients at once; billNumbers[i] goes to client i, so the
            // list must hold at least Clients.Count entries.
            List<String> billNumbers = DocumentNumberManager.GetDocNumbers(_Data.Clients.Count, DocumentNumberManager.DocumentType.Bill);

            Bills = new List<Bill>();
            for (int i = 0; i < _Data.Clients.Count; i++) {
                Bill newBill = new Bill(_Data, i, billNumbers[i], _Fields, VATS, p);
                Bills.Add(newBill);
            }

            CalcContent();
        }

        /// <summary>
        /// Rand keeps the four margins for PrintPage; ContentSize subtracts them, e.g. width 800
        /// with margins 50 and 70 gives 680.
        /// </summary>
        private void initSizes(PrintControl _Control) {
            //Inhaltsgröße plus Ränder
            Rand = new Thickness(_Control.get_margin_Left_size(), _Control.get_margin_Top_size(),
                _Control.get_margin_Right_size(), _Control.get_marginBottom_size());

            Size s = _Control.getPageSize();
            //InhaltsGröße
            ContentSize.Width = s.Width - (_Control.get_margin_Left_size() + _Control.get_margin_Right_size());
            ContentSize.Height = s.Height - (_Control.get_margin_Top_size() + _Control.get_marginBottom_size());
        }

        /// <summary>
        /// All bills go to the same Control in order; resetting isFirstPage and the counter makes
        /// each bill start with its own first page and numbering.
        /// </summary>
        private void CalcContent() {
            foreach (var bill in Bills) {
                this.isFirstPage = true;
                pageCounter = new PageCounter(Layout.PaintSiteNumbersBeginnPageTwo);
                PaintBill(bill);
            }
        }

        /// <summary>
        /// Every page is an optimized letter page. Only the first page of a bill can get
        /// IsLetterPage, and only when FirstPageDifferent is set. With numbering on, the first page
        /// is counted only if numbering does not begin at page two, while later pages are always
        /// counted. Clearing isFirstPage here makes only the first call per bill count as first.
        /// </summary>
        private PrintPage NewPage() {

            PrintPage _page = new PrintPage(Rand, ContentSize, Layout);
            _page.IsOptimizedLetterPage = true;
            if (this.isFirstPage) {
                if (Layout.FirstPageDifferent) {
                    _page.IsLetterPage = true;
                }
                if (Layout.PaintSiteNumbers && !Layout.PaintSiteNumbersBeginnPageTwo) {
                    pageCounter.AddPageCount(_page);
                }
            }
            else {
                if (Layout.PaintSiteNumbers) {
                    pageCounter.AddPageCount(_page);
                }
            }
            isFirstPage = false;
            if (Layout.PaintFoldMarks) {
                _page.PaintFaltmarken();
            }
            return _page;
        }

        /// <summary>
        /// Same per-bill reset as CalcContent; Layout and Control must already be set by
        /// PaintBills.
        /// </summary>
        public void PaintSingleBill(Bill _bill) {
            this.isFirstPage = true;
            pageCounter = new PageCounter(Layout.PaintSiteNumbersBeginnPageTwo);
            PaintBill(_bill);
        }
        #endregion

        #region PaintOrder

        /// <summary>
        /// Adds all content of one bill, page by page, through AddElement or page.AddElement. Any
        /// exception is shown to the user and clears every page the control holds.
        /// </summary>
        private void PaintBill(Bill _Bill) {
            
            try {
                PrintPage page = NewPage();

                // The sender and recipient addresses are set on the bill's first page only.
                page.SetAddress(_Bill.Absender, _Bill.Empfaenger);

                //Rechnungsdatum
                page = AddElement(page, new TextBlock() { Text = "Rechnungsdatum: " + _Bill.BillDate.ToShortDateString(), HorizontalAlignment = HorizontalAlignment.Right });

                //Kundennummer
                if (!String.IsNullOrEmpty(_Bill.KundenNr)) {
                    page = AddElement(page, new TextBlock() { Text = "Kundennummer: " + _Bill.KundenNr, HorizontalAlignment = HorizontalAlignment.Right });
                }

                //Rechnungsnummer
                page = AddElement(page, new TextBlock() { Text = "Rechnung: " + _Bill.RechnungsNr, HorizontalAlignment = HorizontalAlignment.Right });

                //Zeitraum
                page = AddElement(page, new TextBlock() { Text = _Bill.Zeitraum, FontWeight = FontWeights.Bold });

                // Each project prints its minute table (if any rows), its product table (if any
                // rows) and then its project sum.
                foreach (var _project in _Bill.Projects) {
                    if (_project.MinuteItems.Count > 0) {
                        // The project head, column header and first row share one panel so they
                        // move to a new page together and a table never starts without a row.
                        StackPanel sp = new StackPanel();
                        //Projektkopf
                        ProjectHead ph = new ProjectHead();
                        ph.Caption = _project.Caption;
                        ph.Description = _project.Description;
                        sp.Children.Add(ph);
                        //Innerhalb des Projektes
                        InnerHead ih = new InnerHead();
                        // Table1Head must have at least five entries, one per column.
                        ih.Bearbeiter = _project.Table1Head[0];
                        ih.Minuten = _project.Table1Head[1];
                        ih.Stundensatz = _project.Table1Head[2];
                        ih.USt = _project.Table1Head[3];
                        ih.Betrag = _project.Table1Head[4];
                        sp.Children.Add(ih);

                        // Rows are added with ZwischensummeUnten set, so each is measured as if it
                        // carried a bottom subtotal. The flag is cleared once the row is placed
                        // and set again only if the next row overflows.
                        Item item = new Item();
                        item.Bearbeiter = _project.MinuteItems[0].Bearbeiter;
                        item.Minuten = _project.MinuteItems[0].SValue;
                        item.Stundensatz = _project.MinuteItems[0].SStundensatz;
                        item.USt = _project.MinuteItems[0].SUSt;
                        item.Betrag = _project.MinuteItems[0].SBetrag;
                        item.ZwischensummeUnten = true;

                        sp.Children.Add(item);

                        page = AddElement(page, sp);
                        // Running total of rows already placed; the current row is added only
                        // after it has been placed.
                        double sum = _project.MinuteItems[0].Betrag;
                        Item pItem = item;
                        item.ZwischensummeUnten = false;
                        foreach (var billingItem in _project.MinuteItems) {
                            // Skips the first row, which is already in the grouped panel.
                            if (billingItem != _project.MinuteItems[0]) {
                                Item i = new Item();
                                i.Bearbeiter = billingItem.Bearbeiter;
                                i.Minuten = billingItem.SValue;
                                i.Stundensatz = billingItem.SStundensatz;
                                i.USt = billingItem.SUSt;
                                i.Betrag = billingItem.SBetrag;
                                i.ZwischensummeUnten = true;

                                // Returns false when the row does not fit on the current page.
                                if (page.AddElement(i)) {
                                    i.ZwischensummeUnten = false;
                                }
                                //neue Seite
                                else {
                                    //letztes Element kommt auch auf die nächste Seite
                                    if (billingItem == _project.MinuteItems[1]) {
                                        item.ZwischensummeUnten = true;
                                        item.ZwischensummeText = ZwischenSummeUnten;
                                        item.Zwischensumme = Money.SetMoney(sum, Waehrung);

                                        AddPage(page);
                                        page = NewPage();

                                        i.ZwischensummeUnten = false;
                                        i.ZwischensummeOben = true;
                                        i.ZwischensummeText = ZwischenSummeOben;
                                        i.Zwischensumme = Money.SetMoney(sum, Waehrung);
                                        page.AddElement(i);
                                    }
                                    else {
                                        // pItem is the last row placed; it gets the bottom
                                        // subtotal before its page is handed to the control.
                                        pItem.Zwischensumme = Money.SetMoney(sum, Waehrung);
                                        pItem.ZwischensummeUnten = true;
                                        pItem.ZwischensummeText = ZwischenSummeUnten;
                                        pItem.ZwischensummeOben = false;

                                        AddPage(page);
                                        page = NewPage();

                                        i.Zwischensumme = Money.SetMoney(sum, Waehrung);
                                        i.ZwischensummeOben = true;
                                        i.ZwischensummeText = ZwischenSummeOben;
                                        i.ZwischensummeUnten = false;
                                        page.AddElement(i);
                                    }
                                }
                                // Added after placement, so a subtotal shown at a break leaves out
                                // the row that moved to the next page.
                                sum += billingItem.Betrag;
                                pItem = i;
                            }
                        }
                        // The table total goes through AddElement and may itself open a new page.
                        page = AddElement(page, new ItemFeet() { Caption = _project.Table1Description, Betrag = Money.SetMoney(sum, Waehrung) });
                    }

                    if (_project.ProductItems.Count > 0) {
                        StackPanel sp = new StackPanel();
                        //Des Projektes kopf wenn kein Minuten Element vorhanden sind
                        if (_project.MinuteItems.Count < 1) {
                            ProjectHead ph = new ProjectHead();
                            ph.Caption = _project.Caption;
                            ph.Description = _project.Description;
                            sp.Children.Add(ph);
                        }

                        //innerhalb des Projektes
                        InnerHead ih2 = new InnerHead();
                        // Table2Head must have at least five entries, like Table1Head.
                        ih2.Bearbeiter = _project.Table2Head[0];
                        ih2.Minuten = _project.Table2Head[1];
                        ih2.Stundensatz = _project.Table2Head[2];
                        ih2.USt = _project.Table2Head[3];
                        ih2.Betrag = _project.Table2Head[4];
                        sp.Children.Add(ih2);


                        Item item = new Item();
                        item.Bearbeiter = _project.ProductItems[0].Bearbeiter;
                        item.Minuten = _project.ProductItems[0].SValue;
                        item.Stundensatz = _project.ProductItems[0].SStundensatz;
                        item.USt = _project.ProductItems[0].SUSt;
                        item.Betrag = _project.ProductItems[0].SBetrag;
                        item.ZwischensummeUnten = true;

                        sp.Children.Add(item);

                        double sum = _project.ProductItems[0].Betrag;

                        page = AddElement(page, sp);

                        item.ZwischensummeUnten = false;
                        // When the panel is the page's only element, for example after AddElement
                        // moved it to a new page, the column header gets a top border.
                        if (page.Elements.Children.Count == 1) {
                            ih2.HasTopBorder = true;
                        }

                        Item pItem = item;
                        foreach (var billingItem in _project.ProductItems) {
                            if (billingItem != _project.ProductItems[0]) {
                                Item i = new Item();
                                i.Bearbeiter = billingItem.Bearbeiter;
                                i.Minuten = billingItem.SValue;
                                i.Stundensatz = billingItem.SStundensatz;
                                i.USt = billingItem.SUSt;
                                i.Betrag = billingItem.SBetrag;
                                i.ZwischensummeUnten = true;
                                // The last product row is also measured with the top subtotal
                                // area. Both flags are cleared once it fits and are set again only
                                // when it overflows.
                                i.ZwischensummeOben = (billingItem == _project.ProductItems[_project.ProductItems.Count - 1]);

                                if (page.AddElement(i)) {
                                    i.ZwischensummeUnten = false;
                                    i.ZwischensummeOben = false;
                                }
                                else {
                                    //letztes Element kommt auch auf die nächste Seite
                                    if (billingItem == _project.ProductItems[1]) {
                                        item.ZwischensummeUnten = true;
                                        item.ZwischensummeText = ZwischenSummeUnten;
                                        item.Zwischensumme = Money.SetMoney(sum, Waehrung);

                                        AddPage(page);
                                        page = NewPage();

                                        i.ZwischensummeUnten = false;
                                        i.ZwischensummeOben = true;
                                        i.ZwischensummeText = ZwischenSummeOben;
                                        i.Zwischensumme = Money.SetMoney(sum, Waehrung);
                                        page.AddElement(i);
                                    }
                                    else {
                                        pItem.Zwischensumme = Money.SetMoney(sum, Waehrung);
                                        pItem.ZwischensummeUnten = true;
                                        pItem.ZwischensummeText = ZwischenSummeUnten;
                                        pItem.ZwischensummeOben = false;

                                        AddPage(page);
                                        page = NewPage();

                                        i.Zwischensumme = Money.SetMoney(sum, Waehrung);
                                        i.ZwischensummeOben = true;
                                        i.ZwischensummeText = ZwischenSummeOben;
                                        i.ZwischensummeUnten = false;

                                        page.AddElement(i);
                                    }
                                }
                                sum += billingItem.Betrag;
                                pItem = i;
                            }
                        }
                        // Total of the product table, using the sum that was run up row by row
                        // above.
                        page = AddElement(page, new ItemFeet() { Caption = _project.Table2Description, Betrag = Money.SetMoney(sum, Waehrung) });
                    }

                    //summe des Projektes
                    page = AddElement(page, new ProjectFeet() { Caption = _project.ProjectSumDescription, Betrag = Money.SetMoney(_project.GetProjectSUM(), Waehrung) });
                }

                // Ende Rechnung
                StackPanel spEnde = new StackPanel();
                // Net, one line per VAT rate and gross sit in one panel, so the totals block is
                // never split across pages.
                spEnde.Children.Add(new BillingValue() { Text = _Bill.NettoBez, Value = _Bill.SummeNettoAsString, Margin = new Thickness(0, 22, 0, 0), Bold = true });
                foreach (var ust in _Bill.USts) {
                    spEnde.Children.Add(new BillingValue() { Text = "Zzgl. " + ust.Percentige + ":", Value = Money.SetMoney(ust.Value, Waehrung) });
                }
                spEnde.Children.Add(new BillingValue() { Text = _Bill.BruttoBez, Value = _Bill.SummeBruttoAsString, UnderLine = true, Bold = true });
                page = AddElement(page, spEnde);
                // The closing text comes last; the page holding it is handed over as the bill's
                // final page.
                page = AddElement(page, new TextBlock() { Text = _Bill.Floskel, TextWrapping = TextWrapping.Wrap });
                this.AddPage(page);
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
                Control.ClearPages();
            }
        }


        private void AddPage(PrintPage _Page) {
            Control.AddPage(_Page);
        }

        /// <summary>
        /// Tries the current page first. If it is full, the page is handed to the control and the
        /// element is tried once on a new page; if it still does not fit, the exception is caught
        /// in PaintBill. Callers must continue with the returned page.
        /// </summary>
        private PrintPage AddElement(PrintPage _Page, System.Windows.UIElement _Element) {
            if (_Page.AddElement(_Element)) {
                return _Page;
            }
            else {
                AddPage(_Page);
                PrintPage newPage = NewPage();
                if (newPage.AddElement(_Element)) {
                    return newPage;
                }
                else throw new Exception("Ein oder mehrere Elemente passen nicht auf die Rechnung, bitte ändern Sie die Papiergröße oder die Randeinstellungen.");
            }
        }

        /// <summary>
        /// Collects the page-number text blocks of one bill so all of them can be rewritten when
        /// the total grows.
        /// </summary>
        private class PageCounter {
            private bool beginAtPage2;
            private List<TextBlock> TBPages = new List<TextBlock>();

            public PageCounter(bool _BeginAtPage2) {
                this.beginAtPage2 = _BeginAtPage2;
            }

            /// <summary>
            /// Every registered block is rewritten on each call. With beginAtPage2 true and pages 2
            /// and 3 registered, counting starts at 1, giving "Seite 2 von 3" and "Seite 3 von 3".
            /// With false and two pages, it gives "Seite 1 von 2" and "Seite 2 von 2".
            /// </summary>
            public void AddPageCount(PrintPage _Page) {
                int counter = (beginAtPage2) ? 1 : 0;
                TBPages.Add(_Page.TBPageCount);
                foreach (TextBlock tb in TBPages) {
                    counter++;
                    tb.Text = "Seite " + counter.ToString() + " von " + ((beginAtPage2) ? (TBPages.Count + 1).ToString() : TBPages.Count.ToString());
                }

            }
        }

        #endregion
    }
}
