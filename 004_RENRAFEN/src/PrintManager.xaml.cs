/*
 * Collects time records for the projects picked in this window and hands them either to a print
 * dialog or to an Excel export, depending on the CBPrint selection. Lookup tables are loaded once
 * when the window's source is initialized and bound to the user, category and status filter lists.
 * Before each print or export, CalcAllowedProjekIDs refreshes the category-based project list, and
 * then every record of each selected project is passed through filterRow. Index 0 builds one table
 * per project, and index 1 feeds all matching records into a single client-report wrapper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Input;
using RALDAVEL.Library.Modules.PrintingApi.ClientReport;
using RENRAFEN.Dialogs;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.Data;
using RENRAFEN.Properties;
using RENRAFEN.tr4lDataTableAdapters;
using TaldaRio.WPF.UI;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für PrintManager.xaml
    /// </summary>
    public partial class PrintManager : TR4LWindow
    {
        /// <summary>
        /// Static fields, so every PrintManager instance shares the same two command objects.
        /// </summary>
        public static RoutedCommand printCommand = new RoutedCommand();
        public static RoutedCommand ExcelCommand = new RoutedCommand();


        /// <summary>
        /// Typed dataset that holds the lookup tables the filter lists and project picker are bound
        /// to; it is filled once in PrintManager_SourceInitialized.
        /// </summary>
        private tr4lData Data = new tr4lData();

        /// <summary>
        /// ClearBeforeFill makes each Fill replace the table contents instead of appending to them.
        /// </summary>
        private vw_ui_client_allTableAdapter MandantenAdapter =
            new vw_ui_client_allTableAdapter { ClearBeforeFill = true };

        private vw_ui_project_allTableAdapter ProjektAdapter =
            new vw_ui_project_allTableAdapter { ClearBeforeFill = true };

        private tbl_statusTableAdapter StatusAdapter =
            new tbl_statusTableAdapter { ClearBeforeFill = true };

        private tbl_userTableAdapter UserAdapter =
            new tbl_userTableAdapter {ClearBeforeFill = true};

        private tbl_timerecordsTableAdapter RecordAdapter =
            new tbl_timerecordsTableAdapter { ClearBeforeFill = true };

        private tbl_categoryTableAdapter CategoryAdapter =
            new tbl_categoryTableAdapter { ClearBeforeFill = true };
 
        private ReadableTextColorConverter Converter = new ReadableTextColorConverter();

        private ExcelConverter excelExport = new ExcelConverter();

        /// <summary>
        /// Contract lookup used by getRoundingMinutes to find the rounding rule in force for a
        /// client and project at a given time.
        /// </summary>
        private Modules.Billing.Internal.ContractsRated ContractsRatedTable = new Modules.Billing.Internal.ContractsRated();

        /// <summary>
        /// Project IDs whose category is among the selected ones. CalcAllowedProjekIDs rebuilds it
        /// before every print or export, and filterRow reads it only when not all categories are
        /// selected.
        /// </summary>
        private List<long> AllowedProjectIDs = new List<long>();

        public PrintManager()
        {

            InitializeComponent();
            // Loading is deferred until the window's source is initialized, and the handler
            // removes itself so the database is queried only once per window.
            SourceInitialized += PrintManager_SourceInitialized;
        }

        void PrintManager_SourceInitialized(object sender, EventArgs e)
        {
            SourceInitialized -= PrintManager_SourceInitialized;

            // The tables are filled before BindData below, because the lists bind to their
            // contents.
            MandantenAdapter.Fill(this.Data.vw_ui_client_all);
            ProjektAdapter.Fill(this.Data.vw_ui_project_all);
            CategoryAdapter.Fill(this.Data.tbl_category);
            UserAdapter.Fill(this.Data.tbl_user);
            StatusAdapter.Fill(this.Data.tbl_status);

            AnwenderListe.BindData(this.Data.tbl_user, TextColumnName: "Caption");
            ProjektkategorieListe.BindData(this.Data.tbl_category, TextColumnName: "Caption");
            StatusListe.BindData(this.Data.tbl_status, TextColumnName: "Caption");
            
            // Project rows are grouped under client rows by matching their Client_ID column
            // against the client view.
            tsclcProjektauswahl.GroupConnectedItemPath = "Client_ID";
            tsclcProjektauswahl.GroupDataContext = Data.vw_ui_client_all.DefaultView;
            tsclcProjektauswahl.DataContext = Data.vw_ui_project_all.DefaultView;


            Startzeit.SelectedDate = DateTime.Today;
            // The default range covers the whole current day, from today 00:00:00 to today
            // 23:59:59.
            Endzeit.SelectedDate = DateTime.Today.Add(new TimeSpan(23, 59, 59));

            // While this box is checked, filterRow skips the date-range test entirely.
            DateChecker.IsChecked = true;

            ProjektkategorieListe.IsAllChecked = true;
            StatusListe.IsAllChecked = true;
            AnwenderListe.IsAllChecked = true;


            // Starts with an empty export message.
            Status = ExcelStatus.none;

        }

        /// <summary>
        /// Write-only property that turns an export outcome into the text and colour of ExcelInfo.
        /// The none case clears the text but leaves the previous colour. The default branch maps
        /// any other cast enum value to none.
        /// </summary>
        private ExcelStatus Status
        {
            set
            {
                switch(value)
                {
                    case ExcelStatus.succesfull:
                        ExcelInfo.Text = "Datei erfolgreich gespeichert.";
                        ExcelInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                        break;

                    case ExcelStatus.error:
                        ExcelInfo.Text = "Beim speichern ist ein Fehler aufgetreten.";
                        ExcelInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                        break;

                    case ExcelStatus.none:
                        ExcelInfo.Text = string.Empty;
                        break;
                        
                    default:
                        this.Status = ExcelStatus.none;
                        break;
                }
            }
        }

        /// <summary>
        /// Before the window is loaded, CanExecute keeps its default of false. After that, printing
        /// needs at least one selected project.
        /// </summary>
        private void printCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsLoaded)
                e.CanExecute = (tsclcProjektauswahl.SelectedItems.Count > 0);
        }

        private void printCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Printing is refused before any data is queried when no printer is installed, and the
            // message points to the Excel export instead.
            if (!TR4L.PRINT2.PrintManager.HasPrinters())
            {
                MessageBox.Show(
                    "Auf Ihrem Computer sind aktuell keine Drucker installiert.\r\nBitte installieren Sie einen Drucker, bevor Sie die Druckvorschau starten. Alternativ zum Druck können Sie Ihre Aufzeichnungen nach Excel exportieren.",
                    "Hinweis",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);

                return;
            }


            // Must run before filterRow is called, because the category filter reads
            // AllowedProjectIDs.
            CalcAllowedProjekIDs();

            //Druck
            if (CBPrint.SelectedIndex == 0)
            {
                // A fresh user table from the database, used only to resolve each record's User_ID
                // into a display name through FindByID.
                tr4lData.tbl_userDataTable AnwenderRows = this.UserAdapter.GetData();
                // Captions of selected projects that end up with no matching records, reported to
                // the dialog as a single text.
                List<string> projectsWithoutData = new List<string>();
                List<TR4L.PRINT2.PrintData> PrintData = new List<TR4L.PRINT2.PrintData>();
                // IDs of every record printed across all projects, handed to the dialog together
                // with the print data.
                List<long> timeRecordIDs = new List<long>();

                tr4lDataTableAdapters.tbl_projectsTableAdapter ProjectsTable = new tr4lDataTableAdapters.tbl_projectsTableAdapter();
                ProjectsTable.Adapter.ContinueUpdateOnError = true;
                ProjectsTable.ClearBeforeFill = true;

                foreach (DataRowView SelectedProject in tsclcProjektauswahl.SelectedItems)
                {
                    DataRow SelectedProjectRow = SelectedProject.Row;

                    // Columns added by name alone are string columns, so every value below is
                    // stored as text.
                    DataTable printTable = new DataTable();

                    printTable.Columns.Add("StartTime");
                    printTable.Columns.Add("EndTime");
                    printTable.Columns.Add("Comment");
                    printTable.Columns.Add("User");
                    printTable.Columns.Add("TravelCosts");
                    printTable.Columns.Add("TravelDistance");
                    printTable.Columns.Add("Rounding");

                    foreach (tr4lData.tbl_timerecordsRow TimerecordRow in RecordAdapter.GetDataByProject((long)SelectedProjectRow["ID"]))
                    {
                        // Records without an EndTime are left out before the filters run.
                        if (TimerecordRow["EndTime"] != DBNull.Value && filterRow(TimerecordRow))
                        {
                            DataRow insertRow = printTable.NewRow();

                            if (TimerecordRow["StartTime"] != DBNull.Value)
                                insertRow["StartTime"] = TimerecordRow.StartTime;

                            if (TimerecordRow["EndTime"] != DBNull.Value)
                                insertRow["EndTime"] = TimerecordRow.EndTime;

                            if (TimerecordRow["Comment"] != DBNull.Value)
                                insertRow["Comment"] = TimerecordRow.Comment;

                            if (TimerecordRow["TravelCosts"] != DBNull.Value)
                                insertRow["TravelCosts"] = TimerecordRow.TravelCosts;

                            // The source column TravelDisctance feeds the print column
                            // TravelDistance.
                            if (TimerecordRow["TravelDisctance"] != DBNull.Value)
                                insertRow["TravelDistance"] = TimerecordRow.TravelDisctance;

                            // The rounding comes from the contract in force at the record's start
                            // time, and it falls back to 1 when no contract matches.
                            insertRow["Rounding"] = getRoundingMinutes((long)SelectedProjectRow["Client_ID"], (long)SelectedProjectRow["ID"], TimerecordRow.StartTime);

                            tr4lData.tbl_userRow userRow = AnwenderRows.FindByID((long)TimerecordRow["User_ID"]);

                            String title = "";

                            if (userRow["Title"] != DBNull.Value)
                                title = userRow.Title + " ";

                            // For example, a female user with Title "Dr." gives "Frau Dr. A B".
                            // With no title the empty string leaves "Herr A B" with single spaces.
                            insertRow["User"] = string.Format("{0} {1}{2} {3}",
                                (userRow.GenderIsFemale) ? "Frau" : "Herr",
                                title, userRow.Forename, userRow.Surname);

                            printTable.Rows.Add(insertRow);

                            // The ID is collected only for rows that made it into a print table.
                            timeRecordIDs.Add(TimerecordRow.ID);
                        }
                    }

                    // Only projects with at least one matching record get a print entry. The
                    // others are listed by name only.
                    if (printTable.Rows.Count > 0)
                    {

                        TR4L.PRINT2.PrintData prData = new TR4L.PRINT2.PrintData();

                        // Takes the Caption of the first row of the client-name query and builds a
                        // heading such as "Client - Project".
                        string ClientName = ProjectsTable.GetClientNameByProjectID((long)SelectedProjectRow["ID"]).Rows[0]["Caption"].ToString();

                        prData.Heading = ClientName + " - " + SelectedProjectRow["Caption"].ToString();
                        prData.Reference = SelectedProjectRow["Reference"].ToString();
                        prData.Data = PrintWrapper.WrapSingleProject(printTable);

                        PrintData.Add(prData);
                    }
                    else
                    {
                        // For example, caption "Website" with reference "R-7" becomes "Website
                        // (R-7)", and an empty reference gives just "Website".
                        projectsWithoutData.Add(SelectedProjectRow["Caption"].ToString() + (String.IsNullOrEmpty(SelectedProjectRow["Reference"].ToString()) ? "" : " (" + SelectedProjectRow["Reference"].ToString() + ")"));
                    }
                }

                // Joins the names with CRLF and trims the trailing separator, so two projects A
                // and B give "A\r\nB". No projects gives an empty string.
                String projectsNoData = String.Empty;
                if (projectsWithoutData.Count > 0)
                {
                    foreach (String projekt in projectsWithoutData)
                    {
                        projectsNoData += projekt + "\r\n";
                    }
                    if (projectsNoData.EndsWith("\r\n"))
                        projectsNoData = projectsNoData.Substring(0, projectsNoData.Length - 2);
                }

                MassendruckPrintDialog dialog = new MassendruckPrintDialog();

                // The dialog is shown without blocking and receives its data right after.
                dialog.Show();
                dialog.setData(PrintData, projectsNoData, timeRecordIDs);


            }
            // This is a separate if rather than an else. Selection indexes other than 0 and 1 run
            // neither branch.
            if (CBPrint.SelectedIndex == 1)
            {
                // The client-report wrapper gets the full client, project and user tables, the
                // date range, the DateChecker state and the connection string. Both pickers must
                // hold a date here, since .Value on an empty one throws.
                var wrapper = new RALDAVEL.Library.Modules.PrintingApi.ClientReport.PrintWrapper(new tbl_clientsTableAdapter().GetData(),
                    new tbl_projectsTableAdapter().GetData(), new tbl_userTableAdapter().GetData(),
                    Startzeit.SelectedDate.Value, Endzeit.SelectedDate.Value, DateChecker.IsChecked.Value,
                    Settings.Default.tr4lConnectionString);

                foreach (DataRowView SelectedProject in tsclcProjektauswahl.SelectedItems)
                {
                    DataRow SelectedProjectRow = SelectedProject.Row;

                    foreach (tr4lData.tbl_timerecordsRow TimerecordRow in RecordAdapter.GetDataByProject((long)SelectedProjectRow["ID"]))
                    {
                        if (TimerecordRow["EndTime"] != DBNull.Value && filterRow(TimerecordRow))
                        {
                            // Only records that passed the same EndTime and filterRow checks as
                            // the per-project branch are added.
                            wrapper.AddRecord(TimerecordRow);
                        }
                    }
                }
                // When no record was collected, a hint to change the filters is shown instead of
                // the dialog.
                if (wrapper.GetPrintData().Count > 0)
                {
                    PrintingApiWindow dialog = new PrintingApiWindow();

                    dialog.Show();
                    dialog.setData(wrapper);
                }
                else
                {
                    MessageBox.Show("Keine Daten zum Drucken gefunden,\r\nbitte ändern Sie die Filtereigenschaften.", "Hinweis",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

            }


        }


        /// <summary>
        /// Same enabling rule as the print command: the window must be loaded and at least one
        /// project selected.
        /// </summary>
        private void ExcelCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsLoaded)
                e.CanExecute = (tsclcProjektauswahl.SelectedItems.Count > 0);
        }

        private void ExcelCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            exportToExcel();
        }

        /// <summary>
        /// Returns true only when the record passes every active filter, tested in order: date
        /// range, category, status, user. A filter whose list has everything selected is skipped.
        /// </summary>
        private bool filterRow(tr4lData.tbl_timerecordsRow _Row)
        {

            // With DateChecker unchecked, a record is rejected if it starts before Startzeit or
            // ends after Endzeit. An empty picker gives a lifted nullable comparison of false, so
            // that bound rejects nothing.
            if (DateChecker.IsChecked != true)
                if (_Row.StartTime < Startzeit.SelectedDate ||
                    _Row.EndTime > Endzeit.SelectedDate)
                    return false;


            if (ProjektkategorieListe.IsAllSelected != true)
            {
                // If some but not all categories are selected and none matched a project, the list
                // is empty and every record is rejected here.
                if (!(AllowedProjectIDs.Contains(_Row.Project_ID)))
                    return false;
            }

            if (StatusListe.IsAllSelected != true)
            {
                Boolean found = false;

                foreach (SelectionItem Item in StatusListe.SelectedItems)
                {
                    // A selection item with null Data stands for "no status" and matches records
                    // whose Status_ID is DBNull.
                    if (Item.Data == null)
                    {
                        if (_Row["Status_ID"] == DBNull.Value)
                        {
                            found = true;
                            break;
                        }
                    }
                    else
                    {
                        // The DBNull check comes first because the typed Status_ID property throws
                        // on a null column.
                        if (_Row["Status_ID"] != DBNull.Value && _Row.Status_ID == ((tr4lData.tbl_statusRow)Item.Data).ID)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                    return false;
            }


            if (AnwenderListe.IsAllSelected != true)
            {
                Boolean found = false;

                foreach (SelectionItem Item in AnwenderListe.SelectedItems)
                {
                    // Every user item is expected to carry a user row. There is no null entry as
                    // there is for status.
                    if (_Row.User_ID == ((tr4lData.tbl_userRow)Item.Data).ID)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    return false;
            }

            return true;

        }


        /// <summary>
        /// Mirrors the two print branches. Index 0 writes one sheet entry per selected project
        /// through excelExport, and index 1 exports the client report through ClientReportManager.
        /// </summary>
        private void exportToExcel()
        {
            CalcAllowedProjekIDs();

            if (CBPrint.SelectedIndex == 0)
            {


                // Used only to look up each project's client name.
                tr4lDataTableAdapters.tbl_projectsTableAdapter adapter = new tr4lDataTableAdapters.tbl_projectsTableAdapter();
                adapter.Adapter.ContinueUpdateOnError = true;
                adapter.ClearBeforeFill = true;

                try
                {
                    List<ExcelConverter.project> projektListe = new List<ExcelConverter.project>();

                    foreach (DataRowView SelectedProject in tsclcProjektauswahl.SelectedItems)
                    {
                        DataRow SelectedProjectRow = SelectedProject.Row;

                        // Matching records are copied into a new typed table. Columns that are not
                        // copied below keep the table's defaults.
                        tr4lData.tbl_timerecordsDataTable recordsTable = new tr4lData.tbl_timerecordsDataTable();

                        foreach (tr4lData.tbl_timerecordsRow TimerecordRow in RecordAdapter.GetDataByProject((long)SelectedProjectRow["ID"]))
                        {
                            if (TimerecordRow["EndTime"] != DBNull.Value && filterRow(TimerecordRow))
                            {
                                tr4lData.tbl_timerecordsRow insertRow = recordsTable.Newtbl_timerecordsRow();

                                if (TimerecordRow["Comment"] != DBNull.Value)
                                    insertRow.Comment = TimerecordRow.Comment;

                                if (TimerecordRow["EndTime"] != DBNull.Value)
                                    insertRow.EndTime = TimerecordRow.EndTime;

                                if (TimerecordRow["ID"] != DBNull.Value)
                                    insertRow.ID = TimerecordRow.ID;

                                if (TimerecordRow["Project_ID"] != DBNull.Value)
                                    insertRow.Project_ID = TimerecordRow.Project_ID;

                                if (TimerecordRow["StartTime"] != DBNull.Value)
                                    insertRow.StartTime = TimerecordRow.StartTime;

                                if (TimerecordRow["Status_ID"] != DBNull.Value)
                                    insertRow.Status_ID = TimerecordRow.Status_ID;

                                if (TimerecordRow["TravelCosts"] != DBNull.Value)
                                    insertRow.TravelCosts = TimerecordRow.TravelCosts;

                                if (TimerecordRow["TravelDisctance"] != DBNull.Value)
                                    insertRow.TravelDisctance = TimerecordRow.TravelDisctance;

                                if (TimerecordRow["User_ID"] != DBNull.Value)
                                    insertRow.User_ID = TimerecordRow.User_ID;

                                recordsTable.Addtbl_timerecordsRow(insertRow);
                            }
                        }

                        // Same client-name lookup as the print branch, taking the Caption of the
                        // first returned row.
                        String ClientName = adapter.GetClientNameByProjectID((long)SelectedProjectRow["ID"]).Rows[0]["Caption"].ToString();

                        // Unlike printing, a project with no matching records is still added, with
                        // an empty records table.
                        projektListe.Add(ExcelWrapper.wrapProject(
                            ClientName + " - " + SelectedProjectRow["Caption"].ToString(),
                            SelectedProjectRow["Reference"].ToString(),
                            recordsTable,
                            (long)SelectedProjectRow["Client_ID"],
                            (long)SelectedProjectRow["ID"]));

                    }

                    excelExport.exportMultiData(projektListe);

                    // The converter reports failures through IsSuccessfull. Exceptions thrown
                    // while collecting the data are caught below, and both cases show the error
                    // state. A cancelled save dialog leaves FileName empty and shows nothing.
                    if (excelExport.FileName == string.Empty)
                        this.Status = ExcelStatus.none;
                    else if (excelExport.IsSuccessfull)
                        this.Status = ExcelStatus.succesfull;
                    else
                        this.Status = ExcelStatus.error;
                }
                catch (Exception)
                {
                    // Any exception while collecting the data or exporting shows the error
                    // message.
                    this.Status = ExcelStatus.error;
                }
            }

            // This path has no try/catch and does not set Status, so the label keeps the result of
            // the previous export.
            if (CBPrint.SelectedIndex == 1)
            {

                var wrapper = new RALDAVEL.Library.Modules.PrintingApi.ClientReport.PrintWrapper(new tbl_clientsTableAdapter().GetData(),
                    new tbl_projectsTableAdapter().GetData(), new tbl_userTableAdapter().GetData(),
                    Startzeit.SelectedDate.Value, Endzeit.SelectedDate.Value, DateChecker.IsChecked.Value,
                    Settings.Default.tr4lConnectionString);

                foreach (DataRowView SelectedProject in tsclcProjektauswahl.SelectedItems)
                {
                    DataRow SelectedProjectRow = SelectedProject.Row;

                    foreach (tr4lData.tbl_timerecordsRow TimerecordRow in RecordAdapter.GetDataByProject((long)SelectedProjectRow["ID"]))
                    {
                        if (TimerecordRow["EndTime"] != DBNull.Value && filterRow(TimerecordRow))
                        {
                            wrapper.AddRecord(TimerecordRow);
                        }
                    }
                }


                // Records are collected exactly as in the print branch, and the export is then
                // left to ClientReportManager.
                new ClientReportManager(wrapper).ExportToExcel();
            }
        }

        /// <summary>
        /// Outcomes shown by the Status setter. The member names are used as spelled.
        /// </summary>
        private enum ExcelStatus
        {
            succesfull, error, none
        }

        /// <summary>
        /// Closes the left expander and opens the right one, so only one step is expanded at a
        /// time.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            this.ExpanderLeft.IsExpanded = false;
            this.ExpanderRight.IsExpanded = true;
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            this.ExpanderRight.IsExpanded = false;
            this.ExpanderLeft.IsExpanded = true;
        }

        /// <summary>
        /// Looks up the rated contract for the client and project at time _From and returns its
        /// cRounding value as an int. When no row is found it returns 1.
        /// </summary>
        private int getRoundingMinutes(long _ClientID, long _ProjectID, DateTime _From)
        {
            DataRow row = ContractsRatedTable.Find(_From, _ClientID, _ProjectID, false);

            if (row != null)
                return (int)row["cRounding"];
            else
                return 1;
        }

        /// <summary>
        /// Rebuilds AllowedProjectIDs from the checked categories. When all are selected the list
        /// stays empty, and filterRow does not consult it.
        /// </summary>
        private void CalcAllowedProjekIDs()
        {
            AllowedProjectIDs.Clear();

            if (ProjektkategorieListe.IsAllSelected != true)
            {
                string CategoryIDString = string.Empty;

                foreach (SelectionItem Item in ProjektkategorieListe.SelectedItems)
                {
                    // For example, categories 3 and 5 give "3,5,", and the trailing comma is
                    // trimmed below to "3,5".
                    CategoryIDString += ((tr4lData.tbl_categoryRow)Item.Data).ID + ",";
                }

                if (CategoryIDString.EndsWith(","))
                    CategoryIDString = CategoryIDString.Substring(0, CategoryIDString.Length - 1);

                // With no category checked the string stays empty, no query runs and the list
                // stays empty.
                if (CategoryIDString != string.Empty)
                {
                    // Builds a query like "SELECT ID FROM tbl_projects WHERE Category_ID IN
                    // (3,5);", and its ID column is read as long below.
                    DataTable idTable = Query.ToDataTable("SELECT ID FROM tbl_projects WHERE Category_ID IN (" + CategoryIDString + ");", null);

                    foreach (DataRow row in idTable.Rows)
                    {
                        AllowedProjectIDs.Add((long)row["ID"]);
                    }
                }
            }

        }

    }
}
