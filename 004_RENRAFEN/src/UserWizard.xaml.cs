using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace RENRAFEN
{
    /// <summary>
    /// A window wizard for creating the first user
    /// </summary>
    public partial class UserWizard : TR4LWindow
    {
        /// <summary>
        /// A command for the Next button
        /// </summary>
        public static RoutedCommand NextCommand = new RoutedCommand();
        /// <summary>
        /// A command for the Previous button
        /// </summary>
        public static RoutedCommand PreviousCommand = new RoutedCommand();
        /// <summary>
        /// A command for the Finish button
        /// </summary>
        public static RoutedCommand FinishCommand = new RoutedCommand();
        /// <summary>
        /// A command for the Cancel button
        /// </summary>
        public static RoutedCommand CancelCommand = new RoutedCommand();

        private bool DidUsersNotExist; // True, if there are no users

        /// <summary>
        /// Returns new instance of the UserWizard class
        /// </summary>
        /// <param name="_IsGodModeEnabled">Indicates if god mode is enabled</param>
        /// <param name="_HasUserStarted">Indicates if a user has started</param>
        public UserWizard(bool _IsGodModeEnabled, bool _HasUserStarted)
        {
            InitializeComponent();
            // Only the login control receives the god mode flag.
            UCL.IsGodModeEnabled = _IsGodModeEnabled;
            this.SourceInitialized += new System.EventHandler(UserWizard_SourceInitialized);
        }
        /// <summary>
        /// Returns new instance of the UserWizard class
        /// </summary>
        /// <param name="_IsGodModeEnabled">Indicates if the god mode is enabled</param>
        public UserWizard(bool _IsGodModeEnabled)
        {
            InitializeComponent();
            UCL.IsGodModeEnabled = _IsGodModeEnabled;
            this.SourceInitialized += new System.EventHandler(UserWizard_SourceInitialized);
        }
        /// <summary>
        /// Returns new instance of the UserWizard class
        /// </summary>
        public UserWizard()
        {
            InitializeComponent();
            // Only this constructor records whether any users existed when the window opened.
            DidUsersNotExist = !UserSecurity.Users.DoExist;
            this.SourceInitialized += new System.EventHandler(UserWizard_SourceInitialized);
        }

        void UserWizard_SourceInitialized(object sender, System.EventArgs e)
        {
            // tbForename is focused once the window handle exists, not in the constructor.
            tbForename.Focus();
        }

        private void CommandBindingNext_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute can run before the named elements are assigned, so the null checks come
            // first. If any check fails, CanExecute keeps its default of false.
            if ((UCL != null) && (tabControl != null) && (tabControl.HasItems))
                e.CanExecute = (UCL.IsValid) && (tabControl.SelectedIndex == 0);
        }

        private void CommandBindingNext_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int index = tabControl.SelectedIndex;
            if (index == -1)
                return;
            // Next is only enabled on tab 0, so this always moves from the login tab to the name
            // tab.
            tabControl.SelectedIndex = index += 1;
        }

        private void CommandBindPrevious_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Previous is enabled on every tab except the first one, so the index here never drops
            // below 0.
            e.CanExecute = (tabControl != null) && (tabControl.HasItems)
                && (tabControl.Items[0] is TabItem) && (!((TabItem)tabControl.Items[0]).IsSelected);
        }

        private void CommandBindPrevious_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int index = tabControl.SelectedIndex;
            if (index == -1)
                return;
            tabControl.SelectedIndex = index -= 1;
        }

        private void CommandBindFinish_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Finish needs both a valid login and non-empty first and last names, even though the
            // name tab may never have been visited.
            e.CanExecute = (UCL != null) && (UCL.IsValid) && (tbForename.Text.Length > 0) && (tbSurname.Text.Length> 0);
        }

        private void CommandBindFinish_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UCL.Forename = tbForename.Text; UCL.Surname = tbSurname.Text;
            UCL.Save();
            this.DialogResult = true;
            this.Close();
        }

        private void CommandCancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it. When users
            // already exist the result is true, so the caller can continue as if a user were
            // created.
            if (UserSecurity.Users.DoExist)
            {
                this.DialogResult = true;
                this.Close();
                return;
            }
            // With no users the result is false, which tells the caller that no user is available
            // yet.
            this.DialogResult = false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            check();
        }

        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            check();
        }

        private void check()
        {
            // The message text is rebuilt from scratch on every change, so it stays empty once
            // both names are filled in.
            Info.Text = string.Empty;
            if (tbForename.Text.Length <= 0)
                Info.Text += "Der Vorname besteht aus mindestens einen Zeichen.\r\n";
            if (tbSurname.Text.Length <= 0)
                Info.Text += "Der Nachname besteht aus mindestens einen Zeichen.\r\n";
        }
    }
}
