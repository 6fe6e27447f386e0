/*
 * Options dialog that loads the user settings from UserConfig.Current when it opens and, on OK,
 * writes them back and pushes the hotkeys and the Informativ value to App.MainWindowInstance. The
 * autostart checkbox mirrors whether a shortcut file exists in the Startup folder, and OK creates
 * or deletes that file through WshShell. Both hotkey combo boxes take their items from one
 * in-memory DataTable, which is filled in the constructor before Loaded. calculateTables keeps the
 * two boxes from offering each other's selected key. The comments count is edited in a text box
 * whose buttons step it within 0 to 99.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Data;
using System.Windows.Controls;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using System.IO;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für OptionDialog.xaml
    /// </summary>
    public partial class OptionDialog : TR4LWindow
    {
        /// <summary>
        /// Autostart is recorded only by whether this file exists: Loaded reads it, and OK creates
        /// or deletes it.
        /// </summary>
        static readonly string startupstring = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\TelriNo Client.lnk";
        /// <summary>
        /// CodeBase is a file URI of the running assembly; its local path becomes the shortcut target.
        /// </summary>
        static readonly string sourcestring = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath; 
        /// <summary>
        /// Taken from UserConfig.Current in the constructor; Loaded reads from it and OK writes
        /// every edited value back to it.
        /// </summary>
        UserConfig config;
        public static RoutedCommand OKCommand = new RoutedCommand();
        /// <summary>
        /// Source of the hotkey items. Both boxes receive the views of this table's DefaultView,
        /// which calculateTables later matches with object.Equals and Items.Contains.
        /// </summary>
        DataTable defaultTable = new DataTable();
        /// <summary>
        /// createDefaultTable runs here, so the table is already filled when OptionDialog_Loaded
        /// copies its rows into the combo boxes.
        /// </summary>
        public OptionDialog()
        {
            this.InitializeComponent();
            this.Owner = App.MainWindowInstance;
            config = UserConfig.Current;
            Loaded += new System.Windows.RoutedEventHandler(OptionDialog_Loaded);
            createDefaultTable();
        }

        private void OKCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Until Loaded has filled the fields, the handler returns and CanExecute keeps its
            // default of false, so OK stays disabled.
            if (!IsLoaded) return;
            e.CanExecute = itBcommentsCount.IsValid;
        }

        private void OKCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A shortcut is created only when none exists, so an existing one keeps its target.
            // Unchecking deletes it, and File.Delete does not throw when the file is already
            // absent.
            if (CBAutoStart.IsChecked == true)
            {
                if (!System.IO.File.Exists(startupstring))
                    createShortcut();
            }else
                System.IO.File.Delete(startupstring);

            config.isFullName = (bool)CBName.IsChecked;
            config.isOpenExcel = (bool)CBExcel.IsChecked;
            // This runs only after CanExecute found itBcommentsCount.IsValid true.
            config.LastUsedCommentsCount = long.Parse(itBcommentsCount.Text);
            // The SelectedValue text of each box goes through config.getKey to become a Keys
            // value. That value is stored in config and also handed to the main window's KeyBoard
            // below.
            Keys start = config.getKey(CBStart.SelectedValue.ToString());
            Keys pause = config.getKey(CBPause.SelectedValue.ToString());

            config.StartKey = start;
            config.PauseKey = pause;

            bool? informativ = null;
            // Each CBInformativ item carries its value as a DataContext string. "null", "false"
            // and "true" map to the three states of the nullable bool; any other string leaves it
            // null.
            switch (((System.Windows.Controls.ComboBoxItem)CBInformativ.SelectedItem).DataContext.ToString())
            {
                case "null":
                    informativ = null;
                    break;
                case "false":
                    informativ = false;
                    break;
                case "true":
                    informativ = true;
                    break;
            }
            config.Informativ = informativ;
            
                


            // Hotkeyänderung
            App.MainWindowInstance.KeyBoard.StartKey = start;
            // Both keys are assigned before initializeHotkeys, so that single call receives the
            // new pair.
            App.MainWindowInstance.KeyBoard.PauseKey = pause;
            App.MainWindowInstance.KeyBoard.initializeHotkeys();
            // The main window gets the new value directly as well as through config.
            App.MainWindowInstance.Informativ = informativ;
            Close();
        }

        private void createShortcut()
        {
            //Create shortcut for windows startup
            WshShell wsh = new WshShell();
            // CreateShortcut returns a shortcut object for the given path; nothing is written to
            // disk until Save.
            IWshShortcut shortcut = (IWshShortcut)wsh.CreateShortcut(startupstring);
            // The target is the running assembly's local file path held in sourcestring.
            shortcut.TargetPath = sourcestring;
            shortcut.Save();
        }

        private void OptionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The checkbox follows the file on disk, not a stored setting.
            if (System.IO.File.Exists(startupstring))
                CBAutoStart.IsChecked = true;
            else
                CBAutoStart.IsChecked = false;
            
            CBName.IsChecked = config.isFullName;
            CBExcel.IsChecked = config.isOpenExcel;
            itBcommentsCount.Text = config.LastUsedCommentsCount.ToString();

            // The same view objects go into both boxes. The selection handlers below then trim the
            // boxes through calculateTables.
            foreach (DataRowView view in defaultTable.DefaultView)
            {
                CBStart.Items.Add(view);
                CBPause.Items.Add(view);
            }
            // The selection-change handlers call calculateTables, which removes each box's chosen
            // key from the other box.
            CBStart.SelectedValue = UserConfig.Current.StartKey;
            CBPause.SelectedValue = UserConfig.Current.PauseKey;
            // Index 0, 1 and 2 stand for null, false and true, the same three values the OK switch
            // reads back from DataContext.
            if (UserConfig.Current.Informativ == null) CBInformativ.SelectedIndex = 0;
            else if (!(bool)UserConfig.Current.Informativ) CBInformativ.SelectedIndex = 1;
            else CBInformativ.SelectedIndex = 2;
        }

        private void btnIncreaseComments_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            // Text that is not numeric leaves the box unchanged. Otherwise the value goes up by
            // one and is capped at 99, e.g. "98" becomes "99" and "99" stays "99".
            if(int.TryParse(itBcommentsCount.Text, out i))
            {
                i++;
                if( i > 99 ) { i = 99; }
                itBcommentsCount.Text = i.ToString();
            }
        }

        private void btnDecreaseComments_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            // Counterpart of the increase button with a floor of 0, e.g. "5" becomes "4" and "0"
            // stays "0".
            if (int.TryParse(itBcommentsCount.Text, out i))
            {
                i--;
                if (i < 0) { i = 0; }
                itBcommentsCount.Text = i.ToString();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region Tastaturänderung

        /// <summary>
        /// erstellt eine standard-tabelle für beide Comboboxen
        /// </summary>
        private void createDefaultTable()
        {
            // Key holds the text that OK passes to config.getKey. Both columns carry the same
            // string in all 38 rows.
            defaultTable.Columns.Add(new DataColumn("Key"));
            defaultTable.Columns.Add(new DataColumn("KeyView"));

            // Rows are added A to Z and then F1 to F12, which sets the order in which the boxes
            // list them.
            var row = defaultTable.NewRow();
            row["Key"] = "A";
            row["KeyView"] = "A";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "B";
            row["KeyView"] = "B";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "C";
            row["KeyView"] = "C";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "D";
            row["KeyView"] = "D";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "E";
            row["KeyView"] = "E";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F";
            row["KeyView"] = "F";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "G";
            row["KeyView"] = "G";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "H";
            row["KeyView"] = "H";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "I";
            row["KeyView"] = "I";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "J";
            row["KeyView"] = "J";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "K";
            row["KeyView"] = "K";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "L";
            row["KeyView"] = "L";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "M";
            row["KeyView"] = "M";
            defaultTable.Rows.Add(row);
          
            row = defaultTable.NewRow();
            row["Key"] = "N";
            row["KeyView"] = "N";
            defaultTable.Rows.Add(row);


            row = defaultTable.NewRow();
            row["Key"] = "O";
            row["KeyView"] = "O";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "P";
            row["KeyView"] = "P";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "Q";
            row["KeyView"] = "Q";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "R";
            row["KeyView"] = "R";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "S";
            row["KeyView"] = "S";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "T";
            row["KeyView"] = "T";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "U";
            row["KeyView"] = "U";
            defaultTable.Rows.Add(row);
       
            row = defaultTable.NewRow();
            row["Key"] = "V";
            row["KeyView"] = "V";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "W";
            row["KeyView"] = "W";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "X";
            row["KeyView"] = "X";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "Y";
            row["KeyView"] = "Y";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "Z";
            row["KeyView"] = "Z";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F1";
            row["KeyView"] = "F1";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F2";
            row["KeyView"] = "F2";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F3";
            row["KeyView"] = "F3";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F4";
            row["KeyView"] = "F4";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F5";
            row["KeyView"] = "F5";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F6";
            row["KeyView"] = "F6";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F7";
            row["KeyView"] = "F7";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F8";
            row["KeyView"] = "F8";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F9";
            row["KeyView"] = "F9";
            defaultTable.Rows.Add(row);

            row = defaultTable.NewRow();
            row["Key"] = "F10";
            row["KeyView"] = "F10";
            defaultTable.Rows.Add(row);
            
            row = defaultTable.NewRow();
            row["Key"] = "F11";
            row["KeyView"] = "F11";
            defaultTable.Rows.Add(row);
           
            row = defaultTable.NewRow();
            row["Key"] = "F12";
            row["KeyView"] = "F12";
            defaultTable.Rows.Add(row);

        }

        /// <summary>
        /// rechnet die verfügbaren tabellenreihen für pauseBeginnen und startBeenden aus
        /// </summary>
        private void calculateTables()
        {
            // Both selections are read before any Items are removed or added, and the passes below
            // compare against these saved views.
            DataRowView selStart = (DataRowView)CBStart.SelectedItem;
            DataRowView selPause = (DataRowView)CBPause.SelectedItem;

            //remove invalid objects
            foreach (DataRowView view in defaultTable.DefaultView)
            {
                // First pass: each box loses every row except its own selection, or every row when
                // nothing is selected.
                if (!object.Equals(selStart, view))
                    CBStart.Items.Remove(view);
                if(!object.Equals(selPause, view))
                    CBPause.Items.Remove(view);
            }
            //add missing objects
            foreach(DataRowView view in defaultTable.DefaultView)
            {
                // Second pass: each box re-adds, in table order, every row that is not the other
                // box's selection, so the kept selection now comes first. Example: Start on F1 and
                // Pause on F2 gives Start F1, A…Z, F3…F12 and Pause F2, A…Z, F1, F3…F12.
                if (!object.Equals(selPause, view) && !CBStart.Items.Contains(view))
                    CBStart.Items.Add(view);
                if (!object.Equals(selStart, view) && !CBPause.Items.Contains(view))
                    CBPause.Items.Add(view);
            }
        }

        /// <summary>
        /// A change in either box reruns the same rebuild, so each list always leaves out the other
        /// box's current key.
        /// </summary>
        private void CBStart_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            calculateTables();
        }

        private void CBPause_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            calculateTables();
        }

        #endregion //Tastaturänderung
    }
}
