/*
 * Hosts a CreditPage for one bill. The constructor gives the bill ID to a new page and then
 * navigates the frame to that page.
 */
using System.Windows;
using System.Windows.Controls;
using RENRAFEN.Modules.AdditionContent.Pages;

namespace RENRAFEN.Modules.AdditionContent
{
	/// <summary>
	/// Interaction logic for CreditWindow.xaml
	/// </summary>
	public partial class CreditWindow : TR4LWindow
	{
		public CreditWindow(long _BillID)
		{
			InitializeComponent();

			CreditPage page = new CreditPage();
			page.BillID = _BillID;
			PageBrowser.Navigate(page);
		}

	}
}
