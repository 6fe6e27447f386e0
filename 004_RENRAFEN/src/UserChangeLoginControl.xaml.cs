using System.Data;
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.UserManagement;

namespace RENRAFEN
{
    /// <summary>
    /// Login name and password of one user (a new one while UserID is -1); Save writes them to tbl_user.
    /// </summary>
    public partial class UserChangeLoginControl : UserControl
    {
        /// <summary>
        /// Administrator flag given to a new user.
        /// </summary>
        public bool IsGodModeEnabled { get; set; }

        /// <summary>
        /// The user whose login is changed; -1 creates a new user on Save.
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        /// Names of a new user.
        /// </summary>
        public string Forename { get; set; }
        public string Surname { get; set; }

        /// <summary>
        /// True when a login name is given and the password is complex enough and repeated.
        /// </summary>
        public bool IsValid { get; private set; }

        public string Caption
        {
            get { return tbCaption.Text; }
            set { tbCaption.Text = value; }
        }

        public UserChangeLoginControl()
        {
            InitializeComponent();
            UserID = -1;
            Forename = string.Empty;
            Surname = string.Empty;
        }

        private void tbCaption_TextChanged(object sender, TextChangedEventArgs e)
        {
            check();
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            check();
        }

        private void check()
        {
            tbInfo.Text = string.Empty;
            if (tbCaption.Text.Trim().Length == 0)
                tbInfo.Text += "Bitte geben Sie einen Benutzernamen ein.\r\n";
            tbInfo.Text += UserSecurity.GetPasswordDeniedMessage(pbPassword1.Password);
            if (pbPassword1.Password != pbPassword2.Password)
                tbInfo.Text += "\r\nDie Kennwörter stimmen nicht überein.";

            IsValid = tbCaption.Text.Trim().Length > 0 && UserSecurity.IsPasswordComplexEnough(pbPassword1.Password)
                && pbPassword1.Password == pbPassword2.Password;
        }

        /// <summary>
        /// Writes login name and password hash; a new user also gets the names and, as the first user of the database,
        /// administrator rights (otherwise nobody could manage users).
        /// </summary>
        public void Save()
        {
            Users users = new Users();
            DataRow row;

            if (UserID < 0)
            {
                row = users.NewRow();
                row[Users.columnForename] = Forename;
                row[Users.columnSurname] = Surname;
                row[Users.columnGenderIsFemale] = false;
                row[Users.columnIsGodModeEnabled] = IsGodModeEnabled || !UserSecurity.Users.DoExist;
                users.Rows.Add(row);
            }
            else
            {
                row = users.FindByIdentity<long>(UserID);
            }

            row[Users.columnCaption] = tbCaption.Text.Trim();
            row[Users.columnSalt] = UserSecurity.GetSHA1Hash(pbPassword1.Password);
            users.Save(row);

            UserID = (long)row[Users.columnID];
        }
    }
}
