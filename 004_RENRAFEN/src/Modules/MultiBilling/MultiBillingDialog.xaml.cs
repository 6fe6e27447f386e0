/*
 * Collects filter choices for billing several projects at once, gathers the matching time records
 * into a MultiPrintData and opens a print preview with it. On the first SourceInitialized event
 * the dialog loads clients, projects, users, statuses, text blocks and print layouts into its
 * controls. The user steps through the tabs with Back and Next. On the last tab Print checks
 * printers and currency, builds the data through GetMultiPrintData (which runs every candidate
 * record through filterRow) and passes the result to MultiBillingPrintWindow. The Layout field is
 * shared state: both the layout combo box handler and GetMultiPrintData overwrite it with the
 * chosen layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using RENRAFEN.TR4LControls;
using JB.IO.Print;
using System.Drawing.Printing;
using RENRAFEN.Modules.Billing.Print;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Data;
using RENRAFEN.Modules.Billing.Internal;
using TaldaRio.WPF.UI;

namespace RENRAFEN.Modules.MultiBilling
{
    /// <summary>
    /// Interaktionslogik für MultiBillingDialog.xaml
    /// </summary>
    public partial class MultiBillingDialog : TR4LWindow
    {

        /// <summary>
        /// Typed dataset that the adapters below fill; the combo and list bindings made in
        /// InitializeData point at its tables.
        /// </summary>
        tr4lData Data = new tr4lData();
        tr4lDataTableAdapters.vw_ui_client_allTableAdapter MandantenAdapter = new tr4lDataTableAdapters.vw_ui_client_allTableAdapter() { ClearBeforeFill = true };
        tr4lDataTableAdapters.vw_ui_project_allTableAdapter ProjektAdapter = new tr4lDataTableAdapters.vw_ui_project_allTableAdapter() { ClearBeforeFill = true };
        tr4lDataTableAdapters.tbl_statusTableAdapter StatusAdapter = new tr4lDataTableAdapters.tbl_statusTableAdapter() { ClearBeforeFill = true };
        tr4lDataTableAdapters.tbl_userTableAdapter UserAdapter = new tr4lDataTableAdapters.tbl_userTableAdapter() { ClearBeforeFill = true };
        tr4lDataTableAdapters.tbl_timerecordsTableAdapter RecordAdapter = new tr4lDataTableAdapters.tbl_timerecordsTableAdapter() { ClearBeforeFill = true };
        TaldaRio.WPF.UI.ReadableTextColorConverter Converter = new TaldaRio.WPF.UI.ReadableTextColorConverter();

        

        /// <summary>
        /// Layout list taken from the print layout manager in InitializeData; it is the lookup
        /// table for matching the CBPrint value back to a PrintLayoutRecord.
        /// </summary>
        List<PrintLayoutRecord> Settings;
        /// <summary>
        /// Starts as the manager's selected layout and is replaced whenever another layout ID is
        /// picked in CBPrint or read back in GetMultiPrintData.
        /// </summary>
        public PrintLayoutRecord Layout = App.MainWindowInstance.PrintLayoutManager.SelectedLayout;

        public MultiBillingDialog()
        {
            InitializeComponent();

            // The style collapses every tab header, so tab pages can only be switched through
            // CalcTab by the Back and Next buttons.
            System.Windows.Style tabstyle = new System.Windows.Style();
            tabstyle.Setters.Add(new Setter { Property = System.Windows.UIElement.VisibilityProperty, Value = Visibility.Collapsed });
            TC.ItemContainerStyle = tabstyle;

            this.SourceInitialized += new EventHandler(MultiBillingDialog_SourceInitialized);
        }

        private void MultiBillingDialog_SourceInitialized(object sender, EventArgs e)
        {
            // Detaching first makes InitializeData run only once, even if the event is raised
            // again.
            SourceInitialized -= new EventHandler(MultiBillingDialog_SourceInitialized);
            InitializeData();
        }

        private void InitializeData()
        {
            MandantenAdapter.Fill(Data.vw_ui_client_all);
            ProjektAdapter.Fill(Data.vw_ui_project_all);

            // The project picker groups projects under clients by matching each project's
            // Client_ID to a client row, and shows ListCaption as the item text.
            tsclcProjektauswahl.GroupConnectedItemPath = "Client_ID";
            tsclcProjektauswahl.DisplayMemberPath = "ListCaption";
            tsclcProjektauswahl.GroupDataContext = Data.vw_ui_client_all.DefaultView;
            tsclcProjektauswahl.DataContext = Data.vw_ui_project_all.DefaultView;

            UserAdapter.Fill(Data.tbl_user);
            StatusAdapter.Fill(Data.tbl_status);

            AnwenderListe.BindData(Data.tbl_user, "Caption", null);
            StatusListe.BindData(Data.tbl_status, "Caption", null);

            // The default range covers the whole current day, from 00:00:00 to 23:59:59. While
            // DateChecker is checked, filterRow does not apply this range.
            Startzeit.SelectedDate = DateTime.Today;
            Endzeit.SelectedDate = DateTime.Today.Add(new TimeSpan(23, 59, 59));
            DateChecker.IsChecked = true;

            // All statuses and users start selected, so by default neither list narrows the
            // records.
            StatusListe.IsAllChecked = true;

            AnwenderListe.IsAllChecked = true;

            BillDate.SelectedDate = DateTime.Today;

            Sentences sentences = new Sentences();

            // When no text block exists yet, a default invoice text with <<...>> placeholders is
            // saved, so the combo box below has a row at index 0 to select.
            if (sentences.Rows.Count < 1)
            {
                string psentence = "Zahlungsbedingungen:\r\n\r\n" + "Brutto-Rechnungsbetrag fällig am: <<Zahlungsziel>>\r\n" + "Rechnungbetrag abzügl. <<SkontoProzent>> Skonto am <<SkontoDatum>>: <<SkontoBetrag>>.\r\n\r\n" + "Steuernummer: <<SteuerNr>>\r\n" + "USt-ID-Nr: <<UStIDNr>>\r\n\r\n" + "Bankverbingung:\r\n\r\n" + "Bankname: <<BankName>>\r\n" + "BLZ: <<BLZ>>\r\n" + "Kontonummer: <<KontoNr>>\r\n" + "IBAN: <<IBAN>>";
                DataRow nrow = sentences.NewRow();
                nrow["Caption"] = "Default";
                nrow["Sentence"] = psentence;
                nrow["DocumentTyp_ID"] = tbl_documetType.RechnungID;
                sentences.Rows.Add(nrow);
                sentences.Save();
            }

            CBFloskel.ItemsSource = sentences.DefaultView;
            CBFloskel.SelectedIndex = 0;
            // The text box receives the selected block's value and can be edited afterwards;
            // GetMultiPrintData takes the text from the box, not from the combo box.
            TBFloskel.Text = CBFloskel.SelectedValue != null ? CBFloskel.SelectedValue.ToString() : string.Empty;

            PrintLayoutDataManager manager = App.MainWindowInstance.PrintLayoutManager;
            this.Settings = manager.PrintLayoutSettings;
            Layout = manager.SelectedLayout;

            // A small ID/Caption table is built from the layout records because the combo box
            // binds to a DataView; CBPrint.SelectedValue is later compared as an int against
            // PrintLayoutRecord.ID.
            DataTable source = new DataTable();
            source.Columns.Add("ID", typeof(int));
            source.Columns.Add("Caption", typeof(string));
            foreach (PrintLayoutRecord layout in this.Settings)
            {
                DataRow row = source.NewRow();
                row["ID"] = layout.ID;
                row["Caption"] = layout.Caption;
                source.Rows.Add(row);
            }
            CBPrint.ItemsSource = source.DefaultView;
            CBPrint.SelectedValue = manager.SelectedLayout.ID;

            // The text box uses the layout's font so the text block looks as it will in print.
            this.TBFloskel.FontFamily = this.Layout.Font;

            // Handlers are attached only after the initial SelectedIndex and SelectedValue
            // assignments, so those setup assignments do not run them.
            CBFloskel.SelectionChanged += new SelectionChangedEventHandler(this.CBFloskel_SelectionChanged);
            CBPrint.SelectionChanged += new SelectionChangedEventHandler(this.CBPrint_SelectionChanged);
        }

        private void CBPrint_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Linear search for the layout whose ID equals the selected value; if none matches,
            // Layout keeps its previous value and only the font is refreshed.
            foreach (PrintLayoutRecord layout in this.Settings)
            {
                if ((int)CBPrint.SelectedValue == layout.ID)
                {
                    Layout = layout;
                    break;
                }
            }

            this.TBFloskel.FontFamily = this.Layout.Font;
        }

        private void CBFloskel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            calcFloskel();
        }

        private void calcFloskel()
        {
            TBFloskel.Text = CBFloskel.SelectedValue != null ? CBFloskel.SelectedValue.ToString() : string.Empty;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            CalcTab(false);
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            CalcTab(true);
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Moves one tab forward (true) or back (false), clamped to the first and last tab, then
        /// shows only the buttons that fit the new position. Example with three tabs: Next from
        /// index 1 selects index 2, so Back and Print become visible while Next stays hidden; Back
        /// from index 0 stays at 0 and only Next is shown.
        /// </summary>
        private void CalcTab(bool _direction)
        {
            // All three buttons are hidden first and then re-shown below according to the new
            // index.
            BtnBack.Visibility = Visibility.Collapsed;
            BtnNext.Visibility = Visibility.Collapsed;
            BtnPrint.Visibility = Visibility.Collapsed;
            int index = TC.SelectedIndex;
            if (_direction)
            {
                if (TC.Items.Count - 1 > index)
                    index++;
            }
            else
            {
                if (index > 0)
                    index--;
            }
            TC.SelectedItem = TC.Items[index];

            if (index > 0)
                BtnBack.Visibility = Visibility.Visible;

            if (index < (TC.Items.Count - 1))
                BtnNext.Visibility = Visibility.Visible;

            if (index == TC.Items.Count - 1)
                BtnPrint.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stops with a message at the first failed check: no printer, no active currency,
        /// differing currencies or no data. Only when all checks pass does the preview window open
        /// as a modal child of this dialog.
        /// </summary>
        private void Print()
        {
            if (!Queues.HasPrinters)
            {
                MessageBox.Show("Auf Ihrem Computer sind aktuell keine Drucker installiert.\r\nBitte installieren Sie einen Drucker, bevor Sie die Druckvorschau starten.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The data is built before the currency checks because those checks inspect the
            // CurrencyID values on its projects and users.
            MultiPrintData printdata = GetMultiPrintData();

            DataTable currencies = Query.ToDataTable("SELECT * FROM tbl_currency WHERE IsActive = 'true';");

            if (currencies.Rows.Count < 1)
            {
                MessageBox.Show("Es wurde noch keine Währung festgelegt.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            // The first active currency row supplies the symbol used in print, with all spaces
            // stripped, so "€ " becomes "€".
            printdata.Currency = currencies.Rows[0]["Symbol"].ToString().Replace(" ", string.Empty);

            long newID = (long)currencies.Rows[0]["ID"];

            printdata.CurrencyID = newID;

            if ((printdata.Clients != null))
            {
                if (printdata.Clients.Count > 0)
                {
                    // Every project and user entry must carry the same CurrencyID as that active
                    // currency; after the first mismatch sets isSame to false, the project and
                    // user loops skip the remaining entries.
                    bool isSame = true;

                    foreach (BillingWrapper.PrintClient prcl in printdata.Clients)
                    {
                        foreach (BillingWrapper.PrintProject prproj in prcl.Projects)
                        {
                            if (!isSame)
                                break;

                            if (prproj.CurrencyID != newID)
                            {
                                isSame = false;
                            }

                            foreach (BillingWrapper.PrintUser pruser in prproj.Users)
                            {
                                if (!isSame)
                                    break;

                                if (pruser.CurrencyID != newID)
                                {
                                    isSame = false;
                                }
                            }
                        }
                    }

                    if (!isSame)
                    {
                        MessageBox.Show("Nicht alle Staffeln enthalten die gleiche Währung, bitte ändern Sie diese vorher.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }

            }

            // With no clients in the built data there is nothing to preview.
            if (printdata.Clients.Count < 1)
            {
                MessageBox.Show("Den Filterkriterien liegen keine Aufzeichnungen vor.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            Window mbd = new MultiBillingPrintWindow(printdata);
            mbd.Owner = this;
            mbd.ShowDialog();
        }

        /// <summary>
        /// Builds the print data from the current control values. StartTime and EndTime stay at
        /// DateTime.MinValue when DateChecker is checked, that is, when no date range is applied.
        /// </summary>
        private MultiPrintData GetMultiPrintData()
        {
            MultiPrintData outdata = new MultiPrintData();

            if (DateChecker.IsChecked != true)
            {
                outdata.StartTime = (DateTime)Startzeit.SelectedDate;
                outdata.EndTime = (DateTime)Endzeit.SelectedDate;
            }

            outdata.BillDate = (DateTime)BillDate.SelectedDate;
            // This is the same layout lookup as in CBPrint_SelectionChanged, repeated so the data
            // uses the layout currently shown in the combo box.
            foreach (PrintLayoutRecord layout in this.Settings)
            {
                if ((int)CBPrint.SelectedValue == layout.ID)
                {
                    Layout = layout;
                    break;
                }
            }
            outdata.Layout = Layout;

            List<DataRow> records = new List<DataRow>();

            // The wrapper gets the client, project and user tables; records added to it come back
            // from GetPrintData as PrintClient entries with their Projects and Users.
            BillingWrapper wr = new BillingWrapper(new tr4lDataTableAdapters.tbl_clientsTableAdapter().GetData(), new tr4lDataTableAdapters.tbl_projectsTableAdapter().GetData(), new tr4lDataTableAdapters.tbl_userTableAdapter().GetData());

            foreach (DataRowView rowV in tsclcProjektauswahl.SelectedItems)
            {
                // Records are fetched per selected project by its ID and then narrowed by
                // filterRow. Each accepted record goes both into the wrapper for grouping and into
                // the flat Records list.
                foreach (tr4lData.tbl_timerecordsRow record in RecordAdapter.GetDataByProjectAndEndTimeNotNullAndNotFactured((long)rowV.Row["ID"]).Rows)
                {
                    if (filterRow(record))
                    {
                        wr.AddRecord(record);
                        records.Add(record);
                    }
                }
            }

            outdata.Clients = wr.GetPrintData();
            outdata.Records = records;
            outdata.Floskel = TBFloskel.Text;
            // FloskelID comes from the ID of the selected combo row, while Floskel holds the text
            // box content, which may have been edited.
            outdata.FloskelID = (long)((DataRowView)CBFloskel.SelectedItem).Row["ID"];

            return outdata;
        }

        /// <summary>
        /// Returns true when a record passes all active filters: the date range (only when
        /// DateChecker is unchecked), status and user. Example with the default range for today: a
        /// record running from 22:00 to 00:30 the next day is rejected because its EndTime is after
        /// 23:59:59.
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

            // The status filter applies only when not all entries are selected. An entry with null
            // Data stands for records without a status and matches rows whose Status_ID is DBNull.
            if (StatusListe.IsAllSelected != true)
            {
                bool flag = false;
                foreach (SelectionItem si in StatusListe.SelectedItems)
                {
                    if (si.Data == null)
                    {
                        if (_Row["Status_ID"] == DBNull.Value)
                        {
                            flag = true;
                            break;
                        }
                    }
                    else
                    {
                        // The DBNull check comes first because a typed dataset throws
                        // StrongTypingException when the typed Status_ID property is read on a
                        // null column.
                        if (_Row["Status_ID"] != DBNull.Value && _Row.Status_ID == ((tr4lData.tbl_statusRow)si.Data).ID)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                if (!flag)
                    return false;
            }

            // The user filter keeps a record only if its User_ID equals the ID of one of the
            // selected user rows.
            if (AnwenderListe.IsAllSelected != true)
            {
                bool flag = false;
                foreach (SelectionItem si in AnwenderListe.SelectedItems)
                {
                    if (_Row.User_ID == ((tr4lData.tbl_userRow)si.Data).ID)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Carries everything the print window needs: the flat record list, the chosen layout, the
    /// records grouped by client, the optional date range, bill date, currency and text block.
    /// </summary>
    public class MultiPrintData
    {
        public System.Collections.Generic.List<DataRow> Records;
        public PrintLayoutRecord Layout;
        /// <summary>
        /// <Clients>
        ///     <Client>
        ///         <Caption></Caption>
        ///         <Projects>
        ///             <Project>
        ///                 <Caption></Caption>
        ///                 <Users>
        ///                     <User>
        ///                          <Caption></Caption>
        ///                          <Units>
        ///                              <Unit>
        ///                              </Unit>
        ///                          </Units>
        ///                      </User>
        ///                 </Users>
        ///             </Project>
        ///             <Project>
        ///                 <Caption></Caption>
        ///                 <Records></Records>
        ///             </Project>
        ///         </Projects>
        ///         <Records></Records>
        ///     </Client>
        ///     <Client>
        ///         <Caption></Caption>
        ///         <Projects>
        ///             <Project>
        ///                 <Caption></Caption>
        ///                 <Users>
        ///                     <User>
        ///                         <Caption></Caption>
        ///                         <Units>
        ///                              <Unit>
        ///                              </Unit>
        ///                         </Units>
        ///                     </User>
        ///                 </Users>
        ///             </Project>
        ///         </Projects>
        ///         <Records></Records>
        ///     </Client>
        /// </Clients>
        /// </summary>
        public List<BillingWrapper.PrintClient> Clients;

        /// <summary>
        /// MinValue means no date range was chosen. A value of -1 in CurrencyID or FloskelID means
        /// the value has not been assigned yet, and Print replaces the default currency symbol.
        /// </summary>
        public DateTime StartTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MinValue;
        public DateTime BillDate = DateTime.Now;
        public string Currency = "€";
        public long CurrencyID = -1;
        public string Floskel = string.Empty;
        public long FloskelID = -1;
    }
}
