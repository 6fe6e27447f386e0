/*
 * Shows a window where the user picks a voucher kind from a combo box, and loads the matching page
 * into a frame. The client and project rows are taken from the main window's selection lists at
 * construction, unless they were already set. The Pages table links each caption to a page name,
 * and the selection handler turns that name into a relative XAML address.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.AdditionContent
{
	/// <summary>
	/// Interaction logic for AdditionContentWindow.xaml
	/// </summary>
	public partial class AdditionContentWindow : TR4LWindow
	{
		public DataRow ClientRow = null;
		public DataRow ProjectRow = null;

		private void initRows()
		{
			if (ClientRow == null && App.MainWindowInstance.lbChooseClient.SelectedItem != null)
				ClientRow = (App.MainWindowInstance.lbChooseClient.SelectedItem as DataRowView).Row;
			if (ProjectRow == null && App.MainWindowInstance.lbChooseProject.SelectedItem != null)
				ProjectRow = (App.MainWindowInstance.lbChooseProject.SelectedItem as DataRowView).Row;
		}

		/// <summary>
		/// Each row pairs the caption shown in CBVoucherType with a page name. Selecting the second
		/// caption, for example, loads Pages/CreditPage.xaml.
		/// </summary>
		private string[,] Pages = new string[,]{
			{"Rechnung entwerfen", "BillPage"},
			{"Gutschrift erstellen", "CreditPage"},
			{"Angebot erstellen", "OfferPage"}
		};

		public AdditionContentWindow()
			: base()
		{
			InitializeComponent();
			initRows();
			Loaded += AdditionContentWindow_Loaded;
		}

		private void AdditionContentWindow_Loaded(object sender, RoutedEventArgs e)
		{
			for (int i = 0; i < Pages.GetLength(0); i++)
			{
				CBVoucherType.Items.Add(Pages[i, 0]);
			}
			CBVoucherType.SelectedIndex = 0;
			// The handler detaches itself so that the combo box is filled only once.
			Loaded -= AdditionContentWindow_Loaded;
		}

		private void BelegTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (CBVoucherType.SelectedItem == null)
				return;

			for (int i = 0; i < Pages.GetLength(0); i++)
			{
				if (Pages[i, 0] == (string)CBVoucherType.SelectedItem)
				{
					PageBrowser.Source = new Uri("Pages/" + Pages[i, 1] + ".xaml", UriKind.Relative);
					return;
				}
			}

		}
	}
}
