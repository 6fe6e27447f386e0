/*
 * Builds a settings window that loads a new settings page into its frame on construction and
 * closes when the Close command bound in XAML fires.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace RENRAFEN.Modules.Billing
{
    /// <summary>
    /// Interaction logic for BillingModuleSettings.xaml
    /// </summary>
    public partial class BillingModuleSettings : TR4LWindow
    {
        public BillingModuleSettings()
        {
            InitializeComponent();
            // frameMaster comes from InitializeComponent, so this navigation must follow that
            // call.
            frameMaster.Navigate(new Pages.SettingsPage());
        }

        private void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs for ApplicationCommands.Close bound in XAML.
        /// </summary>
        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
