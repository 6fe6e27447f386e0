/*
 * Runs a two-step billing dialog that gathers unbilled time records for the chosen client or
 * project and fills an invoice document from them. On load it lists the print layouts and presets
 * the dates, users and statuses. The Next button moves the tab control forward and calls
 * calculateData. That method picks the layout, collects each relevant project's records through
 * filterRow, and checks that projects and users share the active currency. It then writes the
 * recipient address, dates, payment terms, sender fields and a bill number into TheDocument. The
 * preview button opens one PrintWindow per page, or focuses the one already open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Printing;
using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using System.Data.SqlClient;
using RENRAFEN.Modules.Billing.Print;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Billing.Internal;
using DALVALIA.Licensing;

namespace RENRAFEN.Modules.AdditionContent.Pages
{
    /// <summary>
    /// Interaction logic for SingleBillingDialog.xaml
    /// </summary>
    public partial class BillPage : PageBase
    {
        /// <summary>
        /// Holds every print layout. It is filled on load and searched in calculateData for the ID
        /// selected in CBLayout.
        /// </summary>
        private List<TR4LControls.PrintLayoutRecord> Settings;
        /// <summary>
        /// This initial value matters because initDialog runs before the Loaded handler reads the
        /// selected layout again, so TheDocument first receives this layout.
        /// </summary>
        public TR4LControls.PrintLayoutRecord Layout = App.MainWindowInstance.PrintLayoutManager.SelectedLayout;
        /// <summary>
        /// Typed dataset whose user and status tables feed the two selection lists.
        /// </summary>
        private tr4lData Data = new tr4lData();
        /// <summary>
        /// ClearBeforeFill makes each Fill replace the table's rows instead of adding to them.
        /// </summary>
        private tr4lDataTableAdapters.tbl_statusTableAdapter StatusAdapter = new tr4lDataTableAdapters.tbl_statusTableAdapter { ClearBeforeFill = true };
        private tr4lDataTableAdapters.tbl_userTableAdapter UserAdapter = new tr4lDataTableAdapters.tbl_userTableAdapter { ClearBeforeFill = true };
        private tr4lDataTableAdapters.tbl_clientsTableAdapter ClientAdapter = new tr4lDataTableAdapters.tbl_clientsTableAdapter { ClearBeforeFill = true };
        private tr4lDataTableAdapters.tbl_projectsTableAdapter ProjectAdapter = new tr4lDataTableAdapters.tbl_projectsTableAdapter { ClearBeforeFill = true };
        private tr4lDataTableAdapters.tbl_timerecordsTableAdapter RecordAdapter = new tr4lDataTableAdapters.tbl_timerecordsTableAdapter { ClearBeforeFill = true };
        /// <summary>
        /// loadTags reads the "fields" entry of these central settings.
        /// </summary>
        private RENRAFEN.Modules.Settings.Central.CentralSettings cs = new RENRAFEN.Modules.Settings.Central.CentralSettings();

        public BillPage()
        {
            InitializeComponent();

            // Collapses every tab header, so the steps can only be changed with the Previous and
            // Next buttons.
            Style AusblendenStyle = new Style();
            AusblendenStyle.Setters.Add(new Setter(Button.VisibilityProperty, Visibility.Collapsed));
            TC.ItemContainerStyle = AusblendenStyle;

            Loaded += new RoutedEventHandler(SingleBillingDialog_Loaded);
        }

        private void SingleBillingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first makes the setup run once, even if the page raises Loaded again.
            Loaded -= new RoutedEventHandler(SingleBillingDialog_Loaded);
            initDialog();

            TR4LControls.PrintLayoutDataManager pldm = App.MainWindowInstance.PrintLayoutManager;
            Settings = pldm.PrintLayoutSettings;
            Layout = pldm.SelectedLayout;
            // Builds an ID/Caption table from the layouts so CBLayout can bind to it. The entry
            // whose value equals the manager's selected layout ID is then preselected.
            DataTable dt = new DataTable();
            dt.Columns.Add("ID", typeof(int));
            dt.Columns.Add("Caption", typeof(string));
            foreach (TR4LControls.PrintLayoutRecord r in Settings)
            {
                DataRow row = dt.NewRow();
                row["ID"] = r.ID;
                row["Caption"] = r.Caption;
                dt.Rows.Add(row);
            }

            CBLayout.ItemsSource = dt.DefaultView;
            CBLayout.SelectedValue = pldm.SelectedLayout.ID;

        }

        private void initDialog()
        {
            TheDocument.Layout = Layout;

            // A chosen project takes precedence over the client for the header. The values of head
            // and reference are later passed to PrintWindow.
            if (ProjectRow != null)
            {
                TBAuswahl.Text = "Gewähltes Projekt:";
                // The reference is added in parentheses only when it is not null, empty or
                // whitespace. For example, Caption "Website" with Reference "W-12" shows "Website
                // (W-12)".
                TBAuswahlText.Text = ProjectRow["Caption"].ToString() + (ProjectRow["Reference"] != DBNull.Value && !string.IsNullOrEmpty(ProjectRow["Reference"].ToString()) && !string.IsNullOrWhiteSpace(ProjectRow["Reference"].ToString()) ? " (" + ProjectRow["Reference"].ToString() + ")" : string.Empty);
                head = ProjectRow["Caption"].ToString();
                reference = ProjectRow["Reference"] != DBNull.Value && !string.IsNullOrEmpty(ProjectRow["Reference"].ToString()) && !string.IsNullOrWhiteSpace(ProjectRow["Reference"].ToString()) ? ProjectRow["Reference"].ToString() : string.Empty;
            }
            else if (ClientRow != null)
            {
                TBAuswahl.Text = "Gewählter Mandant:";
                TBAuswahlText.Text = ClientRow["Caption"].ToString();
                head = ClientRow["Caption"].ToString();
                reference = string.Empty;
            }
            else
            {
                TBAuswahl.Text = "Keine Auswahl";
            }

            if (ClientRow != null)
            {
                // The client's Color value must be a string that ColorConverter can parse. The
                // foreground is then picked to stay readable on that background.
                Color c = (Color)ColorConverter.ConvertFromString(ClientRow["Color"].ToString());
                TBAuswahlText.Background = new SolidColorBrush(c);
                TBAuswahlText.Foreground = new SolidColorBrush(TaldaRio.WPF.UI.General.GetReadableForegroundColor(c));
            }

            // The default period runs from today 00:00 to 23:59:59. With DateChecker ticked, the
            // bill instead covers every record up to the bill date.
            Startzeit.SelectedDate = DateTime.Today;
            Endzeit.SelectedDate = DateTime.Today.Add(new TimeSpan(23, 59, 59));
            BillDate.SelectedDate = DateTime.Today;
            DateChecker.IsChecked = true;

            // Fills the user and status tables and ticks every entry, so no record is filtered out
            // by default.
            UserAdapter.Fill(Data.tbl_user);
            StatusAdapter.Fill(Data.tbl_status);
            AnwenderListe.BindData(Data.tbl_user, "Caption", null);
            StatusListe.BindData(Data.tbl_status, "Caption", null);
            StatusListe.IsAllChecked = true;
            AnwenderListe.IsAllChecked = true;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // A bill date is required because calculateData reads BillDate.SelectedDate.Value
            // unconditionally.
            if (!BillDate.SelectedDate.HasValue)
            {
                MessageBox.Show("Bitte ein Rechnungsdatum auswählen.");
                return;
            }

            // The tab advances first, and then the document for the next step is computed.
            TC.SelectedIndex++;
            calculateData();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            TC.SelectedIndex--;
        }

        /// <summary>
        /// Set by initDialog and handed to PrintWindow as header text.
        /// </summary>
        string head = string.Empty;
        string reference = string.Empty;

        /// <summary>
        /// Rebuilds the invoice each time Next is pressed. The steps run in order: layout, records,
        /// currency check, times, address, dates, terms, sender fields, then number. A failed
        /// currency check clears the document and stops before any later step.
        /// </summary>
        private void calculateData()
        {
            // If no layout ID matches the selection, Layout keeps its previous value.
            foreach (TR4LControls.PrintLayoutRecord r in Settings)
            {
                if ((int)CBLayout.SelectedValue == r.ID)
                {
                    Layout = r;
                    TheDocument.Layout = r;
                    break;
                }
            }

            //Create Billing
            TheDocument.RecordIDs.Clear();
            // With DateChecker ticked, the start time is the bill date; otherwise it is the chosen
            // start date.
            TheDocument.ProductCreator.ProductControl.StartTime = DateChecker.IsChecked == true ? BillDate.SelectedDate.Value : Startzeit.SelectedDate.Value;
            TheDocument.ProductCreator.ProductControl.ClientID = (long)ClientRow["ID"];
            Billing.BillingWrapper.PrintClient pClient = null;

            // The wrapper is built from freshly loaded full tables of clients, projects and users.
            // It groups the added records for printing.
            BillingWrapper b = new BillingWrapper
            (
                new tr4lDataTableAdapters.tbl_clientsTableAdapter().GetData(),
                new tr4lDataTableAdapters.tbl_projectsTableAdapter().GetData(),
                new tr4lDataTableAdapters.tbl_userTableAdapter().GetData()
            );

            List<long> ProjectIDs = new List<long>();

            // The projects are either the single chosen project or every project of the client.
            if (ProjectRow != null)
                ProjectIDs.Add((long)ProjectRow["ID"]);
            else
            {
                string sql = "SELECT ID FROM tbl_projects WHERE Client_ID = " + (long)ClientRow["ID"] + ";";
                DataTable projects = getDataTable(sql, Properties.Settings.Default.tr4lConnectionString);
                foreach (DataRow drP in projects.Rows)
                {
                    ProjectIDs.Add((long)drP["ID"]);
                }
            }

            // Records returned for each project are checked again for a non-null EndTime and
            // passed through filterRow. Each kept record is added to the wrapper, and its ID goes
            // into TheDocument.RecordIDs.
            foreach (long ProjectID in ProjectIDs)
            {
                foreach (tr4lData.tbl_timerecordsRow r in RecordAdapter.GetDataByProjectAndEndTimeNotNullAndNotFactured(ProjectID))
                {
                    if (r["EndTime"] != DBNull.Value && filterRow(r))
                    {
                        b.AddRecord(r);
                        TheDocument.RecordIDs.Add(r.ID);
                    }
                }
            }


            // Only the first print client is used. With no matching records, pClient stays null,
            // and the later steps skip time calculation.
            if (b.GetPrintData().Count > 0)
            {
                pClient = b.GetPrintData()[0];
            }

            string currency = string.Empty;
            // If the currency check fails, the document is cleared and nothing else is filled in.
            if (!IsCurrencyValid(pClient, out currency))
            {
                TheDocument.ClearData();
                return;
            }
            TheDocument.Waehrung = currency;


            // Times are cleared before calcRecords recalculates them, and products are cleared
            // afterwards.
            TheDocument.ProductCreator.ClearTime();

            calcRecords(pClient);

            TheDocument.ProductCreator.ClearProducts();



            // Builds the recipient block from the client fields that are present. Name lines,
            // additional info, street and country each end with CRLF, while ZIP and location share
            // one line separated by a space. Five blank lines follow, then the optional fax and
            // e-mail lines.
            if (ClientRow != null)
            {
                TheDocument.Client_ID = (long)ClientRow["ID"];
                string Name1 = ClientRow["Name1"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["Name1"].ToString()) ? ClientRow["Name1"].ToString() : string.Empty;
                string Name2 = ClientRow["Name2"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["Name2"].ToString()) ? ClientRow["Name2"].ToString() : string.Empty;
                string Name3 = ClientRow["Name3"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["Name3"].ToString()) ? ClientRow["Name3"].ToString() : string.Empty;
                string AdressInfo = ClientRow["AdditionalAddressInformation"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["AdditionalAddressInformation"].ToString()) ? ClientRow["AdditionalAddressInformation"].ToString() : string.Empty;
                string Adresse = ClientRow["Adress"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["Adress"].ToString()) ? ClientRow["Adress"].ToString() : string.Empty;
                string PLZ = ClientRow["ZIP_Code"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["ZIP_Code"].ToString()) ? ClientRow["ZIP_Code"].ToString() : string.Empty;
                string Ort = ClientRow["Location"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["Location"].ToString()) ? ClientRow["Location"].ToString() : string.Empty;
                string Country = ClientRow["Country"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["Country"].ToString()) ? ClientRow["Country"].ToString() : string.Empty;
                string Fax = ClientRow["FaxNumber"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["FaxNumber"].ToString()) ? ClientRow["FaxNumber"].ToString() : string.Empty;
                string Mail = ClientRow["EMailAdress"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["EMailAdress"].ToString()) ? ClientRow["EMailAdress"].ToString() : string.Empty;

                string TBAddress = string.Empty;
                if (!string.IsNullOrEmpty(Name1))
                {
                    TBAddress += Name1 + "\r\n";
                }
                if (!string.IsNullOrEmpty(Name2))
                {
                    TBAddress += Name2 + "\r\n";
                }
                if (!string.IsNullOrEmpty(Name3))
                {
                    TBAddress += Name3 + "\r\n";
                }
                if (!string.IsNullOrEmpty(AdressInfo))
                {
                    TBAddress += AdressInfo + "\r\n";
                }
                if (!string.IsNullOrEmpty(Adresse))
                {
                    TBAddress += Adresse + "\r\n";
                }
                if (!string.IsNullOrEmpty(PLZ))
                {
                    TBAddress += PLZ + " ";
                }
                if (!string.IsNullOrEmpty(Ort))
                {
                    TBAddress += Ort + "\r\n";
                }
                if (!string.IsNullOrEmpty(Country))
                {
                    TBAddress += Country + "\r\n";
                }
                TBAddress += "\r\n\r\n\r\n\r\n\r\n";
                if (!string.IsNullOrEmpty(Fax))
                {
                    TBAddress += "Fax:\t" + Fax + "\r\n";
                }
                if (!string.IsNullOrEmpty(Mail))
                {
                    TBAddress += "E-Mail:\t" + Mail;
                }
                // Only one trailing CRLF is removed. Without fax and e-mail, the text still ends
                // in blank lines, one fewer than were added.
                if (TBAddress.EndsWith("\r\n"))
                {
                    TBAddress = TBAddress.Substring(0, TBAddress.Length - 2);
                }

                TheDocument.EmpfaengerAdresse = TBAddress;
            }


            // The customer-number line is set only when ClientIdentifier has text.
            TheDocument.KundenNr = ClientRow["ClientIdentifier"] != DBNull.Value && !string.IsNullOrEmpty(ClientRow["ClientIdentifier"].ToString()) ? "Kundennummer: " + ClientRow["ClientIdentifier"].ToString() : string.Empty;
            TheDocument.Datum = "Rechnungsdatum: " + BillDate.SelectedDate.Value.ToShortDateString();
            // Shows either "services up to" the bill date, or the full start and end range with
            // dates and times.
            TheDocument.Zeitraum = DateChecker.IsChecked == true ? "Leistungen bis zum " + BillDate.SelectedDate.Value.ToShortDateString() : "Leistungszeitraum: " + Startzeit.SelectedDate.Value.ToShortDateString() + " " + Startzeit.SelectedDate.Value.ToShortTimeString() + " Uhr bis " + Endzeit.SelectedDate.Value.ToShortDateString() + " " + Endzeit.SelectedDate.Value.ToShortTimeString() + " Uhr";
            TheDocument.BillDate = BillDate.SelectedDate.Value;

            if (ClientRow["ID"] != null)
            {
                DataRow result = null;

                if (ProjectRow != null)
                {
                    // Looks up the contract for the effective date (bill date or start date), the
                    // client and the optional project. A found row supplies the cash-discount
                    // percent, the discount days and the payment-term days. Without a found row,
                    // those values are left as they were.
                    result = new ContractsRated().Find(DateChecker.IsChecked.Value ? BillDate.SelectedDate.Value : Startzeit.SelectedDate.Value, (long)ClientRow["ID"], (long)ProjectRow["ID"], true);
                }
                else
                {
                    result = new ContractsRated().Find(DateChecker.IsChecked.Value ? BillDate.SelectedDate.Value : Startzeit.SelectedDate.Value, (long)ClientRow["ID"], null, true);
                }

                if (result != null)
                {
                    TheDocument.SSkontoProzent = (double) result["cCashDiscountValue"];
                    TheDocument.SSkontoTage = (int) result["cCashDiscountInDays"];
                    TheDocument.SZahlTage = (int) result["cTermOfCreditInDays"];
                }
            }

            loadTags();

            // The bill number is assigned as the last step of the calculation.
            TheDocument.RechnungsNr = DocumentNumberManager.GetDocNumber(DocumentNumberManager.DocumentType.Bill);

        }

        /// <summary>
        /// Copies sender and bank details from the XML in the "fields" setting. If the setting is
        /// empty, these document fields are left as they were. The sender address is used only when
        /// the layout paints a sender.
        /// </summary>
        private void loadTags()
        {
            string xml = cs["fields"];
            if (string.IsNullOrEmpty(xml))
                return;
            FieldRecords fr = Xml.SerializeFromString<FieldRecords>(xml);

            TheDocument.SenderAdresse = Layout.PaintSender ? fr.Adresse : string.Empty;
            TheDocument.Firmenname = fr.Firma;
            TheDocument.SteuerNummer = fr.SteuerNr;
            TheDocument.UStIDNummer = fr.UStIDNr;
            TheDocument.BankName = fr.BankName;
            TheDocument.Kontoinhaber = fr.Kontoinhaber;
            TheDocument.KontoNummer = fr.KontoNr;
            TheDocument.BLZ = fr.BLZ;
            TheDocument.IBAN = fr.IBAN;
            TheDocument.BIC = fr.BIC;
        }

        /// <summary>
        /// Reads the first active currency, removes spaces from its symbol and stores its ID on the
        /// document. Each project of the client, and each user within it, must carry that currency
        /// ID. For example, with active ID 1, a project with ID 1 that holds a user with ID 2 shows
        /// a message and returns false. With no client, the method returns true once an active
        /// currency is found.
        /// </summary>
        private bool IsCurrencyValid(Billing.BillingWrapper.PrintClient _Client, out string currency)
        {
            currency = string.Empty;
            // IsActive is compared with the string 'true'.
            string sql = "SELECT * FROM tbl_currency WHERE IsActive = 'true';";
            DataTable result = getDataTable(sql, Properties.Settings.Default.tr4lConnectionString);
            if (result.Rows.Count < 1)
            {
                MessageBox.Show("Es wurde noch keine Währung festgelegt.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            // If several currencies are active, only the first returned row is used.
            currency = result.Rows[0]["Symbol"].ToString().Replace(" ", string.Empty);

            long ID = (long)result.Rows[0]["ID"];
            TheDocument.Currency_ID = ID;
            if (_Client == null)
                return true;
            bool work = true;

            foreach (Billing.BillingWrapper.PrintProject pP in _Client.Projects)
            {
                // The work flag lets a mismatch found in the inner user loop also end the outer
                // project loop.
                if (!work) break;

                if (pP.CurrencyID != ID)
                {
                    work = false;
                    break;
                }

                foreach (Billing.BillingWrapper.PrintUser pU in pP.Users)
                {
                    if (!work) break;

                    if (pU.CurrencyID != ID)
                    {
                        work = false;
                        break;
                    }
                }
            }

            if (!work)
            {
                MessageBox.Show("Nicht alle Staffeln enthalten die gleiche Währung, bitte ändern Sie diese vorher.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes the grouped projects to the time control. If no client was built, nothing is
        /// calculated.
        /// </summary>
        private void calcRecords(Billing.BillingWrapper.PrintClient _Client)
        {
            if (_Client == null)
                return;

            TheDocument.ProductCreator.TimeControl.CalculateProjects(_Client);
        }

        /// <summary>
        /// Decides whether a record is billed, applying three filters in turn. The date range
        /// applies only when DateChecker is unticked: the record must start no earlier than
        /// Startzeit and end no later than Endzeit. The status and user filters apply only when not
        /// all entries are selected.
        /// </summary>
        private bool filterRow(tr4lData.tbl_timerecordsRow _Row)
        {
            if (DateChecker.IsChecked != true)
            {
                if (_Row.StartTime < Startzeit.SelectedDate)
                    return false;
                if (_Row.EndTime > Endzeit.SelectedDate)
                    return false;
            }

            if (StatusListe.IsAllSelected != true)
            {
                bool bStatus = false;
                foreach (TaldaRio.WPF.UI.SelectionItem item in StatusListe.SelectedItems)
                {
                    // A selection item without data stands for "no status" and matches records
                    // whose Status_ID is DBNull.
                    if (item.Data == null)
                    {
                        if (_Row["Status_ID"] == DBNull.Value)
                        {
                            bStatus = true;
                            break;
                        }
                    }
                    else
                    {
                        if (_Row["Status_ID"] != DBNull.Value)
                        {
                            if (_Row.Status_ID == (item.Data as tr4lData.tbl_statusRow).ID)
                            {
                                bStatus = true;
                                break;
                            }
                        }
                    }
                }
                if (!bStatus)
                    return false;
            }

            if (AnwenderListe.IsAllSelected != true)
            {
                bool bUser = false;
                foreach (TaldaRio.WPF.UI.SelectionItem item in AnwenderListe.SelectedItems)
                {
                    // A record passes when its User_ID equals the ID of any selected user row.
                    if (_Row.User_ID == (item.Data as tr4lData.tbl_userRow).ID)
                    {
                        bUser = true;
                        break;
                    }
                }
                if (!bUser)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Runs one query and loads every returned row into a new DataTable. CloseConnection ties
        /// the connection to the reader, and the using block disposes it as well.
        /// </summary>
        private static DataTable getDataTable(string _queryString, string _connectionString)
        {
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                DataTable dt = new DataTable();
                conn.Open();
                SqlCommand comm = new SqlCommand(_queryString, conn);
                SqlDataReader reader = comm.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                dt.Load(reader);
                reader.Close();
                return dt;
            }
        }

        /// <summary>
        /// Requires at least one installed printer. An existing PrintWindow owned by this page is
        /// focused instead of opening a second one.
        /// </summary>
        private void btnPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            if (!PrintControl.HasPrinters())
            {
                MessageBox.Show("Auf Ihrem Computer sind aktuell keine Drucker installiert.\r\nBitte installieren Sie einen Drucker, bevor Sie die Druckvorschau starten.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            foreach (Window w in Application.Current.Windows)
            {
                if (w is PrintWindow)
                {
                    if ((w as PrintWindow).OwnerPage == this)
                    {
                        (w as PrintWindow).Focus();
                        return;
                    }
                }
            }

            // The preview receives the document, the header texts, this page and the header
            // background color as a SolidColorBrush.
            PrintWindow pw = new PrintWindow(TheDocument, head, reference, (TBAuswahlText.Background as SolidColorBrush).Color, this);
            pw.Show();
        }
    }
}
