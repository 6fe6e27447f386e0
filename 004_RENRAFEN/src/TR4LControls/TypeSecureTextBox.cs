using System.Windows.Controls;
using System.Windows.Media;

namespace RENRAFEN.TR4LControls
{
    /// <summary>
    /// A text box for a decimal number (in the current culture, e.g. "2,5"); an entry that is no
    /// number is marked red.
    /// </summary>
    public class TypeSecureTextBox : TextBox
    {
        private Brush defaultBorder;

        public TypeSecureTextBox()
        {
            TextChanged += (s, e) =>
            {
                if (defaultBorder == null)
                    defaultBorder = BorderBrush;
                BorderBrush = IsTextValid ? defaultBorder : Brushes.Red;
            };
        }

        public bool IsTextValid
        {
            get { double d; return double.TryParse(Text, out d); }
        }

        /// <summary>
        /// The number entered, 0 if the text is no number.
        /// </summary>
        public double GetValue()
        {
            double d;
            double.TryParse(Text, out d);
            return d;
        }
    }
}

namespace RENRAFEN.RALDAVELControls
{
    /// <summary>
    /// The same box under the name AddressFieldDialog uses.
    /// </summary>
    public class TypeSecureTextBox : RENRAFEN.TR4LControls.TypeSecureTextBox
    {
    }
}
