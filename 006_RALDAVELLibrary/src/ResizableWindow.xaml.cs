/*
 * A WPF window base class that keeps its layout current. It calls UpdateLayout whenever the window
 * moves or resizes. It also does so when the display settings change, the machine resumes from
 * sleep, or a session is connected, unlocked or logged on. The constructor wires every handler,
 * and the three static SystemEvents subscriptions are removed again on Closed and in the
 * finalizer. Once the native handle exists, a WindowPositioning is created for the window. Two
 * dependency properties expose a header image and its visibility for templates to bind to.
 */
namespace RALDAVEL.Library { 
	using System;
	using System.Windows;
	using System.Windows.Input;
	using Microsoft.Win32;
	using JB.Modules.CommandLine;
    using JB.Modules.WindowPositioning;
    using System.Windows.Media;

	public class ResizableWindow : Window
    {
		Arguments args = new Arguments();
        
		/// <summary>
		/// These commands are static, so one instance of each is shared by every ResizableWindow. A
		/// routed command does nothing until a CommandBinding handles it.
		/// </summary>
		public static RoutedCommand MinimizeCommand = new RoutedCommand();
		public static RoutedCommand MaximizeRestoreCommand = new RoutedCommand();
		public static RoutedCommand CloseCommand = new RoutedCommand();

        /// <summary>
        /// Registered without metadata, so the default value is null until a header image is set.
        /// </summary>
        public static readonly DependencyProperty HeaderImageSourceProperty =
			DependencyProperty.Register(
                "HeaderImageSource", 
                typeof(ImageSource), 
                typeof(ResizableWindow));

        /// <summary>
        /// The metadata makes the header image visible by default.
        /// </summary>
        public static readonly DependencyProperty HeaderImageVisibilityProperty =
            DependencyProperty.Register(
                "HeaderImageVisibility", 
                typeof(Visibility), 
                typeof(ResizableWindow), 
                new FrameworkPropertyMetadata(Visibility.Visible));

        public ResizableWindow() {
            // Creates the window's resource dictionary; see InitializeComponent below.
            InitializeComponent();

            this.LocationChanged += new EventHandler(ResizableWindow_LocationChanged);
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(ResizableWindow_SizeChanged);
            
            // SystemEvents is static, so until these handlers are removed it holds delegates that
            // keep this window reachable.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        
            this.SourceInitialized += new EventHandler(ResizableWindow_SourceInitialized);
            this.Closed += new EventHandler(ResizableWindow_Closed);
        }

        private void ResizableWindow_Closed(object sender, EventArgs e)
        {
            // A new delegate for the same instance and method compares equal, so these lines
            // remove the handlers added in the constructor.
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        private void ResizableWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Runs only once the native handle exists; the WindowPositioning instance is not kept
            // in any field here.
            new WindowPositioning(this as Window);
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e) {
           // Only these arrival-type reasons refresh the layout; lock, disconnect and logoff are
           // ignored.
           if(e.Reason == SessionSwitchReason.RemoteConnect ||
               e.Reason == SessionSwitchReason.ConsoleConnect ||
               e.Reason == SessionSwitchReason.SessionUnlock ||
               e.Reason == SessionSwitchReason.SessionLogon)
           {
               UpdateLayout();
           }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e) {
            UpdateLayout();
        }

        /// <summary>
        /// Repeats the unsubscription from ResizableWindow_Closed; removing a handler that is not
        /// attached has no effect.
        /// </summary>
        ~ResizableWindow() {
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            // Only resuming refreshes the layout; suspend and status changes are ignored.
            if (e.Mode == PowerModes.Resume) { UpdateLayout(); }
        }

        void ResizableWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            UpdateLayout();
        }

        void ResizableWindow_LocationChanged(object sender, EventArgs e) {
            UpdateLayout();
        }

        /// <summary>
        /// WPF bindings and styles set the value through SetValue directly, not through this
        /// wrapper, so logic placed in the setter would not always run.
        /// </summary>
        public ImageSource HeaderImageSource {
			get { return ((ImageSource)(base.GetValue(ResizableWindow.HeaderImageSourceProperty))); }
			set { base.SetValue(ResizableWindow.HeaderImageSourceProperty, value); }
		}
		public Visibility HeaderImageVisibility {
			get { return ((Visibility)(base.GetValue(ResizableWindow.HeaderImageVisibilityProperty))); }
			set { base.SetValue(ResizableWindow.HeaderImageVisibilityProperty, value); }
		}

		/// <summary>
		/// The dictionary goes into a local variable only; it is not added to this window's
		/// Resources.
		/// </summary>
		private void InitializeComponent() {
			ResizableWindowDictionary dictionary = new ResizableWindowDictionary();
		}

		/// <summary>
		/// Closes the window through Window.Close, which raises Closed and so removes the
		/// SystemEvents handlers.
		/// </summary>
		private void Close(object sender, RoutedEventArgs e) { base.Close(); }
	}
}
