using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace JB.Modules.Update
{
    /// <summary>
    /// Looks for a newer release of a product in an update feed (see <see cref="UpdateInfo"/>), downloads
    /// and installs it, or hands the job to the updater program. All events are raised on the thread
    /// (synchronization context) that created the instance.
    /// </summary>
    public class Update
    {
        /// <summary>
        /// File name of the updater program, looked for beside the program when it has not registered
        /// itself with <see cref="writeUpdaterFileName"/>.
        /// </summary>
        public const string UpdaterExeName = "DALVALIA.Updater.exe";

        private const string RegistryKeyPath = @"Software\JB\Update";
        private const string RegistryValueName = "UpdaterFileName";

        private readonly SynchronizationContext context;
        private Timer scheduleTimer;

        public delegate void UpdateCheckCompletedHandler(object sender, UpdateCheckCompletedEventArgs e);

        /// <summary>
        /// Result of <see cref="Check"/>.
        /// </summary>
        public class UpdateCheckCompletedEventArgs : EventArgs
        {
            public UpdateCheckCompletedEventArgs(bool isUpdateAvailable, UpdateInfo updateInfo, Exception error)
            {
                IsUpdateAvailable = isUpdateAvailable;
                UpdateInfo = updateInfo;
                Error = error;
            }

            /// <summary>
            /// True if the feed holds a newer version of the product and edition.
            /// </summary>
            public bool IsUpdateAvailable { get; private set; }

            /// <summary>
            /// The newest release of the product and edition in the feed (null if none or on error).
            /// </summary>
            public UpdateInfo UpdateInfo { get; private set; }

            /// <summary>
            /// Why the check failed (feed unreachable or unreadable), else null.
            /// </summary>
            public Exception Error { get; private set; }
        }

        public event UpdateCheckCompletedHandler UpdateCheckCompleted;
        public event DownloadProgressChangedEventHandler UpdateDownloadProgressChanged;
        public event AsyncCompletedEventHandler UpdateDownloadCompleted;
        public event EventHandler UpdateInstallCompleted;

        public string ProductName { get; private set; }
        public string EditionName { get; private set; }
        public Uri UpdateCheckUrl { get; private set; }
        public Version CurrentVersion { get; private set; }

        /// <summary>
        /// Minutes between two scheduled checks.
        /// </summary>
        public int CheckIntervalMinutes { get; private set; }

        /// <summary>
        /// The update found by the last check, null if none.
        /// </summary>
        public UpdateInfo AvailableUpdate { get; private set; }

        /// <summary>
        /// The installer saved by <see cref="Download"/>, null before.
        /// </summary>
        public string DownloadedFileName { get; private set; }

        /// <summary>
        /// Folder the installer is downloaded to; the caller may delete it after installing.
        /// </summary>
        public string UpdateDownloadStoragePath
        {
            get { return Path.Combine(Path.GetTempPath(), "JB.Update", ProductName + "." + EditionName); }
        }

        public Update(string productName, string editionName, Uri updateCheckUrl, Version currentVersion, int checkIntervalMinutes)
        {
            ProductName = productName;
            EditionName = editionName;
            UpdateCheckUrl = updateCheckUrl;
            CurrentVersion = currentVersion;
            CheckIntervalMinutes = checkIntervalMinutes;
            context = AsyncOperationManager.SynchronizationContext;
        }

        /// <summary>
        /// While true, the feed is checked now and then every <see cref="CheckIntervalMinutes"/> minutes.
        /// </summary>
        public bool IsScheduleEnabled
        {
            get { return scheduleTimer != null; }
            set
            {
                if (value == IsScheduleEnabled)
                    return;
                if (value)
                {
                    TimeSpan interval = TimeSpan.FromMinutes(CheckIntervalMinutes);
                    scheduleTimer = new Timer(state => Check(), null, TimeSpan.Zero, interval);
                }
                else
                {
                    scheduleTimer.Dispose();
                    scheduleTimer = null;
                }
            }
        }

        /// <summary>
        /// Reads the feed in the background and raises <see cref="UpdateCheckCompleted"/>.
        /// </summary>
        public void Check()
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                UpdateInfo newest = null;
                Exception error = null;
                try
                {
                    string feed;
                    using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                        feed = client.DownloadString(UpdateCheckUrl);
                    newest = UpdateInfo.ReadFeed(feed)
                        .Where(u => string.Equals(u.ProductName, ProductName, StringComparison.OrdinalIgnoreCase)
                                 && string.Equals(u.Edition, EditionName, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(u => u.Version)
                        .FirstOrDefault();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                bool available = newest != null && newest.Version > CurrentVersion;
                AvailableUpdate = available ? newest : null;
                Raise(() =>
                {
                    if (UpdateCheckCompleted != null)
                        UpdateCheckCompleted(this, new UpdateCheckCompletedEventArgs(available, newest, error));
                });
            });
        }

        /// <summary>
        /// Downloads the update found by <see cref="Check"/> into <see cref="UpdateDownloadStoragePath"/>,
        /// raising <see cref="UpdateDownloadProgressChanged"/> and then <see cref="UpdateDownloadCompleted"/>.
        /// </summary>
        public void Download()
        {
            if (AvailableUpdate == null)
                throw new InvalidOperationException("No update was found to download.");

            Directory.CreateDirectory(UpdateDownloadStoragePath);
            string fileName = Path.GetFileName(AvailableUpdate.DownloadUrl.LocalPath);
            string target = Path.Combine(UpdateDownloadStoragePath, fileName.Length > 0 ? fileName : "setup.exe");

            WebClient client = new WebClient();
            client.DownloadProgressChanged += (sender, e) => Raise(() =>
            {
                if (UpdateDownloadProgressChanged != null)
                    UpdateDownloadProgressChanged(this, e);
            });
            client.DownloadFileCompleted += (sender, e) =>
            {
                client.Dispose();
                if (e.Error == null && !e.Cancelled)
                    DownloadedFileName = target;
                Raise(() =>
                {
                    if (UpdateDownloadCompleted != null)
                        UpdateDownloadCompleted(this, e);
                });
            };
            client.DownloadFileAsync(AvailableUpdate.DownloadUrl, target);
        }

        /// <summary>
        /// Runs the downloaded installer and raises <see cref="UpdateInstallCompleted"/> when it has ended.
        /// </summary>
        public void Install()
        {
            if (DownloadedFileName == null)
                throw new InvalidOperationException("No update was downloaded.");

            Process installer = Process.Start(new ProcessStartInfo(DownloadedFileName) { UseShellExecute = true });
            ThreadPool.QueueUserWorkItem(state =>
            {
                if (installer != null)
                    installer.WaitForExit();
                Raise(() =>
                {
                    if (UpdateInstallCompleted != null)
                        UpdateInstallCompleted(this, EventArgs.Empty);
                });
            });
        }

        /// <summary>
        /// Registers the running program as the updater that <see cref="LaunchUpdater"/> starts.
        /// </summary>
        public void writeUpdaterFileName()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                key.SetValue(RegistryValueName, Assembly.GetEntryAssembly().Location);
        }

        /// <summary>
        /// The updater program: the registered one, else <see cref="UpdaterExeName"/> beside this program.
        /// </summary>
        public static string UpdaterFileName
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    string fileName = key == null ? null : key.GetValue(RegistryValueName) as string;
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                        return fileName;
                }
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdaterExeName);
            }
        }

        /// <summary>
        /// Starts the updater for this product with "/url /p /e /v" and the given further switches.
        /// </summary>
        public void LaunchUpdater(string arguments)
        {
            string updaterArguments = string.Format("/url \"{0}\" /p \"{1}\" /e \"{2}\" /v {3} {4}",
                UpdateCheckUrl, ProductName, EditionName, CurrentVersion, arguments).Trim();
            Process.Start(UpdaterFileName, updaterArguments);
        }

        private void Raise(Action action)
        {
            context.Post(state => action(), null);
        }
    }
}
