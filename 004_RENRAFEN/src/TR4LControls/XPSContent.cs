using System.Windows;
using System.Windows.Media;

namespace RENRAFEN.TR4LControls
{
    /// <summary>
    /// Preview of an A4 page of a print layout: the print area inside the margins, the sender line and the
    /// address field (all given in cm), and the fold and punch marks, scaled to the control.
    /// </summary>
    public class XPSContent : FrameworkElement
    {
        private const double PageWidth = 21.0, PageHeight = 29.7;
        private double[] values = new double[12];
        private bool hideBorder, hideFoldMarks;

        public bool HideBorder { get { return hideBorder; } set { hideBorder = value; InvalidateVisual(); } }
        public bool HideFoldMarks { get { return hideFoldMarks; } set { hideFoldMarks = value; InvalidateVisual(); } }

        /// <summary>
        /// Margins (left, right, top, bottom), then the sender line and the address field, each as left, top,
        /// width, height.
        /// </summary>
        public void SetCollection(double marginLeft, double marginRight, double marginTop, double marginBottom,
            double absLeft, double absTop, double absWidth, double absHeight,
            double empfLeft, double empfTop, double empfWidth, double empfHeight)
        {
            values = new double[] { marginLeft, marginRight, marginTop, marginBottom, absLeft, absTop, absWidth, absHeight,
                empfLeft, empfTop, empfWidth, empfHeight };
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(200, 200 * PageHeight / PageWidth);
        }

        protected override void OnRender(DrawingContext dc)
        {
            double scale = System.Math.Min(ActualWidth / PageWidth, ActualHeight / PageHeight);
            if (double.IsNaN(scale) || scale <= 0)
                return;
            Pen pagePen = new Pen(Brushes.Gray, 1), boxPen = new Pen(Brushes.SteelBlue, 1), markPen = new Pen(Brushes.Black, 1);
            dc.DrawRectangle(Brushes.White, pagePen, new Rect(0, 0, PageWidth * scale, PageHeight * scale));
            if (!hideBorder)
            {
                double w = PageWidth - values[0] - values[1], h = PageHeight - values[2] - values[3];
                if (w > 0 && h > 0)
                    dc.DrawRectangle(null, new Pen(Brushes.LightGray, 1) { DashStyle = DashStyles.Dash },
                        new Rect(values[0] * scale, values[2] * scale, w * scale, h * scale));
            }
            dc.DrawRectangle(null, boxPen, new Rect(values[4] * scale, values[5] * scale, values[6] * scale, values[7] * scale));
            dc.DrawRectangle(null, boxPen, new Rect(values[8] * scale, values[9] * scale, values[10] * scale, values[11] * scale));
            if (!hideFoldMarks)
            {
                // DIN 5008: fold marks at 10.5 and 21 cm, punch mark at 14.85 cm
                foreach (double y in new double[] { 10.5, 14.85, 21.0 })
                    dc.DrawLine(markPen, new Point(0, y * scale), new Point((y == 14.85 ? 0.8 : 0.5) * scale, y * scale));
            }
        }
    }
}
