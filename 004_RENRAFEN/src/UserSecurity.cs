using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.AccessManager;

namespace RENRAFEN
{
    /// <summary>
    /// Users of tbl_user, the logon, the rights of the logged-on user (<see cref="HasUserAccess"/>: admins have every
    /// module except the IsRequired... ones) and the password rules of tbl_password_security.
    /// </summary>
    public static class UserSecurity
    {
        public enum UIAccessMode { Disabled, DisabledAndCollapsed }

        public delegate void AuthenticatedUserChangedHandler(bool IsAUserAuthenticated);

        public static UserManager Users { get; private set; } = new UserManager();

        private static HasUserAccess Access = new HasUserAccess(-1);

        #region Users
        public class UserInfo
        {
            public static readonly UserInfo NullUser = new UserInfo { ID = -1, Caption = string.Empty };

            public long ID { get; internal set; }
            public string Caption { get; internal set; }
            public bool IsGodModeEnabled { get; internal set; }
            /// <summary>SHA-1 hash of the password (<see cref="GetSHA1Hash"/>); null or empty: the user is locked.</summary>
            internal string Salt { get; set; }
        }

        public class UserManager
        {
            private List<UserInfo> users = new List<UserInfo>();

            public event AuthenticatedUserChangedHandler AuthenticatedUserChanged;

            public UserInfo AuthenticatedUser { get; private set; } = UserInfo.NullUser;

            public void Initialize()
            {
                users = Modules.Data.Query.ToDataTable("SELECT ID, Caption, IsGodModeEnabled, Salt FROM tbl_user ORDER BY Caption").Rows.Cast<DataRow>()
                    .Select(r => new UserInfo
                    {
                        ID = r.Field<long>("ID"),
                        Caption = r.Field<string>("Caption"),
                        IsGodModeEnabled = r.Field<bool?>("IsGodModeEnabled") == true,
                        Salt = r.Field<string>("Salt")
                    }).ToList();
            }

            /// <summary>True if tbl_user holds a user (read afresh, so a user the wizard just made counts).</summary>
            public bool DoExist
            {
                get { Initialize(); return users.Count > 0; }
            }

            /// <summary>The user with this ID, <see cref="UserInfo.NullUser"/> if there is none.</summary>
            public UserInfo this[long ID]
            {
                get
                {
                    if (!users.Any(u => u.ID == ID)) { Initialize(); }
                    return users.FirstOrDefault(u => u.ID == ID) ?? UserInfo.NullUser;
                }
            }

            /// <summary>
            /// Asks for user and password. False with cancel set when the user cancels; false when the password is
            /// wrong; true when the user is logged on.
            /// </summary>
            public bool Logon(out bool cancel)
            {
                Initialize();
                // Users without a password (locked, or employees kept only for the work time) can't log on.
                LogonWindow dialog = new LogonWindow(users.Where(u => !string.IsNullOrEmpty(u.Salt)).ToList());
                cancel = dialog.ShowDialog() != true;
                if (cancel) { return false; }

                UserInfo user = (UserInfo)dialog.UserList.SelectedItem;
                if (user == null || user.Salt != GetSHA1Hash(dialog.Password.Password))
                {
                    MessageBox.Show("Benutzer oder Kennwort ist falsch.", "Anmeldung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                AuthenticatedUser = user;
                Access = new HasUserAccess(user.ID);
                if (AuthenticatedUserChanged != null) { AuthenticatedUserChanged(true); }
                return true;
            }

            /// <summary>
            /// Ends the session (with _AskForConfirmation only if the user agrees). True if a logon should follow in
            /// this instance: not while telriNo closes, as the instance it restarted logs on.
            /// </summary>
            public bool Logout(bool _AskForConfirmation)
            {
                if (_AskForConfirmation && MessageBox.Show("Möchten Sie sich wirklich abmelden?", "Abmelden",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { return false; }
                AuthenticatedUser = UserInfo.NullUser;
                Access = new HasUserAccess(-1);
                if (AuthenticatedUserChanged != null) { AuthenticatedUserChanged(false); }
                return !App.IsTelriNoClosing;
            }
        }

        /// <summary>Asks for user and password.</summary>
        private class LogonWindow : TR4LWindow
        {
            public readonly ComboBox UserList = new ComboBox { DisplayMemberPath = "Caption", Margin = new Thickness(0, 2, 0, 8) };
            public readonly PasswordBox Password = new PasswordBox { Margin = new Thickness(0, 2, 0, 8) };

            public LogonWindow(List<UserInfo> users)
            {
                Title = "Anmeldung";
                Width = 300;
                SizeToContent = SizeToContent.Height;
                ResizeMode = ResizeMode.NoResize;
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                UserList.ItemsSource = users;
                UserList.SelectedItem = users.FirstOrDefault(u => u.ID == UserConfig.Current.LastLoginUserID) ?? users.FirstOrDefault();

                Button ok = new Button { Content = "Anmelden", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 6, 0) };
                ok.Click += (s, e) => DialogResult = true;
                StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
                buttons.Children.Add(ok);
                buttons.Children.Add(new Button { Content = "Abbrechen", IsCancel = true, Width = 80 });

                StackPanel panel = new StackPanel { Margin = new Thickness(12) };
                panel.Children.Add(new TextBlock { Text = "Benutzer:" });
                panel.Children.Add(UserList);
                panel.Children.Add(new TextBlock { Text = "Kennwort:" });
                panel.Children.Add(Password);
                panel.Children.Add(buttons);
                Content = panel;
                Loaded += (s, e) => Password.Focus();
            }
        }
        #endregion

        #region Rights
        /// <summary>True if the logged-on user has the module (admins: every module except IsRequired...).</summary>
        public static bool HasAccess(string Module)
        {
            return Access[Module];
        }

        public static bool HasAccessToAny(params string[] Modules)
        {
            return Modules.Any(HasAccess);
        }

        /// <summary>For modules that take something away (e.g. DisableManuaelTimerecords): only an explicit grant counts, admins don't get it.</summary>
        public static bool NegativeHasAccess(string Module)
        {
            return Access.Modules.Contains(Module);
        }

        public static bool HasAccessOrShoutDenied(string Module)
        {
            return HasAccessToAnyOrShoutDenied(Module);
        }

        /// <summary>As <see cref="HasAccessToAny"/>; tells the user when access is denied.</summary>
        public static bool HasAccessToAnyOrShoutDenied(params string[] Modules)
        {
            if (HasAccessToAny(Modules)) { return true; }
            MessageBox.Show("Sie haben keine Berechtigung für diese Funktion.", "Zugriff verweigert", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        public static void SetUIAccess(FrameworkElement Element, params string[] Modules)
        {
            SetUIAccess(Element, UIAccessMode.Disabled, Modules);
        }

        /// <summary>Without access to any of the modules the element is disabled (and collapsed, as the mode says).</summary>
        public static void SetUIAccess(FrameworkElement Element, UIAccessMode Mode, params string[] Modules)
        {
            if (Element == null || HasAccessToAny(Modules)) { return; }
            Element.IsEnabled = false;
            if (Mode == UIAccessMode.DisabledAndCollapsed) { Element.Visibility = Visibility.Collapsed; }
        }
        #endregion

        #region Passwords
        /// <summary>Lower-case hex of the SHA-1 hash of the UTF-8 text; stored as tbl_user.Salt.</summary>
        public static string GetSHA1Hash(string Text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(Text)).Select(b => b.ToString("x2")));
            }
        }

        public static bool IsPasswordComplexEnough(string Password)
        {
            return GetPasswordDeniedMessage(Password).Length == 0;
        }

        /// <summary>What the password lacks under the rules of tbl_password_security (read now); empty if it is fine.</summary>
        public static string GetPasswordDeniedMessage(string Password)
        {
            tr4lData.tbl_password_securityDataTable rules = new tr4lDataTableAdapters.tbl_password_securityTableAdapter().GetData();
            return GetPasswordDeniedMessage(Password, rules.Count > 0 ? rules[0] : null);
        }

        /// <summary>Without a rules row: no character classes, 3 to 128 characters.</summary>
        public static string GetPasswordDeniedMessage(string Password, tr4lData.tbl_password_securityRow Rules)
        {
            Password = Password ?? string.Empty;
            int min = Rules == null ? 3 : Rules.MinChars, max = Rules == null ? 128 : Rules.MaxChars;
            List<string> missing = new List<string>();
            if (Password.Length < min) { missing.Add("mindestens " + min + " Zeichen"); }
            if (Password.Length > max) { missing.Add("höchstens " + max + " Zeichen"); }
            if (Rules != null)
            {
                if (Password.Count(char.IsLower) < Rules.LowerChars) { missing.Add("mindestens " + Rules.LowerChars + " Kleinbuchstaben"); }
                if (Password.Count(char.IsUpper) < Rules.UpperChars) { missing.Add("mindestens " + Rules.UpperChars + " Großbuchstaben"); }
                if (Password.Count(char.IsDigit) < Rules.Digits) { missing.Add("mindestens " + Rules.Digits + " Ziffern"); }
                if (Password.Count(c => !char.IsLetterOrDigit(c)) < Rules.SpecialChars) { missing.Add("mindestens " + Rules.SpecialChars + " Sonderzeichen"); }
            }
            return missing.Count == 0 ? string.Empty : "Das Kennwort braucht " + string.Join(", ", missing) + ".";
        }
        #endregion
    }
}
