using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace RENRAFEN.TR4LControls
{
    /// <summary>
    /// Opens an XPS document from its stored bytes (through a temporary file) or from a file; keeps the bytes
    /// and a picture of the first page (ImagePath, a PNG file) for the letterhead of a print layout.
    /// </summary>
    public class XpsContainer
    {
        public XpsDocument XpsDocument { get; private set; }

        /// <summary>The bytes of the document file; null when there is none.</summary>
        public byte[] XpsDocumentAsBytes { get; private set; }

        /// <summary>PNG file of the first page; null when there is no document.</summary>
        public string ImagePath { get; private set; }

        /// <summary>The first page as an Image; null when there is no document.</summary>
        public Image XpsDocumentAsImage
        {
            get
            {
                if (ImagePath == null)
                    return null;
                return new Image() { Source = new BitmapImage(new System.Uri(ImagePath)) };
            }
        }

        public void SetXpsDoc(byte[] _Data)
        {
            SetXpsDocNull();
            if (_Data == null)
                return;

            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, _Data);
            XpsDocumentAsBytes = _Data;
            XpsDocument = new XpsDocument(path, FileAccess.Read);
            renderImage();
        }

        public void SetXpsDoc(string _FileName)
        {
            SetXpsDoc(File.ReadAllBytes(_FileName));
        }

        public void SetXpsDocNull()
        {
            if (XpsDocument != null)
                XpsDocument.Close();
            XpsDocument = null;
            XpsDocumentAsBytes = null;
            ImagePath = null;
        }

        private void renderImage()
        {
            DocumentPage page = XpsDocument.GetFixedDocumentSequence().DocumentPaginator.GetPage(0);
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)page.Size.Width, (int)page.Size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(page.Visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            ImagePath = Path.GetTempFileName();
            using (FileStream fs = File.Create(ImagePath))
                encoder.Save(fs);
        }
    }
}
