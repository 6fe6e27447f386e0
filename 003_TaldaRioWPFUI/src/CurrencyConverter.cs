/*
 * Formats a decimal as currency text for display and parses edited text back into a decimal,
 * accepting a few shorthand forms; CC is a shared instance for use from code or markup.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TaldaRio.WPF.UI
{
    public class CurrencyConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-decimal value is shown as zero currency; formatting uses
            // CurrentUICulture rather than the culture argument.
            var currency = (value as decimal?) ?? default(decimal);

            return string.Format(CultureInfo.CurrentUICulture, "{0:C}", currency);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Spaces and the euro sign are stripped before parsing with CurrentCulture; a null
            // value throws here because ToString is called on it.
            value = value.ToString().Replace(" ", "");
            value = value.ToString().Replace("€", "");
            decimal dec;
            if (decimal.TryParse(value.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out dec))
            {
                return dec;
            }
            // A leading comma gets a zero in front, for example ",5" becomes "0,5".
            if (value.ToString().StartsWith(",") && decimal.TryParse("0" + value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out dec))
            {
                return dec;
            }
            // A trailing comma gets "00" appended, for example "12," becomes "12,00".
            if (value.ToString().EndsWith(",") && decimal.TryParse(value + "00", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out dec))
            {
                return dec;
            }
            if (value.ToString().StartsWith(".") && decimal.TryParse(value.ToString().Substring(1), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out dec))
            {
                return dec;
            }

            // Returns null when no form parses.
            return null;
        }
        #endregion

        public static CurrencyConverter CC = new CurrencyConverter();
    }
}
