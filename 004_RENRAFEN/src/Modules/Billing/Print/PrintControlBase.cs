using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using RENRAFEN.Modules.Billing.Print.Processing;
using RENRAFEN.TR4LControls;

namespace RENRAFEN.Modules.Billing.Print
{
    /// <summary>
    /// Preview of a bill: holds the painted PrintPages as a FixedDocument (A4, margins from the
    /// layout's DefaultBorder in cm) and shows it in a DocumentViewer.
    /// </summary>
    public class PrintControlBase : UserControl
    {
        public FixedDocument FD = new FixedDocument();
        protected DocumentViewer Viewer = new DocumentViewer();
        private Thickness margin = new Thickness(0);
        /// <summary>
        /// A4 in device-independent units (96 per inch): 21 cm / 2.54 * 96 ≈ 793.7 wide and 29.7 cm
        /// ≈ 1122.5 high.
        /// </summary>
        private Size pageSize = new Size(793.7, 1122.5);

        public string Heading { get; set; }
        public string Reference { get; set; }

        public PrintControlBase()
        {
            this.Content = Viewer;
            // This gives FD its page size and shows it from the start, before any bill is set.
            ClearPages();
        }

        public static bool HasPrinters()
        {
            return JB.IO.Print.Queues.HasPrinters;
        }

        protected void SetLayout(PrintLayoutRecord _Layout)
        {
            // Turns centimetres into units at 96 per inch. One cm is about 37.8 units, so a 2 cm
            // border becomes about 75.6.
            double f = 96 / 2.54;
            margin = new Thickness(_Layout.DefaultBorder.Left * f, _Layout.DefaultBorder.Top * f,
                _Layout.DefaultBorder.Right * f, _Layout.DefaultBorder.Bottom * f);
        }

        public double get_margin_Left_size() { return margin.Left; }
        public double get_margin_Top_size() { return margin.Top; }
        public double get_margin_Right_size() { return margin.Right; }
        public double get_marginBottom_size() { return margin.Bottom; }
        public Size getPageSize() { return pageSize; }

        public void AddPage(PrintPage _Page)
        {
            FixedPage fp = new FixedPage() { Width = pageSize.Width, Height = pageSize.Height };
            // The page is only offset by the left and top margins. Nothing here limits its size by
            // the right or bottom margin.
            FixedPage.SetLeft(_Page, margin.Left);
            FixedPage.SetTop(_Page, margin.Top);
            fp.Children.Add(_Page);
            PageContent pc = new PageContent();
            ((IAddChild)pc).AddChild(fp);
            FD.Pages.Add(pc);
        }

        public void ClearPages()
        {
            // FD is replaced, not emptied. Anyone still holding the old FD keeps its old pages,
            // and the viewer must be pointed at the new one.
            FD = new FixedDocument();
            FD.DocumentPaginator.PageSize = pageSize;
            Viewer.Document = FD;
        }

        public void SizeDocument()
        {
            Viewer.FitToWidth();
        }
    }

    public class PrintControl : PrintControlBase
    {
        private DocumentCreator data;
        public DocumentCreator Data
        {
            get { return data; }
            set
            {
                data = value;
                // Order matters. The layout must be set before painting so the margins apply to
                // the new pages. The old pages are cleared so the earlier bill does not stay in
                // front. The value must not be null, because data.Layout is read at once.
                SetLayout(data.Layout);
                ClearPages();
                new BillingManager().PaintBill(data, this);
            }
        }
    }
}

namespace RENRAFEN.Modules.MultiBilling.Print
{
    using RENRAFEN.Modules.Billing;
    using RENRAFEN.Modules.Billing.Print;

    public class PrintControl : PrintControlBase
    {
        public MultiBillingManager BillManager = new MultiBillingManager();

        private MultiPrintData data;
        public MultiPrintData Data
        {
            get { return data; }
            set
            {
                data = value;
                // Same order as the single bill: layout, then clear, then paint. The value must
                // not be null.
                SetLayout(data.Layout);
                ClearPages();
                BillManager.PaintBills(data, this);
            }
        }

        /// <summary>
        /// Paints each bill alone and serializes it, in the order of BillManager.Bills, then
        /// paints the whole preview again.
        /// </summary>
        public void paintTableMultipleStore(out System.Collections.Generic.List<string> _Serialized)
        {
            _Serialized = new System.Collections.Generic.List<string>();
            foreach (Bill b in BillManager.Bills)
            {
                // Each bill starts in a fresh FD, so the serialized string holds that bill's pages
                // only.
                ClearPages();
                BillManager.PaintSingleBill(b);
                _Serialized.Add(BillingStoreManager.ConvertFixedDocumentToSerializedXpsDocument(FD));
            }
            // A last pass paints all bills into one document, so the preview shows them all again.
            ClearPages();
            foreach (Bill b in BillManager.Bills)
                BillManager.PaintSingleBill(b);
        }
    }
}
