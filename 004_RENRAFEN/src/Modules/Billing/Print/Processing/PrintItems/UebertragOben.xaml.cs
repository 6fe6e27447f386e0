using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaction logic for UebertragOben.xaml
	/// </summary>
	public partial class UebertragOben : UserControl {
		public UebertragOben() {
			this.InitializeComponent();
		}

		/// <summary>
		/// Writes into the field named TBBetrag. The caption fills the width left beside it.
		/// </summary>
		public string Value { set { this.TBBetrag.Text = value; } }
		public string Caption { set { this.TBCaption.Text = value; } }
	}  // Class
} // Namespace
