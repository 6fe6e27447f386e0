/*
 * Pairs a display name with a WPF Color; the color picker lists these entries and finds an entry
 * for a color by comparing the Color values.
 */
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    public class ColorInfo
    {
        private string name;
        private Color color;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
    }
}
