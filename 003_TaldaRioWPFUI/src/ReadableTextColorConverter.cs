/*
 * Converts a background colour into a readable foreground colour for WPF bindings. The input can
 * be a colour string, a Color or a SolidColorBrush, and the target property's type decides whether
 * the result comes back as a brush, a Color or a string.
 */
using System;
using System.Windows.Data;

namespace TaldaRio.WPF.UI
{
    public class ReadableTextColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source produces null, so the bound property gets no value instead of a
            // fallback colour.
            if (value == null)
                return null;

            System.Windows.Media.Color Color;
            if (value is string)
            {
                // Parsed by WPF's ColorConverter, which accepts forms such as "#FF336699" or a
                // named colour; a string it cannot parse throws rather than returning null.
                Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString((string)value);
            }
            else if (value is System.Windows.Media.Color)
            {
                Color = (System.Windows.Media.Color)value;
            }
            else if (value is System.Windows.Media.SolidColorBrush)
            {
                Color = ((System.Windows.Media.SolidColorBrush)value).Color;
            }
            else
                return null;

            // Every accepted input type has been reduced to a single Color before this call.
            var ReadableColor = General.GetReadableForegroundColor(Color);

            // Brush targets get a new SolidColorBrush on each conversion.
            if (typeof(System.Windows.Media.Brush).IsAssignableFrom(targetType))
            {
                return new System.Windows.Media.SolidColorBrush { Color = ReadableColor };
            }
            else if (typeof(System.Windows.Media.Color).IsAssignableFrom(targetType))
            {
                return ReadableColor;
            }
            else if (typeof(string).IsAssignableFrom(targetType))
            {
                return ReadableColor.ToString();
            }

            // Target types other than Brush, Color or string receive null.
            return null;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a value written back from the target is discarded.
            return null;
        }
        
    }
}
