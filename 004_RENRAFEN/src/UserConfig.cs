/*
 * Stores per-user settings in an INI file under the local application data folder and exposes each
 * one as a typed property on one shared instance reached through Current. Every getter reads its
 * section and key from the INI file on each access and converts the text, treating an empty string
 * as "not set" and falling back to a fixed default. Every setter writes the value back as text, in
 * a form the matching getter can read again. Hotkeys are stored by key name and turned back into
 * Keys values by getKey.
 */
using System;
using System.IO;

namespace RENRAFEN
{
    public class UserConfig
    {
        /// <summary>
        /// Initialised once, when the class is first used; building the path creates the settings
        /// folder if it is missing, so the first access to any member also creates that folder.
        /// </summary>
        static JB.IO.IniFile IF = new JB.IO.IniFile(GetUserINIFileName());
        private static UserConfig currentConfig;
        /// <summary>
        /// Creates the single instance on first read and returns it from then on; all instances
        /// share the static IF anyway, so the instance carries no state of its own.
        /// </summary>
        public static UserConfig Current
        {
            get 
            {
                if (currentConfig == null)
                {
                    currentConfig = new UserConfig();
                }
                return currentConfig; 
            }
        }
        /// <summary>
        /// Get TR4L User config file path
        /// </summary>
        /// <returns>UserConfig.ini path</returns>
        public static string GetUserINIFileName()
        {
            // The folder is created first so that the INI file inside it can be written later.
            if (!Directory.Exists(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DALVALIA\\TelriNo"))
            {
                Directory.CreateDirectory(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DALVALIA\\TelriNo");
            }
            return System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DALVALIA\\TelriNo\\UserConfig.ini";
        }

        public MainWindow.MenueButtonSwitch MainButton
        {
            get 
            {
                // Any stored text other than the three names, including an empty value, reads as
                // Global.
                switch (IF["ButtonSettings"]["MainButton"])
                {
                    case ("Global"): return MainWindow.MenueButtonSwitch.Global;
                    case ("Hidden"): return MainWindow.MenueButtonSwitch.Hidden;
                    case ("Bookmarks"): return MainWindow.MenueButtonSwitch.Bookmarks;
                    default: return MainWindow.MenueButtonSwitch.Global;
                }
            }
            set 
            {
                // Writes the enum name, so the getter's switch can map it back; any other enum
                // value is stored as "Global".
                switch (value)
                {
                    case (MainWindow.MenueButtonSwitch.Global): IF["ButtonSettings"]["MainButton"] = "Global"; break;
                    case (MainWindow.MenueButtonSwitch.Hidden): IF["ButtonSettings"]["MainButton"] = "Hidden"; break;
                    case (MainWindow.MenueButtonSwitch.Bookmarks): IF["ButtonSettings"]["MainButton"] = "Bookmarks"; break;
                    default: IF["ButtonSettings"]["MainButton"] = "Global"; break;
                }
            }
        }
        public long LastUsedCommentsCount
        {
            get 
            { 
                string InStr = IF["CommentSettings"]["LastUsedCommentsCount"]; 
                // An unset value gives 7; non-numeric text makes long.Parse throw a
                // FormatException.
                return ( InStr.Length > 0 ) ? long.Parse(InStr) : 7;
            }
            set { IF["CommentSettings"]["LastUsedCommentsCount"] = value.ToString(); }
        }

        public long LastLoginUserID
        {
            get 
            { 
                string InStr = IF["LoginSettings"]["LastLoginUserID"]; 
                // An unset value gives -1; non-numeric text makes long.Parse throw.
                return ( InStr.Length > 0 ) ? long.Parse(InStr) : -1;
            }
            set { IF["LoginSettings"]["LastLoginUserID"] = value.ToString(); }
        }

        public string ConnectionString
        {
            get { return IF["ConnectionSettings"]["ConnectionString"]; }
            set { IF["ConnectionSettings"]["ConnectionString"] = value; }
        }

        public bool isAutoLogin
        {
            get
            {
                bool _isAutoLogin = false;
                // TryParse leaves false on empty or unreadable text, so auto-login stays off
                // unless "True" or "False" was stored; the check ignores case.
                bool.TryParse(IF["LoginSettings"]["isAutoLogin"],out _isAutoLogin);
                return _isAutoLogin;
            }
            // bool.ToString writes "True" or "False", which TryParse reads back.
            set { IF["LoginSettings"]["isAutoLogin"] = value.ToString(); }
        }

        public bool isFullName
        {
            get
            {
                bool _isFullName = false;
                bool.TryParse(IF["Options"]["isFullName"], out _isFullName);
                return _isFullName;
            }
            set { IF["Options"]["isFullName"] = value.ToString(); }
        }

        public bool isOpenExcel
        {
            get
            {
                // An unset value counts as true, unlike isFullName and isAutoLogin, which default
                // to false.
                if (IF["Options"]["isOpenExcel"] == string.Empty) {return true; }
                bool _isOpenExcel = true;
                // The initial true does not survive a failed parse: TryParse sets false, so stored
                // text such as "yes" reads as false.
                bool.TryParse(IF["Options"]["isOpenExcel"], out _isOpenExcel);
                return _isOpenExcel;
            }
            set { IF["Options"]["isOpenExcel"] = value.ToString(); }
        }

        public bool C1
        {
            get
            {
                // C1 to C7 share one pattern: an empty key reads as visible, readable text as its
                // value, and unreadable text as hidden. There is no C4 key.
                if (IF["VisibleColumns"]["C1_isVisible"] == string.Empty) { return true; }
                bool _C1 = true;
                bool.TryParse(IF["VisibleColumns"]["C1_isVisible"], out _C1);
                return _C1;
            }
            set { IF["VisibleColumns"]["C1_isVisible"] = value.ToString(); }
        }
        public bool C2
        {
            get
            {
                if (IF["VisibleColumns"]["C2_isVisible"] == string.Empty) { return true; }
                bool _C2 = true;
                bool.TryParse(IF["VisibleColumns"]["C2_isVisible"], out _C2);
                return _C2;
            }
            set { IF["VisibleColumns"]["C2_isVisible"] = value.ToString(); }
        }
        public bool C3
        {
            get
            {
                if (IF["VisibleColumns"]["C3_isVisible"] == string.Empty) { return true; }
                bool _C3 = true;
                bool.TryParse(IF["VisibleColumns"]["C3_isVisible"], out _C3);
                return _C3;
            }
            set { IF["VisibleColumns"]["C3_isVisible"] = value.ToString(); }
        }
        public bool C5
        {
            get
            {
                if (IF["VisibleColumns"]["C5_isVisible"] == string.Empty) { return true; }
                bool _C5 = true;
                bool.TryParse(IF["VisibleColumns"]["C5_isVisible"], out _C5);
                return _C5;
            }
            set { IF["VisibleColumns"]["C5_isVisible"] = value.ToString(); }
        }
        public bool C6
        {
            get
            {
                if (IF["VisibleColumns"]["C6_isVisible"] == string.Empty) { return true; }
                bool _C6 = true;
                bool.TryParse(IF["VisibleColumns"]["C6_isVisible"], out _C6);
                return _C6;
            }
            set { IF["VisibleColumns"]["C6_isVisible"] = value.ToString(); }
        }
        public bool C7
        {
            get
            {
                if (IF["VisibleColumns"]["C7_isVisible"] == string.Empty) { return true; }
                bool _C7 = true;
                bool.TryParse(IF["VisibleColumns"]["C7_isVisible"], out _C7);
                return _C7;
            }
            set { IF["VisibleColumns"]["C7_isVisible"] = value.ToString(); }
        }

        // Systemunabhängige Shortcut
        public System.Windows.Forms.Keys StartKey
        {
            get
            {
                // An unset key gives F5; any stored text goes through getKey.
                if (IF["Options"]["StartHotkey"] == string.Empty) { return System.Windows.Forms.Keys.F5; }
                return getKey(IF["Options"]["StartHotkey"]);
            }
            // Keys.ToString writes the enum name, for example "F8". A key with modifiers gives
            // text such as "A, Control", which getKey does not match and reads back as F5.
            set { IF["Options"]["StartHotkey"] = value.ToString(); }
        }
        public System.Windows.Forms.Keys PauseKey
        {
            get
            {
                // An unset key gives F6, but stored text that getKey cannot map gives F5, not F6.
                if (IF["Options"]["PauseHotkey"] == string.Empty) { return System.Windows.Forms.Keys.F6; }
                return getKey(IF["Options"]["PauseHotkey"]);
            }
            set { IF["Options"]["PauseHotkey"] = value.ToString(); }
        }

        /// <summary>
        /// Konvertiere Tastenkombinationen mit System.Windows.Forms.Keys.Unschön aber umständlich bei String to Enum
        /// </summary>
        public System.Windows.Forms.Keys getKey(string _KeyString)
        {
            // A null string skips the switch and returns F5.
            if (_KeyString != null)
            {
                // The match is exact and case-sensitive, so only "A" to "Z" and "F1" to "F12" are
                // mapped. For example "a", "F13" or "Space" all fall through to F5.
                switch (_KeyString)
                {
                    case "A": return System.Windows.Forms.Keys.A;
                    case "B": return System.Windows.Forms.Keys.B;
                    case "C": return System.Windows.Forms.Keys.C;
                    case "D": return System.Windows.Forms.Keys.D;
                    case "E": return System.Windows.Forms.Keys.E;
                    case "F": return System.Windows.Forms.Keys.F;
                    case "G": return System.Windows.Forms.Keys.G;
                    case "H": return System.Windows.Forms.Keys.H;
                    case "I": return System.Windows.Forms.Keys.I;
                    case "J": return System.Windows.Forms.Keys.J;
                    case "K": return System.Windows.Forms.Keys.K;
                    case "L": return System.Windows.Forms.Keys.L;
                    case "M": return System.Windows.Forms.Keys.M;
                    case "N": return System.Windows.Forms.Keys.N;
                    case "O": return System.Windows.Forms.Keys.O;
                    case "P": return System.Windows.Forms.Keys.P;
                    case "Q": return System.Windows.Forms.Keys.Q;
                    case "R": return System.Windows.Forms.Keys.R;
                    case "S": return System.Windows.Forms.Keys.S;
                    case "T": return System.Windows.Forms.Keys.T;
                    case "U": return System.Windows.Forms.Keys.U;
                    case "V": return System.Windows.Forms.Keys.V;
                    case "W": return System.Windows.Forms.Keys.W;
                    case "X": return System.Windows.Forms.Keys.X;
                    case "Y": return System.Windows.Forms.Keys.Y;
                    case "Z": return System.Windows.Forms.Keys.Z;
                    case "F1": return System.Windows.Forms.Keys.F1;
                    case "F2": return System.Windows.Forms.Keys.F2;
                    case "F3": return System.Windows.Forms.Keys.F3;
                    case "F4": return System.Windows.Forms.Keys.F4;
                    case "F5": return System.Windows.Forms.Keys.F5;
                    case "F6": return System.Windows.Forms.Keys.F6;
                    case "F7": return System.Windows.Forms.Keys.F7;
                    case "F8": return System.Windows.Forms.Keys.F8;
                    case "F9": return System.Windows.Forms.Keys.F9;
                    case "F10": return System.Windows.Forms.Keys.F10;
                    case "F11": return System.Windows.Forms.Keys.F11;
                    case "F12": return System.Windows.Forms.Keys.F12;
                    default: break;
                }
            }
            return System.Windows.Forms.Keys.F5;
        }

        /// <summary>
        /// A three-state setting: true, false, or null for "not decided".
        /// </summary>
        public bool? Informativ
        {
            get
            {
                // Lower-casing lets the "True" and "False" written by bool.ToString match. An
                // empty value or any unknown text reads as null, the same as the literal "null".
                switch (IF["TimeSettings"]["Informativ"].ToLower())
                {
                    case "true": return true;
                    case "false": return false;
                    case "null": return null;
                    default: return null;
                }
            }
            set 
            {
                // Null is stored as the word "null" and not as an empty value. Either way it reads
                // back as null.
                if (value == null) { IF["TimeSettings"]["Informativ"] = "null"; return;}
                IF["TimeSettings"]["Informativ"] = value.ToString();
            }
        }

        // PrintLayoutID is saved in UserConfig
        public int PrintLayoutID
        {
            get
            { 
                // Section "PrintSttings" is used with this spelling in both the getter and the
                // setter. Renaming it would lose layout IDs already saved.
                string InStr = IF["PrintSttings"]["LayoutID"]; 
                // An unset value gives layout 0; non-numeric text makes int.Parse throw.
                return ( InStr.Length > 0 ) ? int.Parse(InStr) : 0;
            }
            set { IF["PrintSttings"]["LayoutID"] = value.ToString(); }
        }
    }
}
