/*
 * Drives one update run for a product chosen by command-line switches, first offering an update of
 * the updater itself. The constructor reads the switches, builds the self-update helper and hooks
 * its check result, and Loaded then starts that check unless /skipselfupdate or /initialize is
 * given. Declining a self-update, or having none, leads to RunMe, which builds the product Update
 * from the switch-backed properties and starts its check. A found update shows its details, and
 * the download button or /yes chains download, install and window close through the Update events.
 * The update field is shared by every step after RunMe and is replaced on each new search.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using JB.Modules.CommandLine;
using JB.Modules.Update;
using JB.GUI.WPF.Dialogs;
using System.IO;


namespace DALVALIA.Updater
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Built anew in each RunMe call; the download, install and cleanup handlers all act on
		/// whichever instance the last search created.
		/// </summary>
		Update update;
        ErrorDialog Ed;
        DALVALIA.Updater.Modules.SelfUpdate selfUpdate;
        /// <summary>
        /// Dieses Programm dient der Aktualisierung. Dabei wird ein anderes bereits lokal vorhandes Programm suggeriert.
        /// </summary>
        Version currentVersion = new Version("1.0");
        string productName = "telriNo";
        string editionName = "Client";
        /// <summary>
        /// Stays null unless the setter or a valid /url switch fills it, and RunMe stops when it is
        /// null.
        /// </summary>
        Uri updateCheckUrl;

        /// <summary>
        /// Die Argumente, welche an den Updater weitergegeben wurden.
        /// </summary>
        public Arguments Argument { get; internal set; }

        /// <summary>
        /// Grundkonstruktor
        /// </summary>
		public MainWindow()
		{
			InitializeComponent();

            Ed = new ErrorDialog(this);
			SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
			this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            Argument = new Arguments(); // Liest die Aktuellen Argumentationen ein
            if (Argument.IsSet("?"))
            {
                MessageBox.Show("Mögliche Schalter:" + "\r\n" +
                    "  /url\t[url]\t\tgibt die Updatecheckurl an" + "\r\n" +
                    "  /v\t[version]\t\tspezifiziert die aktuelle Version" + "\r\n" +
                    "  /p\t[Produktname]\tgibt den Produktnamen an" + "\r\n" +
                    "  /e\t[Edition]\t\tgibt die Produktedition an",
                    "Hilfe",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            // The helper's own Update object reports on the updater itself; its result goes to
            // myUpdate_UpdateCheckCompleted, not to the handler used for the product.
            this.selfUpdate = new Modules.SelfUpdate();
            this.selfUpdate.myUpdate.UpdateCheckCompleted += new JB.Modules.Update.Update.UpdateCheckCompletedHandler(myUpdate_UpdateCheckCompleted);
            // With /initialize only the updater file name is written and the window closes; the
            // Loaded and SourceInitialized handlers check the same switch, so no search starts.
            if (Argument.IsSet("initialize"))
            {
                this.selfUpdate.myUpdate.writeUpdaterFileName();
                Close();
            }
		}

        /// <summary>
        /// Answering yes hands over to SelfUpdate.runSelfUpdate, which starts the updater elevated
        /// with its own product switches plus /yes and /skipselfupdate and shuts this instance
        /// down, so the restarted process skips this prompt. Any other outcome continues with the
        /// product check.
        /// </summary>
        void myUpdate_UpdateCheckCompleted(object sender, Update.UpdateCheckCompletedEventArgs e)
        {
            if (e.IsUpdateAvailable)
            {
                if (MessageBox.Show("Es ist ein Update für den Updater verfügbar. Möchten Sie dies zuerst installieren?",
                    "Update verfügbar",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    this.selfUpdate.runSelfUpdate();
                }
                else
                { // Nicht installieren
                    RunMe();
                }
            }
            else
            { // Kein Update verfügbar
                RunMe();
            }
        }

        /// <summary>
        /// Die Updatecheck-Url
        /// </summary>
        public Uri UpdateCheckUrl
        {
            get
            {
                if (Argument.IsSet("url") && Argument["url"].Length > 10)
                {
                    updateCheckUrl = new Uri(Argument["url"]);
                }
                return updateCheckUrl;
            }
            set
            { updateCheckUrl = value; }
        }

        /// <summary>
        /// Die aktuelle Programmversion
        /// </summary>
        public Version CurrentVersion
        {
            get
            {
                Version ver;
                // For example "/v 2.1" yields version 2.1, while "/v beta" fails TryParse and the
                // stored default 1.0 is returned.
                if (Argument.IsSet("v") && Version.TryParse(Argument["v"], out ver))
                {
                    return ver;
                }
                return currentVersion;
            }
            set
            { currentVersion = value; }
        }

        /// <summary>
        /// Der Produktname des Programmes, dessen Update angekündigt werden soll.
        /// </summary>
        public string ProductName
        {
            get
            {
                // A /p switch wins over the stored value, so the setter has no visible effect
                // while the switch is present; EditionName follows the same rule with /e.
                if (Argument.IsSet("p"))
                {
                    return Argument["p"];
                }
                else
                {
                    return productName;
                }
            }
            set
            {
                productName = value;
            }
        }

        /// <summary>
        /// Die Edition des Programmes, dessen Update angekündigt werden soll.
        /// </summary>
        public string EditionName
        {
            get
            {
                if (Argument.IsSet("e"))
                {
                    return Argument["e"];
                }
                else
                {
                    return editionName;
                }
            }
            set
            {
                editionName = value;
            }
        }


        private void RunSelfUpdate()
        {
            // The /skipselfupdate switch goes straight to the product check.
            if (Argument.IsSet("skipselfupdate"))
            {
                RunMe();
            }
            else
            {
                this.selfUpdate.checkForUpdate();
            }
        }

        /// <summary>
        /// Teilt dem Updater mit, dass er auf Updatesuche gehen soll.
        /// </summary>
        private void RunMe()
        {
            // Without a check URL there is nothing to query, so the user is told and the window
            // closes before any Update is built.
            if (UpdateCheckUrl == null)
            {
                MessageBox.Show("Keine Anwendungs spezifiziert");
                Close();
                return;
            }
            // The properties are read here, so switch values override anything assigned to them
            // through their setters.
            update = new Update(ProductName, EditionName, UpdateCheckUrl, CurrentVersion, 60);
            update.UpdateCheckCompleted += new Update.UpdateCheckCompletedHandler(update_UpdateCheckCompleted);
            update.Check();
        }

        #region event handling
        private void RunDownloadAndInstall()
        {
            // Reuses the button handler, which ignores its sender and event arguments, so nulls
            // are passed.
            btnDownload_Click(null, null);
        }
        
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Argument.IsSet("initialize")) return;
            // Starting the check here means it begins once the window has loaded, not during
            // construction.
            Dispatcher.Invoke(new Action(this.RunSelfUpdate), null);
        }

		void MainWindow_SourceInitialized(object sender, EventArgs e)
		{
            if (Argument.IsSet("initialize")) return;
			progressBar.IsIndeterminate = true;
			progressBar.IsEnabled = true;
		}

        void update_UpdateCheckCompleted(object sender, JB.Modules.Update.Update.UpdateCheckCompletedEventArgs e)
        {
            progressBar.IsEnabled = false;
            // Download stays disabled unless the check found an update.
            btnDownload.IsEnabled = e.IsUpdateAvailable;
            ModeProgress.Visibility = System.Windows.Visibility.Hidden;
            // An error is only shown; processing then continues with the IsUpdateAvailable
            // branches below.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }

            if(e.IsUpdateAvailable)
            {
                tbProduct.Text = e.UpdateInfo.ProductName;
                tbVersion.Text = string.Format("(v{0}) ", e.UpdateInfo.Version);
                tbDate.Text = e.UpdateInfo.ReleaseDate.ToLongDateString();

				ModeDialog.Visibility = System.Windows.Visibility.Visible;

                // With /yes the download starts without waiting for the user.
                if (Argument.IsSet("yes"))
                {
                    Dispatcher.Invoke(new Action(RunDownloadAndInstall), null);
                }
            }
            else
            {
                // With /yes and nothing to install, the window closes silently instead of showing
                // the notice.
                if (Argument.IsSet("yes"))
                {
                    this.Close();
                }
                else
                {
                    NotifyNoUpdateAvailable();
                }
            }
        }

        void NotifyNoUpdateAvailable()
        {
            // Hiding first leaves only the message box visible; the window is closed once the box
            // is dismissed.
            Dispatcher.Invoke(new Action(delegate { this.Hide(); }), null);
            MessageBox.Show("Momentan ist kein Update für Sie verfügbar.",
                            "Updateprüfung abgeschlossen",
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
            Dispatcher.Invoke(new Action(delegate { this.Close(); }), null);
        }
		#endregion

		#region event dispatching
		private void btnDownload_Click(object sender, RoutedEventArgs e)
		{
            // Disabling both buttons keeps a second click from subscribing the handlers again and
            // starting another download.
            SearchAgain.IsEnabled = btnDownload.IsEnabled = false;
            tbPogressHeading.Text = "Update wird geladen...";
            tbProgressContent.Text = "Bitte warten Sie, während das Update heruntergeladen wird.";
            update.UpdateDownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(update_UpdateDownloadProgressChanged);
            update.UpdateDownloadCompleted += new System.ComponentModel.AsyncCompletedEventHandler(update_UpdateDownloadCompleted);
			ModeDialog.Visibility = Visibility.Hidden;
			ModeProgress.Visibility = Visibility.Visible;
            
			update.Download();
			// The bar switches to a 0 to 100 range to match the ProgressPercentage values written
			// by update_UpdateDownloadProgressChanged.
			progressBar.IsIndeterminate = false;
			progressBar.Minimum = 0;
			progressBar.Maximum = 100;
		}

		void update_UpdateDownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
            // A cancelled download closes without a message, a failed one shows its error first,
            // and install is reached only after a download that neither failed nor was cancelled.
            if (e.Error != null || e.Cancelled)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message);
                }
                this.Close();
                return;
            }
            tbPogressHeading.Text = "Update wird installiert...";
            tbProgressContent.Text = "Bitte warten Sie während die Installation ausgeführt wird.";
            progressBar.IsIndeterminate = true;
            // Subscribed here, so the install handler is attached only once a download has
            // completed without error.
            update.UpdateInstallCompleted += new EventHandler(update_UpdateInstallCompleted);
            update.Install();
		}

		void update_UpdateInstallCompleted(object sender, EventArgs e)
		{
            Dispatcher.Invoke(new Action( delegate { this.Hide(); } ), null);
            Dispatcher.Invoke(new Action( delegate { this.Close(); } ), null);
            // The download folder is removed recursively after the window closes; any exception
            // from the delete is swallowed.
            try { Directory.Delete(update.UpdateDownloadStoragePath, true); }
            catch { }
		}

		void update_UpdateDownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			progressBar.Value = e.ProgressPercentage;
		}

		private void btnSkip_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
            this.Close();
		}

		private void SearchAgain_Click(object sender, RoutedEventArgs e)
		{
            ModeDialog.Visibility = Visibility.Hidden;
            ModeProgress.Visibility = Visibility.Visible;
            progressBar.IsEnabled = true;
            btnDownload.IsEnabled = false;
            // RunMe builds a fresh Update and hooks its check event, so from here on the update
            // field refers to the new instance.
            RunMe();
		}

		
		#endregion
	}
}
