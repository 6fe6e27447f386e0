/*
 * Converts between an amount held as whole cents in an Int64 and a two-decimal text. The direction
 * depends only on targetType, and ConvertBack just calls Convert, so both methods behave the same.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RENRAFEN.Modules.Billing.Converter
{
    [ValueConversion(typeof(Int64), typeof(String))]
    [ValueConversion(typeof(String), typeof(Int64))]
    public class MoneyConverter : IValueConverter
    {
        /// <summary>
        /// Each read creates a new converter, which holds no state.
        /// </summary>
        public static MoneyConverter Instance
        {
            get
            {
                return new MoneyConverter();
            }
        }

        #region Members of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(Int64))
            {
                var stringValue = (string)value;
                double doubleValue = 0;

                // Parsing uses the current culture, and blank or unparseable text gives
                // UnsetValue.
                if (string.IsNullOrWhiteSpace(stringValue) || !double.TryParse(stringValue, out doubleValue))
                {
                    return DependencyProperty.UnsetValue;
                }

                // Rounds to two decimals and scales to cents, e.g. "12.5" becomes 12.5 * 100 =
                // 1250.
                return System.Convert.ToInt64(Math.Round(doubleValue, 2) * 100);
            }
            else if (targetType == typeof(String))
            {
                // Divides the cents by 100.0 before formatting, e.g. 1250 shows as "12.50".
                return (((Int64)value) / 100.0).ToString("F2");
            }

            // Any other targetType gives UnsetValue.
            return DependencyProperty.UnsetValue;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }

        #endregion Members of IValueConverter
    }
}
