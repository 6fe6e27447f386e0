/*
 * Shows the product table in a data grid, filters it by caption, and adds or edits product rows
 * through a non-modal ProductProperties dialog; Save writes pending changes. The constructor
 * rebuilds the static product package and VAT tables. The Loaded handler then fills the Products
 * table on a background worker and, on completion, binds the grid and applies the current filter.
 * Until then Products is null, so the filter, save and add handlers check for it or for a bound
 * grid first.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JB;
using JB.Collections;
using JB.Threading;
using RENRAFEN.Modules.Billing.Internal;
using RENRAFEN.Modules.Billing.Dialogs;
using System.ComponentModel;

namespace RENRAFEN.Modules.Billing.Pages
{
	/// <summary>
	/// Interaktionslogik für ProductsPage.xaml
	/// </summary>
	public partial class ProductsPage :Page
	{
		Products Products;
		static ProductPackages productpackages;
		static VATs vats;
		/// <summary>
		/// Replaces both shared tables with fresh instances; the constructor calls it, so every new
		/// page gets newly loaded package and VAT data.
		/// </summary>
		public static void RefreshStaticTables()
		{
			productpackages = new ProductPackages(false);
			vats = new VATs(false);
		}
		public static RoutedCommand AddItemCommand = new RoutedCommand();

		/// <summary>
		/// Creates the table on first use if RefreshStaticTables has not run yet.
		/// </summary>
		public static DataView ProductPackages {
			get {
				if (productpackages == null)
					productpackages = new ProductPackages(false);
				return productpackages.DefaultView;
			}
		}
		public static DataView VATs {
			get {
				if (vats == null)
					vats = new VATs(false);
				return vats.DefaultView;
			}
		}
		private void Initialized()
		{
			dGrid.DataContext=Products.DefaultView;
			ApplyFilter();
		}
		
		private void SaveCommand_Executed (object sender, ExecutedRoutedEventArgs e)
		{
			Products.Save();
		}
		private void SaveCommand_CanExecute (object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute=Products != null && Products.UnsavedChanges;
		}
		
		public ProductsPage ()
		{
			RefreshStaticTables();
			InitializeComponent();
			Loaded += new RoutedEventHandler(ProductPackagePage_Loaded);
		}

		void ProductPackagePage_Loaded(object sender, RoutedEventArgs e)
		{
			
			// Builds the table in the work delegate and only stores and binds it in the completion
			// delegate.
			Async.Run(delegate(object ss,DoWorkEventArgs ee){ee.Result=new Products(false,false);}
			,delegate(object sss,RunWorkerCompletedEventArgs eee){
				Products=(Products)eee.Result;
				Initialized();
			});
			UserSecurity.SetUIAccess(this,UserSecurity.UIAccessMode.Disabled,"AllowProductManagement");
		}

		private void TbFilter_TextChanged (object sender, TextChangedEventArgs e)
		{
			if (Products == null)
				return;
			ApplyFilter();
		}
		/// <summary>
		/// Requires Products to be loaded. Empty text clears the filter; otherwise the text becomes
		/// a substring match on Caption, e.g. abc yields Caption LIKE '%abc%'.
		/// </summary>
		public void ApplyFilter()
		{
			Products.DefaultView.RowFilter = (tbFilter.Text.Length == 0) ? string.Empty : "Caption LIKE '%" + EscapeLikeValue(tbFilter.Text) + "%'";
		}
		/// <summary>
		/// Escapes text for a DataView LIKE pattern: brackets and wildcards are wrapped in brackets
		/// and single quotes are doubled, so 50% becomes 50[%] and it's becomes it''s.
		/// </summary>
		static string EscapeLikeValue(string value)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in value)
			{
				if (c == '[' || c == ']' || c == '*' || c == '%')
					sb.Append('[').Append(c).Append(']');
				else if (c == '\'')
					sb.Append("''");
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		public void ShowProductDialog()
		{
			Window dlg=new ProductProperties();
			dlg.Closed+=new EventHandler(AddNewProduct);
			dlg.Show();
		}
		/// <summary>
		/// Runs when the add dialog closes: it detaches itself, ignores any result but true, and
		/// appends a new row that stays unsaved until Save.
		/// </summary>
		void AddNewProduct(object sender,EventArgs e)
		{
			if (!(sender is ProductProperties)) return;
			ProductProperties dlg=sender as ProductProperties;
			dlg.Closed-=new EventHandler(AddNewProduct);
			if (dlg.Result != true) return;
			DataRow NewProductP=Products.NewRow();
			NewProductP["Caption"] = dlg.ProductName;
			NewProductP["Description"] = dlg.ProductDescription;
			NewProductP["ProductPackage_ID"] = dlg.ProductPackageID;
			NewProductP["VAT_ID"] = dlg.VATID;
			Products.Rows.Add(NewProductP);
		}
		/// <summary>
		/// The dialog fields are filled after Show, and the edited row is carried in Tag so
		/// EditProduct can write back to it.
		/// </summary>
		public void ShowProductDialog(DataRow EditMe)
		{
			ProductProperties dlg = new ProductProperties();
			dlg.Closed += new EventHandler(EditProduct);
			dlg.Show();
			dlg.ProductName = EditMe.Field<string>("Caption");
			dlg.ProductDescription = EditMe.Field<string>("Description");
			dlg.ProductPackageID= EditMe.Field<long>("ProductPackage_ID");
			dlg.VATID=EditMe.Field<long>("VAT_ID");
			dlg.Tag = EditMe;
		}
		void EditProduct(object sender, EventArgs e)
		{
			if (!(sender is ProductProperties)) return;
			ProductProperties dlg = sender as ProductProperties;
			dlg.Closed -= new EventHandler(EditProduct);
			if (dlg.Result != true) return;
			DataRow DataToEdit = dlg.Tag as DataRow;
			DataToEdit["Caption"] = dlg.ProductName;
			DataToEdit["Description"] = dlg.ProductDescription;
			DataToEdit["ProductPackage_ID"] = dlg.ProductPackageID;
			DataToEdit["VAT_ID"] = dlg.VATID;
		}

		private void AddCommmand_Executed (object sender, ExecutedRoutedEventArgs e)
		{
			ShowProductDialog();
		}
		private void AddCommmand_CanExecute (object sender, CanExecuteRoutedEventArgs e)
		{
			// Adding is allowed only once the loaded view is bound to the grid.
			e.CanExecute=dGrid!=null && dGrid.DataContext != null;
		}

		private void DataGridRow_MouseDoubleClick (object sender, MouseButtonEventArgs e)
		{
			DataRow ProductRow = ((sender as DataGridRow).DataContext as DataRowView).Row;
			ShowProductDialog(ProductRow);
		}
	}
}
