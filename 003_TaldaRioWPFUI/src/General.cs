/*
 * Color helpers: one turns an HTML-style or named color string into a Color, and the other picks
 * white or black text for a given background.
 */
using System.Globalization;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    public static class General
    {
        public static Color ConvertColorHtmlString(string Color)
        {
            try
            {
                // #RRGGBB is parsed directly as opaque; other strings go to ColorConverter, and
                // any failure returns new Color(), which is transparent black.
                if (Color.Substring(0, 1) == "#" && Color.Length == 7)
                {
                    return System.Windows.Media.Color.FromArgb((byte)255, byte.Parse(Color.Substring(1, 2), NumberStyles.HexNumber), byte.Parse(Color.Substring(3, 2), NumberStyles.HexNumber), byte.Parse(Color.Substring(5, 2), NumberStyles.HexNumber));
                }
                return (Color)ColorConverter.ConvertFromString(Color);
            }
            catch { }
            return new Color();
        }

        public static Color GetReadableForegroundColor(Color _Color)
        { 
            // Example: R, G and B of 200, 100 and 100 sum to 400, below 408, so the text is white.
            return (_Color.B + _Color.G + _Color.R) < (430 - 22) ? Colors.White : Colors.Black; 
        }
    }
}
