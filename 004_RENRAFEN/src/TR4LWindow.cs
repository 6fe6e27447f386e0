using System.Windows;

namespace RENRAFEN
{
    /// <summary>
    /// Base of the program's windows (the XAML roots name it as local:TR4LWindow); <see cref="TR4LClientWindow"/> builds on it.
    /// </summary>
    public class TR4LWindow : Window
    {
        public TR4LWindow()
        {
        }
    }
}
