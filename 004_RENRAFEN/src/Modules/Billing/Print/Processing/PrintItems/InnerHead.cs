/*
 * Setter-only properties write the Bearbeiter, Minuten, Stundensatz, USt and Betrag strings into
 * named text blocks of a header row. Nothing is formatted or read back here, so callers pass
 * finished text.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaktionslogik für InnerHead.xaml
	/// </summary>
	public partial class InnerHead : UserControl {
		public InnerHead() {
			InitializeComponent();
		}

		public string Bearbeiter {
			set {
				this.TBBearbeiter.Text = value;
			}
		}
		public string Minuten {
			set {
				this.TBMinuten.Text = value;
			}
		}
		public string Stundensatz {
			set {
				this.TBStundensatz.Text = value;
			}
		}
		public string USt {
			set {
				this.TBUSt.Text = value;
			}
		}
		public string Betrag {
			set {
				this.TBBetrag.Text = value;
			}
		}
		/// <summary>
		/// True draws a one-unit line on the top edge only, and false sets every side to zero.
		/// </summary>
		public bool HasTopBorder {
			set {
				if(value)
					this.TopBorder.BorderThickness = new Thickness(0, 1, 0, 0);
				else
					this.TopBorder.BorderThickness = new Thickness(0, 0, 0, 0);
			}
		}
	}
}
