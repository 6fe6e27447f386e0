/*
 * Edits one user's master data and shows that user's work-time limits. A UserID of 0 or below
 * means a new user: only the data section is open and the limits section is disabled. On load, the
 * users table is fetched asynchronously, the row for UserID fills the form, and a second fetch
 * loads the user's work-time table into the grid. The save command writes the form back to the row
 * and saves it. For a new user it then takes the ID from the saved row and loads the work-time
 * table for it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.WorkTime.Helper;
using System.ComponentModel;
using JB.Threading;
using RENRAFEN.Modules.UserManagement;
using JB.GUI.WPF;
using JB.Interfaces;
using System.Data;
using System.Windows.Input;
using JB.Modules.WindowPositioning;

namespace RENRAFEN.Modules.WorkTime.Pages
{
    /// <summary>
    /// Interaction logic for WorkTimeSettingsUserProperties.xaml
    /// </summary>
    public partial class WorkTimeSettingsUserProperties : Page
    {
        public WorkTimeSettingsUserProperties(long _UserID = -1)
        {
            this.UserID = _UserID;
            InitializeComponent();
            
            if (!UserSecurity.HasAccessOrShoutDenied("AllowWorkTimeProperties"))
            {
                return;
            }

            this.Loaded += new RoutedEventHandler(WorkTimeSettingsUserProperties_Loaded);
        }

        void WorkTimeSettingsUserProperties_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(WorkTimeSettingsUserProperties_Loaded);

            this.ExpLimits.IsEnabled = this.UserID > 0;
            this.ExpData.IsExpanded = UserID <= 0;
            if (!ExpLimits.IsExpanded && !ExpData.IsExpanded && ExpLimits.IsEnabled)
            {
                ExpLimits.IsExpanded = true;
            }

            if (ExpLimits.IsEnabled)
            {
                // Restores the expander state stored for this window, defaulting to collapsed. The
                // handlers are attached only afterwards, so this restore is not written back.
                ExpLimits.IsExpanded = WindowPositionStorage.Current[Window.GetWindow(this)].GetWindowProperty<bool>(ExpLimits.Name, false);
                this.ExpLimits.Expanded += new RoutedEventHandler(ExpLimits_Expanded);
                // Expanding and collapsing both go to one handler, which stores the current
                // IsExpanded under the expander's name.
                this.ExpLimits.Collapsed += new RoutedEventHandler(ExpLimits_Expanded);
            }

            BeginFetchData();
        }

        void ExpLimits_Expanded(object sender, RoutedEventArgs e)
        {
            WindowPositionStorage.Current[Window.GetWindow(this)].SetWindowProperty(ExpLimits.Name, ExpLimits.IsExpanded);
        }

        public long UserID { get; internal set; }
        private Users users;
        private Helper.tbl_userWorktime userWorktime;

        private void BeginFetchData()
        {
            Async.RunAsyncWait(GetUserTable, FinishFetchData, this.UserID, null, null, waitControl);
        }

        class AsyncData
        {
            public Users Users;
        }

        private void GetUserTable(object sender, DoWorkEventArgs e)
        {
            long userId = (long)e.Argument;
            AsyncData data = new AsyncData();
            data.Users = new Users();
            e.Result = data;
        }

        DataRow currentRow;

        private void FinishFetchData(object sender, RunWorkerCompletedEventArgs e)
        {
            AsyncData data = e.Result as AsyncData;
            this.users = data.Users;
            
            this.currentRow = users.FindByID(this.UserID);
            // When no row matches the ID, as for a new user with -1, the form stays empty and the
            // work-time fetch is skipped.
            if (currentRow == null)
            {
                return;
            }

            BeginFetchWorkTimeData();

            this.tbForename.Text = currentRow.Field<string>("Forename");
            this.tbSurname.Text = currentRow.Field<string>("Surname");
            this.tbTitel.Text = currentRow.Field<string>("Title");

            // Field<bool> throws on DBNull, so this column must hold a value; true checks Mrs,
            // otherwise Mr.
            if (currentRow.Field<bool>("GenderIsFemale"))
            {
                this.rbtnMrs.IsChecked = true;
            }
            else
            {
                this.rbtnMr.IsChecked = true;
            }
        }

        private void BeginFetchWorkTimeData()
        {
            Async.RunAsyncWait(
                (s, e) =>
                {
                    // UserID arrives as a boxed long argument, so the unboxing cast must be to
                    // long.
                    e.Result = new Helper.tbl_userWorktime((long)e.Argument);
                },
                (ss, ee) =>
                {
                    if (ee.Result == null)
                    {
                        return;
                    }
                    this.userWorktime = ee.Result as Helper.tbl_userWorktime;
                    this.dGrid.DataContext = this.userWorktime.DefaultView;
                    // Enables the limits section only once a saved user has its work-time table
                    // loaded.
                    this.ExpLimits.IsEnabled = this.UserID > 0 && this.userWorktime != null;
                },
                this.UserID, null, null, waitControl);
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Named controls can still be null if the command is queried during
            // InitializeComponent; returning early leaves CanExecute false.
            if (this.tbSurname == null || this.rbtnMr == null)
            {
                return;
            }

            //Surname has minimum 3 characters and gender is selected:
            e.CanExecute =
                this.tbSurname.Text.Length > 2 &&
                (this.rbtnMr.IsChecked.HasValue && this.rbtnMr.IsChecked.Value ||
                this.rbtnMrs.IsChecked.HasValue && this.rbtnMrs.IsChecked.Value);
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.UserID <= 0)
            {
                // New user: builds, adds and saves a new row, then switches the page to that row's
                // ID. The work-time table is only loaded for the new user here, not saved.
                currentRow = users.NewRow();

                currentRow["Salt"] = null;
                currentRow["GenderIsFemale"] = rbtnMrs.IsChecked.HasValue && rbtnMrs.IsChecked.Value;
                // Caption joins title, forename and surname with spaces; "Dr", "A", "Bcd" gives
                // "Dr A Bcd". An empty title drops its space, giving "A Bcd".
                currentRow["Caption"] = 
                    (this.tbTitel.Text.Length > 0 ? this.tbTitel.Text + " " : String.Empty) + 
                    this.tbForename.Text + " " + 
                    this.tbSurname.Text;
                currentRow["Surname"] = this.tbSurname.Text;
                currentRow["Forename"] = this.tbForename.Text;
                currentRow["Title"] = this.tbTitel.Text;
                currentRow["IsGodModeEnabled"] = false;

                users.Rows.Add(currentRow);
                users.Save(currentRow);
                // Takes the ID as the row holds it after Save.
                this.UserID = currentRow.Field<long>("ID");
                BeginFetchWorkTimeData();
                return;
            }

            currentRow["Caption"] = 
                (this.tbTitel.Text.Length > 0 ? this.tbTitel.Text + " " : String.Empty) + 
                this.tbForename.Text + " " + 
                this.tbSurname.Text;
            currentRow["Surname"] = this.tbSurname.Text;
            currentRow["Forename"] = this.tbForename.Text;
            currentRow["Title"] = this.tbTitel.Text;
            currentRow["GenderIsFemale"] = rbtnMrs.IsChecked.HasValue && rbtnMrs.IsChecked.Value;
            users.Save(currentRow);

            // Existing user: saves the work-time grid edits after the user row. userWorktime is
            // null until its async fetch completes.
            this.userWorktime.Save();
        }
    }
}
