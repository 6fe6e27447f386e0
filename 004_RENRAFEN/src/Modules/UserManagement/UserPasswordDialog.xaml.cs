/*
 * Asks for a new password twice and checks it against UserSecurity's complexity rule and for a
 * match. On OK, it stores what UserSecurity.GetSHA1Hash returns for the password in Salt. A
 * checkbox shows the password in a text box, and the handlers below keep that text box and both
 * password boxes in step, rewiring events on each toggle so copies never loop.
 */
using System;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Input;
using System.Windows.Controls;

namespace RENRAFEN.Modules.UserManagement
{
    public partial class UserPasswordDialog : Window
    {
        /// <summary>
        /// Filled by OKCommand_Executed on confirm; nothing else in this class sets it.
        /// </summary>
        public string Salt { get; internal set; }

        /// <summary>
        /// DEFAULT CTOR
        /// </summary>
        public UserPasswordDialog()
        {
            InitializeComponent();
            SourceInitialized += new EventHandler(UserPasswordDialog_SourceInitialized);
            // This handler stays attached for the dialog's lifetime, so the denied message follows
            // every change to the first box, including changes pushed from the text box.
            pBPassword1.PasswordChanged += new RoutedEventHandler(PasswordCheck);
        }

        /// <summary>
        /// Check / Complaincy aufrunf
        /// </summary>
        private void PasswordCheck(object sender, RoutedEventArgs e)
        {
            tbDeniedMessage.Text = UserSecurity.GetPasswordDeniedMessage(pBPassword1.Password);
        }

        /// <summary>
        /// INIT PASSWORD CHANGED
        /// </summary>
        void UserPasswordDialog_SourceInitialized(object sender, EventArgs e)
        {
            // From here on, each change to the first box is copied into the visible text box until
            // the show-password box is checked.
            pBPassword1.PasswordChanged += new RoutedEventHandler(pBPassword1_PasswordChanged);
        }

        /// <summary>
        /// Password changed?
        /// </summary>
        private void pBPassword1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tbPassword.Text = pBPassword1.Password;
        }

        /// <summary>
        /// Text Synch
        /// </summary>
        private void tbPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            pBPassword1.Password = tbPassword.Text;
            pBPassword2.Password = tbPassword.Text;
        }

        /// <summary>
        /// SHOW PASSWORD
        /// </summary>
        private void cbShowPassword_Checked(object sender, RoutedEventArgs e)
        {
            // password box workaround
            pBPassword1.PasswordChanged -= new RoutedEventHandler(pBPassword1_PasswordChanged);

            // The copy back to the text box has just been detached, so typing in the text box can
            // set both password boxes without echoing back; the second box is first brought in
            // line with the first.
            pBPassword2.Password = pBPassword1.Password;
 
            tbPassword.TextChanged += new TextChangedEventHandler(tbPassword_TextChanged);
        }

        /// <summary>
        /// Uncheck
        /// </summary>
        private void cbShowPassword_Unchecked(object sender, RoutedEventArgs e)
        {
            pBPassword1.PasswordChanged += new RoutedEventHandler(pBPassword1_PasswordChanged);
            tbPassword.TextChanged -= new TextChangedEventHandler(tbPassword_TextChanged);
        }

        /// <summary>
        /// Einstellungskontrolle
        /// </summary>
        private void OKCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Returns early while any control is unassigned, which leaves CanExecute at its
            // default of false; otherwise OK is enabled only for a password that is complex enough
            // and identical in both boxes.
            if(pBPassword1 == null || pBPassword2 == null || tbPassword == null)
                return;
            e.CanExecute = UserSecurity.IsPasswordComplexEnough(pBPassword1.Password) && pBPassword1.Password == pBPassword2.Password;
        }

        /// <summary>
        /// OK
        /// </summary>
        private void OKCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Salt = UserSecurity.GetSHA1Hash(pBPassword1.Password);
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Abgleich der Kennwörter
        /// </summary>
        private void pBPassword2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            tbDeniedMessage2.Text = pBPassword1.Password == pBPassword2.Password ? string.Empty : "Die Kennwörter stimmen nicht überein.";
        }

        /// <summary>
        /// BTCancel
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
