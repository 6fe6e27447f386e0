using System;
using System.Windows;
using System.Windows.Threading;
using LogicNP.CryptoLicensing;

namespace RENRAFEN.Licensing
{
    /// <summary>
    /// telriNo's licence over CryptoLicensing: the stored licence code of this computer, its check and its removal.
    /// </summary>
    public static class ProgramLicense
    {
        /// <summary>
        /// Receives the licence once it is loaded or checked; runs on the UI thread.
        /// </summary>
        public delegate void LicenseEventHandler(object sender, CryptoLicense license);

        /// <summary>
        /// The vendor's public key the licence codes are signed for (not part of the sources).
        /// </summary>
        private const string ValidationKey = "<CRYPTOLICENSING-VALIDATION-KEY>";

        /// <summary>
        /// How often the running program checks that its licence is still in place.
        /// </summary>
        private static readonly TimeSpan DeactivationCheckInterval = new TimeSpan(0, 10, 0);

        private static DispatcherTimer deactivationCheckTimer;

        /// <summary>
        /// The licence in use.
        /// </summary>
        public static CryptoLicense License { get; set; }

        /// <summary>
        /// The status of the licence in use, as text for the user.
        /// </summary>
        public static string LicenseStatus
        {
            get { return GetStatusText(License); }
        }

        /// <summary>
        /// Loads the stored licence and hands it to the callback once the owner window is ready.
        /// </summary>
        public static void Initialize(LicenseEventHandler callBack, Window owner)
        {
            License = LoadStoredLicense();
            owner.Dispatcher.BeginInvoke(new Action(() => callBack(owner, License)));
        }

        /// <summary>
        /// Checks a licence code. A valid one becomes the licence in use and goes to the callback; otherwise the user
        /// is told why and the callback is not called.
        /// </summary>
        public static void fetchLicenseCode(LicenseEventHandler callBack, Window owner, string licenseCode)
        {
            var license = new CryptoLicense((licenseCode ?? string.Empty).Trim(), ValidationKey);

            if (license.Status != LogicNP.CryptoLicensing.LicenseStatus.Valid)
            {
                MessageBox.Show(owner, GetStatusText(license), "Lizenz", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            License = license;
            callBack(owner, license);
        }

        /// <summary>
        /// Removes the stored licence of this computer, which frees it for another activation.
        /// </summary>
        public static void Deactivate()
        {
            LoadStoredLicense().Remove();

            if (License != null)
                License.LicenseCode = string.Empty;
        }

        /// <summary>
        /// Starts the timed check that closes telriNo once the stored licence is no longer valid (for example after
        /// "/lockdown" or "Computer deaktivieren" in another instance).
        /// </summary>
        public static void TriggerDeactivationCheckTimeLaunch()
        {
            if (deactivationCheckTimer != null)
                return;

            deactivationCheckTimer = new DispatcherTimer { Interval = DeactivationCheckInterval };
            deactivationCheckTimer.Tick += (s, e) =>
            {
                if (LoadStoredLicense().Status == LogicNP.CryptoLicensing.LicenseStatus.Valid)
                    return;

                deactivationCheckTimer.Stop();
                MessageBox.Show("Die Lizenz dieses Computers ist nicht mehr gültig. Das Programm wird nun geschlossen.",
                    "Lizenz", MessageBoxButton.OK, MessageBoxImage.Warning);
                Application.Current.Shutdown();
            };
            deactivationCheckTimer.Start();
        }

        private static CryptoLicense LoadStoredLicense()
        {
            var license = new CryptoLicense(string.Empty, ValidationKey);
            license.Load();
            return license;
        }

        private static string GetStatusText(CryptoLicense license)
        {
            if (license == null || license.Status == LogicNP.CryptoLicensing.LicenseStatus.NotValidated)
                return "Es ist keine Lizenz hinterlegt. Bitte geben Sie Ihren Lizenzcode ein.";

            if (license.Status == LogicNP.CryptoLicensing.LicenseStatus.Valid)
                return "Die Lizenz ist gültig.";

            return "Der Lizenzcode ist ungültig. Bitte überprüfen Sie Ihre Eingabe.";
        }
    }
}
