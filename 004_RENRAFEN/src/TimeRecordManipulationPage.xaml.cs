/*
 * Lets the user edit, delete, add, print and export the time records of one project. The records
 * are shown and saved by the TRCList list control. The constructor gives TRCList the project ID
 * and a back-reference to this page. The Loaded handler then attaches to the host window, binds
 * Ctrl+N, loads the status list in the background and checks edit permissions. OK, Cancel and
 * window closing all go through TRCList's save logic, so unsaved changes are either saved or the
 * close is cancelled. Print and Excel commands build their data either from every listed record or
 * from the selected ones only.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.Data;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Controls;
using JB.GUI.WPF.Controls;
using TR4L.PRINT2;
using JB;
using JB.Threading;
using RENRAFEN;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für TimeRecordManipulationPage.xaml
    /// </summary>

    public partial class TimeRecordManipulationPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Static routed commands shared by every instance of the page; each is handled by a
        /// matching *_Executed method here and enabled by a *_CanExecute(d) method.
        /// </summary>
        public static RoutedCommand PrintAllCommand = new RoutedCommand();
        public static RoutedCommand PrintSelectedCommand = new RoutedCommand();
        public static RoutedCommand DeleteSelectedCommand = new RoutedCommand();
        public static RoutedCommand SaveCommand = new RoutedCommand();
        public static RoutedCommand OKCommand = new RoutedCommand();
        public static RoutedCommand CancelCommand = new RoutedCommand();
        public static RoutedCommand ExcelAllCommand = new RoutedCommand();
        public static RoutedCommand ExcelSelectedCommand = new RoutedCommand();
        public static RoutedCommand AddManualRecordCommand = new RoutedCommand();




        UserConfig userConfig = new UserConfig();


        /// <summary>
        /// Project color, applied to the host window's icon on load and passed to the print window.
        /// </summary>
        public System.Windows.Media.Color color;
        /// <summary>
        /// Project and client keys, passed unchanged to TRCList, the print data query and the Excel
        /// wrapper.
        /// </summary>
        public long ProjektID = 0;
        public long ClientID = 0;
        /// <summary>
        /// One exporter per page, reused by both export paths; its IsSuccessfull flag is read right
        /// after each export call.
        /// </summary>
        ExcelConverter exportToExcel = new ExcelConverter();

        private RecordManager RM;
        private MainWindow MW;
        private String ProjektName;
        private string AktenName;
        private String ClientName;


        #region clientprojectcomboboxdata
        /// <summary>
        /// Status rows sorted by caption; stays null until the background load started in the
        /// Loaded handler completes.
        /// </summary>
        public System.Data.DataView tbl_StatusView
        {
            get;
            internal set;
        }
        #endregion


        /// <summary>
        /// The caption sets the heading, and the reference is shown with printed and exported data
        /// as AktenName.
        /// </summary>
        public TimeRecordManipulationPage(long _ClientID, long _ProjectID, System.Windows.Media.Color _ProjectColor, string _ProjectCaption, string _ProjectReference)
        {
            InitializeComponent();
            color = _ProjectColor;
            // These locals take the current record manager and main window instance and are copied
            // into the fields of the same names below.
            var RM = RecordManager.CurrentRecordManager;
            var MW = App.MainWindowInstance;

            ClientID = _ClientID;
            ProjektID = _ProjectID;


            this.ProjektName = _ProjectCaption;
            this.AktenName = _ProjectReference;
            // Appends the caption to the title set in XAML, for example "Title" plus "Acme" gives
            // "Title: Acme".
            this.Title = this.Title + ": " + ProjektName;

            var _projectInfo = new RENRAFEN.tr4lDataTableAdapters.tbl_projectsTableAdapter();
            _projectInfo.Adapter.ContinueUpdateOnError = true;
            _projectInfo.ClearBeforeFill = true;
            // Expects the query to return at least one row; an empty result throws here, inside
            // the constructor, and the page is never created.
            this.ClientName = _projectInfo.GetClientNameByProjectID(ProjektID).Rows[0]["Caption"].ToString();
            this.RM = RM;
            this.MW = MW;

            // TRCList needs the project ID and this page before it loads, because save, delete and
            // print calls are routed through it.
            TRCList.ProjectID = _ProjectID;
            TRCList.CurrentPage = this;

            this.Loaded += TimeRecordManipulation_Loaded;
        }
        void TimeRecordManipulation_Loaded(object sender, RoutedEventArgs e)
        {
            // Window-specific setup happens only when the page is hosted in a TR4LClientWindow; in
            // any other host, closing the window does not trigger the save check.
            if (Window.GetWindow(this) is TR4LClientWindow)
            {
                (Window.GetWindow(this) as TR4LClientWindow).UpdateIconColor(this.color);
                Window.GetWindow(this).Title = "Zeiten bearbeiten - " + ProjektName;
                ((Window)(Window.GetWindow(this) as TR4LClientWindow)).Closing += TimeRecordManipulation_Closing;
            }


            // Ctrl+N opens the manual record dialog, subject to AddManualRecordCommand's
            // CanExecute test.
            var _keyBinding = new KeyBinding(AddManualRecordCommand, System.Windows.Input.Key.N, ModifierKeys.Control);
            this.InputBindings.Add(_keyBinding);



            // The first callback fetches the status table into ee.Result; the second receives it
            // as eee.Result, sorts it and binds it to the status menu.
            Async.Run((object ss, DoWorkEventArgs ee) =>
            {
                ee.Result = new tr4lDataTableAdapters.tbl_statusTableAdapter().GetData();
            }, (object sss, RunWorkerCompletedEventArgs eee) =>
            {
                tbl_StatusView = ((DataTable)eee.Result).DefaultView;
                tbl_StatusView.Sort = "Caption ASC";

                changeStatusList.DataContext = tbl_StatusView;
            });


            // The user needs either the all-users or the own-records edit right; with neither, a
            // message is shown and the host window is closed right after loading.
            if (!UserSecurity.HasAccessToAny("AllowEditAllUsersTimeRecords", "AllowEditOwnTimeRecords"))
            {
                MessageBox.Show("Sie haben keine Berechtigung zum Ändern Ihrer Zeiterfassungen.", "Zugriff verweigert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ((Window)(Window.GetWindow(this) as TR4LClientWindow)).Close();
            }

        }

        void TimeRecordManipulation_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Moves focus to the cancel button first, so that editing controls in the list lose
            // focus before the save check runs.
            changeFocus();

            // SaveOnDesire's result becomes Cancel: true keeps the window open, false lets it
            // close.
            e.Cancel = TRCList.SaveOnDesire();
        }

        private void ExcelAllCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAllexport();
        }
        /// <summary>
        /// Builds a fresh typed table from every listed row and exports it with the heading "Client
        /// - Project" and the file reference. The copy goes column by column, and a column is
        /// written only when the source value is not DBNull. Typed-row property getters throw on
        /// DBNull, so copying unconditionally would fail on any empty field.
        /// </summary>
        private void exportAll()
        {
            try
            {
                tr4lData.tbl_timerecordsDataTable _records = new tr4lData.tbl_timerecordsDataTable();
                foreach (object _item in TRCList.itemsControl.Items)
                {
                    // Each list item is expected to be a DataRowView; any other item makes
                    // _rowView null, and the resulting exception is shown by the catch below.
                    var _rowView = _item as DataRowView;
                    tr4lData.tbl_timerecordsRow _row = _rowView.Row as tr4lData.tbl_timerecordsRow;
                    tr4lData.tbl_timerecordsRow _newRow = _records.Newtbl_timerecordsRow();
                    if (_row["Comment"] != System.DBNull.Value)
                    {
                        _newRow.Comment = _row.Comment;
                    }
                    if (_row["EndTime"] != System.DBNull.Value)
                    {
                        _newRow.EndTime = _row.EndTime;
                    }
                    if (_row["ID"] != System.DBNull.Value)
                    {
                        _newRow.ID = _row.ID;
                    }
                    if (_row["Project_ID"] != System.DBNull.Value)
                    {
                        _newRow.Project_ID = _row.Project_ID;
                    }
                    if (_row["StartTime"] != System.DBNull.Value)
                    {
                        _newRow.StartTime = _row.StartTime;
                    }
                    if (_row["Status_ID"] != System.DBNull.Value)
                    {
                        _newRow.Status_ID = _row.Status_ID;
                    }
                    if (_row["TravelCosts"] != System.DBNull.Value)
                    {
                        _newRow.TravelCosts = _row.TravelCosts;
                    }
                    if (_row["TravelDisctance"] != System.DBNull.Value)
                    {
                        _newRow.TravelDisctance = _row.TravelDisctance;
                    }
                    if (_row["User_ID"] != System.DBNull.Value)
                    {
                        _newRow.User_ID = _row.User_ID;
                    }
                    _records.Addtbl_timerecordsRow(_newRow);
                }
                exportToExcel.exportSingleData(ExcelWrapper.wrapProject(this.ClientName + " - " + this.ProjektName, AktenName, _records, ClientID, ProjektID));
                // The exporter reports some failures through IsSuccessfull rather than by
                // throwing, so both paths show an error message.
                if (!exportToExcel.IsSuccessfull)
                {
                    MessageBox.Show("Beim Exportieren ist ein Problem aufgetreten.", "Fehler beim Export", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Thrown errors get the same message as a reported failure, with the exception
                // text appended.
                MessageBox.Show("Beim Exportieren ist ein Problem aufgetreten.\r\n\r" + "Fehler: " + ex.Message, "Fehler beim Export", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ExcelSelectedCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelSelectedexport();
        }
        /// <summary>
        /// Same copy-and-export steps as exportAll, but over the selected items only, in selection
        /// order; the heading and IDs are the same.
        /// </summary>
        private void exportSelected()
        {
            try
            {
                tr4lData.tbl_timerecordsDataTable _records = new tr4lData.tbl_timerecordsDataTable();
                foreach (object _item in TRCList.itemsControl.SelectedItems)
                {
                    var _rowView = _item as DataRowView;
                    tr4lData.tbl_timerecordsRow _row = _rowView.Row as tr4lData.tbl_timerecordsRow;
                    tr4lData.tbl_timerecordsRow _newRow = _records.Newtbl_timerecordsRow();
                    if (_row["Comment"] != System.DBNull.Value)
                    {
                        _newRow.Comment = _row.Comment;
                    }
                    if (_row["EndTime"] != System.DBNull.Value)
                    {
                        _newRow.EndTime = _row.EndTime;
                    }
                    if (_row["ID"] != System.DBNull.Value)
                    {
                        _newRow.ID = _row.ID;
                    }
                    if (_row["Project_ID"] != System.DBNull.Value)
                    {
                        _newRow.Project_ID = _row.Project_ID;
                    }
                    if (_row["StartTime"] != System.DBNull.Value)
                    {
                        _newRow.StartTime = _row.StartTime;
                    }
                    if (_row["Status_ID"] != System.DBNull.Value)
                    {
                        _newRow.Status_ID = _row.Status_ID;
                    }
                    if (_row["TravelCosts"] != System.DBNull.Value)
                    {
                        _newRow.TravelCosts = _row.TravelCosts;
                    }
                    if (_row["TravelDisctance"] != System.DBNull.Value)
                    {
                        _newRow.TravelDisctance = _row.TravelDisctance;
                    }
                    if (_row["User_ID"] != System.DBNull.Value)
                    {
                        _newRow.User_ID = _row.User_ID;
                    }
                    _records.Addtbl_timerecordsRow(_newRow);
                }
                exportToExcel.exportSingleData(ExcelWrapper.wrapProject(this.ClientName + " - " + this.ProjektName, AktenName, _records, ClientID, ProjektID));
                if (!exportToExcel.IsSuccessfull)
                {
                    MessageBox.Show("Beim Exportieren ist ein Problem aufgetreten.", "Fehler beim Export", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Beim Exportieren ist ein Problem aufgetreten.\r\n\r" + "Fehler: " + ex.Message, "Fehler beim Export", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void PrintAllCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PrintAll();
        }

        private void AddManualRecordCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Modal dialog that receives this page; the call blocks until the dialog is closed.
            var _w = new TimeRecordManualTimeRecord(this);
            _w.ShowDialog();
        }
        private void PrintSelectedCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PrintSelected();
        }

        private void DeleteSelectedCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Delegates deletion of the selected rows to the list's own handler, passing null for
            // both sender and arguments.
            this.TRCList.DropItemCommandBinding_Executed(null, null);
        }
        private void OKCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            changeFocus();

            // The handler is attached before the save starts, so a completion raised during
            // SaveChangedRows is still caught.
            this.TRCList.SaveCompletedEvent += TRCList_SaveCompletedEvent;

            this.TRCList.SaveChangedRows();
        }

        void TRCList_SaveCompletedEvent(object sender)
        {
            // Detaching first means a later OK adds only one handler. Removing the Closing handler
            // stops the save check from running again on a window that has just saved.
            this.TRCList.SaveCompletedEvent -= TRCList_SaveCompletedEvent;
            Window.GetWindow(this).Closing -= TimeRecordManipulation_Closing;
            Window.GetWindow(this).Close();
            // Refreshes the main window's client and project list after the window closes, so it
            // reflects the saved records.
            App.MainWindowInstance.UpdateClientAndProjectList();
        }

        /// <summary>
        /// Closing raises the Closing event, so unsaved changes still go through SaveOnDesire and
        /// can cancel the close.
        /// </summary>
        private void CancelCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            (Window.GetWindow(this) as TR4LClientWindow).Close();
        }

        /// <summary>
        /// Saves without closing. The main list is refreshed straight after SaveChangedRows
        /// returns, without waiting for SaveCompletedEvent.
        /// </summary>
        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            changeFocus();

            this.TRCList.SaveChangedRows();
            App.MainWindowInstance.UpdateClientAndProjectList();
        }
        /// <summary>
        /// With no printer installed, a hint suggesting Excel export is shown and nothing is
        /// printed; otherwise only the selected records go to print.
        /// </summary>
        private void PrintSelected()
        {
            if (!TR4L.PRINT2.PrintManager.HasPrinters())
            {
                MessageBox.Show(
                    "Auf Ihrem Computer sind aktuell keine Drucker installiert.\r\n" +
                    "Bitte installieren Sie einen Drucker, bevor Sie die Druckvorschau starten. " +
                    "Alternativ zum Druck können Sie Ihre Aufzeichnungen nach Excel exportieren.",
                    "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }
            DoPrint(true);
        }
        /// <summary>
        /// Same printer check as PrintSelected; DoPrint with no argument passes null, meaning every
        /// record.
        /// </summary>
        private void PrintAll()
        {
            if (!TR4L.PRINT2.PrintManager.HasPrinters())
            {
                MessageBox.Show(
                    "Auf Ihrem Computer sind aktuell keine Drucker installiert.\r\n" +
                    "Bitte installieren Sie einen Drucker, bevor Sie die Druckvorschau starten. " +
                    "Alternativ zum Druck können Sie Ihre Aufzeichnungen nach Excel exportieren.",
                    "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);

                return;
            }
            DoPrint();
        }
        private void ExcelAllexport()
        {
            exportAll();
        }
        private void ExcelSelectedexport()
        {
            exportSelected();
        }
        /// <summary>
        /// Passes null (all records) or true (selected records) to getPrintData along with the
        /// client and project IDs. A null or empty table shows a notice. Otherwise a non-modal
        /// print window opens in the project color, with the "Client - Project" heading and the
        /// file reference.
        /// </summary>
        private void DoPrint(Nullable<bool> _isSelected = null)
        {
            DataTable dt = this.TRCList.getPrintData(_isSelected, ClientID, ProjektID);
            if (dt != null && dt.Rows.Count > 0)
            {
                new TR4LPrintWindow(this.color)
                {
                    Heading = this.ClientName + " - " + this.ProjektName,
                    Reference = this.AktenName,
                    Data = PrintWrapper.WrapSingleProject(dt)
                }.Show();
            }
            else
            {
                MessageBox.Show("Keine Daten zum drucken vorhanden.");
            }
        }

        /// <summary>
        /// Before the page is loaded, CanExecute is left at its default of false; afterwards it is
        /// true only while the list has at least one item.
        /// </summary>
        private void ExcelAllCommandBinding_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsLoaded)
            {
                e.CanExecute = (TRCList.itemsControl.Items.Count > 0);
            }
        }

        private void AddManualRecordCommandBinding_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            // Without a user list or an authenticated user, CanExecute stays false.
            if (UserSecurity.Users == null || UserSecurity.Users.AuthenticatedUser == UserSecurity.UserInfo.NullUser)
            { 
                return; 
            }

            // Manual records are allowed unless the user carries the negative right that disables
            // them.
            e.CanExecute = !UserSecurity.NegativeHasAccess("DisableManuaelTimerecords");
        }

        /// <summary>
        /// Enabled only while at least one list item is selected.
        /// </summary>
        private void ExcelSelectedCommandBinding_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsLoaded)
            {
                e.CanExecute = (TRCList.itemsControl.SelectedItems.Count > 0);
            }
        }

        private void PrintAllCommandBinding_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsLoaded)
            {
                e.CanExecute = (TRCList.itemsControl.Items.Count > 0);
            }
        }
        /// <summary>
        /// Same selection test, for commands that act only on the selected records.
        /// </summary>
        private void SelectedCommandBinding_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsLoaded)
            {
                e.CanExecute = (TRCList.itemsControl.SelectedItems.Count > 0);
            }
        }

        /// <summary>
        /// Unconditionally enables whatever commands are bound to it.
        /// </summary>
        private void CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        /// <summary>
        /// Dispatcher.Invoke runs the focus change synchronously on the page's dispatcher thread,
        /// so the focus has moved by the time the callers save.
        /// </summary>
        public void changeFocus()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.cancelbtn.Focus();
            }));
        }

        /// <summary>
        /// Expects a menu item whose data context is a status row; any other sender or context is
        /// ignored. The status ID is read as a long, so a DBNull ID throws.
        /// </summary>
        private void btnChangeStatus_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.MenuItem))
            {
                return;
            }
            var _mi = sender as System.Windows.Controls.MenuItem;
            if (_mi.DataContext == null || !(_mi.DataContext is DataRowView))
            {
                return;
            }

            var _dr = (_mi.DataContext as DataRowView).Row;
            long _id = _dr.Field<long>("ID");
            TRCList.ChangeStatus(_id);
        }

        /// <summary>
        /// Save is enabled only when TRCList exists and reports changed rows.
        /// </summary>
        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.TRCList != null && this.TRCList.AreThereChangedRows();
        }

    }






}
