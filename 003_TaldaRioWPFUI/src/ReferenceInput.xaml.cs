/*
 * Edits a reference written as "number/year" in one Text property through two child inputs,
 * ReferenceNumber and ReferenceYear. TextChanged splits Text with the two Extract methods and
 * pushes each part into its child. Each child's handler rebuilds Text from its own value and the
 * other part of Text. Every write happens only when the value differs, which keeps the two
 * directions from re-triggering each other without end.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TaldaRio.WPF.UI
{
	/// <summary>
	/// Interaction logic for ReferenceInput.xaml
	/// </summary>
	public partial class ReferenceInput : UserControl
	{
		/// <summary>
		/// Text defaults to an empty string and binds two-way; a value that ValidateTextCallback
		/// rejects is refused by the property system with an exception instead of being stored.
		/// </summary>
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string),
			typeof(ReferenceInput), new FrameworkPropertyMetadata(""
				, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
				, ValidateTextCallback);

		public string Text
		{
			get
			{
				return (string)GetValue(TextProperty);
			}
			set
			{
				SetValue(TextProperty, value);
			}
		}

		/// <summary>
		/// Per-instance descriptor used to listen for Text changes, because the registration has no
		/// change callback.
		/// </summary>
		DependencyPropertyDescriptor textPropertyDescriptor =
			DependencyPropertyDescriptor.FromProperty(TextProperty, typeof(ReferenceInput));

		public ReferenceInput()
		{
			InitializeComponent();
			textPropertyDescriptor.AddValueChanged(this, new EventHandler(TextChanged));
			// Removing before adding leaves exactly one subscription after each load, because a
			// new delegate for the same method and target matches the old one. The direct call
			// then syncs the children with the current Text.
			Loaded += (s, e) => { textPropertyDescriptor.RemoveValueChanged(this, new EventHandler(TextChanged)); textPropertyDescriptor.AddValueChanged(this, new EventHandler(TextChanged)); TextChanged(this, EventArgs.Empty); };
			Unloaded += (s, e) => textPropertyDescriptor.RemoveValueChanged(this, new EventHandler(TextChanged));
		}

		private void TextChanged(object sender, EventArgs e)
		{
			Int64 ReferenceNumberINT = ExtractReferenceNumber(this.Text);
			Int64 ReferenceYearINT = ExtractReferenceYear(this.Text);

			if (ReferenceNumberINT.ToString() != this.ReferenceNumber.Text)
				this.ReferenceNumber.Text = ReferenceNumberINT.ToString();

			if ((ReferenceYearINT == -1 ? "" : ReferenceYearINT.ToString()) != this.ReferenceYear.Text)
				this.ReferenceYear.Text = (ReferenceYearINT == -1 ? "" : ReferenceYearINT.ToString());
		}

		private void ReferenceNumber_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!ReferenceNumber.IsValid) return;

			Int64 ReferenceNumberINT = ExtractReferenceNumber(this.Text);
			Int64 ReferenceYearINT = ExtractReferenceYear(this.Text);

			// Rebuilds Text from the child number and the current year; e.g. Text "12/2020" with
			// child "15" becomes "15/2020", and "007" becomes "7", which TextChanged then writes
			// back into the child.
			if (ReferenceNumberINT.ToString() != this.ReferenceNumber.Text)
				this.Text = Int64.Parse(ReferenceNumber.Text).ToString()
					+ (ReferenceYearINT == -1 ? "" : "/" + ReferenceYearINT.ToString());
		}

		private void ReferenceYear_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (!ReferenceYear.IsValid) return;

			Int64 ReferenceNumberINT = ExtractReferenceNumber(this.Text);
			Int64 ReferenceYearINT = ExtractReferenceYear(this.Text);

			// With no year, the comparison is against "-1", so an empty child also lands here;
			// TryParse then yields -1 and only the number is kept, e.g. "12/2020" with the year
			// cleared becomes "12".
			if (ReferenceYearINT.ToString() != this.ReferenceYear.Text)
			{
				Int64 tmpValue;
				ReferenceYearINT = (Int64.TryParse(ReferenceYear.Text, out tmpValue) ? tmpValue : -1);
				this.Text = ReferenceNumberINT.ToString()
					+ (ReferenceYearINT == -1 ? "" : "/" + ReferenceYearINT.ToString());
			}
		}

		/// <summary>
		/// Returns 0 for an empty value or an empty number part, otherwise the digits before the first '/'.
		/// </summary>
		public static Int64 ExtractReferenceNumber(string Value)
		{
			// A trailing '/' still parses, so "12/" yields 12.
			if (Value == "" || Value.StartsWith("/")) return 0;
			if (Value.Contains('/'))
				return Int64.Parse(Value.Substring(0, Value.IndexOf('/')));
			else return Int64.Parse(Value);
		}

		public static Int64 ExtractReferenceYear(string Value)
		{
			// -1 means no year: no '/', '/' as the last character, or several '/', as in
			// "12/20/21"; otherwise "12/2020" gives 2020.
			if (!Value.Contains('/') || Value == "/" || Value.IndexOf('/') == Value.Length - 1)
				return -1;
			if (Value.IndexOf('/') != Value.LastIndexOf('/')) return -1;

			Int64 tmpValue;
			if (!Int64.TryParse(
				Value.Remove(0, Value.IndexOf('/') + 1),
				out tmpValue))
				return -1;
			return tmpValue;
		}

		public static bool ValidateTextCallback(Object value)
		{
			string ValueString = (string)value;
			System.Collections.Generic.List<char> allowedChars = new System.Collections.Generic.List<char>();
			allowedChars.Add('0');
			allowedChars.Add('1');
			allowedChars.Add('2');
			allowedChars.Add('3');
			allowedChars.Add('4');
			allowedChars.Add('5');
			allowedChars.Add('6');
			allowedChars.Add('7');
			allowedChars.Add('8');
			allowedChars.Add('9');
			allowedChars.Add('/');

			bool success = true;
			// Null is rejected, while an empty string passes because the loop has nothing to
			// check.
			if (ValueString == null) return false;
			foreach (char Char in ValueString)
			{
				if (!allowedChars.Contains(Char))
				{
					success = false;
					break;
				}
			}
			return success;
		}
	}
}
