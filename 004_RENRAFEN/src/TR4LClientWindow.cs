
/*
 * Builds the window icon as a vector drawing: a square filled with the given colour, with a dark
 * outer outline and a light inner outline. The string overload converts an HTML-style colour
 * string and passes it to the Color overload, which replaces Icon on each call.
 */
using System.Windows.Media;

namespace RENRAFEN
{
    /// <summary>
    /// Ein <see cref="TR4LWindow"/> für den TR4L-Client!
    /// </summary>
    public class TR4LClientWindow : TR4LWindow
    {
        public void UpdateIconColor(Color Color)
        {
                    DrawingImage SymbolImageDrawing = new DrawingImage();
                    DrawingGroup DrawingGroupXY = new DrawingGroup();
                    // Two squares in the same fill: the outer 16x16 square gets a dark 1-pixel
                    // outline and the inner 14x14 square at offset 1 gets a light one, which gives
                    // a two-tone border.
                    DrawingGroupXY.Children.Add(
                        new GeometryDrawing(new SolidColorBrush(Color),
                        new Pen(System.Windows.SystemColors.ControlDarkBrush, 1), new RectangleGeometry(new System.Windows.Rect(0, 0, 16, 16)))
                    );
                    DrawingGroupXY.Children.Add(
                        new GeometryDrawing(new SolidColorBrush(Color),
                        new Pen(System.Windows.SystemColors.ControlLightLightBrush, 1), new RectangleGeometry(new System.Windows.Rect(1, 1, 14, 14)))
                    );


                    SymbolImageDrawing.Drawing = DrawingGroupXY;
                    this.Icon = SymbolImageDrawing;
           
        }

        public void UpdateIconColor(string ColorString)
        {
            UpdateIconColor(TaldaRio.WPF.UI.General.ConvertColorHtmlString(ColorString));
        }
    }
}
