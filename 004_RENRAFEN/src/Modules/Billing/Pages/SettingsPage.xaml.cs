/*
 * Menu page of the billing settings. Each button click navigates this page's NavigationService to
 * a GoBackPage wrapping a newly created target page: contracts, products, product packages, VAT,
 * bill numbers, sentences, tags or currencies.
 */
using System.Windows.Controls;
using System.Windows;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        private void btnContracts_Click(object sender, RoutedEventArgs e)
        {
            // A new page instance is created on every click, so no state such as loaded tables or
            // a highlighted button carries over from an earlier visit.
            NavigationService.Navigate(new GoBackPage(new ContractsOverview()));
        }

        private void btnProducts_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new GoBackPage(new ProductsPage()));
        }
        private void btnProductPackages_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new GoBackPage(new ProductPackagePage()));
        }
        private void btnVATs_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new GoBackPage(new VATPage()));
        }
        private void btnBillNumberSettings_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new GoBackPage(new BillNumberSettingsPage()));
        }
        private void btnSentences_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new GoBackPage(new SentencesPage()));
        }
        private void btnTags_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new GoBackPage(new TagPage()));
        }
        private void btnCurrency_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new GoBackPage(new CurrencyPage()));
        }
    }
}
