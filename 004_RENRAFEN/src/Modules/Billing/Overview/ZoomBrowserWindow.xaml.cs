using System;
using System.Windows;
using System.Windows.Controls;

namespace RENRAFEN.Modules.Billing.Overview
{
    /// <summary>
    /// Eigenständiges Browserfenster 
    /// </summary>
    public partial class ZoomBrowserWindow : Window, IBrowse
    {
        /// <summary>
        /// Neuer ZoomBrowserWindow
        /// </summary>
        /// <param name="Uri">Optionaler Datei- oder Webpfad. Ruft bei Angabe die Navigate-Methode auf.</param>
        public ZoomBrowserWindow(Uri Uri)
        {
            InitializeComponent();

            // Navigation happens after InitializeComponent because the Browser field is created
            // there.
            if (Uri != null)
                Navigate(Uri);
        }

        /// <summary>
        /// Neuer ZoomBrowserWindow
        /// </summary>
        /// <param name="Uri">Optionaler Datei- oder Webpfad als Datei. Ruft bei Angabe die Navigate-Methode auf.</param>
        public ZoomBrowserWindow(String Uri = null)
        {
            InitializeComponent();

            if (Uri != null)
                Navigate(Uri);
        }

        /// <summary>
        /// Dokument im Browser als Uri öffnen
        /// </summary>
        /// <param name="Uri">File oder Http</param>
        public void Navigate(string Uri)
        {
            // Forwards to the embedded control; the window itself keeps no document state.
            Browser.Navigate(Uri);
        }

        /// <summary>
        /// Dokument im Browser als Uri öffnen
        /// </summary>
        /// <param name="Uri">File oder Http</param>
        public void Navigate(System.Uri Uri)
        {
            Browser.Navigate(Uri);
        }
    }
}
