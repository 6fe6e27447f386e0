/*
 * A master-data window whose buttons open editing pages inside an embedded frame. The constructor
 * disables each button according to the permission names passed to UserSecurity.SetUIAccess, and
 * one button is always disabled. Clicking a button navigates the frame to a page whose path is
 * held in that button's Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Xsl;

namespace RENRAFEN
{
    /// <summary>
    /// Interaction Logic for MasterData.xaml
    /// </summary>
    public partial class MasterData : TR4LWindow
    {
        public MasterData()
        {
            InitializeComponent();

            // Each call ties a button to one or more permission names with Disabled as the access
            // mode.
            UserSecurity.SetUIAccess(btnComments, UserSecurity.UIAccessMode.Disabled, "AllowEditCommentTemplates");
            UserSecurity.SetUIAccess(btnFactura, UserSecurity.UIAccessMode.Disabled, "AllowBillNumberManagement", "AllowContractCreateModify", "AllowContractView", "AllowCurrencyManagement", "AllowProductManagement", "AllowProductPackageManagement", "AllowSentenceManagement", "AllowVATManagement");
            UserSecurity.SetUIAccess(btnLayouts, UserSecurity.UIAccessMode.Disabled, "AllowBillLayoutManagement");
            UserSecurity.SetUIAccess(btnResorts, UserSecurity.UIAccessMode.Disabled, "AllowCategoryManagement");
            UserSecurity.SetUIAccess(btnSecurity, UserSecurity.UIAccessMode.Disabled, "AllowChangeSecurity");
            UserSecurity.SetUIAccess(btnStati, UserSecurity.UIAccessMode.Disabled, "AllowStatusManagement");
            UserSecurity.SetUIAccess(btnUsers, UserSecurity.UIAccessMode.Disabled, "AllowUserManagement");
            UserSecurity.SetUIAccess(btnTimeStati, UserSecurity.UIAccessMode.Disabled, "AllowStatusManagement");
            
            // Disabled unconditionally, independent of any permission.
            btnTimeWeb.IsEnabled = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
                return;

            Button btn = (Button)sender;

            // Buttons whose Tag is missing, not a string or blank are ignored, so only tagged
            // buttons navigate.
            if (!(btn.Tag is string) || string.IsNullOrWhiteSpace((string)btn.Tag))
                return;

            // The Tag is appended directly after "component", so it must start with "/", e.g.
            // "/Views/Users.xaml" gives a relative component URI ending in
            // ";component/Views/Users.xaml".
            frame.NavigationService.Navigate(new Uri("/TelriNo_Business;component" + (string)btn.Tag, UriKind.Relative));
        }

        private void btnUsers_Click(object sender, RoutedEventArgs e)
        {
            RENRAFEN.Modules.UserManagement.Helpers.ShowAccessManagementWindow();
        }
    }
}
