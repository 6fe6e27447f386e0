/*
 * Runs the main window of a time-tracking program. Start-up only goes on after a valid license, an
 * allowed instance count and a working database connection, and it makes sure that users exist and
 * that one of them logs on. Start-up is a chain: MainWindow_New_SourceInitialized,
 * MainWindow_Loaded_Step2 and Logon run first, and once the authenticated user changes,
 * Users_AuthenticatedUserChanged runs, which leads to BaseSettingsCheckCompletedHandler. The
 * shared RecordManager raises start, stop and restore events, and these drive the comment box, the
 * duration timer and the overlay icon. Client and project lists load in the background and are
 * narrowed by DataView row filters built from the chosen list type and the search text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using DALVALIA.Licensing;
using JB.Threading;
using JB.Modules.WindowPositioning;
using JB.Modules.Update;
using JB.Modules.CommandLine;
using RENRAFEN.Data;
using RENRAFEN.Dialogs;
using RENRAFEN.Modules.AdditionContent;
using RENRAFEN.Modules.Billing;
using RENRAFEN.Modules.Billing.Dialogs;
using RENRAFEN.Modules.Billing.Overview;
using RENRAFEN.Modules.MultiBilling;
using RENRAFEN.Modules.WorkTime;
using RENRAFEN.Modules.UserManagement;
using RENRAFEN.Modules.TimeRecord.Manipulation;
using RENRAFEN.Modules.DefaultComments;
using RENRAFEN.Licensing;
using RENRAFEN.TR4LControls;
using logic = RENRAFEN.MainWindowData;
using RENRAFEN.Modules.TimeRecord;

namespace RENRAFEN
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : TR4LWindow
	{
        #region Fields
        /// <summary>
        /// Stores the Manual Record Status as Program Wide static Property
        /// </summary>
        public static Boolean isManualTimeRecordOpen = false;
        #endregion
        #region Properties
        /// <summary>
        /// Registered with a default of -1 and two-way binding by default. In this window it is set
        /// only from the authenticated user's ID in Users_AuthenticatedUserChanged, so it stays -1
        /// until a logon completes.
        /// </summary>
        public static readonly DependencyProperty UserIDProperty =
			DependencyProperty.Register("UserID", typeof(long), typeof(MainWindow), new FrameworkPropertyMetadata((long)-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public long UserID
		{
			get
			{
				return (long)GetValue(UserIDProperty);
			}
			set
			{
				SetValue(UserIDProperty, value);
			}
		}
		
		#region Commands
		/// <summary>
		/// Static routed commands shared by every MainWindow. Most are paired below with a
		/// CanExecute handler and an Executed handler of matching name. AddProjectTimeRecordCommand
		/// also gets Ctrl+N in MainWindow_SourceInitialized.
		/// </summary>
		public static RoutedCommand ProgramInfoCommand = new RoutedCommand();
		public static RoutedCommand ClientPropertiesCommand = new RoutedCommand();
		public static RoutedCommand NewClientCommand = new RoutedCommand();
		public static RoutedCommand AddClientToBookmarksCommand = new RoutedCommand();
		public static RoutedCommand RemoveClientFromBookmarksCommand = new RoutedCommand();
		public static RoutedCommand ProjectPropertiesCommand = new RoutedCommand();
		public static RoutedCommand NewProjectCommand = new RoutedCommand();
		public static RoutedCommand AddProjectToBookmarksCommand = new RoutedCommand();
		public static RoutedCommand RemoveProjectFromBookmarksCommand = new RoutedCommand();
		public static RoutedCommand ListChangedCommand = new RoutedCommand();
		public static RoutedCommand EditProjectTimeRecordsCommand = new RoutedCommand();
		public static RoutedCommand EndTimeRecordCommand = new RoutedCommand();
		public static RoutedCommand NewProjectTimeRecordCommand = new RoutedCommand();
		public static RoutedCommand AddProjectTimeRecordCommand = new RoutedCommand();
		public static RoutedCommand UserChangeLoginDataCommand = new RoutedCommand();
		public static RoutedCommand LogoffCommand = new RoutedCommand();
		public static RoutedCommand ExitCommand = new RoutedCommand();
		public static RoutedCommand ManagesUsersCommand = new RoutedCommand();
		public static RoutedCommand MasterDataCommand = new RoutedCommand();
		public static RoutedCommand HistoryButtonCommand = new RoutedCommand();
		public static RoutedCommand PrintCommand = new RoutedCommand();
		public static RoutedCommand LicenseInfoCommand = new RoutedCommand();
		public static RoutedCommand OverlayBtnPlayCommand = new RoutedCommand();
        public static RoutedCommand OverlayBtnPauseCommand = new RoutedCommand();
		public static RoutedCommand StatisticsCommand = new RoutedCommand();
        public static RoutedCommand uberCommand = new RoutedCommand();
		public static RoutedCommand handbuchCommand = new RoutedCommand();
		public static RoutedCommand ConnectionSettingsCommand = new RoutedCommand();
		public static RoutedCommand ExtHistoryCommand = new RoutedCommand();
        public static RoutedCommand SingleBillingCommand = new RoutedCommand();
        public static RoutedCommand ReturnCommand = new RoutedCommand();
		public static RoutedCommand UncheckClientCommand = new RoutedCommand();

		#endregion
		#region enums

		/// <summary>
		/// Selects which client and project list is shown. The member name is written into the
		/// ListType row filters, and its int value is stored as UserConfig.Current.MainButton for
		/// the next start.
		/// </summary>
		public enum MenueButtonSwitch
		{
			Global,
			Hidden,
			Bookmarks
		}

		#endregion
		#endregion
		#region lokale variablen

		/// <summary>
		/// Mirrors the last value reported by AuthenticatedUserChanged. Several CanExecute
		/// handlers, showHistory and bVerlauf_IsVisibleChanged check it before touching user data.
		/// </summary>
		public bool isUserAuthentificated;
		/// <summary>
		/// Replaced by a new timer at each record start in RM_RecordStarted, and stopped and
		/// detached in RM_RecordStopped.
		/// </summary>
		private DispatcherTimer DurationTimer = new DispatcherTimer();
		/// <summary>
		/// Current tick interval of the duration display. It starts at one second, timerIntervall
		/// raises it as the record grows, and RM_RecordStopped resets it to one second for the next
		/// record.
		/// </summary>
		private TimeSpan tickValue = new TimeSpan(0, 0, 1);
		/// <summary>
		/// Duration thresholds read by timerIntervall: ten seconds, one minute and one hour.
		/// </summary>
		private TimeSpan intervall1 = new TimeSpan(0, 0, 10);
		private TimeSpan intervall2 = new TimeSpan(0, 1, 0);
		private TimeSpan intervall3 = new TimeSpan(1, 0, 0);
		/// <summary>
		/// Elapsed time of the active record. It is null until a record starts, and getTimeString
		/// reads its Value, so that method must only run after a start.
		/// </summary>
		private TimeSpan? duration = null;
		public RecordManager RM = null;
		public PrintLayoutDataManager PrintLayoutManager;
		/// <summary>
		/// Default for the informative check box, loaded from user config. startRecord copies it
		/// onto CBInfomativ when it is not null.
		/// </summary>
		public bool? Informativ = false;
		private MenueButtonSwitch TheMenueButton;
		/// <summary>
		/// Catalog-name suffix that marks the sample database. CalcConnectionsUI derives the
		/// standard and sample connection strings from it.
		/// </summary>
		private const string Kennung = "MusterDB";
		private string StandardCS;
		private string MusterCS;
		/// <summary>
		/// The time the duration display counts from. It is taken from the active record and moves
		/// when the user edits the start date picker.
		/// </summary>
		private DateTime durationStartTime;
        /// <summary>
        /// Created in the license callback, before the connection test. It reports through
        /// UpdateCheckedCallback and installs through btnUpdateInstall_click.
        /// </summary>
        private Modules.SelfUpdateCheck SelfUpdate;

		#endregion

        public KeyboardHandler KeyBoard;
        public bool IsTelriNoLoaded;
        /// <summary>
        /// Menu item that carries the ID of its print layout, read back in MI_Checked and
        /// MI_Unchecked.
        /// </summary>
        public class PrintLayoutMenuItem: MenuItem
        {
            public int ID;
        }

		public MainWindow()
		{
			InitializeComponent();
            // Subscribes to the record manager events in the constructor, so comment box
            // visibility follows records from the start. MainWindow_SourceInitialized later adds a
            // second set of handlers to the same events.
            InitializeCommentBox();
            
            this.Closed += MainWindow_Closed;
            // Start-up begins once the native window exists, because the license and connection
            // steps open dialogs owned by this window.
            this.SourceInitialized += new EventHandler(MainWindow_New_SourceInitialized);
		}

        /// <summary>
        /// Closing the main window first closes every other visible window and then ends the
        /// application, so no secondary window is left open on its own.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.IsVisible)
                {
                    w.Close();
                }
            }

            Application.Current.Shutdown();
        }

        void MainWindow_New_SourceInitialized(object sender, EventArgs e)
        {
            // Every later start-up step runs inside this callback, so nothing goes on until the
            // license is known. The new license is saved before its status is checked.
            RENRAFEN.Licensing.ProgramLicense.Initialize((s, license) =>
            {
                RENRAFEN.Licensing.ProgramLicense.License = license;
                RENRAFEN.Licensing.ProgramLicense.License.Save();

                // Check License register
                bool RegistrationCanceled = false;
                // Keeps showing the serial prompt until the license becomes valid. Only an
                // explicit false result cancels; a null result shows the prompt again.
                while (RENRAFEN.Licensing.ProgramLicense.License.Status != LogicNP.CryptoLicensing.LicenseStatus.Valid)
                {
                    var sp = new RENRAFEN.Licensing.ProgramLicense_SerialPrompt();
                    sp.Owner = this;
                    sp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    bool? result = sp.ShowDialog();

                    if (result.HasValue && result.Value == false)
                    {
                        RegistrationCanceled = true;
                        break;
                    }
                };

                // A cancelled registration ends the application without testing the connection.
                if (RegistrationCanceled == true)
                {
                    App.CloseTelriNo();
                    return;
                }

                // Example: a license for 3 users while a fourth instance starts gives 3 < 4, so a
                // warning appears and this instance closes. Equal counts pass.
                if (RENRAFEN.Licensing.ProgramLicense.License.NumberOfUsers < App.GetInstanceCount())
                {
                    MessageBox.Show(
                        string.Format("Sie verwenden versuchten gerade {0} von {1} zulässigen Instanzen zu starten. ",
                                      App.GetInstanceCount(), ProgramLicense.License.NumberOfUsers),
                        "Lizenzüberschreitung", MessageBoxButton.OK, MessageBoxImage.Warning);
                    App.CloseTelriNo();
                    return;
                }

                SelfUpdate = new Modules.SelfUpdateCheck(UpdateCheckedCallback); //important to start here because of Main-Loading-Window

                // check the console
                if (App.Arguments.IsSet("checknow"))
                {
                    SelfUpdate.CheckNow();
                }

                // A connection given on the command line overwrites the stored setting before the
                // test below. restart hands over the chosen database this way.
                if (App.Arguments.IsSet("connection"))
                {
                    RENRAFEN.Properties.Settings.Default.tr4lConnectionString = App.Arguments["connection"];
                }

                // The test result arrives in MainWindow_Loaded_Step2 as a flag and an error text.
                RENRAFEN.Data.Connection.TestConnection(MainWindow_Loaded_Step2, this, null);

            },this);
        }

        void MainWindow_Loaded_Step2(bool isConnectionAlive,string ex)
        {
            // Returns at once if the application is already closing, for example after a cancelled
            // registration or too many instances.
            if (App.IsTelriNoClosing)
                return;

            if (!isConnectionAlive)
            {
                // With no working connection the user edits it. A false or null result closes the
                // application. A true result restarts the process so the new setting is read at
                // start.
                bool? RegistrationCanceled = new ConnectionDialog().ShowDialog();

                if ((RegistrationCanceled.HasValue && RegistrationCanceled.Value == false) || RegistrationCanceled.HasValue == false)
                {
                    App.CloseTelriNo();
                }
                else 
                {
                    closeUserSession();
                }
            }
            else
            {
                // The order matters. RM and its handlers are wired first, then users and records
                // are initialized, and the user-change handler is attached before the first logon.
                MainWindow_SourceInitialized(null,null);
                UserSecurity.Users.Initialize();
                RecordManager.CurrentRecordManager.Initialize();
                // register the wrapper event to user change
                UserSecurity.Users.AuthenticatedUserChanged += Users_AuthenticatedUserChanged;
                // check if Users exists
                while (!UserSecurity.Users.DoExist)
                {
                    // The setup wizard repeats until at least one user exists. Any result other
                    // than true closes the window and ends start-up.
                    Window w = new UserWizard();
                    w.ShowDialog();
                    if (w.DialogResult != true)
                    {
                        Close();
                        return;
                    }
                }

                Logon();
            }
        }

        /// <summary>
        /// Final start-up step, called by BaseSettings when its check ends. It applies access
        /// rights to menus and buttons, starts the keyboard handler, loads the client, project and
        /// print layout data, and may run a conflict check. A cancelled check closes the
        /// application.
        /// </summary>
        void BaseSettingsCheckCompletedHandler(Boolean WasCanceled)
        {
            if (WasCanceled) { App.CloseTelriNo(); return; }
            showHistory();
            CommentBoxText.FlushStaticEntries();
            // Each SetUIAccess call ties one control to the rights listed after it, using the
            // UIAccessMode given where one is passed.
            UserSecurity.SetUIAccess(ManageMasterData, UserSecurity.UIAccessMode.Disabled, 
                "AllowBillLayoutManagement", "AllowCategoryManagement", "AllowStatusManagement", "AllowChangeSecurity");

            UserSecurity.SetUIAccess(BillingSettings, UserSecurity.UIAccessMode.Disabled, 
                "AllowBillNumberManagement", "AllowContractCreateModify", "AllowContractDelete", "AllowContractView", "AllowCurrencyManagement", "AllowProductManagement",
                "AllowProductPackageManagement", "AllowSentenceManagement", "AllowVATManagement");

            UserSecurity.SetUIAccess(btnLaunchWorkTimeWindow, "AllowWorkTimeProperties", "AllowWorkTimeReport");

            UserSecurity.SetUIAccess(btn_Zeitanalyse, UserSecurity.UIAccessMode.DisabledAndCollapsed, 
                "AllowEditAllUsersTimeRecords", "AllowEditOwnTimeRecords");

            KeyBoard = new KeyboardHandler(this);

            BGImage.Visibility = Visibility.Collapsed;
            
            IsTelriNoLoaded = true;

            UpdateClientAndProjectList();
            CalcConnectionsUI();
			
            // The layout manager is built off the UI thread. CalcPrintLayoutUI runs only in the
            // completion step, because it needs PrintLayoutManager to be set.
            Async.RunAsyncWait((NWsender, e) =>
                                   {
                                       e.Result = new PrintLayoutDataManager();
                                   }, (ssender, ee) =>
                                          {
                                              PrintLayoutManager = (PrintLayoutDataManager) ee.Result;
                                              CalcPrintLayoutUI();
                                          }, null, "Layouts laden...", null,backgroundControl);

            // The skipvalidation argument turns off the start-up conflict check. Without it, a
            // user who may edit any or their own time records gets the check at start.
            if (!Arguments.Current.IsSet("skipvalidation"))
            {
                if (UserSecurity.HasAccessToAny("AllowEditAllUsersTimeRecords", "AllowEditOwnTimeRecords"))
                {
                    new ConflictManager(UserID, backgroundControl);
                }
            }

            Modules.TimeRecord.QuickRecordWindow.InitializeWindow();
        }

        #region Global Time Event Handler

        /// <summary>
        /// Locks the record manager's history while no user is authenticated and unlocks it
        /// otherwise. It also runs when the last history or editing window closes.
        /// </summary>
        public void showHistory()
        {
            if (!isUserAuthentificated)
            {
                RecordManager.CurrentRecordManager.LockTimeRecordHistory();
                return;
            }

            RecordManager.CurrentRecordManager.UnlockTimeRecordHistory();
        }

        private void HistoryButton_Clicked(object sender, RoutedEventArgs e)
        {
            RecordManager.CurrentRecordManager.ShowHistoryDemanded();
        }

        /// <summary>
        /// History is offered only while no editing window and no extended history window is open.
        /// </summary>
        private void HistoryButtonCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = isHistoryAvailable();
        }

        #endregion
        #region Comment Box
        /// <summary>
        /// Stored per window, with a default of true, in WindowPositionStorage. It decides whether
        /// starting or restoring a record shows the comment box.
        /// </summary>
        private Boolean IsCommentBoxAvailable
        {
            get
            {
                return WindowPositionStorage.Current[this].GetWindowProperty<Boolean>("IsCommentBoxAvailable", true);
            }
            set
            {
                WindowPositionStorage.Current[this].SetWindowProperty("IsCommentBoxAvailable", value);
            }
        }

        void RestoreCommentBox()
        {
        }

        void HideCommentBox()
        {
        }

        #region Comment Box Sichtbarkeit - Menü

        /// <summary>
        /// Turns the comment box setting on. The box appears at once only while a record is active;
        /// otherwise a message says it will appear at the next start.
        /// </summary>
        private void btnCommentToDock_Click(object sender, RoutedEventArgs e)
        {
            IsCommentBoxAvailable = true;

            if (RecordManager.CurrentRecordManager.IsRecordActive.HasValue)
            {
                if (RecordManager.CurrentRecordManager.IsRecordActive.Value)
                {
                    CommentBox.Visibility = Visibility.Visible;
                    return;
                }
            }

            MessageBox.Show("Das Kommentarfeld wird nun wieder angezeigt, sobald eine Zeiterfassung gestartet wird.");
        }

        /// <summary>
        /// Turns the setting off. The box of an active record is hidden now; otherwise the user is
        /// told the box stays hidden from the next record on.
        /// </summary>
        private void btnCommentHidden_Click(object sender, RoutedEventArgs e)
        {
            IsCommentBoxAvailable = false;

            if (RecordManager.CurrentRecordManager.IsRecordActive.HasValue)
            {
                if (RecordManager.CurrentRecordManager.IsRecordActive.Value)
                {
                    CommentBox.Visibility = Visibility.Collapsed;
                    return;
                }
            }

            MessageBox.Show("Das Kommentarfeld wird nun nicht mehr angezeigt, sobald eine Zeiterfassung gestartet wird.");
        }

        #endregion

        #region Comment Box Sichtbarkeit - Automatismus

        /// <summary>
        /// Runs from the constructor, so these three handlers exist before
        /// MainWindow_SourceInitialized attaches its own.
        /// </summary>
        void InitializeCommentBox()
        {
            RecordManager.CurrentRecordManager.RecordStarted += CurrentRecordManager_RecordStarted;
            RecordManager.CurrentRecordManager.RecordStopped += CurrentRecordManager_RecordStopped;
            RecordManager.CurrentRecordManager.LastActiveRecordRestored += CurrentRecordManager_LastActiveRecordRestored;
        }
		
		void CurrentRecordManager_LastActiveRecordRestored(object sender, RecordManager.RecordChangedEventArgs e)
        {
            if (IsCommentBoxAvailable)
            {
                CommentBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The box is collapsed on stop only when the setting is on. With the setting off, these
        /// handlers never showed it.
        /// </summary>
        void CurrentRecordManager_RecordStopped(object sender, RecordManager.RecordChangedEventArgs e)
        {
            if (IsCommentBoxAvailable)
            {
                CommentBox.Visibility = Visibility.Collapsed;
            }
        }


        void CurrentRecordManager_RecordStarted(object sender, RecordManager.RecordChangedEventArgs e)
        {
            if (IsCommentBoxAvailable)
            {
                CommentBox.Visibility = Visibility.Visible;
            }
        }
        #endregion

        /// <summary>
        /// Shows a tray balloon for five seconds. A background wait of the same length then hides
        /// the tray icon, so the icon does not stay after the notice.
        /// </summary>
        void showInfo()
        {
            System.Windows.Forms.NotifyIcon NIcon = new System.Windows.Forms.NotifyIcon();
            NIcon.Icon = RENRAFEN.Properties.Resources.QRW;
            NIcon.Visible = true;
            NIcon.ShowBalloonTip(5000, "Aufzeichnung aktiv.",
                                 "Sie zeichnen gerade für ein Projekt auf.",
                                 System.Windows.Forms.ToolTipIcon.Info);

            Async.Run((senderR, e) =>
            {
                System.Threading.Thread.Sleep(5000);
            }, (senderRWC, ee) =>
            {
                NIcon.Visible = false;
            });
        }
        #endregion
        #region window initialization

        /// <summary>
        /// Second part of window set-up, run from MainWindow_Loaded_Step2 once the connection
        /// works. It binds RM and its events, restores the list type button and the informative
        /// default, adds Ctrl+N and checks the demo limits.
        /// </summary>
        void MainWindow_SourceInitialized(object sender, EventArgs e)
		{
            calculateIcon();
            // Klasse für die Zeiterfassung initualisieren
            this.RM = RecordManager.CurrentRecordManager;
            RM.LastActiveRecordRestored += RM_LastActiveRecordRestored;

            Closing += MainWindow_Closing;
			RM.RecordStarted += RM_RecordStarted;
			RM.RecordStopped += RM_RecordStopped;
			RM.CommentUpdateRequired += RM_CommentUpdateRequired;
			// Any change of project selection recomputes the overlay icon.
			lbChooseProject.SelectionChanged += (s, ev) => ChoosenProject_SelectionChangeEvent(s);

			// Only the matching radio button is checked. A stored value outside the three members
			// checks none of them.
			TheMenueButton = (MenueButtonSwitch)UserConfig.Current.MainButton;
			if (TheMenueButton == MenueButtonSwitch.Global) { rbtnAll.IsChecked = true; }
			if (TheMenueButton == MenueButtonSwitch.Hidden) { rbtnHidden.IsChecked = true; }
			if (TheMenueButton == MenueButtonSwitch.Bookmarks) { rbtnBookmarks.IsChecked = true; }

			Version.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Informativ = UserConfig.Current.Informativ;

            InputBinding addrecord = new InputBinding(AddProjectTimeRecordCommand, new KeyGesture(Key.N, ModifierKeys.Control));
            InputBindings.Add(addrecord);

            checkDemoLicence();
        }

        /// <summary>
        /// Counts the base tables in the catalog. The result is true only when the connection opens
        /// and at least one table exists; any exception gives false. Example: a newly created empty
        /// database gives 0 and false.
        /// </summary>
        private bool IsDBExisting(string _ConnectionString)
        {

            bool result = false;
            try
            {
                SqlConnection conn = new SqlConnection(_ConnectionString);
                conn.Open();
                SqlCommand cmd = new SqlCommand("SELECT COUNT(TABLE_NAME) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'", conn);
                SqlDataReader reader = cmd.ExecuteReader();
                reader.Read();
                if (Convert.ToInt32(reader.GetValue(0).ToString()) > 0)
                {
                    result = true;
                }
                cmd.Dispose();
                conn.Close();
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Derives a standard and a sample connection string from the current one, then rebuilds
        /// the connection menu.
        /// </summary>
        public void CalcConnectionsUI()
        {
            //lokal der Muster und Standard Connection String und benutze Verbindung
            SqlConnectionStringBuilder provider = new SqlConnectionStringBuilder();
            provider.ConnectionString = RENRAFEN.Properties.Settings.Default.tr4lConnectionString;

            // Example: catalog tr4l gives standard tr4l and sample tr4lMusterDB. Catalog
            // tr4lMusterDB gives the same pair, so whichever database is in use yields both
            // strings.
            if (provider.InitialCatalog.EndsWith(MainWindow.Kennung))
            {
                this.MusterCS = provider.ConnectionString;
                provider.InitialCatalog = provider.InitialCatalog.Replace(MainWindow.Kennung, string.Empty);
                this.StandardCS = provider.ConnectionString;
            }
            else
            {
                this.StandardCS = provider.ConnectionString;
                provider.InitialCatalog = provider.InitialCatalog + MainWindow.Kennung;
                this.MusterCS = provider.ConnectionString;
            }

            // The menu is rebuilt each time. The Ändern... item is always added and bound to
            // ConnectionSettingsCommand.
            MIConnections.Items.Clear();

			MenuItem ConnectionsSetup = new MenuItem();
			ConnectionsSetup.Header = "Ändern...";
			ConnectionsSetup.Command = ConnectionSettingsCommand;
			MIConnections.Items.Add(ConnectionsSetup);

            // The switch between the two databases is offered above "Ändern..." only when both
            // exist and hold at least one base table.
            if (!IsDBExisting(StandardCS) || !IsDBExisting(MusterCS))
                return;

            MenuItem Standard = new MenuItem();
			Standard.Header = "Standard";
			Standard.IsCheckable = true;

            MenuItem Muster = new MenuItem();
			Muster.Header = "Beispieldatenbank";
			Muster.IsCheckable = true;

            // The item whose string equals the stored connection is checked, and the other is
            // unchecked.
            if (StandardCS == RENRAFEN.Properties.Settings.Default.tr4lConnectionString)
            {
                Standard.IsChecked = true;
                Muster.IsChecked = false;
            }
            else
            {
                Standard.IsChecked = false;
                Muster.IsChecked = true;
            }

            Standard.Click += new RoutedEventHandler(MIStandard_Click);
            Muster.Click += new RoutedEventHandler(MIMuster_Click);

            // Inserted at the top and followed by a separator, so Ändern... stays last.
            MIConnections.Items.Insert(0, Standard);
            MIConnections.Items.Insert(1, Muster);
			MIConnections.Items.Insert(2, new Separator());
        }

        /// <summary>
        /// Each of the two items restarts the application on its database, even if that database is
        /// already in use.
        /// </summary>
        void MIStandard_Click(object sender, RoutedEventArgs e)
        {
            restart(StandardCS);
        }

        void MIMuster_Click(object sender, RoutedEventArgs e)
        {
            // Shows a hint about logging on to the sample database, then restarts on it.
            MessageBox.Show("Das Passwort für die Benutzer der Beispieldatenbank ist \"start\".","Hinweis",MessageBoxButton.OK,MessageBoxImage.Information);
            restart(MusterCS);
        }

        /// <summary>
        /// Stores the chosen connection as the default setting, then starts the new instance with
        /// it on its command line (quoted, as it holds spaces), then closes this instance.
        /// </summary>
        void restart(string _ConnectionString)
        {
            // Reload after Save makes the in-memory settings match what was written before the new
            // process starts.
            RENRAFEN.Properties.Settings.Default["tr4lConnectionString"] = _ConnectionString;
            RENRAFEN.Properties.Settings.Default.Save();
            RENRAFEN.Properties.Settings.Default.Reload();

            Process.Start(new ProcessStartInfo(Assembly.GetExecutingAssembly().GetName().CodeBase, "/ipc /connection \"" + _ConnectionString + "\"")
              { UseShellExecute = true });
            //restart logic
            App.CloseTelriNo();
        }

        /// <summary>
        /// Restarts the application: a new process starts with /ipc and this one closes. Logoff,
        /// changed login data, connection changes and a repaired connection all begin again from
        /// the start-up chain this way.
        /// </summary>
        void closeUserSession()
        {
            Process.Start(new ProcessStartInfo(Assembly.GetExecutingAssembly().GetName().CodeBase, "/ipc")
              { UseShellExecute = true });
			
            //restart logic
            App.CloseTelriNo();
        }

        /// <summary>
        /// Rebuilds the print layout menu. With an ID, the choice is stored in user config and in
        /// the manager; without one, the stored choice is applied. If no item matches, the layout
        /// with ID 0 is checked, or else the first one.
        /// </summary>
        public void CalcPrintLayoutUI(int? SelectedID = null)
        {
            if (SelectedID.HasValue)
            {
                UserConfig.Current.PrintLayoutID = SelectedID.Value;
                PrintLayoutManager.SelectedID = SelectedID.Value;
            }
            else
            {
                PrintLayoutManager.SelectedID = UserConfig.Current.PrintLayoutID;
            }



            MIPrintLayout.Items.Clear();
            bool IsAny = false;

            foreach (PrintLayoutRecord pr in PrintLayoutManager.PrintLayoutSettings)

            {
                PrintLayoutMenuItem mi = new PrintLayoutMenuItem();
                mi.Header = pr.Caption;
                mi.ID = pr.ID;
                mi.IsCheckable = true;

				if (pr.ID == PrintLayoutManager.SelectedID)
				{
					mi.IsChecked = true;
					IsAny = true;
				}
				else 
				{
					mi.IsChecked = false; 
				}

				MIPrintLayout.Items.Add(mi);

                // Handlers are attached after IsChecked is set, so building the menu raises no
                // Checked event. A later check or uncheck by the user rebuilds the menu through
                // CalcPrintLayoutUI.
                mi.Checked += MI_Checked;
                mi.Unchecked += MI_Unchecked;
            }
			
			// Example: stored ID 5 with layouts 0 and 3 checks layout 0. That raises Checked,
			// which calls CalcPrintLayoutUI(0), stores 0 and rebuilds the menu with 0 checked; the
			// outer call then returns.
			if (!IsAny)
			{
				foreach (var mi in MIPrintLayout.Items)
				{
				    if (((PrintLayoutMenuItem) mi).ID == 0)
				    {
				        ((PrintLayoutMenuItem) mi).IsChecked = true;
				        return;
				    }
				}

			    // With no layout of ID 0, the first item is checked, and the same event stores its
			    // ID. An empty list leaves nothing checked.
			    if (MIPrintLayout.Items.Count > 0)
			        ((PrintLayoutMenuItem) MIPrintLayout.Items[0]).IsChecked = true;
			}
        }

        /// <summary>
        /// Unchecking the checked item rebuilds the menu with the same ID, so the item shows
        /// checked again and one layout always stays selected.
        /// </summary>
        void MI_Unchecked(object sender, RoutedEventArgs e)
        {
            CalcPrintLayoutUI(((PrintLayoutMenuItem)sender).ID);
        }

        void MI_Checked(object sender, RoutedEventArgs e)
        {
            CalcPrintLayoutUI(((PrintLayoutMenuItem)sender).ID);
        }

        #endregion
        #region event handler
            /// <summary>
            /// Before closing, the current comment and payroll flag are written to the time record
            /// by the same rule as RM_CommentUpdateRequired.
            /// </summary>
            void MainWindow_Closing(object sender, CancelEventArgs e)
			{
				RM.UpdateTimeRecord((CommentBoxText != null) ? CommentBoxText.Text : string.Empty, !(CBInfomativ.IsChecked.HasValue && CBInfomativ.IsChecked.Value));
			}
		
        /// <summary>
        /// Undoes RM_RecordStarted. The date picker handler is detached first, so clearing the
        /// display does not edit the record. The timer is stopped and detached, the texts are
        /// cleared, and the tick goes back to one second.
        /// </summary>
        void RM_RecordStopped(object sender, RecordManager.RecordChangedEventArgs e)
        {
            this.dtpDateTimeStart.SelectedDateChanged -= DtpDateTimeStart_SelectedDateChanged;
            this.HideCommentBox();
            this.DurationTimer.Stop();
            this.DurationTimer.Tick -= DurationTimer_Tick;
            this.CommentBoxText.Text = "";
            this.CommentBoxDuration.Text = "Dauer: ";
            tickValue = new TimeSpan(0, 0, 1);
            calculateIcon();
        }

		/// <summary>
		/// A restored record shows a tray notice, reloads the project's comment history and puts
		/// back its saved comment, then runs the normal start path.
		/// </summary>
		void RM_LastActiveRecordRestored(object sender, RecordManager.RecordChangedEventArgs e)
		{
            long ProjectID = RM.ActiveRecord.Project_ID;
            showInfo();
	        this.CommentBoxText.FlushHistoryList(ProjectID);
			this.CommentBoxText.Text = RM.ActiveRecord.Comment;
			this.RM_RecordStarted(sender, e);
		}

		/// <summary>
		/// Payroll relevance is true unless the informative box is checked. A checked box gives
		/// false; unchecked or indeterminate gives true. A missing comment box gives an empty
		/// comment.
		/// </summary>
		void RM_CommentUpdateRequired(out string Comment, out bool IsRelevantToPayroll)
		{
			Comment = (CommentBoxText != null) ? CommentBoxText.Text : string.Empty;
			IsRelevantToPayroll = !(CBInfomativ.IsChecked.HasValue && CBInfomativ.IsChecked.Value);
		}

		/// <summary>
		/// Fills the comment area for the started project, and starts the duration display and its
		/// timer.
		/// </summary>
		void RM_RecordStarted(object sender, RecordManager.RecordChangedEventArgs e)
		{
            long ProjectID = e.ProjectID;

            this.RestoreCommentBox();
			SolidColorBrush ProjektColor = RecordManager.GetProjektColor(ProjectID);
			string ProjektReference = RecordManager.GetProjektReference(ProjectID);
            // Example: name Website with reference 42 shows Website (42). An empty reference shows
            // the name alone.
            Projekt.Text = ProjektReference.Length > 0 ? RecordManager.GetProjektName(ProjectID) + string.Format(" ({0})",ProjektReference) : RecordManager.GetProjektName(ProjectID);
            commentBoxColoredBox.Background = ProjektColor;

            this.CommentBoxText.FlushHistoryList(ProjectID);
			string ProjektComment = RM.GetLastProjectRecordComment(ProjectID);

            // The project's last comment is offered only when the box is empty, so a comment put
            // back by RM_LastActiveRecordRestored is kept.
            if (CommentBoxText.Text != null && CommentBoxText.Text.Length == 0)
            {
                CommentBoxText.Text = (ProjektComment != null) ? ProjektComment : string.Empty;
            }

			if (CommentBoxText.Text != null)
			{
				this.CommentBoxText.SetTextFocus();
                this.CommentBoxText.CaretIndex = CommentBoxText.Text.Length;
			}
			
			this.CommentBoxText.SetTextFocus();
			
            // The first duration comes from the record manager. Each tick then recomputes it from
            // durationStartTime.
            duration = RM.GetDuration();
            DurationTimer = new DispatcherTimer();
            DurationTimer.Interval = tickValue;
            DurationTimer.Tick += DurationTimer_Tick;
            durationStartTime = RM.ActiveRecord.StartTime;
            // The picker is set before its handler is attached, so this assignment does not write
            // back to the record.
            this.dtpDateTimeStart.SelectedDate = RM.ActiveRecord.StartTime;
            this.dtpDateTimeStart.SelectedDateChanged += DtpDateTimeStart_SelectedDateChanged;
            this.DurationTimer.Start();

			// Called once here so that a restored record that is already long gets the coarser
			// tick at once.
			timerIntervall();
            this.CommentBoxDuration.Text = getTimeString();
            calculateIcon();
        }
        
        /// <summary>
        /// Editing the start date moves the active record's start and the timer base together. A
        /// cleared picker changes nothing.
        /// </summary>
        private void DtpDateTimeStart_SelectedDateChanged(object sender)
        {
            if (!this.dtpDateTimeStart.SelectedDate.HasValue)
                return;

            this.RM.ActiveRecord.StartTime = this.dtpDateTimeStart.SelectedDate.Value;
            this.durationStartTime = this.RM.ActiveRecord.StartTime;
        }

        #endregion

		/// <summary>
		/// Starts recording the selected project. It needs a selected project row, which the Play
		/// and New record CanExecute handlers require.
		/// </summary>
		void startRecord()
		{
            // The informative box is reset to the user's default before each start.
            if (Informativ != null)
            {
                this.CBInfomativ.IsChecked = Informativ;
            }

            RM.StartTimeRecord((long) ((DataRowView) lbChooseProject.SelectedItem).Row.Field<long>("ID"));
		}
		private void CommentSave_Click(object sender, RoutedEventArgs e)
		{
			RM.StopTimeRecord(null, true);
		}

		/// <summary>
		/// Each tick recomputes the duration from the start time instead of adding the interval, so
		/// a coarser tick does not drift.
		/// </summary>
		private void DurationTimer_Tick(object sender, EventArgs e)
		{
            duration = DateTime.Now - durationStartTime;
            CommentBoxDuration.Text = getTimeString();

			timerIntervall();
		}

		/// <summary>
		/// Builds a German duration text and drops finer units as the duration grows. Examples: 45
		/// s gives 45 Sekunden; 1 h 2 min 5 s gives 1 Stunde 2 Minuten without seconds; 2 d 3 h 10
		/// min gives 2 Tage 3 Stunden without minutes or seconds. Zero units are left out, so a
		/// zero duration gives an empty string.
		/// </summary>
		private string getTimeString()
		{
			string returnValue;
			string Days;
			string Hours;
			string Minutes;
			string Seconds;

			if (duration.Value.Days != 0)
			{
				Days = duration.Value.Days.ToString() +
					((duration.Value.Days == 1) ? " Tag " : " Tage ");
			}
			else
			{
				Days = "";
			}

			if (duration.Value.Hours != 0)
			{
                Hours = duration.Value.Hours.ToString() +
					((duration.Value.Hours == 1) ? " Stunde " : " Stunden ");
			}
			else
			{
				Hours = "";
			}

			if (duration.Value.Minutes != 0 && duration.Value.Days <= 0)
			{
                Minutes = duration.Value.Minutes.ToString() +
					((duration.Value.Minutes == 1) ? " Minute " : " Minuten ");
			}
			else
			{
				Minutes = "";
			}

			if (duration.Value.Seconds != 0 && duration.Value.Hours <= 0 && duration.Value.Days <= 0)
			{
                Seconds = duration.Value.Seconds.ToString() +
					((duration.Value.Seconds == 1) ? " Sekunde" : " Sekunden");
			}
			else
			{
				Seconds = "";
			}

			returnValue = Days + Hours + Minutes + Seconds;
			return returnValue;
		}

		/// <summary>
		/// Makes the tick coarser as the duration grows: from 10 s on it ticks every 5 s, from one
		/// minute every 10 s, and from one hour every minute. Example: at 0:00:30 the tick becomes
		/// 5 s. A null duration matches no branch. Detaching before attaching keeps a single Tick
		/// handler.
		/// </summary>
		private void timerIntervall()
		{
			if (duration >= this.intervall3)
			{
				//Timerintervall auf 1 Minute setzen 
				DurationTimer.Tick -= DurationTimer_Tick;
				tickValue = new TimeSpan(0, 1, 0);
                DurationTimer.Interval = tickValue;
				DurationTimer.Tick += DurationTimer_Tick;
			}
			else if (duration >= this.intervall2)
			{
				//Timerintervall auf 10 Sekunden setzen 
				DurationTimer.Tick -= DurationTimer_Tick;
				tickValue = new TimeSpan(0, 0, 10);
                DurationTimer.Interval = tickValue;
				DurationTimer.Tick += DurationTimer_Tick;
			}
			else if (duration >= this.intervall1)
			{
				//Timerintervall auf 5 Sekunden setzen 
				DurationTimer.Tick -= DurationTimer_Tick;
				tickValue = new TimeSpan(0, 0, 5);
                DurationTimer.Interval = tickValue;
				DurationTimer.Tick += DurationTimer_Tick;
			}
		}

        #region user session information

        /// <summary>
        /// Write-only property that sets the overlay from the PlayImage or PauseImage resources or
        /// clears it. Any other value falls back to None through this same setter.
        /// </summary>
        public OvIcons OLIcon
		{
			set
            {
                switch (value)
                {
					case OvIcons.None:
                    {
                        this.OverlayIcon.Overlay = null;
                        break;
                    }
                    case OvIcons.Play:
                    {
                        this.OverlayIcon.Overlay = (System.Windows.Media.ImageSource)this.FindResource("PlayImage");
                        break;
                    }
                    case OvIcons.Pause:
                    {
                        this.OverlayIcon.Overlay = (System.Windows.Media.ImageSource)this.FindResource("PauseImage");
                        break;
                    }

					default:
						this.OLIcon = OvIcons.None;
						break;
                }
			}
        }
        #endregion

        #region user session

        /// <summary>
        /// Without a user, it hides dp and stops. With a user, it stores the ID and name, remembers
        /// the ID as last login, wires the history request, restores the history panel visibility,
        /// and enables start-date editing only for users who may edit records.
        /// </summary>
        void Users_AuthenticatedUserChanged(Boolean _IsAUserAuthenticated)
        {
            isUserAuthentificated = _IsAUserAuthenticated;

            if (!_IsAUserAuthenticated)
            {
                dp.Visibility = Visibility.Hidden;
                return;
            }

            UserID = UserSecurity.Users.AuthenticatedUser.ID;
            tbUserName.Text = UserSecurity.Users.AuthenticatedUser.Caption;
            UserConfig.Current.LastLoginUserID = UserID;

            RecordManager.CurrentRecordManager.HistoryShow += CurrentRecordManager_HistoryShow;
            bVerlauf.Visibility = WindowPositionStorage.Current[this].GetWindowProperty<Visibility>("VerlaufVisible", Visibility.Visible);
            dtpDateTimeStart.IsEnabled = UserSecurity.HasAccessToAny("AllowEditAllUsersTimeRecords",
                                                               "AllowEditOwnTimeRecords");

            // BaseSettings calls BaseSettingsCheckCompletedHandler when its check ends, which
            // finishes start-up.
            var un = new BaseSettings(BaseSettingsCheckCompletedHandler);
            un.WindowStartupLocation=WindowStartupLocation.CenterScreen;
        }

        #endregion
        #region MenueButton

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            new OptionDialog().ShowDialog();
        }
		
		void ChoosenProject_SelectionChangeEvent(object sender)
		{
            calculateIcon();
		}

		/// <summary>
		/// Runs a conflict analysis for the current user. Only a finished run that finds no
		/// conflicts shows a message; a cancelled run shows nothing.
		/// </summary>
		private void Bttn_Zeitanalyse_Click(object sender, RoutedEventArgs e)
		{
            new ConflictManager(UserID, s =>
            {
                if (s.IsCancelled)
                    return;

                if (!s.AreThereAnyConflicts)
                {
                    MessageBox.Show("Es wurden keine inkorrekten oder überschneidenden Aufzeichnungen gefunden.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }, backgroundControl);
        }

        #region SelfUpdateCheckJBDLL
        #region Event handling /UserControltest2
		private void btnUpdateInstall_click(object sender, RoutedEventArgs e)
		{
            SelfUpdate.InstallUpdate();
		}
		
		/// <summary>
		/// Shows the update control only when the check reports an update.
		/// </summary>
		void UpdateCheckedCallback(object sender, Update.UpdateCheckCompletedEventArgs updateInfo)
        {
            UpdateAvailable.Visibility = updateInfo.IsUpdateAvailable ? Visibility.Visible : Visibility.Collapsed;
		}

		#endregion
		#endregion
		#region sidebar handling

		/// <summary>
		/// Stores each sidebar expander's state in the window's stored properties, under its name
		/// followed by IsExpanded.
		/// </summary>
		private void SidebarExpander_IsExpandedChanged(object sender, RoutedEventArgs e)
		{
			if (!(sender is Expander))
				return;

			var ex = sender as Expander;
			WindowPositionStorage.Current[this].SetWindowProperty(ex.Name + "IsExpanded", ex.IsExpanded);
		}

		#endregion

		#endregion
        #region commands
        /// <summary>
        /// Enabled once the record manager knows a previous project to return to.
        /// </summary>
        private void ReturnCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (RecordManager.CurrentRecordManager.PreviousActiveProjectID != null);
        }

        /// <summary>
        /// Single billing needs a selected client or a selected project.
        /// </summary>
        private void SingleBillingCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseClient != null && this.lbChooseProject != null && (this.lbChooseClient.SelectedItem != null || (this.lbChooseProject.SelectedItem != null));
        }
        private void OverlayBtnPlayCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseProject != null && this.lbChooseProject.SelectedItem != null;
        }
        private void OverlayBtnPauseCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (RecordManager.CurrentRecordManager != null && RecordManager.CurrentRecordManager.IsRecordActive.HasValue && RecordManager.CurrentRecordManager.IsRecordActive.Value);
        }
        private void PrintCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void ClientPropertiesCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseClient != null && this.lbChooseClient.SelectedItem != null;
        }
        /// <summary>
        /// While no user is authenticated, CanExecute keeps its default of false.
        /// </summary>
        private void ChangeLoginDataCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!isUserAuthentificated) 
                return;

            e.CanExecute = UserSecurity.HasAccess("AllowUserChangePassword");
        }
        private void NewClientCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // New clients can be added only in the global list.
            e.CanExecute = (this.rbtnAll != null && this.rbtnAll.IsChecked.HasValue && this.rbtnAll.IsChecked.Value);
        }
        private void ProjectPropertiesCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseProject != null && this.lbChooseProject.SelectedItem != null;
        }
        private void AddClientToBookmarksCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // IsBookmark is compared as text, so only a value that reads 1 counts as a bookmark.
            e.CanExecute = this.lbChooseClient != null && this.lbChooseClient.SelectedItem != null &&
                (this.lbChooseClient.SelectedItem as DataRowView).Row["IsBookmark"].ToString().ToLower() != "1";
        }
        private void RemoveClientFromBookmarksCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseClient != null && this.lbChooseClient.SelectedItem != null &&
                (this.lbChooseClient.SelectedItem as DataRowView).Row["IsBookmark"].ToString().ToLower() == "1";
        }
        private void AddProjectToBookmarksCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseProject != null && this.lbChooseProject.SelectedItem != null &&
               (this.lbChooseProject.SelectedItem as DataRowView).Row["IsBookmark"].ToString().ToLower() != "1";
        }
        private void RemoveProjectFromBookmarksCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseProject != null && this.lbChooseProject.SelectedItem != null &&
               (this.lbChooseProject.SelectedItem as DataRowView).Row["IsBookmark"].ToString().ToLower() == "1";
        }
        private void ComandBindingCanBeExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void NewProjectCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A new project also needs a selected client, whose ID the new project gets.
            e.CanExecute = ((this.rbtnAll != null && this.rbtnAll.IsChecked.HasValue && this.rbtnAll.IsChecked.Value) 
                && (this.lbChooseClient.SelectedItem != null));
        }
        private void EditProjectTimeRecordsCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (this.lbChooseProject != null && this.lbChooseProject.SelectedItem != null);
        }
        private void ListChangedCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void LogoffCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!isUserAuthentificated) 
                return;

            // Logoff needs a real user, not the NullUser placeholder.
            e.CanExecute = (UserSecurity.Users != null && UserSecurity.Users.AuthenticatedUser != UserSecurity.UserInfo.NullUser);
        }

        private void ExitCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ManagesUsersCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MasterDataCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void NewProjectTimeRecordsCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseProject != null && this.lbChooseProject.SelectedItem != null;
        }

        /// <summary>
        /// Manual entry needs an authenticated user, a selected project, no manual entry window
        /// flagged as open, and the user not barred by DisableManuaelTimerecords.
        /// </summary>
        private void AddProjectTimeRecordsCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!isUserAuthentificated)
                return;

            if ((UserSecurity.Users == null) || (UserSecurity.Users.AuthenticatedUser == UserSecurity.UserInfo.NullUser))
                return;

            e.CanExecute = this.lbChooseProject != null && !MainWindow.isManualTimeRecordOpen && this.lbChooseProject.SelectedItem != null && !UserSecurity.NegativeHasAccess("DisableManuaelTimerecords");
        }

        private void EndTimeRecordCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Ending is possible while a record is active, whether the comment box is shown or not.
            e.CanExecute = (RecordManager.CurrentRecordManager != null && RecordManager.CurrentRecordManager.IsRecordActive == true);
        }
		
		private void uberCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
            e.CanExecute = true;
		}
		
		/// <summary>
		/// The connection dialog is offered only when the connection layer allows the user to
		/// change it.
		/// </summary>
		private void ConnectionSettingsCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
            e.CanExecute = RENRAFEN.Data.Connection.isConnectionChangeableByUser;
        }
        #region implementation

        /// <summary>
        /// Restarts recording on the project that was active before.
        /// </summary>
        public void ReturnCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RecordManager.CurrentRecordManager.StartPreviousTimeRecord();
        }

        /// <summary>
        /// Checks the AllowSingleBill right and reports a denial. It then opens the additional
        /// content window when a client or project is selected.
        /// </summary>
        public void SingleBillingCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowSingleBill"))
                return;

            if (this.lbChooseClient.SelectedItem != null || this.lbChooseProject.SelectedItem != null)
            {
                new AdditionContentWindow().Show();
            }
        }

        /// <summary>
        /// Opens the extended history, or focuses one that is already open. The history panel is
        /// locked while it is open and unlocked by window_Closed_History_Check once no such window
        /// remains.
        /// </summary>
        public void ExtHistoryBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            //check if there is a history open already
			foreach (Window w in Application.Current.Windows)
			{
				if (w is TimeRecordHistoryExtended)
				{
					(w as Window).Focus();
					return;
				}
			}
			
			RecordManager.CurrentRecordManager.LockTimeRecordHistory();

            TimeRecordHistoryExtended thw = null;

            // Started from a history page with a filter date, the window opens on that date;
            // otherwise it uses its own default.
            if (sender is TimeRecordHistoryPage && (sender as TimeRecordHistoryPage).FilterTimePicker.SelectedDate.HasValue)
            {
                thw = new TimeRecordHistoryExtended(((sender as TimeRecordHistoryPage).FilterTimePicker.SelectedDate.Value));
            }

            if (thw == null)
                thw = new TimeRecordHistoryExtended();

            thw.Closed += window_Closed_History_Check;

            thw.Show();
        }

        /// <summary>
        /// One editing window per project. An open window for the selected project is activated.
        /// Otherwise the history is locked and a new window opens with the project's client, ID,
        /// colour, caption and reference.
        /// </summary>
        private void EditProjectTimeRecordsCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowEditAllUsersTimeRecords", "AllowEditOwnTimeRecords"))
                return;

            foreach (Window w in Application.Current.Windows)
            {
                if (w is TimeRecordManipulationWindow)
                {
                    var thw = w as TimeRecordManipulationWindow;
                    if (((DataRowView) this.lbChooseProject.SelectedItem).Row.Field<long>("ID") == thw.Page.ProjektID)
                    {
                        thw.Activate();
                        return;
                    }
                }
            }

            RecordManager.CurrentRecordManager.LockTimeRecordHistory();
            DataRow row = (this.lbChooseProject.SelectedItem as DataRowView).Row;
            var thwtw = new TimeRecordManipulationWindow((long) row["Client_ID"], (long) row["ID"],
                                                         (Color)
                                                         ColorConverter.ConvertFromString(row.Field<string>("Color")),
                                                         row.Field<string>("Caption"), row.Field<string>("Reference"));
            thwtw.Closed += window_Closed_History_Check;
            thwtw.Show();
        }

        /// <summary>
        /// True only while no editing window and no extended history window is open. Both kinds
        /// lock the history panel while they are shown.
        /// </summary>
        public bool isHistoryAvailable()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w is TimeRecordManipulationWindow || w is TimeRecordHistoryExtended)
                {
                    return false;
                }
            }

            return true;
        }

        private void window_Closed_History_Check(Object sender, EventArgs e)
        {
            (sender as TR4LWindow).Closed -= window_Closed_History_Check;

            // Unlocks the history only when the closed window was the last one of these kinds;
            // until then the lock stays.
            if (isHistoryAvailable())
            {
                showHistory();
            }
        }

		private void handbuchCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            Process.Start(new ProcessStartInfo("http://manual.example/handbuch/")
              {ErrorDialog = true, UseShellExecute = true});
		}

        /// <summary>
        /// Opens the statistics wizard over this window after a rights check that reports a denial.
        /// </summary>
        private void StatisticsComandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (UserSecurity.HasAccessOrShoutDenied("AllowOpenStatistics"))
            {
                var sw = new Dialogs.StatisticsWizard();
                sw.Owner = this;
                sw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                sw.Show();
            }
        }

        #region Licence Management

        /// <summary>
        /// Shows the serial prompt for viewing or changing the license; its result is not used.
        /// </summary>
        private void LicenseInfoCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var sp = new RENRAFEN.Licensing.ProgramLicense_SerialPrompt();
            sp.Owner = this;
            sp.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            sp.ShowDialog();
        }
        #endregion
        #region Time Commands
        private void OverlayBtnPlayCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            startRecord();
        }
        private void OverlayBtnPauseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RM.StopTimeRecord(null, true);
        }
        private void NewProjectTimeRecordsCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            startRecord();
        }
        /// <summary>
        /// Opens a manual entry window preset to the history filter date. It sets the static flag
        /// that AddProjectTimeRecordsCommandBinding_CanExecute checks.
        /// </summary>
        private void AddProjectTimeRecordsCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new TimeRecordManualTimeRecord { DesiredStartDate = RecordManager.CurrentRecordManager.HistoryFilterCache }.Show();
            isManualTimeRecordOpen = true;
        }
        private void EndTimeRecordCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RM.StopTimeRecord(null, true);
        }
        #endregion
        #region User Commands
        /// <summary>
        /// Shows the change-login dialog for the current user, then restarts the session through
        /// closeUserSession.
        /// </summary>
        private void ChangeLoginDataCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UserManagementChangeLoginWindow.ShowUserWizardWithVerification(UserID, this);
            closeUserSession();

            if (UserSecurity.Users.Logout(false))
            {
                Logon();
            }
        }

        /// <summary>
        /// Clears isAutoLogin in the user config before restarting the session.
        /// </summary>
        private void LogoffCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UserConfig.Current.isAutoLogin = false;
            closeUserSession();

            if (UserSecurity.Users.Logout(false))
            {
                Logon();
            }
        }

        private void ExitCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void ManagesUsersCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessOrShoutDenied("AllowUserManagement"))
                return;

            Modules.UserManagement.Helpers.ShowAccessManagementWindow();
        }

        /// <summary>
        /// Master data opens when the user holds any of the listed rights. An open master data
        /// window is focused instead of a second one opening.
        /// </summary>
        private void MasterDataCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowChangeSecurity", "AllowStatusManagement", "AllowCategoryManagement", "AllowBillLayoutManagement",
                "AllowUserManagement", "AllowEditCommentTemplates", "AllowBillNumberManagement", "AllowContractCreateModify", "AllowContractView",
                "AllowCurrencyManagement", "AllowProductManagement", "AllowProductPackageManagement", "AllowSentenceManagement", "AllowVATManagement", "AllowTimeWebSettings"))
                return;

            foreach (Window w in Application.Current.Windows)
            {
                if (w is MasterData)
                {
                    (w as MasterData).Focus();
                    return;
                }
            }

            new MasterData().Show();
        }
        #endregion
        #region print/Druck Commands
        private void PrintCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowMassPrint"))
                return;

            new PrintManager().Show();
        }
        #endregion
        #region About 
        private void About_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var aw = new MainWindowAbout();
            aw.Owner = this;
            aw.Show();
        }

        #endregion
        #region Clients
        #region Client details/Bearbeiten
     
        /// <summary>
        /// Options
        /// </summary>
        private void ClientPropertiesCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            // One client window per client ID. An open one is focused; otherwise a new one opens
            // and reloads the lists when it closes.
            if (!UserSecurity.HasAccessOrShoutDenied("AllowChangeClient"))
                return;
            
			foreach (Window w in Application.Current.Windows)
			{
				if (w is ClientData)
				{
					if ((w as ClientData).ClientID == (long) ((DataRowView) this.lbChooseClient.SelectedItem).Row.Field<long>("ID"))
					{
						(w as Window).Focus();
						return;
					}
				}
			}
			
            var cd = new ClientData
            {Owner = this, ClientID = (long)((DataRowView)this.lbChooseClient.SelectedItem).Row.Field<long>("ID")};
            cd.Closed += Window_Closed;
            cd.Show();
        }

        /// <summary>
        /// Shared close handler for client, project and client bookmark windows. It detaches itself
        /// and reloads both lists so that changes appear.
        /// </summary>
        void Window_Closed(object sender, EventArgs e)
        {
            if (!(sender is Window))
                return;

            (sender as Window).Closed -= Window_Closed;
            UpdateClientAndProjectList();
        }
        #endregion

        #region Client new/Neu
        /// <summary>
        /// A new client window needs AllowAddClient, and the lists reload when it closes.
        /// </summary>
        private void NewClientCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessOrShoutDenied("AllowAddClient"))
                return;
            
            var cd = new ClientData();
            cd.Owner = this;
            cd.Closed += Window_Closed;
            cd.Show();
        }
        #endregion
        #region Client to Bookmark
        /// <summary>
        /// One bookmark window per client. The dialog gets the client's colour, its ID and the
        /// current user ID, and the lists reload when it closes.
        /// </summary>
        private void AddClientToBookmarksCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
			foreach (Window w in Application.Current.Windows)
			{
				if (w is ClientBookmarkData)
				{
					if ((w as ClientBookmarkData).ClientID == (Int64) ((DataRowView) this.lbChooseClient.SelectedItem).Row.Field<long>("ID"))
					{
						(w as Window).Focus();
						return;
					}
				}
			}
			
            var cbd = new ClientBookmarkData(new SolidColorBrush((Color)ColorConverter.ConvertFromString(((DataRowView)this.lbChooseClient.SelectedItem).Row.Field<string>("Color"))))
            {
              Owner = this, ClientID = (long) ((DataRowView)this.lbChooseClient.SelectedItem).Row.Field<long>("ID"), UserID = UserID
            };
            cbd.Closed += Window_Closed;
            cbd.Show();
        }
        #endregion
        #region Client from Bookmark
        /// <summary>
        /// Removes every bookmark row of the current user for the selected client. The whole table
        /// is loaded and filtered in a DataView, and the rows are copied to a list first, because
        /// deleting while enumerating the view would change it. Each row is then deleted and
        /// written back on its own; with ContinueUpdateOnError a failing row records an error
        /// instead of throwing.
        /// </summary>
        private void RemoveClientFromBookmarksCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			tr4lData Dataset = new tr4lData();
			DataRow Client = ((DataRowView) this.lbChooseClient.SelectedItem).Row;
			tr4lDataTableAdapters.tbl_user_clientsTableAdapter Adapter = new tr4lDataTableAdapters.tbl_user_clientsTableAdapter();
			Adapter.ClearBeforeFill = true;
			Adapter.Adapter.ContinueUpdateOnError = true;
			Adapter.Fill(Dataset.tbl_user_clients);
			
			DataView CTable = new DataView(Dataset.tbl_user_clients,string.Format("User_ID = {0} AND Client_ID={1}",UserID,(Int64) Client["ID"]), "", DataViewRowState.CurrentRows);

			// With nothing to remove, the lists stay as they are.
			if (CTable.Count < 1)
			{
				return;
			}
			
			List<DataRow> collection = new List<DataRow>();
			foreach (DataRowView klein in CTable)
			{
				collection.Add(klein.Row);
			}
			
			foreach (DataRow roge in collection)
			{
				roge.Delete();
				Adapter.Update(roge);
			}
			
            UpdateClientAndProjectList();
		}
		#endregion
		#region UI Update
		private void ListChangedCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Stores the list type for the next start, then reapplies both filters. The filters are
			// skipped until the data has loaded.
			UserConfig.Current.MainButton = GetCurrentMenueButtonSwitch();
			if (this.lbChooseClient.DataContext == null || !(this.lbChooseClient.DataContext is DataView))
				return;

			(this.lbChooseClient.DataContext as DataView).RowFilter = getClientFilterString();
			(this.lbChooseProject.DataContext as DataView).RowFilter = getProjectFilterString(getClientValue());
		}
		#endregion
		#endregion
		#region Projects
		#region Project details
		/// <summary>
		/// One project window per project ID, opened with the project's colour. An open one is
		/// focused, and the lists reload when it closes.
		/// </summary>
		private void ProjectPropertiesCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            if (!UserSecurity.HasAccessOrShoutDenied("AllowChangeProject"))
                return;

			foreach (Window w in Application.Current.Windows)
			{
				if (w is ProjectData)
				{
					if ((w as ProjectData).ProjectID == (Int64) ((DataRowView) this.lbChooseProject.SelectedItem).Row.Field<Int64>("ID"))
					{
						(w as Window).Focus();
						return;
					}
				}
			}
			

			var pd = new ProjectData((Color)ColorConverter.ConvertFromString(((DataRowView)this.lbChooseProject.SelectedItem).Row.Field<string>("Color")))
                 {Owner = this, ProjectID = (long) ((DataRowView)this.lbChooseProject.SelectedItem).Row.Field<Int64>("ID")};
			pd.Closed += Window_Closed;
            pd.Show();
		}
		#endregion
		
		#region uber
		private void uberCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// About Window
			var aw = new MainWindowAbout();
			aw.Owner = this;
            aw.Show();
		}
		#endregion

		#region Project new
		private void NewProjectCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            if (!UserSecurity.HasAccessOrShoutDenied("AllowAddProject"))
                return;

            var pd = new ProjectData {Owner = this, ClientID = (long) ((DataRowView) this.lbChooseClient.SelectedItem).Row.Field<long>("ID")};
			pd.Closed += Window_Closed;
            pd.Show();
		}
		#endregion

        #region Project to Bookmark

        /// <summary>
        /// After confirmation, adds one bookmark row for the selected project with its caption and
        /// the authenticated user's ID, writes it back and reloads the lists.
        /// </summary>
        private void AddProjectToBookmarksCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
            tr4lData Dataset = new tr4lData();
            DataRow Project = ((DataRowView)this.lbChooseProject.SelectedItem).Row;

            if (MessageBox.Show(string.Format("Möchten Sie wirklich \"{0}\" zu Ihren Favoriten hinzufügen?", Project.Field<string>("Caption")),
                    "Favoriten hinzufügen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            tr4lDataTableAdapters.tbl_user_projectsTableAdapter Adapter = new tr4lDataTableAdapters.tbl_user_projectsTableAdapter();
			Adapter.Adapter.ContinueUpdateOnError = true;
			Adapter.ClearBeforeFill = true;

			Adapter.Fill(Dataset.tbl_user_projects);

            var newRow = Dataset.tbl_user_projects.Newtbl_user_projectsRow();
			newRow.Project_ID = (long)Project["ID"];
			newRow.ProjectUserCaption = (string)Project["Caption"];
            newRow.User_ID = UserSecurity.Users.AuthenticatedUser.ID;
			Dataset.tbl_user_projects.Addtbl_user_projectsRow(newRow);
			Adapter.Update(newRow);
			
            UpdateClientAndProjectList();
        }
        #endregion

        #region Project Remove from Bookmark
		/// <summary>
		/// Works like removing a client bookmark, with a confirmation first, and matches rows by
		/// user and project ID.
		/// </summary>
		private void RemoveProjectFromBookmarksCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{

			tr4lData Dataset = new tr4lData();
			DataRow Project = ((DataRowView) this.lbChooseProject.SelectedItem).Row;
            if (MessageBox.Show(string.Format("Möchten Sie wirklich \"{0}\" aus Ihren Favoriten entfernen?", Project.Field<string>("Caption")),
            "Favoriten entfernen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

			tr4lDataTableAdapters.tbl_user_projectsTableAdapter Adapter = new tr4lDataTableAdapters.tbl_user_projectsTableAdapter();
			Adapter.ClearBeforeFill = true;
			Adapter.Adapter.ContinueUpdateOnError = true;

			Adapter.Fill(Dataset.tbl_user_projects);
			
			DataView CTable = new DataView(Dataset.tbl_user_projects, string.Format("User_ID = {0} AND Project_ID={1}",UserID,(Int64) Project["ID"]), "", DataViewRowState.CurrentRows);

			if (CTable.Count < 1)
			{
				return;
			}
			
			List<DataRow> collection = new List<DataRow>();
			foreach (DataRowView klein in CTable)
			{
				collection.Add(klein.Row);
			}
			
			foreach (DataRow roge in collection)
			{
				roge.Delete();
				Adapter.Update(roge);
			}
			
            UpdateClientAndProjectList();
		}
		#endregion
		#endregion

		#endregion
		#region UI Commands
		/// <summary>
		/// A confirmed connection dialog restarts the application so that the new connection is
		/// used.
		/// </summary>
		private void ConnectionSettingsCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			bool? RegistrationCanceled = (new ConnectionDialog() {IsConnectionExisting = true}).ShowDialog();

			if ((RegistrationCanceled.HasValue && RegistrationCanceled.Value == true))
			{
			    closeUserSession();
			}
		}
        #endregion


        /// <summary>
        /// Repeats logon until it succeeds or is cancelled. Cancelling shuts the application down
        /// before the deactivation check below.
        /// </summary>
        void Logon()
        {
            // Example: a wrong password makes Logon return false without cancel, so the prompt
            // repeats. Cancelling ends the application.
            bool ok = false;
            bool cancel = false;
            do
            {
                ok = UserSecurity.Users.Logon(out cancel);
            }
            while (!ok && !cancel);

            if (cancel)
            {
                Application.Current.Shutdown();
                return;
            }

            ProgramLicense.TriggerDeactivationCheckTimeLaunch();
        }
        #endregion

        #region Viewbox Helpers
        /// <summary>
        /// Bookmarks wins over Hidden, and Global is the fallback when neither is checked.
        /// </summary>
        public MenueButtonSwitch GetCurrentMenueButtonSwitch()
        {
            if (rbtnBookmarks.IsChecked.Value)
                return MenueButtonSwitch.Bookmarks;

            if (rbtnHidden.IsChecked.Value)
                return MenueButtonSwitch.Hidden;

            return MenueButtonSwitch.Global;
        }

        public Boolean IsBudgetVisible
        {
            get { return UserSecurity.HasAccess("AllowShowProjectBudgetBar"); }
        }

        /// <summary>
        /// Guard and results for UpdateClientAndProjectList. The two tables are filled by separate
        /// background loads and used together.
        /// </summary>
        private Boolean UpdatePending = false;
        private DataTable NewClientTable = null;
        private DataTable NewProjectTable = null;

        /// <summary>
        /// Loads the client and project lists for UserID in two background jobs, and ignores a call
        /// while a load is pending. Each completion stores its table and calls
        /// FinishUpdateClientAndProjectList, which binds only when both tables have arrived.
        /// Whichever job finishes second does the binding.
        /// </summary>
        public void UpdateClientAndProjectList()
        {
            if (UpdatePending == true) return;
            UpdatePending = true;
            NewClientTable = null;
            NewProjectTable = null;
            
				Async.Run(
					(sender, e) =>
					{
						long UID = (long) e.Argument;
						e.Result = logic.GetClientList(UID);
					},
                    (sender, e) =>
                    {
						// On error the guard is released so a later call can try again. A failed load
						// stores null, and the finishing step still runs.
						if (e.Error != null)
						{
							UpdatePending = false;
						}						
						
						NewClientTable = e.Error == null ? (DataTable)e.Result : null;
                        FinishUpdateClientAndProjectList();
                    },
                    UserID, false);
				
				Async.Run(
					(sender, e) =>
					{
						long UID = (long) e.Argument;
						e.Result = logic.GetProjectList(UID);
					},
                    (sender, e) =>
                    {
						if (e.Error != null)
						{
							UpdatePending = false;
						}
						
                        NewProjectTable = e.Error == null ? (DataTable)e.Result : null;
                        FinishUpdateClientAndProjectList();
                    },
                    UserID, false);

            
        }

        /// <summary>
        /// Selected client ID, or null when none is selected. With null, the project filter covers
        /// every client.
        /// </summary>
        private long? getClientValue()
        {
            if (this.lbChooseClient.SelectedValue == null) return null;
            return (long)this.lbChooseClient.SelectedValue;
        }

        /// <summary>
        /// Escapes text for a DataView LIKE pattern: wildcards and brackets are wrapped in
        /// brackets, and a single quote is doubled. Example: 50%'s becomes 50[%]''s, which matches
        /// that literal text.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            var escaped = new System.Text.StringBuilder();
            foreach (char c in value)
            {
                if (c == '[' || c == ']' || c == '*' || c == '%')
                    escaped.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    escaped.Append("''");
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Example: list type Bookmarks and search abc give ListType = 'Bookmarks' AND Caption LIKE
        /// '%abc%'. An empty search drops the LIKE part.
        /// </summary>
        private string getClientFilterString()
        {
            if (this.tbChooseClientFilter.Text.Length > 0)
            {
                return string.Format("ListType = '{0}' AND Caption LIKE '%{1}%'", GetCurrentMenueButtonSwitch(), EscapeFilterValue(this.tbChooseClientFilter.Text));
            }
            else
            {
                return string.Format("ListType = '{0}'", GetCurrentMenueButtonSwitch());
            }
        }

        /// <summary>
        /// Example: Global with client 7 and search web gives ListType = 'Global' AND Client_ID = 7
        /// AND SearchText LIKE '%web%'. Projects are searched on SearchText, clients on Caption.
        /// </summary>
        private string getProjectFilterString(long? ClientID = null)
        {
            string FilterString = (ClientID.HasValue)
                ? string.Format("ListType = '{0}' AND Client_ID = {1}", GetCurrentMenueButtonSwitch(), ClientID.Value)
                : string.Format("ListType = '{0}'", GetCurrentMenueButtonSwitch());

            if (this.tbChooseProjectFilter.Text.Length > 0)
            {
                FilterString = FilterString + string.Format(" AND SearchText LIKE '%{0}%'", EscapeFilterValue(this.tbChooseProjectFilter.Text));
            }

            return FilterString;
        }

        /// <summary>
        /// Narrows the projects to the selected client. Until the lists are bound, it does nothing.
        /// </summary>
        private void lbChooseClient_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lbChooseProject.DataContext == null || !(this.lbChooseProject.DataContext is DataView))
                return;
            (this.lbChooseProject.DataContext as DataView).RowFilter = getProjectFilterString(getClientValue());
        }

        /// <summary>
        /// Rebinds both lists, sorted by caption and re-filtered, and keeps the selected client by
        /// its value. The project filter is built after the client selection is restored, so it
        /// follows that client. Clearing UpdatePending here lets the next update run.
        /// </summary>
        private void FinishUpdateClientAndProjectList()
        {
            if (NewProjectTable == null || NewClientTable == null) return;
            object TheClientValue = this.lbChooseClient.SelectedValue;
            object TheProjectValue = this.lbChooseProject.SelectedValue;

            NewClientTable.DefaultView.Sort = "Caption ASC";
            NewClientTable.DefaultView.RowFilter = getClientFilterString();
            this.lbChooseClient.DataContext = NewClientTable.DefaultView;
            this.lbChooseClient.SelectedValue = TheClientValue;

            NewProjectTable.DefaultView.Sort = "Caption ASC";
            NewProjectTable.DefaultView.RowFilter = getProjectFilterString(getClientValue());
            this.lbChooseProject.DataContext = NewProjectTable.DefaultView;
            UpdatePending = false;
        }

        /// <summary>
        /// Opens an expiry notice when the license limits usage days and fewer than 8 remain.
        /// Example: 25 of 30 unique days leave 5, and 20 of 60 usage days leave 40; the smaller
        /// remainder, 5, is below 8, so the notice opens. The test argument forces the notice.
        /// </summary>
        private void checkDemoLicence()
        {
            bool HasUniqueUsageDays = ProgramLicense.License.HasMaxUniqueUsageDays;
            bool HasUsageDays = ProgramLicense.License.HasMaxUsageDays;

            short MaxUnique = ProgramLicense.License.MaxUniqueUsageDays;
            short MaxUsage = ProgramLicense.License.MaxUsageDays;

            short CurrentUnique = ProgramLicense.License.CurrentUniqueUsageDays;
            short CurrentUsage = ProgramLicense.License.CurrentUsageDays;

            if (!HasUniqueUsageDays && !HasUsageDays && !App.Arguments.IsSet("/testzeitablaufwindow"))
                return;

            int NoteValue = 0;


            if (HasUniqueUsageDays)
            {
                NoteValue = MaxUnique - CurrentUnique;
            }
            if (HasUsageDays)
            {
                NoteValue = MaxUsage - CurrentUsage;
            }

            if (HasUniqueUsageDays && HasUsageDays)
            {
                if ((MaxUnique - CurrentUnique) <= (MaxUsage - CurrentUsage))
                {
                    NoteValue = MaxUnique - CurrentUnique;
                }
                else
                {
                    NoteValue = MaxUsage - CurrentUsage;
                }
            }


            if (NoteValue < 8 || App.Arguments.IsSet("/testzeitablaufwindow"))
            {
                NavigationWindow nw = new NavigationWindow();
                nw.ShowsNavigationUI = true;
                nw.Owner = this;
                nw.Show();
                nw.Navigate(new Uri("https://vendor.example/telrino/testzeitablauf.html"));
            }
        }
		
		public void UnsetSelectedClient()
        {
            if (this.lbChooseClient.SelectedItem != null)
                this.lbChooseClient.SelectedItem = null;
        }
        #endregion
        #region Client and Project Save

        /// <summary>
        /// Shows Play while a record runs, Pause when a project is selected but nothing runs, and
        /// None otherwise. It is skipped until RM is set and the window has loaded.
        /// </summary>
        public void calculateIcon()
        {
            // Check if manager is loaded already
            if (this.RM == null)
                return;

            if (!this.IsLoaded)
                return;
            
            if (RM.IsRecordActive == true)
            {
                this.OLIcon = OvIcons.Play;
            }
            else
            {
                if (lbChooseProject.SelectedItem == null)
                    this.OLIcon = OvIcons.None;

                if (lbChooseProject.SelectedItem != null)
                    this.OLIcon = OvIcons.Pause;
            }
        }

        public enum OvIcons
		{
            None,
            Play,
            Pause
		}
        #endregion
        #region Archiv

        #region Commands
        /// <summary>
        /// The bill list, billing settings, mass billing and work time handlers share one pattern:
        /// a rights check that reports a denial, then focus on an open window of that kind or a new
        /// one.
        /// </summary>
        private void BillingArchiv_Click(object sender, RoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowViewBills"))
                return;

            foreach (Window w in Application.Current.Windows)
            {
                if (w is BillListingWindow)
                {
                    (w as BillListingWindow).Focus();
                    return;
                }
            }

            new BillListingWindow().Show();
        }

        private void BillingSettings_Click(object sender, RoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowBillNumberManagement", "AllowContractCreateModify", "AllowContractView", "AllowCurrencyManagement", "AllowProductManagement", "AllowProductPackageManagement", "AllowSentenceManagement", "AllowVATManagement"))
                return;

            foreach (Window w in Application.Current.Windows)
            {
                if (w is BillingModuleSettings)
                {
                    (w as BillingModuleSettings).Focus();
                    return;
                }
            }

            new BillingModuleSettings().Show();
        }
        #endregion

        #endregion
        #region MultiBilling

        private void MultiBillingButton_Click(object sender, RoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowMassBill"))
                return;

            foreach (Window w in Application.Current.Windows)
            {
                if (w is MultiBillingDialog)
                {
                    (w as MultiBillingDialog).Focus();
                    return;
                }
            }

            new MultiBillingDialog().Show();
        }
        #endregion
        #region client search
		/// <summary>
		/// Reapplies the client filter on each keystroke. The reset link clears the text, which
		/// runs this handler again.
		/// </summary>
		private void tbChooseClientFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			(this.lbChooseClient.DataContext as DataView).RowFilter = getClientFilterString();
		}


		private void HyperlinkResetClientSearch_Click(object sender, RoutedEventArgs e)
		{
			this.tbChooseClientFilter.Text = string.Empty;
		}

		private void HyperlinkResetProejectSearch_Click(object sender, RoutedEventArgs e)
		{
			this.tbChooseProjectFilter.Text = string.Empty;
		}

		/// <summary>
		/// Reapplies the project filter, keeping the selected client, on each keystroke.
		/// </summary>
		private void tbChooseProjectFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			(this.lbChooseProject.DataContext as DataView).RowFilter = getProjectFilterString(getClientValue());
		}
        #endregion
        #region Work time
        private void btnLaunchWorkTimeWindow_Click(object sender, RoutedEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowWorkTimeProperties", "AllowWorkTimeReport"))
                return;

            foreach (Window w in Application.Current.Windows)
            {
                if (w is WorkTimeWindow)
                {
                    (w as WorkTimeWindow).Focus();
                    return;
                }
            }

            new WorkTimeWindow().Show();
        }
        #endregion

        /// <summary>
        /// Collapsing the history panel also stores that state and drops its page through
        /// bVerlauf_IsVisibleChanged.
        /// </summary>
        private void tBtnVerlauf_Click(object sender, RoutedEventArgs e)
        {
            bVerlauf.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the panel's visibility once a user is logged on. Becoming visible creates the
        /// history page only when none is loaded; collapsing drops it, so the next show starts
        /// fresh. Hidden matches neither case and changes nothing.
        /// </summary>
        private void bVerlauf_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!isUserAuthentificated)
                return;

            WindowPositionStorage.Current[this].SetWindowProperty("VerlaufVisible", bVerlauf.Visibility);

            switch (bVerlauf.Visibility)
            {
                case Visibility.Visible:
                    if (frameVerlauf.Content == null)
                        frameVerlauf.Navigate(new TimeRecordHistoryPage());
                    break;
                case Visibility.Collapsed:
                    this.frameVerlauf.Content = null;
                    break;
            }
        }

        /// <summary>
        /// The record manager's request to show history makes the panel visible, which loads the
        /// page.
        /// </summary>
        void CurrentRecordManager_HistoryShow(object sender, EventArgs e)
        {
            this.bVerlauf.Visibility = Visibility.Visible;
        }

        #region Commands

        /// <summary>
        /// Double-clicking a client opens its window. Without AllowChangeClient nothing happens,
        /// and no denial is reported. A click outside a row has no DataRowView context and is
        /// ignored.
        /// </summary>
        private void lbChooseClient_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!UserSecurity.HasAccess("AllowChangeClient")) return;

            if (!((e.OriginalSource as FrameworkElement).DataContext is DataRowView)) return;

            DataRowView RowView = (e.OriginalSource as FrameworkElement).DataContext as DataRowView;
            if (RowView == null) return;

            foreach (Window w in Application.Current.Windows)
            {
                if (w is ClientData)
                {
                    if ((w as ClientData).ClientID == (long) RowView.Row.Field<long>("ID"))
                    {
                        (w as Window).Focus();
                        return;
                    }
                }
            }


            var cd = new ClientData { Owner = this, ClientID = (long) RowView.Row.Field<long>("ID") };
            cd.Closed += Window_Closed;
            cd.Show();
        }

        /// <summary>
        /// Works like the edit command but for the clicked project, and it reports a rights denial.
        /// </summary>
        private void lbChooseProject_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!UserSecurity.HasAccessToAnyOrShoutDenied("AllowEditAllUsersTimeRecords", "AllowEditOwnTimeRecords"))
                return;

            if (!((e.OriginalSource as FrameworkElement).DataContext is DataRowView)) return;

            DataRowView RowView = (e.OriginalSource as FrameworkElement).DataContext as DataRowView;
            if (RowView == null) return;

            foreach (Window w in Application.Current.Windows)
            {
                if (w is TimeRecordManipulationWindow)
                {
                    var thw = w as TimeRecordManipulationWindow;
                    if ((long) RowView.Row.Field<long>("ID") == thw.Page.ProjektID)
                    {
                        thw.Activate();
                        return;
                    }
                }
            }

            RecordManager.CurrentRecordManager.LockTimeRecordHistory();
            DataRow row = RowView.Row;
            var thwtw = new TimeRecordManipulationWindow((long) row["Client_ID"], (long) row["ID"],
                                                         (Color)
                                                         ColorConverter.ConvertFromString(row.Field<string>("Color")),
                                                         row.Field<string>("Caption"), row.Field<string>("Reference"));
            thwtw.Closed += window_Closed_History_Check;
            thwtw.Show();
        }

        /// <summary>
        /// Clearing the client selection is offered only while a client is selected.
        /// </summary>
        private void UncheckClientCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.lbChooseClient != null && this.lbChooseClient.SelectedItem != null;
        }

        private void UncheckClientCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.lbChooseClient.UnselectAll();
        }
        #endregion
    }
}
