using System.Windows;
using JB.Modules.WindowPositioning;

namespace RENRAFEN
{
    /// <summary>
    /// Base of the program's windows (the XAML roots name it as local:TR4LWindow); <see cref="TR4LClientWindow"/> builds on it.
    /// A window opens where it was last closed (/resetwindowposition forgets these places).
    /// </summary>
    public class TR4LWindow : Window
    {
        public TR4LWindow()
        {
            SourceInitialized += (s, e) => new WindowPositioning(this);
        }
    }
}
