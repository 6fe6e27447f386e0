/*
 * Wraps the WPF open and save dialogs and the shell lookup of the icon for a file extension.
 * GetExtensionIcon asks shell32 for the icon of a made-up file name with that extension. It copies
 * the returned native icon into a frozen WPF bitmap and then destroys the native handle, so the
 * caller is left holding only the managed image.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JB.IO
{
    /// <summary>
    /// File dialogs and file type icons.
    /// </summary>
    public static class File
    {
        /// <summary>
        /// Kind of file dialog.
        /// </summary>
        public enum DialogType
        {
            Open,
            Save
        }

        /// <summary>
        /// Asks the user for a file name with an open or save dialog; "" if the dialog was cancelled.
        /// </summary>
        public static string GetFileName(string defaultExt, string filter, DialogType type, string initialDirectory)
        {
            Microsoft.Win32.FileDialog dialog;
            if (type == DialogType.Save)
                dialog = new Microsoft.Win32.SaveFileDialog();
            else
                dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.DefaultExt = defaultExt;
            dialog.Filter = filter;
            dialog.InitialDirectory = initialDirectory;
            // ShowDialog returns a nullable bool and only true counts, so both false and null give
            // an empty string.
            return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
        }

        /// <summary>
        /// The field order and the fixed-size Unicode strings must match the native SHFILEINFO
        /// layout, because Marshal.SizeOf of this struct is passed to the shell as the buffer size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        /// <summary>
        /// With this flag the shell works from the given attributes and does not look at the disk,
        /// so the made-up path does not need to exist.
        /// </summary>
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The icon Windows shows for files with the extension (".txt" or "txt"); null if there is none.
        /// </summary>
        public static ImageSource GetExtensionIcon(string extension)
        {
            // "txt" and ".txt" both end up as ".txt". A null extension throws here.
            if (!extension.StartsWith("."))
                extension = "." + extension;

            SHFILEINFO info = new SHFILEINFO();
            // Example: "txt" becomes "file.txt", and the shell resolves the icon from the
            // extension alone.
            SHGetFileInfo("file" + extension, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info),
                SHGFI_ICON | SHGFI_LARGEICON | SHGFI_USEFILEATTRIBUTES);
            // A lookup that finds no icon leaves hIcon zero, so the method returns null and there
            // is no handle to free.
            if (info.hIcon == IntPtr.Zero)
                return null;
            try
            {
                BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // Freezing makes the bitmap read-only and lets other threads use it.
                icon.Freeze();
                return icon;
            }
            finally
            {
                // The native icon handle is destroyed in the finally block, so it is freed on
                // success and also when the conversion throws.
                DestroyIcon(info.hIcon);
            }
        }
    }
}
