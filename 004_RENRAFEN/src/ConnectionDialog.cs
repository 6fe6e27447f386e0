/*
 * A dialog for editing a SQL Server connection: on load it fills the host, database,
 * authentication and credential fields from the current connection string, and the user can also
 * fill them from a chosen file. Save rebuilds a connection string from the fields, tests it, and
 * only on success stores it in the application settings and the user config, then closes. Both
 * file loading and Save read and write the same controls, so whatever the fields hold at that
 * moment decides what gets tested. The fields can also be written out to a file without testing.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für ConnectionDialog.xaml
    /// </summary>
    public partial class ConnectionDialog : TR4LWindow
    {
        /// <summary>
        /// Static routed commands shared by every instance; the CanExecute and Executed handlers
        /// below decide when each is active and what it does.
        /// </summary>
        public static RoutedCommand SaveCommand = new RoutedCommand();
        public static RoutedCommand CancelCommand = new RoutedCommand();
        public static RoutedCommand FolderCommand = new RoutedCommand();
        /// <summary>
        /// Read in the Loaded handler, so the caller must set it before the window loads for the
        /// shorter instruction text to appear.
        /// </summary>
        public bool IsConnectionExisting;
        private const string SuccessfullConnection = "Verbindung erfolgreich hergestellt!";

        /// <summary>
        /// Receives the connection string after a successful Save, alongside the application
        /// settings.
        /// </summary>
        UserConfig userConfig = new UserConfig();

        public ConnectionDialog()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ConnectionDialog_Loaded);
        }

        private void ConnectionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder _Parser = new System.Data.SqlClient.SqlConnectionStringBuilder();
            
            // Parsing the stored string lets each field be prefilled separately; with SQL
            // authentication the user name and password are filled from it too.
            _Parser.ConnectionString = Data.Connection.getConnectionString();

            TB_Host.Text = _Parser.DataSource;
            TB_Datenbank.Text = _Parser.InitialCatalog;
            CB_Windows_Authentification.IsChecked = _Parser.IntegratedSecurity;
            TB_Benutzer.Text = _Parser.UserID;
            TB_Passwort.Password = _Parser.Password;

            // Instead of the normal intro, shows one instruction line and collapses both extra
            // text blocks to zero height and margin so they take no space.
            if (IsConnectionExisting)
            {
                TB_Head.Text = "Laden Sie eine Konfigurationsdatei oder tragen Sie die Verbindungsparameter unter \"Erweiterte Einstellungen\" manuell ein.";
                TB_Text1.Text = string.Empty;
                TB_Text2.Text = string.Empty;
                TB_Text1.Margin = new Thickness(0);
                TB_Text2.Margin = new Thickness(0);
                TB_Text1.Height = 0;
                TB_Text2.Height = 0;
            }
        }

        private void CommandSave_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute can be queried before the named controls exist; returning early leaves
            // CanExecute at its default of false.
            if (TB_Host == null || TB_Datenbank == null)
                return;

            e.CanExecute = (TB_Host.Text.Length > 0 && TB_Datenbank.Text.Length > 0);
        }

        private void CommandCancel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandSave_Executed(object sender, ExecutedRoutedEventArgs e)
        { 
            // The callback gets a success flag and error text, and receives this window and the
            // string built from the current fields. Only on success are settings persisted; on
            // failure the error text is appended to the message and the dialog stays open.
            Data.Connection.TestConnection(delegate(bool OK, string Ex)
            {
                if (OK)
                {
                    RENRAFEN.Properties.Settings.Default["tr4lConnectionString"] = getConnectionString();
                    RENRAFEN.Properties.Settings.Default.Save();
                    // Reload after Save so the settings object reflects the persisted value.
                    RENRAFEN.Properties.Settings.Default.Reload();
                    userConfig.ConnectionString = getConnectionString();
                    // Setting DialogResult throws when the window was not opened with ShowDialog;
                    // the catch lets Close still run in that case.
                    try { this.DialogResult = true; }
                    catch { /* Just completing */ }
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Die Verbindung konnte nicht erfolgreich hergestellt werden. Bitte überprüfen Sie Ihre Verbindungseinstellungen.\r\n\r\n" + Ex, "Fehler", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }, this, getConnectionString());
        }

        private void CommandCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try { this.DialogResult = false; }
            catch { /* Just completing */ }
            this.Close();
        }

        private void CommandFolder_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            selectPath();
        }

        public void SetAndCheckConnection(string FileName, bool TryUse = false)
        {
            // The type is chosen by lower-cased suffix, so "Server.INI" is treated as an ini file.
            if (FileName.ToLower().EndsWith("ini"))
            {
                JB.IO.IniFile ini = new JB.IO.IniFile(FileName);

                // An empty ConnectionString value means the file is unusable; re-enabling the
                // window undoes the disabling done in selectPath.
                if (ini["TelriNo Connections"]["ConnectionString"] == string.Empty)
                {
                    MessageBox.Show("Fehler!\r\n\r\nFalsche oder beschädigte Datei.");
                    IsEnabled = true;
                    return;
                }

                System.Data.SqlClient.SqlConnectionStringBuilder ParsedConnectionString = new System.Data.SqlClient.SqlConnectionStringBuilder();

                ParsedConnectionString.ConnectionString = ini["TelriNo Connections"]["ConnectionString"];
                TB_Host.Text = ParsedConnectionString.DataSource;
                TB_Datenbank.Text = ParsedConnectionString.InitialCatalog;
                CB_Windows_Authentification.IsChecked = ParsedConnectionString.IntegratedSecurity;
                TB_Benutzer.Text = ParsedConnectionString.UserID;
                TB_Passwort.Password = ParsedConnectionString.Password;

                // With TryUse the save path runs straight away, which tests the loaded values and
                // closes the dialog on success; otherwise the fields are only filled.
                if (TryUse)
                    CommandSave_Executed(this, null);

                return;
            }

            if (FileName.ToLower().EndsWith("tsco") || FileName.ToLower().EndsWith("config.xml"))
            {
                RALDAVEL.Library.Modules.ConnectionSettings connSettings = new RALDAVEL.Library.Modules.ConnectionSettings();
                if (!connSettings.Load(FileName))
                {
                    MessageBox.Show("Fehler!\r\n\r\nFalsche oder beschädigte Datei.");
                    IsEnabled = true;
                    return;
                }

                // A named instance is joined to the host with a backslash, e.g. HostName "srv" and
                // InstanceName "SQLEXPRESS" give "srv\SQLEXPRESS"; a blank instance leaves just
                // "srv".
                TB_Host.Text = string.IsNullOrWhiteSpace(connSettings.InstanceName) ? connSettings.HostName : connSettings.HostName + @"\" + connSettings.InstanceName;
                TB_Datenbank.Text = connSettings.DataBaseName;
                // No user name in the file is taken to mean Windows authentication.
                CB_Windows_Authentification.IsChecked = string.IsNullOrWhiteSpace(connSettings.UserName);
                TB_Benutzer.Text = connSettings.UserName;
                TB_Passwort.Password = connSettings.Password;

                if (TryUse)
                    CommandSave_Executed(this, null);

                return;
            }

            MessageBox.Show("Ungültiger Dateityp");
        }

        private void selectPath()
        {
            // The window stays disabled while the file dialog is open and is re-enabled
            // afterwards, whatever the outcome.
            IsEnabled = false;

            Microsoft.Win32.OpenFileDialog FileDialog = new Microsoft.Win32.OpenFileDialog();
            FileDialog.DefaultExt = ".tsco"; // Default file extension
            FileDialog.Filter = "Konfigurationsdatei (*.ini)|*.ini|Konfigurationsdatei (*.config.xml)|*.config.xml|telriNo-Verbindungsdatei (*.tsco)|*.tsco|Unterstützte Dateitypen (*.ini, *.config.xml, *.tsco)|*.ini;*.config.xml;*.tsco"; // Filter files by extension 
            // FilterIndex is 1-based, so 4 selects the combined filter for all three supported
            // types.
            FileDialog.FilterIndex = 4;

            bool? result = FileDialog.ShowDialog();

            if (result == true)
            {
                // Passing false fills the fields without testing or saving, leaving the user to
                // confirm with Save.
                SetAndCheckConnection(FileDialog.FileName, false);
            }

            IsEnabled = true;
        }

        private string getConnectionString()
        {

            System.Data.SqlClient.SqlConnectionStringBuilder SomeBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder();

            SomeBuilder.DataSource = TB_Host.Text;
            SomeBuilder.InitialCatalog = TB_Datenbank.Text;
            SomeBuilder.IntegratedSecurity = (bool)CB_Windows_Authentification.IsChecked;

            // Credentials are only written for SQL authentication; with the box checked the result
            // holds just data source, catalog and Integrated Security=True.
            if (CB_Windows_Authentification.IsChecked != true)
            {
                SomeBuilder.UserID = TB_Benutzer.Text;
                SomeBuilder.Password = TB_Passwort.Password;
            }

            return SomeBuilder.ConnectionString;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page through the shell so the default browser handles it; ErrorDialog
            // shows a system error if it cannot be opened.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://manual.example/handbuch/installation/verbindungseinstellungen/") { ErrorDialog = true, UseShellExecute = true });
        }

        private void SaveSettingsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Like Save's check, this guards against the controls not existing yet; the stricter
            // whitespace test means a host of "  " enables Save but not this command.
            if (TB_Host == null || TB_Datenbank == null || CB_Windows_Authentification == null || TB_Benutzer == null || TB_Passwort == null)
                return;

            e.CanExecute = !string.IsNullOrWhiteSpace(TB_Host.Text) && !string.IsNullOrWhiteSpace(TB_Datenbank.Text);
        }

        private void SaveSettingsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Under Windows authentication user name and password are stored as null; the host
            // text goes into HostName unchanged, including any backslash instance part.
            RALDAVEL.Library.Modules.ConnectionSettings connSettings = new RALDAVEL.Library.Modules.ConnectionSettings
                {
                    HostName = TB_Host.Text,
                    DataBaseName = TB_Datenbank.Text,
                    UserName = (CB_Windows_Authentification.IsChecked.HasValue && CB_Windows_Authentification.IsChecked.Value) ? null : TB_Benutzer.Text,
                    Password = (CB_Windows_Authentification.IsChecked.HasValue && CB_Windows_Authentification.IsChecked.Value) ? null : TB_Passwort.Password
                };

            Microsoft.Win32.SaveFileDialog FileDialog = new Microsoft.Win32.SaveFileDialog();
            FileDialog.DefaultExt = ".tsco"; // Default file extension
            FileDialog.Filter = @"telriNo-Verbindungsdatei (*.tsco)|*.tsco|Konfigurationsdatei (*.config.xml)|*.config.xml"; // Filter files by extension 
            // Index 1 preselects the .tsco type; AddExtension appends the chosen extension when
            // the user omits it.
            FileDialog.FilterIndex = 1;
            FileDialog.AddExtension = true;
            FileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            bool? result = FileDialog.ShowDialog();

            // Writing happens only when the user confirms; cancelling does nothing.
            if (result.HasValue && result.Value)
                connSettings.Save(FileDialog.FileName);
        }
    }
}
