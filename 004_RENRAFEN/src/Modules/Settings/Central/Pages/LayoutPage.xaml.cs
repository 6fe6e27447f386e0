/*
 * Print layout settings page whose save button asks PLC to save its layouts.
 */
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Dialogs;
using RENRAFEN.IO;

namespace RENRAFEN.Modules.Settings.Central.Pages
{
    public partial class LayoutPage : Page
    {
        public LayoutPage()
        {
            this.InitializeComponent();
        }

        private void savePrintLayout_Click(object sender, RoutedEventArgs e)
        {
            // A disabled PLC is taken to mean loading is still in progress, so saving is refused
            // with an information box.
            if (!PLC.IsEnabled)
            {
                MessageBox.Show("Während des Ladevorgangs kann nicht gespeichert werden.", "Hinweis", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            PLC.SaveLayouts();
        }

    }
}
