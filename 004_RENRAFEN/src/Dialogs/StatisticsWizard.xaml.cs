/*
 * Builds a grouped SQL statistics query over time records from the checked grouping boxes, the
 * date range and the chosen time unit, runs it on a background worker and shows the returned
 * DataTable in the grid. The fetched table is kept in currentTable, and the Excel and print
 * commands check it in their CanExecute handlers, so both stay disabled until a fetch returns at
 * least one row. The checkbox states and the time unit are loaded from WindowPositionStorage in
 * the constructor and saved back on Closing. The export also stores its last used folder there.
 */
using JB.Modules.WindowPositioning;
using JB.Threading;
using TaldaRio.WPF.UI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using TR4L.PRINT2;
using RENRAFEN.Dialogs;
using System.IO;
using System.Diagnostics;

namespace RENRAFEN.Dialogs
{
    /// <summary>
    /// Interaktionslogik für StatisticsWizard.xaml
    /// </summary>
    public partial class StatisticsWizard : TR4LWindow
    {
        #region Commands
        /// <summary>
        /// Routed Command für den Export nach Excel
        /// </summary>
        public static RoutedCommand ExcelExport = new RoutedCommand();
        /// <summary>
        /// Routed Command für den Druck
        /// </summary>
        public static RoutedCommand Print = new RoutedCommand();
        #endregion

        //Die aktuell im Datagrid angezeigten Daten
        private DataTable currentTable;

        /// <summary>
        /// Erstellt einen Statistics-Wizard
        /// </summary>
        public StatisticsWizard()
        {
            InitializeComponent();
            // The resets run after InitializeComponent because they touch the named controls. The
            // stored values below then overwrite the checkbox defaults, while the dates come only
            // from the reset because they are not saved.
            btnCbReset_Click(this, new RoutedEventArgs());
            btnDtpReset_Click(this, new RoutedEventArgs());

            cbResort.IsChecked = WindowPositionStorage.Current[this].GetWindowProperty<bool>("cbResort.IsChecked", false);
            cbLogin.IsChecked = WindowPositionStorage.Current[this].GetWindowProperty<bool>("cbLogin.IsChecked", true);
            cbName.IsChecked = WindowPositionStorage.Current[this].GetWindowProperty<bool>("cbName.IsChecked", false);
            cbKBz.IsChecked = WindowPositionStorage.Current[this].GetWindowProperty<bool>("cbKBz.IsChecked", true);
            cbKNr.IsChecked = WindowPositionStorage.Current[this].GetWindowProperty<bool>("cbKNr.IsChecked", false);
            cbProjekt.IsChecked = WindowPositionStorage.Current[this].GetWindowProperty<bool>("cbProjekt.IsChecked", false);
            cbReference.IsChecked = WindowPositionStorage.Current[this].GetWindowProperty<bool>("cbReference.IsChecked", false);

            // "hours" is the default unit; any other stored value gives minutes, through
            // Umrechnungsfaktor and Nachkommastellen.
            cbZeittyp.SelectedValue = WindowPositionStorage.Current[this].GetWindowProperty<string>("cbZeittyp.SelectedValue", "hours");
            // The handler saves the current selections so that the next instance of the window
            // starts with them.
            this.Closing += new System.ComponentModel.CancelEventHandler(StatisticsWizard_Closing);
        }

        void StatisticsWizard_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Comparing with true turns an unset (null) checkbox into false, so a plain bool is
            // stored.
            WindowPositionStorage.Current[this].SetWindowProperty("cbResort.IsChecked", this.cbResort.IsChecked == true);
            WindowPositionStorage.Current[this].SetWindowProperty("cbLogin.IsChecked", this.cbLogin.IsChecked == true);
            WindowPositionStorage.Current[this].SetWindowProperty("cbName.IsChecked", this.cbName.IsChecked == true);
            WindowPositionStorage.Current[this].SetWindowProperty("cbKBz.IsChecked", this.cbKBz.IsChecked == true);
            WindowPositionStorage.Current[this].SetWindowProperty("cbKNr.IsChecked", this.cbKNr.IsChecked == true);
            WindowPositionStorage.Current[this].SetWindowProperty("cbProjekt.IsChecked", this.cbProjekt.IsChecked == true);
            WindowPositionStorage.Current[this].SetWindowProperty("cbReference.IsChecked", this.cbReference.IsChecked == true);
            WindowPositionStorage.Current[this].SetWindowProperty("cbZeittyp.SelectedValue", this.cbZeittyp.SelectedValue.ToString());
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Die Nachkommastellen
        /// </summary>
        public int Nachkommastellen
        {
            // Hours are rounded to 2 decimals, any other unit to whole numbers.
            get { return cbZeittyp.SelectedValue.ToString() == "hours" ? 2 : 0; }
        }
        /// <summary>
        /// Der Umrechnungsfaktor der Sekunden auf den gewählten Zeittyp
        /// </summary>
        public int Umrechnungsfaktor
        {
            // Recorded seconds are divided by this factor: 5400 seconds give 1.5 with "hours"
            // (5400/3600) or 90 otherwise (5400/60).
            get { return cbZeittyp.SelectedValue.ToString() == "hours" ? 3600 : 60; }
        }

        /// <summary>
        /// Holt die Daten aus der Datenbank und zeigt sie in das Datagrid
        /// </summary>
        private void btnFetchData_Click(object sender, RoutedEventArgs e)
        {
            #region Gruppen-SQL-Aufbau
            string query = "SELECT ";
            // Each checked box adds one output column ending in a comma; the two sum columns
            // always follow, so the comma is never left dangling in the SELECT list.
            if (cbResort.IsChecked.HasValue && cbResort.IsChecked.Value) query += "k.Caption AS 'Resort', ";
            if (cbLogin.IsChecked.HasValue && cbLogin.IsChecked.Value) query += "usr.Caption AS 'Login', ";
            if (cbName.IsChecked.HasValue && cbName.IsChecked.Value) query += "CASE WHEN (usr.Title IS NOT NULL) THEN usr.Title + ' ' + usr.Forename +' ' + usr.Surname ELSE usr.Forename + ' ' + usr.Surname END AS Erfasser, ";
            if (cbKBz.IsChecked.HasValue && cbKBz.IsChecked.Value) query += "c.Caption AS 'Mandant', ";
            if (cbKNr.IsChecked.HasValue && cbKNr.IsChecked.Value) query += "c.ClientIdentifier AS 'KNr', ";
            if (cbProjekt.IsChecked.HasValue && cbProjekt.IsChecked.Value) query += "p.Caption AS 'Projekt', ";
            if (cbReference.IsChecked.HasValue && cbReference.IsChecked.Value) query += "p.Reference AS 'Akte', ";
            // With "hours" this becomes ROUND(SUM(...) / 3600, 2); the seconds are cast to FLOAT
            // so the division keeps its fraction.
            query += string.Format("ROUND( SUM( CAST( DATEDIFF(second, StartTime, EndTime) AS FLOAT) ) / {0}, {1}) AS 'Erfasste Stunden', ", Umrechnungsfaktor, Nachkommastellen);
            // Only records that have a matching row in tbl_recordTable through the LEFT JOIN count
            // here; all others add 0. This is the last SELECT item, so it has no trailing comma.
            query += string.Format("ROUND( SUM( CASE WHEN rt.Record_ID IS NOT NULL THEN CAST( DATEDIFF(second, StartTime, EndTime) AS FLOAT) ELSE CAST(0 AS FLOAT)END) / {0}, {1}) AS 'Davon Abgerechnet' ", Umrechnungsfaktor, Nachkommastellen);
            // The inner joins drop any time record whose user, project, client or category row is
            // missing.
            query += "FROM ((tbl_user usr INNER JOIN tbl_timerecords tr ON tr.User_ID=usr.ID) INNER JOIN tbl_projects p ON p.ID = tr.Project_ID) INNER JOIN tbl_clients c ON c.ID = p.Client_ID INNER JOIN tbl_category k ON k.ID = p.Category_ID LEFT JOIN tbl_recordTable rt ON tr.ID = rt.Record_ID ";
            // The range applies to the start time only, and records without an end time are left
            // out, as Notices_Click tells the user.
            query += "WHERE tr.StartTime BETWEEN @from AND @to AND EndTime IS NOT NULL ";
            // GROUP BY is added only when at least one box is checked; otherwise the query returns
            // one total row.
            if ( (cbResort.IsChecked.HasValue && cbResort.IsChecked.Value) || (cbLogin.IsChecked.HasValue && cbLogin.IsChecked.Value) || (cbName.IsChecked.HasValue && cbName.IsChecked.Value) || (cbKBz.IsChecked.HasValue && cbKBz.IsChecked.Value) || (cbKNr.IsChecked.HasValue && cbKNr.IsChecked.Value) || (cbProjekt.IsChecked.HasValue && cbProjekt.IsChecked.Value) || (cbReference.IsChecked.HasValue && cbReference.IsChecked.Value)) query += "GROUP BY ";
            if (cbResort.IsChecked.HasValue && cbResort.IsChecked.Value) query += "k.Caption,";
            if (cbLogin.IsChecked.HasValue && cbLogin.IsChecked.Value) query += "usr.Caption,";
            // The name column is a CASE over these three fields, so all three must be grouped.
            if (cbName.IsChecked.HasValue && cbName.IsChecked.Value) query += "usr.Title, usr.Forename, usr.Surname,";
            if (cbKBz.IsChecked.HasValue && cbKBz.IsChecked.Value) query += "c.Caption,";
            if (cbKNr.IsChecked.HasValue && cbKNr.IsChecked.Value) query += "c.ClientIdentifier,";
            if (cbProjekt.IsChecked.HasValue && cbProjekt.IsChecked.Value) query += "p.Caption,";
            if (cbReference.IsChecked.HasValue && cbReference.IsChecked.Value) query += "p.Reference,";
            // Removes the comma after the last GROUP BY column: Login and KBz give "GROUP BY
            // usr.Caption,c.Caption," which becomes "...c.Caption". Without grouping the query
            // ends in a space, and nothing is cut.
            if (query[query.Length - 1] == ',') query = query.Substring(0, query.Length - 1);

            // The dates are read here on the UI thread and captured by the worker lambda, which
            // must not touch the controls.
            DateTime? from = dtpFrom.SelectedDate;
            DateTime? to = dtpTo.SelectedDate;
            #endregion
            #region Asynchrone Abfrage

            // The query string is passed as the worker argument and read back as eW.Argument; the
            // texts and waitControl go to the wait display.
            Async.RunAsyncWait(
                (object sW, DoWorkEventArgs eW) =>
                {
                    DataTable tbl = new DataTable();
                    SqlDataAdapter adp = new SqlDataAdapter((string)eW.Argument, RENRAFEN.Properties.Settings.Default.tr4lConnectionString);
                    // An empty date picker binds NULL, and BETWEEN with NULL matches no row, so
                    // the result is empty.
                    adp.SelectCommand.Parameters.Add("@from", SqlDbType.DateTime).Value = (object)from ?? DBNull.Value;
                    adp.SelectCommand.Parameters.Add("@to", SqlDbType.DateTime).Value = (object)to ?? DBNull.Value;
                    // The adapter was built from a connection string, so Fill opens and closes its
                    // own connection.
                    adp.Fill(tbl);
                    eW.Result = tbl;
                },
                (object sC, RunWorkerCompletedEventArgs eC) =>
                {
                    // When the worker failed or returned nothing, the message shows the error if
                    // one was reported.
                    if (eC.Error == null && eC.Result != null)
                    {
                        // currentTable is replaced only on success; after a failure the previous
                        // table and grid content stay.
                        currentTable = (DataTable)eC.Result;
                        dGrid.ItemsSource = currentTable.DefaultView;
                    }
                    else
                    {
                        MessageBox.Show((eC.Error != null ? ("Es ist folgender Fehler aufgetreten: \r\n\r\n" + eC.Error.Message) : "Bei der Datenaufbereitung ist ein Fehler aufgetreten."), "Fehler beim Anwenden", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }, query, "Statistik wird aufbereitet...", "Bitte warten Sie, während der Server die gewünschte Statistik vorbereitet.", waitControl);
            #endregion
        }

        private void btnCbReset_Click(object sender, RoutedEventArgs e)
        {
            // These defaults match the defaults the constructor uses when nothing is stored.
            cbKBz.IsChecked = true;
            cbKNr.IsChecked = false;
            cbLogin.IsChecked = true;
            cbName.IsChecked = false;
            cbProjekt.IsChecked = false;
            cbReference.IsChecked = false;
            cbResort.IsChecked = false;
        }

        private void btnDtpReset_Click(object sender, RoutedEventArgs e)
        {
            // The range runs from midnight on the first day of the current month up to now.
            dtpFrom.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0);
            dtpTo.SelectedDate = DateTime.Now;
        }

        private void ExcelExportCb_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export is only possible after a fetch returned at least one row.
            e.CanExecute = currentTable != null && currentTable.Rows.Count > 0;
        }

        private void ExcelExportCb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The table name is later passed to the writer as the sheet name.
            currentTable.TableName = "Statistik " + DateTime.Now.ToString();
            // The save dialog starts in the last export folder, or on the desktop the first time;
            // an empty result means the user cancelled.
            string fileName = JB.IO.File.GetFileName("xlsx", "Excel-Arbeitsmappe (*.xlsx)|*.xlsx", JB.IO.File.DialogType.Save, JB.Modules.WindowPositioning.WindowPositionStorage.Current[this].GetWindowProperty<string>("LastLocation", Environment.GetFolderPath(Environment.SpecialFolder.Desktop)));

            if (string.IsNullOrWhiteSpace(fileName)) return;

            // The folder is remembered before the overwrite check, so it is kept even if the user
            // cancels afterwards.
            JB.Modules.WindowPositioning.WindowPositionStorage.Current[this].SetWindowProperty("LastLocation", System.IO.Path.GetDirectoryName(fileName));

            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(fileName))) Directory.CreateDirectory(Path.GetDirectoryName(fileName));

                if (File.Exists(fileName))
                {
                    // No is the default button. Yes deletes the existing file, No opens the save
                    // dialog again, and Cancel ends the export.
                    switch (MessageBox.Show(string.Format("Am angegebenen Speicherort existiert bereits eine Datei:\r\n{0}\r\n\r\nMöchten Sie diese überschreiben?", fileName), "Datei exisitiert bereits", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No))
                    {
                        case MessageBoxResult.Yes:
                            File.Delete(fileName);
                            break;
                        case MessageBoxResult.No:
                            // The recursive call runs a whole new export, so this call must return
                            // instead of writing too.
                            this.ExcelExportCb_Executed(sender, e);
                            return;
                        case MessageBoxResult.Cancel:
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating the folder or deleting the old file stops the export
                // before anything is written.
                MessageBox.Show(string.Format("Es ist ein unerwarteter Fehler aufgetreten.\r\nDer Speichervorgang wird abgebrochen.\r\nFehler: {0}\r\n\r\nStacktrace:{1}", ex.Message, ex.StackTrace), "Ausnahmefehler", MessageBoxButton.OK);
                return; //Abbruch
            }
            try
            {
                // Writes the whole table to the chosen path, with the table name as the sheet
                // name.
                JB.External.File.Writer.Excel.DataTableToXLSXWithType(currentTable, fileName, currentTable.TableName, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Es ist ein unerwarteter Fehler aufgetreten: " + ex.Message);
            }
            // If the user setting asks for it, the shell opens the file in the program registered
            // for .xlsx.
            if (UserConfig.Current.isOpenExcel)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(fileName) { ErrorDialog = true, UseShellExecute = true }); //Excel-Tabelle im Standard-Programm öffnen
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Beim Öffnen ist folgender Fehler aufgetreten:\r\n\r\n" + ex.Message, "Fehler beim Öffnen", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void PrintCb_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Printing uses the same rule as export: a fetched table with at least one row.
            e.CanExecute = currentTable != null && currentTable.Rows.Count > 0;
        }

        private void PrintCb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // This local variable hides the field and reads the table through the grid's DataView,
            // which was set together with the field in the fetch.
            DataTable currentTable = ((DataView)dGrid.ItemsSource).Table;
            if (currentTable.Columns.Count > 0)
            {
                // Without an installed printer the preview is not opened, and the user is pointed
                // to the Excel export instead.
                if (!TR4L.PRINT2.PrintManager.HasPrinters())
                {
                    MessageBox.Show("Auf Ihrem Computer ist derzeit kein Drucker installiert.\r\nBitte installieren Sie einen Drucker, bevor Sie die Druckvorschau starten. Alternativ zum Druck können Sie Ihre Aufzeichnungen nach Excel exportieren.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                PrintingApiGridWindow gridWin = new PrintingApiGridWindow();
                // The window is shown first and given the table afterwards.
                gridWin.Show();
                gridWin.setData(currentTable);
            }
        }

        private void Notices_Click(object sender, RoutedEventArgs e)
        {
            // The notes describe the query: the range refers to StartTime, records without EndTime
            // are skipped, and the sums are only ROUNDed.
            MessageBox.Show("Hinweise:\r\nDie Zeitspanne bezieht sich immer auf den Startzeitpunkt der Aufzeichnung.\r\nNicht abgeschlossene Aufzeichnungen werden übergangen.\r\nEs wird nicht kaufmännisch gerechnet.", "Hinweise", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
