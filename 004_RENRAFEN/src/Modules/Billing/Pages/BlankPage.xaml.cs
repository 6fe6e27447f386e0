/*
 * Empty placeholder page; the contract pages send their detail frame here after a deletion to
 * clear it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Pages
{
    /// <summary>
    /// Interaction logic for BlankPage.xaml
    /// </summary>
    public partial class BlankPage : Page
    {
        #region Initialization
        public BlankPage()
		{
            this.InitializeComponent();
        }
        #endregion
    }
}
