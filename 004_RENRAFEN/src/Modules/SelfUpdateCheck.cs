/*
 * Wraps an update component: when a check finds an update, it stops further scheduled checks and
 * passes the result to the caller's callback. InstallUpdate starts the external updater and shuts
 * the application down. Scheduled checks are off when the "noupdatecheck" argument is set.
 */
using System;

namespace RENRAFEN.Modules
{
    public class SelfUpdateCheck
    {
        private JB.Modules.Update.Update UpdateInstance;

        public delegate void UpdateCheckedCallback(object sender, JB.Modules.Update.Update.UpdateCheckCompletedEventArgs updateInfo);
        private UpdateCheckedCallback updateCheckedCallback;

        public SelfUpdateCheck(UpdateCheckedCallback CallBack)
        {
            updateCheckedCallback = CallBack;
            // GetCallingAssembly returns the assembly whose code called this constructor, so that
            // assembly's version is what gets compared.
            UpdateInstance = new JB.Modules.Update.Update("telriNo", "Client",
                new Uri("https://updates.example/timeweb/updates/client/xml.php"),
                 System.Reflection.Assembly.GetCallingAssembly().GetName().Version,
                 60);
            UpdateInstance.UpdateCheckCompleted += new JB.Modules.Update.Update.UpdateCheckCompletedHandler(UpdateInstance_UpdateCheckCompleted);
            UpdateInstance.IsScheduleEnabled = !App.Arguments.IsSet("noupdatecheck");
        }

        void UpdateInstance_UpdateCheckCompleted(object sender, JB.Modules.Update.Update.UpdateCheckCompletedEventArgs e)
        {
            if (!e.IsUpdateAvailable)
                return;

            // Checks that find no update are ignored. Once an update is reported, scheduled checks
            // stop, so the callback fires only once from the schedule.
            UpdateInstance.IsScheduleEnabled = false;
            if (updateCheckedCallback != null)
                updateCheckedCallback(UpdateInstance, e);
        }

        public void CheckNow()
        {
            this.UpdateInstance.Check();
        }

        public void InstallUpdate()
        {
            this.UpdateInstance.LaunchUpdater("/yes /skipselfupdate");
            // The application shuts down right after starting the updater.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
