using JB.Interfaces;
using JB.Modules.WindowPositioning;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENRAFEN.Modules.UserManagement
{
    /// <summary>
    /// Interaction logic for AccessManagement.xaml
    /// </summary>
    public partial class AccessManagement : TR4LWindow
    {
        /// <summary>
        /// Initialisiert eine neue Instanz der AccessManagement-Klasse.
        /// </summary>
        public AccessManagement()
        {
            InitializeComponent();

            // The instance is not kept, so only what its constructor does takes effect.
            new AccessManager.Modules(true);
            
            SourceInitialized += AccessManagement_SourceInitialized;
            Closing += new CancelEventHandler(AccessManagement_Closing);
        }

        /// <summary>
        /// Behandelt das WindowClosing-Event von AccessManagementWindow.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        void AccessManagement_Closing(object sender, CancelEventArgs e)
        {
            WindowPosition wp = WindowPositionStorage.Current[this];
            // Both keys must match the ones read in AccessManagement_SourceInitialized, spelling
            // included. If a key differs, the stored width is never found and the default applies.
            wp.SetWindowProperty("dgcDecription.Width", dgcDescription.Width);
            wp.SetWindowProperty("dgcName.Width", dgcName.Width);
        }

        /// <summary>
        /// Startet die asynchrone Aktualisierung der Benutzer- und Gruppenlisten.
        /// </summary>
        public void RefreshUserAndGroups()
        {
            // UserGroupsData is built by the worker delegate. lvUserGroups is only touched in the
            // completion delegate, after the data exists.
            JB.Threading.Async.RunAsyncWait(new DoWorkEventHandler(
                delegate(object ss, DoWorkEventArgs ee)
                {
                    ee.Result = new UserGroupsData();
                }), new RunWorkerCompletedEventHandler(
                delegate(object sss, RunWorkerCompletedEventArgs eee)
                {
                    lvUserGroups.DataContext = ((UserGroupsData)eee.Result).DefaultView;
                }), waitControl: waitControl, blockUi: false);
        }

        /// <summary>
        /// Behandelt das SourceInitialized-Event von AccessManagementWindow.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        void AccessManagement_SourceInitialized(object sender, EventArgs e)
        {
            // Breite der Spalten einstellen
            dgcDescription.Width = WindowPositionStorage.Current[this].GetWindowProperty<double>("dgcDecription.Width", 400d);
            // 400 and 200 are the widths used when no value has been stored for this window yet.
            dgcName.Width = WindowPositionStorage.Current[this].GetWindowProperty<double>("dgcName.Width", 200d);

            // The lists first load here, once the window source exists, rather than in the
            // constructor.
            RefreshUserAndGroups();
        }

        /// <summary>
        /// Behandelt das MouseDoubleClick-Event von lvUserGroups.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        void lvUserGroups_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click outside a row hits an element whose DataContext is not a DataRowView,
            // and is ignored.
            object row = ((FrameworkElement)e.OriginalSource).DataContext;
            if (!(row is DataRowView))
                return;

            DataRow dr = (row as DataRowView).Row;
            // Any "Model" value other than "Group" opens a UserWindow. Both windows get "RealID",
            // not "ID".
            if (dr["Model"].ToString() == "Group")
                new GroupWindow(groupId: dr.Field<long>("RealID")).Show();
            else
                new UserWindow(_UserID: dr.Field<long>("RealID")).Show();
        }

        /// <summary>
        /// Behandelt das Click-Event von btnProperties.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void btnProperties_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection the button does nothing.
            if (lvUserGroups.SelectedItem == null)
                return;

            DataRow dr = (lvUserGroups.SelectedItem as DataRowView).Row;
            if (dr["Model"].ToString() == "Group")
                new GroupWindow(groupId: dr.Field<long>("RealID")).Show();
            else
                new UserWindow(_UserID: dr.Field<long>("RealID")).Show();
        }

        /// <summary>
        /// Behandelt das Click-Event von btnCreateGroup.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void btnCreateGroup_Click(object sender, RoutedEventArgs e)
        {
            Helpers.ShowGroupWindow();
        }

        /// <summary>
        /// Behandelt das Click-Event von btnCreateUser.
        /// </summary>
        /// <param name="sender">Quelle des Events.</param>
        /// <param name="e">Ereignisargumente.</param>
        private void btnCreateUser_Click(object sender, RoutedEventArgs e)
        {
            Helpers.ShowUserWindow();
        }


    }
}
