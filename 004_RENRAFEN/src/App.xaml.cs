using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using DALVALIA.Licensing;
using JB.GUI.WPF.Dialogs;
using JB.Modules.CommandLine;
using JB.Modules.WindowPositioning;
using JB.Threading;
using RENRAFEN.Data;
using RENRAFEN.Licensing;
using RENRAFEN.Modules.TimeRecord;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App
    {
        #region [ Fields ]
        ErrorDialogExecuter ed;
        private static Arguments arguments = null;
        #endregion
        #region [ Properties ]
        /// <summary>
        /// Exposes the Command-Line Arguments to the whole telriNo application.
        /// </summary>
        public static Arguments Arguments
        {
            get
            {
                // Created on first access; all later calls share the same instance.
                if (arguments == null)
                {
                    arguments = new Arguments();
                }
                return arguments;
            }
        }
        #endregion

        #region [ Application Ctor ]
        public App()
        {
            this.InitializeComponent();
            ed = new ErrorDialogExecuter();
        }
        #endregion

        #region [ Application Starting ]
        /// <summary>
        /// Handle the Statup-Process of the application.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Determine if some/one is trying to create a lockdown (client license deactivation)
            if (Arguments.IsSet("/lockdown"))
            {
                // Runs before the single-instance check, so a licence can be deactivated while
                // another instance is open; the process then exits without opening any window.
                ProgramLicense.Deactivate();

                App.Current.Shutdown();
                return;
            }

            //
            // The quick record window should act!
            //
            if (Arguments.IsSet("/qrwshow"))
            {
                // Also placed before the instance check, so the quick-entry request is handled
                // even when the main program is already running.
                QuickRecordWindow.RequireLauchWindow();
                App.Current.Shutdown();
                return;
            }

            // Prüfen, ob eine andere Instanz des Programms läuft
            bool OpenNewInstanceNoMatterWhat = false;

            // Should we bypass instance validation?
            if (Arguments.IsSet("/ipc"))
            {
                OpenNewInstanceNoMatterWhat = true;
            }

            if (!OpenNewInstanceNoMatterWhat && IsAnotherInstanceRunning())
            {
                App.Current.Shutdown();
                return;
            }

            // Fensterpositionen zurücksetzen
            if (Arguments.IsSet("/resetwindowposition"))
            {
                WindowPositionStorage.Current.ResetWindowPositions();
            }

            // Hauptfenster festlegen
            this.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            // WPF creates the main window from StartupUri after this handler returns; the early
            // returns above shut down before it is set, so no main window appears.
            this.StartupUri = new Uri("TelriNo_Business;component/MainWindow.xaml", UriKind.Relative);
            
            // Set database connection string by dynamic properties loading settings
            RENRAFEN.Properties.Settings.Default["tr4lConnectionString"] = Connection.getConnectionString();
            // The settings are saved and then reloaded, so the generated connection string is
            // persisted and later reads return the stored value.
            RENRAFEN.Properties.Settings.Default.Save();
            RENRAFEN.Properties.Settings.Default.Reload();

            Uri nUri = new Uri("PresentationFramework.Aero;V3.0.0.0;31bf3856ad364e35;component\\themes/aero.normalcolor.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(Application.LoadComponent(nUri) as ResourceDictionary);
            // BasicStyle is merged after the Aero theme, so its resources take precedence over
            // Aero keys with the same name.
            this.Resources.MergedDictionaries.Add(new BasicStyle());

            // locate the newly opened app instance's executable path, so that we can
            // launch third-party applications [ INTERFOP ]
            Async.Run(
                  (ss, ee) => {
                      LocateAppForThirdPartyApps();
                  }
                , (sss, eee) => {} );
                 
            // If any of these checks fails, no connection dialog opens and startup continues
            // normally.
            if (
                    Arguments.IsSet("/connectto")
                 && Arguments["/connectto"].Length > 6
                 && File.Exists(Arguments["/connectto"])
            )
            {
                this.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
                var connectionDialog = new ConnectionDialog();
                // Loaded comes after Show() and refills the fields from the stored connection, so the file's follow it.
                connectionDialog.Loaded += (s, e) => connectionDialog.SetAndCheckConnection(Arguments["/connectto"], true);
                connectionDialog.Show();
            }
        }
        #endregion

        #region [ Instance Handling ]
        // Unmanaged API Methods needed for this operation
        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        static extern bool ShowWindow(int hWnd, int nCmdShow);
        const int SW_HIDE = 0;
        const int SW_SHOWNORMAL = 1;
        const int SW_SHOWMAXIMIZED = 3;
        const int SW_RESTORE = 9;
        const int SW_SHOW = 5;
        [DllImport("User32.dll", EntryPoint = "FindWindow")]
        static extern int FindWindow(string ClassName, string WindowName);
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        static extern IntPtr SetForegroundWindow(int hWnd);

        /// <summary>
        /// Returns the instance count of a specific application
        /// </summary>
        /// <returns></returns>
        public static int GetInstanceCount()
        {
            Process currentProc = Process.GetCurrentProcess();
            Process[] procs = Process.GetProcessesByName(currentProc.ProcessName);
            // The count includes this process unless /ipc is set; for example, with two other
            // processes of the same name it returns 3, or 2 with /ipc.
            int number = (App.Arguments.IsSet("/ipc")) ? 0 : 1;

            // Durchsuche die Task-Liste, ob telriNo bereits aktiv ist
            foreach (Process proc in procs)
            {
                if (proc.Id != currentProc.Id)
                {
                    number++;
                }
            }

            return number;
        }


        // Activate the first instance, if telriNo is already running.
        public int ActivateWindow(int hWnd)
        {
            // FindWindow returns 0 when no window matches, so -1 signals that nothing was
            // activated.
            if (hWnd > 0)
            {
                SetForegroundWindow(hWnd);
                return hWnd;
            }
            else
            {
                return -1;
            }
        }
        public int GetWindowHandle(string className, string windowName)
        {
            // Validate Arguments, pass NULL,
            // if empty argument is given
            className = (string.IsNullOrEmpty(className)) ? null : className;
            windowName = (string.IsNullOrEmpty(windowName)) ? null : windowName;
            return FindWindow(className, windowName);
        }


        private bool IsAnotherInstanceRunning()
        {
            Process currentProc = Process.GetCurrentProcess();
            Process[] pprocs = Process.GetProcessesByName(currentProc.ProcessName);
            foreach (Process p in pprocs)
            {
                // Only processes in the same Windows session count, so an instance run by another
                // user on the same machine does not block this one; the process itself is excluded
                // by its Id, and only processes started from this same executable count.
                if(
                    currentProc.SessionId == p.SessionId
                    && p.Id != currentProc.Id 
                    && Assembly.GetExecutingAssembly().Location.Replace("/","\\") == p.MainModule.FileName
                )
                {
                    // Brings the existing main window (titled "TelriNo Business") to the front; if no
                    // such window is found, this still returns true and the new instance shuts down.
                    this.ActivateWindow(GetWindowHandle(null, "TelriNo Business"));
                    return true;
                }
            }
            return false;
        }

        /// <summary> 
        /// Flag to distinguish, if the mainwindow is closing normally or by shutdown 
        /// </summary> 
        public static bool IsTelriNoClosing = false;

        /// <summary>
        /// Close telriNo®!
        /// </summary>
        public static void CloseTelriNo()
        {
            // The flag is set before closing, so close handlers can tell a shutdown from a normal
            // close; exceptions are swallowed, including the one thrown when no MainWindow is
            // open.
            try
            {
                IsTelriNoClosing = true;
                // Remove Shutdown Mode of telriNo!
                // Shutdown-Mode of application must not be OnLastWindowClose, 
                // otherwise instance will not exit
                Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose;
                // close telriNo®
                MainWindowInstance.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the main Window for this instance of the application
        /// </summary>
        public static MainWindow MainWindowInstance
        {
            get
            {
                return GetMainWindow();
            }
        }

        /// <summary>
        /// Helper method to get a reference to the applications main window instance
        /// </summary>
        private static MainWindow GetMainWindow()
        {
            // Returns the first open MainWindow, or null if none is open.
            foreach (object win in Application.Current.Windows)
            {
                if (win is MainWindow)
                {
                    return (MainWindow)win;
                }
            }
            return null;
        }
        #endregion

        #region [ Interoperability ]
        /// <summary>
        /// Some other softwareprograms wish to access telriNo, so we now save our executable
        /// inside the registry tree, enabling the other application parts to lookup the actual
        /// path of telriNo.
        /// </summary>
        private static void LocateAppForThirdPartyApps()
        {
            RegistryStorage reg = new RegistryStorage(RegistryStorage.RegistryTarget.Machine, @"SOFTWARE\DALVALIA\Interop", "InteropKennwort");
            // Written on every startup, so the stored path always points to the most recently
            // started instance's executable.
            reg["telriNoAppFileName"] = Assembly.GetExecutingAssembly().Location;
        }
        #endregion
    }
}
