/*
 * Turns a bound value into a color for display. A string, or any other value through its ToString,
 * is parsed by ColorConverter, and the result is returned as a brush, a Color or a string
 * depending on the binding's target type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    public class TextToColorConverter : IValueConverter
    {
        public TextToColorConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return null; }
            System.Windows.Media.Color color;

            if (value is string)
            {
                // Text that is not a known color name or hex form makes ConvertFromString throw.
                color = (System.Windows.Media.Color)ColorConverter.ConvertFromString((string)value);
            }
            else
            {
                color = (System.Windows.Media.Color)ColorConverter.ConvertFromString(value.ToString());
            }

            if (typeof(Brush).IsAssignableFrom(targetType))
            {
                return new SolidColorBrush { Color = color };
            }
            else if (typeof(System.Windows.Media.Color).IsAssignableFrom(targetType))
            {
                return color;
            }
            else if (typeof(string).IsAssignableFrom(targetType))
            {
                // Color.ToString gives the #AARRGGBB form, so Red becomes #FFFF0000.
                return color.ToString();
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion works only one way; any value written back becomes null.
            return null;
        }
    }
}
