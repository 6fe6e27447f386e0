namespace RENRAFEN.Properties
{
    /// <summary>
    /// Resources the program uses.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Icon of the quick-record notification in the tray (the system's application icon).
        /// </summary>
        internal static global::System.Drawing.Icon QRW
        {
            get { return global::System.Drawing.SystemIcons.Application; }
        }
    }
}
