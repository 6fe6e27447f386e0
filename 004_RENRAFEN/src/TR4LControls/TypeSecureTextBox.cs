using System.Windows.Controls;
using System.Windows.Media;

namespace RENRAFEN.TR4LControls
{
    /// <summary>
    /// Text box for a number (margins in cm): IsTextValid tells whether the text reads as a number in the
    /// current culture, GetValue gives it (0 when it does not). Invalid text is shown red.
    /// </summary>
    public class TypeSecureTextBox : TextBox
    {
        public bool IsTextValid
        {
            get
            {
                double value;
                return double.TryParse(Text, out value);
            }
        }

        public double GetValue()
        {
            double value;
            return double.TryParse(Text, out value) ? value : 0;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            Foreground = IsTextValid ? Brushes.Black : Brushes.Red;
            base.OnTextChanged(e);
        }
    }
}
