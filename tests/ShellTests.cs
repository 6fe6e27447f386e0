/*
 * Tests where the desktop program takes its connection string and how the user's settings reach
 * the ini file. It works against the real per-user application-data folder, Settings.Default and
 * UserConfig.Current, and puts back every value it changes. The order under test is: an ini file
 * in IniFolder with a connection value, then the application setting, then the user config. The
 * two connection-string tests create and delete the same folder, so both hold Sync while doing so.
 */
using System;
using System.IO;
using RENRAFEN;
using RENRAFEN.Data;
using Xunit;

namespace telriNo.Tests
{
    /// <summary>
    /// 004's start: where the connection string comes from, and the user's settings file. Paths are built the way 004
    /// builds them (Windows separators inside the strings).
    /// </summary>
    public class ShellTests
    {
        /// <summary>
        /// The tests delete this whole folder recursively, together with everything in it.
        /// </summary>
        private static readonly string IniFolder =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\NorteNor\\TelriNo\\2";

        private static readonly object Sync = new object();

        [Fact]
        public void ConnectionString_ComesFromIniFolderThenSettingThenUserConfig()
        {
            lock (Sync)
            {
                // The original values, restored in the finally whatever the outcome.
                string setting = RENRAFEN.Properties.Settings.Default.tr4lConnectionString;
                string user = UserConfig.Current.ConnectionString;
                try
                {
                    RENRAFEN.Properties.Settings.Default.tr4lConnectionString = "Data Source=setting;Initial Catalog=tr4l";
                    UserConfig.Current.ConnectionString = "Data Source=user;Initial Catalog=tr4l";
                    // With all three sources set, the ini file wins.
                    WriteIni("server.ini", "Data Source=ini;Initial Catalog=tr4l");

                    Assert.Equal("Data Source=ini;Initial Catalog=tr4l", Connection.getConnectionString());

                    // Without the folder, the application setting comes next.
                    Directory.Delete(IniFolder, true);
                    Assert.Equal("Data Source=setting;Initial Catalog=tr4l", Connection.getConnectionString());

                    // An empty setting counts as absent, so the user config is used.
                    RENRAFEN.Properties.Settings.Default.tr4lConnectionString = "";
                    Assert.Equal("Data Source=user;Initial Catalog=tr4l", Connection.getConnectionString());
                }
                finally
                {
                    // The test body may have deleted the folder already.
                    if (Directory.Exists(IniFolder))
                        Directory.Delete(IniFolder, true);
                    RENRAFEN.Properties.Settings.Default.tr4lConnectionString = setting;
                    UserConfig.Current.ConnectionString = user;
                }
            }
        }

        [Fact]
        public void ConnectionString_FirstIniWithAValueWinsOverLaterOnesWithout()
        {
            lock (Sync)
            {
                try
                {
                    Directory.CreateDirectory(IniFolder);
                    // Four files with a section, but no connection value.
                    foreach (string name in new[] { "a.ini", "m.ini", "server.ini", "desktop.ini" })
                        File.WriteAllText(Path.Combine(IniFolder, name), "[Other]\r\nKey=1\r\n");
                    // The value goes into the file the folder lists first, so files without one follow it.
                    WriteIni(Path.GetFileName(Directory.GetFiles(IniFolder)[0]), "Data Source=ini;Initial Catalog=tr4l");

                    Assert.Equal("Data Source=ini;Initial Catalog=tr4l", Connection.getConnectionString());
                }
                finally
                {
                    Directory.Delete(IniFolder, true);
                }
            }
        }

        [Fact]
        public void UserConfig_ValuesGoToTheIniFileAndReadBack()
        {
            var config = UserConfig.Current;
            var file = new JB.IO.IniFile(UserConfig.GetUserINIFileName());
            bool? informativ = config.Informativ;
            System.Windows.Forms.Keys start = config.StartKey, pause = config.PauseKey;
            long comments = config.LastUsedCommentsCount;
            try
            {
                // null is written to the file as the text "null". Reading through a new IniFile
                // shows the value reached the file.
                config.Informativ = null;
                Assert.Equal("null", new JB.IO.IniFile(UserConfig.GetUserINIFileName())["TimeSettings"]["Informativ"]);
                Assert.Null(config.Informativ);
                config.Informativ = false;
                Assert.False(config.Informativ);

                config.StartKey = System.Windows.Forms.Keys.Q;
                config.PauseKey = System.Windows.Forms.Keys.F9;
                // Keys values are stored by their enum name.
                Assert.Equal("Q", new JB.IO.IniFile(UserConfig.GetUserINIFileName())["Options"]["StartHotkey"]);
                Assert.Equal(System.Windows.Forms.Keys.Q, config.StartKey);
                Assert.Equal(System.Windows.Forms.Keys.F9, config.PauseKey);

                config.LastUsedCommentsCount = 12;
                Assert.Equal(12, config.LastUsedCommentsCount);
            }
            finally
            {
                // Puts back the user's own values, which the test overwrote in the real settings
                // file.
                config.Informativ = informativ;
                config.StartKey = start;
                config.PauseKey = pause;
                config.LastUsedCommentsCount = comments;
            }
        }

        private static void WriteIni(string name, string connectionString)
        {
            Directory.CreateDirectory(IniFolder);
            // Overwrites any file of that name with one section holding only the ConnectionString
            // key.
            File.WriteAllText(Path.Combine(IniFolder, name), "[TelriNo Connections]\r\nConnectionString=" + connectionString + "\r\n");
        }
    }
}
