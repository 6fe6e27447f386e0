using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace TR4L.PRINT2
{
    /// <summary>
    /// Preview of the project report: one section per <see cref="PrintData"/> (heading, Akte, the
    /// records with their durations, totals), on A4 pages with the margins <see cref="Raender"/> in cm.
    /// Printing it raises <see cref="statusDataEvent"/> with the printed record IDs.
    /// </summary>
    public class PrintManager : UserControl
    {
        public delegate void StatusDataHandler(List<long> _RecordIDs, PrintManager _PM);
        /// <summary>Raised after the document was sent to the printer.</summary>
        public event StatusDataHandler statusDataEvent;

        /// <summary>Page margins in cm.</summary>
        public Thickness Raender = new Thickness(2.5, 2, 2, 1.5);
        public FontFamily FM = new FontFamily("Segoe UI");
        public List<PrintData> MassData = new List<PrintData>();
        /// <summary>Projects without records, one a line; listed at the end of the report.</summary>
        public string ErrorMessage;
        public List<long> RecordIDs = new List<long>();
        public string Waehrung = string.Empty;

        private const double PageWidth = 793.7, PageHeight = 1122.5;
        private readonly FlowDocumentReader Viewer = new FlowDocumentReader { ViewingMode = FlowDocumentReaderViewingMode.Page };
        /// <summary>The document being built by CreateDocument.</summary>
        private FlowDocument Document;

        public PrintManager()
        {
            // The reader's toolbar has no print button, so the preview gets one above the pages.
            Button print = new Button { Content = "Drucken", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
            print.Click += (s, e) => Print();
            DockPanel.SetDock(print, Dock.Top);
            Content = new DockPanel { Children = { print, Viewer } };
            Viewer.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, (s, e) => Print()));
        }

        public static bool HasPrinters()
        {
            return JB.IO.Print.Queues.HasPrinters;
        }

        /// <summary>
        /// Fits the page width into the control.
        /// </summary>
        public void SizeDocument()
        {
            if (ActualWidth > 0)
                Viewer.Zoom = Math.Max(Viewer.MinZoom, Math.Min(Viewer.MaxZoom, (ActualWidth - 40) / PageWidth * 100));
        }

        /// <summary>
        /// Lays out MassData (and ErrorMessage) as the report and shows it.
        /// </summary>
        public void printMassProjekts()
        {
            Viewer.Document = CreateDocument();
            SizeDocument();
        }

        private FlowDocument CreateDocument()
        {
            double f = 96 / 2.54;
            Document = new FlowDocument
            {
                PageWidth = PageWidth, PageHeight = PageHeight, ColumnWidth = PageWidth,
                PagePadding = new Thickness(Raender.Left * f, Raender.Top * f, Raender.Right * f, Raender.Bottom * f),
                FontFamily = FM, FontSize = 11
            };

            foreach (PrintData project in MassData)
                AddProject(project, Document.Blocks.Count > 0);

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                Document.Blocks.Add(new Paragraph(new Bold(new Run("Projekte ohne Aufzeichnungen:"))) { BreakPageBefore = Document.Blocks.Count > 0 });
                Document.Blocks.Add(new Paragraph(new Run(ErrorMessage)));
            }
            return Document;
        }

        private void AddProject(PrintData _Project, bool _NewPage)
        {
            Document.Blocks.Add(new Paragraph(new Run(_Project.Heading)) { FontSize = 16, FontWeight = FontWeights.Bold, BreakPageBefore = _NewPage });
            if (!string.IsNullOrEmpty(_Project.Reference))
                Document.Blocks.Add(new Paragraph(new Run("Akte: " + _Project.Reference)));

            Table table = new Table { CellSpacing = 0, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5) };
            double[] widths = { 1.3, 0.9, 0.9, 0.9, 2, 4, 0.8, 1 };
            foreach (double w in widths)
                table.Columns.Add(new TableColumn { Width = new GridLength(w, GridUnitType.Star) });
            TableRowGroup rows = new TableRowGroup();
            table.RowGroups.Add(rows);
            rows.Rows.Add(Row(true, "Datum", "Beginn", "Ende", "Minuten", "Bearbeiter", "Tätigkeit", "Km", "Kosten " + Waehrung));

            int minutes = 0; double km = 0; decimal costs = 0;
            foreach (DataRow r in _Project.Data.Rows)
            {
                DateTime start = DateTime.Parse(r["StartTime"].ToString()), end = DateTime.Parse(r["EndTime"].ToString());
                int duration = int.Parse(r["Duration"].ToString());
                double distance = Convert.ToDouble(r["TravelDistance"]);
                decimal cost = Convert.ToDecimal(r["TravelCosts"]);
                minutes += duration; km += distance; costs += cost;
                rows.Rows.Add(Row(false, start.ToShortDateString(), start.ToShortTimeString(), end.ToShortTimeString(), duration.ToString(),
                    r["User"].ToString(), r["Comment"].ToString(), distance.ToString("0.#"), cost.ToString("N2")));
            }
            rows.Rows.Add(Row(true, "Summe", "", "", minutes.ToString(), string.Format(CultureInfo.CurrentCulture, "{0}:{1:00} Std.", minutes / 60, minutes % 60), "",
                km.ToString("0.#"), costs.ToString("N2")));
            Document.Blocks.Add(table);
        }

        private static TableRow Row(bool _Bold, params string[] _Cells)
        {
            TableRow row = new TableRow();
            foreach (string text in _Cells)
                row.Cells.Add(new TableCell(new Paragraph(new Run(text)))
                {
                    Padding = new Thickness(2), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5),
                    FontWeight = _Bold ? FontWeights.Bold : FontWeights.Normal
                });
            return row;
        }

        /// <summary>
        /// Prints the report; afterwards the printed records are handed to statusDataEvent.
        /// </summary>
        private void Print()
        {
            if (Viewer.Document == null)
                return;
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return;
            // A fresh copy is paginated for the printer, so the preview keeps its pages.
            dialog.PrintDocument(((IDocumentPaginatorSource)CreateDocument()).DocumentPaginator, "Projektbericht");
            if (statusDataEvent != null)
                statusDataEvent(RecordIDs ?? new List<long>(), this);
        }
    }
}
