namespace RENRAFEN.Modules.Web.Signup
{
    /// <summary>
    /// Hosts the signup pages: SignupPage01 (database) leads to SignupPage02 (first user and password),
    /// which stores the timeWeb access data and closes this window.
    /// </summary>
    public partial class SignupWizard : TR4LWindow
    {
        public SignupWizard()
        {
            InitializeComponent();

            PageBrowser.Navigate(new SignupPage01());
        }
    }
}
