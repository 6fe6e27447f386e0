/*
 * Loads the bill number settings when the page is shown, binds them to the grid and writes them
 * back through the Save command. In the Loaded handler, Async.Run's first delegate constructs
 * BillNumberSettings and puts it in Result. Its second delegate stores that result and binds the
 * settings' DefaultView. Until that second delegate runs, the field is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for BillNumberSettingsPage.xaml
    /// </summary>
    public partial class BillNumberSettingsPage : Page
    {
        BillNumberSettings BillNumberSettings;

        void InitializingCompleted()
        {
            dGrid.DataContext = BillNumberSettings.DefaultView;
        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            BillNumberSettings.Save();
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check covers Save requests made before loading finishes; otherwise Save is
            // enabled only while the settings report unsaved changes.
            e.CanExecute = BillNumberSettings != null && BillNumberSettings.UnsavedChanges;
        }

        public BillNumberSettingsPage()
        {
            InitializeComponent();
            this.Loaded += ProductPackagePage_Loaded;
        }

        void ProductPackagePage_Loaded(object sender, RoutedEventArgs e)
        {
            JB.Threading.Async.Run(
            (ss, ee) =>
            {
                BillNumberSettings data = new BillNumberSettings();
                ee.Result = data;
            },
            (sss, eee) =>
            {
                // The field is only assigned here, so InitializingCompleted has to follow this
                // assignment; calling it earlier would dereference null.
                BillNumberSettings = (BillNumberSettings)eee.Result;
                InitializingCompleted();
            });

            // DocumentTypes data ...
            CBDocType.ItemsSource = new tbl_documetType(true).DefaultView;

            UserSecurity.SetUIAccess(this, new string[] { "AllowBillNumberManagement" });
        }
    }
}
