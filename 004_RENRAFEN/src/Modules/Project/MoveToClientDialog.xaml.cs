using TaldaRio.WPF.UI;
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.Data;

namespace RENRAFEN.Modules.Project
{
    /// <summary>
    /// Interaktionslogik für MoveToClientDialog.xaml
    /// </summary>
    public partial class MoveToClientDialog : Window
    {
        #region Properties
        /// <summary>
        /// Set once from the constructor argument; the dialog reports its outcome through
        /// DialogResult, and nothing shown here assigns Result.
        /// </summary>
        public long ProjectID { get; internal set; }
        public bool Result { get; internal set; }
        #endregion

        #region Constructors
        public MoveToClientDialog(long _ProjectID)
        {
            InitializeComponent();

            // get prokect id
            this.ProjectID = _ProjectID;

            // configure data
            this.SourceInitialized += new EventHandler(this.MoveToClient_SourceInitialized);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clients are loaded on a background worker, but the filter, sort and DataContext are
        /// applied in the completion callback so the control is only touched once the table exists.
        /// </summary>
        private void MoveToClient_SourceInitialized(object sender, EventArgs e)
        {
            // set client source
            this.choosenClient.DisplayCaptionPath = "Caption";
            this.choosenClient.DisplayColorPath = "Color";
            JB.Threading.Async.RunAsyncWait(delegate(object ss, DoWorkEventArgs ee)
            {
                // get all clients
                ee.Result = new TelriNoTable("tbl_clients", true, "ID");
            }, delegate(object sss, RunWorkerCompletedEventArgs eee)
            {
                DataView clients = ((TelriNoTable)eee.Result).DefaultView;

                // only with access to move to archived
                if (!UserSecurity.HasAccess("AllowMoveToArchivedClients"))
                {
                    // only actual visible
                    clients.RowFilter = "IsVisible = true";
                }

                // order by caption
                clients.Sort = "Caption ASC";

                // assign clients to control
                this.choosenClient.DataContext = clients;
            }, null);
        }

        /// <summary>
        /// Keeps the Save command disabled until a client is picked, so SaveCommand_Executed can
        /// cast SelectedItem without a null check.
        /// </summary>
        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // only allow if somethin is choosen
            e.CanExecute = this.choosenClient != null && this.choosenClient.SelectedItem != null;
        }

        /// <summary>
        /// DialogResult carries the return value of MoveToClient, so a denied permission or a
        /// missing project closes the dialog with false.
        /// </summary>
        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // try to move project to another client
            this.DialogResult = ProjectOperations.MoveToClient((long)(this.choosenClient.SelectedItem as DataRowView).Row["ID"], this.ProjectID);

            // close window
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // do not try to save changes, close immedeatly
            this.DialogResult = false;
            this.Close();
        }
        #endregion
    }

    /// <summary>
    /// Helper class to group different opertaions
    /// </summary>
    public class ProjectOperations
    {
        /// <summary>
        /// Tries to move a project to a new client
        /// </summary>
        /// <param name="ClientID">Client ID to move project to</param>
        /// <param name="ProjectID">Project ID to move</param>
        /// <returns>Ture if data has been changed (means: no user cancel occured), else false</returns>
        public static bool MoveToClient(long ClientID, long ProjectID)
        {
            // check permission
            if (!UserSecurity.HasAccessOrShoutDenied("AllowMoveProject"))
            {
                // do not move project
                return false;
            }

            // Get all attached contracts
            Contracts contracts = new Contracts();
            // Contracts are re-pointed before the project row; if the project is not found
            // afterwards, the contracts have already been saved with the new client.
            DataRow[] contractRows = contracts.FindByColumn<long>("Project_ID", ProjectID);

            // assign client id to all contracts
            foreach (DataRow row in contractRows)
            {
                // The contract rows are saved together in one call below, so every contract of the
                // project ends up with the same client.
                row["Client_ID"] = ClientID;
            }

            // save data
            contracts.Save(contractRows);

            // try to get project
            TelriNoTable projects = new TelriNoTable("tbl_projects", true, "ID");

            // try to find project with same id
            DataRow project = projects.FindByID(ProjectID);
            // A deleted or unknown project ends the move with false, with no message to the user.
            if (project == null)
                return false;

            // assign client id
            project["Client_ID"] = ClientID;

            // sacve project changes
            projects.Save(project);

            return true;
        }
    }
}
