using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JB.GUI.WPF.Controls;

namespace RENRAFEN.TR4LControls
{
	/// <summary>
	/// Stellt eine Eingabe für eine Fließkommazahl mit max. 16 Nachkommastellen dar
	/// </summary>
	public partial class DoubleTextBox : UserControl
	{
		#region Variables

		public delegate void ValidValueChangeDelegate(object sender);

		/// <summary>
		/// Erlaubte Zeichen im Textfeld
		/// </summary>
		private readonly string AllowedChars = "+-,0123456789";

		private double aValue;
		private bool aResult;

		private bool isValid = true;

		/// <summary>
		/// Liegt der Wert im Bereich von min und max
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.isValid;
			}
			set
			{
				this.isValid = value;

				// The event fires on every edit that leaves a valid value, not only on a change
				// from invalid to valid.
				if (value == true)
				{
					this.BorderThickness = new Thickness(0);

					this.OnValidValueChanged();
				}
				else
				{
					// The red BorderBrush from the XAML only becomes visible through this
					// thickness.
					this.BorderThickness = new Thickness(1);
				}
			}
		}

		private double minValue = double.MinValue;
		private double maxValue = double.MaxValue;
		/// <summary>
		/// The default of 16 matches the upper bound enforced by DecimalPlaces.
		/// </summary>
		private short decimalPlaces = 16;
		#endregion

		#region Konstruktor
		/// <summary>
		/// Initialisiert die Komponente
		/// </summary>
		public DoubleTextBox()
		{
			this.InitializeComponent();
			this.TBDouble.TextChanged += this.TBDouble_TextChanged;
		}

		/// <summary>
		/// Wird als der Text im Textfeld geändert wird
		/// </summary>
		/// <param name="sender">SIGNLETON</param>
		/// <param name="e">SIGNLETON</param>
		private void TBDouble_TextChanged(object sender, TextChangedEventArgs e)
		{

            // Setting Text below would raise TextChanged again. Unhooking the handler keeps these
            // corrections from re-entering it.
            this.TBDouble.TextChanged -= this.TBDouble_TextChanged;

			int curPos = this.TBDouble.CaretIndex;

			// With zero decimal places every comma is removed, so "1,5" becomes "15".
			if (this.DecimalPlaces == 0)
			{
				this.TBDouble.Text = this.TBDouble.Text.Replace(",", string.Empty);
			}

			if (this.TBDouble.Text.Contains(',') && this.TBDouble.Text.Length >= this.TBDouble.Text.LastIndexOf(",") + 1 && this.TBDouble.Text.Substring(this.TBDouble.Text.LastIndexOf(",") + 1, this.TBDouble.Text.Length - (this.TBDouble.Text.LastIndexOf(",") + 1)).Length > this.DecimalPlaces)
			{
				// Digits after the last comma are cut to DecimalPlaces. With 2, "1,2345" becomes
				// "1,23".
				this.TBDouble.Text = this.TBDouble.Text.Substring(0, this.TBDouble.Text.LastIndexOf(",") + this.DecimalPlaces + 1);
			}

			string cpy = this.TBDouble.Text;

			// The loop runs over a copy because Text shrinks while characters are removed. Replace
			// drops every occurrence of a disallowed character at once.
			for (int i = 0; i < cpy.Length; i++)
			{
				char c = cpy[i];

				if (this.AllowedChars.Contains(c) == false)
				{
					this.TBDouble.Text = this.TBDouble.Text.Replace(c.ToString(), string.Empty);
				}
			}

			// The caret goes back to its index from before the corrections.
			this.TBDouble.CaretIndex = curPos;

			// The characters are filtered, but the order is not checked, so text such as "1-2"
			// still fails to parse and is marked invalid. Parsing uses the current culture's
			// separators.
			this.aResult = double.TryParse(this.TBDouble.Text, out this.aValue);
			this.IsValid = (this.aResult == true && this.aValue >= this.MinValue && this.aValue <= this.MaxValue);

            this.TBDouble.TextChanged += this.TBDouble_TextChanged;
		}
		#endregion

		#region Events

		#region ValidValueChanged
		public event ValidValueChangeDelegate ValidValueChanged;

		/// <summary>
		/// Löst das Event aus, als der Wert gültig geworden ist
		/// </summary>
		private void OnValidValueChanged()
		{
			if (this.ValidValueChanged != null)
			{
				this.ValidValueChanged(this);
			}
		}
		#endregion

		#endregion

		#region Properties
		/// <summary>
		/// Gibt den Wert im Textfeld als Fließkommazahl zurück, oder 0 wenn der Text ungültig ist
		/// </summary>
		public double Value
		{
			get
			{
				double temp = this.MinValue;
				double.TryParse(this.TBDouble.Text, out temp);

				return temp;
			}
			set
			{
				// The setter goes through TextChanged, so assigned values are filtered and
				// validated like typed input.
				this.TBDouble.Text = value.ToString();
			}
		}

		/// <summary>
		/// Gibt den Mindestwert an, der im Textfeld eingegeben werden darf
		/// </summary>
		public double MinValue
		{
			get
			{
				return this.minValue;
			}
			set
			{
				this.minValue = value;
			}
		}

		/// <summary>
		/// Gibt den Höchstwert an, der im Textfeld eingegeben werden darf
		/// </summary>
		public double MaxValue
		{
			get
			{
				return this.maxValue;
			}
			set
			{
				this.maxValue = value;
			}
		}

		/// <summary>
		/// Gibt die Anzahl an Dezimalstellen an mit denen gewertet werden darf
		/// Min: 0, Max: 16
		/// </summary>
		public short DecimalPlaces
		{
			get
			{
				return this.decimalPlaces;
			}
			set
			{
				// Values outside 0 to 16 are ignored silently and the previous setting stays.
				if (value < 0 || value > 16)
				{
					return;
				}

				this.decimalPlaces = value;
			}
		}
		#endregion
	}
}
