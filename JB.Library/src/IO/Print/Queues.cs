using System.Drawing.Printing;

namespace JB.IO.Print
{
    /// <summary>
    /// The printers of this computer.
    /// </summary>
    public static class Queues
    {
        /// <summary>
        /// True if at least one printer is installed.
        /// </summary>
        public static bool HasPrinters
        {
            get { return PrinterSettings.InstalledPrinters.Count > 0; }
        }
    }
}
