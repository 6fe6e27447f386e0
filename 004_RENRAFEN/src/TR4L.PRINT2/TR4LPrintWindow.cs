using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Media;
using RENRAFEN;

namespace TR4L.PRINT2
{
    /// <summary>
    /// Print preview of one project (edit page "Drucken"): shows Heading, Reference and Data with the
    /// layout selected in the main window; the icon takes the project colour.
    /// </summary>
    public class TR4LPrintWindow : TR4LClientWindow
    {
        private readonly PrintManager PrintControl = new PrintManager();

        public string Heading { get; set; }
        public string Reference { get; set; }
        public DataTable Data { get; set; }

        public TR4LPrintWindow(Color _Color)
        {
            UpdateIconColor(_Color);
            Width = 900; Height = 700;
            Content = PrintControl;
            Loaded += (s, e) =>
            {
                Title = Heading;
                RENRAFEN.TR4LControls.PrintLayoutRecord layout = App.MainWindowInstance.PrintLayoutManager.SelectedLayout;
                PrintControl.Raender = layout.DefaultBorder;
                PrintControl.FM = layout.Font;
                PrintControl.Waehrung = Currency.GetSymbol();
                PrintControl.MassData = new List<PrintData> { new PrintData { Heading = Heading, Reference = Reference, Data = Data } };
                PrintControl.printMassProjekts();
            };
            SizeChanged += (s, e) => PrintControl.SizeDocument();
        }
    }
}
