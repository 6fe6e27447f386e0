/*
 * Prepares an offer document. On first load it shows the selected project or client, lists the
 * print layouts in CBLayout and sets the date to today. The Next button opens the right expander
 * and fills Document with the chosen layout, the sender address from central settings, the
 * client's address block, the customer number, the date, a document number and the title. Print
 * preview prints Document as an offer, and ClientRow and ProjectRow come from PageBase, which
 * fills them in its own Loaded handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TaldaRio.WPF.UI;
using RENRAFEN.Modules.AdditionContent.Pages.InterneControls;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Data;
using RENRAFEN.Modules.Settings.Central;
using RENRAFEN.TR4LControls;

namespace RENRAFEN.Modules.AdditionContent.Pages
{
    public partial class OfferPage : PageBase
    {
        #region private fields

        /// <summary>
        /// All print layouts from the layout manager; set in SetValues and searched in FillDocument
        /// for the ID chosen in CBLayout.
        /// </summary>
        private List<PrintLayoutRecord> Settings;

        #endregion

        #region public fields

        /// <summary>
        /// Read from the layout manager when the page is constructed, then replaced in SetValues
        /// and again in FillDocument.
        /// </summary>
        public PrintLayoutRecord Layout = App.MainWindowInstance.PrintLayoutManager.SelectedLayout;

        #endregion

        #region constructor

        /// <summary>
        /// Initialisiert eine neue <see cref="OfferPage"/> (Konstruktor).
        /// </summary>
        public OfferPage()
        {
            InitializeComponent();
            Loaded += OfferPage_Loaded;
        }

        #endregion

        #region events

        /// <summary>
        /// Behandelt Ereignisse des Typs Loaded für die OfferPage.
        /// </summary>
        /// <param name="sender">Der Auslöser des Ereignisses. </param>
        /// <param name="e">Einen Objekt dass auf zusätzliche Informationen des aufgetretenen Ereignisses zugreifen kann. </param>
        private void OfferPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed at once, so SetValues runs only on the first load and not each time the
            // page is shown again.
            Loaded -= OfferPage_Loaded;
            // PageBase subscribes its Loaded handler in its constructor, which runs first, so
            // initRows has already set ClientRow and ProjectRow when SetValues reads them.
            SetValues();
        }

        #region ui events

        /// <summary>
        /// Behandelt Ereignisse des Typs Click für den btnNext.
        /// </summary>
        /// <param name="sender">Der Auslöser des Ereignisses. </param>
        /// <param name="e">Einen Objekt dass auf zusätzliche Informationen des aufgetretenen Ereignisses zugreifen kann. </param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // If either expander is collapsed, the view switches to the right one; if both are
            // open, they stay open.
            if (!ExpanderLeft.IsExpanded || !ExpanderRight.IsExpanded)
            {
                ExpanderLeft.IsExpanded = false;
                ExpanderRight.IsExpanded = true;
            }
            // The document is refilled on every click, so layout or date changes made on the left
            // are picked up.
            FillDocument();
        }

        #endregion

        #endregion

        /// <summary>
        /// Setzt die Startwerte für die gesamten Controls.
        /// </summary>
        private void SetValues()
        {
            // A project takes precedence over a client for the caption; its reference is appended
            // only if it is not NULL, empty or whitespace.
            if (ProjectRow != null)
            {
                TBAuswahl.Text = "Gewähltes Projekt:";
                TBAuswahlText.Text =
                    ProjectRow["Caption"].ToString()
                    + (ProjectRow["Reference"] != DBNull.Value && !String.IsNullOrEmpty(ProjectRow["Reference"].ToString()) && !String.IsNullOrWhiteSpace(ProjectRow["Reference"].ToString())
                           ? " (" + ProjectRow["Reference"].ToString() + ")"
                           : String.Empty);
            }
            else if (ClientRow != null)
            {
                TBAuswahl.Text = "Gewählter Mandant:";
                TBAuswahlText.Text = ClientRow["Caption"].ToString();
            }
            else
            {
                TBAuswahl.Text = "Keine Auswahl";
            }

            // The client's colour applies even when a project caption is shown; the Color column
            // must hold text that ColorConverter can parse, and the foreground is chosen to stay
            // readable on that colour.
            if (ClientRow != null)
            {
                var color =
                    (Color)ColorConverter.ConvertFromString(ClientRow["Color"].ToString());
                TBAuswahlText.Background = new SolidColorBrush(color);
                TBAuswahlText.Foreground = new SolidColorBrush(General.GetReadableForegroundColor(color));
            }

            var recordManager = App.MainWindowInstance.PrintLayoutManager;
            Settings = recordManager.PrintLayoutSettings;
            Layout = recordManager.SelectedLayout;

            // The layouts are copied into a DataTable with an Int32 ID column, so CBLayout can
            // bind to its DefaultView and preselect the manager's selected layout by its ID.
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(Int32));
            dt.Columns.Add("Caption", typeof(String));
            foreach (var item in Settings)
            {
                var row = dt.NewRow();
                row["ID"] = item.ID;
                row["Caption"] = item.Caption;
                dt.Rows.Add(row);
            }

            CBLayout.ItemsSource = dt.DefaultView;
            CBLayout.SelectedValue = recordManager.SelectedLayout.ID;
            // Today is the default document date that FillDocument reads.
            DPDate.SelectedDate = DateTime.Today;
        }

        private void btnPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            // Prints whatever Document currently holds; Document is filled only by FillDocument,
            // which runs from btnNext_Click.
            Document.Print(DocumentNumberManager.DocumentType.Offer);
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            ExpanderRight.IsExpanded = false;
            ExpanderLeft.IsExpanded = true;
        }

        /// <summary>
        /// Befüllt das Document mit Werten aus den Einstllungen.
        /// </summary>
        private void FillDocument()
        {
            // The boxed SelectedValue is unboxed as Int32, which matches the ID column type; if no
            // layout matches, Layout and Document.Layout keep their previous values.
            foreach (var item in Settings)
            {
                if ((Int32)CBLayout.SelectedValue == item.ID)
                {
                    Layout = item;
                    Document.Layout = item;
                    break;
                }
            }

            #region ADRESSE

            // The sender address comes from the "fields" central setting, an XML FieldRecords
            // string. If that setting or its Adresse is empty, SenderAdresse is left unchanged; if
            // the layout has PaintSender off, it is set to empty.
            var settings = new CentralSettings();
            var data = settings["fields"];
            if (!String.IsNullOrEmpty(data))
            {
                var fields = DALVALIA.Licensing.Xml.SerializeFromString<FieldRecords>(data);
                if (!String.IsNullOrEmpty(fields.Adresse))
                {
                    Document.SenderAdresse = Layout.PaintSender ? fields.Adresse : String.Empty;
                }
            }

            #endregion

            #region EMPFÄNGER

            if (ClientRow != null)
            {
                // Each column becomes an empty string when it is NULL or empty, so the checks
                // below can skip it.
                var name1 = ClientRow["Name1"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["Name1"].ToString()) ? ClientRow["Name1"].ToString() : String.Empty;
                var name2 = ClientRow["Name2"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["Name2"].ToString()) ? ClientRow["Name2"].ToString() : String.Empty;
                var name3 = ClientRow["Name3"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["Name3"].ToString()) ? ClientRow["Name3"].ToString() : String.Empty;
                var adzus = ClientRow["AdditionalAddressInformation"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["AdditionalAddressInformation"].ToString()) ? ClientRow["AdditionalAddressInformation"].ToString() : String.Empty;
                var adres = ClientRow["Adress"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["Adress"].ToString()) ? ClientRow["Adress"].ToString() : String.Empty;
                var zip = ClientRow["ZIP_Code"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["ZIP_Code"].ToString()) ? ClientRow["ZIP_Code"].ToString() : String.Empty;
                var loc = ClientRow["Location"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["Location"].ToString()) ? ClientRow["Location"].ToString() : String.Empty;
                var cot = ClientRow["Country"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["Country"].ToString()) ? ClientRow["Country"].ToString() : String.Empty;
                var fax = ClientRow["FaxNumber"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["FaxNumber"].ToString()) ? ClientRow["FaxNumber"].ToString() : String.Empty;
                var mal = ClientRow["EMailAdress"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["EMailAdress"].ToString()) ? ClientRow["EMailAdress"].ToString() : String.Empty;
                var adr = String.Empty;
                // Non-empty parts become separate lines, while ZIP and location share one line
                // separated by a space, e.g. "12345 Town".
                if (!String.IsNullOrEmpty(name1)) adr += name1 + "\r\n";
                if (!String.IsNullOrEmpty(name2)) adr += name2 + "\r\n";
                if (!String.IsNullOrEmpty(name3)) adr += name3 + "\r\n";
                if (!String.IsNullOrEmpty(adzus)) adr += adzus + "\r\n";
                if (!String.IsNullOrEmpty(adres)) adr += adres + "\r\n";
                if (!String.IsNullOrEmpty(zip)) adr += zip + " ";
                if (!String.IsNullOrEmpty(loc)) adr += loc + "\r\n";
                if (!String.IsNullOrEmpty(cot)) adr += cot + "\r\n";
                // Five line breaks always separate the postal block from the fax and e-mail lines.
                adr += "\r\n\r\n\r\n\r\n\r\n";
                if (!String.IsNullOrEmpty(fax)) adr += "Fax:\t" + fax + "\r\n";
                if (!String.IsNullOrEmpty(mal)) adr += "E-Mail:\t" + mal;
                // Only one trailing line break is dropped: with no fax and no e-mail, for example,
                // the text still ends in four of the five spacing breaks.
                if (adr.EndsWith("\r\n")) adr = adr.Substring(0, adr.Length - 2);
                Document.EmpfaengerAdresse = adr;
            }

            #endregion

            // The customer number line is empty unless a client with a non-empty identifier is
            // selected.
            Document.KundenNr =
                ClientRow != null && ClientRow["ClientIdentifier"] != DBNull.Value && !String.IsNullOrEmpty(ClientRow["ClientIdentifier"].ToString())
                    ? "Kundennummer: " + ClientRow["ClientIdentifier"].ToString()
                    : String.Empty;
            // SelectedDate is set to today in SetValues; clearing the picker makes it null, and
            // today's date is used then.
            Document.Datum = "Belegdatum: " + (DPDate.SelectedDate ?? DateTime.Today).ToShortDateString();
            // A number for the offer type is requested from DocumentNumberManager on every fill.
            Document.BelegNr = DocumentNumberManager.GetDocNumber(DocumentNumberManager.DocumentType.Offer);
            Document.Titel = "Angebot";
        }


    }
}
