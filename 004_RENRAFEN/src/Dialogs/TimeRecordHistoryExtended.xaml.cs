/*
 * Shows the authenticated user's time records between two picked dates and lets the user edit,
 * delete and save them. Loading runs on waitControl's background worker: it empties the old list,
 * fills a fresh typed table, then adds its rows one at a time to an ObservableCollection on the UI
 * thread. After a successful load, the table's change and delete events are hooked so that
 * changedRows collects every edited row. Saving unhooks those events, disables the list, updates
 * the collected rows in the background and then re-hooks them. SaveOnDesire asks about unsaved
 * changes before a reload or a close, and closeAfterSave and loadAfterSave carry that intent
 * across the asynchronous save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENRAFEN;
using RENRAFEN.Properties ;

namespace RENRAFEN.Dialogs
{
    /// <summary>
    /// Interaction logic for TimeRecordHistoryExtended.xaml
    /// </summary>
    public partial class TimeRecordHistoryExtended : TR4LWindow
    {
        public static RoutedCommand DeleteButtonCommand = new RoutedCommand();
        /// <summary>
        /// Holds the table from the last successful load. It is null before the first load and
        /// after a cancelled or failed one, and SaveChangedRows does nothing while it is null.
        /// </summary>
        tr4lData.tbl_timerecordsDataTable DataTable;
        DateTime? LoadThatDate;
        /// <summary>
        /// Set by Save-and-Close. The save completion closes the window while this is true, and a
        /// failed save resets it so the window stays open.
        /// </summary>
        bool closeAfterSave;
        /// <summary>
        /// Set when a load is requested while a save is still running. The save completion reloads
        /// only if the save had no error, and it always clears the flag.
        /// </summary>
        bool loadAfterSave;

        #region IsVirtualizationEnabled

        /// <summary>
        /// IsVirtualizationEnabled enables/disables the virtualization of the itemscontrol.
        /// </summary>
        public bool IsVirtualizationEnabled
        {
            get { return (bool)GetValue(IsVirtualizationEnabledProperty); }
            set { SetValue(IsVirtualizationEnabledProperty, value); }
        }

        /// <summary>
        /// The DependencyProperty for IsVirtualizationEnabled.  Flags:              Can be used in animations or styles.
        /// Default Value: false
        /// </summary>
        public static readonly DependencyProperty IsVirtualizationEnabledProperty = DependencyProperty.Register("IsVirtualizationEnabled", typeof(bool), typeof(TimeRecordHistoryExtended), new FrameworkPropertyMetadata(false));

        #endregion

        public TimeRecordHistoryExtended(DateTime ApplyThatDate)
        {
            this.InitializeComponent();
            LoadThatDate = ApplyThatDate;
            // Unlike the default constructor, this one shows the whole of the given day instead of
            // the last 24 hours.
            this.SourceInitialized += new EventHandler(this.SourceInitializedWithDateApplied);
            (this.itemsControl.Items as INotifyCollectionChanged).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.itemsControl_CollectionChanged);
        }
        void SourceInitializedWithDateApplied(object sender, EventArgs e)
        {
            // The picked range keeps only the date part. For example, a given time of 14:30
            // becomes 00:00:00 to 23:59:59 of the same day.
            dtpStartTime.SelectedDate = new DateTime(LoadThatDate.Value.Year,
                LoadThatDate.Value.Month, LoadThatDate.Value.Day, 0, 0, 0);
            dtpEndTime.SelectedDate = new DateTime(LoadThatDate.Value.Year,
                LoadThatDate.Value.Month, LoadThatDate.Value.Day, 23, 59, 59);
            // On this first call changedRows is still null and the list is enabled, so no prompt
            // appears and LoadDesiredRows starts at once.
            btnLoad_Click(sender, null);


            // The window closes when the user holds neither edit right. The load request above has
            // already been made by then.
            if (!UserSecurity.HasAccessToAnyOrShoutDenied(
                new string[] { "AllowEditAllUsersTimeRecords",
                       "AllowEditOwnTimeRecords"}))
            {
                Close();
            }
        }

        public TimeRecordHistoryExtended()
        {
            InitializeComponent();
            this.SourceInitialized += new EventHandler(TimeRecordHistory_SourceInitialized);
            ((INotifyCollectionChanged)itemsControl.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(itemsControl_CollectionChanged);
        }

        void TimeRecordHistory_SourceInitialized(object sender, EventArgs e)
        {
            // The start keeps the current time of day. For example, 09:15 now gives 09:15 on the
            // previous day as the start.
            dtpStartTime.SelectedDate = DateTime.Now - new TimeSpan(1, 0, 0, 0);
            dtpEndTime.SelectedDate = DateTime.Now;
            btnLoad_Click(sender, null);

            if (!UserSecurity.HasAccessToAnyOrShoutDenied(
                new String[] { "AllowEditAllUsersTimeRecords",
                        "AllowEditOwnTimeRecords"}))
            {
                this.Close();
            }
        }

        /// <summary>
        /// The getter reads ItemsSource, but the setter assigns DataContext, the same property that
        /// LoadDesiredRows fills with the row collection.
        /// </summary>
        public object ItemSource
        {
            get
            {
                return itemsControl.ItemsSource;
            }
            set
            {
                itemsControl.DataContext = value;
            }
        }

        /// <summary>
        /// This function scrolls to the latest item.
        /// 
        /// </summary>
        private void itemsControl_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // This handler runs on every Add during a load, so the list follows the rows as they
            // stream in. An empty list has nothing to scroll to.
            if (itemsControl.Items.Count < 1)
                return;
            try
            {
                // Items[Count - 1] is the newest row. Any exception from scrolling is swallowed.
                itemsControl.ScrollIntoView(itemsControl.Items[itemsControl.Items.Count - 1]);
            }
            catch { }
        }

        private void DeleteButtonCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Before the window has loaded, CanExecute keeps its default of false.
            if (IsLoaded)
                e.CanExecute = itemsControl.SelectedItems.Count > 0;
        }

        private void DeleteButtonCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Either of the two delete rights is enough.
            if (!UserSecurity.HasAccessToAnyOrShoutDenied(
                new String[] { "AllowDeleteOwnRecords",
                        "AllowTimeRecordDelete"}))
                return;

            ObservableCollection<DataRowView> Collection = itemsControl.DataContext as ObservableCollection<DataRowView>;
            // The selection is copied first because removing rows from the collection changes
            // SelectedItems while the loop is still running.
            Object[] array = new object[itemsControl.SelectedItems.Count];
            itemsControl.SelectedItems.CopyTo(array, 0);
            foreach (DataRowView o in array)
            {
                // Delete only marks the row in DataTable and raises its deleted event, which adds
                // the row to changedRows. The database changes only when the rows are saved.
                o.Delete();
                Collection.Remove(o);
            }
        }

        private void InitializeTable()
        {
            // Both events go to one handler, so edits and deletions are collected alike. This runs
            // after every successful load and after every save completes.
            DataTable.tbl_timerecordsRowChanged += new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
            DataTable.tbl_timerecordsRowDeleted += new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
        }

        private void TruncateTable()
        {
            // Removal works with a new delegate instance because delegates with the same target
            // and method compare equal.
            DataTable.tbl_timerecordsRowChanged -= new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
            DataTable.tbl_timerecordsRowDeleted -= new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
        }

        /// <summary>
        /// Stays null until the first successful load. It holds each changed row only once.
        /// </summary>
        List<tr4lData.tbl_timerecordsRow> changedRows;

        void DataTable_tbl_timerecordsRowChanged(object sender, tr4lData.tbl_timerecordsRowChangeEvent e)
        {
            // The Contains check stops a row that changes several times from being collected
            // twice.
            if (changedRows.Contains(e.Row) == false)
                changedRows.Add(e.Row);
        }

        private bool AreThereChangedRows()
        {
            return changedRows != null && changedRows.Count > 0;
        }

        /// <summary>
        /// Returns a value indicating if the user cancels the Process.
        /// </summary>
        /// <returns></returns>
        private bool SaveOnDesire()
        {
            // Returns true only when the user picks Cancel. Yes starts an asynchronous save and
            // returns before that save has finished, while No leaves the changes unsaved.
            if (!AreThereChangedRows())
                return false;

            var q = MessageBox.Show("Es liegen nicht gespeicherte Änderungen vor. Möchten Sie diese Änderungen speichern?"
                , " ", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (q == System.Windows.MessageBoxResult.Yes)
                SaveChangedRows();
            return q == System.Windows.MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Saves all changed rows to the database.
        /// </summary>
        private void SaveChangedRows()
        {
            if (DataTable == null || changedRows == null || changedRows.Count == 0)
                return;

            // The handlers are unhooked first so that row events raised while the adapter writes
            // and commits the rows cannot add to the list the worker is reading.
            TruncateTable();
            // The disabled list also marks a running save, and btnLoad_Click checks for it.
            itemsControl.IsEnabled = false;

            //Speichern im Hintergrund da mir das Neuanordnen der CanExecuteHandler zu aufwendig erscheint

            waitControl.IsCancelEnabled = false;
            // The argument passed in is the changedRows list itself. Update returns the number of
            // affected rows, but the completion handler never reads that value.
            waitControl.RunAsync((s, ee) =>
            {
                List<tr4lData.tbl_timerecordsRow> ChangesArgument = ee.Argument as List<tr4lData.tbl_timerecordsRow>;
                ee.Result =
                    new tr4lDataTableAdapters.tbl_timerecordsTableAdapter().Update(ChangesArgument.ToArray());
            },
                (ss, eee) =>
                {
                    if (eee.Error != null)
                    {
                        // On failure changedRows keeps its rows, so the user can try saving again.
                        closeAfterSave = false;
                        MessageBox.Show("Die Änderungen konnten nicht gespeichert werden.\r\n\r\n" + eee.Error.Message,
                            " ", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                        changedRows.Clear();
                    InitializeTable();
                    itemsControl.IsEnabled = true;
                    if (closeAfterSave)
                        Close();
                    else if (loadAfterSave && eee.Error == null)
                        LoadDesiredRows();
                    loadAfterSave = false;
                }, changedRows);
        }

        /// <summary>
        /// This helper structure holds the arguments of the background download.
        /// </summary>
        internal class DownloadArgs
        {
            public DateTime From;
            public DateTime To;
            public long UserId;
        }

        /// <summary>
        /// Loads and displays all rows correspondending to the Users choice
        /// in the dateTimePickers.
        /// </summary>
        private void LoadDesiredRows()
        {

            // hideLB stays visible for the whole load and is collapsed in both completion
            // branches.
            hideLB.Visibility = System.Windows.Visibility.Visible;

            waitControl.Content = "Bitte warten Sie während Ihre Daten aufbereitet werden.\r\n\r\nDieser Vorgang kann einige Sekunden dauern.";
            // Cancellation is checked once per row in the loop below.
            waitControl.IsCancelEnabled = true;

            //In einen Hintergrunthread umgelagert, da immer die ersten x-Rows stark verzögert sind
            waitControl.RunAsync((s, ee) =>
            {
                // Invoke runs synchronously on the UI thread, so the old rows are gone before the
                // fetch starts. The return only ends this lambda.
                Dispatcher.Invoke(new Action(() =>
                {
                    //Altes DataContext löschen
                    if (itemsControl.DataContext == null)
                        return;

                    ((ObservableCollection<DataRowView>)itemsControl.DataContext).Clear();
                    itemsControl.DataContext = null;
                })); 
                //Abholen der Daten

                BackgroundWorker w = s as BackgroundWorker;
                DownloadArgs Arguments = ee.Argument as DownloadArgs;
                tr4lData.tbl_timerecordsDataTable table = new tr4lData.tbl_timerecordsDataTable();
                new tr4lDataTableAdapters.tbl_timerecordsTableAdapter().FillByUserAndStartTimeBetween(table,
                    Arguments.From, Arguments.To, Arguments.UserId);
                // Result is set before the row loop, so a completed load hands this table to the
                // completion handler.
                ee.Result = table;

                ObservableCollection<DataRowView> Collection = new ObservableCollection<DataRowView>();
                Dispatcher.Invoke(new Action<object>((bam) =>
                {
                    // An empty collection is bound before any rows are added, so the list fills as
                    // the rows arrive.
                    itemsControl.DataContext = bam;
                }), Collection);

                int count = 0;
                foreach (DataRowView row in table.DefaultView)
                {
                    // count is incremented first, so the last row reports 100. For example, row 50
                    // of 200 gives 25.0, which is reported as 25.
                    double perc = (double)(++count) / ((double)table.Rows.Count) * 100.0;

                    w.ReportProgress(Convert.ToInt32(perc));

                    // After a cancel, the rows added so far stay visible until the completion
                    // handler sets DataContext to null.
                    if (w.CancellationPending)
                    {
                        ee.Cancel = true;
                        break;
                    }

                    Dispatcher.Invoke(new Action<DataRowView>((bam) =>
                                {
                                    Collection.Add(bam);
                                }), row);

                    // This adds 3 ms per row. For example, 1000 rows take at least 3 seconds.
                    System.Threading.Thread.Sleep(3);
                }
            },
                (ss, eee) =>
                {
                    // Result is not read in this branch. On a cancel or an error, the table and
                    // the list are both cleared.
                    if (eee.Cancelled || eee.Error != null)
                    {
                        DataTable = null;
                        itemsControl.DataContext = null;
                        hideLB.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        // The new table is hooked and changedRows starts empty, so only edits made
                        // after this load are saved.
                        DataTable = eee.Result as tr4lData.tbl_timerecordsDataTable;
                        InitializeTable();
                        changedRows = new List<tr4lData.tbl_timerecordsRow>();
                        hideLB.Visibility = System.Windows.Visibility.Collapsed;
                    }
                },
                new DownloadArgs() { From = dtpStartTime.SelectedDate.Value, To = dtpEndTime.SelectedDate.Value, 
                    UserId = UserSecurity.Users.AuthenticatedUser.ID });

        }

        /// <summary>
        /// Loads all rows correspondending to the Users choice in the dateTimePickers.
        /// </summary>
        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Cancel in the prompt stops the load.
            if (SaveOnDesire())
                return;

            // A save started by the prompt is still running; the load follows once it has completed.
            if (!itemsControl.IsEnabled)
            {
                loadAfterSave = true;
                return;
            }

            LoadDesiredRows();
        }

        private void window_Closing(object sender, CancelEventArgs e)
        {
            // Only Cancel in the prompt keeps the window open.
            e.Cancel = SaveOnDesire();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // After the list is cleared, AreThereChangedRows returns false, so the prompt in
            // window_Closing does not appear.
            if (changedRows != null)
                changedRows.Clear();
            Close();
        }

        private void commandSave_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveChangedRows();
        }

        private void commandSave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The Save command is enabled only while there are collected changes.
            e.CanExecute = AreThereChangedRows();
        }

        /// <summary>
        /// The save runs in the background and the window closes once it has completed.
        /// </summary>
        private void commandSaveAndClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // With nothing to save, or with no loaded table, the window closes at once.
            if (AreThereChangedRows() && DataTable != null)
            {
                closeAfterSave = true;
                SaveChangedRows();
                return;
            }

            Close();
        }
    }
}
