/*
 * User control with a caption and a description; both write-only properties pass their string
 * directly to the Text of a named XAML element.
 */
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaction logic for ProjectHead.xaml
	/// </summary>
	public partial class ProjectHead : UserControl {
		public ProjectHead() {
			this.InitializeComponent();
		}
		public string Caption { set { this.TBCaption.Text = value; } }
		public string Description { set { this.TBDescription.Text = value; } }
	} // Class
} // Namespace
