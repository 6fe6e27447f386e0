/*
 * Shows one time record in a dialog for editing. It looks up the record's project and that
 * project's client to colour the header and pick readable text colours, and fills the comment and
 * the start and end pickers from the row. Save is enabled only while both times are set and the
 * start is before the end. Save copies the edited values onto the row and writes them through the
 * record adapter, while Delete marks the row deleted and writes that. Both end with a true dialog
 * result, refresh the main window's client and project list, and close. Cancel closes with a false
 * result and leaves the row unchanged.
 */
using System;
using System.Windows;
using System.Windows.Input;

using RENRAFEN.tr4lDataTableAdapters;

using TaldaRio.WPF.UI;
using System.Windows.Media;

namespace RENRAFEN
{
    /// <summary>
    /// Interaction logic for ConflictManagerDialog.xaml
    /// </summary>
    public partial class ConflictManagerDialog : TR4LWindow
    {
        long ProjectID;
        /// <summary>
        /// The caller's row object itself, so edits and deletion made here are visible to whoever
        /// passed it in.
        /// </summary>
        tr4lData.tbl_timerecordsRow Row;

        tbl_timerecordsTableAdapter RecordAdapter = new tbl_timerecordsTableAdapter() { ClearBeforeFill = true };

        tbl_projectsTableAdapter ProjectAdapter = new tbl_projectsTableAdapter() { ClearBeforeFill = true };
        tbl_clientsTableAdapter ClientAdapter = new tbl_clientsTableAdapter() { ClearBeforeFill = true };

        #region Maintenance

        public ConflictManagerDialog(tr4lData.tbl_timerecordsRow _row)
        {
            InitializeComponent();

            this.Owner = App.MainWindowInstance;

            ProjectID = _row.Project_ID;
            Row = _row;

            // The database lookups and field filling run when the window's source is initialized,
            // not in the constructor.
            SourceInitialized += ConflictManagerDialog_SourceInitialized;
        }

        void ConflictManagerDialog_SourceInitialized(object sender, EventArgs e)
        {
            SourceInitialized += ConflictManagerDialog_SourceInitialized;

            // Takes the first row of each lookup, so the project and its client must exist or the
            // [0] index throws.
            tr4lData.tbl_projectsDataTable ProjectTable = ProjectAdapter.GetDataByID(ProjectID);
            Color BGC = General.ConvertColorHtmlString(ClientAdapter.GetDataByID(ProjectTable[0].Client_ID)[0].Color);

            Projekt.Text = RecordManager.GetProjektName(ProjectID);
            // The text colour is derived from the client colour used as the header background, so
            // the labels stay legible on it.
            Projekt.Foreground = new SolidColorBrush(General.GetReadableForegroundColor(BGC));

            Akte.Text = RecordManager.GetProjektReference(ProjectID);
            Akte.Foreground = new SolidColorBrush(General.GetReadableForegroundColor(BGC));

            Head.Background = new SolidColorBrush(BGC);

            TB.Text = Row.Comment;
            StartTime.SelectedDate = Row.StartTime;
            EndTime.SelectedDate = Row.EndTime;
        }

        #endregion

        #region Command

        public static RoutedCommand SaveCommand = new RoutedCommand();
        public static RoutedCommand DeleteCommand = new RoutedCommand();
        public static RoutedCommand CancelCommand = new RoutedCommand();

        private void CancelCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void DeleteCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SaveCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DateTime? STime = StartTime.SelectedDate;
            DateTime? ETime = EndTime.SelectedDate;

            // Strict less-than means equal times also disable saving, e.g. start 09:00 and end
            // 09:00 turn both borders red.
            if (STime != null && ETime != null && STime < ETime)
            {
                StartTimeBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
                EndTimeBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);

                e.CanExecute = true;
            }
            else
            {
                StartTimeBorder.BorderBrush = new SolidColorBrush(Colors.Red);
                EndTimeBorder.BorderBrush = new SolidColorBrush(Colors.Red);

                e.CanExecute = false;
            }
        }

        private void CancelCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void DeleteCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Delete only marks the row as deleted, and the following Update sends that deletion
            // to the database.
            Row.Delete();
            RecordAdapter.Update(Row);

            this.DialogResult = true;

            App.MainWindowInstance.UpdateClientAndProjectList();

            this.Close();
        }

        private void SaveCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Row.Comment = TB.Text;
            // The casts rely on Save executing only after CanExecute has confirmed that both dates
            // are set.
            Row.StartTime = (DateTime)StartTime.SelectedDate;
            Row.EndTime = (DateTime)EndTime.SelectedDate;

            RecordAdapter.Update(Row);

            this.DialogResult = true;

            App.MainWindowInstance.UpdateClientAndProjectList();

            this.Close();
        }

        #endregion
    }
}
