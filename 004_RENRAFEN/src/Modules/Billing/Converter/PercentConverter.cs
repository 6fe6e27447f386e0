/*
 * Converts between a rate held as a fraction in a double and a whole-percent text such as "19 %".
 * As in the money converter, the direction depends only on targetType, and ConvertBack simply
 * calls Convert.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RENRAFEN.Modules.Billing.Converter
{
    [ValueConversion(typeof(Double), typeof(String))]
    [ValueConversion(typeof(String), typeof(Double))]
    public class PercentConverter : IValueConverter
    {
        public static PercentConverter Instance
        {
            get
            {
                return new PercentConverter();
            }
        }

        #region Members of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(Double))
            {
                var stringValue = (string)value;
                // Strips percent signs and spaces, so "19 %", "19%" and "19" are parsed the same
                // way.
                stringValue = stringValue.Replace("%", "");
                stringValue = stringValue.Replace(" ", "");
                double doubleValue = 0;

                if (string.IsNullOrWhiteSpace(stringValue) || !double.TryParse(stringValue, out doubleValue))
                {
                    return DependencyProperty.UnsetValue;
                }

                double back = 0;
                // Values below 1 are taken as a fraction and kept to two decimals, so "0.5" stays
                // 0.5 and later shows as 50 %. Values of 1 or more are taken as a percent, rounded
                // to a whole number and divided by 100, e.g. 19.4 becomes 19 and then 0.19, and
                // "1" becomes 0.01.
                if (doubleValue < 1)
                {
                    back = Math.Round(doubleValue, 2);
                }
                else
                {
                    back = Math.Round(doubleValue, 0) / 100;
                }

                return back;
            }

            else if (targetType == typeof(String))
            {
                double back;
                // Null, blank text or any value that is not a double shows as "0 %".
                if (value == null || (value is string && string.IsNullOrWhiteSpace((string)value)) || value is double == false)
                {
                    back = 0;
                }
                else
                {
                    back = (double)value;
                }

                // Scales by 100 and drops the decimals, e.g. 0.19 becomes "19 %".
                return ((double)back * 100).ToString("F0") + " %";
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
