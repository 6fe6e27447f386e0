/*
 * Builds the printable bill for one client out of multi-billing print data. The constructor copies
 * the header values and assembles the receiver address block. It then turns each project's time
 * records, travel distance and travel costs into net line items, each priced with its own VAT.
 * Calc totals these items and groups their VAT, and CalcFloskel then fills the payment text
 * template. The order matters: Waehrung must be set before any item is created, because each
 * BillProjectItem keeps that currency for formatting. CalcFloskel reads SummeBrutto, so it must
 * run after Calc.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Documents;

using RENRAFEN.Modules.Billing;
using static RENRAFEN.Modules.Billing.BillingWrapper;
using RENRAFEN.Modules.Billing.Internal;
using System.ComponentModel;

namespace RENRAFEN.Modules.MultiBilling.Print
{
    public class Bill
    {
        #region fields

        /// <summary>
        /// Eindeutiger Schlüssel einer Rechnung
        /// </summary>
        public long BillID = -1;

        public string RechnungsNr = string.Empty;
        public string Absender = string.Empty;
        public string Empfaenger = string.Empty;
        public string KundenNr = string.Empty;

        /// <summary>
        /// Rechnungsdatum
        /// </summary>
        public DateTime BillDate = DateTime.MinValue;
        /// <summary>
        /// Datum bezüglich des Leistungszeitraumes ab
        /// </summary>
        public DateTime StartTime = DateTime.MinValue;
        /// <summary>
        /// Datum bezüglich des Leistungszeitraumes bis
        /// </summary>
        public DateTime EndTime = DateTime.MinValue;

        /// <summary>
        /// Zeitraum is filled by the constructor, Floskel holds the template after all placeholders
        /// are replaced, and the default currency symbol is overwritten by the print data's
        /// currency.
        /// </summary>
        public string Zeitraum = string.Empty;
        public string Floskel = string.Empty;
        public string Waehrung = "€";

        /// <summary>
        /// BruttoBetrag d. Rechnung
        /// </summary>
        public double SummeBrutto;
        /// <summary>
        /// Nettobetrag d. Rechnung
        /// </summary>
        public double SummeNetto;

        /// <summary>
        /// Skontobetrag
        /// </summary>
        public double CashDiscountValue = 0;
        /// <summary>
        /// Datum bis zu welchem ein Skonto auf die Rechnung gewährt wird
        /// </summary>
        public DateTime DateCashDiscount = DateTime.MinValue;
        /// <summary>
        /// Datum bis zu welchem die Rechnung bezahlt werden sollte
        /// </summary>
        public DateTime Zahlungsziel = DateTime.MinValue;

        /// <summary>
        /// Liste aller zu zahlenden Projekte
        /// </summary>
        public List<BillProject> Projects = new List<BillProject>();

        /// <summary>
        /// Summer Netto mit Währungseinheit als String
        /// </summary>
        public string SummeNettoAsString = "0,00 €";
        /// <summary>
        /// Summer Brutto mit Währungseinheit als String
        /// </summary>
        public string SummeBruttoAsString = "0,00 €";

        /// <summary>
        /// Liste der Umsatzsteuersätze
        /// </summary>
        public List<UStItem> USts = new List<UStItem>();

        /// <summary>
        /// Fixed labels for the net and gross total lines; they are readonly, so only their
        /// initializers set them.
        /// </summary>
        public readonly string NettoBez = "Summe (Netto):";
        public readonly string BruttoBez = "Zahlbetrag (Brutto):";

        /// <summary>
        /// Eindeutiger Schlüssel der verwendeten Floskel
        /// </summary>
        public long FloskelID = -1;
        /// <summary>
        /// Eindeutiger Schlüssel des Kunden
        /// </summary>
        public long ClientID = -1;
        /// <summary>
        /// Eindeutiger Schlüssel der dazugehörigen Währung
        /// </summary>
        public long CurrencyID = -1;

        // Aufgebaut aus Übersichtsgründen zu den zugehörigen Tags
        private string pFirmenname = string.Empty;
        /// <summary>
        /// These values are set in CalcFloskel and returned by GetValue for the matching TagNames
        /// member.
        /// </summary>
        private string pKontoinhaber = string.Empty;
        private string pBIC = string.Empty;
        private string pSteuerNr = string.Empty;
        private string pUStIDNr = string.Empty;
        private string pZahlungsziel = string.Empty;
        private string pSkontoProzent = string.Empty;
        private string pSkontoDatum = string.Empty;
        private string pSkontoBetrag = string.Empty;
        private string pBankName = string.Empty;
        private string pBLZ = string.Empty;
        private string pIBAN = string.Empty;
        private string pKontoNr = string.Empty;

        /// <summary>
        /// Client is kept so CalcFloskel can look up the contract by its ClientID, while Fields
        /// supplies the sender address and the company and bank placeholder values.
        /// </summary>
        private BillingWrapper.PrintClient Client;
        private VATs VATs;
        private Products Products;
        private FieldRecords Fields;

        #endregion

        /// <summary>
        /// _ClientIndex selects one client from _Data.Clients, so each client needs its own Bill.
        /// All computed totals and texts are ready once the constructor returns, because it ends by
        /// calling Calc and CalcFloskel.
        /// </summary>
        public Bill(MultiPrintData _Data, int _ClientIndex, string _BillNumber, FieldRecords _Fields, VATs _VATs, Products _Products)
        {
            Client = _Data.Clients[_ClientIndex];
            ClientID = Client.ClientID;
            VATs = _VATs;
            Products = _Products;
            RechnungsNr = _BillNumber;
            FloskelID = _Data.FloskelID;
            CurrencyID = _Data.CurrencyID;
            Fields = _Fields;

            // The sender block is filled only when the layout paints a sender and field records
            // exist; otherwise it stays empty.
            Absender = _Data.Layout.PaintSender && _Fields != null ? _Fields.Adresse : string.Empty;

            // Non-empty address parts each get their own CRLF-terminated line. ZIP code and
            // location share one line, joined by a space.
            string _Receiver = string.Empty;
            if (!string.IsNullOrEmpty(Client.Name1))
            {
                _Receiver += Client.Name1 + "\r\n";
            }
            if (!string.IsNullOrEmpty(Client.Name2))
            {
                _Receiver += Client.Name2 + "\r\n";
            }
            if (!string.IsNullOrEmpty(Client.Name3))
            {
                _Receiver += Client.Name3 + "\r\n";
            }
            if (!string.IsNullOrEmpty(Client.AdditionalAddressInformation))
            {
                _Receiver += Client.AdditionalAddressInformation + "\r\n";
            }
            if (!string.IsNullOrEmpty(Client.Address))
            {
                _Receiver += Client.Address + "\r\n";
            }
            if (!string.IsNullOrEmpty(Client.ZIP_Code))
            {
                _Receiver += Client.ZIP_Code + " ";
            }
            if (!string.IsNullOrEmpty(Client.Location))
            {
                _Receiver += Client.Location + "\r\n";
            }
            if (!string.IsNullOrEmpty(Client.Country))
            {
                _Receiver += Client.Country + "\r\n";
            }
            // Five blank lines separate the postal address from the fax and e-mail lines that
            // follow it.
            _Receiver += "\r\n\r\n\r\n\r\n\r\n";
            if (!string.IsNullOrEmpty(Client.FaxNumber))
            {
                _Receiver += "Fax:\t" + Client.FaxNumber + "\r\n";
            }
            if (!string.IsNullOrEmpty(Client.EMailAddress))
            {
                _Receiver += "E-Mail:\t" + Client.EMailAddress;
            }
            // Drops the trailing CRLF so the block does not end with an empty line. For example,
            // when the fax is the last part added, its line break is cut off.
            if (_Receiver.EndsWith("\r\n"))
            {
                _Receiver = _Receiver.Substring(0, _Receiver.Length - 2);
            }


            Empfaenger = _Receiver;
            KundenNr = Client.ClientNumber;
            BillDate = _Data.BillDate;
            // A StartTime of DateTime.MinValue means no service period was given. The text then
            // reads "Leistungen bis zum" followed by the bill date instead of the start and end
            // date and time.
            Zeitraum = _Data.StartTime != DateTime.MinValue ? 
                "Leistungszeitraum: " + _Data.StartTime.ToShortDateString() + " " + _Data.StartTime.ToShortTimeString() + " Uhr bis " + _Data.EndTime.ToShortDateString() + " " + _Data.EndTime.ToShortTimeString() + " Uhr" : 
                "Leistungen bis zum " + _Data.BillDate.ToShortDateString();

            StartTime = _Data.StartTime;
            EndTime = _Data.EndTime;

            Waehrung = _Data.Currency;


            #region Projektdaten des Kunden zusammenstellen

            // Each print project becomes one BillProject with two item lists: time items for
            // users, and product items for travel distance and travel costs.
            foreach (BillingWrapper.PrintProject Project1 in Client.Projects)
            {
                BillProject BillProject = new BillProject();
                BillProject.ID = Project1.ProjectID;
                // The reference is appended in parentheses only when it is not empty.
                BillProject.Caption = Project1.Caption + (string.IsNullOrEmpty(Project1.Reference) ? string.Empty : " (" + Project1.Reference + ")");
                BillProject.Description = Project1.Description;
                foreach (BillingWrapper.PrintUser PrintUser in Project1.Users)
                {
                    // Mit Staffelung
                    if (PrintUser.Staffel != null)
                    {
                        // In tiered pricing, each row's cdsQuantityTo is the width of that tier in
                        // hours (converted to minutes here), not a cumulative limit, because the
                        // billed minutes are subtracted after each tier. cdsAmount is in cents and
                        // becomes an hourly rate. Example: 300 minutes with rows 2 h at 5000 and 0
                        // at 4000 gives 120 min at 50.00, leaving 180, then 180 min at 40.00.
                        long minutes = PrintUser.Minutes;
                        foreach (DataRow dr in PrintUser.Staffel)
                        {
                            long quantityTo = (long)dr["cdsQuantityTo"] * 60;
                            double amount = (long)dr["cdsAmount"] / 100.0;
                            // A quantityTo of 0 or one not below the remaining minutes bills all
                            // the remaining minutes at this tier's rate and ends the loop.
                            if (quantityTo < minutes && quantityTo > 0)
                            {
                                AddProjectItemMinutes(PrintUser.Caption, (int)quantityTo, amount, PrintUser.VatID, BillProject);
                                minutes -= quantityTo;
                            }
                            else
                            {
                                AddProjectItemMinutes(PrintUser.Caption, (int)minutes, amount, PrintUser.VatID, BillProject);
                                break;
                            }
                        }
                    }
                    else // Ohne Staffelung
                    {
                        // Without tiers, all minutes are billed at the user's hourly rate.
                        AddProjectItemMinutes(PrintUser.Caption, PrintUser.Minutes, PrintUser.HourlyCosts, PrintUser.VatID, BillProject);
                    }
                }
                if (Project1.TravelDistance > 0)
                {
                    if (Project1.Staffel != null)
                    {
                        // Distance tiers work like the time tiers but in km, and cdsAmount stays
                        // in cents because AddProjectItemProducts divides by 100. There is no
                        // check for a positive quantityTo, so a row with 0 adds a zero-quantity
                        // item and the loop goes on.
                        long distance = Project1.TravelDistance;
                        foreach (DataRow dr in Project1.Staffel)
                        {
                            long quantityTo = (long)dr["cdsQuantityTo"];
                            long amount = (long)dr["cdsAmount"];
                            if (quantityTo < distance)
                            {
                                AddProjectItemProducts("Reisedistanz (Km)", (int)quantityTo, amount, Project1.VatIDReiseDistanz, BillProject, Products.TravelDistance.ID);
                                distance -= quantityTo;
                            }
                            else
                            {
                                AddProjectItemProducts("Reisedistanz (Km)", (int)distance, amount, Project1.VatIDReiseDistanz, BillProject, Products.TravelDistance.ID);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The per-km cost is converted to whole cents by multiplying by 100 and
                        // casting, which truncates any fraction of a cent.
                        AddProjectItemProducts("Reisedistanz (Km)", (int)Project1.TravelDistance, (long)(Project1.TravelDistanceCosts * 100.0), Project1.VatIDReiseDistanz, BillProject, Products.TravelDistance.ID);
                    }

                }
                if (Project1.TravelCosts > 0)
                {
                    // Travel costs are billed as a single unit at the full amount, converted to
                    // cents.
                    AddProjectItemProducts("Reisekosten", 1, (long)(Project1.TravelCosts * 100.0), Project1.VatIDReiseKosten, BillProject, Products.TravelCosts.ID);
                }
                Projects.Add(BillProject);
            }
            #endregion
            
            Calc();
            CalcFloskel(_Data.Floskel);
        }

        #region funcs

        /// <summary>
        /// A time item's net amount is minutes/60 times the hourly rate, rounded to 2 decimals.
        /// Example: 90 minutes at 60.00 gives 90.00. The VAT row's Value column is a fraction, so
        /// 0.19 on 90.00 gives 17.10, also rounded per item.
        /// </summary>
        private void AddProjectItemMinutes(string _Bearbeiter, int _Minuten, double _Stundensatz, long _UStID, BillProject _Project)
        {
            BillProjectItem BillProjectItem = new BillProjectItem(Waehrung);
            BillProjectItem.ProductID = Products.TimeRecord.ID;
            BillProjectItem.Bearbeiter = _Bearbeiter;
            BillProjectItem.Value = _Minuten;
            BillProjectItem.Stundensatz = _Stundensatz;
            BillProjectItem.Betrag = Math.Round((_Minuten / 60.0) * _Stundensatz, 2);
            // UStLine
            DataRow dr = VATs.FindByID(_UStID);
            // Caption is the display text of the rate, used later as the grouping key in Calc,
            // while sortValue holds the numeric rate.
            BillProjectItem.USt.Percentige = (string)dr["Caption"];
            BillProjectItem.USt.sortValue = (double)dr["Value"];
            BillProjectItem.USt.Value = Math.Round(BillProjectItem.USt.sortValue * BillProjectItem.Betrag, 2);
            BillProjectItem.USt.USTID = _UStID;
            _Project.MinuteItems.Add(BillProjectItem);
        }

        /// <summary>
        /// Product items reuse the time-item fields: Bearbeiter holds the product name, Value the
        /// quantity and Stundensatz the unit price. _Preis arrives in cents, so 3 units at 1250
        /// give 37.50 net.
        /// </summary>
        private void AddProjectItemProducts(string _ProductName, int _Menge, long _Preis, long _UStID, BillProject _Project, long _ProductID)
        {
            BillProjectItem BillProjectItem = new BillProjectItem(Waehrung);
            BillProjectItem.ProductID = _ProductID;
            BillProjectItem.Bearbeiter = _ProductName;// bei Produkten : Caption des Produkts
            BillProjectItem.Value = _Menge;// bei Produkten : Menge
            BillProjectItem.Stundensatz = _Preis / 100.0;// bei Produkten : Preis
            BillProjectItem.Betrag = Math.Round(_Menge * (_Preis / 100.0), 2);
            // UStLine
            DataRow dr = VATs.FindByID(_UStID);
            BillProjectItem.USt.Percentige = (string)dr["Caption"];
            BillProjectItem.USt.sortValue = (double)dr["Value"];
            BillProjectItem.USt.Value = Math.Round(BillProjectItem.USt.sortValue * BillProjectItem.Betrag, 2);
            BillProjectItem.USt.USTID = _UStID;
            _Project.ProductItems.Add(BillProjectItem);
        }

        /// <summary>
        /// The net total is the sum of the already rounded item amounts. Every item's VAT row is
        /// collected for grouping.
        /// </summary>
        private void Calc()// Errechnet Summe Netto / USt / Summe Brutto von der gesamten Rechnung
        {
            double sumNetto = 0;
            double sumBrutto = 0;
            List<UStItem> UStItems = new List<UStItem>();
            foreach (BillProject BillProject in Projects)
            {
                foreach (BillProjectItem BillProjectItem in BillProject.MinuteItems)
                {
                    sumNetto += BillProjectItem.Betrag;
                    UStItems.Add(BillProjectItem.USt);
                }
                foreach (BillProjectItem BillProjectItem in BillProject.ProductItems)
                {
                    sumNetto += BillProjectItem.Betrag;
                    UStItems.Add(BillProjectItem.USt);
                }
            }

            // Zusammenfassen der USt aus dem gesamten Projekt
            List<UStItem> temp = new List<UStItem>();
            // VAT rows are grouped by their caption string, not by numeric rate, and sortValue is
            // taken from the first row of each group. Group totals add the per-item rounded VAT
            // amounts. For example, three items of 0.03 at 0.19 give 0.01 each, so 0.03 in total
            // rather than 0.02.
            foreach (UStItem UStItem in UStItems)
            {
                UStItem ustitemX = null;
                foreach (UStItem UStItemX in temp)
                    if (UStItemX.Percentige == UStItem.Percentige)
                    {
                        ustitemX = UStItemX;
                        break;
                    }
                if (ustitemX == null)
                {
                    ustitemX = new UStItem();
                    ustitemX.Percentige = UStItem.Percentige;
                    ustitemX.Value = 0;
                    ustitemX.sortValue = UStItem.sortValue;
                    temp.Add(ustitemX);
                }
                ustitemX.Value += UStItem.Value;
            }
            // Gross equals net plus all grouped VAT amounts.
            sumBrutto = sumNetto;
            foreach (UStItem line in temp)
            {
                sumBrutto += line.Value;
            }

            // The grouped VAT lines are stored in ascending order of rate, and the totals are also
            // formatted with the bill's currency.
            List<UStItem> UStItemsResult = new List<UStItem>(from o in temp orderby o.sortValue select o);
            USts = UStItemsResult;
            SummeBrutto = sumBrutto;
            SummeNetto = sumNetto;

            SummeBruttoAsString = Money.SetMoney(sumBrutto, Waehrung);
            SummeNettoAsString = Money.SetMoney(sumNetto, Waehrung);
        }

        private const string openTag = "<<";
        private const string closeTag = ">>";

        /// <summary>
        /// A placeholder is the enum member's name wrapped in &lt;&lt; and &gt;&gt;, such as
        /// &lt;&lt;IBAN&gt;&gt;. Renaming a member therefore changes the text the template must
        /// contain.
        /// </summary>
        private string Tag(TagNames _TagName)
        {
            return openTag + Enum.GetName(typeof(TagNames), _TagName) + closeTag;
        }

        private enum TagNames
        {
            SteuerNr, UStIDNr, Zahlungsziel,
            SkontoProzent, SkontoDatum, SkontoBetrag,
            BankName, BLZ, IBAN, BIC, KontoInhaber, KontoNr,
            Firma
        }
        private void CalcFloskel(string _Floskel)// Erstellen der Floskel
        {
            // These values stay 0 when no contract is found. The discount date and the payment
            // target then both equal the bill date, the percentage shows 0 and the discount amount
            // equals the full gross.
            double skontoProzent = 0.0;
            int inDaysCashDiscount = 0;
            int inDaysTermOfCredit = 0;
            ContractsRated ContractsRated = new ContractsRated();
            // The contract is looked up at the service start, or at the bill date when no start
            // time was given.
            DataRow dr = ContractsRated.Find(StartTime == DateTime.MinValue ? BillDate : StartTime, Client.ClientID, null, true);
            if (dr != null)
            {
                // cCashDiscountValue is a fraction, so CashDiscountValue stores the rate, not an
                // amount. Both dates count days from the bill date.
                skontoProzent = (double)dr["cCashDiscountValue"];
                CashDiscountValue = skontoProzent;
                inDaysCashDiscount = (int)dr["cCashDiscountInDays"];
                DateCashDiscount = BillDate.AddDays(inDaysCashDiscount);
                inDaysTermOfCredit = (int)dr["cTermOfCreditInDays"];
                Zahlungsziel = BillDate.AddDays(inDaysTermOfCredit);
            }

            pSkontoProzent = (skontoProzent * 100).ToString() + " %";
            pSkontoDatum = BillDate.AddDays(inDaysCashDiscount).ToShortDateString();
            // This is the gross amount after deducting the discount. Example: 119.00 with 0.02
            // gives 116.62.
            pSkontoBetrag = Money.SetMoney(SummeBrutto - (SummeBrutto * skontoProzent), Waehrung);
            pZahlungsziel = BillDate.AddDays(inDaysTermOfCredit).ToShortDateString();
            pFirmenname = Fields.Firma;
            pSteuerNr = Fields.SteuerNr;
            pUStIDNr = Fields.UStIDNr;
            pBankName = Fields.BankName;
            pKontoinhaber = Fields.Kontoinhaber;
            pKontoNr = Fields.KontoNr;
            pBLZ = Fields.BLZ;
            pIBAN = Fields.IBAN;
            pBIC = Fields.BIC;

            // Every member of TagNames is replaced throughout the template. Placeholders that the
            // enum does not name are left in the text as they are.
            foreach (TagNames Tag1 in Enum.GetValues(typeof(TagNames)))
            {
                _Floskel = _Floskel.Replace(Tag(Tag1), GetValue(Tag1));
            }
            Floskel = _Floskel;
        }

        /// <summary>
        /// Every TagNames member has a case, so the default only matters if members are added
        /// without a matching case.
        /// </summary>
        private string GetValue(TagNames _Tag)
        {
            switch (_Tag)
            {
                default:
                    return string.Empty;
                case TagNames.Firma:
                    return pFirmenname;
                case TagNames.KontoInhaber:
                    return pKontoinhaber;
                case TagNames.BIC:
                    return pBIC;
                case TagNames.SteuerNr:
                    return pSteuerNr;
                case TagNames.UStIDNr:
                    return pUStIDNr;
                case TagNames.Zahlungsziel:
                    return pZahlungsziel;
                case TagNames.SkontoProzent:
                    return pSkontoProzent;
                case TagNames.SkontoDatum:
                    return pSkontoDatum;
                case TagNames.SkontoBetrag:
                    return pSkontoBetrag;
                case TagNames.BankName:
                    return pBankName;
                case TagNames.BLZ:
                    return pBLZ;
                case TagNames.IBAN:
                    return pIBAN;
                case TagNames.KontoNr:
                    return pKontoNr;
            }
        }

        #endregion

        #region Structs


        /// <summary>
        /// The table headers and captions are fixed texts, and the value strings keep their "0,00
        /// €" initializers unless something else assigns them.
        /// </summary>
        public class BillProject
        {
            public long ID = -1;
            public string Caption = string.Empty;
            public string Description = string.Empty;

            public readonly string[] Table1Head = { "Bearbeiter", "Minuten", "Stundensatz", "USt.", "Betrag (Netto)" };
            public readonly string Table1Description = "Dienstleistung nach Zeit";
            public string Table1Value = "0,00 €";

            public readonly string[] Table2Head = { "Produkt", "Menge", "Preis", "USt.", "Betrag (Netto)" };
            public readonly string Table2Description = "Produktsumme";
            public string Table2Value = "0,00 €";

            public readonly string ProjectSumDescription = "Projektsumme (Netto)";
            public string ProjectSumValue = "0,00 €";

            public List<BillProjectItem> MinuteItems = new List<BillProjectItem>();
            public List<BillProjectItem> ProductItems = new List<BillProjectItem>();

            /// <summary>
            /// Adds up all time and product items of this project after rounding each amount to 2
            /// decimals. Amounts made by the Add methods are already rounded, so the sum matches
            /// what Calc adds for this project.
            /// </summary>
            public double GetProjectSUM()
            {
                double erg = 0;
                foreach (BillProjectItem BillProjectItem in MinuteItems)
                {
                    erg += Math.Round(BillProjectItem.Betrag, 2);
                }
                foreach (BillProjectItem BillProjectItem in ProductItems)
                {
                    erg += Math.Round(BillProjectItem.Betrag, 2);
                }
                return erg;
            }
        }

        /// <summary>
        /// The currency is fixed at construction and used by the money-formatted properties.
        /// </summary>
        public class BillProjectItem
        {
            string Waehrung;
            public BillProjectItem(string _Waehrung)
            {
                Waehrung = _Waehrung;
            }

            public long ProductID = -1;
            public string Bearbeiter = string.Empty;
            /// <summary>
            /// For product items, Value is the quantity and Stundensatz the unit price.
            /// </summary>
            public int Value;
            public double Stundensatz;
            public double Betrag;
            public UStItem USt = new UStItem();

            public string SValue
            {
                get { return Value.ToString(); }
            }

            public string SStundensatz
            {
                get { return Money.SetMoney(Stundensatz, Waehrung); }
            }

            /// <summary>
            /// The rate fraction is shown as a percentage, so 0.19 is shown as 19 %.
            /// </summary>
            public string SUSt
            {
                get { return (USt.sortValue * 100).ToString() + " %"; }
            }

            public string SBetrag
            {
                get { return Money.SetMoney(Betrag, Waehrung); }
            }
        }

        #endregion
    }
}
