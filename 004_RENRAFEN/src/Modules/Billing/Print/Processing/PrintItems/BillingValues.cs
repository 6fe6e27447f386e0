/*
 * Setter-only properties copy a caption and a value string into two named text blocks of a billing
 * print line. They can also switch both blocks to bold weight or show an underline element.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaktionslogik für BillingValue.xaml
	/// </summary>
	public partial class BillingValue : UserControl {
		public BillingValue() {
			InitializeComponent();
		}

		public string Text {
			set {
				this.TBText.Text = value;
			}
		}
		public string Value {
			set {
				this.TBValue.Text = value;
			}
		}

		public bool Bold {
			set {
				this.TBText.FontWeight = FontWeights.Bold;
				this.TBValue.FontWeight = FontWeights.Bold;
			}
		}
		public bool UnderLine {
			set {
				this.Underline.Visibility = Visibility.Visible;
			}
		}
	}
}
