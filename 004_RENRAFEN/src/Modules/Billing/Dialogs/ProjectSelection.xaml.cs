/*
 * Lists the projects of one client, loaded off the UI thread, and returns the chosen project's ID
 * and Caption. The constructor stores the client ID. When the window handle exists, a Projects
 * collection is built in a BackgroundWorker-style work delegate and bound in the completion
 * delegate. Until then the list has no selection, so Save stays disabled. Save sets DialogResult
 * to true, and Cancel closes without setting it.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using JB.Threading;
using System.Windows.Input;
using RENRAFEN.Modules.Billing.Internal;
using System.ComponentModel;

namespace RENRAFEN.Modules.Billing.Dialogs
{
    /// <summary>
    /// Interaction logic for ProjectSelection.xaml
    /// </summary>
    public partial class ProjectSelection : Window
    {
        public ProjectSelection(long _ClientID)
        {
            InitializeComponent();

            this.ClientID = _ClientID;

            this.SourceInitialized += new EventHandler(ProjectSelection_SourceInitialized);
        }

        private void ProjectSelection_SourceInitialized(object sender, EventArgs e)
        {
            // The client ID is passed as the work argument instead of being read from the window
            // inside the work delegate.
            Async.Run(
                delegate(object ss, DoWorkEventArgs ee)
                {
                    // ee.Argument holds the boxed ClientID, so the unboxing cast needs exactly a
                    // long.
                    ee.Result = new Projects((long)ee.Argument);
                },
                delegate(object sss, RunWorkerCompletedEventArgs eee)
                {
                    // The completion delegate binds the result, with an empty second column name
                    // where the client picker passes Color.
                    this.list.BindData((Projects)eee.Result, "Caption", "");
                },
                this.ClientID);
        }

        public long ClientID { get; internal set; }

        public long ID { get; internal set; }

        public string Caption { get; internal set; }

        private void SaveCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.list != null && this.list.SelectedItem != null;
        }

        private void SaveCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The same DataRow, long and string casts as in ClientSelection apply here.
            this.ID = (long)((DataRow)this.list.SelectedItem.Data)["ID"];
            this.Caption = (string)((DataRow)this.list.SelectedItem.Data)["Caption"];

            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, and ID and
            // Caption keep their earlier values.
            this.Close();
        }
    }
}
