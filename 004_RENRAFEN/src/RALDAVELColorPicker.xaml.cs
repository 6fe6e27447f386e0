/*
 * Lets the user pick a colour by dragging over a swatch image or by choosing an entry from a
 * grouped list, and holds the choice both as a Color and as hex text. On load the list is filled
 * through RALDAVELColorReader from Colors.ini in the current directory and grouped by GroupName.
 * Mouse down on the canvas sets a flag that mouse move checks, so sampling happens only while a
 * button is held. Every pick goes through SelectedColor, which refreshes the string and the
 * ChoosenColor preview.
 */
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RENRAFEN
{
    /// <summary>
    /// Interaktionslogik für RALDAVELColorPicker.xaml
    /// </summary>
    public partial class RALDAVELColorPicker : System.Windows.Controls.UserControl
    {
        // Privates Feld

        bool IsMouseDown = false;

        DrawingAttributes drawingAttributes = new DrawingAttributes();

        // Variablen für die Colorproperty des Controls
        private Color selectedColor = System.Windows.Media.Colors.Transparent;
        /// <summary>
        /// Hex text of the preview colour; the constructor replaces this start value with the text
        /// of Transparent, "#00FFFFFF".
        /// </summary>
        string ColorString = "#FFB2B2";

        public RALDAVELColorPicker()
        {
            InitializeComponent();

            SelectedColor = System.Windows.Media.Colors.Transparent;
            // The field already holds Transparent, so the setter sees no change and skips
            // UpdateColorString; this explicit call is what brings ColorString in line with the
            // colour.
            UpdateColorString();

            Loaded += new System.Windows.RoutedEventHandler(RALDAVELColorPicker_Loaded);
        }

        private void RALDAVELColorPicker_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (e.Handled) { return; }

            // The reader falls back to its built-in colours if the file cannot be opened or read,
            // and each distinct GroupName becomes one group in this view.
            System.ComponentModel.ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(new RALDAVELColorReader(System.IO.Directory.GetCurrentDirectory() + "\\Colors.ini").getCollection());
            view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("GroupName")); ColorGroupList.ItemsSource = view;

            e.Handled = true;
        }

        // Eigenschaft, welche den aktuell in der Vorschau befindlichen Wert in Formatierung "*.Color" ausgibt bzw. einstellen kann
        public Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                // Assigning the same colour does nothing, so ColorString and the preview brush are
                // rebuilt only on a real change.
                if (selectedColor != value)
                {
                    selectedColor = value;
                    UpdateColorString();
                    ChoosenColor.Background = new System.Windows.Media.SolidColorBrush(selectedColor);
                }
            }
        }

        // Eigenschaft, welche den aktuell in der Vorschau befindlichen Wert in Stringformatierung ausgibt bzw. einstellen kann
        public string SelectedColorAsString
        {
            get { return ColorString; }
            set
            {
                if (ColorString != value)
                {
                    ColorString = value;
                    // The text is kept exactly as given rather than reformatted by
                    // UpdateColorString; ColorConverter throws FormatException for text it cannot
                    // parse, by which point ColorString already holds the new value.
                    selectedColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(ColorString);
                    ChoosenColor.Background = new System.Windows.Media.SolidColorBrush(selectedColor);
                }
            }
        }

        private void Swatch_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.Image i = sender as System.Windows.Controls.Image;
            ColorImage.Source = i.Source;
        }

        private void CanvImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            getColor();
        }

        private void getColor()
        {
            // Samples only between CanvImage_MouseDown, which sets the flag, and
            // CanvImage_MouseUp, which clears it.
            if (IsMouseDown == true)
            {
                // Any exception thrown before the assignment to SelectedColor is swallowed,
                // leaving the colour unchanged.
                try
                {
                    // Reaktion auf Farbwahl

                    CroppedBitmap cb = new CroppedBitmap(ColorImage.Source as BitmapSource, new System.Windows.Int32Rect((int)System.Windows.Input.Mouse.GetPosition(CanvImage).X, (int)System.Windows.Input.Mouse.GetPosition(CanvImage).Y, 1, 1));
                    // A 1x1 crop needs four bytes with a stride of 4; if CopyPixels fails, the
                    // bytes stay zero and the result is opaque black.
                    byte[] pixels = new byte[4];
                    try
                    { cb.CopyPixels(pixels, 4, 0); }
                    catch
                    {
                    }

                    ellipsePixel.SetValue(System.Windows.Controls.Canvas.LeftProperty, (double)(System.Windows.Input.Mouse.GetPosition(CanvImage).X - 5));
                    ellipsePixel.SetValue(System.Windows.Controls.Canvas.TopProperty, (double)(System.Windows.Input.Mouse.GetPosition(CanvImage).Y - 5));

                    CanvImage.InvalidateVisual();

                    // The bytes are read in blue, green, red order, the fourth is ignored and
                    // alpha is forced to 255; for example, bytes 0x10, 0x20, 0x30 give #FF302010.
                    SelectedColor = System.Windows.Media.Color.FromArgb(255, pixels[2], pixels[1], pixels[0]);

                }
                catch
                { }
            }
        }

        private void UpdateColorString()
        {
            // Each channel is formatted as uppercase hex and padded to two digits, so A=255, R=11,
            // G=0, B=178 gives "FF", "0B", "00", "B2" and the text "#FF0B00B2".
            ColorString = string.Format("#{0}{1}{2}{3}", SelectedColor.A.ToString("X").Length == 1 ? "0" + SelectedColor.A.ToString("X") : SelectedColor.A.ToString("X"), SelectedColor.R.ToString("X").Length == 1 ? "0" + SelectedColor.R.ToString("X") : SelectedColor.R.ToString("X"), SelectedColor.G.ToString("X").Length == 1 ? "0" + SelectedColor.G.ToString("X") : SelectedColor.G.ToString("X"), SelectedColor.B.ToString("X").Length == 1 ? "0" + SelectedColor.B.ToString("X") : SelectedColor.B.ToString("X"));
        }

        private void CanvImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsMouseDown = true;
            // Sampling at once lets a click without any movement pick the colour under the
            // pointer.
            getColor();
        }

        private void CanvImage_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            IsMouseDown = false;
        }

        private void ColorGroupList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ColorGroupList != null && ColorGroupList.SelectedItem != null)
            {
                // The code comes straight from the file; a "#" line that is no colour keeps the
                // current colour.
                try { SelectedColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString(((RALDAVELColorReader.ColorGroup)ColorGroupList.SelectedItem).ColorCode); }
                catch (System.FormatException) { }
            }            
        }
    }
}
