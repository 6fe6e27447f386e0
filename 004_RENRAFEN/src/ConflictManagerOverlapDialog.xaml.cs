/*
 * Shows two overlapping time records side by side, each under a header with its project name,
 * project reference and client colour. The user can resolve the overlap by editing times and
 * comments and saving, by deleting one or both records, or by splitting the enclosing record
 * around the enclosed one. The constructor stores the overlap group and the tolerance span, and
 * the controls are filled only once the window's source is initialised. CanExecute handlers enable
 * each command from the current picker values. Save, delete and split write rows through the time
 * record adapter and refresh the main window. Every action, cancel included, sets DialogResult and
 * closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TaldaRio.WPF.UI;

namespace RENRAFEN
{
    public partial class ConflictManagerOverlapDialog : TR4LWindow
    {
        /// <summary>
        /// Project of Row1 and of Row2, copied in the constructor so the header lookups do not go
        /// back to the rows.
        /// </summary>
        private long ProjectID1;
        private long ProjectID2;

        /// <summary>
        /// Each adapter clears its target table before filling it, so every GetDataByID call
        /// returns only the newly fetched rows.
        /// </summary>
        private tr4lDataTableAdapters.tbl_timerecordsTableAdapter RecordAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_timerecordsTableAdapter() { ClearBeforeFill = true };
        private tr4lDataTableAdapters.tbl_projectsTableAdapter ProjectAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_projectsTableAdapter() { ClearBeforeFill = true };
        private tr4lDataTableAdapters.tbl_clientsTableAdapter ClientAdapter = new RENRAFEN.tr4lDataTableAdapters.tbl_clientsTableAdapter() { ClearBeforeFill = true };

        /// <summary>
        /// Tolerance used by check(): if record 1's end and record 2's start lie closer together
        /// than this span, the two records may be saved even though they touch or slightly overlap.
        /// </summary>
        private TimeSpan Spanne;
        private ConflictManager.OverlapGroup Rows;

        /// <summary>
        /// The overlap group's rows are edited in place by the save, split and delete handlers, so
        /// the caller sees the changed rows after the dialog closes.
        /// </summary>
        public ConflictManagerOverlapDialog(ConflictManager.OverlapGroup _Rows, TimeSpan _Spanne)
        {
            this.InitializeComponent();
            this.Owner = App.MainWindowInstance;
            this.Rows = _Rows;
            this.Spanne = _Spanne;

            this.ProjectID1 = _Rows.Row1.Project_ID;
            this.ProjectID2 = _Rows.Row2.Project_ID;

            this.SourceInitialized += new EventHandler(ConflictManagerDialog_SourceInitialized); 
        }

        /// <summary>
        /// Fills both headers and both editors. Each project lookup takes row [0], so it expects
        /// the project and its client to exist. The text colour is derived from the client colour
        /// so that it stays readable on the header background.
        /// </summary>
        private void ConflictManagerDialog_SourceInitialized(object sender, EventArgs e)
        {
            this.SourceInitialized += new EventHandler(ConflictManagerDialog_SourceInitialized);

            tr4lData.tbl_projectsDataTable ProjectsDT = ProjectAdapter.GetDataByID(ProjectID1);
            System.Windows.Media.Color ClientColor = General.ConvertColorHtmlString(ClientAdapter.GetDataByID(ProjectsDT[0].Client_ID)[0].Color);
            this.Projekt.Text = RecordManager.GetProjektName(this.ProjectID1);
            this.Projekt.Foreground = new SolidColorBrush(General.GetReadableForegroundColor(ClientColor));
            this.Akte.Text = RecordManager.GetProjektReference(this.ProjectID1);
            this.Akte.Foreground = new SolidColorBrush(General.GetReadableForegroundColor(ClientColor));
            this.Head.Background = new SolidColorBrush(ClientColor);

            
            tr4lData.tbl_projectsDataTable ProjectsDT2 = ProjectAdapter.GetDataByID(ProjectID2);
            System.Windows.Media.Color ClientColor2 = General.ConvertColorHtmlString(ClientAdapter.GetDataByID(ProjectsDT2[0].Client_ID)[0].Color);
            this.Projekt2.Text = RecordManager.GetProjektName(this.ProjectID2);
            this.Projekt2.Foreground = new SolidColorBrush(General.GetReadableForegroundColor(ClientColor2));
            this.Akte2.Text = RecordManager.GetProjektReference(this.ProjectID2);
            this.Akte2.Foreground = new SolidColorBrush(General.GetReadableForegroundColor(ClientColor2));
            this.Head2.Background = new SolidColorBrush(ClientColor2);

            // The pickers start with the stored times, and the CanExecute handlers evaluate them
            // from then on.
            this.TB.Text = Rows.Row1.Comment;
            StartTime.SelectedDate = Rows.Row1.StartTime;
            EndTime.SelectedDate = Rows.Row1.EndTime;

            this.TB2.Text = Rows.Row2.Comment;
            StartTime2.SelectedDate = Rows.Row2.StartTime;
            EndTime2.SelectedDate = Rows.Row2.EndTime;
        }


        /// <summary>
        /// Split is offered only when one record fully contains the other. For example, Row1
        /// 9:00–12:00 and Row2 10:00–11:00 satisfy the first clause. A null picker date makes each
        /// lifted comparison false, which disables the command.
        /// </summary>
        private void SplitCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.StartTime.SelectedDate <= this.StartTime2.SelectedDate && this.EndTime.SelectedDate >= this.EndTime2.SelectedDate) || (this.StartTime.SelectedDate >= this.StartTime2.SelectedDate && this.EndTime.SelectedDate <= this.EndTime2.SelectedDate);
        }
        private void CancelCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void DeleteCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Delete needs at least one record ticked; both may be ticked.
            e.CanExecute = (cb1.IsChecked == true || cb2.IsChecked == true);
        }
        /// <summary>
        /// Besides enabling Save, this colours all four picker borders red or transparent. The
        /// colour is updated each time WPF requeries the command.
        /// </summary>
        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.StartTime.SelectedDate <= this.EndTime.SelectedDate && this.StartTime2.SelectedDate <= this.EndTime2.SelectedDate && check())
            {
                StartTimeBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                EndTimeBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                StartTimeBorder2.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                EndTimeBorder2.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                e.CanExecute = true;
            }
            else
            {
                StartTimeBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                EndTimeBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                StartTimeBorder2.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                EndTimeBorder2.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
                e.CanExecute = false;
            }
        }
        /// <summary>
        /// Returns false when the records still overlap. Example with Spanne of 1 minute, Row1
        /// 9:00–10:30 and Row2 10:00–11:00: EndTime minus StartTime2 is 30 minutes, so the rules
        /// run, and the second rule rejects the pair. With Row1 ending at 10:00, both differences
        /// are 0, which is below the span, so the pair is accepted.
        /// </summary>
        private bool check()
        {
            // Only record 1's end and record 2's start are measured, in either direction. A null
            // date makes the comparison false and skips the rules. With a zero span one difference
            // is always at least zero, so the rules always run.
            if ((this.StartTime2.SelectedDate - this.EndTime.SelectedDate) >= this.Spanne || (this.EndTime.SelectedDate - this.StartTime2.SelectedDate) >= this.Spanne)
            {
                // Record 1 starts before record 2 ends and runs past that end.
                if (this.StartTime.SelectedDate < this.EndTime2.SelectedDate)
                {
                    if (this.EndTime.SelectedDate > this.EndTime2.SelectedDate) return false;
                }
                // Record 1 crosses the start of record 2.
                if (this.StartTime.SelectedDate < this.StartTime2.SelectedDate)
                {
                    if (this.EndTime.SelectedDate > this.StartTime2.SelectedDate) return false;
                }
                // Record 1 contains record 2; the next rule covers the reverse case.
                if (this.StartTime.SelectedDate <= this.StartTime2.SelectedDate)
                {
                    if (this.EndTime.SelectedDate >= this.EndTime2.SelectedDate) return false;
                }
                if (this.StartTime.SelectedDate >= this.StartTime2.SelectedDate)
                {
                    if (this.EndTime.SelectedDate <= this.EndTime2.SelectedDate) return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Cuts the enclosing record into two pieces around the enclosed one. Example: Row1
        /// 9:00–12:00 containing Row2 10:00–11:00 gives Row1 9:00–10:00, Row2 unchanged, and a new
        /// record 11:00–12:00 that carries Row1's project, status, user and comment.
        /// </summary>
        private void SplitCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The new row goes into a fresh data set, so only that row is inserted when its table
            // is saved.
            tr4lData tr4lData = new tr4lData();
            tr4lData.tbl_timerecordsRow NewRecord = tr4lData.tbl_timerecords.Newtbl_timerecordsRow();

            // When both ranges are equal, this branch is the one taken.
            if (this.StartTime.SelectedDate <= this.StartTime2.SelectedDate && this.EndTime.SelectedDate >= this.EndTime2.SelectedDate)
            {
                NewRecord.StartTime = this.EndTime2.SelectedDate.Value;
                NewRecord.EndTime = this.EndTime.SelectedDate.Value;
                Rows.Row1.EndTime = this.StartTime2.SelectedDate.Value;
                NewRecord.Comment = this.TB.Text;
                NewRecord.Project_ID = Rows.Row1.Project_ID;
                // The typed Status_ID property throws on a null column, so the column is checked
                // through the indexer first.
                if (Rows.Row1["Status_ID"] != System.DBNull.Value) NewRecord.Status_ID = Rows.Row1.Status_ID;
                NewRecord.User_ID = Rows.Row1.User_ID;

                Rows.Row1.Comment = this.TB.Text;
                Rows.Row1.StartTime = this.StartTime.SelectedDate.Value;
                Rows.Row2.Comment = this.TB2.Text;
                Rows.Row2.StartTime = this.StartTime2.SelectedDate.Value;
                Rows.Row2.EndTime = this.EndTime2.SelectedDate.Value;
                // If the new piece would start in the same minute as the original start, it is
                // moved one minute later.
                if (ToMinuteDate(NewRecord.StartTime) == ToMinuteDate(this.StartTime.SelectedDate.Value)) NewRecord.StartTime = NewRecord.StartTime.AddMinutes(1);
            }
            else
            {
                NewRecord.StartTime = this.EndTime.SelectedDate.Value;
                NewRecord.EndTime = this.EndTime2.SelectedDate.Value;
                Rows.Row2.EndTime = this.StartTime.SelectedDate.Value;
                NewRecord.Comment = this.TB2.Text;
                NewRecord.Project_ID = Rows.Row2.Project_ID;
                if (Rows.Row2["Status_ID"] != System.DBNull.Value) NewRecord.Status_ID = Rows.Row2.Status_ID;
                NewRecord.User_ID = Rows.Row2.User_ID;

                Rows.Row2.Comment = this.TB2.Text;
                Rows.Row2.StartTime = this.StartTime2.SelectedDate.Value;
                Rows.Row1.Comment = this.TB.Text;
                Rows.Row1.StartTime = this.StartTime.SelectedDate.Value;
                Rows.Row1.EndTime = this.EndTime.SelectedDate.Value;
                if (ToMinuteDate(NewRecord.StartTime) == ToMinuteDate(this.StartTime2.SelectedDate.Value)) NewRecord.StartTime = NewRecord.StartTime.AddMinutes(1);
            }
            // The two existing rows are written first, then the new row is inserted by updating
            // its table.
            RecordAdapter.Update((System.Data.DataRow)Rows.Row1);
            RecordAdapter.Update((System.Data.DataRow)Rows.Row2);
            tr4lData.tbl_timerecords.Addtbl_timerecordsRow(NewRecord);
            RecordAdapter.Update(tr4lData.tbl_timerecords);

            // DialogResult can only be set when the window was opened with ShowDialog.
            this.DialogResult = true;
            Update();
            this.Close();
        }
        private void CancelCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Delete only marks each row as deleted; the adapter call then removes it from the
        /// database. Either row or both may be removed.
        /// </summary>
        private void DeleteCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.cb1.IsChecked == true)
            {
                Rows.Row1.Delete();
                RecordAdapter.Update((System.Data.DataRow)Rows.Row1);
            }
            if (this.cb2.IsChecked == true)
            {
                Rows.Row2.Delete();
                RecordAdapter.Update((System.Data.DataRow)Rows.Row2);
            }

            this.DialogResult = true;
            Update();
            this.Close();
        }
        /// <summary>
        /// Copies both editors back into the rows and writes each row separately. It relies on Save
        /// being enabled, which means all four dates passed the non-null comparisons.
        /// </summary>
        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Rows.Row1.Comment = this.TB.Text;
            Rows.Row1.StartTime = this.StartTime.SelectedDate.Value;
            Rows.Row1.EndTime = this.EndTime.SelectedDate.Value;
            RecordAdapter.Update((System.Data.DataRow)Rows.Row1);

            Rows.Row2.Comment = this.TB2.Text;
            Rows.Row2.StartTime = this.StartTime2.SelectedDate.Value;
            Rows.Row2.EndTime = this.EndTime2.SelectedDate.Value;
            RecordAdapter.Update((System.Data.DataRow)Rows.Row2);

            this.DialogResult = true;
            Update();
            this.Close();
        }


        /// <summary>
        /// Drops seconds and sub-second ticks, so the split can compare times to the minute.
        /// </summary>
        DateTime ToMinuteDate(DateTime Date) { return new DateTime(Date.Year, Date.Month, Date.Day, Date.Hour, Date.Minute, 0, 0); }
        /// <summary>
        /// Reloads the main window's record history and its client and project list so that they
        /// show the changed rows.
        /// </summary>
        void Update()
        {
            App.MainWindowInstance.RM.UpdateTimeRecordHistoryRecords();
            App.MainWindowInstance.UpdateClientAndProjectList();
        }

        /// <summary>
        /// Static command objects that identify the dialog's four actions, shared by all instances
        /// of the dialog.
        /// </summary>
        public static RoutedCommand SaveCommand = new RoutedCommand();
        public static RoutedCommand DeleteCommand = new RoutedCommand();
        public static RoutedCommand CancelCommand = new RoutedCommand();
        public static RoutedCommand SplitCommand = new RoutedCommand();
    }
}
