/*
 * User control with a caption and an amount text; Value writes to TBBetrag and Caption to
 * TBCaption, and neither value is kept for reading back.
 */
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaction logic for UebertragUnten.xaml
	/// </summary>
	public partial class UebertragUnten : UserControl {
		public UebertragUnten() {
			this.InitializeComponent();
		}

		public string Value { set { this.TBBetrag.Text = value; } }
		public string Caption { set { this.TBCaption.Text = value; } }
	}  // Class
} // Namespace
