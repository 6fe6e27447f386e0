using System;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using JB.GUI.WPF.Dialogs;
using IniFile = JB.IO.IniFile;

namespace RENRAFEN.Data
{
    /// <summary>
    /// The Class Connection is used to get the connectionstring for the database calls.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// Null until first read. The ini file is checked only once per process.
        /// </summary>
        private static bool? _isConnectionChangeableByUser;

        /// <summary>
        /// The connection ini can be either located in the settings file,
        /// in a inifile (if new installation), or in the userconfig directory
        /// (if the user changed it).
        /// 
        /// In the word changeable is meant that the user may enter another connectionstring
        /// and that telriNo is allowed to save it.
        /// If it's false the telriNo doesn't save a changed connectionstring.
        /// 
        /// This is false if the connection string is located in an ini file,
        /// otherwise it is true.
        /// </summary>
        public static bool isConnectionChangeableByUser
        {
            get
            {
                if (_isConnectionChangeableByUser == null)
                    _isConnectionChangeableByUser = getConnectionStringFromIni() == string.Empty;

                return _isConnectionChangeableByUser.Value;
            }
        }

        /// <summary>
        /// Looks through every *.ini file in the application-data folder, matching the extension
        /// case-insensitively. The first non-empty value found is returned. When the folder is
        /// missing or no file holds a value, an empty string is returned.
        /// </summary>
        private static string getConnectionStringFromIni()
        {
            string ConnectionString = string.Empty;
            string FolderStane =
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    "\\NorteNor\\TelriNo\\2";

            if (!System.IO.Directory.Exists(FolderStane))
                return ConnectionString;

            foreach (string item in System.IO.Directory.GetFiles(FolderStane))
            {
                if (item.ToLower().EndsWith(".ini") == false)
                    continue;

                ConnectionString = new IniFile(item)["TelriNo Connections"]["ConnectionString"]
                    .ToString();
                if (ConnectionString != string.Empty)
                    break;
            }

            return ConnectionString;
        }

        /// <summary>
        /// This function gets the connection string.
        /// 
        /// It looks for it at the following locations (in order):
        /// 
        /// An ini file located in the application data folder
        /// The settings file RENRAFEN.Properties.Settings.Default.tr4lConnectionString
        /// The userconfig.connectionstring file.
        /// 
        /// </summary>
        /// <returns>A connectionString for a database, or null.</returns>
        public static string getConnectionString()
        {
            // The ini file has the highest priority, then the application setting, then the user
            // config. The folder scan runs a second time for the return value.
            if (getConnectionStringFromIni() != string.Empty)
                return getConnectionStringFromIni();

            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.tr4lConnectionString))
                return Properties.Settings.Default.tr4lConnectionString;

            var cfg = new RENRAFEN.UserConfig();
            return cfg.ConnectionString;
        }

        public delegate void ConnectionEventHandler(bool ConnectionIsActive, string ExceptionMessage);
        /// <summary>
        /// Static, so a callback passed earlier stays in use for later calls that pass none.
        /// </summary>
        static ConnectionEventHandler TestConnectionCallBack = null;

        /// <summary>
        /// The connection is usable only if it opens and the database has at least one base table.
        /// The callback receives (true, "") on success, (false, "") when no tables are found, and
        /// (false, message) when an exception is thrown.
        /// </summary>
        public static void TestConnection(ConnectionEventHandler callBack = null, TR4LWindow window = null, string connectionString = null)
        {
            if (callBack != null)
                TestConnectionCallBack = callBack;
            // The result of this test goes to the callback in use now, even if another test starts
            // meanwhile (e.g. "/connectto" and the main window's start-up test).
            ConnectionEventHandler currentCallBack = TestConnectionCallBack;

            if (connectionString == null)
                connectionString = getConnectionString();

            // The callback reports an invalid string here, and no test runs.
            if (string.IsNullOrWhiteSpace(connectionString) && TestConnectionCallBack != null)
            {
                TestConnectionCallBack(false, "Der Connectionstring ist ungültig.");
                return;
            }

            // MainWindow shows progress in its own wait control. Any other owner gets a separate
            // wait dialog running the same check.
            if (window is MainWindow)
            {
                var w = window as MainWindow;

                w.waitControl.Caption = "telriNo® wird gestartet...";
                w.waitControl.Content = "Bitte warten Sie, während telriNo® die Verbindung zur Datenbank überprüft...";
                w.waitControl.RunAsync((s, e) =>
                {
                    string Argument = e.Argument as string;
                    object LocalRetValue = false;

                    try
                    {
                        SqlConnection con = new SqlConnection(Argument);
                        con.Open();

                        var cmd = new SqlCommand(@"SELECT COUNT(TABLE_NAME) 
FROM INFORMATION_SCHEMA.TABLES 
WHERE TABLE_TYPE = 'BASE TABLE'", con);
                        var reader = cmd.ExecuteReader();
                        reader.Read();

                        if (Convert.ToInt32(reader.GetValue(0).ToString()) > 0)
                            LocalRetValue = true;

                        cmd.Dispose();
                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        LocalRetValue = ex;
                    }

                    e.Result = LocalRetValue;

                }, (s, e) =>
                {
                    if (currentCallBack != null)
                        currentCallBack(e.Result is bool ? (bool)e.Result : false,
                            e.Result is Exception ? (e.Result as Exception).Message : string.Empty);
                }, connectionString);
            }
            else
            {
                var wda = new WaitDialogAsync();
                wda.Caption = "telriNo® wird gestartet...";
                wda.IsCancelEnabled = false;
                wda.Content = "Bitte warten Sie, während telriNo® die Verbindung zur Datenbank überprüft...";
                wda.Owner = window;
                wda.RunAsync((s, e) =>
                    {
                        string Argument = e.Argument as string;
                        object LocalRetValue = false;

                        try
                        {
                            SqlConnection con = new SqlConnection(Argument);
                            con.Open();

                            var cmd = new SqlCommand(@"SELECT COUNT(TABLE_NAME) 
FROM INFORMATION_SCHEMA.TABLES 
WHERE TABLE_TYPE = 'BASE TABLE'", con);
                            var reader = cmd.ExecuteReader();
                            reader.Read();

                            if (Convert.ToInt32(reader.GetValue(0).ToString()) > 0)
                                LocalRetValue = true;

                            cmd.Dispose();
                            con.Close();
                        }
                        catch (Exception ex)
                        {
                            LocalRetValue = ex;
                        }

                        e.Result = LocalRetValue;

                    },
                    (s, e) =>
                        {
                            if (currentCallBack != null)
                                currentCallBack(e.Result is bool ? (bool)e.Result : false,
                                    e.Result is Exception ? (e.Result as Exception).Message : string.Empty);
                        }, 
                    connectionString);
            }
        }
    }
}
