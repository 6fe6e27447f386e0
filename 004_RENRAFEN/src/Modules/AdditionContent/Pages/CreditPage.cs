/*
 * Prepares a credit document for a client and hands it to the page's Document control for
 * printing. On load, SetValues finds the client either from a preset BillID, through that bill's
 * Client_ID, or from the inherited ClientRow. It shows the client's caption in its color, fills
 * CBLayout from the print layout manager, sets DPDate to today and, when no bill was preset, lists
 * the client's bills in SSRechnung, whose selection sets BillID. The Next command checks the date,
 * switches the expanders and runs FillDocument, which fills Document from this state. SetValues
 * must run first, since it assigns Settings.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Data;
using System.Data.SqlClient;

using System.Printing;

using System.Xml;

using Microsoft.Win32;


using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Data;
using RENRAFEN.Modules.AdditionContent.Pages.InterneControls;
using RENRAFEN.TR4LControls;

namespace RENRAFEN.Modules.AdditionContent.Pages
{
    public partial class CreditPage : PageBase
    {
        public static RoutedCommand NextCommand = new RoutedCommand();
        public static RoutedCommand BackCommand = new RoutedCommand();

        private List<PrintLayoutRecord> Settings;
        private DataRow clientRow;

        /// <summary>
        /// Starts as the manager's selected layout at construction. SetValues resets it from the
        /// same source, and FillDocument replaces it with the record chosen in CBLayout.
        /// </summary>
        public PrintLayoutRecord Layout = App.MainWindowInstance.PrintLayoutManager.SelectedLayout;

        /// <summary>
        /// -1 means no bill is known; SetValues and the Next check both test for it.
        /// </summary>
        private long billID = -1;

        public CreditPage()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(CreditPage_Loaded);
        }

        private void NextCommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Next is allowed when BRechnung is hidden, which SetValues does only after resolving
            // the client from a preset bill, or when a bill is selected and its ID has reached
            // BillID.
            e.CanExecute = this.BRechnung.Visibility == Visibility.Collapsed || (this.SSRechnung.SelectedItem != null && this.BillID != -1);
        }

        private void BackCommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            
            e.CanExecute = true;
        }

        private void NextCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!this.DPDate.SelectedDate.HasValue)
            {
                MessageBox.Show("Bitte ein Belegdatum auswählen.");
                return;
            }

            // If either expander is closed, the right one is shown and the left one closed; when
            // both are open they stay as they are.
            if (!this.ExpanderLeft.IsExpanded || !this.ExpanderRight.IsExpanded)
            {
                this.ExpanderLeft.IsExpanded = false;
                this.ExpanderRight.IsExpanded = true;
            }

            this.FillDocument();
        }

        private void btnPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            // Prints whatever FillDocument last put into Document; nothing here refills it.
            this.Document.Print(DocumentNumberManager.DocumentType.Credit);
        }

        private void BackCommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.ExpanderRight.IsExpanded = false;
            this.ExpanderLeft.IsExpanded = true;
            
        }

        public long BillID
        {
            get { return this.billID; }
            set
            {
                this.billID = value;
            }
        }

        private void CreditPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching keeps SetValues to the first load, because WPF can raise Loaded again when
            // the page is re-added to the visual tree, which would query again and reset the date.
            this.Loaded -= new RoutedEventHandler(this.CreditPage_Loaded);

            this.SetValues();

            this.SSRechnung.SelectionChangeEvent += new TaldaRio.WPF.UI.SelectionSingleItem.SelectionChangeDelegate(this.SSRechnung_SelectionChangeEvent);
        }

        private void SSRechnung_SelectionChangeEvent(object sender)
        {
            if (this.SSRechnung.SelectedItem != null)
            {
                // The row comes from the bills table loaded in SetValues, and its ID column must
                // unbox as long. A cleared selection leaves BillID at its last value.
                this.BillID = (long)((DataRow)this.SSRechnung.SelectedItem.Data)["ID"];
            }
        }

        private void SetValues()
        {
            if (this.BillID != -1)
            {
                // With a preset bill, the client is looked up through that bill. Finding it hides
                // BRechnung, so Next no longer waits for a bill choice. If no row returns,
                // clientRow stays null and the page shows "Keine Auswahl".
                DataTable billTable = Query.ToDataTable("SELECT * FROM tbl_clients WHERE ID = (SELECT Client_ID FROM tbl_bill WHERE ID = " + this.BillID + ")", null);
                if (billTable.Rows.Count > 0)
                {
                    this.clientRow = billTable.Rows[0];
                    this.BRechnung.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                this.clientRow = this.ClientRow;
            }

            if (this.clientRow != null)
            {
                this.TBAuswahl.Text = "Gewählter Mandant:";
                this.TBAuswahlText.Text = this.clientRow["Caption"].ToString();

                // Color must hold text that ColorConverter accepts, such as "#FF336699" or a color
                // name. The foreground is then chosen to stay readable on that background.
                Color color = (Color)ColorConverter.ConvertFromString(this.clientRow["Color"].ToString());
                this.TBAuswahlText.Background = new SolidColorBrush(color);
                this.TBAuswahlText.Foreground = new SolidColorBrush(TaldaRio.WPF.UI.General.GetReadableForegroundColor(color)); 
            }
            else
            {
                this.TBAuswahl.Text = "Keine Auswahl";
            }

            PrintLayoutDataManager layoutManager = App.MainWindowInstance.PrintLayoutManager;
            this.Settings = layoutManager.PrintLayoutSettings;
            this.Layout = layoutManager.SelectedLayout;
            
            DataTable layoutTable = new DataTable();
            layoutTable.Columns.Add("ID", typeof(int));
            layoutTable.Columns.Add("Caption", typeof(string));

            // Copies each layout's ID and Caption into a table for the combo box. ID is typed int
            // because FillDocument casts CBLayout.SelectedValue to int to find the matching
            // record.
            foreach (PrintLayoutRecord record in this.Settings)
            {
                DataRow newRow = layoutTable.NewRow();
                
                newRow["ID"] = record.ID;
                newRow["Caption"] = record.Caption;
                
                layoutTable.Rows.Add(newRow);
            }

            this.CBLayout.ItemsSource = layoutTable.DefaultView;
            this.CBLayout.SelectedValue = layoutManager.SelectedLayout.ID;

            this.DPDate.SelectedDate = DateTime.Today;

            // The bill list is loaded only when a client is known and no bill was preset.
            if (this.clientRow != null && this.BillID == -1)
            {
                // Field<long> requires the client ID column to be a long.
                DataTable billsTable = Query.ToDataTable("SELECT ID, BillNr FROM tbl_bill WHERE Client_ID = " + this.clientRow.Field<long>("ID").ToString(), null);
                this.SSRechnung.UpdateData(billsTable, "BillNr", "");
            }
        }

        private void FillDocument()
        {
            // If no record matches the combo value, Layout and Document.Layout keep their previous
            // values.
            foreach (PrintLayoutRecord record in this.Settings)
            {
                if ((int)this.CBLayout.SelectedValue == record.ID)
                {
                    this.Layout = record;
                    this.Document.Layout = record;
                    break;
                }
            }

            RENRAFEN.Modules.Settings.Central.CentralSettings csettings = new RENRAFEN.Modules.Settings.Central.CentralSettings();
            string fieldString = csettings["fields"];
            // When the central "fields" entry is empty, SenderAdresse is left untouched.
            if (!string.IsNullOrEmpty(fieldString))
            {
                FieldRecords fields = DALVALIA.Licensing.Xml.SerializeFromString<FieldRecords>(fieldString);

                // A non-empty address is used only when the current layout paints the sender;
                // otherwise the sender is cleared.
                if (!string.IsNullOrEmpty(fields.Adresse))
                    this.Document.SenderAdresse = Layout.PaintSender ? fields.Adresse : string.Empty;
            }

            if (this.clientRow != null)
            {
                // Each column is reduced to a string, with DBNull and empty text both giving
                // string.Empty, so the checks below only need to test for empty.
                string name1 = clientRow["Name1"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["Name1"].ToString()) ? clientRow["Name1"].ToString() : string.Empty;
                string name2 = clientRow["Name2"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["Name2"].ToString()) ? clientRow["Name2"].ToString() : string.Empty;
                string name3 = clientRow["Name3"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["Name3"].ToString()) ? clientRow["Name3"].ToString() : string.Empty;
                string additionalAddressInformation = clientRow["AdditionalAddressInformation"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["AdditionalAddressInformation"].ToString()) ? clientRow["AdditionalAddressInformation"].ToString() : string.Empty;
                string address = clientRow["Adress"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["Adress"].ToString()) ? clientRow["Adress"].ToString() : string.Empty;
                string zip = clientRow["ZIP_Code"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["ZIP_Code"].ToString()) ? clientRow["ZIP_Code"].ToString() : string.Empty;
                string city = clientRow["Location"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["Location"].ToString()) ? clientRow["Location"].ToString() : string.Empty;
                string country = clientRow["Country"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["Country"].ToString()) ? clientRow["Country"].ToString() : string.Empty;
                string fax = clientRow["FaxNumber"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["FaxNumber"].ToString()) ? clientRow["FaxNumber"].ToString() : string.Empty;
                string email = clientRow["EMailAdress"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["EMailAdress"].ToString()) ? clientRow["EMailAdress"].ToString() : string.Empty;

                // Builds the recipient block line by line and skips empty parts. For example,
                // Name1 "A", Adress "Street 1", ZIP_Code "12345" and Location "Town" give
                // "A\r\nStreet 1\r\n12345 Town\r\n", because the zip is followed by a space and
                // the city ends the line.
                string clientAddress = string.Empty;

                if (!string.IsNullOrEmpty(name1))
                    clientAddress += name1 + "\r\n";

                if (!string.IsNullOrEmpty(name2))
                    clientAddress += name2 + "\r\n";

                if (!string.IsNullOrEmpty(name3))
                    clientAddress += name3 + "\r\n";

                if (!string.IsNullOrEmpty(additionalAddressInformation))
                    clientAddress += additionalAddressInformation + "\r\n";

                if (!string.IsNullOrEmpty(address))
                    clientAddress += address + "\r\n";

                if (!string.IsNullOrEmpty(zip))
                    clientAddress += zip + " ";

                if (!string.IsNullOrEmpty(city))
                    clientAddress += city + "\r\n";

                if (!string.IsNullOrEmpty(country))
                    clientAddress += country + "\r\n";

                // Five line breaks separate the postal lines from the fax and e-mail lines, which
                // follow only if present.
                clientAddress += "\r\n\r\n\r\n\r\n\r\n";

                if (!string.IsNullOrEmpty(fax))
                    clientAddress += "Fax:\t" + fax + "\r\n";

                if (!string.IsNullOrEmpty(email))
                    clientAddress += "E-Mail:\t" + email;

                // Drops one trailing line break. That is the break after the fax when there is no
                // e-mail, or the last of the five when neither is present.
                if (clientAddress.EndsWith("\r\n"))
                    clientAddress = clientAddress.Substring(0, clientAddress.Length - 2);

                this.Document.EmpfaengerAdresse = clientAddress;

                this.Document.KundenNr = clientRow["ClientIdentifier"] != DBNull.Value && !string.IsNullOrEmpty(clientRow["ClientIdentifier"].ToString()) ? "Kundennummer: " + clientRow["ClientIdentifier"].ToString() : string.Empty;
            }

            // SelectedDate.Value throws if the user has cleared the date picker, so Next checks
            // it before calling this. It is set to today in SetValues.
            this.Document.Datum = "Belegdatum: " + this.DPDate.SelectedDate.Value.ToShortDateString();
            // GetDocNumber only reads used numbers and writes none, so the number is not reserved
            // here, and running Next again before the document is stored yields the same one. On
            // error it returns an empty string or a warning text, which then lands in BelegNr.
            this.Document.BelegNr = DocumentNumberManager.GetDocNumber(DocumentNumberManager.DocumentType.Credit);

            this.Document.Titel = "Gutschrift";

            // Passes the chosen bill to the positions part of the document.
            this.Document.BillPositions.BillID = this.BillID;
        }
    }
}
