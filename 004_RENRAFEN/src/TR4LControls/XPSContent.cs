/*
 * Draws an A4 page preview as a 21 by 29.7 canvas inside a Viewbox, so values in centimetres scale
 * with the control. The constructor adds the margin frame, the sender and recipient frames and
 * three fold marks to the canvas once. SetCollection then only moves and resizes these shapes, and
 * the two Hide properties switch their visibility.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RENRAFEN.TR4LControls
{
    /// <summary>
    /// Preview of an A4 page of a print layout (in cm, scaled to the control): the margins, the sender
    /// line and the recipient field, and the fold marks.
    /// </summary>
    public class XPSContent : Viewbox
    {
        private readonly Canvas page = new Canvas { Width = 21, Height = 29.7, Background = Brushes.White };
        /// <summary>
        /// The frames have no position or size until SetCollection places them.
        /// </summary>
        private readonly Rectangle border = Frame(Brushes.Gray), sender = Frame(Brushes.SteelBlue), recipient = Frame(Brushes.SteelBlue);
        /// <summary>
        /// Marks sit 10.5, 14.85 and 21 cm from the top and run from 0.3 to 0.8 cm from the left
        /// edge.
        /// </summary>
        private readonly Line[] foldMarks = { Mark(10.5), Mark(14.85), Mark(21) };

        public XPSContent()
        {
            page.Children.Add(border);
            page.Children.Add(sender);
            page.Children.Add(recipient);
            foreach (Line l in foldMarks)
                page.Children.Add(l);
            // The outline thickness is in page units too, so the Viewbox scales it with the page.
            Child = new Border { BorderBrush = Brushes.Black, BorderThickness = new Thickness(0.02), Child = page };
        }

        private static Rectangle Frame(Brush _Brush)
        {
            return new Rectangle { Stroke = _Brush, StrokeThickness = 0.03 };
        }

        private static Line Mark(double _Top)
        {
            return new Line { X1 = 0.3, X2 = 0.8, Y1 = _Top, Y2 = _Top, Stroke = Brushes.Black, StrokeThickness = 0.03 };
        }

        private static void Place(Rectangle _Rect, double _Left, double _Top, double _Width, double _Height)
        {
            Canvas.SetLeft(_Rect, _Left);
            Canvas.SetTop(_Rect, _Top);
            // Sizes below zero become 0, because WPF rejects a negative Width or Height.
            _Rect.Width = _Width < 0 ? 0 : _Width;
            _Rect.Height = _Height < 0 ? 0 : _Height;
        }

        /// <summary>
        /// Margins left, right, top, bottom, then sender and recipient field (left, top, width, height), all in cm.
        /// </summary>
        public void SetCollection(double _Left, double _Right, double _Top, double _Bottom,
            double _AbsLeft, double _AbsTop, double _AbsWidth, double _AbsHeight,
            double _EmpfLeft, double _EmpfTop, double _EmpfWidth, double _EmpfHeight)
        {
            // The frame is the page less both margins: left 2.5 and right 2 give a width of 21 −
            // 2.5 − 2 = 16.5. Margins wider than the page clamp to 0.
            Place(border, _Left, _Top, page.Width - _Left - _Right, page.Height - _Top - _Bottom);
            Place(sender, _AbsLeft, _AbsTop, _AbsWidth, _AbsHeight);
            Place(recipient, _EmpfLeft, _EmpfTop, _EmpfWidth, _EmpfHeight);
        }

        public bool HideBorder
        {
            get { return border.Visibility != Visibility.Visible; }
            set { border.Visibility = value ? Visibility.Hidden : Visibility.Visible; }
        }

        public bool HideFoldMarks
        {
            // Only the first mark is read, because the setter gives every mark the same
            // visibility.
            get { return foldMarks[0].Visibility != Visibility.Visible; }
            set { foreach (Line l in foldMarks) l.Visibility = value ? Visibility.Hidden : Visibility.Visible; }
        }
    }
}
