/*
 * A WPF row control for one product line whose text properties read and write its text blocks
 * directly, while Menge, USt and VAT_ID are kept as plain fields beside them.
 */
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing
{
	public partial class ProductKumItem : UserControl
	{
		public long Menge;
		public UStItem USt = new UStItem();
		public long VAT_ID = -1;

		public ProductKumItem() { this.InitializeComponent(); }
		
		public string Caption { get { return this.TBCaption.Text; } set { TBCaption.Text = value; } }
		public string Preis { get { return this.TBPreis.Text; } set { TBPreis.Text = value; } }
		public string StringUSt { get { return this.TBUSt.Text; } set { TBUSt.Text = value; } }
		public string Summe { get { return this.TBSumme.Text; } set { TBSumme.Text = value; } }
		public string StringMenge { get { return this.TBMenge.Text; } set { TBMenge.Text = value; } }


		/// <summary>
		/// Write-only: true sets the first grid column to 40 units, false to 60.
		/// </summary>
		public bool PaintLayout { set { x1.Width = new System.Windows.GridLength(value ? 40 : 60); } }
	}
}
