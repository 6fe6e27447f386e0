/*
 * Edits one group's caption and description and manages which users and modules belong to it. Once
 * the window handle exists, a background worker loads the whole groups table plus the group's
 * users and modules, and OnLoadDataCompleted binds them to the lists. Each add or drop handler
 * collects IDs on the UI thread and hands them, wrapped in AsyncOpArgs, to a worker. The worker
 * edits the link table (GroupUser or GroupModule), saves only the touched rows, then reloads the
 * member list for rebinding. Membership changes need a saved group (GroupId > 0). groups and
 * currentRow come from the last load and are what btnSave writes through.
 */
using JB.Interfaces;
using TaldaRio.WPF.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.UserManagement
{
    /// <summary>
    /// Interaction logic for GroupWindow.
    /// </summary>
    public partial class GroupWindow : Window
    {
        /// <summary>
        /// The group's row inside groups; it stays null until a load finds the ID or btnSave
        /// inserts a new row.
        /// </summary>
        private DataRow currentRow = null;
        /// <summary>
        /// The full groups table from the last load; btnSave adds and saves rows through it, so it
        /// is null until OnLoadDataCompleted has run.
        /// </summary>
        private Groups groups;

        /// <summary>
        /// ID der Gruppe
        /// </summary>
        public long GroupId { get; internal set; }

        /// <summary>
        /// Initialisiert eine neue Instanz der GroupWindow-Klasse.
        /// </summary>
        /// <param name="groupId">Optional. ID der Gruppe, die als Grundlage dient.</param>
        public GroupWindow(long groupId = -1)
        {
            // The default of -1 marks a new, unsaved group; every check in this class treats any
            // value <= 0 that way.
            GroupId = groupId;
            InitializeComponent();

            // Loading waits until SourceInitialized; btnSave later raises the same event again to
            // reload after an insert.
            SourceInitialized += GroupWindow_SourceInitialized;
        }

        /// <summary>
        /// Behandelt das SourceInitialized-Event von GroupWindow.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        void GroupWindow_SourceInitialized(object sender, EventArgs e)
        {
            BeginLoadData();
        }
        private void BeginLoadData()
        {
            // GroupId is passed as the worker argument, so the worker uses the ID as it was at
            // start instead of reading the property from another thread.
            JB.Threading.Async.RunAsyncWait(
                FetchRequiredTablesAsyncOperation, OnLoadDataCompleted, 
                waitControl: waitControl, blockUi: false, argument: GroupId);
        }

        /// <summary>
        /// Holt die Gruppen, Mitarbeiter und Module asynchron.
        /// </summary>
        /// <param name="sender">Quelle des Ereignisses</param>
        /// <param name="e">Ereignisargumente</param>
        private void FetchRequiredTablesAsyncOperation(object sender, DoWorkEventArgs e)
        {
            // For an unsaved group this is -1, and the member queries run with that value.
            long groupId = (long)e.Argument;

            // All three tables are built on the worker thread; Groups loads every group so that
            // the completion handler can pick this one by ID.
            e.Result = new AsyncArgs
            {
                groups = new Groups(),
                users = Users.GetByGroupId(groupId),
                modules = Modules.GetByGroupId(groupId)
            };
        }

        /// <summary>
        /// Übernimmt die asynchron geladenen Daten in die Oberfläche.
        /// </summary>
        /// <param name="sender">Quelle des Ereignisses</param>
        /// <param name="e">Ereignisargumente</param>
        private void OnLoadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after the worker finishes; it binds the lists first so they fill even for a new
            // group.
            AsyncArgs args = e.Result as AsyncArgs;

            lvRights.DataContext = args.modules.DefaultView;
            lvUsers.DataContext = args.users.DefaultView;

            groups = args.groups;

            // For a new group the text boxes keep whatever the user typed, and currentRow stays
            // null until btnSave inserts.
            if (GroupId <= 0)
                return;

            currentRow = args.groups.FindByID(GroupId);
            // An ID that is not in the table leaves currentRow null and the text boxes unchanged.
            if (currentRow == null)
                return;

            // Setting the caption fires tbCaption_TextChanged, which updates the window title.
            tbCaption.Text = currentRow.Field<string>("Caption");
            tbDescription.Text = currentRow.Field<string>("Description");
        }

        /// <summary>
        /// Behandelt das Click-Event von btnCancel.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Discards unsaved caption and description edits; membership changes were already
            // saved by their own handlers.
            Close();
        }

        /// <summary>
        /// Ruft eine Liste der verfügbaren Benutzer ausschließlich der per Parameter angegebenen IDs ab.
        /// </summary>
        /// <param name="dropIds">Liste mit ausgeschlossenen IDs</param>
        /// <returns>Gefiltertes DataTable</returns>
        public static DataTable FetchUsers(params long[] dropIds)
        {
            // Passed to ItemPickerWindow as the source of choices. It loads all users and hides
            // the excluded ones through the view's RowFilter; the table itself still holds every
            // row.
            Users users = new Users();

            string filterString = string.Empty;
            // Example: dropIds {3, 7} build "3, 7, ", the Substring cuts the last two characters,
            // and the filter becomes " ID NOT IN (3, 7)". With no IDs, no filter is set.
            foreach (long id in dropIds)
                filterString += String.Format("{0}, ", id);
            if (filterString != string.Empty)
            {
                filterString = String.Format(" ID NOT IN ({0})", filterString.Substring(0, filterString.Length - 2));

                users.DefaultView.RowFilter = filterString;
            }

            return users;
        }

        /// <summary>
        /// Ruft eine Liste der verfügbaren Module ausschließlich der per Parameter angegebenen IDs ab.
        /// </summary>
        /// <param name="dropIds">Liste mit ausgeschlossenen IDs</param>
        /// <returns>Gefiltertes DataTable</returns>
        public static DataTable FetchModules(params long[] dropIds)
        {
            // Works the same way as FetchUsers, but over the modules table.
            Modules modules = new Modules();

            string filterString = string.Empty;
            foreach (long id in dropIds)
                filterString += String.Format("{0}, ", id);
            if (filterString != string.Empty)
            {
                filterString = String.Format(" ID NOT IN ({0})", filterString.Substring(0, filterString.Length - 2));

                modules.DefaultView.RowFilter = filterString;                
            }
            
            return modules;
        }

        /// <summary>
        /// Behandelt das Click-Event von btnAddUser.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            // Speichern!
            if (GroupId <= 0)
            {
                // Link rows need a Group_ID, so the group must be saved before members can be
                // added.
                MessageBox.Show("Bitte klicken Sie erstmalig auf \"Übernehmen\", um diese Funktion zu aktivieren", "Speichern erforderlich", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The IDs already shown become the exclusion list, so the picker only offers users who
            // are not yet in the group.
            DataView dataview = lvUsers.DataContext as DataView;

            List<long> dropIds = new List<long>();
            foreach(DataRowView drv in dataview)
                dropIds.Add(drv.Row.Field<long>("ID"));

            // Benutzer-Auswahlbox anzeigen
            ItemPickerWindow ipw = new ItemPickerWindow(FetchUsers, dropIds.ToArray());
            // ShowDialog is modal; a null or false result means the picker was cancelled.
            bool? res = ipw.ShowDialog();

            // Sicherstellen, dass OK angeklickt wurde
            if (!res.HasValue
                    || !res.Value
                    || ipw.SelectedItems == null
                    || ipw.SelectedItems.Count <= 0)
                return;

            List<long> UserIds = new List<long>();
            foreach (SelectionItem si in ipw.SelectedItems)
            {
                // Each picked item's Data is taken as a row from the table that FetchUsers
                // returned, and its ID is read from it.
                DataRow row = si.Data as DataRow;
                UserIds.Add(row.Field<long>("ID"));
            }
            ipw = null; // aufräumareien

            DoWorkEventHandler doWork = new DoWorkEventHandler(
                delegate (object ss, DoWorkEventArgs ee)
                {
                    AsyncOpArgs args = ee.Argument as AsyncOpArgs;

                    // The link rows are reloaded on the worker rather than taken from the
                    // displayed list, so the duplicate check runs against the stored state.
                    TelriNoTable data = GroupUser.GetByGroupId(args.TargetId);

                    List<DataRow> res2 = new List<DataRow>();

                    // Only users without a link row are added. Example: group 5 already links user
                    // 2; picking {2, 4} adds just the row (Group_ID 5, User_ID 4).
                    foreach (long id in args.Ids)
                        if (data.FindByColumn<long>("User_ID", id).Length == 0)
                        {
                            DataRow dr = data.NewRow();
                            dr["Group_ID"] = args.TargetId;
                            dr["User_ID"] = id;
                            data.Rows.Add(dr);
                            res2.Add(dr);
                        }
                    // Only the newly added rows are passed to Save.
                    data.Save(res2.ToArray());

                    // The group's member list is reloaded so the view shows what was actually
                    // stored.
                    ee.Result = Users.GetByGroupId(args.TargetId);
                });
            JB.Threading.Async.RunAsyncWait(doWork, new RunWorkerCompletedEventHandler(
                delegate (object sss, RunWorkerCompletedEventArgs eee)
                {
                    TelriNoTable data = eee.Result as TelriNoTable;

                    // Runs on completion: any open UserWindow for an affected user reloads its
                    // group list.
                    Helpers.RefreshUserWindow(UserIds.ToArray());

                    lvUsers.DataContext = data.DefaultView;
                }), new AsyncOpArgs()
                {
                    Ids = UserIds,
                    TargetId = GroupId
                }, waitControl: waitControl, blockUi: false);
        }

        /// <summary>
        /// Behandelt das Click-Event von btnDropUser.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void btnDropUser_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is nothing to remove.
            if (lvUsers.SelectedItems.Count == 0)
                return;

            List<long> UserIds = new List<long>();
            foreach (object row in lvUsers.SelectedItems)
            {
                // Selected items that are not DataRowView rows are skipped.
                if (row is DataRowView)
                {
                    DataRowView drv = row as DataRowView;
                    UserIds.Add(drv.Row.Field<long>("ID"));
                }
            }

            DoWorkEventHandler doWork = new DoWorkEventHandler(
                delegate (object ss, DoWorkEventArgs ee)
                {
                    AsyncOpArgs args = ee.Argument as AsyncOpArgs;

                    List<DataRow> res = new List<DataRow>();

                    TelriNoTable data = GroupUser.GetByGroupId(args.TargetId);
                    // Every link row that matches a selected user is deleted, so duplicate links
                    // for the same user are removed too.
                    foreach (long id in args.Ids)
                        foreach (DataRow dr in data.FindByColumn<long>("User_ID", id))
                        {
                            // Delete only marks the row; collecting it lets Save write just these
                            // deletions.
                            dr.Delete();
                            res.Add(dr);
                        }
                    data.Save(res.ToArray());

                    ee.Result = Users.GetByGroupId(args.TargetId);
                });
            JB.Threading.Async.RunAsyncWait(doWork, new RunWorkerCompletedEventHandler(
                delegate (object sss, RunWorkerCompletedEventArgs eee)
                {
                    TelriNoTable data = eee.Result as TelriNoTable;

                    // Open windows of the removed users refresh their group lists, as after an
                    // add.
                    Helpers.RefreshUserWindow(UserIds.ToArray());

                    lvUsers.DataContext = data.DefaultView;
                }), new AsyncOpArgs()
                {
                    Ids = UserIds,
                    TargetId = GroupId
                }, waitControl: waitControl, blockUi: false);
        }

        /// <summary>
        /// Behandelt das Click-Event von btnAddModule.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void btnAddModule_Click(object sender, RoutedEventArgs e)
        {
            // Speichern!
            if (GroupId <= 0)
            {
                MessageBox.Show("Bitte klicken Sie erstmalig auf \"Übernehmen\", um diese Funktion zu aktivieren", "Speichern erforderlich", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // As with users, the modules already in the list are excluded from the picker.
            DataView dataview = lvRights.DataContext as DataView;

            List<long> dropIds = new List<long>();
            foreach (DataRowView drv in dataview)
                dropIds.Add(drv.Row.Field<long>("ID"));

            // FetchModules supplies the choices, minus the modules already assigned.
            ItemPickerWindow ipw = new ItemPickerWindow(FetchModules, dropIds.ToArray());
            bool? res = ipw.ShowDialog();
            if (!res.HasValue
                    || !res.Value
                    || ipw.SelectedItems == null
                    || ipw.SelectedItems.Count <= 0)
                return;

            List<long> ModuleIds = new List<long>();
            foreach (SelectionItem si in ipw.SelectedItems)
            {
                DataRow row = si.Data as DataRow;
                // Module IDs are read from the picked rows the same way user IDs are.
                ModuleIds.Add(row.Field<long>("ID"));
            }
            ipw = null; // aufräumen

            DoWorkEventHandler doWork = new DoWorkEventHandler(
                delegate (object ss, DoWorkEventArgs ee)
                {
                    AsyncOpArgs args = ee.Argument as AsyncOpArgs;

                    // Module links are kept in the GroupModule table, keyed by Group_ID and
                    // Module_ID.
                    TelriNoTable data = GroupModule.GetByGroupId(args.TargetId);

                    List<DataRow> res2 = new List<DataRow>();

                    // The same duplicate check as for users, but on Module_ID.
                    foreach (long id in args.Ids)
                        if (data.FindByColumn<long>("Module_ID", id).Length == 0)
                        {
                            DataRow dr = data.NewRow();
                            dr["Group_ID"] = args.TargetId;
                            dr["Module_ID"] = id;
                            data.Rows.Add(dr);
                            res2.Add(dr);
                        }
                    data.Save(res2.ToArray());

                    ee.Result = Modules.GetByGroupId(args.TargetId);
                });
            JB.Threading.Async.RunAsyncWait(doWork, new RunWorkerCompletedEventHandler(
                delegate (object sss, RunWorkerCompletedEventArgs eee)
                {
                    // Unlike the user handlers, module changes do not refresh any other window.
                    TelriNoTable data = eee.Result as TelriNoTable;

                    lvRights.DataContext = data.DefaultView;
                }), new AsyncOpArgs()
                {
                    Ids = ModuleIds,
                    TargetId = GroupId
                }, waitControl: waitControl, blockUi: false);
        }

        /// <summary>
        /// Behandelt das Click-Event von btnDropModule.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void btnDropModule_Click(object sender, RoutedEventArgs e)
        {
            // With no module selected, the handler returns before any database work.
            if (lvRights.SelectedItems.Count == 0)
                return;

            List<long> ModuleIds = new List<long>();
            foreach (object row in lvRights.SelectedItems)
            {
                if (row is DataRowView)
                {
                    DataRowView drv = row as DataRowView;
                    ModuleIds.Add(drv.Row.Field<long>("ID"));
                }
            }

            DoWorkEventHandler doWork = new DoWorkEventHandler(
                delegate (object ss, DoWorkEventArgs ee)
                {
                    AsyncOpArgs args = ee.Argument as AsyncOpArgs;

                    List<DataRow> res = new List<DataRow>();

                    TelriNoTable data = GroupModule.GetByGroupId(args.TargetId);
                    // Every link row for a selected module is deleted and collected for a single
                    // Save call.
                    foreach (long id in args.Ids)
                        foreach (DataRow dr in data.FindByColumn<long>("Module_ID", id))
                        {
                            dr.Delete();
                            res.Add(dr);
                        }
                    data.Save(res.ToArray());

                    ee.Result = Modules.GetByGroupId(args.TargetId);
                });
            JB.Threading.Async.RunAsyncWait(doWork, new RunWorkerCompletedEventHandler(
                delegate (object sss, RunWorkerCompletedEventArgs eee)
                {
                    TelriNoTable data = eee.Result as TelriNoTable;

                    lvRights.DataContext = data.DefaultView;
                }), new AsyncOpArgs()
                {
                    Ids = ModuleIds,
                    TargetId = GroupId
                }, waitControl: waitControl, blockUi: false);
        }

        /// <summary>
        /// Behandelt das MouseDoubleClick-Event von lvUsers.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void lvUsers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The DataContext of the clicked element identifies the row; clicks on headers or
            // empty space carry no DataRowView and are ignored.
            object row = ((FrameworkElement)e.OriginalSource).DataContext;
            if (!(row is DataRowView))
                return;

            // ShowUserWindow brings an already open window for this user to the front instead of
            // opening a second one.
            Helpers.ShowUserWindow(((row as DataRowView).Row).Field<long>("ID"));
        }

        /// <summary>
        /// Carries the three tables loaded by FetchRequiredTablesAsyncOperation to
        /// OnLoadDataCompleted through e.Result.
        /// </summary>
        internal class AsyncArgs
        {
            /// <summary>
            /// Tabelle mit Benutzern
            /// </summary>
            public TelriNoTable users;

            /// <summary>
            /// Tabelle mit Modulen
            /// </summary>
            public TelriNoTable modules;

            /// <summary>
            /// Tabelle mit Gruppen
            /// </summary>
            public Groups groups;
        }

        /// <summary>
        /// Holds the IDs collected on the UI thread and the group ID as it was at click time, for
        /// use by a worker.
        /// </summary>
        internal class AsyncOpArgs
        {
            /// <summary>
            /// Liste mit eindeutigen Datensatz-IDs.
            /// </summary>
            public List<long> Ids;

            /// <summary>
            /// ID des Ziel-Datensatzes.
            /// </summary>
            public long TargetId;
        }

        /// <summary>
        /// Startet die asynchrone Aktualisierung der Benutzer.
        /// </summary>
        public void RefreshUsers()
        {
            // Helpers.RefreshGroupWindow calls this when another window changes this group's
            // members; only the user list is reloaded.
            JB.Threading.Async.RunAsyncWait(new DoWorkEventHandler(
                delegate (object ss, DoWorkEventArgs ee)
                {
                    // The boxed GroupId argument is converted back to a long for the query.
                    ee.Result = Users.GetByGroupId(Convert.ToInt64(ee.Argument));
                }), new RunWorkerCompletedEventHandler(
                delegate (object sss, RunWorkerCompletedEventArgs eee)
                {
                    lvUsers.DataContext = ((TelriNoTable)eee.Result).DefaultView;
                }), GroupId, waitControl: waitControl, blockUi: false);
        }

        /// <summary>
        /// With no saved group yet this inserts a new row; otherwise it updates currentRow.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // insert
            if (GroupId <= 0)
            {
                // Needs groups from a finished load; the new row is added to the table before
                // Save.
                currentRow = groups.NewRow();
                currentRow["Caption"] = tbCaption.Text;
                currentRow["Description"] = tbDescription.Text;
                groups.Rows.Add(currentRow);
                groups.Save(currentRow);


                // The new ID is read back from the saved row; a value > 0 unlocks the add buttons.
                GroupId = currentRow.Field<long>("ID");
                // Raising SourceInitialized again runs BeginLoadData, which reloads groups and the
                // member lists for the new ID.
                OnSourceInitialized(e);
            }

            // update
            else
            {
                // Writes into the row found by the last load; the edits become permanent only with
                // Save.
                currentRow["Caption"] = tbCaption.Text;
                currentRow["Description"] = tbDescription.Text;
                groups.Save(currentRow);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // OK saves first and then closes; the window closes whatever the save did.
            btnSave_Click(sender, e);
            Close();
        }

        private void tbCaption_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The title follows the caption as typed, even before it is saved.
            Title = "Eigenschaften von " + tbCaption.Text;
        }
    }
}
