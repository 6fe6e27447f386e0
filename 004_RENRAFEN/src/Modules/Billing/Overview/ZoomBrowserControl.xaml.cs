using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using JB.Collections.Reporting;
using JB.Collections.Reporting.FlowDocumentReader.ZoomableDocumentReaderControl;
using System.IO;


namespace RENRAFEN.Modules.Billing.Overview
{
    public partial class ZoomBrowserControl : UserControl, IBrowse
    {
        /// <summary>
        /// Neuer ZoomBrowserControl
        /// </summary>
        public ZoomBrowserControl()
        {
            InitializeComponent();
            // The WinForms viewer is attached on first load and not in the constructor; the
            // handler removes itself so the attachment happens only once.
            Loaded += new RoutedEventHandler(ZoomBrowserControl_Loaded);
        }

        void ZoomBrowserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ZoomBrowserControl_Loaded;
            WFH.Child = DocViewer;
        }

        /// <summary>
        /// Ereignis für Drucken aktivieren
        /// </summary>
        private void printCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = HasDocument();
        }

        /// <summary>
        /// Ereignis für Drucken
        /// </summary>
        public void printCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DocViewer.Print();
        }

        /// <summary>
        /// Ereignis für Vergrößern aktivieren
        /// </summary>
        private void zoomInCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Zoom is stepped by 10 between 20 and 510; this guard blocks zooming in once the
            // factor reaches 500.
            e.CanExecute = HasDocument() && ZoomFactor < 500;
        }

        /// <summary>
        /// Ereignis für Vergrößern
        /// </summary>
        public void zoomInCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Executed handler repeats the bound check because it is public and may be called
            // directly.
            if (ZoomFactor < 500)
                ZoomFactor += 10;
        }

        /// <summary>
        /// Dokument im Browser als Uri öffnen
        /// </summary>
        /// <param name="Uri">File oder Http</param>
        public void Navigate(string Uri)
        {
            DocViewer.Navigate(Uri);
        }

        /// <summary>
        /// Dokument im Browser als Uri öffnen
        /// </summary>
        /// <param name="Uri">File oder Http</param>
        public void Navigate(System.Uri Uri)
        {
            DocViewer.Navigate(Uri);
        }

        /// <summary>
        /// Ereignis für Verkleinern aktivieren
        /// </summary>
        private void zoomOutCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The lower limit is 10, reached from 20 by one more step; at 20 or below, further
            // zooming out is blocked.
            e.CanExecute = HasDocument() && ZoomFactor > 20;

        }

        /// <summary>
        /// Ereignis für Verkleinern
        /// </summary>
        public void zoomOutCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ZoomFactor > 20)
                ZoomFactor -= 10;
        }

        /// <summary>
        /// Routed-Command Drucken
        /// </summary>
        public static RoutedCommand print = new RoutedCommand();
        /// <summary>
        /// Routed-Command Vergrößern
        /// </summary>
        public static RoutedCommand zoomIn  = new RoutedCommand();
        /// <summary>
        /// Routed-Command Verkleinern
        /// </summary>
        public static RoutedCommand zoomOut = new RoutedCommand();

        /// <summary>
        /// A document counts as loaded as soon as the viewer has any URL, including one that failed
        /// to load.
        /// </summary>
        private bool HasDocument()
        {
            if (DocViewer.Url != null)
                return true;

            return false;
        }

        /// <summary>
        /// Created together with the control, so Navigate and Zoom work even before it is hosted on
        /// Loaded.
        /// </summary>
        private ZoomWinFormBrowserControl DocViewer = new ZoomWinFormBrowserControl();

        int zoomFactor = 100;
        /// <summary>
        /// Zoomfaktor
        /// </summary>
        public int ZoomFactor
        {
            get
            {
                return zoomFactor;
            }
            set
            {
                // Setting the same value does not call the viewer again.
                if (zoomFactor == value)
                    return;

                zoomFactor = value;
                DocViewer.Zoom(zoomFactor);
            }
        }
    }
}
