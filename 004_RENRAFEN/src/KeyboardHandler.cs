/*
 * Binds two keyboard shortcuts, Control plus the start key and Control plus the pause key from the
 * user settings, to the main window through HotKey objects. Presses are forwarded to the current
 * RecordManager. The constructor reads both keys and registers them; after StartKey or PauseKey
 * changes, initializeHotkeys can be called again to replace the registrations.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RENRAFEN
{
    public class KeyboardHandler
    {
        HotKey Start_hotkey;
        HotKey Pause_hotkey;
        MainWindow MW;
        public System.Windows.Forms.Keys StartKey;
        public System.Windows.Forms.Keys PauseKey;

        public KeyboardHandler(MainWindow _MW)
        {
            MW = _MW;
            StartKey = UserConfig.Current.StartKey;
            PauseKey = UserConfig.Current.PauseKey;
            initializeHotkeys();
        }

        /// <summary>
        /// Each hotkey is unregistered and recreated in its own try block, so a conflict with one
        /// does not stop the other. All conflicts are collected into a single warning.
        /// </summary>
        public void initializeHotkeys()
        {
            string errorMessage = string.Empty;

            try
            {
                if (Start_hotkey != null)
                    Start_hotkey.UnregisterHotKey();

                Start_hotkey = new HotKey(ModifierKeys.Control, StartKey, MW);
                Start_hotkey.HotKeyPressed += (HotKey k) => { start(); };
            }
            catch
            {
                errorMessage += "  der Hotkey 'Aufzeichnung starten' wird bereits verwendet.\r\n";
            }

            try
            {
                if (Pause_hotkey != null)
                    Pause_hotkey.UnregisterHotKey();

                Pause_hotkey = new HotKey(ModifierKeys.Control, PauseKey, MW);
                Pause_hotkey.HotKeyPressed += (HotKey k) => { pause(); };
            }
            catch
            {
                errorMessage += "  der Hotkey 'Aufzeichnung pausieren' wird bereits verwendet.\r\n";
            }

            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                MessageBox.Show("Es ist sind Fehler auftreten: \r\n" + errorMessage + "\r\n Bitte ändern Sie ggf. den Hotkey in Ihren Benutzereinstellungen.", "Hotkey wird bereits verwendet", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }


        /// <summary>
        /// The press handlers ignore the HotKey argument. Pause calls StopTimeRecord with null and
        /// true.
        /// </summary>
        private void start()
        {
            RecordManager.CurrentRecordManager.StartTimeRecord();
        }
        private void pause()
        {
            RecordManager.CurrentRecordManager.StopTimeRecord(null, true);
        }


    }
}
