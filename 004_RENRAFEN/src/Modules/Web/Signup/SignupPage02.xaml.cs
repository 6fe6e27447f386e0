using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENRAFEN.Modules.Web.Signup
{
    public partial class SignupPage02 : Page
    {
        private string Base;

        /// <summary>
        /// Takes the database name entered on SignupPage01.
        /// </summary>
        public SignupPage02(string _Base)
        {
            InitializeComponent();
            Base = _Base;
        }

        private void CmdSaveBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string user = tbFirstUser.Text;
            string password = pbPassword.Password;

            // Stores database, first user and password as the timeWeb access data (central settings);
            // the wizard closes so that WebServicePage reloads them.
            waitControl.RunAsync((s, ee) =>
            {
                WebSettings settings = WebController.LoadSettings();
                settings.Base = Base;
                settings.FirstUser = user;
                settings.Password = password;
                ee.Result = settings.Save();
            }, (s, ee) =>
            {
                if (ee.Error == null && (bool)ee.Result)
                    Window.GetWindow(this).Close();
                else
                    MessageBox.Show("Die timeWeb-Zugangsdaten konnten nicht gespeichert werden.");
            }, null, "Registrierung", "Bitte warten Sie, während die Zugangsdaten gespeichert werden...");
        }

        private void CmdSaveBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Registering needs a user name and the same password typed twice.
            e.CanExecute = (pbPasswordRepeat != null && !string.IsNullOrWhiteSpace(tbFirstUser.Text)
                && pbPassword.Password.Length > 0 && pbPassword.Password == pbPasswordRepeat.Password);
        }

        private void CmdCloseBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
