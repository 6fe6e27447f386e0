/*
 * Formats decimal values as grouped numbers with two decimal places followed by a currency symbol.
 * It also parses such text back into a double, with a few fallbacks for partly typed input.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RENRAFEN.Converters
{
	/// <summary>
	/// Wandelt Decimals in Währungen um
	/// </summary>
	public class CurrencyConverter : IValueConverter
	{
		public static CurrencyConverter CC = new CurrencyConverter();
		private string Waehrung = "€";

		public CurrencyConverter()
		{
			Waehrung = Currency.GetSymbol();
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything that is not a boxed decimal, null included, shows as zero; "N" formats with
			// the current culture, not the culture argument.
			decimal v = value as Nullable<decimal> ?? 0;
			return v.ToString("N") + " " + Waehrung;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			value = value.ToString().Replace(" ", "");
			value = value.ToString().Replace(Waehrung, "");

			double Result;
			// Space and symbol are stripped first, so "12,50 €" reaches TryParse as "12,50"; null
			// is returned when no variant parses.
			if (double.TryParse(value.ToString(), out Result)) { return Result; }

			if (value.ToString().StartsWith(",") && double.TryParse("0" + value.ToString(), out Result)) { return Result; }

			if (value.ToString().EndsWith(",") && double.TryParse(value.ToString() + "00", out Result)) { return Result; }

			if (value.ToString().StartsWith(".") && double.TryParse(value.ToString().Substring(1), out Result)) { return Result; }

			return null;
		}
	}
}
