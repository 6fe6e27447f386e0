/*
 * Setter-only properties fill the caption and amount text blocks of a closing line under printed
 * items, and callers pass preformatted strings.
 */
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaktionslogik für ItemFeet.xaml
	/// </summary>
	public partial class ItemFeet : UserControl {
		public ItemFeet() {
			InitializeComponent();
		}

		public string Caption {
			set {
				this.TBCaption.Text = value;
			}
		}
		public string Betrag {
			set {
				this.TBBetrag.Text = value;
			}
		}
	}
}
