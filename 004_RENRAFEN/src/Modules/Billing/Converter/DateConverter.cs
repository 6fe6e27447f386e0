/*
 * Formats a DateTime as short date text for a WPF binding and parses edited text back into a
 * DateTime, both in the current culture's date format.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RENRAFEN.Modules.Billing.Converter
{
    [ValueConversion(typeof(DateTime), typeof(String))]
    public class DateConverter : IValueConverter
    {
        #region Members of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a DateTime, null included, shows as an empty string.
            if (!(value is DateTime)) return string.Empty;

            return ((DateTime)value).ToShortDateString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime result;
            if (DateTime.TryParse(value as string, out result))
                return result;

            // Null or unparseable text yields UnsetValue, so the binding gets no value to write
            // back.
            return DependencyProperty.UnsetValue;
        }

        #endregion Members of IValueConverter
    }
}
