/*
 * Loads the product packages when the page is shown, binds their DefaultView to the grid and
 * writes them back through the Save command. Async.Run's first delegate constructs
 * ProductPackages(false) into Result. The second assigns the field and binds it, so the field is
 * null until then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENRAFEN.Modules.Billing.Internal;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for ProductPackagePage.xaml
    /// </summary>
    public partial class ProductPackagePage : Page
    {
        ProductPackages ProductPackages;

        void InitializingCompleted()
        {
            dGrid.DataContext = ProductPackages.DefaultView;
        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ProductPackages.Save();
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check covers Save requests made before loading finishes; Save is enabled
            // only while there are unsaved changes.
            e.CanExecute = ProductPackages != null && ProductPackages.UnsavedChanges;
        }

        public ProductPackagePage()
        {
            InitializeComponent();
            this.Loaded += ProductPackagePage_Loaded;
        }

        void ProductPackagePage_Loaded(object sender, RoutedEventArgs e)
        {
            JB.Threading.Async.Run(
            (ss, ee) =>
            {
                ProductPackages data = new ProductPackages(false);
                ee.Result = data;
            },
            (sss, eee) =>
            {
                ProductPackages = (ProductPackages)eee.Result;
                InitializingCompleted();
            });

            UserSecurity.SetUIAccess(this, new string[] { "AllowProductPackageManagement" });
        }
    }
}
