using System.Windows.Controls;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
    /// <summary>
    /// TextBox for a whole number. IsValid tells whether the text parses as an int; invalid text
    /// stays in the box and is shown in red. An empty box is invalid.
    /// </summary>
    public class IntegerTextBox : TextBox
    {
        public bool IsValid { get; private set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Set before base raises TextChanged, so handlers already read the new state.
            int value;
            IsValid = int.TryParse(Text, out value);

            if (IsValid)
                ClearValue(ForegroundProperty);
            else
                Foreground = Brushes.Red;

            base.OnTextChanged(e);
        }
    }
}
