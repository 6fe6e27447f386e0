using System;
using System.Windows;
using System.Reflection;

namespace DALVALIA.Updater.Modules
{
    /// <summary>
    /// Checks for updates of the updater itself, under a fixed product and edition name that is
    /// independent of the target program's arguments.
    /// </summary>
    public class SelfUpdate
    {
        /// <summary>
        /// Die URL zur Updatechecker-xml-Datei
        /// </summary>
        public const string UpdaterUrl = "https://updates.example/timeweb/updates/updater/xml.php";
        /// <summary>
        /// Das Windows-kompatible Programm, für welches dieser Updater von Nutzen ist
        /// </summary>
        public const string ProgramName = "DALVALIA.Deployments";
        /// <summary>
        /// Die Edition des Programms, für welches dieser Updater von Nutzen ist.
        /// </summary>
        public const string EditionName = "Updater";
        /// <summary>
        /// Enthält das Updatepaket sowie alle Methoden
        /// </summary>
        public JB.Modules.Update.Update myUpdate;


        private Version getVersion()
        {
            // Called only from within this class, so the calling assembly is the updater's own and
            // this is its version.
            return Assembly.GetCallingAssembly().GetName().Version;
        }

        public SelfUpdate()
        {
            myUpdate = new JB.Modules.Update.Update(ProgramName, EditionName, new Uri(UpdaterUrl), getVersion(), 60);
            myUpdate.writeUpdaterFileName();
        }

        /// <summary>
        /// Generiert die Parameter, welche zum ausführen des Updaters für diesen Updater benötigt wird.
        /// </summary>
        public string getParameters()
        {
            // /yes makes the relaunched instance install without asking. /skipselfupdate stops it
            // from checking its own update again, which would otherwise repeat the relaunch.
            return String.Format(@"/url {0} /p {1} /e {2} /v {3} /yes /skipselfupdate", UpdaterUrl, ProgramName, EditionName, getVersion());
        }

        /// <summary>
        /// Stellt die Parameter in die Zwischenablage, ruft den gezielt gewählten Updater mit den gewünschten Parametern auf und schließt sich selbst.
        /// </summary>
        public void runSelfUpdate()
        {
            System.Windows.Clipboard.SetText(getParameters());
            // Starts the updater's own executable elevated with the self-update parameters. The
            // current instance then shuts down.
            JB.Modules.Update.UpdateHelper.ElevateProcess(Assembly.GetCallingAssembly().Location, null, getParameters());
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Veranlasst die Suche nach Updates. Nach abgeschlossener Suche wird das Ereignis UpdateCheckCompleted ausgelöst.
        /// </summary>
        public void checkForUpdate()
        {
            myUpdate.Check();
        }
    }
}
