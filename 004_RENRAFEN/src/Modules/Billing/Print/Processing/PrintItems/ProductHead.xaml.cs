/*
 * User control showing five column texts; each write-only property copies its string straight into
 * the Text of the matching XAML element.
 */
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaction logic for ProductHead.xaml
	/// </summary>
	public partial class ProductHead : UserControl {
		public ProductHead() {
			// Creates the named elements that every setter below writes to.
			this.InitializeComponent();
		}
		public string Column1 { set { this.TBColumn1.Text = value; } }
		public string Column2 { set { this.TBColumn2.Text = value; } }
		public string Column3 { set { this.TBColumn3.Text = value; } }
		public string Column4 { set { this.TBColumn4.Text = value; } }
		public string Column5 { set { this.TBColumn5.Text = value; } }
	} // Class
} // Namespace
