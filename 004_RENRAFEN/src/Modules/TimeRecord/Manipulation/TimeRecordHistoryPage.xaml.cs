/*
 * Shows one day's time records for the signed-in user in an editable list, saves edited or deleted
 * rows, and reloads the day on a background worker. Change and delete events on the bound table
 * collect touched rows into changedRows. Update passes that list to the worker, which writes it
 * back, fetches the records for the selected day and then rebinds the list and shows the day
 * total. RecordManager events lock, unlock, refresh or discard the view. A timer moves the date
 * picker forward at midnight, and closing the window stores the filter date and saves once more.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using JB;
using JB.Threading;
using TaldaRio.WPF.UI;

namespace RENRAFEN.Modules.TimeRecord.Manipulation
{

    /// <summary>
    /// Interaction logic for TimeRecordHistoryPage.xaml
    /// </summary>
    public partial class TimeRecordHistoryPage : Page
    {
        public static RoutedCommand DeleteButtonCommand = new RoutedCommand();

        private tr4lData _tr4lDataSet;
        /// <summary>
        /// The first tick comes one second after midnight, and every tick after that is 24 hours
        /// apart; see InitializeAutomaticDayChanger.
        /// </summary>
        DispatcherTimer Timer;
        /// <summary>
        /// Set after the first failed load, so that the next failure throws instead of retrying; a
        /// successful load resets it.
        /// </summary>
        bool IsSecondTry = false;

        /// <summary>
        /// Rows edited or deleted since the last save, filled by the table events. The worker
        /// receives this same list object, not a copy. It is cleared after a successful load, or at
        /// once when Update is called without saving.
        /// </summary>
        List<tr4lData.tbl_timerecordsRow> changedRows = new List<tr4lData.tbl_timerecordsRow>();

        DateTime getToday()
        {
            return new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        }

        DateTime getYesterday()
        {
            return getToday() - new TimeSpan(1, 0, 0, 0);
        }

        void InitializeAutomaticDayChanger()
        {
            Timer = new DispatcherTimer();
            // One day plus one second, minus the current time of day, so the first tick falls at
            // 00:00:01. For example, at 22:30:00 the interval is 1:30:01.
            Timer.Interval = (new TimeSpan(1, 0, 0, 1) - new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
            Timer.Tick += new EventHandler(Timer_Tick);
            Timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // On the first tick the timer switches to a fixed 24-hour period; later ticks skip
            // this because the interval already matches.
            if (Timer.Interval != new TimeSpan(24, 0, 0))
            {
                Timer.Stop();
                Timer.Interval = new TimeSpan(24, 0, 0);
                Timer.Start();
            }

            // Raises the picker's upper limit so the new day can be chosen.
            FilterTimePicker.DisplayDateEnd = getToday();

            if (FilterTimePicker.SelectedDate.HasValue)
            {
                // Only a view that was still showing the previous day follows on to the new day;
                // an older date the user picked stays selected.
                if (FilterTimePicker.SelectedDate.Value == getYesterday())
                {
                    FilterTimePicker.SelectedDate = getToday();
                }
            }
        }

        void InitializeTable(tr4lData.tbl_timerecordsDataTable DataTable)
        {
            // Changes and deletions both go to the same handler, which records each row once.
            DataTable.tbl_timerecordsRowChanged += new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
            DataTable.tbl_timerecordsRowDeleted += new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
        }

        void TruncateTable(tr4lData.tbl_timerecordsDataTable DataTable)
        {
            // Removing with a new delegate instance works because delegate equality compares the
            // target and the method.
            DataTable.tbl_timerecordsRowChanged -= new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
            DataTable.tbl_timerecordsRowDeleted -= new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
        }

        void DataTable_tbl_timerecordsRowChanged(object sender, tr4lData.tbl_timerecordsRowChangeEvent e)
        {
            // The Contains check keeps a row in the list once, however many times it changes.
            if (!changedRows.Contains(e.Row)) { changedRows.Add(e.Row); }
        }

        public TimeRecordHistoryPage()
        {
            InitializeComponent();

            // The resource lookup comes after InitializeComponent, which loads the page's
            // resources.
            _tr4lDataSet = ((tr4lData)(this.FindResource("tr4lData")));

            // Loaded can fire each time the page is shown again. The one-time setup handler
            // removes itself, while the RecordManager subscriptions are added on every Loaded and
            // removed on every Unloaded, so they are never doubled.
            this.Loaded += TimeRecordHistoryPage_Loaded;
            this.Loaded += TimeRecordHistoryPage_RegisterEvents;
            this.Unloaded += TimeRecordHistoryPage_UnregisterEvents;

            ((INotifyCollectionChanged)itemsControl.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(itemsControl_CollectionChanged);
        }

        private void TimeRecordHistoryPage_UnregisterEvents(object sender, RoutedEventArgs e)
        {
            RecordManager.CurrentRecordManager.HistoryInvalidated -= CurrentRecordManager_HistoryInvalidated;
            RecordManager.CurrentRecordManager.HistoryUpdate -= CurrentRecordManager_HistoryUpdate;
            RecordManager.CurrentRecordManager.HistoryLocked -= CurrentRecordManager_HistoryLocked;
            RecordManager.CurrentRecordManager.HistoryUnlocked -= CurrentRecordManager_HistoryUnlocked;
        }

        private void TimeRecordHistoryPage_RegisterEvents(object sender, RoutedEventArgs e)
        {
            RecordManager.CurrentRecordManager.HistoryInvalidated += CurrentRecordManager_HistoryInvalidated;
            RecordManager.CurrentRecordManager.HistoryUpdate += CurrentRecordManager_HistoryUpdate;
            RecordManager.CurrentRecordManager.HistoryLocked += CurrentRecordManager_HistoryLocked;
            RecordManager.CurrentRecordManager.HistoryUnlocked += CurrentRecordManager_HistoryUnlocked;
        }

        private void TimeRecordHistoryPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes itself, so the window hook, the timer and the first load happen only
            // once even if the page is loaded again.
            this.Loaded -= TimeRecordHistoryPage_Loaded;

            Window.GetWindow(this).Closing += TimeRecordHistory_Closing;

            // Restores the date RecordManager cached from an earlier page, or falls back to today.
            FilterTimePicker.SelectedDate = RecordManager.CurrentRecordManager.HistoryFilterCache.HasValue ? RecordManager.CurrentRecordManager.HistoryFilterCache.Value : getToday();
            FilterTimePicker.DisplayDateEnd = getToday();

            InitializeAutomaticDayChanger();

            Update(true);

            UserSecurity.SetUIAccess(itemsControl, UserSecurity.UIAccessMode.Disabled, new string[] { "AllowEditOwnTimeRecords", "AllowEditAllUsersTimeRecords" });
        }

        void CurrentRecordManager_HistoryUnlocked(object sender, EventArgs e)
        {
            // Re-enables the page and reloads without saving, which drops any collected row
            // changes.
            this.IsEnabled = true;
            Update(false);
        }

        void CurrentRecordManager_HistoryLocked(object sender, EventArgs e)
        {
            // Repeated lock events are ignored. The first one saves pending changes and reloads
            // while the page stays disabled.
            if (!this.IsEnabled) { return; }
            this.IsEnabled = false;
            Update(true);
        }

        void CurrentRecordManager_HistoryUpdate(object sender, EventArgs e)
        {
            Update(true);
        }

        void CurrentRecordManager_HistoryInvalidated(object sender, EventArgs e)
        {
            // Invalidation throws away unsaved edits and reloads from the database.
            Update(false);
        }

        private void TimeRecordHistory_Closing(object sender, CancelEventArgs e)
        {
            // Keeps the filter date for the next page instance, stops the day timer and saves
            // pending changes with one last Update.
            RecordManager.CurrentRecordManager.HistoryFilterCache = FilterTimePicker.SelectedDate;
            if (Timer != null && Timer.IsEnabled)
            {
                Timer.Stop();
            }

            Update();
        }

        /// <summary>
        /// Saves the collected changes when DoSave is true, then reloads the selected day for the
        /// signed-in user. Before the worker starts, the list is unbound and the old table's events
        /// are unhooked, so edits to that table are no longer tracked. The completion callback
        /// binds and hooks up the new table.
        /// </summary>
        void Update(bool DoSave = true)
        {
            // Prepare async arguments
            TimeRecordHistoryAsyncArgs async_args = new TimeRecordHistoryAsyncArgs
            {
                FilterTime = FilterTimePicker.SelectedDate ?? getToday(),
                UserID = UserSecurity.Users.AuthenticatedUser.ID,
                ChangedRows = changedRows
            };

            // Discard pending changes if saving is not requested
            if (!DoSave) { async_args.ChangedRows.Clear(); }

            // Clean up data table
            if (itemsControl.DataContext != null)
            {
                // Unhooks the old table, so changes to it after it is replaced do not reach
                // changedRows.
                TruncateTable(((itemsControl.DataContext as DataView).Table as tr4lData.tbl_timerecordsDataTable));
                itemsControl.DataContext = null;
            }

            // Perform update asynchronously
            Async.RunAsyncWait(delegate(object s, DoWorkEventArgs e)
            {
                // Runs on a worker thread; teargs.ChangedRows is the page's changedRows field
                // itself.
                TimeRecordHistoryAsyncArgs teargs = (e.Argument as TimeRecordHistoryAsyncArgs);
                List<tr4lData.tbl_timerecordsRow> ExtChangedRows = teargs.ChangedRows;

                var da = new tr4lDataTableAdapters.tbl_timerecordsTableAdapter();
                // With ContinueUpdateOnError, a row that fails to update gets a row error and the
                // adapter carries on with the remaining rows instead of throwing.
                da.Adapter.ContinueUpdateOnError = true;

                if (ExtChangedRows.Count > 0)
                {
                    // Sends the inserts, edits and deletions of the collected rows to the database
                    // in one adapter call.
                    da.Update(ExtChangedRows.ToArray());
                }

                System.Threading.Thread.Sleep(300);

                // Any time on the selected date gives the bounds 00:00:00 to 23:59:59 of that
                // date, passed with the user ID.
                e.Result = da.GetDataByEndTimeBetweenAndUserWithColorAndProject(
                                                                            new DateTime(teargs.FilterTime.Year, teargs.FilterTime.Month, teargs.FilterTime.Day, 0, 0, 0),
                                                                            new DateTime(teargs.FilterTime.Year, teargs.FilterTime.Month, teargs.FilterTime.Day, 23, 59, 59),
                                                                            teargs.UserID);
            },

            delegate(object ss, RunWorkerCompletedEventArgs ee)
            {
                // A failure or an empty result gets one retry after 3.6 seconds with the same
                // DoSave. A second failure in a row throws on the UI thread, because only a
                // success resets IsSecondTry.
                if (ee.Error != null || ee.Result == null)
                {
                    if (IsSecondTry == false)
                    {
                        IsSecondTry = true;
                        Async.Run((a, b) => { Thread.Sleep(3600); }, (aa, bb) => { Update(DoSave); });
                        return;
                    }
                    else
                    {
                        throw ee.Error ?? new Exception("Fehler beim Datendownload. Überprüfen Sie Ihre Netzwerkverbindung und Ihren SQL-Server.");
                    }
                }

                // Tracked rows are cleared only here, so a failed run keeps them for the retry.
                changedRows.Clear();

                IsSecondTry = false;
                itemsControl.DataContext = (ee.Result as tr4lData.tbl_timerecordsDataTable).DefaultView;
                TimeSpan sum = new TimeSpan();
                // Adds EndTime minus StartTime for every row of the day. For example, rows
                // 08:00–12:00 and 13:00–17:30 add up to 8:30.
                foreach (var element in (ee.Result as tr4lData.tbl_timerecordsDataTable).Rows)
                {
                    sum += (element as tr4lData.tbl_timerecordsRow).EndTime - (element as tr4lData.tbl_timerecordsRow).StartTime;
                }

                // The format shows days, hours and minutes, so 8:30 appears as "Σ: 0:08:30".
                tBTagesErgebnis.Text = string.Format("Σ: {0:%d}:{0:hh}:{0:mm}", sum);

                // Hooks up the new table so that later edits are collected for the next save.
                InitializeTable(((itemsControl.DataContext as DataView).Table as tr4lData.tbl_timerecordsDataTable));

                if (App.MainWindowInstance != null) { App.MainWindowInstance.UpdateClientAndProjectList(); }

            }, async_args, null, null, this.waitControl);
        }

        void itemsControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps the last item in view whenever the list changes; an empty list has nothing to
            // scroll to.
            if (itemsControl.Items.Count < 1) { return; }

            try
            {
                itemsControl.ScrollIntoView(itemsControl.Items[itemsControl.Items.Count - 1]);
            }
            catch { }
        }

        private void DeleteButtonCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Until the page is loaded, CanExecute keeps its default value.
            if (this.IsLoaded)
            {
                e.CanExecute = itemsControl.SelectedItems.Count > 0 ? true : false;
            }
        }

        private void DeleteButtonCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The user needs at least one of the two rights, or nothing is deleted.
            if (!UserSecurity.HasAccessToAnyOrShoutDenied(new string[] { "AllowDeleteOwnRecords", "AllowTimeRecordDelete" }))
            { return; }

            if (MessageBox.Show("Möchten Sie wirklich die gewählten Einträge löschen?", "Bestätigung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            { return; }

            // The selection is copied first, because deleting rows removes them from the view and
            // so changes SelectedItems while the loop runs.
            var slibings = new Object[itemsControl.SelectedItems.Count];
            itemsControl.SelectedItems.CopyTo(slibings, 0);

            foreach (var element in slibings)
            {
                ((DataRowView)element).Row.Delete();
            }

            // Saving sends the deletions, which the RowDeleted handler collected, to the database
            // and then reloads the day.
            Update();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void ItemDateChanged(object sender)
        {
            FrameworkElement elem = (sender as FrameworkElement);

            // Start and Ende are looked up inside the template instance that contains the sender,
            // so each row checks its own pair.
            DateTimePicker start = (DateTimePicker)itemsControl.ItemTemplate.FindName("Start", (FrameworkElement)elem.TemplatedParent);
            DateTimePicker end = (DateTimePicker)itemsControl.ItemTemplate.FindName("Ende", (FrameworkElement)elem.TemplatedParent);

            // Both pickers get a 1-pixel border when both dates are set and Ende is before Start;
            // otherwise they have no border.
            start.BorderThickness = (end.SelectedDate < start.SelectedDate && start.SelectedDate != null && end.SelectedDate != null) ? new Thickness(1) : new Thickness(0);

            end.BorderThickness = (end.SelectedDate < start.SelectedDate && start.SelectedDate != null && end.SelectedDate != null) ? new Thickness(1) : new Thickness(0);
        }

        private void ItemDateLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement elem = (sender as FrameworkElement);

            DateTimePicker start = (DateTimePicker)itemsControl.ItemTemplate.FindName("Start", (FrameworkElement)elem.TemplatedParent);
            DateTimePicker end = (DateTimePicker)itemsControl.ItemTemplate.FindName("Ende", (FrameworkElement)elem.TemplatedParent);

            // Pickers load one by one, so the check runs only once both are found in the row's
            // template.
            if (start != null && end != null)
            {
                ItemDateChanged(sender);
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement elem = (sender as FrameworkElement);

            CheckBox checky = (CheckBox)itemsControl.ItemTemplate.FindName("checky", (FrameworkElement)elem.TemplatedParent);

            // Clicking the border toggles the row's checkbox; an indeterminate (null) state counts
            // as unchecked, so it becomes checked.
            checky.IsChecked = !(checky.IsChecked.HasValue ? checky.IsChecked.Value : false);
        }

        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            // Hands over to the history command of the first open MainWindow and does nothing if
            // none is open.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is MainWindow)
                {
                    (window as MainWindow).ExtHistoryBinding_Executed(this, null);
                    break;
                }
            }
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moving focus off an editor makes its default LostFocus bindings write their values
            // back before the button acts.
            btnRefresh.Focus();
        }

        /// <summary>
        /// Writes each keystroke to the bound source at once instead of waiting for focus loss.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as TextBox).GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void FilterTimePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Caches the date for later pages and reloads, saving pending edits from the day that
            // was shown before.
            RecordManager.CurrentRecordManager.HistoryFilterCache = FilterTimePicker.SelectedDate;
            Update();
        }
    }
}
