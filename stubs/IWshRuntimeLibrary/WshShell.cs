// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary, "Windows Script Host Object Model"), with
// only the members telriNo calls: WshShell.CreateShortcut and IWshShortcut.TargetPath/Save. Save writes a Windows
// shell link (.lnk, MS-SHLLINK: header + LinkInfo with the target's local path).
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        /// <summary>
        /// Path the shortcut starts; a file: URI is stored as its local path.
        /// </summary>
        string TargetPath { get; set; }

        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// Returns the shortcut (an IWshShortcut) for the given .lnk path; nothing is written before Save.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");
        private const int HasLinkInfo = 0x02;
        private const int IsUnicode = 0x80;
        private const int DriveFixed = 3;
        private const int ShowNormal = 1;

        public WshShortcut(string fullName)
        {
            FullName = fullName;
            TargetPath = string.Empty;
        }

        public string FullName { get; private set; }

        public string TargetPath { get; set; }

        public void Save()
        {
            string target = TargetPath;
            Uri uri;
            if (Uri.TryCreate(target, UriKind.Absolute, out uri) && uri.IsFile)
                target = uri.LocalPath;

            byte[] basePath = Encoding.Default.GetBytes(target + "\0");
            int volumeIdSize = 0x10 + 1;
            int linkInfoHeaderSize = 0x1C;
            int localBasePathOffset = linkInfoHeaderSize + volumeIdSize;
            int commonPathSuffixOffset = localBasePathOffset + basePath.Length;
            int linkInfoSize = commonPathSuffixOffset + 1;

            using (var writer = new BinaryWriter(File.Create(FullName)))
            {
                // ShellLinkHeader
                writer.Write(0x4C);
                writer.Write(LinkClsid.ToByteArray());
                writer.Write(HasLinkInfo | IsUnicode);
                writer.Write(0);          // FileAttributes
                writer.Write(0L);         // CreationTime
                writer.Write(0L);         // AccessTime
                writer.Write(0L);         // WriteTime
                writer.Write(0);          // FileSize
                writer.Write(0);          // IconIndex
                writer.Write(ShowNormal);
                writer.Write((short)0);   // HotKey
                writer.Write((short)0);
                writer.Write(0);
                writer.Write(0);

                // LinkInfo with VolumeID and LocalBasePath
                writer.Write(linkInfoSize);
                writer.Write(linkInfoHeaderSize);
                writer.Write(1);          // VolumeIDAndLocalBasePath
                writer.Write(linkInfoHeaderSize);
                writer.Write(localBasePathOffset);
                writer.Write(0);          // CommonNetworkRelativeLinkOffset
                writer.Write(commonPathSuffixOffset);
                writer.Write(volumeIdSize);
                writer.Write(DriveFixed);
                writer.Write(0);          // DriveSerialNumber
                writer.Write(0x10);       // VolumeLabelOffset
                writer.Write((byte)0);    // empty volume label
                writer.Write(basePath);
                writer.Write((byte)0);    // empty CommonPathSuffix

                // TerminalBlock
                writer.Write(0);
            }
        }
    }
}
