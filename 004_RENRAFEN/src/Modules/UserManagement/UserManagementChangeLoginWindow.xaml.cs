using System.Data;
using System.Windows;
using System.Windows.Input;

namespace RENRAFEN.Modules.UserManagement
{
    /// <summary>
    /// Changes login name and password of a user after the current password is given.
    /// </summary>
    public partial class UserManagementChangeLoginWindow : TR4LWindow
    {
        public static RoutedCommand OKCommand = new RoutedCommand();

        private readonly DataRow userRow;

        public UserManagementChangeLoginWindow(long userId)
        {
            InitializeComponent();

            userRow = new Users().FindByIdentity<long>(userId);
            UCL.UserID = userId;
            UCL.Caption = userRow.Field<string>(Users.columnCaption);
        }

        /// <summary>
        /// Shows the window for the user; true when the new login data were saved.
        /// </summary>
        public static bool ShowUserWizardWithVerification(long userId, Window owner)
        {
            var window = new UserManagementChangeLoginWindow(userId);
            window.Owner = owner;
            return window.ShowDialog() == true;
        }

        private void OKCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = UCL != null && UCL.IsValid;
        }

        private void OKCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (UserSecurity.GetSHA1Hash(pbCurrentPassword.Password) != userRow.Field<string>(Users.columnSalt))
            {
                MessageBox.Show("Das aktuelle Kennwort ist nicht korrekt.", "Anmeldedaten ändern", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            UCL.Save();
            DialogResult = true;
            Close();
        }
    }
}
