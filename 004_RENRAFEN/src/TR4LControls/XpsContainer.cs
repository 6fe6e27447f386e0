using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace RENRAFEN.TR4LControls
{
    /// <summary>
    /// Opens an XPS document from its stored bytes (through a temporary file) and keeps the bytes
    /// and a picture of its first page (also as a PNG file under ImagePath).
    /// </summary>
    public class XpsContainer
    {
        public XpsDocument XpsDocument { get; private set; }
        public byte[] XpsDocumentAsBytes { get; private set; }
        public Image XpsDocumentAsImage { get; private set; }
        public string ImagePath { get; private set; }

        public void SetXpsDoc(byte[] _Data)
        {
            if (XpsDocument != null)
                XpsDocument.Close();
            XpsDocument = null;
            XpsDocumentAsBytes = _Data;
            XpsDocumentAsImage = null;
            ImagePath = null;
            if (_Data == null)
                return;

            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, _Data);
            XpsDocument = new XpsDocument(path, FileAccess.Read);
            RenderFirstPage();
        }

        public void SetXpsDoc(string _FileName)
        {
            SetXpsDoc(File.ReadAllBytes(_FileName));
        }

        public void SetXpsDocNull()
        {
            SetXpsDoc((byte[])null);
        }

        /// <summary>
        /// Renders page 1 at 96 dpi into XpsDocumentAsImage and a PNG in the program's temp folder
        /// (which PrintLayoutDataManager clears at start).
        /// </summary>
        private void RenderFirstPage()
        {
            DocumentPage page = XpsDocument.GetFixedDocumentSequence().DocumentPaginator.GetPage(0);
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)page.Size.Width, (int)page.Size.Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(page.Visual);
            XpsDocumentAsImage = new Image { Source = bitmap };

            string directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DALVALIA\\TelriNo\\2\\Temp";
            Directory.CreateDirectory(directory);
            ImagePath = Path.Combine(directory, Guid.NewGuid().ToString() + ".png");
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream fs = File.Create(ImagePath))
                encoder.Save(fs);
        }
    }
}
