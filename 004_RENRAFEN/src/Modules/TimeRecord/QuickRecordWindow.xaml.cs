/*
 * Shows a small project picker just above the taskbar at the mouse position, and starts or stops
 * time recording from it. InitializeWindow must run first. It writes a random pipe name to
 * per-user registry storage and starts a named pipe server, so that RequireLauchWindow, possibly
 * called from another process, can read that name and send the launch token. The server handler
 * then calls ActionShow on the window's dispatcher, and ActionShow replaces the static Instance
 * with a fresh window each time. Each window loads the project list asynchronously and filters it
 * by search text and by the saved list choice. It closes itself once the focus watcher reports it
 * unused and the mouse is not over it.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using RENRAFEN.Modules.Data;
using JB.Modules.WindowFocusWatcher;
using JB.Modules.Networking;
using System.Reflection;
using System.Windows.Threading;
using System.Data;
using System.Runtime.InteropServices;

namespace RENRAFEN.Modules.TimeRecord
{
    /// <summary>
    /// Interaction logic for QuickRecordWindow.xaml
    /// </summary>
    public partial class QuickRecordWindow : Window
    {
        /// <summary>
        /// Created only one second after Loaded (see CloseBlocker_Tick), so it stays null if the
        /// window closes before then.
        /// </summary>
        JB.Modules.WindowFocusWatcher.WindowFocusWatcher WFW;
        /// <summary>
        /// The current window instance
        /// </summary>
        public static QuickRecordWindow Instance;

        /// <summary>
        /// Started by InitializeWindow and stopped in Current_Exit; it listens on the pipe named by
        /// Pipename.
        /// </summary>
        public static JB.Modules.Networking.NamedPipeServer Server;
        /// <summary>
        /// Every property below reads and writes its value through this per-user registry storage,
        /// so a second process can read the pipe name written here.
        /// </summary>
        private static DALVALIA.Licensing.RegistryStorage RegStorage = new DALVALIA.Licensing.RegistryStorage(DALVALIA.Licensing.RegistryStorage.RegistryTarget.User, @"SOFTWARE\DALVALIA\telriNo\ServerConfig", "YOUR_REGISTRY_SALT");

        /// <summary>
        /// Gets the pipe name
        /// </summary>
        public static string Pipename
        {
            // Written with a fresh random name by InitializeWindow; RequireLauchWindow reads it to
            // find the running server.
            get
            {
                return RegStorage["Pipename"];
            }
            set
            {
                RegStorage["Pipename"] = value;
            }
        }

        /// <summary>
        /// Gets the current process ID
        /// </summary>
        public static string ProcessId
        {
            // Holds, as text, the ID of the process that last ran InitializeWindow.
            get
            {
                return RegStorage["ProcessId"];
            }
            set
            {
                RegStorage["ProcessId"] = value;
            }
        }

        private static bool RunWithTelriNo
        {
            get
            {
                // Empty or whitespace counts as false; any other text must parse as a boolean
                // ("True" or "False", in any case), or bool.Parse throws a FormatException.
                return !String.IsNullOrWhiteSpace(RegStorage["RunWithTelriNo"]) && bool.Parse(RegStorage["RunWithTelriNo"]);
            }
            set
            {
                RegStorage["RunWithTelriNo"] = value.ToString();
            }
        }

        public static string LastListValue
        {
            get
            {
                if (RegStorage["LastListValue"] != null)
                    return RegStorage["LastListValue"];
                // Defaults to "true" when nothing is stored, which makes UpdateFilter show the
                // user's bookmark rows.
                return "true";
            }
            set
            {
                RegStorage["LastListValue"] = value;
            }
        }

        /// <summary>
        /// Handle of the optional launcher process; Current_Exit closes it.
        /// </summary>
        static System.Diagnostics.Process Launcher = null;

        /// <summary>
        /// Message body that Server_DataReceived compares against; any other message is ignored.
        /// </summary>
        const string Token = "RequireLaunchQuickRecordWindow";
        /// <summary>
        /// Shell app bar message code that asks SHAppBarMessage for the taskbar rectangle.
        /// </summary>
        private const int ABM_GETTASKBARPOS = 5;

        /// <summary>
        /// Sends a window launch request
        /// </summary>
        public static void RequireLauchWindow()
        {
            // The pipe name is read from registry storage, so this reaches the server started by
            // the most recent InitializeWindow.
            JB.Modules.Networking.NamedPipeClient Client = new NamedPipeClient(Pipename, "localhost");
            Client.SendData(Token);
            Client.Disconnect();
        }

        /// <summary>
        /// Called when a network package is received
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Server_DataReceived(object sender, JB.Modules.Networking.CommonNetworking.NetworkDataReceivedEventArgs e)
        {
            // Non-string payloads and strings other than Token are dropped silently.
            if (!(e.ReceivedMessage is string))
                return;
            if (!(((string)e.ReceivedMessage).Equals(Token)))
                return;
            // Marshals to the dispatcher of the current Instance, because WPF windows must be
            // created and shown on their dispatcher thread.
            Instance.Dispatcher.Invoke(new System.Action(() =>
            {
                ActionShow();
            }));
        }

        /// <summary>
        /// Initializes the windo instance and its server process
        /// </summary>
        public static void InitializeWindow()
        {
            // Ten characters drawn from the given alphabet give each run its own pipe name, which
            // is stored for RequireLauchWindow.
            Pipename = "DALVALIATelriNoQRWPipe" + DALVALIA.Licensing.Crypt.RandomString(10, "ABCEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890");
            ProcessId = Process.GetCurrentProcess().Id.ToString();
            Server = new JB.Modules.Networking.NamedPipeServer(Pipename, 1);
            Server.DataReceived += new JB.Modules.Networking.CommonNetworking.NetworkDataReceivedHandler(Server_DataReceived);
            Server.Start();
            // A first window is created but not shown, so that Server_DataReceived has a
            // Dispatcher to invoke on and ActionShow can read IsVisible.
            Instance = new QuickRecordWindow();
            // On application exit, Current_Exit stops the server and releases the launcher handle.
            Application.Current.Exit += new ExitEventHandler(Current_Exit);



            // The launcher starts only when the stored flag is true and the exe sits next to the
            // entry assembly.
            if (RunWithTelriNo)
            {
                //Need to start exe?
                if (System.IO.File.Exists(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\telriNoAppLauncher.exe"))
                    Launcher = System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\telriNoAppLauncher.exe", "/RunInNotifactionArea");
            }
        }

        public QuickRecordWindow()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            // Both handlers unsubscribe themselves, so each of them runs only once per window.
            this.SourceInitialized += new EventHandler(QuickRecordWindow_SourceInitialized);
            this.Loaded += new RoutedEventHandler(QuickRecordWindow_Loaded);
        }

        DispatcherTimer CloseBlocker;

        void QuickRecordWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(QuickRecordWindow_Loaded);

            // The one-second delay keeps the focus watcher unattached, so the window cannot close
            // itself through WFW_MeWasNotUsed during its first second.
            CloseBlocker = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 1) };
            CloseBlocker.Tick += new EventHandler(CloseBlocker_Tick);
            CloseBlocker.Start();
        }

        void CloseBlocker_Tick(object sender, EventArgs e)
        {
            // Stopping first makes this a one-shot timer, so only one watcher is attached.
            CloseBlocker.Stop();

            WFW = new WindowFocusWatcher(Instance);
            WFW.MeWasNotUsed += new EventHandler(WFW_MeWasNotUsed);
        }

        void QuickRecordWindow_SourceInitialized(object sender, EventArgs e)
        {
            this.SourceInitialized -= new EventHandler(QuickRecordWindow_SourceInitialized);
            this.Closed += new EventHandler(QuickRecordWindow_Closed);
            
            //Populate Items
            JB.Threading.Async.RunAsyncWait(new System.ComponentModel.DoWorkEventHandler((ss, ee) =>
            {
                // Runs off the UI thread; ee.Argument is the authenticated user's ID, passed as
                // the argument below.
                ee.Result = QuickRecordWindowData.GetListContent((long)ee.Argument);
            })
            , new System.ComponentModel.RunWorkerCompletedEventHandler((sss, eee) =>
            {
                // On completion the table is sorted by ListCaption and bound. UpdateFilter must
                // come after the binding, because it returns early while DataContext is null.
                var Result = eee.Result as System.Data.DataTable;
                Result.DefaultView.Sort = "ListCaption ASC";
                this.itemPicker.DataContext = Result;

                UpdateFilter();
            })
            , UserSecurity.Users.AuthenticatedUser.ID, null, null, this.backgroundControl, false);

            // Setting the selection fires cbDatenauswahl_SelectionChanged. That filter call does
            // nothing if the list has not finished loading, and the completion handler filters
            // again afterwards.
            this.cbDatenauswahl.SelectedValue = LastListValue;
        }

        void WFW_MeWasNotUsed(object sender, EventArgs e)
        {
            // The window closes only when the watcher reports it unused and the pointer is not
            // over it.
            if (!this.IsMouseOver)
                this.Close();
        }

        void QuickRecordWindow_Closed(object sender, EventArgs e)
        {
            // WFW is still null when the window closes within its first second.
            if (WFW != null)
                WFW.MeWasNotUsed -= new EventHandler(WFW_MeWasNotUsed);

            // Persists the list choice, so the next window opens with it.
            LastListValue =  cbDatenauswahl.SelectedValue.ToString();
        }

        /// <summary>
        /// Updates the current window position to mouse
        /// </summary>
        public void UpdateLocation()
        {
            // Left centers the window horizontally on the pointer, and Top puts the window's
            // bottom edge on the taskbar's top edge. For example, pointer X 800, width 300,
            // taskbar top 1040 and height 400 give Left 650 and Top 640.
            Rect taskBarPosition = GetTaskbarPosition();
            this.Left = System.Windows.Forms.Control.MousePosition.X - (this.Width / 2);
            this.Top = (taskBarPosition.Top - this.Height);
        }

        /// <summary>
        /// Updates the filter of the viewable dataset
        /// </summary>
        void UpdateFilter()
        {
            // Returns early until the async load in QuickRecordWindow_SourceInitialized has bound
            // the table.
            if (this.itemPicker == null || this.itemPicker.DataContext == null)
                return;
            var Content = this.itemPicker.DataContext as System.Data.DataTable;
            string NewFilter = string.Empty;

            // The search text is escaped for LIKE and matched anywhere in SearchText, which holds
            // the list caption plus the client caption.
            if (this.SearchTextBox.Text.Length > 0)
                NewFilter += string.Format("SearchText like '%{0}%'", EscapeLikeValue(this.SearchTextBox.Text));
            
            // "true" keeps the current user's bookmark rows; any other value keeps rows with no
            // User_ID, the all-projects part of the query. Both branches start with "AND", which
            // is joined directly onto the search clause.
            if (this.cbDatenauswahl.SelectedValue.ToString().Equals("true"))
                NewFilter +=  string.Format("AND User_ID = {0}",UserSecurity.Users.AuthenticatedUser.ID );
            else
                NewFilter += string.Format("AND Isnull(User_ID,-1) = -1");

            // Without search text the filter starts with "AND ", which is cut off here. For
            // example, user 7 with "true" gives "AND User_ID = 7", which becomes "User_ID = 7".
            if (NewFilter.StartsWith("AND "))
                NewFilter = NewFilter.Substring(4, NewFilter.Length-4);


            Content.DefaultView.RowFilter = NewFilter;
        }

        /// <summary>
        /// Escapes a value for use inside a LIKE pattern of a row filter
        /// </summary>
        static string EscapeLikeValue(string Value)
        {
            // Wildcards and brackets are wrapped in brackets so they match literally, and single
            // quotes are doubled so they do not end the filter's string literal; for example,
            // 50%'s becomes 50[%]''s.
            StringBuilder SB = new StringBuilder();
            foreach (char C in Value)
            {
                if (C == '*' || C == '%' || C == '[' || C == ']')
                    SB.Append('[').Append(C).Append(']');
                else if (C == '\'')
                    SB.Append("''");
                else
                    SB.Append(C);
            }
            return SB.ToString();
        }

        #region Events

        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateFilter();
        }

        private void cbDatenauswahl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFilter();
        }
        

        private void SucheZuruecksetzen_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text fires SearchTextBox_TextChanged, which refilters the list.
            this.SearchTextBox.Text = string.Empty;
        }

        private void StartRecordClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
                return;
            Button BTN = sender as Button;

            if (BTN.DataContext == null)
                return;
            
            // Each list button's DataContext is the DataRowView of its row; anything else is
            // ignored.
            object R = BTN.DataContext;
            if (!(R is System.Data.DataRowView))
                return;
            System.Data.DataRow DR = (R as System.Data.DataRowView).Row;
            // The window closes before recording starts; ID is the ID column of the row loaded by
            // GetListContent.
            this.Close();
            RecordManager.CurrentRecordManager.StartTimeRecord(DR.Field<long>("ID"));
        }
        #endregion

        #region Binding Events

        private void SaveTimeRecord_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when IsRecordActive has a value and that value is true; null counts as
            // no active record.
            e.CanExecute = RecordManager.CurrentRecordManager.IsRecordActive != null && RecordManager.CurrentRecordManager.IsRecordActive.Value == true;
        }

        private void SaveTimeRecord_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
            RecordManager.CurrentRecordManager.StopTimeRecord(null, true);
        }

        #endregion

        #region Activation events

        /// <summary>
        /// Actives the Client window
        /// </summary>
        public static void ActionShow()
        {
            // A closed WPF window cannot be shown again, so each call closes a visible window,
            // builds a new one and stores it in Instance.
            if (Instance.IsVisible)
                Instance.Close();
            Instance = new QuickRecordWindow();
            Instance.UpdateLocation();
            // Topmost is set only for the Show call, which brings the window to the front, and is
            // then cleared so the window does not stay above others.
            Instance.Topmost = true;
            Instance.Show();
            Instance.Topmost = false;
        }

        private static void Current_Exit(object sender, ExitEventArgs e)
        {
            if (Server != null)
                Server.Stop();

            // Dispose is called on the watcher type itself, not on any window's WFW field.
            JB.Modules.WindowFocusWatcher.WindowFocusWatcher.Dispose();

            // Process.Close releases the handle only and does not end the launcher; any exception
            // it throws is swallowed.
            if (Launcher != null)
                try
                {
                    Launcher.Close();
                }
                catch
                {
                }
        }

        #endregion

        #region Position Calculations
        /// <summary>
        /// Managed rectangle that holds width and height instead of RECT's right and bottom edges.
        /// </summary>
        class Rect
        {
            public Rect(int _Left, int _Top, int _Width, int _Height)
            {
                this.Left = _Left;
                this.Top = _Top;
                this.Width = _Width;
                this.Height = _Height;
            }

            public int Top { get; set; }
            public int Left { get; set; }
            public int Height { get; set; }
            public int Width { get; set; }
        }

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        static extern IntPtr SHAppBarMessage(int msg, ref APPBARDATA data);

        /// <summary>
        /// Sequential layout matches the native structure that SHAppBarMessage fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        static Rect GetTaskbarPosition()
        {
            APPBARDATA mData = new APPBARDATA();
            // cbSize must hold the marshaled struct size before the call, as the shell expects.
            mData.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(mData);
            // A zero return means the taskbar rectangle was not obtained, and a Win32Exception is
            // thrown.
            if (SHAppBarMessage(ABM_GETTASKBARPOS, ref mData) == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception("Please re-install Windows");
            // Converts edges to a size: left 0, top 1040, right 1920 and bottom 1080 give Rect(0,
            // 1040, 1920, 40).
            return new Rect(
                mData.rc.left,
                mData.rc.top,
                mData.rc.right - mData.rc.left,
                mData.rc.bottom - mData.rc.top);
        }
        #endregion

    }
}
