/*
 * Holds the layout values shared by the client, project and user rows of the report table. Each
 * property builds its value anew on every read, and NewBorder gives a black border with only the
 * given sides drawn, so a caller can put a separate border into every cell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing.TableManager
{
    /// <summary>
    /// Margins, column widths and cell borders of the client report table. Every Border member
    /// gives a new Border, because one element can stand in one grid only.
    /// </summary>
    static class Style
    {
        /// <summary>
        /// Text and value cells use the same padding: 5 left and right, 2 top and bottom.
        /// </summary>
        public static Thickness TextMargin { get { return new Thickness(5, 2, 5, 2); } }
        public static Thickness ValueMargin { get { return new Thickness(5, 2, 5, 2); } }
        public static HorizontalAlignment ValueAlignment { get { return HorizontalAlignment.Right; } }

        private static Border NewBorder(double _Left, double _Top, double _Right, double _Bottom)
        {
            return new Border() { BorderBrush = Brushes.Black, BorderThickness = new Thickness(_Left, _Top, _Right, _Bottom) };
        }

        /// <summary>
        /// Client part of a page: title, date range, table head and foot.
        /// </summary>
        public static class ClientRow
        {
            public static Thickness AbstandCaption { get { return new Thickness(0, 0, 0, 5); } }
            public static Thickness AbstandDauer { get { return new Thickness(0, 0, 0, 15); } }
            public static Thickness AbstandTabellenkopf { get { return new Thickness(0, 5, 0, 5); } }
            public static TextAlignment HeadAlignment { get { return TextAlignment.Right; } }

            /// <summary>
            /// The first column takes the width left after the three 100-wide value columns; in a
            /// grid 600 wide it gets 300.
            /// </summary>
            public static GridLength Column1 { get { return new GridLength(1, GridUnitType.Star); } }
            public static GridLength Column2 { get { return new GridLength(100); } }
            public static GridLength Column3 { get { return new GridLength(100); } }
            public static GridLength Column4 { get { return new GridLength(100); } }

            /// <summary>
            /// Head cells get a 1-wide line below them, and the foot cells get a 2-wide line above
            /// them.
            /// </summary>
            public static Border BorderColumn2 { get { return NewBorder(0, 0, 0, 1); } }
            public static Border BorderColumn3 { get { return NewBorder(0, 0, 0, 1); } }
            public static Border BorderColumn4 { get { return NewBorder(0, 0, 0, 1); } }
            public static Border BorderFeet1 { get { return NewBorder(0, 2, 0, 0); } }
            public static Border BorderFeet2 { get { return NewBorder(0, 2, 0, 0); } }
        }

        /// <summary>
        /// One user line of a project: indent, name, [rate], minutes, [amount].
        /// </summary>
        public static class UserRow
        {
            /// <summary>
            /// Column1 is a 20-wide indent and Column2 takes what is left. Column3 and Column5 are
            /// used only when the project has hourly costs, as ProjectRow does for its sum line.
            /// </summary>
            public static GridLength Column1 { get { return new GridLength(20); } }
            public static GridLength Column2 { get { return new GridLength(1, GridUnitType.Star); } }
            public static GridLength Column3 { get { return new GridLength(100); } }
            public static GridLength Column4 { get { return new GridLength(100); } }
            public static GridLength Column5 { get { return new GridLength(100); } }

            /// <summary>
            /// The indent column carries only a left line; the other cells carry a 0.5-wide line
            /// below.
            /// </summary>
            public static Border BorderColumn1 { get { return NewBorder(1, 0, 0, 0); } }
            public static Border BorderColumn2 { get { return NewBorder(0, 0, 0, 0.5); } }
            public static Border BorderColumn3 { get { return NewBorder(0, 0, 0, 0.5); } }
            public static Border BorderColumn4 { get { return NewBorder(0, 0, 0, 0.5); } }
            public static Border BorderColumn5 { get { return NewBorder(0, 0, 0, 0.5); } }
        }
    }
}
