/*
 * Hosts a target page in its inner frame and offers a back button. The target is loaded when this
 * page loads. Back navigates the hosting service to the stored back target, or to a new
 * SettingsPage when none was given.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for GoBackPage.xaml
    /// </summary>
    public partial class GoBackPage : Page
    {
        #region Members
        private object target;
        private object backTarget;
        #endregion

        #region Initialization  
        public GoBackPage(object Target, object _BackTarget = null)
		{
            this.target = Target;
            this.backTarget = _BackTarget;
            this.Loaded += new RoutedEventHandler(BackToSettingsPage_Loaded);
            this.InitializeComponent();
        }

        void BackToSettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            frame.Navigate(target);
        }

        /// <summary>
        /// No target is set and no Loaded handler is attached, so the inner frame stays empty.
        /// </summary>
        public GoBackPage()
        {
            this.InitializeComponent();
        }
        #endregion

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(this.backTarget == null ? new Pages.SettingsPage() : this.backTarget); 
        }
    }
}
