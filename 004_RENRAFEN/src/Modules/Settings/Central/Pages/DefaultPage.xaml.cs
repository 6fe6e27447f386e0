/*
 * Page with no code beyond loading the components defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Settings.Central.Pages
{
    public partial class DefaultPage : Page
    {
        public DefaultPage()
        {
            this.InitializeComponent();
        }
    }
}
