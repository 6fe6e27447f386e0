/*
 * A printed product line fills name, quantity, price, USt, amount and description text blocks. It
 * also carries upper and lower subtotal rows, each with its own caption and value. Unlike Item,
 * each subtotal has separate text and visibility, and toggling either visibility re-measures the
 * control so its desired size stays current.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Print.Processing.PrintItems {
	/// <summary>
	/// Interaktionslogik für Product.xaml
	/// </summary>
	public partial class Product : UserControl {
		public Product() {
			InitializeComponent();
		}

		public string Produktname {
			set {
				this.TBName.Text = value;
			}
		}
		public string Menge {
			set {
				this.TBMenge.Text = value;
			}
		}
		public string Preis {
			set {
				this.TBPreis.Text = value;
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
		public string Beschreibung {
			set {
				this.TBBeschreibung.Text = value;
			}
		}
		/// <summary>
		/// Collapsed removes the row from layout, so a hidden subtotal adds no height to the
		/// measured size.
		/// </summary>
		public bool ZwischensummeOben {
			set {
				if(value)
					this.oben.Visibility = Visibility.Visible;
				else
					this.oben.Visibility = Visibility.Collapsed;

				Render(this, double.PositiveInfinity);
			}
		}
		public bool ZwischensummeUnten {
			set {
				if(value)
					this.unten.Visibility = Visibility.Visible;
				else
					this.unten.Visibility = Visibility.Collapsed;

				Render(this, double.PositiveInfinity);
			}
		}

		public string ZwischensummeObenText {
			set {
				this.TBobenCaption.Text = value;
			}
		}
		public string ZwischensummeUntenText {
			set {
				this.TBuntenCaption.Text = value;
			}
		}
		public string ZwischensummeUntenValue {
			set {
				this.TBuntenValue.Text = value;
			}
		}
		public string ZwischensummeObenValue {
			set {
				this.TBobenValue.Text = value;
			}
		}

		/// <summary>
		/// Measure with unbounded height recomputes DesiredSize without arranging the control.
		/// </summary>
		private static void Render(UIElement _Element, double _Breite) {
			_Element.Measure(new Size(_Breite, double.PositiveInfinity));
		}
	}
}
