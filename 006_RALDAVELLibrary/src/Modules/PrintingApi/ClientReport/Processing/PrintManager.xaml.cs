using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using static RALDAVEL.Library.Modules.PrintingApi.ClientReport.PrintWrapper;

namespace RALDAVEL.Library.Modules.PrintingApi.ClientReport.Processing
{
    /// <summary>
    /// Preview of the client report: TableManager lays the clients of PrintData out on DIN pages
    /// of the chosen format, with the margins Raender (in cm); the viewer prints them.
    /// </summary>
    public partial class PrintManager : UserControl
    {
        public FontFamily FM = new FontFamily("Segoe UI");
        /// <summary>
        /// Page margins in cm.
        /// </summary>
        public Thickness Raender;
        public List<PrintClient> PrintData;
        public FixedDocument FD = new FixedDocument();

        public PrintManager()
        {
            InitializeComponent();
            CBPaper.ItemsSource = Print.Page.GetDINPapers().DefaultView;
            CBPaper.SelectedIndex = 4; // A4
            Viewer.Document = FD;
        }

        private void Paper_Changed(object sender, RoutedEventArgs e)
        {
            if (PrintData != null)
                printTable();
        }

        /// <summary>
        /// Lays out PrintData anew.
        /// </summary>
        public void printTable()
        {
            ClearPages();
            new TableManager.TableManager(this, PrintData).createTable();
            SizeDocument();
        }

        public void SizeDocument()
        {
            Viewer.FitToWidth();
        }

        private Print.Page.DINPage getPage()
        {
            Print.Page.DINPage page = (Print.Page.DINPage)((DataRowView)CBPaper.SelectedItem)["Object"];
            return CBLandscape.IsChecked == true ? page.ToLandscape() : page;
        }

        /// <summary>
        /// Page size in dots (1/96 inch).
        /// </summary>
        public Size getPageSize()
        {
            return getPage().Size;
        }

        private static double cmToDots(double cm)
        {
            return cm * 96d / 2.54d;
        }

        public double get_margin_Left_size() { return cmToDots(Raender.Left); }
        public double get_margin_Right_size() { return cmToDots(Raender.Right); }
        public double get_margin_Top_size() { return cmToDots(Raender.Top); }
        public double get_marginBottom_size() { return cmToDots(Raender.Bottom); }

        public void ClearPages()
        {
            FD = new FixedDocument();
            FD.DocumentPaginator.PageSize = getPageSize();
            Viewer.Document = FD;
        }

        /// <summary>
        /// Puts the grid inside the margins of a new page at the end of the document.
        /// </summary>
        public void AddPage(Grid _Content)
        {
            PageContent page = getPage().NewPage(Raender.Left, Raender.Right, Raender.Bottom, Raender.Top);
            ((Grid)((FixedPage)page.Child).Children[0]).Children.Add(_Content);
            FD.Pages.Add(page);
        }
    }
}
