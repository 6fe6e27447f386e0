/*
 * Lists users and opens a properties page for one of them in a side frame. After the access check,
 * Loaded starts one fetch, and RefreshUsers and the refresh button repeat it. Each fetch builds a
 * Users table in the async work step and wraps it in AsyncData. The completion step sorts its
 * default view by surname, then forename, and binds that view to the list.
 */
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.WorkTime.Helper;
using RENRAFEN.Modules.UserManagement;
using System.ComponentModel;
using JB.Threading;
using JB.Interfaces;

namespace RENRAFEN.Modules.WorkTime.Pages
{
    /// <summary>
    /// Interaction logic for WorkTimeSettingsUserList.xaml
    /// </summary>
    public partial class WorkTimeSettingsUserList : Page
    {
        public WorkTimeSettingsUserList()
        {
            InitializeComponent();
            if (!UserSecurity.HasAccessOrShoutDenied("AllowWorkTimeProperties"))
            {
                return;
            }
            this.Loaded += new RoutedEventHandler(WorkTimeSettingsUserList_Loaded);
        }

        public void RefreshUsers()
        {
            BeginFetchData();
        }

        void WorkTimeSettingsUserList_Loaded(object sender, RoutedEventArgs e)
        {
            // Removed so that re-entering the page does not fetch again; later reloads go through
            // RefreshUsers.
            this.Loaded -= new RoutedEventHandler(WorkTimeSettingsUserList_Loaded);
            BeginFetchData();
        }

        private void BeginFetchData()
        {
            Async.RunAsyncWait(GetUserTable, FinishFetchData, null, null, null, waitControl);
        }

        class AsyncData
        {
            public Users Users;
        }
        
        private void GetUserTable(object sender, DoWorkEventArgs e)
        {
            AsyncData data = new AsyncData();
            data.Users = new Users();
            e.Result = data;
        }

        private void FinishFetchData(object sender, RunWorkerCompletedEventArgs e)
        {
            AsyncData data = e.Result as AsyncData;
            this.users = data.Users;
            this.users.DefaultView.Sort = "Surname, Forename ASC";
            lbUsers.DataContext = ((System.Data.DataTable)users).DefaultView;
        }

        private Users users;

        //ADD
        private void btnAddMA_Click(object sender, RoutedEventArgs e)
        {
            // Passing no ID means the default of -1, which the properties page treats as a new
            // user.
            frameUserDetails.Navigate(new WorkTimeSettingsUserProperties());
        }

        //REFRESH
        private void btnRefreshUsers_Click(object sender, RoutedEventArgs e)
        {
            RefreshUsers();
        }
        
        //EDIT
        private void btnUserProperties_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
            {
                return;
            }
            Button b = sender as Button;
            // Tag must hold a boxed long, the user ID; an int or any other type makes the unboxing
            // cast throw.
            frameUserDetails.Navigate(new WorkTimeSettingsUserProperties((long)b.Tag));
        }
    }
}
