/*
 * One-way binding converter that returns the negation of a boolean value; it throws unless the
 * target type is bool, and it cannot convert back.
 */
using System;
using System.Windows.Data;

namespace TaldaRio.WPF.UI
{
    public class BoolToOppositeBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            // The cast throws if the value is null or not a bool, so the source must supply a real
            // boolean.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
