using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Xps.Packaging;

namespace RENRAFEN.TR4LControls
{
    /// <summary>
    /// Shows the first page of an XPS document (the letterhead of a print layout).
    /// </summary>
    public class XpsViewer : Decorator
    {
        private XpsDocument document;
        public XpsDocument Document
        {
            get { return document; }
            set
            {
                document = value;
                Child = (value == null) ? null : new DocumentPageView()
                {
                    DocumentPaginator = value.GetFixedDocumentSequence().DocumentPaginator,
                    PageNumber = 0
                };
            }
        }
    }
}
