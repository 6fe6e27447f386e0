/*
 * The first signup wizard page: Save moves on to SignupPage02 and passes the text of tbBase, and
 * Close closes the hosting window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENRAFEN.Modules.Web.Signup
{
    public partial class SignupPage01 : Page
    {
        public SignupPage01()
        {
            InitializeComponent();
        }

        private void CmdSaveBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NavigationService.Navigate(new SignupPage02(tbBase.Text));
        }

        private void CmdSaveBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save stays disabled until tbBase holds more than five characters, so six characters
            // is the shortest accepted entry.
            e.CanExecute = (tbBase != null && tbBase.Text != null && tbBase.Text.Length > 5);
        }

        private void CmdCloseBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
