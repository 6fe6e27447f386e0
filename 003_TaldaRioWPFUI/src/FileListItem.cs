/*
 * Represents a bindable list entry that holds a full path and a display name, raising
 * PropertyChanged so WPF bindings refresh. Icon is recomputed on every read: it uses the file's
 * associated icon when the path exists on disk, otherwise an icon for the display name's
 * extension, falling back to "nfo".
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace TaldaRio.WPF.UI
{
  public class FileListItem : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertChanged(string PropertyName)
    {
    
      if (PropertyChanged == null) { return; }
      PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
    }
    private string displayfileName = "";
    private string fileName = string.Empty;
   
    public FileListItem()
    {
    }
    public FileListItem(string _FileName)
    {
      FileName = _FileName;
      // Assigned after FileName so the display name comes from the path's last segment, e.g.
      // "C:\docs\a.txt" gives "a.txt".
      DisplayFileName = Path.GetFileName(FileName);


    }
    public object Tag { get; set; }
    public string DisplayFileName
    {
      get
      {
        return displayfileName;
      }
      set
      {
        // Equal values return early, so no change events are raised.
        if (displayfileName.Equals(value)) { return; }
        displayfileName = value;
        // Icon is notified too because its fallback depends on the display name's extension.
        NotifyPropertChanged("Icon");
        NotifyPropertChanged("DisplayFileName");
      }
    }
    public string FileName
    {
      get { return fileName; }
      set
      {
        if (fileName.Equals(value)) { return; }
        fileName = value;
        NotifyPropertChanged("FileName");
      }
    }
    public ImageSource Icon
    {
      get
      {
        if (File.Exists(FileName)) { return GetIcon(FileName); }
        if (Path.GetExtension(DisplayFileName).Length > 0)
        {
          return JB.IO.File.GetExtensionIcon(Path.GetExtension(DisplayFileName));
        }
        return JB.IO.File.GetExtensionIcon("nfo");
      }
    }
    private ImageSource GetIcon(string filename)
    {
      using (System.Drawing.Icon extracted = System.Drawing.Icon.ExtractAssociatedIcon(filename))
      using (System.Drawing.Bitmap bmp = extracted.ToBitmap())
      {
        // GetHicon creates an unmanaged handle that the Bitmap does not release, so the finally
        // block destroys it even when conversion throws.
        IntPtr hIcon = bmp.GetHicon();
        try
        {
          using (System.Drawing.Icon i = System.Drawing.Icon.FromHandle(hIcon))
          {
            // Takes the 32x32 region starting at the top-left corner.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                 i.Handle,
                                 new System.Windows.Int32Rect(0, 0, 32, 32),
                                 System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
          }
        }
        finally
        {
          DestroyIcon(hIcon);
        }
      }
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool DestroyIcon(IntPtr hIcon);

  }
}
