/*
 * A page that shows whether web sync is set up and lets the user sign up, synchronize, or view and
 * reset the stored credentials. Settings load on a background worker through
 * JB.Threading.Async.RunAsyncWait, and the completion callback switches between the set-up and
 * not-set-up grids. Sync results are written to the two log lists. Whenever the settings may have
 * changed, the page navigates to a new instance of itself so that the load runs again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JB.GUI.WPF.Controls;
using RALDAVEL.Library.Modules.Web;

namespace RENRAFEN.Modules.Web
{
    public partial class WebServicePage : Page
    {
        /// <summary>
        /// Set by the load callback and null until that callback has run.
        /// </summary>
        private WebSettings settings;

        public WebServicePage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(WebServicePage_Loaded);
        }

        void WebServicePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps the load from running again if the page is loaded a second time.
            Loaded -= WebServicePage_Loaded;

            JB.Threading.Async.RunAsyncWait((ss, ee)=>{
                ee.Result = WebController.LoadSettings();
            }, (sss, eee) => {
                if (eee.Cancelled)
                    return;

                settings = eee.Result as WebSettings;
                // Sync counts as set up only when both Base and FirstUser are non-blank, and both
                // grids and both buttons follow from this single test.
                GridServiceNo.Visibility = (string.IsNullOrWhiteSpace(settings.Base) || string.IsNullOrWhiteSpace(settings.FirstUser)) ? Visibility.Visible : Visibility.Collapsed;
                GridServiceYes.Visibility = GridServiceNo.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                btnSetupUsers.IsEnabled = GridServiceYes.Visibility == Visibility.Visible;
                btnSyncNow.IsEnabled = GridServiceYes.Visibility == Visibility.Visible;
            }, null, null, null, backgroundControl, false);
        }

        private void btnSignup_Click(object sender, RoutedEventArgs e)
        {
            Signup.SignupWizard w = new Signup.SignupWizard();
            w.Closed += new EventHandler(w_Closed);
            w.Show();
        }

        /// <summary>
        /// Navigates to a new page whatever the wizard did, so the settings are read again.
        /// </summary>
        void w_Closed(object sender, EventArgs e)
        {
            NavigationService.Navigate(new WebServicePage());
            NavigationService.RemoveBackEntry();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new WebServicePage());
            NavigationService.RemoveBackEntry();
        }

        private void btnSyncNow_Click(object sender, RoutedEventArgs e)
        {
            JB.Threading.Async.RunAsyncWait((ss, ee) =>
            {
                ee.Result = WebController.Synchronize();
            }, (sss, eee) =>
            {
                // Anything other than a WebResultArgs, including null, leaves both logs untouched.
                if (!(eee.Result is WebResultArgs) || eee.Result == null)
                    return;

                WebResultArgs args = eee.Result as WebResultArgs;

                foreach (string s in args.Warnings)
                    lbLogWarnings.Items.Add(s);

                foreach (string s in args.Errors)
                    lbLogErrors.Items.Add(s);

                // True and null both log the no-errors note. Null also adds a warnings note, and
                // false adds an errors note to the warnings list.
                if ((args.Result.HasValue && args.Result.Value) || (!args.Result.HasValue))
                    lbLogErrors.Items.Add("Es sind keine Fehler aufgetreten.");

                if (!args.Result.HasValue)
                    lbLogWarnings.Items.Add("Es sind Warnungen aufgetreten.");

                if (args.Result.HasValue)
                    if (!args.Result.Value)
                        lbLogWarnings.Items.Add("Es sind Fehler aufgetreten");
            }, null, null, null, backgroundControl, false);
        }

        private void btnShowSettings_Click(object sender, RoutedEventArgs e)
        {
            // Only users with god mode enabled may see the credentials, which are then listed in
            // plain text, password included.
            if (!UserSecurity.Users.AuthenticatedUser.IsGodModeEnabled)
            {
                MessageBox.Show("Sie müssen Administrator sein, um timeWeb-Zugangsdaten anzusehen.");
                return;
            }

            WebSettings settings = WebController.LoadSettings();
            
            lbLogWarnings.Items.Add(string.Format("ServiceUrl: {0}", settings.ServiceUrl));
            lbLogWarnings.Items.Add(string.Format("Base: {0}", settings.Base));
            lbLogWarnings.Items.Add(string.Format("FirstUser: {0}", settings.FirstUser));
            lbLogWarnings.Items.Add(string.Format("Password: {0}", settings.Password));

            if (MessageBox.Show("Wenn Sie Loginprobleme haben, können Sie diesen Zugang aus den Einstellungen entfernen. Hinweis: ggf. gespeicherte Daten verbleiben auf dem timeWeb-Service!\r\nMöchten Sie den Zugang zurücksetzen?", "Verbindungsprobleme", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Reset clears the stored entry at once, so the new page finds no Base or
                // FirstUser and shows the signup state.
                settings.Reset();
                NavigationService.Navigate(new WebServicePage());
            }
            
        }
    }
}
