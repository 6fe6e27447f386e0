/*
 * Shows the time records of one project in a WPF list, lets the user filter, edit, delete, add and
 * re-status them, and writes the changes back to the database. Records are loaded on a worker
 * thread: the filter string is built on the UI thread, and the worker fills a fresh table and
 * filters its default view. Edits are not written straight away. Row events on the loaded table
 * collect added, changed and deleted rows in changedRows until SaveChangedRows sends them through
 * a table adapter and raises SaveCompletedEvent. Dropping a drag from another instance saves both
 * controls first, then moves the other list's selected records to this control's ProjectID with
 * batched SQL updates, then reloads both lists.
 */
using JB;
using TaldaRio.WPF.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.tr4lDataTableAdapters;
using System.Windows.Input;
using JB.Threading;
using JB.GUI.WPF.Controls;
using System.ComponentModel;
using System.Globalization;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für TimeRecordManipulationControl.xaml
    /// </summary>
    public partial class TimeRecordManipulationControl : UserControl, INotifyPropertyChanged
    {
        #region local classes

        /// <summary>
        /// Carries input from the UI thread to the load worker. The filter is computed before the
        /// worker starts because building it reads controls that belong to the UI thread.
        /// </summary>
        internal class LoadDesiredRowsArgs
        {
            public long Project_ID;
            public String Filter;
        }


        /// <summary>
        /// Carries the worker's result back to the completion callback. View is the table's
        /// DefaultView with the RowFilter already applied.
        /// </summary>
        internal class LoadDesiredRowsResultArgs
        {
            public DataView View;
            public tr4lData.tbl_timerecordsDataTable Table;
        }

        #endregion
        #region delegate/events/INotfyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when something has subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Gets/sets select/unselect all state.
        /// </summary>
        public virtual Boolean? IsAllSelected
        {
            get { return isAllSelected; }
            set
            {
                // Equal values return early, so the checkbox bound to this property gets no
                // notification echo.
                if (isAllSelected == value)
                    return;
                isAllSelected = value;
                this.NotifyPropertyChanged("IsAllSelected");
            }
        }

        /// <summary>
        /// Maps the list selection onto the tri-state IsAllSelected: none selected gives false,
        /// every item selected gives true, anything between gives null. For example, 3 of 10 items
        /// selected gives null. An empty list has 0 selected and so gives false.
        /// </summary>
        private void CheckIsMultiSelected()
        {
            if (itemsControl.SelectedItems.Count == 0)
            {
                IsAllSelected = false;
            }
            else
            {
                if (itemsControl.SelectedItems.Count == itemsControl.Items.Count)
                {
                    IsAllSelected = true;
                }
                else
                {
                    IsAllSelected = null;
                }
            }

        }

        /// <summary>
        /// The select-all checkbox reuses the command handlers and passes null event args. Those
        /// handlers never read their args.
        /// </summary>
        private void CBSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            this.SelectAllCommandBinding_Executed(sender, null);
        }

        private void CBSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            this.SelectNoneCommandBinding_Executed(sender, null);
        }

        #endregion
        #region Properties

        public long UserID
        {
            get { return (long)GetValue(UserIDProperty); }
            set { SetValue(UserIDProperty, value); }
        }

        /// <summary>
        /// Used as the project whose records are loaded, the project of rows created by AddItem,
        /// and the target project when records are dragged onto this control. Defaults to -1.
        /// </summary>
        public long ProjectID
        {
            get { return (long)GetValue(ProjectIDProperty); }
            set { SetValue(ProjectIDProperty, value); }
        }

        /// <summary>
        /// Exposes the status table, which is filled when the control loads.
        /// </summary>
        public DataView tbl_statusView
        {
            get { return tr4lData.tbl_status.DefaultView; }
        }

        /// <summary>
        /// Maps to the list's DataContext. LoadDesiredRows replaces the DataContext with its
        /// filtered view, so a value set here lasts only until the next load.
        /// </summary>
        public Object ItemSource
        {
            get { return itemsControl.DataContext; }
            set { itemsControl.DataContext = value; }
        }
        #endregion
        #region Dependency Properties

        public static DependencyProperty UserIDProperty = DependencyProperty.Register("UserID", typeof(long), typeof(TimeRecordManipulationControl), new FrameworkPropertyMetadata(-1L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static DependencyProperty ProjectIDProperty = DependencyProperty.Register("ProjectID", typeof(long), typeof(TimeRecordManipulationControl), new FrameworkPropertyMetadata(-1L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Holds the summed duration text. SumSelection writes it after each successful load.
        /// </summary>
        public static DependencyProperty ErgebnisStringProperty = DependencyProperty.Register("ErgebnisString", typeof(string), typeof(TimeRecordManipulationControl), new PropertyMetadata(String.Empty));

        #endregion
        #region Variables

        tr4lDataTableAdapters.tbl_userTableAdapter tbl_userAdapter;
        /// <summary>
        /// Holds the lookup tables (status, user) filled on Loaded. Loaded time records live in
        /// their own table, not in this dataset.
        /// </summary>
        tr4lData tr4lData = new tr4lData();
        /// <summary>
        /// The table from the most recent load. It is null before the first load and after a
        /// cancelled load.
        /// </summary>
        tr4lData.tbl_timerecordsDataTable table = null;
        /// <summary>
        /// DefaultView of table with the current RowFilter. The list is bound to this view.
        /// </summary>
        DataView view = null;
        /// <summary>
        /// Rows added, changed or deleted since the last successful save. The list is recreated
        /// empty on every successful load and is null before the first one.
        /// </summary>
        List<tr4lData.tbl_timerecordsRow> changedRows;

        Boolean? isAllSelected = false;

        /// <summary>
        /// Contract data used by getRoundingMinutes to find the rounding for print output.
        /// </summary>
        Modules.Billing.Internal.ContractsRated ContractsRatedTable = new ContractsRated();

        #endregion

        #region commands

        /// <summary>
        /// Routed commands. Their CanExecute and Executed handlers are defined further down in this
        /// class.
        /// </summary>
        public static RoutedCommand SelectAllCommand = new RoutedCommand();
        public static RoutedCommand SelectNoneCommand = new RoutedCommand();
        public static RoutedCommand InvertSelectionCommand = new RoutedCommand();
        public static RoutedCommand AddItemCommand = new RoutedCommand();
        public static RoutedCommand DropItemCommand = new RoutedCommand();


        #endregion
        #region ctor/load/unload/dispose stuff

        public TimeRecordManipulationControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(TimeRecordManipulationList_Loaded);
            Unloaded += new RoutedEventHandler(TimeRecordManipulationControl_Unloaded);

            ((System.Collections.Specialized.INotifyCollectionChanged)itemsControl.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(TimeRecordManipulationList_CollectionChanged);
        }

        /// <summary>
        /// Unhooks the row-tracking handlers and disposes the current table when the control leaves
        /// the visual tree.
        /// </summary>
        void TimeRecordManipulationControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.TruncateTable();
        }




        void TimeRecordManipulationList_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the AllowEditAllUsersTimeRecords right to the user group panel before the
            // filter lists are bound.
            UserSecurity.SetUIAccess(GroupAnwender, "AllowEditAllUsersTimeRecords");


            {
                var adap = new tr4lDataTableAdapters.tbl_statusTableAdapter();
                adap.Fill(tr4lData.tbl_status);
            }

            this.tbl_userAdapter = new tr4lDataTableAdapters.tbl_userTableAdapter();
            // The user table is kept in a field because getPrintData refills it through the same
            // field.
            this.tbl_userAdapter.Fill(tr4lData.tbl_user);

            DateTime newest = default(DateTime);
            DateTime oldest = default(DateTime);

            Boolean first = true;

            // When the list already holds rows, the date filters are seeded from them. For
            // example, rows 08:00–09:00 and 07:30–10:00 give a start filter of 07:30 and an end
            // filter of 10:00. The variable newest ends up holding the smallest StartTime and
            // oldest the largest EndTime.
            if (itemsControl.Items.Count > 0)
            {


                foreach (DataRowView itm in itemsControl.Items)
                {
                    // The first row seeds both bounds. The comparisons below then run against it
                    // harmlessly.
                    if (first == true)
                    {
                        newest = (DateTime)itm.Row["StartTime"];
                        oldest = (DateTime)itm.Row["EndTime"];
                        first = false;
                    }
                    if ((DateTime)itm.Row["StartTime"] < newest)
                    {
                        newest = (DateTime)itm.Row["StartTime"];
                    }

                    if ((DateTime)itm.Row["EndTime"] > oldest)
                    {
                        oldest = (DateTime)itm.Row["EndTime"];
                    }


                }
                StartFilterTime.SelectedDate = newest;
                EndFilterTime.SelectedDate = oldest;

            }
            else
            {
                // With an empty list, the filters span from midnight today to the current moment.
                StartFilterTime.SelectedDate = DateTime.Today;
                EndFilterTime.SelectedDate = DateTime.Now;
            }

            AnwenderListe.BindData(tr4lData.tbl_user, "Caption", "");
            // All users and all statuses start checked, so the first load applies no user or
            // status restriction beyond the rights check in getFilterString.
            AnwenderListe.IsAllChecked = true;

            StatusListe.BindData(tr4lData.tbl_status, "Caption", "");
            StatusListe.IsAllChecked = true;


            // Restores the left expander from the per-window stored setting, defaulting to
            // collapsed. ExpanderLeft_Expanded writes the value back.
            ExpanderLeft.IsExpanded = JB.Modules.WindowPositioning.WindowPositionStorage.Current[Window.GetWindow(this)].GetWindowProperty<bool>("ExpanderLeftIsExpanded", false);

            // The first load runs only after the filter controls are set, because getFilterString
            // reads them.
            LoadDesiredRows();
        }

        /// <summary>
        /// Builds a DataView RowFilter expression. Every clause is appended with a leading " AND"
        /// and the first one is stripped afterwards. For example, statuses 2 and 5 plus an active
        /// start filter give "Status_ID IN (2, 5)  AND StartTime &gt;= #...#". If nothing is
        /// selected or checked the result is empty, and the view then shows every loaded row.
        /// </summary>
        private String getFilterString()
        {
            String ret = String.Empty;
            if (StatusListe.SelectedItems.Count > 0)
            {
                String s = String.Empty;
                foreach (SelectionItem itm in StatusListe.SelectedItems)
                {
                    // Collects the selected status IDs as "id, id, " and trims the trailing
                    // separator below. An empty status selection adds no clause, so it does not
                    // filter by status.
                    s += String.Format("{0}, ", ((DataRow)itm.Data)["ID"]);
                }
                if (s.EndsWith(", "))
                    s = s.Substring(0, s.Length - 2);

                ret += String.Format(" AND Status_ID IN ({0}) ", s);
            }

            if (StartzeitFiltern.IsChecked == true)
            {
                // Dates go between # delimiters in invariant-culture format, which is the literal
                // form DataColumn expressions parse.
                ret += " AND StartTime >= " + String.Format(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, "#{0}#", StartFilterTime.SelectedDate);
            }

            if (EndzeitFiltern.IsChecked == true)
            {
                ret += " AND EndTime <= " + String.Format(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, "#{0}#", EndFilterTime.SelectedDate);
            }

            // Without the right to edit all users' records, the user list is ignored and only the
            // authenticated user's rows pass the filter.
            if (!UserSecurity.HasAccess("AllowEditAllUsersTimeRecords"))
            {
                // nur den angemeldeten Benutzer filtern
                ret += String.Format(" AND User_ID IN ({0}) ", UserSecurity.Users.AuthenticatedUser.ID);
            }
            else
            {
                if (AnwenderListe.SelectedItems.Count > 0)
                {
                    String s = String.Empty;
                    foreach (SelectionItem itm in AnwenderListe.SelectedItems)
                    {
                        s += String.Format("{0}, ", ((DataRow)itm.Data)["ID"]);
                    }
                    if (s.EndsWith(", "))
                        s = s.Substring(0, s.Length - 2);

                    ret += String.Format(" AND User_ID IN ({0}) ", s);
                }

            }

            if (ret.StartsWith(" AND"))
            {
                // Removes the four characters of the first " AND". The leading space that follows
                // it is harmless in the expression.
                ret = ret.Substring(4, ret.Length - 4);
            }
            
            if (ret.StartsWith(" OR"))
            {
                ret = ret.Substring(3, ret.Length - 3);
            }

            return ret;
        }

        /// <summary>
        /// Runs on the worker thread. It creates its own adapter and touches no controls, so it can
        /// be static.
        /// </summary>
        private static tr4lData.tbl_timerecordsDataTable getDataTable(long Project_ID)
        {
            return new tr4lDataTableAdapters.tbl_timerecordsTableAdapter().GetDataByProjectAndEndTimeNotNullAndNotFactured(Project_ID);
        }

        /// <summary>
        /// Routes both row-changed and row-deleted events into the change tracker. It must run
        /// after changedRows is created, because the handler adds to that list.
        /// </summary>
        private void InitializeTable()
        {
            if (table == null)
                return;

            table.tbl_timerecordsRowChanged += new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
            table.tbl_timerecordsRowDeleted += new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
        }

        /// <summary>
        /// Detaches the tracker and disposes the table. Removing with a new delegate instance works
        /// because delegates compare by target and method. SaveChangedRows calls this before
        /// handing changedRows to the worker thread, so row events raised during the update do not
        /// reach the list the worker is reading.
        /// </summary>
        private void TruncateTable()
        {
            if (table == null)
                return;

            table.tbl_timerecordsRowChanged -= new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
            table.tbl_timerecordsRowDeleted -= new tr4lData.tbl_timerecordsRowChangeEventHandler(DataTable_tbl_timerecordsRowChanged);
            table.Dispose();
        }

        void DataTable_tbl_timerecordsRowChanged(object sender, tr4lData.tbl_timerecordsRowChangeEvent e)
        {
            // Only Add, Delete and Change count as user edits. Commit and the other actions are
            // ignored.
            if (e.Action != DataRowAction.Add && e.Action != DataRowAction.Delete && e.Action != DataRowAction.Change)
                return;

            // Each row is tracked once, however often it changes. A deleted row stays in the list
            // in Deleted state, so the adapter update sends a DELETE for it.
            if (!changedRows.Contains(e.Row))
                changedRows.Add(e.Row);
        }

        /// <summary>
        /// Sums EndTime minus StartTime over every row the filtered view shows. ToTable copies the
        /// filtered rows, and the list selection plays no part. For example, 27 h 5 min formats as
        /// "Σ: 1:03:05" (days, hours, minutes).
        /// </summary>
        private void SumSelection()
        {
            TimeSpan gesamt = new TimeSpan(0);
            DataTable dt = view.ToTable();
            foreach (DataRow rw in dt.Rows)
            {
                gesamt += rw.Field<DateTime>("EndTime") - rw.Field<DateTime>("StartTime");
            }

            SetValue(ErgebnisStringProperty, String.Format("Σ: {0:%d}:{0:hh}:{0:mm}", gesamt));
        }
        #endregion

        #region Public Methods



        public bool AreThereChangedRows()
        {
            // Returns false before the first load, when the list is still null.
            return changedRows != null && changedRows.Count > 0;
        }

        /// <summary>
        /// Zeigt ein Frage ob änderungen gespeichert werden sollen, sofern es änderungenen gibt
        /// </summary>
        /// <returns>True, wenn der Vorgang abgebrochen werden sollte</returns>
        public bool SaveOnDesire()
        {
            // With nothing pending, no question is asked and the caller proceeds.
            if (AreThereChangedRows() == false)
                return false;

            var result = MessageBox.Show("Es liegen nicht gespeicherte Änderungen vor. Möchten Sie diese Änderungen speichern?", " ", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // This starts an asynchronous save, so the method may return while the save is
                // still running. Answering No keeps changedRows as they are and lets the caller
                // proceed.
                SaveChangedRows();
            }

            return result == MessageBoxResult.Cancel;
        }
        /// <summary>
        /// Speichert die bearbeiteten Zeilen
        /// </summary>
        public void SaveChangedRows()
        {
            CurrentPage.changeFocus();

            // keine Zeilen zum speichern
            if (table == null || changedRows == null || changedRows.Count == 0)
            {
                RaiseSaveCompleted();
                return;
            }

            // Änderungen in die Datenbank schreiben
            TruncateTable();

            // The disabled list doubles as the "save running" flag that btnApplyFilter_Click
            // checks.
            itemsControl.IsEnabled = false;
            WaitControl wait = CurrentPage.waitControl;

            // Abbrechen nicht möglich. Schreibvorgänge nach einem cancel führen zu inkonsistenzen in der Datenbank
            wait.IsCancelEnabled = false;

            // The worker receives changedRows as its argument and writes them through the adapter
            // Update. The completion callback runs afterwards and re-hooks the tracker in both
            // outcomes.
            wait.RunAsync(

                delegate(object s, DoWorkEventArgs ee)
                {
                    List<tr4lData.tbl_timerecordsRow> rws = (List<tr4lData.tbl_timerecordsRow>)ee.Argument;
                    ee.Result = new tr4lDataTableAdapters.tbl_timerecordsTableAdapter().Update(rws.ToArray());
                },
                delegate(object ss, RunWorkerCompletedEventArgs eee)
                {
                    if (eee.Error != null)
                    {
                        // Whatever waited for this save (closing, a drag move, a reload) must not
                        // run on a later save.
                        SaveCompletedEvent = null;
                        // On failure changedRows is kept, so the same rows are sent again by the
                        // next save.
                        InitializeTable();
                        itemsControl.IsEnabled = true;
                        MessageBox.Show(eee.Error.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // The list is cleared only after a successful update, and before completion is
                    // raised, so waiters see no pending changes.
                    changedRows.Clear();
                    InitializeTable();
                    itemsControl.IsEnabled = true;
                    RaiseSaveCompleted();
                },
            changedRows
        );
        }
        /// <summary>
        /// Subscribers in this class detach themselves when they run, so each one reacts to a
        /// single save.
        /// </summary>
        public delegate void SaveCompletedDelegate(Object sender);
        public event SaveCompletedDelegate SaveCompletedEvent;
        private void RaiseSaveCompleted()
        {
            if (SaveCompletedEvent != null)
                SaveCompletedEvent(this);
        }

        #endregion



        /// <summary>
        /// lädt die zu bearbeitenden Zeilen aus der Datenbank
        /// </summary>
        public void LoadDesiredRows()
        {
            // The wait control is hidden in the error branch below, or on success by the items'
            // CollectionChanged handler once the new view fills the list.
            CurrentPage.waitControl.Show();



            DoWorkEventHandler wrk = new DoWorkEventHandler(
                                (s, e) =>
                                {
                                    LoadDesiredRowsResultArgs result = new LoadDesiredRowsResultArgs();

                                    LoadDesiredRowsArgs args = (LoadDesiredRowsArgs)e.Argument;

                                    result.Table = getDataTable(args.Project_ID);
                                    result.View = result.Table.DefaultView;
                                    // The filter is applied on the worker, so the view arrives
                                    // already filtered.
                                    result.View.RowFilter = args.Filter;

                                    e.Result = result;

                                }
                                );

            Async.RunAsyncWait(
                wrk,
                (ss, ee) =>
                {
                    if (ee.Error != null)
                    {
                        CurrentPage.waitControl.Hide();
                        MessageBox.Show(ee.Error.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    if (ee.Cancelled)
                    {
                        // A cancelled load clears the list and forgets the table, but changedRows
                        // is left as it was.
                        table = null;
                        this.itemsControl.DataContext = null;
                        return;
                    }

                    LoadDesiredRowsResultArgs tmpResult = (LoadDesiredRowsResultArgs)ee.Result;
                    table = tmpResult.Table;
                    view = tmpResult.View;

                    // A fresh list drops any unsaved tracking from the previous table.
                    // btnApplyFilter_Click asks to save first through SaveOnDesire. The list is
                    // created before InitializeTable because the hooked handler adds to it.
                    changedRows = new List<tr4lData.tbl_timerecordsRow>();
                    itemsControl.DataContext = view;
                    InitializeTable();

                    SumSelection();
                },
                new LoadDesiredRowsArgs() { Filter = getFilterString(), Project_ID = ProjectID}
            );
        }

        /// <summary>
        /// Fires on every change to the list items, including the repopulation after a load.
        /// </summary>
        private void TimeRecordManipulationList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            moveToNewestRecord();
            CurrentPage.waitControl.Hide();

        }

        public TimeRecordManipulationPage CurrentPage { get; internal set; }


        private void itemsControl_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks each left-button release over the list as handled, so later handlers that
            // don't ask for handled events never receive it.
            e.Handled = true;
        }

        private void itemsControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckIsMultiSelected();
        }

        private void SelectAllCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

            // Select-all is offered while the selection is empty or partial. Select-none below is
            // offered while it is partial or full.
            e.CanExecute = isAllSelected != true;

        }

        private void SelectAllCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            itemsControl.SelectAll();
        }

        private void SelectNoneCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = isAllSelected != false;
        }

        private void SelectNoneCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting SelectedItem to null clears the whole selection of the ListBox.
            itemsControl.SelectedItem = null;
        }

        private void InvertSelectionCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Sets Status_ID on the selected rows. Each assignment raises a row change that the
        /// tracker records, and nothing is written until SaveChangedRows. If nothing is selected
        /// and the user answers No, the loop runs over an empty selection and nothing changes.
        /// </summary>
        public void ChangeStatus(long TargetStatusID)
        {
            if (itemsControl.SelectedItems.Count == 0)
            {
                if (MessageBox.Show("Sie haben keinen Eintrag ausgewählt.\r\nSollen alle bearbeiten werden?", "Massenbearbeitung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    itemsControl.SelectAll();
                }
            }

            foreach (var item in itemsControl.SelectedItems)
            {
                ((DataRowView)item).Row["Status_ID"] = TargetStatusID;
            }
        }

        private void itemsControl_KeyUp(object sender, KeyEventArgs e)
        {
            // The Delete key uses the same path as the command. The handler ignores its null
            // arguments.
            if (e.Key == Key.Delete)
                DropItemCommandBinding_Executed(null, null);
        }

        private void DropItemCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = itemsControl.SelectedItems.Count > 0;
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Expects the Image to sit in a Grid whose second child is a CheckBox, and checks that
            // box before the drag starts.
            var label = (Image)sender;

            ((CheckBox)((Grid)label.Parent).Children[1]).IsChecked = true;

            // The drag payload is this control itself. itemsControl_Drop_1 reads it back by type.
            // DoDragDrop does not return until the drag ends.
            DataObject dragData = new DataObject(this);

            DragDrop.DoDragDrop(label, dragData, DragDropEffects.Move);


        }

        public void DropItemCommandBinding_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // Either right allows entry. The loop below then separates deleting any record from
            // deleting only one's own.
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowDeleteOwnRecords", "AllowTimeRecordDelete"))
                return;

            // While a TextBox has focus the Delete key belongs to the text, so no rows are
            // deleted.
            if (FocusManager.GetFocusedElement(FocusManager.GetFocusScope(this)) is TextBox)
            {
                return;
            }

            if (MessageBox.Show("Möchten Sie wirklich die gewählten Einträge löschen?", "Bestätigung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            // The selection is copied first because deleting rows changes SelectedItems while it
            // is being iterated.
            Object[] items = new Object[itemsControl.SelectedItems.Count];
            itemsControl.SelectedItems.CopyTo(items, 0);
            Boolean showAccessDeniedInfo = false;

            foreach (DataRowView itm in items)
            {
                // A user with only AllowDeleteOwnRecords has other users' rows skipped. One
                // warning afterwards covers all skipped rows.
                if (!UserSecurity.HasAccess("AllowTimeRecordDelete"))
                {
                    if (((tr4lData.tbl_timerecordsRow)itm.Row).User_ID != UserSecurity.Users.AuthenticatedUser.ID)
                    {
                        showAccessDeniedInfo = true;
                        continue;
                    }
                }

                // Delete only marks the row. The tracker records it, and the database DELETE
                // happens on the next save.
                itm.Row.Delete();
            }

            if (showAccessDeniedInfo)
                MessageBox.Show("Sie haben keine Berechtigung Zeiterfassungen anderer Bearbeiter zu löschen.\r\nDie betroffenen Einträge wurden übersprungen.", "Zugriff verweigert", MessageBoxButton.OK, MessageBoxImage.Warning);
            RecordManager.CurrentRecordManager.InvalidateTimeRecordHistoryRecords();
        }

        /// <summary>
        /// Builds the list of all items minus the selected ones, then replaces the selection with
        /// it. For example, items A, B, C, D with B selected become A, C, D selected.
        /// </summary>
        private void InvertSelectionCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            List<Object> _NotSelected = new List<object>();
            foreach (var item in itemsControl.Items)
            {
                _NotSelected.Add(item);
            }
            foreach (var selectedItem in itemsControl.SelectedItems)
            {
                _NotSelected.Remove(selectedItem);
            }



            itemsControl.SelectedItems.Clear();

            foreach (var item in _NotSelected)
            {
                itemsControl.SelectedItems.Add(item);
            }

        }

        /// <summary>
        /// Depends on the layout of the parent Grid: child 4 is the start picker, child 5 the end
        /// picker and child 0 a Border. The Border is shown only when both dates are set and the
        /// end lies before the start.
        /// </summary>
        private void start_SelectedDateChanged(Object sender)
        {
            DateTimePicker start = (DateTimePicker)sender;
            DateTimePicker end = (DateTimePicker)((Grid)start.Parent).Children[5];

            if ((end.SelectedDate < start.SelectedDate) && end.SelectedDate != null && start.SelectedDate != null)
            {
                ((Border)((Grid)start.Parent).Children[0]).Visibility = Visibility.Visible;
            }
            else
            {
                ((Border)((Grid)start.Parent).Children[0]).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Mirror of start_SelectedDateChanged for the end picker, using the same Grid child
        /// indices.
        /// </summary>
        private void ende_SelectedDateChanged(Object sender)
        {
            DateTimePicker ende = (DateTimePicker)sender;
            DateTimePicker start = (DateTimePicker)((Grid)ende.Parent).Children[4];

            if ((ende.SelectedDate < start.SelectedDate) && ende.SelectedDate != null && start.SelectedDate != null)
            {
                ((Border)((Grid)start.Parent).Children[0]).Visibility = Visibility.Visible;
            }
            else
            {
                ((Border)((Grid)start.Parent).Children[0]).Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Needs a completed load, because table and changedRows are null before one. The new row
        /// belongs to ProjectID and is stored only on the next save.
        /// </summary>
        public void AddItem(long _userID, DateTime _StartTime, DateTime _EndTime, string _Comment, long _StatusID, Decimal _TravelCosts, double _TravelDistance)
        {
            tr4lData.tbl_timerecordsRow rw = table.Newtbl_timerecordsRow();

            rw.User_ID = _userID;
            rw.Comment = _Comment;
            rw.EndTime = _EndTime;
            rw.StartTime = _StartTime;
            rw.TravelCosts = _TravelCosts;
            rw.TravelDisctance = _TravelDistance;
            rw.Project_ID = ProjectID;
            rw.Status_ID = _StatusID;
            table.Addtbl_timerecordsRow(rw);

            // Adding the row already raises an Add event that the tracker records, so the Contains
            // check keeps the row from being listed twice.
            if (!changedRows.Contains(rw))
            {
                changedRows.Add(rw);
            }
        }

        /// <summary>
        /// Builds a print table from the listed rows. Null means all items, true means only the
        /// selected items, and false throws NotSupportedException. Returns null instead of an empty
        /// table when no rows qualify. The user table is refilled first so that the name lookup
        /// sees current users.
        /// </summary>
        public DataTable getPrintData(Boolean? _isSelected, long _ClientID, long _ProjectID)
        {

            tbl_userAdapter = new tr4lDataTableAdapters.tbl_userTableAdapter();
            tbl_userAdapter.ClearBeforeFill = true;
            tbl_userAdapter.Fill(tr4lData.tbl_user);
            System.Data.DataTable tblresult = new System.Data.DataTable();
            // Columns added by name only are string-typed, so every value below is stored as text.
            tblresult.Columns.Add("StartTime");
            tblresult.Columns.Add("EndTime");
            tblresult.Columns.Add("Comment");
            tblresult.Columns.Add("User");
            tblresult.Columns.Add("TravelCosts");
            tblresult.Columns.Add("TravelDistance");
            tblresult.Columns.Add("Rounding");

            dynamic _source = null;

            if (_isSelected == null)
            {//Alle anzeigen
                _source = itemsControl.Items;
            }
            else if (_isSelected == true)
            {//Selektierte anzeigen
                _source = itemsControl.SelectedItems;
            }
            else
            {
                //Nicht Selektierte anzeigen
                throw new NotSupportedException();
            }

            foreach (var item in _source)
            {
                DataRowView _view = (DataRowView)item;
                tr4lData.tbl_userRow _user = tr4lData.tbl_user.FindByID((long)_view.Row["User_ID"]);
                DataRow _targetRow = tblresult.NewRow();
                _targetRow["StartTime"] = _view.Row["StartTime"];
                _targetRow["EndTime"] = _view.Row["EndTime"];
                _targetRow["Comment"] = _view.Row["Comment"];
                _targetRow["TravelCosts"] = _view.Row["TravelCosts"];
                _targetRow["TravelDistance"] = _view.Row["TravelDisctance"];
                // StartTime is read back from the string column and parsed, so formatting and
                // parsing both use the current culture. Without a matching contract the rounding
                // is 1.
                _targetRow["Rounding"] = getRoundingMinutes(_ClientID, _ProjectID, DateTime.Parse(_targetRow["StartTime"].ToString()));
                string titel = "";
                if (_user["Title"] != DBNull.Value) titel = _user.Title + " ";
                // Builds the user text as "Frau" or "Herr", then the title with a trailing space
                // when one is set, then forename and surname.
                _targetRow["User"] = String.Format("{0} {1}{2} {3}", _user.GenderIsFemale ? "Frau" : "Herr", titel, _user.Forename, _user.Surname);

                tblresult.Rows.Add(_targetRow);
            }


            if (tblresult.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return tblresult;
            }
        }

        private void itemsControl_Drop_1(object sender, DragEventArgs e)
        {
            TimeRecordManipulationControl DragSource = null;
            try
            {
                // Accepts only a drag that carries a TimeRecordManipulationControl. Any failure
                // reading the data ends the drop silently.
                DragSource = (TimeRecordManipulationControl)e.Data.GetData(typeof(TimeRecordManipulationControl));

            }
            catch
            {
                return;

            }
            if (DragSource == null) return;



            ListBox DragSource_list = DragSource.itemsControl;

            // A drop onto the list it came from, or from an empty list, does nothing.
            if (itemsControl == DragSource_list) return;
            if (DragSource_list.Items.Count < 1) return;

            var result = MessageBox.Show("Möchten Sie Ihre Auswahl wirklich verschieben?\r\nAlle Änderungen werden dann gespeichert.", "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Information);

            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // Both completion markers are reset before either save starts. Each save's completion
            // sets its marker, and whichever finishes second triggers the move. A save with
            // nothing pending completes at once, inside SaveChangedRows.
            thisCompleted = null;
            SourceCompleted = null;
            this.SaveCompletedEvent += new SaveCompletedDelegate(TimeRecordManipulationList_SaveCompletedEvent);
            this.SaveChangedRows();

            // If a save fails, its completion subscribers are cleared, so the move never runs for
            // this drop.
            DragSource.SaveCompletedEvent += new SaveCompletedDelegate(dragSource_SaveCompletedEvent);
            DragSource.SaveChangedRows();



        }

        /// <summary>
        /// One-shot handler for the source's save. It detaches itself, records the source and
        /// checks whether both saves are done.
        /// </summary>
        void dragSource_SaveCompletedEvent(Object sender)
        {
            var dragSource = (TimeRecordManipulationControl)sender;
            dragSource.SaveCompletedEvent -= new SaveCompletedDelegate(dragSource_SaveCompletedEvent);
            SourceCompleted = dragSource;

            BothCompleted();
        }

        /// <summary>
        /// One-shot handler for this control's own save.
        /// </summary>
        void TimeRecordManipulationList_SaveCompletedEvent(Object sender)
        {
            this.SaveCompletedEvent -= new SaveCompletedDelegate(TimeRecordManipulationList_SaveCompletedEvent);
            thisCompleted = this;
            BothCompleted();
        }

        /// <summary>
        /// Set to non-null by the two completion handlers. Both must be set before DragDropStep2
        /// runs.
        /// </summary>
        TimeRecordManipulationControl thisCompleted;
        TimeRecordManipulationControl SourceCompleted;


        private void BothCompleted()
        {
            if (thisCompleted != null && SourceCompleted != null)
            {
                DragDropStep2(SourceCompleted);
            }
        }

        private void DragDropStep2(TimeRecordManipulationControl _DragSource)
        {
            ListBox DragSource_list = _DragSource.itemsControl;
            List<Int64> ids = new List<Int64>();
            foreach (DataRowView itm in DragSource_list.SelectedItems)
            {
                ids.Add(((tr4lData.tbl_timerecordsRow)itm.Row).ID);
            }

            int max = 50;
            // count starts at max so that the first ID opens a new statement.
            int count = max;
            String sql = String.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();

            foreach (Int64 item in ids)
            {
                // When a batch is full the previous statement is sent and a fresh one begins with
                // a new parameter list. For 51 IDs the first 50 go in one statement and the 51st
                // in a second.
                if (count > max - 1)
                {
                    if (sql != String.Empty)
                    {
                        updateRecords(sql, parameters);
                    }
                    sql = "UPDATE tbl_timerecords SET Project_ID = @Project_ID WHERE";
                    parameters = new List<SqlParameter>();
                    parameters.Add(new SqlParameter("@Project_ID", this.ProjectID));
                    count = 0;
                }

                String parameterName = "@ID" + count.ToString();
                sql += " ID=" + parameterName;
                parameters.Add(new SqlParameter(parameterName, item));
                // After the last ID the loop stops before a trailing " OR" can be appended.
                if (item == ids[ids.Count - 1]) break;
                // The 50th ID of a batch gets no " OR", because the next iteration flushes the
                // batch.
                if (count < max - 1)
                {
                    sql += " OR";
                }
                count++;
            }

            if (sql != String.Empty)
            {
                updateRecords(sql, parameters);
            }

            // Both lists reload from the database so each one shows its project's records after
            // the move.
            LoadDesiredRows();
            _DragSource.LoadDesiredRows();
        }

        /// <summary>
        /// Runs the statement synchronously on the calling thread on its own connection, which is
        /// opened and closed around the single command.
        /// </summary>
        private void updateRecords(String _SqlString, List<SqlParameter> _Parameters)
        {
            SqlConnection conn = new SqlConnection(RENRAFEN.Properties.Settings.Default.tr4lConnectionString);
            SqlCommand cmd = new SqlCommand();

            cmd.CommandText = _SqlString;
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.AddRange(_Parameters.ToArray());
            cmd.Connection = conn;
            conn.Open();
            cmd.ExecuteReader();
            conn.Close();

        }


        /// <summary>
        /// Scrolls the last item into view. Any exception from the scroll is swallowed.
        /// </summary>
        private void moveToNewestRecord()
        {
            if (itemsControl.Items.Count < 1)
                return;

            try
            {
                itemsControl.ScrollIntoView(itemsControl.Items[itemsControl.Items.Count - 1]);
            }
            catch { }
        }

        private void btnApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            // Cancel in the save question aborts the filter change.
            if (this.SaveOnDesire())
                return;

            // If a save is still running, the reload waits for its completion through the one-shot
            // ReloadAfterSave.
            if (!itemsControl.IsEnabled)
            {
                this.SaveCompletedEvent += new SaveCompletedDelegate(ReloadAfterSave);
                return;
            }

            LoadDesiredRows();


        }

        /// <summary>
        /// Detaches itself, so only one reload follows the save it waited for.
        /// </summary>
        private void ReloadAfterSave(Object sender)
        {
            this.SaveCompletedEvent -= new SaveCompletedDelegate(ReloadAfterSave);
            LoadDesiredRows();
        }

        private void ExpanderLeft_Expanded(object sender, RoutedEventArgs e)
        {
            // Saves the expander state per window, read back on Loaded.
            JB.Modules.WindowPositioning.WindowPositionStorage.Current[Window.GetWindow(this)].SetWindowProperty("ExpanderLeftIsExpanded", ExpanderLeft.IsExpanded);
        }


        /// <summary>
        /// Returns cRounding from the contract that Find returns for the client, project and start
        /// time, or 1 when there is none. For example, a matching contract with cRounding 15 gives
        /// 15.
        /// </summary>
        Int32 getRoundingMinutes(long _ClientID, long _ProjectID, DateTime _From)
        {
            DataRow _ContractRow = ContractsRatedTable.Find(_From, _ClientID, _ProjectID, false);
            if (_ContractRow != null)
            {
                return (int)_ContractRow["cRounding"];
            }
            else
            {
                return 1;
            }


        }
    }
}
