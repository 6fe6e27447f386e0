/*
 * Shows a DataTable as a read-only paged preview with a print button above it. Setting DataTable
 * rebuilds the whole FlowDocument, and FM is read only during that rebuild, so changing FM later
 * has no effect until DataTable is set again. The button prints whatever document the reader shows
 * at that moment.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace JB.Modules.Printing
{
    /// <summary>
    /// Print preview of a DataTable: the table as a paged document in the font FM, with a print button.
    /// Set FM first, then DataTable.
    /// </summary>
    public class PrintControl : UserControl
    {
        private readonly FlowDocumentReader reader = new FlowDocumentReader { ViewingMode = FlowDocumentReaderViewingMode.Page };
        private DataTable dataTable;

        public PrintControl()
        {
            Button print = new Button { Content = "Drucken", Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Left };
            print.Click += (s, e) => reader.Print();
            DockPanel.SetDock(print, Dock.Top);
            Content = new DockPanel { Children = { print, reader } };
        }

        /// <summary>Font of the document.</summary>
        public FontFamily FM { get; set; }

        /// <summary>The table to show: one column per DataColumn (caption as heading), one row per DataRow.</summary>
        public DataTable DataTable
        {
            get { return dataTable; }
            set
            {
                dataTable = value;
                // Null clears the preview. Any other table is rendered anew, with the FM value of
                // this moment.
                reader.Document = value == null ? null : CreateDocument(value);
            }
        }

        private FlowDocument CreateDocument(DataTable data)
        {
            FlowDocument document = new FlowDocument { FontSize = 11, PagePadding = new Thickness(48) };
            if (FM != null)
                document.FontFamily = FM;
            if (!string.IsNullOrEmpty(data.TableName))
                document.Blocks.Add(new Paragraph(new Run(data.TableName)) { FontSize = 16, FontWeight = FontWeights.Bold });

            Table table = new Table { CellSpacing = 0, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0, 0, 0, 1) };
            // One TableColumn per DataColumn with no width given, so the columns share the page
            // width.
            foreach (DataColumn column in data.Columns)
                table.Columns.Add(new TableColumn());

            TableRowGroup head = new TableRowGroup { FontWeight = FontWeights.Bold };
            // DataColumn.Caption falls back to ColumnName when no caption was set, so every column
            // gets a heading.
            head.Rows.Add(CreateRow(data.Columns.Count, i => data.Columns[i].Caption));
            TableRowGroup body = new TableRowGroup();
            // Deleted rows are skipped because reading their values through the row indexer
            // throws.
            foreach (DataRow row in data.Rows)
                if (row.RowState != DataRowState.Deleted)
                    body.Rows.Add(CreateRow(data.Columns.Count, i => Convert.ToString(row[i])));
            table.RowGroups.Add(head);
            table.RowGroups.Add(body);
            document.Blocks.Add(table);
            return document;
        }

        /// <summary>
        /// Builds one row of count cells and asks text for each index in turn. For example, a count
        /// of 3 calls text(0), text(1) and text(2).
        /// </summary>
        private static TableRow CreateRow(int count, Func<int, string> text)
        {
            TableRow row = new TableRow();
            for (int i = 0; i < count; i++)
                row.Cells.Add(new TableCell(new Paragraph(new Run(text(i))))
                {
                    // The top border of each cell draws the line between rows. The table's own
                    // bottom border closes the last row.
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(0, 1, 0, 0),
                    Padding = new Thickness(4, 2, 4, 2)
                });
            return row;
        }
    }
}
