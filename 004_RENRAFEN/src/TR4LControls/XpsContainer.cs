using System.IO;
using System.Windows.Xps.Packaging;

namespace RENRAFEN.TR4LControls
{
    /// <summary>
    /// Opens an XPS document from its stored bytes (through a temporary file).
    /// </summary>
    public class XpsContainer
    {
        public XpsDocument XpsDocument { get; private set; }

        public void SetXpsDoc(byte[] _Data)
        {
            if (XpsDocument != null)
                XpsDocument.Close();
            XpsDocument = null;
            if (_Data == null)
                return;

            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, _Data);
            XpsDocument = new XpsDocument(path, FileAccess.Read);
        }
    }
}
