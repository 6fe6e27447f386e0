/*
 * Converts between an Int64 quantity and its text, where Int64.MaxValue and the ∞ sign map to each
 * other. The direction depends only on targetType, and ConvertBack calls Convert.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace RENRAFEN.Modules.Billing.Converter
{
    [ValueConversion(typeof(Int64), typeof(String))]
    [ValueConversion(typeof(String), typeof(Int64))]
    public class QuantityConverter : IValueConverter
    {
        public static QuantityConverter Instance
        {
            get
            {
                return new QuantityConverter();
            }
        }

        #region Members of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(Int64))
            {
                var stringValue = (string)value;
                // Empty or whitespace text, or any text containing ∞, maps to Int64.MaxValue.
                if (string.IsNullOrWhiteSpace(stringValue) || stringValue.Contains('∞'))
                {
                    return Int64.MaxValue;
                }

                Int64 int64;
                // Text that is not a whole number, such as "2.5", gives UnsetValue, so the binding
                // source is left unchanged.
                if (!Int64.TryParse(stringValue, out int64))
                {
                    return DependencyProperty.UnsetValue;
                }
                else
                {
                    // Zero and negative counts also map to Int64.MaxValue, e.g. "0" or "-3" both
                    // come back later as ∞.
                    if (int64 <= 0) return Int64.MaxValue;
                    return int64;
                }
            }
            else if (targetType == typeof(String))
            {
                // The value must be a boxed Int64 here, or the cast throws.
                Int64 Ic = (Int64)value;
                if (Ic == Int64.MaxValue)
                {
                    return "∞";
                }
                else
                {
                    return Ic.ToString();
                }
            }

            return DependencyProperty.UnsetValue;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }

        #endregion Members of IValueConverter
    }
}
