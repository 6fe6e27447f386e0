using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaction logic for ProjectFeet.xaml
	/// </summary>
	public partial class ProjectFeet : UserControl {
		public ProjectFeet() {
			this.InitializeComponent();
		}
		/// <summary>
		/// Write-only. The caption takes the spare width and the amount only as much as its text.
		/// </summary>
		public string Caption { set { this.TBCaption.Text = value; } }
		public string Betrag { set { this.TBBetrag.Text = value; } }
	} // Class
} // Namespace
