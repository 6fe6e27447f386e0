/*
 * A print row with the header row's five text fields plus an upper and a lower subtotal element.
 * Both subtotals share one value and caption but are shown or collapsed separately.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaktionslogik für Item.xaml
	/// </summary>
	public partial class Item : UserControl {
		public Item() {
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
		/// Both elements receive the same value, and their visibility decides which one actually
		/// appears.
		/// </summary>
		public string Zwischensumme {
			set {
				this.oben.Value = value;
				this.unten.Value = value;
			}
		}
		public bool ZwischensummeOben {
			set {
				if(value)
					this.oben.Visibility = Visibility.Visible;
				else
					this.oben.Visibility = Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Collapsed takes no layout space. Only this setter re-measures, so set ZwischensummeOben
		/// first for the measured size to include both.
		/// </summary>
		public bool ZwischensummeUnten {
			set {
				if(value)
					this.unten.Visibility = Visibility.Visible;
				else
					this.unten.Visibility = Visibility.Collapsed;

				Render(this, double.PositiveInfinity);
			}
		}

		public string ZwischensummeText {
			set {
				this.oben.Caption = value;
				this.unten.Caption = value;
			}
		}

		/// <summary>
		/// Measure with unbounded height updates DesiredSize without arranging the control, and
		/// _Breite only caps the width.
		/// </summary>
		private static void Render(UIElement _Element, double _Breite) {
			_Element.Measure(new Size(_Breite, double.PositiveInfinity));
		}
	}
}
