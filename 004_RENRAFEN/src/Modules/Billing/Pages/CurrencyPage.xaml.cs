using System.Windows;
using System.Windows.Input;
using RENRAFEN.Modules.Billing.Internal;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for CurrencyPage.xaml
    /// </summary>
    public partial class CurrencyPage : Page
    {
        Currencys Currencys;

        void InitializingCompleted()
        {
            dGrid.EnableRowVirtualization = false;
            dGrid.DataContext = Currencys.DefaultView;
        }

        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Currencys.Save();
        }

        private void SaveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Anzahl der angekreuzten Währungen
            int checkedCurrencies = 0;

            // Counting reads the rendered cells, so before the grid is loaded or bound the count
            // stays 0 and Save is disabled.
            if (dGrid.IsLoaded && dGrid.ItemsSource != null)
            {
                // Für alle Zeilen...
                foreach (var item in dGrid.Items)
                {
                    // ...die Checkbx-Spalte ermitteln und prüfen, ob diese gechekt ist...
                    FrameworkElement fe = dGrid.Columns[2].GetCellContent(item);

                    // Rows whose cell is not generated yet yield no CheckBox and are not counted;
                    // row virtualization is off so every row gets its cells.
                    if (fe is CheckBox)
                    {
                        // Ist die Checkbox überhaupt gecheckt?
                        if (((CheckBox)fe).IsChecked.HasValue)
                        {
                            if (((CheckBox)fe).IsChecked.Value)
                            {
                                checkedCurrencies++;
                            }
                        }
                    }
                }
            }

            // Saving needs unsaved changes and exactly one checked currency, so zero or two
            // defaults cannot be stored.
            e.CanExecute = Currencys != null && Currencys.UnsavedChanges && checkedCurrencies == 1;
        }

        public CurrencyPage()
        {
            InitializeComponent();
            this.Loaded += ProductPackagePage_Loaded;
        }

        void ProductPackagePage_Loaded(object sender, RoutedEventArgs e)
        {
            JB.Threading.Async.Run(
            (ss, ee) =>
            {
                Currencys data = new Currencys(false);
                ee.Result = data;
            },
            (sss, eee) =>
            {
                Currencys = (Currencys)eee.Result;
                InitializingCompleted();
            });

            UserSecurity.SetUIAccess(this, new string[] { "AllowCurrencyManagement" });
        }
    }
}
